/*
 * Reads and writes text files with a chosen encoding, either as one string, as lines, or as tables
 * of string rows. TextIO handles strings and lines. TextValueIO adds table rows by pairing an
 * abstract writer factory with an abstract line splitter, which TableIO, XsvIO and HtmlTableIO
 * fill in for matrix-format text, separated values and HTML tables. ColumnParsableChecker is a
 * separate tally that counts values that parse as a given type and remembers the longest one that
 * did not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using PelsaVan.Reflection;

namespace PelsaVan.IO
{
    /// <summary>
    /// このクラスはテキスト文字列を扱う IO を提供します。
    /// </summary>
    [Serializable]
    internal partial class TextIO : FileKind, ITextIO, IFileIO<string>, System.Runtime.Serialization.IDeserializationCallback
    {
        /// <summary>
        /// Assigned through the Encoding setter, which replaces null with the default encoding.
        /// </summary>
        private System.Text.Encoding _encoding;
        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization(object sender)
        {
            // After deserialization the field is routed back through the setter, so a null
            // serialized value becomes TextEncorders.Default.
            Encoding = _encoding;
        }
        /// <summary>
        /// Chains to the three-argument constructor with a null name.
        /// </summary>
        internal TextIO(Encoding encoding, string ext)
            : this(encoding, null, ext)
        {
        }
        IFileIO<string> IComposite<IFileIO<string>>.CompositeBase
        {
            get { return this; }
        }
        /// <summary>
        /// 文字 <see cref="string"/> をエンコードおよびデコードする <seealso cref="Encoding"/> を取得または設定します。
        /// </summary>
        public Encoding Encoding
        {
            get { return _encoding; }
            set
            {
                // Null selects TextEncorders.Default, so readers and writers get a usable
                // encoding.
                _encoding = value ?? TextEncorders.Default;
            }
        }
        bool IFileIO<string>.Write(StreamInfo streamInfo, string data)
        {
            Checker.ArgumentNotNull(streamInfo);
            Checker.ArgumentNotNull(data);
            // Only IOException becomes a false result; other exceptions propagate.
            try
            {
                using (var writer = streamInfo.GetTextWriter(Encoding))
                {
                    writer.Write(data);
                }
                return true;
            }
            catch (System.IO.IOException ex)
            {
                Checker.Inform(ex);
            }
            return false;
        }
        string IFileIO<string>.Read(StreamInfo streamInfo, string @default)
        {
            Checker.ArgumentNotNull(streamInfo);
            // The whole file is read into one string, and an IOException yields @default.
            try
            {
                using (var reader = streamInfo.GetTextReader(Encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (System.IO.IOException ex)
            {
                Checker.Inform(ex);
            }
            return @default;
        }
        /// <summary>
        /// 指定した <see cref="StreamInfo"/> へ指定した <see cref="IEnumerable{string}"/> を書き込みます。
        /// </summary>
        /// <param name="streamInfo">書き込み対象の情報</param>
        /// <param name="data">書き込む <see cref="IEnumerable{string}"/></param>
        /// <returns>指定した <see cref="IEnumerable{string}"/> を適切に書き込んだなら true を、それ以外はで false を返します。</returns>
        public bool Write(StreamInfo streamInfo, IEnumerable<string> data)
        {
            Checker.ArgumentNotNull(streamInfo);
            Checker.ArgumentNotNull(data);
            try
            {
                using (var writer = streamInfo.GetTextWriter(Encoding))
                {
                    // Consoles.WriteLines writes the sequence through the writer, and the writer
                    // is disposed before true is returned.
                    Consoles.WriteLines(writer, data);
                }
                return true;
            }
            catch (System.IO.IOException ex)
            {
                Checker.Inform(ex);
            }
            return false;
        }
        /// <summary>
        /// 指定した <see cref="StreamInfo"/> から <see cref="IEnumerable{string}"/> を読み込みます。対象がリードオンリーコレクションの場合、読み込み先として使用することはなく、単に <see cref="IEnumerable{string}"/> として使用されます。
        /// </summary>
        /// <param name="streamInfo">読み込み対象の情報</param>
        /// <param name="default">読み込み先のコレクション、読み取りが失敗するもしくはコレクションがリードオンリーの場合は、返されないことがあります。</param>
        /// <returns>読み込まれた <see cref="IEnumerable{string}"/> </returns>
        /// <remarks>非遅延実行、 <paramref name="default"/> が <see cref="Array"/> を継承し要素が変更でき、コレクションが十分な大きさを持つならば返り値は <paramref name="default"/> になります。</remarks>
        public IEnumerable<string> Read(StreamInfo streamInfo, IEnumerable<string> @default)
        {
            // Unlike the string overload, this one has no exception handling. When @default is a
            // mutable IList, the lines are also copied into it from index 0, but the freshly read
            // sequence is what gets returned.
            var result = streamInfo.ReadLines(Encoding);
            var list = @default as IList<string>;
            if (list != null && !list.IsReadOnly)
            {
                result.CopyTo(list, 0);
            }
            return result;
        }
    }
    /// <summary>
    /// このクラスはテキスト文字列を扱う IO を提供する抽象クラスです。
    /// </summary>
    [Serializable]
    internal abstract class TextValueIO : TextIO, ITextValueIO
    {
        /// <summary>
        /// A null extension becomes an empty string before it reaches the base.
        /// </summary>
        protected TextValueIO(Encoding encoding, string name, string ext)
            : base(encoding, name, ext ?? "")
        {
        }
        ITextIO IComposite<ITextIO>.CompositeBase
        {
            get { return this; }
        }
        /// <summary>
        /// 指定した <see cref="StreamInfo"/> へ指定した <see cref="IEnumerable{string[]}"/> を書き込みます。
        /// </summary>
        /// <param name="streamInfo">書き込み対象の情報</param>
        /// <param name="data">書き込む <see cref="IEnumerable{string[]}"/></param>
        /// <returns>指定した <see cref="IEnumerable{string[]}"/> を  適切に書き 込んだなら true を、それ以外で false を返します。</returns>
        public bool Write(StreamInfo streamInfo, IEnumerable<string[]> data)
        {
            Checker.ArgumentNotNull(streamInfo);
            Checker.ArgumentNotNull(data);
            // Rows are written by the subclass's TableWriter over the text writer. Exceptions are
            // not caught, so a normal return is always true.
            using (var stream = streamInfo.GetTextWriter(Encoding))
            {
                this.MakeWriter(stream).WriteTable(data);
                return true;
            }
        }
        /// <summary>
        /// 指定した <see cref="StreamInfo"/> から <see cref="IEnumerable{string[]}"/> を読み込みます。対象がリードオンリーコレクションの場合、読み込み先として使用することはなく、単に <see cref="IEnumerable{string[]}"/> として使用されます。
        /// </summary>
        /// <param name="streamInfo">読み込み対象の情報</param>
        /// <param name="default">読み込み先のコレクション、読み取りが失敗するもしくはコレクションがリードオンリーの場合は、返されないことがあります。</param>
        /// <returns>読み込まれた <see cref="IEnumerable{string[]}"/> </returns>
        /// <remarks>非遅延実行、 <paramref name="default"/> が <see cref="Array"/> を継承し要素が変更でき、コレクションが十分な大きさを持つならば返り値は <paramref name="default"/> になります。</remarks>
        public IEnumerable<string[]> Read(StreamInfo streamInfo, IEnumerable<string[]> @default)
        {
            // Lines are read and then split into rows by the subclass's Sprit. Copying into
            // @default follows the same rule as the line overload.
            var result = Sprit(streamInfo.ReadLines(Encoding));
            var list = @default as IList<string[]>;
            if (list != null && !list.IsReadOnly)
            {
                result.CopyTo(list, 0);
            }
            return result;
        }
        /// <summary>
        /// 入力と指定した <see cref="TextWriter" /> をラップした値を使用して新しい <see cref="TableWriter" /> のインスタンスを初期化します。 
        /// </summary>
        /// <param name="baseWriter">基となる <see cref="TextWriter" /></param>
        public abstract TableWriter MakeWriter(System.IO.TextWriter baseWriter);
        /// <summary>
        /// 指定した文字列を指定した分割する方法で分割した配列のシーケンスが返ります。
        /// </summary>
        /// <param name="lines">変換する対象の文字列</param>
        /// <returns>変換された配列のシーケンス</returns>
        public abstract IEnumerable<string[]> Sprit(IEnumerable<string> lines);
    }
    [Serializable]
    internal class TableIO : TextValueIO
    {
        private MatrixFormat _format;
        internal TableIO(MatrixFormat format, Encoding encoding, string ext)
            : base(encoding, "Text Table File", ext)
        {
            // The matrix format must be valid, and it is used unchanged for both writing and
            // splitting.
            Checker.ArgumentTrue(format.IsValid);
            _format = format;
        }
        public sealed override TableWriter MakeWriter(System.IO.TextWriter baseWriter)
        {
            TableWriter output = TableWriters.Matrix(baseWriter, _format);
            return output;
        }
        public sealed override IEnumerable<string[]> Sprit(IEnumerable<string> lines)
        {
            var result = lines.ToSeparatedValues(_format);
            return result;
        }
    }
    [Serializable]
    internal class XsvIO : TextValueIO
    {
        private XsvFormat _format;
        /// <summary>
        /// The file type name and the extension come from the XSV format.
        /// </summary>
        internal XsvIO(XsvFormat format, Encoding encoding)
            : base(encoding, format.FileTypeName, format.FileExtension)
        {
            _format = format;
        }
        public sealed override TableWriter MakeWriter(System.IO.TextWriter baseWriter)
        {
            TableWriter output = TableWriters.Xsv(baseWriter, _format);
            return output;
        }
        public sealed override IEnumerable<string[]> Sprit(IEnumerable<string> lines)
        {
            var result = lines.ToSeparatedValues(_format);
            return result;
        }
    }
    [Serializable]
    internal class HtmlTableIO : TextValueIO
    {
        internal HtmlTableIO(Encoding encoding)
            : base(encoding, "HTML TABLE", "html")
        {
        }
        public sealed override TableWriter MakeWriter(System.IO.TextWriter baseWriter)
        {
            TableWriter output = new PelsaVan.Net.TableWriterHtml(baseWriter);
            return output;
        }
        /// <summary>
        /// Parses the text as HTML. Only the first table becomes rows, and each row is its td or th
        /// cell texts with their character entities decoded.
        /// </summary>
        public sealed override IEnumerable<string[]> Sprit(IEnumerable<string> lines)
        {
            // The lines are combined by ToSingleStringLines and parsed as one HTML text.
            var html = new Net.HtmlText(lines.ToSingleStringLines());
            var result =
                from htable in html.GetTag("table")
                let ples =
                    from htr in htable.GetTag("tr")
                    select (
                        from htd in htr.GetTag("td|th")
                        select Net.WebPageExtensions.RepalceFromHtml(htd.Text)
                    ).ToArray()
                select ples;
            // Only the first table is taken. Its rows stay a lazy query that runs when the caller
            // enumerates them.
            var first = result.FirstOrDefault();
            return first ?? first.ToEmpty();
        }
    }
    internal class ColumnParsableChecker : PelsaVan.ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// Built once per type in the constructor and called for every checked value.
        /// </summary>
        private readonly Func<string, bool> _checker;
        private readonly Type _type;
        /// <summary>
        /// Longest rejected value seen so far; it stays null until a value fails.
        /// </summary>
        private string _exception;
        /// <summary>
        /// Number of values that parsed.
        /// </summary>
        private int _valid;

        /// <summary>
        /// A value passes when it parses as the type (see <see cref="OperationInfoConverter.IsParsable{T}"/>).
        /// </summary>
        public ColumnParsableChecker(Type type)
        {
            Checker.ArgumentNotNull(type);
            _type = type;
            // The generic IsParsable is bound to the type through reflection once, and each check
            // then invokes it with the value. A null value fails without calling it.
            var isParsable = typeof(OperationInfoConverter).GetMethod(nameof(OperationInfoConverter.IsParsable)).MakeGenericMethod(type);
            _checker = value => value != null && (bool)isParsable.Invoke(null, new object[] { value });
        }

        public void Check(string value)
        {
            if (_checker(value))
            {
                _valid++;
            }
            else
            {
                // The first failure is stored even when it is null. Later failures replace it only
                // when they are non-null and strictly longer. Example: failures "ab", "abcd",
                // "wxyz" leave "abcd".
                if (_exception == null || value != null && _exception.Length < value.Length)
                {
                    _exception = value;
                }
            }
        }
        public Type Type
        {
            get { return _type; }
        }
        public int ValidCount
        {
            get { return _valid; }
        }
        public string Exception
        {
            get { return _exception; }
        }
        public override string ToString()
        {
            return _type.ToTypeString() + "Checker";
        }
    }
}
