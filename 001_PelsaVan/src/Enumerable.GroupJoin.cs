/*
 * Overloads of GroupJoin2 that fill in missing arguments and pass on to fuller overloads. Those
 * taking a plain result selector default the comparer to the key type's default equality. The
 * CrossKey overloads join two sequences of the same element type, building a CrossKey from the
 * outer and inner keys or from a key derived from both. They turn an equality comparer into the
 * comparer form that the fuller overload takes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
	static partial class Enumerable2
	{
		public static IEnumerable<TResult> GroupJoin2<TSource, TInner, TKey, TResult>
			(this IEnumerable<TSource> outer, IEnumerable<TInner> inner, Func<TSource, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TSource[], TResult> resultSelector)
		{
			// Supplies EqualityComparer<TKey>.Default, the default equality of the key type.
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, resultSelector, EqualityComparer<TKey>.Default);
		}

		public static IEnumerable<TSource> GroupJoin2<TSource, TInner, TKey>
			(this IEnumerable<TSource> outer, IEnumerable<TInner> inner, Func<TSource, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TSource, TInner, TSource> resultSelector)
		{
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, resultSelector, EqualityComparer<TKey>.Default);
		}

		public static IEnumerable<TSource> GroupJoin2<TSource, TInner, TKey>
			(this IEnumerable<TSource> outer, IEnumerable<TInner> inner, Func<TSource, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TSource, TInner, TSource> resultSelector, IEqualityComparer<TKey> comparer)
		{
			// The pair selector (a, b) => a returns the outer item unchanged; resultSelector and
			// comparer are passed on as given.
			return outer.GroupJoin(inner, outerKeySelector, innerKeySelector, (a, b) => a, resultSelector, comparer);
		}

		public static IEnumerable<CrossKeyGroup<TSource>> GroupJoin2<TSource, TOuterKey, TInnerKey>
			(this IEnumerable<TSource> outer, IEnumerable<TSource> inner, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
		{
			// Passes the TypeInference CrossKey factories as method groups and
			// default(CrossKeyComparer), leaving key equality to whatever the fuller overload does
			// without a comparer.
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, TypeInference.CrossKey<TOuterKey, TInnerKey>, TypeInference.CrossKey<TSource, TOuterKey, TInnerKey>, default(CrossKeyComparer<TOuterKey, TInnerKey>));
		}

		public static IEnumerable<CrossKeyGroup<TSource>> GroupJoin2<TSource, TOuterKey, TInnerKey>
			(this IEnumerable<TSource> outer, IEnumerable<TSource> inner, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, IEqualityComparer<CrossKey<TOuterKey, TInnerKey>> comparer)
		{
			// ToComparer turns the equality comparer into an ordering form, reusing it if it
			// already implements IComparer and wrapping it otherwise.
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, TypeInference.CrossKey<TOuterKey, TInnerKey>, TypeInference.CrossKey<TSource, TOuterKey, TInnerKey>, comparer.ToComparer());
		}

		public static IEnumerable<CrossKeyGroup<TSource, TKey>> GroupJoin2<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> outer, IEnumerable<TSource> inner, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TOuterKey, TInnerKey, TKey> keySelector, IEqualityComparer<TKey> comparer)
		{
			// Each key pair (x, y) becomes a CrossKey holding keySelector(x, y) together with x
			// and y; a null comparer is passed on as null and skips the conversion.
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, (x, y) => TypeInference.CrossKey(keySelector(x, y), x, y), TypeInference.CrossKey<TSource, TKey>, comparer == null ? null : comparer.ToComparer().ToComparer());
		}

		public static IEnumerable<CrossKeyGroup<TSource, TKey>> GroupJoin2<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> outer, IEnumerable<TSource> inner, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TOuterKey, TInnerKey, TKey> keySelector, IEqualityComparer<CrossKey<TKey>> comparer)
		{
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, (x, y) => TypeInference.CrossKey(keySelector(x, y), x, y), TypeInference.CrossKey<TSource, TKey>, comparer.ToComparer());
		}

		public static IEnumerable<CrossKeyGroup<TSource, TKey>> GroupJoin2<TSource, TOuterKey, TInnerKey, TKey>
			(this IEnumerable<TSource> outer, IEnumerable<TSource> inner, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TOuterKey, TInnerKey, TKey> keySelector, CrossKeyComparer<TKey> comparer)
		{
			// Builds the key the same way as above, but hands the CrossKeyComparer through without
			// conversion.
			return outer.GroupJoin2(inner, outerKeySelector, innerKeySelector, (x, y) => TypeInference.CrossKey(keySelector(x, y), x, y), TypeInference.CrossKey<TSource, TKey>, comparer);
		}
    }
}
