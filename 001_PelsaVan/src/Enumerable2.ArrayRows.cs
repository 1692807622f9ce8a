using System;
using System.Collections.Generic;
using System.Linq;


namespace PelsaVan
{
	public static partial class Enumerable2
	{
		public static IEnumerable<IEnumerable<T>> AsEnumerable<T>(this T[,] array, bool innerIsSecondRank = true)
		{
			Checker.ArgumentNotNull(array, 1);

			var dim_i = array.GetLength(0);
			var dim_j = array.GetLength(1);

			// If innerIsSecondRank is true, the rows are the first index; otherwise the array is
			// read as its transpose. The cells are read lazily, so later writes to the array show
			// through.
			return innerIsSecondRank
				? Enumerable.Range(0, dim_i).Select(i => Enumerable.Range(0, dim_j).Select(j => array[i, j]))
				: Enumerable.Range(0, dim_j).Select(j => Enumerable.Range(0, dim_i).Select(i => array[i, j]));
		}
	}
}
