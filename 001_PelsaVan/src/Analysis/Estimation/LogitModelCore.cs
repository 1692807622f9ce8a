/*
 * Resolves a selection scheme against the cached data of the base record set. The result lets a
 * logit subclass look up three things by alternative key: the parameter and data pairs, the
 * availability flag, and the chosen alternative of the current record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// A Logit Model with multinomial-value.
	/// </summary>
	/// <typeparam name="T">The value-type.</typeparam>
	public abstract partial class LogitModelCore<T> : ModelDataRecords<T>
	{
		private readonly IDictionary<string, ReadOnlyVector<ModelParameterValueDataPair<T, T>>> _params;
		private readonly IDictionary<string, IDataValue<bool>> _selectable;
		private readonly IDataValue<string> _result;

		/// <summary>
		/// Initializes a new instance of the LogitModelCore`1 class.
		/// </summary>
		/// <param name="candicates">Data of candicates.</param>
		/// <param name="scheme">A logit model.</param>
		public LogitModelCore(IEnumerable<IDataVector> candicates, SelectionModel<T> scheme)
			: base(candicates, scheme)
		{
			// Groups scheme parameters by alternative key. Each one maps to the first calculation
			// pair that has the same parameter name and an equal data value, and First throws if
			// none matches.
			this._params = scheme.Parameters.GroupBy(tuple => tuple.Item1).ZipKey(group => group.Key).SelectValues(group =>
				group.Select(tuple => ParameterCalculationTypePairs.First(pair => pair.Parameter.Name == tuple.Item3.Name && pair.DataValue.Equals(tuple.Item2))).ToArray().ToReadOnlyVector()).ToDictionary().ToReadOnly();
			var selectable = scheme.Selectable;
			// Each availability flag is bound to the equal cached boolean value and keyed by its
			// alternative.
			this._selectable = selectable.Select(tuple => TypeInference.Cache(this.CachedValues.OfType<IDataValue<bool>>().First(cache => cache.Equals(tuple.Item2))).WithKey(tuple.Item1)).ToDictionary().ToReadOnly();
			this._result = this.CachedValues.OfType<IDataValue<string>>().First(cache => cache.Equals(scheme.Result));
		}

		public IDictionary<string, ReadOnlyVector<ModelParameterValueDataPair<T, T>>> ParametersFor { get { return this._params; } }

		public IDictionary<string, IDataValue<bool>> Selectable { get { return this._selectable; } }

		public IDataValue<string> Result { get { return this._result; } }
	}
}
