using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// 値の代入が可能なテンソル
	/// </summary>
	public interface IAssignableTensor<T> : ITensor<T>
	{
		/// <summary>
		/// 値の取得と設定
		/// </summary>
		new T this[IIndexes indexes] { get; set; }
	}

	/// <summary>
	/// 値の代入が可能な行列
	/// </summary>
	public interface IAssignableMatrix<T>
		: IEditableMatrix<T>, IMatrix<T>, IMatrixSetter<T>, IEditableKeyValueCollection<Indexes2, T>, IAssignableTensor<T>, IAssignable<IMatrix<T>>
	{
		/// <summary>
		/// 行列としての自分自身
		/// </summary>
		Matrix<T> AsBase { get; }

		/// <summary>
		/// 値の取得と設定
		/// </summary>
		new T this[int i, int j] { get; set; }
	}

	/// <summary>
	/// 値の代入が可能な一般の行列
	/// </summary>
	public interface IAssignableGenerl<T> : IAssignableMatrix<T>
	{
		/// <summary>
		/// 一般の行列としての自分自身
		/// </summary>
		Matrix<T>.Generl AsMatrix { get; }
	}

	/// <summary>
	/// 値の代入が可能な列ベクトル
	/// </summary>
	public interface IAssignableVector<T> : IAssignableMatrix<T>, IEditableKeyValueCollection<int, T>, IVectorSetter<T>
	{
		/// <summary>
		/// 列ベクトルとしての自分自身
		/// </summary>
		Matrix<T>.Vector AsVector { get; }

		/// <summary>
		/// 同じ値を読み書きする編集可能なベクトル
		/// </summary>
		IEditableVector<T> AsVectorCollection { get; }
	}

	/// <summary>
	/// 値の代入が可能な行ベクトル
	/// </summary>
	public interface IAssignableVecTrs<T> : IAssignableMatrix<T>
	{
		/// <summary>
		/// 行ベクトルとしての自分自身
		/// </summary>
		Matrix<T>.VecTrs AsVecTrs { get; }
	}
}
