/*
 * Adapts six System.Drawing structures to OperationInfoPair by naming which two members form the
 * pair and how to rebuild the structure from them. Points split into X and Y, sizes into Width and
 * Height, and rectangles into Location and Size.
 */
namespace PelsaVan.ComponentModel {
    using System.Drawing;

    /// <summary>
    /// GetKey and GetValue take the structure apart, and Create must rebuild it from the same two
    /// members in the same order, so Create(GetKey(p), GetValue(p)) gives back p.
    /// </summary>
    public class OperationInfoPoint : OperationInfoPair<Point, int, int> {
        protected override int GetKey(Point value) {
            return value.X;
        }

        protected override int GetValue(Point value) {
            return value.Y;
        }

        protected override Point Create(int key, int value) {
            return new Point(key, value);
        }
    }

    public class OperationInfoPointF : OperationInfoPair<PointF, float, float> {
        protected override float GetKey(PointF value) {
            return value.X;
        }

        protected override float GetValue(PointF value) {
            return value.Y;
        }

        protected override PointF Create(float key, float value) {
            return new PointF(key, value);
        }
    }

    public class OperationInfoSize : OperationInfoPair<Size, int, int> {
        protected override int GetKey(Size value) {
            return value.Width;
        }

        protected override int GetValue(Size value) {
            return value.Height;
        }

        protected override Size Create(int key, int value) {
            return new Size(key, value);
        }
    }

    /// <summary>
    /// The float versions use the same member order as the integer ones, Width as key and Height as
    /// value.
    /// </summary>
    public class OperationInfoSizeF : OperationInfoPair<SizeF, float, float> {
        protected override float GetKey(SizeF value) {
            return value.Width;
        }

        protected override float GetValue(SizeF value) {
            return value.Height;
        }

        protected override SizeF Create(float key, float value) {
            return new SizeF(key, value);
        }
    }

    /// <summary>
    /// Here the pair members are themselves structures, a Point and a Size, rather than numbers.
    /// </summary>
    public class OperationInfoRectangle : OperationInfoPair<Rectangle, Point, Size> {
        protected override Point GetKey(Rectangle value) {
            return value.Location;
        }

        protected override Size GetValue(Rectangle value) {
            return value.Size;
        }

        protected override Rectangle Create(Point key, Size value) {
            return new Rectangle(key, value);
        }
    }

    public class OperationInfoRectangleF : OperationInfoPair<RectangleF, PointF, SizeF> {
        protected override PointF GetKey(RectangleF value) {
            return value.Location;
        }

        protected override SizeF GetValue(RectangleF value) {
            return value.Size;
        }

        protected override RectangleF Create(PointF key, SizeF value) {
            return new RectangleF(key, value);
        }
    }
}
