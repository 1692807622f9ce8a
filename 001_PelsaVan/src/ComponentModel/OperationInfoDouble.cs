/*
 * Adapts double to the numeric-operation framework. It also adds a tolerance-based equality and
 * string helpers for compact output. Error (a relative tolerance, default 1e-10) and Epsilon (an
 * absolute floor) are per-instance state that MayEquals and GetErrorValue read. IsSameValue
 * therefore compares approximately, unlike the exact integer adapters. NaN is the invalid marker,
 * while infinities count as valid values that IsInfinity reports.
 */
using System;
using System.Globalization;
using System.Linq;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoDouble : OperationInfoNumericalParseable<double>
	{
		private double __double_error;
		private double __epsilon;

		/// <summary>
		/// Reuses the instance already registered for double. If that slot does not hold an
		/// OperationInfoDouble, it asks the base to register one and reads it again. The as-cast
		/// yields null if the slot still holds another type.
		/// </summary>
		public static OperationInfoDouble Info
		{
			get
			{
				var op = OperationInfo<double>.Info as OperationInfoDouble;
				if (op != null) return op;
				OperationInfo<double>.InformationItemSet<OperationInfoDouble>();
				return OperationInfo<double>.Info as OperationInfoDouble;
			}
		}


		public override double ConstInt(int value)
		{
			return value;
		}
		public override double ConstReal(double value)
		{
			return value;
		}
		public override double ConstInvalid()
		{
			return double.NaN;
		}
		public override int Floor(double value)
		{
			return (int)Math.Floor(value);
		}
		public override bool IsSameValue(double value, int compareValue)
		{
			return MayEquals(value, compareValue);
		}
		public override bool IsValid(double value)
		{
			return !double.IsNaN(value);
		}
		public override PelsaVan.Text.NumberFormat OutputFormat
		{
			get { return PelsaVan.Text.NumberFormats.DefaultDouble; }
		}
		/// <summary>
		/// Produces the default ToString text only when it fits in length characters. Otherwise it
		/// truncates, without rounding, but only plain fixed-point text whose '.' sits at or before
		/// index length-2. For example, 3.14159265 with length 5 gives "3.141", while 12345678.9
		/// with length 5 gives null. Text using a ',' separator or exponent notation also yields
		/// null.
		/// </summary>
		public static string TryRoundTrip<T>(bool tryRound, T value,int length) where T : struct
		{
			if (!tryRound) return null;
			var org = value.ToString();
			if (length < 0 || org.Length <= length) return org;
			if (!(org.Contains('E') || org.Contains('e')) && 0 <= org.IndexOf('.') && org.IndexOf('.') <= length - 2)
			{
				var text = org.Substring(0, length);
				return text;
			}
			return null;
		}
		protected sealed override bool IsInteger
		{
			get { return false; }
		}
		protected sealed override bool IsInfinity(double value)
		{
			return double.IsInfinity(value);
		}
		protected sealed override double ToDouble(double value)
		{
			return value;
		}
		protected sealed override string TryRoundTrip(double value, PelsaVan.Text.NumberFormat format)
		{
			// Round-trip text is attempted only when the format carries the RoundTrip style flag.
			return TryRoundTrip<double>(format.Style.HasFlag(PelsaVan.Text.ExtendedNumberStyles.RoundTrip), value, format.Length);
		}
		protected sealed override string ToStringBase(double value, string format, NumberFormatInfo formatInfo)
		{
			return value.ToString(format, formatInfo);
		}
		protected sealed override bool TryParseBase(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out double result)
		{
			return double.TryParse(s, style, provider, out result);
		}

		/// <summary>
		/// First drops a whole "E+000" suffix, so "2E+000" becomes "2". Then one or two zeros after
		/// an exponent sign are removed, so "1.5E+005" becomes "1.5E+5" and "1.5E-010" becomes
		/// "1.5E-10". Only the zeros are removed; the mantissa and the E with its sign stay.
		/// </summary>
		public static string RemodeExponentLeadingZero(string text)
		{
			var removeds = text.Replace("E+000", "");
			var removed = removeds.ReplaceByRegex(@"((E|e)(\+|\-))0{1,2}", m => m.Groups[1].Value);
			return removed;
		}

		public double Epsilon
		{
			get { return __epsilon; }
			set { __epsilon = value.LimitMin(0); }
		}

		public double Error
		{
			get { return __double_error; }
			set { __double_error = value.LimitMin(0); }
		}
		/// <summary>
		/// Scales the magnitude of compareValue, bounded by LimitMax(1), by the relative error. It
		/// then applies LimitMin with the epsilon, so the result stays above that floor even when
		/// compareValue is zero.
		/// </summary>
		public double GetErrorValue(double compareValue)
		{
			var value = Math.Abs(compareValue).LimitMax(1) * __double_error;
			return value.LimitMin(__epsilon);
		}
		/// <summary>
		/// Uses the larger magnitude of the two operands as the reference.
		/// </summary>
		public double GetErrorValue(double compareValueA, double compareValueB)
		{
			return GetErrorValue(Math.Max(Math.Abs(compareValueA), Math.Abs(compareValueB)));

		}
		public bool MayEquals(double one, double other)
		{
			return MayEquals(one, other, __double_error);
		}
		/// <summary>
		/// Two tests in order. The squared difference must not exceed error, and then the
		/// difference to the fourth power must not exceed the larger square times error. With error
		/// 1e-10, 1 and 1.000001 pass (1e-12, then 1e-24 ≤ 1e-10). Likewise 0 and 1e-6 pass (1e-24
		/// ≤ 1e-22), but 0 and 1e-3 fail the first test (1e-6 &gt; 1e-10). Any NaN makes both
		/// comparisons false, so the result is false.
		/// </summary>
		public bool MayEquals(double one, double other,double error)
		{
			var r = one - other;
			if (r * r > error) return false;
			return r * r * r * r <= Math.Max(one * one, other * other) * error;
		}

		/// <summary>
		/// Leaves add, subtract, multiply, divide, modulo and the bitwise slots as passed in; only
		/// log, power and pow are replaced.
		/// </summary>
		protected override void SetFunc(ref Func<double,double,double> add,ref Func<double,double,double> subtract,ref Func<double,double,double> multiply,ref Func<double,double,double> divide,ref Func<double,double,double> modulo,ref Func<double,double,double> power,ref Func<double,double,double> log,ref Func<double,double,double> and,ref Func<double,double,double> or,ref Func<double,double,double> exclusiveOr,ref Func<double,double,bool> andAlso,ref Func<double,double,bool> orElse,ref Func<double,int,double> leftShift,ref Func<double,int,double> rightShift,ref Func<double,int,double> pow		)
		{
			log = Math.Log;
			power = Math.Pow;
			pow = OperationInfoFloat.Function.Pow;
		}
		protected override void SetFunc(ref Func<double,double> negate,ref Func<double,double> not,ref Func<double,double> onesComplement,ref Func<double,double> reciprocal,ref Func<double,double> abs,ref Func<double,double> sqrt,ref Func<double,double> exp,ref Func<double,double> ln		)
		{
			abs = Math.Abs;
			ln = Math.Log;
			exp = Math.Exp;
			sqrt = Math.Sqrt;
			reciprocal = OperationInfoFloat.Function.Reciprocal;
		}
		protected override void SetFunc(ref Func<double,double> sin,ref Func<double,double> cos,ref Func<double,double> tan,ref Func<double,double> asin,ref Func<double,double> acos,ref Func<double,double> atan,ref Func<double,double> sinh,ref Func<double,double> cosh,ref Func<double,double> tanh		)
		{
			sin = Math.Sin;
			cos = Math.Cos;
			tan = Math.Tan;
			asin = Math.Asin;
			acos = Math.Acos;
			atan = Math.Atan;
			sinh = Math.Sinh;
			cosh = Math.Cosh;
			tanh = Math.Tanh;
		}

		/// <summary>
		/// Writes the fields directly, so the defaults bypass the property setters.
		/// </summary>
		public OperationInfoDouble()
		{
			__double_error = 1e-10;
			__epsilon = 1.265e-321;
		}
	}
}
