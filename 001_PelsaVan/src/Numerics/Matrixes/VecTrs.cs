/*
 * Defines the row-vector form of Matrix<T>: a one-row matrix whose elements are addressed by
 * column index alone. The general Matrix<T> hooks are sealed and forward to typed CalculateCore2,
 * DiagonalCore2, TransposeCore2, InverseCore2 and MultiplyMatrixCore2 members that derived types
 * supply. Operations that do not apply to a row vector throw NotSupported. The nested Dim<TDJ>
 * adds a typed column dimension and builds the transpose as a column vector whose getter and
 * setter read and write this row vector. It also caches the hermitian transpose and links it back
 * to this instance.
 */
using System;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
   /// <summary>
   /// <see cref="Matrix{T}.VecTrs"/> 型 (行ベクトル) の本体。<see cref="Matrix{T}.Vector"/> の転置に当たります。
   /// </summary>
   public abstract partial class Matrix<T>
   {
      /// <summary>
      /// 行ベクトル行列。
      /// </summary>
      public abstract partial class VecTrs
         : IVecTrsMatrix<VecTrs, Vector, Generl, Scalar, T, Dimension.NotStaticOne, Dimension.One>
      {
         /// <summary>
         /// 行ベクトル用の演算情報。
         /// </summary>
         protected static OperationInfoMatrix<T>.VecTrs Info => OperationInfoMatrix<T>.VecTrs.Info;
         /// <summary>
         /// 行方向の次元オブジェクト。
         /// </summary>
         public new Dimension.One DimObjectI => base.DimObjectI as Dimension.One;
         /// <summary>
         /// 列方向の次元オブジェクト。
         /// </summary>
         public new Dimension.NotStaticOne DimObjectJ => base.DimObjectJ as Dimension.NotStaticOne;

         /// <summary>
         /// The constructor is private, so only types nested inside VecTrs, such as Dim&lt;TDJ&gt;,
         /// can derive from it.
         /// </summary>
         private VecTrs(Dimension.One dimI, Dimension.NotStaticOne dimJ)
            : base(dimI, dimJ)
         { }

         /// <summary>
         /// 列方向の添え字の指定で要素を取得するインデクサー。
         /// </summary>
         public T this[int index] { get { return this.GetItemCore(index); } }

         /// <summary>
         /// j 列目の要素。添え字は範囲内。
         /// </summary>
         protected abstract T GetItemCore(int j);
         /// <summary>
         /// <see cref="GetItem(int,int)"/> の実態。
         /// </summary>
         protected sealed override T GetItemCore(int i, int j) => this.GetItemCore(j);
         /// <summary>
         /// 行ベクトル用設定演算の実態。
         /// </summary>
         protected virtual void SetItemImpl(int j, T value) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="SetItem(int, int, T)"/> の実態。行 0 以外への書き込みは無視されます。
         /// </summary>
         protected sealed override void SetItemImpl(int i, int j, T value)
         {
            if (i == 0)
               this.SetItemImpl(j, value);
         }

         /// <summary>
         /// These are the typed operations each row-vector implementation must supply, and the
         /// sealed overrides below route the untyped base calls to them.
         /// </summary>
         protected abstract Matrix<TResult>.VecTrs CalculateCore2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null);
         protected abstract Matrix<TResult>.VecTrs CalculateCore2<TResult, TB>(Matrix<TB>.VecTrs b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null);
         protected abstract Matrix<TResult>.VecTrs CalculateCore2<TResult, TB, TC>(Matrix<TB>.VecTrs b, Matrix<TC>.VecTrs c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null);
         protected abstract Generl DiagonalCore2();
         protected abstract Vector TransposeCore2(bool hermitian);
         protected abstract Vector InverseCore2(MatrixInverseMethod? method, T epshilon);
         protected abstract Scalar MultiplyMatrixCore2(Vector value);

         protected sealed override Matrix<TResult> CalculateCore<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
            => CalculateCore2(calc, reverse);
         protected sealed override Matrix<TResult> CalculateCore<TResult, TB>(Matrix<TB> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
         {
            // Only row vector operands are handled.
            if (b is Matrix<TB>.VecTrs bb) return CalculateCore2(bb, calc, reverse);
            throw Checker.NotSupported();
         }
         protected sealed override Matrix<TResult> CalculateCore<TResult, TB, TC>(Matrix<TB> b, Matrix<TC> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
         {
            // Both extra operands must be row vectors, and a mismatch in either one throws.
            if (b is Matrix<TB>.VecTrs bb && c is Matrix<TC>.VecTrs cc) return CalculateCore2(bb, cc, calc, reverse);
            throw Checker.NotSupported();
         }

         /// <summary>
         /// <see cref="SingularValueDecompose"/> の実態。
         /// </summary>
         protected sealed override SingularValueDecomposed SingularValueDecomposeCore()
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="MatrixPowered(int)"/> の実態。
         /// </summary>
         protected sealed override Generl MatrixPoweredCore(int power)
            => throw Checker.NotSupported();
         /// <summary>
         /// These overrides only widen the typed results back to Matrix&lt;T&gt;.
         /// </summary>
         protected sealed override Matrix<T> DiagonalCore() => DiagonalCore2();
         protected sealed override Matrix<T> TransposeCore(bool hermitian) => TransposeCore2(hermitian);
         protected sealed override Matrix<T> InverseCore(MatrixInverseMethod? method, T epshilon)
            => InverseCore2(method, epshilon);
         /// <summary>
         /// 行ベクトルに掛けられるのは、列ベクトル (内積、スカラーになる) とスカラーです。
         /// </summary>
         protected sealed override Matrix<T> MultiplyMatrixCore(Matrix<T> value)
         {
            // A column vector on the right gives the inner product as a 1 x 1 Scalar.
            if (value is Matrix<T>.Vector)
               return MultiplyMatrixCore2(value as Matrix<T>.Vector);

            // Scalar operands are handed to the scalar's own Multiply, with this row vector as its
            // operand.
            if (value is Matrix<T>.Scalar)
               return (value as Matrix<T>.Scalar).Multiply<VecTrs>(this);

            // Any other operand type throws.
            throw Checker.NotSupported();
         }
         /// <summary>
         /// <see cref="Determinant"/> の実態。
         /// </summary>
         protected sealed override Scalar DeterminantCore()
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="GetVector(int)"/> の実態。
         /// </summary>
         protected sealed override Vector GetVectorCore(int j)
            => throw Checker.NotSupported();

         TMIK INumericalMatrix<VecTrs, Vector, Scalar, Generl, Scalar, Vector, Scalar, VecTrs, Scalar, T,
            Dimension.One, Dimension.NotStaticOne, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ,
            TMKK, TMK_, TM_K, TDK>(TMJK value)
         {
            // The generic parameters are unknown here, so the value and the result pass through
            // object casts. The cast to TMIK throws at run time if the caller's TMIK does not
            // match the returned type.
            return (TMIK)(object)MultiplyMatrixCore((Matrix<T>)(object)value);
         }

         public VecTrs Calculate(Func<T, T> calc, Func<T, T> reverse = default(Func<T, T>))
            => CalculateCore2(calc, reverse);
         public VecTrs Calculate(VecTrs b, Func<T, T, T> calc, Func<T, T, T> reverse = default(Func<T, T, T>))
            => CalculateCore2(b, calc, reverse);
         public VecTrs Calculate(VecTrs b, VecTrs c, Func<T, T, T, T> calc)
            => CalculateCore2(b, c, calc);

         public VecTrs Cast { get { return this; } }
         /// <summary>
         /// Comparison and equality cast to Matrix&lt;T&gt; and reuse the general overloads.
         /// </summary>
         int IComparable<VecTrs>.CompareTo(VecTrs other) => CompareTo((Matrix<T>)other);
         bool IEquatable<VecTrs>.Equals(VecTrs other) => Equals((Matrix<T>)other);
         /// <summary>
         /// Each element-wise operation passes a partner as reverse: Add passes Subtract and
         /// Multiply passes Divide, while Negate and Reciprocal are passed as their own reverse.
         /// </summary>
         public VecTrs Add(VecTrs value) => Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
         public VecTrs Multiply(VecTrs value) => Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
         public VecTrs ToMinus() => Calculate(BaseInfo.Negate, BaseInfo.Negate);
         public VecTrs ToInverse() => Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);

         /// <summary>
         /// <see cref="Diagonal"/> の高速版。
         /// </summary>
         public new Generl Diagonal() => DiagonalCore2();
         /// <summary>
         /// <see cref="Transpose(bool)"/> の高速版。
         /// </summary>
         public new Vector Transpose(bool hermitian = true) => TransposeCore2(hermitian);
         /// <summary>
         /// <see cref="Inverse(MatrixInverseMethod?, T)"/> の高速版。
         /// </summary>
         public new Vector Inverse(MatrixInverseMethod? method = null, T epshilon = default(T)) => InverseCore2(method, epshilon);
         /// <summary>
         /// 列ベクトルとの内積。
         /// </summary>
         public Scalar MultiplyMatrix(Vector value) => MultiplyMatrixCore2(value);

         public abstract partial class Dim<TDJ>
         {
            /// <summary>
            /// 次元付き行ベクトル用の演算情報。
            /// </summary>
            protected static new OperationInfoMatrix<T>.VecTrs<TDJ> Info => OperationInfoMatrix<T>.VecTrs<TDJ>.Info;
            /// <summary>
            /// Narrows the base column dimension to TDJ, and the as cast yields null if the stored
            /// object is another type.
            /// </summary>
            public new TDJ DimObjectJ => base.DimObjectJ as TDJ;
            /// <summary>
            /// エルミート転置の結果。転置した列ベクトルと双方向に結ばれます。
            /// </summary>
            private Vector.Dim<TDJ> _transpose_cache;

            public Dim(Dimension.One dimI, TDJ dimJ) : base(dimI, dimJ) { }

            /// <summary>
            /// The ?? operator keeps the first cache ever set, so later calls leave it unchanged.
            /// </summary>
            internal void SetTransCache(Vector.Dim<TDJ> cache)
            {
               _transpose_cache = _transpose_cache ?? cache;
            }
            /// <summary>
            /// 転置した列ベクトルを、この行ベクトルを参照するビューとして返します。
            /// </summary>
            protected Vector.Dim<TDJ> TransposeImpl(bool hermitian)
            {
               // Only the hermitian result is cached, so a plain transpose builds a new view on
               // every call.
               if (hermitian && _transpose_cache != null) return _transpose_cache;
               var creater = Info.Creator;
               // The created view is flagged as pipe-referred and copies this vector's edit
               // counter.
               creater.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
               creater.EditCounter = GetEditCounterImpl();
               // AssignFunction fills a target array from this vector through the calculator's
               // transpose.
               creater.AssignFunction = ans => Info.Calculator.TransposeFunction(ans, this);
               // When no conjugation function is available, the hermitian branch below is skipped
               // and the plain index swap is used instead.
               Func<T, T> op = OperationInfo.Func<T>.NullOrConjugate;
               if (hermitian && op != null)
               {
                  // Element (i, j) of the column vector reads element (j, i) of this vector,
                  // passed through op, and the setter writes op(v) back to (j, i).
                  creater.Getter = (i, j) => op(GetItemCore(j, i));
                  creater.Setter = CreateReverseSetter(ans => (i, j, v) => ans[j, i] = op(v));
               }
               else
               {
                  creater.Getter = (i, j) => GetItemCore(j, i);
                  creater.Setter = CreateReverseSetter(ans => (i, j, v) => ans[j, i] = v);
               }
               if (hermitian)
               {
                  // The new view is stored and given this vector through SetTransCache, so
                  // repeated hermitian calls return the same object.
                  _transpose_cache = creater.Create(DimObjectJ, DimObjectI);
                  _transpose_cache.SetTransCache(this);
                  return _transpose_cache;
               }
               return creater.Create(DimObjectJ, DimObjectI);
            }
         }
      }
   }
}
