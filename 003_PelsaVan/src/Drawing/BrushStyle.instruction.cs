/*
 * Configures the style from a numeric colour index and a brush index type, where the type modulo 8
 * picks solid, rainbow, gradient or hatch.
 */
namespace PelsaVan.Drawing {
	using System;
	using System.Linq;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Linq.Expressions;
	sealed partial class BrushStyle : DrawingStyle<BrushStyle>.Extended {

		public void SetIndex(Int32 color = -1, BrushIndexType type = BrushIndexType.Undefined) {
			if (color >= 0) {
				Color = PelsaVan.Drawing.Colors.FromIndex(color, 16, 144, 1);
			}
			// Only the remainder modulo 8 selects the case, but the hatch branch casts the full
			// value to HatchStyle.
			if (type > BrushIndexType.Undefined) {
				switch ((BrushIndexType)((Int32)type % 8)) {
					case BrushIndexType.Solid:
						Type = BrushStyleType.Solid;
						break;
					case BrushIndexType.Rainbow: {
						Type = BrushStyleType.PathGradient;
						Color color2 = Color ?? System.Drawing.Color.Red;
						color2 = PelsaVan.Drawing.Colors.AddHsv(color2, -64, 128, 0);
						// Rainbow gives five colours: the first is the current colour (or red)
						// shifted by AddHsv, and each next one is shifted again by 42 on the first
						// component.
						Colors = Sequence.For(color2, null, c => PelsaVan.Drawing.Colors.AddHsv(c, 42, 0, 0)).Take(5); }
						break;
					case BrushIndexType.Gradient:
						Type = BrushStyleType.PathGradient;
						Color2 = Color2 ?? System.Drawing.Color.FromArgb(0);
						break;
					default:
						Type = BrushStyleType.Hatch;
						Hatch = (HatchStyle)type;
						// The previous first colour becomes the second (background) colour, and
						// the old second colour, or transparent black, becomes the first.
						Color? previous = Color2; Color2 = Color; Color = previous ?? System.Drawing.Color.FromArgb(0);
						break;
				}
			}
		}


	}
}
