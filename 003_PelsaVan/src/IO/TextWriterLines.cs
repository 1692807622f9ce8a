/*
 * Abstract TextWriter that gathers characters into a buffer and, on WriteLine, passes the buffered
 * text to OutputLine and clears it. TextWriter's other Write overloads funnel into Write(char), so
 * subclasses only supply OutputLine.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;

namespace PelsaVan.IO
{
    /// <summary>
    /// 書き込まれた文字を行単位にまとめて出力する、テキスト ライターの基底クラスです。
    /// </summary>
    [Serializable]
    internal abstract class TextWriterLines : TextWriter
    {
        /// <summary>
        /// 1行分の文字列を出力します。
        /// </summary>
        /// <param name="main">書き込まれた行の文字列。</param>
        /// <param name="sub">付随する文字列。</param>
        protected abstract void OutputLine(string main, string sub = null);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public sealed override void Write(char value)
        {
            _builder.Append(value);
        }
        /// <summary>
        /// Only WriteLine ends a line; a newline character written with Write is just stored in the
        /// buffer.
        /// </summary>
        public sealed override void WriteLine()
        {
            OutputLine(_builder.ToString(), null);
            _builder.Clear();
        }
        public sealed override void WriteLine(string value)
        {
            // The string is not appended to the buffer but passed separately as sub, so each sink
            // decides how to use it.
            OutputLine(_builder.ToString(), value);
            _builder.Clear();
        }

        /// <summary>
        /// 現在の文字エンコードを取得します。
        /// </summary>
        public override Encoding Encoding { get { return TextEncorders.Default; } }

        /// <summary>
        /// Text written since the last WriteLine; it is excluded from serialization.
        /// </summary>
        [NonSerialized]
        private readonly StringBuilder _builder = new StringBuilder();

        protected TextWriterLines() { }
    }
}
