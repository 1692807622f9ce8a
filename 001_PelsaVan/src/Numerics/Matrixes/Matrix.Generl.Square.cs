/*
 * Specializes the i×j general matrix to n×n, with one dimension type used for both sizes and a
 * constructor check that both sizes are equal. Most results are produced by configuring a creator
 * from the operation info with a reference type, the edit counter, an AssignFunction that fills a
 * target and a Getter that reads from this matrix; an optional reverse Setter is added, then
 * CreateSquare is called. Transpose, inverse, matrix power, SVD and element-wise calculation are
 * overridden here so that their results stay typed as Square. The hermitian transpose is cached on
 * both matrices so that transposing twice returns the original object.
 */
using System;
using PelsaVan.Collections.Generic;
namespace PelsaVan.Numerics.Matrixes
{
    partial class Matrix<T>
    {
        partial class Generl
        {
            /// <summary>
            /// 正方(n×n)行列です。
            /// </summary>
            public abstract partial class Square<TDI> :
                Dim<TDI, TDI>, IMatrix,
                INumericalMatrix<
                Square<TDI>,
                Square<TDI>,
                Square<TDI>,
                Square<TDI>,
                Vector.Dim<TDI>,
                Vector.Dim<TDI>,
                VecTrs.Dim<TDI>,
                VecTrs.Dim<TDI>,
                Scalar, T, TDI, TDI, Dimension.One>
                where TDI : Dimension.NotStaticOne
            {
                /// <summary>
                /// Hides the base Info so that the creators and calculators used here are the
                /// square-specific ones.
                /// </summary>
                protected static new OperationInfoMatrix<T>.Square<TDI> Info { get { return OperationInfoMatrix<T>.Square<TDI>.Info; } }
                /// <summary>
                /// i行目の要素数を表す数値オブジェクトです。
                /// </summary>
                public new TDI DimObjectI { get { return (TDI)base.DimObjectI; } }
                /// <summary>
                /// j行目の要素数を表す数値オブジェクトです。
                /// </summary>
                public new TDI DimObjectJ { get { return (TDI)base.DimObjectJ; } }
                /// <summary>
                /// The two dimension objects must compare equal, otherwise construction fails in
                /// Checker.StateTrue.
                /// </summary>
                protected Square(TDI dimI, TDI dimJ) :
                    base(dimI, dimJ) { Checker.StateTrue(dimI.Equals(dimJ)); }

                /// <summary>
                /// 自分自身のキャッシュコピーを作成します。
                /// </summary>
                public new Matrix<T>.Generl.Square<TDI> Cache()
                {
                    // A matrix that is already a cache is returned as is instead of creating a
                    // second copy.
                    if (GetAssignTypeImpl() == ValueReferenceType.Cache) return this;
                    var c = Info.Creator;
                    c.Type = ValueReferenceType.Cache;
                    // The copy shares this matrix's edit counter and reads its values through
                    // GetItemCore.
                    c.EditCounter = GetEditCounterImpl();
                    c.AssignFunction = AssignFunction;
                    c.Getter = GetItemCore;
                    return c.CreateSquare(DimObjectI, DimObjectJ);
                }
                /// <summary>
                /// 行列の内容を指定したtargetの行列へコピーします。
                /// </summary>
                /// <param name="target">コピー先です。</param>
                public AssignManager<TTarget, Matrix<T>.Generl.Square<TDI>> CopyTo<TTarget>(TTarget target) where TTarget : AssignableSquare<T, TDI> { return AssignCore(target, this); }
           
                protected Matrix<T>.SingularValueDecomposed.Square<TDI> SingularValueDecomposeImpl2()
                {
                    // Square matrices get the square-typed decomposition; the sealed override
                    // below returns it through the general Dim signature.
                    return Matrix<T>.SingularValueDecomposed.Square<TDI>.Create(this);
                }
                protected sealed override Matrix<T>.SingularValueDecomposed.Dim<TDI, TDI> SingularValueDecomposeImpl()
                {
                    return SingularValueDecomposeImpl2();
                }
                /// <summary>
                /// 対角線を成分が行列の全ての次元を転置して返します。
                /// </summary>
                protected Matrix<T>.Generl.Square<TDI> TransposeImpl2(bool hermitian)
                {
                    if (hermitian)
                    {
                        // Only the hermitian transpose is cached; a plain transpose builds a new
                        // view on every call.
                        if (_transpose_cache != null) return _transpose_cache;
                    }
                    var c = Info.Creator;
                    // Marks the result as a piped reference on top of this matrix's own reference
                    // type.
                    c.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
                    c.EditCounter = GetEditCounterImpl();
                    c.AssignFunction = ans => Info.Calculator.TransposeFunction(ans, this);
                    // NullOrConjugate is null when T has no conjugate, and then a hermitian
                    // request behaves like a plain transpose.
                    var con = OperationInfo.Func<T>.NullOrConjugate;
                    if (hermitian && con != null)
                    {
                        // Element (i, j) of the view is read from (j, i) of this matrix,
                        // conjugated; the setter writes back to the swapped index and conjugates
                        // again.
                        c.Getter = (i, j) => con(GetItemCore(j, i));
                        c.Setter = CreateReverseSetter(ans => (i, j, v) => ans[j, i] = con(v));
                    }
                    else
                    {
                        c.Getter = (i, j) => GetItemCore(j, i);
                        c.Setter = CreateReverseSetter(ans => (i, j, v) => ans[j, i] = v);
                    }
                    if (hermitian)
                    {
                        _transpose_cache = c.CreateSquare(DimObjectJ, DimObjectI);
                        // Links both ways, so for t = ~m, ~t returns m itself instead of building
                        // a new object.
                        _transpose_cache._transpose_cache = this;
                        return _transpose_cache;
                    }
                    else return c.CreateSquare(DimObjectJ, DimObjectI);
                }
                protected sealed override Dim<TDI, TDI> InverseImpl(MatrixInverseMethod? method, T epshilon)
                { return InverseImpl2(method, epshilon); }
                protected Matrix<T>.Generl.Square<TDI> InverseImpl2(MatrixInverseMethod? method, T epshilon)
                {
                    // Rechecks squareness before building the inverse.
                    Checker.StateTrue(DimI == DimJ);
                    var c = Info.Creator;
                    // Only an AssignFunction is supplied here, so the inverse is produced by the
                    // calculator using the chosen method and epsilon.
                    c.Type = ValueReferenceType.Cache;
                    c.EditCounter = GetEditCounterImpl();
                    c.AssignFunction = ans => Info.Calculator.InverseOrInvalidFunction(ans, this, method, epshilon);
                    return c.CreateSquare(DimObjectI, DimObjectI);
                }
                /// <summary>
                /// 行列を累乗します。
                /// </summary>
                /// <param name="power">乗数です。</param>
                protected override Generl.Square<TDI> MatrixPoweredImpl(int power)
                {
                    var imm = (Square<TDI>)this;
                    // A negative power inverts first and then uses the absolute value, so m^-2 is
                    // the square of the inverse.
                    if (power < 0)
                    {
                        imm = imm.Inverse();
                        power = -power;
                    }
                    // Power 1, including −1 after inversion, returns the operand without any
                    // multiplication.
                    if (power == 1) return imm;
                    Square<TDI> ans = null;
                    while (0 < power)
                    {
                        // Binary exponentiation: for power 5 (binary 101), bit 1 sets ans = m, imm
                        // becomes m² then m⁴, and the next set bit gives ans = m·m⁴ = m⁵.
                        if ((power & 1) == 1) ans = ans == null ? imm : ans.MultiplyMatrix(imm);
                        power >>= 1;
                        // The final squaring is skipped once no bits remain, which avoids one
                        // unused product.
                        if (0 < power) imm = imm.MultiplyMatrix(imm);
                    }
                    // Power 0 skips the loop, so the identity matrix of the same size is returned.
                    if (ans != null) return ans;
                    var c = Info.Creator;
                    T one = OperationInfo.One<T>(), zero = OperationInfo.Zero<T>();
                    // The identity is a Constant whose Getter returns one on the diagonal and zero
                    // elsewhere; no edit counter or AssignFunction is attached.
                    c.Type = ValueReferenceType.Constant;
                    c.Getter = (i, j) => i == j ? one : zero;
                    return c.CreateSquare(DimObjectI, DimObjectI);
                }
                protected Matrix<TResult>.Generl.Square<TDI> CalculateImpl2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
                {
                    // calc is required, while reverse is optional.
                    Checker.ArgumentNotNull(calc);
                    var c = OperationInfoMatrix<TResult>.Info.Creator;
                    c.Type = GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    c.EditCounter = GetEditCounterImpl();
                    c.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, calc);
                    // The Getter applies calc to the source element on every read.
                    c.Getter = (i, j) => calc(GetItemCore(i, j));
                    // A setter exists only when reverse is given; writing v at (i, j) stores
                    // reverse(v) at the same index.
                    if (reverse != null) c.Setter = this.CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v));
                    var ret = c.CreateSquare(DimObjectI, DimObjectJ);
                    return ret;
                }
                protected Matrix<TResult>.Generl.Square<TDI> CalculateImpl2<TResult, TB>(Matrix<TB>.Generl.Dim<TDI, TDI> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
                {
                    Checker.ArgumentNotNull(b);
                    Checker.ArgumentNotNull(calc);
                    var c = OperationInfoMatrix<TResult>.Info.Creator;
                    // The reference flags of both operands are combined, and the edit counters are
                    // merged, so edits to either source are tracked.
                    c.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    c.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl());
                    c.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, b, calc);
                    c.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j));
                    // The reverse receives b's current element; for Add with b = 3, writing 10
                    // stores 7.
                    if (reverse != null) c.Setter = this.CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j)));

                    // The result takes the smaller of each pair of dimensions.
                    var ret = c.CreateSquare(DimObjectI.Min(b.DimObjectI), DimObjectJ.Min(b.DimObjectJ));
                    return ret;
                }
                protected Matrix<TResult>.Generl.Square<TDI> CalculateImpl2<TResult, TB, TC>(Matrix<TB>.Generl.Dim<TDI, TDI> b, Matrix<TC>.Generl.Dim<TDI, TDI> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
                {
                    Checker.ArgumentNotNull(b);
                    Checker.ArgumentNotNull(c);
                    Checker.ArgumentNotNull(calc);
                    var d = OperationInfoMatrix<TResult>.Info.Creator;
                    d.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | c.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    d.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl()).Merge(c.GetEditCounterImpl());
                    d.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, b, c, calc);
                    d.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j), c.GetItemCore(i, j));
                    if (reverse != null) d.Setter = this.CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j), c.GetItemCore(i, j)));

                    // With three operands, each dimension is the minimum over all three.
                    var ret = d.CreateSquare(DimObjectI.Min(b.DimObjectI).Min(c.DimObjectI), DimObjectJ.Min(b.DimObjectJ).Min(c.DimObjectJ));
                    return ret;
                }

                #region 演算子オーバーロード

                /// <summary>
                /// 正方行列の対角線を成分が自分自身の行列に次元を入れ替えた行列値を取得します。
                /// </summary>
                public static Square<TDI> operator ~(Square<TDI> value) { return value.TransposeImpl2(true); }
                /// <summary>
                /// ^ is a matrix power, not element-wise, and negative powers go through the
                /// inverse.
                /// </summary>
                public static Square<TDI> operator ^(Square<TDI> value, int power) { return value.MatrixPoweredImpl(power); }
                /// <summary>
                /// &amp; multiplies by a scalar; both operand orders delegate to Scalar.Multiply.
                /// </summary>
                public static Square<TDI> operator &(Square<TDI> left, Scalar right) { return right.Multiply<Square<TDI>>(left); }
                public static Square<TDI> operator &(Scalar left, Square<TDI> right) { return left.Multiply<Square<TDI>>(right); }
                /// <summary>
                /// Routes the base class's element-wise calculation to the square version, so the
                /// results keep their Square type.
                /// </summary>
                protected sealed override Matrix<TResult>.Generl.Dim<TDI, TDI> CalculateImpl<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
                {
                    return CalculateImpl2(calc, reverse);
                }
                #endregion

                /// <summary>
                /// 特異値分解を行います。
                /// </summary>
                public Matrix<T>.SingularValueDecomposed.Square<TDI> SingularValueDecompose() { return SingularValueDecomposeImpl2(); }
                /// <summary>
                /// 行列を累乗します。
                /// </summary>
                /// <param name="power">乗数です。</param>
                public Matrix<T>.Generl.Square<TDI> MatrixPowered(int power) { return MatrixPoweredImpl(power); }
                /// <summary>
                /// 行列式を求めます。
                /// </summary>
                public new Scalar Determinant() { return DeterminantImpl(); }
                /// <summary>
                /// 逆行列または擬似逆行列を求めます。
                /// </summary>
                /// <param name="method">逆行列の計算方法です。</param>
                /// <param name="epshilon">特異値分解における正則とみなされる値より大きければ正と判定が行われる。</param>
                public new Matrix<T>.Generl.Square<TDI> Inverse(MatrixInverseMethod? method = null, T epshilon = default(T))
                {
                    // Skips the general InverseImpl and returns the square-typed result directly.
                    return InverseImpl2(method, epshilon);
                }
                /// <summary>
                /// 転置行列を求めます。
                /// </summary>
                /// <param name="hermitian">共役転置を行うかどうかです。</param>
                public Matrix<T>.Generl.Square<TDI> Transpose(bool hermitian = true) { return TransposeImpl2(hermitian); }
                /// <summary>
                /// Same object-cast pattern as in Dim: type mismatches surface only at run time as
                /// InvalidCastException.
                /// </summary>
                TMIK INumericalMatrix<Square<TDI>, Square<TDI>, Square<TDI>, Square<TDI>, Vector.Dim<TDI>, Vector.Dim<TDI>, VecTrs.Dim<TDI>, VecTrs.Dim<TDI>, Scalar, T, TDI, TDI, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value) { return (TMIK)(object)MultiplyMatrixCore((IMatrix<T>)value); }
            }
        }
    }
}
