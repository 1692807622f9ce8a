/*
 * Implements a 1, 4 or 8 bpp bitmap whose pixel values are indices into a ColorIndexTable. Reading
 * a pixel maps its index to a table colour, and writing picks the nearest entry through LikeAs.
 * GDI+ cannot draw on indexed formats, so GraphicsEdit draws on a temporary 32 bpp copy that Begin
 * fills and End requantises back into indices. The bitmap's palette is rebuilt from the table
 * before each flush to the bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace PelsaVan.Drawing
{
    public class BitmapBuilderIndexed : BitmapBuilder
    {
        private BitmapBuilder32bpp _32bpp;
        private ColorIndexTable _table;

        /// <summary>
        /// Two colours or fewer gives 1 bpp and raises colors to 2. Up to 16 gives 4 bpp with
        /// colors unchanged, so 5 stays 5. Anything larger gives 8 bpp, with colors passed through
        /// LimitMax against 256.
        /// </summary>
        internal static PixelFormat GetFormat(ref int colors)
        {
            if (colors <= 2)
            {
                colors = 2;
                return PixelFormat.Format1bppIndexed;
            }
            if (colors <= 16)
                return PixelFormat.Format4bppIndexed;
            colors = TypeInference.LimitMax(colors, byte.MaxValue + 1);
            return PixelFormat.Format8bppIndexed;
        }

        /// <summary>
        /// Wraps an existing indexed bitmap and builds the table from its palette entries.
        /// </summary>
        internal BitmapBuilderIndexed(Bitmap bmp)
            : base(bmp)
        {
            // Initialize ColorIndexTable
            _table = ColorIndexTable.FromColors(ColorPaletteCore.Entries);
        }

        /// <summary>
        /// 新しい BitmapBuilderIndexed クラスのインスタンスを初期化します。
        /// </summary>
        internal BitmapBuilderIndexed(int width, int height, int colors, ColorIndexTable table)
            : base(new Bitmap(width, height, GetFormat(ref colors)))
        {
            // The colors value checked here has already been adjusted by GetFormat in the base
            // call, so a request for 1 colour must match a table of 2.
            Checker.ArgumentTrue(colors == table.MaxCount, 1, null);
            _table = table;
        }

        /// <summary>
        /// 新しい BitmapBuilderIndexed クラスのインスタンスを初期化します。
        /// </summary>
        protected internal BitmapBuilderIndexed(int width, int height, int colors = byte.MaxValue + 1)
            : this(new Bitmap(width, height, GetFormat(ref colors)))
        {
        }

        internal sealed override Graphics BeginGraphicsEditCore()
        {
            var size = this.Size;
            // The 32 bpp cache is created once and reused until EndGraphicsEditCore clears it.
            var cache = _32bpp = _32bpp ?? new BitmapBuilder32bpp(size.Width, size.Height);
            // Current colours are copied in so drawing starts from the existing image.
            this.CopyTo(cache);
            return cache.BeginGraphicsEditCore();
        }

        internal sealed override void EndGraphicsEditCore()
        {
            var cache = this._32bpp;
            // The field is cleared first, so the next Begin fills a fresh copy. With no cache, End
            // does nothing.
            _32bpp = null;
            if (cache == null)
                return;

            cache.EndGraphicsEditCore();

            // After the cache reloads its drawn pixels, each index is replaced by the nearest
            // table entry for the drawn colour.
            this.Filter((x, y, index) => this.ColorIndexTable.LikeAs(cache[x, y]));
        }

        internal sealed override void UpdateBitmapCore()
        {
            // The palette is rebuilt before the bytes are written, so the bitmap's indices resolve
            // through the current table.
            ColorPaletteCore = _table.CreatePalette();
            base.UpdateBitmapCore();
        }

        public BitmapBuilder32bpp To32bpp()
        {
            var size = this.Size;
            var builder = new BitmapBuilder32bpp(size.Width, size.Height);
            CopyTo(builder);
            return builder;
        }

        private void CopyTo(BitmapBuilder32bpp bitmap)
        {
            // Each target pixel receives the ARGB channels of this image's colour at the same
            // coordinates.
            bitmap.Filter((int x, int y, ref byte a, ref byte r, ref byte g, ref byte b) =>
            {
                var c = this[x, y];
                a = c.A;
                r = c.R;
                g = c.G;
                b = c.B;
            });
        }

        public int GetPixelIndex(int x, int y)
        {
            // Returns the raw index bits with no check against the table size.
            return this.GetPixelInt(x, y);
        }

        public void SetPixelIndex(int x, int y, int colorIndex)
        {
            this.SetPixelInt(x, y, colorIndex);
        }

        public static BitmapBuilderIndexed[] MergeColorIndexTable(IEnumerable<BitmapBuilder> images, ColorTableMergeArguments args = null)
        {
            Checker.ArgumentNotNull(images, 1, null);
            var array = images.Where().ToArrayCast<BitmapBuilder>();
            Checker.ArgumentTrue(0 < array.Length, 1, null);
            // A single image is converted on its own.
            if (array.Length == 1)
                return new[] { array[0].ToIndexed(args: args) };

            // Key maps a colour to an index and Value is the shared table, so every result uses
            // the same palette of at most 256 entries.
            var tableKVP = ColorIndexTable.MergeTables(images, 256, args);
            var snippets = new BitmapBuilderIndexed[array.Length];
            for (var i = 0; i < snippets.Length; ++i)
            {
                var image = array[i];
                var size = image.Size;
                var builder = snippets[i] = tableKVP.Value.CreateBitmap(size.Width, size.Height);
                builder.Filter((x, y, index) => tableKVP.Key(image[x, y]));
            }
            return snippets;
        }

        /// <summary>
        /// BitmapBuilderIndexed が使用する ColorIndexTable オブジェクトを取得または設定します。
        /// </summary>
        public ColorIndexTable ColorIndexTable
        {
            get { return _table; }
            // A null table, or one whose MaxCount differs, is ignored without an error.
            set { if (value != null && value.MaxCount == _table.MaxCount) _table = value; }
        }

        public sealed override Color this[int x, int y]
        {
            get
            {
                var colorIndex = this.GetPixelInt(x, y);
                var color = this.ColorIndexTable[colorIndex];
                return color;
            }
            set
            {
                // The colour is stored as the index of its nearest table entry.
                this.SetPixelInt(x, y, this.ColorIndexTable.LikeAs(value));
            }
        }

        /// <summary>
        /// 画像の圧縮索引の列挙を取得します。
        /// </summary>
        public IEnumerable<int> Indexes { get { return this.GetPixels(); } }

        /// <summary>
        /// The Data buffer stays pinned while the callback runs. Each pixel's current index is
        /// passed to filter, and the returned value is masked to bpp bits before it is stored.
        /// </summary>
        public unsafe void Filter(Filtering filter)
        {
            Checker.ArgumentNotNull(filter, 1, null);
            var da = this.Data;
            fixed (byte* ptr = da)
            {
                if (UseFilterB)
                    FilterB(ptr, (int x, int y, byte* a, int bitOffset) =>
                    {
                        // Reads four bytes at the pixel's byte and changes only the bits under the
                        // shifted mask, writing the other bits back as they were.
                        var lp = (int*)a;
                        var mask = this._bpp_mask << bitOffset;
                        var bi = ((*lp & mask) >> bitOffset);
                        bi = filter(x, y, bi) & _bpp_mask;
                        *lp = (*lp & ~mask) | (bi << bitOffset);
                    });
                else
                    Filter(ptr, (int x, int y, byte* a) =>
                    {
                        var lp = (int*)a;
                        // The 8 bpp mask keeps the low byte of the int read, which is the pixel's
                        // own byte on little-endian hardware.
                        var bi = filter(x, y, *lp & _bpp_mask) & _bpp_mask;
                        *lp = (*lp & ~_bpp_mask) | bi;
                    });
            }
        }

        /// <summary>
        /// Applies the same index read, mask and write as Filter, but only to pixels along the line
        /// from the start point to the end point.
        /// </summary>
        public unsafe void DrawLine(Filtering filter, int beginX, int beginY, int endX, int endY)
        {
            Checker.ArgumentNotNull(filter, 1, null);
            var da = this.Data;
            fixed (byte* ptr = da)
            {
                if (UseFilterB)
                    DrawLineB(ptr, (int x, int y, byte* a, int bitOffset) =>
                    {
                        var lp = (int*)a;
                        var mask = this._bpp_mask << bitOffset;
                        var bi = ((*lp & mask) >> bitOffset);
                        bi = filter(x, y, bi) & _bpp_mask;
                        *lp = (*lp & ~mask) | (bi << bitOffset);
                    }, beginX, beginY, endX, endY);
                else
                    DrawLine(ptr, (int x, int y, byte* a) =>
                    {
                        var lp = (int*)a;
                        var bi = filter(x, y, *lp & _bpp_mask) & _bpp_mask;
                        *lp = (*lp & ~_bpp_mask) | bi;
                    }, beginX, beginY, endX, endY);
            }
        }

        /// <summary>
        /// Receives the coordinates and the current index and returns the new index, which callers
        /// mask to the pixel's bits.
        /// </summary>
        public delegate int Filtering(int x, int y, int index);
    }
}
