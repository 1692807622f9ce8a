/*
 * Builds cached model values from data vectors and finds cached values that fit a data head. The
 * factories narrow an untyped vector to its element type. They choose an array-backed form when
 * the vector exposes a composite array, and a vector form otherwise. For double data with a delay
 * parameter, they choose delayed forms instead. The lookups prefer a value of the same type and
 * name, then one with the same implementation base name, then a type match that allows down-casts.
 * Deduplication compares usage, function and the data head.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Reflection;

namespace PelsaVan.Analysis.Estimation
{
    internal abstract partial class ModelValueCached : DataHeadCore
    {
        /// <summary>
        /// When data is an IComposite&lt;T[]&gt;, its base array is passed together with the vector
        /// to the array-backed form. Otherwise the vector-only form is built.
        /// </summary>
        private static ModelValueCached MakeDataValue<T>(string name, IDataVector<T> data, ParameterUsage usage)
        {
            Checker.ArgumentNotNull(data, 1);

            var result 
                = TypeInference.Cache(TypeInference.Cache(data).IfIs<IComposite<T[]>, T[]>(arrayed => arrayed.CompositeBase))
                    .IfNotNull(
                        array => (ModelValueVectorCached<T>)new ModelValueArrayCached<T>(name, array, data, usage),
                        () => new ModelValueVectorCached<T>(name, data, usage));
            return result;
        }
        private static ModelValueCached MakeDataValue(string name, IDataVector<double> data, IModelParameterValue<double> delay, ParameterUsage usage)
        {
            Checker.ArgumentNotNull(data, 1);

            // With no delay, this falls back to the plain generic builder. Delayed forms exist
            // only for double.
            if (delay == null)
                return MakeDataValue(name, data, usage);
            else
            {
                return TypeInference.Cache(TypeInference.Cache(data).IfIs<IComposite<double[]>, double[]>(arrayed => arrayed.CompositeBase))
                    .IfNotNull(
                        array => (ModelValueCached)new ModelDelayedValueArrayCached(name, array, data, delay, usage),
                        () => new ModelDelayedValueVectorCached(name, data, delay, usage));
            }
        }
        private static ModelValueCached MakeDataValue(string name, IDataVector data, IModelParameterValue<double> delay, ParameterUsage usage) 
        {
            Checker.ArgumentNotNull(name, 1);

            // Null data, or data whose runtime type does not implement IDataVector of its own
            // ValueType, returns null instead of throwing.
            if (data == null || !data.GetType().Inherits(typeof(IDataVector<object>).ChangeGenerics(data.ValueType)))
                return null;

            if (data.ValueType == typeof(double) && data is IDataVector<double>)
            {
                return MakeDataValue(name, (IDataVector<double>)data, delay, usage);
            }
            else
            {
                // The lambda names the generic overload. InvokeStaticMethod then calls it with T
                // bound to data.ValueType, passing the real name, data and usage.
                Expression<Func<ModelValueCached>> select
                    = () => MakeDataValue<double>(null, null, usage);
                var result = ModuleInfo.InvokeStaticMethod<ModelValueCached>(select, data.ValueType, name, data, usage);
                return result;
            }
        }
        public static ModelValueCached MakeDataValue(
            IDataHead head, DataHeadSet<IDataVector> candicates, IEnumerable<IModelParameter> parameterValues, ParameterUsage usage)
        {
            parameterValues = parameterValues ?? parameterValues.ToEmpty();

            // The data vector is the candidate that matches the head's implementation base by
            // down-cast. The delay is the first double parameter whose usage has the
            // PhaseIndexDelay bit and which the head implements, or null if there is none.
            return MakeDataValue(
                head.Name, candicates.MatchOf(head.ImplementionBase(),
                    TypeMatchingOptions.DownCastable),
                parameterValues.OfType<IModelParameterValue<double>>()
                    .Where(param => (param.Usage & ParameterUsage.PhaseIndexDelay) != 0 && head.IsImplemented(param))
                    .FirstOrDefault(),
                usage);
        }
        public static DataHeadSet<ModelValueCached> Distinct(IEnumerable<ModelValueCached> cacheValues)
        {
            // Comparer decides what counts as a duplicate, so values that differ only in usage or
            // function are kept separate.
            return cacheValues.Where().ToDataHeadSet(new Comparer());
        }
        public static ModelValueCached Matching(DataHeadSet<ModelValueCached> cacheValues, IDataHead head, ParameterUsage usage)
        {
            Checker.ArgumentNotNull(cacheValues, 1);
            Checker.ArgumentNotNull(head, 1);

            // match is a deferred query that each loop below enumerates afresh. An exact name
            // match wins over an implementation base name match.
            var match = cacheValues.Where(value => value != null && value.Usage == usage && value.ValueType == head.ValueType);
            foreach (var candidate in match)
                if (candidate.Name == head.Name)
                    return candidate;

            foreach (var candidate in match)
                if (candidate.ImplementionBaseName() == head.ImplementionBaseName())
                    return candidate;

            // When no name-based match is found, falls back to type matching that allows
            // down-casts, still limited to the same usage.
            return cacheValues.MatchOf(head, TypeMatchingOptions.DownCastable, value => value.Usage == usage);
        }
        public static ModelValueCached Matching(DataHeadSet<ModelValueCached> cacheValues, IDataHead head)
        {
            Checker.ArgumentNotNull(cacheValues, 1);
            Checker.ArgumentNotNull(head, 1);

            // Uses the same search order as the overload above, but without filtering on usage.
            var match = cacheValues.Where(value => value != null && value.ValueType == head.ValueType);
            foreach (var candidate in match)
                if (candidate.Name == head.Name)
                    return candidate;

            foreach (var candidate in match)
                if (candidate.ImplementionBaseName() == head.ImplementionBaseName())
                    return candidate;

            return cacheValues.MatchOf(head, TypeMatchingOptions.DownCastable);
        }

        public abstract void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue);
        public abstract int DataCount { get; }
        public abstract ParameterUsage Usage { get; }
        public abstract FundamentalUnaryFunctions Function { get; }

        public abstract IDataVector DataVector();

        internal ModelValueCached()
        { }

        /// <summary>
        /// Keeps Equals and GetHashCode consistent: both are based on usage, function and the data
        /// head's equality.
        /// </summary>
        private class Comparer : IEqualityComparer<ModelValueCached>
        {
            public bool Equals(ModelValueCached x, ModelValueCached y)
            {
                return x.Usage == y.Usage && x.Function == y.Function && DataHead.Equals(x, y);
            }
            public int GetHashCode(ModelValueCached obj)
            {
                return obj.Usage.GetHashCode() ^ obj.Function.GetHashCode() ^ DataHead.GetHashCode(obj);
            }
        }
    }
}
