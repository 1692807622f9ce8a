/*
 * Holds a fixed snapshot of weighted statistics for several data series of a numeric type T. It is
 * built either from a source sequence by FromSeqence or by copying another
 * StatisticalValuesCore<T>, optionally with one series removed. FromSeqence walks a lazy,
 * side-effecting query over the source twice. The first pass sums weighted values to get averages
 * and the total weight; the second sums weighted squared deviations, cross products and squared
 * pairwise differences around those averages. All arithmetic goes through OperationInfo<T>
 * delegates, and after construction nothing is recomputed: Update returns false and Clone returns
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis
{
    internal sealed partial class StatisticalValuesCoreMemento<T> : StatisticalValuesCore<T>
    {
        /// <summary>
        /// Per-series weighted means, in the order of the value functions or of the kept series.
        /// </summary>
        private readonly T[] _average;
        /// <summary>
        /// In FromSeqence, the weighted sum of squared deviations from the mean per series, not
        /// divided by the total weight.
        /// </summary>
        private readonly T[] _fluctuation;
        /// <summary>
        /// Correlation matrix: weighted cross sums of deviations divided by the root of the two
        /// series' squared sums, so a diagonal entry comes out as one when its sum is nonzero.
        /// </summary>
        private readonly T[,] _fluctuation_std;
        private readonly T _total_waight;
        /// <summary>
        /// Items that had positive weight and every deviation valid in the first pass.
        /// </summary>
        private readonly int _valid_data_count;
        /// <summary>
        /// Items with positive weight, counted whether or not their values were valid.
        /// </summary>
        private readonly int _data_count;
        private readonly IDataHead[] _data_types;
        /// <summary>
        /// Weighted sums of squared differences between two series' deviations, keyed by index
        /// pair.
        /// </summary>
        private readonly Dictionary<Indexes2, T> _differences_fluctuation;

        /// <summary>
        /// Stores the given arrays and dictionary as they are; the base class takes its dimension
        /// from the length of average, so every array must match it.
        /// </summary>
        private StatisticalValuesCoreMemento(T[] average, T[] fluctuation, T[,] fluctuationStd, T totalWaight, int dataCount, int validDataCount, Dictionary<Indexes2, T> differencesFluctuation, IDataHead[] dataTypes)
            : base(average.Length)
        {
            _average = average;
            _fluctuation = fluctuation;
            _fluctuation_std = fluctuationStd;
            _total_waight = totalWaight;
            _valid_data_count = validDataCount;
            _data_count = dataCount;

            _data_types = dataTypes;

            _differences_fluctuation = differencesFluctuation;
        }

        public static StatisticalValuesCoreMemento<T> FromSeqence<TSource>(IEnumerable<TSource> source,
                                                                           Func<TSource, T> weight,
                                                                           Func<TSource, T>[] values,
                                                                           string[] headers)
        {
            #region DataHeads

            // Each value function gets a header: the entry at the same position in headers, or
            // "Data" plus its two-digit index when headers is shorter or holds null, e.g. index 3
            // gives Data03.
            DataHead[] data_types = values.Select((_, i) =>
            {
                if (i >= headers.Length) return null;
                return headers[i];
            })
                .Select((name, i) => new DataHead(name ?? "Data" + i.ToString("D2"), typeof(T)))
                .ToArray();

            #endregion

            OperationInfo<T> info = OperationInfo.Info<T>();

            T zero = info.ConstInt(0);
            // Scratch vector holding the current item's deviations, rewritten by the query below
            // for each item and read by the loops that consume that item.
            T[] cache_vec = values.Select(_ => zero).ToArray();

            T[] average = values.Select(_ => zero).ToArray();
            T[] fluctuation = values.Select(_ => zero).ToArray();
            T[,] fluctuationStd = new T[values.Length, values.Length];
            Dictionary<Indexes2, T> differencesFluctuation = new Dictionary<Indexes2, T>();

            T totalWaight = zero;
            int dataCount = 0;
            int validDataCount = 0;

            T one = info.ConstInt(1);
            // A null weight function gives every item weight one.
            weight = weight ?? (_ => one);

            for (int i = 0; i < values.Length; i++)
            {
                // Null value functions are replaced, in the caller's own array, by one yielding
                // default(T).
                values[i] = values[i] ?? (_ => default(T));
            }

            for (int i = 0; i < values.Length; i++)
            {
                for (int j = 0; j < values.Length; j++)
                {
                    // Cells start at the type's zero from OperationInfo rather than at default(T).
                    fluctuationStd[i, j] = zero;
                }
            }

            Func<T, T, T> add = info.Add;
            Func<T, T, T> sub = info.Subtract;
            Func<T, T, T> mul = info.Multiply;
            Func<T, T, T> div = info.Divide;
            Func<T, T> sqrt = info.Sqrt;

            // Stops here if T lacks any operation the passes below use.
            Checker.StateTrue(add != null);
            Checker.StateTrue(sub != null);
            Checker.StateTrue(mul != null);
            Checker.StateTrue(div != null);
            Checker.StateTrue(sqrt != null);

            IEnumerable<KeyValuePair<T, TSource>> zipped_source = source.ZipKey(weight);
            // The query is lazy and writes cache_vec and dataCount as it runs, so each foreach
            // re-enumerates source and recomputes deviations against whatever average holds at
            // that moment: raw values in the first pass, deviations from the mean in the second.
            // Nonpositive weights are dropped before counting; items with any invalid deviation
            // are dropped after.
            var valid = zipped_source
                            .Where(item => info.Compare(item.Key, zero) > 0)
                            .Select(item =>
                            {
                                dataCount++;
                                for (int i = 0; i < values.Length; i++)
                                {
                                    cache_vec[i] = sub(values[i](item.Value), average[i]);
                                }

                                return item.Key;
                            })
                            .Where(w =>
                            {
                                for (int i = 0; i < values.Length; i++)
                                {
                                    if (!info.IsValid(cache_vec[i])) { return false; }
                                }

                                return true;
                            });

            // First pass: average is still zero, so cache_vec holds raw values and fluctuation
            // collects weighted sums, e.g. weights 1 and 3 with values 2 and 6 give 20 and a total
            // weight of 4.
            foreach (T item in valid)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    fluctuation[i] = add(fluctuation[i], mul(item, cache_vec[i]));
                }

                totalWaight = add(totalWaight, item);
                validDataCount++;
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Turns the weighted sum into the mean (20 / 4 = 5 in the example) and clears
                // fluctuation for reuse as a sum of squares.
                average[i] = div(fluctuation[i], totalWaight);
                fluctuation[i] = zero;
            }

            for (int i = 0; i < values.Length; i++)
            {
                for (int j = i + 1; j < values.Length; j++)
                {
                    // Only pairs with i < j get a key.
                    differencesFluctuation[new Indexes2(i, j)] = zero;
                }
            }

            // The second enumeration runs the counting Select again, so the count is reset to keep
            // it from doubling.
            dataCount = 0;

            // Second pass: deviations are now from the mean; in the example -3 and 1 give 1*9 +
            // 3*1 = 12.
            foreach (T item in valid)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    fluctuation[i] = add(fluctuation[i], mul(item, mul(cache_vec[i], cache_vec[i])));
                }

                for (int i = 0; i < values.Length; i++)
                {
                    for (int j = 0; j < values.Length; j++)
                    {
                        fluctuationStd[i, j] = add(fluctuationStd[i, j], mul(item, mul(cache_vec[i], cache_vec[j])));
                    }
                }

                for (int i = 0; i < values.Length; i++)
                {
                    for (int j = i + 1; j < values.Length; j++)
                    {
                        Indexes2 index = new Indexes2(i, j);

                        // E.g. deviations 1 and 3 for series i and j with weight 2 add 2 * (3 -
                        // 1)^2 = 8.
                        T d = sub(cache_vec[j], cache_vec[i]);

                        differencesFluctuation[index] = add(differencesFluctuation[index], mul(item, mul(d, d)));
                    }
                }
            }

            for (int i = 0; i < values.Length; i++)
            {
                for (int j = 0; j < values.Length; j++)
                {
                    // Normalizes cross sums into correlations; in the one-series example 12 /
                    // sqrt(12 * 12) = 1.
                    fluctuationStd[i, j] = div(fluctuationStd[i, j], sqrt(mul(fluctuation[i], fluctuation[j])));
                }
            }

            var ret = new StatisticalValuesCoreMemento<T>(average,
                                    fluctuation,
                                    fluctuationStd,
                                    totalWaight,
                                    dataCount,
                                    validDataCount,
                                    differencesFluctuation,
                                    data_types);

            return ret;

        }

        public sealed override T[] FluctuationArray
        {
            // Returns the stored array itself, so writes through it change this snapshot.
            get { return _fluctuation; }
        }

        public sealed override T[,] StandardFluctuationArray
        {
            get { return _fluctuation_std; }
        }

        public StatisticalValuesCoreMemento(StatisticalValuesCore<T> copy)
            : base(copy)
        {
            // Reads every value through the source's public members, so any
            // StatisticalValuesCore<T> can be captured; LINQ ToArray gives the fluctuation its own
            // array.
            _average = Enumerable.Range(0, copy.Dim).Select(i => copy.Average(i)).ToArray();
            _fluctuation = copy.FluctuationArray.ToArray();
            _fluctuation_std = copy.StandardFluctuationArray.ToArrayCopy();
            _total_waight = copy.TotalWaight;
            _valid_data_count = copy.ValidDataCount;
            _data_count = copy.DataCount;

            _data_types = Enumerable.Range(0, copy.Dim)
                                    .Select(i => copy.GetDataType(i))
                                    .ToArray();

            _differences_fluctuation = copy.DifferenceFluctuationDictionary();
        }

        /// <summary>
        /// Snapshot with one series removed; the differences dictionary drops the removed series
        /// and renumbers the others, as in StatisticalValuesMemento.
        /// </summary>
        public StatisticalValuesCoreMemento(StatisticalValuesCore<T> copy, int removeIndex)
            : base(copy.Dim - 1)
        {
            // Original indices of the kept series in order; a position in this array is the new
            // index.
            var keep = Enumerable.Range(0, copy.Dim).Where(i => i != removeIndex).ToArray();
            _average = keep.Select(i => copy.Average(i)).ToArray();
            _fluctuation = keep.Select(i => copy.FluctuationArray[i]).ToArray();
            _fluctuation_std = new T[keep.Length, keep.Length];
            for (int i = 0; i < keep.Length; i++)
                for (int j = 0; j < keep.Length; j++)
                    _fluctuation_std[i, j] = copy.StandardFluctuationArray[keep[i], keep[j]];
            _total_waight = copy.TotalWaight;
            _valid_data_count = copy.ValidDataCount;
            _data_count = copy.DataCount;

            _data_types = keep.Select(i => copy.GetDataType(i)).ToArray();

            // Array.IndexOf maps old indices to new ones, e.g. with Dim 4 and removeIndex 1, keep
            // is [0, 2, 3] and key (2, 3) becomes (1, 2).
            _differences_fluctuation = copy.DifferenceFluctuationDictionary()
                                           .Where(p => p.Key.I != removeIndex && p.Key.J != removeIndex)
                                           .ToDictionary(p => new Indexes2(Array.IndexOf(keep, p.Key.I), Array.IndexOf(keep, p.Key.J)), p => p.Value);
        }

        public sealed override bool Update(EditCounter source = null)
        {
            // A snapshot has nothing to recompute, so it always reports no update.
            return false;
        }

        public sealed override StatisticalValuesCore<T> Clone()
        {
            // Hands back this same instance; no new snapshot is built.
            return this;
        }

        public sealed override T DifferenceFluctuation(int indexI, int indexJ)
        {
            Indexes2 index = new Indexes2(indexI, indexJ);
            T val;

            // Keys built by FromSeqence have I < J, so reversed or equal indices fall through to
            // the base computation.
            if (_differences_fluctuation.TryGetValue(index, out val)) return val;
            return base.DifferenceFluctuation(indexI, indexJ);
        }

        public sealed override T TotalWaight
        {
            get { return _total_waight; }
        }

        public sealed override T Average(int index)
        {
            return _average[index];
        }

        public sealed override int DataCount
        {
            get { return _data_count; }
        }

        public sealed override int ValidDataCount
        {
            get { return _valid_data_count; }
        }

        protected sealed override IDataHead GetValue(int index)
        {
            // Header of the series at this index, as captured at construction.
            return _data_types[index];
        }
    }
}
