/*
 * TableWriter decorator that renders numbers and booleans as text with configured NumberFormats
 * before writing them. Integer types and booleans use the integer format, while decimal, double
 * and float use the real format. Strings are converted with the integer format and written to
 * Core; chars and line ends go to Core unchanged.
 */
using System;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.Text;
using System.Collections;

namespace PelsaVan.IO
{
    /// <summary>
    /// 書式化された表組みのデータをストリームに書き込む手段を提供する。
    /// </summary>
    [Serializable]
    internal class TableWriterFormated : TableWriter
    {
        /// <summary>
        /// 整数表現フォーマット。
        /// </summary>
        private readonly NumberFormat _int_format;
        /// <summary>
        /// 実数表現フォーマット。
        /// </summary>
        private readonly NumberFormat _real_format;
        /// <summary>
        /// 実際の値を変換する書き込み手段。
        /// </summary>
        private readonly TableWriter _table_writer;

        /// <summary>
        /// コンストラクター。
        /// </summary>
        /// <param name="baseWriter">ベースとなる表組みのデータのストリーム書き込み手段。</param>
        /// <param name="intFormat">整数の文字列表記フォーマット。</param>
        /// <param name="realFormat">実数の文字列表記フォーマット。</param>
        public TableWriterFormated(TableWriter baseWriter, NumberFormat intFormat, NumberFormat realFormat = null)
            : base(baseWriter)
        {
            // At least one format is required, and a missing one borrows the other: new
            // TableWriterFormated(w, f) uses f for integers and reals alike.
            Checker.ArgumentNotNull(intFormat ?? realFormat, 1);
            _int_format = intFormat ?? realFormat;
            _real_format = realFormat ?? intFormat;
            // Kept only so GetFormat can report the base writer's format; writing goes through
            // Core and the base class.
            _table_writer = baseWriter;
        }

        /// <summary>
        /// ベースライターの書式情報を取得します。
        /// </summary>
        public sealed override object GetFormat()
        {
            return _table_writer.GetFormat();
        }

        /// <summary>
        /// Only delegates to the base implementation; being sealed, it cannot be replaced further
        /// down.
        /// </summary>
        protected internal sealed override void WriteTableCoreImpl(IEnumerable items)
        {
            base.WriteTableCoreImpl(items);
        }

        #region sealed override

        /// <summary>
        /// 文字列を出力する。
        /// </summary>
        /// <param name="value">出力する値。</param>
        public sealed override void Write(String value)
        {
            // Strings are converted with the integer format before they reach Core. The numeric
            // overloads below skip this step, because they call base.Write(string) directly rather
            // than this override.
            Core.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary> 行末記録 </summary>
        public sealed override void WriteLine()
        {
            Core.WriteLine();
        }
        /// <summary>
        /// 文字テキスト ストリームに値を更新なしで書き込みます。
        /// </summary>
        /// <param name="value">テキストストリームに書き込む文字。</param>
        public sealed override void Write(char value)
        {
            Core.Write(value);
        }
        #endregion sealed override
        #region delegated

        /// <summary>
        /// 指定した値のテキスト表現を文字列で書き込む。
        /// </summary>
        /// <param name="value">記録する論理値。</param>
        public override void Write(bool value)
        {
            // Booleans are formatted with the integer format. The text goes to the base class's
            // Write(string), not to this class's Write(String), so it is not converted a second
            // time.
            base.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列で書き込む。
        /// </summary>
        /// <param name="value">記録する 10 進値。</param>
        public override void Write(decimal value)
        {
            // decimal, double and float use the real format, which equals the integer format when
            // only one format was supplied.
            base.Write(OperationInfoConverter.ToString(value, _real_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列で書き込む。
        /// </summary>
        /// <param name="value">記録する 8 バイト浮動小数点値。</param>
        public override void Write(double value)
        {
            base.Write(OperationInfoConverter.ToString(value, _real_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列として記録する。
        /// </summary>
        /// <param name="value">記録する 4 バイト浮動小数点値。</param>
        public override void Write(float value)
        {
            base.Write(OperationInfoConverter.ToString(value, _real_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列として記録する。
        /// </summary>
        /// <param name="value">記録する 4 バイト符号付き整数。</param>
        public override void Write(int value)
        {
            base.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列として記録する。
        /// </summary>
        /// <param name="value">記録する 8 バイト符号付き整数。</param>
        public override void Write(long value)
        {
            base.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列として記録する。
        /// </summary>
        /// <param name="value">記録する 4 バイト符号なし整数。</param>
        public override void Write(uint value)
        {
            base.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列として記録する。
        /// </summary>
        /// <param name="value">記録する 8 バイト符号なし整数。</param>
        public override void Write(ulong value)
        {
            base.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を書き込みます。
        /// </summary>
        /// <param name="value">テキストストリームに書き込む 4 バイト符号なし整数。</param>
        public override void WriteLine(uint value)
        {
            // Formats the value, then calls this class's WriteLine(), which ends the line on Core.
            base.Write(OperationInfoConverter.ToString(value, _int_format));
            WriteLine();
        }

        /// <summary>
        /// 指定した値のテキスト表現を書き込みます。
        /// </summary>
        /// <param name="value">テキストストリームに書き込む 8 バイト符号なし整数。</param>
        public override void WriteLine(ulong value)
        {
            base.Write(OperationInfoConverter.ToString(value, _int_format));
            WriteLine();
        }

        #endregion delegated
    }
}
