/*
 * Read-only dictionary views over an IDictionary that compute answers on each call. One projects
 * every value, one projects each value together with its key, and one overlays a single key/value
 * on top of the wrapped entries. The shared base holds the wrapped dictionary and picks a
 * key-equality function that matches that dictionary's own comparer. The overlay needs this so
 * that its key check and the dictionary's lookups treat the same keys as equal. Because every call
 * reads the wrapped dictionary, its later changes show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections.Generic;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        private abstract partial class ReadOnlyPipeDictionaryCore<TKey, TValue, TBaseKey, TBaseValue> : ReadOnlyPipeDictionary<TKey, TValue>
        {
            protected readonly IDictionary<TBaseKey, TBaseValue> _dict;
            protected readonly EqualityComparison<TBaseKey> _key_equals;

            protected ReadOnlyPipeDictionaryCore(IDictionary<TBaseKey, TBaseValue> dict)
            {
                _dict = dict;

                // A Dictionary uses its equality comparer, while SortedDictionary and SortedList
                // treat keys as equal when their comparer returns 0. Any other IDictionary falls
                // back to object.Equals. For example, a Dictionary built with a case-insensitive
                // string comparer makes key and KEY equal here as well.
                _key_equals = TypeInference.TypeSwitch(TypeInference.Cache(_dict), new EqualityComparison<TBaseKey>((x, y) => object.Equals(x, y)))
                    .Case<Dictionary<TBaseKey, TBaseValue>>(cache => new EqualityComparison<TBaseKey>(cache.Comparer.Equals))
                    .Case<SortedDictionary<TBaseKey, TBaseValue>>(cache => new EqualityComparison<TBaseKey>((x, y) => cache.Comparer.Compare(x, y) == 0))
                    .Case<SortedList<TBaseKey, TBaseValue>>(cache => new EqualityComparison<TBaseKey>((x, y) => cache.Comparer.Compare(x, y) == 0))
                    .Result;
            }
        }

        private sealed partial class ReadOnlyPipeDictionarySelect<TKey, TValue, TResult> : ReadOnlyPipeDictionaryCore<TKey, TResult, TKey, TValue>
        {
            private readonly Func<TValue, TResult> _selector;

            public ReadOnlyPipeDictionarySelect(IDictionary<TKey, TValue> dict, Func<TValue, TResult> selector) : base(dict)
            {
                _selector = selector;
            }

            /// <summary>
            /// The selector runs on every successful lookup and nothing is cached, so looking up
            /// the same key twice calls it twice.
            /// </summary>
            public override bool TryGetValue(TKey key, out TResult value)
            {
                TValue innerValue;
                if (_dict.TryGetValue(key, out innerValue))
                {
                    value = _selector(innerValue);
                    return true;
                }
                else
                {
                    // On a miss the selector is not invoked; the default value of TResult is handed
                    // back alongside false.
                    value = default(TResult);
                    return false;
                }
            }

            protected sealed override int CountImpl()
            {
                // Projection keeps every key, so the count equals the wrapped dictionary's count.
                return _dict.Count;
            }

            protected sealed override IEnumerator<KeyValuePair<TKey, TResult>> GetEnumeratorImpl()
            {
                // Values are projected lazily during enumeration, in the wrapped dictionary's own
                // order.
                return _dict.Select(pair => TypeInference.KeyValuePair(pair.Key, _selector(pair.Value)))
                    .GetEnumerator();
            }
        }

        private sealed partial class ReadOnlyPipeDictionarySelectWithIndex<TKey, TValue, TResult> : ReadOnlyPipeDictionaryCore<TKey, TResult, TKey, TValue>
        {
            private readonly Func<TValue, TKey, TResult> _selector;

            public ReadOnlyPipeDictionarySelectWithIndex(IDictionary<TKey, TValue> dict, Func<TValue, TKey, TResult> selector) : base(dict)
            {
                _selector = selector;
            }

            public override bool TryGetValue(TKey key, out TResult value)
            {
                TValue innerValue;
                if (_dict.TryGetValue(key, out innerValue))
                {
                    // The selector receives the key passed to this lookup, which may differ in
                    // form from the stored key when the comparer treats them as equal.
                    value = _selector(innerValue, key);
                    return true;
                }
                else
                {
                    // A miss does not call the selector and hands back the default value.
                    value = default(TResult);
                    return false;
                }
            }

            protected sealed override int CountImpl()
            {
                return _dict.Count;
            }

            protected sealed override IEnumerator<KeyValuePair<TKey, TResult>> GetEnumeratorImpl()
            {
                return _dict.Select(pair => TypeInference.KeyValuePair(pair.Key, _selector(pair.Value, pair.Key)))
                    .GetEnumerator();
            }
        }

        private sealed partial class ReadOnlyPipeDictionarySetItem<TKey, TValue> : ReadOnlyPipeDictionaryCore<TKey, TValue, TKey, TValue>
        {
            private readonly TKey _key;
            private readonly TValue _value;

            public ReadOnlyPipeDictionarySetItem(IDictionary<TKey, TValue> dict, TKey key, TValue value) : base(dict)
            {
                _key = key;
                _value = value;
            }

            public override bool TryGetValue(TKey key, out TValue value)
            {
                // The overlay key is checked first, so it hides any value the wrapped dictionary
                // holds for an equal key.
                if (_key_equals(key, _key))
                {
                    value = _value;
                    return true;
                }
                else
                {
                    return _dict.TryGetValue(key, out value);
                }
            }

            protected sealed override int CountImpl()
            {
                // One is added only when the overlay key is new. Overlaying c on {a, b} gives 3,
                // while overlaying a gives 2.
                return _dict.Count + (_dict.ContainsKey(_key) ? 0 : 1);
            }

            protected sealed override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl()
            {
                // An existing key keeps its position with its value replaced. A new key is
                // appended after all the wrapped entries.
                return (_dict.ContainsKey(_key)
                        ? _dict.Select(pair => _key_equals(pair.Key, _key) ? TypeInference.KeyValuePair(pair.Key, _value) : pair)
                        : _dict.ConcatItem(TypeInference.KeyValuePair(_key, _value)))
                    .GetEnumerator();
            }
        }
    }
}
