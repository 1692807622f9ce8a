/*
 * A small IGrouping that stores a key and a value sequence by reference. Each enumeration of the
 * group calls GetEnumerator on that stored sequence again, so the group reflects whatever the
 * sequence yields at that time.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        private partial struct Grouping<TKey, TValue> : IGrouping<TKey, TValue>
        {
            private readonly TKey _key;
            private readonly IEnumerable<TValue> _values;

            public Grouping(TKey key, IEnumerable<TValue> values)
            {
                _key = key;
                _values = values;
            }

            public TKey Key
            {
                get
                {
                    return _key;
                }
            }

            public IEnumerator<TValue> GetEnumerator()
            {
                return (_values ?? _values.ToEmpty())
                    .GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public override string ToString()
            {
                // A null key is written as "null" rather than calling ToString on it, so a group
                // with a null key can still be printed.
                return "Group of " + (_key == null ? "null" : _key.ToString());
            }
        }
    }
}
