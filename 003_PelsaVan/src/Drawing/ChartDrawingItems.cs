/*
 * Flags naming which extra parts a chart draws: axes, coloring bars, series legend parts and a
 * time scale, each on its own bit.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum ChartDrawingItems
    {
        None =0,
        AxisX = 0x1000, AxisY = 0x2000, AxisLader = 0x8000, AxisX2nd = 0x1_0000, AxisY2nd = 0x2_0000,
        ColoringBar = 0x0001, ColoringBarForPlot = 0x0002, ColoringBarForLine = 0x0004,
        ColoringBarSub = 0x0008, ColoringBarForPlotSub = 0x0010, ColoringBarForLineSub = 0x0020,
        LegendSeries = 0x0100, LegendSeriesFill = 0x0200, LegendSeriesLine = 0x0400, LegendSeriesPlot = 0x0800,
        
        TimeScale = 0x80_0000,
    }
}
