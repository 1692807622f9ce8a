using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum ChartAxialFormatOptions
    {
        Default = 0x00,
        /* 軸合わせ手動 */
        ManualAlignment = 0x20,
        /* 軸なし */
        NoLabel = 0x001, /* ValueRange */ NoValueLabel = 0x002, /* UnitLabel*/ NoUnitLabel = 0x004,
        /// <summary>
        /// Sets the same bits as NoScaleMainLines | NoScaleSubLines.
        /// </summary>
        NoScaleLines = 0x8 + 0x10,
        NoScaleMainLines = 0x008, NoScaleSubLines = 0x10,
    }
}
