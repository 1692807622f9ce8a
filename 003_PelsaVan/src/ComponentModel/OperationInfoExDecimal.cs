using System;
using System.Numerics;
using System.Runtime.CompilerServices;
using PelsaVan.Text;

namespace PelsaVan.ComponentModel
{
	#region OperationInfoDecimal
	/// <summary>
	/// 提供 System.Decimal 对象的运算支持。
	/// </summary>
	public class OperationInfoExDecimal : OperationInfoDecimal, IValueConverter<System.Decimal, BigInteger>
	{
		#region override
		#region TryParse
		/// <summary>
		/// 将指定的数字的字符串表示形式转换为等效的内部数据类型。返回值表明这一转换是否成功。
		/// </summary>
		/// <param name="s">一个字符串，包含要转换并分配给此实例的数字。</param>
		/// <param name="format">数字格式。</param>
		/// <param name="result">如果转换成功，则包含转换的值。</param>
		/// <returns>如果 s参数已成功转换，则为true，否则为false。</returns>
		public sealed override bool TryParse(string s, NumberFormat format, out decimal result)
		{
			// The shared big-integer parser does the work, and this instance is passed in as the
			// converter between decimal and BigInteger.
			return TryParseCore(s, format, OperationInfoBigInteger.Parser, this, out result);
		}
		#endregion
		#region ToString
		/// <summary>
		/// 将指定的数值转换为它的等效字符串表示形式。
		/// </summary>
		/// <param name="value">数值。</param>
		/// <param name="format">数字格式。</param>
		/// <returns>此实例的字符串表示形式。</returns>
		public sealed override string ToString(decimal value, NumberFormat format)
		{
			return ToStringCore(value, format, OperationInfoBigInteger.Parser, this);
		}
		#endregion
		#endregion
		#region Convert

		/// <summary>
		/// 原始类型到内部类型的转换函数。
		/// </summary>
		public BigInteger Convert(decimal value)
		{
			// The fractional part is truncated toward zero.
			return (BigInteger)value;
		}

		/// <summary>
		/// 内部类型到原始类型的转换函数。
		/// </summary>
		public decimal Convert(BigInteger value)
		{
			// Throws OverflowException when value lies outside the decimal range.
			return (decimal)value;
		}
		#endregion
	}
	#endregion
	#region OperationInfoFloat
	/// <summary>
	/// 提供 Single 对象的运算支持。
	/// </summary>
	public class OperationInfoExFloat : OperationInfoFloat, IValueConverter<float, System.Numerics.BigInteger>
	{
		#region override
		#region TryParse
		/// <summary>
		/// 将指定的数字的字符串表示形式转换为等效的 <see cref="System.Single"/>。
		/// 返回值表明这一转换是否成功。
		/// </summary>
		/// <param name="s">一个字符串，包含要转换并分配给此实例的数字。</param>
		/// <param name="format">数字格式信息。</param>
		/// <param name="result">如果转换成功，则包含转换的值。</param>
		/// <returns>如果 s参数已成功转换，则为true，否则为 false。</returns>
		public sealed override bool TryParse(string s, NumberFormat format, out float result)
		{
			return TryParseCore(s, format, OperationInfoBigInteger.Parser, this, out result);
		}
		#endregion
		#region ToString
		/// <summary>
		/// 将指定的数值转换为它的等效字符串表示形式。
		/// </summary>
		/// <param name="value">数值。</param>
		/// <param name="format">数字格式信息。</param>
		/// <returns>此实例的字符串表示形式。</returns>
		public sealed override string ToString(float value, NumberFormat format)
		{
			return ToStringCore(value, format, OperationInfoBigInteger.Parser, this);
		}
		#endregion
		#endregion
		#region Convert

		/// <summary>
		/// 原始类型到内部类型的转换函数。
		/// </summary>
		public BigInteger Convert(float value)
		{
			// The float is widened to double and only the high 32 bits of the double pattern are
			// kept: the sign, the exponent and the top 20 mantissa bits. Example, 1.0f gives
			// 0x3FF00000 = 1072693248.
			int bits = (int)(BitConverter.DoubleToInt64Bits(value) >> 32);
			return bits;
		}

		/// <summary>
		/// 内部类型到原始类型的转换函数。
		/// </summary>
		public float Convert(BigInteger value)
		{
			// Places the value back in the high 32 bits with the low 32 bits zero, so 1072693248
			// returns 1.0f. The cast to long throws OverflowException outside the long range.
			return (float)BitConverter.Int64BitsToDouble(((long)value) << 32);
		}
		#endregion
	}
	#endregion
	#region OperationInfoDouble
	/// <summary>
	/// 提供 System.Double 对象的运算支持。
	/// </summary>
	public class OperationInfoExDouble : OperationInfoDouble, IValueConverter<double, System.Numerics.BigInteger>
	{
		#region override
		#region TryParse
		/// <summary>
		/// 将指定的数字的字符串表示形式转换为等效的 <see cref="System.Double"/>。
		/// 返回值表明这一转换是否成功。
		/// </summary>
		/// <param name="s">一个字符串，包含要转换并分配给此实例的数字。</param>
		/// <param name="format">数字格式信息。</param>
		/// <param name="result">如果转换成功，则包含转换的值。</param>
		/// <returns>如果 s参数已成功转换，则为true，否则为 false。</returns>
		public sealed override bool TryParse(string s, NumberFormat format, out double result)
		{
			return TryParseCore(s, format, OperationInfoBigInteger.Parser, this, out result);
		}
		#endregion
		#region ToString
		/// <summary>
		/// 将指定的数值转换为它的等效字符串表示形式。
		/// </summary>
		/// <param name="value">数值。</param>
		/// <param name="format">数字格式信息。</param>
		/// <returns>此实例的字符串表示形式。</returns>
		public sealed override string ToString(double value, NumberFormat format)
		{
			return ToStringCore(value, format, OperationInfoBigInteger.Parser, this);
		}
		#endregion
		#endregion
		#region Convert

		/// <summary>
		/// 原始类型到内部类型的转换函数。
		/// </summary>
		public BigInteger Convert(double value)
		{
			// Returns the raw IEEE 754 bit pattern as an integer, not the numeric value; 1.0 gives
			// 4607182418800017408.
			var bits = BitConverter.DoubleToInt64Bits(value);
			return bits;
		}

		/// <summary>
		/// 内部类型到原始类型的转换函数。
		/// </summary>
		public double Convert(BigInteger value)
		{
			// Reads the integer as a bit pattern. The cast to long throws OverflowException
			// outside the long range.
			return BitConverter.Int64BitsToDouble((long)value);
		}
		#endregion
	}
	#endregion
	#region OperationInfoInt32
	/// <summary>
	/// 提供 System.Int32 对象的运算支持。
	/// </summary>
	public class OperationInfoExInt : OperationInfoInt, IValueConverter<int, System.Numerics.BigInteger>
	{
		#region override
		#region TryParse
		/// <summary>
		/// 将数字的字符串表示形式转换为等效的 32 位有符号整数。
		/// 返回值表示转换是否成功或失败。
		/// </summary>
		/// <param name="s">一个字符串，包含要转换并分配给此实例的数字。</param>
		/// <param name="format">数字格式信息。</param>
		/// <param name="result">
		/// 如果转换成功，则包含 s 的一个 32 位有符号整数值；
		/// 如果转换失败，则为零。 如果 s 参数为 NULL 或 String.Empty，
		/// 为格式错误或表示小于 MinValue 或大于 MaxValue 的数字，
		/// 则转换失败。此参数未经初始化即被传递。
		/// </param>
		/// <returns>如果转换成功，则为 true，否则为 false。</returns>
		public sealed override bool TryParse(string s, NumberFormat format, out int result)
		{
			return TryParseCore(s, format, OperationInfoBigInteger.Parser, this, out result);
		}
		#endregion
		#region ToString
		/// <summary>
		/// 将指定的数值转换为它的等效字符串表示形式。
		/// </summary>
		/// <param name="value">数值。</param>
		/// <param name="format">数字格式信息。</param>
		/// <returns>此实例的字符串表示形式。</returns>
		public sealed override string ToString(int value, NumberFormat format)
		{
			return ToStringCore(value, format, OperationInfoBigInteger.Parser, this);
		}
		#endregion
		#endregion
		#region Convert

		/// <summary>
		/// 原始类型到内部类型的转换函数。
		/// </summary>
		public BigInteger Convert(int value)
		{
			return value;
		}

		/// <summary>
		/// 内部类型到原始类型的转换函数。
		/// </summary>
		public int Convert(BigInteger value)
		{
			// Throws OverflowException when value lies outside the int range.
			return (int)value;
		}
		#endregion
	}
	#endregion
	#region OperationInfoInt64
	/// <summary>
	/// 提供 System.Int64 对象的运算支持。
	/// </summary>
	public class OperationInfoExLong : OperationInfoLong, IValueConverter<long, System.Numerics.BigInteger>
	{
		#region override
		#region TryParse
		/// <summary>
		/// 将数字的字符串表示形式转换为等效的 64 位有符号整数。
		/// 返回值表示转换是否成功或失败。
		/// </summary>
		/// <param name="s">一个字符串，包含要转换并分配给此实例的数字。</param>
		/// <param name="format">数字格式信息。</param>
		/// <param name="result">
		/// 如果转换成功，则包含 s 的一个 64 位有符号整数值；
		/// 如果转换失败，则为零。 如果 s参数为 NULL 或 String.Empty，
		/// 为格式错误或表示小于 MinValue 或大于 MaxValue 的数字，
		/// 则转换失败。此参数未经初始化即被传递。
		/// </param>
		/// <returns>如果转换成功，则为 true，否则为 false。</returns>
		public sealed override bool TryParse(string s, NumberFormat format, out long result)
		{
			return TryParseCore(s, format, OperationInfoBigInteger.Parser, this, out result);
		}
		#endregion
		#region ToString
		/// <summary>
		/// 将指定的数值转换为它的等效字符串表示形式。
		/// </summary>
		/// <param name="value">数值。</param>
		/// <param name="format">数字格式信息。</param>
		/// <returns>此实例的字符串表示形式。</returns>
		public sealed override string ToString(long value, NumberFormat format)
		{
			return ToStringCore(value, format, OperationInfoBigInteger.Parser, this);
		}
		#endregion
		#endregion
		#region Convert

		/// <summary>
		/// 原始类型到内部类型的转换函数。
		/// </summary>
		public BigInteger Convert(long value)
		{
			return value;
		}

		/// <summary>
		/// 内部类型到原始类型的转换函数。
		/// </summary>
		public long Convert(BigInteger value)
		{
			// Throws OverflowException when value lies outside the long range.
			return (long)value;
		}
		#endregion
	}
	#endregion
}
