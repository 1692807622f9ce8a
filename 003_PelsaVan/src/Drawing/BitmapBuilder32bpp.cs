/*
 * Gives per-pixel access to a 32-bit ARGB bitmap whose pixels live in the byte buffer Data from
 * the base builder. The indexer and the GetPixel and SetPixel pairs turn (x, y) into a byte offset
 * through ArgbIndex and read or write the four channel bytes there. Filter and DrawLine pin that
 * buffer, wrap the caller's per-pixel delegate in an adapter, and pass the adapter's Apply as a
 * ByteFiltering to the base class's pointer-based overloads.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace PelsaVan.Drawing
{
	using ComponentModel = global::PelsaVan.ComponentModel.PelsaVanCore;


	using PelsaVan.Text;

	using PointF = global::System.Drawing.PointF;

    /// <summary>32bpp (ARGB)のグラフィック操作を行います。</summary>
    public partial class BitmapBuilder32bpp : BitmapBuilder
    {
		/// <summary>
		/// Bytes per pixel: 32 bits divided by 8 gives 4 bytes.
		/// </summary>
		private const int __picel_byte = 32 / 8;

        /// <summary>
        /// Creates the backing bitmap in Format32bppArgb so the 4-byte channel layout used below
        /// holds, then paints it white so every pixel starts as opaque white.
        /// </summary>
        private static Bitmap DefaultBitmap(int width, int height)
        {
            var pic = new Bitmap(width, height, PixelFormat.Format32bppArgb);

            using (var g = Graphics.FromImage(pic))
                g.FillRectangle(Brushes.White, 0, 0, width, height);

            return pic;
        }

        protected internal BitmapBuilder32bpp(int width, int height)
            : this(DefaultBitmap(width, height))
		{
		}

		internal BitmapBuilder32bpp(Bitmap bmp)
			: base(bmp)
		{
		}


		/// <summary>
		/// These three overrides only forward to the base class; marking them sealed stops any
		/// subclass from replacing the edit and update hooks.
		/// </summary>
		internal override sealed Graphics BeginGraphicsEditCore()
		{
			return base.BeginGraphicsEditCore();
		}

		internal override sealed void EndGraphicsEditCore()
		{
			base.EndGraphicsEditCore();
		}

		internal override sealed void UpdateBitmapCore()
		{
			base.UpdateBitmapCore();
		}


		/// <summary>
		/// Packs and unpacks Color through its 32-bit ARGB integer, for example ToArgb of
		/// 0x80FF0000 gives a=0x80, r=0xFF, g=0 and b=0 when set.
		/// </summary>
		public override sealed Color this[int x, int y]
		{
			get
			{
				byte a, r, g, b;
				GetPixel(x, y, out a, out r, out g, out b);

				int argb = (a << 24) | (r << 16) | (g << 8) | b;
				return Color.FromArgb(argb);
			}
			set
			{
				int argb = value.ToArgb();

				byte a = (byte)(argb >> 24 & 0xFF);
				byte r = (byte)(argb >> 16 & 0xFF);
				byte g = (byte)(argb >>  8 & 0xFF);
				byte b = (byte)(argb >>  0 & 0xFF);

				SetPixel(x, y, a, r, g, b);
			}
		}

		/// <summary>
		/// PixelBitIndex gives a position in bits; dividing by the bits per byte turns it into the
		/// offset of the pixel's first byte in Data.
		/// </summary>
		private int ArgbIndex(int x, int y)
		{
			return PixelBitIndex(x, y) / __byte_bit;
		}

        /// <summary>位置指定により指定位置値を取得します。</summary>
		public void GetPixel(int x, int y, out byte a, out byte r, out byte g, out byte b)
        {
			var index = ArgbIndex(x, y);

			// Within a pixel the bytes run blue, green, red, alpha from the lowest offset, so
			// alpha sits at index + 3.
			a = Data[index + 3];
			r = Data[index + 2];
			g = Data[index + 1];
			b = Data[index + 0];
        }

        /// <summary>位置指定により指定位置値(alphaなし)を取得します。</summary>
		public void GetPixel(int x, int y, out byte r, out byte g, out byte b)
        {
			var index = ArgbIndex(x, y);

			r = Data[index + 2];
			g = Data[index + 1];
			b = Data[index + 0];
        }

        /// <summary>位置指定により指定位置値を設定します。</summary>
        public void SetPixel(int x, int y, byte a, byte r, byte g, byte b)
        {
			var index = ArgbIndex(x, y);

			Data[index + 3] = a;
			Data[index + 2] = r;
			Data[index + 1] = g;
			Data[index + 0] = b;
        }

        /// <summary>位置指定により指定位置値(alphaなし)を設定します。</summary>
        public void SetPixel(int x, int y, byte r, byte g, byte b)
        {
			var index = ArgbIndex(x, y);

			// The alpha byte at index + 3 is left as it was.
			Data[index + 2] = r;
			Data[index + 1] = g;
			Data[index + 0] = b;
        }


		public delegate void Filtering(int x, int y, ref byte a, ref byte r, ref byte g, ref byte b);

		/// <summary>描画操作を行います。</summary>
		public unsafe void Filter(Filtering filter)
		{
			// The adapter holds the caller's delegate, and its Apply is what the base loop calls;
			// the null check runs on that stored delegate.
			var adapter = new FilterAdapter();
			adapter.filter = filter;

			Checker.ArgumentNotNull(adapter.filter);

			var data = Data;

			// fixed pins Data so the pointer stays valid for the whole base Filter call.
			fixed (byte* dataFirst = data)
			{
                var dataOrigin = dataFirst;
				Filter(dataOrigin, new ByteFiltering(adapter.Apply));
			}
		}

		/// <summary>直線描画操作を行います。</summary>
		public unsafe void DrawLine(Filtering filter, int beginX, int beginY, int endX, int endY)
		{
			// Builds the adapter, checks the delegate and pins Data in the same way as Filter,
			// then hands the pointer, the two end points and the adapter's Apply to the base
			// DrawLine.
			var adapter = new LineAdapter();
			adapter.filter = filter;

			Checker.ArgumentNotNull(adapter.filter);

			var data = Data;

			fixed (byte* dataFirst = data)
			{
				var dataOrigin = dataFirst;
				DrawLine(dataOrigin, new ByteFiltering(adapter.Apply), beginX, beginY, endX, endY);
			}
		}

		private sealed partial class FilterAdapter
		{
			public Filtering filter;
		}

		private sealed partial class LineAdapter
		{
			public Filtering filter;
		}
	}
}
