using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation {
	public partial class SelectionModel<T> : ModelScheme {
		public SelectionModel(DataHeadSet<IDataHead> data, string resultLabel = null, string name = null)
			: this(data, data.MatchOf<IDataVector<string>>(resultLabel ?? "result"), name) {
		}
		public SelectionModel(DataHeadSet<IDataHead> data, IDataVector<string> selectionResult, string name = null)
			: this(
				name,
				data,
				selectionResult,
				selectionResult.Where().Distinct().ToArray()
			) {
		}
			
		private static IEnumerable<IDataHead> GetVector<S>(string key, IEnumerable<IDataHead> data) {
			// Columns are matched by value type and by a name that ends with the key.
			var vec = data.Where(head => head != null && head.ValueType == typeof(S) && head.Name.EndsWith(key));

			return vec;
		}
		private static string GetParameterName(KeyValuePair<string, IDataHead> pair) {
			// The key suffix is stripped, so a column named "priceA" with key "A" gives the
			// parameter name "price".
			var name = pair.Value.Name.Substring(0, pair.Value.Name.Length - pair.Key.Length);

			return name;
		}

		public ReadOnlyVector<Tuple<string, DataHead, IModelParameter>> Parameters {
			get { return this._params; }
		}
		public ReadOnlyVector<Tuple<string, DataHead>> Selectable {
			get { return this._selectable; }
		}
		public DataHead Result {
			get { return this._result; }
		}
	}
}
