/*
 * Marker figure index: the shape number (0 to 15) sits below 0x10. Higher bits add outline style,
 * hatch, size and rotation.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum FigureIndexType
    {
        Edged = 0x30, LineOnly = 0x20, Alternate = 0x10,
        Triangle = 3, Diamond, Pentagon, Hexagon, Heptagon, Octagon, Nonagon, Dectagon,
        Elipse = 0, HeptaStar3, OctaStar3,
        Star = 0x0B, HexaStar, HeptaStar, OctaStar, NonaStar,
        TwinLineHorizontalHatch = 0x40, WideLineVerticalHatch = 0x80,
        Large = 0x100, Rotate = 0x200,
        /// <summary>
        /// Max is Rotate &lt;&lt; 1, 0x400, one past the highest flag.
        /// </summary>
        ShapeMax = 0x40, Max = Rotate << 1, Undefined = -1,
    }
}
