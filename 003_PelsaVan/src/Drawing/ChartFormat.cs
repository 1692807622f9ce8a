/*
 * Holds every setting used to draw a chart: plot limit, resolution, area geometry, options, chart
 * type, colorings, five shared FigureStyle objects, per-series styles and per-axis formats. The
 * public constructor fills defaults and then tunes them for the chart type after masking with
 * ChartTypeCoreMask. Drawing code reads combined styles from it: the Drawing* methods overlay a
 * specific pen or text on the default one, and GetSeriesStyle registers unknown series on first
 * use and derives their style from LegendStyle. ISerializable writes the fields under string keys,
 * and the private constructor reads them back. CreateMaker picks a ChartCreator for the type and
 * passes this instance to it as its Format.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

namespace PelsaVan.Drawing
{
	/// <summary>
	/// <see cref="ChartItem"/> を描画する際に利用する書式を表現します。
	/// </summary>
	[Serializable, KnownType("GetKnownTypes")]
	public sealed class ChartFormat : PelsaVanCore.NonElement, ISerializable, IDisposable
	{
		/// <summary>
		/// Each key is written by GetObjectData and read by the serialization constructor, so both
		/// sides must use the same string for a value to round-trip.
		/// </summary>
		private const string __plot_limit = "PlotCountLimit";
		private const string __area_resolution = "AreaResolution";
		private const string __al_options = "ApproximatedLineOptions";
		private const string __options = "Options";
		private const string __type = "Type";
		private const string __coloring = "Coloring";
		private const string __coloring_plot = "PlotColoring";
		private const string __coloring_line = "LineColoring";
		private const string __default_style = "DefaultStyle";
		private const string __axis_style = "AxisLine";
		private const string __scale_style = "ScaleStyle";
		private const string __legend_style = "LegendStyle";
		private const string __additional_style = "AdditionalStyle";
		private const string __legend_length = "LegendLength";
		private const string __series = "Series";
		private const string __axes_arrray = "Axes";

		/// <summary>
		/// Type is ANDed with this mask before every switch on the chart type, so only the bits it
		/// keeps decide which case runs.
		/// </summary>
		internal const ChartType ChartTypeCoreMask = ChartType.FilledLader;

		private ChartApproximatedLineOptions _al_options;
		private ChartFormatOptions _options;
		private ChartType _type;
		private DataColoring _coloring;
		private DataColoring _coloring_plot;
		private DataColoring _coloring_line;
		private readonly FigureStyle _default_style;
		private readonly FigureStyle _axis_style;
		private readonly FigureStyle _scale_style;
		private readonly FigureStyle _legend_style;
		private readonly FigureStyle _additional_style;
		/// <summary>
		/// Insertion order here is the plot order: GetSeriesIndex returns a position in this list,
		/// and new entries take the current Count as their pen and figure index.
		/// </summary>
		private readonly DictionaryList<string, FigureStyle> _series;
		/// <summary>
		/// Per-axis formats live only in _axes. The two item sets below are views over it, built
		/// with a factory that inserts a new ChartAxialFormat when an axis is missing. They differ
		/// only in the flag passed to CreateUpdateItemSet.
		/// </summary>
		private readonly ChartAxesList<ChartAxialFormat> _axes;
		private readonly ChartAxesItems<ChartAxialFormat> _axes_non_null;
		private readonly ChartAxesItems<ChartAxialFormat> _axes_non_null_surroundings;

		/// <summary>
		/// Allows a bare ChartType wherever a ChartFormat is expected, producing a format with that
		/// type's defaults.
		/// </summary>
		public static implicit operator ChartFormat(ChartType type)
		{
			return new ChartFormat(type);
		}

		/// <summary>
		/// Named by the KnownType attribute on the class; lists the types that can appear inside
		/// the serialized data.
		/// </summary>
		private static IEnumerable<Type> GetKnownTypes()
		{
			yield return typeof(Size);
			yield return typeof(ChartApproximatedLineOptions);
			yield return typeof(ChartFormatOptions);
			yield return typeof(ChartType);
			yield return typeof(DataColoring);
			yield return typeof(FigureStyle);
			yield return typeof(DictionaryList<string, FigureStyle>);
			yield return typeof(ChartAxialFormat.FormatData[]);
			yield return typeof(Serializable<NumberFormat>);
			yield return typeof(PenStyle);
			yield return typeof(TextStyle);
			yield return typeof(ChartAxialFormatOptions);
		}

		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue(__plot_limit, _plot_limit);
			info.AddValue(__area_resolution, _area_resolution);
			info.AddValue(__al_options, _al_options);
			info.AddValue(__options, _options);
			info.AddValue(__type, _type);
			info.AddValue(__coloring, _coloring);
			info.AddValue(__coloring_plot, _coloring_plot);
			info.AddValue(__coloring_line, _coloring_line);
			info.AddValue(__default_style, _default_style);
			info.AddValue(__axis_style, _axis_style);
			info.AddValue(__scale_style, _scale_style);
			info.AddValue(__legend_style, _legend_style);
			info.AddValue(__additional_style, _additional_style);
			info.AddValue(__legend_length, _legend_length);
			info.AddValue(__series, _series);
			// Axis formats are not stored directly. Each is reduced to its FormatData, keyed by
			// axis type, which is the pair array the serialization constructor reads back.
			var axes = _axes.SelectValues(af => af.ToData()).ToArray();
			info.AddValue(__axes_arrray, axes);
		}

		/// <summary>
		/// Chaining to the private constructor first creates _axes and the item sets, so the axis
		/// loop below has a list to fill.
		/// </summary>
		private ChartFormat(SerializationInfo info, StreamingContext context)
			: this()
		{
			OperationInfoConverter.Get(info, __plot_limit, out _plot_limit);
			OperationInfoConverter.Get(info, __area_resolution, out _area_resolution);
			OperationInfoConverter.Get(info, __al_options, out _al_options);
			OperationInfoConverter.Get(info, __options, out _options);
			OperationInfoConverter.Get(info, __type, out _type);
			OperationInfoConverter.Get(info, __coloring, out _coloring);
			OperationInfoConverter.Get(info, __coloring_plot, out _coloring_plot);
			OperationInfoConverter.Get(info, __coloring_line, out _coloring_line);
			OperationInfoConverter.Get(info, __default_style, out _default_style);
			OperationInfoConverter.Get(info, __axis_style, out _axis_style);
			OperationInfoConverter.Get(info, __scale_style, out _scale_style);
			OperationInfoConverter.Get(info, __legend_style, out _legend_style);
			OperationInfoConverter.Get(info, __additional_style, out _additional_style);
			OperationInfoConverter.Get(info, __legend_length, out _legend_length);
			OperationInfoConverter.Get(info, __series, out _series);
			KeyValuePair<ChartAxisType, ChartAxialFormat.FormatData>[] axes;
			OperationInfoConverter.Get(info, __axes_arrray, out axes);
			// Each axis format is rebuilt from its FormatData with this instance as owner.
			foreach (var item in axes)
				_axes[item.Key] = new ChartAxialFormat(this, item.Value);

			// Entries that come back null are replaced with the same defaults the public
			// constructor uses, so the getters and Dispose can dereference these fields without
			// checks.
			_coloring = _coloring ?? DataColoring.LightHue();
			_default_style = _default_style ?? new FigureStyle();
			_axis_style = _axis_style ?? new FigureStyle();
			_scale_style = _scale_style ?? new FigureStyle();
			_legend_style = _legend_style ?? new FigureStyle();
			_additional_style = _additional_style ?? new FigureStyle();
			_series = _series ?? new DictionaryList<string, FigureStyle>();
		}

		/// <summary>
		/// These initializers run inside the private constructor, which both other constructors
		/// chain to, so deserialization starts from these defaults before overwriting them. The NaN
		/// legend length makes LegendLength report 20 until a normal value is set.
		/// </summary>
		private int _plot_limit = 10000;
		private Size _area_resolution = new Size(400, 300);
		private float _legend_length = float.NaN;

		private ChartFormat()
		{
			// The list starts empty; axes are added only on demand through the factory below, by
			// SetAxes, or by deserialization.
			_axes = new ChartAxesList<ChartAxialFormat>(null);
			// The factory both stores the new format in _axes and returns it, so a lookup through
			// either item set leaves the axis registered.
			Func<ChartAxisType, ChartAxialFormat> f = type => _axes[type] = new ChartAxialFormat(this, default(ChartAxialFormat.FormatData));
			_axes_non_null = _axes.CreateUpdateItemSet(TypeInference<ChartAxisType>.Func(f), true);
			_axes_non_null_surroundings = _axes.CreateUpdateItemSet(TypeInference<ChartAxisType>.Func(f), false);
		}

		/// <summary>
		/// 既定の書式で <see cref="ChartFormat"/> クラスの新しいインスタンスを、初期化します。
		/// </summary>
		public ChartFormat(ChartType type)
			: this()
		{
			// AreaResolution
			_area_resolution = new Size(400, 300);

			// Options
			_al_options = ChartApproximatedLineOptions.NoApproximatedLine;
			// These assignments set defaults before the styles exist. The type-specific tuning
			// below needs the styles created by SetNew.
			_options = ChartFormatOptions.Default;

			// Type
			_type = ChartType.Plot;

			// Coloring
			_coloring = DataColoring.LightHue();
			_coloring_plot = null;
			_coloring_line = null;

			// Style_Styles
			TypeInference.SetNew(out _default_style);
			TypeInference.SetNew(out _axis_style);
			TypeInference.SetNew(out _scale_style);
			TypeInference.SetNew(out _legend_style);
			TypeInference.SetNew(out _additional_style);
			TypeInference.SetNew(out _series);
			// Frame, ScaleLine and AxesLine return the pens of the styles created just above, so
			// these writes change those styles and must follow SetNew.
			Frame.Width = 0.5f;
			ScaleLine.Brush.Color = Color.FromArgb(64, Color.Black);
			ScaleLine.DashPattern = new[] { 1f, 3f };
			ScaleLine.Width = 0.3f;
			AxesLine.Brush.Color = Color.FromArgb(192, Color.Black);
			AxesLine.Width = 0.5f;

			// The argument replaces the Plot default set earlier, so the switch below tunes
			// defaults for the requested type.
			Type = type;
			// FirstOrDefault yields null when no installed family name contains "gothic";
			// String.Contains is case-sensitive here.
			DefaultStyle.Text.Font.Family = System.Drawing.FontFamily.Families.FirstOrDefault(f => f.Name.Contains("gothic"));

			switch (Type & ChartTypeCoreMask)
			{
				case ChartType.Lader:
				case ChartType.FilledLader:
					// Lader
					LegendLabel.Area.Alignment = TextAlignment.MiddleCenter;
					ValueLabel.Area.Alignment = TextAlignment.MiddleLeft;

					AxisLabel.ResizedTextHeight = 9f;
					ValueLabel.ResizedTextHeight = 9f;
					LegendLabel.ResizedTextHeight = 8f;

					AreaMargin = new SizeF(50, 50);
					AreaSize = new SizeF(160, 160);
					AxesLine.Brush.Color = Color.Black.AddRgbA(0, 0, 0, -208);
					Options |= ChartFormatOptions.AxisTopMost; // hexは仕方なく必前面
					break;

				case ChartType.Plot3D:
				case ChartType.Edge3D:
					// Graph3D
					Axes.X().Default.Pen.Brush.Color = Color.FromArgb(64, 0, 0);
					Axes.Y().Default.Pen.Brush.Color = Color.FromArgb(0, 64, 0);
					Axes.Z().Default.Pen.Brush.Color = Color.FromArgb(0, 0, 64);
					AreaSize = new SizeF(400, 400);
					break;

				case ChartType.Plot:
				case ChartType.Line:
					LegendStyle.Area.Size = new SizeF(5, 5);
					// Rotates the X-axis scale text by π/4, that is 45 degrees.
					Axes.X().Scale.Text.Area.RotationAngle = Math.PI / 4;
					break;
			}
		}

		/// <summary>
		/// Disposes the five shared styles and every non-null series and axis format. Pens and text
		/// handed out by the getters belong to these styles.
		/// </summary>
		public void Dispose()
		{
			_default_style.Dispose();
			_axis_style.Dispose();
			_scale_style.Dispose();
			_legend_style.Dispose();
			_additional_style.Dispose();
			foreach (var item in _series)
				if (item.Value != null) item.Value.Dispose();
			foreach (var item in _axes)
				if (item.Value != null) item.Value.Dispose();
		}

		/// <summary>
		/// プロット数の上限値を取得または設定します。
		/// </summary>
		public int PlotCountLimit
		{
			get { return _plot_limit; }
			set { _plot_limit = value.LimitMin(1); }
		}

		/// <summary>
		/// 図の補間精度を取得または設定します。
		/// </summary>
		public Size AreaResolution
		{
			get { return _area_resolution; }
			set { _area_resolution = value; }
		}

		/// <summary>
		/// 描画領域のサイズを取得または設定します。
		/// </summary>
		public SizeF AreaSize
		{
			// The fallback 400×300 is only returned. It is not stored, so DefaultStyle keeps its
			// invalid size.
			get { return DefaultStyle.Area.Size.IsValid() ? DefaultStyle.Area.Size : new SizeF(400, 300); }
			set { DefaultStyle.Area.Size = value; }
		}

		/// <summary>
		/// 描画領域の既定の余白を取得または設定します。
		/// </summary>
		public SizeF AreaMargin
		{
			// Falls back to 80×20 without storing it; Area and DivideArea use the margin as the
			// chart's top-left offset.
			get { return DefaultStyle.Area.Margin.IsValid() ? DefaultStyle.Area.Margin : new SizeF(80, 20); }
			set { DefaultStyle.Area.Margin = value; }
		}

		/// <summary>
		/// 描画領域と描画原点を取得または設定します。
		/// </summary>
		public RectangleF Area
		{
			get { return new RectangleF(AreaMargin.Point(), AreaSize); }
			set
			{
				DefaultStyle.Area.Bound = value;
			}
		}

		/// <summary>
		/// 着目の余白を取得または設定します。
		/// </summary>
		public SizeF LegendMargin
		{
			get { return LegendStyle.Area.Margin.IsValid() ? LegendStyle.Area.Margin : new SizeF(20, 20); }
			set { LegendStyle.Area.Margin = value; }
		}

		/// <summary>
		/// 着目の囲い直線の長さを取得または設定します。
		/// </summary>
		public float LegendLength
		{
			// Any value for which IsNormal fails, including the initial NaN, reads as 20.
			get { return _legend_length.IsNormal() ? _legend_length : 20f; }
			set { _legend_length = value; }
		}

		/// <summary>
		/// 折れ線近似を行うかどうかの値を取得または設定します。
		/// </summary>
		public ChartApproximatedLineOptions ApproximatedLineOptions
		{
			get { return _al_options; }
			set { _al_options = value; }
		}

		/// <summary>
		/// 描画に関する機能を取得または設定します。
		/// </summary>
		public ChartFormatOptions Options
		{
			get { return _options; }
			set { _options = value; }
		}

		/// <summary>
		/// 描画する図種を取得または設定します。
		/// </summary>
		public ChartType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		internal AreaStyle DefaultAreaStyle
		{
			get
			{
				// Bound and Alignment are set on the object Clone returns, not on
				// _default_style.Area. The bound always comes from Area, with the size and margin
				// fallbacks applied.
				var area = _default_style.Area.Clone();
				area.Bound = Area;
				area.Alignment = TextAlignment.BottomLeft;
				return area;
			}
		}

		/// <summary>
		/// 図の既定の書式を取得します。
		/// </summary>
		public FigureStyle DefaultStyle
		{
			get { return _default_style; }
		}

		/// <summary>
		/// 座標軸の書式を取得します。
		/// </summary>
		public FigureStyle AxisStyle
		{
			get { return _axis_style; }
		}

		/// <summary>
		/// 目盛りの書式を取得します。
		/// </summary>
		public FigureStyle ScaleStyle
		{
			get { return _scale_style; }
		}

		/// <summary>
		/// 着目の書式を取得します。
		/// </summary>
		public FigureStyle LegendStyle
		{
			get { return _legend_style; }
		}

		/// <summary>
		/// 追加要素の書式を取得します。
		/// </summary>
		public FigureStyle AdditionalStyle
		{
			get { return _additional_style; }
		}

		/// <summary>
		/// 図の既定の書式での線の書式を取得します。
		/// </summary>
		public PenStyle Frame
		{
			// PenStyle and TextStyle are reference types, since the constructor assigns members
			// through these getters. The pen and text getters here and below therefore hand out
			// live parts of the shared styles, and edits through them change those styles.
			get { return DefaultStyle.Pen; }
		}

		/// <summary>
		/// 座標軸の線の書式を取得します。
		/// </summary>
		public PenStyle AxesLine
		{
			get { return AxisStyle.Pen; }
		}

		/// <summary>
		/// 目盛り行の線の書式を取得します。
		/// </summary>
		public PenStyle ScaleLine
		{
			get { return ScaleStyle.Pen; }
		}

		/// <summary>
		/// 図の既定の書式での文字の書式を取得します。
		/// </summary>
		public TextStyle Title
		{
			get { return DefaultStyle.Text; }
		}

		/// <summary>
		/// 座標軸の書式を取得します。
		/// </summary>
		public TextStyle AxisLabel
		{
			get { return AxisStyle.Text; }
		}

		/// <summary>
		/// 値の表示文字の書式を取得します。
		/// </summary>
		public TextStyle ValueLabel
		{
			get { return ScaleStyle.Text; }
		}

		/// <summary>
		/// 着目書式を取得します。
		/// </summary>
		public TextStyle LegendLabel
		{
			get { return LegendStyle.Text; }
		}

		/// <summary>
		/// 図の枠を描画するときの書式を取得します。
		/// </summary>
		public FigureStyle DrawingFrame()
		{
			// Works on the result of Clone rather than DefaultStyle itself, forcing bottom-left
			// alignment and closed drawing for the frame.
			var style = DefaultStyle.Clone();
			style.Area.Alignment = TextAlignment.BottomLeft;
			style.Mode = DrawMode.Closed;
			return style;
		}

		/// <summary>
		/// 図題を描画するときの書式を取得します。
		/// </summary>
		public TextStyle DrawingTitle()
		{
			// Unlike the other Drawing* methods, this returns the shared text style itself,
			// without cloning or overlaying.
			return DefaultStyle.Text;
		}

		internal PenStyle DrawingAxesLine()
		{
			// Starts from the default pen and overlays the axis pen, so settings made on AxesLine
			// override the frame defaults. The three methods below follow the same pattern.
			return DefaultStyle.Pen.Clone().OverwritedBy(AxesLine);
		}

		internal PenStyle DrawingScaleLine()
		{
			return DefaultStyle.Pen.Clone().OverwritedBy(ScaleLine);
		}

		internal TextStyle DrawingAxisLabel()
		{
			return DefaultStyle.Text.Clone().OverwritedBy(AxisLabel);
		}

		internal TextStyle DrawingValueLabel()
		{
			return DefaultStyle.Text.Clone().OverwritedBy(ValueLabel);
		}

		/// <summary>
		/// 既定の点線と線の抽出の対色を取得または設定します。
		/// </summary>
		public DataColoring Coloring
		{
			get { return _coloring; }
			// A null assignment keeps the previous coloring, so Coloring is never null and
			// PlotColoring and LineColoring always have a fallback.
			set { _coloring = value ?? _coloring; }
		}

		/// <summary>
		/// 点線の抽出の対色を取得または設定します。
		/// </summary>
		public DataColoring PlotColoring
		{
			// Reads through to Coloring while unset; assigning null restores that fallback.
			get { return _coloring_plot ?? _coloring; }
			set { _coloring_plot = value; }
		}

		/// <summary>
		/// 線の抽出の対色を取得または設定します。
		/// </summary>
		public DataColoring LineColoring
		{
			get { return _coloring_line ?? _coloring; }
			set { _coloring_line = value; }
		}

		public IEnumerable<string> SeriesNames
		{
			get { return _series.SelectKey(); }
		}

		/// <summary>
		/// 書式が定義されているシリーズ数を取得します。
		/// </summary>
		public int SeriesCount
		{
			get { return _series.Count; }
		}

		/// <summary>
		/// 登録されているシリーズ名を比較可能な値 (例: <see cref="string.CompareTo(string)"/> を参照) を返す関数でソートします。
		/// </summary>
		/// <param name="keySelector">比較可能な値を返す関数です。</param>
		/// <typeparam name="T">比較可能な型です。</typeparam>
		public void SortSeries<T>(Func<string, T> keySelector)
		{
			// The sorted pairs are materialized before Clear; a lazy OrderBy over the cleared list
			// would yield nothing. OrderBy is stable, so names with equal keys keep their current
			// relative order.
			var sorted = _series.OrderBy(pair => keySelector(pair.Key)).ToArray();
			_series.Clear();
			_series.AddRange(sorted);
		}

		/// <summary>
		/// 指定したシリーズ名の書式を削除します。
		/// </summary>
		/// <param name="seriesName">削除するシリーズ名です。既定値は <c><see langword="null"/></c> で、この場合全て削除します。</param>
		public void ClearSeriesFormat(string seriesName = null)
		{
			// A null name clears every series; any other name removes only that entry.
			if (seriesName == null)
				_series.Clear();
			else
				_series.Remove(seriesName);
		}

		/// <summary>
		/// 指定したシリーズ名が定義されているプロット順序を、指定した値へ設定します。
		/// </summary>
		/// <param name="seriesName">順序を設定するシリーズ名です。</param>
		/// <param name="index">プロット順序です。</param>
		/// <returns>設定が成功した場合は <see langword="true"/> 、設定が失敗した場合は <see langword="false"/> です。</returns>
		public bool ChangeSeriesIndex(string seriesName, int index)
		{
			// GetSeriesIndex registers an unknown name first, so old_index refers to an existing
			// entry. The result is whatever Swap reports for exchanging the two positions.
			var old_index = GetSeriesIndex(seriesName);
			return _series.Swap(old_index, index);
		}

		/// <summary>
		/// 着目の書式を一連の値に対して一括設定します。
		/// </summary>
		/// <typeparam name="T"><paramref name="series"/> の要素の型です。</typeparam>
		/// <param name="series">着目の対象です。</param>
		/// <param name="nameSelector">着目に設定する既定の書式の名称を取得する関数です。</param>
		/// <param name="setStyle">着目ごとに設定する追加の書式を書式と作用させる関数です。</param>
		public void SetSeriesData<T>(IEnumerable<T> series, Func<T, string> nameSelector, Action<T, FigureStyle> setStyle)
		{
			// A new name gets a fresh style whose pen and figure index equal the series count at
			// that moment. For example, the third new name gets index 2. Unlike GetSeriesStyle, no
			// legend style is applied to it.
			Checker.ArgumentNotNull(series);
			Checker.ArgumentNotNull(nameSelector);
			foreach (var item in series)
			{
				var name = nameSelector(item);
				if (!_series.ContainsKey(name))
				{
					var c = _series.Count;
					var f = _series[name] = new FigureStyle();
					f.Pen.SetIndex((PenIndexType)c, c);
					f.SetIndex((FigureIndexType)c, c);
				}
				// setStyle runs for every item, including names already present or repeated in the
				// sequence, so a repeated name gets its style modified once per occurrence.
				if (setStyle != null)
					setStyle(item, _series[name]);
			}
		}

		/// <summary>
		/// 指定したシリーズ名の書式が定義されているかどうかを判定します。
		/// </summary>
		/// <param name="seriesName">判定するシリーズ名です。</param>
		/// <returns>定義済みである場合は <see langword="true"/> 、定義されていない場合は <see langword="false"/> です。</returns>
		public bool ContainsSeries(string seriesName)
		{
			return _series.ContainsKey(seriesName);
		}

		/// <summary>
		/// 指定したシリーズ名のプロット順序を取得します。
		/// </summary>
		/// <param name="seriesName">判定するシリーズ名です。</param>
		/// <returns>プロット順序です。</returns>
		public int GetSeriesIndex(string seriesName)
		{
			// Called only for its side effect of adding an unknown series, so IndexOf finds the
			// name.
			GetSeriesStyle(seriesName);
			var index = _series.IndexOf(seriesName);
			return index;
		}

		/// <summary>
		/// 指定したシリーズ名における総合の書式を取得します。
		/// </summary>
		/// <param name="seriesName">判定するシリーズ名です。</param>
		/// <param name="sub">細線であるかどうかの値です。</param>
		/// <param name="trans">半透明で描画するかどうかの値です。</param>
		/// <returns>総合の書式です。</returns>
		public FigureStyle GetSeriesStyle(string seriesName, bool sub = false, bool trans = false)
		{
			// Null, empty and whitespace names all share the series key "-".
			if (string.IsNullOrWhiteSpace(seriesName))
				seriesName = "-";
			var legend = LegendStyle.Clone();
			// A missing series is added with an index from the current count, then filled from the
			// cloned legend style.
			var style = _series.ElementAtOrDefault(seriesName, null);
			if (style == null)
			{
				var c = _series.Count;
				style = _series[seriesName] = new FigureStyle();
				style.Pen.SetIndex((PenIndexType)c, c);
				style.SetIndex((FigureIndexType)c, c);
				style.OverwritedBy(legend);
			}
			// The result is the cloned legend style overlaid with the series style. The width is
			// then forced per chart type: 2 for radar types and 0.2 for all others, replacing any
			// width set on the series.
			legend = legend.OverwritedBy(style);
			switch (Type & ChartTypeCoreMask)
			{
				case ChartType.Lader:
				case ChartType.FilledLader:
					// Lader
					legend.Pen.TotalWidth = 2;
					break;

				default:
					legend.Pen.TotalWidth = 0.2f;
					break;
			}

			// Sub lines are a quarter as wide; for a non-radar chart, 0.2 becomes 0.05. A missing
			// or single-value dash pattern becomes {1, 3}. Otherwise every odd-position entry is
			// tripled, so {2, 1} becomes {2, 3}.
			if (sub)
			{
				// Sub
				legend.Pen.TotalWidth /= 4;
				if (legend.Pen.DashPattern == null || legend.Pen.DashPattern.Count() == 1)
					legend.Pen.DashPattern = new[] { 1f, 3f };
				else
					legend.Pen.DashPattern = legend.Pen.DashPattern.Select((v, i) => ((i & 1) == 1) ? v * 3 : v).ToArray();
			}

			// Translucent drawing lowers the alpha through AddRgbA only when a brush color is set.
			if (trans)
			{
				// transparent
				if (legend.Brush.Color != null)
					legend.Brush.Color = legend.Brush.Color.Value.AddRgbA(0, 0, 0, -224);
			}

			return legend;
		}

		internal ChartAxesItems<ChartAxialFormat> AxesForDraw
		{
			get { return _axes_non_null_surroundings; }
		}
		internal ChartAxesItems<ChartAxialFormat> Axes
		{
			get { return _axes_non_null; }
		}

		/// <summary>
		/// Every listed axis is created if absent, then every other axis format is removed from
		/// _axes. ToArrayCast materializes columns so the repeated Contains checks don't enumerate
		/// the caller's sequence again.
		/// </summary>
		internal void SetAxes(IEnumerable<ChartAxisType> columns)
		{
			Checker.ArgumentNotNull(columns);
			columns = columns.ToArrayCast();
			foreach (var type in columns)
				_axes_non_null.Get(type);
			var except = _axes.SelectKey().Where(key => !columns.Contains(key)).ToArray();
			foreach (var item in except)
				_axes.Remove(item);
		}

		/// <summary>
		/// 依頼された列だけ現在の描画領域を等分します。
		/// </summary>
		/// <returns>等分された矩形の列挙です。</returns>
		public IEnumerable<RectangleF> DivideArea(int count, bool divideVertically)
		{
			// Each rectangle's offset is read from AreaMargin when the lazy sequence is
			// enumerated, while the width or height is fixed at the call. With margin 80×20, size
			// 400×300 and count 4 split vertically, the width is 100 and the rectangles start at x
			// = 80, 180, 280 and 380, each 300 tall at y = 20.
			Checker.ArgumentTrue(0 < count);
			if (divideVertically)
			{
				var width = AreaSize.Width / count;
				return Enumerable.Range(0, count).Select(i => { var p = AreaMargin; return new RectangleF(p.Width + width * i, AreaMargin.Height, width, AreaSize.Height); });
			}
			else
			{
				// Area.Height equals AreaSize.Height, so count 3 gives strips 100 high at y = 20,
				// 120 and 220.
				var height = Area.Height / count;
				return Enumerable.Range(0, count).Select(i => { var p = AreaMargin; return new RectangleF(p.Width, AreaMargin.Height + height * i, AreaSize.Width, height); });
			}
		}

		/// <summary>
		/// レーダーチャートの点を取得します。
		/// </summary>
		/// <param name="i">第何成分を取得するかの値です。</param>
		/// <param name="count">成分の数です。</param>
		/// <param name="scale">結果として出てくる値に対して乗算する値です。</param>
		/// <returns>出てくる値です。</returns>
		public PointF LaderPoint(int i, int count, float scale)
		{
			// The outer point lies on the ellipse inscribed in Area. Toward is given the area
			// center, that point and scale to place the value along that spoke.
			var op = LaderSimplexPoint(i, count);
			var pt = Area.Center().Toward(op, scale);
			return pt;
		}

		private PointF LaderSimplexPoint(int i, int count)
		{
			Checker.ArgumentTrue(2 < count);
			Checker.ArgumentTrue(0 <= i && i < count);
			// The angle starts at π/2 and advances 2π/count per component. With y growing
			// downward, component 0 lands at top center (X + W/2, Y). For count 4, component 1 has
			// cos = −1 and sin = 0, giving (X + W, Y + H/2), the right middle, so components run
			// clockwise.
			var rad = i * (float)Math.PI * 2 / count + (float)Math.PI / 2;
			var pt = new PointF((float)((1 - Math.Cos(rad)) * Area.Width / 2) + Area.X, (float)((1 - Math.Sin(rad)) * Area.Height / 2) + Area.Y);
			return pt;
		}

		/// <summary>
		/// レーダーチャートのラベルの位置の補正量を取得します。
		/// </summary>
		/// <param name="i">第何成分を取得するかの値です。</param>
		/// <param name="count">成分の数です。</param>
		/// <param name="size">文字列を囲んでいる矩形の大きさです。</param>
		/// <returns>出てくる値です。</returns>
		public SizeF LaderLabelOffset(int i, int count, SizeF size)
		{
			Checker.ArgumentTrue(0 < size.Width);
			Checker.ArgumentTrue(2 < count);
			Checker.ArgumentTrue(0 <= i && i < count);
			// The horizontal shift is −cos·width/16, and the vertical shift is ±height, chosen by
			// the sign of −sin + 0.5. Component 0 has −sin = −1, giving −0.5, so its label moves
			// up by its height with no horizontal shift. For count 4, component 1 moves right by
			// width/16 and down by its height.
			var rad = i * (float)Math.PI * 2 / count + (float)Math.PI / 2;
			var cos = -Math.Cos(rad);
			var sin = -Math.Sin(rad);

			var offset = new SizeF((float)cos * size.Width / 16, Math.Sign(sin + 0.5) * size.Height);
			return offset;
		}

		public ChartCreator CreateMaker()
		{
			// The 3D types throw NotSupportedException. Conter and Histgram get the filled
			// creator, and every other value, including unlisted ones, gets the plot creator. Each
			// creator receives this instance as its Format.
			switch (Type & ChartTypeCoreMask)
			{
				case ChartType.Lader:
				case ChartType.FilledLader:
					return new ChartCreatorLader() { Format = this };
				
				case ChartType.Plot3D:
				case ChartType.Edge3D:
					throw new NotSupportedException();

				case ChartType.Conter:
				case ChartType.Histgram:
					return new ChartCreatorFilled() { Format = this };

				case ChartType.Plot:
				case ChartType.Line:
				default:
					return new ChartCreatorPlot() { Format = this };
			}
		}

		public override string ToString()
		{
			// Only the option flags appear in the text; type, styles and series are omitted.
			return Options.ToString();
		}
	}
}
