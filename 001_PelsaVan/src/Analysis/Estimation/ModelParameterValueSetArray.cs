/*
 * Builds a parameter set whose new parameters live in one T array, exposed as CompositeBase,
 * followed by referred parameters that keep their own storage. Code that evaluates over the array,
 * such as a compiled expression, sees every value set through these parameters.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation {
	public partial class ModelParameterValueSetArray<T> : ModelParameterValueSet<T>, IComposite<T[]> {
		private readonly T[] _array;

		public T[] CompositeBase {
			get { return this._array; }
		}

		public ModelParameterValueSetArray(IEnumerable<IModelParameter> newArrayParameters, IEnumerable<IModelParameterValue<T>> refferedParameters = null)
			: this(ModelParameter.Distinct(newArrayParameters, typeof(T)).ToArray(), (refferedParameters ?? refferedParameters.ToEmpty()).Where().ToArray()) {
		}
		/// <summary>
		/// The array has one slot per distinct new parameter of type T, so slot i belongs to the
		/// i-th of them.
		/// </summary>
		private ModelParameterValueSetArray(ModelParameter[] newArrayParameters, IModelParameterValue<T>[] refferedParameters)
			: this(new T[newArrayParameters.Length], newArrayParameters, refferedParameters) {
		}
		/// <summary>
		/// Each new parameter reads and writes its own slot of the array; the referred parameters follow
		/// them.
		/// </summary>
		private ModelParameterValueSetArray(T[] array, ModelParameter[] newArrayParameters, IModelParameterValue<T>[] refferedParameters)
			: base(newArrayParameters.Select((param, i) => param.ToValue<T>(array, i)).Concat(refferedParameters)) {
			this._array = array;
		}
	}
}
