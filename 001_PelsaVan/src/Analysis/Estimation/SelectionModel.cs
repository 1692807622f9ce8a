/*
 * Builds a selection model from data columns and a string column that holds each observed choice.
 * The distinct values of that column become keys. For each key, the T columns whose names end with
 * it are grouped by the name prefix into shared coefficient parameters, and the bool columns
 * ending with it record selectability. The base ModelScheme receives the distinct parameters, plus
 * the selectability columns followed by the result column as its data heads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation {
	public partial class SelectionModel<T> : ModelScheme {
		/// <summary>
		/// One entry per key and matched column, so several entries can share one parameter.
		/// </summary>
		private readonly ReadOnlyVector<Tuple<string, DataHead, IModelParameter>> _params;
		private readonly ReadOnlyVector<Tuple<string, DataHead>> _selectable;
		private readonly DataHead _result;

		/// <summary>
		/// For each key, the columns of type T whose name ends with the key become the explained
		/// values and the bool columns ending with it tell whether the key is selectable.
		/// </summary>
		private SelectionModel(string name, DataHeadSet<IDataHead> data, IDataVector<string> selectionResult, string[] keys)
			: this(name ?? selectionResult.Name + "SelectionModel", MakeParameters(keys, data),
				keys.SelectMany(key => GetVector<bool>(key, data).Select(head => Tuple.Create(key, head.ToDataHead()))).ToArray(),
				selectionResult.ToDataHead()) {
		}
		private SelectionModel(string name, Tuple<string, DataHead, IModelParameter>[] parameters, Tuple<string, DataHead>[] selectable, DataHead result)
			: base(name, parameters.Select(tuple => tuple.Item3).Distinct(), null,
				selectable.Select(tuple => (IDataHead)tuple.Item2).ConcatItem(result)) {
			this._params = parameters.ToReadOnlyVector();
			this._selectable = selectable.ToReadOnlyVector();
			this._result = result;
		}
		/// <summary>
		/// Columns of the same parameter name share one parameter, whose targets are those columns.
		/// </summary>
		private static Tuple<string, DataHead, IModelParameter>[] MakeParameters(string[] keys, IEnumerable<IDataHead> data) {
			// A column can match several keys when one key ends another: with keys "A" and "BA",
			// column "xBA" matches both and yields two pairs with the prefixes "xB" and "x".
			var pairs = keys.SelectMany(key => GetVector<T>(key, data).Select(head => new KeyValuePair<string, IDataHead>(key, head))).ToArray();
			// Grouping is by prefix only, so "priceCar" under key "Car" and "priceBus" under key
			// "Bus" share a parameter "price", with "priceCar" as its first target.
			var parameters = pairs.GroupBy(GetParameterName).ToDictionary(group => group.Key,
				group => (IModelParameter)group.Key.ToModelParameter(typeof(T), ParameterUsage.Coefficient, group.First().Value, group.Skip(1).Select(pair => pair.Value).ToArray()));
			return pairs.Select(pair => Tuple.Create(pair.Key, pair.Value.ToDataHead(), parameters[GetParameterName(pair)])).ToArray();
		}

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
			// Null heads are skipped, and a column matches only when its value type is exactly S.
			var vec = data.Where(head => head != null && head.ValueType == typeof(S) && head.Name.EndsWith(key));

			return vec;
		}
		private static string GetParameterName(KeyValuePair<string, IDataHead> pair) {
			// Cutting the key off the end is safe because GetVector kept only names ending with
			// it. A column named exactly like the key gives an empty parameter name.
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
