/*
 * Adapts int to the numeric-operation framework with exact integer semantics. Equality is exact
 * and int.MinValue is the invalid marker, so IsValid rejects that value even when it is a genuine
 * result. The nested Function helpers compute in double and truncate toward zero. For example,
 * Exp(3) (about 20.09) gives 20, Log(8) (about 2.08) gives 2, and Sin(1) gives 0, so trigonometric
 * results are nearly always 0 or ±1.
 */
using System;
using System.Globalization;

namespace PelsaVan.ComponentModel
{
	public class OperationInfoInt : OperationInfoNumericalParseable<int>
	{
		public static class Function
		{
			public static int Log(int value)
			{
				return (int)Math.Log(value);
			}
			public static int Exp(int value)
			{
				return (int)Math.Exp(value);
			}
			public static int Sin(int value)
			{
				return (int)Math.Sin(value);
			}
			public static int Cos(int value)
			{
				return (int)Math.Cos(value);
			}
			public static int Tan(int value)
			{
				return (int)Math.Tan(value);
			}
			public static int Acos(int value)
			{
				return (int)Math.Acos(value);
			}
			public static int Asin(int value)
			{
				return (int)Math.Asin(value);
			}
			public static int Atan(int value)
			{
				return (int)Math.Atan(value);
			}
			public static int Sinh(int value)
			{
				return (int)Math.Sinh(value);
			}
			public static int Cosh(int value)
			{
				return (int)Math.Cosh(value);
			}
			public static int Tanh(int value)
			{
				return (int)Math.Tanh(value);
			}
		}

		public sealed override int ConstInt(int value)
		{
			return value;
		}
		/// <summary>
		/// The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
		/// </summary>
		public override int ConstReal(double value)
		{
			return (int)value;
		}
		public override int ConstInvalid()
		{
			return int.MinValue;
		}
		/// <summary>
		/// An int is already whole, so Floor returns it unchanged.
		/// </summary>
		public sealed override int Floor(int value)
		{
			return value;
		}
		public sealed override bool IsSameValue(int value, int compareValue)
		{
			return value == compareValue;
		}
		public override bool IsValid(int value)
		{
			return value != int.MinValue;
		}
		public override PelsaVan.Text.NumberFormat OutputFormat
		{
			get { return PelsaVan.Text.NumberFormats.DefaultInt; }
		}

		protected sealed override bool IsInteger
		{
			get { return true; }
		}

		protected sealed override bool IsInfinity(int value)
		{
			return false;
		}
		protected sealed override double ToDouble(int value)
		{
			return value;
		}
		protected sealed override string TryRoundTrip(int value, PelsaVan.Text.NumberFormat format)
		{
			return null;
		}
		protected sealed override string ToStringBase(int value, string format, NumberFormatInfo formatInfo)
		{
			return value.ToString(format, formatInfo);
		}
		protected sealed override bool TryParseBase(string s, NumberStyles style, IFormatProvider provider, out int result)
		{
			return int.TryParse(s, style, provider, out result);
		}

		/// <summary>
		/// power and pow share the same BitLogic delegate. Arithmetic and bitwise slots not
		/// assigned here keep what the caller passed in.
		/// </summary>
		protected override void SetFunc(ref Func<int,int,int> add,ref Func<int,int,int> subtract,ref Func<int,int,int> multiply,ref Func<int,int,int> divide,ref Func<int,int,int> modulo,ref Func<int,int,int> power,ref Func<int,int,int> log,ref Func<int,int,int> and,ref Func<int,int,int> or,ref Func<int,int,int> exclusiveOr,ref Func<int,int,bool> andAlso,ref Func<int,int,bool> orElse,ref Func<int,int,int> leftShift,ref Func<int,int,int> rightShift,ref Func<int,int,int> pow		)
		{
			log = BitLogic.Log;
			power=pow = BitLogic.Pow;
		}
		protected override void SetFunc(ref Func<int,int> negate,ref Func<int,int> not,ref Func<int,int> onesComplement,ref Func<int,int> reciprocal,ref Func<int,int> abs,ref Func<int,int> sqrt,ref Func<int,int> exp,ref Func<int,int> ln		)
		{
			// Math.Abs throws OverflowException for int.MinValue, which is also the invalid
			// marker.
			abs = Math.Abs;
			ln = Function.Log;
			exp = Function.Exp;
			sqrt = BitLogic.Sqrt;
		}
		protected override void SetFunc(ref Func<int,int> sin,ref Func<int,int> cos,ref Func<int,int> tan,ref Func<int,int> asin,ref Func<int,int> acos,ref Func<int,int> atan,ref Func<int,int> sinh,ref Func<int,int> cosh,ref Func<int,int> tanh		)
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
