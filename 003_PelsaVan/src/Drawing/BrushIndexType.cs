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
    }
}
