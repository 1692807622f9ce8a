/*
 * Holds the settings for drawing one figure: an optional draw mode, vertex count, vertex skip,
 * rotation phase, curve tension and pie angles, plus four owned sub-styles for pen, text, brush
 * and area. Each scalar has an undefined marker (null, -1 or NaN) that ResetFieldsCore sets and
 * the setters keep, so OverwritedByCore can copy only what another style defines and then pass the
 * work on to the sub-styles. The same fields go through serialization under fixed string keys,
 * through equality and hashing, and the sub-styles through disposal. SetIndex turns a compact
 * FigureIndexType and colour index into concrete settings, possibly adding extra styles for
 * outlines or fill patterns.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// 図形の描き方を決めるスタイルクラスです。
    /// </summary>
    [Serializable]
    public sealed class FigureStyle : DrawingStyle<FigureStyle>.Extended
    {
        /// <summary>
        /// These strings are the keys in SerializationInfo, shared by GetObjectDataCore and the
        /// deserializing constructor; renaming one stops previously stored data from being read
        /// back for that field.
        /// </summary>
        private const string __pen = "Pen";
        private const string __text = "Text";
        private const string __brush = "Brush";
        private const string __area = "Area";
        private const string __mode = "Mode";
        private const string __simplex = "PlotSimplexCount";
        private const string __rotation = "PlotSimplexRotation";
        private const string __phase = "PlotRotationPhase";
        private const string __tension = "LineTension";
        private const string __pie_start = "PieStartDegree";
        private const string __pie_sweep = "PieSweepDegree";

        // indexにおける単体#の数を設定するためのマスク
        private const FigureIndexType __simplex_mask = FigureIndexType.Heptagon;
        // indexにおける描画モード設定値を得るためのマスク
        private const FigureIndexType __mode_mask = FigureIndexType.Edged;

        /// <summary>
        /// The four sub-styles are owned by this instance: created in the constructors, reset with
        /// it, compared, hashed and disposed along with it.
        /// </summary>
        private readonly PenStyle _pen;
        private readonly TextStyle _text;
        private readonly BrushStyle _brush;
        private readonly AreaStyle _area;

        /// <summary>
        /// Undefined is null for the mode, -1 for the two counts and NaN for the floating values;
        /// the property setters fold invalid input into these same markers.
        /// </summary>
        private DrawMode? _mode;
        private int _simplex;
        private int _rotation;
        private double _phase;
        private float _tension;
        private float _pie_start;
        private float _pie_sweep;

        /// <summary>
        /// フィールドをクリアします。
        /// </summary>
        protected sealed override void ResetFieldsCore()
        {
            _mode = null;
            _simplex = -1;
            _rotation = -1;
            _phase = double.NaN;
            _tension = float.NaN;
            this._pie_start = float.NaN;
            this._pie_sweep = float.NaN;

            // Each sub-style is cleared as well, so after a reset the whole figure style, not just
            // its own scalars, reports nothing defined.
            _pen.ResetFields();
            _text.ResetFields();
            _brush.ResetFields();
            _area.ResetFields();
        }

        /// <summary>
        /// シリアライズすべき値を登録して返します。
        /// </summary>
        /// <param name="info">シリアライズすべき値の入れ物です。</param>
        protected sealed override void GetObjectDataCore(SerializationInfo info)
        {
            // Values are stored in their raw form, so undefined markers such as null, -1 and NaN
            // are saved and restored as they are.
            info.AddValue(__mode, _mode);
            info.AddValue(__simplex, _simplex);
            info.AddValue(__rotation, _rotation);
            info.AddValue(__phase, _phase);
            info.AddValue(__tension, _tension);
            info.AddValue(__pie_start, this._pie_start);
            info.AddValue(__pie_sweep, this._pie_sweep);

            info.AddValue(__pen, _pen);
            info.AddValue(__text, _text);
            info.AddValue(__brush, _brush);
            info.AddValue(__area, _area);
        }

        /// <summary>
        /// オブジェクトをデシリアライズします。
        /// </summary>
        /// <param name="info">シリアライズされた情報が入ったオブジェクトです。</param>
        /// <param name="context">ストリームにおける送信元あるいは送信先を表します。</param>
        private FigureStyle(SerializationInfo info, StreamingContext context)
            : base(info)
        {
            // Reads back under the same keys GetObjectDataCore writes; the readonly sub-style
            // fields can only be assigned here or in the other constructor.
            info.Get(__mode, out _mode);
            info.Get(__simplex, out _simplex);
            info.Get(__rotation, out _rotation);
            info.Get(__phase, out _phase);
            info.Get(__tension, out _tension);
            info.Get(__pie_start, out _pie_start);
            info.Get(__pie_sweep, out _pie_sweep);

            info.Get(__pen, out _pen);
            info.Get(__text, out _text);
            info.Get(__brush, out _brush);
            info.Get(__area, out _area);
            // A stream with a null or absent sub-style still yields a usable instance, because the
            // reset, overwrite, equality and dispose methods all dereference these four without a
            // null check.
            _pen = _pen ?? new PenStyle();
            _text = _text ?? new TextStyle();
            _brush = _brush ?? new BrushStyle();
            _area = _area ?? new AreaStyle();
        }

        /// <summary>
        /// 全てのフィールドが未定義状態でFigureStyleクラスの
        /// 新しいインスタンスを初期化します。
        /// </summary>
        public FigureStyle()
            : base(null)
        {
            // The sub-styles must exist before the reset below, since ResetFieldsCore calls
            // ResetFields on each of them.
            _pen = new PenStyle();
            _text = new TextStyle();
            _brush = new BrushStyle();
            _area = new AreaStyle();
            ResetFields();
        }

        /// <summary>
        /// オブジェクトが占有しているシステムリソースを解放します。
        /// </summary>
        protected sealed override void DisposeCore()
        {
            // Only the sub-styles hold anything to release; the scalar fields need no cleanup.
            _pen.Dispose();
            _text.Dispose();
            _brush.Dispose();
            _area.Dispose();
        }

        /// <summary>
        /// 他のオブジェクトの定義されているフィールドの内容で上書きします。
        /// </summary>
        /// <param name="wrapper">上書きする元となるインスタンスです。</param>
        protected sealed override void OverwritedByCore(FigureStyle wrapper)
        {
            // A value from wrapper wins only when it is defined; otherwise the current value
            // stays, so overwriting with a fully reset style changes nothing.
            Mode = wrapper.Mode ?? Mode;

            // The tests follow the setters: a count of 0 is a defined value, while a rotation must
            // be at least 1 to count as defined.
            PlotSimplexCount = wrapper.PlotSimplexCount >= 0
                ? wrapper.PlotSimplexCount : PlotSimplexCount;
            PlotSimplexRotation = wrapper.PlotSimplexRotation > 0
                ? wrapper.PlotSimplexRotation : PlotSimplexRotation;
            // Valid chooses between the wrapper's value and the current one for the floating
            // fields, in the same way the ?: tests do above.
            PlotRotationPhase = wrapper.PlotRotationPhase.Valid(PlotRotationPhase);

            LineTension = wrapper.LineTension.Valid(LineTension);

            PieStartDegree = wrapper.PieStartDegree.Valid(this.PieStartDegree);
            PieSweepDegree = wrapper.PieSweepDegree.Valid(this.PieSweepDegree);

            Pen.OverwritedBy(wrapper.Pen);
            Text.OverwritedBy(wrapper.Text);
            Brush.OverwritedBy(wrapper.Brush);
            Area.OverwritedBy(wrapper.Area);
        }

        /// <summary>
        /// このインスタンスが、同じ型の他のインスタンスと等しいかどうかを判断します。
        /// </summary>
        /// <param name="other">このインスタンスと比較する、他のインスタンスです。</param>
        /// <returns>
        /// 現在のオブジェクトと other パラメータが等しい場合は true。それ以外の場合は false。
        /// </returns>
        protected sealed override bool EqualsCore(FigureStyle other)
        {
            // Comparing the values with a default fallback alone would make null equal to
            // default(DrawMode); the HasValue check keeps an undefined mode distinct from a
            // defined default one.
            return (this.Mode ?? default(DrawMode)) == (other.Mode ?? default(DrawMode))
                && (this.Mode.HasValue == other.Mode.HasValue)
                && this.PlotSimplexCount == other.PlotSimplexCount
                && this.PlotSimplexRotation == other.PlotSimplexRotation
                && DrawingMaterials.Equals(this.PlotRotationPhase, other.PlotRotationPhase)
                && DrawingMaterials.Equals(this.LineTension, other.LineTension)
                && DrawingMaterials.Equals(this.PieStartDegree, other.PieStartDegree)
                && DrawingMaterials.Equals(this.PieSweepDegree, other.PieSweepDegree)
                && this.Pen.Equals(other.Pen)
                && this.Text.Equals(other.Text)
                && this.Brush.Equals(other.Brush)
                && this.Area.Equals(other.Area);
        }

        /// <summary>
        /// このクラスの単一ハッシュ コードとして機能するハッシュ コードを返します。
        /// </summary>
        /// <returns>
        /// 32 ビット符号付き整数のハッシュ コード。
        /// </returns>
        protected sealed override int GetHashCodeCore()
        {
            // The two pie hashes are shifted by 1 and 2 before the XOR (<< binds tighter than ^),
            // so equal start and sweep values do not cancel each other out.
            return this.Mode.GetHashCode()
                ^ this.PlotSimplexCount.GetHashCode()
                ^ this.PlotSimplexRotation.GetHashCode()
                ^ this.PlotRotationPhase.GetHashCode()
                ^ this.LineTension.GetHashCode()
                ^ this.PieStartDegree.GetHashCode() << 1
                ^ this.PieSweepDegree.GetHashCode() << 2
                ^ this.Pen.GetHashCode()
                ^ this.Text.GetHashCode()
                ^ this.Brush.GetHashCode()
                ^ this.Area.GetHashCode();
        }

        /// <summary>
        /// A color of -2, the default, or anything below -2 leaves the brush colour untouched; -1
        /// asks for a rainbow brush and 0 or more picks a solid colour by index.
        /// </summary>
        public void SetIndex(FigureIndexType type = FigureIndexType.Undefined,
             int color = -2)
        {
            // 塗りつぶし（色以外）の操作を行うスタイルは
            // 窪み付き等が設定されている場合は同時に二つ存在する
            // 塗りつぶし状態による操作を要求された場合のために参照を残しておく
            var brushStyle = Brush as BrushStyle;

            // With a rainbow brush the local reference is dropped, so any hatch pattern chosen
            // later goes into a newly added brush style instead of replacing the rainbow.
            if (color == -1) { Brush.SetIndex(-1, BrushIndexType.Rainbow); brushStyle = null; }
            else if (0 <= color) { Brush.SetIndex(color, BrushIndexType.Solid); }

            // A negative type only applies the colour above and leaves every figure setting as it
            // is.
            if ((int)type < 0) return;
            // The masked bits are the vertex number used below, for example 3 to 10 for the
            // radiating polygons.
            var simplex = (int)type & (int)__simplex_mask;
            var useFill = true;
            // Every branch of this switch assigns Mode, so the lifted | operation in the next
            // switch never meets a null mode.
            switch (type & FigureIndexType.Edged)
            {
                case FigureIndexType.LineOnly:
                    this.Mode = DrawMode.Closed;
                    useFill = false;
                    break;
                case FigureIndexType.Alternate:
                    switch (simplex)
                    {
                        case 0: // 円弧
                            // A vertex value of 0 here gives a pie drawn from 0 degrees with a 180
                            // degree sweep.
                            Mode = DrawMode.Closed
                                | DrawMode.FillAlternate
                                | DrawMode.SplineCurve
                                | DrawMode.BezierCurve;
                            PieStartDegree = 0;
                            PieSweepDegree = 180;
                            break;
                        default:
                            if (3 <= simplex
                                && simplex <= 10)
                            {
                                // 3～10角形は放射モードにする
                                // （塗りつぶしはここではセットしない）
                                Mode = DrawMode.PieRadiation;
                                // Fill patterns are not applied to radiating polygons; their hatch
                                // flags go to the pen in the else branch further down.
                                useFill = false;
                            }
                            else
                            {
                                Mode = DrawMode.FillAlternate;
                            }
                            break;
                    }
                    break;
                case FigureIndexType.Edged:
                    // An edged figure is filled, and a second style added to this one draws the
                    // closed outline in black on top of it.
                    this.Mode = DrawMode.FillWinding;
                    {
                        var style = this.AddStyle();
                        style.Mode = DrawMode.Closed;
                        style.Pen.Brush.Color = Color.Black;
                    }
                    break;
                default:
                    this.Mode = DrawMode.FillWinding;
                    break;
            }

            switch (type & FigureIndexType.Heptagon)
            {
                case FigureIndexType.Elipse:
                    // Bezier curves are added to whatever mode the first switch set instead of
                    // replacing it.
                    Mode = Mode | DrawMode.BezierCurve;
                    break;
                case FigureIndexType.HeptaStar3:
                case FigureIndexType.OctaStar3:
                    // Three-skip stars get a vertex count six above the masked value.
                    PlotSimplexCount = simplex + 7 - 1;
                    PlotSimplexRotation = 3;
                    break;
                case FigureIndexType.Star:
                case FigureIndexType.HexaStar:
                case FigureIndexType.HeptaStar:
                case FigureIndexType.OctaStar:
                case FigureIndexType.NonaStar:
                    // Two-skip stars get a vertex count six below the masked value; a masked value
                    // of 11, for example, gives 5 points joined by skipping 2.
                    PlotSimplexCount = simplex + 5 - 11;
                    PlotSimplexRotation = 2;
                    break;
                default:
                    PlotSimplexCount = simplex;
                    PlotSimplexRotation = 1;
                    break;
            }

            if (useFill)
            {
                // The two hatch flags choose one of four patterns: neither gives
                // LargeCheckeredPattern, only the vertical one Outline, only the horizontal one
                // VerticalHorizontalHatch, both LargeGrid.
                var brushType = (type & FigureIndexType.TwinLineHorizontalHatch) == 0
                    ? ((type & FigureIndexType.WideLineVerticalHatch) == 0
                        ? BrushIndexType.LargeCheckeredPattern
                        : BrushIndexType.Outline)
                    : ((type & FigureIndexType.WideLineVerticalHatch) == 0
                        ? BrushIndexType.VerticalHorizontalHatch
                        : BrushIndexType.LargeGrid);

                if (brushType != BrushIndexType.Solid)
                {
                    // Without a usable brush reference, for example after the rainbow case, a new
                    // brush style is added with a solid black base and a zero ARGB second colour
                    // before the pattern is set on it.
                    if (brushStyle == null)
                    {
                        brushStyle = this.Brush.AddStyle();
                        brushStyle.Type = BrushStyleType.Solid;
                        brushStyle.Colors = null;
                        brushStyle.Color = Color.Black;
                        brushStyle.Color2 = Color.FromArgb(0);
                    }
                    brushStyle.SetIndex(-1, brushType);
                }
            }
            else
            {
                // Without a fill, the same two flags are turned into pen flags instead: the
                // horizontal one becomes Twin and the vertical one Wide.
                PenIndexType type2 = (PenIndexType)((
                    (type & FigureIndexType.TwinLineHorizontalHatch) != 0
                        ? (int)PenIndexType.Twin : 0)
                    | ((type & FigureIndexType.WideLineVerticalHatch) != 0
                        ? (int)PenIndexType.Wide : 0));

                // The colour index is passed on unchanged, so the pen also sees -2 when the caller
                // gave no colour.
                Pen.SetIndex(type2, color);
            }

            // An area that is not yet valid receives a 10 by 10 size first, so the Large flag
            // always has a size to scale.
            if (!Area.Size.IsValid()) Area.Size = DrawingMaterials.Size(10, 10, false);
            // Scaling applies to the current size, so a size that was already set is scaled from
            // its own value, not from 10 by 10.
            if ((type & FigureIndexType.Large) != 0)
            {
                Area.Size = Area.Size.Mul(3f);
            }

            if ((type & FigureIndexType.Rotate) != 0)
            {
                // A vertex count under 3, including the undefined -1, is treated as 2; 6 vertices
                // give π/12, and 2 give π/4.
                int vertices = PlotSimplexCount > 2
                    ? PlotSimplexCount : 2;
                PlotRotationPhase = Math.PI / vertices / 2;
            }
        }

        /// <summary>
        /// 線の描き方を取得します。
        /// </summary>
        /// <value>
        /// 線の描き方です。
        /// </value>
        public PenStyle Pen
        {
            get { return _pen; }
        }

        /// <summary>
        /// 文字列の描き方を取得します。
        /// </summary>
        /// <value>
        /// 文字列の描き方です。
        /// </value>
        public TextStyle Text
        {
            get { return _text; }
        }

        /// <summary>
        /// 塗りつぶしの描き方を取得します。
        /// </summary>
        /// <value>
        /// 塗りつぶしの描き方です。
        /// </value>
        public BrushStyle Brush
        {
            get { return _brush; }
        }

        /// <summary>
        /// 図形の面積と境界を取得します。
        /// </summary>
        /// <value>
        /// 図形の面積と境界です。
        /// </value>
        public AreaStyle Area
        {
            get { return _area; }
        }

        /// <summary>
        /// 描画モードを取得または設定します。
        /// </summary>
        /// <value>
        /// 描画モードを格納しているnullableです。
        /// </value>
        public DrawMode? Mode
        {
            get { return this._mode; }
            set { this._mode = value; }
        }

        /// <summary>
        /// 図形ににおける単体#の数を取得または設定します。
        /// </summary>
        /// <value>
        /// 図形ににおける単体#の数です。
        /// </value>
        public int PlotSimplexCount
        {
            get { return _simplex; }
            // Any negative count becomes -1, the undefined marker; 0 is kept as a defined value.
            set { this._simplex = value < 0 ? -1 : value; }
        }

        /// <summary>
        /// 頂点を結ぶ際の飛び数を取得または設定します。
        /// 1は通常の多角形、2以上は星形になります。
        /// </summary>
        /// <value>
        /// 頂点を結ぶ際の飛び数です。
        /// </value>
        public int PlotSimplexRotation
        {
            get { return this._rotation; }
            // Zero or a negative skip becomes -1, since a skip must be at least 1 to join
            // vertices.
            set { this._rotation = value <= 0 ? -1 : value; }
        }

        /// <summary>
        /// 図形の回転位相をラジアンで取得または設定します。
        /// </summary>
        /// <value>
        /// 図形の回転位相です。
        /// </value>
        public double PlotRotationPhase
        {
            get { return this._phase; }
            // Values failing IsNormal are stored as NaN, the undefined marker that
            // OverwritedByCore and ResetFieldsCore rely on.
            set { this._phase = value.IsNormal() ? value : double.NaN; }
        }

        /// <summary>
        /// 単体#の開始角度を設定します。
        /// </summary>
        /// <param name="topIsEdge">
        /// false : 上に頂点がある状態になるようにします。
        /// true : 上が辺（上が平らな状態）になるようにします。
        /// </param>
        /// <param name="edgePhaseRatio">
        /// 頂点と辺の間の角度に対する追加の回転量の比です。
        /// </param>
        public void SetPlotRotationPhase(bool topIsEdge = false,
            double edgePhaseRatio = 0)
        {
            // With two or fewer vertices, or an undefined count, the phase is set to 0 without
            // looking at the arguments.
            if (PlotSimplexCount <= 2) { PlotRotationPhase = 0; return; }
            // delta is half the angle between neighbouring vertices, so a rotation of -delta turns
            // an edge to the top.
            var delta = Math.PI / PlotSimplexCount;
            var phase = topIsEdge ? -delta : 0;
            // For example with 6 vertices, topIsEdge true and a ratio of 0.5: delta is π/6, the
            // phase starts at -π/6 and ends at -π/6 + π/12 = -π/12.
            phase += delta * edgePhaseRatio;
            PlotRotationPhase = phase;
        }

        /// <summary>
        /// 曲線を描く際のテンションを取得または設定します。
        /// </summary>
        /// <value>
        /// 曲線のテンションです。
        /// </value>
        public float LineTension
        {
            get { return this._tension; }
            // Tension and both pie angles use the same NaN fallback as the phase, so invalid input
            // reads back as undefined.
            set { this._tension = value.IsNormal() ? value : float.NaN; }
        }

        /// <summary>
        /// パイの開始角度を取得または設定します。
        /// </summary>
        /// <value>
        /// パイの開始角度を取得または設定します。
        /// </value>
        public float PieStartDegree
        {
            get { return _pie_start; }
            set { _pie_start = value.IsNormal() ? value : float.NaN; }
        }

        /// <summary>
        /// パイの掃引角度を取得または設定します。
        /// </summary>
        /// <value>
        /// パイの掃引角度を取得または設定します。
        /// </value>
        public float PieSweepDegree
        {
            get { return _pie_sweep; }
            set { _pie_sweep = value.IsNormal() ? value : float.NaN; }
        }
    }
}
