/*
 * Flags for drawing a shape: the low two bits close or fill it, and higher bits pick curves.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum DrawMode
    {
        Default = 0,
        /* Line */
        Closed = 1, FillAlternate = 2, FillWinding = 3,
        /* Curve */
        SplineCurve = 0x10, BezierCurve = 0x20,
        /* Figure */
        PieRadiation = 0x30
    }
}
