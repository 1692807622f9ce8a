/*
 * Turns the settings into a GDI+ brush and maps brushes back into settings. CreateBrush returns
 * the cached brush when there is one. Brushes that do not depend on the given outline points are
 * stored through SetCache and owned by the style; outline-dependent ones are returned uncached.
 * RemakedColors spreads the colour list evenly along the outline for a path gradient. Draw builds
 * one brush per defined style and hands each to a callback.
 */
namespace PelsaVan.Drawing {
	using System;
	using System.Linq;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Drawing.Drawing2D;
	using System.Linq.Expressions;
	using Math = System.Math;
	sealed partial class BrushStyle : DrawingStyle<BrushStyle>.Extended {

		public Brush CreateBrush(PointF[] points = null) {
			// The cache ignores points: a cached brush is returned even when a different outline
			// is passed.
			if (this._cache != null) {
				return this._cache;
			}
			Boolean remakedBrush = false;
			// Texture needs an image; without one, this type falls through to the solid brush at
			// the end.
			if (this.Type == BrushStyleType.Texture && this.Image != null) {
				TextureBrush textureBrush;
				// A valid rectangle selects the part of the image used as the tile.
				if (this.Rectangle.IsValid()) {
					textureBrush = new TextureBrush(this.Image, this.Rectangle);
				}
				else {
					textureBrush = new TextureBrush(this.Image);
				}
				if (this.WrapMode != null) {
					textureBrush.WrapMode = this.WrapMode.Value;
				}
				if (this.Angle.IsNormal()) {
					textureBrush.RotateTransform(this.Angle);
				}
				return SetCache(textureBrush);
			}
			// remakedBrush marks a result that depends on points, so it is returned without
			// caching. It stays set even if later code builds a linear gradient or solid brush
			// instead.
			if (this.Type == BrushStyleType.PathGradient && this.ColorsArray != null && this.ColorsArray.Length >= 2) {
				remakedBrush = true;
				// At least two valid points are required; otherwise the code falls back to a
				// linear gradient or a solid brush.
				if (points != null && points.Where(p => p.IsValid()).Skip(1).Any()) {
					var remakedPoints = points;
					// When the outline has zero total length, RemakedColors returns nulls, and a
					// solid brush of the first colour is used.
					var remakedColors = this.RemakedColors(points, out remakedPoints);
					if (remakedColors != null) {
						var pathGradientBrush = new PathGradientBrush(remakedPoints);
						pathGradientBrush.SurroundColors = remakedColors;
						if (this.WrapMode != null) {
							pathGradientBrush.WrapMode = this.WrapMode.Value;
						}
						return pathGradientBrush;
					}
					return new SolidBrush(this.ColorsArray[0]);
				}
			}
			Color foreColor = this.Color ?? DrawingMaterials.DefaultColor;
			Color backColor = this.Color2 ?? System.Drawing.Color.FromArgb(0);
			// && binds tighter than ||, so a linear gradient is tried for LinearGradient always
			// and for PathGradient only when the colours differ. Equal colours for either type end
			// with the solid brush.
			if (this.Type == BrushStyleType.LinearGradient || this.Type == BrushStyleType.PathGradient && foreColor != backColor) {
				if (foreColor != backColor) {
					Single floodAngle = 0.0f;
					RectangleF rectangle = this.Rectangle;
					// Without a stored rectangle, the gradient is fitted to the bounds and
					// direction of the points, or to a 1000 by 1000 square when none are usable,
					// and is then not cached.
					if (!rectangle.IsValid()) {
						remakedBrush = true;
						if (points != null) {
							rectangle = points.ExistingArea();
							floodAngle = points.Angle().Valid(floodAngle);
						}
						if (!rectangle.IsValid()) {
							rectangle = new RectangleF(0, 0, 1000, 1000);
						}
					}
					var linearGradientBrush = new LinearGradientBrush(rectangle, foreColor, backColor, this.Angle.Valid(floodAngle));
					if (this.WrapMode != null) {
						linearGradientBrush.WrapMode = this.WrapMode.Value;
					}
					if (this.BlendMode != null) {
						// Gamma correction is on only for RgbGammaCorrection; any other blend mode
						// turns it off.
						linearGradientBrush.GammaCorrection = this.BlendMode.Value == ColorBlendMode.RgbGammaCorrection;
					}
					if (!remakedBrush) {
						return SetCache(linearGradientBrush);
					}
					return linearGradientBrush;
				}
			}
			if (this.Type == BrushStyleType.Hatch && foreColor != backColor) {
				// Hatch falls back to HatchStyle.Cross; equal fore and back colours give a solid
				// brush instead.
				return SetCache(new HatchBrush(this.Hatch ?? HatchStyle.Cross, foreColor, backColor));
			}
			var solidBrush = new SolidBrush(foreColor);
			if (!remakedBrush) {
				return SetCache(solidBrush);
			}
			return solidBrush;
		}

		/// <summary>
		/// Builds matched surround points and colours for a path gradient. Colour stops are placed
		/// at even fractions of the outline's length and merged, in order of position, with the
		/// outline's vertices. A stop between vertices gets a point on its segment; a vertex
		/// between stops gets a colour blended between them with BlendMode, Lab by default. The two
		/// ends are shared, hence colours plus points minus two entries.
		/// </summary>
		private Color[] RemakedColors(PointF[] points, out PointF[] remakedPoints) {
			Int32 cpCount = this.ColorsArray.Length + points.Length - 2;
			var resColors = new Color[cpCount];
			var resPoints = remakedPoints = new PointF[cpCount];
			// dists[i] is the cumulative length from the first point to points[i + 1]; its last
			// entry is the total length.
			var dists = points.ZipOffset(0, 1)
				.Select(span => {
					return new SizeF(span[1].X - span[0].X, span[1].Y - span[0].Y);
				}).Select(dist => (Single)Math.Sqrt(dist.Width * dist.Width + dist.Height * dist.Height))
				.SelectWithPrevious(first => first, (seed, next) => seed + next, 0f).ToArray();
			var totalDist = dists[dists.Length - 1];
			// A zero-length outline cannot be divided, so both results are null.
			if (totalDist <= Single.Epsilon) {
				remakedPoints = null;
				return null;
			}
			var colorRange = 0.0f;
			var distRange = 0.0f;

			Int32 cpInd = 0;
			Int32 colorInd = 0;
			Int32 pointInd = 0;

			resColors[cpInd] = ColorsArray[colorInd];
			resPoints[cpInd] = points[pointInd];

			var miss = new HashSet<Int32>();
			// Example: colours [R,G,B] and points p0, p1, p2 with segment lengths 1 and 3 give 4
			// entries and dists [1,4]. Step 1: the next stop is at 0.5 and the next vertex at
			// 0.25, so entry 1 is p1 with R blended halfway to G. Step 2: stop 0.5, vertex 1.0, so
			// entry 2 is G, a third of the way from p1 to p2. The loop then ends and entry 3
			// becomes B at p2.
			while (colorInd < ColorsArray.Length - 1 && pointInd < dists.Length - 1 || colorInd < ColorsArray.Length - 2) {
				++cpInd;
				var colorPart = (Single)(colorInd + 1) / (ColorsArray.Length - 1);
				var distPart = dists[pointInd] / totalDist;
				// When a stop falls on a vertex, both indexes advance and the entry is written
				// twice to fill the slot the shared position saves. The duplicate index is
				// recorded in miss and removed at the end.
				if (Math.Abs(colorPart - distPart) <= 1.4012985e-35f) {
					++colorInd;
					colorRange = colorPart;
					++pointInd;
					distRange = distPart;
					resColors[cpInd] = ColorsArray[colorInd];
					resPoints[cpInd] = points[pointInd];
					++cpInd;
					resColors[cpInd] = ColorsArray[colorInd];
					resPoints[cpInd] = points[pointInd];
					miss.Add(cpInd);
				}
				else if (colorPart < distPart) {
					++colorInd;
					colorRange = colorPart;
					resColors[cpInd] = ColorsArray[colorInd];
					resPoints[cpInd] = points[pointInd].Toward(points[pointInd + 1], (colorPart - distRange) / (distPart - distRange));
				}
				else {
					++pointInd;
					distRange = distPart;
					resPoints[cpInd] = points[pointInd];
					resColors[cpInd] = ColorsArray[colorInd].Toward(ColorsArray[colorInd + 1], (distPart - colorRange) / (colorPart - colorRange), this.BlendMode ?? ColorBlendMode.Lab);
				}
			}
			// The last entry is always the last colour at the last point, whatever the loop left
			// there.
			resColors[cpCount - 1] = ColorsArray[ColorsArray.Length - 1];
			resPoints[cpCount - 1] = points[points.Length - 1];
			if (miss.Count > 0) {
				resColors = resColors.Where((_, i) => !miss.Contains(i)).ToArray();
				remakedPoints = resPoints.Where((_, i) => !miss.Contains(i)).ToArray();
			}
			return resColors;
		}

		/// <summary>
		/// Copies the settings a GDI+ brush exposes; settings its brush type lacks keep their
		/// current values, and a texture brush's image is not taken over.
		/// </summary>
		public void OverwritedBy(Brush brush) {
			if (brush is SolidBrush) {
				this.Color = (brush as SolidBrush).Color;
				this.Type = BrushStyleType.Solid;
			}
			if (brush is PathGradientBrush) {
				this.Colors = (brush as PathGradientBrush).SurroundColors;
				this.WrapMode = (brush as PathGradientBrush).WrapMode;
				this.Type = BrushStyleType.PathGradient;
			}
			if (brush is LinearGradientBrush) {
				var point = brush as LinearGradientBrush;
				this.Color2 = point.LinearColors[1];
				this.Color = point.LinearColors[0];
				this.WrapMode = point.WrapMode;
				this.Rectangle = point.Rectangle;
				// GammaCorrection maps to RgbGammaCorrection, or to the enum's default value when
				// it is off.
				this.BlendMode = point.GammaCorrection ? ColorBlendMode.RgbGammaCorrection : default(ColorBlendMode);
				this.Type = BrushStyleType.LinearGradient;
			}
			if (brush is HatchBrush) {
				this.Hatch = (brush as HatchBrush).HatchStyle;
				this.Color2 = (brush as HatchBrush).BackgroundColor;
				this.Color = (brush as HatchBrush).ForegroundColor;
				this.Type = BrushStyleType.Hatch;
			}
			if (brush is TextureBrush) {
				this.WrapMode = (brush as TextureBrush).WrapMode;
				this.Type = BrushStyleType.Texture;
			}
		}

		/// <summary>
		/// Creates a brush from each style DefinedStyles yields, with the same points, and passes
		/// it to draw. Brushes are not disposed here; a cached one stays owned by its style, which
		/// disposes it on the style's next change.
		/// </summary>
		public void Draw(Action<Brush> draw, PointF[] points = null) {
			Checker.ArgumentNotNull(draw, 1);
			foreach (Brush brush in DefinedStyles().Select(s => s.CreateBrush(points))) {
				draw(brush);
			}
		}

	}
}
