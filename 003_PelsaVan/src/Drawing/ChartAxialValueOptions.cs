/*
 * Flags for how an axis's values are set; zero leaves the scale to be worked out automatically.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum ChartAxialValueOptions
    {
        /* 軸自動計算 */
        Default = 0x00,
        /* 値反転 */
        ReverseValue = 0x01,
        /* 軸を端の値に均等に配置 */
        DisperseValues = 0x10,
        /* 軸値、手動計算 */
        ManualScale = 0x100,
        /// <summary>
        /// Each fix flag has its own bit from 0x1000 up, so fixes combine freely.
        /// </summary>
        MaximumFix = 0x1000, MinimumFix = 0x2000,SpanFix = 0x4000, ScaleFix = 0x8000,
        LabelIntervalFix = 0x1_0000, MainIntervalFix = 0x2_0000, ScaleIntervalFix = 0x4_0000, FormatFix = 0x8_0000,
    }
}
