/*
 * Computes weighted means, sums of squared deviations and correlations over the series held by
 * StatisticalArrays, with one weight per data row. The weights live in _waight_array, taken from
 * the weight vector when it exposes a double[] composite base and otherwise starting as zeros;
 * _waight is a data vector built over that array. Update derives the statistics for the whole set
 * and counts rows with non-negligible weight. CalculateWaightedValues and
 * CalculateWaightedCorrelation apply the same weights to vectors passed in, skipping NaN entries,
 * and WaightStandardization rescales the weights in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Numerics;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis
{
    /// <summary>
    /// StatisticalArrays の 重み有りバージョン
    /// </summary>
    public sealed partial class StatisticalWaightedArrays : StatisticalArrays
    {
        private readonly double[] _waight_array;
        private readonly DataVector<double> _waight;
        /// <summary>
        /// Rows whose weight exceeds the threshold in Update; zero until Update runs.
        /// </summary>
        private int _valid_count;

        #region Constructor

        /// <param name="parameters">パラメータ</param>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public StatisticalWaightedArrays(IEnumerable<IDataVector<double>> parameters, IDataVector<double> waight = null)
                                            : base(parameters)
        {
            // When the cached weight vector is an IComposite<double[]>, its base array is used
            // directly; otherwise every row starts with weight zero.
            _waight_array = waight.Cache().TypeSwitch()
                                    .Case((IComposite<double[]> cast) => cast.CompositeBase)
                                    .Default(() => new double[DataCount]);

            // The weight vector serves as its own header; without one, a header named Waight is
            // made.
            IDataHead waight_head = waight ?? (IDataHead)DataCollections.ToDataHead("Waight", typeof(double));

            _waight = DataCollections.ToDataVector<double>(waight_head, _waight_array);

            Checker.ArgumentTrue(_waight.Dim == DataCount);
            Checker.ArgumentTrue(_waight_array != null && _waight_array.Length == DataCount);
        }

        private StatisticalWaightedArrays(StatisticalWaightedArrays copy)
            : base(copy)
        {
            // The clone gets its own weight array, so rescaling one object's weights leaves the
            // other's alone.
            _waight_array = copy._waight_array.ToArray();
            _waight = DataCollections.ToDataVector<double>(copy._waight, _waight_array);
            _valid_count = copy._valid_count;
        }

        #endregion

        public sealed override StatisticalValuesCore<double> Clone()
        {
            return new StatisticalWaightedArrays(this);
        }

        public sealed override int ValidDataCount
        {
            get { return _valid_count; }
        }

        public double[] WaightArray { get { return _waight_array; } }

        public IDataVector<double> Waight { get { return _waight; } }

        public double WaightStandardization()
        {
            double total = 0.0;
            for (int i = 0; i < _waight_array.Length; i++)
            {
                total += _waight_array[i];
            }

            // Scales so the weights sum to DataCount and returns the old sum, e.g. weights 1 and 3
            // with DataCount 2 give total 4, ratio 0.5 and weights 0.5 and 1.5.
            double ratio = (double)DataCount / total;

            for (int i = 0; i < _waight_array.Length; i++)
            {
                _waight_array[i] *= ratio;
            }

            return total;
        }

        protected override bool Update(double[] average, double[] fluctuation, double[,] correlation, ref double totalWaight)
        {
            int max_length = DataCount;

            totalWaight = 0.0;

            for (int i = 0; i < max_length; i++)
            {
                totalWaight += _waight_array[i];
            }

            _valid_count = 0;
            // Weights at or below this threshold, a 1e20th of the total but at least
            // double.Epsilon, are not counted; the count looks only at weights, not at the values.
            double min_waight = Math.Max(totalWaight / 1.0e20, double.Epsilon);

            for (int i = 0; i < _waight_array.Length; i++)
            {
                if (_waight_array[i] > min_waight)
                    _valid_count++;
            }
            

            for (int i = 0; i < _arrays.Length; i++)
            {
                for (int j = 0; j < max_length; j++)
                {
                    // Accumulates onto the incoming values, so average, fluctuation and
                    // correlation must arrive zeroed.
                    average[i] += _arrays[i][j] * _waight_array[j];
                }
                average[i] /= totalWaight;
            }

            for (int i = 0; i < _arrays.Length; i++)
            {
                for (int j = 0; j < max_length; j++)
                {
                    double x = _arrays[i][j] - average[i];
                    fluctuation[i] += x * x * _waight_array[j];

                    // From here x holds weight times deviation, so each cross term needs one
                    // multiplication.
                    x *= _waight_array[j];

                    for (int k = i + 1; k < _arrays.Length; k++)
                    {
                        // Only the upper triangle k > i is filled.
                        correlation[i, k] += x * (_arrays[k][j] - average[k]);
                    }
                }
            }

            UpdateCovarianceToCorrelation(fluctuation, correlation);

            return true;
        }

        public void CalculateWaightedValues(IVector<double> data, out double average, out double std)
        {
            Checker.ArgumentNotNull(data);
            Checker.ArgumentTrue(data.Dim > 0);

            // Uses only rows present in both the weights and the data.
            int length = new int[] { _waight.Dim, data.Dim }.Min();

            double total = 0.0;

            average = 0.0;
            for (int i = 0; i < length; i++)
            {
                double x = data[i];
                // NaN entries are skipped in both the sum and the weight total, e.g. data 2, NaN,
                // 6 with weights 1, 5, 3 give an average of 20 / 4 = 5.
                if (!double.IsNaN(x))
                {
                    average += x * _waight[i];
                    total += _waight[i];
                }
            }
            average /= total;

            std = 0.0;
            for (int i = 0; i < length; i++)
            {
                double x = data[i];
                if (!double.IsNaN(x))
                {
                    double a = x - average;
                    std += a * a * _waight[i];
                }
            }
            // Divides by the total weight, not a count; in the example (9 + 3) / 4 = 3, so std is
            // the square root of 3.
            std /= total;
            std = Math.Sqrt(std);

        }

        public double CalculateWaightedCorrelation(IVector<double> data1, IVector<double> data2)
        {
            Checker.ArgumentNotNull(data1);
            Checker.ArgumentNotNull(data2);
            Checker.ArgumentTrue(data1.Dim > 0);
            Checker.ArgumentTrue(data2.Dim > 0);

            // Uses only rows present in the weights and both vectors.
            int length = new int[] { _waight.Dim, data1.Dim, data2.Dim }.Min();
            double total = 0.0;

            double avg1 = 0.0;
            double avg2 = 0.0;
            for (int i = 0; i < length; i++)
            {
                double x1 = data1[i];
                double x2 = data2[i];

                // A row counts only when both values are present, so both means and all three sums
                // use the same rows.
                if (!double.IsNaN(x1) && !double.IsNaN(x2))
                {
                    avg1 += x1 * _waight[i];
                    avg2 += x2 * _waight[i];
                    total += _waight[i];
                }
            }
            avg1 /= total;
            avg2 /= total;

            double corr = 0.0;
            double sq1 = 0.0;
            double sq2 = 0.0;
            for (int i = 0; i < length; i++)
            {
                double x1 = data1[i];
                double x2 = data2[i];

                if (!double.IsNaN(x1) && !double.IsNaN(x2))
                {
                    double a = x1 - avg1;
                    double b = x2 - avg2;

                    sq1 += a * a * _waight[i];
                    sq2 += b * b * _waight[i];
                    corr += a * b * _waight[i];
                }
            }
            // Weighted Pearson correlation: cross sum over the root of the two squared sums, with
            // the weight totals cancelling.
            corr /= Math.Sqrt(sq1 * sq2);

            return corr;
        }
    }
}
