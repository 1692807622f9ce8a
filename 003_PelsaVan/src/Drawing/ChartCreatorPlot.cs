/*
 * Draws a scatter-plot chart in one of two modes, chosen by the format's type flags. The
 * per-record mode walks up to PlotCountLimit records and collects series polylines, connector
 * lines, markers and value labels; lines and polylines are drawn after the loop so they layer by
 * series order. The many-data mode bins records into bitmap cells: a generic setter accumulates
 * values per cell through an AddPlotValue callback, averages them and maps them to color ratios,
 * and one color axis may temporarily become a record-count axis. Both modes return the chart parts
 * to lay out, and they return early without drawing when draw is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// 標準的なプロットグラフのグラフ作成者の実装を表すクラスです。
    /// </summary>
    [Serializable]
    public class ChartCreatorPlot : ChartCreator
    {
        /// <summary>
        /// グラフを実際に作成するメソッドです。
        /// </summary>
        protected internal sealed override ChartDrawingItems DrawCore(Graphics2D g, ChartCreator.AxesConnection data, Boolean draw)
        {
            // A zero TypeManyData bit selects per-record drawing, and a set bit selects the binned
            // bitmap.
            if (((this.Format.Type) & ChartType.TypeManyData) == 0)
                return this.DrawCoreMeta(g, data, draw);
            else
                return this.DrawCoreMany(g, data, draw);
        }

        private ChartDrawingItems DrawCoreMeta(Graphics2D g, ChartCreator.AxesConnection data, Boolean draw)
        {
            Checker.ArgumentNotNull(g, 1); Checker.ArgumentNotNull(data, 1);
            // Without X/Y plot columns nothing can be placed, so the placeholder path handles both
            // measuring and drawing.
            if (!data.ContainsXYPlotColumn())
                return this.DrawCoreInvalidData(g, draw);
            Boolean noPlot, noLine, noText, subIsEnabled, textSubAvailable;
            Dictionary<String, List<PointF>> plots, subPlots;
            // CheckPlotOptions decides which parts are drawn. plots and subPlots come back null
            // when series polylines are off, and subPlots is only consulted inside the plots
            // branch.
            var rt = this.CheckPlotOptions<PointF>(data, false, out noPlot, out noLine, out noText, out subIsEnabled, out textSubAvailable, out plots, out subPlots);
            rt |= ChartDrawingItems.AxisX | ChartDrawingItems.AxisY;
            // With draw false the caller needs only the set of chart parts, so no records are
            // read.
            if (!draw)
                return rt;
            // Lines go into composed layers instead of straight to g, so all main lines and all
            // sub lines are emitted together after the loop.
            var glays = g.Compose(true, g.DefaultStyle); var glaysSub = g.Compose(true, g.DefaultStyle);
            PointF prevP, prevPB;
            PointF pltP, pltP2, pltPB, pltPB2;
            PointF pltP3;
            String series;
            PointF plP1, plP2, plP3, plP4;
            Single width, height;
            PointF pP, pP2;
            FigureStyle ds, ds2;
            // NaN marks that there is no previous point yet; ToImagePoint updates these through
            // ref, so each record's mapping can depend on the record before it.
            prevP = prevPB = new PointF(Single.NaN, Single.NaN);
            foreach (var rc in data.GetRecords().Take(this.Format.PlotCountLimit))
            {
                if (plots != null)
                {
                    series = rc.Texts.Series;
                    if (!plots.ContainsKey(series))
                        plots[series] = new List<PointF>();
                    // A record may yield up to two image points, and only those that pass IsValid
                    // join the series polyline.
                    this.ToImagePoint(out pltP, out pltP2, rc.Points.X, ref prevP);
                    if (pltP.IsValid())
                        plots[series].Add(pltP);
                    if (pltP2.IsValid())
                        plots[series].Add(pltP2);
                    if (subPlots != null)
                    {
                        if (!subPlots.ContainsKey(series))
                            subPlots[series] = new List<PointF>();
                        this.ToImagePoint(out pltPB, out pltPB2, rc.Points.SubX, ref prevPB);
                        if (pltPB.IsValid())
                            subPlots[series].Add(pltPB);
                        if (pltPB2.IsValid())
                            subPlots[series].Add(pltPB2);
                    }
                }
                if (!noLine)
                {
                    plP1 = this.ToImagePoint(rc.Points.LineStartX); plP2 = this.ToImagePoint(rc.Points.LineEndX);
                    if (plP1.IsValid() && plP2.IsValid())
                        glays.DrawLine(plP1.X, plP1.Y, plP2.X, plP2.Y, rc.Style.Pen);
                    if (textSubAvailable)
                    {
                        plP3 = this.ToImagePoint(rc.Points.LineSubStartX); plP4 = this.ToImagePoint(rc.Points.LineSubEndX);
                        if (plP3.IsValid() && plP4.IsValid())
                            glaysSub.DrawLine(plP3.X, plP3.Y, plP4.X, plP4.Y, rc.StyleSub.Pen);
                    }
                }
                if (!noPlot)
                {
                    width = (Single)rc.Values.PlotWidth; height = (Single)rc.Values.PlotHeight;
                    pP = this.ToImagePoint(rc.Points.X);
                    rc.Style.Area.Size = new SizeF(width.Valid(rc.Style.Area.Size.Width), height.Valid(rc.Style.Area.Size.Height));
                    g.DrawPlot(pP.X, pP.Y, rc.Style);
                    if (subIsEnabled)
                    {
                        pP2 = this.ToImagePoint(rc.Points.SubX);
                        rc.StyleSub.Area.Size = new SizeF(width.Valid(rc.StyleSub.Area.Size.Width), height.Valid(rc.StyleSub.Area.Size.Height));
                        g.DrawPlot(pP2.X, pP2.Y, rc.StyleSub);
                    }
                }
                // noText holds CheckPlotOptions' value_text (the ValueText option), so labels
                // are drawn only when it is true.
                if (noText)
                {
                    pltP3 = this.ToImagePoint(rc.Points.X);
                    g.DrawString(rc.Texts.Default, pltP3.X, pltP3.Y, rc.Style.Text);
                    if (subIsEnabled)
                    {
                        pltP3 = this.ToImagePoint(rc.Points.SubX);
                        g.DrawString(rc.Texts.Default, pltP3.X, pltP3.Y, rc.StyleSub.Text);
                    }
                }
            }
            glays.InvokeWithBase<Graphics2D.LineConnector>(lg => lg.Draw()); glaysSub.InvokeWithBase<Graphics2D.LineConnector>(lg => lg.Draw());
            if (plots != null)
            {
                // Sub series are drawn before main ones, so main polylines end up on top; within
                // each group, series follow GetSeriesIndex order rather than dictionary order.
                if (subPlots != null)
                    foreach (var pr in subPlots.OrderBy(pair => this.Format.GetSeriesIndex(pair.Key)))
                    {
                        ds2 = this.Format.GetSeriesStyle(pr.Key, true); ds2.Mode = DrawMode.Default;
                        g.Draw(pr.Value, ds2);
                    }
                foreach (var pr in plots.OrderBy(pair => this.Format.GetSeriesIndex(pair.Key)))
                {
                    ds = this.Format.GetSeriesStyle(pr.Key, false); ds.Mode = DrawMode.Default;
                    g.Draw(pr.Value, ds);
                }
            }
            return rt;
        }

        private ChartDrawingItems DrawCoreMany(Graphics2D g, ChartCreator.AxesConnection data, Boolean draw)
        {
            Checker.ArgumentNotNull(g, 1);
            Checker.ArgumentNotNull(data, 1);
            if (!data.ContainsXYPlotColumn())
                return this.DrawCoreInvalidData(g, draw);
            // Both coloring bars are assumed at first, and only the branch with neither color
            // column clears the sub bar.
            var rs = ChartDrawingItems.AxisX | ChartDrawingItems.AxisY | ChartDrawingItems.ColoringBar | ChartDrawingItems.ColoringBarSub;
            // With both color columns, every cell averages two values and no axis shows counts.
            // With one column, the other color axis is passed as the counter and shows records per
            // cell. With neither, the main color axis becomes the counter.
            if (data.ContainsValueColumn(ChartAxisType.Color) && data.ContainsValueColumn(ChartAxisType.SubColor))
            { if (draw) this.DrawCore(g, data.GetRecords(), null, rec => rec.Location, this.AddPlot2Values); }
            else if (data.ContainsValueColumn(ChartAxisType.Color))
            { if (draw) this.DrawCore(g, data.GetRecords(), AxesForDraw.SubColor(), rec => rec.Location, this.AddPlotColor); }
            else if (data.ContainsValueColumn(ChartAxisType.SubColor))
            { if (draw) this.DrawCore(g, data.GetRecords(), AxesForDraw.Color(), rec => rec.Location, this.AddPlotSubColor); }
            else
            {
                { if (draw) this.DrawCore(g, data.GetRecords(), AxesForDraw.Color(), rec => rec.Location, this.AddPlot); }
                rs &= ~ChartDrawingItems.ColoringBarSub;
            }
            return rs;
        }

        /// <summary>
        /// The counter axis is prepared before the bitmap is built and relabelled after it, so its
        /// end labels use the range left on it by the drawing pass; a null counter skips both
        /// steps.
        /// </summary>
        private void DrawCore<T>(Graphics2D g, IEnumerable<T> plots, ChartAxis counter, Func<T, PointF> pointSelector, AddPlotValue<T> addPlot)
        {
            if (counter != null)
                this.SetPlotAxis(counter);
            this.DrawBitmap(g, this.BitmapMaker(this.BitmapPlotSetter<T>(plots, pointSelector, addPlot)));
            if (counter != null)
                this.SetPlotAxisAfter(counter);
        }

        /// <summary>
        /// Returns a closure instead of running now, so the bitmap maker decides when, and on which
        /// main/sub arrays, records are binned; both arrays are indexed with main's dimensions.
        /// </summary>
        private Action<Single[,], Single[,]> BitmapPlotSetter<T>(IEnumerable<T> plots, Func<T, PointF> pointSelector, AddPlotValue<T> addPlot)
        {
            Checker.ArgumentNotNull(plots, 1); Checker.ArgumentNotNull(addPlot, 1); Checker.ArgumentNotNull(pointSelector, 1);
            return (main, sub) =>
            {
                var width = main.GetLength(0); var height = main.GetLength(1);
                var counts = new Int32[width, height];
                Point pointRs;
                foreach (var rc in plots)
                {
                    pointRs = this.ToBitMapPoint(pointSelector(rc));
                    // A negative bitmap coordinate means the point is not placed, so the record is
                    // skipped.
                    if (pointRs.X >= 0 && pointRs.Y >= 0)
                    {
                        // The callback receives the count this record would make and writes into
                        // the cell by ref. The count grows only when it returns true, so rejected
                        // records, such as those with NaN colors, do not dilute the average.
                        if (addPlot(rc, counts[pointRs.X, pointRs.Y] + 1, ref main[pointRs.X, pointRs.Y], ref sub[pointRs.X, pointRs.Y]))
                            counts[pointRs.X, pointRs.Y]++;
                    }
                }
                ChartAxis countAxis; int i, j;
                if (this.AxisContains(ChartAxisType.Color))
                {
                    countAxis = AxesForDraw.Color();
                    // Cells with no accepted record are never divided, which avoids division by
                    // zero; for example, Color values 2, 4 and 9 in one cell sum to 15 and become
                    // 5.
                    for (i = 0; i < width; i++) for (j = 0; j < height; j++)
                            if (counts[i, j] > 0)
                                main[i, j] = main[i, j] / counts[i, j];
                    ChartCreator.BitmapSettingAxis(main, countAxis); ChartCreator.BitmapValueToRatio(main, countAxis);
                }
                if (this.AxisContains(ChartAxisType.SubColor))
                {
                    countAxis = AxesForDraw.SubColor();
                    for (i = 0; i < width; i++) for (j = 0; j < height; j++)
                            if (counts[i, j] > 0)
                                sub[i, j] = sub[i, j] / counts[i, j];
                    ChartCreator.BitmapSettingAxis(sub, countAxis); ChartCreator.BitmapValueToRatio(sub, countAxis);
                }
            };
        }

        /// <summary>
        /// プロット値を設定するデリゲート。
        /// </summary>
        private delegate Boolean AddPlotValue<T>(T addValue, Int32 count, ref Single main, ref Single sub);

        /// <summary>
        /// 件数を表示する軸を設定します。
        /// </summary>
        protected virtual void SetPlotAxis(ChartAxis axis)
        {
            // Label and unit are filled in only when none were set, so text the user supplied
            // survives.
            axis.Label = axis._Label ?? "COUNT";
            axis.Unit = axis.Unit ?? "RECORDS";
            // A minimum the user has fixed is kept; otherwise counts start at 0, and MinimumFix is
            // set in either case.
            if ((axis.Options & ChartAxialValueOptions.MinimumFix) == 0)
                axis.MinimumValue = 0;
            axis.Options |= ChartAxialValueOptions.MinimumFix;
            axis.Options |= ChartAxialValueOptions.DisperseValues;
        }

        /// <summary>
        /// 描画後に件数を表示する軸のラベルを設定します。
        /// </summary>
        protected virtual void SetPlotAxisAfter(ChartAxis axis)
        {
            // Clears the regular interval labels, then labels only the two ends with whole
            // numbers; for example, a maximum of 12.6 shows as 13.
            axis.ResetInvervalLabels((Func<Double, String>)null, false);
            axis.ValueLabels[axis.ValueToScale(axis.MinimumValue)] = axis.MinimumValue.ToString("F0");
            axis.ValueLabels[axis.ValueToScale(axis.MaximumValue)] = axis.MaximumValue.ToString("F0");
        }

        /// <summary>
        /// プロット値を設定するデリゲート。
        /// </summary>
        protected virtual Boolean AddPlot(ChartCreator.ConnectedRecord record, Int32 count, ref Single main, ref Single sub)
        {
            // Gives main count squared so that dividing by the final count leaves the count
            // itself: a cell hit three times ends with 9 / 3 = 3.
            main = count * count; sub = count; return true;
        }

        /// <summary>
        /// プロット値を設定するデリゲート。
        /// </summary>
        protected virtual Boolean AddPlotSubColor(ChartCreator.ConnectedRecord record, Int32 count, ref Single main, ref Single sub)
        {
            // A record with no SubColor value is rejected, so it neither changes the cell nor
            // counts toward its average.
            if (Double.IsNaN(record.Values.SubColor))
                return false;
            // NaN is treated as an empty cell, so the first accepted value starts the sum from 0.
            if (Single.IsNaN(sub))
                sub = 0;
            sub += (Single)record.Values.SubColor;
            // Main is set to count², so dividing by count leaves the record count per cell for the
            // counter axis.
            main = count * count;
            return true;
        }

        /// <summary>
        /// プロット値を設定するデリゲート。
        /// </summary>
        protected virtual Boolean AddPlotColor(ChartCreator.ConnectedRecord record, Int32 count, ref Single main, ref Single sub)
        {
            // Mirrors AddPlotSubColor: main sums Color values for averaging, while sub holds count
            // squared for the SubColor counter axis.
            if (Double.IsNaN(record.Values.Color))
                return false;
            if (Single.IsNaN(main))
                main = 0;
            main += (Single)record.Values.Color;
            sub = count * count;
            return true;
        }

        /// <summary>
        /// プロット値を設定するデリゲート。
        /// </summary>
        protected virtual Boolean AddPlot2Values(ChartCreator.ConnectedRecord record, Int32 count, ref Single main, ref Single sub)
        {
            // Both values must be present, because a record missing either is rejected for both
            // grids, so the two averages share one count.
            if (Double.IsNaN(record.Values.Color) || Double.IsNaN(record.Values.SubColor))
                return false;
            if (Single.IsNaN(main))
                main = 0;
            if (Single.IsNaN(sub))
                sub = 0;
            if (!Double.IsNaN(record.Values.Color))
                main += (Single)record.Values.Color;
            if (!Double.IsNaN(record.Values.SubColor))
                sub += (Single)record.Values.SubColor;
            return true;
        }
    }
}
