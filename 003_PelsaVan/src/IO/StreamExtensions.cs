/*
 * Adapts a Stream to the library's byte-sequence interfaces. SingleInStream is a write-only sink
 * that appends each added byte, and SingleOutStream is a read-only source that consumes bytes from
 * the stream's current position. Neither class disposes the stream it wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using System.Windows.Forms;
using PelsaVan.Text;
using MatrixFormat = PelsaVan.Text.MatrixFormat;
using System.IO;

namespace PelsaVan.IO
{
    internal class SingleInStream : PelsaVan.ComponentModel.PelsaVanCore.NonElement, ISequenceSetter<byte>, ISyncCollection
    {
        [NonSerialized]
        private object _sync_root;
        private readonly Stream _stream;
        internal SingleInStream(Stream stream)
        {
            Checker.ArgumentNotNull(stream);
            // Only writable streams are accepted, since Add writes straight through.
            Checker.ArgumentTrue(stream.CanWrite);
            _stream = stream;
        }
        public void Add(byte item)
        {
            _stream.WriteByte(item);
        }
        /// <summary>
        /// コレクションと同時に使用された場合に、スレッド セーフな機能が保証されるかどうかを表す値を取得します。
        /// </summary>
        public virtual bool IsSynchronized
        {
            get { return false; }
        }
        /// <summary>
        /// コレクションと同時に使用された場合に、スレッド セーフな機能を提供する代理オブジェクトを取得します。
        /// </summary>
        public object SyncRoot
        {
            // The sync object is created lazily under a lock on this instance, so concurrent first
            // calls all get the same object.
            get
            {
                lock (this)
                {
                    if (_sync_root == null)
                    {
                        _sync_root = new object();
                    }
                }
                return _sync_root;
            }
        }
        public override string ToString()
        {
            return "In" + _stream;
        }
    }
    internal class SingleOutStream : PelsaVan.ComponentModel.PelsaVanCore.NonElement,
        ISequenceCollection<byte>, IByteConvertible
    {
        private readonly Stream _stream;
        public SingleOutStream()
            : this(Stream.Null)
        {
        }
        internal SingleOutStream(Stream stream)
        {
            Checker.ArgumentNotNull(stream);
            // Only readable streams are accepted. The parameterless constructor uses Stream.Null,
            // which reads as empty.
            Checker.ArgumentTrue(stream.CanRead);
            _stream = stream;
        }
        /// <summary>
        /// Consumes the next byte. At end of stream it returns 0, which cannot be told apart from a
        /// real zero byte.
        /// </summary>
        public byte GetRemoved()
        {
            int result = _stream.ReadByte();
            if (result < 0)
            {
                return 0;
            }
            return (byte)(result & 0xff);
        }
        /// <summary>
        /// Drains the rest of the stream through the enumerator.
        /// </summary>
        public byte[] ToArray()
        {
            return Enumerable.ToArray(this);
        }
        /// <summary>
        /// Reports the whole stream length, not the bytes still unread, and needs a stream that
        /// supports Length.
        /// </summary>
        public int Count
        {
            get { return (int)_stream.Length; }
        }
        public bool IsReadOnly
        {
            get { return true; }
        }
        public bool IsFixedSize
        {
            get { return true; }
        }
        public bool IsSynchronized
        {
            get { return false; }
        }
        public object SyncRoot
        {
            get { return this; }
        }
        /// <summary>
        /// Each enumeration reads from the current position and advances it. A second pass over the
        /// same stream therefore yields only what the first pass left unread.
        /// </summary>
        public IEnumerator<byte> GetEnumerator()
        {
            int byte_data = _stream.ReadByte();
            while (byte_data >= 0)
            {
                yield return (byte)(byte_data & 0xff);
                byte_data = _stream.ReadByte();
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        public TensorTypes Type
        {
            get { return TensorTypes.Vector; }
        }
        public int Dim
        {
            get { return Count; }
        }
        void IByteConvertible.SaveData(ISequenceSetter<byte> dataContainer)
        {
        }
        void IByteConvertible.LoadData(ISequenceCollection<byte> dataContainer)
        {
        }
        public override string ToString()
        {
            return "Out" + _stream;
        }
    }
}
