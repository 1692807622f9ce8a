using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 行列の大きさ
	/// </summary>
	public interface IMatrix : IDimension
	{
		/// <summary>
		/// 行数
		/// </summary>
		int DimI { get; }
		/// <summary>
		/// 列数
		/// </summary>
		int DimJ { get; }
	}

	/// <summary>
	/// 行と列の位置で値を取得できる行列
	/// </summary>
	public interface IMatrix<out T> : IMatrix, IKeyValueCollection<Indexes2, T>
	{
		/// <summary>
		/// 値の取得
		/// </summary>
		T this[int i, int j] { get; }
	}
}
