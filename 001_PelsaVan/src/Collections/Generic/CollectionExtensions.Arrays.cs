/*
 * Extension helpers that read two-dimensional arrays lazily as rows or as the main diagonal,
 * regroup the flat enumeration of any array into nested sequences shaped by its dimension lengths,
 * and offer try-style lookups by index or through a delegate. GetValuesWeak feeds the lengths from
 * GetDimensionEnum into GetValuesCheck, whose nested sequences all pull from one shared
 * enumerator, while GetHLinesEnum hands each row to GetLineValuesEnum.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
#pragma warning disable 1591// 警告：「パブリック表示されている型またはメンバーに、コードに関するドキュメント コメントがありません: 0000」//How to switch off annoying warning
namespace PelsaVan.Collections.Generic
{
	public delegate bool TryFunc<in TKey, TValue>(TKey key, out TValue value);

	public static partial class CollectionExtensions
	{
		#region GetHLinesEnum
		public static IEnumerable<IEnumerable<T>> GetHLinesEnum<T>(this T[,] array)
		{
			int rowDim = array.GetLength(0);
			int columnDim = array.GetLength(1);

			for (int i = 0; i < rowDim; i++)
				yield return GetLineValuesEnum(array, i, columnDim);
		}
		#endregion

		#region GetHLinesEnum
		public static IEnumerable<IEnumerable<TResult>> GetHLinesEnum<TSource, TResult>(this TSource[,] array, Func<TSource, TResult> selector)
		{
			// Because this runs inside an iterator, the check happens on the first MoveNext, not
			// when GetHLinesEnum is called.
			Checker.ArgumentNotNull(selector, 1, null);

			int rowDim = array.GetLength(0);
			int columnDim = array.GetLength(1);

			for (int i = 0; i < rowDim; i++)
				yield return GetLineValuesEnum(array, i, columnDim, selector);
		}
		#endregion

		#region GetSlashEnum
		public static IEnumerable<T> GetSlashEnum<T>(this T[,] array)
		{
			// Only the square part is walked, so a 2x3 array yields [0,0] and [1,1].
			int len = Math.Min(array.GetLength(0), array.GetLength(1));

			for (int k = 0; k < len; k++)
				yield return array[k, k];
		}
		#endregion

		#region GetLineValuesEnum
		public static IEnumerable<T> GetLineValuesEnum<T>(this T[,] array, int lineIndex, int columnDim)
		{
			// columnDim comes from the caller and must not exceed GetLength(1), or the indexing
			// throws.
			for (int i = 0; i < columnDim; i++)
				yield return array[lineIndex, i];
		}
		#endregion

		#region GetLineValuesEnum
		public static IEnumerable<TResult> GetLineValuesEnum<TSource, TResult>(this TSource[,] array, int lineIndex, int columnDim, Func<TSource, TResult> selector)
		{
			for (int i = 0; i < columnDim; i++)
				yield return selector.Invoke(array[lineIndex, i]);
		}
		#endregion

		#region GetDimensionEnum
		private static IEnumerable<int> GetDimensionEnum(this Array array)
		{
			for (int i = 0; i < array.Rank; i++)
				yield return array.GetLength(i);
		}
		#endregion

		#region GetValuesCheck
		public static IEnumerable<object> GetValuesCheck(this IEnumerator enumor, int[] dim)
		{
			// Starts from the last entry of dim, so dim lists the innermost dimension first; for dim
			// {2,3} the outer level has 3 groups of 2.
			return enumor.GetValuesCheck(dim, dim.Length - 1);
		}

		/// <summary>
		/// Every nested sequence reads the same enumerator, so they must be consumed in order, each
		/// fully before the next; a group left unread leaves its values for the following group.
		/// </summary>
		public static IEnumerable<object> GetValuesCheck(this IEnumerator enumor, int[] dim, int rank)
		{
			// Each level above rank 0 yields a nested sequence; rank 0 yields the values read
			// from the enumerator.
			for (int i = 0; i < dim[rank]; i++)
				if (rank == 0)
				{
					// When the enumerator runs out, this slot is skipped, so the last group can be
					// shorter than dim[0].
					if (enumor.MoveNext())
						yield return enumor.Current;
				}
				else
					yield return enumor.GetValuesCheck(dim, rank - 1);
		}
		#endregion

		#region Take//
		public static IEnumerable<object> Take(this IEnumerator enumor, int length)
		{
			// Stops after length items or when the enumerator ends; a length of zero or less
			// yields nothing.
			for (int i = 0; i < length && enumor.MoveNext(); i++)
				yield return enumor.Current;
		}
		#endregion

		#region GetValuesWeak
		public static IEnumerable<object> GetValuesWeak(this IEnumerable array)
		{
			// For a 2x3 array the lengths {2,3} are reversed to {3,2}, giving 2 groups of 3 in the
			// array's row-major enumeration order.
			return array.GetEnumerator().GetValuesCheck(((Array)array).GetDimensionEnum().Reverse().ToArray());
		}
		#endregion

		#region FindItem
		public static bool FindItem<T>(this IList<T> collection, int index, out T value)
		{
			// Negative or past-the-end indexes return false with value set to default(T) rather
			// than throwing.
			if (index < 0 || collection.Count <= index)
			{
				value = default(T);
				return false;
			}
			else
			{
				value = collection[index];
				return true;
			}
		}
		#endregion

		#region ZipEnum
		public static IEnumerable<KeyValuePair<TKey, TValue>> ZipEnum<TKey, TValue>(this TryFunc<TKey, TValue> method, IEnumerable<TKey> keys)
		{
			foreach (var key in keys)
			{
				TValue value;
				// Keys for which the delegate returns false are dropped, so the result can be
				// shorter than keys.
				if (method(key, out value))
					yield return TypeInference.Cache(value).WithKey(key);
			}
		}
		#endregion
	}
}
