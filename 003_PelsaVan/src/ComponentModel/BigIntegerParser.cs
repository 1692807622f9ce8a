/*
 * Parses and prints BigInteger values in hex, octal, binary and two custom alphabets, one in base
 * 256 and one in base 32. Every TryParse method except hex turns the text into integer figures and
 * passes them to ToExInt, which folds them most significant first. Hex text goes straight to
 * BigInteger.TryParse instead. Each To*String method goes the other way through
 * ExtendedInteger.ExNumber, with a selector that picks the text for each figure.
 */
namespace PelsaVan.ComponentModel {
    using System;
    using System.Linq;
    using System.Numerics;

    using PelsaVan.Text;
    using static PelsaVan.ComponentModel.PelsaVanCore;

    [Serializable]
    public class BigIntegerParser : NumericalParser<BigInteger> {
        /// <summary>
        /// TryParseHex removes this prefix wherever it occurs, not only at the start;
        /// string.Replace is case-sensitive, so "0X" stays in the text.
        /// </summary>
        public override string HexPrefix {
            get {
                return "0x";
            }
        }

        public override bool TryParseHex(string s, NumberFormat format, out BigInteger result) {
            Checker.ArgumentNotNull(s, 1, null);
            Checker.ArgumentNotNull(format, 1, null);

            var hex = s.Replace(HexPrefix, "").Replace(" ", "").Trim();

            // With NumberStyles.HexNumber, BigInteger reads the figures as two's complement, so a
            // leading figure from 8 to F gives a negative value: "80" parses as -128 while "080"
            // gives 128.
            return BigInteger.TryParse(hex, System.Globalization.NumberStyles.HexNumber, format.Format, out result);
        }

        public override bool TryParseOct(string s, NumberFormat format, out BigInteger result) {
            Checker.ArgumentNotNull(s, 1, null);
            Checker.ArgumentNotNull(format, 1, null);

            // Whitespace, punctuation and separators map to -1 and are skipped; other characters
            // map to -2 and fail the parse.
            var figures =
                s.Select(c => {
                    if ('0' <= c && c <= '7') {
                        return c - '0';
                    }
                    else if (char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSeparator(c)) {
                        return -1;
                    }
                    else {
                        return -2;
                    }
                })
                .Where(f => f != -1);
            // Only -1 is filtered out, so a -2 reaches ToExInt and fails the parse; "17" traces to
            // 1, then 1*8+7 = 15.
            return ToExInt(figures, 8, out result);
        }

        public override bool TryParseWord(string s, NumberFormat format, out BigInteger result) {
            Checker.ArgumentNotNull(s, 1, null);
            Checker.ArgumentNotNull(format, 1, null);

            // Each character code less 33 (ToWordString writes figure 0 as '!') becomes one
            // base-256 figure; characters below '!' are skipped, and figures above 255 carry into
            // the next figure instead of being rejected.
            var figures =
                s.Select(c => (int)c - 33)
                .Where(f => f >= 0);
            // For example, the characters '"' and '!' give the figures 1 and 0, so "\"!" parses as
            // 1*256+0 = 256.
            return ToExInt(figures, 256, out result);
        }

        public override bool TryParseWord5(string s, NumberFormat format, out BigInteger result) {
            Checker.ArgumentNotNull(s, 1, null);
            Checker.ArgumentNotNull(format, 1, null);

            // Digits give 0–9, 'A'–'Z' give 10–35, 'a'–'z' give 36–61, '_' gives 62 and a space
            // gives 63. The space case is tested before the white-space check, so a space counts
            // as a figure and is not skipped.
            var figures =
                s.Select(c => {
                    switch (c) {
                    case ' ':
                        return 63;
                    case '_':
                        return 62;
                    }

                    if ('0' <= c && c <= '9') {
                        return c - '0';
                    }
                    else if ('A' <= c && c <= 'Z') {
                        return c - 'A' + 10;
                    }
                    else if ('a' <= c && c <= 'z') {
                        return c - 'a' + 10 + 26;
                    }

                    if (char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSeparator(c)) {
                        return -1;
                    }

                    return -2;
                })
                .Where(f => f >= 0);
            return ToExInt(figures, 32, out result);
        }

        public override bool TryParseBit(string s, NumberFormat format, out BigInteger result) {
            Checker.ArgumentNotNull(s, 1, null);
            Checker.ArgumentNotNull(format, 1, null);

            var boolInfo = OperationInfo.Info<bool>();

            var figures =
                s.Select(c => {
                    bool f;
                    // Each character is parsed alone as a bool with the given format, so only
                    // single-character spellings of true and false can match.
                    if (boolInfo.TryParse(c.ToString(), format, out f)) {
                        return f ? 1 : 0;
                    }

                    if (char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSeparator(c)) {
                        return -1;
                    }

                    return -2;
                })
                .Where(f => f >= 0);

            return ToExInt(figures, 2, out result);
        }

        /// <summary>
        /// Each figure multiplies the running result by notation and adds itself. The method
        /// returns false with a zero result when no figure was consumed, as on empty input, or when
        /// any negative figure other than -1 appears.
        /// </summary>
        private static bool ToExInt(System.Collections.Generic.IEnumerable<int> figures, int notation, out BigInteger result) {
            var success = false;
            result = BigInteger.Zero;

            foreach (var f in figures) {
                switch (f) {
                case -1:
                    continue;
                default:
                    if (0 <= f) {
                        result *= notation;
                        result += f;
                        success = true;
                    }
                    else {
                        result = BigInteger.Zero;
                        return false;
                    }
                    break;
                }
            }

            return success;
        }

        public override string ToHexString(BigInteger value, string separator = " ") {
            // ToByteArray gives little-endian two's-complement bytes, for example 256 as 00 01;
            // SwapReverse runs on that array before each byte is written as two upper-case hex
            // figures.
            var bytes = value.ToByteArray();
            bytes.SwapReverse();

            var hexs = bytes.ToStrings("X2");
            var z = hexs.ToSingleString(separator);
            return z;
        }

        public override string ToOctString(BigInteger value) {
            var z = ExtendedInteger.ExNumber(value, 8, selector: null);
            return z;
        }

        public override string ToWordString(BigInteger value) {
            // Figure i prints as character 33 + i, so figure 0 is '!'; TryParseWord takes the 33
            // off again.
            var z = ExtendedInteger.ExNumber(value, 256, selector: i=>((char)(33 + i)).ToString());
            return z;
        }

        public override string ToWord5String(BigInteger value) {
            // The selector maps figures the same way TryParseWord5 reads them.
            var z = ExtendedInteger.ExNumber(value, 32, selector: i => {
                if (i < 10) {
                    return ((char)('0' + i)).ToString();
                }
                i -= 10;

                if (i < 26) {
                    return ((char)('A' + i)).ToString();
                }
                i -= 26;

                if (i < 26) {
                    return ((char)('a' + i)).ToString();
                }
                i -= 26;

                if (i == 0) {
                    return ('_').ToString();
                }

                return (' ').ToString();
            });

            return z;
        }

        public override string ToBitString(BigInteger value, NumberFormat format) {
            Checker.ArgumentNotNull(format, 1, null);

            // These two strings are printed for figures 0 and 1.
            var zero = format.ArgumentF;
            var one = format.ArgumentT;

            var z = ExtendedInteger.ExNumber(value, 2, i => (i == 1)?one: zero);
            return z;
        }

        public override string ToString() {
            return base.ToTypeString();
        }
    }
}
