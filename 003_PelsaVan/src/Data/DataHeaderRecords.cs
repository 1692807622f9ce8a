/*
 * Keeps one header record per key for a single table and routes per-column header items to the
 * matching record. GetHeader is the get-or-create entry point: it scans the list, and on a miss it
 * builds a record bound to this table and registers it through AddHeader. The checks in AddHeader
 * keep keys unique and the owning table consistent. The records are also exposed as a read-only
 * indexed vector whose keys are the positions 0 to Dim-1.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Analysis;


namespace PelsaVan.Data {
	public sealed class DataHeaderRecords : PelsaVanCore.NonElement, IVector<DataHeaderRecord> {
		private DataTableCore _table;
		private IEditableList<DataHeaderRecord> _header_items = Containers.EditableList<DataHeaderRecord>();
		internal DataHeaderRecords(DataTableCore table) {
			Checker.ArgumentNotNull(table);
			this._table = table;
		}

		internal void AddHeader(DataHeaderRecord headerRecord) {
			Checker.ArgumentNotNull(headerRecord);
			// A record built for another table is rejected, as is a second record whose key is
			// already present.
			Checker.ArgumentTrue(ReferenceEquals(headerRecord.Table, this._table));
			Checker.ArgumentTrue(this.SearchHeader(headerRecord.Key) == null);

			this._header_items.Add(headerRecord);
		}

		internal void AddHeaderItem(DataHeaderAdapterCore header, int i) {
			Checker.ArgumentNotNull(header);
			// i must be a valid column position of this table, and the record for header.Key must
			// already exist, because this method never creates one.
			Checker.ArgumentInnerRange(_table.ColumnCount, i);

			var record = this.SearchHeader(header.Key);
			Checker.ArgumentTrue(record!=null);
			Checker.ArgumentTrue(ReferenceEquals(header.ColumnCore.Table, _table));
			Checker.ArgumentTrue(ReferenceEquals(header.Record, record));

			record.AddHeaderItem(header, i);

		}

		/// <summary>
		/// Linear scan in insertion order; it returns null rather than throwing when no record has
		/// the key.
		/// </summary>
		private DataHeaderRecord SearchHeader(DataHeadKeys key) {
			for (int i = 0; i < _header_items.Dim; i++) {
				if (_header_items[i].Key == key) return _header_items[i];
			}
			return null;
		}

		public DataHeaderRecord GetHeader(DataHeadKeys key) {
			var header = this.SearchHeader(key);
			if (header != null) return header;
			var record = new DataHeaderRecord(key, this._table);
			this.AddHeader(record);
			return record;
		}

		public int Dim {
			get { return this._header_items.Dim; }
		}

		public TensorTypes Type {
			get { return TensorTypes.None; }
		}

		public DataHeaderRecord this[int index] {
			get {
				return this._header_items[index];
			}
		}

		public override string ToString() {
			// With three records this gives "3Records", with no space.
			return this.Dim.ToString() + "Records";
		}

		#region Enumerator
		System.Collections.Generic.IEnumerator<DataHeaderRecord> System.Collections.Generic.IEnumerable<DataHeaderRecord>.GetEnumerator() {
			for (int i = 0; i < this._header_items.Dim; i++) yield return this._header_items[i];
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return TypeInference.ReturnAs<System.Collections.Generic.IEnumerable<DataHeaderRecord>>(this).GetEnumerator();
		}

		IEnumerable<int> IKeyCollection<int>.Keys {
			// The keys are positions, so Dim 3 yields 0, 1 and 2.
			get { return System.Linq.Enumerable.Range(0,Dim); }
		}

		IDimension<DataHeaderRecord> IKeyValueCollection<int, DataHeaderRecord>.Values {
			get { return this; }
		}

		#endregion
	}

}
