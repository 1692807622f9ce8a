/*
 * Describes a font as a set of optional values, with null, or NaN for the size, marking a value as
 * unset. This lets it be layered over other font styles and turned into a System.Drawing Font when
 * needed. CreateFont fills unset values from DrawingMaterials.DefaultFont and caches the Font it
 * builds. Every property setter disposes that cache so the next call rebuilds it. Values are
 * persisted through ISerializable under the property names.
 */
using System;
using PelsaVan.ComponentModel;
using System.Runtime.Serialization;

namespace PelsaVan.Drawing
{
	using System.Drawing;

	[ Serializable ]
	public class FigureFontStyle: DrawingStyle<FigureFontStyle>.Simple
	{
		#region Essential Part

		private String		_family_name;
		private Single		_size;

		private FontStyle?	_style;

		private GraphicsUnit?
							_unit;

		private Byte?		_gdi_char_set;

		private Boolean?	_gdi_vertical_font;

		/// <summary>
		/// This GDI+ resource is rebuilt on demand and is never serialized.
		/// </summary>
		[ NonSerialized ]
		private Font		_cache;


		/// <summary>
		/// Disposes the previous Font before replacing it. Called with no argument, it just clears
		/// the cache.
		/// </summary>
		private Font
		SetCache ( Font font = null )
		{
			if( _cache != null )
				_cache.Dispose();

			return	_cache = font;
		}
		#endregion

		#region Approach to Simple

		protected sealed override void
		ResetFieldsCore ()
		{
			_family_name		= null;
			// NaN marks the size as unset, because Single has no null.
			_size				= Single.NaN;
			_style				= null;
			_unit				= null;
			_gdi_char_set		= null;
			_gdi_vertical_font	= null;

			SetCache();
		}


		protected sealed override void
		GetObjectDataCore ( SerializationInfo info )
		{
			// Keys are the property names; the deserialization constructor reads the same keys
			// back.
			info.AddValue( nameof(FamilyName), _family_name );
			info.AddValue( nameof(Size), _size );
			info.AddValue( nameof(Style), _style );
			info.AddValue( nameof(Unit), _unit );
			info.AddValue( nameof(GdiCharSet), _gdi_char_set );
			info.AddValue( nameof(GdiVerticalFont), _gdi_vertical_font );
		}

		private FigureFontStyle ( SerializationInfo info, StreamingContext context ): base( info )
		{
			OperationInfoConverter.Get<String>( info, nameof(FamilyName), out _family_name );
			OperationInfoConverter.Get<Single>( info, nameof(Size), out _size );
			OperationInfoConverter.Get<FontStyle?>( info, nameof(Style), out _style );
			OperationInfoConverter.Get<GraphicsUnit?>( info, nameof(Unit), out _unit );
			OperationInfoConverter.Get<Byte?>( info, nameof(GdiCharSet), out _gdi_char_set );
			OperationInfoConverter.Get<Boolean?>( info, nameof(GdiVerticalFont), out _gdi_vertical_font );

			// The cache is not serialized, so a deserialized style builds its Font on first use.
			_cache	= null;
		}
		#endregion

		#region Approach to ~Simple

		public
		FigureFontStyle (): base( null )
		{
			// All values start unset, so a new style changes nothing when used as a wrapper.
			ResetFields();
		}


		/// <summary>
		/// Nothing is released here because Dispose runs ResetFields first, and ResetFieldsCore
		/// already disposes the cached Font through SetCache.
		/// </summary>
		protected sealed override void
		DisposeCore ()
		{

		}


		protected sealed override void
		OverwritedByCore ( FigureFontStyle wrapper )
		{
			if( wrapper == null )	return;

			FamilyName			= wrapper.FamilyName	?? FamilyName;
			// Size has no null, so it goes through Valid with the current size, in the same way as
			// the ?? merges of the other fields.
			Size				= wrapper.Size.Valid( Size );
			Style				= wrapper.Style			?? Style;
			Unit				= wrapper.Unit			?? Unit;
			GdiCharSet			= wrapper.GdiCharSet	?? GdiCharSet;
			GdiVerticalFont		= wrapper.GdiVerticalFont	?? GdiVerticalFont;
		}


		protected sealed override bool
		EqualsCore ( FigureFontStyle other )
		{
			if( other == null )	return	false;

			// Size is compared through DrawingMaterials.Equals instead of ==, so the NaN case is
			// handled there rather than by float equality.
			Boolean	result	=	FamilyName == other.FamilyName && DrawingMaterials.Equals( Size, other.Size );
			result	&=	Style == other.Style;
			result	&=	Unit == other.Unit;
			result	&=	GdiCharSet == other.GdiCharSet;
			result	&=	GdiVerticalFont == other.GdiVerticalFont;

			return	result;
		}


		protected sealed override int
		GetHashCodeCore ()
		{
			// A null family name hashes as an empty string, and unset nullable fields contribute
			// zero.
			return	( FamilyName ?? "" ).GetHashCode()
			^	Size.GetHashCode()
			^	Style.GetHashCode()
			^	Unit.GetHashCode()
			^	GdiCharSet.GetHashCode()
			^	GdiVerticalFont.GetHashCode();
		}
		#endregion

		#region Property Of FontStyle

		/// <summary>
		/// Each setter clears the cache even when the value does not change.
		/// </summary>
		public String FamilyName { get { return	_family_name; } set { SetCache(); _family_name = value; } }

		public Single Size { get { return	_size; } set { SetCache(); _size = value; } }

		public FontStyle?
			Style { get { return	_style; } set { SetCache(); _style = value; } }

		public GraphicsUnit? Unit { get { return	_unit; } set { SetCache(); _unit = value; } }


		public Byte? GdiCharSet { get { return	_gdi_char_set; } set { SetCache(); _gdi_char_set = value; } }

		public Boolean? GdiVerticalFont { get { return	_gdi_vertical_font; } set { SetCache(); _gdi_vertical_font = value; } }


		/// <summary>
		/// Reading the family builds a Font, with defaults for unset values. Assigning null leaves
		/// the family name unset.
		/// </summary>
		public FontFamily
			Family { get { return CreateFont().FontFamily; } set { FamilyName = null; if( value == null ) return; FamilyName = value.Name; } }


		public Font
			CreateFont ()
			{
				Font	font;
				try
				{
					// The returned Font belongs to this style. It is disposed when any property
					// changes or the style is reset, so callers must not keep it past that or
					// dispose it themselves.
					font	= _cache	?? SetCache( new Font(
											FamilyName	?? DrawingMaterials.DefaultFont.FontFamily.Name,
											Size.Valid( DrawingMaterials.DefaultFont.Size ),
											Style	?? DrawingMaterials.DefaultFont.Style,
											Unit	?? DrawingMaterials.DefaultFont.Unit,
											GdiCharSet	?? DrawingMaterials.DefaultFont.GdiCharSet,
											GdiVerticalFont	?? DrawingMaterials.DefaultFont.GdiVerticalFont ) );
				}
				catch( Exception )
				{
					// If building the Font throws, every value is cleared and the shared default
					// font is returned without being cached.
					ResetFields();

					return	DrawingMaterials.DefaultFont;
				}

				return	font;
			}

		/// <summary>
		/// Copies all six values from an existing Font, so every field becomes set, and each
		/// assignment clears the cache.
		/// </summary>
		public void
			OverwritedBy ( Font font )
			{
				Checker.ArgumentNotNull( font, 1, null );

				FamilyName			= font.FontFamily.Name;
				Size				= font.Size;
				Style				= font.Style;
				Unit				= font.Unit;
				GdiCharSet			= font.GdiCharSet;
				GdiVerticalFont		= font.GdiVerticalFont;
			}
		#endregion
	}
}
