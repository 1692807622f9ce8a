/*
 * Defines the generic base for drawing styles whose fields may be left unset, so that one style
 * can be layered over another with OverwritedBy. Each derived type merges the wrapper's values
 * into its own fields in OverwritedByCore. Derived types must nest under Simple or Extended, which
 * seal the public overrides and route them to the abstract Core methods. Extended adds a chain of
 * additional styles, each held by the one before it. An Extended object that points its additional
 * style at itself marks "no additional style". Styles can be cloned, disposed, and saved to or
 * loaded from XML files named after the type.
 */
namespace PelsaVan.Drawing
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Security.Permissions;

	using PelsaVan.ComponentModel;
	using PelsaVan.IO;
	using PelsaVan.Runtime.Serialization;
    using PelsaVan.Text;

    [ Serializable ]
	[ KnownType( "GetKnownTypes" ) ]
	public abstract class DrawingStyle<T>: PelsaVanCore.ElementValue<T>, IDisposable, ICloneable<T> where T: DrawingStyle<T>, ISerializable, new()
	{
		#region Essential Part

		public abstract	T OverwritedBy (T wrapper);

		public abstract void ResetFields ();


		protected abstract void DisposeCore ();

		protected abstract void ResetFieldsCore ();

		protected abstract void OverwritedByCore (T wrapper);


		protected abstract bool	EqualsCore (T other);

		protected abstract int GetHashCodeCore ();


		protected abstract void GetObjectDataCore ( SerializationInfo info );

		/// <summary>
		/// Called by the data contract serializer through the KnownType attribute, so that the
		/// nullable, array and style types stored in SerializationInfo can be read back.
		/// </summary>
		private static IEnumerable<Type>
			GetKnownTypes ()
		{
			yield return	typeof(FontStyle?);
			yield return	typeof(GraphicsUnit?);
			yield return	typeof(Byte?);
			yield return	typeof(Boolean?);
			yield return	typeof(Color[]);
			yield return	typeof(BrushStyleType);
			yield return	typeof(WrapMode?);
			yield return	typeof(SerializableMethodInfo);
			yield return	typeof(Single[]);
			yield return	typeof(LineCap?);
			yield return	typeof(LineJoin?);
			yield return	typeof(DashCap?);
            yield return typeof(TextAlignment?);
			yield return	typeof(StringFormatFlags?);
			yield return	typeof(RotateFlipType?);
			yield return	typeof(RectangleF);
			yield return	typeof(SizeF);
			yield return	typeof(BrushStyle);
			yield return	typeof(FigureFontStyle);
			yield return	typeof(PenStyle);
			yield return	typeof(TextStyle);
			yield return	typeof(AreaStyle);
		}


		/// <summary>
		/// Because the constructor is private, only the nested Simple and Extended classes can
		/// derive directly from this class.
		/// </summary>
		private
		DrawingStyle () {}


		T	ICloneable<T>.Clone () { return	Clone(); }

		/// <summary>
		/// The copy starts as a fresh T, takes every set value of this style, and then takes the
		/// wrapper's values, so the wrapper wins wherever both styles define a field.
		/// </summary>
		public T
		Clone (T wrapper = null)
		{
			T	style = Activator.CreateInstance<T>();
			style.OverwritedBy( this as T );

			if( wrapper != null )
				style.OverwritedBy( wrapper );

			return	style;
		}


		/// <summary>
		/// ResetFields runs first. For Extended it also drops the additional style, and a derived
		/// ResetFieldsCore can release its own resources there.
		/// </summary>
		public void
		Dispose ()
		{
			ResetFields();
			DisposeCore();
		}

		/// <summary>
		/// Saves this style as XML to a file named after the type plus the given extension,
		/// overwriting any existing file. Returns true when Save gives back a non-null result.
		/// </summary>
		public Boolean
		Export ( String additionalExtension )
		{
			Checker.ArgumentNotNull( additionalExtension, 1, null );

			return	Files.SerialXml<T>()

			.	Save( this as T, Files.InitializerFile( typeof( T ).Name + additionalExtension ), FileOpenOptions.Override, true )
			!= null;
		}

		/// <summary>
		/// Reads a style from the same file name that Export writes for this type and extension.
		/// </summary>
		public static T
		Import ( String additionalExtension )
		{
			Checker.ArgumentNotNull( additionalExtension, 1, null );

			return	Files.SerialXml<T>()

			.	Load( Files.InitializerFile( typeof( T ).Name + additionalExtension ), FileOpenOptions.Unselectable, default(T) );
		}

		#endregion

		#region Additional Information

		public override String ToString () { return	base.ToTypeString(); }

		#endregion

		#region Simple Class

		[ Serializable ]
		public abstract class Simple: DrawingStyle<T>, ISerializable
		{
			#region Approach to DrawingStyle

			/// <summary>
			/// A null wrapper is ignored, and this style itself is returned so calls can be
			/// chained.
			/// </summary>
			public sealed override T OverwritedBy (T wrapper)
			{
				if( wrapper != null )
					OverwritedByCore( wrapper );

				return	this as T;
			}


			public sealed override void ResetFields () { ResetFieldsCore(); }


			public sealed override bool Equals (T other) { return	other == null ? false : EqualsCore( other ); }

			public sealed override int GetHashCode () { return	GetHashCodeCore(); }

			#endregion

			#region Approach to ISerializable

			[ SecurityPermission( SecurityAction.Demand, SerializationFormatter = true ) ]
			void ISerializable.GetObjectData ( SerializationInfo info, StreamingContext context )
			{
				GetObjectDataCore( info );
			}

			private Simple ( SerializationInfo info, StreamingContext context ): this( info ) {}
			/// <summary>
			/// The base constructor ignores the info; each derived deserialization constructor
			/// reads its own fields.
			/// </summary>
			internal Simple ( SerializationInfo info ): base() {}

			#endregion
		}

		#endregion

		#region Extended Class

		[ Serializable ]
		public abstract class Extended: DrawingStyle<T>, ISerializable
		{
			#region Approach to DrawingStyle

			/// <summary>
			/// The wrapper's additional style replaces this one's when the wrapper defines one.
			/// Otherwise the wrapper is also layered onto this style's own defined additional
			/// style, so the change reaches down the chain.
			/// </summary>
			public sealed override T OverwritedBy (T wrapper)
			{
				if( wrapper != null ) {
					OverwritedByCore( wrapper );

					var	extension	= wrapper as Extended;

					if( extension.AdditionalStyleDefined ) {
						AdditionalStyle	= extension.AdditionalStyle;
					}
					else if( AdditionalStyleDefined && AdditionalStyle != null ) {
						AdditionalStyle.OverwritedBy( wrapper );
					}
				}

				return	this as T;
			}


			public sealed override void ResetFields ()
			{
				ResetFieldsCore();

				AdditionalStyleDefined	= false;
			}


			/// <summary>
			/// Two styles are equal only when their core fields, their defined flags and their
			/// defined additional styles all match. Object.Equals treats two nulls as equal.
			/// </summary>
			public sealed override bool Equals (T other)
			{
				var	extensiion	= other as Extended;

				if( extensiion == null )	return	false;

				Boolean	result	= EqualsCore( other );
				result	&=	AdditionalStyleDefined == extensiion.AdditionalStyleDefined;
				result	&=	Equals( DefinedAdditionalStyle, extensiion.DefinedAdditionalStyle );

				return	result;
			}


			/// <summary>
			/// The additional style's hash is shifted before the xor so that it does not cancel
			/// against an equal core hash.
			/// </summary>
			public sealed override int GetHashCode ()
			{
				Int32	hash	= GetHashCodeCore();
				hash	^=	AdditionalStyleDefined.GetHashCode();

				if( DefinedAdditionalStyle != null )
					hash	^=	DefinedAdditionalStyle.GetHashCode() << 1;

				return	hash;
			}

			#endregion

			#region Approach to ISerializable

			/// <summary>
			/// The additional style is written only when it is defined; the deserialization
			/// constructor reads it under the same condition.
			/// </summary>
			[ SecurityPermission( SecurityAction.Demand, SerializationFormatter = true ) ]
			void ISerializable.GetObjectData ( SerializationInfo info, StreamingContext context )
			{
				GetObjectDataCore( info );

				info.AddValue( nameof(AdditionalStyleDefined), AdditionalStyleDefined );
				if( AdditionalStyleDefined ) {
					info.AddValue( nameof(AdditionalStyle), _additional );
				}
			}

			/// <summary>
			/// Starting with _additional pointing at this means "undefined" until the stored flag
			/// says otherwise.
			/// </summary>
			private Extended ( SerializationInfo info, StreamingContext context )
			{
				_additional	= this as T;

				if( info == null )	return;

				var	defined	= OperationInfoConverter.Get<Boolean>( info, nameof(AdditionalStyleDefined) );

				if( defined ) {
					OperationInfoConverter.Get<T>( info, nameof(AdditionalStyle), out _additional );
				}
			}
			internal Extended ( SerializationInfo info ): this( info, new StreamingContext() ) {}

			#endregion

			#region Additional Style

			private T	_additional;


			/// <summary>
			/// Defined means _additional is anything other than this object, including null.
			/// </summary>
			public Boolean
			AdditionalStyleDefined
			{
				get
				{
					return	!Object.ReferenceEquals( AdditionalStyle, this );
				}

				set
				{
					// Setting true on an undefined style stores null, which counts as defined but
					// empty.
					if( value ) {
						if( !AdditionalStyleDefined ) {
							AdditionalStyle	= default(T);
						}
					}
					else {
						// Setting false disposes any stored additional style through the
						// AdditionalStyle setter, then restores the self reference.
						if( AdditionalStyleDefined ) {
							AdditionalStyle	= default(T);
							_additional	= this as T;
						}
					}
				}
			}


			/// <summary>
			/// The setter copies and never shares the given style. It merges into an existing
			/// defined style, or stores value.Clone() otherwise. Assigning null disposes a defined
			/// style and leaves a defined but empty slot.
			/// </summary>
			public T
			AdditionalStyle
			{
				get { return	_additional; }

				set
				{
					if( value == null ) {
						if( AdditionalStyleDefined && _additional != null ) {
							_additional.Dispose();
						}
						_additional	= default(T);
					}
					else if( AdditionalStyleDefined && _additional != null ) {
						_additional.OverwritedBy( value );
					}
					else {
						_additional	= value.Clone();
					}
				}
			}


			/// <summary>
			/// With no argument, a new T is filled with this style's core fields only. The result
			/// is attached to the last style in the chain, and the stored copy is returned rather
			/// than the argument.
			/// </summary>
			public T
			AddStyle ( T addition = default(T) )
			{
				if( addition == null ) {
					addition	= new T();
					addition.OverwritedByCore( this as T );
				}

				var	source	= DefinedStyles().LastOrDefault() as Extended;

				source.AdditionalStyle	= addition;

				return	source.AdditionalStyle;
			}


			/// <summary>
			/// Yields null for an undefined style, so the self reference never leaks out as a real
			/// additional style.
			/// </summary>
			private T
			DefinedAdditionalStyle
			{
				get
				{
					return	AdditionalStyleDefined ? AdditionalStyle : default(T);
				}
			}


			/// <summary>
			/// The lambdas start at this, continue while the style is non-null, and step to the
			/// defined additional style. The chain therefore ends at the first style whose
			/// additional style is undefined or null.
			/// </summary>
			public IEnumerable<T>
			DefinedStyles ()
			{
				var	retval	=
					Sequence.For( this,
						s => s != null,
						s => s.DefinedAdditionalStyle as Extended )

					.	Select( s => s as T );

				return	retval;
			}

			#endregion
		}

		#endregion
	}
}
