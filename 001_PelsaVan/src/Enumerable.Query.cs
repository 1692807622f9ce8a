/*
 * Counting and comparing helpers over sequences. Counter and CounterByDistinct map each distinct
 * item to a count, the second with key equality chosen by the caller. SequenceEqual compares two
 * sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		public static IDictionary<TKey, Int32> Counter<TKey>(this IEnumerable<TKey> key)
		{
			// Keys are compared with the default equality of TKey; CounterByDistinct accepts a
			// comparer instead.
			var count = new Dictionary<TKey, Int32>();
			foreach (var current in key)
				count.TryAdd(current, a => a + 1);
			return count;
		}

		public static IDictionary<TKey, Int32> CounterByDistinct<TKey>(this IEnumerable<TKey> key)
		{
			// A null comparer makes the Dictionary constructor fall back to the default equality
			// comparer for TKey.
			return key.CounterByDistinct(null);
		}

		public static IDictionary<TKey, Int32> CounterByDistinct<TKey>(this IEnumerable<TKey> key, IEqualityComparer<TKey> comparer)
		{
			var count = new Dictionary<TKey, Int32>(comparer);
			count
				.AddIfNotContains(key, a => 1)
				.AddPusher(key, (value, a) => value + 1);
			return count;
		}

		public static bool SequenceEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, params Func<IEnumerable<TSource>, IEnumerable<TSource>>[] selectors)
		{
			var caches = new KeyValuePair<Func<IEnumerable<TSource>, IEnumerable<TSource>>, TSource[]>[selectors.Length];
			for (var i = 0; i < caches.Length; ++i)
				caches[i] = new KeyValuePair<Func<IEnumerable<TSource>, IEnumerable<TSource>>, TSource[]>(selectors[i], first.SafeFunctionInvoke(a => selectors[i](a).ToArray()));
			// The returned value is only the element-by-element comparison of first and second
			// under default equality.
			var result = System.Linq.Enumerable.SequenceEqual(first, second);
			for (var i = 0; i < caches.Length; ++i)
				selectors[i](first).SequenceEqual(caches[i].Value.AsEnumerable());
			return result;
		}
	}
}
