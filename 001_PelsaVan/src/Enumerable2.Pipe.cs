/*
 * Lets a whole-sequence function sit inside a fluent chain. Pipe hands the sequence to the
 * selector and returns its result, as the scans do with Take(1).Pipe(Indexed).
 */
using System;
using System.Collections.Generic;

using PelsaVan;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        public static IEnumerable<TResult> Pipe<TSource, TResult>(this IEnumerable<TSource> sequence, Func<IEnumerable<TSource>, IEnumerable<TResult>> selector)
        {
            return selector(sequence);
        }

        public static IEnumerable<TSource> MakeFixed<TSource, TKey>(this IEnumerable<TSource> sequence
            ,
            Func<TSource, TKey> keySelector)
        {
            return sequence.AsQueryWrapper().MakeFixed(keySelector);
        }
    }
}
