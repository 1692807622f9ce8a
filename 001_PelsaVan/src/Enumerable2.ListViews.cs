using PelsaVan.Collections.Generic;
using System;
using System.Collections.Generic;

namespace PelsaVan
{
	public static partial class Enumerable2
	{
		#region SwapReverse
		public static void SwapReverse<T>(this IList<T> list)
		{
			Checker.ArgumentNotNull(list, 1);
			// Arrays report IsReadOnly in some cases but can still be written to, so they are
			// allowed through.
			Checker.ArgumentTrue(!list.IsReadOnly || list is T[], 1);

			int max = list.Count - 1;
			// With an odd count the middle element stays put. For example, Count=5 swaps index
			// pairs (0,4) and (1,3).
			for(int i = 0, count = list.Count / 2; i < count; i++)
			{
				T temp = list[i];
				list[i] = list[max - i];
				list[max - i] = temp;
			}
		}
		#endregion

		#region Casting
		public static ReadOnlyPipeList<TResult> SelectAsList<T, TResult>(this IList<T> list, Func<T, TResult> selector)
		{
			Checker.NotNull(list, 1);
			Checker.ArgumentNotNull(selector, 1);

			return new ReadOnlyPipeListSelect<T, TResult>(list, selector);
		}

		public static ReadOnlyPipeList<TResult> SelectAsList<T, TResult>(this IList<T> list, Func<T, int, TResult> selector)
		{
			Checker.NotNull(list, 1);
			Checker.ArgumentNotNull(selector, 1);

			return new ReadOnlyPipeListSelectWithIndex<T, TResult>(list, selector);
		}

		public static ReadOnlyPipeList<T> ChangeElementAt<T>(this IList<T> list, int index, T element)
		{
			Checker.NotNull(list, 1);
			// The index is checked against the list's count at call time only; the view does not
			// recheck it if the list shrinks later.
			Checker.ArgumentTrue((index >= 0 && index < list.Count), 1);

			return new ReadOnlyPipeListChangeElementAt<T>(list, index, element);
		}
		#endregion

		#region Concat
		public static IList<T> ConcatAsList<T>(this IList<T> first, IList<T> second)
		{
			// As with vectors, an empty or null side returns the other list itself rather than a
			// read-only view.
			if(first == null || first.Count == 0)
				return second;
			if(second == null || second.Count == 0)
				return first;

			return new ReadOnlyPipeListConcat<T>(first, second);
		}
		#endregion

		#region Skip / Take
		public static IList<T> SkipAsList<T>(this IList<T> list, int count)
		{
			Checker.ArgumentTrue(count >= 0, 1);
			// A zero count returns the list itself, which may be writable.
			if(count == 0) return list;

			return new ReadOnlyPipeListSkip<T>(list, count);
		}
		#endregion
	}
}
