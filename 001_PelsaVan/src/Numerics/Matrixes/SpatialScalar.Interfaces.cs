/*
 * Implements the arithmetic, inverse, power and tensor members of a 1 x 1 matrix by acting
 * directly on the single stored double. Each operation returns a new SpatialScalar rather than
 * changing this one.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics._Dimensions;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// The members of the 1x1 matrix that its interfaces ask for: arithmetic on the single value.
    /// </summary>
    public partial struct SpatialScalar : IDimension<double>
        , IVectorMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>
        , ISquareMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>
    {
        /// <summary>
        /// This is the only element, and the readonly field keeps it unchanged after construction.
        /// </summary>
        private readonly double _value;

        SpatialScalar INumeric<SpatialScalar>.Add(SpatialScalar value)
        {
            return new SpatialScalar(_value + value._value);
        }

        SpatialScalar INumeric<SpatialScalar>.Multiply(SpatialScalar value)
        {
            return new SpatialScalar(_value * value._value);
        }

        SpatialScalar INumeric<SpatialScalar>.ToMinus()
        {
            return new SpatialScalar(-_value);
        }

        SpatialScalar INumeric<SpatialScalar>.ToInverse()
        {
            // Division follows IEEE rules, so an entry of 0 gives an infinity rather than an
            // exception.
            return new SpatialScalar(1.0 / _value);
        }

        SpatialScalar INumbers<SpatialScalar, double>.Calculate(Func<double, double> calc, Func<double, double> reverse)
        {
            return new SpatialScalar(calc(_value));
        }

        SpatialScalar INumbers<SpatialScalar, double>.Calculate(SpatialScalar b, Func<double, double, double> calc, Func<double, double, double> reverse)
        {
            return new SpatialScalar(calc(_value, b._value));
        }

        SpatialScalar INumbers<SpatialScalar, double>.Calculate(SpatialScalar b, SpatialScalar c, Func<double, double, double, double> calc)
        {
            return new SpatialScalar(calc(_value, b._value, c._value));
        }

        /// <summary>
        /// The inverse of a 1x1 matrix is the reciprocal of its entry.
        /// </summary>
        SpatialScalar INumericalMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar,
                SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1, _1>.Inverse(MatrixInverseMethod? method, double epshilon)
        {
            return new SpatialScalar(1.0 / _value);
        }

        SpatialScalar ISquareMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>.
            MatrixPowered(int power)
        {
            // Math.Pow treats negative powers as reciprocals: an entry of 2 with power -1 gives
            // 0.5, and with power 3 it gives 8.
            return new SpatialScalar(Math.Pow(_value, power));
        }

        int ITensor.TensorRank
        {
            // The rank is 2 because the value is treated as a matrix, and each of its two
            // dimensions has size 1.
            get { return 2; }
        }

        int ITensor.TensorDim(int rank)
        {
            return 1;
        }

        double ITensor<double>.this[IIndexes indexes]
        {
            // Every index set yields the one value, because the indexes are not consulted.
            get { return _value; }
        }
    }
}
