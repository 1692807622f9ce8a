/*
 * Chart kinds built from the drawing-method bits below.
 */
using System;

namespace PelsaVan.Drawing
{
    [Flags]
    public enum ChartType
    {
        Plot = 0x00, Line = 0x01, Conter = 0x08, Histgram = 0x09, Lader = 0x05, FilledLader = 0x0D,
        Plot3D = 0x04, Edge3D = 0x0C,

        /* 描画方法 */
        TypeXTextValue = 0x0001, /* ラベル文字列の取得または座標値による上書き */
        TypeNoXYGrid = 0x0004, /* 非矩形 */
        TypeFilledItems = 0x0008, /* Plot以外で塗りつぶし */
    
        /* 大量データでの計算方法変更 */
        TypeManyData = 0x0080,
    }
}
