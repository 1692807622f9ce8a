/*
 * Searches text for separators, where a value may open with a catcher string that hides separators
 * until the same catcher closes it. RangeOfFast and LastRangeOfFast walk a range with pointers and
 * try every search text at each position. ToSearchNextMethod wraps them in a SearchNext closure
 * that carries the open catcher between calls. The closure treats a call as continuing inside that
 * catcher only when its start equals the position it recorded. IndexOfLineStart counts '\n'
 * characters to find where a line begins.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan
{
    partial class StringExtensions
    {
        /// <summary>置換する範囲と置換後の文字列の組。</summary>
        private struct R<TRange, TText>
        {
            public R(TRange range, TText text)
            {
                Range = range;
                Text = text;
            }

            public TRange Range { get; }
            public TText Text { get; }
        }

        /// <summary>
        /// <paramref name="range"/> の前から、<paramref name="searchTexts"/> のいずれかが最初に現れる範囲を返す。
        /// 同じ位置で複数が一致するときはリストの先のものを採る。
        /// </summary>
        /// <param name="searchIndex">一致した検索文字のインデックス。見つからない場合は -1。</param>
        private static unsafe IndexRange RangeOfFast(string text, IList<string> searchTexts, IndexRange range, out int searchIndex)
        {
            // Pinning text lets p walk it directly. Each hit's index is recovered as p - pt.
            fixed (char* pt = text)
            {
                // last is one past the end of range, and it is passed as the bound to every
                // comparison.
                char* last = pt + range.Next;
                for (char* p = pt + range.Start; p < last; p++)
                {
                    // Trying the texts in list order at each position means the earliest position
                    // wins, and at a tie the lower index wins. For example, with {",", ",,"} at
                    // ",," the result is "," with index 0.
                    for (int i = 0; i < searchTexts.Count; i++)
                    {
                        fixed (char* ps = searchTexts[i])
                        {
                            if (RangeOfFastEquals(p, ps, last))
                            {
                                searchIndex = i;
                                return new IndexRange((int)(p - pt), searchTexts[i].Length);
                            }
                        }
                    }
                }
            }
            // Reaching here means no text matched at any position in the range.
            searchIndex = -1;
            return IndexRange.Invalid;
        }

        /// <summary>
        /// <paramref name="range"/> の後ろから、<paramref name="searchTexts"/> のいずれかが最後に現れる範囲を返す。
        /// 一致は <paramref name="range"/> の中に収まるものに限る。
        /// </summary>
        private static unsafe IndexRange LastRangeOfFast(string text, IList<string> searchTexts, IndexRange range)
        {
            fixed (char* pt = text)
            {
                char* last = pt + range.Next;
                // The scan runs from the last character down to range.Start, so the first hit has
                // the rightmost starting position.
                for (char* p = last - 1; p >= pt + range.Start; p--)
                {
                    for (int i = 0; i < searchTexts.Count; i++)
                    {
                        fixed (char* ps = searchTexts[i])
                        {
                            if (RangeOfFastEquals(p, ps, last))
                            {
                                return new IndexRange((int)(p - pt), searchTexts[i].Length);
                            }
                        }
                    }
                }
            }
            return IndexRange.Invalid;
        }

        /// <summary>囲い文字を考慮して区切り文字を検索する方法を作成する。</summary>
        private static SearchNext ToSearchNextMethod(this string valuesSeparator, string valuesCatcher)
        {
            // A single separator and catcher are wrapped in one-element arrays. A null catcher
            // becomes a null list, which the list overload then judges.
            Checker.NotNull(valuesSeparator, 2);
            return TypeInference.Array(valuesSeparator).ToSearchNextMethod(valuesCatcher == null ? null : TypeInference.Array(valuesCatcher));
        }

        /// <summary>
        /// 囲い文字を考慮して区切り文字のいずれかを検索する方法を作成する。
        /// 値の先頭の囲い文字は後方の範囲として返し、対になる囲い文字はその後の区切り文字と合わせた前方の範囲として返す。
        /// 囲いが行末までに閉じないときは長さ 0 の終了範囲を返し、次の行の先頭から囲いの中として検索を続ける。
        /// </summary>
        private static SearchNext ToSearchNextMethod(this IList<string> valuesSeparators, IList<string> valuesCatchers)
        {
            // When the catchers cannot be searched, the plain separator search is used and the
            // closure below is not built.
            if (!Searchable(valuesCatchers)) { return valuesSeparators.ToSearchNextMethod(); }
            Checker.ArgumentTrue(Searchable(valuesSeparators), 2);
            // The open catcher and where the next search must start to still be inside it.
            string openCatcher = null;
            // insideStart stays -1 until a catcher opens.
            int insideStart = -1;
            return (searching, start) =>
            {
                int searchIndex;
                // The call continues inside a value only when it starts exactly where the opening
                // call recorded. Any other start reaches the reset below.
                if (openCatcher != null && start == insideStart)
                {
                    var catcher = openCatcher;
                    for (int close = searching.IndexOf(catcher, start, StringComparison.Ordinal); close >= 0; close = searching.IndexOf(catcher, close + 1, StringComparison.Ordinal))
                    {
                        int after = close + catcher.Length;
                        // A catcher at the very end of the line closes the value. For example,
                        // with text "ab" (the two letters between double quotes), catcher " and
                        // start 1, close is 3 and after is 4, the text length, so the result is
                        // IndexRange(4, 1).
                        if (after == searching.Length)
                        {
                            openCatcher = null;
                            return new IndexRange(searching.Length, catcher.Length);
                        }
                        // A doubled catcher is one catcher inside the value, not its end.
                        if (string.CompareOrdinal(searching, after, catcher, 0, catcher.Length) == 0) { close = after; continue; }
                        // A catcher counts as closing only when a separator begins right after it.
                        // Otherwise the loop looks for the next catcher from close + 1. For
                        // example, in "a"b, the quote at 2 is followed by b, so it is kept as
                        // text.
                        var separator = RangeOfFast(searching, valuesSeparators, IndexRange.FromStartNext(after, searching.Length), out searchIndex);
                        if (separator.IsValid && separator.Start == after)
                        {
                            openCatcher = null;
                            // The closing catcher and its separator come back as one range. For
                            // example, "a",b from start 1 gives FromStartNext(2, 4).
                            return IndexRange.FromStartNext(close, separator.Next);
                        }
                    }
                    // No closing catcher was found on this line. openCatcher is kept, and
                    // insideStart becomes 0, so the next line searched from its start continues
                    // inside the value.
                    insideStart = 0;
                    return new IndexRange(searching.Length, 0);
                }
                // Any call that is not a continuation drops the catcher state.
                openCatcher = null;
                // A catcher is only recognised at exactly start, that is, as a value's first
                // character. A start at or past the end skips the check.
                if (start < searching.Length)
                {
                    var catcherRange = RangeOfFast(searching, valuesCatchers, IndexRange.FromStartNext(start, searching.Length), out searchIndex);
                    if (catcherRange.IsValid && catcherRange.Start == start)
                    {
                        // The catcher that opened is stored, so only that same string can close
                        // the value.
                        openCatcher = valuesCatchers[searchIndex];
                        insideStart = catcherRange.Next;
                        return catcherRange.Backward;
                    }
                }
                // Without an opening catcher, the first separator from start is returned, and a
                // catcher later in the value is plain text.
                return RangeOfFast(searching, valuesSeparators, IndexRange.FromStartNext(start, searching.Length), out searchIndex);
            };
        }

        /// <summary><paramref name="lineIndex"/> 行目の最初の文字のインデックスを返す。その行がない場合は -1。</summary>
        public static int IndexOfLineStart(this string text, int lineIndex)
        {
            Checker.NotNull(text);
            if (lineIndex < 0) { return -1; }
            int index = 0;
            // Each pass skips past one '\n'. For "a\nb\n", lineIndex 2 gives 4, the text length,
            // while lineIndex 3 gives -1. lineIndex 0 gives 0 even for empty text.
            for (int line = 0; line < lineIndex; line++)
            {
                index = text.IndexOf('\n', index);
                if (index < 0) { return -1; }
                index++;
            }
            return index;
        }
    }
}
