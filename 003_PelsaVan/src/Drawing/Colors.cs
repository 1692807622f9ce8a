/*
 * Color helpers, written as extension methods on System.Drawing.Color, that work with several
 * color models: an integer hue circle of 0–255 split into six sectors, full-range YCbCr, linear
 * RGB, CIE XYZ for D65 and D50 whites, and CIE L*a*b*. The HSV-based operations (AddHsv, Toward,
 * MakeContrast, FromIndex and the HSV distances) run Color → ToHsv → public RgbtoHsv. That method
 * sorts the channels into max, mid and min for a private helper. The callers then adjust the three
 * integers and return through FromHsv → HsvtoRgb, which reverses the sort. The XYZ and Lab paths
 * linearize bytes with the gamma pair and multiply by matrices that the static constructor builds
 * once and every call shares.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace PelsaVan.Drawing
{
    using Color = System.Drawing.Color;
    using SpatialVector = Numerics.Matrixes.SpatialVector;
    using SpatialMatrix = Numerics.Matrixes.SpatialMatrix;
    using ComponentModel;

    /// <summary>
    /// 色に関する操作を提供する静的クラスです。
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// 色相を6等分した1区間の幅を表す定数です。
        /// </summary>
        private const int __hue_size = 42 + 1;
        /// <summary>
        /// Sector boundaries of the hue circle, evaluated left to right as (k*256)/6 with
        /// truncation: 42, 85, 128, 170 and 213. Red sits at 0, yellow at 42, green at 85, cyan at
        /// 128, blue at 170 and magenta at 213. __hue_size (43) is one more than __hue_1, and the
        /// helpers use 43 as the sector width in some sectors and 42 in others, chosen by their
        /// plus flag.
        /// </summary>
        private const int __hue_0 = 0 * __hue_size;
        private const int __hue_1 = 1 * 256 / 6;
        private const int __hue_2 = 2 * 256 / 6;
        private const int __hue_3 = 3 * 256 / 6;
        private const int __hue_4 = 4 * 256 / 6;
        private const int __hue_5 = 5 * 256 / 6;

        /// <summary>
        /// 色の相互チェックを行います。
        /// </summary>
        /// <remarks>
        /// ReferenceEqualsメソッド追加のためにオーバーライドができません。
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            // Declared with new so the static class exposes its own forwarder, which only calls
            // Object.Equals; EditorBrowsable.Never hides it from editor completion lists.
            return Object.Equals(objA, objB);
        }

        /// <summary>
        /// 色の参照の一致を確認します。
        /// </summary>
        /// <remarks>
        /// ReferenceEqualsメソッド追加のためにオーバーライドができません。
        /// </remarks>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// 色を指定されたインデックスに応じて彩度を変更した色を取得します。
        /// </summary>
        /// <param name="color">指定する色が統一色であるか否かに依存しない効果が得られる。</param>
        /// <param name="index">
        /// 指定した色から彩度を変更した色を求める整数索引を指定します。
        /// 一定の間隔があるように配慮されます。
        /// 指定した色がクロマトキーが視認しやすい値であるとき、効果が得られやすくなる。
        /// </param>
        /// <param name="seriesCount">
        /// 何色の色系列を用意するか。一定の間隔があるように配慮される。
        /// seriesCount - 1 以下の値に indexを制限するよう配慮される。
        /// </param>
        /// <param name="hueLevel">用意する色相差(min=0色相環12等分、max=128色相環反対色)</param>
        /// <param name="valueLevel">用意する明度差(-255暗い～255明るい)</param>
        /// <returns>色</returns>
        /// <seealso cref="AddHsv"/>
        public static Color DivideColor(this Color color, int index, int seriesCount, int hueLevel = 12, int valueLevel = 64)
        {
            // A series count of zero returns the color unchanged and keeps the divisions below
            // from dividing by zero.
            if (seriesCount == 0) { return color; }
            // The factor (2*index+1−seriesCount)/seriesCount places the indexes symmetrically
            // around zero. With seriesCount 3 and hueLevel 12, indexes 0, 1 and 2 give −24/3 = −8,
            // 0 and 24/3 = 8. Integer division truncates toward zero, so valueLevel 64 gives −42,
            // 0 and 42. index is not limited, so an index past seriesCount−1 just extends the
            // spread.
            int hueDif = hueLevel * (2 * index + 1 - seriesCount) / seriesCount;
            int valueDif = valueLevel * (2 * index + 1 - seriesCount) / seriesCount;
            // Saturation is left unchanged; AddHsv wraps the hue and limits the value.
            color = color.AddHsv(hueDif, 0, valueDif);
            return color;
        }

        /// <summary>
        /// 色の色相を変更しながら明度を季節や日周期に応じた項に沿ったように調整する。
        /// </summary>
        /// <remarks>
        /// <para>色相が一周すると明度が一周するのでクロマトキー用の色に使いやすくなる。</para>
        /// </remarks>
        /// <param name="color">対象の色。</param>
        /// <param name="hue">色相差分(-255～255)</param>
        /// <param name="sat">彩度差分(-255～255)。無変更は0</param>
        /// <param name="val">明度差分(-255～255)。無変更は0</param>
        /// <returns>色。</returns>
        public static Color AddHsv(this Color color, int hue, int sat = 0, int val = 0)
        {
            // アルファについて
            var alpha = color.A;
            // HSVに変換
            int h = 0, s, v;
            // h starts at 0 because RgbtoHsv keeps the incoming h only for gray colors (all
            // channels equal), so grays read as hue 0.
            color.ToHsv(ref h, out s, out v);
            // The hue sum is not limited: HsvtoRgb masks it with 0xFF, so 250+10 wraps to 4 and
            // 0−5 to 251. Saturation and value are limited to 0–255, and the color is first built
            // opaque.
            Color result = FromHsv(h + hue, (s + sat).Limit(0, 255), (v + val).Limit(0, 255), 255);
            // アルファ再計算
            result = result.AddRgbA(0, 0, 0, alpha - result.A);
            return result;
        }

        /// <summary>
        /// 各成分を指定された数値だけ調整した色を取得します。
        /// </summary>
        /// <param name="color">色</param>
        /// <param name="rDif">赤</param>
        /// <param name="gDif">緑</param>
        /// <param name="bDif">青</param>
        /// <param name="aDif">不透明度</param>
        /// <returns>色</returns>
        public static Color AddRgbA(this Color color, int rDif, int gDif, int bDif, int aDif = 0)
        {
            // Each channel is limited to 0–255 after the addition, so oversized adjustments
            // saturate instead of making Color.FromArgb throw ArgumentException; alpha comes first
            // in FromArgb's parameter order.
            var result = Color.FromArgb(
                 (color.A + aDif).Limit(0, 255),
                 (color.R + rDif).Limit(0, 255),
                 (color.G + gDif).Limit(0, 255),
                 (color.B + bDif).Limit(0, 255));
            return result;
        }


        /// <summary>
        /// 標準的なsRGB電圧を表す正規化を行います。
        /// </summary>
        /// <param name="value01">(0:黒 1:白)</param>
        /// <returns>0～1の間の値</returns>
        private static Double sRGBGamma(Double value01)
        {
            // Linear-to-encoded curve: a straight line of slope 32 up to sRGB.LessValue and a
            // 1/2.2 power above it. At 0.00174 the line gives about 0.0557 and the power gives
            // about the same, so the pieces meet there. That output matches the sRGB.LessValueInv
            // threshold used by the inverse.
            if (value01 <= sRGB.LessValue)
            {
                return 32.0 * value01;
            }
            else
            {
                return Math.Pow(value01, sRGB.GammaInv);
            }
        }

        /// <summary>
        /// 標準的なsRGB電圧から標準的なsRGB電圧を表す正規化を解除を行います。
        /// </summary>
        /// <param name="value01">(0:黒 1:白)</param>
        /// <returns>0～1の間の値</returns>
        private static Double sRGBGammaInv(Double value01)
        {
            // Inverse of sRGBGamma: divide by 32 below LessValueInv and raise to 2.2 above it, so
            // a round trip returns the input up to floating-point error.
            if (value01 <= sRGB.LessValueInv)
            {
                return value01 / 32.0;
            }
            else
            {
                return Math.Pow(value01, sRGB.Gamma);
            }
        }

        /// <summary>
        /// RGB(0～255)であるColor型をRGBのSpatialVector型(0.0～1.0)に変換します。
        /// </summary>
        /// <param name="srgb">色</param>
        /// <returns>色の位置</returns>
        public static SpatialVector SRgbToRgb(this Color srgb)
        {
            // Each byte is scaled to 0–1 before linearizing, so the vector holds linear components
            // in 0–1 for any input color; alpha is dropped.
            Double r = sRGBGammaInv(srgb.R / 255.0);
            Double g = sRGBGammaInv(srgb.G / 255.0);
            Double b = sRGBGammaInv(srgb.B / 255.0);
            var result = new SpatialVector(r, g, b);
            return result;
        }

        /// <summary>
        /// RGB(0.0～1.0)のSpatialVectorからRGB(0～255)であるColor型に変換します。
        /// </summary>
        /// <param name="rgb">位置</param>
        /// <returns>色</returns>
        public static Color RgbTosRgb(this SpatialVector rgb)
        {
            // The cast truncates toward zero, so a component that encodes to 0.999 becomes 254,
            // not 255.
            int r = (int)(sRGBGamma(rgb.X) * 255.0);
            int g = (int)(sRGBGamma(rgb.Y) * 255.0);
            int b = (int)(sRGBGamma(rgb.Z) * 255.0);
            Byte a = 255;
            // A component outside 0–255 is limited into range and the whole color gets alpha 0, so
            // callers can detect an out-of-gamut conversion by A == 0. A negative linear value
            // takes the linear piece (−0.01 → −0.32 → −81) and is caught here.
            if ((r < 0) || (0x100) <= r)
            {
                r = r.Limit(0, 255);
                a = 0;
            }
            if ((g < 0) || (0x100) <= g)
            {
                g = g.Limit(0, 255);
                a = 0;
            }
            if ((b < 0) || (0x100) <= b)
            {
                b = b.Limit(0, 255);
                a = 0;
            }
            var result = Color.FromArgb(a, r, g, b);
            return result;
        }

        /// <summary>
        /// ガンマ補正率。
        /// </summary>
        private static class sRGB
        {
            /// <summary>
            /// 比例部分となる最大値。
            /// </summary>
            public const Double LessValue = 0.00174;
            /// <summary>
            /// 比例部分となる最大値。
            /// </summary>
            public const Double LessValueInv = 0.0556;
            /// <summary>
            /// 累乗部分のガンマ値。
            /// </summary>
            public const Double Gamma = 2.2;
            /// <summary>
            /// 累乗部分のガンマ値の逆数。
            /// </summary>
            public const Double GammaInv = 1.0 / 2.2;
        }

        /// <summary>
        /// 白色点D65に基づくマトリクスM65と逆行列M65invです。
        /// </summary>
        private static readonly SpatialMatrix _m65;
        private static readonly SpatialMatrix _m65_inv;
        /// <summary>
        /// The D50 white reference: it scales the D50 matrix in the static constructor and
        /// normalizes X, Y and Z in both Lab conversions.
        /// </summary>
        private static readonly SpatialVector _n50 = new SpatialVector(0.9642, 1.000, 0.8249);
        private static readonly SpatialMatrix _m50;
        private static readonly SpatialMatrix _m50_inv;

        /// <summary>
        /// 静的初期化子です。
        /// </summary>
        static Colors()
        {
            // sRGBの値
            var R = new SpatialVector(0.6400, 0.3300, 0.0300);
            var G = new SpatialVector(0.3000, 0.6000, 0.1000);
            var B = new SpatialVector(0.1500, 0.0600, 0.7900);
            // Each vector holds one primary's chromaticity coordinates; the matrix of the three is
            // the unscaled primaries matrix.
            var m = new SpatialMatrix(R, G, B);
            var white = new SpatialVector(0.95046, 1.0, 1.08906);
            // Per-primary scale factors come from the inverse primaries matrix and the D65 white
            // point. Scaling the matrix by their diagonal yields _m65, and its inverse is cached
            // for the reverse direction.
            var y = m.Inverse() & white;
            _m65 = m & y.Diagonal();
            _m65_inv = _m65.Inverse();
            var white50 = _n50;
            // The D50 matrices reuse the same primaries and differ only in being scaled to the
            // white point _n50.
            var scale = m.Inverse() & white50;
            _m50 = m & scale.Diagonal();
            _m50_inv = _m50.Inverse();
        }

        /// <summary>
        /// Y(0～100)、PbとPr(±128程度)のCIE_XYZ色空間の位置ベクトルを取得します。
        /// </summary>
        /// <param name="color">言わずもがな色。</param>
        /// <returns>位置ベクトル</returns>
        public static SpatialVector SRgbToCieXyz65(this Color color)
        {
            // Alpha is not carried; the reverse conversion CieXyz65TosRgb returns opaque colors,
            // or alpha 0 when out of gamut.
            return _m65 & SRgbToRgb(color);
        }

        /// <summary>
        /// Y(0～100)、PbとPr(±128程度)のCIE_XYZ色空間の位置ベクトルから色に変換します。
        /// </summary>
        /// <param name="xyz">CIE_XYZ色空間あ位置ベクトル。</param>
        /// <returns>色</returns>
        public static Color CieXyz65TosRgb(this SpatialVector xyz)
        {
            // XYZ values outside the RGB cube come back with alpha 0 from RgbTosRgb.
            return RgbTosRgb(_m65_inv & xyz);
        }

        /// <summary>
        /// CIE_XYZ色空間の位置ベクトルを取得します。
        /// </summary>
        /// <param name="color">言わずもがな色。</param>
        /// <returns>位置ベクトル</returns>
        public static SpatialVector SRgbToCieXyz50(this Color color)
        {
            // Same path as SRgbToCieXyz65 but with the D50-scaled matrix; this is the input
            // CieXyz50ToLabs expects, since both use _n50.
            return _m50 & SRgbToRgb(color);
        }

        /// <summary>
        /// CIE_XYZ 50°1931規格表色系の位置ベクトルから色に変換します。
        /// </summary>
        /// <param name="xyz">CIE_XYZ色空間あ位置ベクトル。</param>
        /// <returns>色</returns>
        public static Color CieXyz50TosRgb(this SpatialVector xyz)
        {
            return RgbTosRgb(_m50_inv & xyz);
        }

        /// <summary>
        /// L*、a*、b* (CIE 1976; 別名: CIELAB＝Commission Internationale d'Ecalairage 1976)のCIE_L*a*b*色空間の位置ベクトルからCIE_XYZ色空間の位置ベクトルを取得します。
        /// </summary>
        /// <returns>CIE_XYZ色空間 位置ベクトル</returns>
        public static SpatialVector LabsToCieXyz50(this SpatialVector labs)
        {
            // The vector's X, Y and Z carry L*, a* and b*. fy comes from L*, then a* shifts fx up
            // and b* shifts fz down from it, reversing CieXyz50ToLabs.
            var fy = (labs.X + 16.0) / 116.0;
            var fx = fy + labs.Y / 500.0;
            var fz = fy - labs.Z / 200.0;
            // Above 6/29 the value is cubed; below it the linear piece 27/24389·(116f−16) is used.
            // Each result is scaled by the D50 white, so L* 100 with a* = b* = 0 gives fx = fy =
            // fz = 1 and returns _n50 itself.
            var Y = (fy > 6.0 / 29.0) ? fy * fy * fy * _n50.Y : (27.0 / 24389.0) * (116.0 * fy - 16.0) * _n50.Y;
            var X = (fx > 6.0 / 29.0) ? fx * fx * fx * _n50.X : (27.0 / 24389.0) * (116.0 * fx - 16.0) * _n50.X;
            var Z = (fz > 6.0 / 29.0) ? fz * fz * fz * _n50.Z : (27.0 / 24389.0) * (116.0 * fz - 16.0) * _n50.Z;
            return new SpatialVector(X, Y, Z);
        }

        /// <summary>
        /// XYZ50からCIE_L*a*b*色空間に変換します。
        /// </summary>
        /// <param name="xyz50">CIE_XYZ 50°1931規格表色系.</param>
        /// <returns>CIE_L*a*b*色空間</returns>
        public static SpatialVector CieXyz50ToLabs(this SpatialVector xyz50)
        {
            // Each of X, Y and Z is divided by its white component before f. _n50 itself gives
            // f(1) = 1 for all three, so L* = 100 and a* = b* = 0. Black gives f(0) = 16/116 and
            // so L* = 0.
            var L = 116.0 * f(xyz50.Y / _n50.Y) - 16.0;
            var a = 500.0 * (f(xyz50.X / _n50.X) - f(xyz50.Y / _n50.Y));
            var b = 200.0 * (f(xyz50.Y / _n50.Y) - f(xyz50.Z / _n50.Z));
            return new SpatialVector(L , a, b);
        }

        /// <summary>
        /// CIE_L*a*b*色空間に変換するための作用素です。
        /// </summary>
        /// <param name="t">定義域</param>
        /// <returns>値域</returns>
        /// <remarks>
        /// CIE LABに変換するときは補正のためにXYZを補正値で割りますが、
        /// その補正値を計算してくれるのが f(t) です。
        /// </remarks>
        private static Double f(Double t)
        {
            // Above 216/24389 the cube root is taken. At or below it a straight line is used,
            // which at t = 0 gives 16/116, so L* reaches 0 for black.
            if ((216.0 / 24389.0) < t)
            {
                return Math.Pow(t, 1.0 / 3.0);
            }
            else
            {
                return (24389.0 / 27.0 * t + 16.0) / 116.0;
            }
        }

        /// <summary>
        /// YCbCrの値を得る
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="y"></param>
        /// <param name="cb"></param>
        /// <param name="cr"></param>
        public static void RgbtoYuv(int r, int g, int b, out int y, out int cb, out int cr)
        {
            // Full-range BT.601 weights with 128 added to both chroma parts, as in JPEG; white
            // 255,255,255 gives Y 255 and Cb = Cr = 128.
            Double y_ = (0.299 * r) + (0.587 * g) + (0.114 * b);
            Double cb_ = (-0.168736 * r) - (0.331264 * g) + (0.500000 * b) + 128;
            Double cr_ = (0.500000 * r) - (0.418688 * g) - (0.081312 * b) + 128;
            // Math.Round uses its default to-even rounding here, and these results are not
            // limited, unlike YuvtoRgb.
            y = (int)Math.Round(y_);
            cb = (int)Math.Round(cb_);
            cr = (int)Math.Round(cr_);
        }

        /// <summary>
        /// YCbCrから色を取得します。
        /// </summary>
        /// <param name="y">輝度 0～255</param>
        /// <param name="cb">青の色度 0～255(適正映像は±110)</param>
        /// <param name="cr">赤の色度 0～255(別名Cd=98～208)</param>
        /// <param name="r">赤 0～255</param>
        /// <param name="g">緑 0～255</param>
        /// <param name="b">青 0～255</param>
        public static void YuvtoRgb(int y, int cb, int cr, out int r, out int g, out int b)
        {
            // Removes the 128 offset before applying the inverse weights. The results are then
            // rounded and limited to 0–255, so chroma pairs that fall outside the RGB cube
            // saturate.
            cb -= 128;
            cr -= 128;
            double r_ = y + (1.402 * cr);
            double g_ = y - (0.3441357 * cb) - (0.7141362 * cr);
            double b_ = y + (1.772 * cb);
            r = ((int)Math.Round(r_)).Limit(0, 255);
            g = ((int)Math.Round(g_)).Limit(0, 255);
            b = ((int)Math.Round(b_)).Limit(0, 255);
        }

        /// <summary>
        /// RGBからHSVの値を得る
        /// </summary>
        /// <param name="r">赤</param>
        /// <param name="g">緑</param>
        /// <param name="b">青</param>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        public static void RgbtoHsv(int r, int g, int b, ref byte h, out byte s, out byte v)
        {
            // Runs the int overload and casts back; every value the int overload produces lies in
            // 0–255, so the casts keep it.
            int h_ = h;
            RgbtoHsv(r, g, b, ref h_, out int s_, out int v_);
            h = (byte)h_;
            s = (byte)s_;
            v = (byte)v_;
        }

        /// <summary>
        /// RGBからHSVの値を得る
        /// </summary>
        /// <param name="r">赤</param>
        /// <param name="g">緑</param>
        /// <param name="b">青</param>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        public static void RgbtoHsv(int r, int g, int b, ref int h, out int s, out int v)
        {
            // Masking keeps only the low 8 bits, so 256 acts as 0 and −1 as 255. The masked h is
            // what gray inputs return.
            r &= 0xFF; g &= 0xFF; b &= 0xFF; h &= 0xFF;
            // hに+0を与えて呼び出した時と+3を与えた時が一致しないのは意図した結果です。
            if (r >= g)
            {
                if (g >= b)
                {
                    if ((r != g) || (g != b))
                    {
                        // With r ≥ g ≥ b the hue runs from 0 (g = b, red) to __hue_1 (r = g,
                        // yellow) with width 42. For example, 255,128,0 gives 42 − (127·42/255) =
                        // 42 − 20 = 22.
                        h = __hue_1 - RgbtoHsv(r, g, b, out s, out v, false);
                    }
                    else
                    {
                        // 白
                        s = 0;
                        // All three channels are equal: s is 0, v is the shared value, and h keeps
                        // the masked caller value.
                        v = r;
                    }
                }
                else
                {
                    if (r >= b)
                    {
                        // Case r ≥ b > g: hue 213 when r = b, rising with width 43 up to 255, so
                        // red with a blue tint ends just below the wrap to 0.
                        h = __hue_5 + RgbtoHsv(r, b, g, out s, out v);
                    }
                    else
                    {
                        // Case b > r ≥ g: hue falls from 213 toward 170 (blue) as r drops toward
                        // g.
                        h = __hue_5 - RgbtoHsv(b, r, g, out s, out v);
                    }
                }
            }
            else
            {
                if (b > g)
                {
                    // Case b > g > r: hue rises from 128 toward 170 with width 42.
                    h = __hue_3 + RgbtoHsv(b, g, r, out s, out v, false);
                }
                else if (b > r)
                {
                    // Case g ≥ b > r: hue is 128 (cyan) when g = b and drops toward 85.
                    h = __hue_3 - RgbtoHsv(g, b, r, out s, out v);
                }
                else
                {
                    // Case g > r ≥ b: hue is 42 plus up to 43, reaching 85 (green) when r = b.
                    h = __hue_1 + RgbtoHsv(g, r, b, out s, out v);
                }
            }
        }

        /// <summary>
        /// RGBからHSVの値を得る
        /// </summary>
        /// <param name="max">赤</param>
        /// <param name="mid">緑</param>
        /// <param name="min">青</param>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        private static int RgbtoHsv(int max, int mid, int min, out int s, out int v, bool plus = true)
        {
            // Callers pass the channels sorted as max ≥ mid ≥ min with max > min, so s is never 0
            // here; the public RgbtoHsv sends grays down its own branch.
            var baseH = plus ? __hue_size : __hue_1;
            // v is the midpoint of max and min, rounded down: 255,0,0 gives v 127 and s 255. The
            // returned offset (max−mid)·baseH/s lies between 0 and baseH.
            v = (max + min) >> 1;
            s = max - min;
            int hThis = ((max - mid) * baseH) / s;
            return hThis;
        }

        /// <summary>
        /// HSVからRGBの値を得る
        /// </summary>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <param name="r">赤</param>
        /// <param name="g">緑</param>
        /// <param name="b">青</param>
        public static void HsvtoRgb(int h, int s, int v, out Byte r, out Byte g, out Byte b)
        {
            // Every component from the int overload is already in 0–255, so the casts keep the
            // value.
            HsvtoRgb(h, s, v, out int r_, out int g_, out int b_);
            r = (byte)r_;
            g = (byte)g_;
            b = (byte)b_;
        }

        /// <summary>
        /// HSVからRGBの値を得る
        /// </summary>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <param name="r">赤</param>
        /// <param name="g">緑</param>
        /// <param name="b">青</param>
        public static void HsvtoRgb(int h, int s, int v, out int r, out int g, out int b)
        {
            // All three inputs are masked to 8 bits, so hue sums from AddHsv and FromIndex wrap
            // around the circle.
            h &= 0xFF; s &= 0xFF; v &= 0xFF;
            // いい感じの結果が得られるようにしています
            if (h < __hue_3)
            {
                // Each sector hands the helper a distance from the sector's pure-hue edge, and
                // orders the out parameters so max, mid and min land in the right channels. Below
                // 42, red is max and green mid; 42–84 green max, red mid; 85–127 green max, blue
                // mid; 128–169 blue max, green mid; 170–212 blue max, red mid; 213–255 red max,
                // blue mid.
                if (h < __hue_1)
                {
                    // At h = 0 the distance is 42 and the width 42, so mid drops to the bottom.
                    // With v 127 and s 255 this gives 254,0,0, one below the 255,0,0 that produced
                    // those values.
                    HsvtoRgb(__hue_1 - h, s, v, out r, out g, out b, false);
                }
                else if (h < __hue_2)
                {
                    // At h = 42 the distance is 0, so mid equals max and red matches green, giving
                    // yellow.
                    HsvtoRgb(h - __hue_1, s, v, out g, out r, out b, true);
                }
                else
                {
                    HsvtoRgb(__hue_3 - h, s, v, out g, out b, out r, true);
                }
            }
            else
            {
                if (h < __hue_4)
                {
                    HsvtoRgb(h - __hue_3, s, v, out b, out g, out r, false);
                }
                else if (h < __hue_5)
                {
                    HsvtoRgb(__hue_5 - h, s, v, out b, out r, out g, true);
                }
                else
                {
                    HsvtoRgb(h - __hue_5, s, v, out r, out b, out g, true);
                }
            }
        }

        /// <summary>
        /// HSVからRGBの値を得る
        /// </summary>
        /// <param name="hSized">0が赤、かつ、の軸値になるHの値。整数。</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <param name="max">最大値になる色成分の値。整数。</param>
        /// <param name="mid">最大値より小さい色成分の値。整数。</param>
        /// <param name="min">最小値になる色成分の値。整数。</param>
        /// <param name="plus">最小値を足した値がmaxになるときtrue。基本的にtrueにすること。</param>
        private static void HsvtoRgb(int hSized, int s, int v, out int max, out int mid, out int min, bool plus)
        {
            // mid first holds the drop below max, hSized·s/baseH. Half of s is then added to v for
            // max and taken from v for min, and the drop is applied from max, floored at 0. For h
            // 22 (hSized 20), s 255 and v 127: the drop is 20·255/42 = 121, max 254, min 0 and mid
            // 133.
            var baseH = plus ? __hue_size : __hue_1;
            mid = (hSized * s) / baseH;
            s >>= 1;
            max = (v + s).Limit(0, 255);
            min = (v - s).Limit(0, 255);
            mid = (max - mid).LimitMin(0);
        }

        /// <summary>
        /// 整数索引の配列を変換してHSV色空間に適切に配置してRGB色にします。
        /// </summary>
        /// <param name="index">整数インデックス</param>
        /// <param name="saturationInterval">彩度の索引間の値の差(0～16)</param>
        /// <param name="valueInterval">明度の索引間の値の差(0～144)</param>
        /// <param name="r">赤 0～255</param>
        /// <param name="g">緑 0～255</param>
        /// <param name="b">青 0～255</param>
        public static Color FromIndex(int index, int saturationInterval = 16, int valueInterval = 144, int initialHue = 1)
        {
            // Maps the index to a phase and a slot 0–11; the slot, offset by initialHue, picks a
            // hue from HueList12.
            FromIndex12(index, out int phase, out int id);
            // HueList12 never ends, so FirstOrDefault always finds an element; a negative id +
            // initialHue makes Skip skip nothing.
            var h = HueList12().Skip(id + initialHue).FirstOrDefault();
            // Saturation falls by saturationInterval per phase and is limited to 0–255.
            int s = (255 - saturationInterval * phase).Limit(0, 255);
            // v is 176 plus valueInterval·BitLogic.Pow(−1, phase)·phase; it is not limited until
            // the FromHsv argument below.
            int v = 176 + valueInterval * BitLogic.Pow(-1, phase) * phase;
            // 青を少し修正
            
            if (h >= __hue_4) { h -= 2; }
            else if (h >= __hue_1) { h -= 1; }
            // 色相差を少し補正
            if(phase > 0) { h += 21 >> phase; }
            // Value is lowered by half of HueLevel(h) for the chosen hue before limiting. h may
            // exceed 255 after the corrections above and wraps in HsvtoRgb.
            var result = FromHsv(h, s, (v - HueLevel(h) / 2).Limit(0, 255), 255);
            
            return result;
        }

        /// <summary>
        /// 位相インデックスのついた色相を返します。
        /// </summary>
        /// <param name="hueIndex"></param>
        /// <param name="phase">位相(0 or 1(最大彩度と最小彩度) or 2(明度の増減方向))</param>
        /// <param name="index">値(12)</param>
        private static void FromIndex12(int hueIndex, out int phase, out int index)
        {
            // Negative indexes are raised to 0. Because division truncates toward zero, n + 1
            // comes out 0 for index 0 (−6/6 = −1), 1 for 1–11, 2 for 12–17 and 3 for 18–23.
            // BitLogic.Log2 of that value is the phase.
            hueIndex = hueIndex.LimitMin(0);
            var n = ((hueIndex - 6) / 6);
            phase = BitLogic.Log2(n + 1);
            // The slot ((i%3)·2 + (i/3)%2)·2 + (i/6)%2 always lies in 0–11 and repeats every 12.
            // Indexes 0–11 give 0, 4, 8, 2, 6, 10, 1, 5, 9, 3, 7, 11, so consecutive indexes land
            // far apart on the list.
            index = ((((hueIndex % 3) * 2) + ((hueIndex / 3) % 2)) * 2) + ((hueIndex / 6) % 2);
        }

        /// <summary>
        /// HSVのH値を一周させて順に返すIEnumerable。
        /// </summary>
        private static System.Collections.Generic.IEnumerable<int> HueList12()
        {
            // The outer loop restarts the walk forever, so callers must cut the sequence with
            // Skip/First or similar; ToList, or a foreach without a break, would not end.
            while (true)
            {
                // Steps start at 0 and run while below 0xF0, each step being HueLevel(h)·43/256
                // truncated, so the spacing widens where HueLevel is large.
                for (int h = 0; h < 0xF0; h += HueLevel(h) * __hue_size / 256)
                {
                    yield return h;
                }
            }
        }

        /// <summary>
        /// 色相Hを指定すると明度Vを補正する値になる数値。
        /// 引数 色相Hの値。
        /// 戻り値 明度Vを減らす値。加算の場合は負の値にすること
        /// 遷移平面図よりひどすぎない範囲の放物線補正量を計算します。
        /// </summary>
        private static int HueLevel(int h)
        {
            // h is masked to 0–255, so the Abs below never changes it. relMin is the distance from
            // 0 and relSix the distance from __hue_2 (85), each limited to __hue_size. With that
            // limit, h 0 gives (752 − 43·13)/3 = 64 and h 85 gives (752 + 43·4)/3 = 308.
            h &= 255;
            var relMin = Math.Abs(h).LimitMax(__hue_size);
            var relSix = Math.Abs(h - __hue_2).LimitMax(__hue_size);
            return (752 + ((relMin * 4) - (relSix * 13))) / 3;
        }

        /// <summary>
        /// CMY指定で色を取得する。
        /// </summary>
        public static Color FromCmy(int c, int m, int y, int a = 255)
        {
            // Alpha is masked. Each of c, m and y is XORed with 0xFF, which equals 255 − value for
            // 0–255. Values outside 0–255 are not masked and make FromArgb throw
            // ArgumentException.
            var color = Color.FromArgb(
                a & 0xFF,
                c ^ 0xFF,
                m ^ 0xFF,
                y ^ 0xFF
                );
            return color;
        }

        /// <summary>
        /// 色相、彩度、明度から色を取得します。
        /// </summary>
        /// <param name="h">色相</param>
        /// <param name="s">彩度</param>
        /// <param name="v">明度</param>
        /// <returns>色<returns>
        public static Color FromHsv(int h, int s, int v, int a = 0xFF)
        {
            // h, s and v are masked inside HsvtoRgb, so out-of-range inputs wrap rather than
            // throw; only the low 8 bits of a are kept.
            HsvtoRgb(h, s, v, out int red, out int green, out int blue);
            var color = Color.FromArgb(
                a & 0xFF,
                red,
                green,
                blue
                );
            return color;
        }

        /// <summary>
        /// YUVから色を取得します。
        /// </summary>
        /// <param name="y">輝度 0～255</param>
        /// <param name="u">青の色度 0～255(適正映像は±110)</param>
        /// <param name="v">赤の色度 0～255(別名Cd=98～208)</param>
        /// <returns>色<returns>
        public static Color FromYuv(int y, int u, int v, int a = 0xFF)
        {
            // YuvtoRgb limits each channel, so any y, u and v give a valid color; a is masked to 8
            // bits.
            YuvtoRgb(y, u, v, out int red, out int green, out int blue);
            var color = Color.FromArgb(
                a & 0xFF,
                red,
                green,
                blue
                );
            return color;
        }

        /// <summary>
        /// RGB値からHSV値に変換します。
        /// </summary>
        public static void ToHsv(this Color color, ref int h, out int s, out int v)
        {
            // h is in-out: it keeps its incoming value (masked) only for gray colors, so callers
            // set it to their fallback hue first.
            RgbtoHsv(color.R, color.G, color.B, ref h, out s, out v);
        }
       /// <summary>
        /// RGB値からHSV値に変換します。
        /// </summary>
        public static void ToHsv(this Color color, ref byte h, out byte s, out byte v)
        {
            RgbtoHsv(color.R, color.G, color.B, ref h, out s, out v);
        }

        /// <summary>
        /// 2色を混合した色を取得する。
        /// </summary>
        /// <param name="color">変化させる方の色</param>
        /// <param name="target">目標となる色</param>
        /// <param name="ratio">割合</param>
        /// <param name="blendMode">混合方法</param>
        /// <returns>混合色</returns>
        public static Color Toward(this Color color, Color target, float ratio, ColorBlendMode blendMode = ColorBlendMode.Hsv)
        {
            // ratio must pass IsNormal or the check fails with OutOfRange. Its range is not
            // otherwise limited, so each branch limits its channels.
            Checker.ArgumentTrue(ratio.IsNormal(), Reason.OutOfRange);
            Color result;
            switch (blendMode)
            {
                // Both RGB modes interpolate the stored bytes linearly with truncation toward
                // zero: R from 0 to 255 at ratio 0.5 gives 127.
                case ColorBlendMode.Rgb:
                case ColorBlendMode.RgbGammaCorrection:
                    result = Color.FromArgb(
                        (color.R + (int)((target.R - color.R) * ratio)).Limit(0, 255),
                        (color.G + (int)((target.G - color.G) * ratio)).Limit(0, 255),
                        (color.B + (int)((target.B - color.B) * ratio)).Limit(0, 255)
                        );
                    break;
                case ColorBlendMode.Lab:
                    // Lab mode goes through D50 XYZ in both directions. An in-between color
                    // outside the RGB cube comes back with alpha 0, which the alpha step below
                    // overwrites.
                    var lab1 = color.SRgbToCieXyz50().CieXyz50ToLabs();
                    var lab2 = target.SRgbToCieXyz50().CieXyz50ToLabs();
                    result = new SpatialVector(
                        lab1.X + (lab2.X - lab1.X) * ratio,
                        lab1.Y + (lab2.Y - lab1.Y) * ratio,
                        lab1.Z + (lab2.Z - lab1.Z) * ratio
                        ).LabsToCieXyz50().CieXyz50TosRgb();
                    break;
                case ColorBlendMode.Hsv:
                case ColorBlendMode.HsvForward:
                case ColorBlendMode.HsvReverse:
                default:

                    // Both hues start at 0, so a gray endpoint counts as hue 0 (red) in the
                    // interpolation.
                    int h1 = 0, h2 = 0, s1, s2, v1, v2;
                    color.ToHsv(ref h1, out s1, out v1);
                    target.ToHsv(ref h2, out s2, out v2);

                    // 変化方向修正
                    if ((blendMode == ColorBlendMode.HsvForward) && (h2 < h1)) { h2 += 0x100; }
                    else if ((blendMode == ColorBlendMode.HsvReverse) && (h1 < h2)) { h1 += 0x100; }
                    // Plain Hsv takes the direct difference, so 200 to 10 at 0.5 goes down to 105.
                    // HsvForward first lifts h2 to 266 and gives 233, while HsvReverse lifts h1
                    // when h1 < h2 so the hue decreases. The & 0xFF folds lifted values back onto
                    // the circle.
                    var h = (h1 + ((int)((h2 - h1) * ratio))) & 0xFF;
                    var s = (s1 + ((int)((s2 - s1) * ratio))).Limit(0, 255);
                    var v = (v1 + ((int)((v2 - v1) * ratio))).Limit(0, 255);
                    // FromHsv builds an opaque color; its alpha is replaced below.
                    result = FromHsv(h, s, v);
                    break;
            }
            // 透過度はRGBと同様に変化させる。変化方向が不思議な気がするが、RGB色空間だと当たり前
            var a = (color.A + (int)((target.A - color.A) * ratio)).Limit(0x00, 0xFF);
            // Alpha is interpolated linearly in every mode and replaces the alpha each branch
            // produced.
            result = Color.FromArgb(a, result.R, result.G, result.B);
            return result;
        }

        /// <summary>
        /// 背景色の上に色を乗せるようにします。
        /// </summary>
        public static Color OverWrap(this Color color, Color background)
        {
            // A fully transparent color leaves the background untouched.
            if (color.A == 0)
            {
                return background;
            }
            // backgroundは最大で残っている透明度
            var backgroundA = Math.Min((0xFF ^ color.A), background.A);
            if (backgroundA == 0)
            {
                // An opaque top color hides the background entirely.
                return color;
            }
            // The weights color.A and backgroundA sum to at most 255, and that sum becomes the
            // result's alpha. In the example above, 128 and 127 give an opaque result that mixes
            // RGB in that ratio.
            var result = Blend(
                color,
                background,
                color.A,
                backgroundA
                );
            return result;
        }

        /// <summary>
        /// 透過度を考慮して2つの色の中間色を取得します。
        /// </summary>
        public static Color Blend(this Color color, Color other)
        {
            // When the alphas sum past 255, they are rescaled to weights that sum to 255, so the
            // result is opaque. Alphas 200 and 100 give w2 = 25500/300 = 85 and 255 ^ 85 = 170.
            if ((color.A + other.A) > 255)
            {
                int w2 = (other.A * 255) / (color.A + other.A);
                if (w2 == 255)
                {
                    return other;
                }
                // A nearly transparent other color can round to weight 0 (alphas 255 and 1 give
                // 255/256 = 0), and then the first color is returned as is.
                if (w2 == 0)
                {
                    return color;
                }
                var blended = Blend(
                    color,
                    other,
                    255 ^ w2,
                    w2
                    );
                return blended;
            }
            else
            {
                // Here the alphas sum to at most 255. A fully transparent side yields the other
                // color; otherwise the raw alphas are the weights and their sum is the result's
                // alpha.
                if (color.A == 0)
                {
                    return other;
                }
                else if (other.A == 0)
                {
                    return color;
                }
                else
                {
                    var result = Blend(
                        color,
                        other,
                        color.A,
                        other.A
                        );
                    return result;
                }
            }
        }

        /// <summary>
        /// 透過度を考慮した中間色を行います。
        /// </summary>
        /// <param name="wc"></param>
        /// <param name="wo"></param>
        /// <returns></returns>
        private static Color Blend(this Color color, Color other, int wc, int wo)
        {
            // w must lie in 1–255: 0 would divide by zero and more than 255 makes FromArgb throw.
            // Every caller in this class keeps w in that range. Channels are weighted averages
            // truncated toward zero.
            int w = wc + wo;
            var result = Color.FromArgb(
                w,
                ((wc * color.R) + (wo * other.R)) / w,
                ((wc * color.G) + (wo * other.G)) / w,
                ((wc * color.B) + (wo * other.B)) / w
                );
            return result;
        }
        /// <summary>
        /// 透過度を考慮しない中間色を取得します。
        /// </summary>
        public static Color BlendMid(this Color color, Color other)
        {
            // Every channel, alpha included, is averaged and truncated, so 255 and 0 give 127.
            var result = Color.FromArgb(
                (color.A + other.A) / 2,
                (color.R + other.R) / 2,
                (color.G + other.G) / 2,
                (color.B + other.B) / 2
                );
            return result;
        }

        /// <summary>
        /// 透過度を考慮して色を調和させたものを取得します。
        /// </summary>
        /// <param name="colors"></param>
        /// <returns></returns>
        public static Color Blend(this Color[] colors)
        {
            // Null and empty arrays are rejected before the recursion starts.
            Checker.NotNull(colors);
            Checker.ArgumentTrue(colors.Length > 0, Reason.OutOfRange);
            var color = Blend(colors, 0, colors.Length);
            return color;
        }

        /// <summary>
        /// ColorをBlendしてやるのを再帰的にやる。Colorの重心を取る。
        /// </summary>
        /// <param name="colors"></param>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        private static Color Blend(this Color[] colors, int startIndex, int endIndex)
        {
            // Splits [startIndex, endIndex) at its midpoint and blends the two halves, so input
            // order sets the pairing: four colors pair as ((c0, c1), (c2, c3)). A range of one
            // element reaches the base case and is passed to the two-color Blend as both
            // arguments.
            var mid = (startIndex + endIndex) / 2;
            if (mid == startIndex) { return Blend(colors[startIndex], colors[endIndex - 1]); }
            var result = Blend(
                Blend(
                    colors,
                    startIndex,
                    mid
                    ),
                Blend(
                    colors,
                    mid,
                    endIndex
                    )
                );
            return result;
        }

        /// <summary>
        /// <para>ビットマップの背景色を検出して返します。</para>
        /// <para>ビットマップの端の色を参照して最も多い色を返します。</para>
        /// </summary>
        /// <param name="bitmap">ビットマップです。</param>
        /// <param name="background">使用されません。</param>
        /// <returns>背景色です。</returns>
        public static Color BackColor(this Bitmap bitmap, Color background = default)
        {
            // Pixels come from the four edges, and each corner pixel is counted twice because it
            // sits in both a row and a column. GetPixel runs lazily while CountColors enumerates
            // the sequence.
            Checker.NotNull(bitmap);

            var w = bitmap.Width;
            var h = bitmap.Height;

            var xs = Enumerable.Range(0, w);
            var ys = Enumerable.Range(0, h);

            // 上端・下端・左端・右端から色の出現数をカウントして
            var table = ColorIndexTable.CountColors(
                xs.Select(x => bitmap.GetPixel(x, 0))
                    .Concat(xs.Select(x => bitmap.GetPixel(x, h - 1))
                    .Concat(ys.Select(y => bitmap.GetPixel(0, y))
                    .Concat(ys.Select(y => bitmap.GetPixel(w - 1, y)))))
                );
            // 早い者勝ちの最も数が多い色を返す
            return table[0].Value;
        }

        /// <summary>
        /// 2色の色相、彩度、明度の差を広げるか狭めるように両方の色を変更します。
        /// </summary>
        /// <param name="a">色。</param>
        /// <param name="b">色。</param>
        /// <param name="value">明度の変化量(-255～255)</param>
        /// <param name="satur">彩度の変化量(-255～255)</param>
        /// <param name="hue">色相の変化量(-255～255)</param>
        public static void MakeContrastDivide(ref Color a, ref Color b, int value, int satur = 0, int hue = 0)
        {
            // Both colors go through HSV, and each component pair is pushed apart (or together,
            // for negative amounts). Both colors are then rebuilt opaque, so the input alphas are
            // dropped. Hue is limited to 0–255 like the other components rather than wrapped.
            int hA = 0, hB = 0;
            a.ToHsv(ref hA, out int sA, out int vA);
            b.ToHsv(ref hB, out int sB, out int vB);
            MakeContrastDivide(ref hA, ref hB, hue);
            MakeContrastDivide(ref sA, ref sB, satur);
            MakeContrastDivide(ref vA, ref vB, value);
            a = FromHsv(hA, sA, vA, 255);
            b = FromHsv(hB, sB, vB, 255);
        }

        /// <summary>
        /// (a,b)を(a-c,b+d)か(a+c,b-d)に変更します。
        /// </summary>
        /// <param name="a">0～255</param>
        /// <param name="b">0～255</param>
        /// <param name="value">-255～255</param>
        private static void MakeContrastDivide(ref Int32 a, ref Int32 b, Int32 value)
        {
            // value splits into p = value/2 and q = value − p, so 5 gives 2 and 3, and −5 gives −2
            // and −3. The larger of a and b gains p and the other loses q; on a tie, b is the one
            // that grows.
            var p = value / 2;
            var q = value - p;
            if (a > b)
            {
                a += p;
                b -= q;
            }
            else
            {
                a -= p;
                b += q;
            }
            a = Math.Min(255, Math.Max(0, a));
            b = Math.Min(255, Math.Max(0, b));
        }

        /// <summary>
        /// 互いに対極にある色に変更します。
        /// </summary>
        /// <param name="a">値。彩度を100%にした時に一番近くにある色になる。</param>
        /// <param name="b">値。明度を上げる。</param>
        /// <returns>bを変更した色</returns>
        public static Color MakeContrast(this Color a, Color b, int min, int sat = 0, int hue = 0)
        {
            // Only b is changed: each of its H, S and V components moves by its step away from a's
            // matching component, and the result is opaque. a is only read.
            int hA = 0, hB = 0;
            a.ToHsv(ref hA, out int sA, out int vA);
            b.ToHsv(ref hB, out int sB, out int vB);
            MakeContrast(hA, ref hB, hue);
            MakeContrast(sA, ref sB, sat);
            MakeContrast(vA, ref vB, min);
            var result = FromHsv(hB, sB, vB, 255);
            return result;
        }

        /// <summary>
        /// (a,b)を(a-c,b+d)か(a+c,b-d)に変更するのを繰り返してhとaを近づける。
        /// </summary>
        /// <param name="a">0～255</param>
        /// <param name="b">0～255</param>
        /// <param name="value">-255～255</param>
        private static void MakeContrast(Int32 a, ref Int32 b, Int32 value)
        {
            // Compares how far b would sit from a after stepping up and after stepping down, each
            // limited to 0–255, and takes the farther one; equal distances leave b as is. With a
            // 100, b 120 and value 30: up gives 150 (50 away), down gives 90 (10 away), so b
            // becomes 150.
            var m = Math.Abs(a - (b + value).Limit(0, 255)) - Math.Abs(a - (b - value).Limit(0, 255));
            if (m > 0) { b += value; } else if (m < 0) { b -= value; }
            b = b.Limit(0, 255);
        }

        /// <summary>
        /// CIExyz色空間のL*a*b*色空間の色差を取得します。
        /// </summary>
        /// <remarks>
        /// 1点目と2点目を入れ替えても距離は同じです。
        /// </remarks>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns>二乗の意味を持つスカラー</returns>
        public static double DistanceLab(this Color a, Color b)
        {
            var aLab = a.SRgbToCieXyz50().CieXyz50ToLabs();
            var bLab = b.SRgbToCieXyz50().CieXyz50ToLabs();
            var x = aLab.X - bLab.X;
            var y = aLab.Y - bLab.Y;
            var z = aLab.Z - bLab.Z;
            // A squared Lab difference without the square root, with the L* term weighted by 8; it
            // suits comparing or ranking colors rather than reading as a plain Lab distance.
            var distance = (8.0* x*x) + (y * y) + (z * z);
            return distance;
        }

        /// <summary>
        /// Y(0～255)、Pr(±110以下？)、Pb(±110以下？)のYPbPr色空間の歪んだ距離を取得します。
        /// </summary>
        /// <remarks>
        /// 1点目と2点目を入れ替えても距離は同じです。
        /// </remarks>
        /// <param name="a">色</param>
        /// <param name="b">色</param>
        /// <returns>二乗の意味を持つスカラー</returns>
        public static double DistancePolerYuv(this Color a, Color b)
        {
            RgbtoYuv(a.R, a.G, a.B, out var aY, out var aCb, out var aCr);
            RgbtoYuv(b.R, b.G, b.B, out var bY, out var bCb, out var bCr);
            var diry = aY - bY;
            aCb -= 128;
            aCr -= 128;
            bCb -= 128;
            bCr -= 128;
            // After the 128 offsets are removed, chroma is handled in polar form: the radius comes
            // from the Cb, Cr pair and the angle from Atan2.
            var apol = Math.Sqrt((aCb * aCb) + (aCr * aCr));
            var bpol = Math.Sqrt((bCb * bCb) + (bCr * bCr));
            var difpol = apol - bpol;
            var aturn = Math.Atan2(aCr, aCb);
            var bturn = Math.Atan2(bCr, bCb);
            var difturn = aturn - bturn;
            // The angle difference is folded into −π to π, so hues on either side of the wrap
            // compare as close.
            while (difturn > Math.PI) { difturn -= Math.PI * 2.0; }
            while (difturn < -Math.PI) { difturn += Math.PI * 2.0; }
            const double WEIGHT_TURN = 256 / Math.PI;
            difturn *= WEIGHT_TURN;
            // The angle term is scaled so a half turn counts as 256, then weighted by the summed
            // radii over 256, so hue differences between near-gray colors add little. Two colors
            // of radius 100 on opposite sides add 200·256²/256 = 51200.
            var distance = (diry * diry)
                         + (difpol * difpol)
                         + (((apol + bpol) * difturn * difturn) / 256.0);
            return distance;
        }


        /// <summary>
        /// HSV(六角錐)の色空間上の距離を取得します。
        /// </summary>
        /// <remarks>
        /// 1点目と2点目を入れ替えても距離は同じです。
        /// </remarks>
        /// <param name="a">色</param>
        /// <param name="b">色</param>
        /// <returns>距離</returns>
        public static double DistanceHsvHexagonalPyramid(this Color a, Color b)
        {
            int aH = 0, bH = 0;
            a.ToHsv(ref aH, out int aS, out int aV);
            b.ToHsv(ref bH, out int bS, out int bV);
            // A weighted sum whose weights rise from hue, through saturation (16) and value
            // (65536), to alpha (16777216), so value and alpha differences dominate. The hue term
            // is scaled by the smaller saturation plus 1, times 6. DH is the absolute hue
            // difference, not the shorter way around the circle: hues 250 and 5 differ by 245.
            var distance = DH(aH, bH) * (Math.Min(aS, bS) + 1) * 6.0
                         + 0x10L * Math.Abs(aS - bS)
                         + 0x10000L * Math.Abs(aV - bV)
                         + 0x1000000L * Math.Abs(a.A - b.A);
            return distance;
        }

        /// <summary>
        /// 歪んだ色空間でHSVA(六角錐)の色空間上の距離を取得します。
        /// </summary>
        /// <remarks>
        /// 1点目と2点目を入れ替えても距離は同じです。
        /// </remarks>
        /// <param name="a">色</param>
        /// <param name="b">色</param>
        /// <returns>距離</returns>
        public static double DistanceAhsvHexagonalPyramid(this Color a, Color b)
        {
            // Multiplying by the smaller alpha shrinks color differences where either color is
            // nearly transparent; with a fully transparent color only |ΔA| remains.
            var distance = DistanceHsvHexagonalPyramid(a, b) *
                Math.Min(a.A, b.A) + Math.Abs(a.A - b.A);
            return distance;
        }

        /// <summary>
        /// 歪んだ色空間でHSVA(六角錐)の色空間上の距離を取得します。
        /// </summary>
        /// <remarks>
        /// 1点目と2点目を入れ替えても距離は同じです。
        /// </remarks>
        /// <param name="a">色</param>
        /// <param name="b">色</param>
        /// <returns>距離</returns>
        public static double DistanceAhsv2(this Color a, Color b)
        {
            var da = a.A - b.A;
            int ah = 0, bh = 0;
            a.ToHsv(ref ah, out int as_, out int av);
            b.ToHsv(ref bh, out int bs, out int bv);
            var h = DH(ah, bh);
            var s = as_ - bs;
            var v = av - bv;
            // Squared H, S and V differences are weighted by the smaller alpha, plus the squared
            // alpha difference; two fully transparent colors come out as 0 whatever their RGB.
            var distance = (h * h + s * s + v * v) * Math.Min(a.A, b.A) + da*da;
            return distance;
        }

        private static double DH(int ah, int bh)
        {
            // ah and bh come from ToHsv in 0–255, so the mask leaves the absolute difference
            // unchanged.
            var h = (Math.Abs(ah - bh)) & 0xFF;
            return h;
        }

        /// <summary>
        /// 歪んだ色空間でRGBA(六角錐)の色空間上の距離を取得します。
        /// </summary>
        /// <remarks>
        /// 1点目と2点目を入れ替えても距離は同じです。
        /// </remarks>
        /// <param name="a">色</param>
        /// <param name="b">色</param>
        /// <returns>距離</returns>
        public static double DistanceArgb2(this Color a, Color b)
        {
            var da = a.A - b.A;
            var dr = a.R - b.R;
            var dg = a.G - b.G;
            var db = a.B - b.B;
            // Same form as DistanceAhsv2, over the R, G and B differences instead.
            var distance = (dr * dr + dg *dg + db * db) * Math.Min(a.A, b.A) + da*da;
            return distance;
        }
    }
}
