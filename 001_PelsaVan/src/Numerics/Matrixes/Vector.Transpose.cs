/*
 * Gives the row vector VecTrs.Dim<TDJ> its element-wise arithmetic. The arithmetic goes through
 * three CalculateImpl overloads that apply a function to matching elements of one, two or three
 * vectors of the same dimension type. Each result is built through a creator. Its Getter applies
 * calc whenever an element is read and its AssignFunction hands bulk filling to the calculator.
 * When a reverse function is given, a Setter maps writes back through it. Named methods such as
 * Add, Ln or Sin pick a calc/reverse pair from BaseInfo, the operators are built on those methods,
 * and the Core2 overrides route base-class calls to the same overloads.
 */
using System;
using System.Linq;
using C = System.Runtime.CompilerServices;
using S = PelsaVan.Numerics;
using PelsaVan.Collections.Generic;
using ValType = PelsaVan.Numerics.ValueReferenceType;

namespace PelsaVan.Numerics.Matrixes {
	/// <summary>
	/// 矩阵
	/// </summary>
	public abstract partial class Matrix<T> {
		public abstract partial class VecTrs : Matrix<T> {
			public abstract partial class Dim<TDJ> : Matrix<T>.VecTrs,
				INumericalMatrix<Matrix<T>.VecTrs.Dim<TDJ>, Matrix<T>.Vector.Dim<TDJ>, Matrix<T>.Scalar, Matrix<T>.Generl.Square<TDJ>, Matrix<T>.Scalar, Matrix<T>.Vector.Dim<TDJ>, Matrix<T>.Scalar, Matrix<T>.VecTrs.Dim<TDJ>, Matrix<T>.Scalar, T, Dimension.One, TDJ, Dimension.One>,
				IEquatable<Matrix<T>.VecTrs.Dim<TDJ>>, IComparable<Matrix<T>.VecTrs.Dim<TDJ>>
				where TDJ : Dimension.NotStaticOne {
				/// <summary>
				/// Forwards the interface's MultiplyMatrix to MultiplyMatrixCore and converts the
				/// result to TMIK through object, because the generic types are unrelated at
				/// compile time; a result of another type throws InvalidCastException at run time.
				/// </summary>
				TMIK INumericalMatrix<Matrix<T>.VecTrs.Dim<TDJ>, Matrix<T>.Vector.Dim<TDJ>, Matrix<T>.Scalar, Matrix<T>.Generl.Square<TDJ>, Matrix<T>.Scalar, Matrix<T>.Vector.Dim<TDJ>, Matrix<T>.Scalar, Matrix<T>.VecTrs.Dim<TDJ>, Matrix<T>.Scalar, T, Dimension.One, TDJ, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value) => (TMIK)(object)MultiplyMatrixCore((IMatrix<T>)value);
				protected sealed override Matrix<TResult>.VecTrs CalculateCore2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null) => CalculateImpl(calc, reverse);
				/// <summary>
				/// Base-class calls accept any VecTrs, but only operands of the same dimension type
				/// TDJ are supported; a b (or c) of another Dim throws the Checker.NotSupported(1)
				/// exception.
				/// </summary>
				protected sealed override Matrix<TResult>.VecTrs CalculateCore2<TResult, TB>(Matrix<TB>.VecTrs b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null) => b is Matrix<TB>.VecTrs.Dim<TDJ> vb ? CalculateImpl(vb, calc, reverse) : throw Checker.NotSupported(1);
				protected sealed override Matrix<TResult>.VecTrs CalculateCore2<TResult, TB, TC>(Matrix<TB>.VecTrs b, Matrix<TC>.VecTrs c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null) => b is Matrix<TB>.VecTrs.Dim<TDJ> vb && c is Matrix<TC>.VecTrs.Dim<TDJ> vc ? CalculateImpl(vb, vc, calc, reverse) : throw Checker.NotSupported(1);
				public Matrix<TResult>.VecTrs.Dim<TDJ> Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null) => CalculateImpl(calc, reverse);
				public Matrix<TResult>.VecTrs.Dim<TDJ> Calculate<TResult, TB>(Matrix<TB>.VecTrs.Dim<TDJ> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null) => CalculateImpl(b, calc, reverse);
				public Matrix<TResult>.VecTrs.Dim<TDJ> Calculate<TResult, TB, TC>(Matrix<TB>.VecTrs.Dim<TDJ> b, Matrix<TC>.VecTrs.Dim<TDJ> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null) => CalculateImpl(b, c, calc, reverse);
				/// <summary>
				/// These overloads fix TResult (and TB, TC) to T, so results stay Matrix&lt;T&gt;
				/// rows and can be used with the operators below.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Calculate(Func<T, T> calc, Func<T, T> reverse = null) => CalculateImpl<T>(calc, reverse);
				public Matrix<T>.VecTrs.Dim<TDJ> Calculate(Matrix<T>.VecTrs.Dim<TDJ> b, Func<T, T, T> calc, Func<T, T, T> reverse = null) => CalculateImpl<T, T>(b, calc, reverse);
				/// <summary>
				/// The three-operand overload passes no reverse, so its result gets no Setter.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Calculate(Matrix<T>.VecTrs.Dim<TDJ> b, Matrix<T>.VecTrs.Dim<TDJ> c, Func<T, T, T, T> calc) => CalculateImpl<T, T, T>(b, c, calc, null);
				/// <summary>
				/// + and * work element by element and are not matrix products (&amp; is the matrix
				/// product); - adds the negated right side and / multiplies by its reciprocal, so
				/// [6, 8] / [2, 4] gives [3, 2].
				/// </summary>
				public static Matrix<T>.VecTrs.Dim<TDJ> operator +(Matrix<T>.VecTrs.Dim<TDJ> left, Matrix<T>.VecTrs.Dim<TDJ> right) => left.Add(right);
				public static Matrix<T>.VecTrs.Dim<TDJ> operator -(Matrix<T>.VecTrs.Dim<TDJ> left, Matrix<T>.VecTrs.Dim<TDJ> right) => left.Add(right.ToMinus());
				public static Matrix<T>.VecTrs.Dim<TDJ> operator *(Matrix<T>.VecTrs.Dim<TDJ> left, Matrix<T>.VecTrs.Dim<TDJ> right) => left.Multiply(right);
				public static Matrix<T>.VecTrs.Dim<TDJ> operator /(Matrix<T>.VecTrs.Dim<TDJ> left, Matrix<T>.VecTrs.Dim<TDJ> right) => left.Multiply(right.ToInverse());
				public Matrix<T>.VecTrs.Dim<TDJ> Cast => this;
				/// <summary>
				/// Subtract is passed as the reverse, so with b = [10] a write of 15 into the sum
				/// is stored back as Subtract(15, 10).
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Add(Matrix<T>.VecTrs.Dim<TDJ> value) => Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
				public Matrix<T>.VecTrs.Dim<TDJ> Multiply(Matrix<T>.VecTrs.Dim<TDJ> value) => Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
				public Matrix<T>.VecTrs.Dim<TDJ> ToMinus() => Calculate(BaseInfo.Negate, BaseInfo.Negate);
				public Matrix<T>.VecTrs.Dim<TDJ> ToInverse() => Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);
				public Matrix<T>.VecTrs.Dim<TDJ> Ln() => Calculate(BaseInfo.Ln, BaseInfo.Exp);
				/// <summary>
				/// The reverse of Log raises the base to the written value, Power(nb, v), so a
				/// write v to log_nb(a) maps back to nb^v.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Log(Matrix<T>.VecTrs.Dim<TDJ> newBase) => Calculate(newBase, BaseInfo.Log, (v, nb) => BaseInfo.Power(nb, v));
				/// <summary>
				/// The reverse of Power takes the p-th root as v^(1/p), so a write of 8 where p = 3
				/// maps back to 2.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Power(Matrix<T>.VecTrs.Dim<TDJ> power) => Calculate(power, BaseInfo.Power, (v, p) => BaseInfo.Power(v, BaseInfo.Reciprocal(p)));
				public Matrix<T>.VecTrs.Dim<TDJ> Exp() => Calculate(BaseInfo.Exp, BaseInfo.Ln);
				/// <summary>
				/// Sqrt is reversed with Square, so writing 3 maps back to 9.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Sqrt() => Calculate(BaseInfo.Sqrt, OperationInfo.Func<T>.Square);
				/// <summary>
				/// The trigonometric functions are reversed through the matching inverse function;
				/// Asin gives only the principal angle in [-π/2, π/2], so a written sin(x) maps
				/// back to that angle and not necessarily to x.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Sin() => Calculate(BaseInfo.Sin, BaseInfo.Asin);
				public Matrix<T>.VecTrs.Dim<TDJ> Cos() => Calculate(BaseInfo.Cos, BaseInfo.Acos);
				public Matrix<T>.VecTrs.Dim<TDJ> Tan() => Calculate(BaseInfo.Tan, BaseInfo.Atan);
				public Matrix<T>.VecTrs.Dim<TDJ> Acos() => Calculate(BaseInfo.Acos, BaseInfo.Cos);
				public Matrix<T>.VecTrs.Dim<TDJ> Asin() => Calculate(BaseInfo.Asin, BaseInfo.Sin);
				public Matrix<T>.VecTrs.Dim<TDJ> Atan() => Calculate(BaseInfo.Atan, BaseInfo.Tan);
				/// <summary>
				/// The hyperbolic functions pass no reverse, so CalculateImpl assigns no Setter for
				/// their results.
				/// </summary>
				public Matrix<T>.VecTrs.Dim<TDJ> Sinh() => Calculate(BaseInfo.Sinh);
				public Matrix<T>.VecTrs.Dim<TDJ> Cosh() => Calculate(BaseInfo.Cosh);
				public Matrix<T>.VecTrs.Dim<TDJ> Tanh() => Calculate(BaseInfo.Tanh);
				/// <summary>
				/// These explicit interface members forward to the CompareTo and Equals available
				/// on this object.
				/// </summary>
				int IComparable<Matrix<T>.VecTrs.Dim<TDJ>>.CompareTo(Matrix<T>.VecTrs.Dim<TDJ> other) => CompareTo(other);
				bool IEquatable<Matrix<T>.VecTrs.Dim<TDJ>>.Equals(Matrix<T>.VecTrs.Dim<TDJ> other) => Equals(other);
				protected Matrix<TResult>.VecTrs.Dim<TDJ> CalculateImpl<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null) {
					// calc is checked for null before any creator state changes.
					Checker.ArgumentNotNull(calc, 1);
					// The creator comes from OperationInfoMatrix<TResult> because the result holds
					// TResult elements, while the AssignFunction below uses this type's
					// Calculator, which works on the T source.
					var creator = OperationInfoMatrix<TResult>.Info.Creator;
					creator.Type = GetAssignTypeImpl() | ValType.PipeCalculated;
					creator.EditCounter = GetEditCounterImpl();
					creator.AssignFunction = ans => Matrix<T>.VecTrs.Dim<TDJ>.Info.Calculator.CalculateFunction(ans, (IMatrix<T>)this, calc);
					// Each read of result[i, j] calls GetItemCore on this vector at the time of
					// the read and applies calc to that element.
					creator.Getter = (i, j) => calc(GetItemCore(i, j));
					// Without a reverse, no Setter is assigned. With one, a written value v is
					// stored as reverse(v) into the ans matrix that CreateReverseSetter supplies.
					if(reverse != null) creator.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v));
					return creator.Create<TDJ>(DimObjectI, DimObjectJ);
				}
				protected Matrix<TResult>.VecTrs.Dim<TDJ> CalculateImpl<TResult, TB>(Matrix<TB>.VecTrs.Dim<TDJ> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null) {
					Checker.ArgumentNotNull(b, 1);
					Checker.ArgumentNotNull(calc, 1);
					var creator = OperationInfoMatrix<TResult>.Info.Creator;
					creator.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | ValType.PipeCalculated;
					// The edit counters of both inputs are merged into the result's counter.
					creator.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl());
					creator.AssignFunction = ans => Matrix<T>.VecTrs.Dim<TDJ>.Info.Calculator.CalculateFunction(ans, this, b, calc);
					creator.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j));
					// The reverse receives b's element at the same position, read at the time of
					// the write.
					if(reverse != null) creator.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j)));
					// The result's dimensions combine the operands' dimension objects with Min in
					// each direction.
					return creator.Create<TDJ>(DimObjectI.Min(b.DimObjectI), DimObjectJ.Min(b.DimObjectJ));
				}
				protected Matrix<TResult>.VecTrs.Dim<TDJ> CalculateImpl<TResult, TB, TC>(Matrix<TB>.VecTrs.Dim<TDJ> b, Matrix<TC>.VecTrs.Dim<TDJ> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null) {
					Checker.ArgumentNotNull(b, 1);
					Checker.ArgumentNotNull(c, 1);
					Checker.ArgumentNotNull(calc, 1);
					var creator = OperationInfoMatrix<TResult>.Info.Creator;
					creator.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | c.GetAssignTypeImpl() | ValType.PipeCalculated;
					// The counter merge is chained, first with b's counter and then with c's.
					creator.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl()).Merge(c.GetEditCounterImpl());
					creator.AssignFunction = ans => Matrix<T>.VecTrs.Dim<TDJ>.Info.Calculator.CalculateFunction(ans, this, b, c, calc);
					creator.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j), c.GetItemCore(i, j));
					// Both b's and c's elements at (i, j) are passed to reverse together with the
					// written value.
					if(reverse != null) creator.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j), c.GetItemCore(i, j)));
					// As in the two-operand form, the dimensions are combined with Min, here
					// across all three operands.
					return creator.Create<TDJ>(DimObjectI.Min(b.DimObjectI).Min(c.DimObjectI), DimObjectJ.Min(b.DimObjectJ).Min(c.DimObjectJ));
				}
			}
		}
	}
}
