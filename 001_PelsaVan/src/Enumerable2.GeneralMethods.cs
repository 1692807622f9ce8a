using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections;

using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	///<summary>提供类型 System.Linq.Enumerable 的扩展方法。</summary>
	///<remarks>如果在本类中找不到需要的方法，请到泛型集合类 PelsaVan.Collections.Generic.VeiledList 中找找。</remarks>
	public static partial class Enumerable2
	{
		#region methods
		#region 一般处理方法

		#region 随机取数
		[ThreadStatic]
		private static Random threadInstance;
		/// <summary>
		/// 线程安全的随机数发生器。
		/// </summary>
		public static Random ThreadSafeRandom
		{
			get
			{
				// The field is [ThreadStatic], so each thread creates and keeps its own Random.
				// The instance is not shared between threads.
				var lvRandomObj = threadInstance;
				if (lvRandomObj == null)
				{
					int seed;
					// The seed comes from a new Guid instead of the clock. Threads that start at
					// the same moment therefore do not get identical sequences.
					seed = Guid.NewGuid().GetHashCode();
					{
						lvRandomObj = new Random(seed);
						threadInstance = lvRandomObj;
					}
				}

				return lvRandomObj;
			}
		}
		#endregion

		#region ConvertAll
		/// <summary>
		/// 使用指定的方法，将一系列的对象转换为另一系列的对象所组成的枚举序列。
		/// </summary>
		/// <typeparam name="TInput"></typeparam>
		/// <typeparam name="TOutput"></typeparam>
		/// <param name="source"></param>
		/// <param name="converter">指定方法。</param>
		public static IEnumerable<TOutput> Convert<TInput, TOutput>(this IEnumerable<TInput> source, Func<TInput, TOutput> converter)
		{
			return from item in source
				   select converter(item);
		}

		/// <summary>
		/// 使用指定方法将数组转换为一个新的数组。
		/// </summary>
		/// <typeparam name="TInput">数组中的元素类型。</typeparam>
		/// <typeparam name="TOutput">欲建立的数组中的元素类型。</typeparam>
		/// <param name="input">欲转换的数组。</param>
		/// <param name="converter">一个负责将 TInput 转换为 TOutput 的方法。</param>
		/// <returns>一个由 converter 指定的方法转换而成的元素类型为 TOutput 的数组。</returns>
		public static TOutput[] ConvertAll<TInput, TOutput>(
			TInput[] input,
			Func<TInput, TOutput> converter)
		{
			if (input == null)
				throw new ArgumentNullException("input");

			if (converter == null)
				throw new ArgumentNullException("converter");

			TOutput[] output = new TOutput[input.Length];
			for (int i = 0; i < output.Length; i++)
			{
				output[i] = converter(input[i]);
			}

			return output;
		}
		#endregion

		#region IndexOf
		/// <summary>
		/// 测试集合中是否存在同时与指定集合相等的元素，并返回它的索引值；如果不存在，则返回 -1。
		/// </summary>
		/// <typeparam name="TSource">序列的类型。</typeparam>
		/// <param name="source">欲进行搜索的序列。</param>
		/// <param name="element">指定的单个元素。</param>
		/// <returns>如果集合中存在与指定元素相同的元素，则为出现的第一个位置的从零开始的索引；如果不存在，则为 -1。</returns>
		public static int IndexOf<TSource>(this IEnumerable<TSource> source, TSource element)
		{
			int index = 0;

			foreach (var item in source)
			{
				// object.Equals treats two nulls as equal and uses the element's own Equals
				// override. It does not use IEquatable<T> or a custom comparer.
				if (object.Equals(item, element))
				{
					return index;
				}

				index++;
			}

			return -1;
		}
		#endregion

		#region Exchange
		/// <summary>
		/// 交换集合中指定两个索引值处的元素。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="source"></param>
		/// <param name="index1"></param>
		/// <param name="index2"></param>
		public static void Exchange<TSource>(this IList<TSource> source, int index1, int index2)
		{
			TSource item = source[index1];
			source[index1] = source[index2];
			source[index2] = item;
		}
		#endregion

		#region 筛选
		/// <summary>
		/// 返回键不在指定键集合中的所有键值对。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TKey"></typeparam>
		/// <param name="first">欲筛选的键值对序列。</param>
		/// <param name="second">欲排除的键。</param>
		/// <returns>键不在 second 中的键值对。</returns>
		public static IEnumerable<KeyValuePair<TKey, TSource>> ExceptKeys<TSource, TKey>(this IEnumerable<KeyValuePair<TKey, TSource>> first, IEnumerable<TKey> second)
		{
			// second is re-enumerated for every pair. A lazy or single-use sequence passed as
			// second is therefore evaluated repeatedly.
			return first.Where(item => !second.Contains(item.Key));
		}

		/// <summary>
		/// 返回序列中除指定索引位置之外的元素。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="source"></param>
		/// <param name="indexes">欲排除的从零开始的索引值。</param>
		/// <returns>不在指定索引位置的元素。</returns>
		public static IEnumerable<TSource> ExceptAt<TSource>(this IEnumerable<TSource> source, params int[] indexes)
		{
			// The indexes array is searched linearly for each element, so the cost is length times
			// indexes.Length. Duplicate indexes have no extra effect.
			return source.Where((item, index) => !indexes.Contains(index));
		}

		/// <summary>
		/// 返回序列中位于指定索引位置的元素。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="source"></param>
		/// <param name="indexes">欲选取的从零开始的索引值。</param>
		/// <returns>位于指定索引位置的元素。</returns>
		public static IEnumerable<TSource> SelectAt<TSource>(this IEnumerable<TSource> source, params int[] indexes)
		{
			return source.Where((item, index) => indexes.Contains(index));
		}

		/// <summary>
		/// 反复地从序列中先取出 taking 个元素，再跳过 skipping 个元素，直到序列结束。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="sources"></param>
		/// <param name="skipping">每次跳过的元素个数。</param>
		/// <param name="taking">每次取出的元素个数。</param>
		/// <returns>取出的元素。</returns>
		public static IEnumerable<TSource> TakeSkip<TSource>(this IEnumerable<TSource> sources, int skipping, int taking)
		{
			// The enumerator is disposed when iteration ends or when the caller stops early.
			// Nothing runs until the result is enumerated. With taking <= 0 and skipping <= 0 this
			// loops forever.
			using (IEnumerator<TSource> enumerator = sources.GetEnumerator())
			{
				while (true)
				{
					// Each round takes first, then skips. With skipping = 1 and taking = 2, the
					// sequence 1..7 yields 1, 2, 4, 5, 7.
					for (int taken = 0; taken < taking; taken++)
					{
						if (!enumerator.MoveNext())
							yield break;

						yield return enumerator.Current;
					}

					for (int i = 0; i < skipping; i++)
					{
						if (!enumerator.MoveNext())
							yield break;
					}
				}
			}
		}

#if PELSAVAN_REPEATS // repeat of SkipLast in Enumerable2.SelectAndFilter.cs (kept there, checks its arguments); not built
		/// <summary>
		/// 返回序列中除最后 count 个元素之外的所有元素。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="items"></param>
		/// <param name="count">末尾欲省略的元素个数。</param>
		/// <returns>除最后 count 个元素之外的元素。</returns>
		public static IEnumerable<TSource> SkipLast<TSource>(this IEnumerable<TSource> items, int count)
		{
			// The queue holds at most count + 1 items, so memory stays bounded by count rather
			// than by the length of the sequence. A negative count throws here.
			Queue<TSource> buffer = new Queue<TSource>(count + 1);

			foreach (TSource item in items)
			{
				buffer.Enqueue(item);

				// An item is released only once count newer items have followed it. The last count
				// items therefore remain buffered and are never yielded.
				if (buffer.Count > count)
				{
					yield return buffer.Dequeue();
				}
			}
		}
#endif
		#endregion

		#region Reset
#if PELSAVAN_REPEATS // repeat of Reset in Enumerable2.ZipAndAggregateGroup.cs (kept there, tries IEnumerator.Reset first); not built
		/// <summary>
		/// 强制将一个枚举数重置。成功返回新的枚举数；失败返回 null 。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="numerator"></param>
		/// <param name="source"></param>
		/// <returns></returns>
		public static IEnumerator<T> Reset<T>(this IEnumerator<T> numerator, IEnumerable<T> source)
		{
			// The enumerator passed in is ignored and is not disposed. A fresh one is obtained
			// from source.
			return source == null ? null : source.GetEnumerator();
		}
#endif
		#endregion

		#region ToFormatString
		///<summary>以特定文化信息的格式返回当前集合的值。</summary>
		///<typeparam name="T"></typeparam>
		///<param name="source">当前集合。</param>
		///<param name="format">指定每个值的输出格式。</param>
		///<param name="provider">指定文化格式信息。</param>
		///<returns>格式化后的字符串序列。</returns>
		public static IEnumerable<string> ToFormatString<T>(this IEnumerable<T> source, string format, IFormatProvider provider)
			where T : IFormattable
		{
			return from item in source
				   select item == null ? null : item.ToString(format, provider);
		}
		#endregion

		#region 多维数组

		#region AsTable

		/// <summary>
		/// 按行返回该二维数组中的元素：第0项为第0行中的元素，第1项为第1行中的元素。
		/// </summary>
		/// <typeparam name="T">数组中的元素类型。</typeparam>
		/// <param name="array">检索的对象。</param>
		/// <returns>由每一行中的元素组成的序列。</returns>
		public static IEnumerable<IEnumerable<T>> AsIRow<T>(this T[,] array)
		{
			// GetUpperBound + 1 equals the length only for arrays with zero lower bounds. The
			// indexer below assumes indices start at 0.
			int dim_i = array.GetUpperBound(0) + 1;
			int dim_j = array.GetUpperBound(1) + 1;

			// The result is lazy: rows read the array when enumerated, so later writes to the
			// array are visible.
			return from i in Enumerable.Range(0, dim_i)
				   select from j in Enumerable.Range(0, dim_j)
						  select array[i, j];
		}

		/// <summary>
		/// 按列返回该二维数组中的元素：第0项为第0列中的元素，第1项为第1列中的元素。
		/// </summary>
		/// <typeparam name="T">数组中的元素类型。</typeparam>
		/// <param name="array">检索的对象。</param>
		/// <returns>由每一列中的元素组成的序列。</returns>
		public static IEnumerable<IEnumerable<T>> AsJCol<T>(this T[,] array)
		{
			int dim_i = array.GetUpperBound(0) + 1;
			int dim_j = array.GetUpperBound(1) + 1;

			return from j in Enumerable.Range(0, dim_j)
				   select from i in Enumerable.Range(0, dim_i)
						  select array[i, j];
		}

		#endregion

		#endregion
		#endregion

		#region ToSingleBlock
		/// <summary>
		/// 按照互斥不相交原则合并两个数组。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="firsts"></param>
		/// <param name="seconds"></param>
		/// <returns></returns>
		public static IEnumerable<T> ToSingleBlock<T>(this IEnumerable<T> firsts, IEnumerable<T> seconds)
		{
			// Distinct also collapses duplicates within a single input. The order is first
			// appearance across firsts and then seconds.
			return firsts.Concat(seconds).Distinct();
		}
		#endregion

		#region Merge
#if PELSAVAN_REPEATS // repeat of Merge in Enumerable2.ZipAndAggregateGroup.cs (kept there, checks its arguments); not built
		/// <summary>
		/// 按照指定的方法合并两个有序序列。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="first">第一个序列。</param>
		/// <param name="second">第二个序列。</param>
		/// <param name="get1stItem">返回 true 时先取第一个序列的当前元素，否则先取第二个序列的当前元素。</param>
		/// <returns>合并后的序列。</returns>
		public static IEnumerable<TSource> Merge<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> get1stItem)
		{
			using (IEnumerator<TSource> firstEnumerator = first.GetEnumerator())
			using (IEnumerator<TSource> secondEnumerator = second.GetEnumerator())
			{
				// An empty first sequence means the second is passed through unchanged. The
				// predicate is never called.
				if (!firstEnumerator.MoveNext())
				{
					while (secondEnumerator.MoveNext())
					{
						yield return secondEnumerator.Current;
					}

					yield break;
				}

				// At this point firstEnumerator is already positioned on its first element. A
				// do-while is used so that element is yielded before moving on.
				if (!secondEnumerator.MoveNext())
				{
					do
					{
						yield return firstEnumerator.Current;
					}
					while (firstEnumerator.MoveNext());

					yield break;
				}

				while (true)
				{
					// Each input is assumed to be already ordered consistently with get1stItem.
					// The output is then ordered too. The merge is stable toward whichever side
					// the predicate favours on ties.
					if (get1stItem(firstEnumerator.Current, secondEnumerator.Current))
					{
						yield return firstEnumerator.Current;

						// Once one side is exhausted, the other side's current element has not
						// been yielded yet. The do-while emits it first, then drains the
						// remainder.
						if (!firstEnumerator.MoveNext())
						{
							do
							{
								yield return secondEnumerator.Current;
							}
							while (secondEnumerator.MoveNext());

							yield break;
						}
					}
					else
					{
						yield return secondEnumerator.Current;

						if (!secondEnumerator.MoveNext())
						{
							do
							{
								yield return firstEnumerator.Current;
							}
							while (firstEnumerator.MoveNext());

							yield break;
						}
					}
				}
			}
		}
#endif
		#endregion

		#region AddLast
		/// <summary>
		/// 将节点引用加入最后。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list">欲添加节点的链表。</param>
		/// <param name="reference">指定的节点引用。</param>
		/// <returns>添加的节点。</returns>
		public static LinkedListNode<T> AddLast<T>(this LinkedList<T> list, LinkedListNode<T> reference)
		{
			// A new node holding the same value is added. The reference node itself stays in
			// whatever list owns it.
			return list.AddLast(reference.Value);
		}
		#endregion

		#region MoveNodeTo
		/// <summary>
		/// 移动指定的节点（多个）至一个链表的末尾。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list">欲移至的链表。</param>
		/// <param name="items">欲移动的节点。</param>
		public static void MoveNodeToLast<T>(this LinkedList<T> list, params LinkedListNode<T>[] items)
		{
			foreach (var item in items)
			{
				// Remove throws if the node does not belong to this list. The value is re-added as
				// a new node, so callers' references to the old node become detached.
				list.Remove(item);
				list.AddLast(item.Value);
			}
		}

		/// <summary>
		/// 移动指定的节点至一个链表的末尾。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list">欲移至的链表。</param>
		/// <param name="item">欲移动的节点。</param>
		public static void MoveNodeToLast<T>(this LinkedList<T> list, LinkedListNode<T> item)
		{
			list.Remove(item);
			list.AddLast(item.Value);
		}

		/// <summary>
		/// 移动指定的节点（多个）至一个链表的开始。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list">欲移至的链表。</param>
		/// <param name="items">欲移动的节点。</param>
		public static void MoveNodeToFirst<T>(this LinkedList<T> list, params LinkedListNode<T>[] items)
		{
			foreach (var item in items)
			{
				// Each item is moved to the front in turn, so the items end up in reverse of the
				// order given.
				list.Remove(item);
				list.AddFirst(item.Value);
			}
		}

		/// <summary>
		/// 移动指定的节点至一个链表的开始。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list">欲移至的链表。</param>
		/// <param name="item">欲移动的节点。</param>
		public static void MoveNodeToFirst<T>(this LinkedList<T> list, LinkedListNode<T> item)
		{
			list.Remove(item);
			list.AddFirst(item.Value);
		}
		#endregion

		#region 链表遍历
		/// <summary>
		/// 对链表中每两个不同位置的节点（前者在前，后者在后）的值应用指定的方法，并逐个返回结果。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="list">欲遍历的链表。</param>
		/// <param name="function">作用于两个节点值的方法。</param>
		/// <returns>所有结果组成的序列。</returns>
		public static IEnumerable<TResult> SelectPairs<T, TResult>(this LinkedList<T> list, Func<T, T, TResult> function)
		{
			// Each unordered pair of nodes is visited once, with the earlier node passed first. n
			// nodes give n(n-1)/2 calls.
			for (LinkedListNode<T> former = list.First; former != null; former = former.Next)
			{
				for (LinkedListNode<T> latter = former.Next; latter != null; latter = latter.Next)
				{
					yield return function(former.Value, latter.Value);
				}
			}
		}

		/// <summary>
		/// 从指定节点开始，向链表末尾逐个返回节点（包括指定节点）。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node">开始的节点。</param>
		/// <returns>节点序列。</returns>
		public static IEnumerable<LinkedListNode<T>> EnumerateForward<T>(this LinkedListNode<T> node)
		{
			while (node != null)
			{
				yield return node;
				node = node.Next;
			}
		}

		/// <summary>
		/// 从指定节点开始，向链表开头逐个返回节点（包括指定节点）。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="node">开始的节点。</param>
		/// <returns>节点序列。</returns>
		public static IEnumerable<LinkedListNode<T>> EnumerateBackward<T>(this LinkedListNode<T> node)
		{
			while (node != null)
			{
				yield return node;
				node = node.Previous;
			}
		}
		#endregion

		#region PositionOf
		//查找链表中具有指定值的第一个节点。如果没有找到，则节点引用为 null，且索引值为 -1。
		/// <summary>
		/// 查找链表中具有指定值的第一个节点。如果没有找到，则节点引用为 null，且索引值为 -1。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list">欲查找的链表。</param>
		/// <param name="item">指定的值。</param>
		/// <param name="index">从零开始的索引值。</param>
		/// <returns>节点引用。</returns>
		public static LinkedListNode<T> PositionOf<T>(this LinkedList<T> list, T item, out int index)
		{
			// index counts the nodes passed, so it is the zero-based position when a match is
			// found. It is -1 only when no node matches.
			index = 0;

			LinkedListNode<T> node = list.First;

			while (node != null)
			{
				if (object.Equals(node.Value, item))
				{
					return node;
				}

				node = node.Next;
				index++;
			}

			index = -1;
			return null;
		}
		#endregion

		#region AsCast
		/// <summary>
		/// 通过使用指定的 PelsaVan.Collections.Generic.ICast<T> 将当前的 Index<T> 类进行转换。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="list"></param>
		/// <returns></returns>
		public static IVector<T> AsVector<T>(this IList<T> list)
		{
			return list.IsReadOnly ? TypeInference.ReturnAs<IVector<T>>(new VeiledListArrayOut<T>(list))
								   : new VeiledListArray<T>(list);
		}
		#endregion

		#region ZipToArray

		/// <summary>
		/// 对两个集合的对应位置的元素应用指定的函数以产生相应位置的以这些结果组成的新的集合序列。
		/// </summary>
		/// <typeparam name="TFirst"></typeparam>
		/// <typeparam name="TSecond"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <param name="resultSelector"></param>
		/// <returns></returns>
		public static IEnumerable<TResult> ZipToOneDimension<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, int, TResult> resultSelector)
		{
			// Each element of second is paired with its zero-based position. The position becomes
			// the int third argument of resultSelector.
			var lvSecond = second.Select((item, index) => new KeyValuePair<int, TSecond>(index, item));

			return first.ZipToOneDimension(lvSecond, resultSelector);
		}
		/// <summary>
		/// 对两个集合的对应位置的元素应用指定的函数以产生相应位置的以这些结果组成的新的集合序列。
		/// </summary>
		/// <typeparam name="TFirst"></typeparam>
		/// <typeparam name="TSecond"></typeparam>
		/// <typeparam name="TThird"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <param name="resultSelector"></param>
		/// <returns></returns>
		public static IEnumerable<TResult> ZipToOneDimension<TFirst, TSecond, TThird, TResult>(this IEnumerable<TFirst> first, IEnumerable<KeyValuePair<TThird, TSecond>> second, Func<TFirst, TSecond, TThird, TResult> resultSelector)
		{
			// Zip stops at the shorter sequence, so any extra elements are dropped.
			return first.Zip(second, (f, st) => resultSelector(f, st.Value, st.Key));
		}

		#endregion

		#region SelectCyclicPairs
		/// <summary>
		/// 先对序列中相邻的元素两两应用指定的方法，再从序列开头循环地继续组合元素，并逐个返回结果。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="sources">欲组合的序列。</param>
		/// <param name="resultSelector">作用于两个元素的方法。</param>
		/// <returns>所有结果组成的序列。</returns>
		public static IEnumerable<TResult> SelectCyclicPairs<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TSource, TResult> resultSelector)
		{
			// Both enumerators come from the same source. If the source hands back one shared
			// enumerator (same reference), the two cursors cannot advance independently, so the
			// method stops without yielding.
			IEnumerator<TSource> leading = sources.GetEnumerator();
			IEnumerator<TSource> following = sources.GetEnumerator();

			try
			{
				if (object.ReferenceEquals(leading, following) || !leading.MoveNext())
					yield break;

				long count = 1L;

				// First pass pairs each element with its predecessor: leading runs one ahead of
				// following. For a, b, c this yields (b, a), (c, b). count ends equal to the
				// number of elements, here 3.
				while (leading.MoveNext())
				{
					if (following.MoveNext())
					{
						count++;
						yield return resultSelector(leading.Current, following.Current);
					}
				}

				// The leading cursor is restarted, while following stays on the last element. The
				// pair yielded next is (first, last), which closes the cycle: (a, c) for a, b, c.
				leading = Enumerable2.Reset(leading, sources);

				if (!leading.MoveNext() || !following.MoveNext())
					yield break;

				yield return resultSelector(leading.Current, following.Current);

				// Target number of results is n(n-1)/2, the count of unordered pairs. For n = 4
				// that is 6: the first pass gives 3 and the wrap gives 1, so the loop supplies the
				// rest. For n = 1 or 2 the total is 0 or 1, which is not above count, so the loop
				// does not run.
				long total = count * (count - 1L) / 2L;

				// The loop variable is reused. count already reflects the results yielded so far,
				// minus the wrap pair, and each turn yields one more.
				for (; count < total; count++)
				{
					if (!leading.MoveNext())
					{
						leading = Enumerable2.Reset(leading, sources);
						leading.MoveNext();
					}

					// When following runs out, leading takes an extra step before following
					// restarts, which widens the gap between the two cursors by one. If leading
					// cannot step, the method ends early.
					if (!following.MoveNext())
					{
						if (!leading.MoveNext())
							yield break;

						following = Enumerable2.Reset(following, sources);
						following.MoveNext();
					}

					yield return resultSelector(leading.Current, following.Current);
				}
			}
			finally
			{
				leading.Dispose();
				following.Dispose();
			}
		}
		#endregion

		#region ZipOffset

		#region 相同集合不同的开头

		/// <summary>
		/// 将序列中的每个值作为多个序列的首值，返回相应个数的序列。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="sources"></param>
		/// <param name="indexes"></param>
		/// <returns></returns>
		public static IEnumerable<IEnumerable<TSource>> ZipOffset<TSource>(this IEnumerable<TSource> sources, IEnumerable<int> indexes)
		{
			return Enumerable2.ZipOffset<TSource, IEnumerable<TSource>>(sources, indexes, OperationInfoConverter.NoChange<IEnumerable<TSource>>());
		}

#if PELSAVAN_REPEATS // repeat of ZipOffset in Enumerable2.ZipAndAggregateGroup.cs (kept there: sliding windows its callers use); not built
		/// <summary>
		/// 将序列中的每个值作为多个序列的首值，返回相应个数的序列。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="sources"></param>
		/// <param name="converter"></param>
		/// <param name="indexes"></param>
		/// <returns></returns>
		public static IEnumerable<TResult> ZipOffset<TSource, TResult>(this IEnumerable<TSource> sources, IEnumerable<int> indexes, Func<IEnumerable<TSource>, TResult> converter)
		{
			// Each index produces a rotation: index 2 over a, b, c, d gives c, d, a, b. sources is
			// enumerated twice per rotation.
			return from index in indexes
				   select converter(sources.Skip(index).Concat(sources.Take(index)));
		}
#endif
		#endregion

		#region 不同集合相同的开头

		/// <summary>
		/// 将所有序列转化为另一种序列之后，按照相同的索引位置组成新的序列，并将它们逐个返回。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="sources">resultSelector 操作的对象。</param>
		/// <param name="resultSelector">将所有序列的相同位置进行进一步操作的方法。</param>
		/// <returns>按照相同的索引位置组成新的序列，并将它们逐个返回。</returns>
		public static IEnumerable<TResult> ZipOffset<TSource, TResult>(this IEnumerable<IEnumerable<TSource>> sources, Func<TSource[], TResult> resultSelector)
		{
			return sources.Zip().Select(z => z.ToArray()).Select(resultSelector);
		}

		/// <summary>
		/// 将所有序列转化为另一种序列之后，按照相同的索引位置组成新的序列，并将它们逐个返回。
		/// </summary>
		/// <typeparam name="TSource"></typeparam>
		/// <param name="sources">resultSelector 操作的对象。</param>
		/// <returns>按照相同的索引位置组成新的序列，并将它们逐个返回。</returns>
		public static IEnumerable<TSource[]> ZipOffset<TSource>(this IEnumerable<IEnumerable<TSource>> sources)
		{
			return sources.Zip().Select(z => z.ToArray());
		}
		#endregion
		#endregion
		#endregion
	}
}
