using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan
{
    /// <summary>
    /// Index generator: the index tuples that nested loops run through.
    /// </summary>
    internal sealed class IxG
    {
        private readonly int _length;
        private readonly int _dim;

        private IxG(int length, int dim)
        {
            Checker.ArgumentTrue(length >= 0);
            Checker.ArgumentTrue(dim > 0);
            _length = length;
            _dim = dim;
        }

        /// <summary>
        /// The tuples of <paramref name="dim"/> nested loops, each over 0 to
        /// <paramref name="length"/> - 1, the innermost loop last: for 2 and 2, (0,0), (0,1), (1,0),
        /// (1,1).
        /// </summary>
        public static IxG Loop(int length, int dim)
        {
            return new IxG(length, dim);
        }

        private IEnumerable<int[]> Indexes()
        {
            if (_length == 0)
                yield break;
            var index = new int[_dim];
            while (true)
            {
                yield return (int[])index.Clone();
                var i = _dim - 1;
                while (i >= 0 && ++index[i] == _length)
                    index[i--] = 0;
                if (i < 0)
                    yield break;
            }
        }

        /// <summary>
        /// The items of <paramref name="sources"/> at each index tuple.
        /// </summary>
        public IEnumerable<IEnumerable<TSource>> ToGroup<TSource>(TSource[] sources)
        {
            Checker.ArgumentNotNull(sources);
            Checker.ArgumentTrue(sources.Length >= _length);
            return Indexes().Select(index => index.Select(i => sources[i]));
        }
    }

    internal static class ReadOnlyPipeQueueEnumerationHelper
    {
        /// <summary>
        /// <paramref name="first"/>, then items of <paramref name="rest"/>: each step asks
        /// <paramref name="nextOffset"/>, with the position reached in <paramref name="rest"/>,
        /// how far to move on; a move past the end, or a negative one, ends the sequence.
        /// </summary>
        public static IEnumerable<T> Create<T>(T first, IEnumerable<T> rest, Func<int, int> nextOffset)
        {
            Checker.ArgumentNotNull(rest);
            Checker.ArgumentNotNull(nextOffset);
            yield return first;
            var items = rest.ToArray();
            var position = 0;
            while (true)
            {
                var offset = nextOffset(position);
                if (offset < 0 || position + offset >= items.Length)
                    yield break;
                position += offset;
                yield return items[position];
            }
        }
    }
}
