using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		public static IEnumerable<IGrouping<TKey, TSource>> GroupByAdjuacent<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
		{
			return source.GroupByAdjuacent(keySelector, default(IEqualityComparer<TKey>));
		}

        public static IEnumerable<IGrouping<TKey, TSource>> GroupByAdjuacent<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> equal)
        {
            return source.GroupByAdjuacent(keySelector, (equal ?? EqualityComparer<TKey>.Default).ToComparison());
        }

		public static IEnumerable<IGrouping<TKey, TSource>> GroupByAdjuacent<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IComparer<TKey> comparer)
		{
			return source.GroupByAdjuacent(keySelector, (comparer ?? Comparer<TKey>.Default).ToEquality());
		}

		/// <summary>
		/// Groups only runs of consecutive items with equal keys, so A,A,B,A gives three groups.
		/// Each group's key is the key of its first item. An empty source yields nothing.
		/// </summary>
		public static IEnumerable<IGrouping<TKey, TSource>> GroupByAdjuacent<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, EqualityComparison<TKey> comparison)
		{
			var enumor = source.GetEnumerator();
			var queue = new Queue<TSource>();
			var getKey = default(TKey);
            using (enumor)
            {
                if (!enumor.MoveNext())
                {
                    yield break;
                }
                queue.Enqueue(enumor.Current);
                getKey = keySelector(enumor.Current);
                while (enumor.MoveNext())
                {
                    var key = keySelector(enumor.Current);
                    if (!comparison(getKey, key))
                    {
                        // The buffer is copied before Clear, so a group already yielded is not
                        // emptied afterwards.
                        yield return queue.ToArray().ToGroup(getKey);
                        queue.Clear();
                        getKey = key;
                    }
                    queue.Enqueue(enumor.Current);
                }
            }
            // Emits the final run, which has no following key change to trigger it.
            if (0 < queue.Count)
            {
                yield return queue.ToArray().ToGroup(getKey);
            }
		}

#if PELSAVAN_REPEATS // repeat of GroupByCount in Enumerable2.ZipAndAggregateGroup.cs (kept there, checks its arguments); not built
		/// <summary>
		/// Each group starts at the current item and takes up to length more, so a group holds
		/// length + 1 items, with fewer at the end. ToArray drains the inner sequence before the
		/// outer loop moves on.
		/// </summary>
		public static IEnumerable<IGrouping<Int32, TSource>> GroupByCount<TSource>(this IEnumerable<TSource> items, Func<TSource, Int32> lengthSelector)
		{
			using (var item = items.GetEnumerator())
			{
                while (item.MoveNext())
                {
                    var length = lengthSelector(item.Current);
                    yield return item.GroupByCountCore(length).ToArray().ToGroup(length);
                }
			}
		}
#endif

#if PELSAVAN_REPEATS // repeat of GroupByCountCore in Enumerable2.ZipAndAggregateGroup.cs (kept there); not built
		/// <summary>
		/// The current item is always yielded, even when length is zero or negative.
		/// </summary>
		private static IEnumerable<TSource> GroupByCountCore<TSource>(this IEnumerator<TSource> enumor, Int32 length)
		{
			yield return enumor.Current;
			while (0 < length &&
				enumor.MoveNext())
			{
				yield return enumor.Current;
				--length;
			}
		}
#endif
	}
}
