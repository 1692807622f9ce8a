/*
 * Exposes a list of model parameters as an indexed vector, so reading or writing index i goes
 * straight to the Value of the i-th parameter. Assign copies values in from another list of
 * parameters.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation {
	public partial class ModelParameterValueSet<T> : VectorAssignableCollectionCore<T>, IModelParameterValueSet<T> {
		private readonly ReadOnlyVector<IModelParameterValue<T>> _parameters;

		public ModelParameterValueSet(IEnumerable<IModelParameterValue<T>> parameters) {
			Checker.ArgumentNotNull(parameters);
			// Distinct drops repeated parameters, so each one holds a single index.
			this._parameters = parameters.Where().Distinct().ToArray().ToReadOnlyVector();
		}
		protected sealed override T GetImpl(int index) {
			return this._parameters[index].Value;
		}

		protected sealed override void SetImpl(int index, T value) {
			this._parameters[index].Value = value;
		}

		protected sealed override int CountImpl() {
			return this._parameters.Count;
		}

		public IVector<IModelParameterValue<T>> Parameters {
			get { return this._parameters; }
		}
		public void Assign(IEnumerable<IModelParameterValue<T>> parameters, bool nameMatch = false) {
			Checker.ArgumentNotNull(parameters);
			var paramArray = parameters.Where().ToArray();

			foreach(var p in this.Parameters) {
				// A parameter equal under ModelParameter.Equals wins; the name is tried only when
				// nothing is equal and nameMatch is true. A parameter with no match keeps its
				// value.
				var value = paramArray.FirstOrDefault(pp => ModelParameter.Equals(p, pp))
					?? (nameMatch ? paramArray.FirstOrDefault(pp => pp.Name == p.Name) : null);
				if(value != null) p.Value = value.Value;
			}
		}

		public override string ToString() {
			return "[" + this.Parameters.Select(p => p.Name).ToSingleString("|") + "]";
		}
	}
}
