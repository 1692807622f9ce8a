/*
 * Keeps points, text and line segments placed in 3D space and renders them onto a Graphics2D
 * through the projection held by Graphics3DParameters. On each Draw, every item recomputes its
 * projected point, depth and scale from the current parameters. The line list then cuts lines
 * where they cross other lines in X-Y, all pieces are sorted by depth, and only those whose
 * projected ends lie inside the canvas are drawn. Items write scaled sizes into their style
 * objects just before drawing, and cutting shortens the stored Line objects in place, so projected
 * state is only valid until the next UpdateCoordinate. ImageView wraps drawing in a viewer whose
 * mouse drags rotate, move or zoom the view, and CreateRotatingAnimation renders a rotating copy
 * frame by frame into an animated GIF.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Windows.Forms;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Interfaces;
using System.Windows.Forms;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Drawing
{
    /// <summary>stores graphical elements on 3dimensional compus.<para>(3次元空間上に描画するためのグラフィックス要素の記憶。描画は別途、 Draw メソッドなどを使用する)</para></summary>
    public class Graphics3D : PelsaVan.ComponentModel.PelsaVanCore.NonElement, ICloneable<Graphics3D>
    {
        #region "class members"

        /// <summary>
        /// Serves both as the label of the viewer's animation button and as the title passed to the
        /// progress observer.
        /// </summary>
        private const string __ra_text = "Create Rotating Animation";

        /// <summary><see cref="Parameters"/> を生成し、このインスタンスの描画方法に設定します。<para></para></summary>
        /// <param name="parameters">描画方法。<see langword="null"/> を指定した場合、各パラメータは既定値として <see cref="Graphics3DParameters"/> が評価した値になります。</param>
        public Graphics3D(Graphics3DParameters parameters = null)
        {
            // A null argument gets a fresh parameters object, so _params is never null afterwards.
            _params = parameters ?? new Graphics3DParameters();
        }

        /// <summary>
        /// Builds the copy used by Clone: independent parameters and item lists, with the same
        /// AdditionalDraw handlers.
        /// </summary>
        private Graphics3D(Graphics3D copy)
        {
            // A separate parameters object is filled with copied values, so changing the clone's
            // view (as CreateRotatingAnimation does) leaves this instance's view unchanged.
            _params = new Graphics3DParameters();
            _params.SetValues(copy._params);
            foreach (Item item in copy._items)
            {
                // Each item is cloned, but the clones receive the same style objects as the
                // originals, because the Clone methods pass their own style reference on.
                _items.Add(item.Clone());
            }
            foreach (Line line in copy._lines)
            {
                // Line.Clone is declared to return Item, so it is cast back to Line for the line
                // list.
                _lines.Add(line.Clone() as Line);
            }
            // The clone keeps the extra drawing handlers, so animation frames drawn from a clone
            // include the same additional output.
            AdditionalDraw += copy.AdditionalDraw;
        }

        /// <summary>copy constructor</summary>
        public Graphics3D Clone() => new Graphics3D(this);

        #endregion

        #region "サイズ"

        /// <summary>描画方法などを格納した <see cref="Graphics3DParameters"/> を取得します。<para></para></summary>
        public Graphics3DParameters Parameters { get { return _params; } }
        /// <summary>
        /// The reference is fixed for the object's lifetime; only the values inside it change when
        /// the view is edited.
        /// </summary>
        private readonly Graphics3DParameters _params;
        
        #endregion

        #region "保存要素の変更"

        /// <summary>取得される <see cref="Plots"/> に 3D空間上の点群情報を格納します。<para></para></summary>
        /// <param name="location">プロットの点</param>
        /// <param name="style">プロットのスタイル。 null を指定した場合、 <see cref="Parameters"/> の既定値が適用されます。</param>
        public void AddPlotData(SpatialVector location, FigureStyle style = null)
        {
            // A null style is replaced inside the Plot constructor; a NaN location makes that
            // constructor reject the point.
            _items.Add(new Plot(location, style));
        }

        /// <summary>描画する文字列情報を格納します。<para></para></summary>
        /// <param name="s">描画する文字列</param>
        /// <param name="location">文字列の左下座標点</param>
        /// <param name="style">文字列のスタイル。 null を指定した場合、 <see cref="Parameters"/> の既定値が適用されます。</param>
        public void AddTextData(string s, SpatialVector location, TextStyle style = null)
        {
            // Returning early also keeps the Text constructor from rejecting the empty or
            // whitespace string.
            if (string.IsNullOrWhiteSpace(s)) { return; }  // 空文字は描画コストのみかかって効果なし

            _items.Add(new Text(s, location, style));
        }

        /// <summary>描画する線情報を格納します。<para></para></summary>
        /// <param name="start">線の始点</param>
        /// <param name="end">線の終点</param>
        /// <param name="style">線のスタイル。 null を指定した場合、 <see cref="Parameters"/> の既定値が適用されます。</param>
        public void AddLineData(SpatialVector start, SpatialVector end, PenStyle style = null)
        {
            _lines.Add(new Line(start, end, style));
        }

        /// <summary>取得される <see cref="Plots"/> に描画項目を格納します。<para></para></summary>
        public void AddItemData(IEnumerable<Item> items)
        {
            // A null sequence is ignored rather than rejected.
            if (items == null) { return; }

            // Lines are routed to _lines so they take part in depth cutting, which means _items
            // never holds a Line; the input sequence is enumerated twice.
            _items.AddRange(items.Where(item => !(item is Line)));
            AddLineData(items.OfType<Line>());
        }

        /// <summary>描画する線情報を格納します。<para></para></summary>
        public void AddLineData(IEnumerable<Line> lines)
        {
            if (lines == null) { return; }

            // No null check is made on individual elements of the sequence.
            _lines.AddRange(lines);
        }
        
        /// <summary>
        /// Plot and Text items in the order they were added.
        /// </summary>
        private readonly List<Item> _items = new List<Item>();
        /// <summary>
        /// Scratch list rebuilt on every DrawCore pass; it holds item references and line pieces in
        /// the order they are drawn.
        /// </summary>
        private readonly List<Item> _draw_items = new List<Item>();
        /// <summary>
        /// Lines are kept apart from other items because they are cut and re-sorted by depth before
        /// drawing.
        /// </summary>
        private readonly Line.LineList _lines = new Line.LineList();

        #endregion

        #region "取得"

        #region "取得プロパティ"

        /// <summary>保存している <see cref="Item"/> からプロットされた点のリストを取得します。<para>(蓄積したメソッド呼び出し順に順序づけられて返されます。)</para></summary>
        public IEnumerable<Item> Plots { get { return _items.ToEnumerable(); } }

        /// <summary>保存している <see cref="Line"/> の列挙を取得します。<para></para></summary>
        public IEnumerable<Line> Lines { get { return _lines.ToEnumerable(); } }

        #endregion

        #endregion

        #region "描画"

        /// <summary>描画の最後に追加で描画を行う処理を登録します。戻り値は描画した領域の大きさです。<para></para></summary>
        public event Func<Graphics2D, PointF, SizeF> AdditionalDraw;

        /// <summary>保存している要素を <paramref name="g"/> に描画し、描画した領域の大きさを返します。<para></para></summary>
        /// <param name="g">描画対象の <see cref="Graphics2D"/> オブジェクト</param>
        /// <param name="drawFrame">描画領域の枠線を描画するかどうか。</param>
        /// <param name="fastDraw">要素を間引き、線の分割を行わずに高速に描画するかどうか。</param>
        public SizeF Draw(Graphics2D g, bool drawFrame = true, bool fastDraw = false)
        {
            // The maximum canvas point serves as the far frame corner and, without handlers, as
            // the returned size.
            PointF max = _params.MaxPoint();
            if (g != null)
            {
                if (drawFrame)
                {
                    // The frame is four edges of the rectangle from the origin to max, drawn with
                    // a null style.
                    g.DrawLine(0, 0, max.X, 0, null);
                    g.DrawLine(0, 0, 0, max.Y, null);
                    g.DrawLine(max.X, max.Y, max.X, 0, null);
                    g.DrawLine(max.X, max.Y, 0, max.Y, null);
                }
                // A null Graphics2D skips all drawing, but the size is still computed and returned
                // below.
                DrawCore(g, fastDraw);
                // A second DrawCore pass is handed to the parameters object; whether and how it
                // runs is decided there.
                _params.InvokeStereoViewMode(() => DrawCore(g, fastDraw));
            }
            if (AdditionalDraw != null)
            {
                // With several handlers, calling the multicast delegate returns only the last
                // handler's size; g may be null here because this call sits outside the null
                // check.
                return AdditionalDraw(g, max);
            }
            // Without handlers, the returned size is simply the extent of the maximum canvas
            // point.
            return DrawingExtensions.Size(max);
        }

        /// <summary>
        /// Projects all items, collects them with the cut line pieces, orders them by depth and
        /// draws the ones inside the canvas.
        /// </summary>
        private void DrawCore(Graphics2D g, bool fast)
        {
            // Only _items needs updating here, because DividedLines updates the lines' coordinates
            // itself.
            foreach (Item item in _items)
            {
                item.UpdateCoordinate(Parameters);
            }
            _draw_items.Clear();
            // In fast mode, Skipping receives Count / 32: 320 items give 10, while fewer than 32
            // items give 0, the same as normal mode.
            _draw_items.AddRange(_items.Skipping(fast ? _items.Count / 32 : 0));
            // AddRange enumerates the lazy result of DividedLines, and that enumeration is when
            // the line pieces are produced and the stored lines are shortened.
            _draw_items.AddRange(_lines.DividedLines(Parameters, fast));
            // Ascending ZLevel means items with larger Z are drawn later and cover earlier ones;
            // List.Sort is not stable, so items with equal ZLevel may be drawn in either order.
            _draw_items.Sort((a, b) => a.ZLevel.CompareTo(b.ZLevel));

            // Read once per pass, so every item is tested against the same area.
            RectangleF area = Parameters.CampusArea;
            foreach (Item item in _draw_items)
            {
                // Both projected ends must lie inside the area, so a line with one end outside is
                // skipped whole rather than clipped; for Plot and Text both ends are the same
                // point.
                if (area.IsInner(item.LocationOnCompus) && area.IsInner(item.LocationOnCompus2))
                {
                    item.Draw(g);
                }
            }
        }

        #endregion

        #region "ToString"

        /// <summary>( 型名 ) : ハッシュコード の形式で ToString されます。(デバッグの利便性のみを目的とした機能です。)</summary>
        public sealed override string ToString() => ToTypeString();

        #endregion

        #region "描画に関するデータの構造体"

        #region "Item図形、および継承する各図形"

        /// <summary>Draw メソッドで描画する各図形や関連情報を表す変換可能な抽象的要素を表します。<para></para></summary>
        public abstract class Item : PelsaVan.ComponentModel.PelsaVanCore.ElementValue<Item>, ICloneable<Item>
        {
            #region "数値情報"
            /// <summary>
            /// One counter is shared by every Item subtype and is incremented for each new
            /// instance.
            /// </summary>
            private static int _indexing;
            /// <summary>
            /// Each instance, clones included, takes the next number when constructed; it serves as
            /// the hash code and as a tie-break when LineList sorts cut entries.
            /// </summary>
            internal readonly int _index = _indexing++;

            /// <summary>
            /// The internal constructor limits subclasses to this assembly, such as Text, Plot and
            /// Line below.
            /// </summary>
            internal Item() { }

            /// <summary><see cref="UpdateCoordinate(Graphics3DParameters)"/>を使用して更新した最後の、描画する際の始点座標を取得します。<para></para></summary>
            public abstract PointF LocationOnCompus { get; }

            /// <summary><see cref="UpdateCoordinate(Graphics3DParameters)"/>を使用して更新した最後の、描画する際の終点座標を取得します。<para></para></summary>
            public abstract PointF LocationOnCompus2 { get; }

            /// <summary><see cref="UpdateCoordinate(Graphics3DParameters)"/>を使用して更新した最後の、Z座標の値を取得します。<para></para></summary>
            public abstract double ZLevel { get; }

            #endregion

            #region "データ変更"

            /// <summary>1つの <see cref="Item"/> オブジェクトから <see cref="LocationOnCompus"/> ・ <see cref="ZLevel"/> で取得できる値を一致させ、その他の値も座標をもとに算出し、更新します。<para></para></summary>
            public abstract void UpdateCoordinate(Graphics3DParameters parameters);

            /// <summary>この要素の描画する該当の Graphics2D オブジェクトから描画を行います。<para></para></summary>
            /// <param name="g">描画対象の <see cref="Graphics2D"/> オブジェクト</param>
            public abstract void Draw(Graphics2D g);

            #endregion

            #region "IEquatable"
            /// <summary>ジェネリックなコンテナでこの型の既存のインスタンスを重複させないため、 IEquatable を定義して制限します。</summary>
            public sealed override bool Equals(Item other) => ReferenceEquals(this, other);

            /// <summary>ジェネリックなコンテナでこの型の既存のインスタンスを重複させないため、 IEquatable を定義して制限します。</summary>
            public sealed override int GetHashCode() => _index.GetHashCode();

            #endregion

            #region "copy(ICloneable<Item>)"

            /// <summary>各要素の値が同じ、あるいはイミュータブルなものは新しいインスタンスに set し直す形で、仮想的な複製を行います。<para>(ただしすべての数値設定のパターンが反映されているとは限りません)</para></summary>
            public abstract Item Clone();
            
            #endregion

            #region "ToString"

            /// <summary>( 型名 ) :  ( 万一文字列にキャストされた場合、文字列で返されうる値。通常の要素では同じ値であることが多い。 ハッシュコード の形式で ToString されます。(デバッグの利便性のみを目的とした機能で、内実は変化する可能性があります。) )</summary>
            public sealed override string ToString() => ToTypeString();
            
            #endregion
        }

        /// <summary>3次元空間状のグラフィックスを取扱う、文字列を描画する図形属性に関する型です。<para></para></summary>
        public sealed class Text : Item
        {
            #region "数値情報"

            /// <summary>
            /// Projected canvas point written by UpdateCoordinate.
            /// </summary>
            private PointF _point = PointF.Empty;
            /// <summary>
            /// Scaled font size from the last UpdateCoordinate, written into the style by Draw.
            /// </summary>
            private float _size;
            /// <summary>
            /// Projected axis position; its Z is used as the drawing depth.
            /// </summary>
            private SpatialVector _location_on_axis = SpatialVector.Zero;

            /// <summary>描画する文字列を表します。<para></para></summary>
            private readonly string _data;

            /// <summary>描画対象の位置を表します。<para></para></summary>
            public SpatialVector Location { get { return _location; } }
            private readonly SpatialVector _location;

            /// <summary>描画するスタイルを表します。<para></para></summary>
            public TextStyle Style { get { return _style; } }
            private readonly TextStyle _style;

            /// <summary>既定値の大きさを表します。<para></para></summary>
            public float DefaultSize { get { return _default_size; } }
            private readonly float _default_size;

            public override PointF LocationOnCompus { get { return _point; } }

            /// <summary>
            /// Start and end are the same point, so the canvas check in DrawCore tests just this
            /// point.
            /// </summary>
            public override PointF LocationOnCompus2 => _point;

            /// <summary>
            /// Depth is taken from the last UpdateCoordinate, not from the stored location.
            /// </summary>
            public override double ZLevel => _location_on_axis.Z;

            #endregion

            #region "初期化"

            /// <summary><paramref name="s"/> を値に、 <paramref name="location"/> を位置に、 <paramref name="style"/> をスタイルに持つ <see cref="Text"/> を初期化します。<para></para></summary>
            /// <param name="s">描画する文字列</param>
            /// <param name="location">描画位置</param>
            /// <param name="style">スタイル。既定値は null です。</param>
            public Text(string s, SpatialVector location, TextStyle style = null)
            {
                // Empty or whitespace strings and NaN locations are rejected through Checker.
                Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(s), 1);
                Checker.ArgumentTrue(!location.IsNaN, 1);

                _data = s;
                _location = location;
                // Without a given style, each Text gets its own new style object.
                _style = style ?? new TextStyle();

                // The style's size is captured once as the default; NaN falls back to 10.
                _default_size = _style.Size;
                if (float.IsNaN(_default_size))
                { _default_size = 10; }
            }

            /// <summary>copy constructor</summary>
            public override Item Clone()
            {
                // Draw overwrites the shared style's size with a scaled value; restoring the
                // default first lets the new Text read the default. For example, a default of 10
                // drawn at factor 1.5 leaves 15 in the style, which would otherwise become the
                // clone's default.
                _style.Size = _default_size;
                return new Text(_data, _location, _style);
            }
            #endregion

            #region "データ変更"

            /// <summary>この文字列オブジェクトのデータから、引数の <paramref name="parameters"/> に反映された座標の値を <see cref="LocationOnCompus"/> で取得する値に反映します。<para></para></summary>
            public override void UpdateCoordinate(Graphics3DParameters parameters)
            {
                Checker.ArgumentNotNull(parameters, 1);
                // DrawingPoint returns the axis position, the canvas point and a scale factor
                // taken from the parameters.
                parameters.DrawingPoint(_location, out _location_on_axis, out _point, out _size);
                // The factor scales the default size, e.g. factor 0.8 with default 10 gives 8.
                _size *= _default_size;
            }

            #endregion

            #region "処理"

            /// <summary>この要素の描画する該当の Graphics2D オブジェクトから描画を行います。<para>(<see cref="DrawingExtensions.DrawString(Graphics2D, string, float, float, TextStyle)"/>を呼び出しているだけです。)</para></summary>
            /// <param name="g">描画対象の <see cref="Graphics2D"/> オブジェクト</param>
            public override void Draw(Graphics2D g)
            {
                Checker.ArgumentNotNull(g, 1);
                // The style is changed just before drawing, so Texts sharing one style each set
                // their own size in turn.
                _style.Size = _size;
                g.DrawString(_data, _point.X, _point.Y, _style);
            }

            #endregion
        }

        /// <summary>3次元空間上のグラフィックスを取扱う、点を表す図形属性に関する型です。<para></para></summary>
        public sealed class Plot : Item
        {
            #region "数値情報"

            /// <summary>
            /// Scaled marker size from the last UpdateCoordinate.
            /// </summary>
            private SizeF _size = SizeF.Empty;
            private PointF _point = PointF.Empty;
            private SpatialVector _location_on_axis = SpatialVector.Zero;

            /// <summary>描画対象の位置を表します。<para></para></summary>
            public SpatialVector Location { get { return _location; } }
            private readonly SpatialVector _location;

            /// <summary>描画するスタイルを表します。<para></para></summary>
            public FigureStyle Style { get { return _style; } }
            private readonly FigureStyle _style;

            /// <summary>既定値の大きさを表します。<para></para></summary>
            public SizeF DefaultSize { get { return _default_size; } }
            private readonly SizeF _default_size;

            public override PointF LocationOnCompus { get { return _point; } }

            public override PointF LocationOnCompus2 => _point;

            public override double ZLevel => _location_on_axis.Z;

            #endregion

            #region "初期化"

            /// <summary><paramref name="location"/> を点に、 <paramref name="style"/> をスタイルに持つ <see cref="Plot"/> を初期化します。<para></para></summary>
            /// <param name="location">描画位置</param>
            /// <param name="style">スタイル。既定値は null です。</param>
            public Plot(SpatialVector location, FigureStyle style = null)
            {
                Checker.ArgumentTrue(!location.IsNaN, 1);

                _location = location;
                // Without a given style, each Plot gets its own new style object.
                _style = style ?? new FigureStyle();

                // The style area's size is the default marker size; a size that is not valid falls
                // back to 4 × 4.
                _default_size = _style.Area.Size;
                if (!_default_size.IsValid())
                { _default_size = new SizeF(4, 4); }
            }

            /// <summary>copy constructor</summary>
            public override Item Clone()
            {
                // The default is restored before copying for the same reason as in Text.Clone,
                // because Draw leaves a scaled size in the shared style.
                _style.Area.Size = _default_size;
                return new Plot(_location, _style);
            }
            #endregion

            #region "データ変更"

            /// <summary>この点オブジェクトのデータから、引数の <paramref name="parameters"/> に反映された座標の値を <see cref="LocationOnCompus"/> で取得する値に反映します。<para></para></summary>
            public override void UpdateCoordinate(Graphics3DParameters parameters)
            {
                Checker.ArgumentNotNull(parameters, 1);
                float wid;
                // wid is the scale factor at this point's projected position.
                parameters.DrawingPoint(_location, out _location_on_axis, out _point, out wid);
                // Both dimensions are scaled by the same factor, e.g. default 4 × 4 at factor 0.5
                // gives 2 × 2.
                _size = _default_size.Mul(wid);
            }

            #endregion

            #region "処理"

            /// <summary>この要素の描画する該当の Graphics2D オブジェクトから描画を行います。<para>( <see cref="DrawingExtensions.DrawPlot(Graphics2D, float, float, FigureStyle)"/> を使用して描画を行います。(点で図形を作る利便性のための実装)</para></summary>
            /// <param name="g">描画対象の <see cref="Graphics2D"/> オブジェクト</param>
            public override void Draw(Graphics2D g)
            {
                Checker.ArgumentNotNull(g, 1);
                // The shared style's area size is set just before drawing.
                _style.Area.Size = _size;
                g.DrawPlot(_point.X, _point.Y, _style);
            }

            #endregion
        }

        /// <summary>3次元空間上のグラフィックスを取扱う、線を表す図形属性に関する型です。<para></para></summary>
        public sealed class Line : Item
        {
            #region "数値情報"

            /// <summary>
            /// Scale factor at the start point's projection, later possibly changed to the value at
            /// a cut point.
            /// </summary>
            private float _width_start = 1;
            private float _width_end = 1;
            private PointF _point_start = PointF.Empty;
            private PointF _point_end = PointF.Empty;
            /// <summary>
            /// Mean Z of the two ends, recomputed for each piece after cutting.
            /// </summary>
            private double _z_level;
            /// <summary>
            /// True when the end point has the smaller projected Z; it tells DividedLinesCore
            /// whether the end-side or start-side point and width fields form the back.
            /// </summary>
            private bool _end_is_back = true;
            /// <summary>
            /// Axis position of the end with the larger Z, not necessarily the start.
            /// </summary>
            private SpatialVector _front_on_axis = SpatialVector.Zero;
            /// <summary>
            /// Axis position of the end with the smaller Z; cutting moves it toward the front.
            /// </summary>
            private SpatialVector _back_on_axis = SpatialVector.Zero;

            /// <summary>線の始点を表す座標を取得します。<para></para></summary>
            public SpatialVector Start { get { return _start; } }
            private readonly SpatialVector _start;

            /// <summary>線の終点を表す座標を取得します。<para></para></summary>
            public SpatialVector End { get { return _end; } }
            private readonly SpatialVector _end;

            /// <summary>描画するスタイルを表します。<para></para></summary>
            public PenStyle Style { get { return _style; } }
            private readonly PenStyle _style;

            /// <summary>線を表す線の幅の既定値を表します。<para></para></summary>
            public float DefaultWidth { get { return _default_width; } }
            private readonly float _default_width;

            public override PointF LocationOnCompus { get { return _point_start; } }

            public override PointF LocationOnCompus2 => _point_end;

            /// <summary>
            /// Depth from the last UpdateCoordinate or cut, not from the stored points.
            /// </summary>
            public override double ZLevel => _z_level;

            #endregion

            #region "初期化"

            /// <summary><paramref name="start"/> から <paramref name="end"/> へ、スタイル <paramref name="style"/> を引く線に持つ <see cref="Line"/> を初期化します。<para></para></summary>
            /// <param name="start">描画始点</param>
            /// <param name="end">描画終点</param>
            /// <param name="style">スタイル。既定値は null です。</param>
            public Line(SpatialVector start, SpatialVector end, PenStyle style = null)
            {
                Checker.ArgumentTrue(!start.IsNaN, 1);
                Checker.ArgumentTrue(!end.IsNaN, 1);

                _start = start;
                _end = end;
                _style = style ?? new PenStyle();

                // Style width captured once as the default; NaN falls back to 1.
                _default_width = _style.Width;
                if (float.IsNaN(_default_width))
                { _default_width = 1; }
            }

            /// <summary>copy constructor</summary>
            public override Item Clone()
            {
                // Restores the default width before copying, because Draw leaves a scaled width in
                // the shared style; the new Line receives the same style object.
                _style.Width = _default_width;
                return new Line(_start, _end, _style);
            }
            #endregion

            #region "データ変更"

            /// <summary>この線オブジェクトのデータから、引数の <paramref name="parameters"/> に反映された座標の値を <see cref="LocationOnCompus"/> で取得する値に反映します。<para></para></summary>
            public override void UpdateCoordinate(Graphics3DParameters parameters)
            {
                Checker.ArgumentNotNull(parameters, 1);
                // Both ends are projected, each with its own scale factor.
                parameters.DrawingPoint(_start, out _front_on_axis, out _point_start, out _width_start);
                parameters.DrawingPoint(_end, out _back_on_axis, out _point_end, out _width_end);
                // The line sorts at the midpoint depth of its two ends.
                _z_level = (_front_on_axis.Z + _back_on_axis.Z) / 2;
                // At equal Z this is false, so the swap below still runs, with no effect on the
                // values.
                _end_is_back = _back_on_axis.Z < _front_on_axis.Z;
                if (!_end_is_back)
                {
                    // After the swap, _front_on_axis always holds the larger Z; point and width
                    // fields stay tied to start and end, which is why _end_is_back is kept.
                    TypeInference.Swap(ref _front_on_axis, ref _back_on_axis);
                }
            }

            #endregion

            #region "処理"

            /// <summary>この要素の描画する該当の Graphics2D オブジェクトから描画を行います。<para>( <see cref="DrawingExtensions.DrawLine(Graphics2D, float, float, float, float, PenStyle)"/>を使用して描画を行います。)</para></summary>
            /// <param name="g">描画対象の <see cref="Graphics2D"/> オブジェクト</param>
            public override void Draw(Graphics2D g)
            {
                Checker.ArgumentNotNull(g, 1);
                // The width uses the mean of both end factors, e.g. default 2 with factors 1 and
                // 0.5 gives 1.5.
                _style.Width = _default_width * (_width_start + _width_end) / 2;
                g.DrawLine(_point_start.X, _point_start.Y, _point_end.X, _point_end.Y, _style);
            }

            #endregion

            /// <summary><see cref="Graphics3D.AddLineData(SpatialVector, SpatialVector, PenStyle)"/>を使用して値を登録されます。実行時値は遠い順に整列して取得します。 <see cref="DividedLines(Graphics3DParameters, bool)"/> という名称で線分を描画するために整合する線分のリストを取得する機能を持ちます。<para></para></summary>
            public sealed class LineList : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IEnumerable<Line>
            {
                #region "Add"
                /// <summary>
                /// One entry per line with a NaN key, plus one entry per cut holding the fraction
                /// along that line.
                /// </summary>
                private readonly List<KeyValuePair<double, Line>> _dividing_points = new List<KeyValuePair<double, Line>>();
                /// <summary>
                /// Lines still in the sweep, keyed by their front (larger) Z, used to drop lines
                /// the sweep has passed.
                /// </summary>
                private readonly SearchTreePool<double, Line> _sorted_by_front = new SearchTreePool<double, Line>();
                /// <summary>
                /// The same lines keyed by their smaller X, used to pick crossing candidates.
                /// </summary>
                private readonly SearchTreePool<double, Line> _sorted_by_min_x = new SearchTreePool<double, Line>();
                /// <summary>
                /// Every added line; DividedLines re-sorts it by back Z, so Lines does not keep
                /// insertion order.
                /// </summary>
                private readonly List<Line> _sorted_by_back = new List<Line>();


                /// <summary><see cref="DividedLines(Graphics3DParameters, bool)"/>を使用して取得できる内容に登録します。<para></para></summary>
                public void Add(Line line) => _sorted_by_back.Add(line);

                /// <summary><see cref="DividedLines(Graphics3DParameters, bool)"/>を使用して取得できる内容に登録します。<para></para></summary>
                public void AddRange(IEnumerable<Line> lines) => _sorted_by_back.AddRange(lines);
                #endregion

                /// <summary>視点関係から、それらの交差する線を分割して整合する線を取得します。<para></para></summary>
                /// <param name="parameters">視点情報</param>
                /// <param name="noDivide">分割を行わないようにする場合は true を指定します。(線が交差したときに一部の見た目が違ってくることがあります(変な見た目になることが多々あります。)=既定値は false 分割する)</param>
                public IEnumerable<Line> DividedLines(Graphics3DParameters parameters, bool noDivide = false)
                {
                    // Recomputing here also restores lines that a previous pass shortened in
                    // place.
                    foreach (Line line in _sorted_by_back)
                    {
                        line.UpdateCoordinate(parameters);
                    }
                    if (noDivide)
                    {
                        // Fast mode returns without sorting or cutting, thinned like the items;
                        // DrawCore sorts by depth afterwards anyway.
                        return _sorted_by_back.Skipping(_sorted_by_back.Count / 32);
                    }
                    // The sweep below needs lines in ascending back Z.
                    _sorted_by_back.Sort((a, b) => a._back_on_axis.Z.CompareTo(b._back_on_axis.Z));
                    _dividing_points.Clear();
                    _sorted_by_front.Clear();
                    _sorted_by_min_x.Clear();
                    // double.CompareTo orders NaN before every number, so after sorting each
                    // line's group starts with this entry, which DividedLinesCore reads as the
                    // line itself. A line that is never crossed still forms one group and is
                    // output whole.
                    _dividing_points.AddRange(_sorted_by_back.Select(line => TypeInference.KeyValuePair(double.NaN, line)));
                    foreach (Line line in _sorted_by_back)
                    {
                        // Lines spanning less than 0.00001 in depth are neither tested nor made
                        // active, so they are never cut and never cut others, but their seed entry
                        // still outputs them.
                        if (line._front_on_axis.Z - line._back_on_axis.Z < 0.00001) { continue; }
                        // Lines arrive in ascending back Z, so an active line whose front Z is
                        // below this line's back Z cannot overlap it in depth; entries are removed
                        // from both trees while the largest front Z stays below it.
                        while (_sorted_by_front.Count > 0 && _sorted_by_front.MaxKey < line._back_on_axis.Z)
                        {
                            _sorted_by_min_x.Remove(_sorted_by_front.RemoveLast().Value);
                        }
                        // X range of this line in axis coordinates, compared against active lines'
                        // smaller X.
                        double min_x = Math.Min(line._front_on_axis.X, line._back_on_axis.X);
                        double max_x = Math.Max(line._front_on_axis.X, line._back_on_axis.X);
                        // Only active lines whose smaller X is not above this line's larger X are
                        // tested, so lines whose X ranges cannot overlap are skipped.
                        bool v(KeyValuePair<double, Line> pair) => pair.Key <= max_x;
                        // Only X ranges and the X-Y crossing are tested; depth overlap comes from
                        // the active set.
                        foreach (var line2 in _sorted_by_min_x.KeyValuePairs().Where(v).SelectValue())
                        {
                            var l1_1 = line._back_on_axis;
                            var l1_2 = line._front_on_axis;
                            var l2_1 = line2._back_on_axis;
                            var l2_2 = line2._front_on_axis;

                            // Each row holds one line's X-Y equation (y1 − y2)·x + (x2 − x1)·y =
                            // x2·y1 − y2·x1, with the back end as point 1 and the front end as
                            // point 2; the third row fixes z = 0.
                            var eq = new SpatialMatrix
                                (
                                    l1_1.Y - l1_2.Y, l1_2.X - l1_1.X, 0,
                                    l2_1.Y - l2_2.Y, l2_2.X - l2_1.X, 0,
                                    0, 0, 1
                                );
                            // Right-hand side of the two line equations, with 0 for the fixed z
                            // row.
                            var ve = new SpatialVector
                                (
                                    l1_2.X * l1_1.Y - l1_2.Y * l1_1.X,
                                    l2_2.X * l2_1.Y - l2_2.Y * l2_1.X,
                                    0
                                );
                            // e is the X-Y point where the two infinite lines meet.
                            var e = (eq ^ -1) & ve;
                            // A crossing counts only when e.X lies strictly inside both X ranges,
                            // where each product of differences is negative beyond the tolerance;
                            // a line whose ends share an X gives a product of 0 and is never cut,
                            // so the divisions below never divide by zero.
                            if (!double.IsNaN(l1_1.X) && (l1_1.X - e.X) * (l1_2.X - e.X) < -0.00001
                                && (l2_1.X - e.X) * (l2_2.X - e.X) < -0.00001)
                            {
                                // Fractions are measured from the back end: back X 0, front X 4
                                // and e.X 1 give 0.25.
                                var p1 = (e.X - l1_1.X) / (l1_2.X - l1_1.X);
                                var p2 = (e.X - l2_1.X) / (l2_2.X - l2_1.X);
                                // Both lines get a cut at their own fraction, so each is split at
                                // the same crossing.
                                _dividing_points.Add(TypeInference.KeyValuePair(p1, line));
                                _dividing_points.Add(TypeInference.KeyValuePair(p2, line2));
                            }
                        }
                        // The current line becomes active only after being tested, so it is never
                        // tested against itself.
                        _sorted_by_front[line._front_on_axis.Z] = line;
                        _sorted_by_min_x[min_x] = line;
                    }

                    // The result is lazy; the cutting below runs only when the caller enumerates
                    // it.
                    return DividedLinesCore();
                }

                private IEnumerable<Line> DividedLinesCore()
                {
                    // Groups entries by line and orders each group's cut fractions.
                    _dividing_points.Sort((a, b) =>
                    {
                        int c = a.Value._back_on_axis.Z.CompareTo(b.Value._back_on_axis.Z);
                        // The index keeps two lines with equal back Z from interleaving their
                        // entries.
                        if (c == 0) { c = a.Value._index - b.Value._index; }
                        // Within one line, the NaN seed comes first and the fractions follow in
                        // ascending order.
                        if (c == 0) { c = a.Key.CompareTo(b.Key); }
                        return c;
                    });

                    // Each run of entries sharing a line becomes one group: the first entry
                    // supplies the line, and the remaining keys are its cut fractions.
                    var divided_lines =
                        from line in _dividing_points.GroupBySeriesOf(pair => pair.Value)
                        let line_ary = line.ToArray()
                        from divided_line in DividedLinesCore(line_ary[0].Value, line_ary.Skip(1).SelectKey())
                        select divided_line;
                    return divided_lines;
                }

                /// <summary>
                /// Cuts a line at ascending fractions measured from its back end and yields the
                /// pieces from back to front, the last being the original Line shortened to the
                /// final segment; fractions 0.25 and 0.5 yield [0, 0.25], [0.25, 0.5], then the
                /// line itself over [0.5, 1].
                /// </summary>
                private static IEnumerable<Line> DividedLinesCore(Line line, IEnumerable<double> dividePoints)
                {
                    using (var enumor = dividePoints.GetEnumerator())
                    {
                        // When the end is the back, the back-side values live in the end fields;
                        // the else branch mirrors this with the start fields.
                        if (line._end_is_back)
                        {
                            SpatialVector back_loc = line._back_on_axis;
                            float back_width = line._width_end;
                            PointF back_point = line._point_end;
                            // Captured before the loop, so every fraction stays relative to the
                            // original back end, not to the previous cut.
                            SpatialVector loc_grow = line._front_on_axis - back_loc;
                            float width_grow = line._width_start - back_width;
                            PointF front_point = line._point_start;
                            while (enumor.MoveNext())
                            {
                                double grow_level = enumor.Current;
                                // The piece shares the line's style; every projected field it
                                // needs is overwritten below.
                                var divided = new Line(line._start, line._end, line._style);
                                divided._back_on_axis = line._back_on_axis;
                                divided._width_end = line._width_end;
                                divided._point_end = line._point_end;
                                // The cut point becomes both the piece's front and the remaining
                                // line's new back, so the pieces join end to end.
                                line._back_on_axis = divided._front_on_axis = loc_grow * grow_level + back_loc;
                                // Width factor is interpolated linearly: back 1, front 2 and
                                // fraction 0.25 give 1.25.
                                line._width_end = divided._width_start = width_grow * (float)grow_level + back_width;
                                // The canvas point moves from the back point toward the front
                                // point by the same fraction.
                                line._point_end = divided._point_start = back_point.Toward(front_point, (float)grow_level);
                                // Each piece gets its own depth, so DrawCore's sort can place
                                // pieces of one line on different sides of the line it crosses.
                                divided._z_level = (divided._front_on_axis.Z + divided._back_on_axis.Z) / 2;
                                yield return divided;
                            }
                            // The remaining segment's depth is recomputed from the last cut to its
                            // front.
                            line._z_level = (line._front_on_axis.Z + line._back_on_axis.Z) / 2;
                        }
                        else
                        {
                            // Here the start is the back, so back-side values come from the start
                            // fields.
                            SpatialVector back_loc = line._back_on_axis;
                            float back_width = line._width_start;
                            PointF back_point = line._point_start;
                            SpatialVector loc_grow = line._front_on_axis - back_loc;
                            float width_grow = line._width_end - back_width;
                            PointF front_point = line._point_end;
                            while (enumor.MoveNext())
                            {
                                double grow_level = enumor.Current;
                                // Start and end are passed swapped, but drawing only uses the
                                // projected fields set below.
                                var divided = new Line(line._end, line._start, line._style);
                                divided._back_on_axis = line._back_on_axis;
                                divided._width_start = line._width_start;
                                divided._point_start = line._point_start;
                                // As in the other branch, the cut point joins the piece to the
                                // remaining line.
                                line._back_on_axis = divided._front_on_axis = loc_grow * grow_level + back_loc;
                                line._width_start = divided._width_end = width_grow * (float)grow_level + back_width;
                                line._point_start = divided._point_end = back_point.Toward(front_point, (float)grow_level);
                                divided._z_level = (divided._front_on_axis.Z + divided._back_on_axis.Z) / 2;
                                yield return divided;
                            }
                            // Depth of the remaining segment after the last cut.
                            line._z_level = (line._front_on_axis.Z + line._back_on_axis.Z) / 2;
                        }
                        // The original object is yielded last and keeps its shortened state until
                        // the next UpdateCoordinate.
                        yield return line;
                    }
                }

                #region "ToString"

                /// <summary>( 型名 ) : ハッシュコード の形式で ToString されます。(デバッグの利便性のみを目的とした機能で、内実は変化する可能性があります。)</summary>
                public sealed override string ToString() => ToTypeString();
                #endregion

                #region "IEnumerable"

                /// <summary>格納されている <see cref="Line"/> の数を取得します。<para></para></summary>
                public int Count { get { return _sorted_by_back.Count; } }

                /// <summary>
                /// Enumeration follows _sorted_by_back, whose order changes after each dividing
                /// pass.
                /// </summary>
                public IEnumerator<Line> GetEnumerator() => _sorted_by_back.GetEnumerator();
                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

                #endregion

            }
        }

        #endregion

        #endregion

        #region "画像として生成"

        /// <summary>図形を表示するフォームインスタンスを取得します。操作により、パラメータを調整できます。<para></para></summary>
        /// <param name="text">画像につく説明、コメントなどを表す文字列。</param>
        /// <param name="title">アクセス時につくタイトルを表す文字列。</param>
        /// <param name="animationSteps">回転アニメーションで使用するフレーム数</param>
        /// <param name="animationRoundTimeMilliSec">回転アニメーションの一回転する時間。単位はミリ秒。既定値は2秒で回転させる。</param>
        public ImageViewForm ImageView(string text = null, string title = null, int animationSteps = 36, int animationRoundTimeMilliSec = 2000)
        {
            // First image drawn at full detail with the frame.
            var img = new MetaImageBuilder();
            Draw(img.Graphics2D, true);

            // View state saved at mouse down; each drag computes its change from here, not from
            // the previous drag event.
            Point down_point = Point.Empty;
            SpatialMatrix down_state = Parameters.Axis;
            double down_state_v = Parameters.ViewpointDistance;
            SpatialVector down_state_c = Parameters.Center;
            double down_state_w = Parameters.Width;
            // Height-to-width ratio kept so zooming scales both dimensions together.
            double down_state_aspect = Parameters.Height / Parameters.Width;
            // The form edits this same Parameters object.
            var param_form = new Graphics3DParametersForm(Parameters, true);
            // Cleared while a drag redraw runs, so drag events arriving in the meantime are
            // ignored.
            bool ready_to_create = true;
            // Redraws into a new image and refreshes the form's controls, because drags change the
            // parameters directly.
            MetaImageBuilder update(bool fast)
            {
                var image = new MetaImageBuilder();
                Draw(image.Graphics2D, true, fast);
                param_form.SetToControls();
                return image;
            }
            var viewer = PelsaVan.Windows.Forms.WindowForms.ImageView(img, text, title, true, e =>
            {
                // A mouse-down saves the current view as the base for the drag that follows.
                if (e.Type == MouseEventType.Down)
                {
                    down_point = e.Location;
                    down_state = Parameters.Axis;
                    down_state_v = Parameters.ViewpointDistance;
                    down_state_c = Parameters.Center;
                    down_state_w = Parameters.Width;
                    // The ratio is only updated for a positive width; otherwise the previous ratio
                    // is kept.
                    if (Parameters.Width > 0) { down_state_aspect = Parameters.Height / Parameters.Width; }
                }
                try
                {
                    // Leaving the image redraws at full detail after fast drag redraws.
                    bool flag = e.Type == MouseEventType.Leave;
                    if (e.Type == MouseEventType.Drag && ready_to_create)
                    {
                        ready_to_create = false;
                        float wx, wy;
                        Point p;
                        p = e.Location;
                        // Both offsets are divided by CampusWidth, so X and Y use one scale; a
                        // drag across the full width gives 1.
                        wx = (p.X - down_point.X) / Parameters.CampusWidth;
                        wy = (e.Location.Y - down_point.Y) / Parameters.CampusWidth;
                        switch (param_form.VisualEditMode)
                        {
                            case Graphics3DParametersForm.VisualEditModeType.Axis:
                                // A full-width drag rotates by π; the rotation is applied to the
                                // axis saved at mouse down.
                                var ad = new SpatialAngle(0, -wx * Math.PI, -wy * Math.PI);
                                Parameters.Axis = down_state & ad.Rotation;
                                break;
                            case Graphics3DParametersForm.VisualEditModeType.Center:
                                // The screen offset, with Y negated, is mapped through the inverse
                                // of the mouse-down axis and subtracted from the saved center.
                                var sv = new SpatialVector(wx, -wy, 0) & (down_state ^ -1);
                                Parameters.Center = down_state_c - sv;
                                break;
                            case Graphics3DParametersForm.VisualEditModeType.ViewpointDistance:
                                // Dragging upward (negative wy) moves the viewpoint away, e.g. wy
                                // = −0.1 adds 10; the result is never below 0.
                                Parameters.ViewpointDistance = Math.Max(0, down_state_v - wy * 100);
                                // Width shrinks by wx from its mouse-down value, never below 0.
                                double wid = Math.Max(0, down_state_w - wx);
                                // Height follows the width at the ratio saved at mouse down.
                                Parameters.Height = wid * down_state_aspect;
                                Parameters.Width = wid;
                                break;
                        }
                        // Any handled drag forces a redraw.
                        flag = true;
                    }
                    if (flag)
                    {
                        // Drags redraw in fast mode; a leave redraws in full.
                        e.Form.SetImage(update(e.Type == MouseEventType.Drag));
                    }
                }
                finally { ready_to_create = true; }
            });

            // Changes made in the form redraw at full detail.
            param_form.ParameterChanged += () => { viewer.SetImage(update(false)); };
            // The form is shown owned by the viewer once the viewer appears.
            viewer.Shown += (a, __) => { param_form.Show(viewer); };
            viewer.TopMost = false;
            viewer.BackgroundImage = null;
            viewer.BackColor = Color.White;

            // The button runs animation creation through BeginHeavyComputing and shows the result
            // in its own viewer.
            viewer.AddButton(__ra_text, button =>
            {
                // The observer passed in as _ is forwarded to CreateRotatingAnimation; control
                // changes go through viewer.Invoke, which runs them on the viewer's UI thread.
                ProgressControls.BeginHeavyComputing(_ =>
                {
                    viewer.Invoke(new Action(() =>
                    {
                        button.Enabled = false;
                        button.Text = " computing now ... ";
                    }));
                    GifData.Animation anm = null;
                    try
                    {
                        try
                        {
                            // The frame count is limited to 1..100; any exception is passed to
                            // Inform and leaves anm null.
                            anm = CreateRotatingAnimation
                            (
                                animationSteps.Limit(1, 100),
                                animationRoundTimeMilliSec,
                                true, _
                            );
                        }
                        catch (Exception e)
                        { e.Inform(); }
                    }
                    finally
                    {
                        // The finally block restores the button even when creation failed.
                        viewer.Invoke(new Action(() =>
                        {
                            button.Enabled = true;
                            button.Text = __ra_text;
                        }));
                    }
                    // A viewer opens only when an animation was produced.
                    if (anm != null)
                    {
                        viewer.Invoke(new Action(() =>
                        {
                            WindowForms.ImageView(anm.ToImage()).Show();
                        }));
                    }
                }, viewer);
            });
            return viewer;
        }

        /// <summary>現在の <see cref="Graphics3D"/> オブジェクトの回転しつづける アニメーション GIF を生成します。通常は生成にかなり時間がかかります。<para></para></summary>
        /// <param name="step">回転アニメーションで使用するフレーム数</param>
        /// <param name="roundTimeMilliSec">回転アニメーションの一回転する時間。単位はミリ秒。既定値は2秒で回転させる。</param>
        /// <param name="fastMethod">画像同士を重ね合わせる高速な方法を使用するかどうか。(ガンマ補正の値(誤差)が若干、大きくなります。)</param>
        /// <param name="progress">生成したフレーム数を取得するためのフレーム。</param>
        public GifData.Animation CreateRotatingAnimation(int step = 36, int roundTimeMilliSec = 2000, bool fastMethod = true, ProgressObserver progress = null)
        {
            // At least two frames are required.
            Checker.ArgumentTrue(2 <= step, 1);
            progress = progress.ToValid();
            // Six progress units are split into three InnerProgress(2) parts: drawing frames,
            // merging colors and encoding the GIF.
            progress.Start(__ra_text, 6);
            var pc2 = progress.InnerProgress(2);
            pc2.Start("drawing frame", step);
            // Working on a clone leaves this instance's axis unchanged, so repeated calls start
            // from the same view.
            var g3d = Clone();
            SpatialAngle rot = new SpatialAngle(0, 1, 0);
            var axis = g3d.Parameters.Axis;
            // The size is read once, so every frame has the same dimensions.
            var size = g3d.Parameters.CampusFullSize;

            var imgs = Enumerable.Range(0, step)
                .Select(i =>
                {
                    pc2.Step = i;
                    // Frame i uses angle i·2π/step; 36 steps give π/18 per frame, and the last
                    // frame stops one step short of a full turn so the loop repeats without a
                    // doubled frame.
                    var ang = rot * ((double)i * 2 * Math.PI / step);
                    // Each rotation is applied to the starting axis, not to the previous frame's
                    // axis.
                    g3d.Parameters.Axis = axis & ang.Rotation;
                    BitmapBuilder32bpp img = new BitmapBuilder32bpp(size.Width, size.Height);
                    // Each frame is first filled with fully transparent white before drawing.
                    img.Filter(delegate (int x, int y, ref byte a, ref byte r, ref byte g, ref byte b)
                    { a = (byte)0; r = (byte)255; g = (byte)255; b = (byte)255; });
                    // Each frame is drawn with the canvas frame.
                    img.GraphicsEdit(gg => g3d.Draw(gg.ToGraphics2D(), true));
                    return img;
                })
                .ToArray();
            pc2.Complete();

            // Frame delay is in hundredths of a second: 2000 ms over 36 frames gives 2000 / 10 /
            // 36 = 5 by integer division, 1.8 s per turn; very short times are raised to 1.
            var anm = GifAnimationSource.Create(imgs, new ColorTableMergeArguments(32),
                progress.InnerProgress(2, "(merge colors)")).SetAll(
                    s => s.DelayTimeCentSec = (roundTimeMilliSec / 10 / step).LimitMin(1)).ToGifData(
                        fastMethod, progress.InnerProgress(2));

            // Marks the whole six-unit progress as done.
            progress.Complete();
            return anm;
        }

        #endregion


    }
}
