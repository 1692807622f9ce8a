/*
 * Holds the formatting for one chart axis: option flags, a label offset, a number format, and two
 * FigureStyle instances. The Default style drives the main axis line and the axis label, and the
 * Scale style drives the scale lines and the value labels. A ChartFormat owner builds the axis
 * from a FormatData struct and gets one back through ToData, so the two form a round trip for
 * persistence. Each Drawing method asks the owner for its base pen or text style and layers this
 * axis's style over it.
 */
namespace PelsaVan.Drawing
{
	using System;
	using System.Drawing;

	using PelsaVan.ComponentModel;
	using PelsaVan.Runtime.Serialization;
	using PelsaVan.Text;

	[ Serializable ]
	public sealed class ChartAxialFormat: PelsaVanCore.NonElement, IDisposable
	{
		#region Relation With ChartFormat

		internal FormatData
			ToData ()
		{
			// Packs the current state into the serializable struct; the number format is wrapped
			// so it can be stored and later read back through its Item property in the
			// constructor.
			FormatData	data = new FormatData {
				Options		= Options,
				LabelOffset	= LabelOffset,
				NumberFormat= SerializableFunction.ToSerializable( NumberFormat ),
				DefaultStyle= Default,
				ScaleStyle	= Scale
			};

			return	data;
		}

		internal
		ChartAxialFormat (ChartFormat owner, FormatData data = default(FormatData))
		{
			_owner	= owner;

			_options		= data.Options;
			_label_offset	= data.LabelOffset;
			// A default FormatData has a null NumberFormat, so a newly created axis falls back to
			// NumberFormats.DefaultFloat.
			_number_format	= data.NumberFormat?.Item ?? NumberFormats.DefaultFloat;
			// Both styles start empty and then take whatever the stored styles define. This object
			// owns the two instances and releases them in Dispose.
			TypeInference.SetNew( out _default );
			TypeInference.SetNew( out _scale );
			_default.OverwritedBy( data.DefaultStyle );
			_scale.OverwritedBy( data.ScaleStyle );
		}

		#endregion

		#region Essential Part

		private ChartAxialFormatOptions _options;

		private PointF	_label_offset;

		private NumberFormat _number_format;

		private readonly FigureStyle	_default, _scale;

		private readonly ChartFormat	_owner;

		public void Dispose ()
		{
			_default.Dispose();

			_scale.Dispose();
		}

		#endregion

		#region Property

		public ChartAxialFormatOptions Options { get { return _options; } set { _options = value; } }


		public PointF LabelOffset { get { return _label_offset; } }


		/// <summary>
		/// Assigning null keeps the current format, so this property never leaves the field null.
		/// </summary>
		public NumberFormat NumberFormat { get { return _number_format; } set { _number_format = value ?? _number_format; } }

		#endregion

		#region Additional Information

		public FigureStyle Default { get { return _default; } }


		public FigureStyle Scale { get { return _scale; } }


		public PenStyle	DrawingMainLine ()
		{
			// The owner's axis pen is the base and Default.Pen is layered over it, so values set
			// on this axis win.
			PenStyle	pen = _owner.DrawingAxesLine().OverwritedBy( Default.Pen );

			// Black applies only when neither the owner's pen nor Default.Pen set a color.
			if( !pen.Brush.Color.HasValue )
				pen.Brush.Color	= Color.Black;

			return	pen;
		}


		public PenStyle	DrawingScaleLine ()
		{
			PenStyle	pen = _owner.DrawingScaleLine().OverwritedBy( Scale.Pen );

			if( !pen.Brush.Color.HasValue )
				pen.Brush.Color	= Color.LightGray;

			return	pen;
		}


		public TextStyle DrawingLabel () { return	_owner.DrawingAxisLabel().OverwritedBy( Default.Text ); }


		public TextStyle DrawingValueLabel () { return	_owner.DrawingValueLabel().OverwritedBy( Scale.Text ); }

		#endregion

		public override string ToString () { return	Options.ToString(); }

		[ Serializable ]
		internal struct FormatData
		{
			public ChartAxialFormatOptions
					Options;

			public PointF
					LabelOffset;

			public Serializable<NumberFormat>
					NumberFormat;

			public FigureStyle
					DefaultStyle,
					ScaleStyle;
		}
	}
}
