/*
 * Presents a fixed list of model parameters as an assignable vector, where reading or writing an
 * element reads or writes that parameter's Value directly. The list order and length are fixed at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
    sealed partial class ParameterVector<T> : VectorAssignableCollectionCore<T>
    {
        private readonly ReadOnlyVector<IModelParameterValue<T>> _parameters;

        public ParameterVector(IEnumerable<IModelParameterValue<T>> paramters)
        {
            // ToArray takes a copy of the sequence, so items added to the source later are not
            // seen.
            _parameters = paramters.ToArray().ToReadOnlyVector();
        }

        protected sealed override T GetImpl(int index) { return _parameters[index].Value; }

        protected sealed override void SetImpl(int index, T value) { _parameters[index].Value = value; }

        protected sealed override int CountImpl() { return _parameters.Count; }
    }
}
