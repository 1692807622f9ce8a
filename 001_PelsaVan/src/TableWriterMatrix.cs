/*
 * Lays out table cells side by side, where each cell may span several text lines. Each
 * Write(string) is one cell: its text is split on line separators and trimmed, then cut or padded
 * to the current row's line count according to the vertical alignment. Each line is padded to the
 * column width and appended to a per-line buffer. WriteLine sends the buffered lines to the
 * underlying writer and moves on to the next row. Close flushes the last row and resets the row
 * counter. Write(char) goes through the same cell path, so a single character forms a cell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace PelsaVan {
    using Text;

    /// <summary>行列式書式表データライターの既定の実装。</summary>
    [Serializable]
    internal sealed partial class TableWriterMatrix: TableWriter {
        private readonly MatrixFormat _format;
        private int _writing_column_index;
        private int _writing_row_index;

        /// <summary>
        /// Keyed by the 1-based line position within the current row; SortedList keeps the lines in
        /// output order, and the buffer is emptied after each row.
        /// </summary>
        readonly SortedList<int, string> _writing_lines;

        /// <summary>行列式書式表データライターの新しいインスタンスを初期化する。</summary>
        /// <param name="baseWriter">文字列の書き込み先のストリームを持つライター。</param>
        /// <param name="format">行列式書式形式。</param>
        public TableWriterMatrix(TextWriter baseWriter, MatrixFormat format): base(baseWriter) {
            _writing_lines = new SortedList<int, string>();

            Checker.ArgumentTrue(!(baseWriter is TableWriter), 1);
            Checker.ArgumentTrue(format.IsValid, 1);

            _format = format;
        }

        /// <summary>行列式書式形式の値を取得する。</summary>
        public MatrixFormat Format {
            get { return _format; }
        }

        /// <summary>表書式の値を取得する。</summary>
        /// <returns>書式の値。</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:引数を検証します", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1061:構文を検証します")]
        public sealed override object GetFormat() {
            return Format;
        }

        /// <summary>現在のテキスト ストリームに文字を書き込む。</summary>
        /// <param name="value">ストリームに書き込む文字。</param>
        public sealed override void Write(char value) {
            Write(value.ToString());
        }

        /// <summary>現在のテキスト ストリームに文字列を書き込む。</summary>
        /// <param name="text">ストリームに書き込む文字列。</param>
        [SuppressMessage("Microsoft.Design", "CA1062:引数を検証します", MessageId = "2")]
        [SuppressMessage("Microsoft.Design", "CA1061:構文を検証します")]
        public sealed override void Write(string text) {
            if(text == null) return;

            // Any buffered line means an earlier cell already exists in this row, so the separator
            // is placed before each line of this cell.
            bool has_column = _writing_lines.Any();

            // The column index advances on every call, so successive writes fill successive
            // columns and each gets its own column width.
            int string_len = _format.StringLength(_writing_column_index++);

            int line_len = _format.LineLength(_writing_row_index);

            IEnumerable<string> lines = text.Split(Chars.LineSeparators).Select(value => value.Trim()).ToArray();

            int add_lines = line_len - lines.Count();

            if(add_lines < 0) {
                if(_format.Alignment.Vertical() == TextAlignment.Top) {
                    lines = lines.Take(line_len);
                } else if(_format.Alignment.Vertical() == TextAlignment.Bottom) {
                    lines = lines.Skip(-add_lines);
                } else {
                    lines = lines.Skip(-add_lines / 2).Take(line_len);
                }
            } else if(add_lines > 0) {
                string blank = ' '.Repeat(string_len);

                if(_format.Alignment.Vertical() == TextAlignment.Top) {
                    lines = lines.Concat(blank.Cache().Repeat(add_lines));
                } else if(_format.Alignment.Vertical() == TextAlignment.Bottom) {
                    lines = blank.Cache().Repeat(add_lines).Concat(lines);
                } else {
                    // Padding is split with the extra blank at the bottom, so 3 missing lines give
                    // 1 blank above and 2 below.
                    int add_head = add_lines / 2;
                    int add_tail = add_lines - add_head;

                    lines = blank.Cache().Repeat(add_head).Concat(lines).Concat(blank.Cache().Repeat(add_tail));
                }
            }

            int line_index = 0;
            foreach(string line in lines) {
                line_index++;

                _writing_lines[line_index] =
                    (_writing_lines.ContainsKey(line_index) ? _writing_lines[line_index] : "")
                    + (has_column ? _format.Separator : "")
                    + OperationInfoConverter.ToString(line, string_len, _format.Alignment, "*");
            }
        }

        /// <summary>現在のテキスト ストリームに行終端記号を書き込む。</summary>
        public sealed override void WriteLine() {
            // A row with no cells still ends with one line terminator, so an empty row appears as
            // a blank line.
            if(_writing_lines.Any()) {
                foreach(var line in _writing_lines.Values) {
                    base.Write(line);
                    base.WriteLine();
                }

                _writing_lines.Clear();
            } else {
                base.WriteLine();
            }

            _writing_row_index++;
            _writing_column_index = 0;
        }

        /// <summary>現在の書き込み対象を閉じて、開いているすべてのリソースを Dispose する。</summary>
        public sealed override void Close() {
            // Flushes any pending row before closing, so the cells of an unfinished row still
            // reach the underlying writer.
            WriteLine();

            _writing_row_index = 0;

            base.Close();
        }
    }

}
