/*
 * Converts numbers between integer, floating-point, decimal and BigInteger forms through their raw
 * bit patterns, and writes a BigInteger as digit text in any base. Splitting into bytes and
 * joining bytes both put the least significant byte first, whatever the platform's byte order, so
 * ToBytes matches ToChar, ToInt and ToLong. ExNumber uses ExRem to break a number into digits,
 * lowest digit first, then reverses the digits and formats each one.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using PelsaVan.Linq;

namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// 數值轉換表示的相關函數。
    /// </summary>
    public static class ExtendedInteger
    {
        #region Constant

        /// <summary>
        /// 0x00000000FFFFFFFF
        /// </summary>
        internal const Int64 __0x0F_x20 = 0x00000000FFFFFFFF;
        /// <summary>
        /// 0xFFFFFFFF00000000
        /// </summary>
        internal const Int64 __0xF0_x20 = unchecked((Int64)0xFFFFFFFF00000000);

        #endregion

        #region Object

        /// <summary>
        /// Hides the static Equals and ReferenceEquals that every class gets from Object, so they
        /// don't show in editor listings for this extension class. Both only forward to the Object
        /// versions.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        #endregion

        #region Function (shared)

        #region ConvertToString

        /// <summary>
        /// 轉換為擴充整數的字串。
        /// </summary>
        /// <param name="a">值。</param>
        /// <param name="notation">進位數。</param>
        /// <param name="selector">計算選取函數。</param>
        public static String ExNumber(this BigInteger a, Int32 notation, Func<Int32, String> selector = null)
        {
            // The default selector writes a digit as decimal text, so a base-16 digit of 11
            // appears as "11". Only the leading digit from ExRem can be negative. When notation
            // equals 2 raised to BitLogic.Log2(notation), that digit becomes 256 + rem and is
            // written again in the same base. The captured selector already holds this lambda when
            // it runs, so the nested call reuses it. Otherwise the sign is dropped, so -123 in
            // base 10 prints as "123".
            selector = selector ?? delegate (Int32 rem)
            {
                if (rem < 0)
                {
                    if (notation == BitLogic.Pow(2, BitLogic.Log2(notation)))
                    {
                        BigInteger bi = Math.Abs(256 + rem);
                        return bi.ExNumber(notation, selector);
                    }
                    else
                        rem = Math.Abs(rem);
                }
                return rem.ToString();
            };
            // Example: 123 in base 10 gives the digits 3, 2, 1 from ExRem, which are reversed and
            // joined as "123".
            return a.ExRem(notation).Reverse().Select(selector).ToSingleString();
        }
        /// <summary>
        /// 轉換為 '+' 或 '-' 號開頭的擴充整數字串。
        /// </summary>
        /// <param name="notation">進位數。</param>
        /// <param name="selector">計算選取函數。</param>
        public static String ExNumberSigned(this BigInteger a, Int32 notation, Func<Int32, String> selector = null)
        {
            // A negative value is negated before formatting, so the digits carry no sign of their
            // own. Zero gets '+'. Example: -5 in base 2 gives "-101".
            var negative = a < 0;
            if (negative) a = -a;
            return (negative ? '-' : '+') + a.ExNumber(notation, selector);
        }

        #endregion

        #region ToExInt

        /// <summary>
        /// 轉換為 System.Char。
        /// </summary>
        /// <param name="b1">8位元值。</param>
        /// <param name="b2">8位元值。</param>
        public static Char ToChar(this Byte b1, Byte b2)
        {
            // b1 becomes the low byte and b2 the high byte, so 0x41, 0x00 gives 'A'.
            return (Char)((b1) | (b2 << 8));
        }
        /// <summary>
        /// 轉換為 System.Int32。
        /// </summary>
        public static Int32 ToInt(this Byte b1, Byte b2, Byte b3, Byte b4)
        {
            // b1 is the least significant byte. b4 lands in the sign bit, so 0x00, 0x00, 0x00,
            // 0x80 gives Int32.MinValue.
            return ((b1) | (b2 << 8) | (b3 << 16) | (b4 << 24));
        }
        /// <summary>
        /// 轉換為 System.Int64。
        /// </summary>
        public static Int64 ToLong(this Int32 i1, Int32 i2)
        {
            // i1 is masked to its low 32 bits first, because widening a negative Int32
            // sign-extends and would overwrite the high half. Example: i1 = -1 and i2 = 0 give
            // 4294967295, not -1.
            return ((i1 & __0x0F_x20) | (Int64)i2 << 32);
        }
        /// <summary>
        /// 轉換為 System.Single。
        /// </summary>
        public static Single ToFloat(this Int32 i1)
        {
            // The 32 bits are reinterpreted as a float with no numeric conversion. GetBytes and
            // ToSingle use the same platform byte order, so the order cancels out.
            return BitConverter.ToSingle(BitConverter.GetBytes(i1), 0);
        }
        /// <summary>
        /// 轉換為 System.Double。
        /// </summary>
        public static Double ToDouble(this Int32 i1, Int32 i2)
        {
            // i1 supplies the low 32 bits and i2 the high 32 bits of the IEEE 754 pattern.
            return BitConverter.Int64BitsToDouble(i1.ToLong(i2));
        }

        /// <summary>
        /// 轉換為 System.Decimal。
        /// </summary>
        /// <param name="defaultValue">失敗時返回的預設值。</param>
        public static Decimal ToDecimal(this Int32[] bits, Decimal defaultValue = default(Decimal))
        {
            // The Decimal constructor throws on a null array, on a length other than four, or on
            // invalid scale and sign flags. Any such exception is swallowed and defaultValue is
            // returned.
            try
            {
                return new Decimal(bits);
            }
            catch (Exception)
            { }
            return defaultValue;
        }
        #endregion

        #region ToBytes

        /// <summary>
        /// 轉換為 System.Byte[] (有順序排列)。
        /// </summary>
        public static IEnumerable<Byte> ToBytes(this Char value)
        {
            yield return (Byte)((value) & 0xFF);
            yield return (Byte)((value >> 8) & 0xFF);
        }
        /// <summary>
        /// 轉換為 System.Byte[] (有順序排列)。
        /// </summary>
        public static IEnumerable<Byte> ToBytes(this Int32 value)
        {
            yield return (Byte)((value) & 0xFF);
            yield return (Byte)((value >> 8) & 0xFF);
            yield return (Byte)((value >> 16) & 0xFF);
            yield return (Byte)((value >> 24) & 0xFF);
        }
        /// <summary>
        /// 轉換為 System.Byte[] (有順序排列)。
        /// </summary>
        public static IEnumerable<Byte> ToBytes(this Int64 value)
        {
            // Yields eight bytes: the low 32 bits first, then the high 32 bits, each as four
            // little-endian bytes.
            return ((Int32)(value & __0x0F_x20)).ToBytes().Concat(((Int32)((value >> 32) & __0x0F_x20)).ToBytes());
        }
        /// <summary>
        /// 轉換為 System.Byte[] (有順序排列)。
        /// </summary>
        public static IEnumerable<Byte> ToBytes(this Single value)
        {
            // The float's bit pattern is taken as an Int32, so the shift-based overload fixes the
            // byte order at little-endian.
            return BitConverter.ToInt32(BitConverter.GetBytes(value), 0).ToBytes();
        }
        /// <summary>
        /// 轉換為 System.Byte[] (有順序排列)。
        /// </summary>
        public static IEnumerable<Byte> ToBytes(this Double value)
        {
            return BitConverter.DoubleToInt64Bits(value).ToBytes();
        }
        /// <summary>
        /// 轉換為 System.Byte[] (有順序排列)。
        /// </summary>
        public static IEnumerable<Byte> ToBytes(this Decimal value)
        {
            // Decimal.GetBits returns four Int32 values: the low, middle and high parts of the
            // 96-bit integer, then the scale-and-sign word. This therefore yields sixteen bytes in
            // that order.
            IEnumerable<Byte> bytes = Decimal.GetBits(value).SelectMany<Int32, Byte>(ToBytes);
            return bytes;
        }
        #endregion

        #region ToExInt
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this Int64 value) { return new BigInteger(value); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this Int32 value) { return new BigInteger(value); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this Single value) { return new BigInteger(value); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this Double value) { return new BigInteger(value); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this Decimal value) { return new BigInteger(value); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this IEnumerable<Byte> value) { return new BigInteger(value.ToArrayCast()); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this IEnumerable<Char> value) { return value.SelectMany(c => c.ToBytes()).ToExInt(); }
        /// <summary>
        /// 轉換為 System.Numerics.BigInteger。
        /// </summary>
        public static BigInteger ToExInt(this String value) { return value.Reverse().ToExInt(); }
        /// <summary>
        /// Yields the base-b digits of a, lowest digit first. The division works on absolute
        /// values, while a is divided alongside and keeps its sign. When the quotient reaches zero,
        /// a holds the leading digit and is yielded with that sign. Example: -123 with b = 10
        /// yields 3, 2, -1. Zero yields a single 0, and b = 0 throws DivideByZeroException on the
        /// first DivRem.
        /// </summary>
        public static IEnumerable<Int32> ExRem(this BigInteger a, Int32 b)
        {
            var dividend = BigInteger.Abs(a);
            var divisor = BigInteger.Abs(b);
            while (true)
            {
                BigInteger remainder;
                dividend = BigInteger.DivRem(dividend, divisor, out remainder);
                if (dividend == 0)
                {
                    // Here a has the magnitude of the last remainder, which is below the divisor,
                    // so the cast to Int32 fits.
                    yield return (Int32)a;
                    break;
                }
                yield return (Int32)remainder;
                a /= divisor;
            }
        }

        #endregion

        #endregion
    }
}
