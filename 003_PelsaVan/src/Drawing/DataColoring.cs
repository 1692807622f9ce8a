/*
 * Turns two numeric scales and two text values into an ARGB color for chart data. ToColor calls
 * SetArgb, which seeds the channels with ErrorColor when every input is empty and with
 * DefaultColor otherwise, then hands them to SetArgbCore. The base SetArgbCore converts the seed
 * to HSV, lets four overridable hooks adjust alpha, hue, saturation and value in a fixed order,
 * and converts back only if HSV changed. The nested subclasses differ in which hooks they fill:
 * hue rotation, alpha, or lightness. A series wrapper first looks up a color by series name and
 * then delegates to another coloring.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Text;
using T = PelsaVan.TypeInference;
using D = PelsaVan.Drawing.Colors;

namespace PelsaVan.Drawing
{
    [Serializable]
    [KnownType(nameof(GetKnownTypes))]
    public abstract class DataColoring : NonElement
    {
        /// <summary>
        /// Supplies the nested coloring types to data contract serialization through the KnownType
        /// attribute on the class.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(DataColoringLoopHue);

            yield return typeof(DataColoringLoopHueAlpha);

            yield return typeof(DataColoringLoopHueLight);

            yield return typeof(DataColoringLightHue);

            yield return typeof(DataColoringLight);
        }

        /// <summary>
        /// Fraction of the hue range that a scale of 1 can rotate; MaxHue keeps it in [0, 1].
        /// </summary>
        private float _max_hue = 0.75f;

        private Color _default = Colors.FromHsv(0, 255, 128, 255);
        /// <summary>
        /// Opaque black, used when no input carries any data.
        /// </summary>
        private Color _error = Color.FromArgb(255, 0, 0, 0);

        public Color ToColor(float scale1, float scale2, string text1, string text2)
        {
            byte a, r, g, b;
            SetArgb(scale1, scale2, text1, text2, out a, out r, out g, out b);
            Color result = Color.FromArgb(a, r, g, b);
            return result;
        }

        public void SetArgb(float scale1, float scale2, string text1, string text2
            , out byte a, out byte r, out byte g, out byte b)
        {
            // Empty means both scales are NaN and both texts are null or whitespace. Any one
            // usable input selects the default seed instead.
            if (float.IsNaN(scale1) && float.IsNaN(scale2)
                && String.IsNullOrWhiteSpace(text1) && String.IsNullOrWhiteSpace(text2))
            {
                a = _error.A;
                r = _error.R;
                g = _error.G;
                b = _error.B;
            }
            else
            {
                a = _default.A;
                r = _default.R;
                g = _default.G;
                b = _default.B;
            }

            SetArgbCore(scale1, scale2, text1, text2, ref a, ref r, ref g, ref b);
        }

        protected internal virtual void SetArgbCore(float scale1, float scale2, string text1, string text2
            , ref byte a, ref byte r, ref byte g, ref byte b)
        {
            // h goes in by ref with 0 as its starting value.
            int h = 0, s, v;
            Colors.RgbtoHsv(r, g, b, ref h, out s, out v);
            int hh = h, ss = s, vv = v;

            // Order matters where hooks touch the same channel: scale1 runs before scale2, then
            // text1 and text2, and each sees the changes made before it.
            SetAhsvCore1(scale1, ref a, ref hh, ref ss, ref vv);
            SetAhsvCore2(scale2, ref a, ref hh, ref ss, ref vv);
            SetAhsvCore1(text1, ref a, ref hh, ref ss, ref vv);
            SetAhsvCore2(text2, ref a, ref hh, ref ss, ref vv);

            // When HSV is unchanged the back conversion is skipped, so the seed RGB stays exact.
            // Hue wraps by masking with 0xFF (250 + 20 = 270 gives 14), and saturation and value
            // are limited to 0–255. Alpha changes apply directly, without any conversion.
            if (hh != h || ss != s || vv != v)
                D.HsvtoRgb(hh & 0xFF, ss.Limit(0, 0xFF), vv.Limit(0, 0xFF), out r, out g, out b);
        }

        /// <summary>
        /// The hooks do nothing by default; subclasses override only the ones they use.
        /// </summary>
        protected internal virtual void SetAhsvCore1(float scale1, ref byte a, ref int h, ref int s, ref int v)
        { }

        protected internal virtual void SetAhsvCore2(float scale2, ref byte a, ref int h, ref int s, ref int v)
        { }

        protected internal virtual void SetAhsvCore1(string text1, ref byte a, ref int h, ref int s, ref int v)
        { }

        protected internal virtual void SetAhsvCore2(string text2, ref byte a, ref int h, ref int s, ref int v)
        { }

        /// <summary>
        /// Maps scale linearly from min toward max, truncates, then limits the result to the range.
        /// Example: 0.5 over 0–255 gives 127, and 2 gives 510, which is limited to 255.
        /// </summary>
        protected internal static int ToColorValue(float scale, int min, int max)
            => (min + (int)(scale * (max - min))).Limit(min, max);

        public float MaxHue
        {
            get { return _max_hue; }
            // Limit keeps the value in [0, 1].
            set { _max_hue = value.Limit(0, 1); }
        }

        public Color DefaultColor
        {
            get { return _default; }
            set { _default = value; }
        }

        public Color ErrorColor
        {
            get { return _error; }
            set { _error = value; }
        }

        public override string ToString()
        {
            string str = this.GetType().Name + ":" + _default.ToString();
            return str;
        }

        internal static DataColoring Default()
            => new DataColoringDefault();


        internal static DataColoring Series(ChartFormat format, DataColoring valueCore)
            => new DataColoringSeries(format, valueCore);

        public static DataColoring LoopHue()
            => new DataColoringLoopHue();

        public static DataColoring LoopHueAlpha()
            => new DataColoringLoopHueAlpha();

        public static DataColoring LoopHueLight()
            => new DataColoringLoopHueLight();

        public static DataColoring LightHue()
            => new DataColoringLightHue();

        public static DataColoring Light()
            => new DataColoringLight();

        /// <summary>
        /// Wraps an optional core coloring. With a null core every step is skipped and the seed
        /// color passes through.
        /// </summary>
        private abstract class DataColoringFormat : DataColoring
        {
            private readonly DataColoring _core;
            private readonly ChartFormat _format;

            protected ChartFormat Format => _format;

            public DataColoringFormat(ChartFormat format, DataColoring core)
            {
                _format = format;
                _core = core;
            }

            /// <summary>
            /// Hands the whole pipeline to the core, so the core's own hooks run with the core's
            /// own MaxHue. The hook overrides below forward to the core in the same way.
            /// </summary>
            protected internal override void SetArgbCore(float scale1, float scale2, string text1, string text2
                , ref byte a, ref byte r, ref byte g, ref byte b)
            {
                if (_core != null)
                    _core.SetArgbCore(scale1, scale2, text1, text2, ref a, ref r, ref g, ref b);
            }

            protected internal override void SetAhsvCore1(float scale1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (_core != null)
                    _core.SetAhsvCore1(scale1, ref a, ref h, ref s, ref v);
            }

            protected internal override void SetAhsvCore1(string text1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (_core != null)
                    _core.SetAhsvCore1(text1, ref a, ref h, ref s, ref v);
            }

            protected internal override void SetAhsvCore2(float scale2, ref byte a, ref int h, ref int s, ref int v)
            {
                if (_core != null)
                    _core.SetAhsvCore2(scale2, ref a, ref h, ref s, ref v);
            }

            protected internal override void SetAhsvCore2(string text2, ref byte a, ref int h, ref int s, ref int v)
            {
                if (_core != null)
                    _core.SetAhsvCore2(text2, ref a, ref h, ref s, ref v);
            }
        }

        private class DataColoringSeries : DataColoringFormat
        {
            public DataColoringSeries(ChartFormat format, DataColoring core)
                : base(format, core)
            { }

            protected internal override void SetArgbCore(float scale1, float scale2, string text1, string text2
                , ref byte a, ref byte r, ref byte g, ref byte b)
            {
                // Only the first non-blank text is used, as a series name. If the format's series
                // style has a brush color, that color replaces all four channels. The text is then
                // nulled so the core does not also parse it as a number.
                if (!String.IsNullOrWhiteSpace(text1))
                {
                    Color? color = Format.GetSeriesStyle(text1, false, false).Brush.Color;
                    if (color.HasValue)
                    {
                        a = color.Value.A;
                        r = color.Value.R;
                        g = color.Value.G;
                        b = color.Value.B;
                    }

                    text1 = null;
                }
                else if (!String.IsNullOrWhiteSpace(text2))
                {
                    Color? color = Format.GetSeriesStyle(text2, false, false).Brush.Color;
                    if (color.HasValue)
                    {
                        a = color.Value.A;
                        r = color.Value.R;
                        g = color.Value.G;
                        b = color.Value.B;
                    }

                    text2 = null;
                }

                // The core then adjusts from the series color, or from the seed when no color was
                // found.
                base.SetArgbCore(scale1, scale2, text1, text2, ref a, ref r, ref g, ref b);
            }
        }

        private class DataColoringDefault : DataColoring
        {
            /// <summary>
            /// Leaves the seed untouched, so the result is exactly DefaultColor or ErrorColor.
            /// </summary>
            protected internal override void SetArgbCore(float scale1, float scale2, string text1, string text2
                , ref byte a, ref byte r, ref byte g, ref byte b)
            { }
        }

        [Serializable]
        private class DataColoringLoopHue : DataColoring
        {
            protected internal sealed override void SetAhsvCore1(float scale1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (float.IsNaN(scale1)) return;

                // Adds up to MaxHue of the hue range: a scale of 1 with the 0.75 default adds 191,
                // and the base wraps any overflow.
                h += ToColorValue(scale1 * MaxHue, 0, 255);
            }

            protected internal sealed override void SetAhsvCore1(string text1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (text1 == null) return;

                // Takes the first signed decimal number in the text, such as -3.5 in "a-3.5b",
                // converts it with OperationInfoConverter and reuses the numeric hook. Text
                // without digits changes nothing.
                Match match = StringExtensions.MatchOf(text1, @"(\+|-|)[0-9]+(\.[0-9]+|)", RegexOptions.None);
                if (match.Success)
                    SetAhsvCore1(OperationInfoConverter.To<float>(match.Value, 0f, null), ref a, ref h, ref s, ref v);
            }
        }

        [Serializable]
        private class DataColoringLoopHueAlpha : DataColoringLoopHue
        {
            /// <summary>
            /// Alpha follows scale2 linearly, so 0.5 gives 127; NaN gives full opacity.
            /// </summary>
            protected internal sealed override void SetAhsvCore2(float scale2, ref byte a, ref int h, ref int s, ref int v)
            {
                if (float.IsNaN(scale2))
                {
                    a = 255;
                    return;
                }

                a = (byte)((int)(scale2 * 255f)).Limit(0, 255);
            }
        }

        [Serializable]
        private class DataColoringLoopHueLight : DataColoringLoopHue
        {
            /// <summary>
            /// A scale2 of 1 keeps saturation and value, and 0 lowers them by 255 and 128 before
            /// the base limits them. Example: s 200, v 150 and scale 0.5 give s 72 and v 86. NaN
            /// counts as 1 and so changes nothing.
            /// </summary>
            protected internal sealed override void SetAhsvCore2(float scale2, ref byte a, ref int h, ref int s, ref int v)
            {
                if (float.IsNaN(scale2))
                    scale2 = 1f;

                s = ToColorValue(scale2, s - 255, s);
                v = ToColorValue(scale2, v - 128, v);
            }
        }

        [Serializable]
        private class DataColoringLightHue : DataColoring
        {
            /// <summary>
            /// Hue starts rotating above 0.2 and darkening applies below 0.3, so values between the
            /// two get both.
            /// </summary>
            private const float __th1 = 0.2f;
            private const float __th2 = 0.3f;

            protected internal sealed override void SetAhsvCore1(float scale1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (float.IsNaN(scale1)) return;

                scale1 = scale1.Limit(0f, 1f);

                if (__th1 < scale1)
                {
                    // Rescales 0.2–1 onto 0–1. Example: 0.25 gives 0.0625, and times the 0.75
                    // default MaxHue that adds 11 hue steps.
                    float rate = (scale1 - __th1) / 0.8f;
                    h += ToColorValue(rate * MaxHue, 0, 255);
                }

                if (scale1 < __th2)
                {
                    // After the clamp to [0, 1] only zero passes this test; it yields black and
                    // skips the square-root step.
                    if (scale1 <= double.Epsilon)
                    {
                        v = 0;
                        s = 0;
                        return;
                    }

                    // The square root softens the darkening: 0.15 keeps about 0.71 of the current
                    // value.
                    double ratio = Math.Sqrt(scale1 / __th2);
                    v = ToColorValue((float)ratio, 0, v);
                }
            }

            protected internal sealed override void SetAhsvCore1(string text1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (text1 == null) return;

                // Same number extraction as the hue-loop text hook, feeding the numeric hook
                // above.
                Match match = StringExtensions.MatchOf(text1, @"(\+|-|)[0-9]+(\.[0-9]+|)", RegexOptions.None);
                if (match.Success)
                    SetAhsvCore1(OperationInfoConverter.To<float>(match.Value, 0f, null), ref a, ref h, ref s, ref v);
            }
        }

        [Serializable]
        private class DataColoringLight : DataColoring
        {
            protected internal sealed override void SetAhsvCore1(float scale1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (float.IsNaN(scale1)) return;

                // Inverts the scale: 0 gives full value 255, 1 gives 0 and 0.25 gives 191, while
                // hue and saturation stay.
                scale1 = (1f - scale1).Limit(0f, 1f);
                v = ((int)(scale1 * 255f)).Limit(0, 255);
            }

            protected internal sealed override void SetAhsvCore1(string text1, ref byte a, ref int h, ref int s, ref int v)
            {
                if (text1 == null) return;

                // Same number extraction as the other text hooks, so the parsed number sets the
                // value through the inverted scale.
                Match match = StringExtensions.MatchOf(text1, @"(\+|-|)[0-9]+(\.[0-9]+|)", RegexOptions.None);
                if (match.Success)
                    SetAhsvCore1(OperationInfoConverter.To<float>(match.Value, 0f, null), ref a, ref h, ref s, ref v);
            }
        }
    }
}
