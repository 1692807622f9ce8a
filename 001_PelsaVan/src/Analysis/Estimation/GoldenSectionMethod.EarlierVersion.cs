/*
 * Minimizes a scalar cost over one parameter by golden-section search, yielding a state each time
 * the parameter is set or a lower cost is found, so the caller drives each Function.CalculateCost
 * step by step. GoldenSectionMethod places four ordered points, evaluates them, and on each pass
 * drops one end, shifts the interior points and evaluates one new point, keeping the best
 * parameter seen. The nested MultiSection first samples the cost at MakeParameter points and sorts
 * indexes by cost. For each convex candidate it then seeds _method's four points and runs that
 * loop. ParameterValue must be set before each cost evaluation, so states are only meaningful when
 * consumed in order.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Analysis.Estimation
{
    public partial class GoldenSectionMethod<T> :
        ScalaCostLoopMinimizationCore<T>
    {
        /// <summary>
        /// Places the four golden-section points a &lt; b &lt; c &lt; d across [InitialValue,
        /// InitialValue + Interval], then evaluates the ends and both interior points, so the
        /// update loop starts from known costs.
        /// </summary>
        protected override IEnumerable<CostLoopMinimizationState> MinimizationCore
        {
            // Runs as an iterator, so _a to _d are reset only when enumeration reaches here, and
            // each new enumeration starts the search again.
            get
            {
                _a = InitialValue;
                _b = _f.add(InitialValue, _f.mul(__gold_ratio_s, Interval));
                _c = _f.add(InitialValue, _f.mul(__gold_ratio, Interval));
                _d = _f.add(InitialValue, Interval);
                // Evaluates both ends first, leaving ParameterValue at whichever end cost less.
                foreach (var state in UpdatingLoopCoreInitialize())
                    yield return state;
                // b and then c are evaluated so that _b_value and _c_value exist before the loop's
                // first comparison.
                foreach (var state in UpdateParameterAndCost(true))
                    yield return state;
                foreach (var state in UpdateParameterAndCost(false))
                    yield return state;
            }
        }

        /// <summary>
        /// MinimizeCost starts as the cost at a; a second CostUpdated is yielded only if d turns
        /// out lower.
        /// </summary>
        private IEnumerable<CostLoopMinimizationState> UpdatingLoopCoreInitialize()
        {
            ParameterValue = _a;
            yield return CostLoopMinimizationState.ParameterChanged;

            MinimizeCost = Function.CalculateCost();
            yield return CostLoopMinimizationState.CostUpdated;

            ParameterValue = _d;
            yield return CostLoopMinimizationState.ParameterChanged;

            T da = Function.CalculateCost();
            if (_grater_than(MinimizeCost, da))
            {
                MinimizeCost = da;
                yield return CostLoopMinimizationState.CostUpdated;
            }
            else
                ParameterValue = _a;
        }

        /// <summary>
        /// Evaluates b when updateB is true, otherwise c, keeps it as ParameterValue only if it
        /// lowers MinimizeCost, and otherwise restores the previous best point.
        /// </summary>
        private IEnumerable<CostLoopMinimizationState> UpdateParameterAndCost(bool updateB)
        {
            // Captured before the change so that a worse point can be undone.
            T current = ParameterValue;
            ParameterValue = updateB ? _b : _c;
            yield return CostLoopMinimizationState.ParameterChanged;

            T next = Function.CalculateCost();
            if (_grater_than(MinimizeCost, next))
            {
                MinimizeCost = next;
                yield return CostLoopMinimizationState.CostUpdated;
            }
            else
            {
                ParameterValue = current;
            }

            // Stored even when the point was not an improvement, because the loop compares
            // _b_value with _c_value on the next pass.
            if (updateB)
                _b_value = next;
            else
                _c_value = next;
        }

        /// <summary>
        /// 更新反復計算
        /// </summary>
        /// <returns>コスト更新状態</returns>
        protected override IEnumerable<CostLoopMinimizationState> UpdatingLoopCore()
        {
            // Each pass shrinks the bracket once and evaluates exactly one point, so MaxCount
            // bounds the evaluations made after initialization.
            for (int count = 0; count < MaxCount; count++)
            {
                // When _grater_than(_c_value, _b_value) holds, d is dropped and the search keeps
                // [a, c]; otherwise a is dropped.
                bool updateB = _grater_than(_c_value, _b_value);

                if (updateB)
                {
                    // Old c becomes d and old b becomes c, so only the new b needs computing and
                    // evaluating.
                    _d = _c;
                    _c = _b;
                    _b = _f.add(_f.mul(__gold_ratio, _a), _f.mul(__gold_ratio_s, _d));

                    // Costs move with their points, so the next comparison uses already known
                    // values.
                    _d_value = _c_value;
                    _c_value = _b_value;
                }
                else
                {
                    // Mirror case: old b becomes a and old c becomes b, and a new c is placed
                    // between a and d.
                    _a = _b;
                    _b = _c;
                    _c = _f.add(_f.mul(__gold_ratio_s, _a), _f.mul(__gold_ratio, _d));

                    _a_value = _b_value;
                    _b_value = _c_value;
                }

                // Evaluates whichever interior point was just recomputed.
                foreach (var state in UpdateParameterAndCost(updateB))
                    yield return state;
            }

        }

        public partial class MultiSection :
            ScalaCostLoopMinimizationCore<T>
        {
            /// <summary>
            /// 黄金分割法で極値を探索します。
            /// </summary>
            /// <returns>コストが減少したことを示す状態リスト</returns>
            IEnumerable<CostLoopMinimizationState> GoldenSelectionMethod()
            {
                // InitialValue is sample 0, and its cost seeds both _values[0] and MinimizeCost.
                ParameterValue = InitialValue;
                yield return CostLoopMinimizationState.ParameterChanged;

                _values[0] = MinimizeCost = Function.CalculateCost();
                yield return CostLoopMinimizationState.CostUpdated;

                var interval = SectionInterval;
                for (int i = 1; i < _values.Length; i++)
                {
                    // Each lower sample cost is reported, but ParameterValue is left at the last
                    // sample rather than the best one.
                    ParameterValue = MakeParameter(i, interval);
                    yield return CostLoopMinimizationState.ParameterChanged;

                    _values[i] = Function.CalculateCost();
                    if (_grater_than(MinimizeCost, _values[i]))
                    {
                        MinimizeCost = _values[i];
                        yield return CostLoopMinimizationState.CostUpdated;
                    }
                }

                // Candidates are later tried in the order given by _values_comparison.
                _indexes.Sort(_values_comparison);
                _method.MaxCount = MaxCount;

                // CostUpdated is passed on only when _method.MinimizeCost beats the overall
                // minimum, which is then taken over.
                foreach (var state in
                    SearchSelections().SelectMany<int, CostLoopMinimizationState>(UpdatingLoopCoreInitialize))
                {
                    if (state == CostLoopMinimizationState.CostUpdated)
                    {
                        if (_grater_than(MinimizeCost, _method.MinimizeCost))
                        {
                            MinimizeCost = _method.MinimizeCost;
                            yield return state;
                        }
                    }
                    else if (state != default(CostLoopMinimizationState))
                    {
                        // States equal to the default value are swallowed.
                        yield return state;
                    }
                }
            }

            protected override IEnumerable<CostLoopMinimizationState> MinimizationCore
            {
                get { return GoldenSelectionMethod(); }
            }

            /// <summary>
            /// Maps convex candidates to centre indexes that have neighbours on both sides; for
            /// example, with 7 values, convex indexes 0, 3 and 6 give 1, 3 and 5.
            /// </summary>
            IEnumerable<int> SearchSelections()
            {
                // Flags marking that the first or last edge centre has already been emitted, so
                // each is emitted at most once.
                bool f = false, l = false;
                foreach (int index in _indexes.Where(IsConvex))
                {
                    if (index == 0 || index == 1)
                    {
                        if (!f)
                            yield return 1;
                        f = true;
                    }
                    else if (index == _values.Length - 1 || index == _values.Length - 2)
                    {
                        if (!l)
                            yield return _values.Length - 2;
                        l = true;
                    }
                    else
                    {
                        yield return index;
                    }
                }
            }

            IEnumerable<CostLoopMinimizationState> UpdatingLoopCoreInitialize(int mid)
            {
                T step = SectionInterval;
                MakeParameter(mid, step);

                // fwd is true when the left neighbour's cost is not greater than the right's; rear
                // is then mid-1, otherwise mid+1.
                bool fwd = !_grater_than(_values[mid - 1], _values[mid + 1]);
                int rear = mid + (fwd ? -1 : 1);
                // cur and next are combinations of the mid and rear parameters weighted by the
                // gold-ratio constants, giving the two new bracket points.
                T
                    _l = MakeParameter(mid, step),
                    _r = MakeParameter(rear, step),
                    cur = _f.add(_f.mul(_l, __gold_ratio), _f.mul(_r, __gold_ratio_s)),
                    next = _f.sub(_f.mul(_l, __gold_ratio_inv), _f.mul(_r, __gold_ratio));
                ParameterValue = next;
                yield return CostLoopMinimizationState.ParameterChanged;

                T value_of_cur = Function.CalculateCost();
                // If the first probe beats _values[mid], its cost goes to _method.MinimizeCost and
                // this candidate stops without running the loop.
                if (_grater_than(_values[mid], value_of_cur))
                {
                    _method.MinimizeCost = value_of_cur;
                    yield return CostLoopMinimizationState.CostUpdated;
                    yield break;
                }

                ParameterValue = cur;
                yield return CostLoopMinimizationState.ParameterChanged;

                T value_of_next = Function.CalculateCost();
                yield return CostLoopMinimizationState.CostUpdated;

                // With fwd, rear is a and mid is c; otherwise mid is b and rear is d, and the
                // probed points fill the other two slots.
                if (fwd)
                {
                    _method._a = _r;
                    _method._a_value = _values[rear];
                    _method._c = _l;
                    _method._c_value = _values[mid];
                    _method._b = cur;
                    _method._b_value = value_of_next;
                    _method._d = next;
                    _method._d_value = value_of_cur;
                }
                else
                {
                    _method._d = _r;
                    _method._d_value = _values[rear];
                    _method._b = _l;
                    _method._b_value = _values[mid];
                    _method._c = cur;
                    _method._c_value = value_of_next;
                    _method._a = next;
                    _method._a_value = value_of_cur;
                }
                // _method's loop continues from these points, and its states return through
                // GoldenSelectionMethod's filter.
                foreach (var state in _method.UpdatingLoopCore())
                    yield return state;
            }
        }

    }
}
