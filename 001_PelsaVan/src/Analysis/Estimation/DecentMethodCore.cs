/*
 * Minimizes a cost function by iterative descent, moving its parameter vector one step at a time.
 * Subclasses compute each step in UpdateDecentVector and the error estimate in
 * UpdateStandardError. UpdateResult drives the loop: it writes each new point into the function's
 * live parameters, recomputes the gradient there, and moves the current point and step into the
 * previous slots. The loop ends when the step's squared length drops below the threshold or the
 * iteration cap is reached.
 */
using System.Linq.Expressions;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis.Estimation
{
    internal abstract partial class DecentMethodCore<T> : ICostMinimizationMethod<T>
    {
        /// <summary>
        /// Generic arithmetic for T (zero, add, multiply, compare), which UpdatingCheck uses
        /// because T has no operators of its own.
        /// </summary>
        internal readonly OperationInfo<T>.FunctionsSet _f;
        private readonly CostMinimizationResult<T> _result;
        /// <summary>
        /// _params writes straight into the function's parameters. The other vectors are working
        /// copies of points, steps and the gradient, and subclasses read them through the
        /// properties below.
        /// </summary>
        private readonly IAssignableVector<T> _prev, _decent_prev, _current, _decent, _grad, _params;
        private readonly Matrix<T>.Vector _decented;

        public abstract ICostMinimizationMethod<T> Clone();

        public T CalculationThreshold
        {
            get { return _threshold; }
            set { _threshold = value; }
        }
        public T EpsilonForGradientMul
        {
            get { return _epsilon_mul; }
            set { _epsilon_mul = value; }
        }
        public T EpsilonForGradientAdd
        {
            get { return _epsilon_add; }
            set { _epsilon_add = value; }
        }

        public int CalculationCount
        {
            get { return _calculation_count; }
        }
        public int CalculationCountThreshold
        {
            get { return _calculation_count_max; }
            // LimitMin(1) keeps the cap at 1 or more, so at least one iteration is allowed.
            set { _calculation_count_max = value.LimitMin(1); }
        }

        public ICostMinimizationResult<T> Result
        {
            get { return _result; }
        }
        public IAssignableVector<T> Previous
        {
            get { return _prev; }
        }
        public IAssignableVector<T> PreviousDecent
        {
            get { return _decent_prev; }
        }
        public IAssignableVector<T> Current
        {
            get { return _current; }
        }
        public IAssignableVector<T> Decent
        {
            get { return _decent; }
        }
        public IAssignableVector<T> Gradient
        {
            get { return _grad; }
        }
        public IAssignableVector<T> Parameters
        {
            get { return _params; }
        }
        public IAssignableVector<T> StandardError
        {
            get { return _result.StandardError(); }
        }

        private T _threshold;
        private T _epsilon_mul;
        private T _epsilon_add;
        private int _calculation_count_max;

        private int _calculation_count;

        protected DecentMethodCore(ICostMinimizingFunction<T> function)
        {
            _f = OperationInfo.GetFunctions<T>(true, true, false, false);
            _threshold = OperationInfo.ConstReal<T>(0.001);
            _epsilon_mul = OperationInfo.ConstReal<T>(0.001);
            _epsilon_add = OperationInfo.ConstReal<T>(0.001);
            _calculation_count_max = 100;
            _result = new CostMinimizationResult<T>(function);
            _prev = function.NewVector();
            _decent_prev = function.NewVector();
            _current = function.NewVector();
            _decent = function.NewVector();
            _grad = function.NewVector();
            _params = function.Parameters.ReturnAs<IVector<IEditableValue<T>>>().ToAssignableVector();
            // Built once here. UpdateResult reads it after every step update without rebuilding
            // it, taking the new point as the previous point plus the step.
            _decented = _prev.AsVector + _decent.AsVector;
        }
        protected abstract void UpdateStandardError();
        protected abstract void UpdateDecentVector();
        protected void ParametersAssignCurrent()
        {
            _params.Assign(_current);
        }
        protected void CurrentAssignParameters()
        {
            _current.Assign(_params);
        }
        public bool UpdateResult()
        {
            // The first step sits outside the loop so that UpdateDecentVectorFirst can differ from
            // later steps. _prev keeps the starting point through this step and into the first
            // loop pass.
            _current.Assign(_params);
            _result.CompositeBase.MakeGradientVector(_grad, _epsilon_mul, _epsilon_add);
            _prev.Assign(_current);

            UpdateDecentVectorFirst();
            _current.Assign(_decented);
            ParametersAssignCurrent();
            _result.CompositeBase.MakeGradientVector(_grad, _epsilon_mul, _epsilon_add);
            _decent_prev.Assign(_decent);

            // _calculation_count is a field, so after the loop it holds the iteration at which a
            // break happened, or the cap if no break happened.
            for (_calculation_count = 0; _calculation_count < _calculation_count_max; ++_calculation_count)
            {
                UpdateDecentVector();
                _current.Assign(_decented);
                ParametersAssignCurrent();
                _result.CompositeBase.MakeGradientVector(_grad, _epsilon_mul, _epsilon_add);
                _prev.Assign(_current);
                _decent_prev.Assign(_decent);

                if (!UpdatingCheck())
                    break;
            }

            // The final cost and standard error are computed only once, at the point where the
            // loop stopped.
            _result.UpdateCostMin();
            UpdateStandardError();

            // True when the loop broke on convergence. With a cap of 100, a break at iteration 5
            // leaves the count at 5 and returns true; running all 100 iterations returns false.
            return _calculation_count < _calculation_count_max;
        }
        protected virtual void UpdateDecentVectorFirst()
        {
            UpdateDecentVector();
        }
        protected virtual bool UpdatingCheck()
        {
            // Sums the squares of the step's components, so the threshold is compared against the
            // squared length. A threshold of 0.001 stops the loop once the step is shorter than
            // about 0.0316.
            var len = _f.x0;
            for (int i = 0; i < _decent.Dim; ++i)
                len = _f.add(len, _f.mul(_decent[i], _decent[i]));
            return _f.Compare(len, _threshold) >= 0;
        }
    }
}
