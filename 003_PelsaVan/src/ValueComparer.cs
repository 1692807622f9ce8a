/*
 * Builds comparers and converters that can be serialized. Each entry point accepts a function as
 * an expression tree, a delegate or code text, hands it to SerializableFunction.From, and falls
 * back to delegate-based objects when no serializable form results. Doubles are written as the hex
 * of their bit pattern so they read back bit for bit. String converters default to the type's
 * OperationInfo format when one exists.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using PelsaVan.Reflection;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan
{
	namespace ComponentModel
	{
		/// <summary>
		/// Both directions are stored as SerializableFunction wrappers, so the converter itself can
		/// be serialized. Form1 and From2 expose them to the base class as delegates.
		/// </summary>
		[Serializable]
		class ValueConverterSerializable<T1, T2> : ValueConverterCore<T1, T2>
		{
			internal readonly SerializableFunction<Func<T1, T2>> _from_1;
			internal readonly SerializableFunction<Func<T2, T1>> _from_2;
			internal ValueConverterSerializable(SerializableFunction<Func<T1, T2>> from1, SerializableFunction<Func<T2, T1>> from2)
			{
				Checker.ArgumentNotNull(from1);
				Checker.ArgumentNotNull(from2);
				this._from_1 = from1;
				this._from_2 = from2;
			}
			protected override Func<T1, T2> Form1
			{
				get
				{
					return this._from_1.Invoke;
				}
			}
			protected override Func<T2, T1> From2
			{
				get
				{
					return this._from_2.Invoke;
				}
			}
		}
		[Serializable]
		class ValueNonConverter<T> : NonElement, IValueConverter<T, T>
		{
			public virtual T Convert(T value)
			{
				return value;
			}
			public override string ToString()
			{
				return base.ToTypeString();
			}
		}
		/// <summary>
		/// Chains two converters through TM. Forward runs _m1 then _m2, and the reverse overload
		/// runs _m2's reverse then _m1's, so going back retraces the same path.
		/// </summary>
		[Serializable]
		class ValueConverterCombined<T1, TM, T2> : NonElement, IValueConverter<T1, T2>
		{
			internal readonly IValueConverter<T1, TM> _m1;
			internal readonly IValueConverter<TM, T2> _m2;
			internal ValueConverterCombined(IValueConverter<T1, TM> m1, IValueConverter<TM, T2> m2)
			{
				Checker.ArgumentNotNull(m1);
				Checker.ArgumentNotNull(m2);
				this._m1 = m1;
				this._m2 = m2;
			}
			public T2 Convert(T1 value)
			{
				T2 result = this._m2.Convert(this._m1.Convert(value));

				return result;
			}
			public T1 Convert(T2 value)
			{
				T1 result = this._m1.Convert(this._m2.Convert(value));

				return result;
			}
			public override string ToString()
			{
				return base.ToTypeString();
			}
		}

		public static class ValueComparers
		{


			[EditorBrowsable(EditorBrowsableState.Never)]
			public static bool Equals(object objA, object objB)
			{
				return object.Equals(objA, objB);
			}
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool ReferenceEquals(object objA, object objB)
			{
				return object.ReferenceEquals(objA, objB);
			}
			public static StringComparer DefaultStringComparer { get { return _default; } }
			static readonly StringPhraseComparer _default = new StringPhraseComparer(StringCompareOptions.Ordinal | StringCompareOptions.IgnoreCase);


			/// <summary>
			/// Each key selector may be an expression, a delegate or a code string. Both selectors
			/// become serializable functions before the combined comparer is built, and both
			/// comparers must be non-null.
			/// </summary>
			static public IComparer<T> Comparer<T, T1, T2>(
				IComparer<T1> comparer1, IComparer<T2> comparer2,
				Expression<Func<T, T1>> expressionSelector1 = null, Func<T, T1> comparisonSelector1 = null, string codeSelector1 = null,
				Expression<Func<T, T2>> expressionSelector2 = null, Func<T, T2> comparisonSelector2 = null, string codeSelector2 = null)
			{
				Checker.ArgumentNotNull(comparer1);
				Checker.ArgumentNotNull(comparer2);

				var comp1 = SerializableFunction.From(out comparisonSelector1, expressionSelector1, comparisonSelector1, codeSelector1);
				var comp2 = SerializableFunction.From(out comparisonSelector2, expressionSelector2, comparisonSelector2, codeSelector2);

				var result = new ValueComparerSerializableCombined<T, T1, T2>(comparer1, comparer2, comp1, comp2);
				return result;
			}
			/// <summary>
			/// With no argument at all, the comparison comes from OperationInfo for T as a static
			/// method, keeping the comparer serializable. Otherwise the serializable form is tried.
			/// If that fails and a delegate is at hand, the delegate is wrapped; only without one
			/// is the failure rethrown.
			/// </summary>
			static public IComparer<T> Comparer<T>(Expression<Comparison<T>> expression = null, Comparison<T> comparison = null, string code = null)
			{
				if (expression == null && comparison == null && code == null)
				{
					var info = OperationInfo.Comparison<T>();
					var comp0 = SerializableFunction.FromStaticMethod(info);
					var result = new ValueComparerSerializable<T>(comp0);
					return result;
				}

				try
				{
					var comp = SerializableFunction.From(out comparison, expression, comparison, code);
					return new ValueComparerSerializable<T>(comp);
				}
				catch (Exception e)
				{
					if (comparison == null)
						throw e;
				}

				return comparison.ToComparer();
			}
			/// <summary>
			/// Follows the same three steps as Comparer&lt;T&gt;: OperationInfo's default when
			/// nothing is given, a serializable comparer when possible, else the delegate.
			/// </summary>
			static public IEqualityComparer<T> EqualityComparer<T>(Expression<EqualityComparison<T>> expression = null, EqualityComparison<T> comparison = null, string code = null)
			{
				if (expression == null && comparison == null && code == null)
				{
					var info = OperationInfo.EqualityComparison<T>();
					var comp0 = SerializableFunction.FromStaticMethod(info);
					var result = new ValueEqualityComparerSerializable<T>(comp0);
					return result;
				}

				try
				{
					var comp = SerializableFunction.From(out comparison, expression, comparison, code);
					return new ValueEqualityComparerSerializable<T>(comp);
				}
				catch (Exception e)
				{
					if (comparison == null)
						throw e;
				}

				return comparison.ToComparer();
			}
		}

		public static class ValueConverters
		{
			const string __hex_header = "0x";



			[EditorBrowsable(EditorBrowsableState.Never)]
			public static bool Equals(object objA, object objB)
			{
				return object.Equals(objA, objB);
			}
			[EditorBrowsable(EditorBrowsableState.Never)]
			public static new bool ReferenceEquals(object objA, object objB)
			{
				return object.ReferenceEquals(objA, objB);
			}

			/// <summary>
			/// Doubles go through DoubleDeserialize so that hex bit patterns are understood. Other
			/// types are parsed by OperationInfoConverter.To with the type's zero as its second
			/// argument, fetched once when the function is built.
			/// </summary>
			static public Func<string, T> ValueDeserializer<T>()
			{
				if (typeof(T) == typeof(double))
					return (Func<string, T>)(object)(Func<string, double>)DoubleDeserialize;
				else
				{
					var e = OperationInfo.Zero<T>();
					return (s) => OperationInfoConverter.To(s, e);
				}
			}
			/// <summary>
			/// Pairs with ValueDeserializer: doubles are written as hex bits, and every other type
			/// with ToString.
			/// </summary>
			static public Func<T, string> ValueSerializer<T>()
			{
				if (typeof(T) == typeof(double))
					return (Func<T, string>)(object)(Func<double, string>)DoubleSerialize;
				else
				{
					return (Func<T, string>)(_s => _s.ToString());
				}
			}

			/// <summary>
			/// A "0x" prefix means the rest is the raw 64-bit pattern. Hex parsing of a long reads
			/// the top bit as the sign, so "0x8000000000000000" gives the bits of negative zero.
			/// Hex that won't parse yields 0, and text without the prefix is parsed as an ordinary
			/// number.
			/// </summary>
			public static double DoubleDeserialize(string s)
			{
				long x;
				if (s.StartsWith(__hex_header))
				{
					if (!long.TryParse(s.Substring(__hex_header.Length), NumberStyles.HexNumber, null, out x))
						return 0;
					var result = BitConverter.Int64BitsToDouble(x);
					return result;
				}
				else
				{
					var result = OperationInfoConverter.To(s, 0.0);
					return result;
				}
			}
			/// <summary>
			/// Example: 1.0 has bits 0x3FF0000000000000 and is written "0x3FF0000000000000". X16
			/// pads to sixteen digits and prints negative patterns as two's-complement hex, so even
			/// NaN payloads survive the round trip.
			/// </summary>
			public static string DoubleSerialize(double d)
			{
				long x = BitConverter.DoubleToInt64Bits(d);
				var result = __hex_header + x.ToString("X16");
				return result;
			}

			/// <summary>
			/// Lists closed converter types for the given types: ValueConverterSerializable for the
			/// pairs ZipPairs forms and for each type with itself, plus StringConverter for each
			/// type marked serializable.
			/// </summary>
			public static IEnumerable<Type> SerializableTypes(params Type[] convertTypeList)
			{
				var result =
					convertTypeList.ZipPairs((t1, t2) => typeof(ValueConverterSerializable<object, object>).ChangeGenerics(t1, t2)).Concat(
					convertTypeList.Select(tt => typeof(ValueConverterSerializable<object, object>).ChangeGenerics(tt, tt))).Concat(
					convertTypeList.Where(tt => tt.IsSerializable).Select(tt => typeof(StringConverter<object>).ChangeGenerics(tt))).Where();
				return result;
			}

			static public IValueConverter<T, T> NonConverter<T>()
			{
				return new ValueNonConverter<T>();
			}
			/// <summary>
			/// Both directions are attempted independently, and only the last failure is kept. Two
			/// serializable functions give a serializable converter. Failing that, two non-null
			/// delegates, as they stand after From, give a delegate converter. Otherwise the kept
			/// exception, or a new ArgumentException, is thrown.
			/// </summary>
			static public IValueConverter<T1, T2> Converter<T1, T2>(Expression<Func<T1, T2>> expressionFrom1 = null, Func<T1, T2> from1 = null, string codeFrom1 = null,
				Expression<Func<T2, T1>> expressionFrom2 = null, Func<T2, T1> from2 = null, string codeFrom2 = null)
			{
				Exception e = null;

				SerializableFunction<Func<T1, T2>> s_from_1 = null;
				SerializableFunction<Func<T2, T1>> s_from_2 = null;

				try
				{
					s_from_1 = SerializableFunction.From(out from1,
					expressionFrom1, from1, codeFrom1);
				}
				catch (Exception g)
				{
					e = g;
				}
				try
				{
					s_from_2 = SerializableFunction.From(out from2,
					expressionFrom2, from2, codeFrom2);
				}
				catch (Exception g)
				{
					e = g;
				}


				if (s_from_1 != null && s_from_2 != null)
					return new ValueConverterSerializable<T1, T2>(s_from_1, s_from_2);
				if (from1 != null && from2 != null)
					return new ValueConverterDelegate<T1, T2>(from1, from2);

				throw e ?? new ArgumentException();
			}
			static public IValueConverter<string, T> StringConverter<T>
				(Expression<Func<string, T>> expressionFromText = null, Func<string, T> fromText = null, string codeFromText = null,
				Expression<Func<T, string>> expressionFromItem = null, Func<T, string> fromItem = null, string codeFromItem = null, T defaultValue = default(T))
			{
				// A string target gets the identity converter even when parse or format functions
				// were passed.
				if (typeof(T) == typeof(string))
				{
					var result4 = (IValueConverter<string, T>)NonConverter<string>();
					return result4;
				}

				// With no parse function given and a known OperationInfo, the type's own output
				// format drives both directions, round-trip so that a written value reads back equal.
				if (expressionFromText == null && fromText == null && codeFromText == null)
				{
					var info = OperationInfo<T>.Info;
					if (info != null)
					{
						var result = StringConverter<T>(new NumberFormatEditable(info.OutputFormat).SetStyle(style => style | ExtendedNumberStyles.RoundTrip));
						return result;
					}
				}

				// When no OperationInfo exists and no parse function was given, every text maps to
				// defaultValue.
				expressionFromText = expressionFromText ?? (Expression<Func<string, T>>)((_) => defaultValue);


				// For value types the item-to-text direction defaults to an expression calling
				// object.ToString, which can be made serializable. Reference types get only the
				// ToStringFunc delegate.
				if (typeof(T).IsValueType)
				{
					var obj = Expression.Parameter(typeof(T), "obj");
					expressionFromItem = expressionFromItem ?? Expression.Lambda<Func<T, string>>(
						Expression.Call(obj, typeof(object).GetMethod("ToString", Type.EmptyTypes)),
						obj);
				}
				fromItem = fromItem ?? ToStringFunc<T>();

				var result2 = Converter(expressionFromText, fromText, codeFromText, expressionFromItem, fromItem, codeFromItem);
				return result2;
			}
			/// <summary>
			/// An editable format is used as is, and any other format is copied into an editable
			/// one. The invalid value is evaluated once here, defaulting to OperationInfo's
			/// ConstInvalid for T.
			/// </summary>
			static public IValueConverter<string, T> StringConverter<T>(NumberFormat format, Func<T> invalidGetter = null)
			{
				var f = format as NumberFormatEditable ?? NumberFormatOptions.ToEditableCopy(format);

				invalidGetter = invalidGetter ?? new Func<T>(OperationInfo.ConstInvalid<T>);

				if (typeof(T).IsSerializable)
					return new StringConverterFormat<T>(f, invalidGetter());
				return new StringConverter<T>(f, invalidGetter());
			}
			/// <summary>
			/// A known OperationInfo formats with its own output format. Otherwise ToString is
			/// used, and a null reference becomes an empty string.
			/// </summary>
			static public Func<T, string> ToStringFunc<T>()
			{
				{
					var info = OperationInfo<T>.Info;
					if (info != null)
						return (_value) => info.ToString(_value, info.OutputFormat);
				}

				if (typeof(T).IsValueType)
					return (_value) => _value.ToString();
				else
					return (_value) => _value == null ? "" : _value.ToString();
			}


			/// <summary>
			/// When S and T are the same type, this fills whichever cast expressions are still null
			/// from the originals. For differing types both are left unchanged.
			/// </summary>
			private static void CastCheck<S, T>(Expression<Func<string, S>> fromText, ref Expression<Func<string, T>> fromTextCasted,
				Expression<Func<S, string>> toText, ref Expression<Func<T, string>> toTextCasted)
			{
				if (typeof(S) == typeof(T))
				{
					fromTextCasted = fromTextCasted ?? (Expression<Func<string, T>>)TypeInference.ReturnAs<LambdaExpression>(fromText);
					toTextCasted = toTextCasted ?? (Expression<Func<T, string>>)TypeInference.ReturnAs<LambdaExpression>(toText);
				}
			}
		}
	}
}
