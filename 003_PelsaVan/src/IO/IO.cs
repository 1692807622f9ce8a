/*
 * Support types for file kinds, byte-level file I/O, a non-closing stream wrapper and text
 * encodings. FileKind normalizes a name and an extension list. ByteDataIO and ByteObjectIO<T>
 * build on it to read and write raw bytes or self-serializing objects through a StreamInfo,
 * turning IOException into a false or default result. UncloseStream forwards everything to an
 * inner stream except Close and Dispose. TextEncorders lists candidate encodings and formats
 * display names that its GetEncoding can parse back.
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
using PelsaVan.Collections;
using System.Windows.Markup;
using PelsaVan.ComponentModel;
using System.Windows;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Remoting;

namespace PelsaVan.IO
{
    /// <summary>
    /// A file type identified by display name, with a normalized extension list that is never
    /// empty. Equality and hashing use Name alone, so FileKind("Text", "txt") and FileKind("Text",
    /// "log") are equal and collide as set or dictionary keys.
    /// </summary>
    [Serializable]
    public class FileKind : ElementValue<IFileKind>, IFileKind
    {
        private readonly String _name;
        /// <summary>
        /// Holds at least one entry; when no extension survives normalization it holds a single
        /// empty string.
        /// </summary>
        private readonly ReadOnlyVector<String> _extensions;
        /// <summary>
        /// コンストラクター。
        /// </summary>
        /// <param name="name">ファイルの種類。</param>
        /// <param name="extension">ファイルの拡張子。</param>
        /// <exception cref="ArgumentNullException">nameがnull。</exception>
        public FileKind(String name, String extension) : this(name, TypeInference.Cache(extension).Repeat(1)) { }

        /// <summary>
        /// コンストラクター。
        /// </summary>
        /// <param name="name">ファイルの種類。</param>
        /// <param name="extensions">ファイルの拡張子の配列。</param>
        /// <exception cref="ArgumentNullException">nameがnull。又は、extensionsがnull。</exception>
        public FileKind(String name, IEnumerable<String> extensions)
        {
            // A null name or sequence is rejected before filtering; null elements inside the
            // sequence are allowed and dropped below.
            Checker.ArgumentNotNull(name, 1); Checker.ArgumentNotNull(extensions, 1);
            //規則に反したデータをフィルタリングする。
            var separator_chars = FileSystemExtensions.__ext_separator_chars_array;//拡張子区切り記号。
            _name = name;
            var exts = extensions.Select(
                ext =>
                {
                    // Each extension goes through ToFileSystemValidChars, loses its leading
                    // separator characters, and has runs of asterisks collapsed by the regex \*+,
                    // so "a***b" becomes "a*b". Nulls and empty results are then dropped, and
                    // duplicates left after normalization are removed with the default
                    // case-sensitive string comparison.
                    return ext == null ? null : ext
                        .ToFileSystemValidChars(true, false, false).TrimStart(separator_chars)
                        .ReplaceByRegexWithoutTags("\\*+", "*");
                }
            ).Where(ext => ext != null && ext.Length > 0).Distinct().ToArray();
            //備考として、*.かもしれないといった、*.*の事例もあり得る。が、何も制御しない。
            if (exts.Length == 0)
                exts = TypeInference.Array(new string[] { "" });
            // The fallback to one empty string means Extensions yields at least one element even
            // when every input was rejected.
            _extensions = TypeInference.ToReadOnlyVector<String>(exts);
        }

        #region IFileKind

        /// <summary>
        /// Equals and GetHashCode are sealed but read this virtual property, so a subclass that
        /// overrides Name also changes how instances compare and hash.
        /// </summary>
        public virtual string Name
        {
            get { return _name; }
        }

        public virtual IEnumerable<string> Extensions
        {
            get { return _extensions; }
        }
        #endregion IFileKind

        public override String ToString()
        {
            return FileSystemExtensions.FileKindString(this);
        }

        #region IEquatable<IFileKind>

        /// <summary>
        /// 値式による等価性を返す。
        /// </summary>
        /// <param name="other">比較オブジェクト。</param>
        /// <returns>同じ値の場合は、true。同じではない場合は、false。</returns>
        public sealed override Boolean Equals(IFileKind other)
        {
            if (other == null)
                return false;
            // Ordinal comparison of names only; extensions and the concrete type are ignored, so a
            // ByteDataIO and a plain FileKind with the same name are equal.
            return this.Name == other.Name;
        }

        /// <summary>ハッシュ値を取得する。このメソッドは、<see cref="Object.GetHashCode()"/>メソッドをオーバーライドします。</summary>
        /// <returns>ハッシュ値。</returns>
        public sealed override Int32 GetHashCode()
        {
            return Name.GetHashCode();
        }

        #endregion IEquatable<IFileKind>
    }

    /// <summary>
    /// Reads and writes whole byte arrays through a StreamInfo. Only IOException is caught: it is
    /// reported through Checker.Inform and becomes a false or default result, while other
    /// exceptions propagate.
    /// </summary>
    [Serializable]
    class ByteDataIO : FileKind, IFileIO<Byte[]>
    {
        internal ByteDataIO(String name, String extension) : base(name, extension) { }
        internal ByteDataIO(String name, IList<String> extensions) : base(name, extensions) { }


        public Boolean Write(StreamInfo streamInfo, Byte[] data)
        {
            Checker.ArgumentNotNull(streamInfo, 1);

            using (var sr = streamInfo.GetWriter())
            {
                try
                {
                    sr.Write(data, 0, data.Length);
                    return true;
                }
                catch (IOException ex) { Checker.Inform(ex, null); }
            }
            return false;
        }

        /// <summary>
        /// Reads the whole stream into a new array sized by its Length, so the reader must report a
        /// length. A non-null default is also filled as a side effect, up to its own size, but the
        /// new array is what is returned. For a 10-byte stream and a 16-byte default, the default's
        /// first 10 bytes are overwritten and its last 6 kept. A 4-byte default receives only the
        /// first 4 bytes.
        /// </summary>
        public Byte[] Read(StreamInfo streamInfo, Byte[] @default)
        {
            Checker.ArgumentNotNull(streamInfo, 1);

            using (var sr = streamInfo.GetReader())
            {
                try
                {
                    var result = new Byte[sr.Length];
                    sr.Read(result, 0, result.Length);
                    if (@default != null)
                    {
                        if (@default.Length >= result.Length)
                            result.CopyTo(@default, 0);
                        else
                            result.Take(@default.Length).CopyTo(@default, 0);
                    }
                    return result;
                }
                catch (IOException ex) { Checker.Inform(ex, null); }
            }
            // Reached only after a caught IOException; the default comes back as passed, which is
            // null when the caller gave none.
            return @default;
        }
    }

    /// <summary>
    /// Variant for types that serialize themselves: Write hands the stream to SaveData and Read
    /// hands it to LoadData, with no extra framing, so both sides must agree on the layout. The
    /// byte-array members inherited from ByteDataIO remain available as overloads.
    /// </summary>
    [Serializable]
    sealed class ByteObjectIO<T> : ByteDataIO, IFileIO<T> where T : IByteConvertible, new()
    {
        internal ByteObjectIO(String name, String extension) : base(name, extension) { }
        internal ByteObjectIO(String name, IList<String> extensions) : base(name, extensions) { }

        public Boolean Write(StreamInfo streamInfo, T data)
        {
            Checker.ArgumentNotNull(streamInfo, 1);

            using (var sr = streamInfo.GetWriter())
            {
                try
                {
                    // SaveData receives the writer wrapped in a SingleInStream, and Read mirrors
                    // this with a SingleOutStream around the reader; the class itself adds no
                    // header or length.
                    var ss = new SingleInStream(sr);
                    data.SaveData(ss);
                    return true;
                }
                catch (IOException ex) { Checker.Inform(ex, null); }
            }
            return false;
        }

        public T Read(StreamInfo streamInfo, T @default)
        {
            Checker.ArgumentNotNull(streamInfo, 1);

            using (var sr = streamInfo.GetReader())
            {
                try
                {
                    var ss = new SingleOutStream(sr);
                    // For a reference-type T, a supplied default is loaded in place and returned,
                    // so the caller's object is changed. If LoadData throws IOException partway,
                    // that same partly loaded object is returned at the end.
                    var result = @default;
                    if (result == null)
                        result = default(T) != null ? default(T) : new T();
                    result.LoadData(ss);
                    return result;
                }
                catch (IOException ex) { Checker.Inform(ex, null); }
            }
            return @default;
        }
    }

    /// <summary>
    /// Stream wrapper that forwards every member to the innermost stream but makes Close and
    /// Dispose do nothing, so a using block or a closing reader over it leaves the stream
    /// underneath open. Equals, GetHashCode and ToString also forward, so the wrapper hashes and
    /// prints like its inner stream.
    /// </summary>
    internal class UncloseStream : Stream, IComposite<Stream>
    {
        private readonly Stream _stream;
        public Stream CompositeBase { get { return _stream; } }
        public UncloseStream(Stream stream)
        {
            // Stores the innermost stream rather than the argument:
            // UncloseStream(UncloseStream(fileStream)) keeps fileStream directly, so each call
            // crosses one layer of forwarding however deep the nesting.
            _stream = GetBase(stream);
        }
        /// <summary>
        /// ストリームを取得します。
        /// </summary>
        /// <param name="stream">指定ストリーム。</param>
        /// <returns>ストリーム。</returns>
        private static Stream GetBase(Stream stream)
        {
            // A null stream becomes Stream.Null, so the wrapper still has a target that discards
            // writes and reads nothing instead of throwing.
            stream = stream ?? Stream.Null;
            var composite = stream as IComposite<Stream>;
            if (composite != null)
                return GetBase(composite.CompositeBase) ?? stream;
            else
                return stream;
        }

        #region sealed override
        /// <summary>
        /// ストリームが読み取りをサポートするかどうかを示す値を取得します。
        /// </summary>
        public sealed override bool CanRead { get { return _stream.CanRead; } }
        /// <summary>
        /// ストリームがシークをサポートするかどうかを示す値を取得します。
        /// </summary>
        public sealed override bool CanSeek { get { return _stream.CanSeek; } }
        /// <summary>
        /// タイムアウトに達した場合に現在の Stream オブジェクトが後で読み取り操作と書き込み操作を受信するかどうかを判断する値を取得します。
        /// </summary>
        public sealed override bool CanTimeout { get { return _stream.CanTimeout; } }
        /// <summary>
        /// ストリームが書き込みをサポートするかどうかを示す値を取得します。
        /// </summary>
        public sealed override bool CanWrite { get { return _stream.CanWrite; } }
        /// <summary>
        /// このストリーム内の位置を取得または設定します。
        /// </summary>
        public sealed override long Position
        {
            get { return _stream.Position; }
            set { _stream.Position = value; }
        }
        /// <summary>
        /// ストリームの長さを取得します。
        /// </summary>
        public sealed override long Length { get { return _stream.Length; } }
        /// <summary>
        /// 読み取りのタイムアウトを取得または設定します。
        /// </summary>
        public sealed override int ReadTimeout
        {
            get { return _stream.ReadTimeout; }
            set { _stream.ReadTimeout = value; }
        }
        /// <summary>
        /// 書き込みのタイムアウトを取得または設定します。
        /// </summary>
        public sealed override int WriteTimeout
        {
            get { return _stream.WriteTimeout; }
            set { _stream.WriteTimeout = value; }
        }
        /// <summary>
        /// ストリームを閉じます。
        /// </summary>
        public override void Close() { }
        /// <summary>
        /// ストリームが使用しているアンマネージ リソースを解放し、オプションでマネージ リソースも解放します。
        /// </summary>
        /// <param name="disposing">マネージ リソースとアンマネージ リソースの両方を解放する場合は true。アンマネージ リソースだけを解放する場合は false。</param>
        protected override void Dispose(bool disposing) { }
        /// <summary>
        /// ストリームからバイトのブロックを読み取り、読み取ったバイト数でストリーム内の位置を進めます。
        /// </summary>
        /// <param name="buffer">指定したバイト配列の offset から（offset + count - 1）までの値を、現在のストリームから読み取ったバイトで置き換えます。</param>
        /// <param name="offset">現在のストリームから読み取ったデータの格納を開始する、buffer のバイト オフセット。</param>
        /// <param name="count">読み取るバイト数。</param>
        /// <returns>
        ///  buffer に読み取られた総バイト数。指定したバイト数が利用可能であることを保証するには、指定したバイト数より小さっくなることもあります。
        ///  バイト数の要求があったものの現在の位置がストリームの末尾より大きい、0 は、ストリームの最後に達しているかストリームが無効になっていることを示します。
        /// </returns>
        public sealed override int Read(byte[] buffer, int offset, int count)
        {
            return _stream.Read(buffer, offset, count);
        }
        /// <summary>
        /// ストリームから 1 バイト数を読み取り、ストリーム内の位置を 1 バイト進めます。
        /// </summary>
        /// <returns>ストリームから読み取られるキャスト Byte。 byte は符号なし値として表示され、範囲は 0-255です。 現在位置からストリームの終わりまでストリームの読み込みができない場合は、 -1。</returns>
        public sealed override int ReadByte()
        {
            return _stream.ReadByte();
        }
        /// <summary>
        /// ストリーム内の現在位置を、指定した位置に設定します。
        /// </summary>
        /// <param name="offset">origin 参照を基準にした現在のストリームのバイト オフセットです。</param>
        /// <param name="origin">offset に対して相対的な新しい位置を取得するための、参照ポイントとして使用される SeekOrigin 型の値。</param>
        /// <returns>現在のストリーム内の新しい位置。</returns>
        public sealed override long Seek(long offset, SeekOrigin origin)
        {
            return _stream.Seek(offset, origin);
        }
        /// <summary>
        /// ストリームの長さを指定した値に設定します。
        /// </summary>
        /// <param name="value">希望するストリームの長さ。</param>
        public sealed override void SetLength(long value)
        {
            _stream.SetLength(value);
        }
        /// <summary>
        /// ストリームにバイトのブロックを書き込み、書き込んだバイト数でストリーム内の位置を進めます。
        /// </summary>
        /// <param name="buffer">現在のストリームにコピーするバイトのバイト配列。</param>
        /// <param name="offset">現在のストリームにバイトのコピーを開始する、バイト配列内の 0 から始まるバイト オフセット。</param>
        /// <param name="count">バイト配列から現在のストリームに書き込むバイト数。</param>
        public sealed override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
        }
        /// <summary>
        /// バイトをストリームの現在位置に書き込み、ストリーム内の位置を 1 バイト進めます。
        /// </summary>
        /// <param name="value">書き込むバイト。</param>
        public sealed override void WriteByte(byte value)
        {
            _stream.WriteByte(value);
        }
        /// <summary>
        /// リモート オブジェクトとの通信に使用するすべての関連情報が格納された、オブジェクトの作成に必要なすべての情報を所有したオブジェクトを作成します。 
        /// </summary>
        /// <param name="requestedType">オブジェクト参照が参照するオブジェクトの Type です。</param>
        /// <returns>リモート オブジェクトとの通信に使用できるすべての関連情報が格納された ObjRef です。</returns>
        public sealed override ObjRef CreateObjRef(Type requestedType)
        {
            return _stream.CreateObjRef(requestedType);
        }
        /// <summary>
        /// このインスタンスの有効期間ポリシーを管理する、現在のライフタイム サービス オブジェクトを取得します。アクセスすると、この有効期間ポリシーをカスタマイズ できます。
        /// </summary>
        /// <returns>このインスタンスの有効期間ポリシーを管理する、ILease 型のオブジェクト。 </returns>
        public sealed override object InitializeLifetimeService()
        {
            return _stream.InitializeLifetimeService();
        }
        /// <summary>
        /// バッファーをクリーンアップし、バッファリングされているすべてのデータを実際の基になるデバイスにコミットします。機能は、派生クラスによって実装する必要があります。
        /// </summary>
        public sealed override void Flush()
        {
            // Flush still reaches the inner stream, so its buffered data can be pushed out even
            // though closing is suppressed.
            _stream.Flush();
        }
        /// <summary>
        /// ストリームから、バイト ブロックの非同期読み取りを開始します。
        /// </summary>
        /// <param name="buffer">出力バッファー。</param>
        /// <param name="offset">出力データを格納し始める位置。</param>
        /// <param name="count">最大で読み取られる数。</param>
        /// <param name="callback">非同期操作の完了時に呼び出されるオプションの非同期コールバックです。</param>
        /// <param name="state">この特定の非同期要求に関するユーザー指定の情報を含むユーザー指定のオブジェクト。</param>
        /// <returns> 非同期読み出し操作を参照する IAsyncResult。</returns>
        public sealed override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return _stream.BeginRead(buffer, offset, count, callback, state);
        }
        /// <summary>
        /// ストリームに、バイトのブロックの非同期書き込みを開始します。 
        /// </summary>
        /// <param name="buffer">出力バッファー。</param>
        /// <param name="offset">入力データを格納し始める位置。</param>
        /// <param name="count">書き込むバイト数。</param>
        /// <param name="callback">非同期操作の完了時に呼び出されるオプションの非同期コールバックです。</param>
        /// <param name="state">この特定の非同期要求に関するユーザー指定の情報を含むユーザー指定のオブジェクト。</param>
        /// <returns> 非同期書き込み操作を参照する IAsyncResult。</returns>
        public sealed override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            return _stream.BeginWrite(buffer, offset, count, callback, state);
        }
        /// <summary>
        /// 保留中の非同期読み取りが完了するのを待ちます。
        /// </summary>
        /// <param name="asyncResult">BeginRead (Byte[], Int32, Int32, AsyncCallback, Object) から返される保留中の非同期 I/O 要求を表すオブジェクトへの参照。</param>
        /// <returns>
        ///  この Stream によって、要求されたバイト数まで読み取られた合計バイト数。 合計バイト数は、ストリームからすでに使用可能なバイト数よりも少なくなる場合があります。
        ///  バイト数の要求があったものの現在の位置がストリームの末尾より大きい、0 はコードの終了を示します。
        /// </returns>
        public sealed override int EndRead(IAsyncResult asyncResult)
        {
            return _stream.EndRead(asyncResult);
        }
        /// <summary>
        /// 非同期書き込みが完了するまで待機します。
        /// </summary>
        /// <param name="asyncResult">保留中の読み取りを表すオブジェクト。</param>
        public sealed override void EndWrite(IAsyncResult asyncResult)
        {
            _stream.EndWrite(asyncResult);
        }
        /// <summary>
        /// 指定したオブジェクトが現在のオブジェクトと等しいかどうかを確認します。
        /// </summary>
        /// <param name="obj">現在のオブジェクトと比較するオブジェクト。</param>
        /// <returns>指定したオブジェクトが現在のオブジェクトと等しい場合は true。それ以外の場合は false。</returns>
        public sealed override bool Equals(object obj)
        {
            return _stream.Equals(obj);
        }
        /// <summary>
        /// 既定のハッシュ関数として機能します。
        /// </summary>
        /// <returns>現在のインスタンスのハッシュ コード。</returns>
        public sealed override int GetHashCode()
        {
            return _stream.GetHashCode();
        }
        /// <summary>
        /// 現在のオブジェクトを表す文字列を返します。
        /// </summary>
        /// <returns>現在のオブジェクトを表す文字列。</returns>
        public sealed override string ToString()
        {
            return _stream.ToString();
        }
        #endregion sealed override
    }
    /// <summary>
    /// Encoding helpers: a replaceable default that TextWriterLines and TextWriterBaseJointed
    /// report as their Encoding, lists of candidate encodings, and a display name from Name that
    /// GetEncoding can turn back into an Encoding.
    /// </summary>
    public static class TextEncorders
    {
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
        /// The setter ignores null, so Default always holds an encoding; it starts as
        /// Encoding.Default.
        /// </summary>
        public static Encoding Default { get { return __default; } set { __default = value ?? __default; } }
        private static Encoding __default = Encoding.Default;
        /// <summary>
        /// A fixed list of six built-in encodings in this order, produced anew by the iterator on
        /// each enumeration.
        /// </summary>
        public static IEnumerable<Encoding> Universal
        {
            get
            {
                yield return Encoding.UTF8;
                yield return Encoding.UTF7;
                yield return Encoding.ASCII;
                yield return Encoding.Unicode;
                yield return Encoding.BigEndianUnicode;
                yield return Encoding.UTF32;
            }
        }
        /// <summary>
        /// Every code page the platform reports, resolved lazily; a code page whose GetEncoding
        /// throws is reported to Consoles.ErrorInternal and skipped. The query is deferred, so each
        /// enumeration resolves the code pages again and can report the same failure again.
        /// </summary>
        public static IEnumerable<Encoding> All
        {
            get
            {
                return Encoding.GetEncodings()
                    .Select(encode_info =>
                    {
                        try
                        {
                            return Encoding.GetEncoding(encode_info.CodePage);
                        }
                        catch (Exception ex) { Checker.Inform(ex, Consoles.ErrorInternal); }
                        return null;
                    })
                    .Where(r => r != null)
                    ;
            }
        }
        /// <summary>
        /// The Japanese encodings from ListNameJP that resolve, followed by Universal, with later
        /// duplicates removed. When all of them resolve, the order is SHIFT_JIS, EUC-JP,
        /// ISO-2022-JP and then the six universal encodings.
        /// </summary>
        public static IEnumerable<Encoding> List
        {
            get
            {
                return ListNameJP.Select(name =>
                {
                    try
                    {
                        return Encoding.GetEncoding(name);
                    }
                    catch (Exception ex) { Checker.Inform(ex, Consoles.ErrorInternal); }
                    return null;
                })
                .Where(r => r != null)
                .Concat(Universal)
                .Distinct();
            }
        }
        public static IEnumerable<String> ListNameJP
        {
            get
            {
                yield return "SHIFT_JIS";
                yield return "EUC-JP";
                yield return "ISO-2022-JP";
            }
        }
        /// <summary>
        /// Builds a display name from EncodingName and the upper-cased WebName. If EncodingName
        /// already contains it, as "Unicode (UTF-8)" does for WebName "utf-8", it is returned
        /// unchanged. Without a parenthesis, the WebName is appended in parentheses. When the
        /// parenthesized text does not occur in the WebName, the closing parenthesis is replaced by
        /// " : " plus the WebName: "Japanese (JIS)" with "iso-2022-jp" becomes "Japanese (JIS :
        /// ISO-2022-JP)".
        /// </summary>
        public static String Name(this Encoding encoding)
        {
            var name = encoding.EncodingName;
            var webname = encoding.WebName.ToUpper();
            if (name.Contains(webname)) return name;
            var range = name.RangeOf("(", ")");
            if (range.IsValid)
            {
                //jpのような場合には、括弧内で(Shift-JIS)のように返される。
                var web = name.Substring(range);
                if (webname.Contains(web))
                    return name.Substring(name.RangeOf("(", ")", default(IndexRange), StringSearchCatcherOptions.None).Before) + webname.ToCatched("()");
                else 
                    return name.TrimEnd(") ".ToCharArray()) + NameSp + webname + ")";
            }
            else return name + " (" + webname + ")";
        }
        /// <summary>
        /// Separator inserted by Name and searched for by GetEncoding; both must use this same
        /// value for display names to round-trip.
        /// </summary>
        private const String NameSp = " : ";
        /// <summary>
        /// Parses a display name from Name back into an encoding. It narrows to the text between "
        /// : " and ")" when present, then to the text between "(" and ")", and passes the rest to
        /// Encoding.GetEncoding. A plain name such as "utf-8" has neither marker and passes
        /// unchanged; a name Encoding.GetEncoding does not know makes it throw ArgumentException.
        /// </summary>
        public static Encoding GetEncoding(string name)
        {
            Checker.ArgumentNotNull(name, 1);
            var indexrange = name.RangeOf(NameSp, ")");
            if (indexrange.IsValid)
                name = name.Substring(indexrange);
            indexrange = name.RangeOf("(", ")");
            if(indexrange.IsValid)
                name = name.Substring(indexrange);
            var result = Encoding.GetEncoding(name);
            return result;
        }
    }
}
