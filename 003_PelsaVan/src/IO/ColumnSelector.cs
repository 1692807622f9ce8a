/*
 * Maps one position of a text record to a typed value and back, and derives new columns from
 * existing ones. The abstract base holds the index, a converted header and the owning
 * RecordSelector, and reads raw text by index. ColumnSelector<T> parses that text into T with a
 * default, and formats T back, writing into the record when the index fits. The Select overloads
 * hand a reading lambda, and a setter when reverse functions are given, to
 * RecordSelector.AddSelector, so derived columns read their source columns again on every record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Analysis;
using PelsaVan.Reflection;

namespace PelsaVan.IO
{
	public abstract class ColumnSelector : PelsaVan.Analysis.DataHeadCore
	{
		/// <summary>
		/// A negative index marks a column that was not found. IsValid tests exactly this, and
		/// ExtractValue then yields null instead of throwing.
		/// </summary>
		readonly int _index;
		readonly PelsaVan.Analysis.DataHead _header;
		readonly RecordSelector _owner;

		internal ColumnSelector( int index, PelsaVan.Analysis.IDataHead header, RecordSelector owner )
		{
			Checker.ArgumentNotNull( header, 1 );
			Checker.ArgumentNotNull( owner, 1 );

			_index = index;
			// The header is converted once here, so Name, ValueType and the additional information
			// are all served from this converted header.
			_header = header.ToDataHead();
			_owner = owner;
		}

		public int Index
		{
			get { return _index; }
		}
		public bool IsValid
		{
			get { return _index >= 0; }
		}
		public RecordSelector RecordSelector
		{
			get { return _owner; }
		}
		protected string ExtractValue( IEnumerable<string> record )
		{
			// Arrays and lists are indexed directly after a bounds check. Other sequences fall to
			// ElementAtOrDefault, which also gives null for an out-of-range or negative index. For
			// example, Index 3 on a two-cell record gives null, which ToValueCore then turns into
			// the default.
			if( record is string[] )
			{
				var arr = (string[])record;
				return 0 <= Index && Index < arr.Length ? arr[Index] : null;
			}
			if( record is IList<string> )
			{
				var list = (IList<string>)record;
				return 0 <= Index && Index < list.Count ? list[Index] : null;
			}

			var result = record.ElementAtOrDefault( Index );

			return result;
		}

		#region DataHeadCore

		public sealed override string Name
		{
			get { return _header.Name; }
		}
		public sealed override Type ValueType
		{
			get { return _header.ValueType; }
		}
		public sealed override IEnumerable<PelsaVan.Analysis.IDataHeaderInformation> GetAdditionalInformation()
		{
			return _header.GetAdditionalInformation();
		}

		public sealed override string ToString()
		{
			var result = Index + " "
				+ ValueType.ToTypeString() + " "
				+ Name;

			return result;
		}

		#endregion

		internal abstract object ToValueBase( IEnumerable<string> record );
		internal abstract string FromValueBase( object value, IList<string> record );

		internal abstract string ExtractValuePlus( IEnumerable<string> record );

		/// <summary>
		/// This column is parsed through ToValueBase and handed to selector as an object. The
		/// setter is passed on unchanged, so without one the new column cannot write back. A null
		/// head is replaced by one built from this column with ToDataValue and the given default.
		/// </summary>
		public ColumnSelector<TResult> Select<TResult>( Func<object, TResult> selector, PelsaVan.Analysis.IDataHead head = null, TResult @default = default(TResult), Func<TResult, IList<string>, string> setter = null )
		{
			Checker.ArgumentNotNull( selector, 1 );

			var result = RecordSelector.AddSelector<TResult>( head ?? this.ToDataValue<TResult>( @default ), line => selector( ToValueBase( line ) ), @default, setter );
			return result;
		}
	}
	public class ColumnSelector<T> : ColumnSelector
	{
		readonly T _default;

		internal ColumnSelector( int index, PelsaVan.Analysis.IDataHead head, RecordSelector owner, T @default )
			: base( index, head, owner )
		{
			_default = @default;
		}

		public T Default
		{
			get { return _default; }
		}

		internal sealed override object ToValueBase( IEnumerable<string> record )
		{
			return ToValue( record );
		}
		internal sealed override string FromValueBase( object value, IList<string> record )
		{
			if( value is T )
			{
				return FromValue( (T)value, record );
			}
			return null;
		}

		/// <summary>
		/// Returns the raw cell when there is one; otherwise it returns the formatted parsed value,
		/// which for the base parsing is Default. Passing a null record keeps FromValue from
		/// writing. For example, Index 5 on a three-cell record returns the formatted Default.
		/// </summary>
		internal sealed override string ExtractValuePlus( IEnumerable<string> record )
		{
			var result = ExtractValue( record )
							?? FromValue( ToValue( record ), null );

			return result;
		}

		public T ToValue( IEnumerable<string> record )
		{
			var result = ToValueCore( record, Default );

			return result;
		}
		/// <summary>
		/// The text is returned and is also stored at Index, but only when a record is given and
		/// Index lies inside it.
		/// </summary>
		public string FromValue( T value, IList<string> record )
		{
			var result = FromValueCore( value, record );
			if( record != null && 0 <= Index && Index < record.Count )
			{
				record[Index] = result;
			}

			return result;
		}
		/// <summary>
		/// Missing text returns the default at once. Present text goes to OperationInfoConverter.To
		/// with the default passed along.
		/// </summary>
		protected virtual T ToValueCore( IEnumerable<string> record, T @default )
		{
			var text = ExtractValue( record );
			if( text == null )
			{
				return @default;
			}

			var result = OperationInfoConverter.To<T>( text, @default );

			return result;
		}
		protected virtual string FromValueCore( T value, IList<string> record )
		{
			var result = OperationInfoConverter.ToString( value, OperationInfo.OutputFormat( typeof( T ) ) );

			return result;
		}

		/// <summary>
		/// An equal default returns this same instance, not a new wrapper.
		/// </summary>
		public ColumnSelector<T> ChangeDefault( T @default )
		{
			if( Equals( Default, @default ) )
			{
				return this;
			}

			var result = new DefaultWrap( this, @default );

			return result;
		}
		/// <summary>
		/// Reuses the wrapped selector's index, header and owner, so only the default differs.
		/// Formatting goes through the wrapped FromValue, which already stores the text in the
		/// record; the outer FromValue then stores the same text at the same index.
		/// </summary>
		class DefaultWrap : ColumnSelector<T>
		{
			readonly ColumnSelector<T> _base;
			internal DefaultWrap( ColumnSelector<T> @base, T @default )
				: base( @base.Index, @base, @base.RecordSelector, @default )
			{
				Checker.ArgumentNotNull( @base, 1 );

				_base = @base;
			}

			protected sealed override T ToValueCore( IEnumerable<string> record, T @default )
			{
				var result = _base.ToValueCore( record, @default );
				return result;
			}
			protected sealed override string FromValueCore( T value, IList<string> record )
			{
				return _base.FromValue( value, record );
			}
		}

		/// <summary>
		/// Only a non-null selectorReverse gives the derived column a setter, and that setter
		/// writes back into this column alone.
		/// </summary>
		public ColumnSelector<TResult> Select<TResult>( Func<T, TResult> selector, PelsaVan.Analysis.IDataHead head = null, TResult @default = default(TResult), Func<TResult, T> selectorReverse = null )
		{
			Checker.ArgumentNotNull( selector, 1 );

			var result = RecordSelector.AddSelector<TResult>( head ?? this.ToDataValue<TResult>( @default ), rec => selector( ToValue( rec ) ), @default, MakeSetter<TResult, T, T, T>( @default, this, this, this, selectorReverse, null, null ) );
			return result;
		}
		public ColumnSelector<TResult> Select<T2, TResult>( ColumnSelector<T2> other, Func<T, T2, TResult> selector, PelsaVan.Analysis.IDataHead head = null, TResult @default = default(TResult), Func<TResult, T> selectorReverse = null, Func<TResult, T2> selectorReverse2 = null )
		{
			Checker.ArgumentNotNull( other, 1 );
			Checker.ArgumentNotNull( selector, 1 );

			var result = RecordSelector.AddSelector<TResult>( head ?? this.ToDataValue<TResult>( @default ), rec => selector( ToValue( rec ), other.ToValue( rec ) ), @default, MakeSetter<TResult, T, T2, T>( @default, this, other, this, selectorReverse, selectorReverse2, null ) );
			return result;
		}
		public ColumnSelector<TResult> Select<T2, T3, TResult>( ColumnSelector<T2> other2, ColumnSelector<T3> other3, Func<T, T2, T3, TResult> selector, PelsaVan.Analysis.IDataHead head = null, TResult @default = default(TResult), Func<TResult, T> selectorReverse = null, Func<TResult, T2> selectorReverse2 = null, Func<TResult, T3> selectorReverse3 = null )
		{
			Checker.ArgumentNotNull( other2, 1 );
			Checker.ArgumentNotNull( other3, 1 );
			Checker.ArgumentNotNull( selector, 1 );

			var result = RecordSelector.AddSelector<TResult>( head ?? this.ToDataValue<TResult>( @default ), rec => selector( ToValue( rec ), other2.ToValue( rec ), other3.ToValue( rec ) ), @default, MakeSetter<TResult, T, T2, T3>( @default, this, other2, other3, selectorReverse, selectorReverse2, selectorReverse3 ) );
			return result;
		}
		/// <summary>
		/// Returns null when no reverse function is given, so the derived column gets no setter.
		/// Otherwise each non-null reverse function maps the new value to one source column,
		/// FromValue writes that cell, and the setter returns null. For example, with only
		/// selectorReverse2 set, only selector2's cell is rewritten.
		/// </summary>
		static Func<TResult, IList<string>, string> MakeSetter<TResult, T1, T2, T3>(
			TResult @default,
			ColumnSelector<T1> selector1, ColumnSelector<T2> selector2, ColumnSelector<T3> selector3,
			Func<TResult, T1> selectorReverse1, Func<TResult, T2> selectorReverse2, Func<TResult, T3> selectorReverse3 )
		{
			if( selectorReverse1 == null && selectorReverse2 == null && selectorReverse3 == null )
			{
				return null;
			}

			return ( v, rec ) =>
			{
				if( selectorReverse1 != null )
				{
					selector1.FromValue( selectorReverse1( v ), rec );
				}
				if( selectorReverse2 != null )
				{
					selector2.FromValue( selectorReverse2( v ), rec );
				}
				if( selectorReverse3 != null )
				{
					selector3.FromValue( selectorReverse3( v ), rec );
				}
				return null;
			};
		}
	}
}
