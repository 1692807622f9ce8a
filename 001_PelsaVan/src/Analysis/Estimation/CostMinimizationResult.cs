/*
 * Holds the outcome of a cost minimization: the cost with every parameter at zero, the latest
 * minimum cost, and a standard-error vector. The constructor's steps must run in order. The zero
 * cost is computed while the parameters are zeroed, and the saved values are assigned back only
 * afterward.
 */
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis.Estimation
{
    public class CostMinimizationResult<T>
        : CostMinimizationResultCore<T>
    {
        private T _min_cost;
        private readonly T _zero_cost;
        private readonly IAssignableVector<T> _std_error;


        public CostMinimizationResult(ICostMinimizingFunction<T> function)
            : base(function)
        {
            // The current values are saved before the parameters are zeroed so that Assign can put
            // them back; without this the function would be left sitting at zero.
            var values = function.Parameters.Select(param => param.Value).ToArray();
            var zero = OperationInfo.Zero<T>();
            foreach (var parameter in function.Parameters)
            {
                parameter.Value = zero;
            }
            _zero_cost = function.CalculateZeroCost(true);
            // Until UpdateCostMin is called, the minimum cost is the zero cost.
            _min_cost = _zero_cost;
            _std_error = function.NewVector();
            function.Assign(values);
        }

        protected CostMinimizationResult(CostMinimizationResult<T> copy)
            : base(copy.CompositeBase.Clone())
        {
            _min_cost = copy._min_cost;
            _zero_cost = copy._zero_cost;
            _std_error = copy._std_error.AsVectorCollection.ToVectorCopy();
        }

        public override ICostMinimizingFunction<T> Clone()
        {
            return new CostMinimizationResult<T>(this);
        }

        public void UpdateCostMin()
        {
            // Recomputes from the function's current state, so call it after the parameters hold
            // the minimizing values.
            _min_cost = this.CompositeBase.CalculateCost();
        }

        protected internal IAssignableVector<T> StandardError()
        {
            return _std_error;
        }
        
        public sealed override T CostMin
        {
            get { return _min_cost; }
        }
        
        public sealed override T CostZero
        {
            get { return _zero_cost; }
        }

        /// <summary>
        /// Reads entry i of the standard-error vector directly; quick has no effect here.
        /// </summary>
        public override T StandardError(int i, bool quick = false)
        {
            return ((IEditableKeyValueCollection<int, T>)_std_error)[i];
        }

    }
}
