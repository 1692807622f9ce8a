using System;
using System.Text.RegularExpressions;

namespace PelsaVan.Text
{
    /// <summary>
    /// 文字列の検索方法。下位のビットは <see cref="RegexOptions"/> と同じ値を持つ。
    /// </summary>
    [Flags]
    public enum StringSearchOptions
    {
        None = 0,
        /// <summary> 大文字と小文字を区別しない (<see cref="RegexOptions.IgnoreCase"/>)。 </summary>
        IgnoreCase = RegexOptions.IgnoreCase,
        /// <summary> 複数行モード (<see cref="RegexOptions.Multiline"/>)。 </summary>
        MultiLine = RegexOptions.Multiline,
        /// <summary> 後ろから検索する (<see cref="RegexOptions.RightToLeft"/>)。 </summary>
        Backward = RegexOptions.RightToLeft,
        /// <summary> 正規表現として検索する。パターンは <see cref="Literal"/> が無ければ正規表現として扱う。 </summary>
        UseRegex = 0,
        /// <summary> 正規表現でなく、パターンの文字列そのものを検索する。 </summary>
        Literal = 1 << 16,
        /// <summary> 行ごとに検索する。 </summary>
        EachLine = 1 << 17,
        /// <summary> 単語として検索する。 </summary>
        AsWord = 1 << 18,
    }

    /// <summary>
    /// 文字列を検索する場所。範囲の選び方、見つかったものの選び方、行への広げ方の組み合わせ。
    /// </summary>
    [Flags]
    public enum StringSearchPlaces
    {
        // 範囲の選び方
        /// <summary> 文字列全体。 </summary>
        Origin = 0,
        Selection = 1,
        BeforeSelection = 2,
        AfterSelection = 3,

        // 見つかったものの選び方
        FirstFound = 1 << 4,
        LastFound = 2 << 4,
        /// <summary> 置換の対象となるもの全て。 </summary>
        ReplaceTargeted = 3 << 4,

        // 行への広げ方
        Lines = 1 << 8,
        SingleLine = 2 << 8,
        InnerLines = 3 << 8,

        // 対象
        Files = 1 << 12,
        Folder = 1 << 13,
        /// <summary> 複数のテキストを対象とする。 </summary>
        MultiText = 1 << 14,
    }

    /// <summary>
    /// 開始と終了の文字列で挟まれた範囲の取り方。
    /// </summary>
    [Flags]
    public enum StringSearchCatcherOptions
    {
        /// <summary> 開始と終了の文字列を含む。 </summary>
        None = 0,
        /// <summary> 開始と終了の文字列の間。 </summary>
        BetweenPatterns = 1,
        /// <summary> 開始と終了の文字列を含む。 </summary>
        IncludingPatterns = 2,
    }

    /// <summary>
    /// 置換パターンで使えるタグ。
    /// </summary>
    [Flags]
    public enum StringEditOptions
    {
        None = 0,
        /// <summary> "\t", "\n" などのエスケープ。 </summary>
        RegexTag = 1,
        /// <summary> "\0", "\1" など検索結果のタグ。<see cref="NoSearchTag"/> が無ければ使う。 </summary>
        SearchTag = 0,
        /// <summary> 検索結果のタグを使わない。 </summary>
        NoSearchTag = 2,
        /// <summary> "\U", "\L" など大文字・小文字のタグ。 </summary>
        UpperLowerTag = 4,
        /// <summary> "\#" テキストのタグ。 </summary>
        TextTag = 8,
        /// <summary> "\@" 番号のタグ。 </summary>
        NumberTag = 16,
        UseStandardTags = RegexTag | SearchTag | UpperLowerTag,
        UseAllTags = UseStandardTags | TextTag | NumberTag,
    }

    /// <summary>
    /// 区切り文字の扱い方。
    /// </summary>
    public enum StringSplitAdditionalOptions
    {
        /// <summary> 区切り文字を除く。 </summary>
        None = 0,
        /// <summary> 区切り文字を後ろの要素の先頭に付ける。 </summary>
        SeparateBefore,
        /// <summary> 区切り文字を前の要素の末尾に付ける。 </summary>
        SeparateAfter,
        /// <summary> 区切り文字も一つの要素とする。 </summary>
        WithSeparator,
        /// <summary> 空の要素を除く。区切り文字の扱い方と組み合わせて使う。 </summary>
        RemoveEmptyEntries = 0x10,
    }

    /// <summary>
    /// 検索、置換の方法を調べる、変更するメソッド群。
    /// </summary>
    public static class StringSearchOptionsExtensions
    {
        const StringSearchOptions __regex = (StringSearchOptions)0xFFFF;

        public static bool UseRegex(this StringSearchOptions option) { return (option & StringSearchOptions.Literal) == 0; }
        public static bool EachLine(this StringSearchOptions option) { return (option & StringSearchOptions.EachLine) != 0; }
        public static bool AsWord(this StringSearchOptions option) { return (option & StringSearchOptions.AsWord) != 0; }
        /// <summary> 前から検索するかどうか。 </summary>
        public static bool Forward(this StringSearchOptions option) { return (option & StringSearchOptions.Backward) == 0; }
        /// <summary> 正規表現のオプションに変換する。 </summary>
        public static RegexOptions RegexOption(this StringSearchOptions option) { return (RegexOptions)(option & __regex); }

        /// <summary> 前から検索するかどうか。 </summary>
        public static bool Forward(this RegexOptions option) { return (option & RegexOptions.RightToLeft) == 0; }
        /// <summary> 前から検索するか、後ろから検索するかを変える。 </summary>
        public static RegexOptions Forward(this RegexOptions option, bool forward)
        { return forward ? option & ~RegexOptions.RightToLeft : option | RegexOptions.RightToLeft; }

        public static StringSearchPlaces SelectingOption(this StringSearchPlaces place) { return place & (StringSearchPlaces)0xF; }
        public static StringSearchPlaces FoundOption(this StringSearchPlaces place) { return place & (StringSearchPlaces)0xF0; }
        public static StringSearchPlaces LinerOption(this StringSearchPlaces place) { return place & (StringSearchPlaces)0xF00; }
        public static bool Files(this StringSearchPlaces place) { return (place & StringSearchPlaces.Files) != 0; }
        public static bool Folder(this StringSearchPlaces place) { return (place & StringSearchPlaces.Folder) != 0; }
        public static bool MultiText(this StringSearchPlaces place) { return (place & StringSearchPlaces.MultiText) != 0; }

        public static bool RemoveEmptyEntries(this StringSplitAdditionalOptions option) { return (option & StringSplitAdditionalOptions.RemoveEmptyEntries) != 0; }
        /// <summary> 区切り文字の扱い方だけを取り出す。 </summary>
        public static StringSplitAdditionalOptions SeparatorOption(this StringSplitAdditionalOptions option) { return option & (StringSplitAdditionalOptions)0xF; }

        public static bool BetweenPatterns(this StringSearchCatcherOptions option) { return (option & StringSearchCatcherOptions.BetweenPatterns) != 0; }

        public static bool UseTagRegex(this StringEditOptions option) { return (option & StringEditOptions.RegexTag) != 0; }
        public static bool UseTagSearch(this StringEditOptions option) { return (option & StringEditOptions.NoSearchTag) == 0; }
        public static bool UseTagUpperLower(this StringEditOptions option) { return (option & StringEditOptions.UpperLowerTag) != 0; }
        public static bool UseTagText(this StringEditOptions option) { return (option & StringEditOptions.TextTag) != 0; }
        public static bool UseTagNumber(this StringEditOptions option) { return (option & StringEditOptions.NumberTag) != 0; }
        public static StringEditOptions UseTagText(this StringEditOptions option, bool use)
        { return use ? option | StringEditOptions.TextTag : option & ~StringEditOptions.TextTag; }
        public static StringEditOptions UseTagNumber(this StringEditOptions option, bool use)
        { return use ? option | StringEditOptions.NumberTag : option & ~StringEditOptions.NumberTag; }
    }
}
