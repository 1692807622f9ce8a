namespace PelsaVan.Drawing
{
    public enum BrushIndexType
    {
        /* rate */ Horizontal, Vertical, Diagonal, Diagonal2, Cross, 
        /* pallet */ Rainbow, Gradient, 
        /* single-color */ Solid,
        /// <summary>
        /// Max counts the real entries and is meant for loops and array sizes; Undefined sits
        /// outside that range.
        /// </summary>
        Max, Undefined = -1,
        /* hatch (values of System.Drawing.Drawing2D.HatchStyle, taken by SetIndex as the hatch) */
        LargeGrid = 4, VerticalHorizontalHatch = 4, LargeCheckeredPattern = 50, Outline = 51,
    }
}
