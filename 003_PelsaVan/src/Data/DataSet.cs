/*
 * Holds the tables of a data set, finds them by name, and can freeze or unfreeze their sizes as a
 * group. Freezing swaps the table list for an array-backed one and passes the state to each table.
 * DataTable's own setter passes the state back here, and the equality check at the start of each
 * setter ends that back-and-forth. MakeTables rebuilds tables from schemes in two stages: tables
 * first, then their columns in ordered passes.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;


namespace PelsaVan.Data {
	[Serializable]
	public class DataSet : PelsaVanCore.NonElement {
		private IEditableList<DataTableCore> _tables = Containers.EditableList<DataTableCore>();

		protected internal void AddTable(DataTableCore table) {
			// Once the set is fixed, a new table is dropped without an error.
			if (this.IsSizeFixed) return;
			Checker.ArgumentNotNull(table);
			this._tables.Add(table);
		}

		public DataTableCore this[int index] {
			get { return this._tables[index]; }
		}

		public int TableCount {
			get { return this._tables.Dim; }
		}

		public bool IsSizeFixed {
			get {
				bool isSizeFixedContainer = this._tables.Type.IsFixedSize();
				if (isSizeFixedContainer == false) return false;

				// Entries that are not DataTable count as fixed here.
				bool isChildFixed =  this._tables.All(table => {
					var cached = TypeInference.Cache(table);
					return cached.IfIs<DataTable,bool>(t=>t.IsSizeFixed,true);
				});
				return isChildFixed;
			}
			set {
				if (this.IsSizeFixed == value) return;

				// The list is turned into an array-backed list before fixing, and back into a
				// growable list when value is false.
				if (value && this._tables.Type.IsFixedSize() == false) {
					this._tables = this._tables.ToArray().ToEditableList(TensorTypes.Array);
				} else if (value == false && this._tables.Type.IsFixedSize()) {
					this._tables = Containers.EditableList(this._tables);
				}

				foreach (var table in this._tables) {
					table.IsSizeFixed = value;
				}
			}
		}

		public IEnumerable<DataTableCore> GetTables() {
			return Enumerable.Range(0, this.TableCount).Select(i=>this[i]);
		}

		public DataTableCore GetTable(string name) {
			// Returns the first table with the name, or null when none matches.
			var ret = this.GetTables().Where(table=>table.Name==name).FirstOrDefault();
			return ret;
		}

		
		/// <summary>
		/// テーブルのスキームから、データテーブルを実体化。
		/// </summary>
		public void MakeTables(DataTableCore.Scheme[] scheme) {
			Checker.ArgumentNotNull(scheme);
			var newTables = scheme
				.Where()
				.Select(ts => new { Scheme = ts, Table = ts.MakeTable(this) })
				.ToArray();

			// Column schemes with numbers 0, 1, 0 give passes 0 then 1. Every table finishes pass
			// 0 before any table starts pass 1, so relation columns find the mapping columns they
			// need.
			var numbers = newTables.SelectMany(st=>st.Scheme.ColumnSchemes)
				.Select(cs=>cs.DelayedSeriarizing)
				.Distinct()
				.OrderBy(n=>n);

			foreach (var number in numbers) {
				foreach (var anon in newTables) {
					anon.Scheme.MakeTable((DataTableCore)anon.Table,number);
				}
			}
		}
		
		public override string ToString() {
			return this.TableCount.ToString() + "Tables";
		}
	}

	
}
