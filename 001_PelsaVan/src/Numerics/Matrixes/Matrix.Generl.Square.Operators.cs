/*
 * Gives a square general matrix its operators and scalar math by routing every operation into
 * CalculateImpl2 through the Calculate overloads. Each operation passes a function over T values
 * and, where one exists, a reverse function that recovers the left operand's value from a result
 * value and the other operand's value. The four arithmetic operators reduce to Add, Multiply,
 * ToMinus and ToInverse, so subtraction and division are built from negation and reciprocal.
 * Transpose helpers read or write with the row and column indices swapped.
 */
using System;
using System.Collections;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    #region ! Matrix<T> -----------------------------------------------------------------------------------------------

    public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, IEnumerable, ITensor<T>, ITensor
    {
    }

    #endregion // Matrix<T>

    #region ! Matrix<T>.Generl ----------------------------------------------------------------------------------------

    partial class Matrix<T>
    {
        /// <summary>
        /// <para>General matrix.</para>
        /// <para>一般行列。</para>
        /// </summary>
        public abstract partial class Generl : Matrix<T>
        {
            #region !! Square<TDI> ----------------------------------------------------------------------------------------

            /// <summary>
            /// <para>総称一般行列。</para>
            /// <para>General matrix.</para>
            /// </summary>
            public abstract partial class Square<TDI> : Generl.Dim<TDI, TDI>, IComparable<Square<TDI>>, IEquatable<Square<TDI>>
                where TDI : Dimension.NotStaticOne
            {
                #region !!! Calculate -------------------------------------------------------------------------------------

                /// <summary>
                /// Sealed so that calls made through the base Dim&lt;TDI, TDI&gt; type reach the
                /// same CalculateImpl2 path as the public Calculate overloads, and subclasses
                /// cannot send them elsewhere.
                /// </summary>
                protected sealed override Matrix<TResult>.Generl.Dim<TDI, TDI> CalculateImpl<TResult, TB>(Matrix<TB>.Generl.Dim<TDI, TDI> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
                {
                    return this.CalculateImpl2<TResult, TB>(b, calc, reverse);
                }

                protected sealed override Matrix<TResult>.Generl.Dim<TDI, TDI> CalculateImpl<TResult, TB, TC>(Matrix<TB>.Generl.Dim<TDI, TDI> b, Matrix<TC>.Generl.Dim<TDI, TDI> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
                {
                    return this.CalculateImpl2<TResult, TB, TC>(b, c, calc, reverse);
                }

                /// <summary>
                /// The reverse, when given, maps a result value back to the source value. For
                /// example, ToMinus passes Negate both ways: 4 maps to -4, and -4 maps back to 4.
                /// </summary>
                public Matrix<TResult>.Generl.Square<TDI> Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
                {
                    return this.CalculateImpl2<TResult>(calc, reverse);
                }

                /// <summary>
                /// The reverse takes a result value and the matching value of b and recovers this
                /// matrix's value. With Add, a result of 5 and a b value of 2 give 5 - 2 = 3.
                /// </summary>
                public Matrix<TResult>.Generl.Square<TDI> Calculate<TResult, TB>(Matrix<TB>.Generl.Square<TDI> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
                {
                    return this.CalculateImpl2<TResult, TB>(b, calc, reverse);
                }

                public Matrix<TResult>.Generl.Square<TDI> Calculate<TResult, TB, TC>(Matrix<TB>.Generl.Square<TDI> b, Matrix<TC>.Generl.Square<TDI> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
                {
                    return this.CalculateImpl2<TResult, TB, TC>(b, c, calc, reverse);
                }

                /// <summary>
                /// The overloads without a TResult parameter keep T, so callers get
                /// Square&lt;TDI&gt; back without naming the generic arguments.
                /// </summary>
                public Square<TDI> Calculate(Func<T, T> calc, Func<T, T> reverse = null)
                {
                    return this.CalculateImpl2<T>(calc, reverse);
                }

                public Square<TDI> Calculate(Square<TDI> b, Func<T, T, T> calc, Func<T, T, T> reverse = null)
                {
                    return this.CalculateImpl2<T, T>(b, calc, reverse);
                }

                /// <summary>
                /// No reverse parameter is exposed for the three-matrix form, so null is always
                /// passed.
                /// </summary>
                public Square<TDI> Calculate(Square<TDI> b, Square<TDI> c, Func<T, T, T, T> calc)
                {
                    return this.CalculateImpl2<T, T, T>(b, c, calc, null);
                }

                #endregion

                #region !!! Operator --------------------------------------------------------------------------------------

                public static Square<TDI> operator +(Square<TDI> left, Square<TDI> right) { return left.Add(right); }
                public static Square<TDI> operator -(Square<TDI> left, Square<TDI> right)
                {
                    // Subtraction is addition of the negated right operand. For example, 7 - 3 is
                    // computed as 7 + (-3).
                    return left.Add(right.ToMinus());
                }
                public static Square<TDI> operator *(Square<TDI> left, Square<TDI> right) { return left.Multiply(right); }
                /// <summary>
                /// Division is multiplication by right after ToInverse, which applies Reciprocal to
                /// its values. For example, 6 / 2 becomes 6 * 0.5.
                /// </summary>
                public static Square<TDI> operator /(Square<TDI> left, Square<TDI> right) { return left.Multiply(right.ToInverse()); }

                #region !!!! ISquareMatrix<T> -----------------------------------------------------------------------------

                /// <summary>
                /// Returns the same instance typed as Square&lt;TDI&gt;, so no conversion takes
                /// place.
                /// </summary>
                public new Square<TDI> Cast { get { return this; } }

                int IComparable<Square<TDI>>.CompareTo(Square<TDI> other) { return CompareTo(other); }
                /// <summary>
                /// The cast selects the Equals(Matrix&lt;T&gt;) overload, so equality follows the
                /// general matrix comparison.
                /// </summary>
                bool IEquatable<Square<TDI>>.Equals(Square<TDI> other) { return Equals((Matrix<T>)other); }

                #endregion // ISquareMatrix<T>

                #region !!!! INumbers<T> ----------------------------------------------------------------------------------

                public new Square<TDI> Add(Square<TDI> value)
                {
                    // Subtract is supplied as the reverse of Add, so a result value minus b's
                    // value gives back the original value.
                    return Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
                }

                public new Square<TDI> Multiply(Square<TDI> value)
                {
                    // Divide is the reverse, so a result of 12 with a value of 4 from the argument
                    // recovers 3.
                    return Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
                }

                public new Square<TDI> ToMinus()
                {
                    return Calculate(BaseInfo.Negate, BaseInfo.Negate);
                }

                public new Square<TDI> ToInverse()
                {
                    return Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);
                }

                public new Square<TDI> Ln()
                {
                    var ans = Calculate(BaseInfo.Ln, BaseInfo.Exp);
                    return ans;
                }

                public new Square<TDI> Log(Square<TDI> newBase)
                {
                    // The reverse raises the base to the result: if log base 2 gives 3, then
                    // Power(2, 3) recovers 8.
                    var ans = Calculate(newBase, BaseInfo.Log, (v, b) => BaseInfo.Power(b, v));
                    return ans;
                }

                public new Square<TDI> Power(Square<TDI> power)
                {
                    // The reverse takes the p-th root as a power of 1/p: a result of 8 with p = 3
                    // gives Power(8, 1/3) = 2.
                    var ans = Calculate(power, BaseInfo.Power, (v, p) => BaseInfo.Power(v, BaseInfo.Reciprocal(p)));
                    return ans;
                }

                public new Square<TDI> Exp()
                {
                    var ans = Calculate(BaseInfo.Exp, BaseInfo.Ln);
                    return ans;
                }

                public new Square<TDI> Sqrt()
                {
                    // Squaring is the reverse of Sqrt: a result of 3 maps back to 9.
                    var ans = Calculate(BaseInfo.Sqrt, OperationInfo.Func<T>.Square);
                    return ans;
                }

                public new Square<TDI> Sin()
                {
                    // Asin is passed as the reverse of Sin, and the trigonometric and
                    // inverse-trigonometric methods below pair up the same way.
                    var ans = Calculate(BaseInfo.Sin, BaseInfo.Asin);
                    return ans;
                }

                public new Square<TDI> Cos()
                {
                    var ans = Calculate(BaseInfo.Cos, BaseInfo.Acos);
                    return ans;
                }

                public new Square<TDI> Tan()
                {
                    var ans = Calculate(BaseInfo.Tan, BaseInfo.Atan);
                    return ans;
                }

                public new Square<TDI> Acos()
                {
                    var ans = Calculate(BaseInfo.Acos, BaseInfo.Cos);
                    return ans;
                }

                public new Square<TDI> Asin()
                {
                    var ans = Calculate(BaseInfo.Asin, BaseInfo.Sin);
                    return ans;
                }

                public new Square<TDI> Atan()
                {
                    var ans = Calculate(BaseInfo.Atan, BaseInfo.Tan);
                    return ans;
                }

                public new Square<TDI> Sinh()
                {
                    // No reverse function is supplied for Sinh, Cosh or Tanh, so the reverse
                    // parameter keeps its null default.
                    var ans = Calculate(BaseInfo.Sinh);
                    return ans;
                }

                public new Square<TDI> Cosh()
                {
                    var ans = Calculate(BaseInfo.Cosh);
                    return ans;
                }

                public new Square<TDI> Tanh()
                {
                    var ans = Calculate(BaseInfo.Tanh);
                    return ans;
                }
                #endregion //INumbers<T>

                #endregion // Operator 

                #region !!! Transpose -------------------------------------------------------------------------------------

                /// <summary>
                /// Takes the transpose routine from the shared calculator, passing the target
                /// matrix together with this matrix as the source.
                /// </summary>
                private Func<int> TransposeAction(IEditableMatrix<T> ans)
                {
                    return Info.Calculator.TransposeFunction(ans, this);
                }
                /// <summary>
                /// Reads with the indices swapped, so element (0, 2) of the transpose is this
                /// matrix's element (2, 0).
                /// </summary>
                private T TransposeElement(int i, int j) { return GetItemCore(j, i); }
                /// <summary>
                /// Returns a setter that stores each value at the swapped position: a value for (1,
                /// 3) is written to ans[3, 1].
                /// </summary>
                private static Action<int, int, T> TransposeAction(IMatrixSetter<T> ans)
                {
                    return (i, j, v) => ans[j, i] = v;
                }

                #endregion // Transpose
            }
            #endregion // Square<TDI>
        }
    }

    #endregion // Matrix<T>.Generl

    #region ! Scalar --------------------------------------------------------------------------------------------------

    partial class Matrix<T>
    {
        public abstract partial class Scalar : Matrix<T>
        {
        }
    }

    #endregion // Scalar
}
