/*
 * Models one chart axis: its value range, tick intervals, option flags and an optional value
 * transform, and it turns data values into 0–1 ratios along the axis. The Connect methods wrap
 * incoming data selectors so each item is mapped through ValueToScale, and they take label, unit,
 * bounds and intervals from the data header's information entries. ResetInvervalLabels then
 * derives intervals and fills the ratio-keyed ValueLabels and ScaleLines tables, or switches the
 * axis to text-label mode. The Draw overloads render those tables on a 2D plane, a radar spoke, a
 * colour bar or a 3D scene. Property setters flag a pending label rebuild, which
 * CheckResetInvervalLabels carries out, so labels must be rebuilt after the bounds change and
 * before drawing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Text;
using DK = PelsaVan.Analysis.DataHeadKeys;
using DrawingItems = PelsaVan.Drawing.ChartDrawingItems;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// チャートの描画に使う軸を表します。
    /// </summary>
    [Serializable]
    public sealed class ChartAxis : PelsaVan.ComponentModel.PelsaVanCore.NonElement, System.Runtime.Serialization.IDeserializationCallback
    {
        //========================================
        //  Fields
        //========================================

        private readonly ChartAxisType _type;
        /// <summary>
        /// Not serialized, so after deserialization it stays null until SetMaker attaches the
        /// owning ChartCreator. FormatForDraw, ValueToScale and every draw method go through it.
        /// </summary>
        [NonSerialized]
        private ChartCreator _owner;

        /// <summary>
        /// Null means no explicit label. The Label getter then falls back to the axis type name,
        /// while Connect and UnificateAxisSclaesCore treat null as free to fill from data or from
        /// another axis.
        /// </summary>
        private string _label;
        /// <summary>
        /// Unit text. When set and NoUnitLabel is off, it is drawn in square brackets after the
        /// axis label, e.g. a unit of mm gives "Length [mm]".
        /// </summary>
        private string _unit;

        /// <summary>
        /// Crossing value, copied from the header's cross entry or from another axis during
        /// unification.
        /// </summary>
        private float _cross;

        /// <summary>
        /// NaN here means the label interval is not decided yet. ResetInvervalLabels fills it
        /// unless LabelIntervalFix is set and the field already holds a number.
        /// </summary>
        private double _interval_label = double.NaN;
        /// <summary>
        /// In numeric mode, ticks at this interval go into ScaleLines as false (scale pen). In text
        /// mode this interval instead selects which indexes get scale lines.
        /// </summary>
        private double _interval_scale = double.NaN;
        /// <summary>
        /// Ticks at this interval are stored as true in ScaleLines and drawn with the main-line
        /// pen. They are written after the IntervalScale ticks, so a tick at the same ratio ends up
        /// true.
        /// </summary>
        private double _interval_main = double.NaN;

        private double _min;
        /// <summary>
        /// The default range is 0 to 1, so without a transform ValueToScale returns (v - 0) / (1 -
        /// 0) = v, apart from reversal and the owner's retouch.
        /// </summary>
        private double _max = 1d;

        /// <summary>
        /// Bit flags that record which values the user fixed (SetField sets and clears them) and
        /// that steer rebuilding and drawing. UnificateAxisSclaesCore ORs another axis's flags into
        /// this one.
        /// </summary>
        private ChartAxialValueOptions _options;

        /// <summary>
        /// Transform applied to values before scaling. The CalculationOptions setter compiles it
        /// into _calc_func.
        /// </summary>
        private FundamentalUnaryFunctions _calc;
        /// <summary>
        /// Compiled delegate for _calc. It is not serialized, so OnDeserialization reassigns
        /// CalculationOptions to rebuild it.
        /// </summary>
        [NonSerialized]
        private Func<double, double> _calc_func;

        /// <summary>
        /// Starts true so the first CheckResetInvervalLabels call builds labels. Every SetField
        /// call sets it again, and both ResetInvervalLabels overloads clear it.
        /// </summary>
        private bool _need_reset_labels = true;

        /// <summary>
        /// Keys are axis ratios from ValueToScale, not raw values. SortedList keeps them ascending,
        /// which the SkipWhile/TakeWhile range filters in the draw methods depend on.
        /// </summary>
        private SortedList<float, string> _value_labels = new SortedList<float, string>();
        /// <summary>
        /// Maps a ratio to a line kind: true draws with the main-line pen, false with the
        /// scale-line pen.
        /// </summary>
        private SortedList<float, bool> _scale_lines = new SortedList<float, bool>();

        /// <summary>
        /// A non-null list switches the axis into text-label mode. Entry i holds a label string and
        /// a flag saying whether to draw it, and the axis range is then read as item indexes
        /// 0..Count.
        /// </summary>
        private DictionaryList<string, bool> _labels_useage;

        //========================================
        //  Constructors
        //========================================

        internal ChartAxis( ChartAxisType type, ChartCreator owner )
        {
            // Only the bits of the given type that fall inside the SubTime mask are kept as the
            // axis type.
            this._type = type & ChartAxisType.SubTime;
            this._owner = owner;
        }

        //========================================
        //  Converter
        //========================================

        public sealed override string ToString()
        {
            // Combines type, label (which falls back to the type name), transform and option flags
            // into one diagnostic string.
            var str = this._type + ":" + Label + "[" + CalculationOptions + "|" + Options + "]";
            return str;
        }

        //========================================
        //  Properties
        //========================================

        public ChartAxisType Type { get { return this._type; } }

        /// <summary>
        /// Reattaches the owning ChartCreator. This is needed after deserialization because _owner
        /// is not serialized.
        /// </summary>
        internal void SetMaker( ChartCreator owner ) { this._owner = owner; }
        /// <summary>
        /// この軸を保持している作図情報を取得します。
        /// </summary>
        public ChartCreator Maker { get { return this._owner; } }

        /// <summary>
        /// Returns the format the drawing code uses for this axis type, taken from the owner's
        /// AxesForDraw. The automatic number-format choice in ResetInvervalLabels stores its edited
        /// copy back into this object.
        /// </summary>
        private ChartAxialFormat FormatForDraw()
        {
            return Maker.Format.AxesForDraw.Get( this.Type );
        }

        /// <summary>
        /// Looks only in the user-set Axes collection and falls back to NumberFormats.DefaultFloat
        /// when this axis type has no entry.
        /// </summary>
        private NumberFormat GetNumberFormat()
        {
            ChartAxialFormat format;
            if ( Maker.Format.Axes.TryGetValue( this.Type, out format ) )
                return format.NumberFormat;
            else
                return NumberFormats.DefaultFloat;
        }

        /// <summary>
        /// この軸のラベルを取得します。または設定します。
        /// </summary>
        public string Label
        {
            // The getter never passes on a null backing field; it substitutes the axis type name.
            // Code that must know whether a label was really set reads _label or _Label instead.
            get { return this._label ?? this._type.ToString(); }
            set { this._label = value; }
        }

        /// <summary>
        /// Raw label without the type-name fallback, so callers can tell an unset label from one
        /// that equals the type name.
        /// </summary>
        internal string _Label { get { return this._label; } }

        /// <summary>
        /// この軸の単位を取得します。
        /// </summary>
        public string Unit { get { return this._unit; } set { this._unit = value; } }

        /// <summary>
        /// 軸の交点値を取得します。または設定します。
        /// </summary>
        public float Cross { get { return this._cross; } set { this._cross = value; } }

        /// <summary>
        /// 目盛ラベルの間隔を取得します。
        /// </summary>
        public double IntervalLabel { get { return this._interval_label; } set { this.SetField( ChartAxialValueOptions.LabelIntervalFix, ref this._interval_label, value, double.NaN ); } }
        /// <summary>
        /// 目盛りの間隔を取得します。
        /// </summary>
        public double IntervalScale { get { return this._interval_scale; } set { this.SetField( ChartAxialValueOptions.ScaleIntervalFix, ref this._interval_scale, value, double.NaN ); } }
        /// <summary>
        /// 副目盛りの間隔を取得します。
        /// </summary>
        public double IntervalMain { get { return this._interval_main; } set { this.SetField( ChartAxialValueOptions.MainIntervalFix, ref this._interval_main, value, double.NaN ); } }
        /// <summary>
        /// 軸の絶対値を取得します。
        /// </summary>
        public double ValueSpan { get { return Math.Abs( this.MaximumValue - this.MinimumValue ); } }
        /// <summary>
        /// 軸の最大値を取得します。
        /// </summary>
        public double MaximumValue { get { return this._max; } set { this.SetField( ChartAxialValueOptions.MaximumFix, ref this._max, value, this.MinimumValue ); } }
        /// <summary>
        /// 軸の最小値を取得します。
        /// </summary>
        public double MinimumValue { get { return this._min; } set { this.SetField( ChartAxialValueOptions.MinimumFix, ref this._min, value, this.MaximumValue ); } }

        /// <summary>
        /// Applies a new data range but keeps any bound marked MaximumFix or MinimumFix. The input
        /// is ignored when either bound fails TypeInference.IsNormal or max is not above min, e.g.
        /// min 5 and max 5.
        /// </summary>
        internal void SetMinMax( double min, double max )
        {
            if ( !TypeInference.IsNormal( max ) || !TypeInference.IsNormal( min ) || max <= min )
                return;

            var abs_value = max - min;

            // A fixed maximum wins over the requested one: a fixed max of 100 with a request of
            // 0..50 gives 0..100.
            if ( (Options & ChartAxialValueOptions.MaximumFix) != 0 )
                max = this.MaximumValue;
            else
            {
                if ( max <= min ) max = min + abs_value;
            }
            if ( (Options & ChartAxialValueOptions.MinimumFix) != 0 )
                min = this.MinimumValue;
            else
            {
                if ( min >= max ) min = max - abs_value;
            }

            // The fields are written directly rather than through the properties, so the fix flags
            // stay unchanged and no label rebuild is requested.
            this._min = min;
            this._max = max;
        }

        /// <summary>
        /// Shared setter for intervals and bounds. A number is stored and sets the matching fix
        /// flag; NaN clears the flag and stores the fallback instead. For MaximumValue the fallback
        /// is the current minimum, so assigning NaN on a 0..10 axis yields 0..0 with MaximumFix
        /// cleared.
        /// </summary>
        private void SetField( ChartAxialValueOptions option, ref double field, double value, double @default )
        {
            if ( double.IsNaN( value ) )
            {
                this._options &= ~option;
                field = @default;
            }
            else
            {
                this._options |= option;
                field = value;
            }
            // Any assignment, even of the same value, requests a label rebuild on the next
            // CheckResetInvervalLabels.
            this._need_reset_labels = true;
        }

        /// <summary>
        /// この軸の値と目盛りとのペアを取得します。目盛り文字列が Null の場合は値に対する目盛りのみを定義します。
        /// </summary>
        public IDictionary<float, string> ValueLabels { get { return this._value_labels; } }
        /// <summary>
        /// この軸の目盛り線の情報を取得します。目盛り線の値は量の間隔で指定し、同時に主線かどうかを指定します。
        /// </summary>
        public IDictionary<float, bool> ScaleLines { get { return this._scale_lines; } }
        /// <summary>
        /// この軸の値に適用するオプションを設定します。
        /// </summary>
        public ChartAxialValueOptions Options { get { return this._options; } set { this._options = value; } }

        /// <summary>
        /// データに適用する変換を取得します。または設定します。変換は先に適用されます。
        /// </summary>
        public FundamentalUnaryFunctions CalculationOptions
        {
            get { return this._calc; }
            set
            {
                this._calc = value;
                // The delegate is rebuilt on every assignment. Whenever it is non-null,
                // ValueToScale works on transformed values instead of raw ones.
                this._calc_func = this._calc.ToDelegate<double>();
            }
        }

        /// <summary>
        /// Runs after the object graph is deserialized. It reassigns the transform to itself only
        /// to rebuild the non-serialized _calc_func.
        /// </summary>
        void System.Runtime.Serialization.IDeserializationCallback.OnDeserialization( object sender ) { this.CalculationOptions = this._calc; }

        //========================================
        //  Methods
        //========================================

        #region Fields

        // 量を比へ変換します。
        private float LegentPointToRatio( float point )
        {
            // With DisperseValues set, the ratio snaps to whole steps of the value span: a span of
            // 10 and a ratio of 0.37 give Math.Round(3.7) / 10 = 0.4, so a colour bar shows
            // discrete bands. Otherwise the ratio passes through unchanged.
            if ( (Options & ChartAxialValueOptions.DisperseValues) != 0 )
            {
                var y = (float)(Math.Round( point * ValueSpan ) / ValueSpan);
                return y;
            }
            else
            {
                return point;
            }
        }

        /// <summary>
        /// 値を比率値へ変換します。
        /// </summary>
        public float ValueToScale( double value )
        {
            // On a 0..10 axis the value 2.5 becomes (2.5 - 0) / (10 - 0) = 0.25. With a transform
            // delegate, the value and both bounds are transformed first and the same ratio is
            // taken of the results. Values outside the bounds give ratios below 0 or above 1,
            // which the draw methods later drop.
            if ( this._calc_func != null )
                value = (_calc_func( value ) - _calc_func( MinimumValue )) / (_calc_func( MaximumValue ) - _calc_func( MinimumValue ));
            else
                value = (value - MinimumValue) / (MaximumValue - MinimumValue);

            // Reversal flips the ratio, so 0.25 becomes 0.75.
            if ( (this._options & ChartAxialValueOptions.ReverseValue) != 0 )
                value = 1d - value;

            var value2 = (float)value;
            // The owner gets the final say on the ratio for this axis type. This also means _owner
            // must be set before any value is scaled.
            value2 = this._owner.RetouchValueScale( value2, Type );

            return value2;
        }

        // selector の値を X/Y 座標に変換します。
        static IDataSelector<T, PointF> ConvertToPlot<T>( IDataSelector selector )
        {
            // Normalises each supported selector shape into PointF values. PointF passes through;
            // sizes and integer pairs go through Point; Indexed and KeyValuePair values use the
            // index or key as X and the value as Y, with doubles cast down to float. ConnectPlot
            // treats a null Result as failure.
            Checker.ArgumentNotNull( selector, 1 );

            return
                TypeInference.TypeSwitch( TypeInference.Cache( selector ) )
                .Case<IDataSelector<T, PointF>, IDataSelector<T, PointF>>( points => points )
                .Case<IDataSelector<T, SizeF>>( cache => cache.SelectSelector( DrawingExtensions.Point ) )
                .Case<IDataSelector<T, Size>, DataSelector<T, Point>>( cache => cache.SelectSelector( DrawingExtensions.Point ), cache => cache.SelectSelector( DrawingExtensions.F ) )
                .Case<IDataSelector<T, Indexes2>, DataSelector<T, Point>>( cache => cache.SelectSelector( indexed => indexed.ToPoint() ), cache => cache.SelectSelector( DrawingExtensions.F ) )
                .Case<IDataSelector<T, Indexed<int>>, DataSelector<T, KeyValuePair<int, int>>>( cache => cache.SelectSelector( indexed => indexed.ToKeyValue() ), cache => cache.SelectSelector( pair => new PointF( pair.Key, pair.Value ) ) )
                .Case<IDataSelector<T, Indexed<float>>, DataSelector<T, KeyValuePair<int, float>>>( cache => cache.SelectSelector( indexed => indexed.ToKeyValue() ), cache => cache.SelectSelector( pair => new PointF( pair.Key, pair.Value ) ) )
                .Case<IDataSelector<T, Indexed<double>>, DataSelector<T, KeyValuePair<int, double>>>( cache => cache.SelectSelector( indexed => indexed.ToKeyValue() ), cache => cache.SelectSelector( pair => new PointF( pair.Key, (float)pair.Value ) ) )
                .Case<IDataSelector<T, KeyValuePair<float, int>>>( cache => cache.SelectSelector( pair => new PointF( pair.Key, pair.Value ) ) )
                .Case<IDataSelector<T, KeyValuePair<float, float>>>( cache => cache.SelectSelector( pair => new PointF( pair.Key, pair.Value ) ) )
                .Case<IDataSelector<T, KeyValuePair<float, double>>>( cache => cache.SelectSelector( pair => new PointF( pair.Key, (float)pair.Value ) ) )
                .Case<IDataSelector<T, KeyValuePair<double, int>>>( cache => cache.SelectSelector( pair => new PointF( (float)pair.Key, pair.Value ) ) )
                .Case<IDataSelector<T, KeyValuePair<double, float>>>( cache => cache.SelectSelector( pair => new PointF( (float)pair.Key, pair.Value ) ) )
                .Case<IDataSelector<T, KeyValuePair<double, double>>>( cache => cache.SelectSelector( pair => new PointF( (float)pair.Key, (float)pair.Value ) ) )
                .Result;
        }
        // selector の値を double 値へ変換します。
        static IDataSelector<T, double> ConvertToDouble<T>( IDataSelector selector, out Func<double, string> toString )
        {
            // Produces a double-valued selector and, where available, a matching value-to-text
            // function. For int-keyed data columns it prefers the column's own converters.
            // Otherwise it accepts a selector already typed as double, or wraps int, long, float,
            // decimal or bool values, and returns null when none of these fit.
            Checker.ArgumentNotNull( selector, 1 );

            // toString stays null unless a column converter supplies one. ConnectDouble passes it
            // on unchanged.
            toString = null;
            // Column-based conversion is tried only when items are addressed by int, since
            // converted values are read by row index.
            if ( typeof( T ) == typeof( int ) )
            {
                IDataSelector<int, double> selector_int = null;

                var data_selector = selector as DataColumnCore;
                if ( data_selector != null )
                {
                    Func<int, double> convert_int = null;

                    var double_selector = data_selector as DataColumnCore<double>;
                    if ( double_selector != null )
                    {
                        toString = double_selector.Converter.Convert;
                        selector_int = double_selector;
                    }

                    // When the column has a double converter, it overrides the direct double
                    // column. Its string converter replaces toString, and its converted values are
                    // read by row index through a new selector that keeps the column's name and
                    // extra information.
                    var converted = data_selector.GetConverter<double>();
                    if ( converted != null )
                    {
                        toString = converted.StringConverter.Convert;

                        convert_int = convert_int ?? (_ => converted.ConvertedValues[_]);

                        selector_int = convert_int.ToDataSelector( selector.Name, selector.GetAdditionalInformation() );
                    }
                }

                // The cast goes through object because IDataSelector<int, double> cannot be
                // converted to IDataSelector<T, double> directly, even though T is int on this
                // path.
                if ( selector_int != null )
                    return (IDataSelector<T, double>)(object)selector_int;
            }

            var seletor_t = selector as IDataSelector<T, double>;

            if ( selector is IDataSelector<T, double> )
                return seletor_t;

            // The source types are tried in this order and the first match wins. Each attempt
            // returns null when the selector does not carry that value type; a bool becomes 1.0 or
            // 0.0.
            seletor_t =
                ConvertToDouble<T, int>( selector, value => value )
                ?? ConvertToDouble<T, long>( selector, value => value )
                ?? ConvertToDouble<T, float>( selector, value => value )
                ?? ConvertToDouble<T, decimal>( selector, value => (double)value )
                ?? ConvertToDouble<T, bool>( selector, value => value ? 1.0 : 0.0 );

            return seletor_t;
        }
        // selector の値を double 値へ変換します。
        static IDataSelector<T, double> ConvertToDouble<T, TSource>( IDataSelector dataSelector, Func<TSource, double> selector )
        {
            // Projects each value of an IDataSelector<T, TSource> through the given function, or
            // returns null when the selector has another shape.
            Checker.ArgumentNotNull( selector, 1 );
            Checker.ArgumentNotNull( dataSelector, 1 );

            var items = dataSelector as IDataSelector<T, TSource>;
            if ( items != null )
            {
                var pair = items.SelectSelector( selector );
                return pair;
            }
            else
                return null;
        }

        // interval で指定された値の間隔で値をあつめます。
        IEnumerable<double> IntervalValues( double interval )
        {
            // Lazily yields tick values across the current range. It yields nothing when a bound
            // or the interval is NaN, a bound is infinite, the range is inverted or the interval
            // is negative.
            if ( !MinimumValue.IsNaN() && !MaximumValue.IsNaN() && !interval.IsNaN() && !MinimumValue.IsInfinity() && !MaximumValue.IsInfinity() && MaximumValue >= MinimumValue && interval >= 0d )
            {
                if ( (this.CalculationOptions & FundamentalUnaryFunctions.LogConvert) != 0 )
                {
                    // This assignment goes through the property, which also sets MinimumFix and
                    // requests a rebuild, so the minimum stays at 1 on later automatic rebuilds.
                    if ( MinimumValue <= 0 )
                        MinimumValue = 1;

                    if ( MaximumValue > double.Epsilon )
                    {
                        // The interval acts as a multiplication base. With min 3, max 1000 and
                        // interval 10, the start is 10^Round(log10 3) = 10^0 = 1, giving 1, 10,
                        // 100 and 1000; the 1.00001 factor keeps 1000 despite rounding error.
                        var start = Math.Pow( interval, Math.Round( Math.Log( MinimumValue, interval ) ) );
                        for ( var value = start; value <= MaximumValue * 1.00001; value *= interval )
                        {
                            if ( OperationInfoDouble.Info.MayEquals( 0d, value ) )
                                value = 0;
                            yield return value;
                        }
                    }
                }
                else
                {
                    // A tolerance of one ten-thousandth of the span keeps the last tick despite
                    // float drift, e.g. when 0.1 steps accumulate to 1.0.
                    var epsilon = this.ValueSpan / 10000d;

                    // The start is the interval multiple nearest the minimum, which can lie below
                    // it. Min 2, max 17 and interval 5 give round(0.4) * 5 = 0, so the ticks are
                    // 0, 5, 10 and 15, and the draw methods later drop the ratio below 0.
                    var start = Math.Round( MinimumValue / interval ) * interval;
                    for ( var value = start; value <= MaximumValue + epsilon; value += interval )
                    {
                        yield return value;
                    }
                }
            }
        }

        #endregion

        #region Plot using

        /// <summary>
        /// Turns the selector into a per-item PointF selector in axis ratios, with this axis as X
        /// and axisY as Y, after both axes have taken the header's settings. It returns null
        /// without touching either axis when the data cannot be read as points.
        /// </summary>
        internal IDataSelector<T, PointF> ConnectPlot<T>( ChartAxis axisY, IDataSelector selector, ChartCreator.ConnectingSet<T> connectingSet )
        {
            var plot_selector = ConvertToPlot<T>( selector );
            if ( plot_selector == null )
                return null;

            // 軸との関係を考慮してこれらを接続
            Connect( axisY, selector );

            // The wrapper reads the item twice, once for X and once for Y, and scales at read
            // time. Later changes to bounds or options therefore also affect points that are
            // already connected.
            var ps = new Func<T, PointF>( item => new PointF( ValueToScale( plot_selector.GetValue( item ).X ), axisY.ValueToScale( plot_selector.GetValue( item ).Y ) ) ).ToDataSelector( selector.Name, selector.GetAdditionalInformation() );
            // Registers the wrapped selector with both axes in the connecting set.
            connectingSet.AddConnect( ps, this, axisY );

            return ps;
        }

        #endregion

        #region ColorBar using

        /// <summary>
        /// Colour-bar path: converts the data to doubles, lets the header's settings update this
        /// axis, and registers the selector together with its text converter. The returned values
        /// stay raw, with no ratio conversion here.
        /// </summary>
        internal IDataSelector<T, double> ConnectDouble<T>( IDataSelector selector, ChartCreator.ConnectingSet<T> connectingSet )
        {
            Func<double, string> stringForToString;
            var points = ConvertToDouble<T>( selector, out stringForToString );
            if ( points == null )
                return null;

            Connect( selector );
            connectingSet.AddConnect( points, this, stringForToString );

            return points;
        }

        #endregion

        #region Labal using

        /// <summary>
        /// Label path: header settings are applied first. Non-string data are then formatted per
        /// item with the drawing format's NumberFormat, looked up at each read so later format
        /// changes apply.
        /// </summary>
        internal IDataSelector<T, string> ConnectString<T>( IDataSelector selector, ChartCreator.ConnectingSet<T> connectingSet )
        {
            Connect( selector );
            var points = selector as IDataSelector<T, string>;
            if ( points == null )
                points = new Func<T, string>( item => OperationInfoConverter.ToString( selector.GetValue( item ), FormatForDraw().NumberFormat ) ).ToDataSelector( selector.Name, selector.GetAdditionalInformation() );

            connectingSet.AddConnect( points, this );

            return points;
        }

        #endregion

        // data の綱引きを行い、この軸に反映します。
        private void Connect( IDataHead header )
        {
            // Header values only fill what the axis lacks. The label comes from the header's Label
            // entry, passed through ToSeparatedWords, only while _label is null, and the unit only
            // while Unit is null.
            Checker.ArgumentNotNull( header, 1 );

            // 名前
            this.Label = this._label
                         ?? TypeInference.Cache( header.GetInformationValue( DK.Label ) )
                             .IfNotNull( label => label.ToSeparatedWords() );
            this.Unit = this.Unit ?? header.GetInformationValue( DK.Unit );

            // 値の上下限
            if ( (this.Options & ChartAxialValueOptions.MaximumFix) == 0 )
                this.MaximumValue = OperationInfoConverter.To( header.GetInformationValue( DK.AxialMaximumValue ) ?? "", double.NaN );
            // Bounds that are not fixed are overwritten from the header. A missing entry becomes
            // NaN, and the setter's NaN path then stores the other bound and clears the fix flag.
            if ( (this.Options & ChartAxialValueOptions.MinimumFix) == 0 )
                this.MinimumValue = OperationInfoConverter.To( header.GetInformationValue( DK.AxialMinimumValue ) ?? "", double.NaN );
            // 目盛りの値
            this.IntervalLabel = OperationInfoConverter.To( header.GetInformationValue( DK.AxialIntervalLabel ) ?? "", this.IntervalLabel );
            // Each interval entry falls back to the current value, so a missing entry keeps it. A
            // parsed number also sets the matching fix flag through SetField.
            this.IntervalScale = OperationInfoConverter.To( header.GetInformationValue( DK.AxialIntervalScale ) ?? "", this.IntervalScale );
            this.IntervalMain = OperationInfoConverter.To( header.GetInformationValue( DK.AxialIntervalMain ) ?? "", this.IntervalMain );
            // 軸の位置と軸線のオプション
            this.Cross = OperationInfoConverter.To( header.GetInformationValue( DK.AxialCross ) ?? "", this.Cross );
            // Options parsed from the header replace the whole flag set, including the fix flags
            // the setters just raised, with the current flags as the parse fallback.
            this.Options = OperationInfoConverter.To( header.GetInformationValue( DK.AxialOptions ) ?? "", this.Options );
        }

        // data の綱引きを行い、この XY 軸に反映します。
        private void Connect( ChartAxis axisY, IDataHead header )
        {
            // XY variant: each header entry is parsed as a PointF whose X part goes to this axis
            // and whose Y part goes to axisY. A NaN part, the fallback when an entry is missing,
            // leaves that axis untouched.
            Checker.ArgumentNotNull( axisY, 1 );
            Checker.ArgumentNotNull( header, 1 );

            var information_label = default( string );
            var information_unit = default( string );
            var information_maximum = default( PointF );
            var information_minimum = default( PointF );
            var interval_label = default( PointF );
            var interval_scale = default( PointF );
            var interval_main = default( PointF );
            var position = default( PointF );
            var options = default( string );

            // NaN pair used as the parse fallback, so missing or unparsable entries can be told
            // apart from real zeros.
            var NAN = new PointF( float.NaN, float.NaN );

            information_label = TypeInference.Cache( header.GetInformationValue( DK.Label ) ).IfNotNull( label => label.ToSeparatedWords() );
            information_unit = header.GetInformationValue( DK.Unit );

            information_maximum = OperationInfoConverter.To( header.GetInformationValue( DK.AxialMaximumValue ) ?? "", NAN );
            information_minimum = OperationInfoConverter.To( header.GetInformationValue( DK.AxialMinimumValue ) ?? "", NAN );
            interval_label = OperationInfoConverter.To( header.GetInformationValue( DK.AxialIntervalLabel ) ?? "", NAN );
            interval_scale = OperationInfoConverter.To( header.GetInformationValue( DK.AxialIntervalScale ) ?? "", NAN );
            interval_main = OperationInfoConverter.To( header.GetInformationValue( DK.AxialIntervalMain ) ?? "", NAN );
            position = OperationInfoConverter.To( header.GetInformationValue( DK.AxialCross ) ?? "", NAN );
            options = header.GetInformationValue( DK.AxialOptions ) ?? "";

            if ( information_label != null )
            {
                // A shared header label becomes "<label> X" and "<label> Y", but only for axes
                // without their own label.
                this.Label = this._label ?? information_label + " X";
                axisY.Label = axisY._label ?? information_label + " Y";
            }
            this.Unit = this.Unit ?? information_unit;
            axisY.Unit = axisY.Unit ?? information_unit;
            // A bound is copied only when the axis has not fixed it and the parsed part is a
            // number. The copy goes through the setter, so the copied bound becomes fixed.
            if ( (this.Options & ChartAxialValueOptions.MaximumFix) == 0 && !float.IsNaN( information_maximum.X ) )
                this.MaximumValue = information_maximum.X;
            if ( (axisY.Options & ChartAxialValueOptions.MaximumFix) == 0 && !float.IsNaN( information_maximum.Y ) )
                axisY.MaximumValue = information_maximum.Y;
            if ( (this.Options & ChartAxialValueOptions.MinimumFix) == 0 && !float.IsNaN( information_minimum.X ) )
                this.MinimumValue = information_minimum.X;
            if ( (axisY.Options & ChartAxialValueOptions.MinimumFix) == 0 && !float.IsNaN( information_minimum.Y ) )
                axisY.MinimumValue = information_minimum.Y;
            // Intervals and the cross value ignore fix flags and are overwritten whenever the
            // header gives a number.
            if ( !float.IsNaN( interval_label.X ) )
                this.IntervalLabel = interval_label.X;
            if ( !float.IsNaN( interval_label.Y ) )
                axisY.IntervalLabel = interval_label.Y;
            if ( !float.IsNaN( interval_scale.X ) )
                this.IntervalScale = interval_scale.X;
            if ( !float.IsNaN( interval_scale.Y ) )
                axisY.IntervalScale = interval_scale.Y;
            if ( !float.IsNaN( interval_main.X ) )
                this.IntervalMain = interval_main.X;
            if ( !float.IsNaN( interval_main.Y ) )
                axisY.IntervalMain = interval_main.Y;
            if ( !float.IsNaN( position.X ) )
                this.Cross = position.X;
            if ( !float.IsNaN( position.Y ) )
                axisY.Cross = position.Y;
            // Both axes parse the same options text, each falling back to its own current flags.
            this.Options = OperationInfoConverter.To( options, this.Options );
            axisY.Options = OperationInfoConverter.To( options, axisY.Options );
        }

        #region Text

        // 文字列ラベルのインデックスを取得します。
        IEnumerable<int> TextLabelsIndexes
        {
            // Returns null outside text mode; every loop over it runs only after checking
            // _labels_useage. In text mode it yields the indexes inside the current bounds,
            // truncated to int: 5 labels with bounds 1.7..3.2 give min 1 and max 3, so indexes 1
            // and 2.
            get
            {
                if ( this._labels_useage == null )
                    return null;
                else
                {
                    var min = 0; var max = this._labels_useage.Count;

                    // A bound is used only when it lies within 0..Count; otherwise that end of the
                    // full range 0..Count is kept.
                    if ( !double.IsNaN( this.MinimumValue ) && this.MinimumValue > 0 )
                        min = (int)this.MinimumValue;
                    if ( !double.IsNaN( this.MaximumValue ) && this.MaximumValue <= this._labels_useage.Count )
                        max = (int)this.MaximumValue;

                    // An inverted range yields no indexes, instead of passing a negative count to
                    // Enumerable.Range.
                    if ( max < min )
                        return Enumerable.Empty<int>();
                    else
                        return Enumerable.Range( min, max - min );
                }
            }
        }

        /// <summary>
        /// Creates the text-label list on first use. Creating it switches the axis into text-label
        /// mode for TextLabelsMode and the draw methods.
        /// </summary>
        public DictionaryList<string, bool> GetLabelsUseage()
        {
            if ( this._labels_useage == null )
                TypeInference.SetNew( out this._labels_useage );
            return this._labels_useage;
        }

        public bool TextLabelsMode { get { return this._labels_useage != null; } }

        /// <summary>
        /// Sets up text labels: replaces the label list with textValues and sets the range to
        /// 0..count, so each label owns one unit slot. It does nothing under ManualScale. With fix,
        /// the range and scale are frozen, ManualScale included, so later automatic rebuilds leave
        /// the axis alone.
        /// </summary>
        public void ResetInvervalLabels( KeyValuePair<string, bool>[] textValues, bool fix = false )
        {
            Checker.ArgumentNotNull( textValues, 1 );
            Checker.ArgumentTrue( textValues.Length > 0, 1 );

            if ( !ResetInvervalLabelsCore() )
                return;

            var key_set = GetLabelsUseage();
            key_set.Clear();
            key_set.AddRange( textValues );

            var options = Options;
            // The fix flags are cleared for the moment so SetMinMax cannot keep old bounds, then
            // the saved flags are restored; 3 labels give bounds 0..3.
            Options &= ~(ChartAxialValueOptions.MaximumFix | ChartAxialValueOptions.MinimumFix);

            this.SetMinMax( 0, textValues.Length );
            if ( fix )
            {
                Options = options | ChartAxialValueOptions.MaximumFix | ChartAxialValueOptions.MinimumFix | ChartAxialValueOptions.ScaleFix | ChartAxialValueOptions.SpanFix | ChartAxialValueOptions.ManualScale;
            }
            else
                Options = options;

            // Clearing the flag stops CheckResetInvervalLabels from replacing the text labels with
            // numeric ones.
            this._need_reset_labels = false;
        }

        /// <summary>
        /// Rebuilds numeric labels. Unless ScaleFix is set, it picks a target label count, gets a
        /// scale step and a label step from Statistics.IntervalSpan125 (which may adjust min and
        /// max), may widen the range, chooses a number style and stores the intervals. It then
        /// fills ValueLabels and ScaleLines from IntervalValues.
        /// </summary>
        public void ResetInvervalLabels( Func<double, string> toString = null, bool fix = false )
        {
            if ( !ResetInvervalLabelsCore() )
                return;

            // The default text uses the drawing format's NumberFormat, looked up per call so the
            // style chosen below takes effect.
            if ( toString == null )
                toString = v => OperationInfoConverter.ToString( v, FormatForDraw().NumberFormat );

            if ( (this.Options & ChartAxialValueOptions.ScaleFix) == 0 )
            {
                var range = 4;
                // A fixed label interval sets the count directly: a span of 100 and a label
                // interval of 20 give 5. Otherwise the smaller side of the chart area is divided
                // by the axis label text height, as returned through Valid(8), and then by 4; an
                // area side of 400 with height 10 gives 10.
                if ( (Options & ChartAxialValueOptions.LabelIntervalFix) != 0 )
                    range = (int)(this.ValueSpan / this.IntervalLabel);
                else
                {
                    var size = this._owner.Format.Area;
                    range = ((int)(Math.Min( size.Width, (this._owner.Format.Area.Height) ) /
                     this._owner.Format.DrawingAxisLabel().ResizedTextHeight.Valid( 8 )) / 4);
                }
                // The count is clamped to 2..100, so even a tiny chart asks for at least two
                // labels.
                range = range.Limit( 2, 100 );

                var max = MaximumValue;
                var min = MinimumValue;
                // The scale step is asked for four times as many divisions as the label step. Both
                // calls may move min and max through ref.
                var span = Statistics.IntervalSpan125( ref min, ref max, range * 4 );
                var labelUnit = Statistics.IntervalSpan125( ref min, ref max, range );

                if ( (this.Options & ChartAxialValueOptions.SpanFix) == 0 )
                {
                    // Unless SpanFix is set, the adjusted range goes through SetMinMax, which
                    // still keeps any bound that is marked fixed.
                    this.SetMinMax( min, max );
                }

                // Small steps on an axis that starts at zero and whose label contains "count" or
                // "number" (any case) are forced to whole numbers: scale step 1, label step 5, and
                // a range of at least 0..10.
                if ( (labelUnit < 5 || span < 1) )
                {
                    // count, number, ... が渡されたときに、連続値で間隔が 1 以下になった場合は 1 区切りにする
                    if ( OperationInfoDouble.Info.MayEquals( this.MinimumValue, 0d ) && StringExtensions.MatchOf( this.Label, "count|number", RegexOptions.IgnoreCase ).Success )
                    {
                        span = 1;
                        labelUnit = 5;
                        if ( MaximumValue < 10 )
                            SetMinMax( 0, 10 );
                    }
                }

                if ( !double.IsNaN( labelUnit ) )
                {
                    // Unless FormatFix is set, an editable copy of the drawing number format is
                    // stored back into the format and styled from the span and the label step. A
                    // span of 10,000,000 or more gives scientific; a step above 999 gives fixed
                    // with grouping and no digits; above 0.99 gives integer; above 0.001 gives
                    // fixed; anything smaller gives scientific.
                    if ( (this.Options & ChartAxialValueOptions.FormatFix) == 0 )
                    {
                        var format = FormatForDraw();
                        var editable = format.NumberFormat.ToEditableCopy();
                        format.NumberFormat = editable;

                        if ( this.ValueSpan >= 10000000 )
                            editable.SetStyle( ExtendedNumberStyles.Scientific );
                        else if ( labelUnit > 999 )
                        {
                            editable.SetStyle( ExtendedNumberStyles.Fixed | ExtendedNumberStyles.Grouping );
                            editable.EditableFormat.SetDigits( 0 );
                        }
                        else if ( labelUnit > 0.99 )
                        {
                            editable.SetStyle( ExtendedNumberStyles.Integer );
                            editable.EditableFormat.SetDigits( 0 );
                        }
                        else if ( labelUnit > 0.001 )
                        {
                            editable.SetStyle( ExtendedNumberStyles.Fixed );
                            // Digits follow the step's magnitude: 0.05 gives -floor(log10 0.05) =
                            // -floor(-1.30) = 2 digits, and 0.2 gives 1.
                            editable.EditableFormat.SetDigits( (int)-Math.Floor( Math.Log10( labelUnit ) ) );
                        }
                        else
                            editable.SetStyle( ExtendedNumberStyles.Scientific );
                    }

                    // Shrinks the scale step when the label step is not a whole multiple of it.
                    // Label 5 and scale 2 give 5 / 2 = 2.5, a fraction of 0.5, so the scale step
                    // becomes 2 * 0.5 = 1. Label 10 and scale 2.5 give a fraction of 0 and leave
                    // it unchanged.
                    var r = labelUnit / span;
                    r -= Math.Floor( r );
                    if ( r > 0.001 )
                        span *= r;

                    // Intervals are written to the fields directly, so no fix flag or rebuild
                    // request is raised. An interval is kept only when it is fixed and already
                    // holds a number.
                    if ( this._interval_label.IsNaN() || (this.Options & ChartAxialValueOptions.LabelIntervalFix) == 0 )
                        _interval_label = labelUnit;
                    if ( this._interval_main.IsNaN() || (this.Options & ChartAxialValueOptions.MainIntervalFix) == 0 )
                        _interval_main = labelUnit;
                    if ( this._interval_scale.IsNaN() || (this.Options & ChartAxialValueOptions.ScaleIntervalFix) == 0 )
                        _interval_scale = span;
                }
            }

            // The largest bound magnitude divided by an interval estimates the tick count, and the
            // table is skipped at 1E+10 or more. A zero or NaN interval makes the quotient
            // infinite or NaN, which also fails the check and yields no ticks.
            var limit_min_max = Math.Max( Math.Abs( this.MaximumValue ), Math.Abs( this.MinimumValue ) );

            if ( (limit_min_max / this.IntervalLabel) < 1E+10 ) // 有効桁失うため上限おいた
            {
                // Each tick is stored under its float ratio, so two values that map to the same
                // ratio keep only the last label.
                foreach ( var line in this.IntervalValues( IntervalLabel ).ToArray() )
                    this.ValueLabels[ValueToScale( line )] = toString.Invoke( line );
            }
            if ( (limit_min_max / this.IntervalScale) < 1E+10 )
            {
                // Scale ticks are written as false first and main ticks as true afterwards, so
                // where both fall on one ratio the line is drawn as a main line.
                foreach ( var main in this.IntervalValues( IntervalScale ).ToArray() )
                    this.ScaleLines[ValueToScale( main )] = false;
            }
            if ( (limit_min_max / this.IntervalMain) < 1E+10 )
            {
                foreach ( var sub in this.IntervalValues( IntervalMain ).ToArray() )
                    this.ScaleLines[ValueToScale( sub )] = true;
            }

            // With fix, every fix flag except ManualScale is set. The next rebuild then skips the
            // automatic interval block and only refills the tables from the stored intervals.
            if ( fix )
                Options |= ChartAxialValueOptions.MaximumFix | ChartAxialValueOptions.MinimumFix | ChartAxialValueOptions.ScaleFix | ChartAxialValueOptions.SpanFix | ChartAxialValueOptions.LabelIntervalFix | ChartAxialValueOptions.MainIntervalFix | ChartAxialValueOptions.ScaleIntervalFix;

            this._need_reset_labels = false;
        }

        /// <summary>
        /// Rebuilds numeric labels with the default text, but only when a setter has requested it
        /// since the last rebuild.
        /// </summary>
        internal void CheckResetInvervalLabels()
        {
            if ( this._need_reset_labels )
                ResetInvervalLabels();
        }

        /// <summary>
        /// Gate for both rebuilds. Under ManualScale it returns false and leaves the tables and
        /// text labels alone; otherwise it leaves text-label mode, empties both tables and returns
        /// true.
        /// </summary>
        private bool ResetInvervalLabelsCore()
        {
            if ( (this.Options & ChartAxialValueOptions.ManualScale) == 0 )
            {
                this._labels_useage = null;
                this.ValueLabels.Clear();
                this.ScaleLines.Clear();
                return true;
            }
            return false;
        }

        // target の値を反映させます。値が含まれない場合は値を書き込みます。
        internal void UnificateAxisSclaesCore( ChartAxis target )
        {
            // Copies scale settings from target so axes with the same label share one scale. It
            // does nothing when target's label is blank, or when this axis has its own non-blank
            // label that differs. An axis with no label takes the target's label and unit.
            if ( object.ReferenceEquals( this, target ) )
                return;

            // ラベル文字と単位
            if ( string.IsNullOrWhiteSpace( target._label ) )
                return;
            if ( !string.IsNullOrWhiteSpace( this._label ) && target._label != this._label )
                return;

            this._label = this._label ?? target._label;
            this._unit = this._unit ?? target._unit;

            // 軸ラベル
            if ( (this.Options & ChartAxialValueOptions.LabelIntervalFix) == 0 )
            {
                // The setter sets LabelIntervalFix whenever target's interval is a number, so a
                // later unification leaves this interval alone.
                this.IntervalLabel = target.IntervalLabel;

                // The label and scale tables are replaced from target only when neither SpanFix
                // nor ManualScale is set. The keys are ratios, so they match this axis because the
                // range is copied from target under the same condition below.
                if ( (this.Options & ChartAxialValueOptions.SpanFix) == 0 && (this.Options & ChartAxialValueOptions.ManualScale) == 0 )
                {
                    var labrep = target.ValueLabels.GroupBy( null ).Select( g => TypeInference.Cache( g.Key ).WithValue( g.First() ) ).ToArray();

                    this._value_labels.Clear();
                    this._value_labels.AddRange( labrep );
                }
            }

            // サブ軸
            if ( (this.Options & ChartAxialValueOptions.MainIntervalFix) == 0 )
                this.IntervalMain = target.IntervalMain;

            // 軸線の書式
            if ( (this.Options & ChartAxialValueOptions.ScaleFix) == 0 )
            {
                this.IntervalScale = target.IntervalScale;

                if ( (this.Options & ChartAxialValueOptions.SpanFix) == 0 && (this.Options & ChartAxialValueOptions.ManualScale) == 0 )
                {
                    // Target's scale lines are copied the same way as its labels.
                    var labrep = target.ScaleLines.GroupBy( null ).Select( g => TypeInference.Cache( g.Key ).WithValue( g.Or() ) ).ToArray();

                    this._scale_lines.Clear();
                    this._scale_lines.AddRange( labrep );
                }
            }

            // Range, cross and transform follow target unless SpanFix is set. ManualScale keeps
            // cross and transform but still lets SetMinMax apply target's range to any unfixed
            // bound.
            if ( (this.Options & ChartAxialValueOptions.SpanFix) == 0 )
            {
                if ( (this.Options & ChartAxialValueOptions.ManualScale) == 0 )
                {
                    this._cross = target.Cross;
                    this.CalculationOptions = target.CalculationOptions;
                }

                this.SetMinMax( target.MinimumValue, target.MaximumValue );
            }

            // Flags only accumulate: every option set on target, fix flags included, is also set
            // here afterwards.
            _options |= target._options;
        }

        #endregion

        /// <summary>
        /// 指定した値の範囲で矩形の画像を描画します。
        /// </summary>
        /// <param name="g">描画面を指定します。</param>
        /// <param name="start">色横バーの左端を指定します。</param>
        /// <param name="end">色横バーの右端を指定します。</param>
        /// <param name="bottom">下端を受け取る変数を指定します。</param>
        /// <param name="right">右端を受け取る変数を指定します。</param>
        /// <param name="height">色横バーの高さを指定します。</param>
        /// <param name="coloring">比を ARGB 値へ変換する方法を指定します。</param>
        /// <param name="subValueAxis">サブ値とサブ値軸を適用するか指定します。</param>
        public void DrawColoringBar( Graphics2D g, PointF start, PointF end, ref float bottom, ref float right, float height, DataColoring coloring, bool subValueAxis )
        {
            // Renders a colour legend. A bitmap one pixel high and one pixel per unit of width is
            // coloured column by column and stretched to width by height. The value labels are
            // then drawn beside it with the colour-bar item kinds.
            var imageStyle = new AreaStyle();

            // The bar is vertical when its vertical extent is at least its horizontal one: start
            // (10, 0) and end (10, 200) give width 200, drawn rotated by 270 degrees.
            var vertical = Math.Abs( start.X - end.X ) <= Math.Abs( start.Y - end.Y );
            var width = Math.Max( Math.Abs( start.X - end.X ), Math.Abs( start.Y - end.Y ) );
            imageStyle.Size = new SizeF( width, height );
            imageStyle.Alignment = TextAlignment.TopLeft;
            if ( vertical )
            {
                imageStyle.Rotation = RotateFlipType.Rotate270FlipNone;
                // Start and end move by the bar height so the labels are placed beside the bar
                // rather than over it.
                start = start.Add( height, 0 );
                end = end.Add( height, 0 );
            }
            else
            {
                imageStyle.Rotation = RotateFlipType.RotateNoneFlipNone;
                start = start.Add( 0, height );
                end = end.Add( 0, height );
            }

            // The bitmap width is truncated to int, while the ratio divides by the float width:
            // column 50 of a 200-wide bar gets 50 / 200 = 0.25.
            using ( var image = BitmapBuilder.CreateArgb( (int)width, 1 ) )
            {
                // For the sub value axis the ratio goes into SetArgb's second value slot,
                // otherwise into the first; the unused slot receives NaN.
                if ( subValueAxis )
                    image.Filter( new BitmapBuilder32bpp.Filtering( ( int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb ) => coloring.SetArgb( float.NaN, LegentPointToRatio( xx / width ), null, null, out aa, out rr, out gg, out bb ) ) );
                else
                    image.Filter( new BitmapBuilder32bpp.Filtering( ( int xx, int yy, ref byte aa, ref byte rr, ref byte gg, ref byte bb ) => coloring.SetArgb( LegentPointToRatio( xx / width ), float.NaN, null, null, out aa, out rr, out gg, out bb ) ) );

                g.DrawImage( image.Bitmap(), start.X, start.Y, imageStyle );
                DrawValueLabels( g, true, start, end, ref bottom, ref right, vertical );
            }
        }

        /// <summary>
        /// ２次元座標系で指定した始点と終点を結ぶグラフ軸を描画します。
        /// </summary>
        /// <param name="g">Graphics2D オブジェクトを指定します。</param>
        /// <param name="start">始点の XY 座標値を指定します。</param>
        /// <param name="end">終点の XY 座標値を指定します。</param>
        /// <param name="bottom">下端を受け取る変数を指定します。</param>
        /// <param name="right">右端を受け取る変数を指定します。</param>
        /// <param name="otherAxesVector">主線ベクトルを受け取るための Graphics オブジェクトと異なるベクトルを追加します（追加した方向に主線を書きます）。</param>
        public void Draw( Graphics2D g, PointF start, PointF end, ref float bottom, ref float right, params SizeF[] otherAxesVector )
        {
            // Scale lines are drawn before labels. Types for which DrawingExtensions.IsSub holds
            // put their labels on the other side.
            DrawScaleLines( g, start, end, otherAxesVector );
            DrawValueLabels( g, false, start, end, ref bottom, ref right, DrawingExtensions.IsSub( this.Type ) );
        }

        /// <summary>
        /// レーダーチャートの中心を始点に、指定した番号の軸を描画します。
        /// </summary>
        /// <param name="g">Graphics2D オブジェクトを指定します。</param>
        /// <param name="ladarIndex">軸の通し番号を指定します。0 からカウントして 1 回値を上げるごとに軸の角度が ( 2π / 軸多角形の辺数 ) 増減します。</param>
        /// <param name="ladarSimplexCount">軸多角形の辺数を指定します。</param>
        public void Draw( Graphics2D g, int ladarIndex, int ladarSimplexCount )
        {
            // Radar variant: the axis runs from ratio 0 at the centre to ratio 1 along spoke
            // ladarIndex of ladarSimplexCount. Each value label sits at its own ratio on that
            // spoke, and the axis name goes past the outer end, offset by its measured size.
            Checker.ArgumentNotNull( g, 1 );
            Checker.ArgumentTrue( ladarSimplexCount > 0, 1 );
            Checker.ArgumentTrue( ladarSimplexCount > ladarIndex, 1 );
            Checker.ArgumentTrue( ladarIndex >= 0, 1 );

            var format = FormatForDraw();

            var start = this.Maker.Format.LaderPoint( ladarIndex, ladarSimplexCount, 0 );
            var end = this.Maker.Format.LaderPoint( ladarIndex, ladarSimplexCount, 1 );

            g.DrawLine( start.X, start.Y, end.X, end.Y, format.DrawingMainLine() );
            foreach ( var pair in this.ValueLabels )
            {
                // ValueLabels keys are already ratios, so they go straight to LaderPoint without
                // another ValueToScale.
                var point = this.Maker.Format.LaderPoint( ladarIndex, ladarSimplexCount, pair.Key );
                var str = this.Maker.ItemText( pair.Value, DrawingItems.AxisLader );
                g.DrawString( str, point.X, point.Y, format.DrawingValueLabel() );
            }
            {
                var textstyle = format.DrawingLabel();
                // The text size is measured at the origin only to compute the offset; the label
                // itself is drawn at end plus that offset.
                var textpoint = end.Add( this.Maker.Format.LaderLabelOffset( ladarIndex, ladarSimplexCount, g.DrowStringRange( Label, 0, 0, textstyle ).Size ) );
                var text = this.Maker.ItemText( Label, DrawingItems.AxisLader );
                g.DrawString( text, textpoint.X, textpoint.Y, textstyle );
            }
        }

        #region XY2D, Ladar2D

        /// <summary>
        /// Draws grid lines from points along the axis toward every direction in otherAxesVector,
        /// then draws the axis line itself. NoScaleLines skips all grid lines but never the axis
        /// line.
        /// </summary>
        private void DrawScaleLines( Graphics2D g, PointF start, PointF end, params SizeF[] otherAxesVector )
        {
            Checker.ArgumentNotNull( g, 1 );
            Checker.ArgumentNotNull( otherAxesVector, 1 );
            Checker.ArgumentTrue( start.IsValid(), 1 );
            Checker.ArgumentTrue( end.IsValid(), 1 );

            var fmt = FormatForDraw();
            var mainPen = fmt.DrawingMainLine();
            var scalePen = fmt.DrawingScaleLine();
            var option = fmt.Options;

            if ( (option & ChartAxialFormatOptions.NoScaleLines) != ChartAxialFormatOptions.NoScaleLines )
            {
                if ( this._labels_useage != null )
                {
                    // In text mode, lines come from indexes rather than ScaleLines. An index
                    // divisible by IntervalScale gets a scale line and one divisible by
                    // IntervalMain a main line, and the main test wins when both hold. With
                    // IntervalScale 1 and IntervalMain 5, indexes 0 and 5 get main lines and the
                    // rest scale lines; a NaN interval stays 0 and disables that kind.
                    var labelInterval = 0;
                    var scaleInterval = 0;
                    if ( !double.IsNaN( this.IntervalScale ) )
                        labelInterval = ((int)this.IntervalScale).LimitMin( 0 );
                    if ( !double.IsNaN( this.IntervalMain ) )
                        scaleInterval = ((int)this.IntervalMain).LimitMin( 0 );

                    foreach ( var index in TextLabelsIndexes )
                    {
                        var scale = this.ValueToScale( index );
                        bool? mainScale = null;
                        if ( labelInterval > 0 && index % labelInterval == 0 )
                            mainScale = false;
                        if ( scaleInterval > 0 && index % scaleInterval == 0 )
                            mainScale = true;
                        if ( mainScale != null )
                        {
                            PenStyle style;
                            if ( mainScale.Value )
                            {
                                if ( (option & ChartAxialFormatOptions.NoScaleMainLines) == ChartAxialFormatOptions.NoScaleMainLines )
                                    continue;
                                style = mainPen;
                            }
                            else
                            {
                                if ( (option & ChartAxialFormatOptions.NoScaleSubLines) == ChartAxialFormatOptions.NoScaleSubLines )
                                    continue;
                                style = scalePen;
                            }

                            // Toward places the point at the index's ratio between start and end.
                            // Grid line ends that are not valid points are skipped.
                            var sub_start = start.Toward( end, scale );

                            foreach ( var sub_end in otherAxesVector.Select( vec => sub_start.Add( vec ) ).Where( sub_end => sub_end.IsValid() ) )
                            {
                                g.DrawLine( sub_start.X, sub_start.Y, sub_end.X, sub_end.Y, style );
                            }
                        }
                    }
                }
                else
                {
                    // Only ratios within roughly 0..1 are drawn. SkipWhile and TakeWhile rely on
                    // SortedList's ascending order, so out-of-range ticks, such as a 0 tick below
                    // a minimum of 2, are dropped.
                    foreach ( var pair in this.ScaleLines.Where( item => !float.IsNaN( item.Key ) ).SkipWhile( item => item.Key < -0.00001 ).TakeWhile( item => item.Key <= 1.00001 ) )
                    {
                        PenStyle style;
                        if ( pair.Value )
                        {
                            if ( (option & ChartAxialFormatOptions.NoScaleMainLines) == ChartAxialFormatOptions.NoScaleMainLines )
                                continue;
                            style = mainPen;
                        }
                        else
                        {
                            if ( (option & ChartAxialFormatOptions.NoScaleSubLines) == ChartAxialFormatOptions.NoScaleSubLines )
                                continue;
                            style = scalePen;
                        }

                        var sub_start = start.Toward( end, pair.Key );

                        foreach ( var sub_end in otherAxesVector.Select( vec => sub_start.Add( vec ) ).Where( sub_end => sub_end.IsValid() ) )
                        {
                            g.DrawLine( sub_start.X, sub_start.Y, sub_end.X, sub_end.Y, style );
                        }
                    }
                }
            }
            // Drawn last, so the axis line lies over the grid lines.
            g.DrawLine( start.X, start.Y, end.X, end.Y, mainPen );
        }

        /// <summary>
        /// Draws the value labels and the axis name, and grows the caller's right and bottom
        /// extents to cover everything drawn. Unless ManualAlignment is set, alignment and rotation
        /// are chosen from the orientation and otherSide, and value labels are rotated opposite to
        /// the axis name.
        /// </summary>
        private void DrawValueLabels( Graphics2D g, bool isColorBar, PointF start, PointF end, ref float bottom, ref float right, bool otherSide )
        {
            Checker.ArgumentNotNull( g, 1 );
            Checker.ArgumentTrue( start.IsValid(), 1 );
            Checker.ArgumentTrue( end.IsValid(), 1 );

            var format = FormatForDraw();
            var mytempAxis = format.DrawingLabel();
            var txtValueAxis = format.DrawingValueLabel();

            var vertical = Math.Abs( start.X - end.X ) <= Math.Abs( start.Y - end.Y );
            if ( (format.Options & ChartAxialFormatOptions.ManualAlignment) == 0 )
            {
                mytempAxis.Area.Alignment = vertical ? otherSide ? TextAlignment.BottomLeft : TextAlignment.TopLeft : otherSide ? TextAlignment.BottomRight : TextAlignment.TopRight;
                mytempAxis.Area.Rotation = vertical ? RotateFlipType.Rotate270FlipNone : default( RotateFlipType );
                txtValueAxis.Area.Alignment = mytempAxis.Area.Alignment;
                txtValueAxis.Area.Rotation = vertical ? default( RotateFlipType ) : RotateFlipType.Rotate270FlipNone;
            }

            var alignright = mytempAxis.Area.Alignment.GetValueOrDefault().Horizontal() == TextAlignment.BottomLeft || mytempAxis.Area.Alignment.GetValueOrDefault().Vertical() == TextAlignment.BottomRight;
            // Left and top start at the axis segment and are widened by each drawn string, so the
            // axis name can later be pushed past all value labels.
            var l = Math.Min( start.X, end.X );
            var t = Math.Min( start.Y, end.Y );
            right = Math.Max( right, Math.Max( start.X, end.X ) );
            bottom = Math.Max( bottom, Math.Max( start.Y, end.Y ) );

            if ( (format.Options & ChartAxialFormatOptions.NoValueLabel) == 0 )
            {
                if ( this._labels_useage != null )
                {
                    // Text labels sit at index + 0.5, the middle of each unit slot: with 3 labels
                    // on 0..3, label 0 lands at ratio 1/6. Only every IntervalLabel-th index is
                    // drawn, and only when its text is non-null and its flag is true; an interval
                    // of 0 draws none.
                    var interval = 1;
                    var labelInterval = 0.5f;
                    if ( !double.IsNaN( this.IntervalLabel ) )
                        interval = ((int)this.IntervalLabel).LimitMin( 0 );

                    foreach ( var index in TextLabelsIndexes )
                    {
                        var value = ValueToScale( index + labelInterval );
                        if ( interval > 0 && index % interval == 0 )
                        {
                            if ( this._labels_useage[index].Key != null && this._labels_useage[index].Value )
                                this.DrowString( g, _labels_useage[index].Key, start.Toward( end, value ), txtValueAxis, isColorBar, ref l, ref right, ref t, ref bottom );
                        }
                    }
                }
                else
                {
                    // Null strings are skipped, since ValueLabels entries without text only define
                    // a tick position.
                    foreach ( var pair in this.ValueLabels.Where( item => !float.IsNaN( item.Key ) && item.Value != null ).SkipWhile( item => item.Key < -0.00001 ).TakeWhile( item => item.Key <= 1.00001 ) )
                        this.DrowString( g, pair.Value, start.Toward( end, pair.Key ), txtValueAxis, isColorBar, ref l, ref right, ref t, ref bottom );
                }
            }

            // 軸ラベル描画へ
            {
                var axislabel = default( string );

                // The axis name comes from the raw _label, so an unset label draws nothing. The
                // four colour axis types are the exception and fall back to their type name.
                if ( (format.Options & ChartAxialFormatOptions.NoLabel) == 0 )
                    axislabel = this._label;

                if ( this.Type == ChartAxisType.LineColor || this.Type == ChartAxisType.LineSubColor || this.Type == ChartAxisType.PlotColor || this.Type == ChartAxisType.PlotSubColor )
                    axislabel = axislabel ?? this.Type.ToString();

                // 単位値
                {
                    // The bracketed unit is appended to the axis name. When there is no name, it
                    // is drawn alone at a point offset from end by one value-label text height.
                    if ( (format.Options & ChartAxialFormatOptions.NoUnitLabel) == 0 && this.Unit != null )
                    {
                        var unitlabel = "[" + this.Unit + "]";

                        if ( axislabel == null )
                        {
                            end.TowardLength( start, -txtValueAxis.ResizedTextHeight );
                            DrowString( g, unitlabel, end.TowardLength( start, -txtValueAxis.ResizedTextHeight ), txtValueAxis, isColorBar, ref l, ref right, ref t, ref bottom );
                        }
                        else
                            axislabel = axislabel + " " + unitlabel;
                    }

                    // 軸ラベルの描画
                    {
                        if ( axislabel != null )
                        {
                            // The label offset widens the extent on both sides across the axis.
                            // The name is then placed at the axis midpoint, pushed out to the
                            // outer extent, so it clears every value label already drawn.
                            if ( vertical )
                            {
                                l -= format.LabelOffset.X;
                                right += format.LabelOffset.X;
                            }
                            else
                            {
                                t -= format.LabelOffset.Y;
                                bottom += format.LabelOffset.Y;
                            }

                            var drawstart = start.Toward( end, 0.5f );
                            if ( vertical )
                                drawstart = drawstart.X( alignright ? right : l );
                            else
                                drawstart = drawstart.Y( alignright ? t : bottom );

                            DrowString( g, axislabel, drawstart, mytempAxis, isColorBar, ref l, ref right, ref t, ref bottom );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the item kinds for ItemText from colour-bar use or from the axis type, draws the
        /// text, measures it at the same place and stretches the four extents to include it.
        /// Outside colour-bar use, types not listed in the switch get no item kind.
        /// </summary>
        private void DrowString( Graphics2D g, string s, PointF location, TextStyle style, bool isColorBar, ref float left, ref float right, ref float top, ref float bottom )
        {
            var target = DrawingItems.None;
            if ( isColorBar )
            {
                target = DrawingItems.ColoringBar | DrawingItems.ColoringBarForPlot | DrawingItems.ColoringBarForLine;
                if ( DrawingExtensions.IsSub( this.Type ) )
                    target |= DrawingItems.ColoringBarSub | DrawingItems.ColoringBarForPlotSub | DrawingItems.ColoringBarForLineSub;
            }
            else
            {
                switch ( this.Type )
                {
                case ChartAxisType.X:
                case ChartAxisType.LineStartX:
                case ChartAxisType.LineEndX:
                    target |= DrawingItems.AxisX;
                    break;

                case ChartAxisType.Y:
                case ChartAxisType.LineStartY:
                case ChartAxisType.LineEndY:
                    target |= DrawingItems.AxisY;
                    break;

                case ChartAxisType.SubX:
                case ChartAxisType.LineStartZ:
                case ChartAxisType.LineEndZ:
                    target |= DrawingItems.AxisY | DrawingItems.AxisX2nd;
                    break;

                case ChartAxisType.SubY:
                case ChartAxisType.LineSubStartY:
                case ChartAxisType.LineSubEndY:
                    target |= DrawingItems.AxisY | DrawingItems.AxisY2nd;
                    break;
                }
            }

            var str = this._owner.ItemText( s, target );
            g.DrawString( str, location.X, location.Y, style );
            var r = g.DrowStringRange( str, location.X, location.Y, style );
            left = Math.Min( left, r.Left );
            top = Math.Min( top, r.Top );
            right = Math.Max( right, r.Right );
            bottom = Math.Max( bottom, r.Bottom );
        }

        #endregion

        /// <summary>
        /// 三次元空間に時値のベクトルを始点と終点から引きます。
        /// </summary>
        /// <param name="g">Graphics オブジェクトを受け取ります。</param>
        /// <param name="start">始点の量ベクトルを受け取ります。X と Y 座標にある量のいずれかがゼロの場合、ベクトルはその座標への射影として表示されます。量に何も入れないと、ゼロへの射影から同じ方向に主線を表示します。</param>
        /// <param name="end">始点の量ベクトルを受け取ります。量に何も入れないと、終点は始点から同じ符号方向に主線が伸びます。</param>
        /// <param name="otherAxesVector">主線ベクトルを受け取るための Graphics オブジェクトと異なるベクトルを追加します（追加した方向に主線を書きます）。</param>
        public void Draw( Graphics3D g, SpatialVector start, SpatialVector end, params KeyValuePair<ChartAxisType, SpatialVector>[] otherAxesVector )
        {
            // 3D variant: lines and text are added to the scene. The label offset is the sum of
            // all other axis vectors, with Zero appended so an empty list still has a sum.
            DrawScaleLines( g, start, end, otherAxesVector );
            DrawValueLabels( g, start, end, otherAxesVector.SelectValue().ConcatItem( SpatialVector.Zero ).Sum() );
        }

        #region XYZ3D

        /// <summary>
        /// Chooses lines the same way as the 2D version, but each grid line takes its pens from the
        /// format of the axis it runs along. A line is skipped when that axis has no format.
        /// </summary>
        private void DrawScaleLines( Graphics3D g, SpatialVector start, SpatialVector end, params KeyValuePair<ChartAxisType, SpatialVector>[] otherAxesVector )
        {
            Checker.ArgumentNotNull( g, 1 );
            Checker.ArgumentNotNull( otherAxesVector, 1 );
            Checker.ArgumentTrue( !start.IsNaN, 1 );
            Checker.ArgumentTrue( !end.IsNaN, 1 );

            var vector = end - start;
            vector.Abs();

            ChartAxesItems<ChartAxialFormat> fmts = Maker.Format.AxesForDraw;
            var option = this.FormatForDraw().Options;

            if ( (option & ChartAxialFormatOptions.NoScaleLines) != ChartAxialFormatOptions.NoScaleLines )
            {
                if ( this._labels_useage != null )
                {
                    var labelInterval = 0;
                    var scaleInterval = 0;
                    if ( !double.IsNaN( this.IntervalScale ) )
                        labelInterval = ((int)this.IntervalScale).LimitMin( 0 );
                    if ( !double.IsNaN( this.IntervalMain ) )
                        scaleInterval = ((int)this.IntervalMain).LimitMin( 0 );
                    foreach ( var index in TextLabelsIndexes )
                    {
                        var scale = this.ValueToScale( index );
                        bool? mainScale = null;
                        if ( labelInterval > 0 && index % labelInterval == 0 )
                            mainScale = false;
                        if ( scaleInterval > 0 && index % scaleInterval == 0 )
                            mainScale = true;
                        if ( mainScale != null )
                        {
                            var sub_start = vector * scale + start;

                            foreach ( var sub_end in otherAxesVector.SelectValues( vec => sub_start.Add( vec ) ).Where( sub_end => !sub_end.Value.IsNaN ) )
                            {
                                var axis = fmts.Get( sub_end.Key );
                                if ( axis != null )
                                {
                                    PenStyle style;
                                    if ( mainScale.Value )
                                    {
                                        if ( (option & ChartAxialFormatOptions.NoScaleMainLines) == ChartAxialFormatOptions.NoScaleMainLines )
                                            continue;
                                        style = axis.DrawingMainLine();
                                    }
                                    else
                                    {
                                        if ( (option & ChartAxialFormatOptions.NoScaleSubLines) == ChartAxialFormatOptions.NoScaleSubLines )
                                            continue;
                                        style = axis.DrawingScaleLine();
                                    }
                                    g.AddLineData( sub_start, sub_end.Value, style );
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach ( var pair in this.ScaleLines.Where( item => !float.IsNaN( item.Key ) ).SkipWhile( item => item.Key < -0.00001 ).TakeWhile( item => item.Key <= 1.00001 ) )
                    {
                        var sub_start = vector * pair.Key + start;

                        foreach ( var sub_end in otherAxesVector.SelectValues( vec => sub_start.Add( vec ) ).Where( sub_end => !sub_end.Value.IsNaN ) )
                        {
                            var axis = fmts.Get( sub_end.Key );
                            if ( axis != null )
                            {
                                PenStyle style;
                                if ( pair.Value )
                                {
                                    if ( (option & ChartAxialFormatOptions.NoScaleMainLines) == ChartAxialFormatOptions.NoScaleMainLines )
                                        continue;
                                    style = axis.DrawingMainLine();
                                }
                                else
                                {
                                    if ( (option & ChartAxialFormatOptions.NoScaleSubLines) == ChartAxialFormatOptions.NoScaleSubLines )
                                        continue;
                                    style = axis.DrawingScaleLine();
                                }
                                g.AddLineData( sub_start, sub_end.Value, style );
                            }
                        }
                    }
                }
            }

            {
                // The axis line runs to 1.1 times the start-to-end vector, so it reaches a little
                // past the last tick.
                var pen = fmts.Get( this.Type ).DrawingMainLine();
                var sub_end = vector * 1.1 + start; // ちょっぴりはみ出させます
                g.AddLineData( start, sub_end, pen );
            }
        }

        /// <summary>
        /// Adds the axis name past the end at 1.2 times the axis vector, then shifts the value
        /// labels back from start along labelOffset and adds them along the axis. Colour axis types
        /// prefix the name with the type, unlike the 2D fallback.
        /// </summary>
        private void DrawValueLabels( Graphics3D g, SpatialVector start, SpatialVector end, SpatialVector labelOffset )
        {
            Checker.ArgumentNotNull( g, 1 );
            Checker.ArgumentTrue( !start.IsNaN, 1 );
            Checker.ArgumentTrue( !end.IsNaN, 1 );

            var fmt = FormatForDraw();
            var mytempAxis = fmt.DrawingLabel();
            var txtValueAxis = fmt.DrawingValueLabel();

            var vector = end - start;
            var vec_abs = vector.Abs();

            var xs = default( string );

            if ( (fmt.Options & ChartAxialFormatOptions.NoLabel) == 0 )
                xs = this._label;

            if ( this.Type == ChartAxisType.LineColor || this.Type == ChartAxisType.LineSubColor || this.Type == ChartAxisType.PlotColor || this.Type == ChartAxisType.PlotSubColor )
                xs = this.Type + " : " + (xs ?? "");

            if ( (fmt.Options & ChartAxialFormatOptions.NoUnitLabel) == 0 && this.Unit != null )
            {
                var unitlabel = "[" + this.Unit + "]";

                if ( xs == null )
                    xs = unitlabel;
                else
                    xs += " " + unitlabel;
            }
            if ( xs != null )
            {
                var label_offset = (g.Parameters.Axis & (new SpatialVector( fmt.LabelOffset.X, fmt.LabelOffset.Y, 0 ) * 4 / g.Parameters.CampusWidth));
                var sub_end = vector * 1.2 + start + label_offset; // ちょっぴりはみ出させます
                g.AddTextData( xs, sub_end, mytempAxis );
            }

            // The offset is rescaled against the axis length and subtracted from start. When the
            // scaling yields NaN, start is left unchanged.
            labelOffset *= 0.1 * (vec_abs * vec_abs / labelOffset.Abs()); // 10%
            if ( !labelOffset.IsNaN )
                start -= labelOffset;

            if ( (fmt.Options & ChartAxialFormatOptions.NoValueLabel) == 0 )
            {
                if ( this._labels_useage != null )
                {
                    var interval = 1;
                    var labelInterval = 0.5f;
                    if ( !double.IsNaN( this.IntervalLabel ) )
                        interval = ((int)this.IntervalLabel).LimitMin( 0 );
                    foreach ( var index in TextLabelsIndexes )
                    {
                        // Text labels follow the same slot-centre rule as in 2D: index + 0.5,
                        // every IntervalLabel-th index, and only with non-null text and a true
                        // flag.
                        var value = ValueToScale( index + labelInterval );
                        if ( interval > 0 && index % interval == 0 )
                        {
                            if ( this._labels_useage[index].Key != null && this._labels_useage[index].Value )
                                g.AddTextData( _labels_useage[index].Key, vector * (value / vec_abs) + start, txtValueAxis );
                        }
                    }
                }
                else
                {
                    foreach ( var pair in this.ValueLabels.Where( item => !float.IsNaN( item.Key ) && item.Value != null ).SkipWhile( item => item.Key < -0.00001 ).TakeWhile( item => item.Key <= 1.00001 ) )
                    {
                        g.AddTextData( pair.Value, vector * (pair.Key / vec_abs) + start, txtValueAxis );
                    }
                }
            }
        }

        #endregion
    }
}
