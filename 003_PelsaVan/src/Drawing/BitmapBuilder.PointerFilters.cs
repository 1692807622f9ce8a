using System;

namespace PelsaVan.Drawing
{
    public abstract partial class BitmapBuilder
    {
        /// <summary>
        /// Filter for formats below 8 bpp: each pixel is given the address of the byte holding it
        /// and the offset of its bits in that byte. Pixels are packed from the high bits down, so
        /// the first pixel of a 4 bpp byte has offset 4 and the second offset 0.
        /// </summary>
        internal unsafe void FilterB(byte* rgb, ByteFilteringB filter)
        {
            int w, h;
            { var size = Size; h = size.Height; w = size.Width; }
            var hp = rgb;
            for (var y = 0; y < h; ++y)
            {
                for (var x = 0; x < w; ++x)
                {
                    var bit = x * _bpp;
                    filter(x, y, hp + bit / __byte_bit, __byte_bit - _bpp - bit % __byte_bit);
                }
                hp += this._bpl;
            }
        }

        /// <summary>
        /// Calls the filter on every pixel of the straight line from the begin point to the end
        /// point, both included; points outside the image are skipped.
        /// </summary>
        internal unsafe void DrawLine(byte* rgb, ByteFiltering filter, int beginX, int beginY, int endX, int endY)
        {
            var offset = _bpp / __byte_bit;
            var size = Size;
            EachLinePoint(beginX, beginY, endX, endY, (x, y) =>
            {
                if (0 <= x && x < size.Width && 0 <= y && y < size.Height)
                    filter(x, y, rgb + y * this._bpl + x * offset);
            });
        }

        /// <summary>DrawLine for formats below 8 bpp, with the bit offsets of FilterB.</summary>
        internal unsafe void DrawLineB(byte* rgb, ByteFilteringB filter, int beginX, int beginY, int endX, int endY)
        {
            var size = Size;
            EachLinePoint(beginX, beginY, endX, endY, (x, y) =>
            {
                if (0 <= x && x < size.Width && 0 <= y && y < size.Height)
                {
                    var bit = x * _bpp;
                    filter(x, y, rgb + y * this._bpl + bit / __byte_bit, __byte_bit - _bpp - bit % __byte_bit);
                }
            });
        }

        /// <summary>Bresenham's walk over the integer points of a line.</summary>
        private static void EachLinePoint(int x0, int y0, int x1, int y1, Action<int, int> point)
        {
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0);
            int sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1;
            var err = dx + dy;
            while (true)
            {
                point(x0, y0);
                if (x0 == x1 && y0 == y1) break;
                var e2 = 2 * err;
                if (e2 >= dy) { err += dy; x0 += sx; }
                if (e2 <= dx) { err += dx; y0 += sy; }
            }
        }
    }

    public partial class BitmapBuilder32bpp
    {
        private sealed partial class FilterAdapter
        {
            /// <summary>Hands the pixel's channels to the filter; the bytes are stored b, g, r, a.</summary>
            public unsafe void Apply(int x, int y, byte* a)
            {
                filter(x, y, ref a[3], ref a[2], ref a[1], ref a[0]);
            }
        }

        private sealed partial class LineAdapter
        {
            public unsafe void Apply(int x, int y, byte* a)
            {
                filter(x, y, ref a[3], ref a[2], ref a[1], ref a[0]);
            }
        }
    }
}
