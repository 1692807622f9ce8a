/*
 * Extension helpers for NumberFormatInfo and the project's NumberFormat types. They copy format
 * settings between instances in four groups (number, currency, percent, symbols) and turn a
 * NumberFormat's style flags and digit counts into a standard .NET numeric format string. They
 * also provide small string utilities: bracket wrapping, validity-tagged joins, spreadsheet-style
 * column letters and separator insertion counted from the right. SetValues runs the four group
 * setters, and each setter requires a writable target, so ToEditableCopy builds a fresh writable
 * instance before filling it. FormatText returns the first specifier whose condition matches, in a
 * fixed priority order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PelsaVan.Text
{

    /// <summary>
    /// <see cref="int.Parse(string, NumberStyles, IFormatProvider)"/>
    /// <see cref="int.TryParse(string, out int)"/>
    /// <see cref="int.TryParse(string, NumberStyles, IFormatProvider, out int)"/>
    /// <see cref="int.ToString()"/>
    /// <see cref="NumberFormatInfo"/>
    /// <see cref="NumberFormatInfo.CreateSpecificCulture(string)"/>
    /// </summary>
    public static class NumberFormatOptions
    {
        /// <summary>
        /// Returns the same instance when it is already read-only; otherwise
        /// NumberFormatInfo.ReadOnly supplies a read-only wrapper, so the caller's writable object
        /// itself is never frozen.
        /// </summary>
        public static NumberFormatInfo ToReadOnlyCopy(this NumberFormatInfo numberFormat)
        {
            Checker.NotNull(numberFormat);
            var result = numberFormat.IsReadOnly
                ? numberFormat
                : NumberFormatInfo.ReadOnly(numberFormat)
                ;
            return result;
        }
        /// <summary>
        /// <see cref="NumberFormatInfo.ReadOnly(NumberFormatInfo)"/>
        /// </summary>
        public static NumberFormatInfo ToEditableCopy(this NumberFormatInfo numberFormat)
        {
            Checker.NotNull(numberFormat);
            // A newly constructed NumberFormatInfo is writable, which the group setters below
            // demand; SetValues then overwrites its groups with the source's values.
            var result = new NumberFormatInfo();
            result.SetValues(numberFormat);
            return result;
        }

        /// <summary>
        /// Has no null checks of its own; each group setter checks both arguments and the read-only
        /// state before it assigns anything.
        /// </summary>
        public static void SetValues(this NumberFormatInfo numberFormat, NumberFormatInfo setValues)
        {
            numberFormat.SetNumberPatterns(setValues);
            numberFormat.SetCurrencyPatterns(setValues);
            numberFormat.SetPercentPatterns(setValues);
            numberFormat.SetSymbols(setValues);
        }

        #region 固有設定
        /// <summary>
        /// <see cref="NumberFormatInfo.CurrencyDecimalDigits"/>
        /// <see cref="NumberFormatInfo.CurrencyDecimalSeparator"/>
        /// <see cref="NumberFormatInfo.CurrencyGroupSeparator"/>
        /// <see cref="NumberFormatInfo.CurrencyGroupSizes"/>
        /// <see cref="NumberFormatInfo.CurrencyNegativePattern"/>
        /// <see cref="NumberFormatInfo.CurrencyPositivePattern"/>
        /// <see cref="NumberFormatInfo.CurrencySymbol"/>
        /// </summary>
        public static void SetCurrencyPatterns(this NumberFormatInfo numberFormat, NumberFormatInfo setValues)
        {
            Checker.NotNull(numberFormat);
            Checker.ArgumentNotNull(setValues);
            // Rejects a read-only target before the first assignment, so the call fails through
            // Checker rather than through a property setter.
            Checker.StateTrue(!numberFormat.IsReadOnly);
            numberFormat.CurrencyDecimalDigits = setValues.CurrencyDecimalDigits;
            numberFormat.CurrencyDecimalSeparator = setValues.CurrencyDecimalSeparator;
            numberFormat.CurrencyGroupSeparator = setValues.CurrencyGroupSeparator;
            numberFormat.CurrencyGroupSizes = setValues.CurrencyGroupSizes;
            numberFormat.CurrencyNegativePattern = setValues.CurrencyNegativePattern;
            numberFormat.CurrencyPositivePattern = setValues.CurrencyPositivePattern;
            numberFormat.CurrencySymbol = setValues.CurrencySymbol;
        }
        /// <summary>
        /// <see cref="NumberFormatInfo.PercentDecimalDigits"/>
        /// <see cref="NumberFormatInfo.PercentDecimalSeparator"/>
        /// <see cref="NumberFormatInfo.PercentGroupSeparator"/>
        /// <see cref="NumberFormatInfo.PercentGroupSizes"/>
        /// <see cref="NumberFormatInfo.PercentNegativePattern"/>
        /// <see cref="NumberFormatInfo.PercentPositivePattern"/>
        /// <see cref="NumberFormatInfo.PercentSymbol"/>
        /// <see cref="NumberFormatInfo.PerMilleSymbol"/>
        /// </summary>
        public static void SetPercentPatterns(this NumberFormatInfo numberFormat, NumberFormatInfo setValues)
        {
            Checker.NotNull(numberFormat);
            Checker.ArgumentNotNull(setValues);
            Checker.StateTrue(!numberFormat.IsReadOnly);
            numberFormat.PercentDecimalDigits = setValues.PercentDecimalDigits;
            numberFormat.PercentDecimalSeparator = setValues.PercentDecimalSeparator;
            numberFormat.PercentGroupSeparator = setValues.PercentGroupSeparator;
            numberFormat.PercentGroupSizes = setValues.PercentGroupSizes;
            numberFormat.PercentNegativePattern = setValues.PercentNegativePattern;
            numberFormat.PercentPositivePattern = setValues.PercentPositivePattern;
            numberFormat.PercentSymbol = setValues.PercentSymbol;
            numberFormat.PerMilleSymbol = setValues.PerMilleSymbol;
        }
        /// <summary>
        /// <see cref="NumberFormatInfo.DigitSubstitution"/>
        /// <see cref="NumberFormatInfo.NativeDigits"/>
        /// <see cref="NumberFormatInfo.NumberDecimalDigits"/>
        /// <see cref="NumberFormatInfo.NumberDecimalSeparator"/>
        /// <see cref="NumberFormatInfo.NumberGroupSeparator"/>
        /// <see cref="NumberFormatInfo.NumberGroupSizes"/>
        /// <see cref="NumberFormatInfo.NumberNegativePattern"/>
        /// </summary>
        public static void SetNumberPatterns(this NumberFormatInfo numberFormat, NumberFormatInfo setValues)
        {
            Checker.NotNull(numberFormat);
            Checker.ArgumentNotNull(setValues);
            Checker.StateTrue(!numberFormat.IsReadOnly);
            numberFormat.DigitSubstitution = setValues.DigitSubstitution;
            numberFormat.NativeDigits = setValues.NativeDigits;
            numberFormat.NumberDecimalDigits = setValues.NumberDecimalDigits;
            numberFormat.NumberDecimalSeparator = setValues.NumberDecimalSeparator;
            numberFormat.NumberGroupSeparator = setValues.NumberGroupSeparator;
            numberFormat.NumberGroupSizes = setValues.NumberGroupSizes;
            numberFormat.NumberNegativePattern = setValues.NumberNegativePattern;
        }
        /// <summary>
        /// <see cref="NumberFormatInfo.NaNSymbol"/>
        /// <see cref="NumberFormatInfo.NegativeInfinitySymbol"/>
        /// <see cref="NumberFormatInfo.NegativeSign"/>
        /// <see cref="NumberFormatInfo.PositiveInfinitySymbol"/>
        /// <see cref="NumberFormatInfo.PositiveSign"/>
        /// </summary>
        public static void SetSymbols(this NumberFormatInfo numberFormat, NumberFormatInfo setValues)
        {
            Checker.NotNull(numberFormat);
            Checker.ArgumentNotNull(setValues);
            Checker.StateTrue(!numberFormat.IsReadOnly);
            numberFormat.NaNSymbol = setValues.NaNSymbol;
            numberFormat.NegativeInfinitySymbol = setValues.NegativeInfinitySymbol;
            numberFormat.NegativeSign = setValues.NegativeSign;
            numberFormat.PositiveInfinitySymbol = setValues.PositiveInfinitySymbol;
            numberFormat.PositiveSign = setValues.PositiveSign;
        }
        /// <summary>
        /// Sets the same decimal digit count for currency, percent and plain numbers, so
        /// FormatText's C, P, E, N and F branches all read this value; no read-only check is made
        /// here.
        /// </summary>
        public static void SetDigits(this NumberFormatInfo numberFormat, int value)
        {
            Checker.NotNull(numberFormat);
            numberFormat.CurrencyDecimalDigits = value;
            numberFormat.PercentDecimalDigits = value;
            numberFormat.NumberDecimalDigits = value;
        }
        #endregion
        #region NumberFormatOption Extension
        /// <summary>
        /// Conversions between the read-only NumberFormat and NumberFormatEditable go through their
        /// constructors, one in each direction.
        /// </summary>
        public static NumberFormatEditable ToEditableCopy(this NumberFormat format)
        {
            return new NumberFormatEditable(format);
        }
        public static NumberFormat ToReadOnlyCopy(this NumberFormatEditable format)
        {
            return new NumberFormat(format);
        }
        #endregion
        /// <summary>
        /// 書式文字列
        /// <see href="https://msdn.microsoft.com/ja-jp/library/acds3c8b(v=vs.110).aspx"/>
        /// </summary>
        /// <param name="integer">DまたはGにするか</param>
        /// <param name="needExponentExpression">指数表記を強制するか</param>
        /// <returns>C 10 | E | F | D | G | N 0 | P | X | R</returns>
        public static string FormatText(this NumberFormat format, bool integer = true, bool extended = false, bool needExponentExpression = false)
        {
            Checker.NotNull(format);
            // RoundTrip gives "R" only when a non-integer format is requested; with integer true
            // the style falls through to the later checks.
            if (format.Style == ExtendedNumberStyles.RoundTrip && !integer)
                return "R";
            // Hex precision comes from format.Length, so Length 4 gives "X4", and Length 0 gives
            // plain "X".
            if (format.Style.HexSpecifier())
                return "X" + format.Length.ToFormatTextNum();
            //拡張クラス
            if (extended)
            {
                // These project-specific letters (B, O, V, W) are produced only when extended is
                // true; CharWordSpecifier5 is tested before CharWordSpecifier, so a style matching
                // both yields "V".
                if (format.Style.BitSpecifier())
                    return "B";
                if (format.Style.OctSpecifier())
                    return "O";
                if (format.Style.CharWordSpecifier5())
                    return "V";
                if (format.Style.CharWordSpecifier())
                    return "W";
            }
            // When Length is positive a zero digit count is still written, so 0 currency digits
            // give "C0"; with Length 0 they give bare "C" and .NET's default precision applies.
            if (format.Style.AllowCurrencySymbol())
                return "C" + format.Format.CurrencyDecimalDigits.ToFormatTextNum(format.Length > 0);
            if (format.Style.AllowPercentSymbol())
                return "P" + format.Format.PercentDecimalDigits.ToFormatTextNum(format.Length > 0);
            // An Exponent style always yields E; AllowExponent yields E only when
            // needExponentExpression is true.
            if (format.Style.Exponent() || (format.Style.AllowExponent() && needExponentExpression != false))
            {
                var decimalDigits = format.Format.NumberDecimalDigits;
                //小数点があった方が良いとき
                if (!format.Style.Exponent())
                    decimalDigits = TypeInference.LimitMin(decimalDigits - 5, 0);
                var result = "E" + decimalDigits.ToFormatTextNum(format.Length > 0);
                return result;
            }
            // Thousands separators take priority over a plain decimal point, so a style with both
            // yields N rather than F.
            if (format.Style.Thousands())
                return "N" + format.Format.NumberDecimalDigits.ToFormatTextNum(format.Length > 0);
            if (format.Style.AllowDecimalPoint())
            {
                var result = "F" + format.Format.NumberDecimalDigits.ToFormatTextNum(format.Length > 0);
                return result;
            }
            // Integer output carries a width only for LeadingZero styles, e.g. Length 5 gives
            // "D5", which pads to five digits; otherwise it is plain "D".
            if (integer)
            {
                var result = "D" + (format.Style.LeadingZero() ? format.Length.ToFormatTextNum() : "");
                return result;
            }
            // Reached only for non-integer requests with none of the flags above.
            return "G";
        }
        #region ToStringValid<T>
        /// <summary>
        /// A positive value becomes its digits. Zero becomes "0" only when allow0 is set, and
        /// otherwise, like any negative value, becomes an empty string, so the specifier falls back
        /// to its default precision.
        /// </summary>
        private static string ToFormatTextNum(this int value, bool allow0 = false)
        {
            if (value == 0)
            {
                if (allow0)
                    return (0).ToString();
            }
            var result = value > 0 ? value.ToString() : "";
            return result;
        }
        /// <summary>
        /// Splits catcher at its midpoint, putting the left half before the text and the rest after
        /// it: "[]" gives "[text]", and an odd-length "&lt;|&gt;" gives "&lt;" + text + "|&gt;". An
        /// empty catcher returns the text unchanged.
        /// </summary>
        public static string ToCatched(this string text, string catcher = "[]")
        {
            Checker.ArgumentNotNull(catcher);
            if (catcher.Length == 0)
                return text;
            var halfLength = catcher.Length / 2;
            var result = catcher.Substring(0, halfLength) + text + catcher.Substring(halfLength);
            return result;
        }
        /// <summary>
        /// ToStringValid
        /// </summary>
        public static string ToStringValid<T>(this bool checkValid, IEnumerable<T> data, string separator = " ", string catcher = "[]")
        {
            // A false checkValid or a null sequence yields "Invalid" in place of the joined items;
            // either result is then wrapped by ToCatched.
            Checker.ArgumentNotNull(separator);
            string left = null;
            if (checkValid && data != null)
                left = data.ToStrings().ToSingleString(separator);
            else
                left = "Invalid";
            var result = left.ToCatched(catcher);
            return result;
        }
        /// <summary>
        /// ToStringValid
        /// </summary>
        public static string ToStringValid<T>(this bool checkValid, params T[] fields)
        {
            // The cast makes the call bind to the IEnumerable overload; without it the params
            // overload would match itself and recurse. A null array reaches the other overload as
            // null and gives "[Invalid]".
            var result = ToStringValid(checkValid, fields as IEnumerable<T>);
            return result;
        }
        #endregion
        #region ToExcelColumnLabel
        /// <summary>
        /// ToExcelColumnLabel
        /// </summary>
        /// <param name="index">0:A, 25:Z, 26:AA ...</param>
        /// <returns>A,Z,AA ...</returns>
        public static string ToExcelColumnLabel(this int index)
        {
            // Negative indexes map -n to n-1 with a leading minus, so -1 gives "-A" and -3 gives
            // "-C".
            if (index < 0)
                return "-" + ((-index) - 1).ToExcelColumnLabel();
            // The core yields character codes, which are cast to char one by one to build the
            // label.
            var result = new string(index.ToExcelColumnLabelCore().Select(c_num => (char)c_num).ToArray());
            return result;
        }
        /// <summary>
        /// ToExcelColumnLabel Core
        /// </summary>
        /// <param name="index">0:A, 25:Z, 26:AA ...</param>
        /// <returns>65:A, 90:Z, 65(65):AA ...</returns>
        private static IEnumerable<int> ToExcelColumnLabelCore(this int index)
        {
            // Below 26 the label is the single letter code 65+index, 'A' through 'Z'.
            if (index < 26)
                return TypeInference.Cache(65 + index).Repeat(1);
            else
            {
                // Subtracting 26 before dividing makes the numbering bijective base 26: 26 becomes
                // 0, giving prefix "A" and last letter "A", so "AA"; 701 gives "ZZ"; 702 becomes
                // 676, giving prefix label(26) "AA" and last letter "A", so "AAA".
                index -= 26;
                var result = (index / 26).ToExcelColumnLabelCore().ConcatItem(65 + (index % 26));
                return result;
            }
        }
        #endregion

        #region InsertEachInterval
        /// <summary>
        /// Inserts insertString between groups of intervalIndex characters counted from the right
        /// end, as in thousands grouping. A null or empty insertString returns the base string
        /// unchanged.
        /// </summary>
        public static string InsertEachInterval(this string baseString, string insertString, int intervalIndex)
        {
            if (insertString == null || insertString.Length == 0)
                return baseString;
            Checker.ArgumentTrue(intervalIndex > 0);

            var result = StaticStringBuilder.Take();
            // front is the start of the rightmost full group; the loop prepends each group and
            // then the separator before it while another full group fits.
            var front = baseString.Length - intervalIndex;
            if (front >= 0)
            {
                result.Insert(0, baseString.Substring(front, intervalIndex));
                front -= intervalIndex;
                while (front >= 0)
                {
                    result.Insert(0, insertString);
                    result.Insert(0, baseString.Substring(front, intervalIndex));
                    front -= intervalIndex;
                }
            }
            // headLength is the size of the leftover leading group. For "1234567" with interval 3,
            // front ends at -2, so the head is "1" and the result is "1,234,567"; for "123456" the
            // head is empty and no extra separator is added.
            var headLength = intervalIndex + front;
            // The length check stops a separator when the whole string fits in one group: "12"
            // with interval 3 stays "12".
            if (headLength > 0 && baseString.Length > headLength)
                result.Insert(0, insertString);
            result.Insert(0, baseString.Substring(0, headLength));
            return StaticStringBuilder.ReturnString(result);
        }
        #endregion
    }
}
