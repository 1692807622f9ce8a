/*
 * Draws a stacked, filled bar chart from the records of an AxesConnection. DrawCore decides which
 * axis carries text labels and which carries values. It then groups records by label and then by
 * sub label, and turns each group into stacked segments whose begin and end are running sums of
 * values per brush. The value axis is rescaled from those sums unless manual scaling is set. Each
 * segment rectangle is placed inside its label's slot and then narrowed to the relative rectangle
 * stored for its sub label. Sub label rectangles live in a DictionaryList shared between the
 * public setters and DrawCore, which fills in any sub label still missing one.
 */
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
    public class ChartCreatorFilled : ChartCreator
    {

        public const ChartAxisType ValuePriority = ChartAxisType.PlotSubType;

        #region Config : sub labels

        #region Config field Backing field

        /// <summary>
        /// Relative rectangles keyed by sub label. This stays null until GetSubLabelsScale or
        /// SetSubLabelsScale creates it; while it is null, DrawCore works on a temporary list.
        /// </summary>
        private DictionaryList<string, RectangleF> _sub_labels_scale = null;

        #endregion Config field Backing field

        /// <summary>
        /// 副ラベルの表示位置の相対位置。
        /// </summary>
        /// <returns></returns>
        public DictionaryList<string, RectangleF> GetSubLabelsScale()
        {
            // Creates the list lazily, so unlike the SubLabelsScale getter this does not return
            // null.
            if (_sub_labels_scale == null)
            {
                _sub_labels_scale = new DictionaryList<string, RectangleF>();
            }
            return _sub_labels_scale;
        }
        /// <summary>
        /// 副ラベルの表示位置の相対位置。
        /// </summary>
        public DictionaryList<string, RectangleF> SubLabelsScale
        {
            get { return _sub_labels_scale; }
            set { _sub_labels_scale = value; }
        }

        /// <summary>
        /// 副ラベルの表示位置を自動で決めます。<para />
        /// </summary>
        /// <param name="subLabels">副ラベルの文字列。</param>
        /// <param name="xIsLabel">主ラベルの位置がグラフと同じ方向にあるか。</param>
        /// <param name="interval">間隔。</param>
        /// <param name="allReaet">true にすると既存の内容はリセットされます。</param>
        public void SetSubLabelsScale(IEnumerable<string> subLabels, bool xIsLabel, float interval = 0.01f, bool allReaet = true)
        {
            Checker.ArgumentNotNull(subLabels);
            // The interval is taken off both sides of the slot, so 0.5 or more leaves a zero or
            // negative height.
            Checker.ArgumentTrue(0 <= interval && interval < 1);
            _sub_labels_scale = _sub_labels_scale ?? new DictionaryList<string, RectangleF>();
            SetSubLabelsScaleCore(_sub_labels_scale, subLabels, xIsLabel, interval, allReaet);
        }

        /// <summary>
        /// 副ラベルの表示位置を自動で決めます。<para />
        /// </summary>
        /// <param name="list">結果の格納先。</param>
        /// <param name="subLabels">副ラベルの文字列。</param>
        /// <param name="xIsLabel">主ラベルの位置がグラフと同じ方向にあるか。</param>
        /// <param name="interval">間隔。</param>
        /// <param name="allReaet">true にすると既存の内容はリセットされます。</param>
        private static void SetSubLabelsScaleCore(DictionaryList<string, RectangleF> list, IEnumerable<string> subLabels, bool xIsLabel, float interval, bool allReaet)
        {
            // Duplicate sub labels collapse to one entry, so each one gets a single slot.
            string[] sub_labels = subLabels.Where().Distinct().ToArray();
            if (allReaet)
            {
                list.Clear();
            }
            foreach (var sub_label in sub_labels)
            {
                // Without a reset, labels that already have a rectangle keep it, and only new ones
                // receive the NaN placeholder.
                if (allReaet || !list.ContainsKey(sub_label))
                {
                    list[sub_label] = new RectangleF(float.NaN, float.NaN, float.NaN, float.NaN);
                }
            }
            // Any entry whose rectangle fails IsValid gets a slot computed from its index among
            // all entries, so its position depends on list.Count. Example with interval 0.01, four
            // entries and index 1: around is 0.98, x is 0.25 + 0.01 = 0.26, width is 0.98 / 4 =
            // 0.245, y is 0.01 and height is 0.98.
            for (int i = 0; i < list.Count; i++)
            {
                var kv = list[i];
                if (!kv.Value.IsValid())
                {
                    float interval_o_f = interval;
                    float around_f = 1 - interval * 2;
                    float main_x_f = 1f * i / list.Count + interval_o_f;
                    float main_y_f = interval_o_f;
                    float main_width_f = around_f / list.Count;
                    float main_height_f = around_f;
                    // When labels lie along X, the slots split the width; otherwise x/y and
                    // width/height are swapped so the slots split the height.
                    var area_f = xIsLabel ?
                        new RectangleF(main_x_f, main_y_f, main_width_f, main_height_f) :
                        new RectangleF(main_y_f, main_x_f, main_height_f, main_width_f);
                    // Replaces the entry at index i, keeping its key and storing the new
                    // rectangle.
                    list[i] = TypeInference.Cache(list[i].Key).WithValue(area_f);
                }
            }
        }

        #endregion Config : sub labels

        /// <summary>
        /// Returns the chart items to show. With draw false it still rescales the value axis,
        /// resets labels and fills sub label slots, but paints nothing.
        /// </summary>
        protected internal sealed override ChartDrawingItems DrawCore(Graphics2D g, AxesConnection connection, bool draw)
        {
            Checker.ArgumentNotNull(g);
            Checker.ArgumentNotNull(connection);

            var items = ChartDrawingItems.AxisX | ChartDrawingItems.AxisY;
            ChartAxisType label_axis_type;
            ChartAxisType value_axis_type;
            // Labels on X with values on Y give vertical bars, and the reverse pairing gives
            // horizontal bars; any other column layout is handled as invalid data.
            if (connection.ContainsTextColumn(ChartAxisType.X) && connection.ContainsValueColumn(ChartAxisType.Y))
            {
                label_axis_type = ChartAxisType.X;
                value_axis_type = ChartAxisType.Y;
            }
            else if (connection.ContainsTextColumn(ChartAxisType.Y) && connection.ContainsValueColumn(ChartAxisType.X))
            {
                label_axis_type = ChartAxisType.Y;
                value_axis_type = ChartAxisType.X;
            }
            else
            {
                return DrawCoreInvalidData(g, draw);
            }
            // Only the LegendSeriesFill bit of the coloring result is kept.
            items |= connection.SetColoring(ChartAxisType.Color) & ChartDrawingItems.LegendSeriesFill;
            bool xIsLabel = label_axis_type == ChartAxisType.X;

            //棒の情報
            //main : ラベル（期間A, 期間B）-> eu
            //sub_ : サブラベル（燃料, 食料, エネルギー）-> main
            //series_ : 系列（通常, 大きい, 小さい）-> sub_
            //style_ : fig
            var figures = connection.GetRecords().
                Select((rec, i) => new
                {
                    Style = rec.Style,
                    Value = rec.Values[value_axis_type],
                    Label = rec.Texts[label_axis_type],//values
                    LabelSub = rec.Texts[label_axis_type.ToSub()],//supbs
                    Priority = rec.Texts[ChartAxisType.PlotSubType] + " " + rec.ColoringIndex(i, ChartAxisType.Color).ToString("D10")//coloring
                }).
                Where(obj => obj.Label != null).
                GroupBy(obj => obj.Label).
                OrderBy(group => group.Key).//label
                SelectMany(label_group =>
                {
                    var subs = label_group.GroupBy(obj => obj.LabelSub).
                        OrderBy(group => group.Key).//subs
                        Select(group =>
                        {
                            // Within one label and sub label, records are ordered by Priority
                            // descending and grouped by brush, and each group becomes a segment
                            // that starts where the previous one ended. Priority joins the
                            // PlotSubType text with the coloring index padded to ten digits, so
                            // string order follows numeric order. Example: brush A with values 3
                            // and 1, followed by brush B with value 2, gives segments A 0..4 and B
                            // 4..6.
                            var vs = group.//same label
                                OrderByDescending(obj => obj.Priority).//color type
                                GroupBySeriesOf(obj => obj.Style.Brush).
                                SelectWithPrevious(same_color => new { Brush = same_color.Key, Begin = 0.0, End = same_color.Select(obj => obj.Value).Sum() },
                                                   (prev, same_color) => new { Brush = same_color.Key, Begin = prev.End, End = prev.End + same_color.Select(obj => obj.Value).Sum() }).
                                ToArray();
                            // Blank label and sub label keys become the empty string.
                            return new
                            {
                                Values = vs,
                                Label = string.IsNullOrWhiteSpace(label_group.Key) ? "" : label_group.Key,
                                LabelSub = string.IsNullOrWhiteSpace(group.Key) ? "" : group.Key
                            };
                        });
                    return subs;
                }).
                ToArray();

            var value_axis = Axes.Get(value_axis_type);
            // Stack ends plus 0 feed the automatic scale, so zero is among the values the axis is
            // fitted to.
            if ((value_axis.Options & ChartAxialValueOptions.ManualScale) == 0)
            {
                var values = figures.SelectMany(obj => obj.Values.Select(a => a.End)).ConcatItem(0.0);
                value_axis.ValueLabels.Clear();
                value_axis.ScaleLines.Clear();
                connection.AxisConnectToValues(value_axis.Type, values);
            }
            ChartAxisSettings label_axis = Axes.Get(label_axis_type);
            // Every label found in the data is reset as in use; the resulting list order decides
            // each label's slot below.
            label_axis.ResetInvervalLabels(figures.Select(bar => TypeInference.Cache(bar.Label).WithValue(true)).ToArray());//ラベルのリセット

            DictionaryList<string, bool> labels = label_axis.GetLabelsUseage();
            // When no rectangles were configured, a temporary list is filled and discarded after
            // this call. Otherwise any missing sub labels are added to the stored list with zero
            // interval. Example: with four new sub labels and none configured, index 1 gets x
            // 0.25, width 0.25, y 0 and height 1.
            DictionaryList<string, RectangleF> sub_labels_scale = _sub_labels_scale ?? new DictionaryList<string, RectangleF>();
            SetSubLabelsScaleCore(sub_labels_scale, figures.Select(bar => bar.LabelSub), xIsLabel, 0, false);

            if (!draw)
            {
                return items;
            }

            FigureStyle figure_style = new FigureStyle();

            ChartAxis value_axis_on_plot_area = AxesForDraw.Get(value_axis_type);
            // One slot per label in the axis label list, looked up by IndexOf below.
            var main_areas = Format.DivideArea(labels.Count, xIsLabel).ToArray();
            foreach (var bar in figures)
            {
                // Bars whose label or sub label has no slot are skipped.
                if (labels.ContainsKey(bar.Label) &&
                    sub_labels_scale.ContainsKey(bar.LabelSub))
                {
                    var main_area = main_areas[labels.IndexOf(bar.Label)];
                    var sub_area = sub_labels_scale[bar.LabelSub];
                    foreach (var v in bar.Values)
                    {
                        var area = main_area;
                        // Begin and end become axis scale positions, and the segment occupies
                        // their difference within the label slot.
                        float v_begin = value_axis_on_plot_area.ValueToScale(v.Begin);
                        float v_end = value_axis_on_plot_area.ValueToScale(v.End);
                        float v_value = v_end - v_begin;
                        if (xIsLabel)
                        {
                            // Example: begin 0.2 and end 0.5 give v_value 0.3 and v_begin 0.5. The
                            // segment then spans 0.5 to 0.8 from the top, which is 0.2 to 0.5 from
                            // the bottom.
                            v_begin = (1f - v_begin - v_value); //縦に0が来るようにする
                            area = new System.Drawing.RectangleF(main_area.Left, main_area.Top + main_area.Height * v_begin, main_area.Width, main_area.Height * v_value);
                        }
                        else
                        {
                            area = new System.Drawing.RectangleF(main_area.Left + main_area.Width * v_begin, main_area.Top, main_area.Width * v_value, main_area.Height);
                        }
                        // The sub label rectangle is applied relative to the segment, so a sub
                        // label with X 0.25 and Width 0.25 takes the second quarter of its width.
                        area = new System.Drawing.RectangleF(
                            area.Left + area.Width * sub_area.X, area.Top + area.Height * sub_area.Y,
                            area.Width * sub_area.Width, area.Height * sub_area.Height);

                        // One style object is reused, so its fields are reset before each
                        // rectangle.
                        figure_style.ResetFields();
                        figure_style.Mode = DrawMode.FillWinding;
                        figure_style.Area.Alignment = PelsaVan.Text.TextAlignment.TopLeft;
                        figure_style.Brush.OverwritedBy(v.Brush);
                        figure_style.Area.Size = area.Size;
                        g.DrawRectangleArea(area.X, area.Y, figure_style);
                    }
                }
            }
            return items;
        }
    }
}
