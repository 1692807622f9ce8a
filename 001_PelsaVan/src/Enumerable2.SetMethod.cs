using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using P = PelsaVan.Enumerable2;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// Items count as duplicates when their projected keys are equal; the comparer decides
        /// which item is kept.
        /// </summary>
        public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> sequence, Func<TSource, TKey> keySelector)
        {
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return sequence.Distinct(new KeyEqualityComparer<TSource, TKey>(keySelector));
        }

        public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> sequence, Func<TSource, TKey> keySelector, bool isFirstWins)
        {
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return sequence.Distinct(new KeyEqualityComparer<TSource, TKey>(keySelector, isFirstWins));
        }

        /// <summary>
        /// Projects the removal items to keys and reuses the key-based overload, so an item is
        /// dropped when its key matches any removed key.
        /// </summary>
        public static IEnumerable<TSource> Except<TSource, TKey>(this IEnumerable<TSource> sequence, IEnumerable<TSource> remove, Func<TSource, TKey> keySelector)
        {
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return sequence.Except(remove.Select(keySelector), keySelector);
        }

#if PELSAVAN_REPEATS // repeat of Except in Enumerable2.SelectAndFilter.cs (kept there; this one calls itself for ever); not built
        public static IEnumerable<TSource> Except<TSource, TKey>(this IEnumerable<TSource> sequence, IEnumerable<TKey> remove, Func<TSource, TKey> keySelector)
        {
            if (sequence == null) throw new ArgumentNullException("sequence");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // The keys are collected into a hash set once, so remove is enumerated a single time
            // and duplicate keys in it do no harm.
            return sequence.Except(new HashSet<TKey>(remove), keySelector);
        }
#endif
    }
}
