/*
 * Projects each item and drops the null results in one pass. The reference check works because
 * TResult is limited to reference types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        public static IEnumerable<TResult> NotNullSelect<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, TResult> selector)
            where TResult : class
            => source
                   .Select(selector)
                   .Where(value => !ReferenceEquals(value, null));

        /// <summary>
        /// The selector's index is the item's zero-based position in the source, counted before any
        /// nulls are filtered out.
        /// </summary>
        public static IEnumerable<TResult> NotNullSelect<TSource, TResult>(this IEnumerable<TSource> source,
                                                                           Func<TSource, int, TResult> selector)
            where TResult : class
            => source
                   .Select(selector)
                   .Where(value => !ReferenceEquals(value, null));
    }
}
