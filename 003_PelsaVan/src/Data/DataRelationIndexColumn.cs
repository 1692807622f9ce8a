/*
 * Mapping column that stores, for each row of its table, an int row position in a related table;
 * relation columns read through it. Rows are added by padding the list up to the table's record
 * count and removed by position from the underlying list.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.Analysis;
using PelsaVan.ComponentModel;


namespace PelsaVan.Data {
	public class DataRelationIndexColumn : DataRelationIndexColumnCore {
		private readonly IEditableList<int> _indexes = Containers.EditableList<int>();

		internal DataRelationIndexColumn(DataTableCore relatedTable, DataTableCore table) 
			: base(relatedTable,table) {
		}

		protected sealed override int GetItemCore(int i) {
			return _indexes[i];
		}

		protected sealed override void SetItemCore(int item, int i) {
			this._indexes[i] = item;
		}

		/// <summary>
		/// It pads rather than adding a single item, so the table's record count must already have
		/// been raised when it is called, as DataTable.AddRecordData does.
		/// </summary>
		protected internal sealed override void AddValue() {
			// A new row of this table starts with the setter value -1 (no related row).
			while (this._indexes.Dim < Table.RecordCount)
				this._indexes.Add(GetSetter().Value);
		}

		protected internal sealed override void RemoveValue(int index) {
			// Removal goes to the list underneath the editable wrapper, and later rows shift down
			// by one position.
			this._indexes.ReturnAs<IComposite<System.Collections.Generic.IList<int>>>()
				.CompositeBase.RemoveAt(index);
		}

		#region GetScheme
		public sealed override DataColumnCore.SchemeCore GetScheme() {
			var ret = new Scheme(this);
			return ret;
		}

		[global::System.Serializable]
		public new class Scheme : DataColumnCore.SchemeCore {
			private string RelationTable;

			public Scheme(DataRelationIndexColumnCore column)
				: base(column) {
				this.RelationTable = column.RelationTable.Name;
			}

			public override DataColumnCore MakeColumn(DataTableCore table) {
				// The related table is looked up by name in the owning data set, so it must
				// already exist there; DataSet.MakeTables creates all tables before any columns.
				var relate = table.DataSet.GetTable(RelationTable);
				return new DataRelationIndexColumn(relate,table);
			}
		}
		#endregion
	}
}
