/*
 * Measures a string's display width from per-character byte counts in the class's shared encoding.
 * It also replaces every listed character with one replacement character by editing a pooled
 * StringBuilder from StaticStringBuilder and returning it to the pool.
 */
using PelsaVan.Text;
using System;
using System.Linq;
using System.Text;

namespace PelsaVan
{
    partial class StringExtensions
    {
        #region "Method"

        /// <summary>文字列の合調バイトを算出する。</summary>
        /// <param name="text">バイト数を算出する文字列。</param>
        /// <returns><paramref name="text"/> の合調バイト数。</returns>
        public static int GetWidth(this string text)
        {
            // Each char is encoded alone and its byte count is capped at 2, so "aあ" gives 1 + 2 =
            // 3 in Shift_JIS and also in the UTF-8 fallback, where あ's 3 bytes are capped to 2.
            return text.Select(c => __encoding.GetByteCount(c.ToString()).LimitMax(2)).Sum();
        }

        /// <summary>指定の文字列から指定文字を置き換えた文字列を返す。</summary>
        /// <param name="text">置き換える対象となる文字列。</param>
        /// <param name="replaceChars">置き換える文字。</param>
        /// <param name="after">置き換えた後に挿入する文字。</param>
        /// <returns>置き換えた後の文字列。</returns>
        public static string Replace(this string text, System.Collections.Generic.IEnumerable<char> replaceChars, char after = ' ')
        {
            Checker.NotNull(text);
            if (replaceChars == null) { return text; }

            System.Text.StringBuilder sb = StaticStringBuilder.ToBuilder(text);
            foreach (var item in replaceChars)
            {
                sb.Replace(item, after);
            }
            return StaticStringBuilder.ReturnString(sb);
        }

        #endregion
    }
}
