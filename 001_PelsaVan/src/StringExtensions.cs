/*
 * Searches, replaces, splits and parses delimited values over strings, working in IndexRange
 * positions. Public entry points first fit the caller's range through Insearchable, where a
 * default range means the whole text. Search criteria (a string, a string list, StringSearchArgs
 * or a Regex) become SearchNext delegates of the form (text, start) → IndexRange. AllRangeOfCore
 * walks such a delegate over the text and merges backward-flagged hits into one span. The replace
 * and split cores consume those ranges left to right to rebuild or cut the text. The static
 * constructor creates the Regex cache used by the Regex extension and picks the encoding used for
 * width measurement.
 */
using PelsaVan.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PelsaVan.ComponentModel;
using System.ComponentModel;

namespace PelsaVan
{
    /// <summary>文字列の拡張メソッドを定義。</summary>
    public static partial class StringExtensions
    {
        ///<summary>検索可能な文字列リストかを判定する。</summary>
        internal static bool Searchable(this IList<string> searchTexts)
        {
            // An empty entry is refused along with a null or empty list, because an empty needle
            // would match at every position and searches could not move forward.
            return searchTexts != null && searchTexts.Count > 0 && searchTexts.All(item => item != null && item.Length > 0);
        }

        /// <summary>検索可能な文字列か判定する。また、適切なサーチ範囲を設定する。</summary>
        private static bool Insearchable(string text, ref IndexRange range)
        {
            Checker.NotNull(text, 2);
            // A default range stands for the whole text, so it is replaced by one covering
            // text.Length before being fitted to the text with In.
            if (range == default(IndexRange))
            {
                range = IndexRange.FromLength(text.Length);
            }

            // range is passed by ref, so the caller continues with the fitted range. A true result
            // means that range is empty, and each caller then returns its nothing-found value
            // (Invalid, the unchanged text, @else or an empty sequence).
            range = range.In(text);
            return range.IsEmpty;
        }

        /// <summary>検索範囲を後方優先に。</summary>
        private static IndexRange Backward(this IndexRange range, string text)
        {
            Checker.NotNull(text, 2);
            // Applies the same default-to-whole-text rule as Insearchable, so LastRangeOf with no
            // range searches the entire text from the end.
            if (range == default(IndexRange))
            {
                range = IndexRange.FromLength(text.Length);
            }

            // RangeOf reads this flag through IsForward to choose its backward search path.
            return range.Backward;
        }

        /// <summary>ある文字ポインタがひとつの文字列の要素を参照しているかを示す。</summary>
        [System.Diagnostics.Conditional("DEBUG")]
        internal unsafe static void InnerRangeSafe(string text, char* pt, char* pointer)
        {
            // Throws when pointer is outside [pt, pt + text.Length). Because the method is
            // Conditional("DEBUG"), calls to it are removed from builds that do not define DEBUG.
            if (pt <= pointer && pointer < pt + text.Length) { } else { throw new Exception(); }
        }

        /// <summary><paramref name="text"/> の先頭が <paramref name="checkExist"/> と等しいかを検査する。</summary>
        private static unsafe bool RangeOfFastEquals(char* text, char* checkExist, char* lastChar)
        {
            // The pattern is read up to its terminating '\0', so checkExist must point into a
            // pinned string, whose buffer ends with a null char.
            for (; *checkExist != default(char); checkExist++)
            {
                // Reaching lastChar before the pattern is used up means too little text is left
                // for a full match.
                if (text == lastChar)
                {
                    return false;
                }
                else if (*text != *checkExist)
                {
                    return false;
                }

                text++;
            }

            // Every pattern char matched. An empty pattern reaches here at once and counts as a
            // match.
            return true;
        }

        #region "RangeOf Method"

        /// <summary>検索文字のいずれかが含まれている範囲を返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="searchTexts">検索文字のリスト。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        /// <returns><paramref name="searchTexts"/> のいずれかが含まれている最初の <see cref="IndexRange"/>。</returns>
        public static IndexRange RangeOf(this string text, IList<string> searchTexts, IndexRange range = default(IndexRange))
        {
            // Checks the list before the range is fitted, so a bad list throws even when the text
            // or range is empty.
            Checker.ArgumentTrue(Searchable(searchTexts));
            if (Insearchable(text, ref range)) { return IndexRange.Invalid; }

            // RangeOfFast reports the index of the matching entry through its out parameter, which
            // this caller ignores.
            if (range.IsForward)
            {
                int @ref;
                return RangeOfFast(text, searchTexts, range, out @ref);
            }
            else
            {
                return LastRangeOfFast(text, searchTexts, range);
            }
        }

        /// <summary>検索文字が含まれている範囲を返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="searchText">検索文字。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        /// <param name="option">検索オプション。</param>
        /// <returns><paramref name="searchText"/> が含まれている最初の <see cref="IndexRange"/>。</returns>
        /// <example title="使い方">
        /// <code>
        /// string MyString = "文字(me)は(you)文字(you)。";
        /// IndexRange rangeOfMe = MyString.RangeOf("(me)");
        /// IndexRange rangeOfHa = MyString.RangeOf("は");
        /// IndexRange rangeOfA = MyString.RangeOf("あ", IndexRange.At(0, MyString.Length), StringComparison.InvariantCulture);
        /// Console.WriteLine("MyString");
        /// Console.WriteLine(rangeOfMe + "\t" + rangeOfMe.ReplaceTo(text, "●"));
        /// Console.WriteLine(rangeOfHa + "\t" + rangeOfHa.ReplaceTo(text, "●"));
        /// Console.WriteLine(rangeOfA + "\t" + rangeOfA.ReplaceTo(text, "●"));
        /// 
        /// string
        /// [3:8]   文字●は(you)文字(you)。
        /// [1:1]   文●(me)は(you)文字(you)。
        /// [-1:0]  文字(me)は(you)文字(you)。
        /// </code>
        /// </example>
        public static IndexRange RangeOf(this string text, string searchText, IndexRange range = default(IndexRange), StringComparison option = StringComparison.CurrentCulture)
        {
            // An empty fitted range returns Invalid without calling IndexOf.
            if (Insearchable(text, ref range)) { return IndexRange.Invalid; }
            // The forward path passes SearchStart as IndexOf's start and Length as its count. The
            // backward path passes SearchStart as the position LastIndexOf scans back from. A miss
            // gives a range starting at -1 with searchText's length.
            return range.IsForward
                ? new IndexRange(text.IndexOf(searchText, range.SearchStart, range.Length, option), searchText.Length)
                : new IndexRange(text.LastIndexOf(searchText, range.SearchStart, range.Length, option), searchText.Length);
        }

        /// <summary>検索文字が含まれている範囲を返す。</summary>
        /// <remarks>
        /// 進行方向は<paramref name="range"/>からコントロールする。
        /// 開始文字、終了文字は必ずセットで完了しなければならず、それは残る文字位置から最も近い組み合わせである。
        /// つまり、開始文字から考えたときには、広義性はなく、まず後方検索を行い、次に前方検索を行う。
        /// </remarks>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="searchStartText">検索開始文字。</param>
        /// <param name="searchEndText">検索終了文字。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        /// <param name="mode">検索範囲のモード。</param>
        /// <param name="option">検索オプション。</param>
        /// <returns>
        /// 第一次検索は必ず <paramref name="searchStartText"/>、第二次検索は <paramref name="searchEndText"/>。
        /// 見つからない場合は<see cref="IndexRange.Empty"/>が返る。
        /// </returns>
        /// <example title="使い方">
        /// <code>
        /// string MyString = "文字(me)は(you)文字(you)。";
        /// IndexRange BetweenAndSearchSuccess = MyString.RangeOf("(", ")", mode: StringSearchCatcherOptions.BetweenPatterns);
        /// IndexRange IncludingSearchSuccess = MyString.RangeOf("(", ")", mode: StringSearchCatcherOptions.IncludingPatterns);
        /// IndexRange BackwardPriorToSuccess = MyString.RangeOf("は", ")", range: IndexRange.At(8, MyString.Length));
        /// IndexRange BackwardPriorToFailure = MyString.RangeOf("は", ")", range: IndexRange.At(0, 8));
        /// Console.WriteLine("MyString");
        /// Console.WriteLine(BetweenAndSearchSuccess + "\t" + BetweenAndSearchSuccess.ReplaceTo(text, "●").Replace(text));
        /// Console.WriteLine(IncludingSearchSuccess + "\t" + IncludingSearchSuccess.ReplaceTo(text, "●").Replace(text));
        /// Console.WriteLine(BackwardPriorToSuccess + "\t" + BackwardPriorToSuccess.ReplaceTo(text, "●").Replace(text));
        /// Console.WriteLine(BackwardPriorToFailure + "\t" + BackwardPriorToFailure.ReplaceTo(text, "●").Replace(text));
        /// 
        /// string
        /// [3:7]   文字(●)は(you)文字(you)。
        /// [2:8]   文字●は(you)文字(you)。
        /// [10:18] 文字(me)は●文字(you)。
        /// [-1:0]  文字(me)は(you)文字(you)。
        /// </code>
        /// </example>
        public static IndexRange RangeOf(this string text, string searchStartText, string searchEndText, IndexRange range = default(IndexRange), StringSearchCatcherOptions mode = StringSearchCatcherOptions.BetweenPatterns, StringComparison option = StringComparison.CurrentCulture)
        {
            if (Insearchable(text, ref range)) { return IndexRange.Invalid; }

            // Both indexes stay -1 until found, and every miss returns Invalid, so no partial pair
            // escapes.
            int searchIndex = -1, nextIndex = -1;
            if (range.IsForward)
            {
                // Forward: the start text is found first, and the end text is then searched only
                // after it.
                searchIndex = text.IndexOf(searchStartText, range.SearchStart, range.Length, option);
                if (searchIndex < 0) { return IndexRange.Invalid; }
                // The count is the number of chars left in the range after the start match.
                // Example: SearchStart 0, Length 20, "(" found at 2: the end search runs from 3
                // over 20 + (0 - 2 - 1) = 17 chars.
                nextIndex = text.IndexOf(searchEndText, searchIndex + searchStartText.Length, range.Length + (range.SearchStart - searchIndex - searchStartText.Length), option);
                if (nextIndex < 0) { return IndexRange.Invalid; }
            }
            else
            {
                // Backward: the end text is found first, scanning back from SearchStart, and the
                // start text is then searched back from it.
                nextIndex = text.LastIndexOf(searchEndText, range.SearchStart, range.Length, option);
                if (nextIndex < 0) { return IndexRange.Invalid; }
                // The count is the number of range chars left before the end match. Example:
                // SearchStart 19, Length 20, ")" at 17: the start search scans back from 17 over
                // 20 - (19 - 17) = 18 chars.
                searchIndex = text.LastIndexOf(searchStartText, nextIndex, range.Length - (range.SearchStart - nextIndex), option);
                if (searchIndex < 0) { return IndexRange.Invalid; }
            }

            // BetweenPatterns drops both markers by moving the start past the opening text, and
            // nextIndex already sits on the closing text. Otherwise both markers are kept by
            // moving the end past the closing text. Example: "文字(me)は" with "(" at 2 and ")" at 5
            // gives [3,5) "me" or [2,6) "(me)".
            if (mode.BetweenPatterns())
            {
                searchIndex += searchStartText.Length;
            }
            else
            {
                nextIndex += searchEndText.Length;
            }

            return IndexRange.FromStartNext(searchIndex, nextIndex);
        }

        #endregion

        #region "LastRangeOf Method"

        /// <summary>検索文字が含まれている範囲を返す。(後方優先)</summary>
        public static IndexRange LastRangeOf(this string text, IList<string> searchTexts, IndexRange range = default(IndexRange))
        {
            // Marks the range backward (whole text when default) and lets RangeOf run its
            // last-match path.
            return text.RangeOf(searchTexts, range.Backward(text));
        }

        /// <summary>検索文字が含まれている範囲を返す。(後方優先)</summary>
        public static IndexRange LastRangeOf(this string text, string searchText, IndexRange range = default(IndexRange), StringComparison option = StringComparison.CurrentCulture)
        {
            // Same as above for a single search text, with the comparison option passed through.
            return text.RangeOf(searchText, range.Backward(text), option);
        }

        /// <summary>検索文字が含まれている範囲を返す。(後方優先開始文字)</summary>
        public static IndexRange LastRangeOf(this string text, string searchStartText, string searchEndText, IndexRange range = default(IndexRange), StringSearchCatcherOptions mode = StringSearchCatcherOptions.BetweenPatterns, StringComparison option = StringComparison.CurrentCulture)
        {
            // The backward range makes RangeOf find the end text first, so the pair returned is
            // the last one before the range end.
            return text.RangeOf(searchStartText, searchEndText, range.Backward(text), mode, option);
        }

        #endregion

        #region "IfExists Method"

        /// <summary>指定した文字があれば第2引数の関数でそれを処理し、なければ第3引数の値を返す。</summary>
        /// <param name="text">処理する文字列。</param>
        /// <param name="pattern">検索する文字。</param>
        /// <param name="selector">見つかった場合の処理方法。</param>
        /// <param name="else">見つからなかった場合の値。</param>
        /// <param name="range">検索を行う範囲。</param>
        /// <returns><paramref name="pattern"/> が見つかればその処理結果、なければ <paramref name="else"/>。</returns>
        public static T IfExists<T>(this string text, string pattern, Func<IndexRange, T> selector, T @else = default(T), IndexRange range = default(IndexRange))
        {
            // Both arguments are checked before the range, so null arguments throw even on empty
            // text.
            Checker.ArgumentNotNull(pattern);
            Checker.ArgumentNotNull(selector);
            // An empty fitted range returns @else and selector is never called.
            if (Insearchable(text, ref range)) { return @else; }
            // RangeOf fits the range again and checks direction, so a backward range finds the
            // last occurrence. A miss fails IsValid.
            var patternRange = text.RangeOf(pattern, range);
            return patternRange.IsValid ? selector(patternRange) : @else;
        }

        /// <summary>指定した文字があれば第2引数の関数でそれを処理し、なければ第3引数の値を返す。</summary>
        /// <param name="text">処理する文字列。</param>
        /// <param name="pattern">検索する文字。</param>
        /// <param name="option">検索オプション。</param>
        /// <param name="selector">見つかった場合の処理方法。</param>
        /// <param name="else">見つからなかった場合の値。</param>
        /// <param name="range">検索を行う範囲。</param>
        /// <returns><paramref name="pattern"/> が見つかればその処理結果、なければ <paramref name="else"/>。</returns>
        public static T IfExists<T>(this string text, string pattern, RegexOptions option, Func<Match, T> selector, T @else = default(T), IndexRange range = default(IndexRange))
        {
            Checker.ArgumentNotNull(pattern);
            Checker.ArgumentNotNull(selector);
            if (Insearchable(text, ref range)) { return @else; }
            // MatchOf passes Start and Length to Regex.Match, so the search covers only that part
            // of the text, and the Match still reports positions in the full text.
            var m = text.MatchOf(pattern, option, range);
            return m.Success ? selector(m) : @else;
        }

        #endregion

        #region Identical Method

        /// <summary>指定の文字列の共通の冒頭部分を抽出する。</summary>
        /// <param name="items">抽出する文字列。</param>
        /// <remarks>要素が false、アイテムが空である場合、処理対象に含まれない。</remarks>
        public static string CommonHead(this IEnumerable<string> items)
        {
            // Filtered by the parameterless Where before the first item is taken. With nothing
            // left, first is "" and the result is "".
            items = items.Where();
            string first = items.FirstOrDefault("");
            int length = first.Length;
            // length only ever shrinks: each later item cuts it to that item's length, then to the
            // first mismatch. Example: "abcd", "abxy", "ab" → 4, then 2 at 'c'≠'x', then stays 2 →
            // "ab".
            foreach (var item in items.Skip(1))
            {
                length = Math.Min(length, item.Length);
                for (int i = 0; i < length; i++)
                {
                    if (first[i] != item[i]) { length = i; break; }
                }
            }
            return first.Substring(0, length);
        }

        /// <summary>指定の文字列の共通の末尾部分を抽出する。</summary>
        /// <param name="items">抽出する文字列。</param>
        /// <remarks>要素が false、アイテムが空である場合、処理対象に含まれない。</remarks>
        public static string CommonTail(this IEnumerable<string> items)
        {
            // Uses the same filtering and empty-input rule as CommonHead, but compares from the
            // end.
            items = items.Where();
            string first = items.FirstOrDefault("");
            int length = first.Length;
            foreach (var item in items.Skip(1))
            {
                length = Math.Min(length, item.Length);
                // i counts chars from the end, starting at 1, and a mismatch at i keeps the i - 1
                // chars that did match. Example: "running" vs "jumping": g, n and i match, 'n'≠'p'
                // at i = 4 → length 3 → "ing".
                for (int i = 1; i <= length; i++)
                {
                    if (first[first.Length - i] != item[item.Length - i]) { length = i - 1; break; }
                }
            }
            return first.Substring(first.Length - length);
        }

        #endregion

        #region Replace Method

        /// <summary>文字列の個別の文字位置を置き換える。</summary>
        /// <param name="text">置き換える文字列。</param>
        /// <param name="range">置き換える位置。</param>
        /// <param name="after">置き換える新しい文字列。</param>
        /// <returns>文字を置き換えた新しい文字列。</returns>
        /// <example title="使い方">
        /// <code>
        /// string MyString = "文字(me)は文字。";
        /// string MyStringChanged1 = MyString.Replace(MyString.RangeOf("(me)"), "(you)");
        /// string MyStringChanged2 = MyString.Replace(MyString.RangeOf("は"));
        /// string MyStringChanged3 = MyString.Replace(MyString.RangeOf("は文字。"), string.Empty);
        /// Console.WriteLine("MyString");
        /// Console.WriteLine("MyStringChanged1" + "\t" + MyStringChanged1);
        /// Console.WriteLine("MyStringChanged2" + "\t" + MyStringChanged2);
        /// Console.WriteLine("MyStringChanged3" + "\t" + MyStringChanged3);
        /// 
        /// string
        /// MyStringChanged1        文字(you)は文字。
        /// MyStringChanged2        文字(me)文字。
        /// MyStringChanged3        文字(me)
        /// </code>
        /// </example>
        public static string Replace(this string text, IndexRange range, string after)
        {
            Checker.NotNull(text);
            Checker.ArgumentNotNull(after);
            // Start and Next must each lie in 0..text.Length, and a violation throws instead of
            // reaching Substring.
            Checker.ArgumentTrue(0 <= range.Start && range.Start <= text.Length);
            Checker.ArgumentTrue(0 <= range.Next && range.Next <= text.Length);

            // Keeps the text before Start and the text from Next on. An empty range inserts after
            // at Start. Example: "abcdef" with Start 2, Next 4 and "X" → "abXef".
            return text.Substring(0, range.Start) + after + text.Substring(range.Next);
        }

        /// <summary>Regex による置換を行い新たな文字列を返す。</summary>
        /// <param name="text">置換対象となる文字列。</param>
        /// <param name="pattern">置換対象とする Regex の式。</param>
        /// <param name="replacement">置換後の文字列。</param>
        /// <param name="option">Regex のオプション。</param>
        /// <param name="replaceMaxCount">最大置換回数。 0 以下の場合制限なし。</param>
        /// <param name="range"><paramref name="text"/> の、置換対象となる範囲。</param>
        /// <returns>置換された文字列。</returns>
        public static string ReplaceByRegex(this string text, string pattern, string replacement, RegexOptions option = RegexOptions.None, int replaceMaxCount = -1, IndexRange range = default(IndexRange))
        {
            Checker.ArgumentNotNull(pattern);
            Checker.ArgumentNotNull(replacement);
            // An empty fitted range returns the input unchanged.
            if (Insearchable(text, ref range)) { return text; }

            // The regex runs over source.Limited, the part of text inside range, so match
            // positions and anchors are relative to that part.
            var source = StringSource.FromOrigin(text).LimitOrigin(range);
            var regex = Regex(pattern, option);
            // replacement is handed to StringEditArgs.FromPattern with UseStandardTags and is not
            // used as a .NET regex substitution string.
            var edit = StringEditArgs.FromPattern(replacement, StringEditOptions.UseStandardTags);
            // Each match goes to edit.Edit together with source.SelectInnerInLimited(m), which
            // builds the replacement text.
            MatchEvaluator me = m =>
                edit.Edit(source.SelectInnerInLimited(m), m);

            string replaced;
            // A count of 0 or less means no limit, so Regex.Replace's count overload is used only
            // for positive counts.
            if (replaceMaxCount > 0)
            {
                replaced = regex.Replace(source.Limited, me, replaceMaxCount);
            }
            else
            {
                replaced = regex.Replace(source.Limited, me);
            }

            // Only range is swapped for the rewritten part. Text outside range is copied as it
            // was.
            return Replace(text, range, replaced);
        }

        /// <summary>複数の選択文字列を指定した文字列に置き換える。</summary>
        /// <remarks>
        /// <paramref name="replacements"/> の変更開始範囲は順不同で構いませんが、変更後の範囲は変更開始範囲よりも前であることはできません。
        /// この関数は <see cref="object.IReferenceEquals(object, object)"/> を使用し <paramref name="replacements"/> の
        /// Value が同一であった場合にのみ、同一の置換文字列を返します。
        /// <paramref name="replacements"/> の Value は変更開始範囲の昇順で指定することをお勧めします。また、昇順の場合、不正な範囲情報を渡すとき、
        /// <see cref="ArgumentException"/> が発生することが確定しているので確かめることが出来ます。
        /// <see cref="object.IReferenceEquals(object, object)"/> のパフォーマンスのためにもこの方法を実施することをお勧めします。
        /// </remarks>
        /// <param name="text">置換文字列を含む文字列。</param>
        /// <param name="replacements">Key に置換する文字位置、 Value に新しい置換文字列を指定した辞書オブジェクト。</param>
        /// <returns>置き換えた新しい文字列。</returns>
        /// <example title="使い方">
        /// <code>
        /// string MyString = "文字(me)は文字。";
        /// string MyStringChanged1 = MyString.ReplaceByPatern(new Dictionary&lt;IndexRange, string&gt;()
        /// {
        ///     { MyString.RangeOf("(me)"), "(you)" },
        /// });
        /// string MyStringChanged2 = MyString.ReplaceByPatern(new Dictionary&lt;IndexRange, string&gt;()
        /// {
        ///     { MyString.RangeOf("は"), "●" },
        ///     { MyString.RangeOf("は文字。"), "＊" },
        /// });
        /// string MyStringChanged2_2 = MyString.ReplaceByPatern(new Dictionary&lt;IndexRange, string&gt;()
        /// {
        ///     { MyString.RangeOf("は文字。"), "＊" },
        ///     { MyString.RangeOf("は"), "●" },
        /// });
        /// string MyStringChanged3 = MyString.ReplaceByPatern(new Dictionary&lt;IndexRange, string&gt;()
        /// {
        ///     { MyString.RangeOf("は文字。"), "＊" },
        ///     { MyString.RangeOf("ら"), "●" },
        /// });
        /// Console.WriteLine("MyString");
        /// Console.WriteLine("MyStringChanged1" + "\t" + MyStringChanged1);
        /// Console.WriteLine("MyStringChanged2" + "\t" + MyStringChanged2);
        /// Console.WriteLine("MyStringChanged2_2" + "\t" + MyStringChanged2_2);
        /// Console.WriteLine("MyStringChanged3" + "\t" + MyStringChanged3);
        /// 
        /// string
        /// MyStringChanged1        文字(you)は文字。
        /// MyStringChanged2        文字(me)●＊
        /// MyStringChanged2_2      文字(me)●＊
        /// MyStringChanged3        文字(me)＊
        /// </code>
        /// </example>
        public static string Replace(this string text, IEnumerable<KeyValuePair<IndexRange, string>> replacements)
        {
            Checker.NotNull(text);
            Checker.ArgumentNotNull(replacements);
            // ReplaceCore yields kept gaps and replacements in turn, and ToSingleString joins
            // them.
            return text.ReplaceCore(replacements).ToSingleString();
        }

        private static IEnumerable<string> ReplaceCore(this string text, IEnumerable<KeyValuePair<IndexRange, string>> replacements)
        {
            // Starting from an empty range at 0 makes the first kept gap begin at index 0.
            IndexRange lastSourceRange = IndexRange.FromStartEmpty(0);
            //target が存在するとき、古い選択文字列取得開始位置前は置換後の string でれ書き換わっているので、
            //古い選択文字列取得開始位置 ( target.Range.Start ) を前進させる。
            foreach (var target in replacements.OrderBy(pair => pair.Key.Start))
            {
                // The kept gap runs from the previous range's Next up to this Start. Example:
                // "文字(me)は文字。" with [2,6) → "(you)" yields "文字", "(you)", and then "は文字。" from the
                // final tail.
                yield return text.Substring(lastSourceRange.Next, target.Key.Start - lastSourceRange.Next);
                yield return target.Value;
                lastSourceRange = target.Key;
            }

            // The tail follows the last replaced range. With no replacements it is the whole text.
            yield return text.Substring(lastSourceRange.Next);
        }

        /// <summary>指定の検索条件に合うものを置換する。</summary>
        /// <param name="text">置換文字列を含む文字列。</param>
        /// <param name="sArgs">検索条件。</param>
        /// <param name="eArgs">置換方法。</param>
        /// <param name="range">文字。</param>
        /// <returns>置換された文字列。</returns>
        public static string Replace(this string text, StringSearchArgs sArgs, StringEditArgs eArgs, IndexRange range = default(IndexRange))
        {
            Checker.ArgumentNotNull(sArgs);
            Checker.ArgumentNotNull(eArgs);
            // An empty fitted range leaves text unchanged.
            if (Insearchable(text, ref range)) { return text; }

            // Invalid search or edit arguments also leave text unchanged rather than throwing.
            if (!sArgs.IsValid || !eArgs.IsValid) { return text; }

            var source = StringSource.FromOrigin(text).LimitOrigin(range);
            string replacedSource;
            // With EachLine, the limited source is cut into lines, each line is replaced alone,
            // and the results are joined with "\r\n" by ToSingleStringLines.
            if (sArgs.Option.EachLine())
            {
                StringEditSource[] lines = source.SpritToLines();
                replacedSource = lines.Select(line => line.ReplaceCore(sArgs, eArgs)).ToSingleStringLines();
            }
            else
            {
                replacedSource = source.ReplaceCore(sArgs, eArgs);
            }
            // The rewritten part replaces only range in the original text.
            return text.Replace(range, replacedSource);
        }

        /// <summary>指定の検索条件に合うものを置換する。設定オプションにより改行区切りで区切った行ごとの置換も行える。</summary>
        /// <param name="source">文字列取得の取得オプション含み文字列。</param>
        /// <param name="sArgs">検索条件。</param>
        /// <param name="eArgs">置換条件。</param>
        /// <returns>置換された文字列。</returns>
        private static string ReplaceCore(this StringEditSource source, StringSearchArgs sArgs, StringEditArgs eArgs)
        {
            // Regex mode runs sArgs.Regex over source.Limited and hands each match to eArgs.Edit.
            if (sArgs.Option.UseRegex())
            {
                Regex r = sArgs.Regex;
                return r.Replace(
                    source.Limited,
                    m => eArgs.Edit(source.SelectInnerInLimited(m), m));
            }
            else
            {
                // Literal mode finds the pattern with the string searcher. When AsWord is set, a
                // hit that fails IsWord is returned as its own text, so only whole-word hits are
                // edited. Forward selects the order in which the edits are made.
                return source.Limited.ReplaceCore(
                    sArgs.Pattern.ToSearchNextMethod(),
                    rangeInLimited =>
                        sArgs.Option.AsWord() && !rangeInLimited.IsWord(source.Limited)
                        ? source.Limited.Substring(rangeInLimited)
                        : eArgs.Edit(source.SelectInnerInLimited(rangeInLimited)),
                    sArgs.Option.Forward());
            }
        }

        /// <summary>置換文字 string と文字位置 ( IndexRange ) により作成された IDictionary に置き換える。</summary>
        private static string ReplaceCore(this string text, SearchNext nextSearcher, Func<IndexRange, string> replacer, bool forward)
        {
            // Hits are found over the whole given text, which callers pass as an already limited
            // part.
            IEnumerable<IndexRange> findRangeEnumrable = text.AllRangeOfCore(nextSearcher, IndexRange.FromLength(text.Length));
            // For backward order the hits are reversed before Select, so when the second Reverse
            // buffers the sequence, replacer runs from the last hit to the first. The second
            // Reverse restores left-to-right order for the rebuild.
            if (!forward) { findRangeEnumrable = findRangeEnumrable.Reverse(); }
            IEnumerable<R<IndexRange, string>> replacements = findRangeEnumrable.Select(r => new R<IndexRange, string>(r, replacer(r)));
            if (!forward) { replacements = replacements.Reverse(); }
            // The builder starts with twice the text length as capacity and goes back to the pool
            // through ReturnString.
            StringBuilder source = StaticStringBuilder.Take(text.Length * 2);
            IndexRange startReplaceRange = IndexRange.FromStartEmpty(0);
            foreach (var r in replacements)
            {
                // Appends the unchanged gap between the previous hit's Next and this hit's Start,
                // followed by that hit's replacement.
                source.Append(text.Substring(startReplaceRange.Next, r.Range.Start - startReplaceRange.Next));
                source.Append(r.Text);
                startReplaceRange = r.Range;
            }
            source.Append(text.Substring(startReplaceRange.Next));
            return StaticStringBuilder.ReturnString(source);
        }

        private static bool IsWord(this IndexRange range, string text)
        {
            // True when the char before Start and the char after End are each outside the text or
            // not a letter or digit, with End taken as the last index inside the range. Example:
            // "a cat." with [2..4] sees ' ' and '.' → true. In "cats" the 's' after End → false.
            return
                (!(0 <= range.Start - 1 && range.Start - 1 < text.Length) ||
                !char.IsLetterOrDigit(text[range.Start - 1])) &&
                (!(0 <= range.End + 1 && range.End + 1 < text.Length) ||
                !char.IsLetterOrDigit(text[range.End + 1]));
        }

        #endregion

        #region "Range Method"

        /// <summary>
        /// Builds a range in three stages. It picks an area from the selection option, then
        /// optionally narrows it to the first or last search hit inside that area, then widens or
        /// shrinks it to lines.
        /// </summary>
        public static IndexRange Range(this StringSearchPlaces place, string text, IndexRange selection = default(IndexRange), StringSearchArgs search = null)
        {
            Checker.NotNull(text);
            IndexRange range = IndexRange.FromLength(text.Length);
            switch (place.SelectingOption())
            {
                case StringSearchPlaces.Selection:
                    // An empty selection keeps the whole text as the area.
                    if (!selection.IsEmpty) { range = selection.In(text); }
                    break;
                case StringSearchPlaces.BeforeSelection:
                    range = selection.Before.In(text);
                    break;
                case StringSearchPlaces.AfterSelection:
                    range = selection.After(text);
                    break;
            }

            if (search != null)
            {
                switch (place.FoundOption())
                {
                    case StringSearchPlaces.FirstFound:
                        // With no hit, the range becomes IndexRange.Invalid and still goes through
                        // the line stage below.
                        range = text.AllRangeOf(search, range).FirstOrDefault(IndexRange.Invalid);
                        break;
                    case StringSearchPlaces.LastFound:
                        range = text.AllRangeOf(search, range).LastOrDefault(IndexRange.Invalid);
                        break;
                }
            }

            switch (place.LinerOption())
            {
                case StringSearchPlaces.Lines:
                    range = range.ExpandToLines(text);
                    break;
                case StringSearchPlaces.SingleLine:
                    // The range is collapsed with ChangeLength(0) before ExpandToLines, so it
                    // expands from one position rather than from the whole span.
                    range = range.ChangeLength(0).ExpandToLines(text);
                    break;
                case StringSearchPlaces.InnerLines:
                    range = range.ShrinkToLines(text);
                    break;
            }

            return range;
        }

        #endregion

        #region "ToSearchNextMethod Method"

        /// <summary>区切り文字を検索する方法を作成する。</summary>
        private static SearchNext ToSearchNextMethod(this string valuesSeparator)
        {
            Checker.NotNull(valuesSeparator, 2);
            // The separator must be non-empty. The returned delegate searches with IndexOf(string,
            // int), which compares using the current culture, and a miss gives start -1 with the
            // separator's length.
            Checker.ArgumentTrue(valuesSeparator.Length > 0, 2);
            return (text, start) => new IndexRange(text.IndexOf(valuesSeparator, start), valuesSeparator.Length);
        }

        /// <summary>区切り文字のいずれかを検索する方法を作成する。</summary>
        private static SearchNext ToSearchNextMethod(this IList<string> valuesSeparators)
        {
            // searchIndex is captured by the delegate and overwritten by every call as a discarded
            // out value, so all calls of the returned searcher share it.
            int searchIndex;
            Checker.ArgumentTrue(Searchable(valuesSeparators), 2);
            return (searching, start) =>
            {
                // Each call requires start to be a valid position in searching and searches from
                // start to the end of the text.
                Checker.ArgumentInnerRange(searching, start);
                return RangeOfFast(searching, valuesSeparators, IndexRange.FromStartNext(start, searching.Length), out searchIndex);
            };
        }

        /// <summary>検索条件から検索する方法を作成する。</summary>
        private static SearchNext ToSearchNextMethod(this StringSearchArgs args)
        {
            // Invalid arguments produce a null searcher, so callers must check IsValid before
            // using the result.
            if (!args.IsValid) { return null; }
            if (args.Option.UseRegex())
            {
                // ToRegex(true) may yield null, and a null regex also gives a null searcher.
                Regex regex = args.ToRegex(true);
                if (regex == null) { return null; }
                return regex.ToSearchNextMethod();
            }
            return args.Pattern.ToSearchNextMethod();
        }

        /// <summary>Regex により検索する方法を作成する。</summary>
        private static SearchNext ToSearchNextMethod(this Regex regex)
        {
            Checker.NotNull(regex);
            // Only regexes whose options pass Forward() are accepted. Each Match is then cast to
            // IndexRange.
            Checker.ArgumentTrue(regex.Options.Forward());
            return (text, start) => (IndexRange)regex.Match(text, start);
        }

        /// <summary>パターンにより検索する方法を作成する。</summary>
        private static SearchNext ToSearchNextMethod(this string pattern, RegexOptions option)
        {
            // The regex comes from the shared cache, so repeated calls with the same pattern and
            // options reuse one compiled object.
            return Regex(pattern, option).ToSearchNextMethod();
        }

        #endregion

        #region "AllRangeOf Method"

        private static IEnumerable<IndexRange> AllRangeOfCore(this string text, SearchNext nextSearcher, IndexRange range)
        {
            // An empty range yields nothing and the searcher is never called.
            if (range.IsEmpty) { yield break; }

            int start = range.Start;
            // Each hit is held one step in lastFound before it is yielded, so a backward-flagged
            // hit that follows can still be merged into it.
            IndexRange lastFound = IndexRange.Invalid;
            while (start < range.Next)
            {
                // The searcher always receives the full text. Only the final held hit is clipped
                // to range, at the end.
                IndexRange findRange = nextSearcher(text, start);
                // An invalid hit ends the scan, and the held hit is still yielded below.
                if (!findRange.IsValid) { break; }
                // A searcher must never return a range ending before start, or the scan could go
                // back. This throws a state error instead.
                Checker.StateTrue(findRange.Next >= start, 1, "Next start index is invalid");

                // A hit starting at or past the text end is an end-of-text signal. The held hit is
                // flushed first. A signal with a positive length becomes a backward range built
                // from the last findRange.Length chars of the text, and a zero-length signal
                // leaves nothing held.
                if (findRange.Start >= text.Length)
                {
                    if (lastFound.IsValid) { yield return lastFound; }
                    if (findRange.Length > 0)
                    {
                        lastFound = IndexRange.FromLength(text.Length).Last(findRange.Length).In(range, false).Backward;
                        break;
                    }
                    lastFound = IndexRange.Invalid;
                    break;
                }

                // A zero-length hit at start would return the same hit again, so the scan moves
                // one char forward instead.
                if (findRange.Next == start)
                {
                    start++;
                }
                else
                {
                    // A forward hit flushes the held hit and becomes the new held hit.
                    if (findRange.IsForward)
                    {
                        if (lastFound.IsValid) { yield return lastFound; }
                        lastFound = findRange;
                    }
                    else if (lastFound.IsValid)
                    {
                        // A backward hit joins the held hit, forward or backward, through
                        // EntireRange, and the joined span is marked backward. With nothing held,
                        // the hit is held as a backward range.
                        lastFound = lastFound.EntireRange(findRange).Backward;
                    }
                    else
                    {
                        lastFound = findRange.Backward;
                    }
                    // The scan resumes at the hit's end, so hits never overlap.
                    start = findRange.Next;
                }
            }

            if (lastFound.IsValid)
            {
                // Only this last hit is fitted to range with In(range, true), because it may
                // extend past range.Next.
                yield return lastFound.In(range, true);
            }
        }

        /// <summary>文字列中に現れる検索文字がある範囲をぜんぶ返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="searchTexts">検索文字のリスト。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        /// <returns>検索文字の起始位置と長さのデリゲート。</returns>
        public static IEnumerable<IndexRange> AllRangeOf(this string text, IList<string> searchTexts, IndexRange range = default(IndexRange))
        {
            if (Insearchable(text, ref range)) { return Enumerable.Empty<IndexRange>(); }
            // ToSearchNextMethod checks the list with Searchable and throws on a null list or any
            // empty entry.
            return text.AllRangeOfCore(searchTexts.ToSearchNextMethod(), range);
        }

        /// <summary>文字列中に現れる検索文字がある範囲をぜんぶ返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="searchText">検索文字。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        /// <returns>検索文字の起始位置と長さのデリゲート。</returns>
        public static IEnumerable<IndexRange> AllRangeOf(this string text, string searchText, IndexRange range = default(IndexRange))
        {
            if (Insearchable(text, ref range)) { return Enumerable.Empty<IndexRange>(); }
            // The separator searcher rejects a null or empty searchText when it is built.
            return text.AllRangeOfCore(searchText.ToSearchNextMethod(), range);
        }

        /// <summary>文字列中に現れるパターンがある範囲をぜんぶ返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="pattern">検索文字。</param>
        /// <param name="option">検索オプション。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        public static IEnumerable<IndexRange> AllRangeOf(this string text, string pattern, RegexOptions option, IndexRange range = default(IndexRange))
        {
            Checker.NotNull(text);
            Checker.ArgumentNotNull(pattern);
            if (Insearchable(text, ref range)) { return Enumerable.Empty<IndexRange>(); }
            // Uses the cached regex, which must be left-to-right for ToSearchNextMethod to accept
            // it.
            return text.AllRangeOfCore(pattern.ToSearchNextMethod(option), range);
        }

        /// <summary>文字列中に現れるパターンがある範囲をぜんぶ返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="args">検索条件。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        public static IEnumerable<IndexRange> AllRangeOf(this string text, StringSearchArgs args, IndexRange range = default(IndexRange))
        {
            Checker.NotNull(text);
            Checker.ArgumentNotNull(args);
            // Invalid search arguments have no searcher, so they find nothing.
            if (Insearchable(text, ref range) || !args.IsValid) { return Enumerable.Empty<IndexRange>(); }

            IEnumerable<IndexRange> result;
            if (args.Option.EachLine())
            {
                // In each-line mode the range is cut into lines, and each line is searched alone
                // from 0 with its own searcher, so hits never cross a line break.
                StringEditSource[] sources = StringSource.FromOrigin(text).SpritOriginToLines(range);
                result = sources.SelectMany(line =>
                    line.Limited.AllRangeOfCore(args.ToSearchNextMethod(), IndexRange.FromLength(line.Limited.Length))
                        .Select(r => line.ToOriginalRangeFromInLimited(r)));
            }
            else
            {
                result = text.AllRangeOfCore(args.ToSearchNextMethod(), range);
            }

            if (args.Option.AsWord())
            {
                // The word test is made against the full text, so letters just outside range still
                // decide whether a hit counts as a word.
                result = result.Where(r => r.IsWord(text));
            }

            return result;
        }

        /// <summary>文字列中に現れるパターンがある範囲をぜんぶ返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="pattern">検索文字。</param>
        /// <param name="option">検索オプション。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        public static IEnumerable<Match> AllMatchOf(this string text, string pattern, RegexOptions option = RegexOptions.None, IndexRange range = default(IndexRange))
        {
            Checker.NotNull(text);
            Checker.ArgumentNotNull(pattern);
            if (Insearchable(text, ref range)) { return Enumerable.Empty<Match>(); }
            return text.AllMatchOf(Regex(pattern, option), range);
        }

        /// <summary>文字列中に現れるパターンがある範囲をぜんぶ返す。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="regex">検索文字。</param>
        /// <param name="range"><paramref name="text"/> の、検索を行う範囲。</param>
        public static IEnumerable<Match> AllMatchOf(this string text, Regex regex, IndexRange range = default(IndexRange))
        {
            Checker.NotNull(text);
            Checker.ArgumentNotNull(regex);
            if (Insearchable(text, ref range)) { return Enumerable.Empty<Match>(); }
            // AllMatchOfCore is an iterator, so the regex runs only when the caller enumerates the
            // result.
            return text.AllMatchOfCore(regex, range);
        }

        private static IEnumerable<Match> AllMatchOfCore(this string text, Regex regex, IndexRange range)
        {
            if (regex.RightToLeft)
            {
                // Right-to-left matching starts from range.Next, and hits left of range.Start are
                // dropped.
                MatchCollection matches = regex.Matches(text, range.Next);
                for (int i = 0; i < matches.Count; i++)
                {
                    Match match = matches[i];
                    if (range.Start <= match.Index)
                    {
                        yield return match;
                    }
                }
            }
            else
            {
                // Left-to-right matching starts at range.Start, and a match is kept only if it
                // ends at or before range.Next. Example: range [2,8) keeps a match at 5 of length
                // 3 but drops one at 5 of length 4.
                MatchCollection matches = regex.Matches(text, range.Start);
                for (int i = 0; i < matches.Count; i++)
                {
                    Match match = matches[i];
                    if (match.Index + match.Length <= range.Next)
                    {
                        yield return match;
                    }
                }
            }
        }

        #endregion

        #region "Split Method"

        /// <summary>指定のサイズに分割する。 ✍</summary>
        /// <param name="text">分割する文字列。</param>
        /// <param name="matrixFormat">分割するサイズ情報。</param>
        public static IEnumerable<string> Split(this string text, MatrixFormat matrixFormat)
        {
            // Requires a valid format, and text is not checked for null before the loop reads
            // text.Length.
            Checker.ArgumentTrue(matrixFormat.IsValid);

            int index = 0;
            int textIndex = 0;
            int separatorLength = matrixFormat.Separator.Length;
            while (textIndex < text.Length)
            {
                // Column widths come from StringLength by column index, and the last piece is cut
                // to the chars that remain.
                int length = Math.Min(matrixFormat.StringLength(index++), text.Length - textIndex);
                yield return text.Substring(textIndex, length);
                // separatorLength chars are skipped between pieces without being compared.
                // Example: widths 3 and 2 with "," on "abc,de" → "abc", then index 4 → "de".
                textIndex += length + separatorLength;
            }
        }

        private static IEnumerable<string> SplitCore(this string text, SearchNext separatorSearcher, StringSplitAdditionalOptions option)
        {
            bool removeEntryEmpties = option.RemoveEmptyEntries();
            // Empty text without RemoveEmptyEntries yields exactly one "" entry and no search is
            // made.
            if (!removeEntryEmpties && text.Length == 0)
            {
                yield return "";
                yield break;
            }

            // From here option holds only the value returned by SeparatorOption(), which the
            // switch tests. The empty-entry flag was read beforehand.
            option = option.SeparatorOption();

            IndexRange lastSeparated = IndexRange.FromStartEmpty(0);
            foreach (IndexRange range in text.AllRangeOfCore(separatorSearcher, IndexRange.FromLength(text.Length)))
            {
                switch (option)
                {
                    case StringSplitAdditionalOptions.None:
                        // None yields the gap between separators. With RemoveEmptyEntries an empty
                        // gap, where Start equals the previous Next, is skipped.
                        if (!removeEntryEmpties || range.Start > lastSeparated.Next)
                        {
                            if ((range.Start == 0 && !range.IsForward))
                            {
                                // text == "" のとき他のオプションでは正常に動作させるために
                                // lastSeparated.Next == 0, range.Start == 0 となる。
                                // option == StringSplitAdditionalOptions.None のときだけ、
                                // これを回避する処理を入れる。
                            }
                            else
                            {
                                yield return text.Substring(lastSeparated.Next, range.Start - lastSeparated.Next);
                            }
                        }
                        lastSeparated = range;
                        break;
                    case StringSplitAdditionalOptions.SeparateBefore:
                        // SeparateBefore starts each piece at the previous separator's Start, so
                        // each piece after the first begins with its separator. Example: "a,b,c" →
                        // "a", ",b", and ",c" from the tail below.
                        yield return text.Substring(lastSeparated.Start, range.Start - lastSeparated.Start);
                        lastSeparated = range;
                        break;
                    case StringSplitAdditionalOptions.SeparateAfter:
                        // SeparateAfter ends each piece at this separator's Next, so each piece
                        // keeps its trailing separator. Example: "a,b,c" → "a,", "b,", then "c".
                        yield return text.Substring(lastSeparated.Next, range.Next - lastSeparated.Next);
                        lastSeparated = range;
                        break;
                    case StringSplitAdditionalOptions.WithSeparator:
                        if (!removeEntryEmpties || range.Start > lastSeparated.Next)
                        {
                            // WithSeparator yields the gap and then the separator itself as a
                            // separate entry: "a,b" → "a", ",", "b".
                            yield return text.Substring(lastSeparated.Next, range.Start - lastSeparated.Next);
                        }
                        yield return text.Substring(range);
                        lastSeparated = range;
                        break;
                    default:
                        // Any other option value only tracks the separator and yields nothing for
                        // it.
                        lastSeparated = range;
                        break;
                }
            }
            if (option == StringSplitAdditionalOptions.SeparateBefore)
            {
                // The SeparateBefore tail runs from the last separator's Start, or the whole text
                // when none was found.
                yield return text.Substring(lastSeparated.Start);
                yield break;
            }
            else
            {
                // Without RemoveEmptyEntries, a forward separator of non-zero length ending the
                // text still gives a trailing "" ("a," → "a", ""). A zero-length or backward last
                // range ending exactly at the text end gives no tail.
                if (removeEntryEmpties ? (text.Length > lastSeparated.Next) : (lastSeparated.Next != text.Length || (lastSeparated.IsForward && lastSeparated.Length != 0)))
                {
                    yield return text.Substring(lastSeparated.Next);
                }
            }
        }

        /// <summary>文字列中に現れる検索文字がある範囲で分割する。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="separator">区切り文字。</param>
        /// <param name="option">検索オプション。</param>
        /// <returns>起始位置と長さのデリゲート。</returns>
        public static IEnumerable<string> Split(this string text, string separator, StringSplitAdditionalOptions option)
        {
            // The split is lazy, so the separator check made when the searcher is built runs only
            // on first enumeration.
            return text.SplitCore(separator.ToSearchNextMethod(), option);
        }

        /// <summary>文字列中に現れる検索文字がある範囲で分割する。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="catcher">囲い文字。</param>
        /// <param name="separator">区切り文字。</param>
        /// <returns>起始位置と長さのデリゲート。</returns>
        public static IEnumerable<string> Split(this string text, string separator, string catcher, StringSplitAdditionalOptions option = StringSplitAdditionalOptions.None)
        {
            // The searcher built with the catcher decides which separators count; the splitting
            // itself follows SplitCore.
            return text.SplitCore(separator.ToSearchNextMethod(catcher), option);
        }

        /// <summary>文字列中に現れる区切り文字がある範囲で分割する。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="separators">区切り文字。</param>
        /// <returns>起始位置と長さのデリゲート。</returns>
        public static IEnumerable<string> Split(this string text, IList<string> separators, StringSplitAdditionalOptions option = StringSplitAdditionalOptions.None)
        {
            // ToSearchNextMethod checks the separator list with Searchable.
            return text.SplitCore(separators.ToSearchNextMethod(), option);
        }

        /// <summary>文字列中に現れる区切り文字がある範囲で分割する。</summary>
        /// <param name="text">検索を行うテキスト。</param>
        /// <param name="separators">区切り文字。</param>
        /// <param name="catchers">囲い文字。</param>
        /// <returns>起始位置と長さのデリゲート。</returns>
        public static IEnumerable<string> Split(this string text, IList<string> separators, IList<string> catchers, StringSplitAdditionalOptions option = StringSplitAdditionalOptions.None)
        {
            // The searcher built with separators and catchers decides which separators count; the
            // splitting itself follows SplitCore.
            return text.SplitCore(separators.ToSearchNextMethod(catchers), option);
        }

        #endregion

        #region "ToSeparatedValues/ToSvFormat Method"

        /// <summary>文字列列を SV ( Separated-Values ) の配列列に変換する。</summary>
        /// <param name="lines">文字列列。</param>
        /// <param name="separatorSearcher">区切り文字検索方法。</param>
        /// <param name="lineSeparator">行区切り文字。</param>
        /// <returns>文字列 1 行を骨格とする SV 配列をひとつの要素とするリスト。</returns>
        /// <example title="使い方">
        /// <code>
        /// var lines = new string[] { "Name,Age,Career", "Bentley,29,ITProgrammer", "Lavert,38,Devloper\nGurster", "Sundawley,26,ShuftIn" };
        /// List&lt;string[]&gt; result = lines.ToSeparatedValues(",", "\"").ToList();
        /// 
        /// //Name,Age,Car
        /// //Bentley,29,ITProgrammer
        /// //"Lavert,38","Devloper<br />Gurster"
        /// //Sundawley,26,ShuftIn
        /// 
        /// result -> {
        /// 	new string[] { "Name", "Age", "Career" },
        /// 	new string[] { "Bentley", "29", "ITProgrammer" },
        /// 	new string[] { "Lavert,38", "Devloper<br />Gurster" },
        /// 	new string[] { "Sundawley", "26", "ShuftIn" },
        /// }
        /// </code>
        /// </example>
        private static IEnumerable<string[]> ToSeparatedValuesCore(this IEnumerable<string> lines, SearchNext separatorSearcher, string lineSeparator)
        {
            Checker.ArgumentNotNull(separatorSearcher);

            // A null lineSeparator becomes "\r\n", which is put between input lines joined into
            // one value.
            lineSeparator = lineSeparator ?? "\r\n";
            // One builder and one queue are reused for every row, and both are cleared at the
            // start of each row.
            StringBuilder withNextSeparator = StaticStringBuilder.Take();
            Queue<string> valueQueue = StaticContainer<Queue<string>>.Take();

            using (var linesEnum = lines.GetEnumerator())
                while (true)
                {
                    withNextSeparator.Clear();
                    valueQueue.Clear();
                    if (!linesEnum.MoveNext()) { break; }

                    string line = linesEnum.Current;
                    IndexRange lastFound = IndexRange.FromStartEmpty(0);
                    // Each pass looks for the next separator from the end of the previous one, and
                    // the line is done once that end reaches the line length.
                    while (lastFound.Next < line.Length)
                    {
                        IndexRange found = separatorSearcher(line, lastFound.Next);
                        // With no separator left, the rest of the line, after any text carried
                        // from earlier lines, becomes the row's last value.
                        if (!found.IsValid)
                        {
                            // 終了
                            withNextSeparator.Append(line.Substring(lastFound.Next));
                            valueQueue.Enqueue(withNextSeparator.ClearString());
                            break;
                        }
                        // The searcher must move strictly forward here. A zero-length hit at the
                        // same place would otherwise loop forever.
                        Checker.StateTrue(found.Next > lastFound.Next, 1, "Next start index is invalid");

                        if (found.Start >= line.Length)
                        {
                            // 終了
                            if (found.Length > 0)
                            {
                                // For a positive-length end signal, the last found.Length chars of
                                // the line are left out of the value, with the length floored at
                                // 0. Example: line length 8, lastFound.Next 4, found.Length 1 →
                                // Substring(4, 3).
                                withNextSeparator.Append(line.Substring(lastFound.Next, TypeInference.LimitMin(line.Length - lastFound.Next - found.Length, 0)));
                                valueQueue.Enqueue(withNextSeparator.ClearString());
                            }
                            else
                            {
                                withNextSeparator.Append(line.Substring(lastFound.Next));
                                // A zero-length end signal means a quoted value is still open. The
                                // next line is appended to the value and the search goes on, so
                                // one row can use several input lines. An empty line has nothing
                                // to search and adds only its line separator.
                                bool hasNext;
                                while ((hasNext = linesEnum.MoveNext()) && linesEnum.Current.Length == 0)
                                {
                                    withNextSeparator.Append(lineSeparator);
                                }
                                if (hasNext)
                                {
                                    withNextSeparator.Append(lineSeparator);
                                    line = linesEnum.Current;
                                    lastFound = IndexRange.FromStartEmpty(0);
                                    continue;
                                }
                                // The input ran out while a value was still open, so the carried
                                // text becomes the row's last value.
                                valueQueue.Enqueue(withNextSeparator.ClearString());
                            }

                            break;
                        }


                        // Searching Next
                        if (found.IsForward)
                        {
                            // A forward separator closes a value: the span from
                            // OverlapOrInterval(found) is added to any carried text and queued.
                            withNextSeparator.Append(line.Substring(lastFound.OverlapOrInterval(found)));
                            valueQueue.Enqueue(withNextSeparator.ClearString());
                            lastFound = found;
                        }
                        else
                        {
                            // A backward hit queues nothing. It widens lastFound, so the next
                            // value starts after the merged span.
                            lastFound = lastFound.EntireRange(found);
                        }
                    }

                    // A separator that ends the line leaves an empty last value after it.
                    if (lastFound.Length > 0 && lastFound.Next == line.Length) { valueQueue.Enqueue(""); }
                    // ToArray copies the queue, so clearing and reusing it for the next row does
                    // not change rows already yielded.
                    yield return valueQueue.ToArray();
                }

            // The pooled queue and builder are returned to their pools after the last row.
            StaticContainer<Queue<string>>.Return(valueQueue);
            StaticStringBuilder.Return(withNextSeparator);
        }


        /// <remarks>行区切りオプションは使用しない。</remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, string valuesSeparator, string valuesCatcher)
        {
            // Passing null selects the "\r\n" default line separator, and quoted values may span
            // several input lines.
            return lines.ToSeparatedValuesCore(valuesSeparator.ToSearchNextMethod(valuesCatcher), null);
        }

        /// <remarks>行区切りオプションは使用しない。</remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, IList<string> valuesSeparators, IList<string> valuesCatchers)
        {
            return lines.ToSeparatedValuesCore(valuesSeparators.ToSearchNextMethod(valuesCatchers), null);
        }

        /// <remarks>行区切りオプションは使用しない。</remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, IList<string> valuesSeparators, params string[] valuesCatcherArgs)
        {
            return lines.ToSeparatedValuesCore(valuesSeparators.ToSearchNextMethod(valuesCatcherArgs), null);
        }

        private static IEnumerable<string[]> ToSeparatedValuesCore(this IEnumerable<string> lines, SearchNext separatorSearcher)
        {
            Checker.ArgumentNotNull(separatorSearcher);
            // Each line is split on its own by SplitCore with None, so values never continue onto
            // the next line.
            return lines.Select(s => s.SplitCore(separatorSearcher, StringSplitAdditionalOptions.None).ToArrayCast<string>());
        }

        /// <remarks>行区切りオプションは使用しない。</remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, IList<string> valuesSeparators)
        {
            Checker.ArgumentNotNull(valuesSeparators);
            // Uses plain separators with no catcher handling, and empty fields are kept.
            return lines.ToSeparatedValuesCore(valuesSeparators.ToSearchNextMethod());
        }

        /// <remarks>行区切りオプションは使用しない。</remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, string valuesSeparator)
        {
            Checker.ArgumentNotNull(valuesSeparator);
            return lines.ToSeparatedValuesCore(valuesSeparator.ToSearchNextMethod());
        }

        /// <remarks>行区切りオプションは使用しない。
        /// <paramref name="matrixFormat"/> の要素数、列数、行数により切り出しを行い、結果を返す。
        /// <paramref name="lines"/> の文字数が要素数に満たなかった場合は、次の行で要素が満たされるまで文字列を補間する。
        /// </remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, MatrixFormat matrixFormat)
        {
            Checker.ArgumentTrue(matrixFormat.IsValid);

            // Keyed by column index, so Values come out in column order when a row is built.
            SortedDictionary<int, string> list = StaticContainer<SortedDictionary<int, string>>.Take();
            list.Clear();
            int lineCount = -1, lineLength = 0;

            foreach (string line in lines)
            {
                // A new row starts: LineLength gives how many input lines make up row lineCount.
                if (lineLength <= 0)
                {
                    lineLength = matrixFormat.LineLength(++lineCount);
                }

                int index = -1;
                // Pieces of later lines are added to the same column with LineSeparator between
                // them. Example: LineLength(0) = 2 with lines "ab" and "cd" gives column 0 = "ab"
                // + separator + "cd".
                foreach (string item in line.Split(matrixFormat))
                {
                    index++;
                    if (index < list.Count)
                    {
                        // 前行で、要素数に満たなかったものに文字列の連結が必要。
                        list[index] = list[index] + matrixFormat.LineSeparator + item;
                    }
                    else
                    {
                        // この行の最初の要素数を取得。
                        list[index] = item;
                    }
                }

                // Once the row's line count is used up, the row is yielded and the columns are
                // cleared for the next row.
                if ((--lineLength) < 1)
                {
                    // この行が文字列補間を必要としないので配列化
                    yield return list.Values.ToArray();

                    // アイテムをクリア
                    list.Clear();
                }
            }

            // Input ended partway through a row, so the partly filled row is still yielded.
            if (lineLength > 0)
            {
                // 文字列補間されて配列化されていないリストを配列化
                yield return list.Values.ToArray();

                // 文字列補間されて配列化されていないリストをクリア
                list.Clear();
            }

            StaticContainer<SortedDictionary<int, string>>.Return(list);
        }

        /// <remarks>行区切りオプションはあるタイプのみ使用する。</remarks>
        public static IEnumerable<string[]> ToSeparatedValues(this IEnumerable<string> lines, XsvFormat xsvFormat)
        {
            // An invalid format turns each line into a one-element array holding the whole line.
            if (!xsvFormat.IsValid) { return lines.Select(item => TypeInference.Array(item)); }
            // Values may span lines only with SupportsMultiLine. Catchable formats use
            // catcher-aware searching per line, and any other format splits on the separators
            // alone.
            var rows = xsvFormat.SupportsMultiLine
                ? lines.ToSeparatedValuesCore(xsvFormat.Separators.ToSearchNextMethod(xsvFormat.Catchers), xsvFormat.LineSeparator)
                : xsvFormat.IsCatchable
                ? lines.ToSeparatedValuesCore(xsvFormat.Separators.ToSearchNextMethod(xsvFormat.Catchers))
                : lines.ToSeparatedValues(xsvFormat.Separators);
            // The writer doubles the catcher inside a value; it reads back single.
            var catcher = xsvFormat.Catcher;
            // A null catcher leaves values as parsed. Otherwise each doubled catcher becomes one,
            // e.g. a""b → a"b with catcher ". The rewrite runs lazily as rows are enumerated.
            return catcher == null ? rows : rows.Select(values => values.Select(value => value.Replace(catcher + catcher, catcher)).ToArray());
        }

        #endregion

        /// <summary>指定したオブジェクトが等しいかどうかを判断します</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            // The new modifier hides object.Equals on this class, and EditorBrowsable Never keeps
            // the member out of editor completion lists. The result is the same as object.Equals.
            return object.Equals(objA, objB);
        }

        /// <summary>指定した Object  インスタンスが、同じ Object インスタンスであるかどうかを判断します。</summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            // The same hiding applies to ReferenceEquals, which simply forwards to
            // object.ReferenceEquals.
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// The Regex extension fills this cache keyed by pattern and options. Entries are never
        /// removed, so it grows with each distinct pair.
        /// </summary>
        private static readonly Dictionary<RegexFactory, Regex> __regex_list;

        /// <summary>
        /// Used only to count bytes per character for GetWidth.
        /// </summary>
        private static readonly Encoding __encoding;

        static StringExtensions()
        {
            __regex_list = new Dictionary<RegexFactory, Regex>();
            try
            {
                // On runtimes without code-page encodings, GetEncoding("SHIFT_JIS") throws, and
                // UTF-8 is used instead. Because GetWidth caps each char at 2 bytes, full-width
                // chars still count 2 there.
                __encoding = Encoding.GetEncoding("SHIFT_JIS");
            }
            catch (Exception)
            {
                __encoding = Encoding.UTF8;
            }
        }
    }
}
