/*
 * Describes how text is drawn by combining an area style, a brush style and a font style, each
 * merged, compared, serialized and disposed through its own methods. The optional
 * StringFormatFlags are held here. The StringFormat property builds a GDI+ StringFormat from those
 * flags and the area's alignment, then caches it. The cache is rebuilt when the alignment changes
 * and dropped whenever Format is set or fields are reset. Point and Height are read from a newly
 * created font and are set by rescaling Size in proportion.
 */
namespace PelsaVan.Drawing
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Runtime.Serialization;
	using PelsaVan.Text;

	/// <summary>
	/// テキストの描画形式クラス
	/// </summary>
	/// <remarks>
	/// <p>StringFormat は TextAlignment を含む。</p>
	/// <p>TextAlignment は Area にも含まれる。</p>
	/// <p>Area の判定はそのスキマを検出して行なうので、テキストの背景を塗りつぶす場合は Area が適当ではない
	/// </p>
	/// </remarks>
	[Serializable]
	public sealed class TextStyle : DrawingStyle<TextStyle>.Simple
	{
		#region FIELDs
		// セルの描画特性
		private const string
			__area = "Area",
			__brush = "Brush",
			__font = "Font",
			// テキストの描画特性
			__format = "Format";

		// セルの描画特性
		private readonly AreaStyle _area;
		private readonly BrushStyle _brush;
		private readonly FigureFontStyle _font;

		// テキストの描画特性
		private StringFormatFlags? _format;
		#endregion	// FIELDs
		#region StringFormat 演算
		[NonSerialized]
		private StringFormat _cache;
		/// <summary>
		/// Disposes the previously cached format before replacing it, so a StringFormat handed out
		/// earlier must not be used after Format or the alignment changes. Called with no argument,
		/// it simply clears the cache.
		/// </summary>
		private StringFormat SetCache(StringFormat format = null) {
			if (this._cache != null) { this._cache.Dispose(); }
			return this._cache = format;
		}
		#endregion	// StringFormat 演算
		#region 初期化・解放メソッド群
		/// <summary>IDataErrorInfo 用フィールド類をリセットする</summary>
		/// <remarks>親クラスのリセットメソッドは親クラスのコンストラクタでは実行されない</remarks>
		protected override sealed void ResetFieldsCore() {
			this._format = null;

			this._area.ResetFields();
			this._brush.ResetFields();
			this._font.ResetFields();
			this.SetCache();
		}

		#region シリアライズ/デシリアライズ/バイナリ関連
		protected override sealed void GetObjectDataCore(SerializationInfo info) {
			info.AddValue(__area, this._area);
			info.AddValue(__brush, this._brush);
			info.AddValue(__font, this._font);

			info.AddValue(__format, this._format);
		}
		/// <summary>
		/// Holds the alignment the cache was built for and is compared on every read to detect
		/// changes.
		/// </summary>
		private TextAlignment? _aligh = default(TextAlignment);
		private TextStyle(SerializationInfo info, StreamingContext context)
			: base(info) {
			OperationInfoConverter.Get<StringFormatFlags?>(info, __format, out this._format);

			OperationInfoConverter.Get<AreaStyle>(info, __area, out this._area);
			OperationInfoConverter.Get<BrushStyle>(info, __brush, out this._brush);
			OperationInfoConverter.Get<FigureFontStyle>(info, __font, out this._font);
			// Missing child entries become fresh styles so that the readonly fields are not null.
			this._area = this._area ?? new AreaStyle();
			this._brush = this._brush ?? new BrushStyle();
			this._font = this._font ?? new FigureFontStyle();
			this._cache = null;
		}
		#endregion
		public TextStyle()
			: base(null) {
			// The children must exist before ResetFields, which resets each of them.
			this._area = new AreaStyle();
			this._brush = new BrushStyle();
			this._font = new FigureFontStyle();
			this.ResetFields();
		}
		#endregion	// 初期化・解放メソッド群
		#region 解放メソッド群
		protected override sealed void DisposeCore() {
			this._font.Dispose();
			this._brush.Dispose();
			this._area.Dispose();
		}
		#endregion
		#region Overwrite メソッド群
		protected override sealed void OverwritedByCore(TextStyle wrapper) {
			this.Format = wrapper.Format ?? this.Format;

			this.Font.OverwritedBy(wrapper.Font);
			this.Brush.OverwritedBy(wrapper.Brush);
			this.Area.OverwritedBy(wrapper.Area);
		}
		#endregion
		#region 等値演算
		protected override sealed bool EqualsCore(TextStyle other) {
			return
				this.Format == other.Format &&

				this.Font.Equals(other.Font) &&
				this.Brush.Equals(other.Brush) &&
				this.Area.Equals(other.Area) &&
			true;
		}
		protected override sealed int GetHashCodeCore() {
			return
				this.Format.GetHashCode() ^

				this.Font.GetHashCode() ^
				this.Brush.GetHashCode() ^
				this.Area.GetHashCode() ^
			0;
		}
		#endregion
		#region プロパティ群
		public StringFormat StringFormat {
			get {
				// With no flags, the shared DrawingMaterials.DefaultFormat is returned and the
				// cache is left untouched.
				if (this.Format == null) { return DrawingMaterials.DefaultFormat; }

				var cache = this._cache;
				// A changed area alignment rebuilds the cache even when Format itself has not
				// changed.
				if (cache == null || this._aligh != this.Area.Alignment) {
					this._aligh = this.Area.Alignment;
					cache = this.SetCache(new StringFormat(this.Format.Value));
					if (this.Area.Alignment != null) {
						cache.SetTextAlignment(this.Area.Alignment.Value);
					}
				}
				return cache;
			}
			set {
				if (value == null) {
					this.Format = null;
				} else {
					this.Format = value.FormatFlags;
					// Alignment is stored in Area rather than here, which is why the getter
					// compares against Area.Alignment.
					this.Area.Alignment = value.GetTextAlignment();
				}
			}
		}
		public FigureFontStyle Font { get { return this._font; } }
		public BrushStyle Brush { get { return this._brush; } }
		public AreaStyle Area { get { return this._area; } }
		/// <summary>
		/// 行末読点対策 等
		/// </summary>
		public StringFormatFlags? Format {
			get { return this._format; }
			set { this.SetCache(); this._format = value; }
		}
		/// <summary>
		/// 単位はポイント
		/// </summary>
		/// <remarks>
		/// 製図用
		/// </remarks>
		public float Point {
			get { return (this.Font.CreateFont()).SizeInPoints; }
			// Rescales Size by the ratio of wanted to current points. For example, Size 10 that
			// reads 7.5 points, set to 15, gives Size 20. A current reading of 0 makes the ratio
			// infinite or NaN.
			set { this.Size = (value) * this.Size / this.Point; }
		}
		/// <summary>
		/// 高さはポイントで代用する
		/// </summary>
		public float Height {
			get { return (this.Font.CreateFont()).GetHeight(); }
			set { this.Size = (value) * this.Size / this.Height; }
		}
		/// <summary>
		/// 大きさプロパティ
		/// </summary>
		public float Size {
			get { return this._font.Size; }
			set { this.Font.Size = value; }
		}
		public float ResizedTextHeight {
			// When RotateXYChanging is true for the rotation (no rotation when unset), the area
			// width holds the text height, falling back to Height through Valid; the setter writes
			// the same dimension.
			get { if ((this.Area.Rotation ?? RotateFlipType.RotateNoneFlipNone).RotateXYChanging()) { return this.Area.Size.Width.Valid(this.Height); } else { return this.Area.Size.Height.Valid(this.Height); } }
			set { if ((this.Area.Rotation ?? RotateFlipType.RotateNoneFlipNone).RotateXYChanging()) { this.Area.Size = DrawingExtensions.Width(this.Area.Size, value); } else { this.Area.Size = DrawingExtensions.Height(this.Area.Size, value); } }
		}
		#endregion
	}
}
