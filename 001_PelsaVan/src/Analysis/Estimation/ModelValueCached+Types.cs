/*
 * Model values that hold one element of a data vector or array, transformed by a function chosen
 * from the parameter usage. The caller selects a row with SetIndex, which reads that element and
 * passes it through SetValue. SetValue applies the prebuilt _func and stores the result, which
 * Value then returns. The constructor must set _usage and _function before MakeFunc runs, because
 * MakeFunc reads both. The delayed variants take a delay from another parameter and blend two
 * neighbouring elements inside a group of rows.
 */
using System;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
    abstract partial class ModelValueCached : DataHeadCore
    {
        #region ModelValue

        partial class ModelValueVectorCached<T> : ModelValueCached, IDataValue<T>
        {
            /// <summary>
            /// Holds the transformed element from the latest SetIndex, and default(T) before the
            /// first call.
            /// </summary>
            private T _value;
            private readonly string _name;
            private readonly IDataVector<T> _data;
            private readonly ParameterUsage _usage;
            private readonly FundamentalUnaryFunctions _function;
            /// <summary>
            /// Built once in the constructor from _usage and _function, and applied to every stored
            /// value.
            /// </summary>
            private readonly Func<T, T> _func;

            /// <summary>
            /// The calculation implemented for this value as a delegate, or null when it has none.
            /// </summary>
            private Func<T, T> MakeImplementedDelegate()
            {
                return _function.ToDelegate<T>();
            }

            /// <summary>
            /// These static fields are per closed generic type: a validity test for T, plus T's
            /// zero and one.
            /// </summary>
            static readonly Func<T, bool> __is_valid = OperationInfo.Info<T>().IsValid;
            static readonly T __zero = OperationInfo.Zero<T>();
            static readonly T __one = OperationInfo.One<T>();

            private Func<T, T> MakeFunc()
            {
                switch (Usage)
                {
                    // The error-value usage turns the element into an indicator: a valid input
                    // gives zero and an invalid one gives one.
                    case ParameterUsage.CoefficientErrorValue:
                        return (value) =>
                            __is_valid(value) ? __zero : __one;
                    // With-error usage maps invalid inputs to zero, and sends valid ones through
                    // the implemented calculation, or passes them on unchanged when there is none.
                    case ParameterUsage.CoefficientWithError:
                        var calc = MakeImplementedDelegate();
                        if (calc != null)
                        {
                            return (value) =>
                                __is_valid(value) ? calc(value) : __zero;
                        }
                        return (value) =>
                            __is_valid(value) ? value : __zero;
                }
                // Any other usage applies the implemented calculation, or falls back to NoChange
                // when it yields null.
                return MakeImplementedDelegate() ??
                    OperationInfoConverter.NoChange<T>();
            }

            public IDataVector<T> Data { get { return _data; } }

            public ModelValueVectorCached(string name, IDataVector<T> data, ParameterUsage usage)
            {
                _value = default(T);
                _name = name;
                _data = data;
                _usage = usage;
                // For the error-value usage, Function reports ReturnAsItIs, while _func still
                // produces the 0/1 indicator.
                if (_usage == ParameterUsage.CoefficientErrorValue)
                {
                    _function = FundamentalUnaryFunctions.ReturnAsItIs;
                }
                else
                {
                    _function = this.ImplementedCalculation() |
                       (_usage == ParameterUsage.CoefficientErrorValue ? FundamentalUnaryFunctions.ValueOnly : 0);
                }
                // This must be the last step, because MakeFunc reads Usage and _function through
                // MakeImplementedDelegate.
                _func = MakeFunc();
            }

            public T Value
            {
                get { return _value; }
                // Callers cannot assign Value directly; only SetValue changes _value.
                set { Checker.NotSupported(); }
            }

            protected void SetValue(T value)
            {
                _value = _func(value);
            }

            public override void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue)
            {
                // groupStart and groupCount are ignored here, because the element is read straight
                // at index.
                SetValue(_data[index]);
            }

            public sealed override string Name { get { return _name; } }

            public sealed override Type ValueType { get { return typeof(T); } }

            /// <summary>
            /// The count always comes from the vector's Dim, even in the array subclass.
            /// </summary>
            public sealed override int DataCount { get { return _data.Dim; } }

            public sealed override ParameterUsage Usage { get { return _usage; } }

            public sealed override FundamentalUnaryFunctions Function { get { return _function; } }

            public sealed override IDataVector DataVector() { return _data; }
        }

        partial class ModelValueArrayCached<T> :
            ModelValueVectorCached<T>, PelsaVan.ComponentModel.IComposite<T[]>
        {
            /// <summary>
            /// SetIndex reads from this array, while Data, DataCount and DataVector still refer to
            /// the vector passed to the base.
            /// </summary>
            private readonly T[] _array;

            public T[] CompositeBase { get { return _array; } }

            public ModelValueArrayCached(string name, T[] array, IDataVector<T> data, ParameterUsage usage)
                : base(name, data, usage)
            {
                _array = array;
            }

            public override void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue)
            {
                // The raw element is taken from the array instead of the vector, and is then
                // transformed as usual.
                SetValue(_array[index]);
            }
        }

        partial class ModelDelayedValueVectorCached : ModelValueVectorCached<double>
        {
            /// <summary>
            /// Only the absolute value of this parameter is used, so a negative delay behaves like
            /// a positive one.
            /// </summary>
            private readonly IModelParameterValue<double> _delay;

            public ModelDelayedValueVectorCached(string name, IDataVector<double> data, IModelParameterValue<double> delayedIndex, ParameterUsage usage)
                : base(name, data, usage)
            {
                _delay = delayedIndex;
            }

            public sealed override void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue)
            {
                var delay = Math.Abs(_delay.Value);
                // The position is made relative to the group, and the whole part of the delay is
                // subtracted.
                var i0 = index - groupStart - (int)Math.Floor(delay);
                // Clamps i0 so that i0-1 and i0 stay within the group; for example, groupCount 10
                // keeps i0 between 1 and 9.
                i0 = Math.Min(groupCount - 1, i0.LimitMin(1));
                // The position is turned back into an absolute index for reading Data.
                i0 += groupStart;
                // What remains of delay is the interpolation weight between Data[i0-1] and
                // Data[i0]; for example, index 5 with delay 2.3 gives i0 3 and weight 0.3.
                delay -= index - i0;

                // At a group start, index 0 with delay 0 clamps i0 to 1, which makes the weight 1,
                // so Data[0] is used unchanged.
                SetValue(delay * Data[i0 - 1] + (1.0 - delay) * Data[i0]);
            }
        }

        partial class ModelDelayedValueArrayCached : ModelValueArrayCached<double>
        {
            private readonly IModelParameterValue<double> _delay;

            public ModelDelayedValueArrayCached(string name, double[] array, IDataVector<double> data, IModelParameterValue<double> delayedIndex, ParameterUsage usage)
                : base(name, array, data, usage)
            {
                _delay = delayedIndex;
            }

            public sealed override void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue)
            {
                // This repeats the vector variant's delay handling, but reads the two neighbours
                // from CompositeBase.
                var delay = Math.Abs(_delay.Value);
                var i0 = index - groupStart - (int)Math.Floor(delay);
                i0 = Math.Min(groupCount - 1, i0.LimitMin(1));
                i0 += groupStart;
                delay -= index - i0;
                
                SetValue(delay * CompositeBase[i0 - 1] + (1.0 - delay) * CompositeBase[i0]);
            }
        }
        #endregion Value
    }
}
