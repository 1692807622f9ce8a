/*
 * Gives enum types the helper operations of OperationInfo<T> by going through int, with converters
 * from int and double to T fetched once in the constructor. SetFunc fills in bitwise and, or and
 * exclusive or only when both directions of the int conversion exist. Parsing accepts flags joined
 * by '|', '+', commas or spaces, and ToString writes flags joined by '|', so its output parses
 * again.
 */
using System;
using PelsaVan.Reflection;
using PelsaVan.Text;
namespace PelsaVan.ComponentModel
{
	using N = Int32;

	public class OperationInfoEnum<T> : OperationInfo<T>
		where T : struct, IComparable, IFormattable
	{
		/// <summary>
		/// Either converter may be null; ConstInt and ConstReal then fall back to the base
		/// implementation.
		/// </summary>
		private readonly Func<N, T> _ConverterInt;
		private readonly Func<double, T> _ConverterReal;

		protected override void SetFunc(
			ref Func<T, T, T> add,
			ref Func<T, T, T> subtract,
			ref Func<T, T, T> multiply,
			ref Func<T, T, T> divide,
			ref Func<T, T, T> modulo,
			ref Func<T, T, T> power,
			ref Func<T, T, T> log,
			ref Func<T, T, T> and,
			ref Func<T, T, T> or,
			ref Func<T, T, T> exclusiveOr,
			ref Func<T, T, Boolean> andAlso,
			ref Func<T, T, Boolean> orElse,
			ref Func<T, N, T> leftShift,
			ref Func<T, N, T> rightShift,
			ref Func<T, N, T> pow
			)
		{
			// The generic constraints also admit plain numeric structs, so any T that is not an
			// enum is rejected here.
			Checker.ArgumentTrue( typeof( T ).IsEnum );
			var to_int = ModuleInfo.GetConverter<T, N>();
			if ( _ConverterInt != null && to_int != null )
			{
				and             = ( x, y ) => _ConverterInt( to_int( x ) & to_int( y ) );
				or              = ( x, y ) => _ConverterInt( to_int( x ) | to_int( y ) );
				exclusiveOr     = ( x, y ) => _ConverterInt( to_int( x ) ^ to_int( y ) );
			}
		}

		public override T ConstInt( N value )
		{
			return _ConverterInt != null
				? _ConverterInt( value )
				: base.ConstInt( value );
		}

		public override T ConstReal( Double value )
		{
			return _ConverterReal != null
				? _ConverterReal( value )
				: base.ConstReal( value );
		}

		public override N   Floor( T value )
		{
			try
			{
				// Unboxing a boxed enum to int works only when the enum's underlying type is int;
				// for a byte-based enum the cast throws, the exception goes to Inform and 0 is
				// returned.
				return (N)(Object)value;
			}
			catch ( Exception e )
			{
				e.Inform();
			}
			return 0;
		}

		#region IsSameValue

		public override Boolean   IsSameValue( T value, N compareValue )
		{
			var result = value.Equals( ConstInt( compareValue ) );
			return result;
		}
		#endregion

		#region Parse / ToString

		public override Boolean IsParseDefined
		{
			get { return typeof( T ).IsEnum; }
		}
		public override Boolean TryParse( String s, NumberFormat format, out T result )
		{
			// Example: "Read|Write (both)" fails the direct parse, loses "(both)", splits into
			// pieces and is retried as a comma-joined list.
			var is_parsed = Enum.TryParse( s, out result )
				|| Enum.TryParse( s.ReplaceByRegexWithoutTags( @"\(.+?\)|\[.+?\]|\{.+?\}|\<.+?\>", "" )
					.Split( ',', ' ', '+', '|' ).ToSingleString( ", " ), out result );
			return is_parsed;
		}
		public override String ToString( T value, NumberFormat format )
		{
			return value.ToString().Replace( ", ", "|" );
		}
		#endregion

		#region Initializer
		public OperationInfoEnum()
		{
			this._ConverterInt  = ModuleInfo.GetConverter<N, T>();
			this._ConverterReal = ModuleInfo.GetConverter<Double, T>();
		}
		#endregion
	}
}
