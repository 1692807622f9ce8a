/*
 * Fan-out text writer: every write, flush, close and dispose call is repeated on each writer in a
 * fixed list, in list order. Instances come only from FromEnum, through the private constructor.
 * FromEnum flattens nested fan-out writers, unwraps each writer with TypeInference.GetBase, and
 * drops TextWriters.Null and duplicates. It returns TextWriters.Null or the lone writer itself
 * when fewer than two remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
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
    /// テキスト ライターから派生する基底部分を結合して、各々の書き込み操作がすべて実行される、書き込み専用のストリームを表します。
    /// </summary>
    [Serializable]
    internal class TextWriterBaseJointed : TextWriter
    {
        /// <summary>基底となる出力対象のリスト。</summary>
        private readonly IList<TextWriter> _writers;

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// 指定した基底のリストから、一つの複数出力対象を提供するものを作成します。
        /// </summary>
        /// <param name="writers">基底となる入力対象。</param>
        /// <returns>基底となる複数書き込み対象。有効な基底が一つも無い場合は<see cref="TextWriters.Null"/>。</returns>
        internal static TextWriter FromEnum(IEnumerable<TextWriter> writers)
        {
            // A null sequence yields TextWriters.Null rather than throwing.
            if (writers == null) return TextWriters.Null;
            // A fan-out writer contributes its own list and any other writer contributes itself,
            // so joining joined writers stays one level deep. When GetBase leaves them unchanged,
            // FromEnum([a, FromEnum([b, c]), a]) gives a writer over a, b and c, and Distinct
            // removes the second a.
            var results = writers
                .SelectMany(writer => TypeInference.Cache(writer).IfIs<TextWriterBaseJointed, IEnumerable<TextWriter>>(
                                    writer_multi => writer_multi._writers,
                                    TypeInference.Cache(writer).Repeat(1)
                                    ))
                .Select(writer => TypeInference.GetBase(writer))
                .Where()
                .Where(writer => !ReferenceEquals(writer, TextWriters.Null))
                .Distinct()
                .ToArray()
                ;
            // No usable writer gives TextWriters.Null and a single one is returned as is, so
            // callers get a fan-out wrapper only when there are two or more targets.
            if (results.Length <= 0)
                return TextWriters.Null;
            if (results.Length == 1)
                return results[0];
            return new TextWriterBaseJointed(results);
        }

        #region sealed override

        /// <summary>
        /// These overrides only call TextWriter's implementations. Equals and GetHashCode stay
        /// reference-based, so two fan-out writers over the same targets are different keys.
        /// </summary>
        public override String ToString() { return base.ToString(); }
        public override String NewLine { get { return base.NewLine; } set { base.NewLine = value; } }
        public override bool Equals(object obj)
        {
            var r = base.Equals(obj);
            return r;
        }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override IFormatProvider FormatProvider { get { return base.FormatProvider; } }
        public override object InitializeLifetimeService() { return base.InitializeLifetimeService(); }
        public override ObjRef CreateObjRef(Type requestedType) { var r = base.CreateObjRef(requestedType); return r; }

        /// <summary>
        /// 現在の文字エンコードを取得します。
        /// </summary>
        public override Encoding Encoding { get { return TextEncorders.Default; } }

        /// <summary>
        /// Each write is forwarded in list order; if one target throws, the loop stops and the
        /// targets after it miss that write.
        /// </summary>
        public sealed override void Write(char value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(string value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void WriteLine()
        {
            foreach (var v in _writers)
                v.WriteLine();
        }
        public sealed override void Write(bool value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(decimal value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(double value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(float value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(int value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(long value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        /// <summary>
        /// Each target formats the object itself, so its ToString or IFormattable formatting runs
        /// once per target.
        /// </summary>
        public sealed override void Write(object value)
        {
            foreach (var v in _writers)
                v.Write(value);
        }
        public sealed override void Write(char[] buffer)
        {
            foreach (var v in _writers)
                v.Write(buffer);
        }
        /// <summary>
        /// The index and count are checked by each target, so an invalid range fails at the first
        /// target in the list.
        /// </summary>
        public sealed override void Write(char[] buffer, int index, int count)
        {
            foreach (var v in _writers)
                v.Write(buffer, index, count);
        }
        public sealed override void Write(string format, object arg0)
        {
            foreach (var v in _writers)
                v.Write(format, arg0);
        }
        public sealed override void Write(string format, object arg0, object arg1)
        {
            foreach (var v in _writers)
                v.Write(format, arg0, arg1);
        }
        public sealed override void Write(string format, object arg0, object arg1, object arg2)
        {
            foreach (var v in _writers)
                v.Write(format, arg0, arg1, arg2);
        }
        /// <summary>
        /// The same argument array is handed to every target.
        /// </summary>
        public sealed override void Write(string format, params object[] arg)
        {
            foreach (var v in _writers)
                v.Write(format, arg);
        }
        public sealed override void WriteLine(bool value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(char value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(char[] buffer)
        {
            foreach (var v in _writers)
                v.WriteLine(buffer);
        }
        public sealed override void WriteLine(char[] buffer, int index, int count)
        {
            foreach (var v in _writers)
                v.WriteLine(buffer, index, count);
        }
        public sealed override void WriteLine(decimal value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(double value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(float value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(int value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(long value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(object value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }
        public sealed override void WriteLine(string format, object arg0)
        {
            foreach (var v in _writers)
                v.WriteLine(format, arg0);
        }
        public sealed override void WriteLine(string format, object arg0, object arg1)
        {
            foreach (var v in _writers)
                v.WriteLine(format, arg0, arg1);
        }
        public sealed override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            foreach (var v in _writers)
                v.WriteLine(format, arg0, arg1, arg2);
        }
        public sealed override void WriteLine(string format, params object[] arg)
        {
            foreach (var v in _writers)
                v.WriteLine(format, arg);
        }
        /// <summary>
        /// Each target's own WriteLine runs, so each one ends the line with its own NewLine.
        /// </summary>
        public sealed override void WriteLine(string value)
        {
            foreach (var v in _writers)
                v.WriteLine(value);
        }

        #endregion sealed override

        #region overload ver.

        /// <summary>
        /// 指定した基底の出力対象から作成するコンストラクタです。
        /// </summary>
        /// <param name="writers">基底となる出力対象。</param>
        private TextWriterBaseJointed(TextWriter[] writers)
        {
            // FromEnum passes an array it has already filtered and de-duplicated; these checks
            // reject null or empty input to this private constructor.
            Checker.ArgumentNotNull(writers, 1);
            Checker.ArgumentTrue(writers.Length > 0, 1);
            _writers = writers.Where().ToArray();
        }

        /// <summary>
        /// 使用されているすべてのリソースを解放します。
        /// </summary>
        /// <param name="disposing">マネージ リソースかアンマネージ リソースかを指定します。</param>
        protected sealed override void Dispose(bool disposing)
        {
            // Disposing the fan-out writer disposes every target, including targets still
            // referenced elsewhere, so hand it only writers whose lifetime it may end.
            foreach (var v in _writers)
                v.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// 現在のライターを閉じて、基になるストリームを解放します。
        /// </summary>
        public sealed override void Close()
        {
            // Closes each target in turn instead of running TextWriter.Close, which would call
            // Dispose on this writer.
            foreach (var v in _writers)
                v.Close();
        }
        /// <summary>
        /// 現在のライターのストリームをフラシュリングして、内部バッファーをすべての基になるストリームに書き込みます。
        /// </summary>
        public sealed override void Flush()
        {
            // Flush pushes buffered text out of every target.
            foreach (var v in _writers)
                v.Flush();
        }
        #endregion overload ver.
    }
}
