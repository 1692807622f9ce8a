/*
 * Keeps a static registry of image readers and writers keyed by format GUID, built once from the
 * GDI+ encoders and decoders, and picks entries from it by format or by file extension. Plain
 * formats read and write through System.Drawing. The GIF and EMF/WMF entries are replaced by
 * subclasses that produce and parse their own bytes. A catch-all entry under Guid.Empty forwards
 * each write to the entry that matches the target file's extension. The generic subclass adds
 * typed Read and Write for those special formats, and the static constructor fills the table
 * before any lookup runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using PelsaVan.Drawing;
using PelsaVan.IO;

namespace PelsaVan.IO
{
    /// <summary>
    /// このクラスは System.Drawing.Image を扱う IO を提供する抽象クラスです。
    /// </summary>
	public abstract partial class ImageIO : FileKind, IFileIO<Image>, IFileIO<ImageData>
	{
        /// <summary>
        /// Registry shared by all lookups. The key is a codec FormatID, or Guid.Empty for the
        /// catch-all entry, and the table is filled in the static constructor.
        /// </summary>
        private static readonly Dictionary<Guid, ImageIO> __list = new Dictionary<Guid, ImageIO>();
        /// <summary>
        /// Returns every registered IO, reordered for a preferred format and for the formats the
        /// given data matches. With adjustToData, the IOs for the matched formats are taken out of
        /// the list and handed to ConcatInFirst. The filter also requires a non-null Format, so
        /// entries without one, such as the catch-all, drop out once there is at least one match.
        /// With no matches, All is true and nothing is removed. topFormat then does the same for a
        /// single IO, and that pass drops every null-Format entry.
        /// </summary>
        internal static ImageIO[] ImageIOList(ImageFormat topFormat, ImageData adjustToData)
        {
            var list = __list.SelectValue();
            if (adjustToData != null)
            {
                var tops = adjustToData.MatchedFormats().Select(GetImageIO).ToArray();
                list = list.Where(io => tops.All(t => io.Format != null && io.Format.Guid != t.Format.Guid)).ConcatInFirst(tops);
            }
            if (topFormat != null)
            {
                var top = GetImageIO(topFormat);
                list = list.Where(io => io.Format != null && (top.Format == null || io.Format.Guid != top.Format.Guid)).ConcatInFirst(top);
            }
            return list.ToArray();
        }
        /// <summary>
        /// Falls back to the catch-all entry under Guid.Empty when format is null or its GUID is
        /// not registered. For example, an unregistered format returns the catch-all IO instead of
        /// throwing KeyNotFoundException.
        /// </summary>
        internal static ImageIO GetImageIO(ImageFormat format = null)
        {
            Guid g = Guid.Empty;
            if (format != null && __list.ContainsKey(format.Guid))
            {
                g = format.Guid;
            }
            return __list[g];
        }
        /// <summary>
        /// Maps a file to a registered format by its extension: "Photo.PNG" becomes "png". The
        /// non-catch-all entries are then scanned in dictionary order, and the first whose
        /// Extensions contains it wins. A null file, no match, or any exception during the scan
        /// gives null.
        /// </summary>
        internal static ImageFormat GetImageFormat(System.IO.FileInfo file)
        {
            if (file != null)
            {
                try
                {
                    var e = file.Extension.Trim('.').ToLower();
                    foreach (var fmt in __list.Where(pair => pair.Key != Guid.Empty).SelectValue())
                    {
                        if (fmt.Extensions.Contains(e))
                        {
                            return fmt.Format;
                        }
                    }
                }
                catch (Exception) { }
            }
            return null;
        }
        /// <summary>
        /// Encoder paired with the decoder. It is null when GDI+ has no encoder for the format,
        /// which makes the base CanWrite false.
        /// </summary>
        private readonly System.Drawing.Imaging.ImageCodecInfo _write_codec;
        /// <summary>
        /// Decoder whose FormatID is the registry key for the codec-backed entries.
        /// </summary>
        private readonly System.Drawing.Imaging.ImageCodecInfo _read_codec;
        /// <summary>
        /// Format passed to Image.Save in Write and exposed through Format.
        /// </summary>
        private readonly System.Drawing.Imaging.ImageFormat _format;
        /// <summary>
        /// Splits the codec's extension pattern, so "*.JPG;*.JPEG" yields "jpg" and "jpeg". A null
        /// codec yields no extensions.
        /// </summary>
        private static IEnumerable<string> GetExtensions(System.Drawing.Imaging.ImageCodecInfo info)
        {
            if (info == null)
            {
                return Enumerable.Empty<string>();
            }
            string[] extsAll = info.FilenameExtension.Split(';');
            return extsAll.Select(ext => ext.Replace("*.", "").ToLower());
        }
        /// <summary>
        /// Each GDI+ decoder becomes an ImageIOSingle paired with the encoder of the same FormatID,
        /// or with none, which leaves that entry read-only. The catch-all is then stored under
        /// Guid.Empty. Last, the metafile and GIF entries are swapped for subclasses that reuse the
        /// codecs already stored, so the plain entries must be added first.
        /// </summary>
        static ImageIO()
        {
            var save_list = ImageCodecInfo.GetImageEncoders();
            var list = ImageCodecInfo.GetImageDecoders().Select(read => new ImageIOSingle(save_list.FirstOrDefault(save => save.FormatID == read.FormatID), read));
            foreach (var io in list)
            {
                __list.Add(io._read_codec.FormatID, io);
            }
            #region Any
            __list[Guid.Empty] = new ImageIOAny();
            #endregion
            #region Meta
            {
                // An existing EMF entry is rebuilt as ImageIOMeta with the same codecs.
                if (__list.ContainsKey(ImageFormat.Emf.Guid))
                {
                    var i = __list[ImageFormat.Emf.Guid];
                    __list[ImageFormat.Emf.Guid] = new ImageIOMeta(i._write_codec, i._read_codec);
                }
                else
                {
                    __list[ImageFormat.Wmf.Guid] = new ImageIOMeta();
                }
                if (__list.ContainsKey(ImageFormat.Wmf.Guid))
                {
                    var i = __list[ImageFormat.Wmf.Guid];
                    __list[ImageFormat.Wmf.Guid] = new ImageIOMeta(i._write_codec, i._read_codec);
                }
            }
            #endregion
            #region Gif
            {
                // GIF gets an entry whether or not GDI+ has a GIF decoder; when it has one, its
                // codecs are carried over.
                if (__list.ContainsKey(ImageFormat.Gif.Guid))
                {
                    var i = __list[ImageFormat.Gif.Guid];
                    __list[ImageFormat.Gif.Guid] = new ImageIOGif(i._write_codec, i._read_codec);
                }
                else
                {
                    __list[ImageFormat.Gif.Guid] = new ImageIOGif();
                }
            }
            #endregion
        }
        /// <summary>
        /// この IO がファイルの書き込みに対応しているかどうかを表す値を取得します。
        /// </summary>
        public virtual bool CanWrite
        {
            // Codec-backed entries can write only when an encoder was found. The catch-all, GIF
            // and metafile subclasses override this to true.
            get { return _write_codec != null; }
        }
        /// <summary>
        /// Imageのフォーマットを取得します。
        /// </summary>
        public ImageFormat Format
        {
            get { return _format; }
        }
        /// <summary>
        /// このストリームの文字列表現を返します。
        /// </summary>
        /// <returns>このストリームの文字列表現</returns>
        public sealed override string ToString()
        {
            return this.FileKindString();
        }

        /// <summary>
        /// 指定した <see cref="StreamInfo"/> に <see cref="Image"/> を書き込みます。
        /// </summary>
        /// <param name="streamInfo">書き込み先の情報</param>
        /// <param name="data">書き込む画像</param>
        /// <returns><see cref="Image"/> を適切に書き込むことができたなら true を、それ以外で false を返します。</returns>
		public virtual bool Write(StreamInfo streamInfo, Image data)
		{
            // The capability check runs before the argument checks, so a read-only IO throws even
            // when given null arguments.
            if (!CanWrite)
            {
                throw Checker.NotSupported();
            }
			Checker.ArgumentNotNull(streamInfo);
			Checker.ArgumentNotNull(data);
        	// Only IOException becomes a false result after Checker.Inform; other exceptions from
        	// the writer or from Image.Save propagate.
        	try
        	{
                using (var stream = streamInfo.GetWriter())
                {
                    data.Save(stream, _format);
                }
				return true;
			}
            catch (System.IO.IOException e)
			{
			    Checker.Inform(e);
			}
			return false;
		}
		/// <summary>
		/// 指定した <see cref="StreamInfo"/> に <see cref="ImageData"/> を書き込みます。
		/// </summary>
		/// <param name="streamInfo">書き込み先の情報</param>
		/// <param name="data">書き込む画像データ</param>
		/// <returns><see cref="ImageData"/> を適切に書き込むけるなら true を、それ以外で false を返します。</returns>
        public bool Write(StreamInfo streamInfo, ImageData data)
		{
			Checker.ArgumentNotNull(streamInfo);
			Checker.ArgumentNotNull(data);
            // Encoding is left to ImageData.Save with this IO's Format. No CanWrite check happens
            // here, so the result depends only on ImageData.Save.
            return data.Save(streamInfo, Format);
		}
        /// <summary>
        /// 指定した <see cref="StreamInfo" /> から <see cref="Image" /> を読み込みます。
        /// </summary>
        /// <param name="streamInfo">読み込み元の情報</param>
        /// <param name="default">読み込みに失敗した場合に返す画像</param>
        /// <returns>読み込んだ <see cref="Image" />、失敗した場合は <paramref name="default"/></returns>
        public ImageData Read(StreamInfo streamInfo, ImageData @default)
		{
			Checker.ArgumentNotNull(streamInfo);
            // A null result from ImageData.Load falls back to the caller's default.
            return ImageData.Load(streamInfo) ?? @default;
		}
        /// <summary>
        /// 指定した <see cref="StreamInfo" /> から <see cref="Image" /> を読み込みます。
        /// </summary>
        /// <param name="streamInfo">読み込み元の情報</param>
        /// <param name="default">読み込みに失敗した場合に返す画像</param>
        /// <returns>読み込んだ <see cref="Image" />、失敗した場合は <paramref name="default"/></returns>
        public Image Read(StreamInfo streamInfo, Image @default)
		{
			Checker.ArgumentNotNull(streamInfo);
			// The source stream is disposed when this block ends, which is why the image is
			// decoded from a separate in-memory copy.
			using (var stream = streamInfo.GetReader())
			{
				// Every failure returns @default. IOException and OutOfMemoryException are first
				// passed to Checker.Inform, and any other exception is dropped silently.
				try
				{
					// The data is copied to a memory stream that stays open while the returned
					// Image is still in use.
					var memory = new System.IO.MemoryStream();
					stream.CopyTo(memory);
					// CopyTo leaves the memory stream at its end, so rewinding lets
					// Image.FromStream decode from the first byte.
					memory.Position = 0;
					Image result = Image.FromStream(memory);
					return result;
				}
				catch (System.IO.IOException e)
				{
				    Checker.Inform(e);
				}
                catch (System.OutOfMemoryException e)
                {
                    Checker.Inform(e);
                }
				catch(Exception)
				{}
			}
			return @default;
		}
        /// <summary>
        /// 指定した情報から画像を読み込みます。
        /// </summary>
        /// <param name="selectedInfo">読み取り先の情報</param>
        /// <param name="option">読み取りに関するオプション</param>
        /// <returns>読み込んだ画像</returns>
        public ImageData Load(System.IO.FileSystemInfo selectedInfo = null, FileOpenOptions option = FileOpenOptions.LastAccess)
        {
            // The cast reaches the IFileIO<ImageData> implementation and passes null as its
            // fallback value.
            return ((IFileIO<ImageData>)this).Load(selectedInfo, option, null);
        }
        /// <summary>
        /// 指定した情報へ画像を書き込みます。
        /// </summary>
        /// <param name="data">書き込む画像</param>
        /// <param name="initialInfo">書き込み先を未定の場合開いているディレクトリ</param>
        /// <param name="option">書き込みに関するオプション</param>
        /// <param name="saveToInitialInfo">最初に <paramref name="initialInfo"/> が示すものがディレクトリでなかった場合にかぎり、 <paramref name="option"/> の書込み方に関わりなく <paramref name="initialInfo"/> が示すファイルに保存します。</param>
        public System.IO.FileInfo Save(ImageData data, System.IO.FileSystemInfo initialInfo = null, FileOpenOptions option = FileOpenOptions.SaveDefault, bool saveToInitialInfo = true)
        {
            // Forwards all arguments unchanged to the IFileIO<ImageData> implementation.
            return ((IFileIO<ImageData>)this).Save(data, initialInfo, option, saveToInitialInfo);
        }
        #region implements

        /// <summary>
        /// Catch-all IO. It writes by picking the IO that matches the target file's extension, and
        /// returns false when there is no match.
        /// </summary>
        private sealed class ImageIOAny : ImageIO
        {
            /// <summary>
            /// Registered with the wildcard extension "*" and with no codecs and no format.
            /// </summary>
            internal ImageIOAny()
                : base("Any Image File", null, null, new[] { "*" }, null)
            {
            }
            public sealed override bool CanWrite
            {
                get { return true; }
            }
            public sealed override bool Write(StreamInfo streamInfo, Image data)
            {
                Checker.ArgumentNotNull(streamInfo);
                Checker.ArgumentNotNull(data);
                // A file with no recognised extension, or no file at all, makes GetImageFormat
                // return null, so GetImageIO hands back this same entry. Returning false there
                // stops it from calling its own Write endlessly. Example: "a.xyz" gives false,
                // while a file whose extension a registered entry lists is written by that entry.
                var io = GetImageIO(GetImageFormat(streamInfo.File));
                if (io == this)
                {
                    return false;
                }
                return io.Write(streamInfo, data);
            }
        }
        /// <summary>
        /// Plain codec-backed entry that passes only its codec pair to the base constructor.
        /// </summary>
        private sealed class ImageIOSingle : ImageIO
        {
            internal ImageIOSingle(ImageCodecInfo write, ImageCodecInfo read) : base(null, write, read, null, null)
            {
            }
        }
        private sealed class ImageIOGif : ImageIO<GifData>
        {
            /// <summary>
            /// Used when GDI+ has no GIF decoder, so the name, extension and format are supplied
            /// directly.
            /// </summary>
            internal ImageIOGif()
                : base("GIF", null, null, new[] { "gif" }, ImageFormat.Gif)
            {
            }
            internal ImageIOGif(ImageCodecInfo write, ImageCodecInfo read)
                : base(null, write, read, null)
            {
            }
            /// <summary>
            /// Writing does not need a GDI+ encoder, since the bytes come from GifData.
            /// </summary>
            public sealed override bool CanWrite
            {
                get { return true; }
            }
            public sealed override bool Write(StreamInfo streamInfo, Image data)
            {

                // An image whose saved form is already an animation is written as it is. Any other
                // image is first reduced to an indexed bitmap and wrapped as GifData.
                var anim = GifData.FromImageSaveMethod(data) as GifData.Animation;
                return Write(streamInfo, anim ?? GifData.FromIndexed(BitmapBuilder.FromImage(data).ToIndexed(), null));
            }
            public sealed override bool Write(StreamInfo streamInfo, GifData data)
            {
                Checker.ArgumentNotNull(streamInfo);
                Checker.ArgumentNotNull(data);
                // Bytes go out one at a time. An IOException here is not caught and reaches the
                // caller; otherwise the result is true.
                using (var stream = streamInfo.GetWriter())
                {
                    foreach (var by in data.Data)
                    {
                        stream.WriteByte(by);
                    }
                }
                return true;
            }
            public sealed override GifData Read(StreamInfo streamInfo, GifData @default)
            {
                Checker.ArgumentNotNull(streamInfo);
                // The whole stream is read into memory before parsing, and a null parse result
                // falls back to @default.
                var result = GifData.FromByteStream(streamInfo.ReadBytes()) ?? @default;
                return result;
            }
        }
        private sealed class ImageIOMeta : ImageIO<MetaImageBuilder>
        {
            /// <summary>
            /// Fallback entry for when GDI+ has no EMF decoder; it lists both emf and wmf
            /// extensions under the EMF format.
            /// </summary>
            internal ImageIOMeta()
                : base("EMF", null, null, new[] { "emf", "wmf" }, ImageFormat.Emf)
            {
            }
            internal ImageIOMeta(ImageCodecInfo write, ImageCodecInfo read)
                : base(null, write, read, null)
            {
            }
            public sealed override bool CanWrite
            {
                get { return true; }
            }
            /// <summary>
            /// Metafiles go through MetaImageBuilder. Other images go to base.Write, whose CanWrite
            /// check sees this class's override and so does not throw, leaving Image.Save with the
            /// stored format to do the work.
            /// </summary>
            public sealed override bool Write(StreamInfo streamInfo, Image data)
            {
                var meta = data as Metafile;
                if (meta != null)
                {
                    return Write(streamInfo, new MetaImageBuilder(meta));
                }
                return base.Write(streamInfo, data);
            }
            public sealed override bool Write(StreamInfo streamInfo, MetaImageBuilder data)
            {
                Checker.ArgumentNotNull(streamInfo);
                Checker.ArgumentNotNull(data);
                using (var stream = streamInfo.GetWriter())
                {
                    try
                    {
                        // The format passed to WriteTo comes from the target file's extension. It
                        // is null when the extension matches no registered entry.
                        data.WriteTo(stream, GetImageFormat(streamInfo.File));
                        return true;
                    }
                    catch (System.IO.IOException e)
                    {
                        Checker.Inform(e);
                    }
                    return false;
                }
            }
            public sealed override MetaImageBuilder Read(StreamInfo streamInfo, MetaImageBuilder @default)
            {
                // Decodes through the plain Image reader. Any result that is not a Metafile,
                // including a failed read, returns @default.
                var meta = Read(streamInfo, (Image)null) as Metafile;
                if (meta == null)
                {
                    return @default;
                }
                MetaImageBuilder mib = new MetaImageBuilder(meta);
                return mib;
            }
        }
        #endregion
	}

    /// <summary>
    /// このクラスはイメージ クラスを扱う IO を提供します。
    /// </summary>
    public abstract class ImageIO<T> : ImageIO, IFileIO<T> where T : class
    {
        #region Read & Write

        /// <summary>
        /// 指定した <see cref="StreamInfo"/> に指定した <typeparamref name="T" /> を書き込みます。
        /// </summary>
        /// <param name="streamInfo">書き込み先の情報</param>
        /// <param name="data">書き込む <typeparamref name="T" /></param>
        /// <returns><typeparamref name="T" /> を適切に書き込むことができたなら true を、それ以外で false を返します。 </returns>
        public abstract bool Write(StreamInfo streamInfo, T data);

        /// <summary>
        /// 指定した <see cref="StreamInfo"/> から <typeparamref name="T"/> を読み込みます。
        /// </summary>
        /// <param name="streamInfo">読み込み元の情報</param>
        /// <param name="default">読み込みに失敗した場合に返す <typeparamref name="T"/></param>
        /// <returns>読み込んだ <typeparamref name="T" />、失敗した場合は <paramref name="default"/></returns>
        public abstract T Read(StreamInfo streamInfo, T @default);
        #endregion
        /// <summary>
        /// Forwards every argument to the non-generic base constructor; format defaults to null.
        /// </summary>
        internal ImageIO(
            string name, ImageCodecInfo write, ImageCodecInfo read, IEnumerable<string> others, ImageFormat format = null)
            : base(name, write, read, others, format)
        {
        }
        #region ファイル操作関連
        /// <summary>
        /// 指定した情報から画像を読み込みます。
        /// </summary>
        /// <param name="selectedInfo">読み取り先の情報</param>
        /// <param name="option">読み取りに関するオプション</param>
        /// <returns>読み込んだ画像</returns>
        public T Load(System.IO.FileSystemInfo selectedInfo = null, FileOpenOptions option = FileOpenOptions.LastAccess)
        {
            // default(T) is null because T is a reference type, so no fallback value is passed.
            return ((IFileIO<T>)this).Load(selectedInfo, option, default(T));
        }
        /// <summary>
        /// 指定した情報へ画像を書き込みます。
        /// </summary>
        /// <param name="data">書き込む画像</param>
        /// <param name="initialInfo">書き込み先を未定の場合開いているディレクトリ</param>
        /// <param name="option">書き込みに関するオプション</param>
        /// <param name="saveToInitialInfo">最初に <paramref name="initialInfo"/> が示すものがディレクトリでなかった場合にかぎり、 <paramref name="option"/> の書込み方に関わりなく <paramref name="initialInfo"/> が示すファイルに保存します。</param>
        public System.IO.FileInfo Save(T data, System.IO.FileSystemInfo initialInfo = null, FileOpenOptions option = FileOpenOptions.SaveDefault, bool saveToInitialInfo = true)
        {
            return ((IFileIO<T>)this).Save(data, initialInfo, option, saveToInitialInfo);
        }
        #endregion
    }
}
