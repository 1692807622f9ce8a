using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace PelsaVan {
    using Text;

    /// <summary>参照先を切り替えできる表データライターの既定の実装を表す。</summary>
    [Serializable]
    internal partial class TableWriterSwitch: TableWriter {
        private readonly TextWriter _base_writer;
        private readonly TableWriter _table_writer;

        /// <summary>参照先を切り替えできる表データライターの新しいインスタンスを初期化する。</summary>
        /// <param name="baseWriter">切り替え元の文字列ライター。</param>
        /// <param name="tableWriter">切り替え先の表データライター。</param>
        public TableWriterSwitch(TextWriter baseWriter, TableWriter tableWriter): base(tableWriter) {
            // The base class gets tableWriter, but scalar and string writes go straight to
            // baseWriter. Both are expected to end in the same underlying writer.
            Checker.ArgumentNotNull(baseWriter, 1);
            Checker.ArgumentNotNull(tableWriter, 1);

            // A table writer as baseWriter is rejected, so plain values are never run through a
            // table layout.
            Checker.ArgumentTrue(!(baseWriter is TableWriter), 1);

            // Both writers must share one innermost writer, so plain text and tables land in a
            // single output in call order.
            Checker.ReferenceEquals(baseWriter.GetBase(), tableWriter.GetBase());

            _base_writer = baseWriter;
            _table_writer = tableWriter;
        }

        /// <summary>表書式の値を取得する。</summary>
        /// <returns>書式の値。</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:引数を検証します", MessageId = "0")]
        [SuppressMessage("Microsoft.Design", "CA1061:構文を検証します")]
        public sealed override object GetFormat() {
            return _table_writer.GetFormat();
        }

        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(bool value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(decimal value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(double value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(float value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(int value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(long value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(uint value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(ulong value) { _base_writer.Write(value); }

        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込み、その後続けて行終端記号を書き込む。</summary>
        /// <param name="value">
        /// バッファに書き込まれるデータ ソース。
        /// </param>
        public override void WriteLine(uint value) { _base_writer.WriteLine(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込み、その後続けて行終端記号を書き込む。</summary>
        /// <param name="value">
        /// バッファに書き込まれるデータ ソース。
        /// </param>
        public override void WriteLine(ulong value) { _base_writer.WriteLine(value); }

        /// <summary>文字列をストリームまたは <see cref="T:System.IO.TextWriter"/> が使用する他の出力に書き込む。</summary>
        /// <param name="value">文字列。</param>
        public override void Write(string value) { _base_writer.Write(value); }
        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</summary>
        /// <param name="value">データ ソース。</param>
        public override void Write(char value) { _base_writer.Write(value); }



        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力に書き込まれる行の終端を表す文字列を取得または設定する。</summary>
        public override string NewLine {
            get {
                // The value is read from the table writer. The setter updates both writers so
                // their line endings stay the same.
                return _table_writer.NewLine;
            }
            set {
                _table_writer.NewLine = value;
                _base_writer.NewLine = value;
            }
        }

        /// <summary>
        /// 現在の <see cref="T:System.IO.TextWriter"/> オブジェクトおよび基になるストリームを閉じて、リソースに関連づけられている
        /// すべてのシステム リソースを解放する。
        /// </summary>
        public override void Close() {
            // The table writer is closed first, so its Close can still flush a pending row into
            // the shared writer, then the plain writer.
            _table_writer.Close();
            _base_writer.Close();
        }


        /// <summary>ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力に行終端記号を書き込む。</summary>
        public override void WriteLine() { _table_writer.WriteLine(); }



        /// <summary>対象オブジェクトを、条件に応じた文字列に変換してテキストに書き込む。</summary>
        /// <param name="value">ストリーム、または <see cref="T:System.IO.TextWriter"/> が使用する他の出力にデータを書き込む。</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:正しい引数を指定して ArgumentException インスタンスを初期化してください")]
        public override void Write(object value) {
            // When TrySwitchWrite reports true, the value is fully handled and nothing else is
            // written.
            if(TrySwitchWrite(value)) return;

            var items = value as IEnumerable;
            // Values that are not enumerable, including null, go to the plain writer unchanged.
            if(items == null) {
                _base_writer.Write(value);
                return;
            }


            // A sequence of strings is written as plain lines, preceded by its name when one is
            // found. Any other sequence is laid out as a table.
            var lines = value as IEnumerable<string>;
            if(lines != null) {
                object value_name = TextWriterComposite<TextWriter>.GetNameValue(value);
                if(value_name != null) _base_writer.WriteLine(value_name);

                foreach(string text in lines) {
                    _base_writer.WriteLine(text);
                }
            } else {
                _table_writer.WriteTableCoreImpl(items);
            }
        }

        /// <summary>コレクションを、切り替え先の表データライターで表として書き込む。</summary>
        /// <param name="items">コレクション。</param>
        [SuppressMessage("Microsoft.Usage", "CA2208:正しい引数を指定して ArgumentException インスタンスを初期化してください")]
        [SuppressMessage("Microsoft.Design", "CA1062:引数を検証します", MessageId = "0")]
        protected internal sealed override void WriteTableCoreImpl(IEnumerable items) {
            // The layout always comes from the wrapped table writer, never from this wrapper.
            _table_writer.WriteTableCoreImpl(items);
        }
    }
}
