using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection.Emit;
using System.Linq;

namespace PelsaVan {
    using Text;

    /// <summary>XSV 書式表データライターの既定の実装。</summary>
    [Serializable]
    internal sealed partial class TableWriterXsv: TableWriter {
        private bool _first_value;
        private readonly XsvFormat _format;

        /// <summary>XSV 書式表データライターの新しいインスタンスを初期化する。</summary>
        /// <param name="baseWriter">文字列の書き込み先のストリームを持つライター。</param>
        /// <param name="format">XSV 書式形式。</param>
        public TableWriterXsv(TextWriter baseWriter, XsvFormat format): base(baseWriter) {
            // This starts true so the first cell of the first row gets no leading separator.
            _first_value = true;

            Checker.ArgumentTrue(!(baseWriter is TableWriter), 1);

            _format = format;
        }


        /// <summary>表書式の値を取得する。</summary>
        /// <returns>書式の値。</returns>
        public sealed override object GetFormat() {
            return _format;
        }

        /// <remarks>
        /// 文字列の引数が <see cref="XsvFormat.IsCatchable"/> が <c>true</c> 場合は次のエンコードが行われる。<br/>
        /// <br/>
        /// ・ <see cref="XsvFormat.Separator"/> のプロパティが null でなく、現在の書き込みが一つの列目でない場合、<br/>
        /// 　先に <see cref="XsvFormat.Separator"/> プロパティを出力する。<br/>
        /// 　現在の書き込みが一つの列目の場合、そのプロパティを出力しない。<br/>
        /// 　<br/>
        /// ・ 文字列に <see cref="XsvFormat.SupportsMultiLine"/> プロパティが true の場合、<br/>
        /// 　改行が含まれるまたはエスケープの <see cref="XsvFormat.Catcher"/> プロパティで始まるとき、<br/>
        /// 　<see cref="XsvFormat.Catcher"/> を挟む。<br/>
        /// <br/>
        /// <br/>
        /// ↑が成り立たない場合は次のエンコードが行われる。<br/>
        /// <br/>
        /// ・ <see cref="XsvFormat.Separator"/> のプロパティが null でない場合、<br/>
        /// 　先に <see cref="XsvFormat.Separator"/> プロパティを出力する。<br/>
        /// 　値が null またはそのプロパティが null の場合、そのプロパティを出力しない。<br/>
        /// <br/>
        /// ・ 値の改行文字をスペースに変換する。<br/>
        /// </remarks>
        public sealed override void Write(string text) {
            if(text == null) return;

            // The separator is written before every cell except the first in a row. WriteLine sets
            // the flag back.
            if(_first_value == false && _format.Separator != null) this.Core.Write(_format.Separator);

            if(_format.IsCatchable) {
                bool is_enclosing = false;
                if(_format.SupportsMultiLine) {
                    is_enclosing |= text.Contains("\n");
                    is_enclosing |= text.Contains("\r");
                }
                // A cell containing the separator or the catcher is enclosed in catchers.
                is_enclosing |= text.IndexOf(_format.Separator) >= 0;
                is_enclosing |= text.Contains(_format.Catcher);

                // Catchers inside an enclosed cell are doubled, so the cell reads back whole.
                if(is_enclosing) text = _format.Catcher + text.Replace(_format.Catcher, _format.Catcher + _format.Catcher) + _format.Catcher;
            } else {
                // Without catchers, line breaks become spaces and separators are removed, so each
                // cell stays one field on one line. For example, "a,b" with separator "," becomes
                // "ab".
                text = text.Replace('\n', ' ');
                text = text.Replace('\r', ' ');
                text = text.Replace(_format.Separator, "");
            }

            this.Core.Write(text);

            _first_value = false;
        }

        /// <summary>現在のテキスト ストリームに行終端記号を書き込む。</summary>
        public sealed override void WriteLine() {
            // The flag is reset so the next row starts without a separator.
            _first_value = true;

            this.Core.WriteLine();
        }
    }
}
