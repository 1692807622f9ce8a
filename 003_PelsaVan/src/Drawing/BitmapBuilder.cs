/*
 * Wraps a GDI+ Bitmap together with a managed copy of its locked pixel rows, so pixels can be read
 * and written as raw bits without holding a lock. The constructor fills the copy from the bitmap.
 * Pixel helpers address the copy through a bit index built from bits per pixel and row stride.
 * Bitmap() and UpdateBitmapCore write the copy back to the bitmap. GraphicsEdit pushes the copy
 * out, lets a Graphics draw on the bitmap, then reloads the copy, so the array and the bitmap stay
 * in step around any GDI+ drawing. Subclasses supply the Color indexer, and FromImage picks the
 * subclass from the pixel format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Linq;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// 描画可能な画像の低レベルピクセル形式データ型です。
    /// 必ず BitParPixel で定義される数値に見合った範囲のデータが返却されます。
    /// 例えば Format16bppGrayScale が渡された場合 16 ビット数値です。
    /// </summary>
    /// <seealso cref="http://msdn.microsoft.com/en-us/library/system.drawing.imaging.pixelformat.aspx"/>
    public abstract partial class BitmapBuilder : IDisposable
    {
        /// <summary>
        /// Bits per byte, used to turn bit indices into byte indices and bit remainders.
        /// </summary>
        internal const int __byte_bit = 8;				// バイト単位
        private readonly int _bpp;						// Bit par pixel
        private readonly int _bpl;						// Byte par line
        /// <summary>
        /// Low _bpp bits set, e.g. 4 bpp gives ~(-1 &lt;&lt; 4) = 0x0F. At 32 bpp and above it is
        /// -1, because C# masks an int shift count to 5 bits, so -1 &lt;&lt; 32 would equal -1 and
        /// invert to 0.
        /// </summary>
        internal readonly int _bpp_mask;			// (1 si Bit par pixel) minus 1

        private readonly Bitmap _bmp;           // 描画物
        private readonly Rectangle _bmp_rect;   // 画像サイズのロックエリア
        /// <summary>
        /// Holds Stride * Height bytes in the bitmap's own row layout, including any padding at the
        /// end of each row.
        /// </summary>
        private readonly byte[] _byte_data;     // ビットマップからのデータ

        public abstract Color this[int x, int y] { get; set; }

        /// <summary>
        /// 指定されたビットマップの line で割り切れる byte のサイズを返します。
        /// 具体的には 16x9(4bpp) の場合 8(byte), 1920x1080(8bpp) の場合 1920 を返却します。
        /// </summary>
        private static int GetByteParLine(Bitmap bmp)
        {
            // The whole image is locked only to read Stride, which is the byte length of one row
            // as GDI+ lays it out and can exceed width * bpp / 8.
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
            try
            {
                return data.Stride;
            }
            finally
            {
                // Unlocking in finally keeps the bitmap usable even if reading the stride throws.
                bmp.UnlockBits(data);
            }
        }

        /// <summary>
        /// BitmapBuilder の新しいインスタンスを初期化します。
        /// </summary>
        /// <exception cref="ArgumentNullException">bmp パラメーターが null です。</exception>
        protected BitmapBuilder(Bitmap bmp)
        {
            Checker.ArgumentNotNull(bmp, 1, null);
            _bmp = bmp;

            _bmp_rect = new Rectangle(0, 0, _bmp.Width, _bmp.Height);
            // The bpp must be known before the mask, and the stride must be known before the
            // buffer size.
            _bpp = GetBitParPixel(_bmp.PixelFormat);
            _bpp_mask = _bpp >= 32 ? -1 : ~(-1 << _bpp);
            _bpl = GetByteParLine(bmp);
            _byte_data = new byte[_bpl * _bmp.Height];
            SetByte(255);
            // Loads the bitmap's current pixels so the first reads match the image.
            BitmapToByte(); 
        }

        /// <summary>
        /// PixelFormat 最大の解像度サイズ(Bit/pixel)を取得します。
        /// </summary>
        public int BitParPixel { get { return _bpp; } }

        /// <summary>
        /// PixelFormat 最大の解像度サイズ(Byte/line)を取得します。
        /// </summary>
        public int ByteParLine { get { return _bpl; } }

        /// <summary>
        /// ビットマップのピクセル形式を取得します。
        /// </summary>
        public PixelFormat PixelFormat { get { return _bmp.PixelFormat; } }

        /// <summary>
        /// すべてのデータを、指定された値で初期化します。
        /// </summary>
        public void SetByte(byte data)
        {
            // Every byte is filled, row padding included; for example, 255 on a 4 bpp image sets
            // every pixel to index 15.
            for (var i = 0; i < _byte_data.Length; i++)
                _byte_data[i] = data;
        }

        /// <summary>
        /// BitmapBuilder のデータをビットマップ画像に反映して、
        /// すべてのデータをコピーしつつ Bitmap を取得します。
        /// </summary>
        public Bitmap Bitmap()
        {
            // The array is flushed first, so the returned bitmap shows all pixel writes. The
            // instance returned is the one this builder disposes.
            UpdateBitmapCore();
            return _bmp;
        }

        /// <summary>
        /// Begin flushes the array so drawing starts from the current pixels. The Graphics is
        /// disposed before End reloads the array, so the finished drawing is read back. End runs
        /// even when the action throws.
        /// </summary>
        public void GraphicsEdit(Action<Graphics> action)
        {
            try
            {
                using (var g = BeginGraphicsEditCore())
                    action(g);
            }
            finally
            {
                EndGraphicsEditCore();
            }
        }

        /// <summary>
        /// Virtual so the indexed subclass can redirect drawing to a 32 bpp copy.
        /// </summary>
        internal virtual Graphics BeginGraphicsEditCore()
        {
            UpdateBitmapCore();
            var g = Graphics.FromImage(_bmp);
            return g;
        }

        internal virtual void EndGraphicsEditCore()
        {
            BitmapToByte();
        }

        internal virtual void UpdateBitmapCore()
        {
            ByteToBitmap();
        }

        /// <summary>
        /// Setting the property replaces the whole palette on the bitmap.
        /// </summary>
        protected ColorPalette ColorPaletteCore
        {
            get { return _bmp.Palette; }
            set { _bmp.Palette = value; }
        }

        /// <summary>
        /// ビットマップ画像をビットマップ形式のまま配列にコピーします。
        /// </summary>
        private void BitmapToByte()
        {
            // The copy covers every row including padding, which matches the array size set in the
            // constructor.
            var data = _bmp.LockBits(_bmp_rect, ImageLockMode.ReadOnly, _bmp.PixelFormat);
            try
            {
                var ptr = data.Scan0;
                Marshal.Copy(ptr, _byte_data, 0, _byte_data.Length);
            }
            finally
            {
                _bmp.UnlockBits(data);
            }
        }

        /// <summary>
        /// 配列の値をビットマップ画像に反映します。
        /// </summary>
        private void ByteToBitmap()
        {
            // The whole buffer is written back, so anything drawn directly on the bitmap since the
            // last BitmapToByte is replaced.
            var data = _bmp.LockBits(_bmp_rect, ImageLockMode.WriteOnly, _bmp.PixelFormat);
            try
            {
                var ptr = data.Scan0;
                Marshal.Copy(_byte_data, 0, ptr, _byte_data.Length);
            }
            finally
            {
                _bmp.UnlockBits(data);
            }
        }

        /// <summary>
        /// 指定された PixelFormat 最大の解像度サイズ(Bit/pixel)を返却します。
        /// </summary>
        /// <param name="format">PixelFormat 列挙体です。</param>
        /// <returns>解像度サイズ(bpp)。</returns>
        public static int GetBitParPixel(PixelFormat format)
        {
            switch (format)
            {
                case PixelFormat.Format1bppIndexed:
                    return 1;
                case PixelFormat.Format4bppIndexed:
                    return 4;
                case PixelFormat.Format8bppIndexed:
                    return 8;
                case System.Drawing.Imaging.PixelFormat.Format16bppArgb1555:
                case System.Drawing.Imaging.PixelFormat.Format16bppGrayScale:
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb555:
                case System.Drawing.Imaging.PixelFormat.Format16bppRgb565:
                    return 16;
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return 24;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return 32;
                case System.Drawing.Imaging.PixelFormat.Format48bppRgb:
                    return 48;
                case System.Drawing.Imaging.PixelFormat.Format64bppArgb:
                case System.Drawing.Imaging.PixelFormat.Format64bppPArgb:
                    return 64;
            }
            // For other formats, bits 8 to 15 of the PixelFormat value hold the bits per pixel.
            // For example, Format24bppRgb is 0x21808, which yields 0x18 = 24.
            var n = ((int)format & (0xFF << 8)) >> 8;
            return n;
        }

        /// <summary>
        /// ビットマップのサイズを取得します。
        /// </summary>
        public Size Size { get { return _bmp_rect.Size; } }

        /// <summary>
        /// ビットマップ画像をビットマップ形式のまま配列にコピーした結果を取得します。
        /// </summary>
        protected internal byte[] Data { get { return _byte_data; } }

        /// <summary>
        /// 指定された座標にあるピクセルのビットインデックスを求めます。
        /// </summary>
        protected int PixelBitIndex(int x, int y)
        {
            // Rows are ByteParLine * 8 bits apart. For example, at 4 bpp with a stride of 8, pixel
            // (3,2) is at bit 12 + 128 = 140, which is byte 17 with a remainder of 4.
            var bitIndex = (x * BitParPixel) + (y * (ByteParLine * __byte_bit));
            return bitIndex;
        }

        /// <summary>
        /// Reads eight bytes from the pixel's first byte in machine byte order, so at least eight
        /// bytes must remain in the array.
        /// </summary>
        private long GetPixelInt64(int x, int y)
        {
            int by;
            var byteIndex = Math.DivRem(PixelBitIndex(x, y), __byte_bit, out by);
            var data = BitConverter.ToInt64(_byte_data, byteIndex);
            return data;
        }

        /// <summary>
        /// With 32 bpp the mask is -1, so all four bytes come back unchanged.
        /// </summary>
        private int GetPixelInt32(int x, int y)
        {
            int by;
            var byteIndex = Math.DivRem(PixelBitIndex(x, y), __byte_bit, out by);
            var data = BitConverter.ToInt32(_byte_data, byteIndex);
            return data & _bpp_mask;
        }

        protected int GetPixelInt(int x, int y)
        {
            int rem;
            var byteIndex = Math.DivRem(PixelBitIndex(x, y), __byte_bit, out rem);
            var data=0;
            switch (_bpp)
            {
                case 64:
                    // The 64-bit value is cut to its low 32 bits by the cast.
                    return (int)GetPixelInt64(x, y);
                case 32:
                    return GetPixelInt32(x, y);
                case 24:
                    // The first byte is the least significant; for example, bytes 10, 20, 30 give
                    // 0x1E140A.
                    data=((_byte_data[byteIndex + 2]<<16) + (_byte_data[byteIndex + 1]<<8) + _byte_data[byteIndex]);
                    return data & _bpp_mask;
                case 16:
                    // ToInt16 sign-extends the value, and masking with 0xFFFF restores the
                    // unsigned 16-bit value.
                    var sdata = BitConverter.ToInt16(_byte_data, byteIndex);
                    return sdata & _bpp_mask;
                case 8:
                default:
                    // Within a byte, earlier pixels sit in the high bits. At 4 bpp a remainder of
                    // 0 shifts by 4 to reach the high nibble, and a remainder of 4 shifts by 0. At
                    // 8 bpp the shift is always 0.
                    rem = (__byte_bit - rem - _bpp)%__byte_bit;
                    data = _byte_data[byteIndex];
                    data >>= rem;
                    return data & _bpp_mask;
            }
        }

        protected IEnumerable<int> GetPixels()
        {
            // For whole-byte formats, values are read straight from the array, giving Data.Length
            // / (bpp / 8) values in storage order, row padding bytes included.
            if ((_bpp & (__byte_bit - 1)) == 0)	// check 8 bit multiply
            {
                var dindex = _bpp / __byte_bit;
                if (dindex == 1)				// check 8 bit
                    return _byte_data.Select(b => (int)b);
                return Enumerable.Range(0, _byte_data.Length / dindex)
                    .Select(i =>
                    {
                        // The first byte becomes the most significant; for example, bytes 0x01,
                        // 0x02 give 0x0102.
                        int rc = _byte_data[i * dindex];
                        for (var k = 1; k < dindex; k++)
                        {
                            rc <<= __byte_bit;
                            rc |= _byte_data[i * dindex + k];
                        }
                        return rc;
                    });
            }
            else
            {
                // For 1 and 4 bpp, values are read pixel by pixel in row-major order through
                // GetPixelInt, so padding bits are skipped.
                return Enumerable.Range(0, Size.Height)
                    .SelectMany(y => Enumerable.Range(0, Size.Width)
                        .Select(x => GetPixelInt(x, y))
                    );
            }
        }

        /// <summary>
        /// Lazily pairs each point, row by row, with the subclass's colour at that point.
        /// </summary>
        protected IEnumerable<KeyValuePair<Point, Color>> GetPixelColors()
        {
            var size = Size;
            return Enumerable.Range(0, size.Height)
                .SelectMany(y => Enumerable.Range(0, size.Width)
                    .Select(x => DrawingMaterials.Point(x, y))
                    .ZipValue(p => this[p.X, p.Y])
                );
        }

        protected void SetPixelInt(int x, int y, int value)
        {
            int rem;
            var byteIndex = Math.DivRem(PixelBitIndex(x, y), __byte_bit, out rem);
            // Coordinates that give a negative bit index are ignored without an error.
            if (byteIndex < 0)
                return;

            if (_bpp < __byte_bit)		// 1bit, 4bit
            {
                if (_byte_data.Length <= byteIndex)
                    return;
                // Uses the same shift as GetPixelInt, and the mask clears only this pixel's bits.
                // For example, at 4 bpp with a remainder of 0, value 3 becomes 0x30 under mask
                // 0xF0, and the low nibble is kept.
                rem = (__byte_bit - rem - _bpp)%__byte_bit;
                value <<= rem;
                var mask = _bpp_mask << rem;
                value &= mask;
                var data = value | (_byte_data[byteIndex] & ~mask);
                _byte_data[byteIndex] = (byte)(data & 0xFF);
            }
            else
            {
                // Writes bpp / 8 bytes, low byte first, and stops at the end of the array.
                var maxIndex = Math.Min(_byte_data.Length, byteIndex + _bpp /  __byte_bit);
                while (byteIndex < maxIndex)
                {
                    _byte_data[byteIndex] = (byte)(value & 0xFF);
                    value >>= __byte_bit;
                    ++byteIndex;
                }
            }
        }

        /// <summary>
        /// Clamps to 0..Width and 0..Height inclusive; for example, x = 500 on a 320-wide image
        /// becomes 320.
        /// </summary>
        public void SetInnerRange(ref int x, ref int y)
        {
            x = Math.Max(0, Math.Min(_bmp_rect.Width, x));
            y = Math.Max(0, Math.Min(_bmp_rect.Height, y));
        }


        /// <summary>
        /// ビットマップを解放します。
        /// </summary>
        public void Dispose()
        {
            // Disposes the wrapped bitmap, which is the same object passed to the constructor or
            // returned by Bitmap().
            _bmp.Dispose();
        }

        /// <summary>
        /// Copies colour by colour through both indexers, clipped to this image. For example, with
        /// topLeft (-2,0), target x 0..4 reads source x 2..6.
        /// </summary>
        public void DrawImage(BitmapBuilder image, Point topLeft = default(Point))
        {
            Checker.ArgumentNotNull(image, 1, null);
            var outer = new Rectangle(Point.Empty, this.Size);
            var inner = new Rectangle(topLeft, image.Size);
            inner.Intersect(outer);
            for (var y = inner.Top; y < inner.Bottom; ++y)
            {
                for (var x = inner.Left; x < inner.Right; ++x)
                {
                    this[x, y] = image[x - topLeft.X, y - topLeft.Y];
                }
            }
        }

        /// <summary>
        /// If a Bitmap is passed in, it is wrapped directly rather than copied. Indexed formats get
        /// an indexed builder and 32bppArgb is wrapped as is. Any other format is drawn by GDI+
        /// into a new 32 bpp builder to convert it.
        /// </summary>
        public static BitmapBuilder FromImage(Image image)
        {
            Checker.ArgumentNotNull(image, 1, null);
            var bmp = image as Bitmap;
            if (bmp == null)
                bmp = new Bitmap(image);

            if ((bmp.PixelFormat & PixelFormat.Indexed) != PixelFormat.Undefined)
                return new BitmapBuilderIndexed(bmp);

            if (bmp.PixelFormat == PixelFormat.Format32bppArgb)
                return new BitmapBuilder32bpp(bmp);
            {
                var builder = new BitmapBuilder32bpp(bmp.Width, bmp.Height);
                builder.GraphicsEdit(g => g.DrawImage(bmp, 0, 0));
                return builder;
            }
        }

        /// <summary>
        /// 新しい BitmapBuilder32bpp クラスのインスタンスを初期化します。
        /// </summary>
        public static BitmapBuilder32bpp CreateArgb(int width, int height)
        {
            return new BitmapBuilder32bpp(width, height);
        }

        /// <summary>
        /// 新しい BitmapBuilderIndexed クラスのインスタンスを初期化します。
        /// </summary>
        public static BitmapBuilderIndexed CreateIndexed(int width, int height, int colors = 256)
        {
            return new BitmapBuilderIndexed(width, height, colors);
        }

        /// <summary>
        /// 指定された色数のインデックス形式に変換したビットマップを取得します。
        /// </summary>
        public BitmapBuilderIndexed ToIndexed(int colorCount = 256, ColorTableMergeArguments args = null)
        {
            // GetFormat adjusts colorCount. If this object is already indexed in that format, the
            // method returns this object itself.
            var format = BitmapBuilderIndexed.GetFormat(ref colorCount);
            if (format == PixelFormat && this as BitmapBuilderIndexed != null)
                return this as BitmapBuilderIndexed;

            var size = this.Size;
            // Builds a colour table from every pixel colour, then maps each source colour to an
            // index in the new bitmap.
            var samples = GetPixelColors();
            var table = new ColorIndexTable(colorCount, args);
            var sampleColorIndex = table.SetFromSampleToIndex(samples.SelectValue());
            var builder = table.CreateBitmap(size.Width, size.Height);
            // The existing index is ignored, and each pixel takes the index chosen for this
            // image's colour at the same point.
            builder.Filter((x, y, index) => sampleColorIndex(this[x, y]));
            return builder;
        }

        internal unsafe delegate void ByteFiltering(int x, int y, byte* a);

        internal unsafe delegate void ByteFilteringB(int x, int y, byte* a, int bitOffset);
        /// <summary>
        /// True for 1 and 4 bpp, where pixels do not start on byte boundaries and need a bit
        /// offset.
        /// </summary>
        internal bool UseFilterB { get { return (_bpp % __byte_bit) != 0; } }

        /// <summary>
        /// rgb must point at the start of a pinned Data buffer. The pointer advances bpp / 8 bytes
        /// per pixel and one stride per row, so row padding is skipped.
        /// </summary>
        internal unsafe void Filter(byte* rgb, ByteFiltering filter)
        {
            var offset = _bpp / __byte_bit;
            int w, h;
            { var size = Size; h = size.Height; w = size.Width; }
            var hp = rgb;
            int y;
            for (y = 0; y < h; ++y)
            {
                int x;
                byte* wp;
                for (x = 0, wp = hp; x < w; ++x, wp += offset)
                    filter(x, y, wp);
                hp += this._bpl;
            }
        }
    }
}
