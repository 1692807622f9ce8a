using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TKeyResult> keySelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return pairs.Select(pair => TypeInference.KeyValuePair(keySelector(pair.Key), pair.Value));
        }

        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, int, TKeyResult> keySelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return pairs.Select((pair, i) => TypeInference.KeyValuePair(keySelector(pair.Key, i), pair.Value));
        }

        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TValue, int, TKeyResult> keySelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return pairs.Select((pair, i) => TypeInference.KeyValuePair(keySelector(pair.Key, pair.Value, i), pair.Value));
        }

        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> ScanKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKeyResult, TKey, int, TKeyResult> keySelector, TKeyResult initialKeySeed = default(TKeyResult), Func<TKey, TKeyResult> firstKeySelector = null)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // The first pair is taken from firstKeySelector and every later pair from keySelector,
            // which gets the previous result key and an index counted from 1. A null
            // firstKeySelector throws only once a first pair is actually enumerated.
            return Enumerable.Concat(
                pairs.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(first => TypeInference.KeyValuePair(firstKeySelector(first.Element.Key), first.Element.Value)),
                pairs.Indexed()
                    .Skip(1)
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(keySelector(prev.Key, indexed.Element.Key, indexed.Index), indexed.Element.Value), default(KeyValuePair<TKeyResult, TValue>))
                    );
        }

        public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValue, TValueResult> valueSelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            return pairs.Select(pair => TypeInference.KeyValuePair(pair.Key, valueSelector(pair.Value)));
        }

        public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValue, int, TValueResult> valueSelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            return pairs.Select((pair, i) => TypeInference.KeyValuePair(pair.Key, valueSelector(pair.Value, i)));
        }

        public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TValue, int, TValueResult> valueSelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            return pairs.Select((pair, i) => TypeInference.KeyValuePair(pair.Key, valueSelector(pair.Key, pair.Value, i)));
        }

        public static IEnumerable<KeyValuePair<TKey, TValueResult>> ScanValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValueResult, TValue, int, TValueResult> valueSelector, TValueResult initialKeySeed = default(TValueResult), Func<TValue, TValueResult> firstValueSelector = null)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            // Same shape as ScanKeys, applied to values: the first value comes from
            // firstValueSelector and the rest come from the running valueSelector.
            return Enumerable.Concat(
                pairs.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(first => TypeInference.KeyValuePair(first.Element.Key, firstValueSelector(first.Element.Value))),
                pairs.Indexed()
                    .Skip(1)
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(indexed.Element.Key, valueSelector(prev.Value, indexed.Element.Value, indexed.Index)), default(KeyValuePair<TKey, TValueResult>))
                    );
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ComposeValues<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, TValue> valueSelector)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            return keys.Select(key => TypeInference.KeyValuePair(key, valueSelector(key)));
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ComposeValues<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, int, TValue> valueSelector)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            return keys.Select((key, i) => TypeInference.KeyValuePair(key, valueSelector(key, i)));
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ScanValues<TKey, TValue>(this IEnumerable<TKey> keys, Func<TValue, TKey, int, TValue> valueSelector, TValue initialKeySeed = default(TValue), Func<TKey, TValue> firstValueSelector = null)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            // The keys pass through unchanged; values are built with the same first-then-scan
            // split, and a null first selector throws once enumerated.
            return Enumerable.Concat(
                keys.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(first => TypeInference.KeyValuePair(first.Element, firstValueSelector(first.Element))),
                keys.Indexed()
                    .Skip(1)
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(indexed.Element, valueSelector(prev.Value, indexed.Element, indexed.Index)), default(KeyValuePair<TKey, TValue>))
                    );
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ComposeKeys<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, TKey> keySelector)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return values.Select(value => TypeInference.KeyValuePair(keySelector(value), value));
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ComposeKeys<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, int, TKey> keySelector)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            return values.Select((value, index) => TypeInference.KeyValuePair(keySelector(value, index), value));
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ComposeKeys<TKey, TValue>(this IEnumerable<TValue> values, Func<TKey, TValue, int, TKey> keySelector, TKey initialKeySeed = default(TKey), Func<TValue, TKey> firstKeySelector = null)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // Keys are built from values: the first comes from firstKeySelector, and later ones
            // are scanned starting from a default key.
            return Enumerable.Concat(
                values.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(first => TypeInference.KeyValuePair(firstKeySelector(first.Element), first.Element)),
                values.Indexed()
                    .Skip(1)
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(keySelector(prev.Key, indexed.Element, indexed.Index), indexed.Element), default(KeyValuePair<TKey, TValue>))
                    );
        }
    }
}
