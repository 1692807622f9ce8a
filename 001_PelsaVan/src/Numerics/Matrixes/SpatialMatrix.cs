/*
 * Models an immutable 3×3 matrix of doubles as three column vectors X, Y and Z, with arithmetic,
 * comparison, enumeration and the generic matrix and tensor interface views over them. Entries are
 * read as this[row, column], where the column picks one of the vectors and the row picks a
 * component inside it. Operators forward to instance methods: + and - work vector by vector, & is
 * the true matrix product built by MultiplyMatrix, and ^ raises to an integer power by repeated
 * squaring, using Inverse for negative exponents. Every operation returns a new value instead of
 * changing the fields.
 */
namespace PelsaVan.Numerics.Matrixes
{
    using PelsaVan.Collections.Generic;
    using PelsaVan.Numerics._Dimensions;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    [Serializable]
    public partial struct SpatialMatrix : IDimension<double>,
                                  INumericalMatrix<SpatialMatrix, SpatialMatrix, SpatialMatrix, SpatialMatrix, SpatialVector, SpatialVector, SpatialVector, SpatialVector, SpatialScalar, double, _3, _3, _1>
    {
        /// <summary>
        /// Redeclares object's static Equals and ReferenceEquals, forwarding to them, and hides
        /// both from editor completion lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool Equals( object objA, object objB ) => object.Equals( objA, objB );
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals( object objA, object objB ) => object.ReferenceEquals( objA, objB );

        /// <summary>
        /// True when any column reports NaN.
        /// </summary>
        public Boolean IsNaN => X.IsNaN || Y.IsNaN || Z.IsNaN;

        /// <summary>
        /// Columns of the matrix, set only by the three-vector constructor, so a default instance
        /// holds three default vectors.
        /// </summary>
        private readonly SpatialVector _x;
        private readonly SpatialVector _y;
        private readonly SpatialVector _z;

        public SpatialVector X => _x;
        public SpatialVector Y => _y;
        public SpatialVector Z => _z;

        public SpatialVector this [SpatialIndex index] => this[(int)index];
        public SpatialVector this [int index]
        {
            get
            {
                // Any int picks a column: the absolute value is taken modulo 3, so -1 and 4 both
                // give Y and 5 gives Z.
                switch (Math.Abs(index) % 3)
                {
                    case 0: return X;
                    case 1: return Y;
                    default:return Z;
                }
            }
        }
        /// <summary>
        /// The first index picks the component and the second the column, so this[0, 2] reads
        /// component 0 of Z.
        /// </summary>
        public Double this [int i, int j] => this[j][i];
        Double IKeyValueCollection<Indexes2, double>.this[Indexes2 index] => this[index.I, index.J];

        /// <summary>
        /// Arguments come row by row: the first three are component 0 of X, Y and Z, the next three
        /// component 1, the last three component 2.
        /// </summary>
        public SpatialMatrix( double xx, double yx, double zx, double xy, double yy, double zy, double xz, double yz, double zz )
                    : this( new SpatialVector( xx, xy, xz ), new SpatialVector( yx, yy, yz ), new SpatialVector( zx, zy, zz ) )
        {
        }
        public SpatialMatrix( SpatialVector x, SpatialVector y, SpatialVector z )
        {
            _x = x;
            _y = y;
            _z = z;
        }

        public override string ToString() => "{" + X + "," + Y + "," + Z + "}";

        public override int GetHashCode() => X.GetHashCode() | Y.GetHashCode() | Z.GetHashCode();
        public override bool Equals( object obj ) => obj is SpatialMatrix ? Equals( (SpatialMatrix)obj ) : false;

        /// <summary>
        /// Equal when each column compares equal with the vector == operator.
        /// </summary>
        public Boolean Equals( SpatialMatrix other ) => other.X == X && other.Y == Y && other.Z == Z;
        /// <summary>
        /// Orders column by column: Y is compared only when X ties, and Z only when both tie.
        /// </summary>
        public Int32 CompareTo( SpatialMatrix other )
        {
            Int32 c;
            if ((c = X.CompareTo( other.X )) != 0)
                return c;
            if ((c = Y.CompareTo( other.Y )) != 0)
                return c;
            if ((c = Z.CompareTo( other.Z )) != 0)
                return c;
            return 0;
        }

        public IEnumerable<SpatialVector> Vectors
        {
            get
            {
                yield return X;
                yield return Y;
                yield return Z;
            }
        }

        public static Boolean operator ==( SpatialMatrix left, SpatialMatrix right ) => left.Equals( right );
        public static Boolean operator !=( SpatialMatrix left, SpatialMatrix right ) => !left.Equals( right );

        public static SpatialMatrix operator +( SpatialMatrix value ) => value;
        public static SpatialMatrix operator -( SpatialMatrix value ) => value.ToMinus();
        public static SpatialMatrix operator +( SpatialMatrix left, SpatialMatrix right ) => left.Add( right );
        public static SpatialMatrix operator -( SpatialMatrix left, SpatialMatrix right ) => left.Add( right.ToMinus() );
        public static SpatialMatrix operator *( SpatialMatrix left, SpatialMatrix right ) => left.Multiply( right );
        public static SpatialMatrix operator *( Double left, SpatialMatrix right ) => right.Multiply( left );
        /// <summary>
        /// The scalar is applied to ToInverse, which divides 1 by each column through the vector /
        /// operator, not to the cofactor Inverse.
        /// </summary>
        public static SpatialMatrix operator /( Double left, SpatialMatrix right ) => right.ToInverse().Multiply( left );
        public static SpatialMatrix operator *( SpatialMatrix left, Double right ) => left.Multiply( right );
        public static SpatialMatrix operator /( SpatialMatrix left, Double right ) => left.Multiply( 1d / right );
        public static SpatialMatrix operator ~( SpatialMatrix value ) => value.Transpose( true );
        /// <summary>
        /// C# keeps the built-in precedence of &amp; and ^, below + and * and also below ==, so a
        /// &amp; b == c parses as a &amp; (b == c) and needs parentheses.
        /// </summary>
        public static SpatialMatrix operator &( SpatialMatrix left, SpatialMatrix right ) => left.MultiplyMatrix( right );
        public static SpatialVector operator &( SpatialMatrix left, SpatialVector right ) => left.MultiplyMatrix( right );
        public static SpatialVector operator &( SpatialVector left, SpatialMatrix right ) => left.MultiplyMatrix( right );
        public static SpatialMatrix operator ^( SpatialMatrix left, Int32 right ) => left.MatrixPowered( right );

        /// <summary>
        /// A scalar becomes that multiple of the identity, so (SpatialMatrix)2 has 2 on the
        /// diagonal and 0 elsewhere; MatrixPowered relies on this to start from the identity.
        /// </summary>
        public static implicit operator SpatialMatrix( Double value ) => new SpatialMatrix( value, 0, 0, 0, value, 0, 0, 0, value );

        public SpatialMatrix Add( SpatialMatrix value ) => new SpatialMatrix( X + value.X, Y + value.Y, Z + value.Z );
        public SpatialMatrix Substruct( SpatialMatrix value ) => new SpatialMatrix( X - value.X, Y - value.Y, Z - value.Z );
        /// <summary>
        /// Unlike &amp;, this passes paired columns to the vector * operator and does not form the
        /// matrix product.
        /// </summary>
        public SpatialMatrix Multiply( SpatialMatrix value ) => new SpatialMatrix( X * value.X, Y * value.Y, Z * value.Z );

        public SpatialMatrix ToMinus() => new SpatialMatrix( -X, -Y, -Z );
        public SpatialMatrix ToInverse() => new SpatialMatrix( 1d / X, 1d / Y, 1d / Z );

        public SpatialMatrix Multiply( Double value ) => new SpatialMatrix( X * value, Y * value, Z * value );

        /// <summary>
        /// Feeding X's components in as the first row makes the new X equal (X.X, Y.X, Z.X),
        /// swapping rows and columns.
        /// </summary>
        public SpatialMatrix Transpose( Boolean hermitian = true ) => new SpatialMatrix( X.X, X.Y, X.Z, Y.X, Y.Y, Y.Z, Z.X, Z.Y, Z.Z );

        /// <summary>
        /// Each column of the product is this matrix applied to the matching column of value.
        /// </summary>
        public SpatialMatrix MultiplyMatrix( SpatialMatrix value )
        {
            return new SpatialMatrix( this & value.X,
                                      this & value.Y,
                                      this & value.Z );
        }

        /// <summary>
        /// Vectors of the transpose are the rows of this matrix, so component i of the result
        /// combines row i with value through the vector &amp; operator.
        /// </summary>
        public SpatialVector MultiplyMatrix( SpatialVector value )
        {
            var transposed = Transpose();
            return new SpatialVector( transposed.X & value,
                                      transposed.Y & value,
                                      transposed.Z & value );
        }

        public SpatialScalar Determinant()
        {
            SpatialScalar result;

            // Sarrus's rule: three diagonal products added and three anti-diagonal products
            // subtracted; for diag(2, 3, 4) only the first term survives, giving 24.
            result = new SpatialScalar( X.X * Y.Y * Z.Z + Y.X * Z.Y * X.Z + Z.X * X.Y * Y.Z - X.X * Z.Y * Y.Z - Y.X * X.Y * Z.Z - Z.X * Y.Y * X.Z );
            return result;
        }

        public SpatialMatrix Inverse( MatrixInverseMethod? method = null, Double epshilon = default )
        {
            // The nine cofactor expressions form the adjugate in row order, then divided by the
            // determinant; for diag(2, 3, 4) the adjugate is diag(12, 8, 6) and the result
            // diag(0.5, 0.333…, 0.25). With a zero determinant the scale 1d / 0 is infinity, which
            // then multiplies the adjugate.
            return new SpatialMatrix( Y.Y * Z.Z - Z.Y * Y.Z, Z.X * Y.Z - Y.X * Z.Z, Y.X * Z.Y - Z.X * Y.Y,
                                      Z.Y * X.Z - X.Y * Z.Z, X.X * Z.Z - Z.X * X.Z, Z.X * X.Y - X.X * Z.Y,
                                      X.Y * Y.Z - Y.Y * X.Z, Y.X * X.Z - X.X * Y.Z, X.X * Y.Y - Y.X * X.Y ) / Determinant().Value;
        }

        public SpatialMatrix MatrixPowered( Int32 power )
        {
            var result = this;
            var value = (SpatialMatrix)1;
            // A negative power raises the inverse instead, so -2 squares Inverse().
            if (power < 0)
            {
                result = result.Inverse();
                power = -power;
            }

            // Power 1 or -1 returns the base directly; power 0 skips the loop and yields the
            // identity.
            if (power == 1)
                return result;

            // Square-and-multiply: each set bit of power multiplies the accumulated value by the
            // current square. For 5 (binary 101) value becomes A while result goes to A² then A⁴,
            // and the last bit gives A·A⁴ = A⁵.
            while (0 < power)
            {
                if (((power) & 1) == 1)
                    value = value.MultiplyMatrix( result );
                result = result.MultiplyMatrix( result );
                power >>= 1;
            }

            return value;
        }

        /// <summary>
        /// The generic-typed product is not supported here and always throws the exception built by
        /// Checker.NotSupported.
        /// </summary>
        TMIK INumericalMatrix<SpatialMatrix, SpatialMatrix, SpatialMatrix, SpatialMatrix, SpatialVector, SpatialVector, SpatialVector, SpatialVector, SpatialScalar, double, _3, _3, _1>.
            MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>( TMJK value ) => throw Checker.NotSupported();

        /// <summary>
        /// Applies calc to each entry; arguments follow the constructor's row order, so every
        /// result stays at its entry's position.
        /// </summary>
        SpatialMatrix INumbers<SpatialMatrix, double>.Calculate( Func<double, double> calc, Func<double, double> reverse )
            => new SpatialMatrix( calc( X.X ), calc( Y.X ), calc( Z.X ), calc( X.Y ), calc( Y.Y ), calc( Z.Y ), calc( X.Z ), calc( Y.Z ), calc( Z.Z ) );
        SpatialMatrix INumbers<SpatialMatrix, double>.Calculate( SpatialMatrix b, Func<double, double, double> calc, Func<double, double, double> reverse )
            => new SpatialMatrix( calc( X.X, b.X.X ), calc( Y.X, b.Y.X ), calc( Z.X, b.Z.X ), calc( X.Y, b.X.Y ), calc( Y.Y, b.Y.Y ), calc( Z.Y, b.Z.Y ), calc( X.Z, b.X.Z ), calc( Y.Z, b.Y.Z ), calc( Z.Z, b.Z.Z ) );
        SpatialMatrix INumbers<SpatialMatrix, double>.Calculate( SpatialMatrix b, SpatialMatrix c, Func<double, double, double, double> calc )
            => new SpatialMatrix( calc( X.X, b.X.X, c.X.X ), calc( Y.X, b.Y.X, c.Y.X ), calc( Z.X, b.Z.X, c.Z.X ), calc( X.Y, b.X.Y, c.X.Y ), calc( Y.Y, b.Y.Y, c.Y.Y ), calc( Z.Y, b.Z.Y, c.Z.Y ), calc( X.Z, b.X.Z, c.X.Z ), calc( Y.Z, b.Y.Z, c.Y.Z ), calc( Z.Z, b.Z.Z, c.Z.Z ) );

        TensorTypes IDimension.Type => TensorTypes.Matrix;

        /// <summary>
        /// Nine entries in total, three per index.
        /// </summary>
        Int32 IDimension.Dim => 9;

        Int32 IMatrix.DimI => 3;
        Int32 IMatrix.DimJ => 3;

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Yields entries row by row: component 0 of X, Y, Z, then component 1, then component 2.
        /// </summary>
        public System.Collections.Generic.IEnumerator<double> GetEnumerator()
        {
            yield return X.X;
            yield return Y.X;
            yield return Z.X;
            yield return X.Y;
            yield return Y.Y;
            yield return Z.Y;
            yield return X.Z;
            yield return Y.Z;
            yield return Z.Z;
        }
        IDimension<double> IKeyValueCollection<Indexes2, Double>.Values => this;
        /// <summary>
        /// Keys run from (0,0) to (2,2) with the first index changing slowest, the same row order
        /// the enumerator uses for values.
        /// </summary>
        IEnumerable<Indexes2> IKeyCollection<Indexes2>.Keys
        {
            get
            {
                yield return new Indexes2( 0, 0 );
                yield return new Indexes2( 0, 1 );
                yield return new Indexes2( 0, 2 );

                yield return new Indexes2( 1, 0 );
                yield return new Indexes2( 1, 1 );
                yield return new Indexes2( 1, 2 );

                yield return new Indexes2( 2, 0 );
                yield return new Indexes2( 2, 1 );
                yield return new Indexes2( 2, 2 );
            }
        }

        SpatialMatrix INumeric<SpatialMatrix>.Cast => this;

        double ITensor<double>.this[IIndexes indexes]
        {
            get
            {
                // Missing indexes default to 0: null reads this[0, 0], and an index set of rank 1
                // holding 2 reads this[2, 0], component 2 of X.
                int i = 0, j = 0;
                if (indexes != null)
                {
                    if (0 < indexes.Dim) i = indexes[0];
                    if (1 < indexes.Dim) j = indexes[1];
                }
                return this[i, j];
            }
        }
        int ITensor.TensorRank => 2;
        /// <summary>
        /// Ranks 0 and 1 span three positions each; any other rank reports 1.
        /// </summary>
        int ITensor.TensorDim( int rank )
        {
            switch (rank)
            {
                case 0:
                case 1:
                    return 3;
                default:
                    return 1;
            }
        }
    }
}
