/*
 * Parses and formats a numeric T under a NumberFormat, leaving the type-specific work to abstract
 * hooks such as TryParseBase, ToStringBase and TryRoundTrip. The public TryParse and ToString call
 * those hooks directly with the given format or InputFormat. The protected TryParseCore and
 * ToStringCore first pick a route from the style flags: bit, octal, word5 or word text, hex text,
 * or the system form. Those routes hand the digits to a NumericalParser<TParse>, with an
 * IValueConverter<T, TParse> converting between T and the parser's type; when parsing, the sign is
 * stripped before and reapplied after.
 */
using System;
using System.Linq;
using PelsaVan.Text;
using PelsaVan.Linq.Expressions;
using PelsaVan.Collections.Generic;

namespace PelsaVan.ComponentModel
{
	/// <summary>数値文字列の解析が可能な型に関する情報を表現する抽象的なクラスです。</summary>
	public abstract class OperationInfoNumericalParseable<T> : OperationInfoComparable<T> where T : IComparable<T>, IEquatable<T>
	{
		protected OperationInfoNumericalParseable() { }

		/// <summary>整数型であるかどうか。</summary>
		protected abstract bool IsInteger { get; }
		/// <summary>無限大であるかどうか。</summary>
		protected abstract bool IsInfinity(T value);
		/// <summary><see cref="double"/> に変換します。</summary>
		protected abstract double ToDouble(T value);
		/// <summary>ラウンドトリップ形式の文字列に変換します。できない場合は null。</summary>
		protected abstract string TryRoundTrip(T value, NumberFormat format);
		/// <summary>型の ToString(string, IFormatProvider) で文字列に変換します。</summary>
		protected abstract string ToStringBase(T value, string format, System.Globalization.NumberFormatInfo formatInfo);
		/// <summary>型の TryParse(string, NumberStyles, IFormatProvider, out T) で解析します。</summary>
		protected abstract bool TryParseBase(string s, System.Globalization.NumberStyles style, IFormatProvider provider, out T result);

		/// <summary>
		/// Sealed to true, so no subclass can report parsing as undefined.
		/// </summary>
		public sealed override bool IsParseDefined
		{
			get { return true; }
		}

		/// <summary>
		/// A null format falls back to InputFormat, and Original() reduces the style to system
		/// NumberStyles; this path never reaches the radix or word parsers of TryParseCore.
		/// </summary>
		public override bool TryParse(string s, NumberFormat format, out T result)
		{
			format = format ?? InputFormat;
			var style = format.Style.Original();
			return TryParseBase(s, style, format.Format, out result);
		}

		public override string ToString(T value, NumberFormat format)
		{
			var _value = NumberFormatOptions.FormatText(format ?? InputFormat, IsInteger, false, false);

			return ToStringBase(value, _value, (format ?? InputFormat).Format);
		}

		/// <summary>
		/// Picks a parser from the style flags: a SpecialConvert style goes to bit, octal, word5 or
		/// word parsing, in that order; otherwise hex; otherwise the system form with a spaceless
		/// retry. Every argument must be non-null.
		/// </summary>
		protected bool TryParseCore<TParse>(string s, NumberFormat format, NumericalParser<TParse> parser, IValueConverter<T, TParse> converter, out T result)
		{
			Checker.ArgumentNotNull(s);
			Checker.ArgumentNotNull(format);
			Checker.ArgumentNotNull(parser);
			Checker.ArgumentNotNull(converter);

			// CharWordSpecifier5 は CharWordSpecifier にも引っかかるので
			// TryParseCore でも順番に注意する必要がある

			if (format.Style.SpecialConvert())
			{
				if (format.Style.BitSpecifier())
					return TryParseCore(s, format, parser, converter, out result, parser.TryParseBit);
				if (format.Style.OctSpecifier())
					return TryParseCore(s, format, parser, converter, out result, parser.TryParseOct);
				if (format.Style.CharWordSpecifier5())
					return TryParseCore(s, format, parser, converter, out result, parser.TryParseWord5);

				// 6B EC で引っかかるので
				return TryParseCore(s, format, parser, converter, out result, parser.TryParseWord);
			}
			// Hex is used when the style asks for it, or when a hex prefix is allowed and s
			// contains the parser's HexPrefix anywhere.
			if (format.Style.HexSpecifier() ||
				(format.Style.AllowHexPrefix() && s.Contains(parser.HexPrefix)))
				// 16進数で解析出来るなら、そうする
				return TryParseCore(s, format, parser, converter, out result, parser.TryParseHex);
			// システム形式で解析
			var origin = format.Style.Original();
			var flag = TryParseBase(s, origin, format.Format, out result);

			if (flag) return flag;

			// システム形式で解析出来なかった場合、システム文字列の適応を狭めて解析

			// 一度スペースを除去して調査
			var _s = s.Replace(" ", "").Trim();

			// The retry runs only when removing spaces changed the text, e.g. "1 234" is retried
			// as "1234"; otherwise the first attempt's failure is returned.
			if (s != _s)
				// 差があるので
				flag = TryParseBase(_s, origin, format.Format, out result);

			return flag;
		}

		/// <summary>
		/// Strips group separators and spaces, then one leading sign (positive checked before
		/// negative), runs the chosen parser on the rest and negates afterwards. For example
		/// "-1,010" with "," as group separator reaches the parser as "1010", and its result is
		/// negated. s is not checked here because the only caller has done so.
		/// </summary>
		private bool TryParseCore<TParse>(string s, NumberFormat format, NumericalParser<TParse> parser, IValueConverter<T, TParse> converter, out T result, Parser<TParse> parse)
		{
			Checker.ArgumentNotNull(format);
			Checker.ArgumentNotNull(parser);
			Checker.ArgumentNotNull(converter);

			var sign = false;
			var enable = false;

			// 記号を除去
			var temp = s.Replace(format.Format.NumberGroupSeparator, "").Replace(" ", "").Trim();

			if (temp.StartsWith(format.Format.PositiveSign))
				// 符号の除去
				temp = temp.Substring(format.Format.PositiveSign.Length);
			else if (temp.StartsWith(format.Format.NegativeSign))
			{
				// 符号の除去
				temp = temp.Substring(format.Format.NegativeSign.Length);
				sign = true;
			}
			// 指定された解析方法で解析
			TParse temporary;
			enable = parse(temp, format, out temporary);

			result = enable ? converter.Convert(temporary) : ConstInvalid();
			if (sign)
				// 符号反転
				result = Negate(result);

			return enable;
		}

		/// <summary>
		/// Works in stages: invalid values become the NaN symbol, infinities take the infinity
		/// symbols, 0 and 1 may take ArgumentF and ArgumentT, and anything else gets round-trip
		/// text, then radix or word text, then base formatting fitted to Length. Every path ends
		/// padded to format.Length with the style's alignment.
		/// </summary>
		protected string ToStringCore<TParse>(T value, NumberFormat format, NumericalParser<TParse> parser, IValueConverter<T, TParse> converter)
		{
			Checker.ArgumentNotNull(format);
			Checker.ArgumentNotNull(parser);
			Checker.ArgumentNotNull(converter);

			if (!IsValid(value))
			{
				return OperationInfoConverter.ToString(format.Format.NaNSymbol, format.Length, format.Style.Alignment(), "*");
			}
			// The sign is taken before FormatAbs can drop it, so the infinity symbols and the
			// forced sign below follow the original value.
			var negative = Compare(value, ConstInt(0)) < 0;
			var result = (string)null;

			if (IsInfinity(value))
				result = negative ? format.Format.NegativeInfinitySymbol : format.Format.PositiveInfinitySymbol;
			else
			{
				if (format.Style.FormatAbs())
					value = Abs(value);
				// ArgumentF and ArgumentT stand in for 0 and 1 only when they begin with a digit,
				// so non-numeric true/false words are never used for numbers.
				if (IsSameValue(value, 0) && char.IsNumber(format.ArgumentF, 0))
					result = format.ArgumentF;
				else if (IsSameValue(value, 1) && char.IsNumber(format.ArgumentT, 0))
					result = format.ArgumentT;
				else
				{
					result = TryRoundTrip(value, format);
					if (result == null)
					{
						// 基数の変更は、丸めた値を使用して行うのが基本(ラウンドトリップが有効な数値の時点でその数値は特殊な数値と判定する)
						// 先に特殊な数値の値の変換処理を行い、それが失敗したら丸めた値で変換して文字列に変換する
						if (format.Style.SpecialConvert())
						{
							if (format.Style.BitSpecifier())
								result = parser.ToBitString(converter.Convert(value), format);
							else if (format.Style.OctSpecifier())
								result = parser.ToOctString(converter.Convert(value));
							else if (format.Style.CharWordSpecifier5())
								result = parser.ToWord5String(converter.Convert(value));
							else
								result = parser.ToWordString(converter.Convert(value));
						}
						else if (!IsInteger && format.Style.HexSpecifier())
							result = parser.ToHexString(converter.Convert(value), "");
						else
						{
							var tp = NumberFormatOptions.FormatText(format, IsInteger, false, false);
							result = ToStringBase(value, tp, format.Format);

							// 整数の場合に枠が小さすぎた場合の処理
							// 枠に収める場合の処理
							if (format.Length > 0 && result.Length > format.Length && format.Style.AllowExponent() && !tp.StartsWith("E"))
							{
								var temp = result.IndexOf(format.Format.NumberDecimalSeparator);
								if (0 <= temp && temp < format.Length)
									result = result.Substring(0, format.Length);
								else
								{
									// 区切り文字なしの E 表記に変更
									tp = NumberFormatOptions.FormatText(format, IsInteger, false, true);
									result = ToStringBase(value, tp, format.Format);
								}

							}

							// E であると知っている場合
							if (tp.StartsWith("E") && format.Style.CutExponentLeadingZero())
								result = OperationInfoDouble.RemodeExponentLeadingZero(result);
						}
					}
					if (format.Style.InsertEachInterval())
						// 4桁ごとにスペースを挿入
						result = NumberFormatOptions.InsertEachInterval(result, " ", 4);
				}
				// Only a literal "+" or "-" is prepended, chosen from the sign taken before Abs;
				// e.g. -5 with FormatAbs becomes "5", then "-5".
				if (format.Style.SignStricted() && !result.StartsWith(format.Format.NegativeSign))
					// 符号をいつもつける
					result = (negative ? "-" : "+") + result;
			}
			return OperationInfoConverter.ToString(result, format.Length, format.Style.Alignment(), "*");
		}

		protected string ToStringCore<TParse>(T value, NumberFormat format, NumericalParser<TParse> parser, IValueConverter<T, TParse> converter, T minNaN)
		{
			Checker.ArgumentNotNull(format);
			Checker.ArgumentNotNull(parser);

			// A value equal to minNaN is shown as the NaN symbol when the format treats the
			// minimum as null; everything else goes to the main ToStringCore.
			if (format.MinimumIsNull && Compare(value, minNaN) == 0)
			{
				var _result = OperationInfoConverter.ToString(format.Format.NaNSymbol, format.Length, format.Style.Alignment(), "*");
				return _result;
			}

			return ToStringCore(value, format, parser, converter);
		}
	}
}
