/*
 * Flags for a chart's display: where the title goes, the color bar direction, and which forms are
 * left out.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum ChartFormatOptions
    {
        /// <summary>
        /// HorizonalColorBar is zero, so the bar is horizontal unless VerticalColorBar or
        /// NoColorBar is set.
        /// </summary>
        Default = 0x00,

        /* 表示 */
        /* 軸最表示 */
        AxisTopMost = 0x0001,

        /* タイトル下置き */
        TitleLocateBottom = 0x0002,

        /* タイトル非表示 */
        NoTitle = 0x0004,

        /* カラーバー方向 */
        HorizonalColorBar = 0x00, VerticalColorBar = 0x10, NoColorBar = 0x20,
        
        /* 各描画形式 */
        NoLegent = 0x0080, NoPlot = 0x0100, NoLine = 0x0200, NoSeriesLine = 0x0400,

        ValueText = 0x0800,
    }
}
