/*
 * Row-and-column table whose values are held by its columns, while this class tracks only the
 * record count. New records come in through the setter row: the given text is written into it, and
 * every column then appends a value. Adding columns, adding records and removing records are
 * refused once the size is fixed. The table can be saved as rows of text with header rows first,
 * or shown in a modal grid. It can also be turned into a scheme that DataSet.MakeTables uses to
 * rebuild it.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Analysis;
using PelsaVan.ComponentModel;
using PelsaVan.IO;

namespace PelsaVan.Data {
	public class DataTable : DataTableCore {
		private IEditableList<DataColumnCore> _columns = Containers.EditableList<DataColumnCore>();
		private DataSetterRecord _setter;
		private int _records_count;

		public DataTable(string name, DataSet dataSet = null)
			: base(name, dataSet) {
			// The setter row is registered as a header record, so its key is taken in the header
			// list from construction on.
			this._setter = new DataSetterRecord(this);
			this.Headers.AddHeader(_setter);
		}

		public DataColumn<T> AddColumn<T>(string label
			, T initialValue = default(T), IValueConverter<string,T> converter = null
			,params DataHeaderAdapterCore.SchemeCore[] otherHeaders) {
			return new DataColumn<T>(this, label
				, initialValue, converter
				, otherHeaders);
		}

		protected sealed override void AddColumnCore(DataColumnCore column) {
			Checker.StateTrue(this.IsSizeFixed==false,2,"size fixed");
			Checker.ArgumentNotNull(column, 2);
			// The same column, by Equals, cannot be added twice.
			Checker.ArgumentTrue(
				this._columns.Any(c => c.Equals(column))==false, 2);


			this._columns.Add(column);
		}

		protected internal void AddRecordData() {
			Checker.StateTrue(this.IsSizeFixed == false,2,"size fixed");
			// The count is raised before the columns are told, because a column such as
			// DataRelationIndexColumn pads itself to RecordCount.
			this._records_count++;
			foreach (var column in this._columns) {
				column.AddValue();
			}
		}

		protected sealed override void RecordRemoveImpl(int index) {
			Checker.StateTrue(this.IsSizeFixed == false,2,"size fixed");
			Checker.ArgumentInnerRange(this._records_count, index, 2);
			// Every column drops the row at index, then the count falls, keeping each column's
			// length equal to RecordCount.
			foreach (var column in this._columns) {
				column.RemoveValue(index);
			}
			this._records_count--;
		}

		protected sealed override void RecordInsertImpl(int index, IEnumerable<string> newLine) {
			// Only a negative index is handled: newLine is written into the setter row (with no
			// newLine, the setter row's current text is kept) and a record is appended from it.
			if (index < 0) {
				newLine = newLine ?? this._setter.Select(a => a.ValueText);
				// Values go to setter positions in their order, so the second string sets column
				// 1.
				foreach (var item in newLine.Indexed()) {
					this._setter[item.Index].ValueText = item.Element;
				}
				this.AddRecordData();
			}
		}

		/// <summary>
		/// Setterで行追加できるから。
		/// </summary>
		protected sealed override bool RecordRemovableImpl() {
			return true;
		}

		public sealed override int ColumnCount {
			get { return this._columns.Dim; }
		}

		public sealed override int RecordCount {
			get { return this._records_count; }
		}

		public sealed override DataColumnCore GetColumn(int idIndex) {
			return this._columns[idIndex];
		}

		public IEnumerable<DataRecord> EnumerateRecord() {
			// RecordCount is read on each step, and each record is a new cursor at index i.
			for (int i = 0; i < this.RecordCount; i++) {
				yield return new DataRecord(this, i);
			}
		}

		public DataSetterRecord Setter {
			get { return _setter; }
		}

		#region シート保存
		public sealed override bool IsSizeFixed {
			get {
				bool isSizeFixedContainer = this._columns.Type.IsFixedSize();
				if (isSizeFixedContainer == false) return false;

				bool isChildFixed = this._columns.All(column => column.IsSizeFixed);
				return isChildFixed;
			}
			set {
				if (this.IsSizeFixed == value) return;

				// Storage is switched to an array only in the fixing direction; unfixing keeps the
				// array and only passes false on to the columns and the data set.
				if (this._columns.Type.IsFixedSize() == false) {
					this._columns = this._columns.ToArray().ToEditableList(TensorTypes.Array);
				}

				foreach (var item in this._columns) {
					item.IsSizeFixed = value;
				}

				// The data set then applies the same state to all its tables.
				this.DataSet.IsSizeFixed = value;
			}
		}

		public System.Windows.Forms.DialogResult Show(System.Windows.Forms.IWin32Window owner = null) {
			var view = PelsaVan.Windows.Forms.WindowForms.MatrixGridView(this, otherPages: false);
			return view.ShowDialog(owner);
		}
		#endregion

		#region Save
		public System.IO.FileInfo Save(IO.ColumnHeaderFormat format = null
			, IO.ITextValueIO io = null, System.IO.FileInfo file = null) {
			// Each omitted argument gets a default: value-only headers, CSV text, and a file
			// chosen by the IO object for the save options.
			var options = IO.FileOpenOptions.SaveDefault;
			format = format ?? IO.ColumnHeaderFormat.ValueOnly;
			io = io ?? IO.Files.Csv();
			file = file ?? ((IO.IFileKind)io).GetFile(options);

			// async: true is passed to the writer. ExportSaveValues is lazy, so the values are
			// read only when the writer enumerates them, not at this call.
			io.Save(this.ExportSaveValues(format), file, options, async: true);

			return file;
		}

		public IEnumerable<string[]> ExportSaveValues(PelsaVan.IO.ColumnHeaderFormat format) {
			Checker.ArgumentNotNull(format);

			foreach (var header in format.MakeOutputHeaders(this)) {
				yield return header.Select(ad=>ad.ValueText).ToArray();
			}

			// Starting from -1, each MoveNext step yields one record's values as text.
			var iterator = this.GetRecord(-1);
			while (iterator.MoveNext()) {
				yield return iterator.Select(ad => ad.ValueText).ToArray();
			}
		}
		#endregion


		public override DataTableCore.Scheme GetScheme() {
			return new DataTable.Scheme(this);
		}

		[global::System.Serializable]
		public new class Scheme : DataTableCore.Scheme {
			public Scheme(DataTable table)
				: base(table) {
			}

			public override DataTable MakeTable(DataSet dataSet) {
				Checker.ArgumentNotNull(dataSet);
				// Only the named table is made here; its columns are filled in by the numbered
				// MakeTable passes that DataSet.MakeTables runs afterwards.
				var ret = new DataTable(this.Name, dataSet);
				return ret;
			}
		}
	}

}
