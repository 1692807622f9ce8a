/*
 * Defines the abstract i×j general matrix whose element-wise arithmetic and math functions are all
 * routed through the Calculate overloads. Each operation passes a forward function together with a
 * reverse one, which lets a value written into the result be mapped back to this matrix;
 * operations with no reverse pass null. Matrix products, inverse and column extraction delegate to
 * Impl methods that subclasses such as Square override. The arithmetic operators are composed from
 * Add and Multiply, using ToMinus and ToInverse on the right operand. The protected CalculateCore2
 * overrides accept loosely typed operands and throw NotSupported unless the operand has the same
 * dimension types.
 */
using System;
using PelsaVan.Collections.Generic;

#pragma warning disable 1591
namespace PelsaVan.Numerics.Matrixes
{
    partial class Matrix<T>
    {
        partial class Generl
        {
            /// <summary>
            /// 次元(i×j)行列です。
            /// </summary>
            /// <typeparam name="TDI">i次元です。</typeparam>
            /// <typeparam name="TDJ">j次元です。</typeparam>
            public abstract partial class Dim<TDI, TDJ> :
                Generl,
                IMatrix,
                INumericalMatrix<
                Generl.Dim<TDI, TDJ>,
                Generl.Dim<TDJ, TDI>,
                Generl.Square<TDI>,
                Generl.Square<TDJ>,
                Vector.Dim<TDI>,
                Vector.Dim<TDJ>,
                VecTrs.Dim<TDI>,
                VecTrs.Dim<TDJ>,
                Scalar, T, TDI, TDJ, Dimension.One>,
                IEquatable<Generl.Dim<TDI, TDJ>>,
                IComparable<Generl.Dim<TDI, TDJ>>
                where TDI : Dimension.NotStaticOne
                where TDJ : Dimension.NotStaticOne
            {
                #region IComparable<Generl.Dim<TDI, TDJ>>

                /// <summary>
                /// Forwards the typed interface call to the inherited CompareTo overload.
                /// </summary>
                int IComparable<Generl.Dim<TDI, TDJ>>.CompareTo(Generl.Dim<TDI, TDJ> other) { return CompareTo(other); }
                #endregion

                #region IEquatable<Generl.Dim<TDI, TDJ>>

                /// <summary>
                /// Forwards the typed interface call to the inherited Equals overload.
                /// </summary>
                bool IEquatable<Generl.Dim<TDI, TDJ>>.Equals(Generl.Dim<TDI, TDJ> other) { return Equals(other); }
                #endregion
                /// <summary>
                /// 自分自身を演算の定義を行った<see cref="IMatrix{T}"/>でキャストします。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Cast { get { return this; } }

                /// <summary>
                /// Element-wise sum. The reverse is Subtract, so writing v into the result recovers
                /// this element as v minus b's element; for example, with b = 3, writing 10 gives
                /// 7.
                /// </summary>
                public Generl.Dim<TDI, TDJ> Add(Generl.Dim<TDI, TDJ> value) { return Calculate(value, BaseInfo.Add, BaseInfo.Subtract); }
                /// <summary>
                /// Element-wise product, not a matrix product. The reverse is Divide; for example,
                /// with b = 4, writing 12 into the result gives 3.
                /// </summary>
                public Generl.Dim<TDI, TDJ> Multiply(Generl.Dim<TDI, TDJ> value) { return Calculate(value, BaseInfo.Multiply, BaseInfo.Divide); }
                /// <summary>
                /// Negation is its own inverse, so it serves as both the forward and the reverse
                /// function.
                /// </summary>
                public Generl.Dim<TDI, TDJ> ToMinus() { return Calculate(BaseInfo.Negate, BaseInfo.Negate); }
                /// <summary>
                /// Element-wise reciprocal, which is also its own inverse, so writing 0.5 back
                /// gives 2.
                /// </summary>
                public Generl.Dim<TDI, TDJ> ToInverse() { return Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal); }
                /// <summary>
                /// 自然対数を使います。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Ln()
                {
                    // Exp undoes Ln, so a value written into the result is exponentiated before it
                    // is stored in this matrix.
                    var ret = Calculate(BaseInfo.Ln, BaseInfo.Exp);
                    return ret;
                }
                /// <summary>
                /// 指定する数を底として自分自身の値から対数を求めます。
                /// </summary>
                /// <param name="newBase">底。</param>
                public Generl.Dim<TDI, TDJ> Log(Generl.Dim<TDI, TDJ> newBase)
                {
                    // The reverse raises the base element b to the written value y; for example,
                    // with base 2, writing 3 gives 8.
                    var ret = Calculate(newBase, BaseInfo.Log, (y, b) => BaseInfo.Power(b, y));
                    return ret;
                }
                /// <summary>
                /// 指定する数で自分自身をべき乗します。
                /// </summary>
                /// <param name="power">べき数。</param>
                public Generl.Dim<TDI, TDJ> Power(Generl.Dim<TDI, TDJ> power)
                {
                    // The reverse of Power takes the root given by the same exponent matrix
                    // passed as the second argument.
                    var ret = Calculate(power, BaseInfo.Power, (y, p) => BaseInfo.Power(y, BaseInfo.Reciprocal(p)));
                    return ret;
                }
                /// <summary>
                /// 自然対数の底（ネイピア数）をべき数にして自分自身の値を変換します。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Exp()
                {
                    // Ln undoes Exp, so a value written into the result is stored in this matrix
                    // as its natural logarithm.
                    var ret = Calculate(BaseInfo.Exp, BaseInfo.Ln);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値に平方根を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Sqrt()
                {
                    // Squaring is the reverse, so writing 3 into the result stores 9, and the sign
                    // of the original element is not preserved.
                    var ret = Calculate(BaseInfo.Sqrt, OperationInfo.Func<T>.Square);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から正弦（サイン）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Sin()
                {
                    // Asin recovers the element only within its principal range, so a value
                    // written back lands in [-π/2, π/2].
                    var ret = Calculate(BaseInfo.Sin, BaseInfo.Asin);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から余弦（コサイン）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Cos()
                {
                    // Acos recovers the element only within [0, π], so a value written back lands
                    // in that range.
                    var ret = Calculate(BaseInfo.Cos, BaseInfo.Acos);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から正接（タンジェント）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Tan()
                {
                    var ret = Calculate(BaseInfo.Tan, BaseInfo.Atan);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から逆余弦（アークコサイン）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Acos()
                {
                    var ret = Calculate(BaseInfo.Acos, BaseInfo.Cos);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から逆正弦（アークサイン）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Asin()
                {
                    var ret = Calculate(BaseInfo.Asin, BaseInfo.Sin);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から逆正接（アークタンジェント）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Atan()
                {
                    var ret = Calculate(BaseInfo.Atan, BaseInfo.Tan);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から双曲線正弦（ハイパーボリックサイン）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Sinh()
                {
                    // A null reverse leaves the result with no mapping back to this matrix; the
                    // same holds for Cosh and Tanh below.
                    var ret = Calculate(BaseInfo.Sinh, null);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から双曲線余弦（ハイパーボリックコサイン）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Cosh()
                {
                    var ret = Calculate(BaseInfo.Cosh, null);
                    return ret;
                }
                /// <summary>
                /// 自分自身の値から双曲線正接（ハイパーボリックタンジェント）を求めます。
                /// </summary>
                public Generl.Dim<TDI, TDJ> Tanh()
                {
                    var ret = Calculate(BaseInfo.Tanh, null);
                    return ret;
                }

                /// <summary>
                /// 2つの行列を乗算します。
                /// </summary>
                /// <typeparam name="TDK">任意の次元です。</typeparam>
                /// <param name="value">行列。</param>
                public new Matrix<T>.Generl.Dim<TDI, TDK> MultiplyMatrix<TDK>(Matrix<T>.Generl.Dim<TDJ, TDK> value) where TDK : Dimension.NotStaticOne
                {
                    // The generic parameters enforce the (i×j)(j×k) → i×k dimension rule at
                    // compile time.
                    return MultiplyMatrixImpl<TDK>(value);
                }
                /// <summary>
                /// ベクトルからベクトルを返す演算です。
                /// </summary>
                /// <param name="value">行列。</param>
                public Vector.Dim<TDI> MultiplyMatrix(Vector.Dim<TDJ> value) { return MultiplyMatrixImpl(value); }
                /// <summary>
                /// 正則行列演算です。
                /// </summary>
                /// <param name="value">行列。</param>
                public Generl.Square<TDI> MultiplyMatrix(Generl.Dim<TDJ, TDI> value) { return MultiplyMatrixImpl(value); }
                /// <summary>
                /// 逆行列をまたは擬似逆行列を求めます。
                /// </summary>
                /// <param name="method">
                /// 掃き出し法：<see cref="MatrixInverseMethod.Sweep"/>／
                /// LU分解＋掃き出し法：<see cref="MatrixInverseMethod.LU"/>／
                /// Cholesky分解＋掃き出し法：<see cref="MatrixInverseMethod.Chol"/>／
                /// LU分解( Lapackklを呼ぶ)：<see cref="MatrixInverseMethod.LapackLu"/>／
                /// LU分解( Lapackklを呼ぶ)＋掃き出し法：<see cref="MatrixInverseMethod.LapackLuPlusSweep"/>／
                /// Cholesky分解( Lapackklを呼ぶ)：<see cref="MatrixInverseMethod.LapackChol"/>／
                /// Cholesky分解( Lapackklを呼ぶ)＋掃き出し法：<see cref="MatrixInverseMethod.LapackCholPlusSweep"/>／
                /// 特異値分解：<see cref="MatrixInverseMethod.PseudoInverse"/>／
                /// 特異値分解(LapackSvdを呼ぶ)：<see cref="MatrixInverseMethod.LapackPseudoInverse"/>
                /// </param>
                /// <param name="epshilon">特異値分解における正則とみなされる値より大きければ正と判定が行われる。</param>
                public new Generl.Dim<TDJ, TDI> Inverse(MatrixInverseMethod? method = null, T epshilon = default(T))
                {
                    // The result has the transposed j×i shape, which is how a pseudo-inverse of a
                    // non-square matrix is typed; Square overrides InverseImpl.
                    return InverseImpl(method, epshilon);
                }
                /// <summary>
                /// On a general i×j matrix this always throws NotSupported; Square hides it with a
                /// version that returns a Scalar.
                /// </summary>
                public void Determinant() { throw Checker.NotSupported(); }
                /// <summary>
                /// j番目のベクトルを取り出します
                /// </summary>
                public Vector.Dim<TDI> GetVector(int j) { return GetVectorImpl(j); }
                /// <summary>
                /// Both casts go through object, so a value that is not an IMatrix&lt;T&gt;, or a
                /// product that is not a TMIK, fails at run time with InvalidCastException rather
                /// than at compile time.
                /// </summary>
                TMIK INumericalMatrix<Dim<TDI, TDJ>, Dim<TDJ, TDI>, Square<TDI>, Square<TDJ>, Vector.Dim<TDI>, Vector.Dim<TDJ>, VecTrs.Dim<TDI>, VecTrs.Dim<TDJ>, Scalar, T, TDI, TDJ, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value) { return (TMIK)(object)MultiplyMatrixCore((IMatrix<T>)value); }

                /// <summary>
                /// Routes the base class's loosely typed calls to the typed CalculateImpl of this
                /// shape.
                /// </summary>
                protected sealed override Matrix<TResult>.Generl CalculateCore2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null) { return CalculateImpl(calc, reverse); }
                protected sealed override Matrix<TResult>.Generl CalculateCore2<TResult, TB>(Matrix<TB>.Generl b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
                {
                    // A null b, or one whose dimension types differ from TDI and TDJ, makes m null
                    // and leads to NotSupported.
                    var m = b as Matrix<TB>.Generl.Dim<TDI, TDJ>;
                    if (m != null) return CalculateImpl(m, calc, reverse);
                    throw Checker.NotSupported();
                }
                protected sealed override Matrix<TResult>.Generl CalculateCore2<TResult, TB, TC>(Matrix<TB>.Generl b, Matrix<TC>.Generl c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
                {
                    var m = b as Matrix<TB>.Generl.Dim<TDI, TDJ>;
                    var r = c as Matrix<TC>.Generl.Dim<TDI, TDJ>;
                    // Both extra operands must have the same dimension types as this matrix; if
                    // either fails the cast, the call throws.
                    if (m != null && r != null) return CalculateImpl(m, r, calc, reverse);
                    throw Checker.NotSupported();
                }

                /// <summary>
                /// 各要素を計算します。
                /// </summary>
                /// <typeparam name="TResult">計算結果の要素型です。</typeparam>
                /// <param name="calc">計算式です。</param>
                /// <param name="reverse">逆計算式です。</param>
                public new Matrix<TResult>.Generl.Dim<TDI, TDJ> Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
                {
                    return CalculateImpl(calc, reverse);
                }
                /// <summary>
                /// 各要素を計算します。
                /// </summary>
                /// <typeparam name="TResult">計算結果の要素型です。</typeparam>
                /// <typeparam name="TB">b行列の要素型です。</typeparam>
                /// <param name="b">b行列です。</param>
                /// <param name="calc">計算式です。</param>
                /// <param name="reverse">逆計算式です。</param>
                public Matrix<TResult>.Generl.Dim<TDI, TDJ> Calculate<TResult, TB>(Matrix<TB>.Generl.Dim<TDI, TDJ> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
                {
                    // Requiring the same TDI and TDJ types here moves the shape check to compile
                    // time, unlike the CalculateCore2 path.
                    return CalculateImpl(b, calc, reverse);
                }
                /// <summary>
                /// 各要素を計算します。
                /// </summary>
                /// <typeparam name="TResult">計算結果の要素型です。</typeparam>
                /// <typeparam name="TB">b行列の要素型です。</typeparam>
                /// <typeparam name="TC">c行列の要素型です。</typeparam>
                /// <param name="b">b行列です。</param>
                /// <param name="c">c行列です。</param>
                /// <param name="calc">計算式です。</param>
                /// <param name="reverse">逆計算式です。</param>
                public Matrix<TResult>.Generl.Dim<TDI, TDJ> Calculate<TResult, TB, TC>(Matrix<TB>.Generl.Dim<TDI, TDJ> b, Matrix<TC>.Generl.Dim<TDI, TDJ> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
                {
                    return CalculateImpl(b, c, calc, reverse);
                }
                /// <summary>
                /// 各要素を計算します。
                /// </summary>
                /// <param name="calc">計算式です。</param>
                /// <param name="reverse">逆計算式です。</param>
                public Generl.Dim<TDI, TDJ> Calculate(Func<T, T> calc, Func<T, T> reverse = null)
                {
                    return CalculateImpl(calc, reverse);
                }
                /// <summary>
                /// 各要素を計算します。
                /// </summary>
                /// <param name="b">b行列です。</param>
                /// <param name="calc">計算式です。</param>
                /// <param name="reverse">逆計算式です。</param>
                public Generl.Dim<TDI, TDJ> Calculate(Generl.Dim<TDI, TDJ> b, Func<T, T, T> calc, Func<T, T, T> reverse = null)
                {
                    return CalculateImpl(b, calc, reverse);
                }
                /// <summary>
                /// 各要素を計算します。
                /// </summary>
                /// <param name="b">b行列です。</param>
                /// <param name="c">c行列です。</param>
                /// <param name="calc">計算式です。</param>
                public Generl.Dim<TDI, TDJ> Calculate(Generl.Dim<TDI, TDJ> b, Generl.Dim<TDI, TDJ> c, Func<T, T, T, T> calc)
                {
                    // This three-operand overload takes no reverse function, so its result cannot
                    // be mapped back to the operands.
                    return CalculateImpl(b, c, calc);
                }

                public static Dim<TDI, TDJ> operator +(Dim<TDI, TDJ> left, Dim<TDI, TDJ> right) { return left.Add(right); }
                /// <summary>
                /// Subtraction is computed as left + (−right), so a value written into it passes
                /// through Add's reverse onto left.
                /// </summary>
                public static Dim<TDI, TDJ> operator -(Dim<TDI, TDJ> left, Dim<TDI, TDJ> right) { return left.Add(right.ToMinus()); }
                public static Dim<TDI, TDJ> operator *(Dim<TDI, TDJ> left, Dim<TDI, TDJ> right) { return left.Multiply(right); }
                /// <summary>
                /// Division is element-wise: left times the element-wise reciprocal of right, so 6
                /// / 3 becomes 6 × (1/3) = 2, and no matrix inverse is involved.
                /// </summary>
                public static Dim<TDI, TDJ> operator /(Dim<TDI, TDJ> left, Dim<TDI, TDJ> right) { return left.Multiply(right.ToInverse()); }
            }
        }
    }
}
#pragma warning restore 1591
