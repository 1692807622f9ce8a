using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		/// <summary>
		/// Yields every pairing with first as the outer loop; second is enumerated again for each
		/// item of first, so it must be re-enumerable. Example: {1,2} x {a,b} gives 1a, 1b, 2a, 2b.
		/// </summary>
		public static IEnumerable<TResult> Cross<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector)
		{
			return first.SelectMany(first_item =>
				second.Select(second_item =>
					resultSelector(first_item, second_item)
				));
		}

		/// <summary>
		/// Three-way variant; third is enumerated once per (first, second) pair, so 2 x 3 x 4
		/// inputs give 24 results.
		/// </summary>
		public static IEnumerable<TResult> Cross<TFirst, TSecond, TThird, TResult>
			(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, IEnumerable<TThird> third,
			Func<TFirst, TSecond, TThird, TResult> resultSelector)
		{
			return first.SelectMany(first_item =>
				second.SelectMany(second_item =>
					third.Select(third_item =>
						resultSelector(first_item, second_item, third_item)
					)));
		}

		public static IEnumerable<IEnumerable<TSource>> GroupByOffset<TSource>
			(this IEnumerable<TSource> sources, IEnumerable<int> offsets)
		{
			return sources.GroupByOffset(offsets, Comparer<int>.Default);
		}
		/// <summary>
		/// The offsets are rebased on their minimum, so only their differences matter: offsets
		/// {2,5} behave like {0,3}. An empty offsets sequence makes Min throw.
		/// </summary>
		public static IEnumerable<IEnumerable<TSource>> GroupByOffset<TSource>
			(this IEnumerable<TSource> sources, IEnumerable<int> offsets, IComparer<int> comparer)
		{
			var array = offsets.ToArray();
			var min = array.Min();
			return sources.GroupByOffsetCore(array, min);
		}

		/// <summary>
		/// Opens one independent enumerator over sources per offset, so sources is enumerated once
		/// per offset and must be re-enumerable.
		/// </summary>
		private static IEnumerable<IEnumerable<TSource>> GroupByOffsetCore<TSource>
			(this IEnumerable<TSource> sources, int[] offsets, int min)
		{
			Func<int, IEnumerator<TSource>> startNew = a => sources.GetEnumerator();
			Func<IEnumerator<TSource>, int, Boolean> moveToNext = (item, offset) =>
			{
				// Skips offset - min items, so the enumerator with the smallest offset starts at
				// the first item.
				for (var i = 0; i < offset - min; ++i)
				{
					if (!item.MoveNext())
					{
						return false;
					}
				}
				return true;
			};
			var enumors = offsets.Select(startNew).ToList();
			try
			{
				for (var i = 0; i < enumors.Count; ++i)
				{
					if (!moveToNext(enumors[i], offsets[i]))
					{
						// If any enumerator runs out while skipping, no window exists and nothing
						// is yielded.
						yield break;
					}
				}
				// All advances enumerators in order and stops at the first that ends, so the last
				// window yielded is the last one in which every offset still has an item. Example:
				// five items with offsets {0,2} give the pairs (0,2), (1,3), (2,4).
				while (enumors.All(a => a.MoveNext()))
				{
					yield return enumors.Select(a => a.Current).ToArray();
				}
			}
			finally
			{
				// Runs on normal completion, early yield break or early disposal by the caller, so
				// every enumerator opened above is released.
				foreach (var enumor in enumors)
					enumor.Dispose();
			}
		}

#if PELSAVAN_UNCOMPILABLE // not built: CrossJoinQuery and the AggregateItem/AggregateByKey overloads name types nothing declares (CrossJoinQuery<>, CrossKeyComparer<>, CrossComparer2<,>) and call GroupJoin2/AggregateByKey in forms whose types do not agree; nothing calls them
		public static CrossJoinQuery<TSource> CrossJoinQuery<TSource>(this IEnumerable<TSource> source)
		{
			return new CrossJoinQueryCore<TSource>(source);
		}

		/// <summary>
		/// Seeds a missing key with seed and then folds item into the stored value for that key.
		/// </summary>
		private static IDictionary<TKey, TAccumulate> AggregateItem<TSource, TKey, TAccumulate>
			(this IDictionary<TKey, TAccumulate> group, TSource item, TKey key, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> func) =>
			group.SafeSet(key, (group.SafeGetValue(key, _ => seed)).SafeFunctionInvoke(a => func(a, item)));

		private static IDictionary<TKey, TSource> AggregateItem<TSource, TKey>
			(this IDictionary<TKey, TSource> group, TSource item, TKey key, Func<TSource, TSource, TSource> func) =>
			group.SafeSet(key, (group.SafeGetValue(key)).SafeFunctionInvoke(a => func(a, item)));

		public static IDictionary<TKey, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TSource seed, Func<TSource, TSource, TSource> func, IEqualityComparer<TKey> comparer)
		{
			return source.GroupJoin2(source, outerKeySelector, innerKeySelector, func)
				.AggregateByKey(a => a.Key, seed, (s, i, key) => func(s, i), comparer);
		}

		public static IDictionary<TKey, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TSource seed, Func<TSource, TSource, TSource> func, Func<TOuterKey, TInnerKey, TKey> keySelector)
		{
			return source.GroupJoin2(source, outerKeySelector, innerKeySelector, func,
				(x, y) => keySelector(x, y), EqualityComparer<TKey>.Default);
		}

		/// <summary>
		/// Each item is paired with its own key; without a comparer, the keys are grouped by the
		/// default equality of CrossKey.
		/// </summary>
		private static TAccumulate AggregateByKey<TSource, TOuterKey, TInnerKey, TKey, TAccumulate>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> func, Func<TSource, TOuterKey, TInnerKey, TKey> keySelector, CrossKeyComparer<TKey> comparer)
		{
			if (comparer == null)
			{
				return source.Select(a => CrossKey.Create(outerKeySelector(a), innerKeySelector(a))).Zip(source, CrossKey.Create)
					.AggregateByKey(a => a.Key, seed, (s, i, innerKey) => func(s, i));
			}
			else
			{
				return source.Select(a => CrossKey.Create(outerKeySelector(a), innerKeySelector(a))).Zip(source, CrossKey.Create)
						.AggregateByKey(a => a.Key, seed, (s, i, innerKey) => func(s, i), comparer);
			}
		}

		public static IDictionary<TKey, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TSource seed, Func<TSource, TSource, TSource> func, Func<TSource, TOuterKey, TInnerKey, TKey> keySelector, IEqualityComparer<TKey> comparer)
		{
			return source.AggregateByKey(outerKeySelector, innerKeySelector, seed, func, keySelector, comparer == null ? null : comparer.ToComparer().ToComparer());
		}
		public static IDictionary<TKey, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TSource seed, Func<TSource, TSource, TSource> func, Func<TSource, TOuterKey, TInnerKey, TKey> keySelector, CrossKeyComparer<TKey> equalityComparer)
		{
			return source.GroupJoin2(source, outerKeySelector, innerKeySelector, null, CrossKey.Create, equalityComparer)
						.AggregateByKey(a => keySelector(a.First(), a.Key.Outer, a.Key.Inner), seed, (s, i, innerKey) => func(s, i));
		}
		public static IDictionary<TKey, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TSource seed, Func<TSource, TSource, TSource> func, Func<TSource, TOuterKey, TInnerKey, TKey> keySelector)
		{
			return source.AggregateByKey(outerKeySelector, innerKeySelector, seed, func, keySelector, default(CrossKeyComparer<TKey>));
		}
		public static IDictionary<CrossKey<TOuterKey, TInnerKey>, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey>
			(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
			TSource seed, Func<TSource, TSource, TSource> func)
		{
			return source.AggregateByKey(outerKeySelector, innerKeySelector, seed, func, (TOuterKey x, TInnerKey y) => CrossKey.Create(x, y));
		}
        public static IDictionary<TKey, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey, TKey>
            (this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
            TSource seed, Func<TSource, TSource, TSource> func, Func<TSource, TOuterKey, TInnerKey, TKey> keySelector, CrossComparer2<TOuterKey, TInnerKey> comparer)
        {
            return source.GroupJoin2(source, outerKeySelector, innerKeySelector, null, seed, func, comparer)
                .AggregateByKey(a => keySelector(a.First(), a.Key.Outer, a.Key.Inner), seed, (s, i, innerKey) => func(s, i));
        }
        public static IDictionary<CrossKey<TOuterKey, TInnerKey>, TSource> AggregateByKey<TSource, TOuterKey, TInnerKey>
            (this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector,
            TSource seed, Func<TSource, TSource, TSource> func, CrossComparer2<TOuterKey, TInnerKey> comparer)
        {
            return source.AggregateByKey(outerKeySelector, innerKeySelector, seed, func, (TOuterKey x, TInnerKey y) => CrossKey.Create(x, y), comparer);
        }
#endif
	}
}
