namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// TensorRank is the number of dimensions, and TensorDim(rank) gives the size of each one.
	/// </summary>
	public interface ITensor
	{
		/// <summary>
		/// 配列のランク
		/// </summary>
		int TensorRank { get; }
		/// <summary>
		/// 配列の各ランクでの次元
		/// </summary>
		int TensorDim(int rank);
	}

	/// <summary>
	/// Covariant read-only access by an index set.
	/// </summary>
	public interface ITensor<out T> : ITensor
	{
		/// <summary>
		/// 値へのアクセス
		/// </summary>
		T this[IIndexes indexes] { get; }
	}
}
