/*
 * Joins existing counts with fresh counts of source by key; each output pair carries the quotient
 * when the old count divides evenly, and the fresh pair otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Linq;
using PelsaVan.Collections.Generic;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.ComponentModel;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		static IEnumerable<KeyValuePair<TSource, Int32>> update<TSource>(this IEnumerable<KeyValuePair<TSource, Int32>> result, IEnumerable<TSource> source, IEqualityComparer<TSource> comparer)
		{
			// Example: an old count of 6 and a new count of 3 give 2, while an old count of 5 and
			// a new count of 3 give the fresh pair with 3.
			return result.Join(source.CounterByDistinct(comparer),
				a => a.Key,
				b => b.Key,
				(a, b) => a.Value % b.Value == 0 ? new KeyValuePair<TSource, Int32>(b.Key, a.Value / b.Value) : b);
		}
	}
}
