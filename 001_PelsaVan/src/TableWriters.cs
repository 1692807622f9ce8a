/*
 * Creates table writers and names writers for display. Matrix and Xsv build the matching writer on
 * baseWriter and, when expand is set, wrap it in a TableWriterSwitch over the same baseWriter;
 * Switch builds that wrapper directly. ToWriterName first asks ToBaseWriterName for a fixed name
 * of a plain writer. Otherwise it joins a shortened type name with the names of composite bases
 * and the table format. The console writer it recognises is captured once by the static
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace PelsaVan {
    using ComponentModel;
    using Reflection;

    using Text;

    /// <summary>表データライターを生成する既定の機能を提供する。</summary>
    public static partial class TableWriters {
        /// <summary>
        /// Holds Console.Out as it was when the static constructor ran, so after a later
        /// Console.SetOut the new writer is not named Console.
        /// </summary>
        private static readonly TextWriter __original;


        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) { return Object.Equals(objA, objB); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) { return Object.ReferenceEquals(objA, objB); }

        /// <summary>初期化時点のコンソールの標準出力ライターを取得する。</summary>
        public static TextWriter OriginalConsole { get { return __original; } }

        /// <summary>推移割合表を行う既定の <see cref="TextWriter"/> の実装を初期化する。</summary>
        /// <param name="baseWriter">文字列の書き込み先のストリームを持つライター。</param>
        /// <param name="format">行列式書式形式。</param>
        /// <param name="expand">対象型に対する拡張を行うか。</param>
        /// <returns>初期化された推移割合表書き込みライター。</returns>
        [SuppressMessage("Microsoft.Naming", "CA1720:識別子に型名が含まれています", MessageId = "float")]
        public static TableWriter Matrix(TextWriter baseWriter, MatrixFormat format, bool expand = false) {
            Checker.ArgumentTrue(format.IsValid, 1);

            var writer = new TableWriterMatrix(baseWriter, format) as TableWriter;

            if(expand) {
                // The wrapper shares baseWriter with the inner writer, and its constructor rejects
                // a baseWriter that is itself a TableWriter.
                writer = new TableWriterSwitch(baseWriter, writer);
            }
            return writer;
        }

        /// <summary>文字列の区切り文字で表を行う既定の <see cref="TextWriter"/> の実装を初期化する。</summary>
        /// <param name="baseWriter">文字列の書き込み先のストリームを持つライター。</param>
        /// <param name="format">XSV 書式形式。</param>
        /// <param name="expand">対象型に対する拡張を行うか。</param>
        /// <returns>初期化された文字列の区切り文字で表を行う書き込みライター。</returns>
        public static TableWriter Xsv(TextWriter baseWriter, XsvFormat format, bool expand = false) {
            var writer = new TableWriterXsv(baseWriter, format) as TableWriter;

            if(expand) {
                writer = new TableWriterSwitch(baseWriter, writer);
            }
            return writer;
        }

        /// <summary>参照先を切り替えできる表データライターの新しいインスタンスを初期化する。</summary>
        /// <param name="baseWriter">切り替え元の文字列ライター。</param>
        /// <param name="tableWriter">切り替え先の表データライター。</param>
        public static TableWriter Switch(TextWriter baseWriter, TableWriter tableWriter) {
            var writer = new TableWriterSwitch(baseWriter, tableWriter);
            return writer;
        }




        /// <summary>ライター名を表す文字列に変換します。</summary>
        /// <param name="writer">ライター。</param>
        /// <returns>ライター名。</returns>
        public static string ToWriterName(this TextWriter writer) {
            string name = writer.ToBaseWriterName();
            if(name != null) return name;

            string mode_name = "";
            var composite = writer as IComposite<TextWriter>;
            // For a composite writer, the base's name is built recursively and comes first in the
            // result.
            if(composite != null) mode_name += composite.CompositeBase.ToWriterName();
            var table = writer as TableWriter;
            // The format is added only when the base is not a table writer, because the recursive
            // call for a table-writer base already went through this step.
            if(table != null && (composite == null || !(composite.CompositeBase is TableWriter))) {
                mode_name += table.GetFormat().ToString();
            }

            // The type string has TableWriter, TextWriter and System removed, so a type shown as
            // TableWriterMatrix yields Matrix followed by the collected names.
            string writer_name = writer.GetType().ToTypeString().Replace("TableWriter", "").Replace("TextWriter", "").Replace("System", "") + mode_name;
            return writer_name;
        }
        static string ToBaseWriterName(this TextWriter writer) {
            Checker.NotNull(writer, 1);

            // A writer gets a fixed name if it is the captured console writer, if its type is
            // declared inside TextWriter, or if it is a StreamWriter; any other writer gets null,
            // so the caller builds a composed name.
            if(Object.ReferenceEquals(writer, __original)) return "Console";

            if(writer.GetType().DeclaringType == typeof(TextWriter)) return "Sync";

            var stream_writer = writer as StreamWriter;
            if(stream_writer != null) {
                var file_stream = stream_writer.BaseStream as FileStream;
                if(file_stream != null) {
                    // A file stream is named by the part of its path after the last directory
                    // separator.
                    string file_name = file_stream.Name.Split(Chars.FilePathDirectorySeparators.ToArray()).LastOrDefault() ?? "File";
                    return file_name;
                } else {
                    return "Stream";
                }
            }
            return null;
        }

        static TableWriters() {
            __original = Console.Out;
        }
    }
}
