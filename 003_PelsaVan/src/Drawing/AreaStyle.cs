/*
 * AreaStyle holds optional placement settings for a drawn area: size, margin, text alignment, a
 * flip/rotate step and a free rotation angle. Each setting uses a marker to mean "unset":
 * InvlidSize, null or NaN. ResetFieldsCore writes those markers. GetObjectDataCore and the
 * serialization constructor store and read the same five keys. OverwritedByCore layers another
 * style's values over this one. The two RotateFlipAlignment methods use the settings to turn a
 * point and size into a drawing origin or four corners.
 */
using System;
using System.Drawing;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using System.Runtime.Serialization;

namespace PelsaVan.Drawing
{
	[Serializable]
	public sealed class AreaStyle : DrawingStyle<AreaStyle>.Simple
	{
		/// <summary>
		/// These keys link GetObjectDataCore to the serialization constructor, so renaming one
		/// stops stored data from being read back.
		/// </summary>
		const string __size = "Size";
		const string __margin = "Margin";
		const string __align = "Alignment";
		const string __rotation = "Rotation";
		const string __rotation_angle = "RotationAngle";

		private SizeF _size;
		private SizeF _margin;
		private TextAlignment? _align;
		private RotateFlipType? _rotation;
		private double _rotation_angle;

		protected sealed override void ResetFieldsCore()
		{
			_size = DrawingMaterials.InvlidSize;
			_margin = DrawingMaterials.InvlidSize;
			_align = null;
			_rotation = null;
			_rotation_angle = double.NaN;
		}

		protected sealed override void GetObjectDataCore(SerializationInfo info)
		{
			info.AddValue(__size, _size);
			info.AddValue(__margin, _margin);
			info.AddValue(__align, _align);
			info.AddValue(__rotation, _rotation);
			info.AddValue(__rotation_angle, _rotation_angle);
		}

		private AreaStyle(SerializationInfo info, StreamingContext context) : base(info)
		{
			OperationInfoConverter.Get(info, __size, out _size);
			OperationInfoConverter.Get(info, __margin, out _margin);
			OperationInfoConverter.Get(info, __align, out _align);
			OperationInfoConverter.Get(info, __rotation, out _rotation);
			OperationInfoConverter.Get(info, __rotation_angle, out _rotation_angle);
		}

		public AreaStyle()
			: base(null)
		{
			ResetFields();
		}

		protected sealed override void DisposeCore()
		{
		}

		protected sealed override void OverwritedByCore(AreaStyle wrapper)
		{
			// A wrapper value replaces this one's only if it is set; for example, a wrapper with a
			// null Alignment keeps this style's Alignment.
			Size = wrapper.Size.IsValid() ? wrapper.Size : Size;
			Margin = wrapper.Margin.IsValid() ? wrapper.Margin : Margin;
			Alignment = wrapper.Alignment ?? Alignment;
			Rotation = wrapper.Rotation ?? Rotation;
			RotationAngle = wrapper.RotationAngle.Valid(RotationAngle);
		}

		protected sealed override bool EqualsCore(AreaStyle other)
		{
			return DrawingMaterials.Equals(Size, other.Size) &&
				DrawingMaterials.Equals(Margin, other.Margin) &&
					DrawingMaterials.Equals(RotationAngle, other.RotationAngle) && Alignment == other.Alignment && Rotation == other.Rotation;
		}

		protected sealed override int GetHashCodeCore()
		{
			// Margin is shifted so that an equal Size and Margin do not cancel each other out
			// under XOR.
			return Size.GetHashCode() ^ (Margin.GetHashCode() << 1) ^ Rotation.GetHashCode() ^
				RotationAngle.GetHashCode() ^ Alignment.GetHashCode();
		}

		public SizeF Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public SizeF Margin
		{
			get { return _margin; }
			set { _margin = value; }
		}

		public RectangleF Bound
		{
			// Margin serves as the rectangle's location: a Margin of (5,10) and a Size of (20,30)
			// give a 20x30 rectangle at (5,10).
			get { return new RectangleF(Margin.ToPointF(), Size); }
			set { Margin = value.Location.Size();Size = value.Size; }
		}

		public TextAlignment? Alignment
		{
			get { return _align; }
			set { _align = value; }
		}

		public RotateFlipType? Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}

		public double RotationAngle
		{
			get { return _rotation_angle; }
			// Any value rejected by IsNormal is stored as NaN, the unset marker.
			set { _rotation_angle = value.IsNormal() ? value : double.NaN; }
		}

		public bool NoneRotation
		{
			get { return NoneAngleRotation && (Rotation ?? RotateFlipType.RotateNoneFlipNone) == RotateFlipType.RotateNoneFlipNone; }
		}

		public bool NoneAngleRotation
		{
			// The angle counts as no rotation when it is unset or nearly zero.
			get { return !_rotation_angle.IsNormal() || OperationInfoDouble.Info.MayEquals(_rotation_angle, 0); }
		}

		public void RotateFlipAlignment(ref float x, ref float y, ref SizeF size)
		{
			x = x.IsNormal() ? x : 0;
			y = y.IsNormal() ? y : 0;
			// If the given size is invalid, this style's Size is used, then SizeF.Empty.
			size = size.IsValid() ? size : Size.IsValid() ? Size : SizeF.Empty;
			var align = Alignment ?? default(TextAlignment);
			var rot = Rotation ?? RotateFlipType.RotateNoneFlipNone;
			// The size goes through the flip step before Align, so alignment works on the flipped
			// dimensions.
			size = rot.RotateFlip(size);
			align.Align(size, ref x, ref y);

			// Margin is added after alignment, so it moves the aligned point; a margin component
			// rejected by IsNormal is skipped.
			if (Margin.Width.IsNormal())
				x += Margin.Width;

			if (Margin.Height.IsNormal())
				y += Margin.Height;
		}

		public void RotateFlipAlignmentRotAngle(
			float x, float y, SizeF size,
			out PointF topLeft, out PointF topRight, out PointF bottomRight, out PointF bottomLeft)
		{
			x = x.IsNormal() ? x : 0;
			// vx and vy receive the aligned point while x and y keep the anchor, so the corners
			// become offsets that rotate around the anchor.
			var vx = x;
			y = y.IsNormal() ? y : 0;
			var vy = y;
			size = size.IsValid() ? size : Size.IsValid() ? Size : SizeF.Empty;
			var align = Alignment ?? default(TextAlignment);
			var rot = Rotation ?? RotateFlipType.RotateNoneFlipNone;
			size = rot.RotateFlip(size);
			align.Align(size, ref vx, ref vy);

			float tlx = vx - x, tly = vy - y;//TopLeft
			float trx = vx - x, try_ = vy - y;//TopRight
			float blx = vx - x, bly = vy - y;//BottomLeft
			float brx = vx - x + size.Width, bry = vy - y + size.Height;//BottomRight

			// When RotateXYChanging is true, height is added to the top-right corner and width to
			// the bottom-left, which swaps their usual offsets.
			if (rot.RotateXYChanging())
			{
				try_ += size.Height;
				blx += size.Width;
			}
			else
			{
				trx += size.Width;
				bly += size.Height;
			}
			// Math.Cos and Math.Sin read the angle as radians; 0 is the fallback given to Valid.
			double angle = RotationAngle.Valid(0d);
			float cosA = (float)Math.Cos(angle), sinA = (float)Math.Sin(angle);

			// Margin moves the pivot only after the offsets are fixed, so it shifts the rotated
			// corners without changing the angle.
			if (Margin.Width.IsNormal())
				x += Margin.Width;

			if (Margin.Height.IsNormal())
				y += Margin.Height;

			// This is a standard 2D rotation: an offset of (10,0) at an angle of π/2 becomes
			// (0,10), which is then added to the pivot.
			topLeft = new PointF(x + (cosA * tlx - sinA * tly), y + (sinA * tlx + cosA * tly));
			topRight = new PointF(x + (cosA * trx - sinA * try_), y + (sinA * trx + cosA * try_));
			bottomLeft = new PointF(x + (cosA * blx - sinA * bly), y + (sinA * blx + cosA * bly));
			bottomRight = new PointF(x + (cosA * brx - sinA * bry), y + (sinA * brx + cosA * bry));
		}
	}
}
