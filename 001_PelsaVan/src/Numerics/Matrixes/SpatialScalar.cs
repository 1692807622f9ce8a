/*
 * Wraps a single double as a one-by-one matrix, so a scalar can go wherever the matrix,
 * enumeration and keyed-collection interfaces are expected. Diagonal, Determinant and Transpose
 * each return the struct itself, because on one element each of them leaves the element unchanged.
 * Every dimension property reports 1, and every lookup returns the stored value. Generic matrix
 * multiplication throws instead of computing. Ordering and equality defer to the wrapped double.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics._Dimensions;

#endregion

namespace PelsaVan.Numerics.Matrixes
{
    public partial struct SpatialScalar
        : IVecTrsMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>
    {
        /// <summary>
        /// Read-only; the wrapped value is set only through the constructor.
        /// </summary>
        public double Value
        {
            get
            {
                return _value;
            }
        }

        public SpatialScalar(double value)
        {
            _value = value;
        }

        SpatialScalar IVectorMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>.
            Diagonal()
        {
            return this;
        }

        SpatialScalar IVecTrsMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>.
            Diagonal()
        {
            return this;
        }

        SpatialScalar ISquareMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1>.
            Determinant()
        {
            // The determinant of a one-by-one matrix [v] is v itself, so [3] gives 3.
            return this;
        }

        SpatialScalar
            INumericalMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar,
                SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1, _1>.Transpose(bool hermitian)
        {
            // Returns this even when hermitian is true; a double has no imaginary part to
            // conjugate.
            return this;
        }

        TMIK
            INumericalMatrix<SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar, SpatialScalar,
                SpatialScalar, SpatialScalar, SpatialScalar, double, _1, _1, _1>.MultiplyMatrix
            <TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value)
        {
            // Throws for every combination of type arguments, so callers cannot multiply through
            // this interface.
            throw Checker.NotSupported(1, null);
        }

        /// <summary>
        /// Forwards unchanged to object.Equals and is hidden from editor completion lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        TensorTypes IDimension.Type
        {
            get
            {
                return TensorTypes.Matrix;
            }
        }

        int IDimension.Dim
        {
            get
            {
                return 1;
            }
        }

        int IMatrix.DimI
        {
            get
            {
                return 1;
            }
        }

        int IMatrix.DimJ
        {
            get
            {
                return 1;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Yields exactly one element, the stored value.
            yield return _value;
        }

        IEnumerator<double> IEnumerable<double>.GetEnumerator()
        {
            yield return _value;
        }

        IDimension<double> IKeyValueCollection<Indexes2, double>.Values
        {
            get
            {
                return this;
            }
        }

        IEnumerable<Indexes2> IKeyCollection<Indexes2>.Keys
        {
            get
            {
                // The only key is (0, 0), matching the single entry that Values enumerates.
                yield return new Indexes2(0, 0);
            }
        }

        double IMatrix<double>.this[int i, int j]
        {
            get
            {
                // i and j are ignored, so any pair, even out of range, returns the value.
                return _value;
            }
        }

        double IKeyValueCollection<Indexes2, double>.this[Indexes2 index]
        {
            get
            {
                return _value;
            }
        }

        public int CompareTo(SpatialScalar other)
        {
            // Uses double.CompareTo, which sorts NaN below every other value and treats two NaNs
            // as equal.
            return _value.CompareTo(other._value);
        }

        public bool Equals(SpatialScalar other)
        {
            // double.Equals treats NaN as equal to NaN, unlike the == operator on doubles.
            return _value.Equals(other._value);
        }

        SpatialScalar INumeric<SpatialScalar>.Cast
        {
            get
            {
                return this;
            }
        }
    }
}
