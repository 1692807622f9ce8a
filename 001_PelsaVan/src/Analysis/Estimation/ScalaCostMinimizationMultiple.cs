/*
 * Minimizes a cost over one parameter by adding a step to it, starting at InitialValue. A step
 * that lowers the cost is kept and the next probe uses the same step. A step that does not lower
 * it is undone, and the step is multiplied by StepRangeMultiply. The loop yields a state for each
 * probe and each improvement and makes MaxCount probes after the first evaluation.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace PelsaVan.Analysis.Estimation
{
    #region ScalaCostMinimizationMultiple
    /// <summary>
    /// St値のような推定量と評価量の間で動的に設定される係数を伴ったモデルの評価関数を最小化するためのクラスです。
    /// </summary>
    public class ScalaCostMinimizationMultiple<T> : ScalaCostLoopMinimizationCore<T>
    {
        private readonly OperationInfo<T>.FunctionsSet _f;
        private T _minimum_parameter, _previous, _previous_cost;
        private T _step_range, _initial_step_range, _step_range_multiply;

        public T InitialStepRange
        {
            get { return _initial_step_range; }
            set { _initial_step_range = value; }
        }

        public T StepRangeMultiply
        {
            get { return _step_range_multiply; }
            set
            {
                // Both bounds are exclusive; the constructor sets the default factor to 0.5.
                Checker.ArgumentTrue(_f.Compare(value, _f.p1) < 0, 1, null);
                Checker.ArgumentTrue(_f.Compare(value, _f.x0) > 0, 1, null);
                _step_range_multiply = value;
            }
        }

        public ScalaCostMinimizationMultiple(ICostMinimizingFunction<T> function, int index = 0)
            : base(function, index)
        {
            _f = OperationInfo.GetFunctions<T>(true, false, false, false);
            _initial_step_range = _f.p2;
            _step_range_multiply = _f.cast(0.5);
            // The working values hold OperationInfo.ConstInvalid until UpdatingLoop assigns them.
            _previous_cost = _previous = _step_range = OperationInfo.ConstInvalid<T>();
            MinimizeCost = _previous_cost;
            ParameterValue = _previous;
        }

        #region UpdatingLoop
        public override IEnumerable<CostLoopMinimizationState> UpdatingLoop()
        {
            ParameterValue = InitialValue;
            _previous = ParameterValue;
            yield return CostLoopMinimizationState.ParameterChanged;
            MinimizeCost = Function.CalculateCost();
            yield return CostLoopMinimizationState.CostUpdated;
            _previous = ParameterValue;
            _previous_cost = MinimizeCost;
            // The step is reset on each run, so a changed InitialStepRange applies from the next
            // enumeration.
            _step_range = _initial_step_range;
            for (var i = 0; i < MaxCount; i++)
            {
                _minimum_parameter = ParameterValue;
                ParameterValue = _f.add(ParameterValue, _step_range);
                yield return CostLoopMinimizationState.ParameterChanged;
                var cost = Function.CalculateCost();
                var result = _f.Compare(cost, MinimizeCost);
                // Only a strictly lower cost counts; an equal cost counts as a failed step.
                // Example with step s and factor 0.5: if InitialValue + s is not lower, the
                // parameter returns and the next probe is InitialValue + s/2, then s/4.
                if (result < 0)
                {
                    _previous = ParameterValue;
                    _previous_cost = MinimizeCost;
                    MinimizeCost = cost;
                    yield return CostLoopMinimizationState.CostUpdated;
                }
                else
                {
                    // Undoing the step keeps ParameterValue equal to the parameter of MinimizeCost
                    // after every pass.
                    ParameterValue = _minimum_parameter;
                    _step_range = _f.mul(_step_range, _step_range_multiply);
                }
            }
        }
        #endregion

    }
    #endregion
}
