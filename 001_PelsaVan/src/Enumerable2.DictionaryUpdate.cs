using System;
using System.Collections.Generic;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// Stores <paramref name="update"/> of the value held under the key, or of the default
        /// value when the key is missing: counting is <c>TryAdd(key, a =&gt; a + 1)</c>.
        /// </summary>
        public static IDictionary<TKey, TValue> TryAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue, TValue> update)
        {
            Checker.ArgumentNotNull(dictionary);
            Checker.ArgumentNotNull(update);

            TValue value;
            dictionary.TryGetValue(key, out value);
            dictionary[key] = update(value);
            return dictionary;
        }

        /// <summary>
        /// Adds each key that is not held yet, with the value <paramref name="valueSelector"/>
        /// gives for it; keys already held keep their values.
        /// </summary>
        public static IDictionary<TKey, TValue> AddIfNotContains<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys, Func<TKey, TValue> valueSelector)
        {
            Checker.ArgumentNotNull(dictionary);
            Checker.ArgumentNotNull(keys);
            Checker.ArgumentNotNull(valueSelector);

            foreach (var key in keys)
                if (!dictionary.ContainsKey(key))
                    dictionary.Add(key, valueSelector(key));
            return dictionary;
        }

        /// <summary>
        /// For each key in turn, stores <paramref name="pusher"/> of the value held under it (the
        /// default value when missing) and the key.
        /// </summary>
        public static IDictionary<TKey, TValue> AddPusher<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys, Func<TValue, TKey, TValue> pusher)
        {
            Checker.ArgumentNotNull(dictionary);
            Checker.ArgumentNotNull(keys);
            Checker.ArgumentNotNull(pusher);

            foreach (var key in keys)
            {
                TValue value;
                dictionary.TryGetValue(key, out value);
                dictionary[key] = pusher(value, key);
            }
            return dictionary;
        }

        /// <summary>
        /// <paramref name="function"/> of the value, or the default result for a null value.
        /// </summary>
        public static TResult SafeFunctionInvoke<TSource, TResult>(this TSource value, Func<TSource, TResult> function)
        {
            Checker.ArgumentNotNull(function);

            if (value == null)
                return default(TResult);
            return function(value);
        }
    }
}
