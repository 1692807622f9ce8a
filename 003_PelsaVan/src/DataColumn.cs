/*
 * Links data tables to access by cell. DataColumnSet exposes a table's columns by index, or by
 * label and value type. DataValueAdapterCore<T> reads and writes one cell as the entry of its
 * column's Items array at the record's IDIndex. Writes check editability and column validity, then
 * pass the stored value and index to ValueChanged subscribers.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using PelsaVan;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;


namespace PelsaVan
{
	namespace Data
	{
		[Serializable]
		public class DataColumnSet : DataHeadSetCore<DataColumnCore>
		{
			readonly DataTableCore _table;
			public DataColumnSet(DataTableCore table)
			{
				Checker.ArgumentNotNull(table);
				this._table = table;
			}
			public DataColumn<T> GetColumn<T>(object label)
			{
				var result = this.MatchOf<DataColumn<T>>(label, typeof(T));
				return result;
			}
			protected sealed override DataColumnCore GetValue(int index)
			{
				return _table.GetColumn(index);
			}
			protected sealed override int CountImpl()
			{
				return _table.ColumnCount;
			}
		}

		public abstract class DataValueAdapterCore : DataHeadCore
		{
			internal abstract bool SetItemCore(DataValueAdapterCore value);
			public DataValueAdapterCore()
			{
			}
			public abstract string ValueText { get; set; }
			public virtual bool IsEditable { get { return !ColumnCore.IsReadOnly; } }
			public override string Name { get { return this.ColumnCore.Name; } }
			public override Type ValueType { get { return ColumnCore.ValueType; } }
			public abstract DataColumnCore ColumnCore { get; }
			public abstract DataRecordCore Record { get; }
			internal abstract object __ValueCore__for__IGridCollection { get; set; }
		}
		public abstract class DataValueAdapterCore<T> : DataValueAdapterCore, IDataValue<T>
		{
			public DataValueAdapterCore() { }
			/// <summary>
			/// The value is copied only from an adapter of the same T. Any other adapter leaves
			/// this cell untouched and gets false.
			/// </summary>
			internal sealed override bool SetItemCore(DataValueAdapterCore value)
			{
				var newValue = value as DataValueAdapterCore<T>;
				if (newValue == null)
					return false;
				this.Value = newValue.Value;

				return true;
			}
			internal sealed override object __ValueCore__for__IGridCollection
			{
				get { return Value; }
				// Values that are not a T, null included, are dropped without error.
				set
				{
					if (value is T)
					{
						this.Value = (T)value;
					}
				}
			}

			public abstract DataColumnCore<T> Column { get; }

			public T Value
			{
				// An IDIndex outside 0..Dim-1, for instance -1, yields the converter's result for
				// null instead of throwing.
				get
				{
					var idIndex = Record.IDIndex;
					var colItems = this.Column.Items;
					var col3Dim = this.Column.Dim;
					if (0 <= idIndex && idIndex < col3Dim)
						return colItems[idIndex];
					else
						return Column.Converter.Convert(null);
				}
				// Editability and validity are checked before the range test. An out-of-range
				// index therefore passes both checks, yet stores nothing and raises no event.
				set
				{
					var idIndex = Record.IDIndex;
					var colItems = this.Column.Items;
					var col3Dim = this.Column.Dim;

					Checker.StateTrue(IsEditable);
					Checker.ArgumentTrue(IsValid(value));
					if (0 <= idIndex && idIndex < col3Dim)
					{
						colItems[idIndex] = value;

						if (_changed != null)
							this._changed(colItems[idIndex], idIndex);
					}
				}
			}
			Action<T, int> _changed;
			/// <summary>
			/// A compare-exchange loop publishes the combined delegate only if the field still
			/// holds the snapshot it was built from. Otherwise it retries with the newer value, so
			/// concurrent adds and removes don't lose handlers.
			/// </summary>
			public event Action<T, int> ValueChanged
			{
				add
				{
					Action<T, int> _changed2 = this._changed, _changed3;
					do
					{
						_changed3 = _changed2;
						_changed2 =
						Interlocked.CompareExchange(ref this._changed, _changed3 + value, _changed3);
					}
					while (_changed2 != _changed3);
				}
				remove
				{
					Action<T, int> _changed2 = this._changed, _changed3;
					do
					{
						_changed3 = _changed2;
						_changed2 =
						Interlocked.CompareExchange(ref this._changed, _changed3 - value, _changed3);
					}
					while (_changed2 != _changed3);
				}
			}

			/// <summary>
			/// Text passes through the column converter in both directions, so setting ValueText
			/// runs the same checks as setting Value.
			/// </summary>
			public sealed override string ValueText
			{
				get { return Column.Converter.Convert(this.Value); }
				set { this.Value = Column.Converter.Convert(value); }
			}

			public sealed override DataColumnCore ColumnCore { get { return this.Column; } }
			public bool IsValid(T value)
			{
				var res = this.Column.IsValid(value, this.Record.IDIndex);
				return res;
			}
		}
	}
}
