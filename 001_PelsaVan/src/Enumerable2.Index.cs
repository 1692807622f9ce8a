/*
 * Two lazy sequence operators. One replaces a single item chosen by its position. The other runs a
 * fold and yields every intermediate result rather than only the final one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        // Select with index.
        public static IEnumerable<TSource> SelectWithIndex<TSource>(this IEnumerable<TSource> sequence, int index, Func<TSource, TSource> selector)
        {
            if (selector == null) throw new ArgumentNullException("selector");

            // The index is compared with the zero-based position that Select supplies, so an index
            // below zero or past the end leaves every item unchanged.
            return sequence.Select((item, i) => index == i ? selector(item) : item);
        }

        public static IEnumerable<TResult> Scan<TSource, TResult>(this IEnumerable<TSource> sources, Func<TResult, TSource, TResult> selector, TResult initialSeed = default(TResult), Func<TSource, TResult> firstResult = null)
        {
            System.Collections.Generic.IEnumerator<TSource>
                sources_enumerator = sources.GetEnumerator();

            try
            {
                if (sources_enumerator.MoveNext())
                {
                    TResult seed = initialSeed;

                    if (firstResult != null)
                    {
                        // When firstResult is given, the first item only seeds the fold and is not
                        // yielded itself, so a one-item source yields nothing.
                        seed = firstResult(sources_enumerator.Current);
                        if (!sources_enumerator.MoveNext())
                            yield break;
                    }

                    while (true)
                    {
                        // With seed 0, an adding selector and items 1, 2, 3, this yields 1, 3 and
                        // 6.
                        seed = selector(seed, sources_enumerator.Current);
                        yield return seed;

                        if (!sources_enumerator.MoveNext())
                            break;
                    }
                }
            }
            finally
            {
                sources_enumerator.Dispose();
            }
        }
    }
}
