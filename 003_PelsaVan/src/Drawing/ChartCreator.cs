/*
 * Turns a sequence of records plus per-axis column selectors into a drawn chart.
 * MakeAxesConnection pairs each selector with an axis type and builds an AxesConnectionImpl. Its
 * ConnectingSet makes one pass over the data to fit each axis's range and category labels, and
 * GetRecords then replays the data as ConnectedRecord views holding raw values, scaled values,
 * points, colours and a lazily built figure style. Draw runs DrawingInitialize, the subclass
 * DrawCore, then axes, legends, colouring bars, title and extra text, pushing bottom and right
 * outward so the returned size covers everything drawn. ImageCreator objects keep a creator and a
 * connection together so the same chart can be redrawn, exported or fed new data. The axes
 * collections and the ChartFormat are shared state: SetOwner hands them to another creator, and
 * Initialize rebuilds the non-serialized axis views after construction and after deserialization.
 */
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PelsaVan.Collections.Generic;
using PelsaVan.Analysis;
using PelsaVan.Text;
using static PelsaVan.ComponentModel.PelsaVanCore;
using static PelsaVan.Checker;
using WindowForms = PelsaVan.Windows.Forms.WindowForms;

namespace PelsaVan.Drawing
{
    [KnownType("GetKnownTypes")]
    [Serializable]
    public abstract partial class ChartCreator : NonElement, IDeserializationCallback, IDisposable
    {
        #region types

        #region ConnectingSet

        /// <summary>
        /// Holds the per-axis accumulators for records of type T and runs them all in one pass over
        /// the data, so axis ranges and category labels are refit each time ConnectData runs. Items
        /// run in the order they were added.
        /// </summary>
        internal sealed class ConnectingSet<T> : NonElement
        {
            /// <summary>
            /// Items are only ever enqueued, never removed, so every AddConnect call takes part in
            /// every later ConnectData.
            /// </summary>
            private readonly Queue<ConnectingItem> _set = new Queue<ConnectingItem>();

            /// <summary>
            /// A point selector becomes two Values items, the X coordinate feeding axisX and the Y
            /// coordinate feeding axisY. The selector is therefore called twice per record, once
            /// per coordinate, and neither axis gets a label formatter.
            /// </summary>
            public void AddConnect(IDataSelector<T, System.Drawing.PointF> selector, ChartAxis axisX, ChartAxis axisY)
            {
                _set.Enqueue(new ConnectingItem.Values(item => selector.GetValue(item).X, axisX, null));
                _set.Enqueue(new ConnectingItem.Values(item => selector.GetValue(item).Y, axisY, null));
            }

            /// <summary>
            /// The toString formatter is kept until ConnectionFinalize, where it is handed to the
            /// axis to build interval labels; it may be null.
            /// </summary>
            public void AddConnect(IDataSelector<T, double> selector, ChartAxis axis, Func<double, string> toString)
            {
                _set.Enqueue(new ConnectingItem.Values(selector.GetValue, axis, toString));
            }

            /// <summary>
            /// Text columns become a Texts item, which turns the distinct strings into category
            /// labels on the axis instead of fitting a numeric range.
            /// </summary>
            public void AddConnect(IDataSelector<T, string> selector, ChartAxis axis)
            {
                _set.Enqueue(new ConnectingItem.Texts(selector.GetValue, axis));
            }

            /// <summary>
            /// Three passes: initialize every item, feed each record to every item before moving to
            /// the next record, then finalize every item. The data is enumerated exactly once here.
            /// An empty sequence still initializes and finalizes, so Values items finalize with the
            /// starting infinities. A null sequence throws at the foreach.
            /// </summary>
            public void ConnectData(IEnumerable<T> data)
            {
                foreach (var item in _set)
                {
                    item.ConnectionInitialize();
                }

                foreach (var d in data)
                {
                    foreach (var item in _set)
                    {
                        item.SetValue(d);
                    }
                }

                foreach (var item in _set)
                {
                    item.ConnectionFinalize();
                }
            }

            public override string ToString()
            {
                return this.ToTypeString();
            }

            #region ConnectingItem

            /// <summary>
            /// Base for one axis accumulator, with the life cycle ConnectionInitialize, then
            /// SetValue per record, then ConnectionFinalize, which writes the result into _axis.
            /// The constructor is private, so only the nested Values and Texts types can derive
            /// from it.
            /// </summary>
            internal abstract class ConnectingItem : NonElement
            {
                /// <summary>
                /// The axis this accumulator updates in ConnectionFinalize. It is fixed at
                /// construction.
                /// </summary>
                private readonly ChartAxis _axis;

                #region Implement

                public abstract void SetValue(T item);

                public abstract void ConnectionInitialize();

                public abstract void ConnectionFinalize();

                #endregion

                #region Values

                /// <summary>
                /// Tracks the running minimum and maximum of one numeric column and applies them as
                /// the axis range.
                /// </summary>
                internal sealed class Values : ConnectingItem
                {
                    /// <summary>
                    /// The running extremes. They mean something only between ConnectionInitialize
                    /// and ConnectionFinalize, because they persist across passes.
                    /// </summary>
                    private double _max;
                    private double _min;
                    private readonly Func<T, double> _selector;
                    private readonly Func<double, string> _to_string;

                    public Values(Func<T, double> selector, ChartAxis axis, Func<double, string> toString)
                        : base(axis)
                    {
                            _selector = selector;
                        _to_string = toString;
                    }

                    /// <summary>
                    /// Only values passing IsNormal move the extremes. For example, inputs 3, 7 and
                    /// 5, all accepted, leave min 3 and max 7.
                    /// </summary>
                    public override sealed void SetValue(T item)
                    {
                        var v = _selector(item);

                        if (v.IsNormal())
                        {
                            _max = Math.Max(_max, v);
                            _min = Math.Min(_min, v);
                        }
                    }

                    #region 

                    /// <summary>
                    /// Starts from an empty range (max −∞, min +∞), so the first accepted value
                    /// becomes both extremes. Without this call, the extremes from the previous
                    /// pass would carry over.
                    /// </summary>
                    public override sealed void ConnectionInitialize()
                    {
                        _max = double.NegativeInfinity;
                        _min = double.PositiveInfinity;
                    }

                    /// <summary>
                    /// Applies the collected range unless both MaximumFix and MinimumFix are set.
                    /// With only one of the two flags set, SetMinMax still receives both extremes.
                    /// If no value was accepted, it receives +∞ as the minimum and −∞ as the
                    /// maximum.
                    /// </summary>
                    public override sealed void ConnectionFinalize()
                    {
                        // A copy of the options taken on entry.
                        var option = _axis.Options;

                        if ((_axis.Options & (ChartAxialValueOptions.MaximumFix | ChartAxialValueOptions.MinimumFix)) != (ChartAxialValueOptions.MaximumFix | ChartAxialValueOptions.MinimumFix))
                        {
                            _axis.SetMinMax(_min, _max);
                        }

                        // Options is written back from the copy both before and after
                        // ResetInvervalLabels. Whatever SetMinMax and the label reset do to it,
                        // the axis leaves this method with the options it had on entry.
                        _axis.Options= option;

                        _axis.ResetInvervalLabels(_to_string, false);

                        _axis.Options= option;
                    }

                    #endregion
                }

                #endregion

                #region Texts

                /// <summary>
                /// Collects the distinct strings of one text column and spreads them as category
                /// labels along the axis.
                /// </summary>
                internal sealed class Texts : ConnectingItem
                {
                    private readonly Func<T, string> _selector;
                    /// <summary>
                    /// Duplicates collapse, and the order is that of the default string comparer,
                    /// so the label order does not depend on record order.
                    /// </summary>
                    private readonly SortedSet<string> _set = new SortedSet<string>();

                    public Texts(Func<T, string> selector, ChartAxis axis)
                        : base(axis)
                    {
                        _selector = selector;
                    }

                    public override sealed void SetValue(T item)
                    {
                        _set.Add(_selector(item));
                    }

                    #region 

                    /// <summary>
                    /// Empties the set so each pass starts from this pass's data only.
                    /// </summary>
                    public override sealed void ConnectionInitialize()
                    {
                        _set.Clear();
                    }

                    /// <summary>
                    /// Fewer than 64 distinct strings replace the axis labels; with 64 or more, the
                    /// existing labels are left untouched.
                    /// </summary>
                    public override sealed void ConnectionFinalize()
                    {
                        if (_set.Count < 64)
                        {
                            _axis.ValueLabels.Clear();

                            var i=0;

                            foreach (var item in _set)
                            {
                                // Label i of n sits at (i+1)/(n+2). For example, with three
                                // strings the positions are 0.2, 0.4 and 0.6, leaving a gap of one
                                // step below the first label and two steps above the last.
                                _axis.ValueLabels[(float)(i++ + 1) / (float)(_set.Count + 2)] = item;
                            }
                        }
                    }

                    #endregion
                }

                #endregion

                #region .ctor

                private ConnectingItem(ChartAxis axis)
                {
                    _axis = axis;
                }

                #endregion

                public sealed override string ToString()
                {
                    return this.ToTypeString();
                }
            }

            #endregion
        }

        #endregion

        #region AxesConnection

        /// <summary>
        /// The drawing code's view of which chart axes have numeric, text or point columns bound to
        /// them. It also offers the records built from those columns and the colour functions
        /// registered for them.
        /// </summary>
        protected internal abstract class AxesConnection : NonElement
        {
            /// <summary>
            /// The creator whose axes and format the connection reads; copies made by
            /// ExchangeSubAndMainXYZAxis keep the same owner.
            /// </summary>
            private readonly ChartCreator _owner;

            #region Implement

            public abstract bool ContainsValueColumn(ChartAxisType axis);

            public abstract bool ContainsTextColumn(ChartAxisType axis);

            public abstract bool ContainsPlotColumn(ChartAxisType axis);

            public abstract bool ContainsXYPlotColumn();

            /// <summary>
            /// ValueColumns, OriginalValueType and OriginalTextType list the axis types with
            /// numeric or text columns; OriginalValueCount counts the numeric ones.
            /// </summary>
            public abstract System.Collections.Generic.IEnumerable<ChartAxisType> ValueColumns { get; }

            public abstract System.Collections.Generic.IEnumerable<ChartAxisType> OriginalValueType { get; }

            public abstract System.Collections.Generic.IEnumerable<ChartAxisType> OriginalTextType { get; }

            public abstract int OriginalValueCount { get; }

            /// <summary>
            /// Enumerates one ConnectedRecord per data item, built from the bound columns.
            /// </summary>
            public abstract System.Collections.Generic.IEnumerable<ConnectedRecord> GetRecords();
            /// <summary>
            /// Registers a colour function for colorAxis on the records and returns the drawing
            /// items (bars, legend parts) that this colouring calls for.
            /// </summary>
            public abstract ChartDrawingItems SetColoring(ChartAxisType colorAxis = ChartAxisType.Color);

            /// <summary>
            /// Returns a connection whose main and sub X/Y/Z bindings are swapped, sharing the same
            /// owner.
            /// </summary>
            public abstract ChartCreator.AxesConnection ExchangeSubAndMainXYZAxis();

            #endregion

            #region .ctor

            /// <summary>
            /// Used to build a swapped copy: the owner is taken from the source connection.
            /// </summary>
            internal AxesConnection(ChartCreator.AxesConnection exchangeSubAndMainXYZAxis)
            {
                _owner = exchangeSubAndMainXYZAxis._owner;
            }

            internal AxesConnection(ChartCreator owner)
            {
                _owner = owner;
            }

            #endregion

            #region static

            /// <summary>
            /// Fits the input axis for type to an explicit set of numbers, without any bound
            /// column. A one-off Values accumulator gets the same initialize, feed and finalize
            /// cycle that ConnectData runs, so range and labels come from these values alone.
            /// </summary>
            public void AxisConnectToValues(ChartAxisType type, IEnumerable<double> values)
            {
                        var v = new ConnectingSet<double>.ConnectingItem.Values(OperationInfoConverter.NoChange<double>(), _owner._axes_non_null_input.Get(type), null);
                        v.ConnectionInitialize();
                        foreach(var i in values)
                        {
                            var x = (double)i;
                            v.SetValue(x);
                        }
                        v.ConnectionFinalize();
            }

            /// <summary>
            /// Builds a point column for an X/Y pair from two numeric columns and stores it under
            /// both axis keys. Returns the new selector, or null when the pair is skipped.
            /// </summary>
            protected static IDataSelector<T, System.Drawing.PointF> SetPlots<T>(ChartCreator owner, ChartAxesValues<IDataSelector<T, double>> values, ChartAxesList<IDataSelector<T, System.Drawing.PointF>> plots, ChartAxisType xAxis, ChartAxisType yAxis)
            {
                var x_values = values[xAxis];
                var y_values = values[yAxis];

                // The pair is skipped when xAxis already has a point column (for example one made
                // earlier by ConnectPlot) or when either numeric column is missing.
                if (plots.ContainsKey(xAxis) || x_values == null || y_values == null)
                {
                    return null;
                }

                // The axes are looked up inside the lambda, so each point is scaled with the axis
                // ranges in force when it is read, not when SetPlots ran. The result is in scaled
                // coordinates.
                Func<T, System.Drawing.PointF> get_point = item =>
                {
                    var axisX = owner.AxesForDraw.Get(xAxis);
                    var axisY = owner.AxesForDraw.Get(yAxis);

                    return new System.Drawing.PointF(axisX.ValueToScale(x_values.GetValue(item)), axisY.ValueToScale(y_values.GetValue(item)));
                };

                // The plot name is the joined CommonHead and CommonTail of the two column names. A
                // blank result falls back to "Plot".
                var names = new[] { x_values.Name, y_values.Name };

                var plot_name = names.CommonHead() + names.CommonTail();

                if (string.IsNullOrWhiteSpace(plot_name))
                {
                    plot_name = "Plot";
                }

                // Extra information is taken from the X column only.
                var info = x_values.GetAdditionalInformation();

                var pl = DataCollections.ToDataSelector(get_point, plot_name, info);
                // The same selector goes under both keys, so ContainsPlotColumn is true for both
                // xAxis and yAxis.
                plots[xAxis] = pl;
                plots[yAxis] = pl;

                return pl;
            }

            #endregion

            /// <summary>
            /// DrawingValueItems, DrawingTextItems and DrawingPlotItems OR together the items of
            /// every axis type that has that kind of column.
            /// </summary>
            public ChartDrawingItems DrawingValueItems
            {
                get { return DrawingItems(ContainsValueColumn); }
            }

            public ChartDrawingItems DrawingTextItems
            {
                get { return DrawingItems(ContainsTextColumn); }
            }

            public ChartDrawingItems DrawingPlotItems
            {
                get { return DrawingItems(ContainsPlotColumn); }
            }

            /// <summary>
            /// A lazy projection: the draw axes are looked up each time the sequence is enumerated.
            /// </summary>
            public IEnumerable<ChartAxis> OriginalValueColumnAxes
            {
                get
                {
                    var ax = OriginalValueType.Select(_owner.AxesForDraw.Get);

                    return ax;
                }
            }

            protected ChartCreator Owner
            {
                get { return _owner; }
            }

            /// <summary>
            /// Maps an axis type to the chart parts it needs drawn. X-like and line-Z types need
            /// the X axis, Y-like types need the Y axis, colour types need their colouring bar,
            /// Series needs all four legend parts, and Z, SubZ and Default need nothing.
            /// </summary>
            protected static ChartDrawingItems DrawingItem(ChartAxisType axis)
            {
                switch (axis)
                {
                    case ChartAxisType.X:
                    case ChartAxisType.LineStartX:
                    case ChartAxisType.LineEndX:
                    case ChartAxisType.SubX:
                    case ChartAxisType.LineStartZ:
                    case ChartAxisType.LineEndZ:
                        return ChartDrawingItems.AxisX;

                    case ChartAxisType.Y:
                    case ChartAxisType.LineStartY:
                    case ChartAxisType.LineEndY:
                    case ChartAxisType.SubY:
                    case ChartAxisType.LineSubStartY:
                    case ChartAxisType.LineSubEndY:
                        return ChartDrawingItems.AxisY;

                    case ChartAxisType.Z:
                    case ChartAxisType.SubZ:
                        return ChartDrawingItems.None;

                    case ChartAxisType.Series:
                        return
                            ChartDrawingItems.LegendSeries |
                            ChartDrawingItems.LegendSeriesFill |
                            ChartDrawingItems.LegendSeriesLine |
                            ChartDrawingItems.LegendSeriesPlot;

                    case ChartAxisType.Color:
                        return ChartDrawingItems.ColoringBar;

                    case ChartAxisType.SubColor:
                        return ChartDrawingItems.ColoringBarSub;

                    case ChartAxisType.PlotColor:
                        return ChartDrawingItems.ColoringBarForPlot;

                    case ChartAxisType.PlotSubColor:
                        return ChartDrawingItems.ColoringBarForPlotSub;

                    case ChartAxisType.LineColor:
                        return ChartDrawingItems.ColoringBarForLine;

                    case ChartAxisType.LineSubColor:
                        return ChartDrawingItems.ColoringBarForLineSub;

                    case ChartAxisType.Time:
                    case ChartAxisType.SubTime:
                        return ChartDrawingItems.TimeScale;

                    case ChartAxisType.Default:
                    default:
                        return ChartDrawingItems.None;
                }
            }

            /// <summary>
            /// Walks every axis type in ChartAxesValues and ORs the items of those that pass
            /// contains. For example, numeric columns on X, Y and Color give AxisX | AxisY |
            /// ColoringBar.
            /// </summary>
            protected static ChartDrawingItems DrawingItems(Func<ChartAxisType, bool> contains)
            {
                var items = ChartAxesValues<System.Collections.IEnumerable>.AxisTypes
                    .Where(contains)
                .Aggregate(ChartDrawingItems.None, (item, axis) => item | DrawingItem(axis));

                return items;
            }

            public override string ToString()
            {
                return this.ToTypeString();
            }
        }

        /// <summary>
        /// Binds typed records to axes. The constructor sorts each column into numeric, text or
        /// point bindings, registers accumulators in _connect_set, and runs one pass to fit the
        /// axes. GetRecords later reads the same bindings to build records.
        /// </summary>
        internal sealed class AxesConnectionImpl<T> : AxesConnection
        {
            #region connect set

            /// <summary>
            /// Accumulators for every bound column; rerun whenever Data is assigned.
            /// </summary>
            private readonly ConnectingSet<T> _connect_set = new ConnectingSet<T>();

            public IEnumerable<T> Data
            {
                get
                {
                    return _data;
                }

                // A null assignment is ignored. Any other sequence replaces _data and immediately
                // refits all axes from it.
                set
                {
                    if (value == null)
                    {
                        return;
                    }

                    _data = value;

                    _connect_set.ConnectData(_data);
                }
            }

            #endregion

            /// <summary>
            /// Numeric, text and point bindings keyed by axis type. _points is the X/Y point
            /// column, or null when there is none.
            /// </summary>
            private readonly ChartAxesValues<IDataSelector<T, double>> _values;
            private readonly ChartAxesValues<IDataSelector<T, string>> _texts;
            private readonly ChartAxesValues<IDataSelector<T, System.Drawing.PointF>> _plots;
            private readonly IDataSelector<T, System.Drawing.PointF> _points;
            private readonly Action<T, FigureStyle> _styles;

            private IEnumerable<T> _data;

            /// <summary>
            /// Colour functions keyed by colour axis. The field is null until the first SetColoring
            /// call, which creates the dictionary that records built afterwards share.
            /// </summary>
            private IDictionary<ChartAxisType, Tuple<Func<ConnectedRecord, System.Drawing.Color>, Func<ConnectedRecord, int, int>>> _coloring;

            #region .ctor

            /// <summary>
            /// Builds the swapped copy: the binding lists are exchanged between main and sub X/Y/Z
            /// axes, while the point column and style action are shared with the source.
            /// </summary>
            private AxesConnectionImpl(AxesConnectionImpl<T> exchangeSubAndMainXYZAxis)
                : base(exchangeSubAndMainXYZAxis)
            {
                _values = exchangeSubAndMainXYZAxis._values.ExchangedSubAndMainXYZAxis();
                _texts = exchangeSubAndMainXYZAxis._texts.ExchangedSubAndMainXYZAxis();
                _plots = exchangeSubAndMainXYZAxis._plots.ExchangedSubAndMainXYZAxis();
                _points = exchangeSubAndMainXYZAxis._points;
                _styles = exchangeSubAndMainXYZAxis._styles;
            }

            internal AxesConnectionImpl(ChartCreator owner, IEnumerable<T> data, ChartAxesList<IDataSelectorFrom<T>> columnList, Action<T, FigureStyle> styles)
                : base(owner)
            {
                // Every accumulator that the Connect calls below register goes into this set, and
                // ConnectData at the end feeds the data through all of them.
                _connect_set = new ConnectingSet<T>();

                var values = new ChartAxesList<IDataSelector<T, double>>(null);
                var texts = new ChartAxesList<IDataSelector<T, string>>(null);
                var plots = new ChartAxesList<IDataSelector<T, System.Drawing.PointF>>(null);

                _values = values;
                _texts = texts;
                _plots = plots;

                _data = data;

                // Each column is first offered as numeric. Only when ConnectDouble returns null is
                // it offered as text, so a column is never bound both ways.
                foreach (var pair in columnList)
                {
                    var axis = owner._axes_non_null_input.Get(pair.Key);

                    var v = axis.ConnectDouble(pair.Value, _connect_set);

                    if (v != null)
                    {
                        values[pair.Key] = v;
                    }
                    else
                    {
                        var t = axis.ConnectString(pair.Value, _connect_set);

                        if (t != null)
                        {
                            texts[pair.Key] = t;
                        }
                    }
                }

                // A second pass pairs X, LineStartX, LineEndX and PlotSize columns with their
                // partner axis (Y, LineStartY, LineEndY and PlotSubSize) for ConnectPlot. Every
                // other key maps to null and is filtered out.
                foreach (var vx in columnList.Select(pair =>
                {
                    switch (pair.Key)
                    {
                        case ChartAxisType.X:
                            return Tuple.Create(pair.Value, pair.Key, ChartAxisType.Y);

                        case ChartAxisType.LineStartX:
                            return Tuple.Create(pair.Value, pair.Key, ChartAxisType.LineStartY);

                        case ChartAxisType.LineEndX:
                            return Tuple.Create(pair.Value, pair.Key, ChartAxisType.LineEndY);

                        case ChartAxisType.PlotSize:
                            return Tuple.Create(pair.Value, pair.Key, ChartAxisType.PlotSubSize);
                        default:
                            return null;
                    }
                }).Where(item => item != null))
                {
                    var axis = owner._axes_non_null_input.Get(vx.Item2);
                    // ConnectPlot is called on the first axis of the pair, with the partner axis
                    // and the column of the first axis.
                    var pl = axis.ConnectPlot(owner._axes_non_null_input.Get(vx.Item3), vx.Item1, _connect_set);

                    if (pl != null)
                    {
                        plots[vx.Item2] = pl;
                    }
                }

                // SetPlots fills the pairs that ConnectPlot left empty from two numeric columns.
                // Only the X/Y pair becomes _points. If ConnectPlot already produced an X plot,
                // SetPlots returns null and _points stays null.
                _points = SetPlots(owner, values, plots, ChartAxisType.X, ChartAxisType.Y);

                SetPlots(owner, values, plots, ChartAxisType.LineStartX, ChartAxisType.LineStartY);
                SetPlots(owner, values, plots, ChartAxisType.LineEndX, ChartAxisType.LineEndY);
                SetPlots(owner, values, plots, ChartAxisType.SubX, ChartAxisType.SubY);
                SetPlots(owner, values, plots, ChartAxisType.LineStartZ, ChartAxisType.LineSubStartY);
                SetPlots(owner, values, plots, ChartAxisType.LineEndZ, ChartAxisType.LineSubEndY);
                SetPlots(owner, values, plots, ChartAxisType.PlotSize, ChartAxisType.PlotSubSize);

                _styles = styles;

                // This runs last, after every accumulator is registered, so the axis ranges and
                // labels reflect all bound columns. A null data here throws inside ConnectData.
                _connect_set.ConnectData(data);
            }

            #endregion

            public sealed override bool ContainsValueColumn(ChartAxisType axis)
            {
                return _values.ContainsKey(axis);
            }

            public sealed override bool ContainsTextColumn(ChartAxisType axis)
            {
                return _texts.ContainsKey(axis);
            }

            public sealed override bool ContainsPlotColumn(ChartAxisType axis)
            {
                return _plots.ContainsKey(axis);
            }

            /// <summary>
            /// True only when SetPlots built the X/Y pair.
            /// </summary>
            public sealed override bool ContainsXYPlotColumn()
            {
                return (_points != null);
            }

            public sealed override IEnumerable<ChartAxisType> ValueColumns
            {
                get
                {
                    return _values.SelectKey();
                }
            }

            public sealed override IEnumerable<ChartAxisType> OriginalValueType
            {
                get { return _values.SelectKey(); }
            }

            public sealed override IEnumerable<ChartAxisType> OriginalTextType
            {
                get
                {
                    return _texts.SelectKey();
                }
            }

            /// <summary>
            /// LINQ Count over the bound numeric pairs.
            /// </summary>
            public sealed override int OriginalValueCount
            {
                get
                {
                    return _values.Count();
                }
            }

            /// <summary>
            /// Yields one record per data item. The data is enumerated afresh each time GetRecords
            /// is enumerated.
            /// </summary>
            public sealed override IEnumerable<ConnectedRecord> GetRecords()
            {
                // One record is created when enumeration starts and reused for every item. It
                // captures the _coloring dictionary present at that moment, so SetColoring must
                // have run at least once before enumeration for colours to apply.
                var record = new ConnectedRecord(Owner, _coloring);

                foreach (var item in _data)
                {
                    // Each item writes the same axis keys as the item before, so no value from an
                    // earlier item survives into a later one.
                    foreach (var v in _values)
                    {
                        record.SetValue(v.Key, v.Value.GetValue(item));
                    }

                    foreach (var v in _texts)
                    {
                        record.SetValue(v.Key, v.Value.GetValue(item));
                    }

                    foreach (var v in _plots)
                    {
                        record.SetValue(v.Key, v.Value.GetValue(item));
                    }

                    // Without an X/Y value pair (a label axis, a radar chart) there is no point.
                    if (_points != null) record.SetValue(_points.GetValue(item));

                    // The per-record style action is bound to the current item and applied last,
                    // inside CreateFigureStyle.
                    if (_styles != null)
                    {
                        record.SetValue(fs => _styles(item, fs));
                    }

                    // The same instance is yielded every time. A caller that keeps records beyond
                    // the current iteration must Clone them.
                    yield return record;
                }
            }

            #region setting coloring

            /// <summary>
            /// Builds the colour and colour-index functions for colorAxis and returns the
            /// colouring-bar and legend items they imply.
            /// </summary>
            public sealed override ChartDrawingItems SetColoring(ChartAxisType colorAxis = ChartAxisType.Color)
            {
                var mask = ChartDrawingItems.None;

                // When colorAxis has no numeric column, it falls back to Color, or to Color's sub
                // type for a sub axis. If that also has none, nothing is registered and None is
                // returned. For example, SetColoring(PlotColor) with only a Color column registers
                // under Color.
                if (!ContainsValueColumn(colorAxis))
                {
                    colorAxis = colorAxis.IsSub() ? ChartAxisType.Color.ToSub() : ChartAxisType.Color;

                    if (!ContainsValueColumn(colorAxis))
                    {
                        return mask;
                    }
                }

                // By default, colours come from the Color and SubColor values and texts.
                var v_scale1 = ChartAxisType.Color;
                var v_scale2 = ChartAxisType.SubColor;
                var t_scale1 = ChartAxisType.Color;
                var t_scale2 = ChartAxisType.SubColor;
                // A default colouring whose normal and error colours take the default brush colour
                // when one is set. The Color, LineColor and PlotColor branches below replace it
                // with the format's own colouring.
                var coloring = DataColoring.Default();
                coloring.DefaultColor = Owner.Format.DefaultStyle.Brush.Color ?? coloring.DefaultColor;
                coloring.ErrorColor = Owner.Format.DefaultStyle.Brush.Color ?? coloring.ErrorColor;

                if (colorAxis == ChartAxisType.Color)
                {
                    coloring = Owner.Format.Coloring;
                }
                else if (colorAxis == ChartAxisType.LineColor)
                {
                    v_scale1 = ChartAxisType.LineColor;
                    v_scale2 = ChartAxisType.LineSubColor;
                    t_scale1 = ChartAxisType.LineColor;
                    t_scale2 = ChartAxisType.LineSubColor;
                    coloring = Owner.Format.LineColoring;

                    if (ContainsValueColumn(v_scale1))
                    {
                        mask |= ChartDrawingItems.ColoringBarForLine;

                        if (ContainsValueColumn(v_scale2))
                        {
                            mask |= ChartDrawingItems.ColoringBarForLineSub;
                        }
                    }
                }
                else if (colorAxis == ChartAxisType.PlotColor)
                {
                    v_scale1 = ChartAxisType.PlotColor;
                    v_scale2 = ChartAxisType.PlotSubColor;
                    t_scale1 = ChartAxisType.PlotColor;
                    t_scale2 = ChartAxisType.PlotSubColor;
                    coloring = Owner.Format.PlotColoring;

                    if (ContainsValueColumn(v_scale1))
                    {
                        mask |= ChartDrawingItems.ColoringBarForPlot;

                        if (ContainsValueColumn(v_scale2))
                        {
                            mask |= ChartDrawingItems.ColoringBarForPlotSub;
                        }
                    }
                }

                // Without series, the colour index is the index the caller passes in, unchanged.
                Func<ConnectedRecord, int, int> get_color_index = (_, i) => i;

                // v_scale1 is already the line or plot axis here, so those cases also set
                // ColoringBar and ColoringBarSub. CheckPlotOptions masks the result down to the
                // bits it wants.
                if (ContainsValueColumn(v_scale1))
                {
                    mask |= ChartDrawingItems.ColoringBar;

                    if (ContainsValueColumn(v_scale2))
                    {
                        mask |= ChartDrawingItems.ColoringBarSub;
                    }
                }

                // A Series text column takes over: the colouring is wrapped per series, the text
                // inputs become the series name, and the index becomes the series index.
                if (ContainsTextColumn(ChartAxisType.Series))
                {
                    mask |= ChartDrawingItems.LegendSeriesFill | ChartDrawingItems.LegendSeriesLine | ChartDrawingItems.LegendSeriesPlot;
                    coloring = DataColoring.Series(Owner.Format, coloring);
                    t_scale1 = ChartAxisType.Series;
                    t_scale2 = ChartAxisType.Default;
                    // The caller's index is ignored; the record's series text decides the index
                    // through Format.GetSeriesIndex.
                    get_color_index = (record, _) => Owner.Format.GetSeriesIndex(record.Texts[t_scale1]);
                }

                // The lambda reads v_scale1, v_scale2, t_scale1, t_scale2 and coloring when each
                // record is coloured, using the values they hold at the end of this method. It
                // passes the record's scaled values and texts for those axes.
                Func<ConnectedRecord, System.Drawing.Color> get_color = record => coloring.ToColor(record.Scales[v_scale1], record.Scales[v_scale2], record.Texts[t_scale1], record.Texts[t_scale2]);

                // Created once and then kept, so records already holding this dictionary see later
                // registrations.
                _coloring = _coloring ?? new Dictionary<ChartAxisType, Tuple<Func<ConnectedRecord, System.Drawing.Color>, Func<ConnectedRecord, int, int>>>();

                // Keyed by colorAxis after any fallback; a later call for the same axis replaces
                // the entry.
                _coloring[colorAxis] = Tuple.Create(get_color, get_color_index);

                return mask;
            }

            #endregion

            public sealed override ChartCreator.AxesConnection ExchangeSubAndMainXYZAxis()
            {
                var exchanged = new AxesConnectionImpl<T>(this);

                return exchanged;
            }
        }

        #endregion

        #region ConnectedRecord

        /// <summary>
        /// One data item as seen by the drawing code: raw values, texts and points per axis, their
        /// scaled forms, a location, and a figure style built on demand from series settings,
        /// colour functions and the per-record style action.
        /// </summary>
        protected internal sealed class ConnectedRecord : NonElement, ICloneable<ConnectedRecord>
        {
            private readonly ChartCreator _owner;
            /// <summary>
            /// Colour functions shared with the connection that created the record; may be null.
            /// </summary>
            private readonly IDictionary<ChartAxisType, Tuple<Func<ConnectedRecord, System.Drawing.Color>, Func<ConnectedRecord, int, int>>> _coloring;

            private readonly ChartAxesList<double> _value_list;
            private readonly ChartAxesList<string> _text_list;
            private readonly ChartAxesList<System.Drawing.PointF> _point_list;

            /// <summary>
            /// Scaled forms of the values: _scales is built from the list itself and _scales_sur
            /// from its Surroundings view. Both are made once in the constructor and not rebuilt by
            /// SetValue.
            /// </summary>
            private readonly ChartAxesValues<float> _scales;
            private readonly ChartAxesValues<float> _scales_sur;

            /// <summary>
            /// Starts as the NaN point of the point list.
            /// </summary>
            private System.Drawing.PointF _location;

            private Action<FigureStyle> _style;

            /// <summary>
            /// Lazily built styles. Every SetValue clears them so the next read reflects the
            /// changed data.
            /// </summary>
            private FigureStyle _style_cache;
            private FigureStyle _style_cache_sub;

            /// <summary>
            /// The copy gets its own value, text and point lists. It shares the owner, the colour
            /// dictionary and the style action, and rebuilds its caches on first use.
            /// </summary>
            public ConnectedRecord Clone()
            {
                var rec = new ConnectedRecord(this);
                return rec;
            }

            private ConnectedRecord(ConnectedRecord copy)
            {
                _owner = copy._owner;
                _coloring = copy._coloring;

                _value_list = copy._value_list.Clone();
                _text_list = copy._text_list.Clone();
                _point_list = copy._point_list.Clone();

                _scales = ToScale(_value_list);
                _scales_sur = ToScale(_value_list.Surroundings);

                _location = copy._location;

                _style = copy._style;
            }


            /// <summary>
            /// Missing axes read as defaults: NaN for values, null for texts, and a NaN point for
            /// points.
            /// </summary>
            public ConnectedRecord(ChartCreator owner, IDictionary<ChartAxisType, Tuple<Func<ConnectedRecord, System.Drawing.Color>, Func<ConnectedRecord, int, int>>> coloring)
            {
                _owner = owner;
                _coloring = coloring;
                _value_list = new ChartAxesList<double>(double.NaN);
                _text_list = new ChartAxesList<string>(null);
                _point_list = new ChartAxesList<System.Drawing.PointF>(new System.Drawing.PointF(float.NaN, float.NaN));

                _scales = ToScale(_value_list);
                _scales_sur = ToScale(_value_list.Surroundings);

                _location = _point_list.DefaultValue;

                _style = null;
            }

            /// <summary>
            /// NaN values stay NaN. Every other value is converted by the draw axis of the same
            /// type through ValueToScale, and missing axes read as NaN.
            /// </summary>
            private ChartAxesValues<float> ToScale(ChartAxesValues<double> values)
            {
                var value = values.SelectAsValues((v, t) =>
                {
                    if (double.IsNaN(v))
                    {
                        return float.NaN;
                    }

                    var scale = _owner.AxesForDraw.Get(t).ValueToScale(v);

                    return scale;
                }, float.NaN);

                return value;
            }

            private void ResetCache()
            {
                _style_cache = null;
                _style_cache_sub = null;
            }

            /// <summary>
            /// OriginalValues, OriginalTexts and OriginalPoints return the same Surroundings views
            /// as Values, Texts and Points. Only OriginalScales differs from Scales.
            /// </summary>
            public ChartAxesValues<float> OriginalScales { get { return _scales; } }

            public ChartAxesValues<double> OriginalValues { get { return _value_list.Surroundings; } }

            public ChartAxesValues<string> OriginalTexts { get { return _text_list.Surroundings; } }

            public ChartAxesValues<System.Drawing.PointF> OriginalPoints { get { return _point_list.Surroundings; } }

            public ChartAxesValues<float> Scales { get { return _scales_sur; } }

            public ChartAxesValues<double> Values { get { return _value_list.Surroundings; } }

            public ChartAxesValues<string> Texts { get { return _text_list.Surroundings; } }

            public ChartAxesValues<System.Drawing.PointF> Points { get { return _point_list.Surroundings; } }

            public System.Drawing.PointF Location { get { return _location; } }

            /// <summary>
            /// Style and StyleSub build their styles on first read and keep them until the next
            /// SetValue.
            /// </summary>
            public FigureStyle Style { get { return _style_cache ?? (_style_cache = CreateFigureStyle()); } }

            public FigureStyle StyleSub { get { return _style_cache_sub ?? (_style_cache_sub = CreateFigureStyle(true)); } }

            /// <summary>
            /// Returns i unchanged unless an index function is registered for type. With a series
            /// colouring, that function returns the record's series index whatever i is.
            /// </summary>
            public int ColoringIndex(int i, ChartAxisType type = ChartAxisType.Color)
            {
                if (_coloring != null)
                {
                    Tuple<Func<ConnectedRecord, System.Drawing.Color>, Func<ConnectedRecord, int, int>> c;

                    if (_coloring.TryGetValue(type, out c))
                    {
                        i = c.Item2(this, i);
                    }
                }

                return i;
            }

            /// <summary>
            /// Returns null when no colour function is registered for type, so callers can fall
            /// back to the style's own colours.
            /// </summary>
            public System.Drawing.Color? Coloring(ChartAxisType type = ChartAxisType.Color)
            {
                if (_coloring != null)
                {
                    Tuple<Func<ConnectedRecord, System.Drawing.Color>, Func<ConnectedRecord, int, int>> c;

                    if (_coloring.TryGetValue(type, out c))
                    {
                        return c.Item1(this);
                    }
                }

                return null;
            }

            #region figute style

            /// <summary>
            /// Starts from the series style for the record's series text, then overrides line
            /// width, dash pattern, plot size and colours from the record's data, and finally
            /// applies the per-record style action so it has the last word.
            /// </summary>
            public FigureStyle CreateFigureStyle(bool sub = false, bool trans = false)
            {
                var style = _owner._format.GetSeriesStyle(Texts.Series, sub, trans);
                var lt = ChartAxisType.LineWidth;

                if (sub)
                {
                    lt = lt.ToSub();
                }

                // The main or sub line width. When the column is absent it reads NaN, and the pen
                // keeps its width.
                var wd = (float)Values[lt];

                // Only a finite width above float.Epsilon is applied; zero, negative, NaN and
                // infinite widths leave the series width in place.
                if (!float.IsNaN(wd) && !float.IsInfinity(wd) && wd > float.Epsilon)
                {
                    style.Pen.Width = wd;
                }

                var dashstr = sub ? Texts.LineSubType : Texts.LineType;

                if (dashstr != null)
                {
                    // The text is converted to a DashStyle with Solid as the fallback. Solid
                    // clears the pattern; any other style copies the pattern a Pen produces for
                    // that DashStyle.
                    var dash = OperationInfoConverter.To(dashstr, System.Drawing.Drawing2D.DashStyle.Solid);

                    if (dash == System.Drawing.Drawing2D.DashStyle.Solid)
                    {
                        style.Pen.DashPattern = null;
                    }
                    else
                    {
                        style.Pen.DashPattern = new System.Drawing.Pen(System.Drawing.Color.Black) { DashStyle = dash }.DashPattern;
                    }
                }

                {
                    var sw = Values[ChartAxisType.PlotSize];
                    var ss = Values[ChartAxisType.PlotSubSize];

                    // Each size is passed through Valid with the other as argument before the
                    // check, and the area size is set only when both results pass IsNormal.
                    sw = sw.Valid(ss);
                    ss = ss.Valid(sw);

                    if (sw.IsNormal() && ss.IsNormal())
                    {
                        style.Area.Size = new System.Drawing.SizeF((float)sw, (float)ss);
                    }

                    var colorM = Coloring(ChartAxisType.Color);
                    var colorS = Coloring(ChartAxisType.SubColor);
                    var color_pm = Coloring(ChartAxisType.PlotColor);
                    var color_ps = Coloring(ChartAxisType.PlotSubColor);
                    var color_lm = Coloring(ChartAxisType.LineColor);
                    var color_ls = Coloring(ChartAxisType.LineSubColor);

                    // Fill colours prefer the plot colouring, then the main colouring, then the
                    // style's own colour. Pen colours prefer the line colouring the same way, and
                    // text colours use only Color and SubColor. For example, with only a Color
                    // column registered, fill, pen and text all take that colour.
                    style.Brush.Color = color_pm ?? (colorM ?? style.Brush.Color);
                    style.Brush.Color2 = color_ps ?? (colorS ?? style.Brush.Color2);
                    style.Pen.Brush.Color = color_lm ?? (colorM ?? style.Pen.Brush.Color);
                    style.Pen.Brush.Color2 = color_ls ?? (colorS ?? style.Pen.Brush.Color2);
                    style.Text.Brush.Color = colorM ?? style.Text.Brush.Color;
                    style.Text.Brush.Color2 = colorS ?? style.Text.Brush.Color2;
                }

                if (_style != null)
                {
                    _style(style);
                }

                return style;
            }

            #endregion

            #region SetValue

            /// <summary>
            /// Each SetValue overload stores one input, clears the style caches and returns the
            /// record for chaining.
            /// </summary>
            internal ConnectedRecord SetValue(Action<FigureStyle> style)
            {
                _style = style;

                ResetCache();

                return this;
            }

            internal ConnectedRecord SetValue(System.Drawing.PointF location)
            {
                _location = location;

                ResetCache();

                return this;
            }

            internal ConnectedRecord SetValue(ChartAxisType axis, System.Drawing.PointF point)
            {
                _point_list[axis] = point;

                ResetCache();

                return this;
            }

            internal ConnectedRecord SetValue(ChartAxisType axis, double value)
            {
                _value_list[axis] = value;

                ResetCache();

                return this;
            }

            internal ConnectedRecord SetValue(ChartAxisType axis, string text)
            {
                _text_list[axis] = text;

                ResetCache();

                return this;
            }

            #endregion

            public sealed override string ToString()
            {
                return this.ToTypeString();
            }
        }

        #endregion

        #region TextManager

        /// <summary>
        /// Collects the free text shown in the chart's upper-left corner: a user text plus two
        /// lines about the approximated line (its formula and a test result).
        /// </summary>
        public sealed class TextManager : NonElement
        {
            private string _base;
            private string _line_test;
            private string _line_func;

            internal TextManager()
            {
            }

            /// <summary>
            /// Clears both approximated-line texts. DrawingInitialize calls this at the start of
            /// every draw, so stale line info does not survive a redraw.
            /// </summary>
            internal void __SetApproximatedLineInfo()
            {
                _line_test = null;
                _line_func = null;
            }

            /// <summary>
            /// Stores the test-result line; the formula line is left as it is.
            /// </summary>
            internal void __SetApproximatedLineInfo(string value)
            {
                _line_test = value;
            }

            /// <summary>
            /// The formula text comes from the ApproximatedLineInfo handlers. With no handler or no
            /// line, the text is cleared. With several handlers, the result of the last one is
            /// used, as for any multicast delegate.
            /// </summary>
            internal void __SetApproximatedLineInfo(StatisticalValues2D<float>.ApproximatedLine line)
            {
                if (ApproximatedLineInfo != null && line != null)
                {
                    _line_func = ApproximatedLineInfo(line);
                }
                else
                {
                    _line_func = null;
                }
            }

            public event Func<StatisticalValues2D<float>.ApproximatedLine, string> ApproximatedLineInfo;

            /// <summary>
            /// Reading yields an empty string while no text has been set.
            /// </summary>
            public string Text
            {
                get
                {
                    return _base ?? "";
                }

                set
                {
                    _base = value;
                }
            }

            /// <summary>
            /// Order of the lines: user text, test result, formula.
            /// </summary>
            private IEnumerable<string> Texts()
            {
                yield return _base;
                yield return _line_test;
                yield return _line_func;
            }

            #region ToString

            /// <summary>
            /// Blank and null lines are dropped before the remaining ones are joined into one
            /// multi-line string.
            /// </summary>
            public sealed override string ToString()
            {
                var text = Texts().Where(l => !string.IsNullOrWhiteSpace(l)).ToSingleStringLines();

                return text;
            }

            #endregion
        }

        #endregion

        #region static method

        /// <summary>
        /// Named in the KnownType attribute, so the data contract serializer can accept these four
        /// derived creators where a ChartCreator is declared.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(ChartCreatorDual);
            yield return typeof(ChartCreatorPlot);
            yield return typeof(ChartCreatorLader);
            yield return typeof(ChartCreatorFilled);
        }

        #endregion

        #region ImageCreator

        /// <summary>
        /// Keeps a creator and one data connection together, so the same chart can be drawn
        /// repeatedly, turned into a metafile or bitmap, or shown in a viewer.
        /// </summary>
        public abstract class ImageCreator : NonElement
        {
            internal readonly AxesConnection _data_connector;
            private readonly ChartCreator _creator;
            /// <summary>
            /// The draw closure from the creator, bound to _data_connector. UpdateDrawMethod
            /// replaces it.
            /// </summary>
            private Func<Graphics2D, System.Drawing.SizeF> _draw_method;

            internal ImageCreator(ChartCreator creator, AxesConnection dataConnector)
            {
                ArgumentNotNull(creator);
                ArgumentNotNull(dataConnector);
                _creator = creator;
                _data_connector = dataConnector;
                _draw_method = _creator.DrawMethod(_data_connector);
            }

            public ChartCreator Creator { get { return _creator; } }

            public ChartAxesItems<ChartAxisSettings> Axes { get { return Creator.Axes; } }

            public ChartFormat Format { get { return Creator.Format; } set { Creator.Format = value; } }

            /// <summary>
            /// Converts the GDI+ graphics to a Graphics2D and draws; returns the size covered by
            /// the chart.
            /// </summary>
            public System.Drawing.SizeF Draw(System.Drawing.Graphics g)
            {
                return _draw_method(g.ToGraphics2D());
            }

            /// <summary>
            /// A null g draws to Graphics2D.Null, which gives the size without painting.
            /// </summary>
            public System.Drawing.SizeF Draw(Graphics2D g = null)
            {
                return _draw_method(g);
            }

            public MetaImageBuilder CreateMetaImage()
            {
                var metaImage = new MetaImageBuilder(null);

                Draw(metaImage.Graphics.ToGraphics2D());

                return metaImage;
            }

            /// <summary>
            /// Draws twice: once to Graphics2D.Null to measure the size, then onto an ARGB bitmap
            /// of that size, truncated to whole pixels. For example, a measured 640.7 × 480.2 gives
            /// a 640 × 480 bitmap.
            /// </summary>
            public BitmapBuilder CreateBitmapImage()
            {
                var s = Draw(Graphics2D.Null);
                var bmp = BitmapBuilder.CreateArgb((int)s.Width, (int)s.Height);

                bmp.GraphicsEdit(g => { Draw(g.ToGraphics2D()); });

                return bmp;
            }

            /// <summary>
            /// Relies on an explicit conversion from ImageCreator to ImageData.
            /// </summary>
            public ImageData ToImageData()
            {
                return (ImageData)this;
            }

            public PelsaVan.Windows.Forms.ImageViewForm ImageView(string text = null, string title = null, bool nonTransparent = false, Action<PelsaVan.Windows.Forms.MouseEventHandler<PelsaVan.Windows.Forms.ImageViewForm>> mouseEvent = null)
            {
                return WindowForms.ImageView(ToImageData(), text, title, nonTransparent, mouseEvent);
            }

            /// <summary>
            /// Rebuilds the draw closure from the creator; the Data setters call it after pushing
            /// new data.
            /// </summary>
            internal void UpdateDrawMethod()
            {
                _draw_method = Creator.DrawMethod(_data_connector);
            }
        }

        /// <summary>
        /// Adds a typed creator on top of the base. Its Creator property returns the creator as
        /// TCreator.
        /// </summary>
        public abstract class ImageCreator<TCreator> : ImageCreator where TCreator : ChartCreator
        {
            private readonly TCreator _creator;

            internal ImageCreator(TCreator creator, AxesConnection dataConnector)
                : base(creator, dataConnector)
            {
                ArgumentNotNull(creator);
                _creator = creator;
            }

            public TCreator Creator { get { return _creator; } }

            /// <summary>
            /// The creator's text plus "Image", for example "&lt;type&gt;/SalesImage" for a creator
            /// titled "Sales".
            /// </summary>
            public sealed override string ToString()
            {
                return _creator + "Image";
            }
        }

        public abstract class ImageCreator3D : ImageCreator<ChartCreator3D>
        {
            internal ImageCreator3D(ChartCreator3D creator, AxesConnection dataConnector)
                : base(creator, dataConnector)
            {
            }

            /// <summary>
            /// Builds the 3D visualizer from the same connection that 2D drawing uses.
            /// </summary>
            public Graphics3D Create3DVisualizer()
            {
                var v3 = Creator.VisualizerCore(_data_connector);

                return v3;
            }
        }

        public abstract class ImageCreator3D<T> : ImageCreator3D
        {
            private IEnumerable<T> _data;

            internal ImageCreator3D(ChartCreator3D creator, AxesConnection dataConnector, IEnumerable<T> data)
                : base(creator, dataConnector)
            {
                _data = data;
            }

            public IEnumerable<T> Data
            {
                get
                {
                    return _data;
                }

                // A null assignment is ignored. Otherwise the connection gets the new data first,
                // which refits the axes, and the draw closure is rebuilt after that.
                set
                {
                    if (value != null)
                    {
                        _data = value;
                        SetDataToConnector();
                        UpdateDrawMethod();
                    }
                }
            }

            /// <summary>
            /// Implemented by the concrete creators to push Data into their typed connection.
            /// </summary>
            internal abstract void SetDataToConnector();
        }

        public abstract class ImageCreator<TCreator, T> : ImageCreator<TCreator> where TCreator : ChartCreator
        {
            private IEnumerable<T> _data;

            internal ImageCreator(TCreator creator, AxesConnection dataConnector, IEnumerable<T> data)
                : base(creator, dataConnector)
            {
                _data = data;
            }

            public IEnumerable<T> Data
            {
                get
                {
                    return _data;
                }

                // Same order as the 3D variant: store, push to the connection, rebuild the draw
                // closure; null is ignored.
                set
                {
                    if (value != null)
                    {
                        _data = value;
                        SetDataToConnector();
                        UpdateDrawMethod();
                    }
                }
            }

            internal abstract void SetDataToConnector();
        }

        /// <summary>
        /// Concrete creator whose records go to the connection unchanged.
        /// </summary>
        internal sealed class ImageCreatorImpl<TCreator, T> : ImageCreator<TCreator, T> where TCreator : ChartCreator
        {
            private readonly AxesConnectionImpl<T> _data_connector_t;
            internal sealed override void SetDataToConnector()
            {
                _data_connector_t.Data = Data;
            }

            internal ImageCreatorImpl(TCreator creator, AxesConnectionImpl<T> dataConnector, IEnumerable<T> data)
                : base(creator, dataConnector, data)
            {
                _data_connector_t = dataConnector;
            }
        }

        /// <summary>
        /// Concrete creator whose records pass through _selector before reaching the connection.
        /// The selector runs again each time Data is set.
        /// </summary>
        internal sealed class ImageCreatorImpl<TCreator, TSource, T> : ImageCreator<TCreator, T> where TCreator : ChartCreator
        {
            private readonly Func<IEnumerable<T>, IEnumerable<TSource>> _selector;
            private readonly AxesConnectionImpl<TSource> _data_connector_t;
            internal sealed override void SetDataToConnector()
            {
                _data_connector_t.Data = _selector(Data);
            }

            internal ImageCreatorImpl(TCreator creator, AxesConnectionImpl<TSource> dataConnector, IEnumerable<T> data, Func<IEnumerable<T>, IEnumerable<TSource>> selector)
                : base(creator, dataConnector, data)
            {
                ArgumentNotNull(selector);

                _selector = selector;
                _data_connector_t = dataConnector;
            }
        }

        /// <summary>
        /// 3D counterpart of the unchanged-records creator.
        /// </summary>
        internal sealed class ImageCreator3DImpl<T> : ImageCreator3D<T>
        {
            private readonly AxesConnectionImpl<T> _data_connector_t;
            internal sealed override void SetDataToConnector()
            {
                _data_connector_t.Data = Data;
            }

            internal ImageCreator3DImpl(ChartCreator3D creator, AxesConnectionImpl<T> dataConnector, IEnumerable<T> data)
                : base(creator, dataConnector, data)
            {
                _data_connector_t = dataConnector;
            }
        }

        /// <summary>
        /// 3D counterpart of the selector-based creator. Data of type T is converted to TSource on
        /// every assignment.
        /// </summary>
        internal sealed class ImageCreator3DImpl<TSource, T> : ImageCreator3D<T>
        {
            private readonly Func<IEnumerable<T>, IEnumerable<TSource>> _selector;
            private readonly AxesConnectionImpl<TSource> _data_connector_t;

            internal sealed override void SetDataToConnector()
            {
                _data_connector_t.Data = _selector(Data);
            }

            internal ImageCreator3DImpl(ChartCreator3D creator, AxesConnectionImpl<TSource> dataConnector, IEnumerable<T> data, Func<IEnumerable<T>, IEnumerable<TSource>> selector)
                : base(creator, dataConnector, data)
            {
                ArgumentNotNull(selector);

                _selector = selector;
                _data_connector_t = dataConnector;
            }
        }

        #endregion

        #endregion

        internal const string __default_series_name = "-";

        #region constants

        /// <summary>
        /// Tolerances around the unit square of scaled coordinates: points up to 0.00001 outside
        /// [0, 1] still count as inside.
        /// </summary>
        const float __zero_plus = +0.000010f;
        const float __zero_minus = -0.000010f;
        const float __one_plus = 1.00001f;
        const float __one_minus = 0.99999f;

        #endregion

        private string _title;

        private ChartFormat _format;

        /// <summary>
        /// The serialized axis store. Entries are created on demand, and a missing axis reads as
        /// null through Surroundings.
        /// </summary>
        private ChartAxesList<ChartAxis> _axes;

        /// <summary>
        /// Views over _axes that are rebuilt by Initialize after construction and after
        /// deserialization, since they are not serialized.
        /// </summary>
        [NonSerialized]
        private ChartAxesItems<ChartAxis> _axes_non_null_input;
        [NonSerialized]
        private ChartAxesItems<ChartAxis> _axes_non_null_surroundings;
        [NonSerialized]
        private ChartAxesItems<ChartAxisSettings> _axes_non_null_update;

        /// <summary>
        /// Legend bits that make DrawLegend draw the series legend.
        /// </summary>
        internal ChartDrawingItems __legend_type_mask = ChartDrawingItems.LegendSeries | ChartDrawingItems.LegendSeriesFill | ChartDrawingItems.LegendSeriesLine | ChartDrawingItems.LegendSeriesPlot;
        /// <summary>
        /// Approximation bits that enable the approximated line. Their value, cast to
        /// LinerApproximation, also selects the fitting mode in the linear case.
        /// </summary>
        internal ChartApproximatedLineOptions __aproximated_line_mask = ChartApproximatedLineOptions.MinimizingXError;

        /// <summary>
        /// Not serialized, so after deserialization ItemText returns its input unchanged until a
        /// selector is set again.
        /// </summary>
        [NonSerialized]
        private System.Func<string, ChartDrawingItems, string> _item_text_selector;

        /// <summary>
        /// Created on first access through TextInformation.
        /// </summary>
        private TextManager _text;

        #region .ctor

        protected ChartCreator()
        {
            Initialize();
        }

        #endregion

        /// <summary>
        /// Type text, a slash and the title, with an empty title when none is set, for example
        /// "&lt;type&gt;/Sales".
        /// </summary>
        public sealed override string ToString()
        {
            var type = this.ToTypeString();

            var str = type + "/" + (Title ?? "");

            return str;
        }

        public string Title { get { return _title; } set { _title = value; } }

        /// <summary>
        /// Assigning null keeps the current format.
        /// </summary>
        public ChartFormat Format { get { return _format; } set { _format = value ?? _format; } }

        /// <summary>
        /// SetOwner shares _format between creators, so disposing either creator disposes the
        /// shared format.
        /// </summary>
        public virtual void Dispose()
        {
            _format.Dispose();
        }

        public Func<string, ChartDrawingItems, string> ItemTextSelector
        {
            get
            {
                return _item_text_selector;
            }

            set
            {
                _item_text_selector = value;
            }
        }

        /// <summary>
        /// Lets ItemTextSelector rewrite a label for a given use. Without a selector, the label is
        /// returned unchanged.
        /// </summary>
        internal string ItemText(string @base, ChartDrawingItems useage)
        {
            if (_item_text_selector == null)
            {
                return @base;
            }
            else
            {
                var txt = _item_text_selector(@base, useage);

                return txt;
            }
        }

        /// <summary>
        /// Reads the store directly, so it reports whether an axis exists without creating one.
        /// </summary>
        internal protected bool AxisContains(ChartAxisType type)
        {
            return (_axes.Surroundings[type] != null);
        }

        protected ChartAxesItems<ChartAxis> AxesForDraw
        {
            get
            {
                return _axes_non_null_surroundings;
            }
        }

        public ChartAxesItems<ChartAxisSettings> Axes
        {
            get
            {
                return _axes_non_null_update;
            }
        }

        /// <summary>
        /// Makes related axes agree on scale: main X-type axes, main Y-type axes, sub X-type axes,
        /// sub Y-type axes, and then main plus sub for X and for Y.
        /// </summary>
        public void UnificateAxisSclaes()
        {
            var x = new[] { ChartAxisType.X, ChartAxisType.LineStartX, ChartAxisType.LineEndX };
            var y = new[] { ChartAxisType.Y, ChartAxisType.LineStartY, ChartAxisType.LineEndY };

            var z = new[] { ChartAxisType.SubX, ChartAxisType.LineStartZ, ChartAxisType.LineEndZ };
            var w = new[] { ChartAxisType.SubY, ChartAxisType.LineSubStartY, ChartAxisType.LineSubEndY };

            var all_list = new[] { x, z, y, w, x.Concat(z), y.Concat(w)};

            // Each group is taken forward and reversed. The present axes of each ordering are
            // paired by ZipOffset with offsets 0 and 1, and the second axis of each pair is
            // unified against the first, so adjustments run in both directions along the group.
            // Absent axes are skipped rather than created.
            var axes = all_list.SelectMany(list => new[] { list, list.Reverse() }).SelectMany(list =>
            {
                var axs = list.Select(t => _axes.Surroundings[t]).Where(a => a != null);

                return axs.ZipOffset(new[] { 0, 1 });
            });

            foreach (var axis in axes)
            {
                axis[1].UnificateAxisSclaesCore(axis[0]);
            }
        }

        /// <summary>
        /// Makes this creator draw with another creator's axes and format, sharing the same
        /// instances, and clears this creator's title.
        /// </summary>
        internal void SetOwner(ChartCreator owner)
        {
            _axes = owner._axes;
            _axes_non_null_input = owner._axes_non_null_input;
            _axes_non_null_surroundings = owner._axes_non_null_surroundings;
            _axes_non_null_update = owner._axes_non_null_update;
            _format = owner._format;
            _title = null;
        }

        /// <summary>
        /// Rebuilds the non-serialized axis views once deserialization has finished.
        /// </summary>
        void IDeserializationCallback.OnDeserialization(object sender)
        {
            Initialize();
        }

        /// <summary>
        /// Supplies a default format and axis store when none exist, rebuilds the axis views, and
        /// points every stored axis back at this creator. Safe to run again after deserialization,
        /// since existing format and axes are kept.
        /// </summary>
        private void Initialize()
        {
            _format = _format ?? new ChartFormat(ChartType.TypeManyData);

            _axes = _axes ?? new ChartAxesList<ChartAxis>(null);

            // Builds a ChartAxis for a type and stores it in _axes; both update views below are
            // given this setter.
            Func<ChartAxisType, ChartAxis> each_item_setter = type => _axes[type] = new ChartAxis(type, this);

            _axes_non_null_surroundings = _axes.CreateUpdateItemSet(each_item_setter, false);
            _axes_non_null_input = _axes.CreateUpdateItemSet(each_item_setter, true);

            // The public Axes view: each axis of the input view wrapped as ChartAxisSettings.
            _axes_non_null_update = _axes_non_null_input.Select(af => new ChartAxisSettings(af));

            foreach (var axis in _axes.SelectValue())
            {
                axis.SetMaker(this);
            }
        }

        public ChartCreator.TextManager TextInformation
        {
            get
            {
                // Created on first access and kept for the life of the creator.
                _text = _text ?? new ChartCreator.TextManager();

                var v = _text;

                return v;
            }
        }

        /// <summary>
        /// Implemented per chart type. With draw false it only reports the items the chart needs;
        /// Draw relies on this to lay out axes and legends before painting data.
        /// </summary>
        internal protected abstract ChartDrawingItems DrawCore(Graphics2D g, AxesConnection data, bool draw);

        /// <summary>
        /// Returns the scale unchanged; derived creators can override it to adjust a scale per
        /// axis.
        /// </summary>
        protected internal virtual float RetouchValueScale(float originalScale, ChartAxisType axis) { return originalScale; }

        #region Draw

        #region public draw

        /// <summary>
        /// Draws a table by turning its rows into indices 0 to RecordCount−1, with each column used
        /// as an index-based selector.
        /// </summary>
        public System.Drawing.SizeF Draw(Graphics2D g, DataTableCore table, Action<DataRecord, FigureStyle> recordStyle = null)
        {
            ArgumentNotNull(table);

            Action<int, FigureStyle> styles = null;

            if (recordStyle != null)
            {
                // A single DataRecord is reused: each call moves it to row i before handing it to
                // recordStyle, so the callback must not keep it.
                var record = table.GetRecord(0);

                styles = (i, style) =>
                {
                    record.RecordIndex = i;
                    recordStyle(record, style);
                };
            }

            var columns = table.Columns.Select(c => (IDataSelectorFrom<int>)c).ToArray();

            return Draw(g, Enumerable.Range(0, table.RecordCount), styles, columns);
        }

        public System.Drawing.SizeF Draw<T>(Graphics2D g, IEnumerable<T> data, Action<T, FigureStyle> styles, params IDataSelectorFrom<T>[] selectors)
        {
            ArgumentNotNull(selectors);

            return Draw(g, data, (IEnumerable<IDataSelectorFrom<T>>)selectors, styles);
        }

        /// <summary>
        /// Null selectors are dropped and each remaining one gets its axis type from
        /// SelectorAxisType. When two selectors map to the same axis, the first wins.
        /// </summary>
        public System.Drawing.SizeF Draw<T>(Graphics2D g, IEnumerable<T> data, IEnumerable<IDataSelectorFrom<T>> selectors, Action<T, FigureStyle> styles = null)
        {
            ArgumentNotNull(selectors);

            var pairs = selectors.Where(s => s != null).ZipKey<ChartAxisType, IDataSelectorFrom<T>>(SelectorAxisType).ToArray();
            var data_connector = MakeAxesConnection(data, pairs, styles);

            return DrawMethod(data_connector)(g);
        }

        /// <summary>
        /// Builds the connection now and returns a closure that can draw it repeatedly on any
        /// Graphics2D.
        /// </summary>
        public Func<Graphics2D, System.Drawing.SizeF> DrawMethod<T>(IEnumerable<T> data, Action<T, FigureStyle> styles, params KeyValuePair<ChartAxisType, IDataSelectorFrom<T>>[] dataList)
        {
            ArgumentNotNull(dataList);

            var data_connector = MakeAxesConnection(data, dataList, styles);
            var method = DrawMethod(data_connector);

            return method;
        }

        #endregion

        #region plot options

        /// <summary>
        /// Works out, for a plot or line chart, which legend and colouring parts to draw and which
        /// options are in effect, registering the needed colour functions along the way. The
        /// dictionaries it returns collect points per series for series lines.
        /// </summary>
        internal ChartDrawingItems CheckPlotOptions<TPoint>(AxesConnection data, bool for3D, out bool no_plot, out bool no_line, out bool value_text, out bool create_sub_plot, out bool create_sub_line, out Dictionary<string, List<TPoint>> transition_list, out Dictionary<string, List<TPoint>> transition_list_sub)
        {
            // Starts from the plot and line colouring bars implied by numeric columns, plus the
            // series legend when a Series text column exists.
            var items = (data.DrawingValueItems & (ChartDrawingItems.ColoringBarForPlot | ChartDrawingItems.ColoringBarForLine | ChartDrawingItems.ColoringBarForPlotSub | ChartDrawingItems.ColoringBarForLineSub))
                | (data.DrawingTextItems & ChartDrawingItems.LegendSeries);

            no_plot = (Format.Options & ChartFormatOptions.NoPlot) != 0;
            no_line = (Format.Options & ChartFormatOptions.NoLine) != 0;
            value_text = (Format.Options & ChartFormatOptions.ValueText) != 0;
            create_sub_plot = false;
            create_sub_line = false;
            transition_list = null;
            transition_list_sub = null;

            var value_types = new HashSet<ChartAxisType>(data.OriginalValueType);

            // With no line start or end X/Y column, lines are turned off. In 3D this happens only
            // when both LineStartZ and LineEndZ columns are present.
            if (!value_types.Contains(ChartAxisType.LineStartX) && !value_types.Contains(ChartAxisType.LineStartY) &&
                !value_types.Contains(ChartAxisType.LineEndX) && !value_types.Contains(ChartAxisType.LineEndY))
            {
                if (!for3D || (data.ContainsValueColumn(ChartAxisType.LineStartZ) && data.ContainsValueColumn(ChartAxisType.LineEndZ)))
                {
                    no_line = true;
                }
            }

            if (data.ContainsTextColumn(ChartAxisType.Series))
            {
                var series_line = (Format.Options & ChartFormatOptions.NoSeriesLine) == 0;

                if (series_line)
                {
                    // Series lines are drawn in 3D, or in 2D when masking Format.Type with
                    // FilledLader leaves Line. SetColoring(Series) goes through SetColoring's
                    // fallback when Series holds no numeric column, and only its LegendSeriesLine
                    // bit is kept.
                    if (for3D || (Format.Type & ChartType.FilledLader) == ChartType.Line)
                    {
                        var series_items = data.SetColoring(ChartAxisType.Series);

                        transition_list = new Dictionary<string, List<TPoint>>();
                        items |= series_items & ChartDrawingItems.LegendSeriesLine;

                        // A second dictionary for the sub Y series is created only in 2D with a
                        // SubY column.
                        if (!for3D && value_types.Contains(ChartAxisType.SubY))
                        {
                            transition_list_sub = new Dictionary<string, List<TPoint>>();
                        }
                    }
                }

                if (!no_plot)
                {
                    // Plot legend parts are shown in 2D, and in 3D only for Plot3D.
                    if (!for3D || Format.Type == ChartType.Plot3D)
                    {
                        items |= ChartDrawingItems.LegendSeriesPlot;
                    }
                }

                if (!no_line)
                {
                    // A line legend for lines in 3D is added only for Edge3D.
                    if (for3D && Format.Type == ChartType.Edge3D)
                    {
                        items |= ChartDrawingItems.LegendSeriesLine;
                    }
                }
            }

            if (!no_plot)
            {
                var plot_items = data.SetColoring(ChartAxisType.PlotColor);

                // A sub plot needs 2D plus SubX and SubY columns. It also turns on the second X
                // and Y axes.
                if (!for3D && data.ContainsValueColumn(ChartAxisType.SubX) && value_types.Contains(ChartAxisType.SubY))
                {
                    plot_items |= data.SetColoring(ChartAxisType.PlotSubColor);
                    create_sub_plot = true;
                    items |= ChartDrawingItems.AxisX2nd;
                    items |= ChartDrawingItems.AxisY2nd;
                }

                items |= plot_items & (ChartDrawingItems.ColoringBarForPlot | ChartDrawingItems.ColoringBarForPlotSub);
            }

            if (!no_line)
            {
                var line_items = data.SetColoring(ChartAxisType.LineColor);

                // A sub line needs 2D and all four of LineStartZ, LineSubStartY, LineEndZ and
                // LineSubEndY; it also turns on the second axes.
                if (!for3D && value_types.Contains(ChartAxisType.LineStartZ) && value_types.Contains(ChartAxisType.LineSubStartY) &&
                    value_types.Contains(ChartAxisType.LineEndZ) && value_types.Contains(ChartAxisType.LineSubEndY))
                {
                    line_items |= data.SetColoring(ChartAxisType.LineSubColor);
                    create_sub_line = true;
                    items |= ChartDrawingItems.AxisX2nd;
                    items |= ChartDrawingItems.AxisY2nd;
                }

                items |= line_items & (ChartDrawingItems.ColoringBarForLine | ChartDrawingItems.ColoringBarForLineSub);
            }

            return items;
        }

        /// <summary>
        /// Fallback for charts without usable data: writes " -NO DATA- " and the title at the
        /// centre of the area when draw is true, and asks for no further items.
        /// </summary>
        protected ChartDrawingItems DrawCoreInvalidData(Graphics2D g, bool draw)
        {
            if (draw)
            {
                var center = Format.Area.Center();

                g.DrawString(" -NO DATA- " + Title, center.X, center.Y, Format.DefaultStyle.Text);
            }

            return ChartDrawingItems.None;
        }

        #endregion

        #region method

        /// <summary>
        /// The closure keeps the connection, so every call redraws the same data with the creator's
        /// current format and axes.
        /// </summary>
        private Func<Graphics2D, System.Drawing.SizeF> DrawMethod(AxesConnection data)
        {
            return g => Draw(g, data);
        }

        /// <summary>
        /// Draws the whole chart and returns the size covered, measured from the origin to the
        /// furthest right and bottom edges reached.
        /// </summary>
        private System.Drawing.SizeF Draw(Graphics2D g, AxesConnection data)
        {
            g = g ?? Graphics2D.Null;

            DrawingInitialize();

            var topMost = (Format.Options & ChartFormatOptions.AxisTopMost) != 0;
            // Without AxisTopMost, this first call only collects items, and the data is painted by
            // the second call below, on top of axes and legends. With AxisTopMost, the data is
            // painted first and the axes end up on top.
            var items = DrawCore(g, data, topMost);

            // Start from the plot area edges. Legends, bars and a bottom title push these outward.
            // For example, a bottom title on an area whose bottom is 400 moves it to 410 plus the
            // title height.
            var bottom = Format.Area.Bottom;
            var right = Format.Area.Right;

            DrawItems(items, g, data, ref bottom, ref right);

            if (!topMost)
            {
                DrawCore(g, data, true);
            }

            var size = new System.Drawing.SizeF(right, bottom);

            return size;
        }

        #endregion

        /// <summary>
        /// Runs before every draw: clears the approximated-line text, aligns related axis scales
        /// and lets each axis refresh its interval labels.
        /// </summary>
        protected void DrawingInitialize()
        {
            TextInformation.__SetApproximatedLineInfo();

            UnificateAxisSclaes();

            foreach (var axis in _axes)
            {
                axis.Value.CheckResetInvervalLabels();
            }
        }

        /// <summary>
        /// Order matters: axes and approximated lines first, then legends and colouring bars, which
        /// move bottom and right, then the title, which is centred on the right edge reached so
        /// far.
        /// </summary>
        protected void DrawItems(ChartDrawingItems items, Graphics2D g, AxesConnection data, ref float bottom, ref float right)
        {
            ArgumentNotNull(g);

            if (data != null)
            {
                DrawAxis(ref items, g, data, ref bottom, ref right);
            }

            DrawLegend(items, g, ref bottom, ref right);

            DrawTitle(g, ref bottom, ref right);

            var txt = TextInformation.ToString();

            if (!string.IsNullOrWhiteSpace(txt))
            {
                // The additional text goes at the upper-left corner of the margin, above
                // everything else.
                var style = Format.AdditionalStyle;
                var margin = Format.AreaMargin;

                style.Text.Area.Alignment = TextAlignment.UpperLeft;

                g.DrawString(txt, margin.Width, margin.Height, style.Text);
            }
        }

        #region .

        private void DrawAxis(ref ChartDrawingItems items, Graphics2D g, AxesConnection data, ref float bottom, ref float right)
        {
            // A Lader chart draws only its own axes and returns; it gets no frame, XY axes or
            // approximated line.
            if ((items & ChartDrawingItems.AxisLader) != 0)
            {
                DrawAxisLader(g, data, ref bottom, ref right);

                return;
            }

            var topMost = (Format.Options & ChartFormatOptions.AxisTopMost) != 0;

            // The approximated line goes under the frame and axes normally, and over them with
            // AxisTopMost.
            if (!topMost)
            {
                DrawApproximatedLine(ref items, g, data);
            }

            DrawFrame(g);

            // XY axes are drawn only when both the X and Y axis bits are requested.
            if ((items & ChartDrawingItems.AxisX) != 0 && (items & ChartDrawingItems.AxisY) != 0)
            {
                DrawAxisXY(g, (items & ChartDrawingItems.AxisX2nd) != 0,
                    (items & ChartDrawingItems.AxisY2nd) != 0,
                    ref bottom, ref right);
            }

            if (topMost)
            {
                DrawApproximatedLine(ref items, g, data);
            }
        }

        /// <summary>
        /// Draws the series legend, then the main, plot and line colouring bars. A colouring axis
        /// already drawn for one bar is not drawn again for the next.
        /// </summary>
        private void DrawLegend(ChartDrawingItems items, Graphics2D g, ref float bottom, ref float right)
        {
            // series legend

            if ((items & __legend_type_mask) != 0)
            {
                DrawSeriesLegend(g, items, ref bottom, ref right);
            }

            var colored = Enumerable.Empty<ChartAxis>();

            // coloring bar

            if ((items & ChartDrawingItems.ColoringBar) != 0)
            {
                var main = _axes.Surroundings.Color;
                // The sub bar is passed only when its own bit is set; otherwise DrawColoringBar
                // gets null and draws the main bar alone.
                var sub = ((items & ChartDrawingItems.ColoringBarSub) != 0) ? _axes.Surroundings.SubColor : null;

                DrawColoringBar(g, ref bottom, ref right, _format.Coloring, main, sub);

                colored = colored.ConcatItem(main);
            }

            if ((items & ChartDrawingItems.ColoringBarForPlot) != 0)
            {
                var main = _axes.Surroundings.PlotColor;
                var sub = ((items & ChartDrawingItems.ColoringBarForPlotSub) != 0) ? _axes.Surroundings.PlotSubColor : null;

                // When the plot colouring fell back to the Color axis, that axis was already drawn
                // by the main bar and is skipped here.
                if (!colored.Contains(main))
                {
                    DrawColoringBar(g, ref bottom, ref right, _format.PlotColoring, main, sub);
                }

                colored = colored.ConcatItem(main);
            }

            if ((items & ChartDrawingItems.ColoringBarForLine) != 0)
            {
                var main = _axes.Surroundings.LineColor;
                var sub = ((items & ChartDrawingItems.ColoringBarForLineSub) != 0) ? _axes.Surroundings.LineSubColor : null;

                if (!colored.Contains(main))
                {
                    DrawColoringBar(g, ref bottom, ref right, _format.LineColoring, main, sub);
                }
            }
        }

        /// <summary>
        /// Draws the title centred on half the right edge reached so far. It goes above the area
        /// top, or below the current bottom when TitleLocateBottom is set, which then moves bottom
        /// down past the title.
        /// </summary>
        private void DrawTitle(Graphics2D g, ref float bottom, ref float right)
        {
            ArgumentNotNull(g);
            ArgumentTrue(!float.IsNaN(bottom));
            ArgumentTrue(!float.IsNaN(right));

            var title = Title;

            if (title != null)
            {
                if ((Format.Options & ChartFormatOptions.NoTitle) == 0)
                {
                    var style = Format.DrawingTitle();

                    if ((Format.Options & ChartFormatOptions.TitleLocateBottom) != 0)
                    {
                        // Leaves a 10-unit gap, fixes the text height so the advance below matches
                        // what is drawn, and anchors the text by its low side.
                        bottom += 10f;
                        style.ResizedTextHeight = style.Height;
                        style.Area.Alignment = style.Area.Alignment.GetValueOrDefault().Vertical(TextAlignment.Low);

                        g.DrawString(title, right / 2, bottom, style);
                        bottom += style.ResizedTextHeight;
                    }
                    else
                    {
                        style.Area.Alignment = style.Area.Alignment.GetValueOrDefault().Vertical(TextAlignment.High);

                        g.DrawString(title, right / 2, Format.Area.Top, style);
                    }
                }
            }
        }

        /// <summary>
        /// Fits and draws trend lines through the X/Y points in scaled coordinates. Nothing is
        /// drawn unless an approximation bit is set and an X point column exists.
        /// </summary>
        private void DrawApproximatedLine(ref ChartDrawingItems items, Graphics2D g, AxesConnection data)
        {
            if ((Format.ApproximatedLineOptions & __aproximated_line_mask) == 0) { return; }

            if (!data.ContainsPlotColumn(ChartAxisType.X)) { return; }

            var n = 0;

            if (data.ContainsTextColumn(ChartAxisType.Series))
            {
                items |= ChartDrawingItems.LegendSeriesLine;
                // Points are grouped by series name, one line per series, each in its series
                // style. Reading Points.X copies the PointF value, so reuse of the record across
                // items does not disturb the groups.
                foreach (var pair in data.GetRecords().Select(rec => rec.Points.X.WithKey(rec.Texts.Series)).GroupBy(q => q.Key, q => q.Value))
                {
                    var style = Format.GetSeriesStyle(pair.Key);

                    DrawApproximatedLineCore(g, pair, style);

                    n += 1;
                }

                // An extra overall line across all series is drawn only with DrawForAllSeries and
                // more than two series, so at least three.
                if ((Format.ApproximatedLineOptions & ChartApproximatedLineOptions.DrawForAllSeries) != 0 && n > 2)
                {
                    var style = Format.AdditionalStyle;

                    DrawApproximatedLineCore(g, data.GetRecords().Select(rec => rec.Points.X), style);
                }
            }
            else
            {
                var style = Format.AdditionalStyle;

                DrawApproximatedLineCore(g, data.GetRecords().Select(rec => rec.Points.X), style);
            }
        }

        #endregion

        #region DrawApproximatedLine

        /// <summary>
        /// A null style or pen draws nothing. A zero rank field gives a straight line; any other
        /// value gives the polynomial fit.
        /// </summary>
        private void DrawApproximatedLineCore(Graphics2D g, IEnumerable<System.Drawing.PointF> records, FigureStyle style)
        {
            if (style == null || style.Pen == null) { return; }

            var rank = (int)(Format.ApproximatedLineOptions & ChartApproximatedLineOptions.LineRankMask);

            if (rank == 0)
            {
                DrawApproximatedLineCoreRank1(g, records, style);
            }
            else
            {
                DrawApproximatedLineCoreRankMulti(g, records, style);
            }
        }

        #region .1

        /// <summary>
        /// Fits a straight line y = a·x + b in scaled coordinates and draws the part inside the
        /// unit square. The fit factors go to TextInformation, and optionally so does a correlation
        /// test line.
        /// </summary>
        private void DrawApproximatedLineCoreRank1(Graphics2D g, IEnumerable<System.Drawing.PointF> records, FigureStyle style)
        {
            var valueAxisY = AxesForDraw.Y();
            var valueAxisX = AxesForDraw.X();

            // Both axes need a positive value span; otherwise nothing is drawn.
            if (valueAxisY.ValueSpan <= 0 || valueAxisX.ValueSpan <= 0) { return; }

            var normal_records = records.Where(p => p.IsValid());

            var statistics = normal_records.CalculateStatisticalValues(point => point.X, point => point.Y, null, "X", "Y");

            var factors = statistics.GetApproximatedLine((LinerApproximation)(Format.ApproximatedLineOptions & __aproximated_line_mask));

            var a = factors.CoefficientParameter;
            var b = factors.InterceptParameter;
            // The inverse x = inv_a·y + inv_b finds where the line meets y = 0 and y = 1. For a =
            // 0, inv_a is infinite in float arithmetic; with b = 0 as well, inv_b becomes NaN and
            // the method returns.
            var inv_a = 1 / a;
            var inv_b = -1 * inv_a * b;

            if (float.IsNaN(a) || float.IsNaN(b) || float.IsNaN(inv_a) || float.IsNaN(inv_b))
            {
                return;
            }

            TextInformation.__SetApproximatedLineInfo(factors);

            // Candidates are the crossings with x = 1, x = 0, y = 0 and y = 1. Those within the
            // square, with a small tolerance, are kept, and duplicates are dropped. For example, a
            // = 0.5 and b = 0.2 give (1, 0.7), (0, 0.2), (−0.4, 0) and (1.6, 1); the first two are
            // kept and joined.
            var pt = new[]
            {
                new System.Drawing.PointF(+1, a + b),
                new System.Drawing.PointF(0, b),
                new System.Drawing.PointF(inv_b, 0),
                new System.Drawing.PointF(inv_a + inv_b, +1),
            }
            .Where(p => -0.0001f <= p.X && p.X <= 1.0001f && -0.0001f <= p.Y && p.Y <= 1.0001f)
            .Distinct().ToArray();

            if (pt.Length >= 2)
            {
                var p1 = ToImagePoint(pt[0]);
                var p2 = ToImagePoint(pt[1]);

                g.DrawLine(p1.X, p1.Y, p2.X, p2.Y, style.Pen);
            }

            if ((Format.ApproximatedLineOptions & ChartApproximatedLineOptions.CorrelationTTest) != 0)
            {
                // The test result from the correlation coefficient and point count is appended to
                // the formatted coefficient, replacing any earlier test line.
                var cosT = Statistics.CorrelationTTest(statistics.CorrelationCoefficient, statistics.DataCount);

                var message = OperationInfoConverter.ToString(statistics.CorrelationCoefficient, NumberFormats.DefaultFloat);

                message += Statistics.TestResultLevel(cosT);

                TextInformation.__SetApproximatedLineInfo(message);
            }
        }

        #endregion

        #region .Multi

        // LineRank2, LineRank3: the least-squares polynomial of that degree (y on x; x on y for MinimizingXError),
        // drawn as a polyline through the unit square.
        private void DrawApproximatedLineCoreRankMulti(Graphics2D g, IEnumerable<System.Drawing.PointF> records, FigureStyle style)
        {
            // The rank field shifted down 8 bits, plus one: a field value of 1 after the shift
            // gives degree 2, and 2 gives degree 3.
            var degree = ((int)(Format.ApproximatedLineOptions & ChartApproximatedLineOptions.LineRankMask) >> 8) + 1;
            // In MinimizingXError mode x and y are swapped before fitting, so x is fitted as a
            // polynomial of y, and swapped back when drawing.
            var swap = (Format.ApproximatedLineOptions & __aproximated_line_mask) == ChartApproximatedLineOptions.MinimizingXError;
            var points = records.Where(p => p.IsValid()).Select(p => swap ? new System.Drawing.PointF(p.Y, p.X) : p).ToArray();

            // A degree-d polynomial needs more than d points; with too few, nothing is drawn.
            if (points.Length <= degree) { return; }

            // normal equations: Σ x^(i+j) c_j = Σ x^i y
            var n = degree + 1;
            // Augmented matrix of the normal equations: n rows, n coefficient columns and a
            // right-hand column. For example, a[0,0] ends up as the number of points.
            var a = new double[n, n + 1];
            foreach (var p in points)
            {
                for (int i = 0; i < n; i++)
                {
                    for (int j = 0; j < n; j++) { a[i, j] += Math.Pow(p.X, i + j); }
                    a[i, n] += Math.Pow(p.X, i) * p.Y;
                }
            }
            // Gauss–Jordan elimination with partial pivoting: the row with the largest entry in
            // column k is swapped up, and column k is cleared in every other row. A pivot below
            // 1e-12 means the system is singular and nothing is drawn.
            for (int k = 0; k < n; k++)
            {
                var pivot = Enumerable.Range(k, n - k).OrderByDescending(r => Math.Abs(a[r, k])).First();
                if (Math.Abs(a[pivot, k]) < 1e-12) { return; }
                for (int j = 0; j <= n; j++) { var t = a[k, j]; a[k, j] = a[pivot, j]; a[pivot, j] = t; }
                for (int r = 0; r < n; r++)
                {
                    if (r == k) { continue; }
                    var f = a[r, k] / a[k, k];
                    for (int j = k; j <= n; j++) { a[r, j] -= f * a[k, j]; }
                }
            }

            const int steps = 64;
            var last = default(System.Drawing.PointF?);
            // The fitted curve is sampled at 65 evenly spaced points from 0 to 1. After
            // elimination the matrix is diagonal, so coefficient i is a[i,n] / a[i,i].
            for (int s = 0; s <= steps; s++)
            {
                var x = (double)s / steps;
                var y = Enumerable.Range(0, n).Sum(i => a[i, n] / a[i, i] * Math.Pow(x, i));
                var q = swap ? new System.Drawing.PointF((float)y, (float)x) : new System.Drawing.PointF((float)x, (float)y);
                var inner = -0.0001 <= y && y <= 1.0001;
                var point = ToImagePoint(q);
                // A segment is drawn only between two consecutive samples that are both within [0,
                // 1] with tolerance; a sample outside breaks the polyline.
                if (inner && last.HasValue) { g.DrawLine(last.Value.X, last.Value.Y, point.X, point.Y, style.Pen); }
                last = inner ? point : default(System.Drawing.PointF?);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Draws the frame rectangle at the area margin offset using the format's frame style; a
        /// null g draws nothing.
        /// </summary>
        private void DrawFrame(Graphics2D g)
        {
            if (g == null) { return; }

            var area = Format.AreaMargin.ToPointF();
            var frame = Format.DrawingFrame();

            g.DrawRectangleArea(area.X, area.Y, frame);
        }

        #region DrawAxisXY

        /// <summary>
        /// Draws the main X and Y axes, then a sub X or sub Y axis only when its label differs from
        /// the main axis label, so an axis sharing the main label is drawn once.
        /// </summary>
        private void DrawAxisXY(Graphics2D g, bool x2nd, bool y2nd, ref float bottom, ref float right)
        {
            ArgumentTrue(!float.IsNaN(bottom));
            ArgumentTrue(!float.IsNaN(right));

            if (!AxisContains(ChartAxisType.X) || !AxisContains(ChartAxisType.Y))
            {
                return;
            }

            var x = AxesForDraw.Get(ChartAxisType.X);
            var y = AxesForDraw.Get(ChartAxisType.Y);

            DrawAxisXYCore(g, true, x, y, ref bottom, ref right);
            DrawAxisXYCore(g, false, x, y, ref bottom, ref right);

            if (AxisContains(ChartAxisType.SubX))
            {
                var sx = AxesForDraw.Get(ChartAxisType.SubX);

                if (x.Label != sx.Label)
                {
                    DrawAxisXYCore(g, true, sx, y, ref bottom, ref right);
                }
            }

            if (AxisContains(ChartAxisType.SubY))
            {
                var sy = AxesForDraw.Get(ChartAxisType.SubY);

                if (y.Label != sy.Label)
                {
                    DrawAxisXYCore(g, false, x, sy, ref bottom, ref right);
                }
            }
        }

        /// <summary>
        /// Places one axis line across the area. X axes span the full width at height yc, and Y
        /// axes span the full height at horizontal position xc, with xc and yc being the cross
        /// fractions of the axes. For example, xc = yc = 0 puts both axes along the bottom-left
        /// corner.
        /// </summary>
        private void DrawAxisXYCore(Graphics2D g, bool xDir, ChartAxis x, ChartAxis y, ref float bottom, ref float right)
        {
            var leftBottom = Format.Area.BottomLeft();
            var up = Format.Area.TopLeft().Minus(leftBottom);
            var right2 = Format.Area.BottomRight().Minus(leftBottom);

            var xc = x.Cross;
            var yc = y.Cross;

            // A sub axis whose cross is at or near zero is moved to the opposite edge (fraction
            // 1), so a sub Y axis sits on the right and a sub X axis on the top.
            if (y.Type.IsSub() && xc <= float.Epsilon)
            {
                xc = 1;
            }

            if (x.Type.IsSub() && yc <= float.Epsilon)
            {
                yc = 1;
            }

            var xsub = right2.Mul(-xc);
            var ysub = up.Mul(-yc);

            var xadd = right2.Mul(1 - xc);
            var yadd = up.Mul(1 - yc);

            // sb is the crossing point, bottom-left plus xc of the width plus yc of the height.
            // The offsets from sb reach back to the left or bottom edge and forward to the right
            // or top edge.
            var sb = leftBottom.Minus(xsub).Minus(ysub);

            if (xDir)
            {
                x.Draw(g, sb.Add(xsub), sb.Add(xadd), ref bottom, ref right, ysub, yadd);
            }
            else
            {
                y.Draw(g, sb.Add(ysub), sb.Add(yadd), ref bottom, ref right, xsub, xadd);
            }
        }

        #endregion

        #region DrawAxisLader

        /// <summary>
        /// Resets bottom and right to the area edges, then draws each value-column axis with its
        /// position and the total count. For example, five value columns are drawn as 0 to 4 of 5.
        /// </summary>
        private void DrawAxisLader(Graphics2D g, AxesConnection data, ref float bottom, ref float right)
        {
            bottom = Format.Area.Bottom;
            right = Format.Area.Right;

            var value_types = data.OriginalValueColumnAxes.Indexed().ToArray();

            foreach (var value_type in value_types)
            {
                value_type.Element.Draw(g, value_type.Index, value_types.Length);
            }
        }

        #endregion

        #region DrawColoringBar

        /// <summary>
        /// Draws the main colouring bar, and the sub bar when given, either stacked below the area
        /// or stacked to the right when VerticalColorBar is set. Each bar is preceded by one legend
        /// margin, and the bars move bottom or right through the ref arguments.
        /// </summary>
        private void DrawColoringBar(Graphics2D g, ref float bottom, ref float right, DataColoring method, ChartAxis main, ChartAxis sub)
        {
            ArgumentTrue(!float.IsNaN(bottom));
            ArgumentTrue(!float.IsNaN(right));

            if ((Format.Options & ChartFormatOptions.NoColorBar) != 0) { return; }

            if (main != null)
            {
                var start = Format.Area.BottomLeft();
                var end = Format.Area.TopRight();

                if ((Format.Options & ChartFormatOptions.VerticalColorBar) != 0)
                {
                    right += Format.LegendMargin.Width;

                    start = start.X(right);
                    end = end.X(right);
                }
                else
                {
                    // For example, with bottom at 400 and a legend margin height of 20, the main
                    // bar starts at 420. The bar then adds its own height, and another 20 is added
                    // before the sub bar.
                    bottom += Format.LegendMargin.Height;

                    start = start.Y(bottom);
                    end = end.Y(bottom);
                }

                main.DrawColoringBar(g, start, end, ref bottom, ref right, 10, method, false);

                if ((Format.Options & ChartFormatOptions.VerticalColorBar) != 0)
                {
                    right += Format.LegendMargin.Width;

                    start = start.X(right);
                    end = end.X(right);
                }
                else
                {
                    bottom += Format.LegendMargin.Height;

                    start = start.Y(bottom);
                    end = end.Y(bottom);
                }

                if (sub != null)
                {
                    sub.DrawColoringBar(g, start, end, ref bottom, ref right, 10, method, true);
                }
            }
        }

        #endregion

        #region DrawSeriesLegend

        /// <summary>
        /// Draws one legend row per series: a filled box, a line and a plot symbol as requested,
        /// followed by tab-separated text columns laid out side by side to the right of all the
        /// symbols.
        /// </summary>
        private void DrawSeriesLegend(Graphics2D g, ChartDrawingItems legendType, ref float bottom, ref float right)
        {
            if ((Format.Options & ChartFormatOptions.NoLegent) != 0) { return; }

            var maxTH = Format.LegendLabel.ResizedTextHeight.Valid(10);
            // Row height is the smaller of an equal share of the area height and twice the text
            // height. For example, height 300, 5 series and text height 12 give min(60, 24) = 24.
            var tBase = Math.Min(Format.Area.Height / Format.SeriesCount, maxTH * 2);
            var tWidth = new List<Tuple<TextStyle, float, string[]>>();

            var corridinate_x = right + Format.LegendMargin.Width;
            var corridinate_y = Format.Area.Top + tBase / 3 + Format.LegendMargin.Height;

            foreach (var sn in Format.SeriesNames)
            {
                var altH = maxTH;
                var widthFix = 0f;
                var style = Format.GetSeriesStyle(sn);

                var x = corridinate_x;
                var y = corridinate_y;

                if ((legendType & ChartDrawingItems.LegendSeriesFill) != 0)
                {
                    style.Area.Size = new System.Drawing.SizeF(Format.LegendLength, maxTH);
                    style.Mode = DrawMode.FillWinding;

                    g.DrawRectangleArea(x, y, style);

                    widthFix = Math.Max(widthFix, Format.LegendLength);
                }

                if ((legendType & ChartDrawingItems.LegendSeriesLine) != 0)
                {
                    g.DrawLine(x, y, x + Format.LegendLength, y, style.Pen);

                    widthFix = Math.Max(widthFix, Format.LegendLength);
                    // With a line drawn, the plot symbol is shifted to the middle of the line.
                    x += Format.LegendLength / 2;
                }

                if ((legendType & ChartDrawingItems.LegendSeriesPlot) != 0)
                {
                    if (!style.Area.Size.IsValid())
                    {
                        style.Area.Size = new System.Drawing.SizeF(Format.LegendLength, maxTH);
                    }

                    g.DrawPlot(x, y, style);

                    widthFix = Math.Max(widthFix, style.Area.Size.Width);
                    altH = Math.Max(altH, style.Area.Size.Height);
                }

                // The label passes through ItemText with the fill and line usage bits, and tabs
                // split it into columns. For example, "A\t10" becomes the columns "A" and "10".
                var texts = ItemText(sn, ChartDrawingItems.LegendSeriesFill | ChartDrawingItems.LegendSeriesLine).Split('\t');
                tWidth.Add(Tuple.Create(style.Text, y, texts));

                // Rows advance by the larger of the row height and the tallest plot symbol; right
                // grows to the widest symbol.
                corridinate_y += Math.Max(tBase, altH);
                right = Math.Max(right, corridinate_x + widthFix);
            }

            bottom = Math.Max(corridinate_y, bottom);

            if (tWidth.Count > 0)
            {
                var maxTexts = tWidth.Select(t => t.Item3.Length).Max();

                // Text columns are placed one after another: each column starts at the right edge
                // reached by the previous one, and rows with fewer parts leave their later cells
                // empty.
                for (var iText = 0; iText < maxTexts; iText++)
                {
                    var x = right;

                    foreach (var tx in tWidth)
                    {
                        if (iText < tx.Item3.Length)
                        {
                            var p = new System.Drawing.PointF(x, tx.Item2);
                            var style = tx.Item1;

                            style.Area.Alignment = TextAlignment.CenterLeft;

                            g.DrawString(tx.Item3[iText], p.X, p.Y, style);

                            var textWidth = g.DrowStringRange(tx.Item3[iText], p.X, p.Y, style).Width;

                            right = Math.Max(right, p.X + textWidth);
                        }
                    }
                }
            }
        }

        #endregion

        #endregion

        #region Bitmap

        /// <summary>
        /// Renders an ARGB bitmap at the area resolution, colouring each pixel through bmpMaker,
        /// and draws it at the origin with the default area style.
        /// </summary>
        protected void DrawBitmap(Graphics2D g, BitmapBuilder32bpp.Filtering bmpMaker)
        {
            ArgumentNotNull(g);
            ArgumentNotNull(bmpMaker);

            var bmp = BitmapBuilder.CreateArgb(Format.AreaResolution.Width, Format.AreaResolution.Height);

            bmp.Filter(bmpMaker);

            g.DrawImage(bmp.Bitmap(), 0, 0, Format.DefaultAreaStyle);
        }

        /// <summary>
        /// Builds a pixel filter from two grids, main and sub, that bitmapRatioSetter fills in. A
        /// cell it leaves NaN in both grids becomes transparent.
        /// </summary>
        protected BitmapBuilder32bpp.Filtering BitmapMaker(Action<float[,], float[,]> bitmapRatioSetter)
        {
            var dim_i = Format.AreaResolution.Width;
            var dim_j = Format.AreaResolution.Height;
            float[,] data = new float[dim_i, dim_j];
            float[,] data_sub = new float[dim_i, dim_j];

            for (var i = 0; i < dim_i; i++)
            {
                for (var j = 0; j < dim_j; j++)
                {
                    // Every cell starts as NaN, so cells that bitmapRatioSetter leaves alone stay
                    // transparent.
                    data_sub[i, j] = data[i, j] = float.NaN;
                }
            }

            bitmapRatioSetter(data, data_sub);

            StateTrue(_format.Coloring != null);

            var coloring = _format.Coloring;

            StateTrue(coloring != null);

            #region bitmap maker

            // The grids and colouring are captured by the closure, which reads them only when the
            // filter runs. Pixels outside the grid also get alpha 0.
            var bxh = new BitmapBuilder32bpp.Filtering((int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb) =>
            {
                if (xx < 0 || dim_i <= xx || yy < 0 || dim_j <= yy || (float.IsNaN(data[xx, yy]) && float.IsNaN(data_sub[xx, yy])))
                {
                    aa = 0;
                }
                else
                {
                    coloring.SetArgb(data[xx, yy], data_sub[xx, yy], null, null, out aa, out rr, out gg, out bb);
                }
            });
            
            #endregion

            return bxh;
        }

        /// <summary>
        /// Sets the axis maximum and minimum from the non-NaN cells of data, leaving any end marked
        /// as fixed unchanged; with both ends fixed nothing is scanned. If every cell is NaN, both
        /// unfixed ends become NaN.
        /// </summary>
        protected static void BitmapSettingAxis(float[,] data, ChartAxis valueAxis)
        {
            ArgumentNotNull(data);
            ArgumentNotNull(valueAxis);

            if ((valueAxis.Options & ChartAxialValueOptions.MaximumFix) != 0 && (valueAxis.Options & ChartAxialValueOptions.MinimumFix) != 0)
            {
                return;
            }

            var min = float.NaN;
            var max = float.NaN;

            for (var i = 0; i < data.GetLength(0); i++)
            {
                for (int j = 0; j < data.GetLength(1); j++)
                {
                    if (float.IsNaN(data[i, j])) { continue; }

                    // The first non-NaN cell seeds both extremes; for example, cells NaN, 4 and 1
                    // give min 1 and max 4.
                    if (float.IsNaN(min))
                    {
                        min = data[i, j];
                        max = data[i, j];
                    }
                    else
                    {
                        min = Math.Min(min, data[i, j]);
                        max = Math.Max(max, data[i, j]);
                    }
                }
            }

            if ((valueAxis.Options & ChartAxialValueOptions.MaximumFix) == 0)
            {
                valueAxis.MaximumValue = max;
            }

            if ((valueAxis.Options & ChartAxialValueOptions.MinimumFix) == 0)
            {
                valueAxis.MinimumValue = min;
            }
        }

        /// <summary>
        /// Converts every non-NaN cell in place to the axis scale; NaN cells stay NaN and keep
        /// their pixels transparent.
        /// </summary>
        protected static void BitmapValueToRatio(float[,] data, ChartAxis valueAxis)
        {
            ArgumentNotNull(data);
            ArgumentNotNull(valueAxis);

            for (var i = 0; i < data.GetLength(0); i++)
            {
                for (var j = 0; j < data.GetLength(1); j++)
                {
                    if (!float.IsNaN(data[i, j]))
                    {
                        data[i, j] = valueAxis.ValueToScale(data[i, j]);
                    }
                }
            }
        }

        #endregion

        #region coordinate value convert

        #region For2D

        /// <summary>
        /// True when either coordinate lies outside [0, 1] by more than 0.00001. For example,
        /// (1.00002, 0.5) is out and (1.000005, 0.5) is in.
        /// </summary>
        private static bool IsOutOfRange(System.Drawing.PointF scaledPoint)
        {
            var result = scaledPoint.X < __zero_minus || __one_plus < scaledPoint.X ||
                scaledPoint.Y < __zero_minus || __one_plus < scaledPoint.Y;

            return result;
        }

        /// <summary>
        /// Slides p along the segment toward d onto each border that p lies beyond while d lies
        /// inside. For example, p = (−0.5, 0) and d = (0.5, 1) give p ≈ (−0.00001, 0.49999).
        /// </summary>
        private static void ToInnerRange(ref System.Drawing.PointF p, System.Drawing.PointF d)
        {
            if (p.X < __zero_minus && __zero_plus < d.X)
            {
                var X = __zero_minus;
                var Y = (d.Y - p.Y) * (X - p.X) / (d.X - p.X) + p.Y;

                p = new System.Drawing.PointF(X, Y);
            }

            if (__one_plus < p.X && d.X < __one_minus)
            {
                var X = __one_plus;
                var Y = (d.Y - p.Y) * (X - p.X) / (d.X - p.X) + p.Y;

                p = new System.Drawing.PointF(X, Y);
            }

            if (p.Y < __zero_minus && __zero_plus < d.Y)
            {
                var Y = __zero_minus;
                var X = (d.X - p.X) * (Y - p.Y) / (d.Y - p.Y) + p.X;

                p = new System.Drawing.PointF(X, Y);
            }

            if (__one_plus < p.Y && d.Y < __one_minus)
            {
                var Y = __one_plus;
                var X = (d.X - p.X) * (Y - p.Y) / (d.Y - p.Y) + p.X;

                p = new System.Drawing.PointF(X, Y);
            }
        }

        /// <summary>
        /// Converts one step of a polyline. result2 is the current point, clipped toward the
        /// previous one. result1 is the previous point clipped toward the current one, given only
        /// when the previous point was out of range, so a line coming back in starts at the border.
        /// Both stay NaN points when nothing is drawable.
        /// </summary>
        protected void ToImagePoint(out System.Drawing.PointF result1, out System.Drawing.PointF result2, System.Drawing.PointF scaledPoint, ref System.Drawing.PointF lastScaledPoint)
        {
            result1 = result2 = __null_point;

            // An invalid point returns before the update, so lastScaledPoint keeps the previous
            // point.
            if (!scaledPoint.IsValid()) { return; }

            var p = scaledPoint;
            var q = lastScaledPoint;

            // 외부 점은 연장된 위치에서 표시

            if (lastScaledPoint.IsValid())
            {
                ToInnerRange(ref p, q);
                ToInnerRange(ref q, p);
            }

            // IsOutOfRange is checked on the unclipped previous point; a previous point already
            // inside needs no separate start point.
            if (q.IsValid() && IsOutOfRange(lastScaledPoint))
            {
                result1 = ToImagePoint(q);
            }

            if (p.IsValid())
            {
                result2 = ToImagePoint(p);
            }

            // update
            lastScaledPoint = scaledPoint;
        }

        /// <summary>
        /// The NaN point used to mean "nothing to draw".
        /// </summary>
        private readonly System.Drawing.PointF __null_point = new System.Drawing.PointF(float.NaN, float.NaN);

        /// <summary>
        /// Maps scaled coordinates to image coordinates with y flipped. For example, left 50, width
        /// 400, bottom 350 and height 300 map (0.5, 0.25) to (250, 275). Invalid or out-of-range
        /// points give the NaN point.
        /// </summary>
        protected System.Drawing.PointF ToImagePoint(System.Drawing.PointF scaledPoint)
        {
            if (!scaledPoint.IsValid() || IsOutOfRange(scaledPoint)) { return __null_point; }

            var p = new System.Drawing.PointF(_format.Area.Left + scaledPoint.X * _format.Area.Width,
                _format.Area.Bottom - scaledPoint.Y * _format.Area.Height);

            return p;
        }

        /// <summary>
        /// Maps scaled coordinates to a pixel of the area-resolution grid, using (size − 1) so 1
        /// lands on the last pixel, with y flipped and truncated. For example, with 101 × 101,
        /// (0.5, 0.5) gives (50, 50) and (1, 1) gives (100, 0). Invalid or outside points give (−1,
        /// −1).
        /// </summary>
        protected System.Drawing.Point ToBitMapPoint(System.Drawing.PointF scaledPoint)
        {
            if (!scaledPoint.IsValid()) { return new System.Drawing.Point(-1, -1); }

            var w = Format.AreaResolution.Width;
            var h = Format.AreaResolution.Height;
            var p = new System.Drawing.Point((int)(scaledPoint.X * (w - 1)), h - 1 - (int)(scaledPoint.Y * (h - 1)));

            if (p.X < 0 || w <= p.X || p.Y < 0 || h <= p.Y)
            {
                return new System.Drawing.Point(-1, -1);
            }

            return p;
        }

        #endregion

        #endregion

        #region DataSet

        #region kernel

        #region AxesConnection

        /// <summary>
        /// Keeps the first non-null selector for each axis type, dropping later duplicates and
        /// nulls, and builds the connection, which fits the axes from data at once.
        /// </summary>
        internal AxesConnectionImpl<T> MakeAxesConnection<T>(IEnumerable<T> data, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<T>>> selectors, Action<T, FigureStyle> styles)
        {
            var columnList = new ChartAxesList<IDataSelectorFrom<T>>(null);

            foreach (var pair in selectors)
            {
                if (pair.Value != null && !columnList.ContainsKey(pair.Key))
                {
                    columnList[pair.Key] = pair.Value;
                }
            }

            var data_connector = new AxesConnectionImpl<T>(this, data, columnList, styles);

            return data_connector;
        }

        #endregion

        #endregion

        #region ImageCreatorFrom<TSource, T>

        /// <summary>この作成オブジェクトの型を TCreator として、レコードからイメージ作成オブジェクトを作ります。</summary>
        public ImageCreator ToImageCreator<T>(IEnumerable<T> records, Action<T, FigureStyle> styles, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<T>>> selectors)
        {
            // The runtime type of this creator becomes TCreator, so the image creator is typed for
            // the derived chart class.
            return ToImageCreatorOfType(new[] { GetType(), typeof(T) }, records, styles, selectors);
        }

        /// <summary>この作成オブジェクトの型を TCreator として、selector で変換したレコードからイメージ作成オブジェクトを作ります。</summary>
        public ImageCreator ToImageCreator<T, TSource>(IEnumerable<T> records, Func<IEnumerable<T>, IEnumerable<TSource>> selector, Action<TSource, FigureStyle> styles, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<TSource>>> selectors)
        {
            // Type arguments are ordered to match ToImageCreatorCore<TCreator, TSource, T>.
            return ToImageCreatorOfType(new[] { GetType(), typeof(TSource), typeof(T) }, records, selector, styles, selectors);
        }

        private ImageCreator ToImageCreatorOfType(Type[] typeArguments, params object[] arguments)
        {
            // Picks the private ToImageCreatorCore overload by its number of generic parameters:
            // two for the plain form and three for the selector form. Exceptions thrown inside
            // arrive wrapped in TargetInvocationException, as with any reflection Invoke.
            var core = typeof(ChartCreator).GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .First(m => m.Name == nameof(ToImageCreatorCore) && m.GetGenericArguments().Length == typeArguments.Length);
            return (ImageCreator)core.MakeGenericMethod(typeArguments).Invoke(this, arguments);
        }

        private ImageCreator ToImageCreatorCore<TCreator, T>(IEnumerable<T> records, Action<T, FigureStyle> styles, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<T>>> selectors)
            where TCreator : ChartCreator
        {
            // TCreator is the runtime type of this object, so the cast succeeds when called
            // through ToImageCreator.
            var me = this as TCreator;

            StateTrue(me != null);

            // how to create connector

            var data_connector = MakeAxesConnection(records, selectors, styles);

            // The records are kept on the image creator so later Data assignments can replace
            // them.
            var creator = new ImageCreatorImpl<TCreator, T>(me, data_connector, records);

            return creator;
        }

        private ImageCreator ToImageCreatorCore<TCreator, TSource, T>(IEnumerable<T> records, Func<IEnumerable<T>, IEnumerable<TSource>> selector, Action<TSource, FigureStyle> styles, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<TSource>>> selectors)
            where TCreator : ChartCreator
        {
            var me = this as TCreator;

            StateTrue(me != null);

            // how to create connector

            var data_connector = MakeAxesConnection(selector(records), selectors, styles);

            // The selector runs once here to build the connection, and again on every later Data
            // assignment.
            var creator = new ImageCreatorImpl<TCreator, TSource, T>(me, data_connector, records, selector);

            return creator;
        }

        #endregion

        #endregion

        #region selector axis type

        /// <summary>
        /// An AxialType entry in the selector's information takes precedence over its name. The
        /// chosen text is converted to a ChartAxisType, with Default when conversion fails.
        /// </summary>
        private static ChartAxisType SelectorAxisType<T>(IDataSelectorFrom<T> s)
        {
            return OperationInfoConverter.To(s.GetInformationValue(DataHeadKeys.AxialType) ?? s.Name, ChartAxisType.Default);
        }

        #endregion
    }
}
