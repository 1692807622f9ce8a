/*
 * Moves and sizes windows by the screen place of a control inside them, tests whether a point lies
 * near a screen's border, and copies a screen area into a bitmap. Each moving helper shifts the
 * window by the gap between where the control is now and where it should be. The window is moved
 * through Form.Location or through an IOnScreen's OnScreenPoint and OnScreenSize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    /// <summary>画面上の位置と大きさを求め、画面を撮影します。</summary>
    public static class ScreenLocater
    {
        /// <summary>コントロールのクライアント領域の左上の画面座標を返します。</summary>
        public static Point OnScreenPoint(this Control control)
        {
            return control.PointToScreen(Point.Empty);
        }

        /// <summary>クライアント領域の左上が指定した画面座標に来るようにフォームを動かします。</summary>
        public static void OnScreenPointClient(this Form form, Point value)
        {
            var now = form.OnScreenPoint();
            // Example: the client corner is at (110, 130) and the form at (100, 100); asking for
            // (200, 200) moves the form to (190, 170), keeping the frame's offset.
            form.Location = new Point(form.Location.X + value.X - now.X, form.Location.Y + value.Y - now.Y);
        }

        /// <summary>コントロールが指定した画面座標に来るように、それを含む窓を動かします。</summary>
        public static void OnScreenPoint(Control control, IOnScreen parent, Point value)
        {
            var now = control.OnScreenPoint();
            var at = parent.OnScreenPoint;
            parent.OnScreenPoint = new Point(at.X + value.X - now.X, at.Y + value.Y - now.Y);
        }

        /// <summary>窓いっぱいに広がるコントロールが指定した大きさになるように、それを含む窓の大きさを変えます。</summary>
        public static void OnScreenSizeFilled(Control control, IOnScreen parent, Size value)
        {
            var now = control.Size;
            var size = parent.OnScreenSize;
            parent.OnScreenSize = new Size(size.Width + value.Width - now.Width, size.Height + value.Height - now.Height);
        }

        /// <summary>
        /// 指定した画面座標がスクリーンの端から指定した幅の内にあるか返します。
        /// The screen holding the point is given back; a point in no edge gives NotEdge.
        /// </summary>
        public static ScreenEdgeKinds IsScreenEdge(Point point, int edgeWidth, out Screen screen)
        {
            screen = Screen.FromPoint(point);
            var bounds = screen.Bounds;
            var result = ScreenEdgeKinds.NotEdge;
            // Because of the else, a point inside both side bands of a screen narrower than twice
            // edgeWidth counts as Left only; Top and Bottom work the same way, and a corner sets
            // two flags.
            if (point.X < bounds.Left + edgeWidth) result |= ScreenEdgeKinds.Left;
            else if (point.X >= bounds.Right - edgeWidth) result |= ScreenEdgeKinds.Right;
            if (point.Y < bounds.Top + edgeWidth) result |= ScreenEdgeKinds.Top;
            else if (point.Y >= bounds.Bottom - edgeWidth) result |= ScreenEdgeKinds.Bottom;
            return result;
        }

        /// <summary>指定した領域の画面を撮影した画像を返します。</summary>
        public static Bitmap PrintScreen(IOnScreen onScreen)
        {
            var size = onScreen.OnScreenSize;
            // Width and height are raised to at least 1, since Bitmap rejects a zero size.
            var bmp = new Bitmap(System.Math.Max(1, size.Width), System.Math.Max(1, size.Height));
            using (var g = Graphics.FromImage(bmp))
            {
                g.CopyFromScreen(onScreen.OnScreenPoint, Point.Empty, bmp.Size);
            }
            return bmp;
        }
    }
}
