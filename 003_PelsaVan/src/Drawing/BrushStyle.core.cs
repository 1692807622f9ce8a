/*
 * Holds the settings of a fill style for GDI+ brushes (kind, hatch, wrap and blend modes, angle,
 * rectangle, colour list, and an image produced by a static method) together with the last brush
 * built from them. Serialization writes each setting under a fixed key and stores the image method
 * rather than the image. Deserialization therefore rebuilds the image by invoking that method
 * again. The cached brush is never serialized. SetCache replaces it and disposes the brush it held
 * before.
 */
namespace PelsaVan.Drawing {
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Runtime.Serialization;
	using System.Reflection;
	using System.Linq.Expressions;

	[Serializable]
	public sealed partial class BrushStyle : DrawingStyle<BrushStyle>.Extended {

		/// <summary>
		/// Keys under which each setting is stored in the SerializationInfo; the deserialization
		/// constructor reads the same keys back.
		/// </summary>
		private const String __type = "Type";
		private const String __hatch = "HatchStyle";
		private const String __wrap = "WrapMode";
		private const String __blend = "BlendMode";
		private const String __angle = "Angle";
		private const String __rect = "Rectangle";
		private const String __colors = "Colors";
		private const String __image_ref = "ImageReference";
		private BrushStyleType _type;
		private HatchStyle? _hatch;
		private WrapMode? _wrap;
		private ColorBlendMode? _blend;
		private Single _angle;
		private RectangleF _rect;
		private Color[] _colors;
		private MethodInfo _image_ref;
		/// <summary>
		/// Produced by invoking _image_ref; the style owns this image and disposes it whenever the
		/// image method is changed.
		/// </summary>
		private Image _image;
		[NonSerialized]
		private Brush _cache;

		/// <summary>
		/// Disposes the currently cached brush, if any, and caches the given one; called with no
		/// argument it only empties the cache. It returns the brush so a caller can cache and
		/// return in one step.
		/// </summary>
		private Brush SetCache(Brush brush = null) {
			if (this._cache != null) {
				this._cache.Dispose();
			}
			return this._cache = brush;
		}


		protected sealed override void ResetFieldsCore() {
			this._type = BrushStyleType.Undefined;
			this._hatch = default(HatchStyle?);
			this._wrap = default(WrapMode?);
			this._blend = default(ColorBlendMode?);
			// NaN and the invalid rectangle act as the "no value" markers for angle and rectangle.
			this._angle = Single.NaN;
			this._rect = DrawingMaterials.InvlidRectangle;
			this._colors = null;
			// Going through the ImageMethod setter also disposes any current image and clears the
			// cache.
			this.ImageMethod = null;
			SetCache(null);
		}

		protected sealed override void GetObjectDataCore(SerializationInfo info) {
			info.AddValue(__type, this._type);
			info.AddValue(__hatch, this._hatch);
			info.AddValue(__wrap, this._wrap);
			info.AddValue(__blend, this._blend);
			info.AddValue(__angle, this._angle);
			info.AddValue(__rect, this._rect);
			info.AddValue(__colors, this._colors);
			// Only the method reference is written, wrapped so it can be serialized; the image
			// itself is not.
			info.AddValue(__image_ref, this._image_ref != null ? new PelsaVan.Runtime.Serialization.SerializableMethodInfo(this._image_ref) : null);
		}

		private BrushStyle(SerializationInfo info, StreamingContext context)
			: base(info) {
			OperationInfoConverter.Get<BrushStyleType>(info, __type, out this._type);
			OperationInfoConverter.Get<HatchStyle?>(info, __hatch, out this._hatch);
			OperationInfoConverter.Get<WrapMode?>(info, __wrap, out this._wrap);
			OperationInfoConverter.Get<ColorBlendMode?>(info, __blend, out this._blend);
			OperationInfoConverter.Get<Single>(info, __angle, out this._angle);
			OperationInfoConverter.Get<RectangleF>(info, __rect, out this._rect);
			OperationInfoConverter.Get<Color[]>(info, __colors, out this._colors);
			// The fields the ImageMethod setter reads are cleared before it runs. The setter then
			// invokes the stored method to recreate the image, leaving both fields null if that
			// fails.
			this._image_ref = null;
			this._image = null;
			this._cache = null;
			PelsaVan.Runtime.Serialization.SerializableMethodInfo image_ref;
			OperationInfoConverter.Get<PelsaVan.Runtime.Serialization.SerializableMethodInfo>(info, __image_ref, out image_ref);
			this.ImageMethod = image_ref != null ? image_ref.Item : null;
		}

		public BrushStyle()
			: base(null) {
			ResetFields();
		}

	}

}
