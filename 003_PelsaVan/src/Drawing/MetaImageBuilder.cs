/*
 * Records GDI+ drawing into an enhanced metafile, held by default in an in-memory stream, and
 * hands the result out as bytes, a Metafile or a write to a stream. The constructor creates the
 * metafile against a shared screen device context and opens a Graphics on it. Finalize disposes
 * that Graphics to end recording, and GetBuffer and WriteTo call it first. The Graphics is not
 * serialized, so deserialization runs SetGraphics again. Dispose releases the Graphics, the
 * metafile and the stream, including a metafile passed to the constructor.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using PelsaVan.ComponentModel;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// A metafile recorder: drawing goes through Graphics until Finalize, after which the recorded
    /// bytes or Metafile can be read; WriteTo finalizes too, so drawing ends before a write.
    /// </summary>
    [Serializable]
    public class MetaImageBuilder : PelsaVanCore.NonElement, IDisposable, IDeserializationCallback
    {
        /// <summary>
        /// One hidden form is shared by every instance; only its device context is used, as the
        /// reference device for new metafiles.
        /// </summary>
        static readonly Form __base_form = new Form();
        static readonly Graphics __base_form_g = __base_form.CreateGraphics();
        /// <summary>
        /// Taken once when the type initializes and passed to every Metafile that MakeMetaFile
        /// creates.
        /// </summary>
        static readonly IntPtr __device_pt = __base_form_g.GetHdc();
        /// <summary>
        /// A Graphics cannot be serialized; OnDeserialization rebuilds it from _meta_file.
        /// </summary>
        [NonSerialized]
        Graphics _g;

        public Graphics Graphics { get { return _g; } }
        public Graphics2D Graphics2D { get { return _g.ToGraphics2D(); } }

        /// <summary>
        /// False after Finalize, GetBuffer or WriteTo, and also when Graphics.FromImage threw in
        /// SetGraphics.
        /// </summary>
        public bool IsEditable { get { return _g != null; } }

        readonly MemoryStream _memory_stream;
        readonly Metafile _meta_file;

        Metafile MakeMetaFile()
        {
            Checker.StateTrue(_memory_stream != null);
            // EmfPlusDual records both EMF+ and plain EMF records, written into _memory_stream as
            // drawing proceeds.
            var meta_file = new Metafile(_memory_stream, __device_pt, EmfType.EmfPlusDual);
            return meta_file;
        }
        void SetGraphics()
        {
            // A failure to open a Graphics is not an error here: the builder just becomes
            // read-only, as IsEditable reports.
            try
            {
                _g = Graphics.FromImage(_meta_file);
            }
            catch(Exception)
            {
                _g = null;
            }
            Checker.StateTrue(_meta_file != null);
        }

        /// <summary>
        /// With no argument the builder owns a new stream and metafile; with a Metafile it draws
        /// onto that one, has no stream, and Dispose will dispose the given metafile.
        /// </summary>
        public MetaImageBuilder(Metafile meta = null)
        {
            if (meta == null)
            {
                // Must be set before MakeMetaFile, which checks that the stream exists.
                _memory_stream = new MemoryStream();
                _meta_file = MakeMetaFile();
            }
            else
            {
                _meta_file = meta;
            }
            SetGraphics();
        }
        /// <summary>
        /// Runs after the fields are restored, so _meta_file is available to SetGraphics.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            SetGraphics();
        }

        #region IDisposable
        /// <summary>
        /// このオブジェクトの参照が必要なくなったら呼び出してください
        /// </summary>
        public byte[] GetBuffer()
        {
            // Recording must end before the buffer is read, or the metafile data may be
            // incomplete.
            Finalize();
            if (_memory_stream == null)
            {
                return null;
            }
            // MemoryStream.GetBuffer returns the whole internal array, which can be longer than
            // Length; bytes past Length are not part of the metafile.
            return _memory_stream.GetBuffer();
        }
        public Metafile Finalize()
        {
            // Disposing the Graphics is what ends recording; repeated calls only return the same
            // metafile.
            if (_g != null)
            {
                _g.Dispose();
                _g = null;
            }
            return _meta_file;
        }
        public void WriteTo(Stream stream, ImageFormat format = null)
        {
            Checker.ArgumentNotNull(stream);
            Finalize();
            // Raw stream bytes are copied only for a builder that owns its stream and a null, Emf
            // or Wmf format; a Wmf request still gets the recorded EmfPlusDual bytes unchanged.
            if (_memory_stream != null && (format == null || format.Equals(ImageFormat.Emf) || format.Equals(ImageFormat.Wmf)))
            {
                stream.Write(_memory_stream.GetBuffer(), 0, (int)_memory_stream.Length);
            }
            else
            {
                // Taken by builders made from a given Metafile and for any other format, such as
                // Png; a null format saves as Emf.
                _meta_file.Save(stream, format ?? ImageFormat.Emf);
            }
            // A finished metafile takes no new Graphics: SetGraphics leaves Graphics null, so after
            // a write IsEditable is false and nothing more can be drawn.
            SetGraphics();
        }
        /// <summary>
        /// Each resource is disposed only if present; a metafile given to the constructor is
        /// disposed here too.
        /// </summary>
        public void Dispose()
        {
            if (_g != null)
            {
                _g.Dispose();
            }
            if (_meta_file != null)
            {
                _meta_file.Dispose();
            }
            if (_memory_stream != null)
            {
                _memory_stream.Dispose();
            }
        }
        public override string ToString()
        {
            // If reading the size or stream length throws, the catch below leaves the fallback
            // text to be returned.
            try
            {
                var s = "[Meta File";
                if (_meta_file != null)
                {
                    s += " : " + _meta_file.Width + "x" + _meta_file.Height;
                }
                if (_memory_stream != null)
                {
                    s += " : " + _memory_stream.Length + "Byte";
                }
                return s + "]";
            }
            catch (Exception)
            { }
            return "[Meta File Not Finalized]";
        }
        #endregion
    }
}
