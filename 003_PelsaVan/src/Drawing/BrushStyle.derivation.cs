/*
 * Merges another style into this one and defines value equality. During a merge, each setting the
 * other style has defined replaces this one's, while undefined ones (null, invalid rectangle,
 * Undefined type) keep the current value. Every assignment goes through a property setter, so the
 * cached brush is dropped.
 */
namespace PelsaVan.Drawing {
	using System;
	using System.Linq;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Drawing.Drawing2D;
	sealed partial class BrushStyle : DrawingStyle<BrushStyle>.Extended {

		protected sealed override void DisposeCore() {
		}

		protected sealed override void OverwritedByCore(BrushStyle wrapper) {
			this.Hatch = wrapper.Hatch ?? this.Hatch;
			this.WrapMode = wrapper.WrapMode ?? this.WrapMode;
			this.BlendMode = wrapper.BlendMode ?? this.BlendMode;
			this.Angle = wrapper.Angle.Valid(this.Angle);
			this.Rectangle = wrapper.Rectangle.IsValid() ? wrapper.Rectangle : this.Rectangle;
			// When both styles have colour lists, the wrapper's colours take the place of as many
			// leading entries. For example, this [A,B,C] and wrapper [X] keep B and C from this
			// list and combine them with X.
			if (wrapper.ColorsArray != null && this.ColorsArray != null) {
				this.Colors = this.ColorsArray.Skip(wrapper.ColorsArray.Length).ConcatInFirst(wrapper.ColorsArray);
			}
			else {
				this.Colors = wrapper.ColorsArray ?? this.ColorsArray;
			}
			if (wrapper.ImageMethod != null) {
				// Clearing first disposes this style's own image. The wrapper's image is then
				// copied so each style owns and disposes its own instance.
				this.ImageMethod = null;
				this._image = wrapper.Image == null ? null : (Image)wrapper.Image.Clone();
				this._image_ref = wrapper.ImageMethod;
			}
			if (wrapper.Type != BrushStyleType.Undefined) {
				this.Type = wrapper.Type;
			}
		}

		/// <summary>
		/// Compares settings only: images are compared through the method that produces them, not
		/// by their content.
		/// </summary>
		protected sealed override Boolean EqualsCore(BrushStyle other) {
			return this.Type == other.Type
				&& this.Hatch == other.Hatch
				&& this.WrapMode == other.WrapMode
				&& this.BlendMode == other.BlendMode
				&& DrawingMaterials.Equals(this.Angle, other.Angle)
				&& DrawingMaterials.Equals(this.Rectangle, other.Rectangle)
				&& DrawingMaterials.Equals((IEnumerable<Color>)this.ColorsArray, (IEnumerable<Color>)other.ColorsArray)
				&& this.ImageMethod == other.ImageMethod;
		}

		protected sealed override Int32 GetHashCodeCore() {
			Int32 code = this.Type.GetHashCode()
				^ this.Hatch.GetHashCode()
				^ this.WrapMode.GetHashCode()
				^ this.BlendMode.GetHashCode()
				^ this.Angle.GetHashCode()
				^ this.Rectangle.GetHashCode()
				^ this.Colors.GetSeqenceHashCode();
			// A null image method contributes nothing to the hash.
			if (this.ImageMethod != null) {
				code ^= this.ImageMethod.GetHashCode();
			}
			return code;
		}

	}
}
