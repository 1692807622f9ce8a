/*
 * Extension methods that build converters and comparers. They chain two converters through a
 * shared middle type and reverse a converter's direction. They also project comparers through
 * selectors and compose comparers over key-value pairs and tuples. Where the input is one of the
 * serializable comparer classes, Select keeps the result serializable by wrapping the selector in
 * a SerializableFunction, and otherwise it falls back to plain delegates. SerializableTypes lists
 * the closed generic comparer types that can arise for a set of element types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

// ReSharper disable once CheckNamespace
namespace PelsaVan.ComponentModel
{
	public static class ValueConvertingExtensions2
	{
		#region Combine
		public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<T1, TM> m1, IValueConverter<TM, T2> m2)
		{
			return new ValueConverterCombined<T1, TM, T2>(m1, m2);
		}


		/// <summary>
		/// The second converter runs T2 to TM, so it is reversed with Switch to give TM to T2
		/// before chaining T1 to TM to T2.
		/// </summary>
		public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<T1, TM> m1, IValueConverter<T2, TM> m2)
		{
			return new ValueConverterCombined<T1, TM, T2>(m1, m2.Switch());
		}


		/// <summary>
		/// Here the first converter runs TM to T1, so it is the one reversed.
		/// </summary>
		public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<TM, T1> m1, IValueConverter<TM, T2> m2)
		{
			return new ValueConverterCombined<T1, TM, T2>(m1.Switch(), m2);
		}


		/// <summary>
		/// Both converters point the wrong way around the middle type, so both are reversed.
		/// </summary>
		public static IValueConverter<T1, T2> Combine<T1, TM, T2>(this IValueConverter<TM, T1> m1, IValueConverter<T2, TM> m2)
		{
			return new ValueConverterCombined<T1, TM, T2>(m1.Switch(), m2.Switch());
		}
		#endregion


		#region Switch
		/// <summary>
		/// Known converter classes are reversed by swapping their two stored functions, so a
		/// serializable converter stays serializable. Any other converter is wrapped in a delegate
		/// converter. There, method-group conversion picks the Convert overload that matches each
		/// delegate's direction.
		/// </summary>
		public static IValueConverter<T1, T2> Switch<T1, T2>(this IValueConverter<T2, T1> original)
		{
			Checker.NotNull(original);

			return TypeInference.Cache(original).TypeSwitch()
				.Case<ValueConverterSerializable<T2, T1>, IValueConverter<T1, T2>>(
					cast => new ValueConverterSerializable<T1, T2>(cast._from_2, cast._from_1).ReturnAs<IValueConverter<T1, T2>>()
				)
				.Case<ValueConverterDelegate<T2, T1>>(
					cast => new ValueConverterDelegate<T1, T2>(cast._from_2, cast._from_1)
				)
				.Default(
					() => new ValueConverterDelegate<T1, T2>(original.Convert, original.Convert)
				);
		}
		#endregion


		#region SerializableTypes
		/// <summary>
		/// For each given type, the result holds the single-argument comparer and equality comparer
		/// types. For each pair that ZipPairs yields, it adds the selector comparers in both
		/// orders, four combined comparers over KeyValuePair in either key order, and the two
		/// selector equality comparer types.
		/// </summary>
		public static IEnumerable<Type> SerializableTypes(params Type[] typeList)
		{
			return
				typeList.Select(tt => typeof(ValueComparerSerializable<>).ChangeGenerics(tt))
					.Concat(
						typeList.Select(tt => typeof(ValueEqualityComparerSerializable<>).ChangeGenerics(tt))
					)
					.Concat(
						typeList.ZipPairs((t1, t2) => TypeInference.Array(
							typeof(ValueComparerSerializable<,>).ChangeGenerics(t1, t2),
							typeof(ValueComparerSerializable<,>).ChangeGenerics(t2, t1),
							typeof(ValueComparerSerializableCombined<,,>).ChangeGenerics(typeof(KeyValuePair<,>).ChangeGenerics(t1, t2), t1, t2),
							typeof(ValueComparerSerializableCombined<,,>).ChangeGenerics(typeof(KeyValuePair<,>).ChangeGenerics(t1, t2), t2, t1),
							typeof(ValueComparerSerializableCombined<,,>).ChangeGenerics(typeof(KeyValuePair<,>).ChangeGenerics(t2, t1), t1, t2),
							typeof(ValueComparerSerializableCombined<,,>).ChangeGenerics(typeof(KeyValuePair<,>).ChangeGenerics(t2, t1), t2, t1)
						)).SelectMany()
					)
					.Concat(
						typeList.ZipPairs((t1, t2) => TypeInference.Array(
							typeof(ValueEqualityComparerSerializable<,>).ChangeGenerics(t1, t2),
							typeof(ValueEqualityComparerSerializable<,>).ChangeGenerics(t2, t1)
						)).SelectMany()
					)
					.Where();
		}
		#endregion

		#region Select
		/// <summary>
		/// Tries the serializable path first. If the comparer is a
		/// ValueComparerSerializable&lt;TCompare&gt;, its stored function is reused and paired with
		/// a serializable selector built from expression, selector or code. Any other comparer gets
		/// a plain delegate-based result.
		/// </summary>
		public static IComparer<T> Select<T, TCompare>(this IComparer<TCompare> comparer, Func<T, TCompare> selector = null, Expression<Func<T, TCompare>> expression = null, string code = null)
		{
			Checker.NotNull(comparer);

			Comparison<TCompare> comparison = null;
			try
			{
				var comarerSerializable = comparer as ValueComparerSerializable<TCompare>;
				if (comarerSerializable != null)
				{
					comparison = comarerSerializable._comparison.Invoke;
				}

				// Called even for a non-serializable comparer, because its out parameter also
				// fills in selector from the expression or code.
				var selectorSerializable = SerializableFunction.From(out selector, expression, selector, code);

				if (comarerSerializable != null)
				{
					return new ValueComparerSerializable<T, TCompare>(comarerSerializable._comparison, selectorSerializable);
				}
			}
			catch (Exception exception)
			{
				// When building the serializable selector fails, compiling the expression is the
				// fallback. The original exception is rethrown only when neither a delegate nor an
				// expression was supplied.
				selector = selector ?? TypeInference.Cache(expression).IfNotNull(ex => ex.Compile());
				if (selector == null)
				{
					throw exception;
				}
			}
			Checker.ArgumentTrue(selector != null);
			// Uses the comparison taken from the serializable wrapper when one was obtained before
			// a failure, and otherwise the comparer's own Compare.
			return ((comparison ?? comparer.Compare).ToComparer()).SelectDelegate(selector);
		}
		#endregion


		#region Select, EqualityComparer
		/// <summary>
		/// Same flow as the ordering Select, for equality comparers and
		/// ValueEqualityComparerSerializable.
		/// </summary>
		public static IEqualityComparer<T> Select<T, TCompare>(this IEqualityComparer<TCompare> comparer, Func<T, TCompare> selector = null, Expression<Func<T, TCompare>> expression = null, string code = null)
		{
			Checker.NotNull(comparer);

			EqualityComparison<TCompare> comparison = null;
			try
			{
				var comarerSerializable = comparer as ValueEqualityComparerSerializable<TCompare>;
				if (comarerSerializable != null)
				{
					comparison = comarerSerializable._comparison.Invoke;
				}

				var selectorSerializable = SerializableFunction.From(out selector, expression, selector, code);

				if (comarerSerializable != null)
				{
					return new ValueEqualityComparerSerializable<T, TCompare>(comarerSerializable._comparison, selectorSerializable);
				}
			}
			catch (Exception exception)
			{
				selector = selector ?? TypeInference.Cache(expression).IfNotNull(ex => ex.Compile());
				if (selector == null)
				{
					throw exception;
				}
			}
			Checker.ArgumentTrue(selector != null);
			// The fallback pairs the equality comparison with the selector as a plain delegate, so
			// the result is not serializable.
			return ((comparison ?? comparer.Equals).ToComparer()).SelectDelegate(selector);
		}
		#endregion


		#region Combine
		/// <summary>
		/// NoChange is passed as both getters, so each comparer is applied to the whole value of T
		/// in the given order.
		/// </summary>
		public static IComparer<T> Combine<T>(this IComparer<T> comparer1, IComparer<T> comparer2)
		{
			return
				ValueComparers.Comparer(comparer1, comparer2, null, OperationInfoConverter.NoChange<T>(), null, null, OperationInfoConverter.NoChange<T>(), null);
		}
		#endregion


		#region WithValue
		public static IComparer<KeyValuePair<TKey, TValue>> WithValue<TKey, TValue>(this IComparer<TKey> comparerKey, IComparer<TValue> comparerValue = null)
		{
			// A null comparer on either side is replaced by ValueComparers.Comparer for that type.
			comparerKey = comparerKey ?? ValueComparers.Comparer<TKey>();
			comparerValue = comparerValue ?? ValueComparers.Comparer<TValue>();
			return
				ValueComparers.Comparer(comparerKey, comparerValue, null, OperationInfoConverter.KeyGetter<TKey, TValue>(), null, null, OperationInfoConverter.ValueGetter<TKey, TValue>(), null);
		}
		#endregion


		#region WithKey
		public static IComparer<KeyValuePair<TKey, TValue>> WithKey<TKey, TValue>(this IComparer<TValue> comparerValue, IComparer<TKey> comparerKey = null)
		{
			comparerKey = comparerKey ?? ValueComparers.Comparer<TKey>();
			comparerValue = comparerValue ?? ValueComparers.Comparer<TValue>();
			// Arguments go in the reverse order of WithValue: the value comparer and ValueGetter
			// come first, then the key comparer and KeyGetter.
			return
				ValueComparers.Comparer(comparerValue, comparerKey, null, OperationInfoConverter.ValueGetter<TKey, TValue>(), null, null, OperationInfoConverter.KeyGetter<TKey, TValue>(), null);
		}
		#endregion


		#region With
		public static IComparer<Tuple<T1, T2>> With<T1, T2>(this IComparer<T1> comparer1, IComparer<T2> comparer2 = null)
		{
			comparer1 = comparer1 ?? ValueComparers.Comparer<T1>();
			comparer2 = comparer2 ?? ValueComparers.Comparer<T2>();
			return
				ValueComparers.Comparer(comparer1, comparer2, null, OperationInfoConverter.Item1Getter<T1, T2>(), null, null, OperationInfoConverter.Item2Getter<T1, T2>(), null);
		}


		public static IComparer<Tuple<T1, T2, T3>> With<T1, T2, T3>(this IComparer<T1> comparer1, IComparer<T2> comparer2 = null, IComparer<T3> comparer3 = null)
		{
			comparer1 = comparer1 ?? ValueComparers.Comparer<T1>();
			comparer2 = comparer2 ?? ValueComparers.Comparer<T2>();
			comparer3 = comparer3 ?? ValueComparers.Comparer<T3>();

			// Nests the three items in two levels. Items 1 and 2 are combined first.
			var ret1 = ValueComparers.Comparer(comparer1, comparer2, null, OperationInfoConverter.Item1Getter<T1, T2, T3>(), null, null, OperationInfoConverter.Item2Getter<T1, T2, T3>(), null);
			// The first-level comparer is already over the whole tuple, so NoChange passes the
			// tuple to it unchanged, while Item3Getter feeds the third comparer.
			var ret2 = ValueComparers.Comparer(ret1,      comparer3, null, OperationInfoConverter.NoChange<Tuple<T1, T2, T3>>(), null, null, OperationInfoConverter.Item3Getter<T1, T2, T3>(), null);
			return ret2;
		}


		public static IComparer<Tuple<T1, T2, T3, T4>> With<T1, T2, T3, T4>(this IComparer<T1> comparer1, IComparer<T2> comparer2 = null, IComparer<T3> comparer3 = null, IComparer<T4> comparer4 = null)
		{
			comparer1 = comparer1 ?? ValueComparers.Comparer<T1>();
			comparer2 = comparer2 ?? ValueComparers.Comparer<T2>();
			comparer3 = comparer3 ?? ValueComparers.Comparer<T3>();
			comparer4 = comparer4 ?? ValueComparers.Comparer<T4>();

			var ret1 = ValueComparers.Comparer(comparer1, comparer2, null, OperationInfoConverter.Item1Getter<T1, T2, T3, T4>(), null, null, OperationInfoConverter.Item2Getter<T1, T2, T3, T4>(), null);
			var ret2 = ValueComparers.Comparer(comparer3, comparer4, null, OperationInfoConverter.Item3Getter<T1, T2, T3, T4>(), null, null, OperationInfoConverter.Item4Getter<T1, T2, T3, T4>(), null);
			// Items 1 and 2 and items 3 and 4 are built as two separate tuple comparers and then
			// joined with Combine, in that order.
			var ret3 = ret1.Combine(ret2);
			return ret3;
		}
		#endregion


		#region Comparer
		/// <summary>
		/// arg is never read. It only lets T be given through TypeInference&lt;T&gt;.TypeFactory
		/// instead of explicit type arguments.
		/// </summary>
		public static IComparer<T> Comparer<T>(this TypeInference<T>.TypeFactory arg, Expression<Comparison<T>> expression=null, Comparison<T> comparison=null, string code =null)
		{
			var comparer = ValueComparers.Comparer(expression, comparison, code);
			return comparer;
		}
		#endregion
		#region EqualityComparer
		public static IEqualityComparer<T> EqualityComparer<T>(this TypeInference<T>.TypeFactory arg, Expression<EqualityComparison<T>> expression=null, EqualityComparison<T> comparison=null, string code =null)
		{
			// Forwards the expression, delegate and code unchanged to
			// ValueComparers.EqualityComparer.
			var comparer = ValueComparers.EqualityComparer(expression, comparison, code);
			return comparer;
		}

		#endregion

	}
}
