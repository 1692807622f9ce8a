/*
 * Pen index: a dash style in the low three bits, plus Twin and Wide flags.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum PenIndexType
    {
        /* DashStyles */
        Solid = 0, Dash, Dot, DashDot, DashDotDot, DashDash, DotDot, LongDash,
        /* Fraction */
        Twin = 0x08,
        Wide = 0x10,
        Max = 0x20, Undefined = -1,
    }
}
