/*
 * Defines a flags enum that both requests a comparison mode and reports how two strings matched.
 * Its bit groups rise in order: word-dividing positions in bits 0–9, ignored characters in 10–15,
 * word comparison in 16–17, phrase comparison in 18–22, and result bits at 29 and 30. The
 * extension class either masks a value down to one group or tests a single bit, so callers can
 * read any group out of a combined value without knowing the layout.
 */
using System;

namespace PelsaVan.Text
{
    /// <summary>
    /// 文字列の意味的な比較の方法、および比較の結果。
    /// 値が小さいほど、よく一致していることを表す (区切り &lt; 文字の無視 &lt; 単語の無視 &lt; 句の無視 &lt; 不一致)。
    /// </summary>
    [Flags]
    public enum StringCompareOptions
    {
        /// <summary> 完全に一致する。 </summary>
        CompletelyEquals = 0,
        /// <summary> 序数比較 (何も無視しない)。 </summary>
        Ordinal = 0,

        // 単語に区切る位置
        DivideBeforeSpace = 1 << 0,
        /// <summary>
        /// The Before and After flags of each character kind are separate bits, so either side or
        /// both can be requested.
        /// </summary>
        DivideAfterSpace = 1 << 1,
        DivideBeforeSeparator = 1 << 2,
        DivideAfterSeparator = 1 << 3,
        DivideBeforeSymbol = 1 << 4,
        DivideAfterSymbol = 1 << 5,
        DivideBeforeNumber = 1 << 6,
        DivideAfterNumber = 1 << 7,
        /// <summary>
        /// Pascal words and capital letters have only a Before flag; this enum has no After bit for
        /// them.
        /// </summary>
        DivideBeforePascalWord = 1 << 8,
        DivideBeforeBigLetter = 1 << 9,

        // 無視する文字
        IgnoreCase = 1 << 10,
        /// <summary>
        /// Bits 10 to 15 sum to 64512, which is below IgnoreTailLetters at 65536. So when values
        /// are compared as integers, any word-comparison bit outweighs every letter-ignore bit, and
        /// the same holds between each later group, matching the ordering given in the enum
        /// summary.
        /// </summary>
        IgnoreSpace = 1 << 11,
        IgnoreSeparator = 1 << 12,
        IgnoreSymbol = 1 << 13,
        /// <summary>
        /// AllLetterIgnoreMode includes IgnoreNumber, but CompoundDefaultLabelSearch and Poerty
        /// leave it out, so those presets keep digits significant.
        /// </summary>
        IgnoreNumber = 1 << 14,
        /// <summary> 無視する文字を除くと両方とも空になる。 </summary>
        EmptyContainsEmpty = 1 << 15,

        // 単語の比較
        IgnoreTailLetters = 1 << 16,
        /// <summary>
        /// IgnoreHeadLetters and IgnoreTailLetters together make up CompoundWordContains, which is
        /// also the mask that WordCompareMode applies.
        /// </summary>
        IgnoreHeadLetters = 1 << 17,

        // 句の比較
        IgnoreParenthesisBlock = 1 << 18,
        IgnoreTailPhrase = 1 << 19,
        IgnoreHeadPhrase = 1 << 20,
        IgnoreIntervalWords = 1 << 21,
        /// <summary>
        /// IgnoreWordsOrder, at 4194304, is the highest mode bit. InvalidString at 536870912 and
        /// Different at 1073741824 each exceed the sum of all mode bits, so a result carrying
        /// either one compares greater than any match value.
        /// </summary>
        IgnoreWordsOrder = 1 << 22,

        // 結果
        /// <summary> 比較できない文字列 (null や空) がある。 </summary>
        InvalidString = 1 << 29,
        /// <summary> 異なる。 </summary>
        Different = 1 << 30,

        // 組み合わせ
        /// <summary> 単語の一部として含まれる。 </summary>
        CompoundWordContains = IgnoreTailLetters | IgnoreHeadLetters,
        /// <summary> すべての文字の無視。 </summary>
        AllLetterIgnoreMode = IgnoreCase | IgnoreSpace | IgnoreSeparator | IgnoreSymbol | IgnoreNumber,
        /// <summary> 見出しの検索に使う既定の比較方法。 </summary>
        CompoundDefaultLabelSearch = DivideBeforeSpace | DivideAfterSpace | DivideBeforeSeparator | DivideAfterSeparator
            | DivideBeforeSymbol | DivideAfterSymbol | DivideBeforeNumber | DivideAfterNumber | DivideBeforePascalWord | DivideBeforeBigLetter
            | IgnoreCase | IgnoreSpace | IgnoreSeparator | IgnoreSymbol
            | IgnoreParenthesisBlock | IgnoreTailPhrase | IgnoreHeadPhrase,
        /// <summary> 語句に区切り、空白と区切り文字と記号を除く (識別子などへの変換向け)。 </summary>
        Poerty = DivideBeforeSpace | DivideAfterSpace | DivideBeforeSeparator | DivideAfterSeparator
            | DivideBeforeSymbol | DivideAfterSymbol | DivideBeforeNumber | DivideAfterNumber | DivideBeforePascalWord | DivideBeforeBigLetter
            | IgnoreSpace | IgnoreSeparator | IgnoreSymbol,
        /// <summary> すべての比較方法。 </summary>
        AllMode = DivideBeforeSpace | DivideAfterSpace | DivideBeforeSeparator | DivideAfterSeparator
            | DivideBeforeSymbol | DivideAfterSymbol | DivideBeforeNumber | DivideAfterNumber | DivideBeforePascalWord | DivideBeforeBigLetter
            | AllLetterIgnoreMode | CompoundWordContains
            | IgnoreParenthesisBlock | IgnoreTailPhrase | IgnoreHeadPhrase | IgnoreIntervalWords | IgnoreWordsOrder,
    }

    /// <summary>
    /// <see cref="StringCompareOptions"/> のフラグを調べるメソッド群。
    /// </summary>
    public static class StringCompareOptionsExtensions
    {
        /// <summary>
        /// __divide covers bits 0 to 9, value 1023, so DivideMode drops every ignore, comparison
        /// and result bit.
        /// </summary>
        const StringCompareOptions __divide = StringCompareOptions.DivideBeforeSpace | StringCompareOptions.DivideAfterSpace
            | StringCompareOptions.DivideBeforeSeparator | StringCompareOptions.DivideAfterSeparator
            | StringCompareOptions.DivideBeforeSymbol | StringCompareOptions.DivideAfterSymbol
            | StringCompareOptions.DivideBeforeNumber | StringCompareOptions.DivideAfterNumber
            | StringCompareOptions.DivideBeforePascalWord | StringCompareOptions.DivideBeforeBigLetter;
        /// <summary>
        /// __phrase covers bits 18 to 22. For example, PhraseCompareMode on
        /// CompoundDefaultLabelSearch yields IgnoreParenthesisBlock | IgnoreTailPhrase |
        /// IgnoreHeadPhrase, and LetterIgnoreMode on the same value yields IgnoreCase | IgnoreSpace
        /// | IgnoreSeparator | IgnoreSymbol. None of the four group masks includes
        /// EmptyContainsEmpty.
        /// </summary>
        const StringCompareOptions __phrase = StringCompareOptions.IgnoreParenthesisBlock | StringCompareOptions.IgnoreTailPhrase
            | StringCompareOptions.IgnoreHeadPhrase | StringCompareOptions.IgnoreIntervalWords | StringCompareOptions.IgnoreWordsOrder;

        /// <summary> 区切りのフラグだけを取り出す。 </summary>
        public static StringCompareOptions DivideMode(this StringCompareOptions option) { return option & __divide; }
        /// <summary> 文字の無視のフラグだけを取り出す。 </summary>
        public static StringCompareOptions LetterIgnoreMode(this StringCompareOptions option) { return option & StringCompareOptions.AllLetterIgnoreMode; }
        /// <summary> 単語の比較のフラグだけを取り出す。 </summary>
        public static StringCompareOptions WordCompareMode(this StringCompareOptions option) { return option & StringCompareOptions.CompoundWordContains; }
        /// <summary> 句の比較のフラグだけを取り出す。 </summary>
        public static StringCompareOptions PhraseCompareMode(this StringCompareOptions option) { return option & __phrase; }

        /// <summary> 比較の結果が「異なる」かどうか。 </summary>
        public static bool CompareResultDifferent(this StringCompareOptions option) { return (option & StringCompareOptions.Different) != 0; }
        /// <summary>
        /// Tests bit 29 alone, independently of Different; a result can carry both bits, and then
        /// both this and CompareResultDifferent return true.
        /// </summary>
        public static bool InvalidString(this StringCompareOptions option) { return (option & StringCompareOptions.InvalidString) != 0; }

        /// <summary>
        /// Each predicate below tests one bit for nonzero, so every one returns false for 0.
        /// CompletelyEquals and Ordinal share the value 0 and can only be detected by comparing the
        /// whole value with 0.
        /// </summary>
        public static bool DivideBeforeSpace(this StringCompareOptions option) { return (option & StringCompareOptions.DivideBeforeSpace) != 0; }
        public static bool DivideAfterSpace(this StringCompareOptions option) { return (option & StringCompareOptions.DivideAfterSpace) != 0; }
        public static bool DivideBeforeSeparator(this StringCompareOptions option) { return (option & StringCompareOptions.DivideBeforeSeparator) != 0; }
        public static bool DivideAfterSeparator(this StringCompareOptions option) { return (option & StringCompareOptions.DivideAfterSeparator) != 0; }
        public static bool DivideBeforeSymbol(this StringCompareOptions option) { return (option & StringCompareOptions.DivideBeforeSymbol) != 0; }
        public static bool DivideAfterSymbol(this StringCompareOptions option) { return (option & StringCompareOptions.DivideAfterSymbol) != 0; }
        public static bool DivideBeforeNumber(this StringCompareOptions option) { return (option & StringCompareOptions.DivideBeforeNumber) != 0; }
        public static bool DivideAfterNumber(this StringCompareOptions option) { return (option & StringCompareOptions.DivideAfterNumber) != 0; }
        public static bool DivideBeforePascalWord(this StringCompareOptions option) { return (option & StringCompareOptions.DivideBeforePascalWord) != 0; }
        public static bool DivideBeforeBigLetter(this StringCompareOptions option) { return (option & StringCompareOptions.DivideBeforeBigLetter) != 0; }

        /// <summary>
        /// Poerty ignores the same characters as CompoundDefaultLabelSearch except case, so this
        /// returns false for Poerty.
        /// </summary>
        public static bool IgnoreCase(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreCase) != 0; }
        public static bool IgnoreSpace(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreSpace) != 0; }
        public static bool IgnoreSeparator(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreSeparator) != 0; }
        public static bool IgnoreSymbol(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreSymbol) != 0; }
        public static bool IgnoreNumber(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreNumber) != 0; }

        /// <summary>
        /// Either predicate can be true on its own; CompoundWordContains is the value for which
        /// both return true.
        /// </summary>
        public static bool IgnoreTailLetters(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreTailLetters) != 0; }
        public static bool IgnoreHeadLetters(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreHeadLetters) != 0; }

        public static bool IgnoreParenthesisBlock(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreParenthesisBlock) != 0; }
        public static bool IgnoreTailPhrase(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreTailPhrase) != 0; }
        public static bool IgnoreHeadPhrase(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreHeadPhrase) != 0; }
        /// <summary>
        /// Among the presets, only AllMode sets IgnoreIntervalWords or IgnoreWordsOrder.
        /// </summary>
        public static bool IgnoreIntervalWords(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreIntervalWords) != 0; }
        public static bool IgnoreWordsOrder(this StringCompareOptions option) { return (option & StringCompareOptions.IgnoreWordsOrder) != 0; }
    }
}
