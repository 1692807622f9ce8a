using System;
using System.Linq;

namespace PelsaVan
{
    partial class StringExtensions
    {
        #region "Method"

        /// <summary><paramref name="text"/> のカーソル位置を示す改行文字 ('\n') の数を取得する。</summary>
        /// <param name="text">カーソルを含むテキスト。</param>
        /// <returns>
        /// カーソル位置 <see cref="string.Length"/> が示す行数。
        /// </returns>
        public static int CountLine(this string text)
        {
            // The line count is the number of '\n' chars plus 1, so "" gives 1 and "a\n" gives 2.
            int lineIndex = text.LineIndex(text.Length);
            return lineIndex + 1;
        }

        /// <summary><paramref name="text"/> の <paramref name="index"/> が見る改行文字 ('\n') の数を取得する。</summary>
        /// <param name="text">カーソルを含むテキスト。</param>
        /// <param name="index">カーソル位置。</param>
        /// <returns>
        /// <paramref name="index"/> が示す位置が示す位置までの位置を検査し、 '\n' にチェックが当たった回数。
        /// </returns>
        public static unsafe int LineIndex(this string text, int index)
        {
            Checker.NotNull(text);

            // A negative index gives -1; an index past the end is treated as the text length.
            if (index < 0) { return -1; }

            if (text.Length == 0) { return 0; }

            int result = 0;

            fixed (char* pt = text)
            {
                // Only chars before index are counted, so a '\n' at index itself is not counted.
                for (char* p = pt + Math.Min(text.Length, index), pt2 = pt; pt2 != p; pt2++)
                {
                    if (*pt2 == '\n') { result++; }
                }
            }

            return result;
        }

        /// <summary>指定行番号文字の開始と終了のインデックスを取得する。</summary>
        /// <param name="text">行のインデックス</param>
        /// <param name="lineIndex">行のインデックス。</param>
        /// <returns><paramref name="lineIndex"/> 行の文字の開始と終了のインデックス範囲。取得できない場合は <see cref="IndexRange.Invalid"/>。</returns>
        public static IndexRange RangeOfLine(this string text, int lineIndex)
        {
            int start = text.IndexOfLineStart(lineIndex);
            if (start < 0) { return IndexRange.Invalid; }

            // The search starts at start, so a line that begins with '\n' is cut at its
            // own first char.
            int end = text.IndexOf('\n', start);
            if (end < 0) { end = text.Length; }
            // End is inclusive: it is moved back from the '\n' and past any '\r' chars. An empty
            // line gives end = start - 1.
            end--;
            for (; end >= 0 && text[end] == '\r'; end--) { }

            return IndexRange.FromStartEnd(start, end);
        }

        #endregion
    }
}
