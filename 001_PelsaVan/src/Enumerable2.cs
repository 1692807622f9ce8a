using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		#region AggregateAsParallel

		/// <summary>
		/// Runs one aggregation per element of args, each on its own thread, while this thread
		/// enumerates sources once per round and feeds every item to all aggregations together.
		/// Results come back in the order of args. If an aggregation throws, its thread ends
		/// without signalling ThreadComplete.
		/// </summary>
		public static TResult[] AggregateAsParallel<TSource, TArgs, TResult>(this IEnumerable<TSource> sources, IEnumerable<TArgs> args, Func<TArgs, IEnumerable<TSource>, TResult> aggregation)
		{
			Checker.NotNull(sources);
			Checker.ArgumentNotNull(args);
			Checker.ArgumentNotNull(aggregation);
			var argsArray = args.ToArray();
			var results = new TResult[argsArray.Length];
			var current = TypeInference.EditableValue(default(TSource));
			var sourceLoopComplete = TypeInference.EditableValue(false);
			// ToArray forces every thread to start here, so all loops exist before the first item
			// is published.
			var loopes = Enumerable.Range(0, argsArray.Length).Select(i =>
			{
				var loop = new AggregateAsParallelCore<TSource>(current, sourceLoopComplete);
				var thread = new Thread(() =>
				{
					results[i] = aggregation(argsArray[i], loop);
					loop.ThreadComplete();
				});
				thread.Start();
				return loop;
			}).ToArray();
			foreach (var loop in loopes)
				loop.StartEnumeration();
			// A round repeats until every aggregation has finished. An aggregation that enumerates
			// its sequence twice gets a fresh pass over sources on the next round.
			while (!loopes.All(signal => signal.Complete))
			{
				foreach (var current1 in sources)
				{
					// All loops share this one cell, so it must be set before any loop is released
					// to read the item.
					current.Value = current1;
					// Releasing every loop first and only then waiting on each lets the
					// aggregations consume the same item concurrently rather than one after
					// another.
					foreach (var loop in loopes)
						loop.BeginNextItem();
					foreach (var loop in loopes)
						loop.EndNextItem();
					// Stops reading sources early once every loop has asked to move to its next
					// enumeration.
					if (loopes.All(signal => signal.NextEnumeration))
						break;
				}
				// Sets the end-of-source flag and then releases the loops once more, so each sees
				// the end of its sequence.
				sourceLoopComplete.Value = true;
				foreach (var loop in loopes)
					loop.BeginNextItem();
				foreach (var loop in loopes)
					loop.EndNextItem();
				foreach (var loop in loopes)
					loop.CompleteEnumeration();
				foreach (var loop in loopes)
					loop.StartEnumeration();
				// The flag is cleared only after every loop has restarted, so the next round's
				// items are not read as an end.
				sourceLoopComplete.Value = false;
			}
			return results;
		}

		#endregion

		#region ToFlagGetter

		/// <summary>
		/// Returns a function listing the members of checkFlags that are fully set in a given
		/// value. For example, with checkFlags {1, 2, 4} and a value of 5, flags 1 and 4 are
		/// returned because 5 &amp; 1 == 1 and 5 &amp; 4 == 4.
		/// </summary>
		public static Func<TEnum, IEnumerable<TEnum>> ToFlagGetter<TEnum>(this IEnumerable<TEnum> checkFlags) where TEnum : struct, IComparable, IFormattable
		{
			Checker.NotNull(checkFlags);
			Checker.ArgumentTrue(typeof(TEnum).IsEnum);
			var fixedOp = OperationInfo<TEnum>.Info;
			Checker.StateTrue(fixedOp != null);
			var and = fixedOp.And;
			Checker.StateTrue(and != null);
			// The query over checkFlags is deferred, so it is enumerated again each time the
			// result is read.
			return flags => checkFlags.Where(flag => fixedOp.Equals(and(flags, flag), flag));
		}

		#endregion

		#region Statics

		#region Average

		/// <summary>
		/// For an empty sequence the divisor is a count of 0.
		/// </summary>
		public static TSource Average<TSource>(this IEnumerable<TSource> sources)
		{
			Checker.NotNull(sources);
			var pair = sources.SumCore();
			var result = OperationInfo.Invoke.Divide(pair.Value, OperationInfo.ConstInt<TSource>(pair.Key));
			return result;
		}
		/// <summary>
		/// Produces the count and the sum in one pass, so callers enumerate the sequence only once
		/// for both.
		/// </summary>
		internal static KeyValuePair<int, TSource> SumCore<TSource>(this IEnumerable<TSource> sources)
		{
			Checker.NotNull(sources);
			var result = sources.Aggregate(0.Cache().WithValue(OperationInfo.Zero<TSource>()), (seed, next) =>
				(seed.Key + 1).Cache().WithValue(OperationInfo.Invoke.Add(seed.Value, next)));
			return result;
		}

		/// <summary>
		/// The population variance is used by default. With unbiasedByAverage the divisor is n - 1,
		/// e.g. {2, 4, 6} gives 8 / 2 = 4 instead of 8 / 3. In that mode a single item gives a
		/// divisor of 0.
		/// </summary>
		public static TSource Variance<TSource>(this IEnumerable<TSource> sources, bool unbiasedByAverage = false)
		{
			var fixedOp = OperationInfo.GetFunctions<TSource>(useAdd: true, useDiv: true);
			// The sequence is enumerated twice, once for the average and once for the squared
			// deviations, so it must yield the same items both times.
			var average = sources.Average();
			var pair = sources.Select(value => fixedOp.sub(value, average)).Select(value => fixedOp.mul(value, value)).SumCore();
			var result = fixedOp.div(pair.Value, fixedOp.cast(pair.Key + (unbiasedByAverage ? -1 : 0)));
			return result;
		}

		public static TSource StandardDeviation<TSource>(this IEnumerable<TSource> sources, bool unbiasedByAverage = false)
		{
			var variance = sources.Variance(unbiasedByAverage);
			var result = OperationInfo.Invoke.Sqrt(variance);
			return result;
		}

		/// <summary>
		/// The sequence is enumerated three times, and each selector is called twice per item.
		/// </summary>
		public static TResult Covariance<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TResult> aSelector, Func<TSource, TResult> bSelector, bool unbiasedByAverage = false)
		{
			var averageA = sources.Select(aSelector).Average();
			var averageB = sources.Select(bSelector).Average();
			var fixedOp = OperationInfo.GetFunctions<TResult>(useAdd: true, useDiv: true);
			var pair = sources.Select(obj => fixedOp.mul(fixedOp.sub(aSelector(obj), averageA), fixedOp.sub(bSelector(obj), averageB))).SumCore();
			var result = fixedOp.div(pair.Value, fixedOp.Info.ConstInt(pair.Key + (unbiasedByAverage ? -1 : 0)));
			return result;
		}

		#endregion

		#region Sum

		/// <summary>
		/// Aggregate without a seed throws on an empty sequence, so the additive identity is
		/// returned for that case instead.
		/// </summary>
		public static TSource Sum<TSource>(this IEnumerable<TSource> sources)
		{
			if (!sources.Any()) return OperationInfo.Zero<TSource>();
			var result = sources.Aggregate(OperationInfo.Func<TSource>.Add);
			return result;
		}

		#endregion

		#region Product

		public static TSource Product<TSource>(this IEnumerable<TSource> sources)
		{
			// An empty product is the multiplicative identity, one.
			if (!sources.Any()) return OperationInfo.One<TSource>();
			var result = sources.Aggregate(OperationInfo.Func<TSource>.Multiply);
			return result;
		}

		#endregion

		#region And

		public static TSource And<TSource>(this IEnumerable<TSource> sources)
		{
			if (!sources.Any()) return OperationInfo.Zero<TSource>();
			var result = sources.Aggregate(OperationInfo.Func<TSource>.And);
			return result;
		}

		#endregion

		#region Or

		public static TSource Or<TSource>(this IEnumerable<TSource> sources)
		{
			if (!sources.Any()) return OperationInfo.Zero<TSource>();
			var result = sources.Aggregate(OperationInfo.Func<TSource>.Or);
			return result;
		}

		#endregion

		#region CountGroup

		/// <summary>
		/// Counts the items for each key. Items whose keys compare equal share one entry.
		/// </summary>
		public static IDictionary<TKey, int> CountGroup<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector)
		{
			Checker.ArgumentNotNull(sources);
			var result = new Dictionary<TKey, int>();
			foreach (var item in sources)
			{
				var key = keySelector(item);
				if (!result.ContainsKey(key))
					result[key] = 1;
				else
					result[key] = result[key] + 1;
			}
			return result;
		}

		public static CrossDictionary<TOuterKey, TInnerKey, int> CountGroup<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sources, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
		{
			// Prefix ++ matters here, because the incremented value is what goes back into the
			// accumulator.
			var result = sources.AggregateGroupCross(outerKeySelector, innerKeySelector, 0, (count, item) => ++count);
			return result;
		}

		#endregion

		#region AverageGroup

		public static IDictionary<TKey, double> AverageGroup<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Func<TSource, double> valueSelector)
		{
			var result = sources.AverageGroup(keySelector, (next, key) => valueSelector(next));
			return result;
		}

		public static IDictionary<TKey, double> AverageGroup<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Func<TSource, TKey, double> valueSelector)
		{
			Checker.NotNull(sources);
			Checker.NotNull(keySelector);
			Checker.NotNull(valueSelector);
			// Each group keeps its count and sum as a pair, and these are divided only at the end.
			// A group exists only if it has at least one item, so the count is never 0.
			var result = sources
				.AggregateGroup(keySelector, () => 0.Cache().WithValue(0d), (seed, next, key) =>
					(seed.Key + 1).Cache().WithValue(seed.Value + valueSelector(next, key)))
				.SelectValues(sum => sum.Value / sum.Key);
			return result;
		}

		#endregion

		#region VarianceGroup

		public static IDictionary<TKey, double> VarianceGroup<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Func<TSource, double> valueSelector)
		{
			Checker.NotNull(sources);
			Checker.NotNull(keySelector);
			Checker.NotNull(valueSelector);
			// The averages are taken in a first pass and the squared deviations are averaged in a
			// second, so every key looked up in the second pass is present from the first. This is
			// always the population variance.
			var average = sources.AverageGroup(keySelector, valueSelector);
			var result = sources.AverageGroup(keySelector, (item, key) => OperationInfo.Invoke.Square(valueSelector(item) - average[key]));
			return result;
		}

		#endregion

		#region SumGroup

		public static IDictionary<TKey, TResult> SumGroup<TSource, TKey, TResult>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Func<TSource, TResult> valueSelector)
		{
			if (!sources.Any()) return new Dictionary<TKey, TResult>();
			Func<TResult> seedSelector = OperationInfo.Zero<TResult>;
			Func<TResult, TSource, TKey, TResult> selector = (s, next, k) => OperationInfo.Invoke.Add(s, valueSelector(next));
			var result = sources.AggregateGroup(keySelector, seedSelector, selector);
			return result;
		}

		public static CrossDictionary<TOuterKey, TInnerKey, double> AverageGroup<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sources, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TSource, double> valueSelector)
		{
			var result = sources.AverageGroup(outerKeySelector, innerKeySelector, (next, outerKey, innerKey) => valueSelector(next));
			return result;
		}

		public static CrossDictionary<TOuterKey, TInnerKey, double> AverageGroup<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sources, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TSource, TOuterKey, TInnerKey, double> valueSelector)
		{
			Checker.NotNull(sources);
			Checker.NotNull(outerKeySelector);
			Checker.NotNull(innerKeySelector);
			Checker.NotNull(valueSelector);
			var result = sources
				.AggregateGroupCross(outerKeySelector, innerKeySelector, () => 0.Cache().WithValue(0d), (seed, next, outerKey, innerKey) =>
					 (seed.Key + 1).Cache().WithValue(seed.Value + valueSelector(next, outerKey, innerKey)))
				.SelectValues(sum => sum.Value / sum.Key, 0d);
			return result;
		}

		public static CrossDictionary<TOuterKey, TInnerKey, double> VarianceGroup<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sources, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TSource, double> valueSelector)
		{
			// This is a two-pass variance. Every inner/outer pair that holds items has an average
			// from the first pass.
			var average = sources.AverageGroup(outerKeySelector, innerKeySelector, valueSelector);
			var result = sources.AverageGroup(outerKeySelector, innerKeySelector, (item, outerKey, innerKey) => OperationInfo.Invoke.Square(valueSelector(item) - average[outerKey, innerKey]));
			return result;
		}

		public static CrossDictionary<TOuterKey, TInnerKey, TResult> SumGroup<TSource, TOuterKey, TInnerKey, TResult>(this IEnumerable<TSource> sources, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TSource, TResult> valueSelector)
		{
			Checker.NotNull(sources);
			Checker.NotNull(outerKeySelector);
			Checker.NotNull(innerKeySelector);
			Checker.NotNull(valueSelector);
			if (!sources.Any()) return CrossDictionary<TOuterKey, TInnerKey, TResult>.Create();
			Func<TResult> seedSelector = OperationInfo.Zero<TResult>;
			Func<TResult, TSource, TOuterKey, TInnerKey, TResult> selector = (s, next, outerKey, innerKey) => OperationInfo.Invoke.Add(s, valueSelector(next));
			var result = sources.AggregateGroupCross(outerKeySelector, innerKeySelector, seedSelector, selector);
			return result;
		}

		#endregion

		#region Span

		/// <summary>
		/// Returns the maximum minus the minimum under comparison, or the default comparer if none
		/// is given. An empty sequence gives 0 and a single item gives item - item. For example,
		/// {3, 9, 5} gives 6.
		/// </summary>
		public static TSource Span<TSource>(this IEnumerable<TSource> sources, Comparison<TSource> comparison = null)
		{
			var fixedOp = OperationInfo.Info<TSource>();
			var subtract = fixedOp.Subtract;
			Checker.StateTrue(subtract != null);
			comparison = comparison ?? fixedOp.Compare;
			using (var enumerator = sources.GetEnumerator())
			{
				if (!enumerator.MoveNext())
				{
					return fixedOp.ConstInt(0);
				}
				var max = enumerator.Current;
				var min = enumerator.Current;
				while (enumerator.MoveNext())
				{
					if (comparison(max, enumerator.Current) < 0)
					{
						max = enumerator.Current;
					}
					if (comparison(min, enumerator.Current) > 0)
					{
						min = enumerator.Current;
					}
				}
				var result = subtract(max, min);
				return result;
			}
		}

		#endregion

		#region MinMaxBy

		/// <summary>
		/// Negating the comparison turns the maximum search into a minimum search, so ties are
		/// still all returned.
		/// </summary>
		public static IEnumerable<TSource> MinBy<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector)
		{
			var result = sources.MaxBy(keySelector, (x, y) => -OperationInfo.Info<TKey>().Compare(x, y));
			return result;
		}

		public static IEnumerable<TSource> MaxBy<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector)
		{
			var result = sources.MaxBy(keySelector, OperationInfo.Info<TKey>().Compare);
			return result;
		}

		public static IEnumerable<TSource> MaxBy<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Comparison<TKey> comparison)
		{
			Checker.NotNull(sources);
			Checker.ArgumentNotNull(keySelector);
			Checker.ArgumentNotNull(comparison);
			return sources.MaxByCore(keySelector, comparison);
		}

		/// <summary>
		/// Returns every item that shares the greatest key, in source order. An empty input gives
		/// an empty result. This runs eagerly, unlike a deferred query.
		/// </summary>
		private static IEnumerable<TSource> MaxByCore<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, TKey> keySelector, Comparison<TKey> comparison)
		{
			var items = new Queue<TSource>();
			using (var enumerator = sources.GetEnumerator())
			{
				if (!enumerator.MoveNext())
					return items;
				var max = keySelector(enumerator.Current);
				items.Enqueue(enumerator.Current);
				while (enumerator.MoveNext())
				{
					var next = keySelector(enumerator.Current);
					var compare = comparison(max, next);
					if (compare > 0) continue;
					if (compare < 0)
					{
						max = next;
						// A strictly greater key drops the items queued so far, but items with an
						// equal key are kept.
						items.Clear();
					}
					items.Enqueue(enumerator.Current);
				}
				return items;
			}
		}

		#endregion

		#region Indexed

		public static IEnumerable<Indexed<TSource>> Indexed<TSource>(this IEnumerable<TSource> sources)
		{
			var result = sources.Select((item, index) => new Indexed<TSource>(index, item));
			return result;
		}

		/// <summary>
		/// At least one of the two predicates must be given. The one left out never increments the
		/// index.
		/// </summary>
		public static IEnumerable<Indexed<TSource>> Indexed<TSource>(this IEnumerable<TSource> sources, Func<TSource, bool> isPreviousIncriment = null, Func<TSource, bool> isNextIncriment = null)
		{
			Checker.ArgumentNotNull(isPreviousIncriment ?? isNextIncriment);
			isPreviousIncriment = isPreviousIncriment ?? ((_) => false);
			isNextIncriment = isNextIncriment ?? ((_) => false);
			var result = sources.IndexedCore(isPreviousIncriment, isNextIncriment);
			return result;
		}

		private static IEnumerable<Indexed<TSource>> IndexedCore<TSource>(this IEnumerable<TSource> sources, Func<TSource, bool> isPreviousIncriment, Func<TSource, bool> isNextIncriment)
		{
			var index = 0;
			foreach (var item in sources)
			{
				// The previous-predicate moves the index before the item is numbered, and the
				// next-predicate moves it after. For example, with next-predicate "x == 0", the
				// items {0, 5, 0, 7} get the indexes 0, 1, 1, 2.
				if (isPreviousIncriment(item))
					index++;
				yield return new Indexed<TSource>(index, item);
				if (isNextIncriment(item))
					index++;
			}
		}

		#endregion

		#region SelectKeys

#if PELSAVAN_REPEATS // repeat of the member in Enumerable2.Keys.cs (kept there, checks both arguments); not built
		/// <summary>
		/// Keys may collide after mapping, and the result is a plain sequence, so duplicates are
		/// kept.
		/// </summary>
		public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TKeyResult> keySelector)
		{
			Checker.ArgumentNotNull(keySelector);
			var result = pairs.Select(pair =>
				TypeInference.KeyValuePair(keySelector(pair.Key), pair.Value));
			return result;
		}
#endif

#if PELSAVAN_REPEATS // repeat of the member in Enumerable2.Keys.cs (kept there, checks both arguments); not built
		public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, int, TKeyResult> keySelector)
		{
			Checker.ArgumentNotNull(keySelector);
			var result = pairs.Select((pair, i) => TypeInference.KeyValuePair(keySelector(pair.Key, i), pair.Value));
			return result;
		}
#endif

#if PELSAVAN_REPEATS // repeat of the member in Enumerable2.Keys.cs (kept there, checks both arguments); not built
		public static IEnumerable<KeyValuePair<TKeyResult, TValue>> SelectKeys<TKey, TValue, TKeyResult>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TValue, int, TKeyResult> keySelector)
		{
			Checker.ArgumentNotNull(keySelector);
			var result = pairs.Select((pair, i) =>
			   TypeInference.KeyValuePair(keySelector(pair.Key, pair.Value, i), pair.Value));
			return result;
		}
#endif

		#endregion

		#endregion
	}
}
