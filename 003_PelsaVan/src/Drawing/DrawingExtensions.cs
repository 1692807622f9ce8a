/*
 * Builds chart image creators from sequences of records, and supplies the small GDI+ geometry and
 * text-alignment helpers the drawing code uses. Each Chart method checks its required selectors
 * and coerces the caller's ChartFormat.Type with an OR mask then an AND mask. It then creates a
 * ChartCreator subclass and hands it the records together with selectors keyed by ChartAxisType,
 * which CreatePair builds (a null selector still yields its key, paired with null). ChartLader and
 * Chart3DDelaunayTriangles first turn each record into tuple rows, so a single selector shape
 * covers main/max/min values or Delaunay edges and nodes. The remaining helpers map RotateFlipType
 * onto coordinate pairs, convert between StringFormat and TextAlignment, measure point arrays,
 * test DrawMode flags, and return altered copies of Point, Size and Rectangle values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using STP = System.Threading.Tasks;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using DC=PelsaVan.Drawing.DrawingExtensions;
using Font = System.Drawing.Font;
using Graphics = System.Drawing.Graphics;
using Image = System.Drawing.Image;
using Matrix2Ex = System.Drawing.Drawing2D.Matrix;
using TAlign = PelsaVan.Text.TextAlignment;

namespace PelsaVan.Drawing
{
    using static ChartCreator;
    using PelsaVan.Analysis;
    using PelsaVan.Collections.Generic;
    using PelsaVan.Numerics.Matrixes;
    using PelsaVan.Reflection;
    using PelsaVan.Text;
    using PelsaVan.Windows.Forms;

    /// <summary>
    /// Stateless extension methods; every helper returns a new value or creator and leaves the
    /// drawing structs and fonts it receives unchanged, apart from the StringFormat that
    /// SetTextAlignment writes to.
    /// </summary>
    public static class DrawingExtensions
    {
        #region ChartCreator

        /// <summary>
        /// チャート画像作成オブジェクトをTキーで作る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TAxis"></typeparam>
        /// <param name="seriesData">シリーズを列挙</param>
        /// <param name="axisData">軸の決定に使われるデータ</param>
        /// <param name="axisLabel">軸ラベルの付け方</param>
        /// <param name="mainValues">現在位置の値を返すメソッド</param>
        /// <param name="maxValues">最高値を返すメソッド</param>
        /// <param name="minValues">最低値を返すメソッド</param>
        /// <param name="seriesName">シリーズ名を返すメソッド</param>
        /// <param name="axisMaxValue">軸の最大値</param>
        /// <param name="axisMinValue">軸の最小値</param>
        /// <param name="style">スタイルを改変するメソッド</param>
        /// <param name="format">書式</param>
        /// <returns></returns>
        public static ImageCreator<ChartCreatorLader, T> ChartLader<T, TAxis>(this IEnumerable<T> seriesData, IEnumerable<TAxis> axisData,
            Func<TAxis, string> axisLabel, Func<T, TAxis, double> mainValues, Func<T, TAxis, double> maxValues = null, Func<T, TAxis, double> minValues = null,
            Func<T, string> seriesName = null, Func<TAxis, double> axisMaxValue = null, Func<TAxis, double> axisMinValue = null,
            Action<T, FigureStyle> style = null, ChartFormat format = null)
        {
            Checker.NotNull(seriesData);
            Checker.ArgumentNotNull(axisData);
            Checker.ArgumentNotNull(axisLabel);
            Checker.ArgumentNotNull(mainValues);
            // Only the first 16 axes are read, and the array is materialised once, so axisData is
            // enumerated a single time no matter how many times the axis loop below runs.
            var axes = axisData.Take(16).ToArray();
            var fact = TypeInference<T>.Factory;
            // Each entry pairs a tag with a value function: "" for the main value, "#Max#" and
            // "#Min#" for the optional bounds. The flattening in the return statement produces one
            // row for each entry for each record.
            var data_types = TypeInference.Enumerate(new { type = "", value = mainValues });
            if (maxValues != null)
            {
                data_types = data_types.ConcatItem(new { type = "#Max#", value = maxValues });
            }
            if (minValues != null)
            {
                data_types = data_types.ConcatItem(new { type = "#Min#", value = minValues });
            }
            // A missing format defaults to FilledLader. The caller's type is then forced to
            // include the Lader bits, and every bit outside FilledLader is cleared, so the creator
            // always receives a radar-family type.
            format = format ?? new ChartFormat(ChartType.FilledLader);
            format.Type |= ChartType.Lader;
            format.Type &= ChartType.FilledLader;
            var cc = new ChartCreatorLader { Format = format };
            // The factory fixes the row type (tag, value function, record) so that the typed
            // selectors, the empty sequence and the style adapter below all agree on one element
            // type.
            var fact2 = TypeInference<Tuple<string, Func<T, TAxis, double>, T>>.Factory;
            // This empty sequence only gives CreatePair its element type; CreatePair never
            // enumerates its records argument.
            var infos = fact2.Empty();
            // The dictionary is shared by all axis lambdas and cleared at the start of each one,
            // so a header set for one axis does not carry over to the next.
            var others = new Dictionary<DataHeadKeys, string>();
            var infos2 = axes.Take(16).Select((a, i) =>
            {
                // Each row carries its own value function, so one selector per axis serves every
                // kind of row. For a "#Max#" row of record r on axis a it returns maxValues(r, a),
                // and for a main row it returns mainValues(r, a).
                var selector = fact2.Func<double>(item => item.Item2(item.Item3, a));
                others.Clear();
                if (axisMaxValue != null)
                {
                    // Axis bounds are stored as header information in string form, produced by
                    // double.ToString with the current culture.
                    others[DataHeadKeys.AxisMaxValue] = axisMaxValue(a).ToString();
                }
                if (axisMinValue != null)
                {
                    others[DataHeadKeys.AxisMinValue] = axisMinValue(a).ToString();
                }
                return TypeInference.ReturnAs<IDataSelectorFrom<Tuple<string, Func<T, TAxis, double>, T>>>(
                    DataCollections.ToDataSelector(selector, axisLabel(a),
                        others.Select(pair => DataCollections.ToHeaderInformation(pair.Key, pair.Value))));
            });
            // Axis keys follow position: the first axis gets (ChartAxisType)0, the second
            // (ChartAxisType)1, and so on, so the axis order in axisData decides which key each
            // one gets.
            var infos3 = infos2.ZipKey<ChartAxisType, IDataSelectorFrom<Tuple<string, Func<T, TAxis, double>, T>>>((_, i) => (ChartAxisType)i);
            if (maxValues != null || minValues != null)
            {
                // The PlotSubType selector returns the row tag, which lets the creator tell apart
                // the main, max and min rows of the same record. It is added only when a bound
                // function exists, because otherwise every tag would be "".
                infos3 = infos3.ConcatItem(infos.CreatePair(item => item.Item1, ChartAxisType.PlotSubType));
            }
            if (seriesName != null)
            {
                // Series names come from the record inside the row, so the main, max and min rows
                // of one record share a series name.
                infos3 = infos3.ConcatItem(infos.CreatePair(item => seriesName(item.Item3), ChartAxisType.Series));
            }
            // Adapts the per-record style callback to the tuple rows by passing on each row's
            // original record. Each record therefore yields one style call per row built for it.
            var actions = style == null ? null : fact2.Action<FigureStyle>((rec, s) => style(rec.Item3, s));
            // Flattens records into rows. With three records and maxValues given, data_types holds
            // two entries, so six rows are built: ("", main, r) and ("#Max#", max, r) for each r.
            // The as cast gives null if the creator is of another type.
            return cc.ToImageCreator(seriesData, data => data.SelectMany(item => data_types.Select(pair => Tuple.Create(pair.type, pair.value, item))), actions, infos3) as ImageCreator<ChartCreatorLader, T>;
        }

        /// <summary>
        /// チャート画像作成オブジェクトをTキーで作る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records"></param>
        /// <param name="item">項目</param>
        /// <param name="itemLabel"></param>
        /// <param name="value">値</param>
        ///  <param name="valueLabel"></param>
        /// <param name="subItem"></param>
        /// <param name="color"></param>
        ///  <param name="colorLabel"></param>
        /// <param name="valuePriority">複数の値が重なった時"item,subItem"の値はどの値を使うか。</param>
        /// <param name="seriesName">シリーズ名を返すメソッド</param>
        /// <param name="xIsLabel"></param>
        /// <param name="style">スタイルを改変するメソッド</param>
        /// <param name="format">書式</param>
        /// <returns></returns>
        public static ImageCreator<ChartCreatorFilled, T> ChartFilled<T>(this IEnumerable<T> records, Func<T, string> item, string itemLabel = null,
            Func<T, double> value = null, string valueLabel = null, Func<T, string> subItem = null, Func<T, double> color = null, string colorLabel = null,
            Func<T, string> valuePriority = null, Func<T, string> seriesName = null,
            bool xIsLabel = true,
            Action<T, FigureStyle> style = null, ChartFormat format = null)
        {
            Checker.NotNull(records);
            Checker.ArgumentNotNull(item);
            var xKey = ChartAxisType.X;
            var yKey = ChartAxisType.Y;
            // When xIsLabel is false the X and Y keys trade places, so item labels go on Y and
            // values on X. The sub-item key is derived from xKey after the swap, so it follows the
            // label axis.
            if (!xIsLabel)
            {
                TypeInference.Swap(ref xKey, ref yKey);
            }
            // Without a value selector, every record contributes 1.0.
            value = value ?? (_ => 1.0);
            // Defaults to Histgram; the caller's type gains the Conter bits and then loses every
            // bit outside Histgram.
            format = format ?? new ChartFormat(ChartType.Histgram);
            format.Type |= ChartType.Conter;
            format.Type &= ChartType.Histgram;
            var cc = new ChartCreatorFilled { Format = format };
            // Six keyed selectors are always passed; optional ones left null produce entries whose
            // selector is null. Only the item, value and color entries carry labels, and a null
            // label falls back to the key name inside CreatePair.
            return cc.ToImageCreator(records, style, TypeInference.Array(
                CreatePair(records, item, xKey, itemLabel),
                CreatePair(records, value, yKey, valueLabel),
                CreatePair(records, subItem, xKey.ToSub(), null),
                CreatePair(records, valuePriority, ChartAxisType.PlotSubType, null),
                CreatePair(records, seriesName, ChartAxisType.Series, null),
                CreatePair(records, color, ChartAxisType.Color, colorLabel)
                )) as ImageCreator<ChartCreatorFilled, T>;
        }

        /// <summary>
        /// チャート画像作成オブジェクトをTキーで作る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records"></param>
        /// <param name="x">Ｘ座標となる値を返すメソッド</param>
        /// <param name="y">Ｙ座標となる値を返すメソッド</param>
        /// <param name="coloringValue">発色させる値を返すメソッド</param>
        /// <param name="coloringValueSub">発色させる値２を返すメソッド</param>
        /// <param name="xLabel">Ｘ座標ラベル</param>
        /// <param name="yLabel">Ｙ座標ラベル</param>
        /// <param name="coloringValueLabel">発色させる値ラベル</param>
        /// <param name="coloringValueLabelSub">発色させる値２ラベル</param>
        /// <param name="y2">Ｙ２座標の値を返すメソッド</param>
        /// <param name="y2Label">Ｙ２座標ラベル</param>
        /// <param name="plotSize">点の大きさを返すメソッド</param>
        /// <param name="plotHeight">点の大きさを返すメソッド２</param>
        /// <param name="lineEndX">線終端のＸ座標となる値を返すメソッド</param>
        /// <param name="lineEndY">線終端のＹ座標となる値を返すメソッド</param>
        /// <param name="lineColoringValue">線発色させる値を返すメソッド</param>
        /// <param name="lineColoringValueSub">線発色させる値を返すメソッド２</param>
        /// <param name="lineWidth">線の太さを返すメソッド</param>
        /// <param name="subLineEndX">線終端開始となる値を返すメソッド</param>
        /// <param name="subLineEndY"> 線終端開始となる値を返すメソッド</param>
        /// <param name="subLineWidth">線終端線開始の太さを返すメソッド</param>
        /// <param name="style">スタイルを改変するメソッド</param>
        /// <param name="format">書式</param>
        /// <returns></returns>
        public static ImageCreator<ChartCreatorPlot, T> ChartPlot<T>(this IEnumerable<T> records,
            Func<T, double> x, Func<T, double> y,
            Func<T, double> coloringValue = null, Func<T, double> coloringValueSub = null,
            string xLabel = "X", string yLabel = "Y", string coloringValueLabel = null, string coloringValueLabelSub = null,
            Func<T, double> y2 = null, string y2Label = "Y-2nd",
            Func<T, double> plotSize = null, Func<T, double> plotHeight = null,
            Func<T, double> lineEndX = null, Func<T, double> lineEndY = null,
            Func<T, double> lineColoringValue = null, Func<T, double> lineColoringValueSub = null,
            Func<T, double> lineWidth = null,
            Func<T, double> subLineEndX = null, Func<T, double> subLineEndY = null, Func<T, double> subLineWidth = null,
            Func<T, string> series = null, Func<T, string> text = null, Func<T, string> subText = null,
            Action<T, FigureStyle> style = null, ChartFormat format = null)

        {
            Checker.NotNull(records);
            Checker.ArgumentNotNull(x);
            Checker.ArgumentNotNull(y);
            // A second coloring label turns off subText, so the SubZ entry gets a null selector
            // whenever coloringValueLabelSub is given.
            if (coloringValueLabelSub != null)
            {
                subText = null;
            }
            // Line starts are tied to lineEndY alone: when it is given, lines start at the point's
            // own x and y; when it is null, both start selectors are null even if lineEndX is set.
            var lineStartX = lineEndY == null ? null : x;
            var lineStartY = lineEndY == null ? null : y;
            // Secondary lines start at (x, y2) and are enabled only by subLineEndY. If y2 is null
            // the start Y selector is null too.
            var lineSubStartX = subLineEndY == null ? null : x;
            var lineSubStartY = subLineEndY == null ? null : y2;
            // Defaults to Plot; the Line bits are forced on, and only bits in Line or TypeManyData
            // survive the mask.
            format = format ?? new ChartFormat(ChartType.Plot);
            format.Type |= ChartType.Line;
            format.Type &= ChartType.Line | ChartType.TypeManyData;
            var cc = new ChartCreatorPlot { Format = format };
            // x feeds both X and SubX, so the secondary Y series is drawn against the same
            // horizontal values. The line entries reuse the X/Y/Y2 labels so they share those
            // axes' headings.
            var ret = cc.ToImageCreator(records, style, TypeInference.Array(
                 CreatePair(records, x, ChartAxisType.X, xLabel),
                 CreatePair(records, y, ChartAxisType.Y, yLabel),
                 CreatePair(records, x, ChartAxisType.SubX, xLabel),
                 CreatePair(records, y2, ChartAxisType.SubY, y2Label),
                 CreatePair(records, coloringValue, ChartAxisType.Color, coloringValueLabel),
                 CreatePair(records, coloringValueSub, ChartAxisType.SubColor, coloringValueLabelSub),
                 CreatePair(records, text, ChartAxisType.Default, null),
                 CreatePair(records, subText, ChartAxisType.SubZ, null),
                 CreatePair(records, series, ChartAxisType.Series, null),
                 CreatePair(records, plotSize, ChartAxisType.PlotSize, null),
                 CreatePair(records, plotHeight, ChartAxisType.PlotSubSize, null),
                 CreatePair(records, lineStartX, ChartAxisType.LineStartX, xLabel),
                 CreatePair(records, lineStartY, ChartAxisType.LineStartY, yLabel),
                 CreatePair(records, lineEndX, ChartAxisType.LineEndX, xLabel),
                 CreatePair(records, lineEndY, ChartAxisType.LineEndY, yLabel),
                 CreatePair(records, lineWidth, ChartAxisType.LineWidth, null),
                 CreatePair(records, lineColoringValue, ChartAxisType.LineColor, coloringValueLabel),
                 CreatePair(records, lineColoringValueSub, ChartAxisType.LineSubColor, coloringValueLabelSub),
                 CreatePair(records, lineSubStartX, ChartAxisType.LineStartZ, xLabel),
                 CreatePair(records, lineSubStartY, ChartAxisType.LineSubStartY, y2Label),
                 CreatePair(records, subLineEndX, ChartAxisType.LineEndZ, xLabel),
                 CreatePair(records, subLineEndY, ChartAxisType.LineSubEndY, y2Label),
                 CreatePair(records, subLineWidth, ChartAxisType.LineSubWidth, null)
                 ));
            // The as cast yields null instead of throwing if the creator returns another
            // ImageCreator type.
            return ret as ImageCreator<ChartCreatorPlot, T>;
        }

        /// <summary>
        /// チャート画像作成オブジェクトをTキーで作る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records"></param>
        /// <param name="x">Ｘ座標となる値を返すメソッド</param>
        /// <param name="y">Ｙ座標となる値を返すメソッド</param>
        /// <param name="z">Ｚ座標となる値を返すメソッド</param>
        /// <param name="coloringValue">発色させる値を返すメソッド</param>
        /// <param name="coloringValueSub">発色させる値を返すメソッド</param>
        /// <param name="xLabel">Ｘ座標ラベル</param>
        /// <param name="yLabel">Ｙ座標ラベル</param>
        /// <param name="zLabel">Ｚ座標ラベル</param>
        /// <param name="coloringValueLabel">発色させる値ラベル</param>
        /// <param name="coloringValueLabelSub">発色させる値ラベル２</param>
        /// <param name="plotSize">点の大きさを返すメソッド</param>
        /// <param name="plotHeight">点の大きさを返すメソッド２</param>
        /// <param name="lineStartX">線開始のＸ座標となる値を返すメソッド</param>
        /// <param name="lineStartY">線開始のＹ座標となる値を返すメソッド</param>
        /// <param name="lineStartZ">線開始のＺ座標となる値を返すメソッド</param>
        /// <param name="lineEndX">線終端のＸ座標となる値を返すメソッド</param>
        /// <param name="lineEndY">線終端のＹ座標となる値を返すメソッド</param>
        /// <param name="lineEndZ">線終端のＺ座標となる値を返すメソッド</param>
        /// <param name="lineWidth">線の太さを返すメソッド</param>
        /// <param name="lineColoringValue">線発色させる値を返すメソッド</param>
        /// <param name="lineColoringValueSub">線発色させる値を返すメソッド</param>
        /// <param name="lineColoringValueLabel">線発色させる値ラベル</param>
        /// <param name="lineColoringValueLabelSub">線発色させる値ラベル</param>
        /// <param name="style">スタイルを改変するメソッド</param>
        /// <param name="format">書式</param>
        /// <returns></returns>
        public static ImageCreator3D<T> Chart3DPlot<T>(this IEnumerable<T> records,
            Func<T, double> x, Func<T, double> y, Func<T, double> z,
            Func<T, double> coloringValue = null, Func<T, double> coloringValueSub = null,
            string xLabel = "X", string yLabel = "Y", string zLabel = "Z",
            string coloringValueLabel = null, string coloringValueLabelSub = null,
            Func<T, double> plotSize = null, Func<T, double> plotHeight = null,
            Func<T, double> lineStartX = null, Func<T, double> lineStartY = null, Func<T, double> lineStartZ = null,
            Func<T, double> lineEndX = null, Func<T, double> lineEndY = null, Func<T, double> lineEndZ = null,
            Func<T, double> lineWidth = null, Func<T, double> lineColoringValue = null, Func<T, double> lineColoringValueSub = null,
            string lineColoringValueLabel = null, string lineColoringValueLabelSub = null,
            Func<T, string> series = null, Func<T, string> text = null,
            Action<T, FigureStyle> style = null, ChartFormat format = null)
        {
            Checker.NotNull(records);
            Checker.ArgumentNotNull(x);
            Checker.ArgumentNotNull(y);
            // Line starts default to the point itself. Only the line ends then need supplying, and
            // a null end selector leaves its entry empty.
            lineStartX = lineStartX ?? x;
            lineStartY = lineStartY ?? y;
            lineStartZ = lineStartZ ?? z;
            // When lines have a Z end and no line coloring is given, lines are colored by z and
            // labelled with zLabel.
            if (lineEndZ != null)
            {
                lineColoringValue = lineColoringValue ?? z;
                lineColoringValueLabel = lineColoringValueLabel ?? zLabel;
            }
            // A missing format defaults to Plot3D; the Plot3D bits are forced on, then everything
            // outside Edge3D is cleared.
            format = format ?? new ChartFormat(ChartType.Plot3D);
            format.Type |= ChartType.Plot3D;
            format.Type &= ChartType.Edge3D;
            var cc = new ChartCreator3D { Format = format };
            // All nineteen keyed entries are passed in a fixed order; each optional one left null
            // arrives with a null selector.
            var ret = cc.ToImageCreator3D(records, style, TypeInference.Array(
                 CreatePair(records, x, ChartAxisType.X, xLabel),
                 CreatePair(records, y, ChartAxisType.Y, yLabel),
                 CreatePair(records, z, ChartAxisType.Z, zLabel),

                 CreatePair(records, coloringValue, ChartAxisType.PlotColor, coloringValueLabel),
                 CreatePair(records, coloringValueSub, ChartAxisType.PlotSubColor, coloringValueLabelSub),
                 CreatePair(records, text, ChartAxisType.Default, null),
                 CreatePair(records, series, ChartAxisType.Series, null),
                 CreatePair(records, plotSize, ChartAxisType.PlotSize, null),
                 CreatePair(records, plotHeight, ChartAxisType.PlotSubSize, null),
                 CreatePair(records, lineStartX, ChartAxisType.LineStartX, xLabel),
                 CreatePair(records, lineStartY, ChartAxisType.LineStartY, yLabel),
                 CreatePair(records, lineStartZ, ChartAxisType.LineStartZ, zLabel),
                 CreatePair(records, lineEndX, ChartAxisType.LineEndX, xLabel),
                 CreatePair(records, lineEndY, ChartAxisType.LineEndY, yLabel),
                 CreatePair(records, lineEndZ, ChartAxisType.LineEndZ, zLabel),
                 CreatePair(records, lineWidth, ChartAxisType.LineWidth, null),
                 CreatePair(records, lineColoringValue, ChartAxisType.LineColor,lineColoringValueLabel),
                 CreatePair(records, lineColoringValueSub, ChartAxisType.LineSubColor,lineColoringValueLabelSub)
                 ));
            return ret;
        }

        /// <summary>
        /// チャート画像作成オブジェクトをTキーで作る
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="records"></param>
        /// <param name="x">Ｘ座標となる値を返すメソッド</param>
        /// <param name="y">Ｙ座標となる値を返すメソッド</param>
        /// <param name="z">Ｚ座標となる値を返すメソッド</param>
        /// <param name="xLabel">Ｘ座標ラベル</param>
        /// <param name="yLabel">Ｙ座標ラベル</param>
        /// <param name="zLabel">Ｚ座標ラベル</param>
        /// <param name="lineColoringValue">線発色させる値を返すメソッド</param>
        /// <param name="lineColoringValueSub">線発色させる値を返すメソッド</param>
        /// <param name="lineWidth">線の太さを返すメソッド</param>
        /// <param name="lineSeries">線シリーズ名</param>
        /// <param name="lineColoringValueLabel">線発色させる値ラベル</param>
        /// <param name="lineColoringValueLabelSub">線発色させる値ラベル</param>
        /// <param name="plotSize">点の大きさを返すメソッド</param>
        /// <param name="plotHeight">点の大きさを返すメソッド２</param>
        /// <param name="plotText">点の文字を返すメソッド</param>
        /// <param name="plotColoringValue">発色させる値を返すメソッド</param>
        /// <param name="plotColoringValueSub">発色させる値を返すメソッド２</param>
        /// <param name="plotColoringValueLabel">発色させる値ラベル</param>
        /// <param name="plotColoringValueLabelSub">発色させる値ラベル２</param>
        /// <param name="style">スタイルを改変するメソッド</param>
        /// <param name="lineStyle">線のスタイルを改変するメソッド</param>
        /// <param name="format">書式</param>
        /// <returns></returns>
        public static ImageCreator3D<T> Chart3DDelaunayTriangles<T>(this IEnumerable<T> records,
            Func<T, double> x, Func<T, double> y, Func<T, double> z,
             string xLabel = "X", string yLabel = "Y", string zLabel = "Z",
            Func<T, T, double> lineColoringValue = null, Func<T, T, double> lineColoringValueSub = null,
            Func<T, T, double> lineWidth = null, Func<T, T, string> lineSeries = null,
            string lineColoringValueLabel = null, string lineColoringValueLabelSub = null,
            Func<T, double> plotSize = null, Func<T, double> plotHeight = null, Func<T, string> plotText = null, Func<T, double> plotColoringValue = null, Func<T, double> plotColoringValueSub = null,
            string plotColoringValueLabel = null, string plotColoringValueLabelSub = null,
            Action<T, FigureStyle> style = null, Action<T, T, FigureStyle> lineStyle = null,
            ChartFormat format = null)
        {
            Checker.NotNull(records);
            Checker.ArgumentNotNull(x);
            Checker.ArgumentNotNull(y);
            // The default format's type is overwritten right away: whatever type the caller
            // passes, this method always renders as Edge3D.
            format = format ?? new ChartFormat(ChartType.Edge3D);
            format.Type = ChartType.Edge3D;
            var cc = new ChartCreator3D { Format = format };
            // Always null. It is passed to the CreatePairFor helpers only so they can infer the
            // row type, and those helpers never read it.
            IEnumerable<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>> findingTables = null;
            // Rows are (isEdge, node, node): edges carry both end nodes with true, nodes carry
            // themselves and null with false. Every selector below checks Item1 and returns NaN,
            // null or "plot" for the row kinds it does not describe.
            var ret = cc.ToImageCreator3D<T, Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>(records, data =>
                {
                    // The triangulation is built from x and y only, with 1e-08 passed as the
                    // collection's third argument. z plays no part in the triangulation and is
                    // read only for the Z keys and the line-end Z values.
                    var ddc = new DelaunayCollection<T>(x, y, 1e-08);
                    foreach (var t in data)
                    {
                        ddc.Add(t);
                    }
                    // Edges are emitted before nodes, so the creator sees every line row first and
                    // every point row after.
                    var enu = ddc.Edges
                        .Select(edge => Tuple.Create(true, edge.A, edge.B))
                        .Concat(ddc.Nodes
                        .Select(value => Tuple.Create(false, value, (DelaunayCollection<T>.Node)null))
                        );
                    return enu;
                }, (t, s) =>
                {
                    // Edge rows go to lineStyle with both end records, and node rows go to style
                    // with their own record. A missing callback leaves that row's style untouched.
                    if (t.Item1)
                    {
                        if (lineStyle != null)
                        {
                            lineStyle(t.Item2.Item, t.Item3.Item, s);
                        }
                    }
                    else
                    {
                        if (style != null)
                        {
                            style(t.Item2.Item, s);
                        }
                    }
                }, TypeInference.Array(
                  CreatePairForNode(findingTables, x, Double.NaN, ChartAxisType.X, xLabel),
                  CreatePairForNode(findingTables, y, Double.NaN, ChartAxisType.Y, yLabel),
                  CreatePairForNode(findingTables, z, Double.NaN, ChartAxisType.Z, zLabel),
                  CreatePairForNode(findingTables, plotColoringValue, Double.NaN, ChartAxisType.PlotColor, plotColoringValueLabel),
                  CreatePairForNode(findingTables, plotColoringValueSub, Double.NaN, ChartAxisType.PlotSubColor, plotColoringValueLabelSub),
                  CreatePairForNode(findingTables, plotSize, Double.NaN, ChartAxisType.PlotSize, null),
                  CreatePairForNode(findingTables, plotHeight, Double.NaN, ChartAxisType.PlotSubSize, null),
                  CreatePairForNode(findingTables, plotText, null, ChartAxisType.Default, null),
                  CreatePairForEdgeValue(findingTables, (a, b) => a.X, ChartAxisType.LineStartX, xLabel),
                  CreatePairForEdgeValue(findingTables, (a, b) => a.Y, ChartAxisType.LineStartY, yLabel),
                  CreatePairForEdgeValue(findingTables, (a, b) => z(a.Item), ChartAxisType.LineStartZ, zLabel),
                  CreatePairForEdgeValue(findingTables, (a, b) => b.X, ChartAxisType.LineEndX, xLabel),
                  CreatePairForEdgeValue(findingTables, (a, b) => b.Y, ChartAxisType.LineEndY, yLabel),
                  CreatePairForEdgeValue(findingTables, (a, b) => z(b.Item), ChartAxisType.LineEndZ, zLabel),
                  CreatePairForEdge(findingTables, lineColoringValue, Double.NaN, ChartAxisType.LineColor, lineColoringValueLabel),
                  CreatePairForEdge(findingTables, lineColoringValueSub, Double.NaN, ChartAxisType.LineSubColor, lineColoringValueLabelSub),
                  CreatePairForEdge(findingTables, lineWidth, Double.NaN, ChartAxisType.LineWidth, null),
                 CreatePairForEdge(findingTables, lineSeries, "plot", ChartAxisType.Series, null)
                 ));
            return ret;
        }

        private static KeyValuePair<ChartAxisType, IDataSelectorFrom<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>> CreatePairForNode<T, TResult>(this IEnumerable<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>> records,
        Func<T, TResult> selector, TResult @default, ChartAxisType type, string name = null)
        {
            if (selector != null)
            {
                return records.CreatePair(rec => rec.Item1 ? @default : selector(rec.Item2.Item), type, name);
            }
            return TypeInference.KeyValuePair(type, default(IDataSelectorFrom<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>));
        }

        /// <summary>
        /// Builds a selector for edge rows that reads the end nodes themselves (their X, Y or
        /// item), returning NaN on node rows so those rows draw no line.
        /// </summary>
        private static KeyValuePair<ChartAxisType, IDataSelectorFrom<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>> CreatePairForEdgeValue<T>(this IEnumerable<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>> records,
         Func<DelaunayCollection<T>.Node, DelaunayCollection<T>.Node, double> selector, ChartAxisType type, string name = null)
        {
            if (selector != null)
            {
                return records.CreatePair(rec => (rec.Item1 ? selector(rec.Item2, rec.Item3) : Double.NaN), type, name);
            }
            return TypeInference.KeyValuePair(type, default(IDataSelectorFrom<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>));
        }

        private static KeyValuePair<ChartAxisType, IDataSelectorFrom<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>> CreatePairForEdge<T, TResult>(this IEnumerable<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>> records,
            Func<T, T, TResult> selector, TResult @default, ChartAxisType type, string name = null)
        {
            if (selector != null)
            {
                return records.CreatePair(rec => rec.Item1 ? selector(rec.Item2.Item, rec.Item3.Item) : @default, type, name);
            }
            return TypeInference.KeyValuePair(type, default(IDataSelectorFrom<Tuple<bool, DelaunayCollection<T>.Node, DelaunayCollection<T>.Node>>));
        }

        /// <summary>
        /// Wraps a record selector as a data selector keyed by type. records serves only to infer T
        /// and is never enumerated. A null selector keeps dsf null, so the key is still returned,
        /// paired with null.
        /// </summary>
        private static KeyValuePair<ChartAxisType, IDataSelectorFrom<T>> CreatePair<T, TResult>(this IEnumerable<T> records, Func<T, TResult> selector, ChartAxisType type, string name = null)
        {
            IDataSelectorFrom<T> dsf = null;
            if (selector != null)
            {
                // Without a name the key's enum name becomes the header, so an unlabelled PlotSize
                // entry is headed "PlotSize".
                dsf = DataCollections.ToDataSelector(selector,
                name: name ?? type.ToString(),
                dataHeaderInformation: null);
            }
            return dsf.WithKey(type);
        }
        #region Obsolete

        /// <summary>
        /// Hides the static object.Equals reachable through this class name and keeps it out of
        /// editor completion; it forwards to Object.Equals unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }

        /// <summary>
        /// Same hiding for ReferenceEquals; the result is Object.ReferenceEquals.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }
        #endregion Obsolete

        /// <summary>
        /// True for the quarter turns that exchange width and height. The four named values are the
        /// odd members of RotateFlipType; the FlipY and FlipXY names are aliases of them, so those
        /// are covered too.
        /// </summary>
        public static bool RotateXYChanging(this RotateFlipType rotation)
        {
            switch (rotation)
            {
                case RotateFlipType.Rotate90FlipNone:
                case RotateFlipType.Rotate270FlipNone:
                case RotateFlipType.Rotate90FlipX:
                case RotateFlipType.Rotate270FlipX:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a (horizontal, vertical) pair through the rotation: swap first, then negate per
        /// axis. Rotate90FlipNone turns (3, 5) into (5, 3) and then (-5, 3); Rotate180FlipNone
        /// turns it into (-3, -5). T must support the generic Negate helper.
        /// </summary>
        public static void RotateFlip<T>(this RotateFlipType rotation, ref T holizontalValue, ref T verticalValue)
        {
            // The swap must come before the negations, because the negation cases below refer to
            // the post-swap axes.
            if (rotation.RotateXYChanging())
            {
                TypeInference.Swap(ref holizontalValue, ref verticalValue);
            }
            // Horizontal negation applies to Rotate90FlipNone, Rotate180FlipNone, RotateNoneFlipX
            // and Rotate270FlipX; RotateNoneFlipNone and the rest leave it as is.
            switch (rotation)
            {
                case RotateFlipType.Rotate90FlipNone:
                case RotateFlipType.Rotate180FlipNone:
                case RotateFlipType.RotateNoneFlipX:
                case RotateFlipType.Rotate270FlipX:
                    holizontalValue = OperationInfo.Invoke.Negate(holizontalValue);
                    break;
            }
            // Vertical negation applies to Rotate180FlipNone, Rotate270FlipNone, Rotate180FlipX
            // and Rotate270FlipX. For Rotate270FlipX both apply, so (3, 5) becomes (-5, -3).
            switch (rotation)
            {
                case RotateFlipType.Rotate180FlipNone:
                case RotateFlipType.Rotate270FlipNone:
                case RotateFlipType.Rotate180FlipX:
                case RotateFlipType.Rotate270FlipX:
                    verticalValue = OperationInfo.Invoke.Negate(verticalValue);
                    break;
            }
        }


        public static Indexes2 ToIndexes(this Point point)
        {
            return new Indexes2(point.X, point.Y);
        }
        public static Point ToPoint(this Indexes2 index)
        {
            return new Point(index.I, index.J);
        }

        /// <summary>
        /// 横長さをもとに大きさを求める
        /// </summary>
        /// <param name="size">求める元の大きさ</param>
        /// <param name="width">横の長さ</param>
        public static SizeF ResizeByWidth(this SizeF size, float width)
        {
            // A non-finite target width returns the size unchanged rather than propagating NaN or
            // infinity.
            if (Single.IsNaN(width) || Single.IsInfinity(width))
            {
                return size;
            }
            // Keeps the aspect ratio: 200x100 resized to width 50 gives 50x25. A zero source width
            // makes the height infinite or NaN.
            var ret = new SizeF(width, size.Height * width / size.Width);
            return ret;
        }

        /// <summary>
        /// 縦長さをもとに大きさを求める
        /// </summary>
        /// <param name="size">求める元の大きさ</param>
        /// <param name="height">縦の長さ</param>
        public static SizeF ResizeByHeight(this SizeF size, float height)
        {
            // A non-finite target height returns the size unchanged.
            if (Single.IsNaN(height) || Single.IsInfinity(height))
            {
                return size;
            }
            // Keeps the aspect ratio: 200x100 resized to height 50 gives 100x50. A zero source
            // height makes the width infinite or NaN.
            var ret = new SizeF(size.Width * height / size.Height, height);
            return ret;
        }

        /// <summary>
        /// 回転による大きさ変化を加える
        /// </summary>
        /// <param name="rotation">回転情報</param>
        /// <param name="size">回転させる大きさ</param>
        /// <returns></returns>
        public static SizeF RotateFlip(this RotateFlipType rotation,SizeF size)
        {
            // The result can have negative sides: Rotate90FlipNone turns 100x40 into -40x100.
            // Align below accepts such signed sizes.
            var w = size.Width;
            var h = size.Height;
            rotation.RotateFlip(ref w, ref h);
            return new SizeF(w, h);
        }

        /// <summary>
        /// 描画の際、Alignmentの位置がDrawStringに渡された座標の文字列の大きさだけズレるので修正する
        /// </summary>
        /// <param name="align">アラインメント情報</param>
        /// <param name="size">文字列の大きさ</param>
        /// <param name="x">StringAlignment.Near準拠のＸ座標</param>
        /// <param name="y">StringAlignment.Near準拠のＹ座標</param>
        public static void Align(this TAlign align, SizeF size, ref float x, ref float y)
        {
            // Coordinates come in as if drawn with Near alignment and are moved by the signed
            // size. A negative width or height means the text extends the other way, so Left and
            // Top only shift when the size is negative.
            switch (align.Horizontal())
            {
                case TAlign.Left:
                    // Left with width -30 moves x by +30, so x becomes the left edge of text that
                    // extends leftwards; a positive width needs no move.
                    if (size.Width < 0)
                    {
                        x -= size.Width;
                    }
                    break;
                // Right with width 30 moves x by -30 so the text ends at the original x; a
                // negative width already extends leftwards and is left alone.
                case TAlign.Right:
                    if (size.Width > 0)
                    {
                        x -= size.Width;
                    }
                    break;
                // Center always moves by half the signed width, which works for either sign: width
                // 30 shifts by -15, width -30 by +15.
                case TAlign.Center:
                    x -= size.Width / 2;
                    break;
            }
            switch (align.Vertical())
            {
                // Bottom mirrors Right: only a positive height is subtracted, so the text ends at
                // the given y.
                case TAlign.Bottom:
                    if (size.Height > 0)
                    {
                        y -= size.Height;
                    }
                    break;
                // Top mirrors Left: only a negative height moves y.
                case TAlign.Top:
                    if (size.Height < 0)
                    {
                        y -= size.Height;
                    }
                    break;
                // Middle moves by half the signed height regardless of sign.
                case TAlign.Middle:
                    y -= size.Height / 2;
                    break;
            }
        }

        /// <summary>
        /// 独自のTextAlignmentに変換するメソッド
        /// </summary>
        /// <param name="format">StringFormat</param>
        /// <returns>TextAlignment</returns>
        public static TAlign GetTextAlignment(this StringFormat format)
        {
            Checker.NotNull(format);
            // Center in either direction adds no bit, so Center/Center maps to 0 apart from any
            // flags added below.
            TAlign ret = 0;
            // Both flags start as candidates. Each Far alignment removes SpaceBetweenLetters and
            // each Near alignment removes UseCalculatedScale, and only flags that survive are
            // added.
            TAlign warning = TAlign.UseCalculatedScale | TAlign.SpaceBetweenLetters;
            switch (format.Alignment)
            {
                case StringAlignment.Far:
                    ret |= TAlign.Right;
                    warning &= ~TAlign.SpaceBetweenLetters;
                    break;
                case StringAlignment.Near:
                    ret |= TAlign.Left;
                    warning &= ~TAlign.UseCalculatedScale;
                    break;
            }
            switch (format.LineAlignment)
            {
                case StringAlignment.Far:
                    ret |= TAlign.Bottom;
                    warning &= ~TAlign.SpaceBetweenLetters;
                    break;
                case StringAlignment.Near:
                    ret |= TAlign.Top;
                    warning &= ~TAlign.UseCalculatedScale;
                    break;
            }
            // The surviving flags are added only when the format trims. Center/Center with Word
            // trimming gives both flags; Far/Far with Character trimming gives Right | Bottom |
            // UseCalculatedScale; Near/Far gives Left | Bottom and no flag.
            if (format.Trimming != StringTrimming.None)
            {
                ret |= warning;
            }
            return ret;
        }

        /// <summary>
        /// 独自のアラインメントをＧＤＩで使われるフォーマットに設定するメソッド
        /// </summary>
        /// <param name="format">DrawStringで使われるフォーマット</param>
        /// <param name="alighment">独自のアラインメント</param>
        public static void SetTextAlignment(this StringFormat format, TAlign alighment)
        {
            Checker.NotNull(format);
            // Any horizontal part other than Left or Right, including none, ends up Center.
            switch (alighment.Horizontal())
            {
                case TAlign.Left:
                    format.Alignment = StringAlignment.Near;
                    break;
                case TAlign.Right:
                    format.Alignment = StringAlignment.Far;
                    break;
                case TAlign.Center:
                default:
                    format.Alignment = StringAlignment.Center;
                    break;
            }
            // Vertical parts other than Bottom or Top become Center as well.
            switch (alighment.Vertical())
            {
                case TAlign.Bottom:
                    format.LineAlignment = StringAlignment.Far;
                    break;
                case TAlign.Top:
                    format.LineAlignment = StringAlignment.Near;
                    break;
                default:
                    format.LineAlignment = StringAlignment.Center;
                    break;
            }
            // Either prohibit flag turns on word trimming; otherwise trimming is switched off
            // entirely, overwriting whatever the format held before.
            format.Trimming = (alighment.ProhibitCutHead() || alighment.ProhibitCutTail()) ? StringTrimming.Word : StringTrimming.None;
        }

        /// <summary>
        /// 存在する点のうち最初の点と、それと異なる最後の点とがなす角度を求めるメソッド
        /// </summary>
        /// <param name="points">点の配列</param>
        /// <returns>角度</returns>
        public static float Angle(this PointF[] points)
        {
            Checker.ArgumentNotNull(points);
            // Both points start invalid; the loop treats first as unset until it finds a point
            // that passes IsValid.
            PointF first = DrawingMaterials.InvlidPoint;
            PointF second = DrawingMaterials.InvlidPoint;
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].IsValid())
                {
                    if (!first.IsValid())
                    {
                        first = points[i];
                    }
                    else if (first.X != points[i].X || first.Y != points[i].Y)
                    {
                        // second is overwritten on every later distinct point, so it ends as the
                        // last valid point that differs from first, not the first such point.
                        second = points[i];
                    }
                }
            }
            // Fewer than two distinct valid points, including an empty array, give NaN.
            if (!second.IsValid())
            {
                return Single.NaN;
            }
            // The result is in radians from Atan2. For (0,0), (NaN,0), (1,1), (0,0): first is
            // (0,0), second is (1,1) because the trailing (0,0) equals first, and the angle is π/4
            // ≈ 0.785.
            var angle = (float)Math.Atan2(second.Y - first.Y, second.X - first.X);
            return angle;
        }

        /// <summary>
        /// 存在する点により生成された長方形の表すメソッド
        /// </summary>
        /// <param name="points">点の配列</param>
        /// <returns>存在する長方形</returns>
        public static RectangleF ExistingArea(this PointF[] points)
        {
            Checker.ArgumentNotNull(points);
            // With no valid point the bounds stay zero and the result is an empty rectangle at the
            // origin.
            float left = 0, top = 0, right = 0, bottom = 0;
            for (int i = 0; i < points.Length; i++)
            {
                // Seeding from the first valid point keeps the origin out of the Min/Max below;
                // seeding with zeros would stretch the area to include (0,0).
                if (points[i].IsValid())
                {
                    left = right = points[i].X;
                    top = bottom = points[i].Y;
                    break;
                }
            }
            for (int i = 0; i < points.Length; i++)
            {
                if (points[i].IsValid())
                {
                    left = Math.Min(left, points[i].X);
                    top = Math.Min(top, points[i].Y);
                    right = Math.Max(right, points[i].X);
                    bottom = Math.Max(bottom, points[i].Y);
                }
            }
            // Points (2,3) and (5,1) give left 2, top 1, right 5, bottom 3, so the rectangle is
            // (2, 1, 3, 2).
            var ret = new RectangleF(left, top, right - left, bottom - top);
            return ret;
        }

        /// <summary>
        /// 点群を左方向へずらす
        /// </summary>
        /// <param name="points">元の点群配列</param>
        /// <param name="offset">ずらす幅</param>
        /// <returns>ずらした点群配列</returns>
        public static PointF[] SlideToLeft(this PointF[] points, float offset)
        {
            Checker.ArgumentNotNull(points);
            // offset must pass IsNormal, otherwise the check fails before any point is read.
            Checker.ArgumentTrue(offset.IsNormal());
            // Invalid points are dropped, so the returned array can be shorter than the input and
            // its indexes can differ.
            var array = points.Where(p => p.IsValid()).ToArray();
            // Offsets are computed from this untouched copy, so a point moved by one segment does
            // not change the direction of the next segment.
            var src = (PointF[])array.Clone();
            for (int i = 1; i < array.Length; i++)
            {
                var dx = src[i].X - src[i - 1].X;
                var dy = src[i].Y - src[i - 1].Y;
                var s = dx * dx + dy * dy;
                // Segments whose squared length is below this threshold are skipped, which avoids
                // dividing by a near-zero length; their ends keep whatever the neighbouring
                // segments gave them.
                if (s >= 1.4012985e-35f)
                {
                    s = (float)Math.Sqrt(s);
                    // The offset is the segment direction turned a quarter turn, scaled to offset.
                    // For (0,0) to (10,0) with offset 2: dx 10, dy 0, length 10, so (dvx, dvy) =
                    // (0, -2); in GDI+'s y-down space that is the left side of the direction of
                    // travel.
                    var dvx = dy * offset / s;
                    var dvy = -dx * offset / s;
                    // Both ends of each segment move from their original place, so an inner point
                    // takes the shift of the later segment that meets at it.
                    array[i] = src[i].Add(dvx, dvy);
                    array[i - 1] = src[i - 1].Add(dvx, dvy);
                }
            }
            return array;
        }

        /// <summary>
        /// Marks an axis key as its sub variant by setting the Series bit; IsSub below detects it.
        /// </summary>
        internal static ChartAxisType ToSub(this ChartAxisType type)
        {
            return type | ChartAxisType.Series;
        }

        internal static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }

        internal static bool IsInfinity(this double value)
        {
            return double.IsInfinity(value);
        }

        /// <summary>
        /// Counts as sub only when the Series bit is set alongside other bits. A value that is
        /// exactly Series, as ToSub gives for a zero-valued key, is not a sub type.
        /// </summary>
        internal static bool IsSub(this ChartAxisType type)
        {
            return (type & ChartAxisType.Series) != 0 && type != ChartAxisType.Series;
        }

        public static bool IsFillMode(this DrawMode mode)
        {
            // Only the mode bits are compared, and they must equal a fill flag exactly; a fill
            // flag combined with Closed, spline or Bezier bits gives false.
            switch (mode & (DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve))
            {
                case DrawMode.FillAlternate:
                case DrawMode.FillWinding:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsClosed(this DrawMode mode)
        {
            // True only when Closed is the sole mode bit set; adding a fill or curve bit makes the
            // result false.
            if ((mode & (DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve)) == DrawMode.Closed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fill clears these bits before setting the new fill flag, so a previous Winding setting
        /// does not linger under the new one.
        /// </summary>
        private const DrawMode FillModeMask = DrawMode.FillWinding;
        /// <summary>
        /// The same combination the switches in this region mask with inline.
        /// </summary>
        internal const DrawMode ModeMask = DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve;
        /// <summary>
        /// A null fill leaves the mode with its fill bits cleared; other bits outside the mask pass
        /// through unchanged.
        /// </summary>
        public static DrawMode Fill(this DrawMode mode, FillMode? fill)
        {
            var ret = mode & ~FillModeMask;
            if (fill.HasValue)
            {
                ret |= (fill == FillMode.Alternate ? DrawMode.FillAlternate : DrawMode.FillWinding);
            }
            return ret;
        }
        /// <summary>
        /// Only an exact FillAlternate mode bit pattern gives Alternate; every other combination,
        /// including no fill bit at all, reports Winding.
        /// </summary>
        public static FillMode Fill(this DrawMode mode)
        {
            switch (mode & (DrawMode.Closed | DrawMode.FillAlternate | DrawMode.SplineCurve | DrawMode.BezierCurve))
            {
                case DrawMode.FillAlternate:
                    return FillMode.Alternate;
                case DrawMode.FillWinding:
                default:
                    return FillMode.Winding;
            }
        }

        /// <summary>
        /// Calls exist only in DEBUG builds because of the Conditional attribute. In those builds
        /// it blocks in a modal viewer titled with the calling method and its type; a null image
        /// shows nothing.
        /// </summary>
        [Conditional("DEBUG")]
        internal static void CheckImage(this Image img)
        {
            if (img != null)
            {
                // Steps one frame up the stack so the title names the method that called
                // CheckImage.
                System.Reflection.MethodBase caller = ModuleInfo.CallingMethod(1);
                WindowForms.ImageView(img, null, "@" + caller.Name + " in " + caller.DeclaringType.ToTypeString()).ShowDialog();
            }
        }
        public static Graphics2D ToGraphics2D(this Graphics g)
        {
            var g2d = Graphics2D.FromGraphics(g);
            return g2d;
        }
        /// <summary>
        /// Returns a new Font the caller owns and must dispose; the source font is left as it is.
        /// Size, style, unit and GDI character set are copied.
        /// </summary>
        public static Font ChangeFamily(this Font font, FontFamily family)
        {
            var f = new Font(family, font.Size, font.Style, font.Unit, font.GdiCharSet);
            return f;
        }
        /// <summary>
        /// New Font with the same family, style, unit and character set; only the size changes.
        /// </summary>
        public static Font ChangeSize(this Font font, float size)
        {
            var f = new Font(font.FontFamily, size, font.Style, font.Unit, font.GdiCharSet);
            return f;
        }
        /// <summary>
        /// NaN, the default, keeps the current size, so ChangeStyle(FontStyle.Bold) changes only
        /// the style.
        /// </summary>
        public static Font ChangeStyle(this Font font, FontStyle style = FontStyle.Regular, float size = Single.NaN)
        {
            if (Single.IsNaN(size))
            {
                size = font.Size;
            }
            var f = new Font(font.FontFamily, size, style, font.Unit, font.GdiCharSet);
            return f;
        }
        /// <summary>
        /// Inclusive on all four edges, so a point exactly on Right or Bottom counts as inside,
        /// unlike Rectangle.Contains.
        /// </summary>
        public static bool IsInner(this Rectangle rect, Point point)
        {
            var ret = rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
            return ret;
        }
        public static bool IsInner(this RectangleF rect, PointF point)
        {
            var ret = rect.Left <= point.X && point.X <= rect.Right && rect.Top <= point.Y && point.Y <= rect.Bottom;
            return ret;
        }
        /// <summary>
        /// Each side moves inward by edgeCut before the inclusive test; a negative edgeCut widens
        /// the area instead.
        /// </summary>
        public static bool IsInner(this Rectangle rect, Point point, int edgeCut)
        {
            var ret = rect.Left + edgeCut <= point.X && point.X <= rect.Right - edgeCut &&
                rect.Top + edgeCut <= point.Y && point.Y <= rect.Bottom - edgeCut;
            return ret;
        }
        public static bool IsInner(this RectangleF rect, PointF point, float edgeCut)
        {
            var ret = rect.Left + edgeCut <= point.X && point.X <= rect.Right - edgeCut &&
                rect.Top + edgeCut <= point.Y && point.Y <= rect.Bottom - edgeCut;
            return ret;
        }
        /// <summary>
        /// Integer slicing into length columns: width 10, length 3, index 2 gives x + 6 and width
        /// 3, so the remainder pixel at 9 is left out. A zero length throws DivideByZeroException.
        /// </summary>
        public static Rectangle DivX(this Rectangle rect, int length, int index)
        {
            var diff = new Rectangle(rect.X + rect.Width * index / length, rect.Y, rect.Width / length, rect.Height);
            return diff;
        }
        /// <summary>
        /// Same slicing as DivX along Y, with the same integer rounding and the same zero-length
        /// failure.
        /// </summary>
        public static Rectangle DivY(this Rectangle rect, int length, int index)
        {
            var diff = new Rectangle(rect.X, rect.Y + rect.Height * index / length, rect.Width, rect.Height / length);
            return diff;
        }
        /// <summary>
        /// The Rectangle and RectangleF setters below return altered copies, since these are value
        /// types and the original is left unchanged.
        /// </summary>
        public static Rectangle X(this Rectangle rect, int value)
        {
            var diff = new Rectangle(value, rect.Y, rect.Width, rect.Height);
            return diff;
        }
        public static Rectangle Y(this Rectangle rect, int value)
        {
            var diff = new Rectangle(rect.X, value, rect.Width, rect.Height);
            return diff;
        }
        public static Rectangle Width(this Rectangle rect, int value)
        {
            var diff = new Rectangle(rect.X, rect.Y, value, rect.Height);
            return diff;
        }
        public static Rectangle Height(this Rectangle rect, int value)
        {
            var diff = new Rectangle(rect.X, rect.Y, rect.Width, value);
            return diff;
        }
        public static Rectangle Location(this Rectangle rect, Point value)
        {
            var diff = new Rectangle(value, rect.Size);
            return diff;
        }
        public static Rectangle Size(this Rectangle rect, Size value)
        {
            var diff = new Rectangle(rect.Location, value);
            return diff;
        }
        public static Point TopLeft(this Rectangle rect)
        {
            return rect.Location;
        }
        public static Point TopRight(this Rectangle rect)
        {
            return rect.Location.Add(rect.Width, 0);
        }
        public static Point BottomLeft(this Rectangle rect)
        {
            return rect.Location.Add(0, rect.Height);
        }
        public static Point BottomRight(this Rectangle rect)
        {
            return rect.Location.Add(rect.Width, rect.Height);
        }

        public static RectangleF X(this RectangleF rect, float value)
        {
            var diff = new RectangleF(value, rect.Y, rect.Width, rect.Height);
            return diff;
        }
        public static RectangleF Y(this RectangleF rect, float value)
        {
            var diff = new RectangleF(rect.X, value, rect.Width, rect.Height);
            return diff;
        }
        public static RectangleF Width(this RectangleF rect, float value)
        {
            var diff = new RectangleF(rect.X, rect.Y, value, rect.Height);
            return diff;
        }
        public static RectangleF Height(this RectangleF rect, float value)
        {
            var diff = new RectangleF(rect.X, rect.Y, rect.Width, value);
            return diff;
        }
        public static RectangleF Location(this RectangleF rect, PointF value)
        {
            var diff = new RectangleF(value, rect.Size);
            return diff;
        }
        public static RectangleF Size(this RectangleF rect, SizeF value)
        {
            var diff = new RectangleF(rect.Location, value);
            return diff;
        }
        public static RectangleF Round(this Rectangle rect)
        {
            var ret = (RectangleF)Rectangle.Round(rect);

            return ret;
        }
        /// <summary>
        /// Midpoint of the edges, computed from Left/Right and Top/Bottom, so rectangles with
        /// negative width or height still give their geometric center.
        /// </summary>
        public static PointF Center(this RectangleF rect)
        {
            var ret = new PointF((rect.Left + rect.Right) / 2, (rect.Top + rect.Bottom) / 2);
            return ret;
        }
        public static PointF CenterLeft(this RectangleF rect)
        {
            var ret = new PointF(rect.Left, (rect.Top + rect.Bottom) / 2);
            return ret;
        }
        public static PointF CenterRight(this RectangleF rect)
        {
            var ret = new PointF(rect.Right, (rect.Top + rect.Bottom) / 2);
            return ret;
        }
        public static PointF TopCenter(this RectangleF rect)
        {
            var ret = new PointF((rect.Left + rect.Right) / 2, rect.Top);
            return ret;
        }
        public static PointF BottomCenter(this RectangleF rect)
        {
            var ret = new PointF((rect.Left + rect.Right) / 2, rect.Bottom);
            return ret;
        }
        public static PointF TopLeft(this RectangleF rect)
        {
            return rect.Location;
        }
        public static PointF TopRight(this RectangleF rect)
        {
            return rect.Location.Add(rect.Width, 0);
        }
        public static PointF BottomLeft(this RectangleF rect)
        {
            return rect.Location.Add(0, rect.Height);
        }
        public static PointF BottomRight(this RectangleF rect)
        {
            return rect.Location.Add(rect.Width, rect.Height);
        }

        /// <summary>
        /// Smallest rectangle holding both, as RectangleF.Union computes it.
        /// </summary>
        public static RectangleF Union(this RectangleF rect, RectangleF other)
        {
            return RectangleF.Union(rect, other);
        }

        /// <summary>
        /// A rectangle is valid when all four numbers are finite; zero or negative sizes still
        /// pass.
        /// </summary>
        public static bool IsValid(this RectangleF rect)
        {
            var ret = rect.Size.IsValid() && rect.Location.IsValid();
            return ret;
        }
        public static Point X(this Point point, int value)
        {
            var ret = new Point(value, point.Y);
            return ret;
        }
        public static Point Y(this Point point, int value)
        {
            var ret = new Point(point.X, value);
            return ret;
        }
        /// <summary>
        /// Rounds each coordinate with Point.Round.
        /// </summary>
        public static Point Round(this PointF point)
        {
            var ret = System.Drawing.Point.Round(point);
            return ret;
        }

        /// <summary>
        /// The difference of two points is returned as a Size vector; the overloads below then add
        /// or subtract that vector from a point.
        /// </summary>
        public static Size Minus(this Point point, Point value)
        {
            var ret = new Size(point.X - value.X, point.Y - value.Y);
            return ret;
        }
        public static Point Minus(this Point point, Size vec)
        {
            var ret = new Point(point.X - vec.Width, point.Y - vec.Height);
            return ret;
        }
        public static Point Add(this Point point, Size vec)
        {
            var ret = new Point(point.X + vec.Width, point.Y + vec.Height);
            return ret;
        }
        public static Point Add(this Point point, int x, int y)
        {
            var ret = new Point(point.X + x, point.Y + y);
            return ret;
        }
        public static Point Point(this Size size)
        {
            var ret = new Point(size.Width, size.Height);
            return ret;
        }
        public static PointF X(this PointF point, float value)
        {
            var ret = new PointF(value, point.Y);
            return ret;
        }
        public static PointF Y(this PointF point, float value)
        {
            var ret = new PointF(point.X, value);
            return ret;
        }
        /// <summary>
        /// Relies on the implicit Point to PointF conversion; F on Size below does the same for
        /// SizeF.
        /// </summary>
        public static PointF F(this Point point)
        {
            return point;
        }

        public static SizeF Minus(this PointF point, PointF value)
        {
            var ret = new SizeF(point.X - value.X, point.Y - value.Y);
            return ret;
        }
        public static PointF Minus(this PointF point, SizeF vec)
        {
            var ret = new PointF(point.X - vec.Width, point.Y - vec.Height);
            return ret;
        }
        public static PointF Add(this PointF point, SizeF vec)
        {
            var ret = new PointF(point.X + vec.Width, point.Y + vec.Height);
            return ret;
        }
        public static PointF Add(this PointF point, float x, float y)
        {
            var ret = new PointF(point.X + x, point.Y + y);
            return ret;
        }
        /// <summary>
        /// Linear interpolation: ratio 0 returns from, 1 returns to, 0.5 the midpoint, and values
        /// outside 0–1 extend beyond either end.
        /// </summary>
        public static PointF Toward(this PointF from, PointF to, float ratio)
        {
            return from.Add(to.Minus(from).Mul(ratio));
        }
        /// <summary>
        /// Moves a fixed distance toward the target. From (0,0) to (3,4) with length 2: distance 5,
        /// ratio 0.4, result (1.2, 1.6).
        /// </summary>
        public static PointF TowardLength(this PointF from, PointF to, float length)
        {

            var l = from.Length(to);
            // When from equals to, the distance is 0 and the ratio is infinite or NaN; multiplied
            // by the zero difference it becomes NaN, so the result fails IsValid.
            var ret = from.Toward(to, length / l);
            return ret;
        }
        /// <summary>
        /// Euclidean distance between the two points, computed as the length of their difference
        /// vector.
        /// </summary>
        public static float Length(this PointF from, PointF to)
        {
            return to.Minus(from).Length();
        }
        public static PointF Point(this SizeF size)
        {
            var ret = new PointF(size.Width, size.Height);
            return ret;
        }
        /// <summary>
        /// Both sides must be finite; zero or negative sides still pass.
        /// </summary>
        public static bool IsValid(this SizeF size)
        {
            var ret = !Single.IsNaN(size.Width) && !Single.IsInfinity(size.Width) &&
                !Single.IsNaN(size.Height) && !Single.IsInfinity(size.Height);
            return ret;
        }
        public static Size Size(this Point point)
        {
            var ret = new Size(point.X, point.Y);
            return ret;
        }
        public static Size Width(this Size size, int value)
        {
            var diff = new Size(value, size.Height);
            return diff;
        }
        public static Size Height(this Size size, int value)
        {
            var diff = new Size(size.Width, value);
            return diff;
        }
        /// <summary>
        /// Rounds each side with Size.Round.
        /// </summary>
        public static Size Round(this SizeF size)
        {
            var ret = System.Drawing.Size.Round(size);
            return ret;
        }
        public static Size Add(this Size size, Size vec)
        {
            var ret = new Size(size.Width + vec.Width, size.Height + vec.Height);
            return ret;
        }
        public static Size Add(this Size size, Point value)
        {
            var ret = new Size(size.Width + value.X, size.Height + value.Y);
            return ret;
        }
        public static Size Add(this Size size, int w, int h)
        {
            var ret = new Size(size.Width + w, size.Height + h);
            return ret;
        }
        /// <summary>
        /// Scaling a Size gives a SizeF, so fractional results are kept.
        /// </summary>
        public static SizeF Mul(this Size size, float value)
        {
            var ret = new SizeF(size.Width * value, size.Height * value);
            return ret;
        }
        public static SizeF Width(this SizeF size, float value)
        {
            var diff = new SizeF(value, size.Height);
            return diff;
        }
        public static SizeF Height(this SizeF size, float value)
        {
            var diff = new SizeF(size.Width, value);
            return diff;
        }
        public static SizeF F(this Size size)
        {
            return size;
        }

        public static SizeF Add(this SizeF size, SizeF vec)
        {
            var ret = new SizeF(size.Width + vec.Width, size.Height + vec.Height);
            return ret;
        }
        public static SizeF Add(this SizeF size, PointF value)
        {
            var ret = new SizeF(size.Width + value.X, size.Height + value.Y);
            return ret;
        }
        public static SizeF Add(this SizeF size, float w, float h)
        {
            var ret = new SizeF(size.Width + w, size.Height + h);
            return ret;
        }
        public static SizeF Mul(this SizeF size, float value)
        {
            var ret = new SizeF(size.Width * value, size.Height * value);
            return ret;
        }
        public static SizeF Size(this PointF point)
        {
            var ret = new SizeF(point.X, point.Y);
            return ret;
        }
        /// <summary>
        /// Euclidean length of the vector: (3,4) gives 5.
        /// </summary>
        public static float Length(this SizeF vec)
        {
            var ret = (float)Math.Sqrt(vec.Width * vec.Width + vec.Height * vec.Height);
            return ret;
        }
        /// <summary>
        /// A point is valid only when both coordinates are finite. The geometry helpers above use
        /// this to skip unset points such as DrawingMaterials.InvlidPoint.
        /// </summary>
        public static bool IsValid(this PointF point)
        {
            var ret = !Single.IsNaN(point.X) && !Single.IsInfinity(point.X) &&
                !Single.IsNaN(point.Y) && !Single.IsInfinity(point.Y);

            return ret;
        }

        /// <summary>
        /// Applies a planar rotation or flip about one axis to the other two coordinates, taken in
        /// cyclic order (y,z), (z,x), (x,y). The default Rotate90FlipNone about Z turns (1,0,0)
        /// into (0,1,0) (x comes out as negative zero).
        /// </summary>
        public static SpatialVector Rotate(this SpatialVector vector, SpatialIndex axis, RotateFlipType type = RotateFlipType.Rotate90FlipNone)
        {
            var x = vector.X;
            var y = vector.Y;
            var z = vector.Z;

            // An axis value other than X, Y or Z matches no case, and the vector is returned
            // unchanged.
            switch (axis)
            {
                case SpatialIndex.X:
                    type.RotateFlip(ref y, ref z);
                    break;
                case SpatialIndex.Y:
                    type.RotateFlip(ref z, ref x);
                    break;
                case SpatialIndex.Z:
                    type.RotateFlip(ref x, ref y);
                    break;
            }
            return new SpatialVector(x, y, z);
        }
        #endregion
    }
}
