/*
 * Builds and reshapes key/value pair sequences. Some methods project keys or values and leave the
 * other side untouched; others compose pairs from a plain sequence of keys or values. The scan
 * variants make each new key or value depend on the previous result. They share one shape: the
 * first pair is built from a one-item prefix, then concatenated with a Scan over the whole
 * sequence that uses the same first-pair function as its seed, so there is one output pair per
 * input. Every method checks its arguments at call time and projects lazily.
 */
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

            // The null checks run immediately because the method returns a LINQ query instead of
            // being an iterator. keySelector runs only as the result is enumerated. Pairs that map
            // to the same key all stay in the output, since the result is a sequence and not a
            // dictionary.
            return pairs.Select(pair => TypeInference.KeyValuePair(keySelector(pair.Key), pair.Value));
        }

        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, int, TKeyResult> keySelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // The index is the zero-based position that Select supplies, so the third pair gets 2.
            return pairs.Select((pair, i) => TypeInference.KeyValuePair(keySelector(pair.Key, i), pair.Value));
        }

        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TValue, int, TKeyResult> keySelector)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // Only the key is recomputed; the value is given to the selector for reading and is
            // kept as it was.
            return pairs.Select((pair, i) => TypeInference.KeyValuePair(keySelector(pair.Key, pair.Value, i), pair.Value));
        }

        /// <summary>
        /// For pairs (a, 1), (b, 2), (c, 3), with firstKeySelector k =&gt; k and a keySelector that
        /// appends the new key to the previous one, the keys become a, ab and abc, with values 1, 2
        /// and 3. The second key is built from the first pair's a and the third from ab.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKeyResult, TValue>> ScanKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKeyResult, TKey, int, TKeyResult> keySelector, TKeyResult initialKeySeed = default(TKeyResult), Func<TKey, TKeyResult> firstKeySelector = null)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // The first pair is taken from firstKeySelector, or without one from keySelector on
            // initialKeySeed, and every later pair from keySelector, which gets the previous
            // result key and an index counted from 1.
            Func<Indexed<KeyValuePair<TKey, TValue>>, KeyValuePair<TKeyResult, TValue>> firstPair = first => TypeInference.KeyValuePair(firstKeySelector != null ? firstKeySelector(first.Element.Key) : keySelector(initialKeySeed, first.Element.Key, first.Index), first.Element.Value);
            // The source is enumerated twice: once by Take(1) for the first pair and once in full
            // for the scan. Scan gets firstPair as its firstResult, so it uses the first indexed
            // pair as its seed without yielding it, and the default pair passed as initialSeed is
            // never read. Concat then puts the first pair back in front. As a result, the
            // first-pair function runs twice for the first element. An empty source gives an empty
            // result, and a one-pair source gives just that pair.
            return Enumerable.Concat(
                pairs.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(firstPair),
                pairs.Indexed()
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(keySelector(prev.Key, indexed.Element.Key, indexed.Index), indexed.Element.Value), default(KeyValuePair<TKeyResult, TValue>), firstPair)
                    );
        }

        /// <summary>
        /// Keys pass through as they are, so their order and any repeats from the source are kept.
        /// </summary>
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

        /// <summary>
        /// The parameter named initialKeySeed is the starting value for the value scan. It is read
        /// only when firstValueSelector is null.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValueResult>> ScanValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValueResult, TValue, int, TValueResult> valueSelector, TValueResult initialKeySeed = default(TValueResult), Func<TValue, TValueResult> firstValueSelector = null)
        {
            if (pairs == null) throw new ArgumentNullException("pairs");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            // Same shape as ScanKeys, applied to values: the first value comes from
            // firstValueSelector (or valueSelector on the seed) and the rest come from the
            // running valueSelector.
            Func<Indexed<KeyValuePair<TKey, TValue>>, KeyValuePair<TKey, TValueResult>> firstPair = first => TypeInference.KeyValuePair(first.Element.Key, firstValueSelector != null ? firstValueSelector(first.Element.Value) : valueSelector(initialKeySeed, first.Element.Value, first.Index));
            // As in ScanKeys, both Take(1) and the full Scan enumerate pairs, and the first-value
            // function runs twice for the first pair. For values 1, 2, 3 with a summing
            // valueSelector and firstValueSelector v => v, the values become 1, 3 and 6.
            return Enumerable.Concat(
                pairs.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(firstPair),
                pairs.Indexed()
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(indexed.Element.Key, valueSelector(prev.Value, indexed.Element.Value, indexed.Index)), default(KeyValuePair<TKey, TValueResult>), firstPair)
                    );
        }

        /// <summary>
        /// Each key produces one pair in source order. Repeated keys produce repeated pairs, since
        /// nothing here removes duplicates.
        /// </summary>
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

        /// <summary>
        /// Here the elements are plain keys rather than pairs, so each Indexed wraps the key itself
        /// and the key passes straight into the result.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> ScanValues<TKey, TValue>(this IEnumerable<TKey> keys, Func<TValue, TKey, int, TValue> valueSelector, TValue initialKeySeed = default(TValue), Func<TKey, TValue> firstValueSelector = null)
        {
            if (keys == null) throw new ArgumentNullException("keys");
            if (valueSelector == null) throw new ArgumentNullException("valueSelector");

            // The keys pass through unchanged; values are built with the same first-then-scan
            // split, and without a first selector the first value comes from the seed.
            Func<Indexed<TKey>, KeyValuePair<TKey, TValue>> firstPair = first => TypeInference.KeyValuePair(first.Element, firstValueSelector != null ? firstValueSelector(first.Element) : valueSelector(initialKeySeed, first.Element, first.Index));
            // Keys 1, 2, 3 with a valueSelector that adds the key to the previous value, a seed of
            // 0 and no first selector give values 1, 3 and 6. The first value is computed as 0
            // plus 1.
            return Enumerable.Concat(
                keys.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(firstPair),
                keys.Indexed()
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(indexed.Element, valueSelector(prev.Value, indexed.Element, indexed.Index)), default(KeyValuePair<TKey, TValue>), firstPair)
                    );
        }

        /// <summary>
        /// Pairs each value with a key derived from that value. The values are kept unchanged,
        /// which is the reverse shape of ComposeValues.
        /// </summary>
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

            // The index is the zero-based position that Select supplies.
            return values.Select((value, index) => TypeInference.KeyValuePair(keySelector(value, index), value));
        }

        public static IEnumerable<KeyValuePair<TKey, TValue>> ComposeKeys<TKey, TValue>(this IEnumerable<TValue> values, Func<TKey, TValue, int, TKey> keySelector, TKey initialKeySeed = default(TKey), Func<TValue, TKey> firstKeySelector = null)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (keySelector == null) throw new ArgumentNullException("keySelector");

            // Keys are built from values: the first comes from firstKeySelector (or keySelector on
            // the seed), and later ones are scanned starting from that first key.
            Func<Indexed<TValue>, KeyValuePair<TKey, TValue>> firstPair = first => TypeInference.KeyValuePair(firstKeySelector != null ? firstKeySelector(first.Element) : keySelector(initialKeySeed, first.Element, first.Index), first.Element);
            // The previous key feeds into the next one. Values 2, 3, 4 with keySelector (prev, v,
            // i) => prev + v and firstKeySelector v => v give keys 2, 5 and 9. Both Take(1) and
            // the scan enumerate values.
            return Enumerable.Concat(
                values.Take(1).Pipe(PelsaVan.Enumerable2.Indexed)
                    .Select(firstPair),
                values.Indexed()
                    .Scan((prev, indexed) => TypeInference.KeyValuePair(keySelector(prev.Key, indexed.Element, indexed.Index), indexed.Element), default(KeyValuePair<TKey, TValue>), firstPair)
                    );
        }
    }
}
