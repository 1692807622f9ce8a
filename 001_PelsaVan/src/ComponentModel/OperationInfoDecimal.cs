/*
 * Adapts decimal to the shared numeric-operation framework. The framework reads constants,
 * validity checks, parsing and formatting from the overrides, and it reads arithmetic through the
 * three SetFunc overloads, which fill delegate slots passed by reference. Apart from add,
 * subtract, multiply, divide and modulo, every transcendental function goes through double and
 * back. Those results therefore carry only double precision, and the cast back to decimal throws
 * OverflowException when the double is NaN, infinite or out of decimal range: Sqrt(-1) and Ln(0)
 * both throw instead of returning a value.
 */
using System;
using System.Globalization;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoDecimal : OperationInfoNumericalParseable<decimal>
	{
		public static class Function
		{
			/// <summary>
			/// Decimal division throws DivideByZeroException for zero, so Reciprocal(0) throws.
			/// </summary>
			public static decimal Reciprocal(decimal value)
			{
				return new decimal(1) / value;
			}
			public static decimal Sqrt(decimal value)
			{
				return (decimal)Math.Sqrt(decimal.ToDouble(value));
			}
			public static decimal Ln(decimal value)
			{
				return (decimal)Math.Log(decimal.ToDouble(value));
			}
			public static decimal Log(decimal value, decimal newBase)
			{
				return (decimal)Math.Log(decimal.ToDouble(value), decimal.ToDouble(newBase));
			}
			public static decimal Power(decimal value, decimal power)
			{
				return (decimal)Math.Pow(decimal.ToDouble(value), decimal.ToDouble(power));
			}
			/// <summary>
			/// Takes an integer exponent but still computes it in double, so Pow(2, 100) is rounded
			/// to double precision before it becomes a decimal.
			/// </summary>
			public static decimal Pow(decimal value, int power)
			{
				return (decimal)Math.Pow(decimal.ToDouble(value), power);
			}
			public static decimal Exp(decimal value)
			{
				return (decimal)Math.Exp(decimal.ToDouble(value));
			}
			public static decimal Sin(decimal value)
			{
				return (decimal)Math.Sin(decimal.ToDouble(value));
			}
			public static decimal Cos(decimal value)
			{
				return (decimal)Math.Cos(decimal.ToDouble(value));
			}
			public static decimal Tan(decimal value)
			{
				return (decimal)Math.Tan(decimal.ToDouble(value));
			}
			public static decimal Acos(decimal value)
			{
				return (decimal)Math.Acos(decimal.ToDouble(value));
			}
			public static decimal Asin(decimal value)
			{
				return (decimal)Math.Asin(decimal.ToDouble(value));
			}
			public static decimal Atan(decimal value)
			{
				return (decimal)Math.Atan(decimal.ToDouble(value));
			}
			public static decimal Sinh(decimal value)
			{
				return (decimal)Math.Sinh(decimal.ToDouble(value));
			}
			public static decimal Cosh(decimal value)
			{
				return (decimal)Math.Cosh(decimal.ToDouble(value));
			}
			public static decimal Tanh(decimal value)
			{
				return (decimal)Math.Tanh(decimal.ToDouble(value));
			}
		}

		public override decimal ConstInt(int value)
		{
			return value;
		}
		public override decimal ConstReal(double value)
		{
			return (decimal)value;
		}
		/// <summary>
		/// decimal.MinValue serves as the invalid marker, so a real result equal to MinValue is
		/// also treated as invalid by IsValid.
		/// </summary>
		public override decimal ConstInvalid()
		{
			return decimal.MinValue;
		}
		/// <summary>
		/// Math.Floor rounds toward negative infinity, so -2.5 gives -3. The decimal-to-int cast
		/// throws OverflowException for results outside the int range.
		/// </summary>
		public override int Floor(decimal value)
		{
			return (int)Math.Floor(value);
		}
		/// <summary>
		/// Exact comparison: 2.0000000001m is not the same value as 2.
		/// </summary>
		public override bool IsSameValue(decimal value, int compareValue)
		{
			return value == compareValue;
		}
		public override bool IsValid(decimal value)
		{
			return value != decimal.MinValue;
		}
		public override PelsaVan.Text.NumberFormat OutputFormat
		{
			get { return PelsaVan.Text.NumberFormats.DefaultFloat; }
		}

		protected sealed override bool IsInteger
		{
			get { return false; }
		}

		/// <summary>
		/// Decimal has no infinity, so this is false for every value.
		/// </summary>
		protected sealed override bool IsInfinity(decimal value)
		{
			return false;
		}
		/// <summary>
		/// Can lose digits: a 28-digit decimal keeps only about 15 to 17 significant digits.
		/// </summary>
		protected sealed override double ToDouble(decimal value)
		{
			return (double)value;
		}
		/// <summary>
		/// Returns null for every value and format.
		/// </summary>
		protected sealed override string TryRoundTrip(decimal value, PelsaVan.Text.NumberFormat format)
		{
			return null;
		}
		protected sealed override bool TryParseBase(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out decimal result)
		{
			return decimal.TryParse(s, style, provider, out result);
		}
		protected sealed override string ToStringBase(decimal value, string format, NumberFormatInfo formatInfo)
		{
			return value.ToString(format, formatInfo);
		}

		/// <summary>
		/// Only the slots assigned here are replaced; log, the bitwise and logical operators and
		/// the shifts keep whatever delegate the caller passed in. decimal.Remainder takes the
		/// dividend's sign, so -7 % 3 gives -1.
		/// </summary>
		protected override void SetFunc( ref Func<decimal,decimal,decimal> add,ref Func<decimal,decimal,decimal> subtract,ref Func<decimal,decimal,decimal> multiply,ref Func<decimal,decimal,decimal> divide,ref Func<decimal,decimal,decimal> modulo,ref Func<decimal,decimal,decimal> power,ref Func<decimal,decimal,decimal> log,ref Func<decimal,decimal,decimal> and,ref Func<decimal,decimal,decimal> or,ref Func<decimal,decimal,decimal> exclusiveOr,ref Func<decimal,decimal,bool> andAlso,ref Func<decimal,decimal,bool> orElse,ref Func<decimal,int,decimal> leftShift,ref Func<decimal,int,decimal> rightShift,ref Func<decimal,int,decimal> pow		)
		{
			add = decimal.Add;
			subtract = decimal.Subtract;
			multiply = decimal.Multiply;
			divide = decimal.Divide;
			modulo = decimal.Remainder;
			power = Function.Power;
			pow = Function.Pow;
		}
		/// <summary>
		/// not and onesComplement are left as passed in, since bitwise complement has no decimal
		/// meaning here.
		/// </summary>
		protected override void SetFunc(ref Func<decimal,decimal> negate,ref Func<decimal,decimal> not,ref Func<decimal,decimal> onesComplement,ref Func<decimal,decimal> reciprocal,ref Func<decimal,decimal> abs,ref Func<decimal,decimal> sqrt,ref Func<decimal,decimal> exp,ref Func<decimal,decimal> ln		)
		{
			negate = decimal.Negate;
			reciprocal = Function.Reciprocal;
			abs = Math.Abs;
			ln = Function.Ln;
			exp = Function.Exp;
			sqrt = Function.Sqrt;
		}
		protected override void SetFunc(ref Func<decimal,decimal> sin,ref Func<decimal,decimal> cos,ref Func<decimal,decimal> tan,ref Func<decimal,decimal> asin,ref Func<decimal,decimal> acos,ref Func<decimal,decimal> atan,ref Func<decimal,decimal> sinh,ref Func<decimal,decimal> cosh,ref Func<decimal,decimal> tanh		)
		{
			sin = Function.Sin;
			cos = Function.Cos;
			tan = Function.Tan;
			asin = Function.Asin;
			acos = Function.Acos;
			atan = Function.Atan;
			sinh = Function.Sinh;
			cosh = Function.Cosh;
			tanh = Function.Tanh;
		}
	}
}
