/*
 * Cursor over the rows of one table that is also a view of the row it points at. The constructor
 * builds one value adapter per column that exists at that moment, and reads go through those
 * adapters. Moving goes through RecordIndex, whose setter turns any position outside
 * 0..RecordCount-1 into -1. The movement methods therefore report the end by checking for a
 * negative index.
 */
using System;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Analysis;
using System.Numerics;


namespace PelsaVan.Data {
	public class DataRecord : DataRecordCore, IIterator {
		private int _index;
		private DataTableCore _table;
		private DataValueAdapterCore[] _adapters;

		private DataRecord(DataTableCore table) {
			Checker.ArgumentNotNull(table);
			this._table = table;
		}

		public DataRecord(DataTableCore table, int index)
			: this(table) {
			this._index = index;
			// The adapter array is sized once here, and CountImpl reports this length.
			this._adapters = new DataValueAdapterCore[this._table.ColumnCount];
			for (int i = 0; i < this._adapters.Length; i++) {
				this._adapters[i] = this.GetOrMakeAdapter(i);
			}
		}

		public sealed override DataTableCore Table {
			get { return this._table; }
		}

		protected sealed override int CountImpl() {
			return this._adapters.Length;
		}

		protected sealed override DataValueAdapterCore GetValue(int index) {
			Checker.ArgumentInnerRange(this._table.ColumnCount, index);
			return this._adapters[index];
		}

		public sealed override int IDIndex {
			get {
				return this._index;
			}
		}

		public int RecordIndex {
			get {
				return this._index;
			}
			set {
				// With 3 records, setting 3 or -2 stores -1, while setting 2 stores 2.
				if (value < 0 || Table.RecordCount <= value) { _index = -1;
					}else this._index = value;
			}
		}

		public sealed override bool IsValid {
			get {
				return base.IsValid && 0 <= this._index && this._index < this.Table.RecordCount;
			}
		}

		public bool MovePrev() {
			this.RecordIndex--;
			// From 0 this goes to -1 and returns false; from -1 it goes to -2, which the setter
			// also turns into -1.
			return RecordIndex >= 0;
		}

		public void ResetLast() {
			this.RecordIndex = this.Table.RecordCount-1;
		}

		#region Interface Implement
		public void SetCurrent(object value) {
			var dr = value as DataRecordCore;
			if (dr == null) return;

			int max;
			// Loops to the smaller of the two counts, so only values present in both records
			// are copied.
			max = Math.Min(base.Count, dr.Count);
			for (int i = 0; i < max; i++) {
				var a = dr[i];
				var ca = this.GetValue(i);
				if (ca == null) continue;
				// When the typed copy is refused, the value is copied as text instead, so columns
				// of differing types still receive it through its text form.
				if (!ca.SetItemCore(a)) {
					this.GetValue(i).ValueText = a.ValueText;
				}
			}
		}

		public object Current {
			// Returns a new record at the current index, so later moves of this cursor do not
			// change the returned object's position.
			get { return new DataRecord(this.Table, this.IDIndex); }
		}

		public bool MoveNext() {
			this.RecordIndex++;
			// After Reset (-1), the first call moves to 0. Moving past the last record stores -1
			// and returns false, and with no records the first call already returns false.
			return RecordIndex >= 0;
		}

		public void Reset() {
			RecordIndex = -1;
		}
		#endregion

		public override string ToString() {
			var ret = this.ToTypeString() + " Of " + _table.ToString();
			return ret;
		}

	}

}
