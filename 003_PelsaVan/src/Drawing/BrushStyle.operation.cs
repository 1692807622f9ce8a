/*
 * Exposes the style's settings as properties. Every setter first calls SetCache(), disposing the
 * cached brush, so the next CreateBrush builds a fresh one. Color and Color2 are views of the
 * first two entries of the colour list. ImageMethod stores a static image factory and also runs it
 * to obtain the image.
 */
namespace PelsaVan.Drawing {
	using System;
	using System.Linq;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Drawing.Drawing2D;
	using System.Reflection;
	using System.Linq.Expressions;
	using PelsaVan.Reflection;
	sealed partial class BrushStyle : DrawingStyle<BrushStyle>.Extended {

		public BrushStyleType Type { get { return this._type; } set { SetCache(); this._type = value; } }

		public HatchStyle? Hatch { get { return this._hatch; } set { SetCache(); this._hatch = value; } }

		public WrapMode? WrapMode { get { return this._wrap; } set { SetCache(); this._wrap = value; } }

		public ColorBlendMode? BlendMode { get { return this._blend; } set { SetCache(); this._blend = value; } }

		public Single Angle { get { return this._angle; } set { SetCache(); this._angle = value; } }

		public RectangleF Rectangle { get { return this._rect; } set { SetCache(); this._rect = value; } }

		/// <summary>
		/// Element 0 of the colour list, or null when the list is null or empty.
		/// </summary>
		public Color? Color {
			get {
				return this.ColorsArray != null && this.ColorsArray.Length >= 1 ? this.ColorsArray[0] : (Color?)null;
			}
			// Setting null drops the whole colour list, not just the first entry; setting a value
			// while the list is null or empty creates a one-element list.
			set {
				SetCache();
				if (value != null) {
					if (this.ColorsArray != null && this.ColorsArray.Length >= 1) {
						this.ColorsArray[0] = value.Value;
					}
					else {
						this.Colors = TypeInference.Array(value.Value);
					}
				}
				else {
					this.Colors = null;
				}
			}
		}

		public Color? Color2 {
			get {
				return this.ColorsArray != null && this.ColorsArray.Length >= 2 ? this.ColorsArray[1] : (Color?)null;
			}
			// With one colour the value is appended. With none, both entries are set to it, so
			// Color changes too. Null truncates the list to its first colour and leaves shorter
			// lists alone.
			set {
				SetCache();
				if (value != null) {
					if (this.ColorsArray != null && this.ColorsArray.Length >= 2) {
						this.ColorsArray[1] = value.Value;
					}
					else if (this.ColorsArray != null && this.ColorsArray.Length == 1) {
						this.Colors = this.ColorsArray.ConcatItem(value.Value);
					}
					else {
						this.Colors = TypeInference.Array(value.Value, value.Value);
					}
				}
				else {
					if (this.ColorsArray != null && this.ColorsArray.Length >= 2) {
						this.Colors = this.ColorsArray.Take(1);
					}
				}
			}
		}

		private Color[] ColorsArray { get { return this._colors; } }

		public IEnumerable<Color> Colors {
			get {
				return this._colors != null ? this._colors.ToEnumerable() : null;
			}
			set {
				SetCache();
				if (value != null) {
					// ToArray stores a new array, so later changes to the source sequence do not
					// reach the style.
					this._colors = value.ToArray();
				}
				else {
					this._colors = null;
				}
			}
		}

		public MethodInfo ImageMethod {
			get { return this._image_ref; }
			set {
				SetCache();
				if (this.Image != null) {
					this.Image.Dispose();
				}
				this._image = null;
				this._image_ref = null;
				// Only static, parameterless methods whose return type passes the Inherits check
				// against Image are accepted. The reference is kept only if invoking the method
				// yields a non-null Image; an exception is reported through Checker.Inform and
				// leaves both fields null.
				if (value != null && value.IsStatic && value.GetParameters().Length == 0 && value.ReturnType.Inherits(typeof(Image))) try {
						this._image = value.Invoke(null, null) as Image;
						if (this.Image != null) {
							this._image_ref = value;
						}
					}
					catch (Exception ex) {
						Checker.Inform(ex);
					}
			}
		}

		public Image Image {
			get {
				return this._image;
			}
		}

		/// <summary>
		/// Resolves the expression to a method or, failing that, to a property getter and assigns
		/// it to ImageMethod; returns whether it was accepted.
		/// </summary>
		public Boolean SetImage(Expression<Func<Object>> imageGetter) {
			Checker.ArgumentNotNull(imageGetter, 1);
			MethodInfo method = PelsaVan.ModuleInfo.GetMethod(imageGetter);
			PropertyInfo property = PelsaVan.ModuleInfo.GetProperty(imageGetter);
			this.ImageMethod = method ?? (property != null ? property.GetGetMethod() : null);
			return this.ImageMethod != null;
		}

	}
}
