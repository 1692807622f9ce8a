/*
 * Builds TextWriter and TableWriter instances from a set of TextWriterOptions flags. Writer and
 * TableWriter run the same pipeline. WriterJoinedCore gathers every output target the flags select
 * into one joined writer, and WriterTableCore picks a table layout: an explicit XSV format, then
 * an explicit matrix format, then ones derived from the flags. SetFormatLength then fits the value
 * width to a matrix column, and WriterFormaterCore settles integer and real number formats that
 * wrap both writers. ToXsvFormat and ToMatrixFormat turn the four XSV-related flags and an
 * optional separator into formats. The other public members hand out ready-made writers or simple
 * wrappers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;

namespace PelsaVan.IO
{
    /// <summary>  <see cref="TextWriter"/> のインスタンスを生成するメソッドなどを提供するクラスです。 </summary>
    public static class TextWriters
    {
        /// <summary>
        /// Groups the four flags that request formatted number output.
        /// </summary>
        private const TextWriterOptions FormatMask =
            TextWriterOptions.FormatedNumber |
            TextWriterOptions.FormatedNumberHex |
            TextWriterOptions.FormatedNumberExp |
            TextWriterOptions.FormatedNumberMinValueIsNull;
        /// <summary>
        /// Groups the four flags that choose XSV or catcher-style table output.
        /// </summary>
        private const TextWriterOptions XsvMask =
            TextWriterOptions.Xsv |
            TextWriterOptions.XsvSeparatorSpace |
            TextWriterOptions.ValueCatcher |
            TextWriterOptions.ValueMultiLine;

        /// <summary>
        /// Each forwards to Object, and EditorBrowsable Never keeps both out of editor completion
        /// lists for this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] public static bool Equals(Object objA, Object objB) { return Object.Equals(objA, objB); }
        [EditorBrowsable(EditorBrowsableState.Never)] public static bool ReferenceEquals(Object objA, Object objB) { return Object.ReferenceEquals(objA, objB); }

        /// <summary>  コンソールのタイトルへ書き出す <see cref="TextWriter"/> を表すインスタンスです。 </summary>
        public static TextWriter ConsoleTitle { get { return TextWriterConsoleText.Item; } }
        /// <summary>  出力された文字列を例外メッセージとして例外を発生させる <see cref="TextWriter"/> を表すインスタンスです。 </summary>
        public static TextWriter ErrorThrow { get { return TextWriterErrorThrow.Item; } }
        /// <summary>  Debug.Assert を用いて出力された文字列を表示する <see cref="TextWriter"/> を表すインスタンスです。 </summary>
        public static TextWriter ErrorAssert { get { return TextWriterErrorAssert.Item; } }
        /// <summary>
        /// 無効な出力であり何も行わない <see cref="TextWriter"/> を表すインスタンスです。
        /// このインスタンスに対して書き出した値は取り出すことができず、失われます。
        /// </summary>
        public static TextWriter Null { get { return System.IO.TextWriter.Null; } }

        /// <summary>
        /// メッセージボックスの表示を行う
        /// <see cref="TextWriter"/> のインスタンスを取得します。
        /// </summary>
        public static TextWriter MessageBox(IWin32Window owner = null)
        {
            var result = TextWriterMessageBox.Item(owner);
            return result;
        }
        /// <summary> 指定された <see cref="TextWriter"/> の配列を受け取り、それらへ書き増すような <see cref="TextWriter"/> を生成します。 </summary>
        public static TextWriter BaseJointed(params TextWriter[] writers)
        {
            // The array and enumerable overloads both go through TextWriterBaseJointed.FromEnum.
            var result = TextWriterBaseJointed.FromEnum(writers);
            return result;
        }
        /// <summary>
        /// WriterJoinedCore passes its lazily concatenated sequence to this overload, including the
        /// empty sequence when no flag added a writer.
        /// </summary>
        public static TextWriter BaseJointed(IEnumerable<TextWriter> writers)
        {
            var result = TextWriterBaseJointed.FromEnum(writers);
            return result;
        }
        /// <summary> テキストボックスなどの <see cref="Control.Text"/> プロパティをマスターにして書き換える <see cref="TextWriter"/> を生成します。 </summary>
        public static TextWriter ChangeText(Control control)
        {
            return new TextWriterControl(control);
        }
        /// <summary> メニューなどの <see cref="ToolStripItem.Text"/> プロパティをマスターにして書き換える <see cref="TextWriter"/> を生成します。 </summary>
        public static TextWriter ChangeText(ToolStripItem control)
        {
            return new TextWriterStripItem(control);
        }
        /// <summary> バッファを参照できる <see cref="StringWriter"/> のインスタンスを得ます。 </summary>
        public static StringWriter Builder(StringBuilder builder = null)
        {
            // With no builder a new one is made. With one, the writer appends into the caller's
            // builder, so its text can be read there as well as through GetStringBuilder.
            return new StringWriter(builder ?? new StringBuilder());
        }
        /// <summary>
        /// Turns the XSV flags and separator into an XsvFormat, or null for no XSV output. A
        /// non-empty separator first yields a custom format. Its catchers are on when ValueCatcher
        /// or ValueMultiLine is set, and its multi-line mode follows ValueMultiLine. Each
        /// recognised flag combination then returns that custom format if present, otherwise its
        /// preset. For example, Xsv alone with no separator gives XsvFormat.Csv, while Xsv with ';'
        /// gives the custom format.
        /// </summary>
        private static XsvFormat? ToXsvFormat(this TextWriterOptions options, String separator)
        {
            XsvFormat? result = null;
            if ((separator != null) && (separator.Length > 0))
                result = new XsvFormat(
                    separator, separator, separator, 
                    (options & (TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine)) != 0 ? Chars.ValueCatchers : null,
                    (options & TextWriterOptions.ValueMultiLine) != 0, "\r\n"); switch (options & (
                TextWriterOptions.Xsv |
                TextWriterOptions.XsvSeparatorSpace |
                TextWriterOptions.ValueCatcher |
                TextWriterOptions.ValueMultiLine)
                ) {
                case TextWriterOptions.Xsv: return result ?? XsvFormat.Csv;
                case TextWriterOptions.Xsv | TextWriterOptions.ValueCatcher: return result ?? XsvFormat.CsvExtended;
                case TextWriterOptions.Xsv | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine:
                case TextWriterOptions.Xsv | TextWriterOptions.ValueMultiLine: return result ?? XsvFormat.CsvMultiLine;
                case TextWriterOptions.Tsv: return result ?? XsvFormat.Tsv;
                // This case and the two after it combine Xsv with XsvSeparatorSpace into
                // tab-separated formats built here. The values are single-line when ValueMultiLine
                // is absent and multi-line when it is present.
                case TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher: return result ?? new XsvFormat("TSV File (Tab Separated Value)", "txt", "\t",
                                                                                                                                               Chars.ValueCatchers, false, "\r\n");
                case TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine:
                case TextWriterOptions.Xsv | TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueMultiLine: return result ?? new XsvFormat("TSV File (Multi Line Supported)", "txt", "\t",
                                                                                                                                               Chars.ValueCatchers, true, "\r\n");
                case TextWriterOptions.XsvSeparatorSpace: return result ?? XsvFormat.Ssv;
                case TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher: return result ?? XsvFormat.SsvExtended;
                case TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine:
                case TextWriterOptions.XsvSeparatorSpace | TextWriterOptions.ValueMultiLine: return result ?? XsvFormat.SsvMultiLine;
                // With only catcher flags and neither Xsv flag, null is returned even when a
                // separator was given, so WriterTableCore goes on to the matrix format.
                case TextWriterOptions.ValueCatcher:
                case TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine: return null;
                // Covers no XSV flags at all and any combination not matched above. The result is
                // the custom format when a separator was given (for example, options 0 with '|'),
                // otherwise null.
                default: return result;
            }
        }
        /// <summary>
        /// Only the catcher-style combinations produce a matrix format: ValueCatcher, optionally
        /// with ValueMultiLine, and neither Xsv flag. Every other combination returns
        /// default(MatrixFormat), which WriterTableCore tests with IsValid.
        /// </summary>
        private static MatrixFormat ToMatrixFormat(this TextWriterOptions options, Int32 valueLength, TextAlignment? alignment, String separator)
        {
            switch (options & (
                TextWriterOptions.Xsv |
                TextWriterOptions.XsvSeparatorSpace |
                TextWriterOptions.ValueCatcher |
                TextWriterOptions.ValueMultiLine)
                ) {
                case TextWriterOptions.ValueCatcher:
                case TextWriterOptions.ValueCatcher | TextWriterOptions.ValueMultiLine: {
                        // The multi-line cumulus sequence is built from the caller's valueLength
                        // before the default of 10 is applied below. With the default of -1,
                        // LimitMin receives 1 and 2.
                        IEnumerable<Int32> cumulus = null; if ((options & TextWriterOptions.ValueMultiLine) != 0) {
                            var num = TypeInference.Cache(TypeInference.LimitMin(-valueLength, 2));
                            cumulus = num.Repeat(1);
                        }
                        // A non-positive width becomes a field width of 10, so the default of -1
                        // gives 10.
                        if (valueLength <= 0)
                            valueLength = 10;
                        Int32 fw = valueLength;
                        var c = cumulus;
                        // A missing alignment defaults to MiddleLeft and a missing separator to an
                        // empty string. Lines end with CRLF.
                        TextAlignment s = alignment ?? TextAlignment.MiddleLeft;
                        var result = new MatrixFormat(fw, c, s, (separator ?? ""), "\r\n");
                        return result;
                    } default:
                    return default(MatrixFormat);
            }
        }
        /// <summary>
        /// Collects one writer per selected target flag and joins them through BaseJointed. The
        /// order is fixed: console, console title, imitation console window, file, message box,
        /// exception throw, assert, then caller-supplied writers. With no target flags, the joined
        /// writer wraps an empty sequence.
        /// </summary>
        private static TextWriter WriterJoinedCore(TextWriterOptions options, FileInfo outputFile, Encoding encoding, IWin32Window owner, TextWriter[] baseWriter)
        {
            var Core = Enumerable.Empty<TextWriter>(); if ((options & TextWriterOptions.Console) != 0)
                Core = Core.ConcatItem(Consoles.Original.Out);
            if ((options & TextWriterOptions.ConsoleTitle) != 0)
                Core = Core.ConcatItem(TextWriters.ConsoleTitle);
            if ((options & TextWriterOptions.ConsoleImitation) != 0)
                Core = Core.ConcatItem(WindowForms.ConsoleImitation(null, "\u3000>", null, owner, null, null).Out);
            // Without outputFile, the file comes from Files.Any().GetFile with the title 'Select
            // Text Writing File'. It is opened with SaveDefault and given a writer that uses
            // encoding.
            if ((options & TextWriterOptions.File) != 0)
                Core = Core.ConcatItem<TextWriter>((outputFile ?? Files.Any().GetFile(FileOpenOptions.SaveDefault, null, "Select Text Writing File")).ToStream(FileOpenOptions.SaveDefault).GetTextWriter(encoding));
            if ((options & TextWriterOptions.MessageBox) != 0)
                Core = Core.ConcatItem(MessageBox(owner));
            if ((options & TextWriterOptions.ExceptionThrow) != 0)
                Core = Core.ConcatItem(TextWriters.ErrorThrow);
            if ((options & TextWriterOptions.ExceptionAssert) != 0)
                Core = Core.ConcatItem(TextWriters.ErrorAssert);
            // Extra writers join only when JoinedOther is set; otherwise baseWriter is ignored.
            if ((options & TextWriterOptions.JoinedOther) != 0 && baseWriter != null)
                Core = Core.Concat(baseWriter.Where());
            var result = BaseJointed(Core);
            return result;
        }
        /// <summary>
        /// Picks the table writer in this order: a valid explicit xsvFormat, a valid explicit
        /// matrixFormat, an XSV format derived from the flags, then a matrix format derived from
        /// them. Null means plain text output. A non-null but invalid xsvFormat is passed over. For
        /// example, options Xsv with no formats given reaches the third branch and gets
        /// XsvFormat.Csv.
        /// </summary>
        private static TableWriter WriterTableCore(TextWriter core, TextWriterOptions options, Int32 valueLength, TextAlignment? alignment, String separator, MatrixFormat matrixFormat, XsvFormat? xsvFormat)
        {
            if ((xsvFormat != null) && xsvFormat.Value.IsValid) {
                return TableWriters.Xsv(core, xsvFormat.Value, false);
            } else if (matrixFormat.IsValid) {
                return TableWriters.Matrix(core, matrixFormat, false);
            } else if ((xsvFormat = options.ToXsvFormat(separator)) != null) {
                return TableWriters.Xsv(core, xsvFormat.Value, false);
            } else if ((matrixFormat = options.ToMatrixFormat(valueLength, alignment, separator)).IsValid) {
                return TableWriters.Matrix(core, matrixFormat, false);
            } else {
                return null;
            }
        }
        /// <summary>
        /// Settles the integer and real formats in place and returns whether either is set, which
        /// tells the caller to wrap its writers. Nothing changes unless a format flag is set or a
        /// format was passed in.
        /// </summary>
        private static Boolean WriterFormaterCore(ref NumberFormat intFormat, ref NumberFormat realFormat, TextWriterOptions options, Int32 valueLength, TextAlignment? alignment)
        {
            if ((options & (
                TextWriterOptions.FormatedNumber |
                TextWriterOptions.FormatedNumberHex |
                TextWriterOptions.FormatedNumberExp |
                TextWriterOptions.FormatedNumberMinValueIsNull | 0)) != 0 ||
                intFormat != null || realFormat != null) {
                // The integer format is the given one if present. Otherwise, without the hex flag
                // it is the given real format, and with the hex flag it is DefaultLong. DefaultInt
                // is used when the result is still null, so a lone realFormat is also used for
                // integers.
                var IF = intFormat ??
                    ((options & TextWriterOptions.FormatedNumberHex) == 0
                    ? realFormat
                    : NumberFormats.DefaultLong) ??
                    NumberFormats.DefaultInt;
                // The real format is the given one if present. Otherwise, without the exponent
                // flag it is the given integer format or DefaultFloat, and with the exponent flag
                // it is DefaultDouble. This reads the intFormat parameter, not IF.
                var RF = realFormat ??
                    ((options & TextWriterOptions.FormatedNumberExp) == 0
                    ? (intFormat ?? NumberFormats.DefaultFloat)
                    : NumberFormats.DefaultDouble);
                // Width and alignment are applied through ToEditableCopy results, which then
                // replace IF and RF.
                if ((valueLength > 0) || alignment != null) {
                    var iE = NumberFormatOptions.ToEditableCopy(IF);
                    var rE = NumberFormatOptions.ToEditableCopy(RF);
                    if (valueLength > 0) {
                        iE.SetLength(valueLength);
                        rE.SetLength(valueLength);
                        // The digit counts leave room within the width. For example, valueLength
                        // 12 passes 12 - 3 = 9 digits for both formats. With the exponent flag
                        // only the real format changes: it gets exponential style and 12 - 8 = 4
                        // digits.
                        if ((options & TextWriterOptions.FormatedNumberExp) != 0) {
                            rE.SetStyle(RF.Style | ExtendedNumberStyles.ExponentialNotation);
                            NumberFormatOptions.SetDigits(rE.EditableFormat, TypeInference.LimitMin(valueLength - 8, 0));
                        } else {
                            NumberFormatOptions.SetDigits(iE.EditableFormat, TypeInference.LimitMin(valueLength - 3, 0));
                            NumberFormatOptions.SetDigits(rE.EditableFormat, TypeInference.LimitMin(valueLength - 3, 0));
                        }
                    }
                    if (alignment != null) {
                        iE.SetStyle(IF.Style.Alignment(alignment.Value));
                        // The real style is rebuilt from RF.Style here. ExponentialNotation is
                        // therefore added again under the same condition as above, so the aligned
                        // style keeps it.
                        rE.SetStyle(((valueLength > 0) && (options & TextWriterOptions.FormatedNumberExp) != 0
                            ? RF.Style | ExtendedNumberStyles.ExponentialNotation
                            : RF.Style).Alignment(alignment.Value));
                    }
                    IF = iE;
                    RF = rE;
                }
                intFormat = IF;
                realFormat = RF;
            }
            bool resize = intFormat != null || realFormat != null;
            return resize;
        }
        /// <summary>
        /// Fits length to a matrix table. When the table uses a MatrixFormat, a negative length or
        /// one above the format's maximum becomes that maximum. For example, a maximum of 10 turns
        /// -1 or 20 into 10 and leaves 6 alone. XSV tables and a null writer leave length
        /// unchanged.
        /// </summary>
        private static void SetFormatLength(ref Int32 length, TableWriter writer)
        {
            if (writer != null) {
                var format = writer.GetFormat();
                if (format is MatrixFormat) {
                    MatrixFormat mf = (MatrixFormat)format;
                    var max_len = mf.GetMaxLength();
                    if (length < 0 || max_len < length)
                        length = max_len;
                }
            }
        }
        /// <summary>
        /// 指定したオプションを用いて <see cref="TextWriter"/> を生成します。<br></br>
        /// オプションは、outputFile, encoding, owner の利用を選ぶことができます。
        /// </summary>
        public static TextWriter Writer(TextWriterOptions options,
            Int32 valueLength = -1, TextAlignment? alignment = null, String separator = null,
            NumberFormat intFormat = null, NumberFormat realFormat = null,
            MatrixFormat matrixFormat = default(MatrixFormat), XsvFormat? xsvFormat = null,
            FileInfo outputFile = null, Encoding encoding = null, IWin32Window owner = null,
            params TextWriter[] baseWriter)
        {
            // Order matters here. The table is built on the unformatted joined writer, and the
            // width is fitted to the table before number formats are sized from it. Both writers
            // then get the same formats.
            TextWriter Core = WriterJoinedCore(options, outputFile, encoding, owner, baseWriter);
            TableWriter Table = WriterTableCore(Core, options, valueLength, alignment, separator, matrixFormat, xsvFormat);
            SetFormatLength(ref valueLength, Table);
            if (WriterFormaterCore(ref intFormat, ref realFormat, options, valueLength, alignment)) {
                Core = new TextWriterFormatedInternal(Core, intFormat, realFormat);
                if (Table != null) {
                    Table = new TableWriterFormated(Table, intFormat, realFormat);
                }
            }
            // With ExpandTable, the plain and table writers are both passed to
            // TableWriters.Switch, and its result becomes the table.
            if (Table != null && (options & TextWriterOptions.ExpandTable) != 0)
                Table = TableWriters.Switch(Core, Table);
            // The caller receives the table writer when there is one, otherwise the plain writer.
            Core = Table ?? Core;
            // CompoundAllException wraps the final writer, table or plain, in TextWriterErrorStack
            // along with the options.
            if ((options & TextWriterOptions.CompoundAllException) != 0)
                Core = new TextWriterErrorStack(options, Core);
            return Core;
        }
        /// <summary>
        /// 指定したオプションを用いて <see cref="TableWriter"/> を生成します。<br></br>
        /// オプションは、値や列書きを伴う出力はできますが、
        /// outputFile, encoding, owner の利用をできません。
        /// </summary>
        public static TableWriter TableWriter(TextWriterOptions options,
            Int32 valueLength = -1, TextAlignment? alignment = null, String separator = null,
            NumberFormat intFormat = null, NumberFormat realFormat = null,
            MatrixFormat matrixFormat = default(MatrixFormat), XsvFormat? xsvFormat = null,
            params TextWriter[] baseWriter)
        {
            // No file, encoding or owner is passed. A File flag therefore makes WriterJoinedCore
            // ask GetFile for the file, and window targets get a null owner.
            TextWriter Core = WriterJoinedCore(options, null, null, null, baseWriter);
            // Unlike Writer, a table always results. When no format is chosen, a matrix format is
            // used with the raw valueLength, the given alignment or MiddleLeft, and the given
            // separator or an empty one.
            TableWriter Table = WriterTableCore(Core, options, valueLength, alignment, separator, matrixFormat, xsvFormat)
                ?? TableWriters.Matrix(Core, new MatrixFormat(valueLength, null, alignment ?? TextAlignment.MiddleLeft,
                separator ?? "", "\r\n"), false);
            SetFormatLength(ref valueLength, Table);
            // Table is never null here, so it is wrapped unconditionally.
            if (WriterFormaterCore(ref intFormat, ref realFormat, options, valueLength, alignment)) {
                Core = new TextWriterFormatedInternal(Core, intFormat, realFormat);
                Table = new TableWriterFormated(Table, intFormat, realFormat);
            }
            if ((options & TextWriterOptions.ExpandTable) != 0)
                Table = TableWriters.Switch(Core, Table);
            return Table;
        }
        /// <summary>
        /// エラー情報を発信する <see cref="TextWriter"/> を生成します。
        /// </summary>
        public static TextWriter ErrorInformer(TextWriterOptions options = TextWriterOptions.CompoundConsoleErrorInformer,
            params TextWriter[] baseWriter)
        {
            // ErrorInformer is always added to the caller's flags, and all other Writer parameters
            // keep their defaults.
            var Core = TextWriters.Writer(options | TextWriterOptions.ErrorInformer, baseWriter: baseWriter);
            return Core;
        }
    }
}
