/*
 * Integer vector of indexes with a Rank, used by ITensor to address an element.
 */
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
	/// <summary>
	/// インデックスの配列となる
	/// </summary>
	public interface IIndexes : IVector<int>
	{
		int Rank { get; }
	}
}
