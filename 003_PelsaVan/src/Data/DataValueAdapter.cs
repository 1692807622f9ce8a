/*
 * Links one column to one record so that a single cell can be addressed. Both must be non-null,
 * and neither can be changed after construction.
 */
namespace PelsaVan.Data {
	public sealed class DataValueAdapter<T> : DataValueAdapterCore<T> {
		private DataColumnCore<T> _column;
		private DataRecordCore _record;

		public DataValueAdapter(DataColumnCore<T> column, DataRecordCore record) {
			Checker.ArgumentNotNull(column);
			Checker.ArgumentNotNull(record);
			this._column = column;
			this._record = record;
		}

		public sealed override DataColumnCore<T> Column {
			get { return this._column; }
		}

		public sealed override DataRecordCore Record {
			get { return this._record; }
		}
	}
}
