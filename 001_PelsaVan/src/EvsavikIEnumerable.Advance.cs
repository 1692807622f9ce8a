using System;
using System.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		#region Pairs
		public static IEnumerable<TResult> Pairs<T, TResult>(this LinkedList<T> list, Func<T, T, TResult> function)
		{
			Checker.NotNull(list, 1);
			Checker.ArgumentNotNull(function, 1);

			return list.PairsCore(function);
		}

		/// <summary>
		/// Yields each unordered pair once, in list order. For example, a list of n items gives
		/// n(n-1)/2 results, and items are never paired with themselves.
		/// </summary>
		private static IEnumerable<TResult> PairsCore<T, TResult>(this LinkedList<T> list, Func<T, T, TResult> function)
		{
			LinkedListNode<T> node = list.First;
			while(node != null)
			{
				LinkedListNode<T> node_sub = node.Next;
				while(node_sub != null)
				{
					yield return function(node.Value, node_sub.Value);
					node_sub = node_sub.Next;
				}
				node = node.Next;
			}
		}
		#endregion

		#region
		/// <summary>
		/// Includes the starting node and follows Next; a null node yields nothing.
		/// </summary>
		public static IEnumerable<LinkedListNode<T>> AfterAllItems<T>(this LinkedListNode<T> node)
		{
			while(node != null)
			{
				yield return node;
				node = node.Next;
			}
		}

		/// <summary>
		/// Includes the starting node and walks backwards through Previous.
		/// </summary>
		public static IEnumerable<LinkedListNode<T>> BeforeAllItems<T>(this LinkedListNode<T> node)
		{
			while(node != null)
			{
				yield return node;
				node = node.Previous;
			}
		}
		#endregion
	}
}
