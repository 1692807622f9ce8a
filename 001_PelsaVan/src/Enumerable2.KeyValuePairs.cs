using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		/// <summary>
		/// Gets the enumerator of the specified keys and values with supporting previoused key or value.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <typeparam name="TKeyResult">Type of result key.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <param name="firstKeySelector">A transform function to apply to the first element; the second parameter of the function represents the key.</param>
		/// <param name="keySelector">A transform function to apply to each source element; the second parameter of the function represents the key, the third parameter of the function represents the previous item's key, and the last parameter of the function represents the index of the element.</param>
		/// <param name="initialKey">The initial key of previous item when firstKeySelector is null.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with supporting previoused key.</returns>
		public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeysWithPrevious<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TKeyResult> firstKeySelector, Func<TKeyResult, TKey, int, TKeyResult> keySelector, TKeyResult initialKey = default(TKeyResult))
		{
			// Only keySelector is required; a null firstKeySelector means the seed pair's key is
			// passed to keySelector for the first element.
			Checker.ArgumentNotNull(keySelector);

			// Indexing before the previous-item walk gives keySelector each element's position in
			// the source sequence, starting at 0.
			var o = pairs.Indexed();
			// SelectWithPrevious threads each produced pair into the next call, so keySelector
			// receives the previous result key, not the previous source key. When firstKeySelector
			// is null, the seed pair built from initialKey acts as the previous item for the first
			// element, so keySelector also handles index 0.
			return o.SelectWithPrevious<Indexed<KeyValuePair<TKey, TValue>>, KeyValuePair<TKeyResult, TValue>>(
				firstKeySelector == null ? default(Func<Indexed<KeyValuePair<TKey, TValue>>, KeyValuePair<TKeyResult, TValue>>) : (first => TypeInference.KeyValuePair(firstKeySelector(first.Element.Key), first.Element.Value)),
				(prev, i) => TypeInference.KeyValuePair(keySelector(prev.Key, i.Element.Key, i.Index), i.Element.Value),
				TypeInference.KeyValuePair(initialKey, default(TValue))
				);
		}

#if PELSAVAN_REPEATS // repeat of the member in Enumerable2.Keys.cs (kept there, checks both arguments); not built
		/// <summary>
		/// Gets the enumerator of the specified keys and transformed values.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <typeparam name="TValueResult">Type of result value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <param name="valueSelector">A transform function to apply to each source element; the second parameter of the function represents the value.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with transformed values.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValue, TValueResult> valueSelector)
		{
			Checker.ArgumentNotNull(valueSelector);

			// Keys pass through unchanged, so duplicate keys stay duplicated in the result.
			return pairs.Select(pair => TypeInference.KeyValuePair(pair.Key, valueSelector(pair.Value)));
		}
#endif
#if PELSAVAN_REPEATS // repeat of the member in Enumerable2.Keys.cs (kept there, checks both arguments); not built
		/// <summary>
		/// Gets the enumerator of the specified keys and transformed values.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <typeparam name="TValueResult">Type of result value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <param name="valueSelector">A transform function to apply to each source element; the second parameter of the function represents the value, the third parameter of the function represents the index of the element.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with transformed values.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValue, int, TValueResult> valueSelector)
		{
			Checker.ArgumentNotNull(valueSelector);

			// The index is the pair's position in the source sequence, starting at 0.
			return pairs.Select((pair, i) => TypeInference.KeyValuePair(pair.Key, valueSelector(pair.Value, i)));
		}
#endif
#if PELSAVAN_REPEATS // repeat of the member in Enumerable2.Keys.cs (kept there, checks both arguments); not built
		/// <summary>
		/// Gets the enumerator of the specified keys and transformed values.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <typeparam name="TValueResult">Type of result value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <param name="valueSelector">A transform function to apply to each source element; the second parameter of the function represents the key, the third parameter of the function represents the value, the fourth parameter of the function represents the index of the element.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with transformed values.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValues<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TValue, int, TValueResult> valueSelector)
		{
			Checker.ArgumentNotNull(valueSelector);

			return pairs.Select((pair, i) => TypeInference.KeyValuePair(pair.Key, valueSelector(pair.Key, pair.Value, i)));
		}
#endif
		/// <summary>
		/// Gets the enumerator of the specified keys and values with supporting previoused key or value.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <typeparam name="TValueResult">Type of result value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <param name="firstValueSelector">A transform function to apply to the first element; the second parameter of the function represents the value.</param>
		/// <param name="valueSelector">A transform function to apply to each source element; the second parameter of the function represents the value, the third parameter of the function represents the previous item's value, and the last parameter of the function represents the index of the element.</param>
		/// <param name="initialValue">The initial value of previous item when firstValueSelector is null.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with supporting previoused key.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValueResult>> SelectValuesWithPrevious<TKey, TValue, TValueResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TValue, TValueResult> firstValueSelector, Func<TValueResult, TValue, int, TValueResult> valueSelector, TValueResult initialValue = default(TValueResult))
		{
			// firstValueSelector may be null; in that case initialValue becomes the previous value
			// passed in for index 0.
			Checker.ArgumentNotNull(valueSelector);

			// Each element is paired with its position before the previous-value walk, so
			// valueSelector gets index 0 for the first element.
			var o = pairs.Indexed();
			// Only the Value of the previous pair is read, so the default(TKey) key in the seed
			// pair is never seen by the caller. With values 1, 2, 3, initialValue 0, no
			// firstValueSelector and a running sum, the results are 1, 3, 6.
			return o.SelectWithPrevious<Indexed<KeyValuePair<TKey, TValue>>, KeyValuePair<TKey, TValueResult>>(
				firstValueSelector == null ? default(Func<Indexed<KeyValuePair<TKey, TValue>>, KeyValuePair<TKey, TValueResult>>) : (first => TypeInference.KeyValuePair(first.Element.Key, firstValueSelector(first.Element.Value))),
				(prev, i) => TypeInference.KeyValuePair(i.Element.Key, valueSelector(prev.Value, i.Element.Value, i.Index)),
				TypeInference.KeyValuePair(default(TKey), initialValue)
				);
		}
		/// <summary>
		/// Gets the enumerator of the specified keys.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the specified keys.</returns>
		public static IEnumerable<TKey> SelectKey<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			// KeyGetter projects each pair to its key, one key per pair with duplicates kept and
			// order preserved.
			return pairs.Select(OperationInfoConverter.KeyGetter<TKey, TValue>());
		}
		/// <summary>
		/// Gets the enumerator of the specified values.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the specified values.</returns>
		public static IEnumerable<TValue> SelectValue<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			// ValueGetter projects each pair to its value, in source order.
			return pairs.Select(OperationInfoConverter.ValueGetter<TKey, TValue>());
		}
		/// <summary>
		/// Gets the enumerator of the specified elements.
		/// </summary>
		/// <typeparam name="TSource">Type of element.</typeparam>
		/// <param name="indexedItems">A sequence of indexed value.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the specified elements.</returns>
		public static IEnumerable<TSource> SelectElement<TSource>(this IEnumerable<Indexed<TSource>> indexedItems)
		{
			return indexedItems.Select(OperationInfoConverter.ElementGetter<TSource>());
		}
		/// <summary>
		/// Gets the enumerator of the specified indexs.
		/// </summary>
		/// <typeparam name="TSource">Type of element.</typeparam>
		/// <param name="indexedItems">A sequence of indexed value.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the specified indexs.</returns>
		public static IEnumerable<int> SelectIndex<TSource>(this IEnumerable<Indexed<TSource>> indexedItems)
		{
			return indexedItems.Select(OperationInfoConverter.IndexGetter<TSource>());
		}


		/// <summary>
		/// Merges two sequences into a single sequence of tuples.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="values">First sequence of values.</param>
		/// <param name="keys">Second sequence of keys.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs.</returns>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKey<TKey, TValue>(this IEnumerable<TValue> values, IEnumerable<TKey> keys)
		{
			// Zip stops at the shorter sequence, so extra keys or values are dropped. Keys come
			// first in the Zip call even though values is the receiver, because
			// TypeInference.KeyValuePair takes the key first.
			return keys.Zip(values, TypeInference.KeyValuePair<TKey, TValue>);
		}
		/// <summary>
		/// Merges two sequences into a single sequence of tuples.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="values">First sequence of values.</param>
		/// <param name="keySelector">A transform function to apply to each source element.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs.</returns>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKey<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, TKey> keySelector)
		{
			Checker.ArgumentNotNull(keySelector);

			// The key is computed from each value, so values that yield equal keys give pairs with
			// duplicate keys.
			return values.Select(value => TypeInference.KeyValuePair(keySelector(value), value));
		}
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKey<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, int, TKey> keySelector)
		{
			Checker.ArgumentNotNull(keySelector);

			// The index passed to keySelector is the value's position, starting at 0.
			return values.Select((value, index) => TypeInference.KeyValuePair(keySelector(value, index), value));
		}
		/// <summary>
		/// Gets the enumerator of the specified values and keys with supporting previoused key or value.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="values">A sequence of values.</param>
		/// <param name="firstKeySelector">A transform function to apply to the first element; the second parameter of the function represents the value.</param>
		/// <param name="keySelector">A transform function to apply to each source element; the second parameter of the function represents the value, the third parameter of the function represents the previous item's key, and the last parameter of the function represents the index of the element.</param>
		/// <param name="initialKey">The initial key of previous item when firstKeySelector is null.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with supporting previoused key.</returns>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipKeyWithPrevious<TKey, TValue>(this IEnumerable<TValue> values, Func<TValue, TKey> firstKeySelector, Func<TKey, TValue, int, TKey> keySelector, TKey initialKey = default(TKey))
		{
			// firstKeySelector may be null; then initialKey acts as the previous key of the first
			// value.
			Checker.ArgumentNotNull(keySelector);

			// Indexing supplies the position argument of keySelector, counted from 0 in the values
			// sequence.
			var o = values.Indexed();

			// The key produced for one element is the previous key for the next one. With values
			// a, b, initialKey 10, no firstKeySelector and a keySelector that adds one, the keys
			// are 11 and 12.
			return o.SelectWithPrevious<Indexed<TValue>, KeyValuePair<TKey, TValue>>(
				firstKeySelector == null ? default(Func<Indexed<TValue>, KeyValuePair<TKey, TValue>>) : (first => TypeInference.KeyValuePair(firstKeySelector(first.Element), first.Element)),
				(prev, i) => TypeInference.KeyValuePair(keySelector(prev.Key, i.Element, i.Index), i.Element),
				TypeInference.KeyValuePair(initialKey, default(TValue))
				);
		}
		/// <summary>
		/// Gets the enumerator of the specified keys and values.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="keys">A sequence of keys.</param>
		/// <param name="valueSelector">A transform function to apply to each source element.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with transformed values.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipValue<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, TValue> valueSelector)
		{
			Checker.ArgumentNotNull(valueSelector);

			return keys.Select(key => TypeInference.KeyValuePair(key, valueSelector(key)));
		}
		/// <summary>
		/// Gets the enumerator of the specified keys and values.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="keys">A sequence of keys.</param>
		/// <param name="valueSelector">A transform function to apply to each source element; the second parameter of the function represents the index of the element.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with transformed values.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipValue<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, int, TValue> valueSelector)
		{
			Checker.ArgumentNotNull(valueSelector);

			return keys.Select((key, i) => TypeInference.KeyValuePair(key, valueSelector(key, i)));
		}
		/// <summary>
		/// Gets the enumerator of the specified keys and values with supporting previoused key or value.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="keys">A sequence of keys.</param>
		/// <param name="firstValueSelector">A transform function to apply to the first element; the second parameter of the function represents the key.</param>
		/// <param name="valueSelector">A transform function to apply to each source element; the second parameter of the function represents the key, the third parameter of the function represents the previous item's value, and the last parameter of the function represents the index of the element.</param>
		/// <param name="initialValue">The initial value of previous item when firstValueSelector is null.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-value pairs with supporting previoused value.</returns>
		/// <exception cref="System.ArgumentNullException">valueSelector is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipValueWithPrevious<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, TValue> firstValueSelector, Func<TValue, TKey, int, TValue> valueSelector, TValue initialValue = default(TValue))
		{
			// firstValueSelector may be null; then initialValue is handed to valueSelector as the
			// previous value for the first key.
			Checker.ArgumentNotNull(valueSelector);

			// The index passed to valueSelector is the key's position in the keys sequence,
			// starting at 0.
			var o = keys.Indexed();

			// Each value produced becomes the previous value for the next key. The seed key
			// default(TKey) is never read, only its Value.
			return o.SelectWithPrevious<Indexed<TKey>, KeyValuePair<TKey, TValue>>(
				firstValueSelector == null ? default(Func<Indexed<TKey>, KeyValuePair<TKey, TValue>>) : (first => TypeInference.KeyValuePair(first.Element, firstValueSelector(first.Element))),
				(prev, i) => TypeInference.KeyValuePair(i.Element, valueSelector(prev.Value, i.Element, i.Index)),
				TypeInference.KeyValuePair(default(TKey), initialValue)
				);
		}

		/// <summary>
		/// Groups key-value pairs that according by same key.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TValue">Type of value.</typeparam>
		/// <param name="pairs">A sequence of key-value pairs.</param>
		/// <param name="comparer">An System.Collections.Generic.IEqualityComparer`1 to compare keys.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the specified elements that according by same key.</returns>
		public static IEnumerable<IGrouping<TKey, TValue>> GroupBy<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, IEqualityComparer<TKey> comparer = null)
		{
			// Both branches use the same key and value getters. The null check picks the overload
			// without a comparer, so the default equality comparer for TKey applies when none is
			// given.
			return comparer == null ? pairs.GroupBy(OperationInfoConverter.KeyGetter<TKey, TValue>(), OperationInfoConverter.ValueGetter<TKey, TValue>())
				: pairs.GroupBy(OperationInfoConverter.KeyGetter<TKey, TValue>(), OperationInfoConverter.ValueGetter<TKey, TValue>(), comparer);
		}
		/// <summary>
		/// Correlates the two sequences of key-value pairs and groups the results.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TGroupValue">Type of value that as a group.</typeparam>
		/// <typeparam name="TValueValue">Type of value that to be symmetric joined.</typeparam>
		/// <param name="groups">A sequence of group key-value pairs.</param>
		/// <param name="pairs">A sequence of key-value pairs to join with the first sequence.</param>
		/// <param name="comparer">An System.Collections.Generic.IEqualityComparer`1 to compare keys.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that has System.Linq.IGrouping`2 that each have the value and items of all key-value pairs that matches each group value.</returns>
		/// <exception cref="System.ArgumentNullException">groups is null. --or-- pairs is null.</exception>
		public static IEnumerable<IGrouping<TGroupValue, TValueValue>> GroupJoin<TKey, TGroupValue, TValueValue>(this IEnumerable<KeyValuePair<TKey, TGroupValue>> groups, IEnumerable<KeyValuePair<TKey, TValueValue>> pairs, IEqualityComparer<TKey> comparer = null)
		{
			// Every group pair yields one grouping, even when no pair matches; then the grouping
			// is empty. Its key is the group's value rather than the join key, so two groups with
			// different keys but equal values give two separate groupings.
			return comparer == null ? groups.GroupJoin(pairs,
				OperationInfoConverter.KeyGetter<TKey, TGroupValue>(), OperationInfoConverter.KeyGetter<TKey, TValueValue>(),
			(group, items) => items.Select(OperationInfoConverter.ValueGetter<TKey, TValueValue>()).ToGroup(group.Value))
			: groups.GroupJoin(pairs,
				OperationInfoConverter.KeyGetter<TKey, TGroupValue>(), OperationInfoConverter.KeyGetter<TKey, TValueValue>(),
				(group, items) => items.Select(OperationInfoConverter.ValueGetter<TKey, TValueValue>()).ToGroup(group.Value), comparer);
		}
		/// <summary>
		/// Correlates the two sequences of key-value pairs and groups the results.
		/// </summary>
		/// <typeparam name="TGroupValue">Type of value that as a group.</typeparam>
		/// <typeparam name="TValueValue">Type of value that to be symmetric joined.</typeparam>
		/// <param name="groups">A sequence of values.</param>
		/// <param name="pairs">A sequence of key-value pairs to join with the first sequence.</param>
		/// <param name="comparer">An System.Collections.Generic.IEqualityComparer`1 to compare values.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that has System.Linq.IGrouping`2 that each have the value and items of all key-value pairs that matches each group value.</returns>
		/// <exception cref="System.ArgumentNullException">groups is null. --or-- pairs is null.</exception>
		public static IEnumerable<IGrouping<TGroupValue, TValueValue>> GroupJoin<TGroupValue, TValueValue>(this IEnumerable<TGroupValue> groups, IEnumerable<KeyValuePair<TGroupValue, TValueValue>> pairs, IEqualityComparer<TGroupValue> comparer = null)
		{
			// Here the group element is its own join key, through NoChange. Duplicate elements in
			// groups each produce their own grouping holding the same matched values.
			return comparer == null ? groups.GroupJoin(pairs,
				OperationInfoConverter.NoChange<TGroupValue>(), OperationInfoConverter.KeyGetter<TGroupValue, TValueValue>(),
			(group, items) => items.Select(OperationInfoConverter.ValueGetter<TGroupValue, TValueValue>()).ToGroup(group))
			: groups.GroupJoin(pairs,
				OperationInfoConverter.NoChange<TGroupValue>(), OperationInfoConverter.KeyGetter<TGroupValue, TValueValue>(),
				(group, items) => items.Select(OperationInfoConverter.ValueGetter<TGroupValue, TValueValue>()).ToGroup(group), comparer);
		}


		/// <summary>
		/// Returns distinct key-value pairs by the specified key of System.Collections.Generic.IEquatable`1 implemented and System.Object.Equals(System.Object) overrided.
		/// </summary>
		/// <typeparam name="TKey">Type about distincting.</typeparam>
		/// <typeparam name="TValue">Type about selecting.</typeparam>
		/// <param name="source">An System.Collections.Generic.IEnumerable`1 to return distinct values from.</param>
		/// <param name="comparer">An System.Collections.Generic.IEqualityComparer`1 to compare values.</param>
		/// <returns>A distinct key-value pairs by the specified key.</returns>
		/// <exception cref="System.ArgumentNullException">source is null.</exception>
		public static IEnumerable<KeyValuePair<TKey, TValue>> DistinctByKey<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source, IEqualityComparer<TKey> comparer = null)
		{
			// GroupBy keeps the first-seen order of keys and the source order inside each group,
			// so each key keeps the value of its first occurrence. With (a,1), (b,2), (a,3) the
			// result is (a,1), (b,2).
			return source.GroupBy(comparer).Select(g => TypeInference.KeyValuePair(g.Key, g.First()));
		}


		/// <summary>
		/// Produces the set intersection of two sequences of key-value pairs by using the specified System.Collections.Generic.IEqualityComparer`1 to compare keys.
		/// </summary>
		/// <typeparam name="TKey">Type of key.</typeparam>
		/// <typeparam name="TOuter">Type of value of the first sequence.</typeparam>
		/// <typeparam name="TInner">Type of value of the second sequence.</typeparam>
		/// <param name="outer">The first sequence of key-value pairs to join.</param>
		/// <param name="inner">The sequence of key-value pairs to join to the first sequence.</param>
		/// <param name="comparer">An System.Collections.Generic.IEqualityComparer`1 to hash and compare keys.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains key-pairs that are obtained by performing an inner join on two sequences.</returns>
		/// <exception cref="System.ArgumentNullException">outer is null. --or-- inner is null.</exception>
		public static IEnumerable<Tuple<TOuter, TInner, TKey>> Join<TKey, TOuter, TInner>(this IEnumerable<KeyValuePair<TKey, TOuter>> outer, IEnumerable<KeyValuePair<TKey, TInner>> inner, IEqualityComparer<TKey> comparer = null)
		{
			// This is an inner join: unmatched keys from either side are dropped, and a key
			// present n times in outer and m times in inner yields n*m tuples. The key is the last
			// tuple item and is taken from the outer pair.
			return comparer == null ? outer.Join(inner,
				OperationInfoConverter.KeyGetter<TKey, TOuter>(), OperationInfoConverter.KeyGetter<TKey, TInner>(),
				(o, i) => Tuple.Create(o.Value, i.Value, o.Key))
			: outer.Join(inner,
				OperationInfoConverter.KeyGetter<TKey, TOuter>(), OperationInfoConverter.KeyGetter<TKey, TInner>(),
				(o, i) => Tuple.Create(o.Value, i.Value, o.Key), comparer);
		}


		/// <summary>
		/// Determines whether two System.Object instances are considered equal.
		/// </summary>
		/// <param name="objA">The first System.Object to compare.</param>
		/// <param name="objB">The second System.Object to compare.</param>
		/// <returns>true if objA is the same instance as objB or if both are null references or if objA.Equals(objB) returns true; otherwise, false.</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			// Hides the Equals inherited from object so it stays out of IntelliSense for this
			// static class; it forwards to object.Equals unchanged.
			return object.Equals(objA, objB);
		}
		/// <summary>
		/// Determines whether the specified instance of System.Object is the same instance as another instance.
		/// </summary>
		/// <param name="objA">The first System.Object to compare.</param>
		/// <param name="objB">The second System.Object to compare.</param>
		/// <returns>true if objA is the same instance as objB; otherwise, false.</returns>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			// Hidden from IntelliSense like Equals above; it forwards to object.ReferenceEquals.
			return object.ReferenceEquals(objA, objB);
		}


		/// <summary>
		/// Gets an enumerable wrapper around the specified source.
		/// </summary>
		/// <typeparam name="TSource">Type of elements.</typeparam>
		/// <param name="sources">An enumerable object.</param>
		/// <returns>A wrapper around the specified elements.</returns>
		public static IEnumerable<TSource> ToEnumerable<TSource>(this IEnumerable<TSource> sources)
		{
			// Wraps the source in EnumerableComponent, so the result is not the same object as the
			// source.
			return new EnumerableComponent<TSource>(sources);
		}


		/// <summary>
		/// Links the items of the two sequences.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements in the sequences.</typeparam>
		/// <param name="first">A sequence of values to concatenate.</param>
		/// <param name="addItem">An item to add.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the concatenated items.</returns>
		/// <exception cref="System.ArgumentNullException">first is null.</exception>
		public static IEnumerable<TSource> ConcatItem<TSource>(this IEnumerable<TSource> first, TSource addItem)
		{
			// The single item is wrapped as a one-element sequence, so it is always added once,
			// even when it is null.
			return first.Concat(addItem.Cache().Repeat(1));
		}
		/// <summary>
		/// Concatenates the specified items into sequence.
		/// </summary>
		/// <typeparam name="TSource">The type of the elements in the sequences.</typeparam>
		/// <param name="first">A sequence of values to concatenate.</param>
		/// <param name="second">A sequence of items to concatenate.</param>
		/// <returns>An System.Collections.Generic.IEnumerable`1 that contains the concatenated items.</returns>
		/// <exception cref="System.ArgumentNullException">second is null.</exception>
		public static IEnumerable<TSource> ConcatItem<TSource>(this IEnumerable<TSource> first, params TSource[] second)
		{
			// The params array itself must not be null; a caller passing an explicit null array
			// fails here.
			Checker.ArgumentNotNull(second);

			// With an empty array the original sequence is returned as-is, not wrapped in a
			// Concat.
			if (second.Length == 0) return first;

			// AsEnumerable makes the argument typed as a sequence rather than an array, so the
			// array itself is read lazily through Concat.
			return first.Concat(second.AsEnumerable());
		}
		/// <summary>
		/// Puts the given items before the receiver: the params array named first comes out ahead
		/// of the sequence named second.
		/// </summary>
		public static IEnumerable<TSource> ConcatInFirst<TSource>(this IEnumerable<TSource> second, params TSource[] first)
		{
			// The receiver is checked with NotNull, while the params array is checked with
			// ArgumentNotNull on the next line.
			Checker.NotNull(second);
			Checker.ArgumentNotNull(first);

			// With no items to put in front, the receiver sequence is returned unchanged.
			if (first.Length == 0) return second;

			return first.Concat(second);
		}
	}
}
