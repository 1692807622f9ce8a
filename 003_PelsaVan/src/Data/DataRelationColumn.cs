/*
 * Column of one table that shows a column of a related table through a row-mapping column. For row
 * i it reads the mapping's entry at i and uses it as the row in the related column. Reads, writes
 * and validity checks all go through this mapping, so writes change the related table's data. Its
 * length and size-fixed state come from the mapping column. The serialized scheme stores only
 * table and column names and rebuilds the column from them.
 */
using System;
using System.Linq;
using System.Text;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;


namespace PelsaVan.Data {
	public class DataRelationColumn<T> : DataColumnCore<T> {
		private DataRelationIndexColumnCore _relation;
		private DataColumnCore<T> _column;

		public DataRelationIndexColumnCore RelationIndexColumn { get { return _relation; } }
		public DataColumnCore<T> RelatedBaseColumn { get { return _column; } }

		internal DataRelationColumn(DataRelationIndexColumnCore relation, DataColumnCore<T> column)
			: base(relation.Table,column.Label.Value,column.Converter.Convert(null),column.Converter) {
			Checker.ArgumentNotNull(relation);
			Checker.ArgumentNotNull(column);

			Checker.ReferenceEquals(relation.RelationTable, column.Table);
			
			this._relation = relation;
			this._column = column;
		}

		public sealed override bool IsValid(T item, int i) {
			// If the mapping holds 5 at row 2, row 2 is checked as row 5 of the related column.
			i = _relation.Items[i];
			var res = _column.IsValid(item, i);
			return res;
		}

		public sealed override int Dim {
			get { return _relation.Dim; }
		}

		public sealed override bool IsSizeFixed {
			get { return _relation.IsSizeFixed; }
			set { _relation.IsSizeFixed = value; }
		}

		protected sealed override T GetItemCore(int i) {
			i = _relation.Items[i];
			return _column.Items[i];
		}

		protected sealed override void SetItemCore(T item, int i) {
			i = _relation.Items[i];
			_column.Items[i] = item;
		}

		#region GetScheme
		public override DataColumnCore.SchemeCore GetScheme() {
			var ret = new Scheme(this);
			return ret;
		}

		[global::System.Serializable]
		public new class Scheme : DataColumnCore.SchemeCore {
			private string RelationTable;
			private string RelationColumn;

			public Scheme(DataRelationColumn<T> column)
				: base(column) {
				this.RelationTable = column.RelationIndexColumn.RelationTable.Name;
				this.RelationColumn = column.RelatedBaseColumn.Label.Name;
			}

			public override int DelayedSeriarizing {
				get {
					// One more than the base number, so DataSet.MakeTables builds this column in a
					// later pass than the mapping columns it looks up.
					return base.DelayedSeriarizing + 1;
				}
			}

			public override DataColumnCore MakeColumn(DataTableCore table) {
				// Takes the first mapping column whose related table has the stored name, then the
				// first column of element type T in that related table with the stored label name.
				var ri = table.Columns.OfType<DataRelationIndexColumnCore>()
					.FirstOrDefault(cl=>cl.RelationTable.Name==this.RelationTable);
				var column = ri.RelationTable.Columns.OfType<DataColumnCore<T>>()
					.FirstOrDefault(cl=>cl.Label.Name==this.RelationColumn);
				return new DataRelationColumn<T>(ri,column);
			}
		}
		#endregion
	}
}
