using System;
using System.Numerics;
using System.Globalization;
using System.Runtime.CompilerServices;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	/// <summary>
	/// 提供 BigInteger 对象的运算支持。
	/// </summary>
	/// <remarks>
	/// 支持高精度整数运算的类型。
	/// </remarks>
	public class OperationInfoBigInteger : OperationInfoNumericalParseable<BigInteger>
	{
		#region Static>Members
		#region 解析器

		private static BigIntegerParser __parser = new BigIntegerParser();

		/// <summary>
		/// 获取或设置此对象关联的解析器。
		/// </summary>
		public static BigIntegerParser Parser
		{
			get { return __parser; }
			// A null assignment is ignored and the current parser is kept. The decimal, float,
			// double, int and long Ex classes parse and format through this shared instance.
			set { __parser = value ?? __parser; }
		}

		#endregion
		#region 函数扩展

		/// <summary>
		/// 提供数学函数的扩展支持。
		/// </summary>
		public static class Function
		{
			#region sqrt

			/// <summary>
			/// 获取一个数字的平方根。
			/// </summary>
			/// <param name="value">要开方的值。</param>
			/// <returns>返回一个对象，它等于 value 指定的值的平方根。</returns>
			public static BigInteger Sqrt(BigInteger value)
			{
				// The sign is kept apart and reapplied at the end, so the result is the floor of
				// the root of |value| carrying the input's sign. Sqrt(-10) gives -3 and zero gives
				// zero.
				var signum = value.Sign;
				value = BigInteger.Abs(value);

				// ToByteArray is little-endian, so walking from the last index reads the most
				// significant byte first. Taking Abs beforehand keeps two's-complement sign bytes
				// out of the digits.
				var bits = value.ToByteArray();
				var source = BigInteger.Zero;
				var remainder = BigInteger.Zero;
				var root = BigInteger.Zero;
				for (int i = bits.Length - 1; i >= 0; i--)
				{
					// 0xC0 selects the top two bits of the byte. Each pass of the inner loop takes
					// the next bit pair, because the digit-by-digit method consumes the radicand
					// two bits per result bit.
					int mask = 128 + 64;
					for (int j = 6; j >= 0; j -= 2)
					{
						root <<= 1;
						source <<= 1;
						remainder <<= 2;
						remainder |= (uint)((bits[i] & mask) >> j);
						// After each step source equals 2*root and remainder equals the bits
						// consumed so far minus root squared; the test asks whether 2*root+1 still
						// fits. Example, 10 = bit pairs 00 00 10 10: root goes 0, 0, 1, 3 and
						// remainder ends at 1, since 10 - 9 = 1.
						if (remainder < ++source)
						{
							source--;
						}
						else
						{
							remainder -= source;
							source++;
							root++;
						}
						mask >>= 2;
					}
				}
				return root * signum;
			}

			#endregion
			#region power

			/// <summary>
			/// 获取第一个参数指定的数字的第二个参数指定的整数次幂。
			/// </summary>
			/// <param name="value">要获取其幂的整数值。</param>
			/// <param name="base">一个值，指示要对 value 进行求幂运算的指数。</param>
			/// <returns>返回一个 BigInteger 对象，它等于 value 指定的幂。</returns>
			public static BigInteger Power(BigInteger value, BigInteger @base)
			{
				// A negative exponent of zero is rejected, since it would divide by zero. Zero to
				// the zero yields 1.
				Checker.ArgumentTrue(@base >= 0 || value != 0, 1);

				var product = BigInteger.One;
				// Only an odd exponent can make the result negative, so the magnitude is computed
				// from |value| and the sign applied last.
				var signum = @base.IsEven ? 1 : value.Sign;
				if (@base <= 0)
				{
					// With a negative exponent the exact result is 1/value^n. Integer truncation
					// gives 0 when |value| > 1 and keeps 1, signed, for ±1, so (-1)^-3 is -1.
					if (@base < 0 && (value < -1 || 1 < value))
					{
						product = BigInteger.Zero;
					}
				}
				else
				{
					value = BigInteger.Abs(value);

					// Square-and-multiply over the exponent's little-endian bytes: at bit k, value
					// holds value^(2^k). Example 3^5, bits 101: product becomes 3, then 3 * 81 =
					// 243.
					var bits = @base.ToByteArray();
					for (int i = 0; i < bits.Length; i++)
					{
						// j is a byte, so shifting 128 left wraps to 0 and ends the loop after
						// eight bits.
						for (byte j = 1; j != 0; j <<= 1)
						{
							if ((bits[i] & j) != 0)
								product *= value;

							value *= value;
						}
					}
				}
				return product * signum;
			}

			#endregion
			#region log

			/// <summary>
			/// 获取一个整数的对数。
			/// </summary>
			/// <param name="value">求对数的值。</param>
			/// <param name="base">对数的底数。</param>
			/// <returns></returns>
			public static BigInteger Log(BigInteger value, BigInteger @base)
			{
				// The base is converted to double and the floating result is truncated toward
				// zero, then moved by one when rounding put it across an exact power of the base.
				// A NaN or infinite result, as for a zero or negative value, makes the
				// conversion throw OverflowException.
				var result = (BigInteger)BigInteger.Log(value, (double)@base);
				if (@base > 1 && result >= 0)
				{
					if (Power(@base, result) > value)
						result--;
					else if (Power(@base, result + 1) <= value)
						result++;
				}
				return result;
			}

			#endregion
			#region ln

			/// <summary>
			/// 获取 value 的自然对数。
			/// </summary>
			/// <param name="value">值。</param>
			/// <returns>value 的自然对数。</returns>
			public static BigInteger Ln(BigInteger value)
			{
				return (BigInteger)BigInteger.Log(value);
			}

			#endregion
			#region exp

			/// <summary>
			/// 获取 e 的指定次幂的值。
			/// </summary>
			/// <param name="value">一个对象，它指定指数。</param>
			/// <returns>一个对象，它等于 e 的 value 次幂。</returns>
			public static BigInteger Exp(BigInteger value)
			{
				// Large arguments overflow Math.Exp to infinity and the conversion throws;
				// negative ones truncate to 0.
				return (BigInteger)Math.Exp((double)value);
			}

			#endregion
			#region 三角函数扩展

			#region sin

			/// <summary>
			/// 返回一个数字的正弦值。
			/// </summary>
			/// <param name="value">弧度形式的角。</param>
			/// <returns>value 的正弦值。</returns>
			public static BigInteger Sin(BigInteger value)
			{
				// Results are truncated toward zero, so sine and cosine of an integer are 0 unless
				// the double result is exactly ±1, as in Cos(0).
				return (BigInteger)Math.Sin((double)value);
			}

			#endregion
			#region cos

			/// <summary>
			/// 返回一个数字的余弦值。
			/// </summary>
			/// <param name="value">弧度形式的角。</param>
			/// <returns>value 的余弦值。</returns>
			public static BigInteger Cos(BigInteger value)
			{
				return (BigInteger)Math.Cos((double)value);
			}

			#endregion
			#region tan

			/// <summary>
			/// 返回一个数字的正切值。
			/// </summary>
			/// <param name="value">弧度形式的角。</param>
			/// <returns>value 的正切值。</returns>
			public static BigInteger Tan(BigInteger value)
			{
				return (BigInteger)Math.Tan((double)value);
			}

			#endregion
			#region acos

			/// <summary>
			/// 获取一个数字的反余弦值。
			/// </summary>
			/// <param name="value">余弦值。</param>
			/// <returns>余弦值是 value 的角，以弧度表示。</returns>
			public static BigInteger Acos(BigInteger value)
			{
				return (BigInteger)Math.Acos((double)value);
			}

			#endregion
			#region asin

			/// <summary>
			/// 获取一个数字的反正弦值。
			/// </summary>
			/// <param name="value">正弦值。</param>
			/// <returns>正弦值是 value 的角，以弧度表示。</returns>
			public static BigInteger Asin(BigInteger value)
			{
				return (BigInteger)Math.Asin((double)value);
			}

			#endregion
			#region atan

			/// <summary>
			/// 获取一个数字的反正切值。
			/// </summary>
			/// <param name="value">正切值。</param>
			/// <returns>正切值是 value 的角，以弧度表示。</returns>
			public static BigInteger Atan(BigInteger value)
			{
				return (BigInteger)Math.Atan((double)value);
			}

			#endregion
			#region sinh

			/// <summary>
			/// 返回一个数字的双曲正弦值。
			/// </summary>
			/// <param name="value">弧度形式的角。</param>
			/// <returns>value 的双曲正弦值。</returns>
			public static BigInteger Sinh(BigInteger value)
			{
				return (BigInteger)Math.Sinh((double)value);
			}

			#endregion
			#region cosh

			/// <summary>
			/// 返回一个数字的双曲余弦值。
			/// </summary>
			/// <param name="value">弧度形式的角。</param>
			/// <returns>value 的双曲余弦值。</returns>
			public static BigInteger Cosh(BigInteger value)
			{
				return (BigInteger)Math.Cosh((double)value);
			}

			#endregion
			#region tanh

			/// <summary>
			/// 返回一个数字的双曲正切值。
			/// </summary>
			/// <param name="value">弧度形式的角。</param>
			/// <returns>value 的双曲正切值。</returns>
			public static BigInteger Tanh(BigInteger value)
			{
				return (BigInteger)Math.Tanh((double)value);
			}

			#endregion
			#endregion
		}
		#endregion
		#endregion

		#region Members
		#region override
		#region Floor

		/// <summary>
		/// 返回一个小于或等于 value 的最大整数。
		/// </summary>
		/// <param name="value">对此 value 进行操作</param>
		/// <returns>一个整数，其值等于 value ≤ f ≤ value + 1 的最大整数 f。</returns>
		public override int Floor(BigInteger value)
		{
			// The explicit conversion throws OverflowException when value lies outside the int
			// range.
			return (int)value;
		}

		#endregion
		#region IsValid

		/// <summary>
		/// 获取一个值，指示 value 是否表示一个有效的数字。函数的结果取决于具体的类型。
		/// </summary>
		/// <param name="value"> 是否为有效数字 </param>
		/// <returns>如果 value 是有效数字则为 true；否则 false 。</returns>
		public override bool IsValid(BigInteger value)
		{
			//如果是数，则一定是有效数，所以不用判断。
			return true;
		}

		#endregion
		#region IsSameValue

		/// <summary>
		/// 获取一个值，指示 value 是否和给定的整数相等。
		/// </summary>
		/// <param name="value">一个值。</param>
		/// <param name="compareValue">一个整数值。</param>
		/// <returns>如果 value 与 compareValue + 很小的误差 相等则为 true；否则 false 。</returns>
		/// <remarks>函数的结果和具体对象实例有关。</remarks>
		public override bool IsSameValue(BigInteger value, int compareValue)
		{
			return value == compareValue;
		}

		#endregion
		#region Const

		/// <summary>
		/// 取得对应一个整数的对象。
		/// </summary>
		/// <param name="value">要转换为对应对象的整数数值。</param>
		/// <returns>对应 <paramref name="value"/> 的对象。</returns>
		public override BigInteger ConstInt(int value)
		{
			return value;
		}

		/// <summary>
		/// 取得对应一个双精度浮点数的对象。
		/// </summary>
		/// <param name="value">要转换为对应对象的实数。</param>
		/// <returns>对应 <paramref name="value"/> 的对象。</returns>
		public override BigInteger ConstReal(double value)
		{
			// Truncates toward zero; NaN and infinities make the conversion throw
			// OverflowException.
			return (BigInteger)value;
		}

		#endregion
		#region OutputFormat

		/// <summary>
		/// 获取用于输出此对象的格式信息。
		/// </summary>
		/// <returns></returns>
		public override NumberFormat OutputFormat
		{
			//默认的格式。
			get { return NumberFormats.DefaultLong; }
		}

		#endregion
		#endregion
		#region Virtual
		#region IsInteger

		/// <summary>
		/// 获取一个值，指示对此实例表示的类型是否为纯整数类型。
		/// </summary>
		protected sealed override bool IsInteger
		{
			get { return true; }
		}

		#endregion
		#region IsInfinity

		/// <summary>
		/// 获取一个值，指示 value 是否表示一个无穷大数字。
		/// </summary>
		protected sealed override bool IsInfinity(BigInteger value)
		{
			//不支持无穷。
			return false;
		}

		#endregion
		#region ToDouble

		/// <summary>
		/// 将此对象转型为最接近的双精度浮点数对象。
		/// </summary>
		protected sealed override double ToDouble(BigInteger value)
		{
			return (double)value;
		}

		#endregion
		#region TryRoundTrip

		/// <summary>
		/// 尝试往返格式化。
		/// </summary>
		protected sealed override string TryRoundTrip(BigInteger value, NumberFormat format)
		{
			//Not Support.
			return null;
		}

		#endregion
		#endregion
		#region Protected

		#region ToStringBase

		/// <summary>
		/// 使用格式字符串和提供程序将此实例的数值转换为其等效的字符串表示形式。
		/// </summary>
		/// <param name="value">被处理的值。</param>
		/// <param name="format">一个标准或自定义的数字格式字符串，用于指定返回字符串的格式。如果要使用默认格式，则为 NULL 引用（Visual Basic 中为 Nothing）。</param>
		/// <param name="formatInfo">一个对象，为格式化提供区域性特定的数字格式设置信息。</param>
		protected sealed override string ToStringBase(BigInteger value, string format, NumberFormatInfo formatInfo)
		{
			return value.ToString(format, formatInfo);
		}

		#endregion
		#region TryParseBase

		/// <summary>
		/// 将数字的字符串表示形式即其指定样式和区域性特定格式转换为它的等效对象。 返回值指示转换是成功还是失败。
		/// </summary>
		/// <param name="s">包含要转换的数字的字符串。</param>
		/// <param name="style">参数 s 中允许的数字样式。NumberStyles.Integer 常规指定要使用的样式。</param>
		/// <param name="provider">一个提供区域性特定分析信息的对象。如果为 NULL 引用（Visual Basic 中为 Nothing），则将使用当前区域性。</param>
		/// <param name="result">如果转换成功，则这是转换的结果；否则为对象 PositiveInfinity。</param>
		/// <returns>如果 s 参数已成功转换返回 true；否则为 false。</returns>
		/// <exception cref="FormatException">
		///		s 参数要求具有以下两种形式之一：
		///		[sign] digits[E[sign]digits]， 如果指定了 AllowExponent 作为 style
		///		的一部分；否则为 [sign] digits， 方括号指示对象为可选。参数 s 可以有尾随空格，
		///		如果指定了 AllowTrailingWhite。 sign 要求具有正负号，如果指定了 AllowLeadingSign
		///		作为 style 的一部分；如果 d 是 -0，则对象仍然可以分析成 PositiveInfinity。参数
		///		s 可以有领先的空格，如果指定了 AllowLeadingWhite 作为 style 的一部分。digits
		///		是介于 0 和 9 之间的一个或多个数字。 s 参数将开始数字解析为第一个非空白字符，并将结束数字解析为终止字符或空格末尾。可能会为
		///		identical 的 NULL 字符结束数字。 如果样式包含 AllowCurrencySymbol， 货币符号显示在 provides
		///		中，可以在 sign 符号之前或之后，this 变得明确数字值是货币值。 s 参数的数字必须介于 double.NegativeInfinity
		///		值和 PositiveInfinity 值。
		/// </exception>
		protected sealed override bool TryParseBase(string s, NumberStyles style, IFormatProvider provider, out BigInteger result)
		{
			return BigInteger.TryParse(s, style, provider, out result);
		}

		#endregion
		#region SetFunc

		/// <summary>
		/// 按照类型分别设置关联的二元函数指针。
		/// </summary>
		protected override void SetFunc
			(
				ref Func<BigInteger, BigInteger, BigInteger> add,
				ref Func<BigInteger, BigInteger, BigInteger> subtract,
				ref Func<BigInteger, BigInteger, BigInteger> multiply,
				ref Func<BigInteger, BigInteger, BigInteger> divide,
				ref Func<BigInteger, BigInteger, BigInteger> modulo,
				ref Func<BigInteger, BigInteger, BigInteger> power,
				ref Func<BigInteger, BigInteger, BigInteger> log,
				ref Func<BigInteger, BigInteger, BigInteger> and,
				ref Func<BigInteger, BigInteger, BigInteger> or,
				ref Func<BigInteger, BigInteger, BigInteger> exclusiveOr,
				ref Func<BigInteger, BigInteger, bool> andAlso,
				ref Func<BigInteger, BigInteger, bool> orElse,
				ref Func<BigInteger, int, BigInteger> leftShift,
				ref Func<BigInteger, int, BigInteger> rightShift,
				ref Func<BigInteger, int, BigInteger> pow
			)
		{
			// Slots not assigned here keep whatever value they were passed in with. power takes a
			// BigInteger exponent and allows negative ones. pow takes an int exponent and goes to
			// BigInteger.Pow, which throws on a negative exponent.
			log = Function.Log;
			power = Function.Power;
			pow = BigInteger.Pow;
			add = BigInteger.Add;
			subtract = BigInteger.Subtract;
			multiply = BigInteger.Multiply;
			// Division and remainder truncate toward zero and throw DivideByZeroException on a
			// zero divisor.
			divide = BigInteger.Divide;
			modulo = BigInteger.Remainder;
		}

		/// <summary>
		/// 按照类型分别设置关联的二元函数指针。
		/// </summary>
		protected override void SetFunc
			(
				ref Func<BigInteger, BigInteger> negate,
				ref Func<BigInteger, BigInteger> not,
				ref Func<BigInteger, BigInteger> onesComplement,
				ref Func<BigInteger, BigInteger> reciprocal,
				ref Func<BigInteger, BigInteger> abs,
				ref Func<BigInteger, BigInteger> sqrt,
				ref Func<BigInteger, BigInteger> exp,
				ref Func<BigInteger, BigInteger> ln
			)
		{
			abs = BigInteger.Abs;
			ln = Function.Ln;
			exp = Function.Exp;
			sqrt = Function.Sqrt;
		}

		/// <summary>
		/// 按照类型分别设置关联的二元函数指针。
		/// </summary>
		protected override void SetFunc
			(
				 ref Func<BigInteger, BigInteger> sin,
				 ref Func<BigInteger, BigInteger> cos,
				 ref Func<BigInteger, BigInteger> tan,
				 ref Func<BigInteger, BigInteger> asin,
				 ref Func<BigInteger, BigInteger> acos,
				 ref Func<BigInteger, BigInteger> atan,
				 ref Func<BigInteger, BigInteger> sinh,
				 ref Func<BigInteger, BigInteger> cosh,
				 ref Func<BigInteger, BigInteger> tanh
			)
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

		#endregion
		#endregion
		#endregion
	}
}
