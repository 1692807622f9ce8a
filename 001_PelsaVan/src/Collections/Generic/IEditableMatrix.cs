using PelsaVan.ComponentModel;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 値の編集が可能な行列
	/// </summary>
	public interface IEditableMatrix<T>
		: IMatrix<T>, IMatrixSetter<T>, IEditableKeyValueCollection<Indexes2, T>, IAssignable<IMatrix<T>>
	{
		/// <summary>
		/// 値の取得と設定
		/// </summary>
		new T this[int i, int j] { get; set; }
	}
}
