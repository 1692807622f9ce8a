/*
 * Draws one closed polygon per series around axes built from the value columns, with each vertex
 * being the average of that series' records on one column. Records are grouped by series text, or
 * into one default series, and split by PlotSubType text into middle, maximum and minimum rows. A
 * missing maximum falls back to the middle polygon, and a missing minimum falls back to points at
 * scale 0. When the chart type includes Conter, a winding fill of the minimum and maximum outlines
 * is drawn first, then those outlines, then the middle outlines. RetouchValueScale reshapes axis
 * scale values through one of two curves.
 */
using PelsaVan;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;
using PelsaVan.Drawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelsaVan.Drawing
{
    [Serializable]
    public class ChartCreatorLader : ChartCreator
    {
        public enum AxisScaleType
        {
            Normal,
            Square,
        }
        /// <summary>
        /// Square is the default curve used by RetouchValueScale.
        /// </summary>
        private AxisScaleType _scale = AxisScaleType.Square;
        public const ChartAxisType ValueType = ChartAxisType.PlotSubType;
        /// <summary>
        /// PlotSubType text equal to one of these marks a record as middle, maximum or minimum;
        /// records with any other text appear in no polygon.
        /// </summary>
        public const string
            ValueTypeMid = "",
            ValueTypeMax = "#Max#",
            ValueTypeMin = "#Min#";
        private const string DefaultSeries = "#Default#";
        public ChartCreatorLader()
        {
            Format.Type = ChartType.FilledLader;
        }

        public AxisScaleType AxisScale { get { return _scale; } set { _scale = value; } }

        /// <summary>
        /// Both curves map 0..1 onto roughly 0.1..1, keeping small values away from the centre. For
        /// Square, 0 gives 0.04 / 1.44 * 0.9 + 0.1 ≈ 0.125 and 1 gives 1.0, with a floor of 0.01.
        /// For Normal, 0 gives 0.1 and 1 gives 1.0.
        /// </summary>
        protected internal override float RetouchValueScale(float original, ChartAxisType axis)
        {
            switch (_scale)
            {
                case AxisScaleType.Square:
                    float k = 0.2f;
                    float value = Math.Max(0.01f, (original + k) * (original + k) / (1 + k) / (1 + k) * 0.9f + 0.1f);
                    return value;
                case AxisScaleType.Normal:
                default:
                    float scale = original * 0.9f + 0.1f;
                    return scale;
            }
        }

        /// <summary>
        /// Returns null when no record passes check, and callers read that as the kind being
        /// absent. Otherwise it averages column i across the matching records and pairs each
        /// average with the i-th axis; Zip stops at the shorter of the two.
        /// </summary>
        private PointF[] AveragePoints(int count, IEnumerable<ChartAxis> axes, string name, IEnumerable<Tuple<double[], string, string>> group, Func<Tuple<double[], string, string>, bool> check)
        {
            var things = group.Where(check).Select(t => t.Item1).ToArray();
            if (things == null || things.Length == 0)
            {
                return null;
            }
            var avr = Enumerable.Range(0, count).Select(i => things.Average(a => a[i]));
            DrawingExtensions.Center(Format.Area);
            var points = avr.Indexed().Zip(axes, (value, axis) => Format.LaderPoint(value.Index, count, axis.ValueToScale(value.Element))).ToArray();

            return points;
        }
        private PointF[] ZeroPoints(int count)
        {
            // Every vertex sits at scale 0.
            var points = Enumerable.Range(0, count).Select(i => Format.LaderPoint(i, count, 0)).ToArray();
            return points;
        }

        protected internal sealed override ChartDrawingItems DrawCore(Graphics2D g, AxesConnection data, bool draw)
        {
            Checker.ArgumentNotNull(g);
            Checker.ArgumentNotNull(data);

            // With no value columns there is nothing to plot, so the invalid-data drawing is
            // returned.
            if (data.OriginalValueCount <= 0)
            {
                return DrawCoreInvalidData(g, draw);
            }

            int count = data.OriginalValueCount;

            Format.SetAxes(data.ValueColumns);

            var items = ChartDrawingItems.AxisLader;
            // Without a Series column, every record falls in the one default group, which gets
            // index -1 and sorts before named series.
            var series_name = TypeInference<ConnectedRecord>.Func<string>(_ => DefaultSeries);
            if (data.ContainsTextColumn(ChartAxisType.Series))
            {
                items |= ChartDrawingItems.LegendSeriesLine;
                series_name = record => record.Texts.Series;
            }
            if (!draw)
            {
                return items;
            }
            var value_type = TypeInference<ConnectedRecord>.Func<string>(_ => ValueTypeMid);
            if (data.ContainsTextColumn(ChartAxisType.PlotSubType))
            {
                value_type = record => record.Texts[ChartAxisType.PlotSubType];
            }

            var things = data.GetRecords().
                Select(record => Tuple.Create(record.OriginalValues.SelectValue().ToArray(),
                                                       series_name(record),
                                                       value_type(record))).
                    GroupBy(t => t.Item2).
                    Select(group =>
                    {
                        // Series without middle rows are dropped after this step.
                        var mid = AveragePoints(count, data.OriginalValueColumnAxes, group.Key, group, t => t.Item3 == ValueTypeMid);
                        var max = AveragePoints(count, data.OriginalValueColumnAxes, group.Key, group, t => t.Item3 == ValueTypeMax);
                        var min = AveragePoints(count, data.OriginalValueColumnAxes, group.Key, group, t => t.Item3 == ValueTypeMin);
                        // DrawMax and DrawMin record whether such rows existed before the
                        // fallbacks fill Max and Min.
                        var color = new
                        {
                            DrawMax = max != null,
                            DrawMin = min != null,
                            Mid = mid,
                            Max = max ?? mid,
                            Min = min ?? ZeroPoints(count),
                            Name = group.Key,
                            Index = group.Key == DefaultSeries ? -1 : Format.GetSeriesIndex(group.Key)
                        };
                        return color;
                    }).
                    Where(obj => obj.Mid != null).
                    OrderBy(obj => obj.Index).
                    ToArray();


            if ((Format.Type & ChartType.Conter) != 0)
            {
                foreach (var color in things)
                {
                    var style = Format.GetSeriesStyle(color.Name, false, true);
                    // Min is closed back to its first point and followed by Max, closed the same
                    // way, forming one path filled with the winding rule.
                    var zone = color.Min.ConcatItem(color.Min.First()).Concat(color.Max).
                        ConcatItem(color.Max.First()).ToArray();
                    style.Mode = DrawMode.FillWinding;
                    g.Draw(zone, style, -1, -1);
                }
            }
            foreach (var color in things)
            {
                //1
                var style = Format.GetSeriesStyle(color.Name, true, false);
                // Minimum and maximum outlines of all series are drawn before any middle outline,
                // so the middle outlines are painted over them.
                style.Mode = DrawMode.Closed;
                if (color.DrawMin)
                {
                    g.Draw(color.Min, style, -1, -1);
                }
                if (color.DrawMax)
                {
                    g.Draw(color.Max, style, -1, -1);
                }
            }
            foreach (var color in things)
            {
                //2
                var style = Format.GetSeriesStyle(color.Name, false, false);
                // Middle outlines use the series style variant selected by false, false, unlike
                // the true, false variant used for the bounds.
                style.Mode = DrawMode.Closed;
                g.Draw(color.Mid, style, -1, -1);
            }
            return items;
        }
    }
}
