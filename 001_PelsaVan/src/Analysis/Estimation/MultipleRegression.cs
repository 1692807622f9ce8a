/*
 * Fits a linear regression of the last column of a StatisticalValuesCore (the target) on the other
 * columns, with an optional constant term. The constructor matches or creates one coefficient
 * parameter per explanatory column. It then builds, through ResultUpdateMethod, an update closure
 * tied to a fixed-size matrix and vector, together with matrix expressions for their inverse and
 * for the normalized coefficients. Each update refreshes the statistics, refills the arrays, and
 * signals a shared edit counter. It then rescales the normalized coefficients into parameter
 * values, accumulates the explained fluctuation, and can set the constant and its standard error.
 * ResultParameterSet reads the owner's state on every access, so its figures reflect the latest
 * update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis.Estimation
{
    public sealed partial class MultipleRegression :
        PelsaVanCore.NonElement, ICostMinimizationMethod<double>
    {
        private double _epsilon;
        /// <summary>
        /// This is null when the regression is built without a constant term.
        /// </summary>
        private readonly IModelParameterValue<double> _const_parameter;
        private readonly ModelParameterValueSet<double> _result_parameters;
        private readonly StatisticalValuesCore<double> _values;
        private double _const_standard_error;
        private double _regression_error;
        /// <summary>
        /// Holds the coefficient parameters in column order, followed by the constant parameter.
        /// </summary>
        private readonly ResultParameterSet _result;
        private readonly Func<bool, bool> _result_update;
        /// <summary>
        /// These two are assigned through the out parameters of ResultUpdateMethod in the
        /// constructor.
        /// </summary>
        private readonly Matrix<double>.Generl _normalized_inverse;
        private readonly Matrix<double>.Vector _normalized_parameter;
        private readonly ModelScheme _model;

        #region Private

        public MultipleRegression(
            StatisticalValuesCore<double> valiablesAndSubject, bool useConstParam = true,
            string name = null, IEnumerable<IModelParameterValue<double>> parameters = null)
        {
            _epsilon = 1e-8;
            Checker.ArgumentNotNull(valiablesAndSubject, 1);
            // At least one explanatory column plus the target column are required.
            Checker.ArgumentTrue(valiablesAndSubject.Dim >= 2, 1);
            parameters = (parameters ?? parameters.ToEmpty()).Where().ToArray();

            // Reuses the first Dummy-usage parameter supplied, and otherwise creates a new one
            // named "const".
            _const_parameter = !useConstParam ? null :
                parameters.FirstOrDefault(
                p => p.Usage == ParameterUsage.Dummy) ??
                "const".ToModelParameter(typeof(double), ParameterUsage.Dummy).
                ToValue<double>();

            var _params = parameters.Where(
                    p => p.Usage.IsCoefficient()).ToArray();
            var n = valiablesAndSubject.Dim - 1;
            var _heads = valiablesAndSubject.Take(n).ToArray();

            // When the supplied coefficients do not line up with the explanatory columns, each
            // column takes the first coefficient whose targets include that column's head, or null
            // if none does.
            if (_heads.Length != _params.Length)
            {
                _params = _heads.Select(
                    head => parameters.FirstOrDefault(p =>
                        p.Usage.IsCoefficient() &&
                        p.CoefficientTargets.Any(target =>
                            DataHead.Equals(target, head)))).ToArray();
            }

            // Sized for the unmatched columns only; for example, 3 columns with 1 matched give
            // length 2, and the created parameters get slots 0 and 1.
            var _ini = new double[_params.Count(rp => rp == null)];
            var i = 0;
            for (var j = 0; j < _params.Length; j++)
            {
                if (_params[j] == null)
                {
                    _params[j] = _heads[j].Name.
                        ToModelParameter(typeof(double), _heads[j]).
                        ToValue<double>(_ini, i);
                    i++;
                }
            }
            _result_parameters = new ModelParameterValueSet<double>(_params);
            _values = valiablesAndSubject;
            _const_standard_error = double.NaN;
            _regression_error = 0;

            _result = new ResultParameterSet(this,
                _result_parameters.Parameters.
                ConcatItem<IModelParameterValue<double>>(
                _const_parameter));
            
            // This has to come after _result_parameters and _values are set, because
            // ResultUpdateMethod reads both immediately.
            _result_update = ResultUpdateMethod(
                out _normalized_inverse, out _normalized_parameter);

            // Without a name, the model is named after the target column followed by
            // "MultipleRegression".
            _model = new ModelScheme(name ?? 
                valiablesAndSubject.Last().Name + "MultipleRegression",
                _result_parameters.Parameters, null, valiablesAndSubject);
        }

        /// <summary>
        /// Works on a clone of the statistics, and keeps the constant flag and the name; a null
        /// parameters argument makes the new instance build its own parameters.
        /// </summary>
        MultipleRegression(MultipleRegression copy,
            IEnumerable<IModelParameterValue<double>> parameters) :
            this(copy._values.Clone(),
            copy._const_parameter != null,
            copy._model.Name, parameters)
        {
        }

        #endregion

        #region ICloneable

        public ICostMinimizationMethod<double> Clone()
        {
            // Passes null, so the copy gets newly created parameters instead of this instance's.
            return Clone((IEnumerable<IModelParameterValue<double>>)null);
        }

        public ICostMinimizationMethod<double> Clone(
            IEnumerable<IModelParameterValue<double>> parameters)
        {
            return new MultipleRegression(this, parameters);
        }

        ICostMinimizationResult<double> ICostMinimizationMethod<double>.Result
        {
            get { return _result; }
        }

        #endregion

        #region Normalized regression analysis

        Func<bool, bool> ResultUpdateMethod(
            out Matrix<double>.Generl nInvMat,
            out Matrix<double>.Vector nParams)
        {
            var dim = _result_parameters.Dim;
            var param = _result_parameters;
            // cor and fluct cover all columns, with the target at index dim, just after the dim
            // explanatory columns.
            var cor = _values.StandardFluctuationArray;
            var fluct = _values.FluctuationArray;
            // Both matrix wrappers share this counter, and the closure signals it after refilling
            // the backing arrays.
            var counter = PelsaVan.Numerics.EditCounter.Create();
            var corr_matrix_array = new double[dim, dim];
            var corr_vector_array = new double[dim];
            var corr_matrix =
                MatrixCreator.ToAssignableMatrix(
                corr_matrix_array, counter).AsMatrix;
            var corr_vector =
                MatrixCreator.ToAssignableVector(
                corr_vector_array, counter).AsVector;

            // nInvMat aliases the field _normalized_inverse, so the next statement reads the
            // inverse that was just assigned.
            nInvMat = corr_matrix^ -1;
            // The normalized coefficients are the inverse applied to the vector of the columns'
            // correlations with the target.
            nParams = _normalized_inverse & corr_vector;

            return (const_update) =>
            {
                // Outputs are reset first, so an update that returns false leaves the constant and
                // its error NaN and the explained part zero.
                _regression_error = 0;
                if (_const_parameter != null)
                {
                    _const_parameter.Value = double.NaN;
                }
                _const_standard_error = double.NaN;
                _values.Update();

                // Any column whose fluctuation is at or below this tiny threshold has its whole
                // row and column zeroed, the target column included.
                for (var i = 0; i < fluct.Length; i++)
                {
                    if (fluct[i] <= 8e-323)
                    {
                        for (var j = 0; j < fluct.Length; j++)
                        {
                            cor[i, j] = 0;
                            cor[j, i] = 0;
                        }
                    }
                }

                // The explanatory block is copied into the matrix, and each column's entry against
                // the target into the vector.
                for (var i = 0; i < corr_vector_array.Length; i++)
                {
                    for (var j = 0; j < corr_vector_array.Length; j++)
                    {
                        corr_matrix_array[i, j] = cor[i, j];
                    }
                    corr_vector_array[i] = cor[i, corr_vector_array.Length];
                }
                // Marks the arrays as edited, so the expressions built on them see the new values.
                counter.Edited();

                // The total weight must exceed the number of result parameters; for example, 3
                // coefficients plus a constant need more than 4. On failure, the coefficients keep
                // their previous values.
                if (_values.TotalWaight <= _result.Dim)
                {
                    return false;
                }

                for (var i = 0; i < dim; i++)
                {
                    if (fluct[i] <= 8e-323)
                    {
                        param[i] = 0;
                    }
                    else
                    {
                        // Converts a normalized coefficient back to data units; for example, 0.5
                        // with target fluctuation 400 and column fluctuation 100 gives 0.5*2 = 1.
                        param[i] = _normalized_parameter[i] * Math.Sqrt(fluct[dim] / fluct[i]);
                    }
                    _regression_error += _normalized_parameter[i] * corr_vector_array[i];
                }
                // The sum of normalized coefficient times target correlation, scaled by the target
                // fluctuation, gives the explained part. A single column with correlation 0.8 and
                // target fluctuation 100 gives 64.
                _regression_error *= fluct[dim];

                if (const_update && _const_parameter != null)
                {
                    var _dim = _normalized_parameter.DimI;
                    var x_average = Enumerable.Range(0, _dim).Select(i => _values.Average(i));
                    // The constant is the target average minus the sum of each coefficient times
                    // its column average.
                    _const_parameter.Value = _values.Average(_dim) - x_average.Select((v, i) => _result[i] * v).Sum();
                    // Standard error of the constant: the root of (1/DataCount plus the sum of
                    // average_i*average_j*InverseMatrix(i,j)), multiplied by EstimationVariance.
                    _const_standard_error =
                        x_average.SelectMany((vi, i) => x_average.Select((vj, j) =>
                            _result.InverseMatrix(i, j) * vi * vj)).Sum() + 1.0 / _values.DataCount;
                    _const_standard_error = Math.Sqrt(_const_standard_error * _result.EstimationVariance);
                }
                return true;
            };
        }

        #endregion

        #region Methods

        public double Epsilon
        {
            get { return _epsilon; }
            set
            {
                // NaN, negative values and values of 1 or more are ignored, and the previous value
                // is kept.
                if(!double.IsNaN(value) && 0 <= value && value <1 )
                {
                    _epsilon = value;
                }
            }
        }

        public StatisticalValuesCore<double> Statistic { get { return _values; } }

        public ResultParameterSet Result { get { return _result; } }

        public bool UpdateResult()
        {
            // Refreshes everything, including the constant; it returns false when there is too
            // little weight.
            return _result_update(true);
        }

        public bool UpdateResultWithoutConstParameter()
        {
            // Leaves the constant and its standard error at NaN.
            return _result_update(false);
        }

        public override string ToString()
        {
            return _model.ToString();
        }

        #endregion

        #region Result

        public partial class ResultParameterSet
            : ModelParameterValueSet<double>, ICostMinimizationResult<double>
        {
            private readonly MultipleRegression _owner;

            internal ResultParameterSet(MultipleRegression owner, IEnumerable<IModelParameterValue<double>> parameters)
                : base(parameters)
            {
                _owner = owner;
            }

            #region OUT

            public ModelScheme Model
            {
                get { return _owner._model; }
            }

            public CostMinimizationType ModelType
            {
                get { return CostMinimizationType.LikelihoodMaxismization; }
            }

            public int DataCount
            {
                get { return _owner._values.ValidDataCount; }
            }

            public int ConditionDim
            {
                // The constant term counts as one condition dimension.
                get { return _owner._const_parameter == null ? 0 : 1; }
            }

            public double CostMin
            {
                get
                {
                    // The residual is the target's total fluctuation minus the explained part;
                    // with the example above, 100 - 64 = 36.
                    return CostZero - CostImproved;
                }
            }

            public double CostZero
            {
                get
                {
                    // Target fluctuation, stored at the last column index, with NaN reported as
                    // zero.
                    var tmpCostZero = _owner._values.FluctuationArray[_owner._values.Dim - 1];
                    var tmpCostZeroValidate = double.IsNaN(tmpCostZero) ? 0 : tmpCostZero;
                    return tmpCostZeroValidate;
                }
            }

            public double CostImproved
            {
                get
                {
                    var tmpCostImprovedNaN = _owner._regression_error;
                    // NaN is reported as zero, so CostMin then equals CostZero.
                    var tmpCostImproved = double.IsNaN(tmpCostImprovedNaN) ? 0 : tmpCostImprovedNaN;
                    return tmpCostImproved;
                }
            }

            [EstimationResult(Index = 16)]
            public double RegressionVariance { get { return EstimationExtensions.ModelFluctuationAverage(this); } }
            [EstimationResult(Index = 17)]
            public double EstimationVariance { get { return EstimationExtensions.EstimationFluctuationAverage(this); } }
            [EstimationResult(Index = 18)]
            public double TotalVariance { get { return EstimationExtensions.TotalFluctuationAverage(this); } }

            [EstimationResult(Index = int.MinValue)]
            public double RSquareAdjusted { get { return EstimationExtensions.CostRatioAdjusted(this); } }
            [EstimationResult(Index = int.MinValue + 1)]
            public double RSquare { get { return EstimationExtensions.CostRatio(this); } }
            [EstimationResult(Index = int.MinValue + 2)]
            public double R { get { return Math.Sqrt(RSquare); } }

            [EstimationResult(Index = int.MinValue + 16)]
            public double TotalWeight { get { return _owner._values.TotalWaight; } }
            [EstimationResult(Index = int.MinValue + 17)]
            public double TargetAverage { get { return _owner._values.Average(_owner._values.Dim - 1); } }
            /// <summary>
            /// The spread of the target around its average, per unit of weight.
            /// </summary>
            [EstimationResult(Index = int.MinValue + 18)]
            public double TargetStandardError { get { return Math.Sqrt(CostZero / TotalWeight); } }
            [EstimationResult(Index = int.MinValue + 19)]
            public double RootMeanSquareError { get { return Math.Sqrt(CostMin / TotalWeight); } }
            [EstimationResult(ExpOutput = true)]
            public double StandardError(int index, bool quick = false)
            {
                // The index one past the last coefficient addresses the constant, whose error
                // comes from the last full update.
                if (index == _owner._normalized_parameter.DimI)
                {
                    return _owner._const_standard_error;
                }
                // Scales the normalized error by sqrt(CostZero / column fluctuation), in the same
                // way the coefficients are rescaled.
                var tmpStandartDevresult = NormalizedStandardError(index) *
                    Math.Sqrt(CostZero / _owner._values.FluctuationArray[index]);
                return tmpStandartDevresult;
            }
            [EstimationResult(ExpOutput = true)]
            public double InverseMatrix(int indexI, int indexJ)
            {
                // NaN is returned for out-of-range indices, which include the constant's index.
                if (indexI >= _owner._normalized_parameter.DimI || indexJ >= _owner._normalized_parameter.DimI)
                {
                    return double.NaN;
                }
                // Un-normalizes the entry by dividing it by sqrt(S_ii*S_jj), the two columns'
                // fluctuations.
                var tmpInverseMatrix = NormalizedInverseMatrix(indexI, indexJ) /
                        Math.Sqrt(_owner._values.FluctuationArray[indexI] * _owner._values.FluctuationArray[indexJ]);
                return tmpInverseMatrix;
            }

            [EstimationResult(Index = 32, ExpOutput = true)]
            public double NormalizedParameter(int index)
            {
                if (index >= _owner._normalized_parameter.DimI)
                {
                    return double.NaN;
                }
                return _owner._normalized_parameter[index];
            }

            [EstimationResult(Index = 33, ExpOutput = true)]
            public double NormalizedStandardError(int index)
            {
                if (index >= _owner._normalized_parameter.DimI)
                {
                    return double.NaN;
                }
                // Variance of a normalized coefficient: the diagonal inverse entry times
                // EstimationVariance, over CostZero.
                var tmpStandartDevresult1 =
                    _owner._normalized_inverse[index, index] * EstimationVariance / CostZero;
                // A value equal to zero within tolerance is reported as infinity; Abs keeps the
                // square root defined for small negative results.
                var tmpStandartDevresult2 = OperationInfoDouble.Info.MayEquals(tmpStandartDevresult1, 0) ? double.PositiveInfinity :
                    Math.Sqrt(Math.Abs(tmpStandartDevresult1));
                return tmpStandartDevresult2;
            }

            [EstimationResult(ExpOutput = true)]
            public double NormalizedInverseMatrix(int indexI, int indexJ)
            {
                if (indexI >= _owner._normalized_parameter.DimI || indexJ >= _owner._normalized_parameter.DimI)
                {
                    return double.NaN;
                }
                return _owner._normalized_inverse[indexI, indexJ];
            }

            [EstimationResult(Index = 48, ExpOutput = true)]
            public double ValueAverage(int index)
            {
                var tmpValueAverage = _owner._values.Average(index);
                return tmpValueAverage;
            }

            [EstimationResult(Index = 49, ExpOutput = true)]
            public double ValueStandardError(int index)
            {
                var tmpValueStandardError = Math.Sqrt(_owner._values.FluctuationArray[index] / TotalWeight);
                return tmpValueStandardError;
            }

            [EstimationResult(Index = 50, ExpOutput = true)]
            public double ValueCorrelationOrFluctuation(int index)
            {
                var tmpValueCorrelationOrFluctuation = _owner.Statistic.CorrelationCoefficient(index, index);
                return tmpValueCorrelationOrFluctuation;
            }

            [EstimationResult(Index = int.MaxValue)]
            public double Vif(int index)
            {
                Checker.ArgumentTrue(0 <= index, 1);
                if (index >= _owner._normalized_parameter.DimI)
                {
                    return double.NaN;
                }
                // Runs a separate regression over _values.Cache(index) and uses its R-square: VIF
                // = 1/(1-R²), so R² 0.75 gives 4.
                var mul_reg_i = new MultipleRegression(_owner._values.Cache(index));
                if (!mul_reg_i.UpdateResult())
                {
                    // NaN when that regression fails its weight check.
                    return double.NaN;
                }
                var vif_determinant = mul_reg_i.Result.CostRatio();
                var vif = 1 / (1 - vif_determinant);
                return vif;
            }

            public IEnumerable<ICostMinimizationResult<double>> SubordinateResults
            {
                get { return Enumerable.Empty<ICostMinimizationResult<double>>(); }
            }

            #endregion

            #region ICostMinimizingFunction

            public ICostMinimizingFunction<double> Clone()
            {
                // Returns this same instance, not a copy.
                return this;
            }

            public double CalculateCost()
            {
                return CostMin;
            }

            void ICostMinimizingFunction<double>.WriteInformation(TableWriter tableWriter, CostMinimizationResults contents)
            {
                // This writes nothing to the table.
                return;
            }

            #endregion

            public override string ToString()
            {
                return _owner.ToString() + " Result";
            }
        }
        #endregion
    }
}
