/*
 * Freezes a StatisticalValues<T> so its statistics stop changing. The base copy constructor
 * carries the numbers, and this class adds the data count, per-series headers and the pairwise
 * difference values, either for all series or with one series removed. UpdateStart returns false
 * and Update returns true without touching the arrays it is handed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis
{
    internal sealed partial class StatisticalValuesMemento<T> : StatisticalValues<T>
    {
        private readonly int _data_count;
        private readonly IDataHead[] _data_types;
        private readonly Dictionary<Indexes2, T> _differences_fluctuation;

        public StatisticalValuesMemento(StatisticalValues<T> copy)
            : base(copy)
        {
            // Stored so DataCount stays fixed after the source changes.
            _data_count = copy.DataCount;
            _data_types = Enumerable.Range(0, copy.Dim)
                                    .Select(i => copy.GetDataType(i))
                                    .ToArray();

            _differences_fluctuation = copy.DifferenceFluctuationDictionary();
        }

        /// <summary>
        /// Snapshot with one series removed. The differences dictionary drops the pairs with the
        /// removed series and renumbers the others as the remaining series are.
        /// </summary>
        public StatisticalValuesMemento(StatisticalValues<T> copy, int removeIndex)
            : base(copy, removeIndex)
        {
            _data_count = copy.DataCount;
            _data_types = Enumerable.Range(0, copy.Dim)
                                    .Where(i => i != removeIndex)
                                    .Select(i => copy.GetDataType(i))
                                    .ToArray();

            // Indices above the removed one shift down by one, e.g. with removeIndex 1 the pair
            // (2, 3) becomes (1, 2) and (0, 2) becomes (0, 1).
            _differences_fluctuation = copy.DifferenceFluctuationDictionary()
                                           .Where(p => p.Key.I != removeIndex && p.Key.J != removeIndex)
                                           .ToDictionary(p => new Indexes2(p.Key.I > removeIndex ? p.Key.I - 1 : p.Key.I, p.Key.J > removeIndex ? p.Key.J - 1 : p.Key.J), p => p.Value);
        }

        public sealed override T DifferenceFluctuation(int indexI, int indexJ)
        {
            Indexes2 index = new Indexes2(indexI, indexJ);
            T val;

            // Stored pairs answer directly; any other pair goes to the base class.
            if (_differences_fluctuation.TryGetValue(index, out val)) return val;
            return base.DifferenceFluctuation(indexI, indexJ);
        }

        protected sealed override bool UpdateStart(EditCounter source)
        {
            // Returns false without reading source.
            return false;
        }

        protected sealed override bool Update(T[] average, T[] fluctuation, T[,] correlation, ref T totalWaight)
        {
            // Leaves the arrays and total weight exactly as passed in.
            return true;
        }

        public sealed override StatisticalValuesCore<T> Clone()
        {
            // Unlike the core memento, Clone builds a fresh snapshot from this one.
            return new StatisticalValuesMemento<T>(this);
        }

        public sealed override int DataCount
        {
            get { return _data_count; }
        }

        protected sealed override IDataHead GetValue(int index)
        {
            return _data_types[index];
        }
    }
}
