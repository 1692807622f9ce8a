/*
 * Converts between comparison delegates and comparer interfaces in both directions, and between
 * ordering and equality comparers. It reuses the given object when it already implements the
 * wanted interface and otherwise wraps it in one of the delegate or composite comparers. Select
 * and SelectDelegate project a comparison through a selector, so values are compared by a derived
 * value. The TypeFactory extensions fetch default comparisons for a type from OperationInfo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PelsaVan.ComponentModel
{
	public static class ValueConvertingExtensions
	{
		/// <summary>
		/// Hides the inherited static Object.Equals with an identical forwarder that is marked
		/// never to appear in editor member lists.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new Boolean Equals(Object objA, Object objB)
		{
			return Object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new Boolean ReferenceEquals(Object objA, Object objB)
		{
			return Object.ReferenceEquals(objA, objB);
		}

		#region ComparerConvert
		public static IComparer<T> ToComparer<T>(this Comparison<T> comparison)
		{
			Checker.NotNull(comparison);
			// A delegate bound to a method of an object that already implements IComparer<T>
			// yields that object itself, so comparer.Compare turned back into a comparer returns
			// comparer rather than a new wrapper.
			var result = comparison.Target as IComparer<T>;
			if (result != null) return result;
			return new ValueComparerDelegate<T>(comparison);
		}

		public static IEqualityComparer<T> ToComparer<T>(this EqualityComparison<T> comparison)
		{
			Checker.NotNull(comparison);
			var result = comparison.Target as IEqualityComparer<T>;
			if (result != null) return result;
			return new ValueEqualityComparerDelegate<T>(comparison);
		}

		public static IEqualityComparer<T> ToEquality<T>(this IComparer<T> comparer)
		{
			Checker.NotNull(comparer);
			// A comparer that also implements IEqualityComparer<T> is returned as is; a
			// ValueComparerComposite is built around it only otherwise.
			var cache = comparer as IEqualityComparer<T>;
			if (cache == null) cache = new ValueComparerComposite<T>(comparer);
			return cache;
		}

		public static IComparer<T> ToComparer<T>(this IEqualityComparer<T> comparer)
		{
			Checker.NotNull(comparer);
			var cache = comparer as IComparer<T>;
			if (cache == null) cache = new ValueEqualityComparerComposite<T>(comparer);
			return cache;
		}
		#endregion ComparerConvert

		/// <summary>
		/// Returns the argument unchanged; only the static type of the expression becomes
		/// IComparer&lt;T&gt;, for example to pick an overload.
		/// </summary>
		public static IComparer<T> AsComparer<T>(this IComparer<T> comparer)
		{
			return comparer;
		}

		public static IEqualityComparer<T> AsEqualityComparer<T>(this IEqualityComparer<T> comparer)
		{
			return comparer;
		}

		public static Comparison<T> ToComparison<T>(this IComparer<T> comparer)
		{
			Checker.NotNull(comparer);
			// A ValueComparerCore found through Cache gives back its stored Comparison; any other
			// comparer gets a new delegate bound to its Compare method.
			var result = comparer.Cache().TypeSwitch().Case((ValueComparerCore<T> cache) => cache.Comparison)
				.Default(() => new Comparison<T>(comparer.Compare));
			return result;
		}

		public static EqualityComparison<T> ToComparison<T>(this IEqualityComparer<T> comparer)
		{
			Checker.NotNull(comparer);
			var result = comparer.Cache().TypeSwitch().Case((ValueEqualityComparerCore<T> cache) => cache.Comparison)
				.Default(() => new EqualityComparison<T>(comparer.Equals));
			return result;
		}

		public static Boolean CompareEquals<T>(this Comparison<T> comparison, T x, T y)
		{
			return comparison(x, y) == 0;
		}

		/// <summary>
		/// Gives an ordering-shaped result from an equality test. Equal values give 0, and null
		/// sorts after non-null. Otherwise the hash comparison is returned, or 1 if the hashes are
		/// equal, so unequal values never return 0.
		/// </summary>
		public static Int32 Compare<T>(this EqualityComparison<T> comparison, T x, T y)
		{
			if (comparison(x, y)) return 0;
			else if (x == null) return 1;
			else if (y == null) return -1;
			else
			{
				// Only the sign of the hash comparison is meaningful.
				var result = x.GetHashCode().CompareTo(y.GetHashCode());
				if (result != 0) return result;
				return 1;
			}
		}
		#region Select
		/// <typeparam name="T">source's type</typeparam>
		/// <typeparam name="TCompare">target type</typeparam>
		public static IComparer<T> SelectDelegate<T, TCompare>(this IComparer<TCompare> comparer, Func<T, TCompare> selector)
		{
			Checker.NotNull(comparer);
			Checker.ArgumentNotNull(selector);
			// Each comparison runs selector on both arguments and compares the results, so with
			// selector s => s.Length the strings ab and xy compare as 0.
			var delegatedComparer = new Comparison<TCompare>(comparer.Compare);
			var cache = new ValueComparerDelegate<T>(
				(delegatedComparer ?? new Comparison<TCompare>(comparer.Compare))
					.Select(selector));
			return cache;
		}

		/// <typeparam name="T">source's type</typeparam>
		/// <typeparam name="TCompare">target type</typeparam>
		public static IEqualityComparer<T> SelectDelegate<T, TCompare>(this IEqualityComparer<TCompare> comparer, Func<T, TCompare> selector = null)
		{
			Checker.NotNull(comparer);
			Checker.ArgumentNotNull(selector);
			var delegatedComparer = new EqualityComparison<TCompare>(comparer.Equals);
			var cache = new ValueEqualityComparerDelegate<T>(
				(delegatedComparer ?? new EqualityComparison<TCompare>(comparer.Equals))
					.Select(selector));
			return cache;
		}

		public static Comparison<T> Select<T, TCompare>(this Comparison<TCompare> comparison, Func<T, TCompare> selector)
		{
			// The selector runs on every call, twice per comparison, and nothing is kept between
			// calls.
			return (x, y) => comparison(selector(x), selector(y));
		}

		public static EqualityComparison<T> Select<T, TCompare>(this EqualityComparison<TCompare> comparison, Func<T, TCompare> selector)
		{
			return (x, y) => comparison(selector(x), selector(y));
		}
		#endregion
		#region Operation
		/// <summary>
		/// The argument only carries the type T; its value is never read.
		/// </summary>
		public static Comparison<T> Comparison<T>(this TypeInference<T>.TypeFactory arg)
		{
			var result = OperationInfo.Comparison<T>();
			return result;
		}

		public static EqualityComparison<T> EqualityComparison<T>(this TypeInference<T>.TypeFactory arg)
		{
			var result = OperationInfo.EqualityComparison<T>();
			return result;
		}
		#endregion Operation
	}
}
