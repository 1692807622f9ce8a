/*
 * Kinds of brush fill; Undefined is zero, so it is the default.
 */
namespace PelsaVan.Drawing
{
    public enum BrushStyleType
    {
        Undefined,
        Solid,
        LinearGradient,
        PathGradient,
        Texture,
        Hatch,
    }
}
