using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 行列の値の設定
	/// </summary>
	public interface IMatrixSetter<in T> : IMatrix, IKeyValueSetter<Indexes2, T>
	{
		/// <summary>
		/// 値の設定
		/// </summary>
		T this[int i, int j] { set; }
	}
}
