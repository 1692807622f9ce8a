/*
 * Flags for where a point lies on a screen's edges, with masks HorizonalLv and VerticalLv over
 * higher bits.
 */
using System;

namespace PelsaVan.Windows.Forms
{
    [Flags]
    public enum ScreenEdgeKinds
    {
        NotEdge = 0x0000,
        HorizonalEdge = Left, HorizonalPlus = 0x02, VerticalEdge = Top, VerticalPlus = 0x08,
        /// <summary>
        /// Right (0x3) is Left plus HorizonalPlus, and Bottom (0xC) is Top plus VerticalPlus. So
        /// masking with CheckHorizonalEdge yields NotEdge, Left or Right.
        /// </summary>
        Left = 0x0001, Right = 0x0003, Top = 0x0004, Bottom = 0x000C, 
        TopLeft = Left | Top, TopRight = Right | Top, BottomLeft = Left | Bottom, BottomRight = Right | Bottom,
        CheckHorizonalEdge = Left | Right, CheckVerticalEdge = Top | Bottom, CheckEdge = CheckHorizonalEdge | CheckVerticalEdge,
        HorizonalLv1 = 0x1000, 
        HorizonalLv = 0xFF00, VerticalLv = 0xFF0000,
    }
}
