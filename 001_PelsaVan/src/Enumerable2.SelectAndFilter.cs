using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		#region Mulit Dimensional Arrays
		/// <summary>
		/// Turns each inner sequence into a projected sequence lazily; the outer and inner
		/// sequences are both re-enumerated every time the result is read.
		/// </summary>
		public static IEnumerable<IEnumerable<TResult>> SelectDeep<TSource, TResult>(
			this IEnumerable<IEnumerable<TSource>> sources, Func<TSource, TResult> selector)
		{
			return sources.Select(sequence => sequence.Select(selector));
		}
		#endregion

		/// <summary>
		/// Recursively flattens nested IEnumerable values and keeps only items of type TResult;
		/// other objects contribute an empty sequence and nulls are dropped by the final Where.
		/// </summary>
		public static IEnumerable<TResult> ManyAs<TResult>(this IEnumerable items)
			where TResult : class
		{
			// The IEnumerable case is tried before TResult, so an item that is both is flattened
			// rather than returned whole.
			return items.Cast<object>().SelectMany(obj => TypeInference.Cache(obj)
				.TypeSwitch(Enumerable.Empty<TResult>())
					.Case<IEnumerable>(ManyAs<TResult>)
					.Case<TResult>(TypeInference.Enumerate<TResult>)
					.Result
				).Where();
		}
		/// <summary>从任意数量的 System.Collections.Generic.IEnumerable&lt;TSource&gt; 连接。</summary>
		/// <returns>包含来自输入序列的合并元素的 System.Collections.Generic.IEnumerable&lt;T&gt;。</returns>
		/// <param name="sources">枚举 IEnumerable&lt;T&gt; 对象的序列，该序列的 IEnumerable&lt;T&gt; 对象将被平整。</param>
		/// <typeparam name="TSource">输入 IEnumerable&lt;IEnumerable&lt;TSource&gt;&gt; 的类型参数。</typeparam>
		public static IEnumerable<TSource> SelectMany<TSource>(this IEnumerable<IEnumerable<TSource>> sources)
		{
			return sources.SelectMany(OperationInfoConverter.NoChange<IEnumerable<TSource>>());
		}

		/// <summary>简单递归选择器的实现。</summary>
		/// <typeparam name="TSource">输入枚举参数</typeparam>
		/// <param name="sources">输入枚举</param>
		/// <param name="selector">选择器</param>
		public static IEnumerable<TSource> SelectAll<TSource>(this IEnumerable<TSource> sources, Func<TSource, IEnumerable<TSource>> selector)
		{
			Checker.NotNull(sources, 1);
			Checker.ArgumentNotNull(selector, 1);

			// Walks a graph breadth-first from the sources; items already yielded are never
			// yielded again, so cycles end the loop instead of recursing forever.
			return SelectAllCore(sources, selector, t => t.Distinct(), (t1, t2) => t1.Except(t2));
		}

		public static IEnumerable<TSource> SelectAll<TSource, TKey>(this IEnumerable<TSource> sources, Func<TSource, IEnumerable<TSource>> selector, Func<TSource, TKey> keySelector)
		{
			Checker.NotNull(sources, 1);
			Checker.ArgumentNotNull(selector, 1);
			Checker.ArgumentNotNull(keySelector, 1);

			// Same walk, but identity is decided by keySelector, so two different items with equal
			// keys count as one.
			return SelectAllCore(sources, selector, seq => seq.Distinct(keySelector), (seq, remove) => seq.Except(remove.Select(keySelector), keySelector));
		}

		private static IEnumerable<TSource> SelectAllCore<TSource>(this IEnumerable<TSource> sources, Func<TSource, IEnumerable<TSource>> selector,
																	Func<IEnumerable<TSource>, IEnumerable<TSource>> distinctMethod, Func<IEnumerable<TSource>, IEnumerable<TSource>, IEnumerable<TSource>> exceptMethod)
		{
			Queue<TSource> exist_items = new Queue<TSource>();

			IEnumerable<TSource> add_items = sources;
			bool continue_loop = true;

			while(continue_loop)
			{
				IEnumerable<TSource> selected_items = Enumerable.Empty<TSource>();

				continue_loop = false;
				// The queue of yielded items is read lazily by exceptMethod, so items enqueued
				// during this pass are excluded from later passes only.
				foreach(TSource item in exceptMethod(distinctMethod(add_items), exist_items))
				{
					// Children are collected for the next pass rather than followed now, which
					// gives level-by-level order.
					selected_items = selected_items.Concat(selector(item));
					// Stops once a whole pass yields nothing new, including when the sources are
					// empty.
					continue_loop = true;
					exist_items.Enqueue(item);

					yield return item;
				}

				add_items = selected_items;
			}
		}

		public static IEnumerable<TSource> SelectAt<TSource>(this IEnumerable<TSource> items, int index, Func<TSource, TSource> selector)
		{
			Checker.NotNull(items, 1);
			Checker.ArgumentNotNull(selector, 1);

			// An index outside the sequence simply never matches, so the sequence passes through
			// unchanged.
			return items.Select((item, i) => i == index ? selector(item) : item);
		}

		public static IEnumerable<TResult> SelectWithPrevious<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TResult> firstResult, Func<TResult, TSource, TResult> selector, TResult initialSeed = default(TResult))
		{
			Checker.NotNull(sources, 1);
			Checker.ArgumentNotNull(selector, 1);

			return sources.SelectWithPreviousCore(firstResult, selector, initialSeed);
		}

		private static IEnumerable<TResult> SelectWithPreviousCore<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TResult> firstResult, Func<TResult, TSource, TResult> selector, TResult initialSeed)
		{
			using(IEnumerator<TSource> erator = sources.GetEnumerator())
			{
				if(!erator.MoveNext())
					yield break;

				// The first element goes through firstResult or, without one, is paired with
				// initialSeed; each later element is paired with the previous result.
				TResult seed = firstResult != null ? firstResult(erator.Current) : selector(initialSeed, erator.Current);
				yield return seed;

				while(erator.MoveNext())
					yield return seed = selector(seed, erator.Current);
			}
		}

		public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource?> sources)
			where TSource : struct
		{
			return sources.Where(item => item.HasValue).Select(item => item.Value);
		}

		public static IEnumerable<TSource> Where<TSource>(this IEnumerable<TSource> sources)
			where TSource : class
		{
			return sources.Where(item => item != null);
		}

		public static IEnumerable<TSource> Distinct<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
		{
			return comparer == null ? source.GroupBy(keySelector).Select(g => g.First())
									: source.GroupBy(keySelector, comparer).Select(g => g.First());
		}
		public static IEnumerable<TSource> Except<TSource, TKey>(this IEnumerable<TSource> first, IEnumerable<TKey> second, Func<TSource, TKey> keySelector)
		{
			return first.ZipKey(keySelector).Where(item => !second.Contains(item.Key)).SelectValue();
		}
		public static IEnumerable<TSource> Except<TSource>(this IEnumerable<TSource> first, TSource second)
		{
			// Removes every occurrence of second, and the result is distinct because
			// Enumerable.Except is used.
			return first.Except(second.Cache().Repeat(1));
		}

		public static IEnumerable<TSource> Skipping<TSource>(this IEnumerable<TSource> sources, int skipping = 1, int taking = 1)
		{
			Checker.NotNull(sources, 1);

			// A non-positive skipping returns the input unchanged, even when taking is also zero
			// or less.
			if(skipping <= 0)
				return sources;

			if(taking <= 0)
				return Enumerable.Empty<TSource>();

			return sources.SkippingCore(skipping, taking);
		}

		private static IEnumerable<TSource> SkippingCore<TSource>(this IEnumerable<TSource> sources, int skipping, int taking)
		{
			using(IEnumerator<TSource> erator = sources.GetEnumerator())
			{
				// Each round drops skipping items, yields one, then drops taking more. For
				// example, with skipping=1 and taking=1 over 0..7 the output is 1, 4, 7.
				while(erator.MoveNext())
				{
					for(int i = 0; i < skipping; i++)
						if(!erator.MoveNext())
							yield break;

					yield return erator.Current;

					for(int i = 0; i < taking; i++)
						if(!erator.MoveNext())
							yield break;
				}
			}
		}

		public static TSource LastOrDefault<TSource>(this IEnumerable<TSource> sources, TSource defaultValue)
		{
			Checker.NotNull(sources, 1);

			var last = defaultValue;
			foreach(var item in sources)
				last = item;

			return last;
		}

		public static TSource FirstOrDefault<TSource>(this IEnumerable<TSource> sources, TSource defaultValue)
		{
			Checker.NotNull(sources, 1);

			foreach(var first in sources)
				return first;

			return defaultValue;
		}

		public static IEnumerable<TSource> SkipAt<TSource>(this IEnumerable<TSource> items, params int[] indexes)
		{
			Checker.NotNull(items, 1);
			Checker.ArgumentNotNull(indexes, 1);

			return items.Where((item, index) => !indexes.Contains(index));
		}

		public static IEnumerable<TSource> TakeAt<TSource>(this IEnumerable<TSource> items, params int[] indexes)
		{
			Checker.NotNull(items, 1);
			Checker.ArgumentNotNull(indexes, 1);

			return items.Where((item, index) => indexes.Contains(index));
		}

		public static IEnumerable<TSource> SkipLast<TSource>(this IEnumerable<TSource> items, int count)
		{
			Checker.NotNull(items, 1);
			Checker.ArgumentTrue(count >= 0, 1);

			return items.SkipLastCore(count);
		}
		private static IEnumerable<TSource> SkipLastCore<TSource>(this IEnumerable<TSource> items, int count)
		{
			// Holds at most count+1 items; an item is released only once count newer items are
			// known to follow it, which keeps output streaming. For example, with count=2 over
			// 1..5 the output is 1, 2, 3.
			Queue<TSource> queue = new Queue<TSource>(count + 1);
			using(var enumor = items.GetEnumerator())
				while(enumor.MoveNext())
				{
					queue.Enqueue(enumor.Current);
					if(queue.Count > count)
						yield return queue.Dequeue();
				}
		}
		public static IEnumerable<TSource> TakeLast<TSource>(this IEnumerable<TSource> items, int count, bool reverseOrder = false)
		{
			Checker.NotNull(items, 1);
			Checker.ArgumentTrue(count >= 0, 1);
			return reverseOrder
				? new TakeLastReverse<TSource>(items, count)
				: new TakeLastCore<TSource>(items, count);
		}

		public static IEnumerable<string> ToStrings(this IEnumerable items)
		{
			return items.Cast<object>().ToStrings();
		}
		public static IEnumerable<string> ToStrings<T>(this IEnumerable<T> items)
		{
			// Null items stay null in the output instead of throwing.
			return items.Select(item => item == null ? null : OperationInfoConverter.ToStringOrNull(item, item.ToString()));
		}
		public static IEnumerable<string> ToStrings<T>(this IEnumerable<T> items, string format, IFormatProvider provider = null)
			where T : IFormattable
		{
			return items.Select(item => item == null ? null : item.ToString(format, provider));
		}
		public static void Eval<TSource>(this IEnumerable<TSource> sources)
		{
			// Forces enumeration only, so that deferred side effects run.
			foreach(var item in sources) { } // 机遇迭代求值
		}
		public static void Eval<TSource>(this IEnumerable<TSource> sources, Action<TSource> action)
		{
			Checker.ArgumentNotNull(action, 1);

			foreach(var item in sources)
				action(item);
		}

		public static bool All(this IEnumerable<bool> sources)
		{
			Checker.NotNull(sources, 1);

			foreach(var item in sources)
				if(!item) return false;

			return true;
		}

		public static int GetSeqenceHashCode<TSource>(this IEnumerable<TSource> sources)
		{
			if(sources == null)
				return 0;

			int count = 0;
			int buffer = 0;

			foreach(var item in sources)
				if(item != null)
				{
					int sum = item.GetHashCode();
					// The shift amount cycles over 0–31 by position, which makes the hash depend
					// on order; null items are skipped and add nothing to count.
					buffer ^= BitLogic.BitHiShift(sum, sum, count & 31);
					count++;
				}

			// Mixing in the non-null count separates sequences whose shifted hashes cancel out.
			buffer ^= count.GetHashCode();

			return buffer;
		}
		
		public static IEnumerable<string[]> SelectToTextArray(this IEnumerable<IEnumerable<string>> sources, params IEnumerable<string>[] concatInfirst)
		{
			Checker.NotNull(sources, 1);

			// When the inner sequences are already string arrays, they are reused without copying.
			var sources_array = sources as IEnumerable<string[]>;
			if(sources_array != null)
			{
				if(concatInfirst != null && concatInfirst.Length > 0)
				{
					// Extra leading rows are converted to arrays only if they are not arrays
					// already.
					var concates = concatInfirst as string[][] ?? concatInfirst.SelectToTextArray().ToArray();

					sources_array = sources_array.ConcatInFirst(concates);
				}

				// Null rows are dropped on both branches.
				sources_array = sources_array.Where();
			}
			else
			{
				if(concatInfirst != null && concatInfirst.Length > 0)
					sources = sources.ConcatInFirst(concatInfirst);

				// Every remaining inner sequence is copied into a new array.
				sources_array = sources.Where().Select(Enumerable.ToArray);
			}

			return sources_array;
		}
	}
}
