using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// Wraps the sequence for the query operations of <see cref="QueryWrapper{TSource}"/>.
        /// </summary>
        public static QueryWrapper<TSource> AsQueryWrapper<TSource>(this IEnumerable<TSource> sequence)
        {
            return new QueryWrapper<TSource>(sequence);
        }
    }

    /// <summary>
    /// A sequence with query operations of its own.
    /// </summary>
    public sealed class QueryWrapper<TSource> : IEnumerable<TSource>
    {
        private readonly IEnumerable<TSource> _sequence;

        internal QueryWrapper(IEnumerable<TSource> sequence)
        {
            Checker.ArgumentNotNull(sequence);
            _sequence = sequence;
        }

        /// <summary>
        /// The items read once and put in a fixed order by key; items with equal keys keep their
        /// order, and later enumerations do not read the source again.
        /// </summary>
        public IEnumerable<TSource> MakeFixed<TKey>(Func<TSource, TKey> keySelector)
        {
            Checker.ArgumentNotNull(keySelector);
            return _sequence.OrderBy(keySelector).ToArray();
        }

        public IEnumerator<TSource> GetEnumerator() { return _sequence.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
