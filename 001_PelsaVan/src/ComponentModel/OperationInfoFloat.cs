/*
 * Supplies float arithmetic to the numeric base class: constants, validity checks, flooring,
 * formatting, parsing and the operation delegates. Every Math-based delegate computes in double
 * and casts back to float, so each result is rounded once to float precision. Any ref parameter of
 * the SetFunc overrides that is not assigned keeps the value the base passed in.
 */
using System;
using System.Globalization;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// Arithmetic rules for float. Its Function helpers work in double and serve double as well.
	/// </summary>
	public class OperationInfoFloat : OperationInfoNumericalParseable<float>
	{
		public static class Function
		{
			public static double Reciprocal(double value)
			{
				// No zero check: 1.0 / 0 gives positive infinity under IEEE arithmetic.
				return 1.0 / value;
			}
			public static double Pow(double value, int power)
			{
				return Math.Pow(value, power);
			}
		}

		public override float ConstInt(int value)
		{
			// For values above 2^24 in size this conversion rounds, so 16777217 becomes 16777216.
			return value;
		}
		public override float ConstReal(double value)
		{
			// This is a narrowing cast, so a double beyond float range becomes infinity.
			return (float)value;
		}
		public override float ConstInvalid()
		{
			return float.NaN;
		}
		public override int Floor(float value)
		{
			// Floors before the cast, so -1.5 gives -2 where a plain cast would give -1.
			return (int)Math.Floor(value);
		}
		public override bool IsSameValue(float value, int compareValue)
		{
			// compareValue is converted to float before the comparison, so NaN never matches.
			return value == compareValue;
		}
		public override bool IsValid(float value)
		{
			// Only NaN counts as invalid here; infinities are detected separately by IsInfinity.
			return !float.IsNaN(value);
		}
		public override PelsaVan.Text.NumberFormat OutputFormat
		{
			get { return PelsaVan.Text.NumberFormats.DefaultFloat; }
		}
		protected override bool IsInteger
		{
			get { return false; }
		}
		protected override bool IsInfinity(float value)
		{
			return float.IsInfinity(value);
		}
		protected override double ToDouble(float value)
		{
			return value;
		}
		protected override string TryRoundTrip(float value, PelsaVan.Text.NumberFormat format)
		{
			// A round-trip string is requested only when the style carries the RoundTrip flag; the
			// double helper is reused with float as its type argument.
			return OperationInfoDouble.TryRoundTrip<float>(format.Style.HasFlag(PelsaVan.Text.ExtendedNumberStyles.RoundTrip), value, format.Length);
		}
		protected override string ToStringBase(float value, string format, NumberFormatInfo formatInfo)
		{
			return value.ToString(format, formatInfo);
		}
		protected override bool TryParseBase(string s, NumberStyles style, IFormatProvider provider, out float result)
		{
			return float.TryParse(s, style, provider, out result);
		}

		protected override void SetFunc(ref Func<float,float,float> add,ref Func<float,float,float> subtract,ref Func<float,float,float> multiply,ref Func<float,float,float> divide,ref Func<float,float,float> modulo,ref Func<float,float,float> power,ref Func<float,float,float> log,ref Func<float,float,float> and,ref Func<float,float,float> or,ref Func<float,float,float> exclusiveOr,ref Func<float,float,bool> andAlso,ref Func<float,float,bool> orElse,ref Func<float,int,float> leftShift,ref Func<float,int,float> rightShift,ref Func<float,int,float> pow		)
		{
			// The second operand is the base, so log(8, 2) = 3.
			log = (value, newBase) => (float)Math.Log(value, newBase);
			power = (value, p) => (float)Math.Pow(value, p);
			pow = (value, p) => (float)Function.Pow(value, p);
		}
		protected override void SetFunc(ref Func<float,float> negate,ref Func<float,float> not,ref Func<float,float> onesComplement,ref Func<float,float> reciprocal,ref Func<float,float> abs,ref Func<float,float> sqrt,ref Func<float,float> exp,ref Func<float,float> ln		)
		{
			// The delegate type selects the Math.Abs(float) overload, so no cast is needed.
			abs = Math.Abs;
			ln = value => (float)Math.Log(value);
			exp = value => (float)Math.Exp(value);
			sqrt = value => (float)Math.Sqrt(value);
			// After the cast, the reciprocal of 0 is float infinity.
			reciprocal = value => (float)Function.Reciprocal(value);
		}
	}
}
