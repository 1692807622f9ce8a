/*
 * Color spaces for mixing; Hsv is 4, so values 2 and 3 are skipped.
 */
namespace PelsaVan.Drawing
{
    public enum ColorBlendMode
    {
        Rgb = 0x0, RgbGammaCorrection,
        Hsv = RgbGammaCorrection + 3, HsvForward, HsvReverse,
        /// <summary>CIE L*a*b* 色空間で混合します。</summary>
        Lab
    }

}
