/*
 * Maps each FundamentalFunction value to a typed delegate for a numeric type T, and holds the
 * static generic calculators those delegates point at. UseInfo and ForComplex work through
 * OperationInfo. ForConvertible converts to a base type, calls OperationInfo.Invoke and converts
 * back. ForNumeric, ForBitValue, ForInteger and ForFunctional call interfaces that T implements.
 * The public To…Func methods all go through the private ToFunc, which tries, in order, the
 * interface families (rebinding generic methods by reflection), the complex and convertible
 * calculators when the info implements the matching converter interface, the info-based mappers,
 * and finally ExpressionForDelegates.ToFunc with the expression type of the function. UseInfo,
 * ForComplex and ForConvertible each cache what they need in static fields set once per closed
 * generic type.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using PelsaVan.Linq.Expressions;
using System.Linq.Expressions;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using System.ComponentModel;

namespace PelsaVan.Numerics
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public static partial class NumericCalculator
	{
		/// <summary>
		/// Hides the static object.Equals with a member that only forwards to it, so results are
		/// identical; EditorBrowsable(Never) keeps it out of editor completion lists, as with
		/// ReferenceEquals below.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		#region public class WithoutInfoCompareMethod

		/// <summary>
		/// Comparison helpers that need no OperationInfo instance: inequality uses the values' own
		/// Equals, and ordering tests the sign that OperationInfo.ValueCompare returns.
		/// </summary>
		public static class WithoutInfoCompareMethod
		{
			/// <summary>
			/// A null x is unequal only to a non-null y, so (null, null) gives false and (null, 5)
			/// gives true; for a non-nullable value type the null test is always false and
			/// x.Equals(y) decides.
			/// </summary>
			public static bool ObjectNotEquals<T>(T x, T y)
			{
				if (x == null)
					return y != null;

				return !x.Equals(y);
			}

			/// <summary>
			/// Because of the IEquatable&lt;T&gt; constraint, x.Equals(y) binds to
			/// IEquatable&lt;T&gt;.Equals(T) rather than to object.Equals(object); the null
			/// handling matches ObjectNotEquals.
			/// </summary>
			public static bool ValueNotEquals<T>(T x, T y) where T : IEquatable<T>
			{
				if (x == null)
					return y != null;

				return !x.Equals(y);
			}

			/// <summary>
			/// Each ordering helper reduces the comparison to a sign test, so for a comparer that
			/// returns 0 on equal values GreaterThanOrEqual and LessThanOrEqual are both true.
			/// </summary>
			public static bool GreaterThanOrEqual<T>(T x, T y) where T : IComparable<T>
			{
				return (OperationInfo.ValueCompare<T>(x, y) >= 0);
			}

			public static bool GreaterThan<T>(T x, T y) where T : IComparable<T>
			{
				return (OperationInfo.ValueCompare<T>(x, y) > 0);
			}

			public static bool LessThan<T>(T x, T y) where T : IComparable<T>
			{
				return (OperationInfo.ValueCompare<T>(x, y) < 0);
			}

			public static bool LessThanOrEqual<T>(T x, T y) where T : IComparable<T>
			{
				return (OperationInfo.ValueCompare<T>(x, y) <= 0);
			}
		}

		#endregion

		#region public class UseInfo<T>

		public static partial class UseInfo<T>
		{
			/// <summary>
			/// Shared by every method of this closed UseInfo&lt;T&gt;; set only by the static
			/// constructor, so all calls for one T use the same info instance.
			/// </summary>
			private static readonly OperationInfo<T> __info;

			[EditorBrowsable(EditorBrowsableState.Never)]
			public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
			[EditorBrowsable(EditorBrowsableState.Never)]
			public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

			/// <summary>
			/// Runs once per closed T before the first member is used; an exception from
			/// OperationInfo.Info&lt;T&gt;() surfaces as TypeInitializationException on that use
			/// and on every later one.
			/// </summary>
			static UseInfo()
			{
				__info = OperationInfo.Info<T>();
			}

			#region binary boolean functions

			/// <summary>
			/// Equality follows the info's own two-argument Equals, not object.Equals, so the info
			/// decides, for example, how special values compare.
			/// </summary>
			public static bool Equal(T x, T y)
			{
				return __info.Equals(x, y);
			}

			public static bool NotEqual(T x, T y)
			{
				return !__info.Equals(x, y);
			}

			/// <summary>
			/// The ordering methods test the sign of the info's Compare: GreaterThanOrEqual is true
			/// for 0 or any positive result.
			/// </summary>
			public static bool GreaterThanOrEqual(T x, T y)
			{
				return (__info.Compare(x, y) >= 0);
			}

			public static bool GreaterThan(T x, T y)
			{
				return __info.Compare(x, y) > 0;
			}

			public static bool LessThan(T x, T y)
			{
				return (__info.Compare(x, y) < 0);
			}

			public static bool LessThanOrEqual(T x, T y)
			{
				return (__info.Compare(x, y) <= 0);
			}

			#endregion
			#region unary function - info

			/// <summary>
			/// The argument is ignored; it exists only so Zero and One fit the Func&lt;T, T&gt;
			/// shape that ToUnaryFuncInfo returns.
			/// </summary>
			public static T Zero(T value)
			{
				return __info.ConstInt(0);
			}

			public static T One(T value)
			{
				return __info.ConstInt(1);
			}

			/// <summary>
			/// Any value the info's IsValid rejects becomes the info's zero; valid values pass
			/// through unchanged.
			/// </summary>
			public static T ErrorToZero(T value)
			{
				if (!__info.IsValid(value))
					return __info.ConstInt(0);

				return value;
			}

			#endregion
			#region binary function - info

			/// <summary>
			/// Only x is checked: when x is invalid, y is returned as is, even if y is invalid too.
			/// </summary>
			public static T Coalesce(T x, T y)
			{
				if (!__info.IsValid(x))
					return y;

				return x;
			}

			#endregion
			#region binary function - info & integer


			public static T Square(T value)
			{
				return __info.Multiply(value, value);
			}

			/// <summary>
			/// Exponentiation by squaring: a negative power first replaces value by its reciprocal
			/// and then uses the absolute power. For power 5 (binary 101): ret becomes v, value v²;
			/// the 0 bit skips, value v⁴; the last bit gives ret = v·v⁴ = v⁵. Power 0 never enters
			/// the loop and returns 1.
			/// </summary>
			public static T Pow(T value, int power)
			{
				value = power >= 0 ? value : __info.Reciprocal(value);

				T ret = OperationInfo.ConstInt<T>(1);
				// Each pass consumes the lowest bit of m; ret is multiplied only on 1 bits, and
				// value is squared every pass so it always holds the base raised to the weight of
				// the next bit.
				for (long m = Math.Abs(power); m > 0; m >>= 1)
				{
					if ((m & 1L) != 0L)
						ret = __info.Multiply(ret, value);

					value = __info.Multiply(value, value);
				}

				return ret;
			}

			#endregion
		}

		#endregion
		#region public class ForComplex<T, TBase>

		public static partial class ForComplex<T, TBase>
		{
			/// <summary>
			/// Operations on the real parts, such as the sine and the square root, come from the
			/// base type's info.
			/// </summary>
			private static readonly OperationInfo<TBase> __base;
			/// <summary>
			/// Null when T's info does not implement IComplexConverter&lt;T, TBase&gt;; IsAvailable
			/// reports this so the mappers can return null instead of calling through it.
			/// </summary>
			private static readonly IComplexConverter<T, TBase> __converter;

			public static bool IsAvailable { get { return __converter != null && __base != null; } }

			/// <summary>
			/// Both lookups run once per closed &lt;T, TBase&gt; pair; a failed cast leaves
			/// __converter null instead of throwing.
			/// </summary>
			static ForComplex()
			{
				__base = OperationInfo.Info<TBase>();
				__converter = OperationInfo.Info<T>() as IComplexConverter<T, TBase>;
			}

			/// <summary>
			/// One-letter accessors: r, i, m and p with one argument read the real part, imaginary
			/// part, magnitude and phase; c builds from real and imaginary parts.
			/// </summary>
			private static TBase r(T value) { return __converter.Real(value); }
			private static TBase i(T value) { return __converter.Imaginary(value); }
			private static TBase m(T value) { return __converter.Magnitude(value); }
			private static TBase p(T value) { return __converter.Phase(value); }
			private static T c(TBase r, TBase i) { return __converter.FromParts(r, i); }
			/// <summary>
			/// This p overload, with two arguments, builds a value from magnitude and phase;
			/// overload resolution by argument count separates it from the one-argument phase
			/// reader.
			/// </summary>
			private static T p(TBase m, TBase p) { return __converter.FromPolarCoordinates(m, p); }

			/// <summary>
			/// The constants One, Two and ImaginaryOne are built from the base info's integer
			/// constants, with the imaginary part given second.
			/// </summary>
			private static T One() { return __converter.FromParts(__base.ConstInt(1), __base.ConstInt(0)); }
			private static T Two() { return __converter.FromParts(__base.ConstInt(2), __base.ConstInt(0)); }
			private static T ImaginaryOne() { return __converter.FromParts(__base.ConstInt(0), __base.ConstInt(1)); }

			#region unary function

			/// <summary>
			/// Real, Imaginary, Magnitude and Phase return a complex value whose imaginary part is
			/// zero, so the result stays of type T.
			/// </summary>
			public static T Real(T value)
			{
				return c(r(value), __base.ConstInt(0));
			}

			public static T Imaginary(T value)
			{
				return c(i(value), __base.ConstInt(0));
			}

			public static T Magnitude(T value)
			{
				return c(m(value), __base.ConstInt(0));
			}

			public static T Phase(T value)
			{
				return c(p(value), __base.ConstInt(0));
			}

			/// <summary>
			/// Keeps the real part and negates the imaginary part: 3+4i becomes 3-4i.
			/// </summary>
			public static T Conjugate(T value)
			{
				return c(r(value), __base.Negate(i(value)));
			}

			public static T UnaryPlus(T value)
			{
				return value;
			}

			public static T Negate(T value)
			{
				return c(__base.Negate(r(value)), __base.Negate(i(value)));
			}

			/// <summary>
			/// Works in polar form: inverts the magnitude and negates the phase. For 2i (magnitude
			/// 2, phase π/2) this gives magnitude 0.5, phase -π/2, which is -0.5i.
			/// </summary>
			public static T Reciprocal(T value)
			{
				return p(__base.Reciprocal(m(value)), __base.Negate(p(value)));
			}

			public static T Abs(T value)
			{
				return Magnitude(value);
			}

			/// <summary>
			/// Halves the phase and takes the root of the magnitude. For -4, with phase π, this
			/// gives magnitude 2 and phase π/2, which is 2i.
			/// </summary>
			public static T Sqrt(T value)
			{
				return p(__base.Sqrt(m(value)), __base.Divide(p(value), __base.ConstInt(2)));
			}

			/// <summary>
			/// Real part ln of the magnitude and imaginary part the phase, so the result's
			/// imaginary part lies in whatever range the converter's Phase returns.
			/// </summary>
			public static T Ln(T value)
			{
				return c(__base.Ln(m(value)), p(value));
			}

			/// <summary>
			/// e raised to the real part becomes the magnitude and the imaginary part becomes the
			/// phase, so exp(iπ) has magnitude 1 and phase π, which is -1.
			/// </summary>
			public static T Exp(T value)
			{
				return p(__base.Exp(r(value)), i(value));
			}

			/// <summary>
			/// sin(a+bi) = sin a·cosh b + i·cos a·sinh b, computed with the base type's functions.
			/// </summary>
			public static T Sin(T value)
			{
				return c(
					__base.Multiply(__base.Sin(r(value)), __base.Cosh(i(value))),
					__base.Multiply(__base.Cos(r(value)), __base.Sinh(i(value))));
			}

			/// <summary>
			/// cos(a+bi) = cos a·cosh b - i·sin a·sinh b; the minus comes from the Negate of the
			/// second product.
			/// </summary>
			public static T Cos(T value)
			{
				return c(
					__base.Multiply(__base.Cos(r(value)), __base.Cosh(i(value))),
					__base.Negate(__base.Multiply(__base.Sin(r(value)), __base.Sinh(i(value)))));
			}

			public static T Tan(T value)
			{
				return Divide(Sin(value), Cos(value));
			}

			/// <summary>
			/// acos z = -i·ln(z + i·sqrt(1 - z²)); the local i is the imaginary unit and hides the
			/// one-argument i accessor inside this method, as in Asin and Atan.
			/// </summary>
			public static T Acos(T value)
			{
				T i = ImaginaryOne();
				return Multiply(Negate(i), Ln(Add(value, Multiply(i, Sqrt(Subtract(One(), Multiply(value, value)))))));
			}

			/// <summary>
			/// asin z = -i·ln(iz + sqrt(1 - z²)), built from this class's complex Multiply, Add,
			/// Subtract, Sqrt and Ln.
			/// </summary>
			public static T Asin(T value)
			{
				T i = ImaginaryOne();
				return Multiply(Negate(i), Ln(Add(Multiply(i, value), Sqrt(Subtract(One(), Multiply(value, value))))));
			}

			/// <summary>
			/// atan z = (i/2)·(ln(1 - iz) - ln(1 + iz)), again composed from the complex operations
			/// of this class.
			/// </summary>
			public static T Atan(T value)
			{
				T i = ImaginaryOne();
				T one = One();
				return Multiply(Divide(i, Two()), Subtract(Ln(Subtract(one, Multiply(i, value))), Ln(Add(one, Multiply(i, value)))));
			}

			/// <summary>
			/// sinh(a+bi) = sinh a·cos b + i·cosh a·sin b; Cosh below uses cosh a·cos b + i·sinh
			/// a·sin b.
			/// </summary>
			public static T Sinh(T value)
			{
				return c(
					__base.Multiply(__base.Sinh(r(value)), __base.Cos(i(value))),
					__base.Multiply(__base.Cosh(r(value)), __base.Sin(i(value))));
			}

			public static T Cosh(T value)
			{
				return c(
					__base.Multiply(__base.Cosh(r(value)), __base.Cos(i(value))),
					__base.Multiply(__base.Sinh(r(value)), __base.Sin(i(value))));
			}

			public static T Tanh(T value)
			{
				return Divide(Sinh(value), Cosh(value));
			}

			#endregion
			#region binary function

			/// <summary>
			/// Addition and subtraction work part by part on the real and imaginary components.
			/// </summary>
			public static T Add(T x, T y)
			{
				return c(__base.Add(r(x), r(y)), __base.Add(i(x), i(y)));
			}

			public static T Subtract(T x, T y)
			{
				return c(__base.Subtract(r(x), r(y)), __base.Subtract(i(x), i(y)));
			}

			/// <summary>
			/// Multiplication works in polar form by multiplying magnitudes and adding phases:
			/// 2i·3i has magnitude 6 and phase π, which is -6.
			/// </summary>
			public static T Multiply(T x, T y)
			{
				return p(__base.Multiply(m(x), m(y)), __base.Add(p(x), p(y)));
			}

			/// <summary>
			/// Division divides magnitudes and subtracts phases; a zero divisor magnitude is handed
			/// to the base info's Divide unchanged.
			/// </summary>
			public static T Divide(T x, T y)
			{
				return p(__base.Divide(m(x), m(y)), __base.Subtract(p(x), p(y)));
			}

			public static T Log(T value, T newBase)
			{
				return Divide(Ln(value), Ln(newBase));
			}

			/// <summary>
			/// value^power is computed as exp(power·ln value), so it inherits Ln's choice of phase.
			/// </summary>
			public static T Power(T value, T power)
			{
				return Exp(Multiply(Ln(value), power));
			}

			#endregion
		}

		#endregion
		#region public class ForConvertible<T, TBase>

		public static partial class ForConvertible<T, TBase>
		{
			/// <summary>
			/// Converts T to and from TBase; ForConvertible has no fallback when it is missing.
			/// </summary>
			private static readonly IValueConverter<T, TBase> __converter;

			/// <summary>
			/// An exception thrown here by Checker.ArgumentNotNull surfaces as
			/// TypeInitializationException on the first and every later use of this closed class.
			/// </summary>
			static ForConvertible()
			{
				__converter = OperationInfo.Info<T>() as IValueConverter<T, TBase>;
				Checker.ArgumentNotNull(__converter, 1, null);
			}

			/// <summary>
			/// The two c overloads are chosen by argument type: T to TBase here, TBase back to T
			/// below.
			/// </summary>
			private static TBase c(T value)
			{
				return __converter.Convert(value);
			}

			private static T c(TBase @base)
			{
				return __converter.Convert(@base);
			}

			#region unary function

			/// <summary>
			/// Every operation follows the same path: convert each operand to TBase, apply
			/// OperationInfo.Invoke for TBase, and convert the result back to T.
			/// </summary>
			public static T UnaryPlus(T value)
			{
				return c(OperationInfo.Invoke.UnaryPlus<TBase>(c(value)));
			}

			public static T Negate(T value)
			{
				return c(OperationInfo.Invoke.Negate<TBase>(c(value)));
			}

			public static T Not(T value)
			{
				return c(OperationInfo.Invoke.Not<TBase>(c(value)));
			}

			public static T OnesComplement(T value)
			{
				return c(OperationInfo.Invoke.OnesComplement<TBase>(c(value)));
			}

			public static T Reciprocal(T value)
			{
				return c(OperationInfo.Invoke.Reciprocal<TBase>(c(value)));
			}

			public static T Abs(T value)
			{
				return c(OperationInfo.Invoke.Abs<TBase>(c(value)));
			}

			public static T Sqrt(T value)
			{
				return c(OperationInfo.Invoke.Sqrt<TBase>(c(value)));
			}

			public static T Ln(T value)
			{
				return c(OperationInfo.Invoke.Ln<TBase>(c(value)));
			}

			public static T Exp(T value)
			{
				return c(OperationInfo.Invoke.Exp<TBase>(c(value)));
			}

			public static T Decrement(T value)
			{
				return c(OperationInfo.Invoke.Decrement<TBase>(c(value)));
			}

			public static T Increment(T value)
			{
				return c(OperationInfo.Invoke.Increment<TBase>(c(value)));
			}

			public static T Sin(T value)
			{
				return c(OperationInfo.Invoke.Sin<TBase>(c(value)));
			}

			public static T Cos(T value)
			{
				return c(OperationInfo.Invoke.Cos<TBase>(c(value)));
			}

			public static T Tan(T value)
			{
				return c(OperationInfo.Invoke.Tan<TBase>(c(value)));
			}

			public static T Acos(T value)
			{
				return c(OperationInfo.Invoke.Acos<TBase>(c(value)));
			}

			public static T Asin(T value)
			{
				return c(OperationInfo.Invoke.Asin<TBase>(c(value)));
			}

			public static T Atan(T value)
			{
				return c(OperationInfo.Invoke.Atan<TBase>(c(value)));
			}

			public static T Sinh(T value)
			{
				return c(OperationInfo.Invoke.Sinh<TBase>(c(value)));
			}

			public static T Cosh(T value)
			{
				return c(OperationInfo.Invoke.Cosh<TBase>(c(value)));
			}

			public static T Tanh(T value)
			{
				return c(OperationInfo.Invoke.Tanh<TBase>(c(value)));
			}

			#endregion
			#region binary function

			public static T Add(T x, T y)
			{
				return c(OperationInfo.Invoke.Add<TBase>(c(x), c(y)));
			}

			public static T Subtract(T x, T y)
			{
				return c(OperationInfo.Invoke.Subtract<TBase>(c(x), c(y)));
			}

			public static T Multiply(T x, T y)
			{
				return c(OperationInfo.Invoke.Multiply<TBase>(c(x), c(y)));
			}

			public static T Divide(T x, T y)
			{
				return c(OperationInfo.Invoke.Divide<TBase>(c(x), c(y)));
			}

			public static T Modulo(T x, T y)
			{
				return c(OperationInfo.Invoke.Modulo<TBase>(c(x), c(y)));
			}

			public static T And(T x, T y)
			{
				return c(OperationInfo.Invoke.And<TBase>(c(x), c(y)));
			}

			public static T Or(T x, T y)
			{
				return c(OperationInfo.Invoke.Or<TBase>(c(x), c(y)));
			}

			public static T ExclusiveOr(T x, T y)
			{
				return c(OperationInfo.Invoke.ExclusiveOr<TBase>(c(x), c(y)));
			}

			public static T Log(T value, T newBase)
			{
				return c(OperationInfo.Invoke.Log<TBase>(c(value), c(newBase)));
			}

			public static T Power(T value, T power)
			{
				return c(OperationInfo.Invoke.Power<TBase>(c(value), c(power)));
			}

			#endregion
			#region mix function - integer

			/// <summary>
			/// The shift count stays an int and is passed to the TBase shift without conversion.
			/// </summary>
			public static T LeftShift(T value, int shift)
			{
				return c(OperationInfo.Invoke.LeftShift<TBase>(c(value), shift));
			}

			public static T RightShift(T value, int shift)
			{
				return c(OperationInfo.Invoke.RightShift<TBase>(c(value), shift));
			}

			#endregion
		}

		#endregion
		#region public class ForNumeric<T>

		/// <summary>
		/// Calculator for types that implement INumeric&lt;T&gt;, built from Add, Multiply, ToMinus
		/// and ToInverse.
		/// </summary>
		public static class ForNumeric<T> where T : INumeric<T>
		{
			#region unary function

			public static T UnaryPlus(T value)
			{
				return value;
			}

			public static T Negate(T value)
			{
				return value.ToMinus();
			}

			public static T Reciprocal(T value)
			{
				return value.ToInverse();
			}

			/// <summary>
			/// Compares with the zero constant from T's info and negates only values below it; zero
			/// and positive values are returned as they are.
			/// </summary>
			public static T Abs(T value)
			{
				return (value.CompareTo(OperationInfo<T>.Info.ConstInt(0)) < 0) ? value.ToMinus() : value;
			}

			public static T Square(T value) { return value.Multiply(value); }

			#endregion
			#region binary function

			public static T Add(T x, T y)
			{
				return x.Add(y);
			}

			/// <summary>
			/// Subtraction is x + (-y) and division below is x·(1/y), so both rely on ToMinus and
			/// ToInverse of the right operand.
			/// </summary>
			public static T Subtract(T x, T y)
			{
				return x.Add(y.ToMinus());
			}

			public static T Multiply(T x, T y)
			{
				return x.Multiply(y);
			}

			public static T Divide(T x, T y)
			{
				return x.Multiply(y.ToInverse());
			}

			#endregion
			#region mix function - integer

			/// <summary>
			/// Same exponentiation by squaring as UseInfo&lt;T&gt;.Pow, but with the type's own
			/// Multiply and ToInverse; for power -3, x becomes 1/x and the bits 11 give ret =
			/// (1/x)·(1/x)² = 1/x³.
			/// </summary>
			public static T Pow(T x, int power)
			{
				// f is the Square method above as a Func<T, T>; each pass of the loop squares x
				// through it.
				var f = TypeInference<T>.Func<T>(Square);
				x = power >= 0 ? x : x.ToInverse();

				T ret = OperationInfo.ConstInt<T>(1);
				for (long m = Math.Abs(power); m > 0; m >>= 1)
				{
					if ((m & 1L) != 0L)
						ret = ret.Multiply(x);

					x = f(x);
				}

				return ret;
			}

			#endregion
		}

		#endregion
		#region public class ForBitValue<T>

		/// <summary>
		/// Calculator for IBitValue&lt;T&gt; types; each method forwards to the value's own bit
		/// operation.
		/// </summary>
		public static class ForBitValue<T> where T : IBitValue<T>
		{
			#region unary function

			public static T Not(T value)
			{
				return value.Not();
			}

			public static T OnesComplement(T value)
			{
				return value.OnesComplement();
			}

			#endregion
			#region binary function

			public static T And(T x, T y)
			{
				return x.And(y);
			}

			/// <summary>
			/// AndAlso and OrElse call the same And and Or; both operands are already evaluated
			/// when passed in, so nothing short-circuits.
			/// </summary>
			public static T AndAlso(T x, T y)
			{
				return x.And(y);
			}

			public static T Or(T x, T y)
			{
				return x.Or(y);
			}

			public static T OrElse(T x, T y)
			{
				return x.Or(y);
			}

			public static T ExclusiveOr(T x, T y)
			{
				return x.Xor(y);
			}

			#endregion
		}

		#endregion
		#region public class ForInteger<T>

		/// <summary>
		/// Calculator for IInteger&lt;T&gt; types; both shift directions go through a single signed
		/// Shift.
		/// </summary>
		public static class ForInteger<T> where T : IInteger<T>
		{
			#region unary function

			public static T Decrement(T value)
			{
				return value.Decrement();
			}

			public static T Increment(T value)
			{
				return value.Increment();
			}

			#endregion

			#region binary new function

			public static T LeftShift(T value, int shift)
			{
				return value.Shift(shift);
			}

			/// <summary>
			/// Negates the count, so RightShift(v, 3) calls v.Shift(-3); LeftShift passes the count
			/// unchanged.
			/// </summary>
			public static T RightShift(T value, int shift)
			{
				return value.Shift(-shift);
			}

			public static T Modulo(T x, T y)
			{
				return x.Mod(y);
			}

			#endregion
		}

		#endregion
		#region public class ForFunctional<T>

		/// <summary>
		/// Calculator for IFunctionalCalculable&lt;T&gt; types; every method forwards to the
		/// value's own function of the same name.
		/// </summary>
		public static class ForFunctional<T> where T : IFunctionalCalculable<T>
		{
			#region unary function

			public static T Ln(T value)
			{
				return value.Ln();
			}

			#endregion
			#region binary function

			public static T Log(T value, T newBase)
			{
				return value.Log(newBase);
			}

			public static T Power(T value, T power)
			{
				return value.Power(power);
			}

			#endregion
			#region unary function

			public static T Exp(T value)
			{
				return value.Exp();
			}

			public static T Sqrt(T value)
			{
				return value.Sqrt();
			}

			public static T Sin(T value)
			{
				return value.Sin();
			}

			public static T Cos(T value)
			{
				return value.Cos();
			}

			public static T Tan(T value)
			{
				return value.Tan();
			}

			public static T Acos(T value)
			{
				return value.Acos();
			}

			public static T Asin(T value)
			{
				return value.Asin();
			}

			public static T Atan(T value)
			{
				return value.Atan();
			}

			public static T Sinh(T value)
			{
				return value.Sinh();
			}

			public static T Cosh(T value)
			{
				return value.Cosh();
			}

			public static T Tanh(T value)
			{
				return value.Tanh();
			}

			#endregion
		}

		#endregion

		#region func to func

		/// <summary>
		/// Uses the default OperationInfo&lt;T&gt;.Info for T, and adds one more fallback when that
		/// lookup finds nothing.
		/// </summary>
		public static Func<T, T> ToUnaryFunc<T>(FundamentalFunction func)
		{
			// The info binds its own functions through the form below, so only this form falls
			// back to the functions the info has (Math.Sqrt for double); not for the complex parts
			// from Real on, which the info's function set binds through this form.
			return ToUnaryFunc(OperationInfo<T>.Info, func) ?? (func < FundamentalFunction.Real ? func.ToUnaryDelegate<T>() : null);
		}

		/// <summary>
		/// Uses the default OperationInfo&lt;T&gt;.Info for T; unlike the unary form there is no
		/// further fallback, so the result may be null.
		/// </summary>
		public static Func<T, T, T> ToBinaryFunc<T>(FundamentalFunction func)
		{
			return ToBinaryFunc(OperationInfo<T>.Info, func);
		}

		public static Func<T, int, T> ToBinaryIntegerFunc<T>(FundamentalFunction func)
		{
			return ToBinaryIntegerFunc(OperationInfo<T>.Info, func);
		}

		public static Func<T, T, bool> ToBinaryBooleanFunc<T>(FundamentalFunction func)
		{
			return ToBinaryBooleanFunc(OperationInfo<T>.Info, func);
		}

		/// <summary>
		/// FundamentalFunction.Default is answered before any lookup and maps to Default, which
		/// returns default(T) for every input.
		/// </summary>
		public static Func<T, T> ToUnaryFunc<T>(OperationInfo<T> info, FundamentalFunction func)
		{
			if (func == FundamentalFunction.Default)
				return Default;

			// The generic mappers are given closed over EquivalentExpressions only so ToFunc can
			// read their MethodInfo and rebind the type argument to T; their order decides which
			// family wins.
			Func<T, T> ret = ToFunc<Func<T, T>, T>(info, func, ToUnaryFuncComplex<T, double>, ToUnaryFuncConvertible<T, double>, ToUnaryFuncInfo<T>,
				ToUnaryFuncF<EquivalentExpressions>, ToUnaryFuncI<EquivalentExpressions>, ToUnaryFuncB<EquivalentExpressions>, ToUnaryFuncN<EquivalentExpressions>);

			// Reached only when no interface family, converter or info mapper knows the function.
			if (ret == null)
			{
				ret = ExpressionForDelegates.ToFunc<T>(Expression2.ToExpressionType(func));
			}

			return ret;
		}

		public static Func<T, T, T> ToBinaryFunc<T>(OperationInfo<T> info, FundamentalFunction func)
		{
			Func<T, T, T> ret = ToFunc<Func<T, T, T>, T>(info, func, ToBinaryFuncComplex<T, double>, ToBinaryFuncConvertible<T, double>, ToBinaryFuncInfo<T>,
				ToBinaryFuncF<EquivalentExpressions>, ToBinaryFuncI<EquivalentExpressions>, ToBinaryFuncB<EquivalentExpressions>, ToBinaryFuncN<EquivalentExpressions>);

			if (ret == null)
			{
				ret = ExpressionForDelegates.ToFunc<T, T>(Expression2.ToExpressionType(func));
			}

			return ret;
		}

		public static Func<T, int, T> ToBinaryIntegerFunc<T>(OperationInfo<T> info, FundamentalFunction func)
		{
			// No complex mapper is passed because none of the complex operations takes an int
			// argument.
			Func<T, int, T> ret = ToFunc<Func<T, int, T>, T>(info, func, null, ToBinaryIntegerFuncConvertible<T, double>, ToBinaryIntegerFuncInfo<T>,
				ToBinaryIntegerFuncI<EquivalentExpressions>, ToBinaryIntegerFuncN<EquivalentExpressions>);

			if (ret == null)
			{
				ret = ExpressionForDelegates.ToFunc<T, int, T>(Expression2.ToExpressionType(func));
			}

			return ret;
		}

		public static Func<T, T, bool> ToBinaryBooleanFunc<T>(OperationInfo<T> info, FundamentalFunction func)
		{
			// Comparisons come only from the info mapper; no interface family or converter maps
			// them before the expression fallback.
			Func<T, T, bool> ret = ToFunc<Func<T, T, bool>, T>(info, func, null, null, ToBinaryBooleanFuncInfo<T>);

			if (ret == null)
			{
				ret = ExpressionForDelegates.ToFunc<T, bool>(Expression2.ToExpressionType(func));
			}

			return ret;
		}

		private static Func<T, T, bool> Equals<T>() where T : class { return object.Equals; }

		/// <summary>
		/// Tries the interface families first, in list order, then complex, convertible and info
		/// mappers. The first non-null delegate wins, and null means nothing matched.
		/// </summary>
		private static TFunc ToFunc<TFunc, T>(OperationInfo<T> info, FundamentalFunction func,
			Func<FundamentalFunction, TFunc> complexMethod, Func<FundamentalFunction, TFunc> convertibleMethod,
			Func<FundamentalFunction, TFunc> infoMethod,
			params Func<FundamentalFunction, object>[] methodList) where TFunc : class
		{
			// One argument array, holding the function, is reused for every reflective Invoke
			// below.
			var args = new object[] { func };
			foreach (var item in methodList)
			{
				// Calling the mapper as given shows whether its switch knows this function at all;
				// an unknown function skips the reflection work.
				if (item(func) == null)
					continue;

				// Rebinds the mapper's type argument to T; a null result, which the next check
				// skips, happens when the method cannot be closed over T.
				MethodInfo mi = item.Method.ChangeGenerics(typeof(T));
				if (mi == null)
					continue;

				object method = mi.Invoke(null, args);
				if (method == null)
					continue;

				return method as TFunc;
			}

			if (info != null)
			{
				// The complex mapper is tried before the convertible one, and the info mapper only
				// when neither gives a delegate; the info mapper gets the function directly,
				// without reflection.
				TFunc ret = ToFunc<TFunc, T>(info, complexMethod, args, typeof(IComplexConverter<T, double>)) ??
					ToFunc<TFunc, T>(info, convertibleMethod, args, typeof(IValueConverter<T, double>)) ??
					(infoMethod == null ? null : infoMethod(func));

				if (ret != null)
					return ret;
			}

			return null;
		}

		/// <summary>
		/// Closes a &lt;T, TBase&gt; mapper over the type arguments of the converter interface that
		/// the info's runtime type implements, so TBase comes from the info, not from the double in
		/// the delegate given.
		/// </summary>
		private static TFunc ToFunc<TFunc, T>(OperationInfo<T> info,
			Func<FundamentalFunction, object> method, object[] args, Type definition) where TFunc : class
		{
			if (method == null)
				return null;

			// Only the open generic definition matters, such as IComplexConverter<,>; the double
			// in the type passed by the caller is discarded here.
			definition = definition.GetGenericTypeDefinition();
			// When the info's type implements the interface more than once, the first match in
			// GetInheritTypes order is used.
			Type interfaceType = info.GetType().GetInheritTypes(false).Where(itype => itype.IsInterface &&
				itype.IsGenericType && itype.GetGenericTypeDefinition() == definition).FirstOrDefault();

			if (interfaceType != null)
			{
				Type[] args2 = interfaceType.GetGenericArguments();
				// If the info implements IComplexConverter<T, float>, ToUnaryFuncComplex<T,
				// double> is rebound to ToUnaryFuncComplex<T, float> before being invoked.
				MethodInfo mi = method.Method.ChangeGenerics(args2);

				if (mi != null)
				{
					TFunc ret = mi.Invoke(null, args) as TFunc;
					return ret;
				}
			}

			return null;
		}

		/// <summary>
		/// Info-based unary mappings; Zero and One ignore their argument, so they work as constant
		/// functions.
		/// </summary>
		private static Func<T, T> ToUnaryFuncInfo<T>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.Zero: return UseInfo<T>.Zero;
				case FundamentalFunction.One: return UseInfo<T>.One;
				case FundamentalFunction.Square: return UseInfo<T>.Square;
				case FundamentalFunction.ErrorToZero: return UseInfo<T>.ErrorToZero;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncInfo<T>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.Coalesce: return UseInfo<T>.Coalesce;
			}

			return null;
		}

		private static Func<T, T, bool> ToBinaryBooleanFuncInfo<T>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.Equal: return UseInfo<T>.Equal;
				case FundamentalFunction.NotEqual: return UseInfo<T>.NotEqual;
				case FundamentalFunction.GreaterThan: return UseInfo<T>.GreaterThan;
				case FundamentalFunction.GreaterThanOrEqual: return UseInfo<T>.GreaterThanOrEqual;
				case FundamentalFunction.LessThan: return UseInfo<T>.LessThan;
				case FundamentalFunction.LessThanOrEqual: return UseInfo<T>.LessThanOrEqual;
			}

			return null;
		}

		/// <summary>
		/// Pow takes an int exponent and is reached only through ToBinaryIntegerFunc.
		/// </summary>
		private static Func<T, int, T> ToBinaryIntegerFuncInfo<T>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.Pow: return UseInfo<T>.Pow;
			}

			return null;
		}

		/// <summary>
		/// Touching ForComplex runs its static constructor; when the converter or base info is
		/// missing this returns null and the search moves on.
		/// </summary>
		private static Func<T, T> ToUnaryFuncComplex<T, TBase>(FundamentalFunction func)
		{
			if (!ForComplex<T, TBase>.IsAvailable)
				return null;

			switch (func)
			{
				case FundamentalFunction.Real: return ForComplex<T, TBase>.Real;
				case FundamentalFunction.Imaginary: return ForComplex<T, TBase>.Imaginary;
				case FundamentalFunction.Magnitude: return ForComplex<T, TBase>.Magnitude;
				case FundamentalFunction.Phase: return ForComplex<T, TBase>.Phase;
				case FundamentalFunction.Conjugate: return ForComplex<T, TBase>.Conjugate;
				case FundamentalFunction.UnaryPlus: return ForComplex<T, TBase>.UnaryPlus;
				case FundamentalFunction.Negate: return ForComplex<T, TBase>.Negate;
				case FundamentalFunction.Reciprocal: return ForComplex<T, TBase>.Reciprocal;
				case FundamentalFunction.Abs: return ForComplex<T, TBase>.Abs;
				case FundamentalFunction.Sqrt: return ForComplex<T, TBase>.Sqrt;
				case FundamentalFunction.Ln: return ForComplex<T, TBase>.Ln;
				case FundamentalFunction.Exp: return ForComplex<T, TBase>.Exp;
				case FundamentalFunction.Sin: return ForComplex<T, TBase>.Sin;
				case FundamentalFunction.Cos: return ForComplex<T, TBase>.Cos;
				case FundamentalFunction.Tan: return ForComplex<T, TBase>.Tan;
				case FundamentalFunction.Acos: return ForComplex<T, TBase>.Acos;
				case FundamentalFunction.Asin: return ForComplex<T, TBase>.Asin;
				case FundamentalFunction.Atan: return ForComplex<T, TBase>.Atan;
				case FundamentalFunction.Sinh: return ForComplex<T, TBase>.Sinh;
				case FundamentalFunction.Cosh: return ForComplex<T, TBase>.Cosh;
				case FundamentalFunction.Tanh: return ForComplex<T, TBase>.Tanh;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncComplex<T, TBase>(FundamentalFunction func)
		{
			if (!ForComplex<T, TBase>.IsAvailable)
				return null;

			switch (func)
			{
				case FundamentalFunction.Add: return ForComplex<T, TBase>.Add;
				case FundamentalFunction.Subtract: return ForComplex<T, TBase>.Subtract;
				case FundamentalFunction.Multiply: return ForComplex<T, TBase>.Multiply;
				case FundamentalFunction.Divide: return ForComplex<T, TBase>.Divide;
				case FundamentalFunction.Log: return ForComplex<T, TBase>.Log;
				case FundamentalFunction.Power: return ForComplex<T, TBase>.Power;
			}

			return null;
		}

		/// <summary>
		/// Unlike the complex mapper this one checks nothing; ToFunc reaches it only when the
		/// info's type implements IValueConverter&lt;,&gt;.
		/// </summary>
		private static Func<T, T> ToUnaryFuncConvertible<T, TBase>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.UnaryPlus: return ForConvertible<T, TBase>.UnaryPlus;
				case FundamentalFunction.Negate: return ForConvertible<T, TBase>.Negate;
				case FundamentalFunction.Not: return ForConvertible<T, TBase>.Not;
				case FundamentalFunction.OnesComplement: return ForConvertible<T, TBase>.OnesComplement;
				case FundamentalFunction.Reciprocal: return ForConvertible<T, TBase>.Reciprocal;
				case FundamentalFunction.Abs: return ForConvertible<T, TBase>.Abs;
				case FundamentalFunction.Sqrt: return ForConvertible<T, TBase>.Sqrt;
				case FundamentalFunction.Ln: return ForConvertible<T, TBase>.Ln;
				case FundamentalFunction.Exp: return ForConvertible<T, TBase>.Exp;
				case FundamentalFunction.Decrement: return ForConvertible<T, TBase>.Decrement;
				case FundamentalFunction.Increment: return ForConvertible<T, TBase>.Increment;
				case FundamentalFunction.Sin: return ForConvertible<T, TBase>.Sin;
				case FundamentalFunction.Cos: return ForConvertible<T, TBase>.Cos;
				case FundamentalFunction.Tan: return ForConvertible<T, TBase>.Tan;
				case FundamentalFunction.Acos: return ForConvertible<T, TBase>.Acos;
				case FundamentalFunction.Asin: return ForConvertible<T, TBase>.Asin;
				case FundamentalFunction.Atan: return ForConvertible<T, TBase>.Atan;
				case FundamentalFunction.Sinh: return ForConvertible<T, TBase>.Sinh;
				case FundamentalFunction.Cosh: return ForConvertible<T, TBase>.Cosh;
				case FundamentalFunction.Tanh: return ForConvertible<T, TBase>.Tanh;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncConvertible<T, TBase>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.Add: return ForConvertible<T, TBase>.Add;
				case FundamentalFunction.Subtract: return ForConvertible<T, TBase>.Subtract;
				case FundamentalFunction.Multiply: return ForConvertible<T, TBase>.Multiply;
				case FundamentalFunction.Divide: return ForConvertible<T, TBase>.Divide;
				case FundamentalFunction.Modulo: return ForConvertible<T, TBase>.Modulo;
				case FundamentalFunction.Log: return ForConvertible<T, TBase>.Log;
				case FundamentalFunction.Power: return ForConvertible<T, TBase>.Power;
				case FundamentalFunction.And: return ForConvertible<T, TBase>.And;
				case FundamentalFunction.Or: return ForConvertible<T, TBase>.Or;
				case FundamentalFunction.ExclusiveOr: return ForConvertible<T, TBase>.ExclusiveOr;
			}

			return null;
		}

		private static Func<T, int, T> ToBinaryIntegerFuncConvertible<T, TBase>(FundamentalFunction func)
		{
			switch (func)
			{
				case FundamentalFunction.LeftShift: return ForConvertible<T, TBase>.LeftShift;
				case FundamentalFunction.RightShift: return ForConvertible<T, TBase>.RightShift;
			}

			return null;
		}

		/// <summary>
		/// Numeric-interface mappings; Square is listed here and in the info mapper, and the
		/// numeric family wins because ToFunc tries it first.
		/// </summary>
		private static Func<T, T> ToUnaryFuncN<T>(FundamentalFunction func) where T : INumeric<T>
		{
			switch (func)
			{
				case FundamentalFunction.Negate: return ForNumeric<T>.Negate;
				case FundamentalFunction.UnaryPlus: return ForNumeric<T>.UnaryPlus;
				case FundamentalFunction.Reciprocal: return ForNumeric<T>.Reciprocal;
				case FundamentalFunction.Abs: return ForNumeric<T>.Abs;
				case FundamentalFunction.Square: return ForNumeric<T>.Square;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncN<T>(FundamentalFunction func) where T : INumeric<T>
		{
			switch (func)
			{
				case FundamentalFunction.Add: return ForNumeric<T>.Add;
				case FundamentalFunction.Subtract: return ForNumeric<T>.Subtract;
				case FundamentalFunction.Multiply: return ForNumeric<T>.Multiply;
				case FundamentalFunction.Divide: return ForNumeric<T>.Divide;
			}

			return null;
		}

		/// <summary>
		/// FundamentalFunction.Power maps to the int-exponent Pow here, while the info mapper maps
		/// FundamentalFunction.Pow.
		/// </summary>
		private static Func<T, int, T> ToBinaryIntegerFuncN<T>(FundamentalFunction func) where T : INumeric<T>
		{
			switch (func)
			{
				case FundamentalFunction.Power: return ForNumeric<T>.Pow;
			}

			return null;
		}

		/// <summary>
		/// Bit-value mappings; AndAlso and OrElse in the binary mapper below share the plain And
		/// and Or.
		/// </summary>
		private static Func<T, T> ToUnaryFuncB<T>(FundamentalFunction func) where T : IBitValue<T>
		{
			switch (func)
			{
				case FundamentalFunction.Not: return ForBitValue<T>.Not;
				case FundamentalFunction.OnesComplement: return ForBitValue<T>.OnesComplement;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncB<T>(FundamentalFunction func) where T : IBitValue<T>
		{
			switch (func)
			{
				case FundamentalFunction.And: return ForBitValue<T>.And;
				case FundamentalFunction.AndAlso: return ForBitValue<T>.AndAlso;
				case FundamentalFunction.Or: return ForBitValue<T>.Or;
				case FundamentalFunction.OrElse: return ForBitValue<T>.OrElse;
				case FundamentalFunction.ExclusiveOr: return ForBitValue<T>.ExclusiveOr;
			}

			return null;
		}

		/// <summary>
		/// Integer-interface mappings for Increment and Decrement; Modulo and the shifts follow in
		/// the mappers below.
		/// </summary>
		private static Func<T, T> ToUnaryFuncI<T>(FundamentalFunction func) where T : IInteger<T>
		{
			switch (func)
			{
				case FundamentalFunction.Increment: return ForInteger<T>.Increment;
				case FundamentalFunction.Decrement: return ForInteger<T>.Decrement;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncI<T>(FundamentalFunction func) where T : IInteger<T>
		{
			switch (func)
			{
				case FundamentalFunction.Modulo: return ForInteger<T>.Modulo;
			}

			return null;
		}

		private static Func<T, int, T> ToBinaryIntegerFuncI<T>(FundamentalFunction func) where T : IInteger<T>
		{
			switch (func)
			{
				case FundamentalFunction.LeftShift: return ForInteger<T>.LeftShift;
				case FundamentalFunction.RightShift: return ForInteger<T>.RightShift;
			}

			return null;
		}

		/// <summary>
		/// Mappings for types that compute their own transcendental functions.
		/// </summary>
		private static Func<T, T> ToUnaryFuncF<T>(FundamentalFunction func) where T : IFunctionalCalculable<T>
		{
			switch (func)
			{
				case FundamentalFunction.Ln: return ForFunctional<T>.Ln;
				case FundamentalFunction.Exp: return ForFunctional<T>.Exp;
				case FundamentalFunction.Sqrt: return ForFunctional<T>.Sqrt;
				case FundamentalFunction.Sin: return ForFunctional<T>.Sin;
				case FundamentalFunction.Cos: return ForFunctional<T>.Cos;
				case FundamentalFunction.Tan: return ForFunctional<T>.Tan;
				case FundamentalFunction.Acos: return ForFunctional<T>.Acos;
				case FundamentalFunction.Asin: return ForFunctional<T>.Asin;
				case FundamentalFunction.Atan: return ForFunctional<T>.Atan;
				case FundamentalFunction.Sinh: return ForFunctional<T>.Sinh;
				case FundamentalFunction.Cosh: return ForFunctional<T>.Cosh;
				case FundamentalFunction.Tanh: return ForFunctional<T>.Tanh;
			}

			return null;
		}

		private static Func<T, T, T> ToBinaryFuncF<T>(FundamentalFunction func) where T : IFunctionalCalculable<T>
		{
			switch (func)
			{
				case FundamentalFunction.Power: return ForFunctional<T>.Power;
				case FundamentalFunction.Log: return ForFunctional<T>.Log;
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Ignores its argument and returns default(T): 0 for numeric value types, null for
		/// reference types.
		/// </summary>
		public static T Default<T>(T value)
		{
			return default(T);
		}

		public static T Differentiate<T, TX>(T value, TX x)
		{
			throw Checker.NotSupported(1, null);
		}
	}
}
