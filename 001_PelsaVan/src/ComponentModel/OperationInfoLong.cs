/*
 * Adapts long to the numeric-operation framework in the same way as the int adapter. Equality is
 * exact, the type counts as integer and long.MinValue is the invalid marker. Function helpers
 * compute in double and truncate toward zero. Going through double also loses exactness above
 * 2^53: Exp or Log of such a value works on an already-rounded input. Math.Abs on long.MinValue
 * throws OverflowException, so the invalid marker cannot go through abs.
 */
using System;
using System.Globalization;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoLong : OperationInfoNumericalParseable<long>
	{
		public static class Function
		{
			public static long Log(long value)
			{
				return (long)Math.Log(value);
			}
			public static long Exp(long value)
			{
				return (long)Math.Exp(value);
			}
			public static long Sin(long value)
			{
				return (long)Math.Sin(value);
			}
			public static long Cos(long value)
			{
				return (long)Math.Cos(value);
			}
			public static long Tan(long value)
			{
				return (long)Math.Tan(value);
			}
			public static long Acos(long value)
			{
				return (long)Math.Acos(value);
			}
			public static long Asin(long value)
			{
				return (long)Math.Asin(value);
			}
			public static long Atan(long value)
			{
				return (long)Math.Atan(value);
			}
			public static long Sinh(long value)
			{
				return (long)Math.Sinh(value);
			}
			public static long Cosh(long value)
			{
				return (long)Math.Cosh(value);
			}
			public static long Tanh(long value)
			{
				return (long)Math.Tanh(value);
			}
		}

		public sealed override long ConstInt(int value)
		{
			return value;
		}
		/// <summary>
		/// The cast truncates toward zero, so 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public override long ConstReal(double value)
		{
			return (long)value;
		}
		public override long ConstInvalid()
		{
			return long.MinValue;
		}
		/// <summary>
		/// Narrows long to int. In an unchecked context the high 32 bits are dropped, so 4294967297
		/// gives 1 and 2147483648 gives int.MinValue.
		/// </summary>
		public override int Floor(long value)
		{
			return (int)value;
		}
		/// <summary>
		/// The int argument widens to long, so the comparison is exact; 4294967296 does not equal
		/// 0.
		/// </summary>
		public sealed override bool IsSameValue(long value, int compareValue)
		{
			return value == compareValue;
		}
		public override bool IsValid(long value)
		{
			return value != long.MinValue;
		}
		public override PelsaVan.Text.NumberFormat OutputFormat
		{
			get { return PelsaVan.Text.NumberFormats.DefaultLong; }
		}

		protected sealed override bool IsInteger
		{
			get { return true; }
		}

		protected sealed override bool IsInfinity(long value)
		{
			return false;
		}
		protected sealed override double ToDouble(long value)
		{
			return value;
		}
		protected sealed override string TryRoundTrip(long value, PelsaVan.Text.NumberFormat format)
		{
			return null;
		}
		protected sealed override string ToStringBase(long value, string format, NumberFormatInfo formatInfo)
		{
			return value.ToString(format, formatInfo);
		}
		protected sealed override bool TryParseBase(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out long result)
		{
			return long.TryParse(s, style, provider, out result);
		}

		/// <summary>
		/// power and pow both use BitLogic.Pow. Arithmetic and bitwise slots not assigned here keep
		/// what the caller passed in.
		/// </summary>
		protected override void SetFunc(ref Func<long,long,long> add,ref Func<long,long,long> subtract,ref Func<long,long,long> multiply,ref Func<long,long,long> divide,ref Func<long,long,long> modulo,ref Func<long,long,long> power,ref Func<long,long,long> log,ref Func<long,long,long> and,ref Func<long,long,long> or,ref Func<long,long,long> exclusiveOr,ref Func<long,long,bool> andAlso,ref Func<long,long,bool> orElse,ref Func<long,int,long> leftShift,ref Func<long,int,long> rightShift,ref Func<long,int,long> pow		)
		{
			log = BitLogic.Log;
			power = BitLogic.Pow;
			pow = BitLogic.Pow;
		}
		/// <summary>
		/// sqrt comes from BitLogic, while ln and exp go through the double-based truncating
		/// helpers.
		/// </summary>
		protected override void SetFunc(ref Func<long,long> negate,ref Func<long,long> not,ref Func<long,long> onesComplement,ref Func<long,long> reciprocal,ref Func<long,long> abs,ref Func<long,long> sqrt,ref Func<long,long> exp,ref Func<long,long> ln		)
		{
			abs = Math.Abs;
			ln = Function.Log;
			exp = Function.Exp;
			sqrt = BitLogic.Sqrt;
		}
		protected override void SetFunc(ref Func<long,long> sin,ref Func<long,long> cos,ref Func<long,long> tan,ref Func<long,long> asin,ref Func<long,long> acos,ref Func<long,long> atan,ref Func<long,long> sinh,ref Func<long,long> cosh,ref Func<long,long> tanh		)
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
