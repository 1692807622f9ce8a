/*
 * TextWriter decorator that converts numbers and booleans to text with NumberFormats and writes
 * that text to the base writer. Booleans and integer types use the integer format, while decimal,
 * double and float use the real format. uint and ulong also have WriteLine overloads that end the
 * line after the formatted text.
 */
using System.IO;
using PelsaVan;
using PelsaVan.IO;
using PelsaVan.Collections.Generic;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Text;
using System.Security.Permissions;
using PelsaVan.Collections;
using System.Security.AccessControl;
using PelsaVan.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;

namespace PelsaVan.IO
{
    /// <summary>
    /// CharMYライブラリ内部専用です。指定した数値を、指定した文字列書式情報を使用して書き込みます。
    /// </summary>
    internal class TextWriterFormatedInternal : TextWriterComposite<TextWriter>
    {
        /// <summary>
        /// Both fields are non-null after construction, since the constructor fills a missing one
        /// from the other.
        /// </summary>
        private readonly NumberFormat _int_format, _real_format;
        /// <summary>
        /// コンストラクター。
        /// </summary>
        /// <param name="baseWriter">基底となる出力対象。</param>
        /// <param name="intFormat">整数表現フォーマット。</param>
        /// <param name="realFormat">実数表現フォーマット。</param>
        public TextWriterFormatedInternal(TextWriter baseWriter, NumberFormat intFormat, NumberFormat realFormat = null) : base(baseWriter)
        {
            // At least one format must be given. If only realFormat is passed, both fields take
            // it, so 3 and 3.0 go through the same format.
            Checker.ArgumentNotNull(intFormat ?? realFormat, 1);
            _int_format = intFormat ?? realFormat ?? OperationInfo.Info<int>().OutputFormat;
            _real_format = realFormat ?? intFormat ?? OperationInfo.Info<double>().OutputFormat;
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列で書き込む。
        /// </summary>
        /// <param name="value">記録する論理値。</param>
        public override void Write(bool value)
        {
            // Booleans use the integer format, like the integer types below.
            base.Write(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を文字列で書き込む。
        /// </summary>
        /// <param name="value">記録する 10 進値。</param>
        public override void Write(decimal value)
        {
            // decimal, double and float share the real format, which equals the integer format
            // when only one was supplied.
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
            // int, long, uint and ulong all use the integer format.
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
            // Writes the formatted text and the line terminator in one base.WriteLine(string)
            // call.
            base.WriteLine(OperationInfoConverter.ToString(value, _int_format));
        }

        /// <summary>
        /// 指定した値のテキスト表現を書き込みます。
        /// </summary>
        /// <param name="value">テキストストリームに書き込む 8 バイト符号なし整数。</param>
        public override void WriteLine(ulong value)
        {
            base.WriteLine(OperationInfoConverter.ToString(value, _int_format));
        }
    }
    
}
