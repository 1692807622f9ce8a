/*
 * Holds settings for writing and reading numbers: a NumberFormatInfo, a style, a field length, a
 * flag for the minimum value, and the symbols used for false, true, the imaginary unit, exponent,
 * pi, sum and product. NumberFormat shows these read-only, NumberFormatEditable makes the same
 * setters public and chainable, and NumberFormats builds ready-made presets. Format hands out a
 * cached read-only copy that is dropped whenever EditableFormat is read. Serialization writes each
 * field under a fixed key and the deserializing constructor reads them back over the defaults set
 * by the private constructor.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using static PelsaVan.Text.TextAlignment;
namespace PelsaVan.Text
{
	[Serializable]
	public partial class NumberFormat : NonElement, ISerializable
	{
		/// <summary>
		/// GetObjectData and the deserializing constructor must use the same keys; "I" and "E" are
		/// written literally in both places and must stay in step.
		/// </summary>
		private const string __arg0_string = "Arg0String";
		private const string __arg1_string = "Arg1String";
		private const string __format = "Format";
		private const string __length = "Length";
		private const string __min_value_is_null = "MinValueIsNull";
		private const string __pi = "Pi";
		private const string __product = "Product";
		private const string __style = "Style";
		private const string __sum = "Sum";
		private string _arg0_string;
		private string _arg1_string;
		private string _e;
		/// <summary>
		/// Never replaced, only changed in place, so every path that takes in outside values copies
		/// them into this object with SetValues.
		/// </summary>
		private readonly NumberFormatInfo _format;
		/// <summary>
		/// Null means no current copy; Format rebuilds it on demand.
		/// </summary>
		private NumberFormatInfo _format_read_only;
		private string _i;
		private int _length;
		private bool _min_value_is_null;
		private string _pi;
		private string _product;
		private ExtendedNumberStyles _style;
		private string _sum;

		#region Constructors
		[SecurityPermission( SecurityAction.Demand, SerializationFormatter = true )]
		void ISerializable.GetObjectData( SerializationInfo info, StreamingContext context )
		{
			info.AddValue( __format,          this._format );
			info.AddValue( __style,           this._style );
			info.AddValue( __length,          this._length );
			info.AddValue( __min_value_is_null, this._min_value_is_null );
			info.AddValue( __arg0_string, this._arg0_string );
			info.AddValue( __arg1_string, this._arg1_string );
			info.AddValue( "I",               this._i );
			info.AddValue( "E",               this._e );
			info.AddValue( __pi,              this._pi );
			info.AddValue( __sum,             this._sum );
			info.AddValue( __product,         this._product );
		}

		protected NumberFormat( SerializationInfo info, StreamingContext context )
			: this()
		{
			// A missing or null entry leaves the blank NumberFormatInfo made by the private
			// constructor.
			var nfo = OperationInfoConverter.Get<NumberFormatInfo>( info, __format );
			if ( nfo != null )
				NumberFormatOptions.SetValues( this._format, nfo );
			OperationInfoConverter.Get<ExtendedNumberStyles>( info, __style, out this._style );
			OperationInfoConverter.Get<int>( info, __length, out this._length );
			OperationInfoConverter.Get<bool>( info, __min_value_is_null, out this._min_value_is_null );
			// Each string field already holds its default from this() when passed by ref.
			OperationInfoConverter.GetNotNull<string>( info, __arg0_string, ref this._arg0_string );
			OperationInfoConverter.GetNotNull<string>( info, __arg1_string, ref this._arg1_string );
			OperationInfoConverter.GetNotNull<string>( info, "I", ref this._i );
			OperationInfoConverter.GetNotNull<string>( info, "E", ref this._e );
			OperationInfoConverter.GetNotNull<string>( info, __pi, ref this._pi );
			OperationInfoConverter.GetNotNull<string>( info, __sum, ref this._sum );
			OperationInfoConverter.GetNotNull<string>( info, __product, ref this._product );
		}

		/// <summary>
		/// Reads the source through its public getters, so Format supplies a read-only copy whose
		/// values are copied into this instance's own _format.
		/// </summary>
		public NumberFormat( NumberFormat copy )
			: this( copy.Format, copy.Style, copy.Length, copy.MinimumIsNull, copy.ArgumentF, copy.ArgumentT, copy.I, copy.E, copy.PI, copy.Sum, copy.Product )
		{
		}

		public NumberFormat(
			NumberFormatInfo format = null,
			ExtendedNumberStyles style = ExtendedNumberStyles.None,
			int length = -1,
			bool minValueIsNull = true,
			string argFalse = null,
			string argTrue = null,
			string image = null,    // Imaginary as "虚時" "虚数" "i", "虚時部" "虚時部分" "虚数部" "虚数部分" "j" ...
			string exponent = null, // Exponent as "e", "ｅ" ...
			string pi = null,       // Pi as "pi", "π" ...
			string sum = null,      // Sum as "sum", "Σ" ...
			string product = null   // Product as "product", "Π" ... Avoid "mul"
			)
			: this()
		{
			// With a null format the fresh NumberFormatInfo from the private constructor stays,
			// with its infinity symbols taken from the current culture.
			if ( format != null )
				NumberFormatOptions.SetValues( this._format, format );
			this._style = style;
			this._length = length;
			this._min_value_is_null = minValueIsNull;
			this.SetSymbols( argFalse, argTrue, image, exponent, pi, sum, product );
		}

		private NumberFormat()
		{
			this._format   = new NumberFormatInfo();
			// Only the infinity symbols come from the current culture, read when the object is
			// built; the other values stay as a new NumberFormatInfo has them.
			this._format.PositiveInfinitySymbol = NumberFormatInfo.CurrentInfo.PositiveInfinitySymbol;
			this._format.NegativeInfinitySymbol = NumberFormatInfo.CurrentInfo.NegativeInfinitySymbol;
			this._arg0_string = "F";
			this._arg1_string = "T";
			this._i        = "i";
			this._e        = "ｅ";
			this._pi       = "π";
			this._sum      = "Σ";
			this._product  = "Π";
		}

		public NumberFormatEditable CloneForEdit()
		{
			var result = new NumberFormatEditable( this );
			return result;
		}
		#endregion

		#region EditableFormat
		internal NumberFormatInfo EditableFormat
		{
			get
			{
				// The caller may change the returned object, so the cached copy is dropped and the
				// next Format read makes a new one.
				_format_read_only = null;
				return _format;
			}
		}
		#endregion

		#region Modifiers
		internal void SetStyle( ExtendedNumberStyles value )
		{
			this._style = value;
		}
		internal void SetLength( int value )
		{
			this._length = value;
		}
		internal void SetMinimumIsNull( bool value )
		{
			this._min_value_is_null = value;
		}
		internal void SetSymbols(
			string argFalse  = null,
			string argTrue   = null,
			string image     = null,
			string exponent  = null,
			string pi        = null,
			string sum       = null,
			string product   = null
			)
		{
			// False and true texts are replaced only by non-blank strings, while the other symbols
			// take any non-null value. Example: image "" sets the imaginary symbol to empty, but
			// argFalse "" keeps "F".
			if ( !string.IsNullOrWhiteSpace( argFalse ) )
				this._arg0_string = argFalse;
			if ( !string.IsNullOrWhiteSpace( argTrue ) )
				this._arg1_string = argTrue;
			this._i        = image    ?? this._i;
			this._e        = exponent ?? this._e;
			this._pi       = pi       ?? this._pi;
			this._sum      = sum      ?? this._sum;
			this._product  = product  ?? this._product;
		}
		#endregion

		#region Forward
		public NumberFormatInfo Format
		{
			get
			{
				// Built once and then shared until EditableFormat is read again.
				if ( _format_read_only == null )
					_format_read_only = this._format.ToReadOnlyCopy();
				return _format_read_only;
			}
		}

		public ExtendedNumberStyles Style
		{
			get { return this._style; }
		}
		
		public int Length
		{
			get { return this._length; }
		}

		public bool MinimumIsNull
		{
			get { return _min_value_is_null; }
		}

		public string ArgumentF
		{
			get { return _arg0_string; }
		}
		public string ArgumentT
		{
			get { return _arg1_string; }
		}
		public string I
		{
			get { return this._i; }
		}
		public string E
		{
			get { return this._e; }
		}
		public string PI
		{
			get { return this._pi; }
		}
		public string Sum
		{
			get { return this._sum; }
		}
		public string Product
		{
			get { return this._product; }
		}

		public override string ToString()
		{
			// Example: length 8 and a style printing as "AllowLeadingWhite, AllowTrailingWhite"
			// give "8:LeadingWhite,TrailingWhite"; a length of 0 or -1 adds no prefix.
			var result = ( this._length > 0 ? this._length + ":" : "" )
				+ this._style.ToString().Replace( "Allow", "" ).Replace( " ", "" );
			return result;
		}
		#endregion
	}

	#region NumberFormatEditable
	/// <summary>
	/// Mutable form: each hiding "new" member makes the internal setter public and returns this, so
	/// calls can be chained.
	/// </summary>
	[Serializable]
	public sealed class NumberFormatEditable : NumberFormat
	{
		#region Constructors
		/// <summary>
		/// Used only by the serializer; all reading is done in the base constructor.
		/// </summary>
		private NumberFormatEditable( SerializationInfo info, StreamingContext context )
			: base( info, context ) { }

		public NumberFormatEditable()
			: base() { }

		public NumberFormatEditable(
			NumberFormatInfo format = null,
			ExtendedNumberStyles style = ExtendedNumberStyles.None,
			int length = -1,
			bool minValueIsNull = true,
			string argFalse = null,
			string argTrue = null,
			string image = null,    // Imaginary as "虚時" "虚数" "i", "虚時部" "虚時部分" "虚数部" "虚数部分" "j" ...
			string exponent = null, // Exponent as "e", "ｅ" ...
			string pi = null,       // Pi as "pi", "π" ...
			string sum = null,      // Sum as "sum", "Σ" ...
			string product = null   // Product as "product", "Π" ... Avoid "mul"
			)
			: base( format, style, length, minValueIsNull, argFalse, argTrue, image, exponent, pi, sum, product ) { }
		
		public NumberFormatEditable( NumberFormat copy )
			: base( copy ) { }
		#endregion

		#region Forward
		public new NumberFormatInfo EditableFormat
		{
			get { return base.EditableFormat; }
		}
		#endregion

		#region Modifiers
		public new NumberFormatEditable SetStyle( ExtendedNumberStyles value )
		{
			base.SetStyle( value );
			return this;
		}

		/// <summary>
		/// The selector gets the current Style and its result is stored. Example: s =&gt; s | extra
		/// adds flags without restating the rest.
		/// </summary>
		public new NumberFormatEditable SetStyle( Func<ExtendedNumberStyles, ExtendedNumberStyles> styleSelector )
		{
			Checker.ArgumentNotNull( styleSelector );
			base.SetStyle( styleSelector( Style ) );
			return this;
		}

		public new NumberFormatEditable SetLength( int value )
		{
			base.SetLength( value );
			return this;
		}

		public new NumberFormatEditable SetMinimumIsNull( bool value )
		{
			base.SetMinimumIsNull( value );
			return this;
		}

		public new NumberFormatEditable SetSymbols(
			string argFalse = null,
			string argTrue = null,
			string image = null,
			string exponent = null,
			string pi = null,
			string sum = null,
			string product = null
			)
		{
			base.SetSymbols( argFalse, argTrue, image, exponent, pi, sum, product );
			return this;
		}
		#endregion
	}
	#endregion

	#region NumberFormats
	public static partial class NumberFormats
	{
		/// <summary>
		/// Built once in the static constructor and shared by every caller.
		/// </summary>
		private static readonly NumberFormat __default_double;
		private static readonly NumberFormat __default_float;
		private static readonly NumberFormat __default_int;
		private static readonly NumberFormat __default_long;
		private static readonly NumberFormat __default_read_any;

		/// <summary>
		/// Hidden from the editor so that the static object members do not show up among the format
		/// factories.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public static new bool Equals( object objA, object objB )
		{
			return object.Equals( objA, objB );
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public static new bool ReferenceEquals( object objA, object objB )
		{
			return object.ReferenceEquals( objA, objB );
		}

		/// <summary>
		/// DefaultLong is the eight-column Hex preset, while DefaultFloat and DefaultDouble use two
		/// digits. DefaultReadAny is built with no ToReadOnlyCopy call and keeps the default
		/// symbols and length -1.
		/// </summary>
		static NumberFormats()
		{
			__default_int    = Integer().ToReadOnlyCopy();
			__default_long   = Hex().ToReadOnlyCopy();
			__default_float  = Real( 2 ).ToReadOnlyCopy();
			__default_double = Exponent( 2 ).ToReadOnlyCopy();
			__default_read_any = new NumberFormat(
				null, ExtendedNumberStyles.Any, argFalse: null, argTrue: null, image: null, exponent: null, pi: null, sum: null, product: null );
		}

		#region Defaults
		public static  NumberFormat DefaultInt
		{
			get { return __default_int; }
		}
		public static NumberFormat DefaultLong
		{
			get { return __default_long; }
		}
		public static NumberFormat DefaultFloat
		{
			get { return __default_float; }
		}
		public static NumberFormat DefaultDouble
		{
			get { return __default_double; }
		}
		public static NumberFormat DefaultReadAny
		{
			get { return __default_read_any; }
		}
		#endregion

		#region Implementations
		/// <summary>
		/// The first character of format picks the style and the rest, if it is a whole number,
		/// sets the digit count. Example: "F3" gives the style made from 'F' and 3 digits; "G" or
		/// "Gx" keeps -1, which LimitMin( 0 ) turns into 0. A null format counts as "G", and an
		/// empty one keeps style None.
		/// </summary>
		public static NumberFormatEditable FromText(
			string format,
			IFormatProvider formatProvider,
			int length       = -1,
			TextAlignment align = Right )
		{
			format = format ?? "G";
			var styles = ExtendedNumberStyles.None;
			var digits = -1;
			if ( format.Length > 0 )
			{
				styles = format[0].ToFormatStyle();
				format = format.Substring( 1 );
				int value;
				if ( Int32.TryParse( format, out value ) )
					digits = value;
			}

			// A provider that is not a NumberFormatInfo arrives as null and the default format is
			// used. No SetSymbols call is made here, so false and true stay "F" and "T".
			return new NumberFormatEditable(
				formatProvider  as NumberFormatInfo,
				styles.Alignment( align ),
				length ).OC(
				e =>
				{
					NumberFormatOptions.SetDigits( e.EditableFormat, digits.LimitMin( 0 ) );
					e.EditableFormat.NaNSymbol = "-";
				} );
		}

		public static NumberFormatEditable Integer(
			int length = -1,
			TextAlignment align = Right )
		{
			// Integers are written with 0 digits, "-" for NaN, and "0" and "1" for false and true.
			return new NumberFormatEditable(
				style: ExtendedNumberStyles.DefaultInteger.Alignment( align ), length: length )
				.OC( nf =>
				{
					NumberFormatOptions.SetDigits( nf.EditableFormat, 0 );
					nf.EditableFormat.NaNSymbol = "-";
					nf.SetSymbols( "0", "1" );
				} );
		}

		public static NumberFormatEditable Hex(
			int length = 8,
			TextAlignment align = Right )
		{
			// Same settings as Integer, with the hex style and a default length of 8 columns.
			return new NumberFormatEditable(
				style: ExtendedNumberStyles.DefaultHexNumber.Alignment( align ), length: length )
				.OC( nf =>
				{
					NumberFormatOptions.SetDigits( nf.EditableFormat, 0 );
					nf.EditableFormat.NaNSymbol = "-";
					nf.SetSymbols( "0", "1" );
				} );
		}

		public static NumberFormatEditable Real(
			int digits = 0,
			int length = -1,
			TextAlignment align = ProhibitCutHead | Right,
			string nan = ""
			)
		{
			// NaN is written as empty by default, and a null nan also becomes "". The default
			// alignment adds ProhibitCutHead to Right.
			return new NumberFormatEditable(
				style: ExtendedNumberStyles.DefaultFloat.Alignment( align ), length: length )
				.OC( nf =>
				{
					NumberFormatOptions.SetDigits( nf.EditableFormat, digits.LimitMin( 0 ) );
					nf.EditableFormat.NaNSymbol = nan ?? "";
					nf.SetSymbols( "0", "1.0" );
				} );
		}

		public static NumberFormatEditable Exponent(
			int digits = 0,
			int length = -1,
			TextAlignment align = ProhibitCutHead,
			string nan = "Na"
			)
		{
			// Same as Real except that NaN defaults to "Na" and the alignment defaults to
			// ProhibitCutHead alone.
			return new NumberFormatEditable(
				style: ExtendedNumberStyles.DefaultExponent.Alignment( align ), length: length )
				.OC( nf =>
				{
					NumberFormatOptions.SetDigits( nf.EditableFormat, digits.LimitMin( 0 ) );
					nf.EditableFormat.NaNSymbol = nan ?? "";
					nf.SetSymbols( "0", "1.0" );
				} );
		}

		/// <summary>
		/// Builds a regex step by step from the style flags. The hex prefix form replaces the plain
		/// digit part, the currency mark is put in front last, and the percent mark goes at the
		/// end. No sign is matched, so "-5" yields "5". Example: with only the decimal point
		/// allowed the pattern is "[0-9]+(\.[0-9]*|)", and "x=12.5, y=3" gives "12.5" and "3".
		/// </summary>
		public static String[] GetNumberTexts( String text, ExtendedNumberStyles style )
		{
			var pattern = "[0-9]+";     // 共通
			if ( style.AllowHexPrefix() )
				pattern = "(0x|)[0-9a-fA-F]+";
			// With thousands grouping, "1,234,567" is one match, but "1,23" gives "1" and "23".
			if ( style.Thousands() )       // 桁区切りテストならば "," で 3桁毎に
				pattern += @"(\,[0-9]{3})*";
			if ( style.AllowDecimalPoint() )
				pattern += @"(\.[0-9]*|)";
			// The exponent part and its sign are optional, so "1", "1e5" and "1e-5" all match whole.
			if ( style.AllowExponent() )
				pattern += @"((e|E)(\+|\-|)[0-9]+|)";
			if ( style.AllowCurrencySymbol() )
				pattern = @"(\\|)" + pattern;
			if ( style.AllowPercentSymbol() )
				pattern += @"(\%|)";
			// Matches come back left to right and do not overlap; text with no digits gives an
			// empty array.
			string[] array = pattern
				.Regex( RegexOptions.Compiled )
				.Matches( text ).Cast<Match>()
				.Select( m => m.Value )
				.ToArray();
			return array;
		}
		#endregion
	}
	#endregion
}
