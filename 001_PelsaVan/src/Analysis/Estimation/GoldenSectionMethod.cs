/*
 * Finds a minimum of a one-parameter cost function by golden-section search, exposed as a lazily
 * enumerated stream of CostLoopMinimizationState values that reports each probe and each
 * improvement. The outer class brackets the search from InitialValue over Interval and narrows the
 * bracket with one new evaluation per iteration. The nested MultiSection samples evenly spaced
 * points, runs an inner golden search around each local minimum it finds and keeps the best
 * result. Bracket points, their costs and ParameterValue live in instance fields, so overlapping
 * enumerations of one instance would share them, and nothing runs until the caller enumerates the
 * sequence.
 */
using PelsaVan.Collections.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Linq.Expressions;

namespace PelsaVan.Analysis.Estimation
{
    #region GoldenSectionMethod<T>
    /// <summary>
    /// 評価関数の 山の数 が 1 であることを保証しているときに有効な極小値を探す方法です。
    /// グラフにして目で見たときの「谷」の数が 2 でも山が 1 であれば何も問題は発生しません。
    /// 山の数が 1 であることを保証していない場合は必ず多重な場合の極小値を考慮した MultipleLoop で実装してください。
    /// </summary>
    public class GoldenSectionMethod<T> : ScalaCostLoopMinimizationCore<T>
    {
        #region Field
        readonly OperationInfo<T>.FunctionsSet _f;
        readonly Func<T, T, bool> _grater_than;
        T _interval;
        static readonly T __gold_ratio;
        static readonly T __gold_ratio_s;
        static readonly T __gold_ratio_inv;
        #region loop variables
        /// <summary>
        /// Bracket points, kept ordered a &lt; b &lt; c &lt; d while Interval is positive; each
        /// iteration drops one end and reuses the interior point on the kept side.
        /// </summary>
        T _a, _b, _c, _d;
        /// <summary>
        /// Only _b_value and _c_value steer the narrowing; they hold the costs of the current b and
        /// c.
        /// </summary>
        T _a_value, _b_value, _c_value, _d_value;
        #endregion
        #endregion

        /// <summary>
        /// 初項が指定されなかった場合にのみ参照される、黄金探索初項からの探索間隔を取得・設定します。
        /// </summary>
        public T Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        #region static constractor
        static GoldenSectionMethod()
        {
            var f = OperationInfo.GetFunctions<T>(true, true, false, false);
            // Computed once per closed type T: the ratio comes from the square root of five,
            // __gold_ratio_s is 1 − ratio and __gold_ratio_inv is 1 + ratio, which equals 1/ratio
            // for the golden value 0.618.
            __gold_ratio = f.div(f.add(f.sqrt(f.cast(5)), f.n1), f.p2);
            __gold_ratio_s = f.sub(f.p1, __gold_ratio);
            __gold_ratio_inv = f.add(f.p1, __gold_ratio);
        }
        #endregion

        #region Constructors
        public GoldenSectionMethod(ICostMinimizingFunction<T> function)
            : base(function, 0)
        {
            this._f = OperationInfo.GetFunctions<T>(true, false, false, false);
            this._grater_than = OperationInfo.Func<T>.GreaterThan;
            this._interval = OperationInfo.One<T>();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// 評価関数から、指定位置におけるP(parameter)を引数として評価関数の値を計算します。
        /// </summary>
        /// <param name="parameter">パラメータ</param>
        /// <returns>パラメータに対応した評価関数の値</returns>
        T FunctionCalcurate(T parameter)
        {
            ParameterValue = parameter;
            return Function.CalculateCost();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// 元になったロジックに基づいて黄金率探索法により評価関数の極小値を探索します。
        /// </summary>
        public sealed override IEnumerable<CostLoopMinimizationState> UpdatingLoop()
        {
            // Concat chains iterators, so Initialize runs only when enumeration reaches it, and
            // InitialValue or Interval set after calling UpdatingLoop but before enumerating are
            // still used. Order: place the four points, probe a and d, probe b then c, narrow
            // MaxCount times, then finish with CostMinimized.
            var states = Initialize()
                .Concat(UpdateParameterAndCostAD())
                .Concat(UpdateParameterAndCost(true))
                .Concat(UpdateParameterAndCost(false))
                .Concat(UpdatingLoopCore())
                .ConcatItem(CostLoopMinimizationState.CostMinimized);
            return states;
        }

        IEnumerable<CostLoopMinimizationState> Initialize()
        {
            // Example with InitialValue 0, Interval 1 and ratio 0.618: a = 0, b = 0.382, c =
            // 0.618, d = 1, so b and c split the bracket at the golden points from each end.
            _a = InitialValue;
            _b = _f.add(InitialValue, _f.mul(__gold_ratio_s, Interval));
            _c = _f.add(InitialValue, _f.mul(__gold_ratio, Interval));
            _d = _f.add(InitialValue, Interval);
            // Yields nothing; the assignments above still run lazily inside the chained sequence.
            yield break;
        }

        IEnumerable<CostLoopMinimizationState> UpdateParameterAndCostAD()
        {
            // The cost at a seeds MinimizeCost unconditionally, so every later comparison has a
            // baseline.
            ParameterValue = _a;
            yield return CostLoopMinimizationState.ParameterChanged;
            MinimizeCost = Function.CalculateCost();
            yield return CostLoopMinimizationState.CostUpdated;
            // far parameter
            ParameterValue = _d;
            yield return CostLoopMinimizationState.ParameterChanged;
            var cost = Function.CalculateCost();
            // Strictly greater: on a tie d is not accepted and ParameterValue returns to a,
            // keeping ParameterValue equal to the parameter whose cost is MinimizeCost.
            if (_grater_than(MinimizeCost, cost))
            {
                MinimizeCost = cost;
                yield return CostLoopMinimizationState.CostUpdated;
            }
            else
            {
                // 探索範囲の大きさが 0 として回帰する
                ParameterValue = _a;
            }
        }

        IEnumerable<CostLoopMinimizationState> UpdateParameterAndCost(bool updateB)
        {
            // Remembered so that a probe that does not improve can be undone; afterwards
            // ParameterValue again holds the best parameter seen.
            var prev_parameter = ParameterValue;
            ParameterValue = updateB ? _b : _c;
            yield return CostLoopMinimizationState.ParameterChanged;
            var cost = Function.CalculateCost();
            if (_grater_than(MinimizeCost, cost))
            {
                MinimizeCost = cost;
                yield return CostLoopMinimizationState.CostUpdated;
            }
            else
            {
                // 探索範囲の大きさが 0 として回帰する
                ParameterValue = prev_parameter;
            }
            // The probe's cost is recorded whether or not it improved, because UpdatingLoopCore
            // compares the b and c costs with each other rather than with the best.
            if (updateB) _b_value = cost;
            else _c_value = cost;
        }

        IEnumerable<CostLoopMinimizationState> UpdatingLoopCore()
        {
            var phase = 0;
            while (phase < MaxCount)
            {
                // If c costs more than b the minimum lies in [a, c]; otherwise, ties included, it
                // lies in [b, d].
                var next_update_b = _grater_than(_c_value, _b_value);
                if (next_update_b)
                {
                    _d = _c;
                    _c = _b;
                    // With a = 0 and d = 0.618 (the old c): b = 0.618·0 + 0.382·0.618 ≈ 0.236,
                    // that is a + 0.382·(d − a); the old b becomes c and keeps its cost.
                    _b = _f.add(_f.mul(__gold_ratio, _a), _f.mul(__gold_ratio_s, _d));
                    _d_value = _c_value;
                    _c_value = _b_value;
                }
                else
                {
                    _a = _b;
                    _b = _c;
                    // With a = 0.382 (the old b) and d = 1: c = 0.382·0.382 + 0.618·1 ≈ 0.764 = a
                    // + 0.618·(d − a); the bracket shrinks by the ratio each pass.
                    _c = _f.add(_f.mul(__gold_ratio_s, _a), _f.mul(__gold_ratio, _d));
                    _a_value = _b_value;
                    _b_value = _c_value;
                }
                // Evaluates only the freshly placed point, not the one carried over.
                foreach (var item in UpdateParameterAndCost(next_update_b))
                {
                    yield return item;
                }
                phase++;
            }
        }
        #endregion

        /// <summary>
        /// 評価関数の 山の数 が 1 であることを保証していない場合の極小値を探す方法です。
        /// 函数そのものが 1 つの山によって構成されている場合にも呼ぶことが出来ます。
        /// ただし GoldenSectionMethod を直接呼ぶよりにパフォーマンスが低下します。
        /// 指定する分割数が多すぎると探索目的範囲が狭くなっているのに探索範囲が広がるためパフォーマンスが低下します。
        /// 逆に指定する分割数が少なすぎると、関数内の極小値を見逃してしまいます。
        /// こちらも山の数を誤精査する可能性が発生します。
        /// </summary>
        public class MultiSection : ScalaCostLoopMinimizationCore<T>
        {
            #region Fields
            readonly OperationInfo<T>.FunctionsSet _f;
            readonly Func<T, T, bool> _grater_than;
            /// <summary>
            /// Never returns 0: it returns 1 when the first index's cost is greater, else -1. Under
            /// the usual Comparison contract, sorting orders sections by ascending cost, e.g. costs
            /// {3, 1, 2} sort the indexes to {1, 2, 0}.
            /// </summary>
            readonly Comparison<int> _values_comparison;
            readonly int[] _indexes;
            /// <summary>
            /// Cost at each sample, filled by UpdatingLoop; index i is the sample at InitialValue +
            /// i·SectionInterval.
            /// </summary>
            readonly T[] _values;
            readonly GoldenSectionMethod<T> _method;
            #endregion

            #region Properties
            public int SectionCount { get { return _values.Length; } }

            public T SectionInterval
            {
                // Sample spacing, stored as the inner search's Interval: the getter multiplies by
                // the ratio and the setter by 1 + ratio, so setting 1 gives an inner Interval of
                // about 1.618 and reads back 1.
                get { return _f.mul(_method.Interval, GoldenSectionMethod<T>.__gold_ratio); }
                set { _method.Interval = _f.mul(value, GoldenSectionMethod<T>.__gold_ratio_inv); }
            }

            public T Interval
            {
                get { return _f.mul(SectionInterval, _f.cast(SectionCount)); }
                // Total span split evenly: with 4 sections, setting 2 gives SectionInterval 0.5;
                // the getter returns SectionInterval times SectionCount.
                set { SectionInterval = _f.mul(value, OperationInfo.ConstReal<T>(1.0 / SectionCount)); }
            }
            #endregion

            #region Constructors
            public MultiSection(ICostMinimizingFunction<T> function, int intervals)
                : base(function, 0)
            {
                _f = OperationInfo.GetFunctions<T>(true, false, false, false);
                _grater_than = OperationInfo.Func<T>.GreaterThan;
                // At least two samples are required; MaxCount starts at the sample count and is
                // later handed to each inner search.
                Checker.ArgumentTrue((1 < intervals), 1, null);
                // The inner search evaluates the same function, so its probes move the same
                // parameter as this search.
                this._method = new GoldenSectionMethod<T>(function);
                this._values = new T[intervals];
                this._indexes = Enumerable.Range(0, intervals).ToArray();
                this._values_comparison = (i, j) => _grater_than(_values[i], _values[j]) ? 1 : -1;
                this.MaxCount = intervals;
            }

            private T MakeParameter(int index, T sectionInterval)
            {
                // Sample position: InitialValue + index * sectionInterval.
                return _f.add(InitialValue, _f.mul(_f.cast(index), sectionInterval));
            }
            #endregion

            #region UpdatingLoops
            public sealed override IEnumerable<CostLoopMinimizationState> UpdatingLoop()
            {
                ParameterValue = InitialValue;
                yield return CostLoopMinimizationState.ParameterChanged;
                var cost = Function.CalculateCost();
                // Sample 0's cost seeds both the table and the running best.
                MinimizeCost = _values[0] = cost;
                yield return CostLoopMinimizationState.CostUpdated;
                var section_interval = SectionInterval;
                for (var i = 1; i < _values.Length; i++)
                {
                    ParameterValue = MakeParameter(i, section_interval);
                    yield return CostLoopMinimizationState.ParameterChanged;
                    _values[i] = Function.CalculateCost();
                    if (_grater_than(MinimizeCost, _values[i]))
                    {
                        MinimizeCost = _values[i];
                        yield return CostLoopMinimizationState.CostUpdated;
                    }
                }

                // After sorting, _indexes[0] is the cheapest sample, which gives the fallback best
                // if no inner search beats it.
                TypeInference.Sort(_indexes, _values_comparison);
                // The inner searches share the parameter, so the best one found is kept apart.
                var best = MakeParameter(_indexes[0], section_interval);

                // Each inner search narrows its bracket MaxCount times.
                _method.MaxCount = MaxCount;
                // Runs one inner golden search for each section SearchSelections yields, in that
                // order. Inner ParameterChanged states are dropped here, and each inner
                // CostMinimized is passed on.
                foreach (var item in SearchSelections().SelectMany(UpdatingLoopCoreInitialize))
                {
                    if (item == CostLoopMinimizationState.CostUpdated)
                    {
                        // Only a strictly lower inner cost is reported and remembered, because
                        // each inner search restarts its own MinimizeCost at its first point.
                        if (!_grater_than(MinimizeCost, _method.MinimizeCost))
                        {
                            continue;
                        }
                        MinimizeCost = _method.MinimizeCost;
                        best = _method.ParameterValue;
                        yield return item;
                    }
                    else if (item == CostLoopMinimizationState.ParameterChanged)
                    {
                    }
                    else yield return item;
                }
                // Leaves the parameter at the best point found, since the last inner probe may lie
                // elsewhere.
                ParameterValue = best;
            }

            IEnumerable<CostLoopMinimizationState> UpdatingLoopCoreInitialize(int mid)
            {
                // The inner bracket starts at the sample before the selected one; its interval,
                // 1.618 sections (see SectionInterval), puts its third point on the selected sample.
                _method.InitialValue = _f.add(InitialValue, _f.mul(_f.cast(mid - 1), SectionInterval));
                // With SectionInterval 1 and mid 3, the inner points are 2, 2.618, 3 and 3.618.
                // Each state is forwarded after the inner probe is mirrored into this search's
                // ParameterValue.
                foreach (var item in _method.UpdatingLoop())
                {
                    if (item == CostLoopMinimizationState.ParameterChanged)
                    {
                        ParameterValue = _method.ParameterValue;
                        yield return item;
                    }
                    else if (item == CostLoopMinimizationState.CostUpdated)
                    {
                        yield return item;
                    }
                    else if (item == CostLoopMinimizationState.CostMinimized)
                    {
                        yield return item;
                    }
                    else yield return item;
                }
            }
            #endregion

            #region Protected Methods
            /// <summary>
            /// 指定された区間の極小値の判定結果を取得します。
            /// </summary>
            /// <param name="section">区間の番号</param>
            /// <returns>指定された区間の極小値</returns>
            protected T GetSectionCost(int section)
            {
                // Meaningful only after UpdatingLoop has filled the table.
                return _values[section];
            }

            /// <summary>
            /// 指定された番目にコストが小さい区間の番号を取得します。
            /// </summary>
            /// <param name="nth">任意の数</param>
            /// <returns>nに対応した区間の番号</returns>
            protected int GetNthSectionIndex(int nth)
            {
                // Before the first UpdatingLoop, _indexes is in plain order; after it, nth 0 gives
                // the cheapest section.
                return _indexes[nth];
            }

            /// <summary>
            /// 指定された値が山になっているかを判定します。
            /// </summary>
            protected bool IsConvex(int section)
            {
                // True when the section costs no more than each neighbour it has, which makes it a
                // local minimum; the first and last sections have one neighbour to compare with.
                // Example: costs {2, 1, 3, 0} mark sections 1 and 3.
                return (section == 0 || !_grater_than(_values[section], _values[section - 1]))
                    && (section == _values.Length - 1 || !_grater_than(_values[section], _values[section + 1]));
            }

            /// <summary>
            /// 該当する値をユーザ定義で取得します。
            /// </summary>
            /// <returns>検査対象の区間番号</returns>
            protected virtual IEnumerable<int> SearchSelections()
            {
                // Sections 0 and 1 both map to 1, and the last two map to Length − 2, each pair at
                // most once. The inner bracket starts one sample before the selection, so it never
                // starts before sample 0. Candidates arrive in ascending cost order because
                // _indexes is sorted.
                var return_min = false;
                var return_max = false;
                foreach (var index in _indexes.Where(IsConvex))
                {
                    if (index == 0 || index == 1)
                    {
                        if (!return_min) yield return 1;
                        return_min = true;
                    }
                    else if (index == _values.Length - 1 || index == _values.Length - 2)
                    {
                        if (!return_max) yield return _values.Length - 2;
                        return_max = true;
                    }
                    else
                    {
                        yield return index;
                    }
                }
            }

            #endregion
        }
    }
    #endregion
}
