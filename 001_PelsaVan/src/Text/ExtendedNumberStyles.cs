/*
 * Packs three parts into one int. The NumberStyles bits sit in the low ten bits. Extra parsing and
 * formatting switches sit in bits 10 to 19 and 28 to 30. A TextAlignment value sits in bits 20 to
 * 27. The extension class reads and writes those parts: Alignment shifts and masks the middle
 * byte, Original casts the shared bits back to NumberStyles, the one-line tests check single
 * flags, and ToFormatStyle maps a format letter to a preset combination.
 */
using System;
using System.Globalization;

namespace PelsaVan.Text
{
    /// <summary>
    /// 数値の書式。下位のビットは <see cref="NumberStyles"/> と同じ値を持ち、
    /// 上位の 8 ビット (20 ビット目から) に <see cref="TextAlignment"/> を持つ。
    /// </summary>
    [Flags]
    public enum ExtendedNumberStyles
    {
        None = 0,

        // NumberStyles と同じ値
        AllowLeadingWhite = NumberStyles.AllowLeadingWhite,
        AllowTrailingWhite = NumberStyles.AllowTrailingWhite,
        AllowLeadingSign = NumberStyles.AllowLeadingSign,
        AllowTrailingSign = NumberStyles.AllowTrailingSign,
        AllowParentheses = NumberStyles.AllowParentheses,
        AllowDecimalPoint = NumberStyles.AllowDecimalPoint,
        AllowThousands = NumberStyles.AllowThousands,
        AllowExponent = NumberStyles.AllowExponent,
        AllowCurrencySymbol = NumberStyles.AllowCurrencySymbol,
        /// <summary>
        /// AllowHexSpecifier is the highest shared bit, 0x200 in NumberStyles. The extension bits
        /// therefore start at 1 &lt;&lt; 10, and the mask 0x3FF in Original covers exactly the
        /// shared range. For the same reason AllowPercentSymbol, at bit 10, is dropped by Original.
        /// </summary>
        AllowHexSpecifier = NumberStyles.AllowHexSpecifier,

        // 拡張
        AllowPercentSymbol = 1 << 10,
        /// <summary> 16 進数の前の "0x" を許す。 </summary>
        AllowHexPrefix = 1 << 11,
        /// <summary> 指数で表す。 </summary>
        ExponentialNotation = 1 << 12,
        /// <summary> 桁数まで 0 で埋める。 </summary>
        LeadingZero = 1 << 13,
        /// <summary> 2 進数。 </summary>
        BitSpecifier = 1 << 14,
        /// <summary> 8 進数。 </summary>
        OctSpecifier = 1 << 15,
        /// <summary> 文字で表す数 (6 ビットずつ)。 </summary>
        CharWordSpecifier = 1 << 16,
        /// <summary> 文字で表す数 (5 ビットずつ)。<see cref="CharWordSpecifier"/> のビットも含む。 </summary>
        CharWordSpecifier5 = CharWordSpecifier | 1 << 17,
        /// <summary> 読み戻せる表記。 </summary>
        RoundTrip = 1 << 18,
        /// <summary> 絶対値で表す。 </summary>
        FormatAbs = 1 << 19,
        // (20 ビット目から 27 ビット目は TextAlignment)
        /// <summary> 指数の先頭の 0 を除く。 </summary>
        CutExponentLeadingZero = 1 << 28,
        /// <summary> 4 桁ごとに空白を入れる。 </summary>
        InsertEachInterval = 1 << 29,
        /// <summary> 符号をいつも付ける。 </summary>
        SignStricted = 1 << 30,

        // 組み合わせ
        Integer = AllowLeadingWhite | AllowTrailingWhite | AllowLeadingSign,
        Fixed = Integer | AllowDecimalPoint,
        Grouping = AllowThousands,
        /// <summary>
        /// Scientific adds ExponentialNotation to what DefaultFloat allows. Both accept an
        /// exponent, but only Scientific carries the flag that Exponent() tests.
        /// </summary>
        Scientific = Fixed | AllowExponent | ExponentialNotation,
        /// <summary>
        /// Any holds every shared bit except AllowHexSpecifier, and none of the extension bits.
        /// </summary>
        Any = Integer | AllowTrailingSign | AllowParentheses | AllowDecimalPoint | AllowThousands | AllowExponent | AllowCurrencySymbol,
        DefaultInteger = Integer,
        /// <summary>
        /// DefaultHexNumber allows no sign but does allow the 0x prefix, so its Original() lacks
        /// the prefix bit.
        /// </summary>
        DefaultHexNumber = AllowLeadingWhite | AllowTrailingWhite | AllowHexSpecifier | AllowHexPrefix,
        DefaultFloat = Fixed | AllowExponent,
        DefaultExponent = Scientific,
    }

    /// <summary>
    /// <see cref="ExtendedNumberStyles"/> を調べる、変更するメソッド群。
    /// </summary>
    public static class ExtendedNumberStylesExtensions
    {
        /// <summary>
        /// The alignment byte starts here. FormatAbs ends at bit 19 and CutExponentLeadingZero
        /// starts at bit 28, so the byte overlaps no other flag.
        /// </summary>
        const int __align_shift = 20;
        /// <summary>
        /// The setter clears the old byte with ~(0xFF &lt;&lt; 20) before or-ing in the new one.
        /// For example, align 3 on Fixed gives Fixed | 0x300000, and reading it back yields 3. An
        /// alignment value above 255 keeps only its low eight bits.
        /// </summary>
        const int __align_mask = 0xFF;

        /// <summary> 配置を取り出す。 </summary>
        public static TextAlignment Alignment(this ExtendedNumberStyles style)
        { return (TextAlignment)(((int)style >> __align_shift) & __align_mask); }
        /// <summary> 配置を <paramref name="align"/> に変える。 </summary>
        public static ExtendedNumberStyles Alignment(this ExtendedNumberStyles style, TextAlignment align)
        { return (ExtendedNumberStyles)(((int)style & ~(__align_mask << __align_shift)) | (((int)align & __align_mask) << __align_shift)); }

        /// <summary> <see cref="NumberStyles"/> と同じ値を持つビットだけを <see cref="NumberStyles"/> として取り出す。 </summary>
        public static NumberStyles Original(this ExtendedNumberStyles style) { return (NumberStyles)(style & (ExtendedNumberStyles)0x3FF); }
        /// <summary> 2 進数、8 進数、文字で表す数のいずれかであるかどうか。 </summary>
        public static bool SpecialConvert(this ExtendedNumberStyles style)
        { return (style & (ExtendedNumberStyles.BitSpecifier | ExtendedNumberStyles.OctSpecifier | ExtendedNumberStyles.CharWordSpecifier | ExtendedNumberStyles.CharWordSpecifier5)) != 0; }
        /// <summary>
        /// Each of these tests is true when its one bit is set, whatever the other bits hold.
        /// </summary>
        public static bool FormatAbs(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.FormatAbs) != 0; }
        public static bool CutExponentLeadingZero(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.CutExponentLeadingZero) != 0; }
        public static bool InsertEachInterval(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.InsertEachInterval) != 0; }
        public static bool SignStricted(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.SignStricted) != 0; }
        public static bool AllowDecimalPoint(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowDecimalPoint) != 0; }
        public static bool Thousands(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowThousands) != 0; }
        public static bool AllowExponent(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowExponent) != 0; }
        public static bool AllowCurrencySymbol(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowCurrencySymbol) != 0; }
        public static bool AllowPercentSymbol(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowPercentSymbol) != 0; }
        public static bool HexSpecifier(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowHexSpecifier) != 0; }
        public static bool AllowHexPrefix(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.AllowHexPrefix) != 0; }
        public static bool Exponent(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.ExponentialNotation) != 0; }
        public static bool LeadingZero(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.LeadingZero) != 0; }
        public static bool BitSpecifier(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.BitSpecifier) != 0; }
        public static bool OctSpecifier(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.OctSpecifier) != 0; }
        /// <summary>
        /// CharWordSpecifier5 contains the CharWordSpecifier bit, so CharWordSpecifier is true for
        /// both. CharWordSpecifier5 needs bits 16 and 17 together, while SpecialConvert is true
        /// when either bit is set.
        /// </summary>
        public static bool CharWordSpecifier(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.CharWordSpecifier) != 0; }
        public static bool CharWordSpecifier5(this ExtendedNumberStyles style) { return (style & ExtendedNumberStyles.CharWordSpecifier5) == ExtendedNumberStyles.CharWordSpecifier5; }

        /// <summary> 書式指定文字 (C, D, E, F, G, N, P, R, X と拡張の B, O, V, W) を書式に変換する。 </summary>
        public static ExtendedNumberStyles ToFormatStyle(this char format)
        {
            // The letter is upper-cased invariantly, so 'x' and 'X' give the same style.
            switch (char.ToUpperInvariant(format))
            {
                // C and P differ from F only by the currency or percent bit. N adds AllowThousands
                // through Grouping.
                case 'C': return ExtendedNumberStyles.Fixed | ExtendedNumberStyles.AllowCurrencySymbol;
                case 'D': return ExtendedNumberStyles.DefaultInteger;
                case 'E': return ExtendedNumberStyles.DefaultExponent;
                case 'F': return ExtendedNumberStyles.Fixed;
                case 'N': return ExtendedNumberStyles.Fixed | ExtendedNumberStyles.Grouping;
                case 'P': return ExtendedNumberStyles.Fixed | ExtendedNumberStyles.AllowPercentSymbol;
                // R, V and W return styles with none of the shared bits, so their Original() is
                // NumberStyles.None.
                case 'R': return ExtendedNumberStyles.RoundTrip;
                case 'X': return ExtendedNumberStyles.DefaultHexNumber;
                case 'B': return ExtendedNumberStyles.Integer | ExtendedNumberStyles.BitSpecifier;
                case 'O': return ExtendedNumberStyles.Integer | ExtendedNumberStyles.OctSpecifier;
                case 'V': return ExtendedNumberStyles.CharWordSpecifier5;
                case 'W': return ExtendedNumberStyles.CharWordSpecifier;
                // Any other character, including 'G' and digits, falls back to DefaultFloat.
                default: return ExtendedNumberStyles.DefaultFloat;
            }
        }
    }
}
