/*
 * Builds 3D chart images from tabular or mapped data. ChartCreator3D pairs each data selector with
 * an X, Y or Z axis and builds an AxesConnection from them. VisualizerCore then creates a
 * Graphics3D: it copies the stored view parameters into it and sizes it to the chart area.
 * Draw3DCore queues lines, plots, text and per-series polylines in scaled 0..1 coordinates,
 * SetAxis draws the three axes, and an AdditionalDraw callback lays out the remaining chart items.
 * Graphics3DParameters holds the projection (rotation matrix, center, viewpoint distance, half
 * extents, canvas size and offset, stereo flag), and DrawingPoint maps a 3D point onto the canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace PelsaVan.Drawing
{
	using PelsaVan.Analysis;
	using PelsaVan.Collections;
	using PelsaVan.Data;
	using PelsaVan.Numerics;
	using PelsaVan.Numerics.Matrixes;
	using PelsaVan.Text;


    /// <summary>グラフのイメージを生成します。</summary>
	[Serializable()]
    public class ChartCreator3D : ChartCreator
    {
		/// <summary>
		/// View settings kept by this creator; VisualizerCore assigns their fields into each new
		/// Graphics3D's parameters before overriding the canvas and extent values.
		/// </summary>
		readonly Graphics3DParameters _parameters = new Graphics3DParameters();
		/// <summary>
		/// Upper bound on how many records Draw3DCore reads, through Take.
		/// </summary>
		int _plot_limit = 10000;


		public ChartCreator3D()
		{
			_parameters.SetDefaultType(Graphics3DParameters.DefaultType.ParallelProjectionVerticalZ);
		}

		public int PlotCountLimit
		{
			get
			{
				return _plot_limit;
			}
			set
			{
				_plot_limit = value.LimitMin(1);
			}
		}

		public Graphics3DParameters ParametersFor3DVision
		{
			get
			{
				return _parameters;
			}
		}


		/// <summary>
		/// Anything without value columns for all of X, Y and Z goes to the invalid-data drawing.
		/// Otherwise the whole 3D scene, including its items, is drawn through the Graphics3D, and
		/// None is returned.
		/// </summary>
		protected internal sealed override ChartDrawingItems DrawCore(Graphics2D g, AxesConnection data, bool draw)
		{
			Checker.ArgumentNotNull(g);
			Checker.ArgumentNotNull(data);

			if (!data.ContainsValueColumn(ChartAxisType.X) || !data.ContainsValueColumn(ChartAxisType.Y) || !data.ContainsValueColumn(ChartAxisType.Z))
			{
				return DrawCoreInvalidData(g, draw);
			}

			if (draw)
			{
				var g3 = VisualizerCore(data);
				g3.Draw(g, true);
			}

			return ChartDrawingItems.None;
		}


		/// <summary>
		/// Uses record indices 0 to RecordCount - 1 as the data items. One DataRecord from
		/// GetRecord(0) is reused and repositioned through RecordIndex before each recordStyle
		/// call, so the callback sees the current row only during that call. It is fetched only
		/// when recordStyle is given.
		/// </summary>
		public Graphics3D Visualizer(DataTableCore table, Action<DataRecord, FigureStyle> recordStyle = null)
		{
			Checker.ArgumentNotNull(table);

            Action<int, FigureStyle> visitorAction = null;
            if (recordStyle != null)
			{
                var visitor = table.GetRecord(0);
                visitorAction = delegate(int i, FigureStyle style)
                {
                    visitor.RecordIndex = i;
                    recordStyle(visitor, style);
                };
			}
            return this.Visualizer(Enumerable.Range(0, table.RecordCount), visitorAction, table.Columns.Select(c => TypeInference.ReturnAs<IDataSelectorFrom<int>>(c)).ToArray());
		}

        public Graphics3D Visualizer<T>(IEnumerable<T> data, Action<T, FigureStyle> styles, params IDataSelectorFrom<T>[] selectors)
        {
			Checker.ArgumentNotNull(selectors);

            return this.Visualizer(data, selectors, styles);
        }

        public Graphics3D Visualizer<T>(IEnumerable<T> data, IEnumerable<IDataSelectorFrom<T>> selectors, Action<T, FigureStyle> styles = null)
        {
            Checker.ArgumentNotNull(selectors);

            // The axis comes from the selector's Auxiliary information value when present,
            // otherwise from its Name, converted to ChartAxisType with ChartAxisType.Default as
            // the fallback.
            Func<IDataSelectorFrom<T>, ChartAxisType> select_axis = delegate(IDataSelectorFrom<T> s)
            {
                return (s.GetInformationValue(DataHeadKeys.Auxiliary) ?? s.Name).To<ChartAxisType>(ChartAxisType.Default);
            };

            var dataList = selectors.Where().ZipKey(select_axis).ToArray();

            AxesConnectionImpl<T> dataFrom = MakeAxesConnection(data, dataList, styles);
            var result = VisualizerCore(dataFrom);

            return result;
        }

        private Graphics3D VisualizerCore<T>(IEnumerable<T> data, Action<T, FigureStyle> styles, params KeyValuePair<ChartAxisType, IDataSelectorFrom<T>>[] dataList)
        {
            Checker.ArgumentNotNull(dataList);

            AxesConnectionImpl<T> dataFrom = MakeAxesConnection(data, dataList, styles);
            var result = VisualizerCore(dataFrom);

            return result;
        }


        /// <summary>
        /// DrawingInitialize runs first, before Format and AxesForDraw are read. The logical width
        /// is fixed at 1 and the height follows the area's ratio, so a 600 by 300 area gives Height
        /// 0.5. The canvas width 600 then spans x from -1 to 1 around the Center at 0.5.
        /// </summary>
        internal Graphics3D VisualizerCore(AxesConnection data)
		{
			DrawingInitialize();

			var g3 = new Graphics3D();
			g3.Parameters.SetValues(ParametersFor3DVision);

			g3.Parameters.CampusWidth = (float)(Format.Area.Width);
			g3.Parameters.CampusOffset = new SizeF((float)(Format.Area.X), (float)(Format.Area.Y));

			g3.Parameters.Width = 1;
			g3.Parameters.Height = (1d * Format.Area.Height / Format.Area.Width);
			g3.Parameters.Center = new SpatialVector(0.5, 0.5, 0.5);


			// Data is queued before SetAxis draws the axes; the items returned are captured by the
			// AdditionalDraw callback below.
			ChartDrawingItems drawingItems = Draw3DCore(g3, data, true);

			SetAxis(g3);

            // The callback starts from the edge point it is given; DrawItems widens maxWidth and
            // maxHeight by ref, and the result is returned as the size used.
            g3.AdditionalDraw += delegate(Graphics2D g, PointF edge)
            {
                float maxHeight = edge.Y;
                float maxWidth = edge.X;

                DrawItems(drawingItems, g, null, ref maxHeight, ref maxWidth);

                return new SizeF(maxWidth, maxHeight);
            };


			return g3;
		}


		/// <summary>
		/// Builds the axis connection once from the records and selectors, then hands it and the
		/// records to ImageCreator3DImpl.
		/// </summary>
		public ImageCreator3D<T> ToImageCreator3D<T>(IEnumerable<T> records, Action<T, FigureStyle> styles, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<T>>> selectors)
		{
			Checker.ArgumentNotNull(records);
			Checker.ArgumentNotNull(selectors);
			
			AxesConnectionImpl<T> axisConnection = MakeAxesConnection(records, selectors, styles);
			var r = new ImageCreator3DImpl<T>(this, axisConnection, records);

			return r;
		}

		public ImageCreator3D<T> ToImageCreator3D<T, TSource>(IEnumerable<T> records, Func<IEnumerable<T>, IEnumerable<TSource>> selector, Action<TSource, FigureStyle> styles, IEnumerable<KeyValuePair<ChartAxisType, IDataSelectorFrom<TSource>>> selectors)
		{
			Checker.ArgumentNotNull(records);
			Checker.ArgumentNotNull(selector);
			Checker.ArgumentNotNull(selectors);

			// The selector is applied to records here to build the connection, and it is also
			// passed on to the image creator together with the untransformed records.
			AxesConnectionImpl<TSource> axisConnection = MakeAxesConnection(selector(records), selectors, styles);
			var r = new ImageCreator3DImpl<TSource, T>(this, axisConnection, records, selector);
			return r;
		}



		/// <summary>
		/// The origin is where value 0 falls on each axis scale, clamped to [0, 1], so a
		/// ValueToScale(0) of 1.4 puts that coordinate at 1. Each axis runs from 0 to 1 along its
		/// own direction through that origin. It is given the offsets from the origin to both ends
		/// of the two other axes, each tagged with that axis's type, in cyclic order: X gets Y then
		/// Z, Y gets Z then X, Z gets X then Y.
		/// </summary>
		private void SetAxis(Graphics3D g)
		{
			ChartAxis xAxis = AxesForDraw.X();
			ChartAxis yAxis = AxesForDraw.Y();
			ChartAxis zAxis = AxesForDraw.Z();
			SpatialVector origin_ = new SpatialVector(
                    TypeInference.Limit((float)xAxis.ValueToScale(0), 0, 1),
                    TypeInference.Limit((float)yAxis.ValueToScale(0), 0, 1),
                    TypeInference.Limit((float)zAxis.ValueToScale(0), 0, 1));
			const double scale_end = 1;

			SpatialVector xEnd = origin_.Change(SpatialIndex.X, scale_end);
			SpatialVector yEnd = origin_.Change(SpatialIndex.Y, scale_end);
			SpatialVector zEnd = origin_.Change(SpatialIndex.Z, scale_end);

			SpatialVector xBegin = origin_.Change(SpatialIndex.X, 0);
			SpatialVector yBegin = origin_.Change(SpatialIndex.Y, 0);
			SpatialVector zBegin = origin_.Change(SpatialIndex.Z, 0);

			xAxis.Draw(g, xBegin, xEnd,
                        TypeInference.Cache(yAxis.Type).WithValue(yEnd - origin_),
                        TypeInference.Cache(yAxis.Type).WithValue(yBegin - origin_), 
                        TypeInference.Cache(zAxis.Type).WithValue(zEnd - origin_), 
                        TypeInference.Cache(zAxis.Type).WithValue(zBegin - origin_)
                );
			yAxis.Draw(g, yBegin, yEnd, 
                        TypeInference.Cache(zAxis.Type).WithValue(zEnd - origin_), 
                        TypeInference.Cache(zAxis.Type).WithValue(zBegin - origin_),
                        TypeInference.Cache(xAxis.Type).WithValue(xEnd - origin_),
                        TypeInference.Cache(xAxis.Type).WithValue(xBegin - origin_)
                );
			zAxis.Draw(g, zBegin, zEnd,
                        TypeInference.Cache(xAxis.Type).WithValue(xEnd - origin_),
                        TypeInference.Cache(xAxis.Type).WithValue(xBegin - origin_),
                        TypeInference.Cache(yAxis.Type).WithValue(yEnd - origin_),
                        TypeInference.Cache(yAxis.Type).WithValue(yBegin - origin_)
                );
		}


		protected virtual ChartDrawingItems Draw3DCore(Graphics3D g, AxesConnection data, bool draw)
		{
			// CheckPlotOptions decides which parts are drawn and may supply the per-series point
			// dictionary; a null dictionary means no series lines.
			var r = CheckPlotOptions<SpatialVector>(data, true, out bool plot_off, out bool line_off, out bool text, out bool special, out bool line_list, out Dictionary<string, List<SpatialVector>> temp_line_each_series, out Dictionary<string, List<SpatialVector>> temp_line_each_data);

			if (!draw)
			{
				return r;
			}


			ChartAxis xAxis = AxesForDraw.X();
			ChartAxis yAxis = AxesForDraw.Y();
			ChartAxis zAxis = AxesForDraw.Z();
			// Only the first _plot_limit records are used. Coordinates go through each axis's
			// ValueToScale, so they are in the scaled space that SetAxis and VisualizerCore's
			// Center of 0.5 assume.
			foreach (ConnectedRecord data_ in data.GetRecords().Take(_plot_limit))
			{
				if (!line_off)
				{
                    SpatialVector start = new SpatialVector(xAxis.ValueToScale(data_.Values.LineStartX), yAxis.ValueToScale(data_.Values.LineStartY), zAxis.ValueToScale(data_.Values.LineStartZ));
                    SpatialVector end = new SpatialVector(xAxis.ValueToScale(data_.Values.LineEndX), yAxis.ValueToScale(data_.Values.LineEndY), zAxis.ValueToScale(data_.Values.LineEndZ));

                    // A segment is skipped when either end has a NaN coordinate.
                    if (!start.IsNaN && !end.IsNaN)
                    {
                        g.AddLineData(start, end, data_.Style.Pen);
                    }
                }

				// The point is needed when plotting, when labelling, or when it is collected for
				// series lines; a NaN point is dropped from all three.
				if (!plot_off || text || temp_line_each_series != null)
				{
					SpatialVector point = new SpatialVector(xAxis.ValueToScale(data_.Values.X), yAxis.ValueToScale(data_.Values.Y), zAxis.ValueToScale(data_.Values.Z));

					if (!point.IsNaN)
					{
						if (temp_line_each_series != null)
						{
							// Points are grouped by series name in record order, which later fixes
							// the order of their connecting segments.
							var series = data_.Texts.Series;
							if (!temp_line_each_series.ContainsKey(series))
							{
								temp_line_each_series[series] = new List<SpatialVector>();
							}
							temp_line_each_series[series].Add(point);
                        }

						if (!plot_off)
						{
							var w = (float)(data_.Values.PlotWidth);
							var h = (float)(data_.Values.PlotHeight);
							// The record's own PlotWidth and PlotHeight replace the style's area
							// size through TypeInference.Valid, which also takes the style's
							// current values. The text branch below repeats this, so the size is
							// set even when plotting is off.
							data_.Style.Area.Size = new SizeF(TypeInference.Valid(w, data_.Style.Area.Size.Width), TypeInference.Valid(h, data_.Style.Area.Size.Height));

							g.AddPlotData(point, data_.Style);
						}

						if (text)
						{
							var w = (float)(data_.Values.PlotWidth);
							var h = (float)(data_.Values.PlotHeight);
							data_.Style.Area.Size = new SizeF(TypeInference.Valid(w, data_.Style.Area.Size.Width), TypeInference.Valid(h, data_.Style.Area.Size.Height));

							g.AddTextData(data_.Texts.Default, point, data_.Style.Text);
						}
					}
				}
			}

			if (temp_line_each_series != null)
			{
				var series_list = temp_line_each_series;

				// Series are drawn in the order of Format.GetSeriesIndex, each with its series
				// style's pen.
				foreach (var series2 in series_list.OrderBy(pair => Format.GetSeriesIndex(pair.Key)))
				{
					var style = Format.GetSeriesStyle(series2.Key);
					style.Mode = DrawMode.Default;

					var line_list_work = series2.Value;
					// Each listPair holds entries at offsets 0 and 1, so every drawn segment joins
					// neighbouring points in the series' record order.
					foreach (IDictionary<int, SpatialVector> listPair in line_list_work.ZipOffset(new int[] { 0, 1 }))
					{
						g.AddLineData(listPair[0], listPair[1], style.Pen);
					}
				}
			}

			return r;
		}
	}






	/// <summary>3次元描画における視覚パラメータを記録します。</summary>
	[Serializable()]
	public sealed class Graphics3DParameters : ComponentModel.PelsaVanCore.NonElement
	{
		SpatialMatrix _axis = (SpatialMatrix)1;
		SpatialVector _center = SpatialVector.Zero;
		/// <summary>
		/// Perspective distance; DrawingPoint scales by v / (v - z), so with v = 10 a point at z =
		/// 1 is enlarged by 10/9, and 9999 gives a nearly parallel projection.
		/// </summary>
		double _viewpoint = 10;
		/// <summary>
		/// Half extents in projected units: x from -Width to +Width covers CampusWidth pixels, and
		/// Height sets the vertical range with the same scale.
		/// </summary>
		double _width_h = 2;
		double _height_h = 2;
		float _campus_width = 500;
		SizeF _campus_offset = new SizeF(30, 30);
		bool _stereo = false;

		/// <summary>
		/// Stereo mode puts two canvases side by side with one offset between them, and the offset
		/// is added twice for margins. Canvas 500, offset (30, 30) and equal Width and Height give
		/// (560, 560), or a width of 1090 in stereo.
		/// </summary>
		public PointF MaxPoint()
        {
			PointF max = new PointF(ModeStereo ? 2 * _campus_width + _campus_offset.Width : _campus_width, _campus_width * (float)(_height_h / _width_h)) + _campus_offset + _campus_offset;

			return max;
        }

		/// <summary>
		/// Runs action a second time for the right-hand stereo image. Axis is pitched by -0.5 *
		/// asin(Width / ViewpointDistance), and the offset moves to CampusWidth plus twice the left
		/// offset. Both values are then put back. Nothing happens when stereo is off.
		/// </summary>
		internal void InvokeStereoViewMode(Action action)
        {
			if (!ModeStereo)
            {
				return;
            }

			Checker.ArgumentNotNull(action);

			var axis_before = Axis;
			var offset_before = CampusOffset;
			var angle_r = new SpatialAngle(0, -0.5 * Math.Asin(_width_h / _viewpoint), 0);

			Axis &= angle_r.RotationPitchY;
			CampusOffset = new SizeF(_campus_width + (CampusOffset.Width * 2), CampusOffset.Height);
			action();
			Axis = axis_before;
			CampusOffset = offset_before;
		}

		public SpatialMatrix Axis
		{
			get
			{
				return _axis;
			}
			set
			{
				// Setters on this class ignore invalid input and keep the old value: NaN here, and
				// for the numeric ones below also anything not above 1e-10.
				if (!value.IsNaN)
				{
					_axis = value;
				}
			}
		}

		public SpatialVector Center
		{
			get
			{
				return _center;
			}
			set
			{
				if (!value.IsNaN)
				{
					_center = value;
				}
			}
		}

		public double ViewpointDistance
		{
			get
			{
				return _viewpoint;
			}
			set
			{
                if (!double.IsNaN(value) && value > 0.0000000001d)
                {
                    _viewpoint = value;
                }
			}
		}

		public double Width
		{
			get
			{
				return _width_h;
			}
			set
			{
				if (!double.IsNaN(value) && value > 0.0000000001d)
				{
					_width_h = value;
				}
			}
		}

		public double Height
		{
			get
			{
				return _height_h;
			}
			set
			{
				if (!double.IsNaN(value) && value > 0.0000000001d)
				{
					_height_h = value;
				}
			}
		}

		public float CampusWidth
		{
			get
			{
				return _campus_width;
			}
			set
			{
				if (!float.IsNaN(value) && value > 0.0000000001d)
				{
					_campus_width = value;
				}
			}
		}

		public SizeF CampusOffset
		{
			get
			{
				return _campus_offset;
			}
			set
			{
				if (value.IsValid())
				{
					_campus_offset = value;
				}
			}
		}

        public RectangleF CampusArea
		{
            get
            {
				// The canvas rectangle starts at the offset; its height is CampusWidth scaled by
				// Height / Width, matching DrawingPoint's single scale factor.
				var area = new RectangleF(_campus_offset.Width, _campus_offset.Height, _campus_width, _campus_width * (float)(_height_h / _width_h));
				return area;
			}
		}

        public Size CampusFullSize
		{
			get
			{
				return MaxPoint().Size().ToSize();
			}
		}

		public bool ModeStereo
		{
			get
			{
				return _stereo;
			}
			set
			{
				_stereo = value;
			}
		}


		/// <summary>
		/// Copies all eight fields, including the stereo flag, directly, so the setter checks are
		/// not applied.
		/// </summary>
		public void SetValues(Graphics3DParameters values)
		{
			Checker.ArgumentNotNull(values);

			_axis = values._axis;
			_center = values._center;
			_viewpoint = values._viewpoint;
			_width_h = values._width_h;
			_height_h = values._height_h;
			_campus_width = values._campus_width;
			_campus_offset = values._campus_offset;
			_stereo = values._stereo;
		}

		public enum DefaultType
		{
			Ones = 0,
			ParallelProjectionVerticalZ,
			VerticalZView,
		}

		/// <summary>
		/// Values not listed leave everything unchanged. Ones also resets Width, Height and the
		/// viewpoint, and ParallelProjectionVerticalZ sets only the matrix and a distant viewpoint.
		/// VerticalZView takes its viewpoint from the current Width and Height, for example (2 + 2)
		/// * 5 = 20, so those should be set first.
		/// </summary>
		public void SetDefaultType(DefaultType type)
		{
			switch (type)
			{
				default:
					break;

				case DefaultType.Ones:
					_axis = (SpatialMatrix)1;
					_width_h = 1;
					_height_h = 1;
					_viewpoint = 10;
					break;

				case DefaultType.ParallelProjectionVerticalZ:
					_axis = new SpatialMatrix(-0.4, -0.4, 0.4, 0.7, 0, 0, 0, 0.7, 0);
					_viewpoint = 9999;
					break;

				case DefaultType.VerticalZView:
					_axis = (SpatialMatrix)1;
					_axis &= (new SpatialAngle(135.0 * Math.PI / 180.0, 0, 60.0 * Math.PI / 180.0).Rotation);
					_viewpoint = (_width_h + _height_h) * 5.0;
					break;
			}
		}

		/// <summary>
		/// Moves the point relative to Center, applies the axis matrix, then scales by the
		/// perspective factor, which is also returned as size. Scaling by CampusWidth / 2 / Width
		/// follows, plus the offset. With canvas 500, Width and Height 2, offset (30, 30), factor 1
		/// and onAxis (1, 1, 0), the scale is 125 and the point is (405, 155).
		/// </summary>
		public void DrawingPoint(SpatialVector original, out SpatialVector onAxis, out PointF point, out float size)
		{
			onAxis = original;
			onAxis -= _center;
			onAxis &= _axis;
			size = (float)(_viewpoint / (_viewpoint - onAxis.Z));
            var scaledAxisPointStart = onAxis * size;

            var scale_w = _campus_width / 2 / _width_h;

            // Y is negated because screen y grows downward. Height uses the same scale as width so
            // the aspect ratio matches CampusArea.
            point = new PointF((float)((scaledAxisPointStart.X + _width_h) * scale_w), (float)((-scaledAxisPointStart.Y + _height_h) * scale_w))
                + _campus_offset
                ;
        }

        public sealed override string ToString()
        {
            return ToTypeString();
        }
    }
}
