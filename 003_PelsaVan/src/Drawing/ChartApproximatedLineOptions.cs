/*
 * Flags for a chart's fitted line. The fitting method sits in the low bits, and MinimizingXError
 * (0x03) holds both other method bits. The line's rank is read through LineRankMask.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum ChartApproximatedLineOptions
    {
        /* 最小誤差方式 */
        NoApproximatedLine = 0x00, MinimizingYError = 0x01, MinimizingXError = 0x03,
        /* 距離最小化 */ MinimizingDistance = 0x02,
        DrawForAllSeries = 0x0010,
        /* その次数。 */
        LineRank1 = 0x00, LineRank2 = 0x0100, LineRank3 = 0x0200,
        /* ランク選択マスク */
        LineRankMask = 0x0F00,
        /* 単回帰*/
        SingleRegression = 0x0001, 
        /* 固有ベクトル*/ Eigenvector = 0x0002,
        /* 採用方法相関&t分布 */ CorrelationTTest = 0x10000
    }
}
