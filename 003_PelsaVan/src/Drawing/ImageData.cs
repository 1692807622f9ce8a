/*
 * Wraps one image source (GIF data, a metafile builder, a bitmap builder, a 2D or 3D chart, a 3D
 * scene or a GDI+ Image) and converts it on demand into the other forms. The constructor fixes
 * SourceType and fills one field. Each Get method first checks its own cached field. If that is
 * empty, it picks a conversion path by SourceType, often by calling another Get method, and caches
 * the result so later calls reuse it. Save and MatchedFormats use the same source type to choose
 * which form feeds each output format, and Load builds an instance from a stream.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PelsaVan.IO;
using static PelsaVan.ComponentModel.PelsaVanCore;
using static PelsaVan.Drawing.ChartCreator;

using Bitmap = System.Drawing.Bitmap;

namespace PelsaVan.Drawing
{
	public sealed class ImageData : NonElement, IDisposable
	{
		readonly ImageSourceType _source_type;
		public ImageSourceType SourceType { get{ return _source_type; } }
		/// <summary>
		/// Disposes whichever of the Image, metafile builder and two bitmap builders are set,
		/// whether they were passed in or created by a conversion; the GIF data, chart creators and
		/// 3D scene are not disposed.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (_image != null)
				_image.Dispose();
			if (_meta != null)
				_meta.Dispose();
			if (_32bpp != null)
				_32bpp.Dispose();
			if (_indexed != null)
				_indexed.Dispose();
		}
		
		/// <summary>
		/// The form passed to the constructor is set at once; the others stay null until a Get
		/// method builds them.
		/// </summary>
		GifData _gif;
		MetaImageBuilder _meta;
		BitmapBuilder32bpp _32bpp;
		BitmapBuilderIndexed _indexed;
		ImageCreator _chart;
		ImageCreator3D _chart_3D;
		Graphics3D _3d;
		Image _image;
		
		public static implicit operator ImageData(GifData data){ return new ImageData(data); }
		public static implicit operator ImageData(MetaImageBuilder data){ return new ImageData(data); }
		public static implicit operator ImageData(BitmapBuilder data){ return new ImageData(data); }
		public static implicit operator ImageData(ChartCreator.ImageCreator data){ return new ImageData(data); }
		public static implicit operator ImageData(Graphics3D data){ return new ImageData(data); }
		public static implicit operator ImageData(Image data){ return new ImageData(data); }
		
		public ImageData(GifData gif){ _source_type = ImageSourceType.GifData; _gif = gif; }
		public ImageData(MetaImageBuilder meta){ _source_type = ImageSourceType.MetaImage; _meta = meta; }
		/// <summary>
		/// Only an indexed builder gives BitmapIndexed; a builder of neither subclass leaves both
		/// fields null and is still typed Bitmap32bpp.
		/// </summary>
		public ImageData(BitmapBuilder bitmap)
		{
			_32bpp = bitmap as BitmapBuilder32bpp;
			_indexed = bitmap as BitmapBuilderIndexed;
			_source_type = _indexed != null ? ImageSourceType.BitmapIndexed : ImageSourceType.Bitmap32bpp;
		}
		/// <summary>
		/// _chart is set for every creator, so ChartCreator also works for 3D charts; _chart_3D is
		/// set only when the creator is an ImageCreator3D.
		/// </summary>
		public ImageData(ChartCreator.ImageCreator creator)
		{
			_chart = creator;
			_chart_3D = creator as ImageCreator3D;
			_source_type = _chart_3D != null ? ImageSourceType.ChartCreator3D : ImageSourceType.ChartCreator2D;
		}
		public ImageData(Graphics3D creator){ _source_type = ImageSourceType.Graphics3D; _3d = creator; }
		public ImageData(Image image){ _source_type = ImageSourceType.SystemImage; _image = image; }
		
		public ChartCreator.ImageCreator ChartCreator { get{ return _chart ?? _chart_3D; } }
		public ImageCreator3D ChartCreator3D { get{ return _chart_3D; } }
		public Graphics3D Graphics3D
		{
			// For a 3D chart the visualizer is created on first access and cached; for other
			// sources without a scene this returns null.
			get{ return _3d ?? ( (_3d = _chart_3D != null ? _chart_3D.Create3DVisualizer() : _3d) ); }
		}
		
		/// <summary>
		/// If neither builder is cached, the creator's result goes into whichever field matches its
		/// type. The missing builder is then converted from the other, so afterwards both are set,
		/// or both stay null if the creator returned neither type.
		/// </summary>
		void CreateBitmapBuilder(Func<BitmapBuilder> creator)
		{
			if (_indexed == null && _32bpp == null && creator != null)
			{
				var b = creator.Invoke();
				_indexed = _indexed ?? b as BitmapBuilderIndexed;
				_32bpp = _32bpp ?? b as BitmapBuilder32bpp;
			}
			if (_32bpp != null)
				_indexed = _indexed ?? _32bpp.ToIndexed();
			if (_indexed != null)
				_32bpp = _32bpp ?? _indexed.To32bpp();
		}
		
		public BitmapBuilder32bpp GetBitmap32bpp()
		{
			// A Bitmap32bpp source already holds _32bpp from its constructor, so it needs no case
			// here.
			if (_32bpp == null)
			switch (SourceType)
			{
				case ImageSourceType.GifData:
				case ImageSourceType.BitmapIndexed:
					// GIF data reaches 32bpp through the indexed builder.
					_32bpp = GetBitmapIndexed().To32bpp();
					break;
				case ImageSourceType.ChartCreator2D:
					CreateBitmapBuilder(ChartCreator.CreateBitmapImage);
					break;
				case ImageSourceType.ChartCreator3D:
				case ImageSourceType.Graphics3D:
					// The first draw, to Graphics2D.Null, only measures the scene. That size,
					// truncated to int, sizes the ARGB bitmap, and the second draw renders into
					// it; a 10.7 by 20.2 size gives a 10 by 20 bitmap.
					var size = Graphics3D.Draw(Graphics2D.Null);
					_32bpp = BitmapBuilder.CreateArgb( (int)size.Width, (int)size.Height );
					_32bpp.GraphicsEdit((Graphics g) => Graphics3D.Draw(Graphics2D.FromGraphics(g)));
					break;
				case ImageSourceType.MetaImage:
				case ImageSourceType.SystemImage:
					CreateBitmapBuilder(()=>BitmapBuilder.FromImage(GetImage()));
					break;
			}
			return _32bpp;
		}
		public BitmapBuilderIndexed GetBitmapIndexed()
		{
			if (_indexed == null)
			switch (SourceType)
			{
				case ImageSourceType.GifData:
					_indexed = GetGifData().ToIndexedImage();
					break;
				case ImageSourceType.Bitmap32bpp:
					_indexed = GetBitmap32bpp().ToIndexed();
					break;
				case ImageSourceType.ChartCreator2D:
					CreateBitmapBuilder(ChartCreator.CreateBitmapImage);
					break;
				case ImageSourceType.ChartCreator3D:
				case ImageSourceType.Graphics3D:
					var size = Graphics3D.Draw(Graphics2D.Null);
					// This is the same measure-then-draw pass as the 32bpp case, but into an
					// indexed bitmap.
					_indexed = BitmapBuilder.CreateIndexed((int)size.Width, (int)size.Height);
					_indexed.GraphicsEdit( (Graphics g) => Graphics3D.Draw( Graphics2D.FromGraphics(g) ) );
					break;
				case ImageSourceType.MetaImage:
				case ImageSourceType.SystemImage:
					CreateBitmapBuilder(()=>BitmapBuilder.FromImage(GetImage()));
					break;
			}
			return _indexed;
		}
		public MetaImageBuilder GetMetaImage()
		{
			if (_meta == null)
			switch (SourceType)
			{
				case ImageSourceType.ChartCreator2D:
				case ImageSourceType.ChartCreator3D:
					_meta = ChartCreator.CreateMetaImage();
					break;
				case ImageSourceType.Graphics3D:
					_meta = new MetaImageBuilder();
					Graphics3D.Draw(_meta.Graphics2D);
					break;
				case ImageSourceType.GifData:
				case ImageSourceType.Bitmap32bpp:
				case ImageSourceType.BitmapIndexed:
				case ImageSourceType.SystemImage:
					_meta = new MetaImageBuilder();
					// Raster sources become a metafile by drawing their Image at the origin.
					_meta.Graphics2D.DrawImage(GetImage(), 0, 0);
					break;
			}
			return _meta;
		}
		
		/// <summary>
		/// The result is cached, so fastMethod matters only on the first call; later calls return
		/// the same GifData whatever flag they pass.
		/// </summary>
		public GifData GetGifData(bool fastMethod = false)
		{
			if (_gif == null)
			switch (SourceType)
			{
				case ImageSourceType.ChartCreator3D:
				case ImageSourceType.Graphics3D:
					_gif = Graphics3D.CreateRotatingAnimation(36, 2000, fastMethod, null);
					break;
				case ImageSourceType.MetaImage:
				case ImageSourceType.Bitmap32bpp:
				case ImageSourceType.BitmapIndexed:
				case ImageSourceType.SystemImage:
				case ImageSourceType.ChartCreator2D:
					// The fast path lets the GDI+ Image produce the GIF; the other path builds it
					// from the indexed builder.
					if (fastMethod)
						_gif = GifData.FromImageSaveMethod(GetImage());
					else
						_gif = GifData.FromIndexed(GetBitmapIndexed());
					break;
			}
			return _gif;
		}
		
		public Image GetImage()
		{
			if (_image == null)
			switch (SourceType)
			{
				case ImageSourceType.GifData:
					_image = GetGifData().ToImage();
					break;
				case ImageSourceType.BitmapIndexed:
					_image = GetBitmapIndexed().Bitmap();
					break;
				case ImageSourceType.Bitmap32bpp:
				case ImageSourceType.ChartCreator2D:
					_image = GetBitmap32bpp().Bitmap();
					break;
				// Vector sources, including 3D charts, yield whatever Finalize returns from the
				// metafile builder rather than a bitmap builder's Bitmap.
				case ImageSourceType.MetaImage:
				case ImageSourceType.ChartCreator3D:
				case ImageSourceType.Graphics3D:
					_image = GetMetaImage().Finalize();
					break;
			}
			return _image;
		}
		
		/// <summary>
		/// Palette-based sources get the indexed builder, and every other type gets the 32bpp
		/// builder.
		/// </summary>
		public BitmapBuilder GetBitmapBuilder()
		{
			switch (SourceType)
			{
				case ImageSourceType.GifData:
				case ImageSourceType.BitmapIndexed:
					return GetBitmapIndexed();
				case ImageSourceType.Bitmap32bpp:
				default:
					return GetBitmap32bpp();
			}
		}
		
		public Bitmap GetBitmap()
		{
			// The cached Image is used when it is already a Bitmap; a metafile result falls back
			// to the builder's bitmap.
			var b = GetImage() as Bitmap ?? GetBitmapBuilder().Bitmap();
			return b;
		}
		
		public Size GetImageSize()
		{
			// Already-built forms answer first without any conversion. The Image size is read
			// inside a try, and a failure falls through to the source-type switch.
			if (_32bpp != null)
				return _32bpp.Size;
			if (_indexed != null)
				return _indexed.Size;
			if (_gif != null)
				return _gif.LogicalScreenSize;
			if (_image != null)
			{
				try{ return _image.Size; }
				catch(Exception){}
			}
			switch (SourceType)
			{
				case ImageSourceType.ChartCreator2D:
				case ImageSourceType.ChartCreator3D:
					// Charts and scenes are only measured here, so a size query renders no bitmap.
					return ChartCreator.Draw().Round();
				case ImageSourceType.Graphics3D:
					return Graphics3D.Draw( Graphics2D.Null, true, false ).Round();
				case ImageSourceType.GifData:
					return GetGifData().LogicalScreenSize;
				
				case ImageSourceType.Bitmap32bpp:
				case ImageSourceType.BitmapIndexed:
					return GetBitmapBuilder().Size;
				default:
					// Remaining sources go through a full bitmap, and the size is reported as 1 by
					// 1 if that fails.
					try{ return GetBitmap().Size; }
					catch(Exception){ return new Size(1,1); }
			}
		}
		
		public bool SourceIsAnimationGif
		{
			get
			{
				// This is true only when the source itself is GIF data that parsed as the
				// Animation subtype; a 3D source never counts, even though GetGifData would
				// animate it.
				var gif = SourceType == ImageSourceType.GifData ? GetGifData() : null;
				return gif is GifData.Animation;
			}
		}
		
		#region IO
		
		public static ImageData Load(StreamInfo s)
		{
			Checker.ArgumentNotNull(s, 1);
			
			try
			{
				GifData gif;
				// A file whose extension is .gif in any letter case is parsed straight from its
				// bytes; everything else goes through Image.FromStream, and any exception in
				// either path gives null.
				if (s.File != null && s.File.Extension.ToLower() == ".gif") //fast method.
				{
					gif = PelsaVan.Drawing.GifData.FromByteStream( s.ReadBytes() );
					return new ImageData(gif);
				}
				// The reader is not disposed here, because GDI+ requires the stream behind a
				// FromStream Image to stay open while that Image is used.
				var image = Image.FromStream( s.GetReader() );
				return new ImageData(image);
			}
			catch(Exception){}
			return null;
		}
		public bool Save(StreamInfo s, ImageFormat format)
		{
			Checker.ArgumentNotNull(s, 1, null);
			
			try
			{
				// Formats are matched by Guid, since two ImageFormat objects for one format need
				// not be the same instance.
				if (format.Guid == ImageFormat.Gif.Guid)
				{
					var data = GetGifData();
					
					using (var writer = s.GetWriter())
						foreach (var v in data.Data)
							writer.WriteByte(v);
					return true;
				}
				if (format.Guid == ImageFormat.Emf.Guid ||
						format.Guid == ImageFormat.Wmf.Guid)
				{
					var mimage = GetMetaImage();
					using (var writer = s.GetWriter())
						mimage.WriteTo(writer, format);
					return true;
				}
				else
				{
					// All other formats are encoded by GDI+ from a builder bitmap, so a PNG of a
					// chart passes through the 32bpp builder; any exception makes Save return
					// false.
					var b = GetBitmapBuilder().Bitmap();
					using (var writer = s.GetWriter())
						b.Save(writer, format);
					return true;
				}
			}
			catch(Exception){}
			
			return false;
		}
		#endregion
		
		public IEnumerable<ImageFormat> MatchedFormats()
		{
			switch (SourceType)
			{
				case ImageSourceType.GifData:
					yield return ImageFormat.Gif;
					yield return ImageFormat.Bmp;
					yield return ImageFormat.Png;
					break;
				
				case ImageSourceType.BitmapIndexed:
					yield return ImageFormat.Bmp;
					yield return ImageFormat.Png;
					yield return ImageFormat.Jpeg;
					yield return ImageFormat.Gif;
					break;
				case ImageSourceType.Bitmap32bpp:
					yield return ImageFormat.Bmp;
					yield return ImageFormat.Jpeg;
					yield return ImageFormat.Png;
					yield return ImageFormat.Gif;
					break;
				
				case ImageSourceType.ChartCreator3D:
				case ImageSourceType.Graphics3D:
					yield return ImageFormat.Gif;
					yield return ImageFormat.Emf;
					yield return ImageFormat.Wmf;
					break;
				case ImageSourceType.MetaImage:
				case ImageSourceType.ChartCreator2D:
					yield return ImageFormat.Emf;
					yield return ImageFormat.Wmf;
					break;
				
				default:
					// A SystemImage source is judged by the runtime type of its Image: a Bitmap
					// offers BMP, a Metafile offers EMF and WMF, and any other Image offers
					// nothing.
					if (_image is Bitmap)
						yield return ImageFormat.Bmp;
					else if (_image is System.Drawing.Imaging.Metafile)
					{
						yield return ImageFormat.Emf;
						yield return ImageFormat.Wmf;
					}
					break;
			}
		}
		
		public sealed override string ToString(){ return _source_type.ToString(); }
	}
}
