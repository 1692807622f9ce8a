using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PelsaVan.Text;

namespace PelsaVan
{
    partial class StringExtensions
    {
        #region "Method"


        /// <summary>Regex オブジェクトを取得する。</summary>
        /// <param name="pattern">比較パターン式。</param>
        /// <param name="options">比較オプション。</param>
        /// <returns>比較パターン式と比較オプションから作られる Regex オブジェクト。</returns>
        /// <remarks>
        /// この方法で作成される Regex オブジェクトは最大速度に設定されている。
        /// </remarks>
        public static Regex Regex(this string pattern, RegexOptions options = RegexOptions.Compiled)
        {
            Checker.ArgumentNotNull(pattern);
            // Compiled is always added, so the same pattern with or without Compiled maps to one
            // cache entry.
            var key = new RegexFactory(pattern, options | RegexOptions.Compiled);
            // ContainsKey followed by the index lookup is two lookups, and a missing key is filled
            // in with no locking.
            if (__regex_list.ContainsKey(key))
            {
                return __regex_list[key];
            }
            else
            {
                var regex = key.MakeRegex();
                __regex_list[key] = regex;
                return regex;
            }
        }

        /// <summary>指定した文字で置換された新しい <see cref="string"/> を方法する。ただし、タグは置換しない。</summary>
        /// <param name="text">文字を置換する文字列。</param>
        /// <param name="pattern">置き換える文字列。</param>
        /// <param name="options">Regex オプション。</param>
        /// <returns>指定した文字列で置き換えた新しい <see cref="string"/> を返す。</returns>
        public static string ReplaceByRegexWithoutTags(this string text, string pattern, string replacement, RegexOptions options = RegexOptions.None)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            return rx.Replace(text, replacement);
        }


        /// <summary>一致した文字列の一部またはすべてを指定する方法で置き換える。</summary>
        /// <param name="text">置き換える文字列。</param>
        /// <param name="pattern">置き換える文字列パターン。</param>
        /// <param name="evaluator">置き換える方法。</param>
        /// <param name="options">使用するオプション。</param>
        /// <returns>指定した文字で置き換えた新しい <see cref="string"/> を返す。</returns>
        public static string ReplaceByRegex(this string text, string pattern, MatchEvaluator evaluator, RegexOptions options = RegexOptions.None)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            return rx.Replace(text, evaluator);
        }

        /// <summary>一致した先頭から指定回数のみ、文字列の一部またはすべてを指定する方法で置き換える。</summary>
        /// <param name="text">置き換える文字列。</param>
        /// <param name="pattern">置き換える文字列パターン。</param>
        /// <param name="evaluator">置き換える方法。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="count">置き換える回数。</param>
        /// <returns>指定した文字で置き換えた新しい <see cref="string"/> を返す。</returns>
        public static string ReplaceByRegex(this string text, string pattern, MatchEvaluator evaluator, RegexOptions options, int count)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            var s = rx.Replace(text, evaluator, count); return s;
        }

        /// <summary>一致した指定の位置から始まる指定回数のみ、文字列の一部またはすべてを指定する方法で置き換える。</summary>
        /// <param name="text">置き換える文字列。</param>
        /// <param name="pattern">置き換える文字列パターン。</param>
        /// <param name="evaluator">置き換える方法。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="count">置き換える回数。</param>
        /// <param name="startAt">検索開始する文字列の位置。</param>
        /// <returns>指定した文字で置き換えた新しい <see cref="string"/> を返す。</returns>
        public static string ReplaceByRegex(this string text, string pattern, MatchEvaluator evaluator, RegexOptions options, int count, int startAt)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            var s = rx.Replace(text, evaluator, count, startAt); return s;
        }

        /// <summary>文字列を配列に分解する。</summary>
        /// <param name="text">分解される文字列。</param>
        /// <param name="pattern">区切り文字の式。</param>
        /// <param name="options">使用するオプション。</param>
        /// <returns>分解された文字列。</returns>
        public static string[] SplitByRegex(this string text, string pattern, RegexOptions options = RegexOptions.None)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            var split = rx.Split(text); return split;
        }

        /// <summary>正規表現パターンにより文字列を指定したパターン回数数だけ文字列を分割する。</summary>
        /// <param name="text">分解される文字列。</param>
        /// <param name="pattern">区切り文字の式。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="count">配列要素数。</param>
        /// <returns>文字パターンの分だけ分解した文字列。</returns>
        public static string[] SplitByRegex(this string text, string pattern, RegexOptions options, int count)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            var split = rx.Split(text, count); return split;
        }

        /// <summary>指定した文字数、開始した位置から正規表現パターンにより文字列を指定したパターン回数数だけ文字列を分割する。</summary>
        /// <param name="text">分解される文字列。</param>
        /// <param name="pattern">区切り文字の式。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="count">配列要素数。</param>
        /// <param name="startAt">開始するテキスト内の文字位置。</param>
        /// <returns>文字パターンの分だけ分解した文字列。</returns>
        public static string[] SplitByRegex(this string text, string pattern, RegexOptions options, int count, int startAt)
        {
            Checker.NotNull(text);
            var rx = Regex(pattern, options);
            var split = rx.Split(text, count, startAt); return split;
        }

        /// <summary>正規表現により改行を分割する。</summary>
        /// <param name="text">分割する文字列。文字の種類が \n や \r のみと認識しているため、独自の文字使用タイプを指定する場合は
        /// 別の方法を使用し </param>
        public static string[] SplitToLines(this string text)
        {
            // "\r*\n" is used so that "\n" and "\r\n" line endings both split, and stray '\r'
            // chars before a '\n' are removed too. A lone '\r' does not split.
            return SplitByRegex(text, @"\r*\n");
        }

        /// <summary>比較パターン式に一致するかを調べる。</summary>
        /// <param name="text">比較対象の完全な文字列を含む文字列。</param>
        /// <param name="pattern">部分一致を調べる文字列。</param>
        /// <param name="options">使用するオプション。</param>
        /// <returns>パターン式にマッチする場合は true。</returns>
        public static bool ContainsMatch(this string text, string pattern, RegexOptions options = RegexOptions.None)
        {
            var rx = Regex(pattern, options);
            var match = rx.IsMatch(text);
            return match;
        }

        /// <summary>比較パターン式に一致し、指定された開始位置で始まるかどうかを示す値を取得する。</summary>
        /// <param name="text">比較対象の完全な文字列を含む文字列。</param>
        /// <param name="pattern">部分一致を調べる文字列。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="startAt">検索を開始する位置。</param>
        /// <returns>パターン式にマッチする場合は true。</returns>
        public static bool ContainsMatch(this string text, string pattern, RegexOptions options, int startAt)
        {
            var rx = Regex(pattern, options);
            var match = rx.IsMatch(text, startAt);
            return match;
        }

        /// <summary>比較パターン式に一致するかを調べ、その結果を返す。</summary>
        /// <param name="text">比較対象の完全な文字列を含む文字列。</param>
        /// <param name="pattern">検索パターン。</param>
        /// <param name="options">使用するオプション。</param>
        /// <returns>パターン式にマッチした文字の情報。</returns>
        public static Match MatchOf(this string text, string pattern, RegexOptions options = RegexOptions.None)
        {
            var rx = Regex(pattern, options);
            var match = rx.Match(text);
            return match;
        }

        /// <summary>比較パターン式に一致するかを調べ、その結果を返す。</summary>
        /// <param name="text">比較対象の完全な文字列を含む文字列。</param>
        /// <param name="pattern">検索パターン。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="startAt">検索を開始する位置。</param>
        /// <returns>パターン式にマッチした文字の情報。</returns>
        public static Match MatchOf(this string text, string pattern, RegexOptions options, int startAt)
        {
            var rx = Regex(pattern, options);
            var match = rx.Match(text, startAt);
            return match;
        }

        /// <summary>比較パターン式に一致するかを調べ、その結果を返す。</summary>
        /// <param name="text">比較対象の完全な文字列を含む文字列。</param>
        /// <param name="pattern">検索パターン。</param>
        /// <param name="options">使用するオプション。</param>
        /// <param name="range">検索する文字の範囲。</param>
        /// <returns>パターン式にマッチした文字の情報。</returns>
        public static Match MatchOf(this string text, string pattern, RegexOptions options, IndexRange range)
        {
            var rx = Regex(pattern, options);
            // This matches only inside range, so anchors and lookarounds treat range.Start as the
            // start of the input.
            var match = rx.Match(text, range.Start, range.Length);
            return match;
        }

        /// <summary>一致するかを調べ、一致するかどうかを返す。</summary>
        /// <param name="text">比較対象の完全な文字列を含む文字列。</param>
        /// <param name="pattern">検索パターン。</param>
        /// <param name="options">使用するオプション。</param>
        /// <returns>パターンにマッチする場合は true。</returns>
        public static bool JustMatchTo(this string text, string pattern, RegexOptions options = RegexOptions.None)
        {
            Checker.NotNull(text);
            var m = text.MatchOf(pattern, options);
            // Success alone is not enough. The match must also be as long as the text, which for a
            // first match means it covers the whole text from index 0.
            return m.Success && m.Length == text.Length;
        }

        /// <summary>文字列を、ある区切り文字列で繋ぎ合わせる。</summary>
        /// <param name="texts">要素となる文字列。</param>
        /// <returns>文字列に連結する文字列。</returns>
        public static string ToSingleString(this IEnumerable<string> texts)
        {
            // Where() filters the items first, so excluded entries add nothing.
            return String.Join("", texts.Where());
        }

        /// <summary>文字列を、ある区切り文字列で繋ぎ合わせる。</summary>
        /// <param name="texts">要素となる文字列。</param>
        /// <param name="separator">要素間に挿入する文字列</param>
        /// <returns>要素文字列を区切り文字列で連結する文字列。</returns>
        public static string ToSingleString(this IEnumerable<string> texts, string separator)
        {
            return String.Join(separator, texts.Where());
        }

        /// <summary>改行区切りの文字列列から、改行文字を間に入れて結合する。</summary>
        /// <param name="lines">改行区切りの文字列列。</param>
        /// <returns>改行文字を間に入れて結合された文字列。</returns>
        public static string ToSingleStringLines(this IEnumerable<string> lines)
        {
            return String.Join("\r\n", lines.Where());
        }

        /// <summary>指定した回数だけ、連続する空白またはタグ文字を返す。</summary>
        /// <param name="character">空白またはタグ文字。</param>
        /// <param name="length">連続する数。</param>
        /// <returns><paramref name="character"/> の繰り返し文字列。</returns>
        public static string Repeat(this char character, int length)
        {
            // A negative length gives "" instead of throwing.
            return new string(character, length.LimitMin(0));
        }

        /// <summary><see cref="IndexRange"/> で示される値を文字列に変換する。</summary>
        /// <param name="text">対象とする文字列。</param>
        /// <param name="range">文字列に指定されている <see cref="IndexRange"/>。</param>
        /// <returns><paramref name="range"/> に沿う <paramref name="text"/> の文字列。</returns>
        public static string Substring(this string text, IndexRange range)
        {
            // An invalid range gives "". A length that runs past the end is cut to the end of the
            // text.
            if (!range.IsValid) { return ""; }
            return text.Substring(range.Start, Math.Min(range.Length, text.Length - range.Start));
        }

        #endregion
    }
}
