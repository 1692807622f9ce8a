/*
 * Declares the abstract hooks each kind of matrix fills in, and the private state of nested
 * classes. A public operation on Matrix<T> calls a Core method. Generl and Vector re-declare Core2
 * versions with narrower types, such as a vector's transpose being a VecTrs and a general matrix's
 * diagonal a Vector, and their dimensioned subclasses implement those. Vector.Dim<TDI> builds its
 * outer product through Info.Creator, supplying an element getter, an assign function and a merged
 * edit counter.
 */
using System;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// The members each kind of matrix supplies for itself: the "Core" members that the public
    /// operations of <see cref="Matrix{T}"/> call, and the "Core2" members through which each kind
    /// (Generl, Vector, VecTrs) hands them on to its dimensioned classes.
    /// </summary>
    public abstract partial class Matrix<T>
    {
        /// <summary>行の次元</summary>
        private readonly Dimension _dim_i;
        /// <summary>列の次元</summary>
        private readonly Dimension _dim_j;
        private object _sync_root;
        private IEditableKeyValueCollection<Indexes2, T> _pairs;
        private KeyValueCollection<Indexes2, T, System.Collections.Generic.KeyValuePair<Indexes2, T>> _values;

        /// <summary><see cref="this[int, int]"/> の実態。添え字は範囲内。</summary>
        protected abstract T GetItemCore(int i, int j);
        /// <summary><see cref="Calculate{TResult}(Func{T, TResult}, Func{TResult, T})"/> の実態。</summary>
        protected abstract Matrix<TResult> CalculateCore<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null);
        /// <summary><see cref="Calculate{TResult, TB}(Matrix{TB}, Func{T, TB, TResult}, Func{TResult, TB, T})"/> の実態。</summary>
        protected abstract Matrix<TResult> CalculateCore<TResult, TB>(Matrix<TB> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null);
        /// <summary><see cref="Calculate{TResult, TB, TC}(Matrix{TB}, Matrix{TC}, Func{T, TB, TC, TResult}, Func{TResult, TB, TC, T})"/> の実態。</summary>
        protected abstract Matrix<TResult> CalculateCore<TResult, TB, TC>(Matrix<TB> b, Matrix<TC> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null);
        /// <summary><see cref="MatrixPowered(int)"/> の実態。</summary>
        protected abstract Generl MatrixPoweredCore(int power);
        /// <summary><see cref="Diagonal"/> の実態。</summary>
        protected abstract Matrix<T> DiagonalCore();
        /// <summary><see cref="Transpose(bool)"/> の実態。</summary>
        protected abstract Matrix<T> TransposeCore(bool hermitian);
        /// <summary><see cref="Inverse(MatrixInverseMethod?, T)"/> の実態。</summary>
        protected abstract Matrix<T> InverseCore(MatrixInverseMethod? method, T epshilon);
        /// <summary><see cref="MultiplyMatrix(Matrix{T})"/> の実態。</summary>
        protected abstract Matrix<T> MultiplyMatrixCore(Matrix<T> value);
        /// <summary><see cref="Determinant"/> の実態。</summary>
        protected abstract Scalar DeterminantCore();
        /// <summary><see cref="GetVector(int)"/> の実態。</summary>
        protected abstract Vector GetVectorCore(int j);
        /// <summary><see cref="SingularValueDecompose"/> の実態。</summary>
        protected abstract SingularValueDecomposed SingularValueDecomposeCore();

        partial class Generl
        {
            /// <summary>
            /// Typed counterparts of CalculateCore: the operands and the result are all Generl, of
            /// element types TB, TC and TResult. The optional reverse maps a result element back to
            /// an element of this.
            /// </summary>
            protected abstract Matrix<TResult>.Generl CalculateCore2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null);
            protected abstract Matrix<TResult>.Generl CalculateCore2<TResult, TB>(Matrix<TB>.Generl b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null);
            protected abstract Matrix<TResult>.Generl CalculateCore2<TResult, TB, TC>(Matrix<TB>.Generl b, Matrix<TC>.Generl c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null);
            protected abstract Generl MatrixPoweredCore2(int power);
            /// <summary>
            /// A general matrix's diagonal comes back as a column Vector, while
            /// Vector.DiagonalCore2 goes the other way and returns a Generl.
            /// </summary>
            protected abstract Vector DiagonalCore2();
            protected abstract Generl TransposeCore2(bool hermitian);
            protected abstract Generl InverseCore2(MatrixInverseMethod? method, T epshilon);
            /// <summary>
            /// Two product overloads: times a Generl gives a Generl (i×j by j×k is i×k), and times
            /// a column Vector gives a Vector (i×j by j×1 is i×1).
            /// </summary>
            protected abstract Generl MultiplyMatrixCore2(Generl value);
            protected abstract Vector MultiplyMatrixCore2(Vector value);
            protected abstract Scalar DeterminantCore2();

            partial class Array
            {
                private T[,] _array;
                private readonly EditCounter _counter;

                /// <summary>
                /// GetIndexes splits the IIndexes into row i and column j, and the call then goes
                /// straight to GetItemCore or SetItemCore, which expect indexes already in range.
                /// </summary>
                T IAssignableTensor<T>.this[IIndexes indexes]
                {
                    get
                    {
                        int i, j;
                        GetIndexes(indexes, out i, out j);
                        return GetItemCore(i, j);
                    }
                    set
                    {
                        int i, j;
                        GetIndexes(indexes, out i, out j);
                        SetItemCore(i, j, value);
                    }
                }
            }

            partial class Square<TDI>
            {
                /// <summary>
                /// エルミート転置の結果。転置した行列と双方向に結ばれます。
                /// </summary>
                private Square<TDI> _transpose_cache;
            }

            partial class Dim<TDI, TDJ>
            {
                /// <summary>
                /// エルミート転置の結果。転置した行列と双方向に結ばれます。
                /// </summary>
                private Dim<TDJ, TDI> _transpose_cache;

                /// <summary>
                /// 特異値分解で既定で使う行数 (この行列の行数)。
                /// </summary>
                internal int DimMinI => DimI;
                /// <summary>
                /// 特異値分解で既定で使う列数 (この行列の列数)。
                /// </summary>
                internal int DimMinJ => DimJ;

                /// <summary>
                /// 右方行列積を得る。列数は右の行列の列数。
                /// </summary>
                protected sealed override Generl MultiplyMatrixCore2(Generl value)
                {
                    // Result rows use this matrix's TDI dimension object, and columns take value's
                    // column count under the Dimension.NotStaticOne type; a 3×2 times a 2×4 gives
                    // 3×4.
                    return ArgumentsForMultiply(value).Create<TDI, Dimension.NotStaticOne>(DimObjectI, value.DimObjectJ);
                }
            }
        }

        partial class Vector : IVectorMatrix<Vector, VecTrs, Generl, Scalar, T, Dimension.NotStaticOne, Dimension.One>
        {
            /// <summary>i 行目の要素。添え字は範囲内。</summary>
            protected abstract T GetItemCore(int i);
            /// <summary>
            /// Vector counterparts of the element-wise hooks: the operands and the result all stay
            /// column vectors.
            /// </summary>
            protected abstract Matrix<TResult>.Vector CalculateCore2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null);
            protected abstract Matrix<TResult>.Vector CalculateCore2<TResult, TB>(Matrix<TB>.Vector b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null);
            protected abstract Matrix<TResult>.Vector CalculateCore2<TResult, TB, TC>(Matrix<TB>.Vector b, Matrix<TC>.Vector c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null);
            /// <summary>
            /// A vector's diagonal is a Generl, taking n×1 to n×n.
            /// </summary>
            protected abstract Generl DiagonalCore2();
            /// <summary>
            /// Transpose and inverse both give a row vector: n×1 becomes 1×n.
            /// </summary>
            protected abstract VecTrs TransposeCore2(bool hermitian);
            protected abstract VecTrs InverseCore2(MatrixInverseMethod? method, T epshilon);
            /// <summary>
            /// n×1 times a 1×1 Scalar stays n×1.
            /// </summary>
            protected abstract Vector MultiplyMatrixCore2(Scalar value);
            /// <summary>
            /// n×1 times 1×m is the n×m outer product, implemented in Dim&lt;TDI&gt; below.
            /// </summary>
            protected abstract Generl MultiplyMatrixCore2(VecTrs value);

            /// <summary>
            /// 添字と値のペアの要素のビュー。初めて使う時に作られます。
            /// </summary>
            private VectorCollectionCore<T> _collection;

            partial class Dim<TDI>
                : IVectorMatrix<Dim<TDI>, VecTrs.Dim<TDI>, Generl.Square<TDI>, Scalar, T, TDI, Dimension.One>
            {
                /// <summary>
                /// エルミート転置の結果。転置した行ベクトルと双方向に結ばれます。
                /// </summary>
                private VecTrs.Dim<TDI> _transpose_cache;

                /// <summary>
                /// Element by element, not a matrix product. Divide is passed as the reverse,
                /// recovering this vector's element from a result element and value's element; for
                /// 2 * 3 = 6, it gives 6 / 3 = 2.
                /// </summary>
                public Dim<TDI> Multiply(Dim<TDI> value)
                {
                    return Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
                }
                /// <summary>
                /// Negate serves as its own reverse since -(-x) = x, e.g. 5 → -5 → 5.
                /// </summary>
                public Dim<TDI> ToMinus()
                {
                    return Calculate(BaseInfo.Negate, BaseInfo.Negate);
                }
                /// <summary>
                /// Reciprocal is likewise its own reverse: 4 → 0.25 → 4.
                /// </summary>
                public Dim<TDI> ToInverse()
                {
                    return Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);
                }
                /// <summary>
                /// The cast selects the CompareTo(Matrix&lt;T&gt;) overload, so the typed
                /// comparison follows the general matrix rule.
                /// </summary>
                int IComparable<Dim<TDI>>.CompareTo(Dim<TDI> other)
                {
                    return CompareTo((Matrix<T>)other);
                }
                bool IEquatable<Dim<TDI>>.Equals(Dim<TDI> other)
                {
                    return Equals((Matrix<T>)other);
                }

                /// <summary>
                /// 行ベクトルとの外積。結果は (この行数)×(行ベクトルの列数) の行列。
                /// </summary>
                protected sealed override Generl MultiplyMatrixCore2(VecTrs value)
                {
                    Func<T, T, T> mul = BaseInfo.Multiply;
                    // The creator is filled in property by property, then Create builds the result
                    // with these settings.
                    var creater = Info.Creator;
                    // The result's reference type ORs both operands' flags together with
                    // PipeCalculated.
                    creater.Type = GetAssignTypeImpl() | value.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    creater.EditCounter = GetEditCounterImpl().Merge(value.GetEditCounterImpl());
                    // Writes the product into a target ans through Calculator.MultiplyFunction.
                    creater.AssignFunction = ans => Info.Calculator.MultiplyFunction(ans, this, value);
                    // Each element is computed when the getter is called, from column 0 of this
                    // and row 0 of value: for (a, b) and (c, d, e), element (1, 2) is b * e.
                    creater.Getter = (i, j) => mul(GetItemCore(i, 0), value.GetItemCore(0, j));
                    // The size is this vector's row count by value's column count, 2×3 in that
                    // example.
                    return creater.Create(DimObjectI, value.DimObjectJ);
                }
            }
        }

        partial class SingularValueDecomposed
        {
            private readonly MatrixDecomposerCore _core;
            /// <summary>最後の更新で得られた階数</summary>
            private int _rank;

            /// <summary>
            /// Each Dim or Square variant supplies the source and its factors as Generl; by the
            /// usual SVD, source = U · D · Vt.
            /// </summary>
            protected abstract Generl GetSourceImpl();
            protected abstract Generl GetEigenDiagImpl();
            protected abstract Generl GetLeftUImpl();
            protected abstract Generl GetRightVtImpl();

            partial class Dim<TDI, TDJ>
            {
                /// <summary>
                /// The dimension types fix the shapes: source and D are i×j, U is i×i and Vt is
                /// j×j. A 3×2 source has a 3×3 U, a 3×2 D and a 2×2 Vt.
                /// </summary>
                private readonly Generl.Dim<TDI, TDJ> _source;
                private readonly Generl.Dim<TDI, TDJ> _d;
                private readonly Generl.Square<TDI> _u;
                private readonly Generl.Square<TDJ> _vt;
            }

            partial class Square<TDI>
            {
                private readonly Generl.Square<TDI> _a;
                private readonly Generl.Square<TDI> _b;
            }
        }

        partial class EditableMatrix
        {
            /// <summary>
            /// The matrix this wrapper belongs to; readonly, so it does not change after
            /// construction.
            /// </summary>
            private readonly Matrix<T> _owner;
        }

        partial class ValuesCollection
        {
            private readonly Matrix<T> _owner;
        }

        partial class AssignManager<TTarget, TSource>
        {
            private readonly TTarget _target;
            private readonly TSource _source;
            /// <summary>送り元の値を送り先に書き込む関数。書き込んだ次元数を返す。</summary>
            private readonly Func<int> _assign;
        }

        partial class Scalar
        {
            /// <summary>スカラーの値。</summary>
            protected abstract T GetItemCore();
        }
    }
}
