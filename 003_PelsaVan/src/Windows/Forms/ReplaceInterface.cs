/*
 * Holds the display texts for the replace form. The class derives from
 * StaticSerializableResource<ReplaceInterface>, and its public text fields hold values that may be
 * set from outside. Each property returns its field, or an English fallback when the field is
 * null. Only null triggers the fallback, so an empty string is shown as given. A missing entry
 * therefore still gives every label some text.
 */
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// ReplaceForm で利用される表示用テキストの定義ファイルを表します。
    /// </summary>
    public class ReplaceInterface : StaticSerializableResource<ReplaceInterface>
    {
        /// <summary>
        /// Read through Regex. When null, the fallback is the verbatim string \t / \r / \n, so the
        /// label shows the backslashes literally rather than a tab or line breaks.
        /// </summary>
        public string textRegex;
        /// <summary>
        /// Read through MatchTag. Its verbatim fallback MATCH: \1 likewise keeps the backslash.
        /// </summary>
        public string textMatchTag;
        /// <summary>
        /// Read through CaseChange, which falls back to CHANGE: \2U / \3L when this is null.
        /// </summary>
        public string textCaseChange;
        public string textTextTag;
        public string textNumberTag;
        public string textKeepLine;
        public string textCalculateNumber;
        public string textPatternNextLine;
        /// <summary>
        /// Read through PatternNumber. Both this field and textPatternNum fall back to the same
        /// text, NUMBER, so the two labels differ only when they are set.
        /// </summary>
        public string textPatternNumber;
        /// <summary>
        /// Read through CheckCase, which falls back to A a.
        /// </summary>
        public string textCheckCase;
        public string textEachLine;
        public string textLinesPattern;
        public string textAsWord;
        public string textMultiLine;
        /// <summary>
        /// Read through IgnoreWhite. Its fallback is a regular string literal, so \r\n is a real
        /// line break and the default label spans two lines.
        /// </summary>
        public string textIgnoreWhite;
        public string textUseRegex;
        /// <summary>
        /// Read through SingleLine, which falls back to a single middle dot.
        /// </summary>
        public string textSingleLine;
        /// <summary>
        /// Read through the property Backward, whose spelling differs from this field's, so
        /// searching for one name will not find the other.
        /// </summary>
        public string textBackword;
        /// <summary>
        /// Read through ToRegex, which falls back to TO REGEX.
        /// </summary>
        public string textToRegex;

        /// <summary>
        /// This is the first of the pattern-label fields. Each is read through a property with the
        /// same name minus the text prefix, which supplies an upper-case English fallback when the
        /// field is null.
        /// </summary>
        public string textPatternAnyChar;
        public string textPatternSpaces;
        public string textPatternLineHead;
        public string textPatternLineTail;
        public string textPatternWord;
        /// <summary>
        /// Read through PatternNum; see textPatternNumber for the fallback the two share.
        /// </summary>
        public string textPatternNum;
        public string textPatternInt;
        public string textPatternHtmlTag;
        public string textPatternGroup;

        /// <summary>
        /// Read through ActionImport rather than a property named Import, and textExport likewise
        /// feeds ActionExport.
        /// </summary>
        public string textImport;
        public string textExport;
        /// <summary>
        /// Read through ActionCut, whose name matches this field's minus the text prefix, unlike
        /// textImport.
        /// </summary>
        public string textActionCut;
        public string textActionCopy;
        public string textActionPaste;

        /// <summary>
        /// This is the first of the command-label fields. Unlike the others, their fallbacks are
        /// single CamelCase words such as ReplaceAll.
        /// </summary>
        public string textReplaceAll;
        public string textReplaceNext;
        /// <summary>
        /// Read through ReplaceFirst, which is documented as a second mode of replace-next and
        /// falls back to ReplaceFirst.
        /// </summary>
        public string textReplaceFirst;
        /// <summary>
        /// Read through SearchNext, which falls back to SearchNext.
        /// </summary>
        public string textSearchNext;
        public string textSearchFirst;
        /// <summary>
        /// Read through Cancel, which falls back to Cancel.
        /// </summary>
        public string textCancel;

        /// <summary>
        /// 正規表現の説明
        /// </summary>
        public string Regex { get { return this.textRegex ?? @"\t / \r / \n"; } }

        /// <summary>
        /// マッチタグの説明
        /// </summary>
        public string MatchTag { get { return this.textMatchTag ?? @"MATCH: \1"; } }

        /// <summary>
        /// ケースチェンジタグの説明
        /// </summary>
        public string CaseChange { get { return this.textCaseChange ?? @"CHANGE: \2U / \3L"; } }

        /// <summary>
        /// 特殊文字タグの説明
        /// </summary>
        public string TextTag { get { return this.textTextTag ?? @"SPECIAL: \#4"; } }

        /// <summary>
        /// 数字タグの説明
        /// </summary>
        public string NumberTag { get { return this.textNumberTag ?? @"NUMBER: \@@ / \@5"; } }

        /// <summary>
        /// キープラインタグの説明
        /// </summary>
        public string KeepLine { get { return this.textKeepLine ?? "KEEP LINE"; } }

        /// <summary>
        /// 計算タグの説明
        /// </summary>
        public string CalculateNumber { get { return this.textCalculateNumber ?? "CALCULATE NUMBER"; } }

        /// <summary>
        /// 次行パターンの説明
        /// </summary>
        public string PatternNextLine { get { return this.textPatternNextLine ?? "NEXT LINE"; } }

        /// <summary>
        /// 番号パターンの説明
        /// </summary>
        public string PatternNumber { get { return this.textPatternNumber ?? "NUMBER"; } }

        /// <summary>
        /// チェッカーの説明
        /// </summary>
        public string CheckCase { get { return textCheckCase ?? "A a"; } }

        /// <summary>
        /// 各行の説明
        /// </summary>
        public string EachLine { get { return this.textEachLine ?? "EACH LINE"; } }

        /// <summary>
        /// マルチラインパターンの説明
        /// </summary>
        public string LinesPattern { get { return this.textLinesPattern ?? "MULTI LINE PATTERN"; } }

        /// <summary>
        /// ワードトゥワードの説明
        /// </summary>
        public string AsWord { get { return this.textAsWord ?? "WORD TO WORD"; } }

        /// <summary>
        /// マルチラインの説明
        /// </summary>
        public string MultiLine { get { return this.textMultiLine ?? "^ $"; } }

        /// <summary>
        /// 空白無視の説明
        /// </summary>
        public string IgnoreWhite { get { return this.textIgnoreWhite ?? "IGNORE\r\n<┘&& #COMMENT"; } }

        /// <summary>
        /// 正規表現の説明
        /// </summary>
        public string UseRegex { get { return this.textUseRegex ?? "REGEX"; } }

        /// <summary>
        /// シングルラインの説明
        /// </summary>
        public string SingleLine { get { return this.textSingleLine ?? "・"; } }

        /// <summary>
        /// 逆の説明
        /// </summary>
        public string Backward { get { return this.textBackword ?? "BACKWARD"; } }

        /// <summary>
        /// 正規表現への説明
        /// </summary>
        public string ToRegex { get { return this.textToRegex ?? "TO REGEX"; } }

        /// <summary>
        /// 何かしら一文字パターンの説明
        /// </summary>
        public string PatternAnyChar { get { return this.textPatternAnyChar ?? "ANY CHARACTOR"; } }

        /// <summary>
        /// 空白文字パターンの説明
        /// </summary>
        public string PatternSpaces { get { return this.textPatternSpaces ?? "SPACES"; } }

        /// <summary>
        /// 行頭の説明
        /// </summary>
        public string PatternLineHead { get { return this.textPatternLineHead ?? "LINE HEAD"; } }

        /// <summary>
        /// 行末の説明
        /// </summary>
        public string PatternLineTail { get { return this.textPatternLineTail ?? "LINE TAIL"; } }

        /// <summary>
        /// 単語パターンの説明
        /// </summary>
        public string PatternWord { get { return this.textPatternWord ?? "WORD"; } }

        /// <summary>
        /// 数字パターンの説明
        /// </summary>
        public string PatternNum { get { return this.textPatternNum ?? "NUMBER"; } }

        /// <summary>
        /// 整数パターンの説明
        /// </summary>
        public string PatternInt { get { return this.textPatternInt ?? "INTEGER"; } }

        /// <summary>
        /// HTMLタグパターンの説明
        /// </summary>
        public string PatternHtmlTag { get { return this.textPatternHtmlTag ?? "HTML TAG"; } }

        /// <summary>
        /// グループパターンの説明
        /// </summary>
        public string PatternGroup { get { return this.textPatternGroup ?? "GROUP"; } }

        /// <summary>
        /// インポートの説明
        /// </summary>
        public string ActionImport { get { return this.textImport ?? "IMPORT"; } }

        /// <summary>
        /// エクスポートの説明
        /// </summary>
        public string ActionExport { get { return this.textExport ?? "EXPORT"; } }

        /// <summary>
        /// 切り取りの説明
        /// </summary>
        public string ActionCut { get { return this.textActionCut ?? "CUT"; } }

        /// <summary>
        /// コピーの説明
        /// </summary>
        public string ActionCopy { get { return this.textActionCopy ?? "COPY"; } }

        /// <summary>
        /// 貼り付けの説明
        /// </summary>
        public string ActionPaste { get { return this.textActionPaste ?? "PASTE"; } }

        /// <summary>
        /// 全置換の説明
        /// </summary>
        public string ReplaceAll { get { return this.textReplaceAll ?? "ReplaceAll"; } }

        /// <summary>
        /// 次を置換の説明
        /// </summary>
        public string ReplaceNext { get { return this.textReplaceNext ?? "ReplaceNext"; } }

        /// <summary>
        /// 次を置換の説明（モード２）
        /// </summary>
        public string ReplaceFirst { get { return this.textReplaceFirst ?? "ReplaceFirst"; } }

        /// <summary>
        /// 次を検索の説明
        /// </summary>
        public string SearchNext { get { return this.textSearchNext ?? "SearchNext"; } }

        /// <summary>
        /// 次を検索の説明（モード２）
        /// </summary>
        public string SearchFirst { get { return this.textSearchFirst ?? "SearchFirst"; } }

        /// <summary>
        /// キャンセルの説明
        /// </summary>
        public string Cancel { get { return this.textCancel ?? "Cancel"; } }
    }
}
