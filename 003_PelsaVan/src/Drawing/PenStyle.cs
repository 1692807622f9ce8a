/*
 * Describes how a line is drawn, with every attribute optional: NaN widths and slides and null
 * enums or patterns mean unset. OverwritedByCore lays another style on top, taking its set values
 * and keeping the rest. When a GDI+ Pen is built, SetProperties fills the remaining gaps with
 * fixed defaults. A style can carry several stacked lines reached through DefinedStyles; the Total
 * properties measure and rescale them as one band. Draw passes one pen per line, with that line's
 * sideways slide, to the caller's callback. The embedded BrushStyle is created once, then reset,
 * merged, serialized and disposed along with this object.
 */
namespace PelsaVan.Drawing
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Linq;
	using System.Runtime.Serialization;
	using PelsaVan.Collections.Generic;
	using PelsaVan.Text;

	/// <summary>
	/// アウトラインの描画形式クラス
	/// </summary>
	/// <remarks>
	/// <p>OverwritedBy メソッドで Pen インスタンスの値に上書きする</p>
	/// <p>Create メソッドで Pen クラスのインスタンスに変換する</p>
	/// </remarks>
	/// <seealso cref="System.Drawing.Pen"/>
	[Serializable]
	public sealed class PenStyle : DrawingStyle<PenStyle>.Extended
	{
		#region FIELDs
		// 描画特性
		private const string
			__width = "Width",
			__slide = "Slide",
			__start = "StartCap",
			__end = "EndCap",
			__join = "LineJoin",
			__dash = "DashCap",
			__aligh_inset = "Inset",
			__dash_pattern = "DashPattern",

			__brush = "BrushStyle";

		// 描画特性
		private float _width;
		/// <summary>
		/// Sideways offset from the reference path, with left positive; NaN means none and is read
		/// as 0 by Left, Right and Draw.
		/// </summary>
		private float _slide;
		private LineCap? _start;
		private LineCap? _end;
		private LineJoin? _join;
		private DashCap? _dash;
		private bool? _aligh_inset;
		private ReadOnlyVector<float> _dash_pattern;

		/// <summary>
		/// The brush is readonly and created in both constructors, so it is reset and merged in
		/// place rather than replaced.
		/// </summary>
		private readonly BrushStyle _brush;
		#endregion	// FIELDs
		#region 初期化・解放メソッド群
		/// <summary>IDataErrorInfo 用フィールド類をリセットする</summary>
		/// <remarks>親クラスのリセットメソッドは親クラスのコンストラクタでは実行されない</remarks>
		protected override sealed void ResetFieldsCore() {
			// NaN marks a float as unset, which matches the fallbacks in OverwritedByCore, Left,
			// Right and CreatePen.
			this._width = float.NaN;
			this._slide = float.NaN;
			this._start = null;
			this._end = null;
			this._join = null;
			this._dash = null;
			this._aligh_inset = null;
			this._dash_pattern = null;

			this._brush.ResetFields();
		}

		#region シリアライズ/デシリアライズ/バイナリ関連
		protected override sealed void GetObjectDataCore(SerializationInfo info) {
			info.AddValue(__width, this._width);
			info.AddValue(__slide, this._slide);
			info.AddValue(__start, this._start);
			info.AddValue(__end, this._end);
			info.AddValue(__join, this._join);
			info.AddValue(__dash, this._dash);
			info.AddValue(__aligh_inset, this._aligh_inset);
			// The pattern is written as a plain float array, or null, and rebuilt into a vector on
			// load.
			info.AddValue(__dash_pattern, this._dash_pattern == null ? null : this._dash_pattern.ToArray());

			info.AddValue(__brush, this._brush);
		}
		/// <summary>
		/// Deserialization restores fields directly from the stored values and does not run
		/// ResetFields; a missing brush entry becomes a fresh BrushStyle, so the readonly field is
		/// not left null.
		/// </summary>
		private PenStyle(SerializationInfo info, StreamingContext context)
			: base(info) {
			OperationInfoConverter.Get<float>(info, __width, out this._width);
			OperationInfoConverter.Get<float>(info, __slide, out this._slide);
			OperationInfoConverter.Get<LineCap?>(info, __start, out this._start);
			OperationInfoConverter.Get<LineCap?>(info, __end, out this._end);
			OperationInfoConverter.Get<LineJoin?>(info, __join, out this._join);
			OperationInfoConverter.Get<DashCap?>(info, __dash, out this._dash);
			OperationInfoConverter.Get<bool?>(info, __aligh_inset, out this._aligh_inset);
			var dash_pattern = OperationInfoConverter.Get<float[]>(info, __dash_pattern);
			this._dash_pattern = dash_pattern == null ? null : dash_pattern.ToReadOnlyVector();

			OperationInfoConverter.Get<BrushStyle>(info, __brush, out this._brush);
			this._brush = this._brush ?? new BrushStyle();
		}
		#endregion
		public PenStyle()
			: base(null) {
			// The brush must exist before ResetFields, because ResetFieldsCore calls into it.
			this._brush = new BrushStyle();
			this.ResetFields();
		}
		#endregion	// 初期化・解放メソッド群
		#region 解放メソッド群
		protected override sealed void DisposeCore() {
			this._brush.Dispose();
		}
		#endregion
		#region Overwrite メソッド群
		protected override sealed void OverwritedByCore(PenStyle wrapper) {
			// Set values in wrapper win and unset ones keep this style's values; for example, a
			// wrapper with only EndCap set changes only EndCap plus whatever its brush sets.
			this.Width = wrapper.Width.Valid(this.Width);
			this.LeftSlide = wrapper.LeftSlide.Valid(this.LeftSlide);
			this.StartCap = wrapper.StartCap ?? this.StartCap;
			this.EndCap = wrapper.EndCap ?? this.EndCap;
			this.JoinStyle = wrapper.JoinStyle ?? this.JoinStyle;
			this.DashCap = wrapper.DashCap ?? this.DashCap;
			this.AlighmentInset = wrapper.AlighmentInset ?? this.AlighmentInset;
			// The wrapper's pattern instance is assigned by reference, and a null pattern in the
			// wrapper does not clear this one.
			if (wrapper.DashPattern != null) { this._dash_pattern = wrapper._dash_pattern; }

			this.Brush.OverwritedBy(wrapper.Brush);
		}
		#endregion
		#region 等値演算
		protected override sealed bool EqualsCore(PenStyle other) {
			// The trailing true lets every compared member end with &&.
			return
				DrawingMaterials.Equals(this.Width, other.Width) &&
				DrawingMaterials.Equals(this.LeftSlide, other.LeftSlide) &&
				this.StartCap == other.StartCap &&
				this.EndCap == other.EndCap &&
				this.JoinStyle == other.JoinStyle &&
				this.DashCap == other.DashCap &&
				this.AlighmentInset == other.AlighmentInset &&
				DrawingMaterials.Equals(this.DashPattern, other.DashPattern) &&
				this.Brush.Equals(other.Brush) &&
			true;
		}
		protected override sealed int GetHashCodeCore() {
			// << binds tighter than ^, so only the LeftSlide and StartCap hashes are shifted left
			// by one before being mixed in.
			return
				this.Width.GetHashCode() ^
				this.LeftSlide.GetHashCode() << 1 ^
				this.StartCap.GetHashCode() << 1 ^
				this.EndCap.GetHashCode() ^
				this.JoinStyle.GetHashCode() ^
				this.DashCap.GetHashCode() ^
				this.AlighmentInset.GetHashCode() ^
				this.DashPattern.GetSeqenceHashCode() ^
				this.Brush.GetHashCode() ^
			0;
		}
		#endregion
		/// <summary>TypeIndexを使って値を正規化する</summary>
		/// <param name="type">打点の形状を製図規定に基づいて指定する</param>
		/// <remarks>
		/// 代表値で上書きしたいだけなら、TypeIndex.Undefined にする<br/>
		/// 共通フラグ（TypeIndex.Twin,TypeIndex.Wide）が指定されて入ればその処理を行う<br/>
		/// 色の上書き
		/// </remarks>
		public void SetIndex(PenIndexType type = PenIndexType.Undefined, int color = -2) {
			// The default color of -2, like any negative other than -1, leaves the brush alone; -1
			// selects the Rainbow index and 0 or more selects a Solid index.
			if (color == -1) {
				this.Brush.SetIndex(-1, BrushIndexType.Rainbow);
			} else if (color >= 0) {
				this.Brush.SetIndex(color, BrushIndexType.Solid);
			}
			// A negative type stops here, so only the color part takes effect.
			if ((int)type < 0) { return; }
			// A width that is still unset, such as NaN after a reset, becomes 0.5 before any
			// scaling.
			if (!TypeInference.IsNormal(this.Width)) { this.Width = 0.5f; }
			// Scaling goes through TotalWidth so every stacked line grows. For example, one line
			// of width 0.5 and slide 0 spans 0.25 to -0.25 (total 0.5) and becomes width 3.5.
			if ((type & PenIndexType.Wide) != 0) { this.TotalWidth *= 7; }
			this.DashPattern = DashStyle((int)type);
			// Twin narrows the band to 0.375 of its width and moves it left by 2.5 times the new
			// width. It then adds a style whose slide is its own total slide minus five times its
			// total width.
			if ((type & PenIndexType.Twin) != 0) {
				this.TotalWidth *= .375f;
				this.TotalLeftSlide += this.TotalWidth * 2.5f;
				var rhs = this.AddStyle();
				rhs.LeftSlide = rhs.TotalLeftSlide - rhs.TotalWidth * 2.5f * 2;
			}
		}
		/// <summary> 点線のパターンコードを生成 </summary>
		/// <param name="type">点線種類</param>
		/// <remarks> System.Drawing.Drawing2D.DashStyle.Custom ではないときは、1を返す </remarks>
		private static float[] DashStyle(int type) {
			const int COUNT_OF_NORMAL_DASHSTYLE = 8;
			// Only type modulo 8 picks the pattern, so larger values reuse one of these cases;
			// values that match no case draw solid.
			switch ((PenIndexType)(type % COUNT_OF_NORMAL_DASHSTYLE)) {
			default://case PenIndexType.Solid:
				// 実線
				return TypeInference.Array(new[] { 1f });
			case PenIndexType.Dash:
				// 破線
				return TypeInference.Array(new[] { 3f, 1f });
			case PenIndexType.Dot:
				// 点線
				return TypeInference.Array(new[] { 1f, 1f });
			case PenIndexType.DashDot:
				// 一点鎖線
				return TypeInference.Array(new[] { 3f, 1f, 1f, 1f });
			case PenIndexType.DashDotDot:
				// 二点鎖線
				return TypeInference.Array(new[] { 3f, .5f, 1f, .5f, 1f, .5f });
			// The zero gaps here and in DotDot are dropped by the DashPattern setter, leaving a
			// single entry that SetProperties draws as a solid line.
			case PenIndexType.DashDash:
				// 双線
				return TypeInference.Array(new[] { 3f, 0f });
			case PenIndexType.DotDot:
				// 標準線
				return TypeInference.Array(new[] { 1f, 0f });
			case PenIndexType.LongDash:
				// 長破線
				return TypeInference.Array(new[] { 5f, 1f });
			}
		}
		#region プロパティ群
		/// <summary> 線分の太さ </summary>
		public float Width {
			get { return this._width; }
			set { this._width = value; }
		}
		/// <summary>
		/// 基準位置から左方向がプラス<br/>
		/// 例えば、鉄道地図では、左側通行のマークを配置するのに用いる
		/// </summary>
		public float LeftSlide {
			get { return this._slide; }
			set { this._slide = value; }
		}
		/// <summary>
		/// 基準位置から線分の左下限の距離
		/// </summary>
		public float Left {
			// The left edge is the slide plus half the width and Right is the slide minus half;
			// for example, slide 1 with width 0.5 gives 1.25 and 0.75.
			get { return this.LeftSlide.Valid(0) + this.Width / 2; }
		}
		/// <summary>
		/// 基準位置から線分の右下限の距離。通常は負の値を取る
		/// </summary>
		public float Right {
			get { return this.LeftSlide.Valid(0) - this.Width / 2; }
		}
		/// <summary>
		/// 基準位置からの一番左の限界点
		/// </summary>
		public float TotalLeft {
			// Takes the largest Left that passes IsNormal across all defined lines, with 0 joined
			// in through ConcatInFirst; TotalRight mirrors this with Min.
			get { return this.DefinedStyles().Select<PenStyle, float>((PenStyle s) => s.Left).Where((float v) => v.IsNormal()).ConcatInFirst(0).Max(); }
		}
		/// <summary>
		/// 基準位置からの一番右の限界点
		/// </summary>
		public float TotalRight {
			get { return this.DefinedStyles().Select<PenStyle, float>((PenStyle s) => s.Right).Where((float v) => v.IsNormal()).ConcatInFirst(0).Min(); }
		}
		/// <summary>
		/// 基準位置からの一番左の限界値
		/// </summary>
		public float TotalWidth {
			get { return this.TotalLeft - this.TotalRight; }
			set {
				var old = this.TotalWidth;
				// Rescaling divides by the current width, so a set is ignored when that width is
				// NaN or at or below the tiny threshold.
				if (old.IsNormal() && old > 1.4012985e-35f) {
					// Width and slide share one rate, so the lines keep their relative placement;
					// doubling the total doubles every gap between lines.
					var rate = value / old;
					foreach (var style in this.DefinedStyles()) {
						style.Width *= rate;
						style.LeftSlide *= rate;
					}
				}
			}
		}
		public float TotalLeftSlide {
			// This is the band's centre, and setting it shifts every line by the same amount; a
			// line whose LeftSlide is still NaN stays NaN.
			get { return (this.TotalLeft + this.TotalRight) / 2; }
			set {
				var add = value - this.TotalLeftSlide;
				foreach (var style in this.DefinedStyles()) {
					style.LeftSlide += add;
				}
			}
		}
		/// <summary>
		/// 線分始点の線形式（ピリオド状）
		/// </summary>
		public LineCap? StartCap {
			get { return this._start; }
			set { this._start = value; }
		}
		/// <summary>
		/// 線分終点の線形式（バー状・矢印状など）
		/// </summary>
		public LineCap? EndCap {
			get { return this._end; }
			set { this._end = value; }
		}
		/// <summary>
		/// 線分の結合地点の線形式（バー状・矢印状など）
		/// </summary>
		public LineJoin? JoinStyle {
			get { return this._join; }
			set { this._join = value; }
		}
		/// <summary>
		/// 線分の切り方（フラット・長方形状など）
		/// </summary>
		public DashCap? DashCap {
			get { return this._dash; }
			set { this._dash = value; }
		}
		/// <summary>
		/// 内側にせり出す
		/// </summary>
		public bool? AlighmentInset {
			get { return this._aligh_inset; }
			set { this._aligh_inset = value; }
		}
		/// <summary>
		/// 点線パターンのリスト
		/// </summary>
		public System.Collections.Generic.IEnumerable<float> DashPattern {
			get { return this._dash_pattern; }
			set {
				this._dash_pattern = null;
				if (value == null) { return; }
				// Entries that fail IsNormal or are not positive are dropped, and if none remain
				// the pattern stays null.
				var s = value.Where(v => v.IsNormal() && v > 0).ToArray();
				if (s.Length == 0) { return; }
				this._dash_pattern = s.ToReadOnlyVector();
			}
		}
		public BrushStyle Brush {
			get { return this._brush; }
		}
		#endregion
		/// <summary>
		/// pen を生成し、関連プロパティをセットする
		/// </summary>
		/// <param name="points">塗りつぶした領域を生成するためのポイント</param>
		/// <returns/>
		/// <remarks>
		/// 構成： new Pen() -> Alignment -> StartCap,EndCap -> LineJoin -> DashCap -> DashStyle
		/// <see cref="Brush.CreateBrush(PointF[])"/> で points の最小・最大を参考にしてグラデーションの幅を決める<br/>
		/// </remarks>
		public Pen CreatePen(PointF[] points = null) {
			// Brush.CreateBrush receives the points, and an unset width takes
			// DrawingMaterials.DefaultPen's width.
			var pen = this.SetProperties(new Pen(this.Brush.CreateBrush(points), this.Width.Valid(DrawingMaterials.DefaultPen.Width)));
			return pen;
		}
		private Pen SetProperties(Pen pen) {
			// Unset attributes fall back here to centre alignment, flat caps, flat dash caps and
			// round joins.
			pen.Alignment = (this.AlighmentInset ?? false) ? PenAlignment.Inset : PenAlignment.Center;
			pen.StartCap = this.StartCap ?? LineCap.Flat;
			pen.EndCap = this.EndCap ?? LineCap.Flat;
			pen.LineJoin = this.JoinStyle ?? LineJoin.Round;
			pen.DashCap = this.DashCap ?? System.Drawing.Drawing2D.DashCap.Flat;
			// A missing or single-entry pattern is drawn solid; two or more lengths become a
			// Custom dash pattern.
			if (this.DashPattern == null || !this.DashPattern.Skip(1).Any()) {
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
			} else {
				pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
				pen.DashPattern = this.DashPattern.ToArray();
			}
			return pen;
		}

		/// <summary>
		/// pen の値をコピーして上書きする
		/// </summary>
		/// <param name="pen"/>
		/// <remarks/>
		public void OverwritedBy(Pen pen) {
			// Copying from a Pen sets every attribute, so nothing stays unset; a solid pen is
			// stored as the one-entry pattern {1}.
			this.Width = pen.Width;
			this.StartCap = pen.StartCap;
			this.EndCap = pen.EndCap;
			this.JoinStyle = pen.LineJoin;
			this.DashCap = pen.DashCap;
			this.AlighmentInset = pen.Alignment == PenAlignment.Inset;
			if (pen.DashStyle == System.Drawing.Drawing2D.DashStyle.Solid) {
				this.DashPattern = new[] { 1f };
			} else {
				this.DashPattern = pen.DashPattern;
			}
			this.Brush.OverwritedBy(pen.Brush);
		}

		#region 処理メソッド群
		public void Draw(Action<Pen, float> draw, PointF[] points = null) {
			Checker.ArgumentNotNull(draw, 1);
			foreach (var pen_style in this.DefinedStyles()) {
				// Each line gets its own pen that starts with the default brush. The callback
				// passed to Brush.Draw swaps each brush it is given into that pen. The caller then
				// receives the pen together with the line's slide, which is 0 when unset.
				var pen = pen_style.SetProperties(new Pen(DrawingMaterials.DefaultBrush, pen_style.Width.Valid(DrawingMaterials.DefaultPen.Width)));
				pen_style.Brush.Draw((Brush br) => {
					pen.Brush = br;
					draw(pen, pen_style.LeftSlide.Valid(0));
				}, null);
			}
		}
		#endregion
	}
}
