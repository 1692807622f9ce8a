/*
 * Kinds of chart axis, numbered 0 to 31, so every kind fits within the five bits of TypeMask.
 */
namespace PelsaVan.Drawing
{
    public enum ChartAxisType
    {
        Default,
        X, Y, Z, Color, PlotType, PlotSize, PlotColor,
        LineStartX, LineStartY, LineEndX, LineEndY, LineType, LineWidth, LineColor,
        Time,
        Series,
        SubX, SubY, SubZ, SubColor, PlotSubType, PlotSubSize, PlotSubColor,
        LineStartZ, LineEndZ = 26,
        /// <summary>
        /// Numbering restarts at 24 here, so LineSubStartX equals LineStartZ and LineSubEndX equals
        /// LineEndZ (26).
        /// </summary>
        LineSubStartX = 24, LineSubStartY, LineSubEndX, LineSubEndY, LineSubType, LineSubWidth, LineSubColor,
        SubTime,
        TypeMask = 0x001F,
    }
}
