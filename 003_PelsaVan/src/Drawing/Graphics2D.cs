/*
 * Draws figures, plot markers, images and text through System.Drawing, and measures text, behind
 * one abstract type whose nested subclasses decide where drawing goes. Public virtual methods put
 * a default style in place of a null argument and pass the protected Graphics to static routines.
 * Those routines check the coordinates, expand a combined style into its defined styles and render
 * each one. Shapes that need rotation or flipping are first drawn upright into a MetaImageBuilder
 * image and then placed with DrawImage through corner points from the area style. Wrapper
 * subclasses forward to a base instance, adding a default style, fan-out to several targets or
 * buffering of joined polylines, and Compose stacks them in a fixed order.
 */
namespace PelsaVan.Drawing
{
    using System;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;

    using PelsaVan.Collections.Generic;
    using PelsaVan.ComponentModel;
    using PelsaVan.Text;

    #region Graphics2D
    public abstract partial class Graphics2D : PelsaVanCore.NonElement
    {
        /// <summary>
        /// With a private constructor, only classes nested inside Graphics2D can derive from it.
        /// </summary>
        private Graphics2D() { }

        /// <summary>
        /// When this is null, every static draw routine returns without drawing, while the
        /// measuring routines fall back to a 1×1 bitmap Graphics. SingleGraphics, MultiGraphics and
        /// Composite override it.
        /// </summary>
        protected virtual Graphics Graphics { get { return null; } }

        /// <summary>
        /// Falls back to the shared DrawingMaterials.DefaultStyle when no DefaultStyle is supplied,
        /// so the callers below read its Text or Area directly.
        /// </summary>
        protected FigureStyle DrawingDefaultStyle
        { get { return this.DefaultStyle ?? DrawingMaterials.DefaultStyle; } }
        public virtual FigureStyle DefaultStyle { get { return null; } }

        public override string ToString()
        {
            return base.ToTypeString();
        }

        /// <summary>
        /// DrawStringRange replaces a null Graphics with a measuring Graphics, and an omitted style
        /// uses the default text style.
        /// </summary>
        public virtual RectangleF[] DrowStringRanges(string s, float x, float y, TextStyle style = null)
        {
            Graphics g = Graphics;
            style = style ?? DrawingDefaultStyle.Text;
            return DrawStringRanges(g, style, s, x, y);
        }
        
        /// <summary>
        /// Returns only the rectangle half of DrawStringRange's font/rectangle pair, an empty
        /// rectangle for a null, empty or whitespace string.
        /// </summary>
        public virtual RectangleF DrowStringRange(string s, float x, float y, TextStyle style = null)
        {
            Graphics g = Graphics;
            style = style ?? DrawingDefaultStyle.Text;
            return DrawStringRange(ref g, ref style, s, x, y).Value;
        }

        public virtual void DrawString(string s, float x, float y, TextStyle style = null)
        { DrawString(this.Graphics, style ?? DrawingDefaultStyle.Text, s, x, y); }

        public virtual void DrawImage(Image image, float x, float y, AreaStyle area = null)
        { DrawImage(Graphics, area ?? DrawingDefaultStyle.Area, image, x, y); }
        public virtual void DrawRectangleArea(float x, float y, FigureStyle style = null)
        { DrawRectangleArea(Graphics, style ?? DrawingDefaultStyle, x, y); }
        public virtual void Draw( 
            IEnumerable<PointF> drawingPoints,
            FigureStyle style = null,
        	int offset = -1, int segments = -1)
        { Draw(Graphics, style ?? DrawingDefaultStyle, drawingPoints, offset: offset, segments: segments); }
        public virtual void DrawPlot(float x, float y, FigureStyle style = null)
        { DrawPlot(Graphics, style ?? DrawingDefaultStyle, x, y); }

        /// <summary>
        /// Starts from a clone of the shared DrawingMaterials.DefaultStyle rather than this
        /// instance's DefaultStyle, so the mode and pen overwrite leave the shared default
        /// untouched. With exactly two points the base drawing path draws a straight line whatever
        /// the mode.
        /// </summary>
        public void DrawLine( float startX, float startY, float endX, float endY, PenStyle pen = null)
        {
            FigureStyle style = DrawingMaterials.DefaultStyle.Clone();
            style.Mode = PelsaVan.Drawing.DrawMode.Default;
            ((DrawingStyle<PenStyle>)style.Pen).OverwritedBy(pen);
            this.Draw(new PointF[] {
            	DrawingMaterials.Point(startX, startY),
            	DrawingMaterials.Point(endX, endY)
            }, style);
        }
    	#region static
        /// <summary>
        /// Gives one box per non-whitespace character. The string is laid out vertically in a
        /// layout box with its sides swapped, and each measured region is turned back by swapping
        /// X/Y and width/height. The boxes are then stretched horizontally and moved onto the
        /// rectangle from DrawStringRange, so the result can be shorter than the string.
        /// </summary>
        protected static RectangleF[] DrawStringRanges(Graphics g, TextStyle style, string s, float x, float y)
        {
            var fontAndRec = DrawStringRange(ref g, ref style, s, x, y);
            // Each entry is a one-character CharacterRange at its index in the string. An
            // all-whitespace string ends here with an empty array.
            var chs = s.Indexed().Where(c => !char.IsWhiteSpace(c.Element)).Select(c => new CharacterRange(c.Index, 1)).ToArray();
            if (chs.Length == 0)
            { return new RectangleF[0]; }

            StringFormat fmt = new StringFormat();
            fmt.FormatFlags = StringFormatFlags.DirectionVertical;
            RectangleF layout = new RectangleF(0, 0, fontAndRec.Value.Size.Height, fontAndRec.Value.Size.Width * 4);
            // GDI+ accepts at most 32 measurable character ranges per StringFormat, so the ranges
            // are measured in groups of 32 (index i / 32) and the regions are joined in order. The
            // shared fmt can be reset for each group because MeasureCharacterRanges returns its
            // regions as an array at once.
            var regions = chs.Select((c, i) => new { c, i }).GroupBy(a => a.i / 32)
                .SelectMany(grp =>
                {
                    fmt.SetMeasurableCharacterRanges(grp.Select(a => a.c).ToArray());
                    return g.MeasureCharacterRanges(s, fontAndRec.Key, layout, fmt);
                }).ToArray();
            // Swapping top/left and height/width of each bound maps the vertical layout back to
            // horizontal coordinates.
            var ranges = regions.Select(r => r.GetBounds(g)).Select(r => new RectangleF(r.Top, r.Left, r.Height, r.Width)).ToArray();

            if (ranges.Length == 0)
            { return new RectangleF[0]; }

            PointF all_left_top = fontAndRec.Value.TopLeft();
            RectangleF first = ranges[0];
            RectangleF last = ranges[ranges.Length - 1];
            // The span from the first box's left to the last box's right is stretched to
            // first_width, which is the full measured width less the first box's left inset on
            // both sides. Example: width 100, first.Left 5 and last.Right 85 give all_width 80 and
            // first_width 90, so a box at Left 45 moves to (45−5)·90/80+5 = 50, plus the
            // rectangle's X.
            float all_width = last.Right - first.Left;
            float first_width = fontAndRec.Value.Size.Width - first.Left * 2;
            if (fontAndRec.Key.FontFamily.Name == FontFamily.GenericSerif.Name)
            { first_width *= 0.96f; }
            // Each box also moves down by the rectangle's Y and loses the first box's top from its
            // height.
            for (int i = 0; i < ranges.Length; i++)
            {
                var r = ranges[i];
                ranges[i] = new RectangleF(
                    (r.Left - first.Left) * (first_width / all_width) + first.Left + all_left_top.X, 
                    r.Top + all_left_top.Y,
                    r.Width, r.Height - first.Top);
            }
            
            // The measured Region objects hold GDI+ handles and are disposed once their bounds
            // have been copied.
            foreach (var i in regions) i.Dispose();
            return ranges;
        }

        /// <summary>
        /// DrawしていないstringのSize、描画するならFontを正しく取得できる
        /// </summary>
        protected static KeyValuePair<Font, RectangleF> DrawStringRange(ref Graphics g, ref TextStyle style, string s, float x, float y)
        {
            // g is passed by ref so a caller without a Graphics gets this 1×1 bitmap Graphics
            // back, and DrawStringRanges measures its characters on the same surface. style is by
            // ref so that caller also gets the default text style when it passed null.
            g = g ?? Graphics.FromImage(new Bitmap(1, 1));
        	// A null, empty or whitespace string gives an empty rectangle paired with a null font.
        	if ( String.IsNullOrWhiteSpace(s) )
        	{ return RectangleF.Empty.Cache().WithKey<Font>(null); }
            style = style ?? DrawingMaterials.DefaultStyle.Text;
            Font font = style.Font.CreateFont();
            SizeF size = g.MeasureString(s, font);
            // When ResizedTextHeight passes IsNormal and is not negative, the measured size is
            // scaled evenly to that height: 30×10 with ResizedTextHeight 15 becomes 45×15.
            if ( (style.ResizedTextHeight).IsNormal() && style.ResizedTextHeight >= 0 )
            { size = size.Mul(style.ResizedTextHeight / size.Height); }
            // When RotateXYChanging() reports true, width and height are swapped so the box covers
            // the turned text.
            if (style.Area.Rotation?.RotateXYChanging() == true)
            { size = new SizeF(size.Height, size.Width); }
            TextAlignment align = style.Area.Alignment ?? TextAlignment.Default;
            // x is an anchor point. Right puts the box's right edge at x and Horizontal_Normal
            // centres the box on x: x = 100 with width 40 gives a left edge of 60 or 80. Any other
            // value keeps x as the left edge.
            switch (align.Horizontal())
            {
                case TextAlignment.Right:
                    x -= size.Width;
                    break;
                case TextAlignment.Horizontal_Normal:
                    x -= size.Width / 2;
                    break;
                default:
                    break;
            }
            // The same rule applies vertically: Up puts the bottom at y, Vertical_Normal centres
            // on y, and otherwise y is the top.
            switch (align.Vertical())
            {
                case TextAlignment.Up:
                    y -= size.Height;
                    break;
                case TextAlignment.Vertical_Normal:
                    y -= size.Height / 2;
                    break;
                default:
                    break;
            }
            RectangleF rec = new RectangleF(x, y, size.Width, size.Height);
            return rec.Cache().WithKey(font);
        }
        /// <summary>
        /// Draws text without area rotation or margins. The given alignment moves the point by the
        /// measured string size before Graphics.DrawString is called.
        /// </summary>
        private static void DrawStringIgnoreArea( Graphics g, TextStyle style, 
            string s, float x, float y, TextAlignment aligh)
        {
            style.Brush.Draw(brush =>
            {
                Font font = style.Font.CreateFont();
                // The font size is scaled so that a "|" glyph measures ResizedTextHeight tall:
                // size 12, with "|" measuring 18 and a target of 24, becomes 12·24/18 = 16.
                if ( (style.ResizedTextHeight).IsNormal() && style.ResizedTextHeight >= 0 )
                {
                    var test_size = g.MeasureString("|", font);
                    font = font.ChangeSize(font.Size * style.ResizedTextHeight / test_size.Height);
                }
                aligh.Align(g.MeasureString(s, font), ref x, ref y);
                g.DrawString(s, font, brush, x, y, style.StringFormat);
            });
        }
        /// <summary>
        /// Returns without drawing for a null Graphics, an x or y that fails IsNormal, or a null,
        /// empty or whitespace string.
        /// </summary>
        protected static void DrawString(Graphics g, TextStyle style, string s, float x, float y)
        {
            if (g == null || !(x.IsNormal()) || !(y.IsNormal()) || string.IsNullOrWhiteSpace(s))
            { return; }
            style = style ?? DrawingMaterials.DefaultStyle.Text;
            // Unrotated text is drawn directly. The area margin moves the point when its width or
            // height passes IsNormal, and a null alignment becomes the zero TextAlignment value.
            if ( style.Area.NoneRotation)
            {
                var rec_offset = style.Area.Margin;
                if (rec_offset.Width.IsNormal())
                { x += rec_offset.Width; }
                if (rec_offset.Height.IsNormal())
                { y += rec_offset.Height; }
                DrawStringIgnoreArea(g, style, s, x, y, (style.Area.Alignment ?? 0));
                return;
            }

            // Rotated text is drawn at the origin into a metafile with TextAlignment.Disorder, and
            // DrawImage then applies the area's rotation, flip and placement. The margin is not
            // added on this path.
            using (MetaImageBuilder mg = new MetaImageBuilder())
            {
                DrawStringIgnoreArea(mg.Graphics, style, s, 0, 0, TextAlignment.Disorder);
                DrawImage(g, style.Area, mg.Finalize(), x, y);
            }
            
         }
        /// <summary>
        /// Uses the area's Size when IsValid holds and the image's own size otherwise. A null area
        /// uses the default text area.
        /// </summary>
        protected static void DrawImage(Graphics g, AreaStyle area, Image image, float x, float y)
        {
            Checker.ArgumentNotNull(image, 1);
            if (g == null || !(x.IsNormal()) || !(y.IsNormal()) || image == null)
            { return; }
            area = area ?? DrawingMaterials.DefaultStyle.Text.Area;
            SizeF size = area.Size.IsValid() ? area.Size : image.Size;
            System.Drawing.PointF[] rec_points = new System.Drawing.PointF[3];
            PointF p0;
            // The third out value is not needed because Graphics.DrawImage with three points takes
            // the upper-left, upper-right and lower-left corners and works out the fourth. The
            // fourth out value fills the lower-left slot.
            area.RotateFlipAlignmentRotAngle(
                x, y, size,
                out rec_points[0], out rec_points[1], out p0, out rec_points[2]);
            g.DrawImage(image, rec_points);
        }

        /// <summary>
        /// After the null Graphics and IsNormal coordinate checks, draws the area shape once for
        /// each style returned by DefinedStyles, in that order.
        /// </summary>
        protected static void DrawRectangleArea(Graphics g, FigureStyle combinedStyle, float x, float y)
        {
            if (g == null || !(x.IsNormal()) || !(y.IsNormal()))
            { return; }
            foreach (var style in (combinedStyle ?? DrawingMaterials.DefaultStyle).DefinedStyles())
            { DrawRectangleAreaSingle(g, style, x, y); }
        }
        /// <summary>
        /// Shapes that DrawRectangleAreaSingleWithNoRotation accepts are drawn directly. Others are
        /// drawn upright at the origin into a metafile from a clone whose area fields are reset,
        /// and DrawImage then applies the original area's transform. The reset keeps that transform
        /// from being applied twice, and the clone leaves the caller's style unchanged.
        /// </summary>
        private static void DrawRectangleAreaSingle(Graphics g, FigureStyle style, float x, float y)
        {
            if (DrawRectangleAreaSingleWithNoRotation(style))
            {
                DrawRectangleAreaSingleCore(g, style, x, y);
                return;
            }
            FigureStyle normal_style = style.Clone();
            normal_style.Area.ResetFields();
            using (var imageBuilder = new MetaImageBuilder())
            {
                DrawRectangleAreaSingleCore(imageBuilder.Graphics, normal_style, 0,0);
                DrawImage(g, 
                    style.Area, 
                    imageBuilder.Finalize(), 
                    x, y);
            }
        }
        /// <summary>
        /// Returns true whenever NoneAngleRotation holds. Otherwise a non-square area (checked with
        /// DrawingMaterials.Equals) returns false, and a square area returns true only for the
        /// masked modes that draw ellipses, arcs or pies. A null Mode counts as Closed, and the
        /// mask keeps only the Closed, FillAlternate, SplineCurve and BezierCurve bits.
        /// </summary>
        private static bool DrawRectangleAreaSingleWithNoRotation(FigureStyle style)
        {
            if (style.Area.NoneAngleRotation)
            { return true; }
        	if (!DrawingMaterials.Equals(style.Area.Size.Width, style.Area.Size.Height))
            { return false; }
            switch ((style.Mode ?? DrawMode.Closed) & (DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve))
            {
                case DrawMode.Default:
                case DrawMode.Closed:
                case DrawMode.FillAlternate:
                case DrawMode.FillWinding:
                    return false;

                case DrawMode.SplineCurve:
                case DrawMode.SplineCurve | DrawMode.Closed:
                case DrawMode.SplineCurve | DrawMode.Closed | DrawMode.FillAlternate:
                case DrawMode.SplineCurve | DrawMode.FillAlternate:
                    return true;

                case DrawMode.BezierCurve:
                case DrawMode.BezierCurve | DrawMode.Closed:
                case DrawMode.BezierCurve | DrawMode.FillAlternate:
                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.FillAlternate:
                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve:
                case DrawMode.BezierCurve | DrawMode.FillAlternate | DrawMode.SplineCurve:
                    return true;

                case DrawMode.PieRadiation:
                case DrawMode.PieRadiation | DrawMode.SplineCurve | DrawMode.Closed:
                    return true;

                default:
                    return false;
            }
        }
        /// <summary>
        /// Width and height go through Valid(10), and RotateFlipAlignment then adjusts the origin
        /// and size by reference. The four corners are passed to each Pen.Draw or Brush.Draw call
        /// along with its callback.
        /// </summary>
        private static void DrawRectangleAreaSingleCore(Graphics g, FigureStyle style, float x, float y)
        {
            SizeF size = style.Area.Size;
            float width = size.Width.Valid(10);
            float height = size.Height.Valid(10);
            size = new SizeF(width, height);
            style.Area.RotateFlipAlignment(ref x, ref y, ref size);
            width = size.Width;
            height = size.Height;

            PointF[] points = new PointF[]
            {
                DrawingMaterials.Point(x,y),
                DrawingMaterials.Point(x + width, y),
                DrawingMaterials.Point(x + width, y + height),
                DrawingMaterials.Point( x , y + height),
            };

            // Masked modes not listed fall to the first block and draw a rectangle outline. Pen
            // callbacks grow the shape by slide on every side, so slide 2 on a shape 10 wide draws
            // from x−2 with width 14. Brush callbacks fill the box without growing it.
            switch ((style.Mode ?? DrawMode.Closed) & (DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve))
            {
                default:
                case DrawMode.Default:
                case DrawMode.Closed:
                    {
                        style.Pen.Draw(
                        (pen, slide) => g.DrawRectangle(pen, x - slide, y - slide,
                        width + slide * 2, height + slide * 2)
                        , points);
                        break;
                    }

                case DrawMode.FillAlternate:
                case DrawMode.FillWinding:
                    {
                        style.Brush.Draw(
                            (brush) => g.FillRectangle(brush,
                            x, y, width, height)
                        , points);
                        break;
                    }

                case DrawMode.SplineCurve | DrawMode.Closed:
                case DrawMode.BezierCurve | DrawMode.Closed:
                    {
                        style.Pen.Draw(
                        (pen, slide) => g.DrawEllipse(pen, x - slide, y - slide,
                        width + slide * 2, height + slide * 2)
                        , points);
                        break;
                    }

                // GDI+ measures angles clockwise from the positive x axis, so subtracting 90 makes
                // a PieStartDegree of 0 start at the top. PlotRotationPhase is in radians and is
                // added as degrees: start 0 with phase π/2 gives 0°, the right side. The sweep
                // falls back to 360 through Valid(360).
                case DrawMode.SplineCurve:
                case DrawMode.BezierCurve:
                    {
                        style.Pen.Draw(
                            (pen, slide) => g.DrawArc(pen, x - slide, y - slide,
                            width + slide * 2, height + slide * 2,
                            style.PieStartDegree.Valid(0) - 90f + (float)(style.PlotRotationPhase * 180 / Math.PI),
                            style.PieSweepDegree.Valid(360))
                        , points);
                        break;
                    }

                // The fill variants of the curve modes fill an ellipse over the unexpanded box.
                case DrawMode.SplineCurve | DrawMode.Closed | DrawMode.FillAlternate:
                case DrawMode.SplineCurve | DrawMode.FillAlternate:
                case DrawMode.BezierCurve | DrawMode.FillAlternate:
                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.FillAlternate:
                    {
                        style.Brush.Draw(
                            (brush) => g.FillEllipse(brush, x, y, width, height)
                            , points);
                        break;
                    }

                // Draws a pie outline with the same angle rule as the arc; the filled-pie block
                // below uses that rule too.
                case DrawMode.PieRadiation:
                case DrawMode.PieRadiation | DrawMode.SplineCurve | DrawMode.Closed:
                    {
                        style.Pen.Draw(
                            (pen, slide) => g.DrawPie(pen, x - slide, y - slide,
                            width + slide * 2, height + slide * 2,
                            style.PieStartDegree.Valid(0) - 90f + (float)(style.PlotRotationPhase * 180 / Math.PI),
                            style.PieSweepDegree.Valid(360))
                        , points);
                        break;
                    }

                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve:
                case DrawMode.BezierCurve | DrawMode.FillAlternate | DrawMode.SplineCurve:
                    {
                        style.Brush.Draw(
                            (brush) => g.FillPie(brush, x, y, width, height,
                            style.PieStartDegree.Valid(0) - 90f + (float)(style.PlotRotationPhase * 180 / Math.PI),
                            style.PieSweepDegree.Valid(360))
                        , points);
                        break;
                    }
            }
        }

        /// <summary>
        /// Points failing IsValid are dropped. A null Graphics, or fewer than two valid points,
        /// draws nothing. Each defined style then draws the same filtered array.
        /// </summary>
        protected static void Draw(Graphics g, FigureStyle combinedStyle, IEnumerable<PointF> drawingPoints,
        	PointF? alignCenter = null,
        	int offset = -1, int segments = -1)
        {
            Checker.ArgumentNotNull(drawingPoints, 1);
            if (g == null || !drawingPoints.Where(p => p.IsValid()).Skip(1).Any())
            { return; }

            PointF[] points = drawingPoints.Where(p => p.IsValid()).ToArray();

            foreach (var style in (combinedStyle ?? DrawingMaterials.DefaultStyle).DefinedStyles())
            { DrawSingle(g, style, points, alignCenter, offset, segments); }
        }
        /// <summary>
        /// Computes the bounding box with a running min/max fold and returns when the box shrinks
        /// to one point, with both spans equal under DrawingMaterials.Equals.
        /// </summary>
        private static void DrawSingle(Graphics g, FigureStyle style, PointF[] pointsArg,
            PointF? alignCenter, int offset, int segments)
        {
            // points is the same array as pointsArg, so the remapping below writes into the
            // caller's array. DrawPlotSingle, which passes alignCenter, builds a new array for
            // each call.
            System.Drawing.PointF[] points = pointsArg;
            var max_min =points.SelectWithPrevious(
                p => new { XMax = p.X, XMin = p.X, YMax = p.Y, YMin = p.Y },
                (mm, p) => new { XMax = Math.Max(mm.XMax, p.X), XMin = Math.Min(mm.XMin, p.X), YMax = Math.Max(mm.YMax, p.Y), YMin = Math.Min(mm.YMin, p.Y) }).
                LastOrDefault();
            if ( DrawingMaterials.Equals(max_min.XMax, max_min.XMin) && DrawingMaterials.Equals(max_min.YMax, max_min.YMin) ) { return; }
            // The area's rotated rectangle around alignCenter gives two unit axes, from corner 0
            // to corner 1 and from corner 0 to corner 3. Each point's offset from the box minimum
            // is laid along those axes from corner 0, so orientation, flip and placement change
            // but not scale. Example: offset (3,4) with axes (0,1) and (−1,0) lands at corner 0
            // plus (−4,3).
            if (alignCenter != null)
            {
                SizeF origin = new SizeF(max_min.XMin, max_min.YMin);
                SizeF width_height = new SizeF(
                    max_min.XMax - max_min.XMin,
                    max_min.YMax - max_min.YMin);
                PointF center = alignCenter.Value;
                PointF[] rot_points = new PointF[4];
                style.Area.RotateFlipAlignmentRotAngle(
                    center.X, center.Y, width_height,
                    out rot_points[0], out rot_points[1], out rot_points[2], out rot_points[3]);
                SizeF left_right = rot_points[1].Minus(rot_points[0]);
                SizeF up_down = rot_points[3].Minus(rot_points[0]);
                left_right = left_right.Mul(1f / left_right.Length());
                up_down = up_down.Mul(1f / up_down.Length());
                for (int i = 0; i < points.Length; i++)
                {
                    var base_vec = points[i].Minus(origin);
                    var vec = left_right.Mul(base_vec.X).Add(up_down.Mul(base_vec.Y));
                    points[i] = rot_points[0].Add(
                        vec);
                }
            }

            // Offset and segments pick a sub-range only when offset ≥ 0 and segments > 0.
            // LineTension is passed only when it passes IsNormal and is positive; otherwise GDI+'s
            // default tension applies.
            void draw_curve( Pen pen, float slide)
            {
                PointF[] rev_points = points.SlideToLeft(slide);
                if (offset >= 0 && segments > 0)
                {
                    if (style.LineTension.IsNormal() && style.LineTension > 0)
                    { g.DrawCurve(pen, rev_points, offset, segments, style.LineTension); }
                    else
                    { g.DrawCurve(pen, rev_points, offset, segments); }
                }
                else
                {
                    if (style.LineTension.IsNormal() && style.LineTension > 0)
                    { g.DrawCurve(pen, rev_points, style.LineTension); }
                    else
                    { g.DrawCurve(pen, rev_points); }
                }
            }
            // Exactly two points are drawn as a straight line, whatever the mode.
            if (points.Length == 2)
            {
                style.Pen.Draw(
                    (pen, slide) => 
                    {
                        PointF[] rev_points = points.SlideToLeft(slide);
                        g.DrawLine(pen, rev_points[0], rev_points[1]);
                    },
                    points);
                return;
            }
            // A null Mode means Closed, and only four flag bits choose the case. Fill cases pass
            // mode.Fill() and use the points as they are, while pen cases shift them with
            // SlideToLeft(slide).
            DrawMode mode = style.Mode ?? DrawMode.Closed;

            switch (mode & (DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve))
            {
                case DrawMode.Closed:
            		style.Pen.Draw(
                            (pen, slide) => g.DrawPolygon(pen, points.SlideToLeft(slide)),
                            points);
            		break;
                case DrawMode.FillAlternate:
                case DrawMode.FillWinding:
            		style.Brush.Draw(
                            (brush) => g.FillPolygon(brush, points, mode.Fill()),
                            points);
            		break;
                case DrawMode.SplineCurve:
                {
                    style.Pen.Draw(
                        (pen, slide) => draw_curve(pen, slide), points);
                   break;
                }

                case DrawMode.SplineCurve | DrawMode.Closed:
                case DrawMode.BezierCurve | DrawMode.Closed:
                {
                    style.Pen.Draw((pen, slide) =>
                    {
                        PointF[] rev_points = points.SlideToLeft(slide);
                        if (style.LineTension.IsNormal() && style.LineTension > 0)
                        { g.DrawClosedCurve(pen, rev_points, style.LineTension, mode.Fill()); }
                        else
                        { g.DrawClosedCurve(pen, rev_points); }
                    }, points);
                    break;
                }

                // Graphics.DrawBeziers expects a start point plus three points for each segment,
                // so 4, 7, 10 and so on.
                case DrawMode.BezierCurve:
                {
                    style.Pen.Draw(
                        (pen, slide) => g.DrawBeziers(pen, points.SlideToLeft(slide)), points);
                    break;
                }

                case DrawMode.SplineCurve | DrawMode.Closed | DrawMode.FillAlternate:
                case DrawMode.SplineCurve | DrawMode.FillAlternate:
                case DrawMode.BezierCurve | DrawMode.FillAlternate:
                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.FillAlternate:
                {
                    style.Brush.Draw(
                        (brush) => g.FillClosedCurve(brush, points, mode.Fill()), points);
                    break;
                }

                // Replaces the points with a fan around their centroid mid and fills it as a
                // polygon. Each consecutive pair from ZipOffset, filtered by Skipping(1, 1), is
                // followed by mid, and ConcatInFirst adds one more mid. Brush.Draw receives the
                // replaced array.
                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve:
                case DrawMode.BezierCurve | DrawMode.FillAlternate | DrawMode.SplineCurve:
                    {
                        PointF mid = new PointF(points.Average(p => p.X), points.Average(p => p.Y));
                        points = points.ZipOffset(new int[] { 0, 1 }).Skipping(1, 1)
                            .SelectMany(pair => new PointF[] { pair[0], pair[1], mid })
                            .ConcatInFirst(new PointF[] { mid })
                            .ToArray();
                        style.Brush.Draw(
                            (brush) => g.FillPolygon(brush, points, mode.Fill()), points);
                        break;
                    }

                // Draws one spoke per shifted point, ending at the point and starting at
                // TowardLength from mid toward it, with LineTension through Valid(0) as the length
                // argument.
                case DrawMode.BezierCurve | DrawMode.Closed | DrawMode.SplineCurve:
                {
                    PointF mid = new PointF(points.Average(p => p.X), points.Average(p => p.Y));
                    style.Pen.Draw((pen, slide) =>
                    {
                        PointF[] rev_points = points.SlideToLeft(slide);
                        foreach (var p in rev_points)
                        {
                            g.DrawLine(pen, mid.TowardLength(
                                p, style.LineTension.Valid(0)), p);
                        }
                    }, points);
                    break;
                }

                // Draws a separate line for each point pair that ZipOffset and Skipping(1, 1)
                // yield from the shifted points.
                case DrawMode.PieRadiation:
            		style.Pen.Draw((pen, slide) =>
                           {
                               PointF[] rev_points = points.SlideToLeft(slide);
                               foreach (var index_element in rev_points.ZipOffset(new int[] { 0, 1 }).Skipping(1, 1))
                               {
                                   g.DrawLine(pen, index_element[0], index_element[1]);
                               }
                            },
                            points);
            		break;

                // Any other masked mode draws an open polyline through the shifted points.
                default:
                    style.Pen.Draw(
                        (pen, slide) => g.DrawLines(pen, points.SlideToLeft(slide)),
                        points);
                    break;
            }
        }
    
        /// <summary>
        /// After the null Graphics and coordinate checks, draws one marker for each defined style.
        /// </summary>
        protected static void DrawPlot(Graphics g, FigureStyle combinedStyle, float x, float y)
        {
            if (g == null || !(x.IsNormal()) || !(y.IsNormal()) )
            { return; }

            foreach (var style in (combinedStyle ?? DrawingMaterials.DefaultStyle).DefinedStyles())
            { DrawPlotSingle(g, style, x, y); }
        }
        /// <summary>
        /// Without a valid Area.Size the marker is 10×10. This size feeds only SimplexPoints; the
        /// single-vertex case draws the area shape instead.
        /// </summary>
        private static void DrawPlotSingle(Graphics g, FigureStyle style, float x, float y)
        {
            SizeF size = style.Area.Size.IsValid() ? style.Area.Size : DrawingMaterials.Size(10, 10);
            
            // A PlotSimplexCount of 1 or less, including a negative one, draws the area shape
            // instead of a polygon.
            if (style.PlotSimplexCount <= 1)
            {
                DrawRectangleAreaSingle(g, style ,x, y);
                return;
            }
            // Sets the step between vertices. Count 5 with rotation 2 gives 2, a five-pointed
            // star; rotation 5 gives 0, which becomes 1, a pentagon. A negative rotation leaves a
            // remainder that is not positive, which also becomes 1.
            int rotation = Math.Max(style.PlotSimplexRotation % Math.Abs(style.PlotSimplexCount), 1);
            System.Drawing.PointF[] points = SimplexPoints(
                    size.Width, size.Height,
                    style.PlotSimplexCount, rotation,
                    style.PlotRotationPhase).ToArray();
            // The vertices are centred on the origin, and DrawSingle's alignCenter path moves them
            // to (x, y) using the style's area rotation.
            DrawSingle(g, style, points, new PointF(x, y), -1, -1);
        }
        /// <summary>
        /// Checker.ArgumentTrue requires rotation &gt; 0 and simplex &gt; rotation, and a phase
        /// failing IsNormal becomes 0. Scaling the unit-circle vertices by half the width and
        /// height puts them on the ellipse inscribed in width × height.
        /// </summary>
        protected static System.Collections.Generic.IEnumerable<System.Drawing.PointF> SimplexPoints(float width, float height, int simplex, int rotation, double phase)
        {
            Checker.ArgumentTrue(rotation > 0, 2);
            Checker.ArgumentTrue(simplex > rotation, 2);
            if (!phase.IsNormal())
            { phase = 0; }

            width /= 2; height /= 2;
            return SimplexPointsCore(rotation, simplex, phase).Select(point => new PointF(point.X * width, point.Y * height));
        }

        /// <summary>
        /// Vertex i lies at angle 2π·rotation·i/simplex plus a phase that starts at the given phase
        /// minus π/2, which puts the first vertex at the top in y-down coordinates. When rotation·i
        /// comes back to a multiple of simplex, a sub-polygon has closed and the phase moves on by
        /// another 2π/simplex. Example: simplex 6 with rotation 2 gives 0°, 120°, 240°, then 60°,
        /// 180°, 300°: two interleaved triangles.
        /// </summary>
        private static IEnumerable<PointF> SimplexPointsCore(int rotation, int simplex, double phase)
        {
            phase += -Math.PI / 2;
            double current_phase = phase;
            int add_phase = 0;
            for (int i = 0; i < simplex; i++)
            {
                if (rotation * i % simplex == 0)
                { current_phase = phase + Math.PI * 2 * (add_phase++) / simplex; }
                double rad = (2 * Math.PI) * rotation * i / simplex + current_phase;
                yield return new PointF((float)Math.Cos(rad), (float)Math.Sin(rad));
            }
        }
        #endregion
    }
    #endregion

    #region class NullGraphics : Graphics2D
    partial class Graphics2D
    {
        /// <summary>
        /// A shared instance that draws nothing; MultiGraphics drops it from its members.
        /// </summary>
        public static Graphics2D Null { get { return NullGraphics.__null; } }
        /// <summary>
        /// Every drawing override is empty. DrowStringRange still measures through the base path,
        /// where the null Graphics makes DrawStringRange use its bitmap. The non-virtual DrawLine
        /// ends in the empty Draw.
        /// </summary>
        internal sealed class NullGraphics : Graphics2D
        {
            private NullGraphics() { }
            internal static NullGraphics __null = new NullGraphics();

            public sealed override void Draw(IEnumerable<PointF> drawingPoints, FigureStyle style = null, int offset = -1, int segments = -1)
            { }
            public sealed override void DrawRectangleArea(float x, float y, FigureStyle style = null)
            { }
            public sealed override void DrawPlot(float x, float y, FigureStyle style = null)
            { }
            public sealed override void DrawImage(Image image, float x, float y, AreaStyle area = null)
            { }
            public sealed override void DrawString(string s, float x, float y, TextStyle style = null)
            { }
            public sealed override RectangleF DrowStringRange(string s, float x, float y, TextStyle style = null)
            {
                return base.DrowStringRange(s, x, y, style);
            }
        }
    }
    #endregion

    #region class SingleGraphics : Graphics2D

    partial class Graphics2D
    {
        /// <summary>
        /// Creates a new SingleGraphics on each call; MultiGraphics also uses this to turn Graphics
        /// values into members.
        /// </summary>
        public static SingleGraphics FromGraphics(Graphics g) { return new SingleGraphics(g); }
        public sealed class SingleGraphics : Graphics2D
        {
            #region back
            private Graphics _g;
            protected sealed override Graphics Graphics { get { return _g; } }
            /// <summary>
            /// Swaps the target; a null Graphics makes later drawing calls do nothing.
            /// </summary>
            public void SetGraphics(Graphics g)
            { _g = g; }
            #endregion

            public SingleGraphics(Graphics g) { this.SetGraphics(g); }
        }
    }
    #endregion

    #region class MultiGraphics : Graphics2D
    partial class Graphics2D
    {
        public sealed class MultiGraphics : Graphics2D,
            IEditableList<Graphics>, IKeyValueCollection<int, Graphics>
            , IComposite<IDictionary<int, Graphics>>
            , IComposite<IList<Graphics>>
            , ISyncCollection
        {
            /// <summary>
            /// _g_origin holds the flattened member targets, and _g presents the same members as
            /// Graphics objects.
            /// </summary>
            private readonly IEditableList<Graphics2D> _g_origin;
            private readonly IEditableList<Graphics> _g;

            /// <summary>
            /// The first member's Graphics, or null when there are none, is what the base measuring
            /// path uses.
            /// </summary>
            protected sealed override Graphics Graphics { get { return this.FirstOrDefault(); } }
            /// <summary>
            /// Returns the first member's effective default style. With no members this is null,
            /// and DrawingDefaultStyle then falls back to the shared default.
            /// </summary>
            public sealed override FigureStyle DefaultStyle
            { get { return _g_origin.Where().Select(g => g.DrawingDefaultStyle).FirstOrDefault(); } }
            /// <summary>
            /// Each input is reduced with GetBase, so its Composite wrappers and their styles or
            /// buffering do not apply to members. A nested MultiGraphics adds its own members
            /// instead of itself, and null entries and the NullGraphics instance are dropped.
            /// </summary>
            public MultiGraphics(IEnumerable<Graphics2D> compose = null)
            {
                _g_origin = (compose ?? Enumerable.Empty<Graphics2D>()).Select(g => g.GetBase())
                    .SelectMany(g =>
                        g.Cache().TypeSwitch(((new Graphics2D[] { g }).AsEnumerable()))
                        .Case<MultiGraphics>(m => m._g_origin).Result)
                    .Where(g => g != null && g.GetType() != typeof(NullGraphics)).ToEditableList();

                // _g is built over the composite base of _g_origin and converts between the two
                // element types with FromGraphics and each member's Graphics property.
                var _base = ((IComposite<IList<Graphics2D>>)_g_origin).CompositeBase;
                _g = _base.ToConvertedList<Graphics, Graphics2D>(
                    ValueConverters.Converter<Graphics, Graphics2D>(null, FromGraphics, null, null, t => t.Graphics, null));
            }

            /// <summary>
            /// Each member draws with the same arguments; a null style lets each member apply its
            /// own default.
            /// </summary>
            public sealed override void Draw(IEnumerable<PointF> drawingPoints, FigureStyle style = null, int offset = -1, int segments = -1)
            {
                foreach (var g in _g_origin.Where())
                { g.Draw(drawingPoints, style, offset, segments); }
            }
            public sealed override void DrawRectangleArea(float x, float y, FigureStyle style = null)
            { foreach (var g in _g_origin.Where()) { g.DrawRectangleArea(x, y, style); } }
            public sealed override void DrawPlot(float x, float y, FigureStyle style = null)
            { foreach (var g in _g_origin.Where()) { g.DrawPlot(x, y, style); } }
            public sealed override void DrawString(string s, float x, float y, TextStyle style = null)
            { foreach (var g in _g_origin.Where()) { g.DrawString(s, x, y, style); } }
            /// <summary>
            /// Measures with the first member. ConcatItem appends this instance as a fallback, so
            /// with no members the base path measures on this instance.
            /// </summary>
            public sealed override RectangleF DrowStringRange(string s, float x, float y, TextStyle style = null)
            {
                var first = _g_origin.ConcatItem((Graphics2D)this).First();
                return first == this ? base.DrowStringRange(s, x, y, style) : first.DrowStringRange(s, x, y, style);
            }
            public sealed override void DrawImage(Image image, float x, float y, AreaStyle area = null)
            { foreach (var g in _g_origin.Where()) { g.DrawImage(image, x, y, area); } }

            /// <summary>
            /// Enumeration, indexing and the collection interfaces go to _g and so expose Graphics
            /// objects; the synchronization properties come from _g_origin.
            /// </summary>
            public IEnumerator<Graphics> GetEnumerator()
            { return _g.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator()
            { return _g.GetEnumerator(); }
            public int Dim { get { return _g.Dim; } }
            public Graphics this[int index] { get { return _g[index]; } set { _g[index] = value; } }
            Graphics IKeyValueCollection<int, Graphics>.this[int index] { get { return this[index]; } }
            Graphics IKeyValueSetter<int, Graphics>.this[int index] { set { this[index] = value; } }
            TensorTypes IDimension.Type { get { return TensorTypes.VectorTensor; } }
            IEnumerable<int> IKeyCollection<int>.Keys { get { return _g.Keys; } }
            IDimension<Graphics> IKeyValueCollection<int, Graphics>.Values { get { return _g.Values; } }
            bool ISyncCollection.IsSynchronized { get { return _g_origin.IsSynchronized; } }
            object ISyncCollection.SyncRoot { get { return _g_origin.SyncRoot; } }
            IDictionary<int, Graphics> IComposite<IDictionary<int, Graphics>>.CompositeBase
            { get { return ((IComposite<IDictionary<int, Graphics>>)_g).CompositeBase; } }
            IList<Graphics> IComposite<IList<Graphics>>.CompositeBase
            { get { return ((IComposite<IList<Graphics>>)_g).CompositeBase; } }
            Graphics ISequenceCollection<Graphics>.GetRemoved()
            { return _g.GetRemoved(); }
            void ISequenceSetter<Graphics>.Add(Graphics item)
            { _g.Add(item); }
        }
    }
    #endregion

    #region class Composite : Graphics2D
    partial class Graphics2D
    {
        /// <summary>
        /// Forwards each drawing call to the wrapped instance and replaces a null style with this
        /// wrapper's DrawingDefaultStyle. By default that is the base's own effective style, and
        /// subclasses override DefaultStyle to supply another. Graphics is sealed to the base's, so
        /// measuring also uses the base's surface.
        /// </summary>
        public abstract class Composite : Graphics2D, IComposite<Graphics2D>
        {
            private readonly Graphics2D _base;
            protected Composite(Graphics2D @base)
            {
                Checker.ArgumentNotNull(@base, 1);
                _base = @base;
            }
            public Graphics2D CompositeBase { get { return _base; } }
            public override FigureStyle DefaultStyle { get { return CompositeBase.DrawingDefaultStyle; } }
            protected sealed override Graphics Graphics { get { return CompositeBase.Graphics; } }


            public override void Draw(IEnumerable<PointF> drawingPoints, FigureStyle style = null, int offset = -1, int segments = -1)
            { CompositeBase.Draw(drawingPoints, style ?? this.DrawingDefaultStyle, offset, segments); }
            public override void DrawImage(Image image, float x, float y, AreaStyle area = null)
            { CompositeBase.DrawImage(image, x, y, area ?? this.DrawingDefaultStyle.Area); }
            public override void DrawPlot(float x, float y, FigureStyle style = null)
            { CompositeBase.DrawPlot(x, y, style ?? this.DrawingDefaultStyle); }
            public override void DrawRectangleArea(float x, float y, FigureStyle style = null)
            { CompositeBase.DrawRectangleArea(x, y, style ?? this.DrawingDefaultStyle); }
            public override void DrawString(string s, float x, float y, TextStyle style = null)
            { CompositeBase.DrawString(s, x, y, style ?? this.DrawingDefaultStyle.Text); }
            public override RectangleF DrowStringRange(string s, float x, float y, TextStyle style = null)
            { return CompositeBase.DrowStringRange(s, x, y, style ?? this.DrawingDefaultStyle.Text); }
        }
    }
    #endregion

    #region class OriginalStyle : Composite
    partial class Graphics2D
    {
        /// <summary>
        /// Supplies its own FigureStyle as the default for forwarded calls; Compose overwrites that
        /// style in place with the caller's style.
        /// </summary>
        public sealed class OriginalStyle : Composite
        {
            FigureStyle _style;
            public OriginalStyle(Graphics2D @base) : base(@base)
            { _style = new FigureStyle(); }
            public sealed override FigureStyle DefaultStyle { get { return _style; } }
        }
    }
    #endregion

    #region class LineConnector : Composite
    partial class Graphics2D
    {
        /// <summary>
        /// Joins consecutive open polylines that share an end point and an equal pen into one
        /// pending run. A run is sent to the base only when a call that cannot join arrives or
        /// Draw() is called, so the last run waits until Draw() is called.
        /// </summary>
        public sealed class LineConnector : Composite
        {
            FigureStyle _last_style;
            readonly List<PointF> _list = new List<PointF>();
            public LineConnector(Graphics2D @base) : base(@base)
            { }

            public sealed override void Draw(IEnumerable<PointF> drawingPoints, FigureStyle style = null, int offset = -1, int segments = -1)
            {
                // Fill modes, closed modes and a positive offset go straight to the base. A
                // pending run is not sent first, so it reaches the base after these shapes.
                style = style ?? this.DrawingDefaultStyle ?? DrawingMaterials.DefaultStyle;
                if (style.Mode?.IsFillMode() == true ||
                    style.Mode?.IsClosed() == true ||
                    offset > 0)
                {
                    CompositeBase.Draw(drawingPoints, style, offset, segments);
                    return;
                }
                PointF[] points = drawingPoints.ToArrayCast();
                // A single point, or a segments count from 0 up to one below the point count, is
                // also passed through unchanged.
                if (points.Length <= 1 || (0 <= segments && segments < points.Length))
                { this.CompositeBase.Draw(points, style, offset, segments); }
                else
                {
                    // Example: a pending (0,0),(1,1) followed by (1,1),(2,0) with an equal pen
                    // becomes (0,0),(1,1),(2,0) in one call. A different start point or pen sends
                    // the pending run first and starts a new one with a clone of the style. Points
                    // must match exactly under ==, and the join needs at least two pending points.
                    if (_list.Count > 1 && _list[_list.Count - 1] == points[0] &&
                        _last_style != null &&
                        _last_style.Pen.Equals(style.Pen))
                    { _list.AddRange(points.Skip(1)); }
                    else
                    {
                        this.Draw();
                        _last_style = style.Clone();
                        _list.AddRange(points);
                    }
                }
            }

            /// <summary>
            /// Sends the pending run with its saved style and then clears both; with fewer than two
            /// pending points it does nothing.
            /// </summary>
            public void Draw()
            {
                if (_list.Count <= 1)
                { return; }
                CompositeBase.Draw(_list, _last_style);
                _last_style = null;
                _list.Clear();
            }
        }
    }
    #endregion

    #region others
    partial class Graphics2D
    {
        /// <summary>
        /// Builds the wrapper stack from this instance's innermost base, discarding any wrappers
        /// already on it. Extra Graphics make a MultiGraphics that includes that base, and an
        /// original style adds an OriginalStyle layer overwritten with it. lineConnector puts a
        /// LineConnector outermost, so buffered runs pass through the style layer; call its Draw()
        /// to send the last run.
        /// </summary>
        public Graphics2D Compose(bool lineConnector = false,
        	FigureStyle originalStyle = null,
        	IEnumerable<Graphics> multi = null)
        {
            Graphics2D ret = this.GetBase();
            if (multi != null)
            { ret = new MultiGraphics(multi.Select(FromGraphics).ConcatInFirst(new Graphics2D[] { ret })); }
            if (originalStyle != null)
            {
                ret = new OriginalStyle(ret);
                ret.DrawingDefaultStyle.OverwritedBy(originalStyle);
            }
            if (lineConnector)
            { ret = new LineConnector(ret); }
            return ret;
        }

        /// <summary>
        /// Follows CompositeBase links while the current object implements
        /// IComposite&lt;Graphics2D&gt; and returns the last link, or this instance when it is not
        /// a wrapper. MultiGraphics implements IComposite only for its collections, so the walk
        /// stops there.
        /// </summary>
        public Graphics2D GetBase()
        {
            Graphics2D fin = this.ReturnAs<Graphics2D>();
            for (IComposite<Graphics2D> i = this as IComposite<Graphics2D>; i != null;
                i = i.CompositeBase as IComposite<Graphics2D>)
            { fin = i.CompositeBase ?? (i as Graphics2D); }
            return fin;
        }

        /// <summary>
        /// Runs the action once: on this instance if it is a T, otherwise on the first T along the
        /// CompositeBase chain. If no T is found, the action is not called.
        /// </summary>
        public void InvokeWithBase<T>(Action<T> action) where T : Graphics2D
        {
            Checker.ArgumentNotNull(action, 1);
            T ret = this as T;
            if (ret != null)
            { action(ret); return; }
            for (IComposite<Graphics2D> i = this as IComposite<Graphics2D>; i != null; 
                i = i.CompositeBase as IComposite<Graphics2D>)
            {
                ret = i.CompositeBase as T;
                if (ret != null)
                { action(ret); return; }
            }
        }
    }
    #endregion
}
