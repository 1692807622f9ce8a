using PelsaVan.Numerics.Matrixes;
using System;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;

#if !NoNamespace
namespace PelsaVan.Numerics.Matrixes
{
#endif
	public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>
	{
		public abstract partial class Generl : Matrix<T>, INumericalMatrix<Generl, Generl, Generl, Generl, Vector, Vector, VecTrs, VecTrs, Scalar, T, Dimension.NotStaticOne, Dimension.NotStaticOne, Dimension.One>, System.IComparable<Generl>, System.IEquatable<Generl>
		{
			TMIK INumericalMatrix<Generl, Generl, Generl, Generl, Vector, Vector, VecTrs, VecTrs, Scalar, T, Dimension.NotStaticOne, Dimension.NotStaticOne, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value)
				=> (TMIK)(object)MultiplyMatrixCore((PelsaVan.Collections.Generic.IMatrix<T>)value);

			protected sealed override Matrix<TResult> CalculateCore<TResult>(System.Func<T, TResult> calc, System.Func<TResult, T> reverse = null) => CalculateCore2(calc, reverse);
			protected sealed override Matrix<TResult> CalculateCore<TResult, TB>(Matrix<TB> b, System.Func<T, TB, TResult> calc, System.Func<TResult, TB, T> reverse = null) {
				if(b is Matrix<TB>.Generl cb) return CalculateCore2(cb, calc, reverse);
				throw Checker.NotSupported();
			}
			protected sealed override Matrix<TResult> CalculateCore<TResult, TB, TC>(Matrix<TB> b, Matrix<TC> c, System.Func<T, TB, TC, TResult> calc, System.Func<TResult, TB, TC, T> reverse = null) {
				if(b is Matrix<TB>.Generl cb && c is Matrix<TC>.Generl cc) return CalculateCore2(cb, cc, calc, reverse);
				throw Checker.NotSupported();
			}

			public Matrix<TResult>.Generl Calculate<TResult>(System.Func<T, TResult> calc, System.Func<TResult, T> reverse = null) => CalculateCore2(calc, reverse);
			public Matrix<TResult>.Generl Calculate<TResult, TB>(Matrix<TB>.Generl b, System.Func<T, TB, TResult> calc, System.Func<TResult, TB, T> reverse = null) => CalculateCore2(b, calc, reverse);
			public Matrix<TResult>.Generl Calculate<TResult, TB, TC>(Matrix<TB>.Generl b, Matrix<TC>.Generl c, System.Func<T, TB, TC, TResult> calc, System.Func<TResult, TB, TC, T> reverse = null) => CalculateCore2(b, c, calc, reverse);
			public Generl Calculate(System.Func<T, T> calc, System.Func<T, T> reverse = null) => CalculateCore2(calc, reverse);
			public Generl Calculate(Generl b, System.Func<T, T, T> calc, System.Func<T, T, T> reverse = null) => CalculateCore2(b, calc, reverse);
			public Generl Calculate(Generl b, Generl c, System.Func<T, T, T, T> calc) => CalculateCore2<T, T, T>(b, c, calc, null);

			public Generl Cast => this;
			int System.IComparable<Generl>.CompareTo(Generl other) => CompareTo(other);
			bool System.IEquatable<Generl>.Equals(Generl other) => Equals((Matrix<T>)other);

			#region Addition
			public Generl Add(Generl value) => Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
			public static Generl operator +(Generl left, Generl right) => left.Add(right);
			#endregion
			#region Substruct
			public static Generl operator -(Generl left, Generl right) => left.Add(right.ToMinus());
			#endregion
			#region Multiplicity rows and column
			public Generl Multiply(Generl value) => Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
			public static Generl operator *(Generl left, Generl right) => left.Multiply(right);
			#endregion
			#region Divide row and column
			public static Generl operator /(Generl left, Generl right) => left.Multiply(right.ToInverse());
			#endregion
			#region Reversal
			public Generl ToMinus() => Calculate(BaseInfo.Negate, BaseInfo.Negate);
			#endregion
			#region Reciprocal number
			public Generl ToInverse() => Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);
			#endregion
			#region Napier Logarithm
			public Generl Ln() {
				var val = Calculate(BaseInfo.Ln, BaseInfo.Exp);
				return val;
			}
			#endregion
			#region Log
			public Generl Log(Generl newBase) {
				var val = Calculate(newBase, BaseInfo.Log, (v, b) => BaseInfo.Power(b, v));
				return val;
			}
			#endregion
			#region Power
			public Generl Power(Generl power) {
				var val = Calculate(power, BaseInfo.Power, (v, p) => BaseInfo.Power(v, BaseInfo.Reciprocal(p)));
				return val;
			}
			#endregion
			#region Exp
			public Generl Exp() {
				var val = Calculate(BaseInfo.Exp, BaseInfo.Ln);
				return val;
			}
			#endregion
			#region Sqare Root
			public Generl Sqrt() {
				var val = Calculate(BaseInfo.Sqrt, OperationInfo.Func<T>.Square);
				return val;
			}
			#endregion
			#region Sin
			public Generl Sin() {
				var val = Calculate(BaseInfo.Sin, BaseInfo.Asin);
				return val;
			}
			#endregion
			#region Cos
			public Generl Cos() {
				var val = Calculate(BaseInfo.Cos, BaseInfo.Acos);
				return val;
			}
			#endregion
			#region Tan
			public Generl Tan() {
				var val = Calculate(BaseInfo.Tan, BaseInfo.Atan);
				return val;
			}
			#endregion
			#region Acos
			public Generl Acos() {
				var val = Calculate(BaseInfo.Acos, BaseInfo.Cos);
				return val;
			}
			#endregion
			#region Asin
			public Generl Asin() {
				var val = Calculate(BaseInfo.Asin, BaseInfo.Sin);
				return val;
			}
			#endregion
			#region Atan
			public Generl Atan() {
				var val = Calculate(BaseInfo.Atan, BaseInfo.Tan);
				return val;
			}
			#endregion
			#region Sinh
			public Generl Sinh() {
				var val = Calculate(BaseInfo.Sinh);
				return val;
			}
			#endregion
			#region Cosh
			public Generl Cosh() {
				var val = Calculate(BaseInfo.Cosh);
				return val;
			}
			#endregion
			#region Tanh
			public Generl Tanh() {
				var val = Calculate(BaseInfo.Tanh);
				return val;
			}
			#endregion

			public abstract partial class Dim<TDI, TDJ> : Generl

				where TDI : Dimension.NotStaticOne
				where TDJ : Dimension.NotStaticOne
			{
				protected sealed override Matrix<T>.SingularValueDecomposed SingularValueDecomposeCore() => SingularValueDecomposeImpl();

				protected sealed override Matrix<T>.Generl MatrixPoweredCore2(int power) {
					if (power == 1) return this;
					if (power == -1) return Inverse();
					return MatrixPoweredImpl(power);
				}

				protected virtual Generl.Square<TDI> MatrixPoweredImpl(int power) {
					throw Checker.NotSupported();
				}





				protected sealed override Matrix<T>.Generl TransposeCore2(bool hermitian) => TransposeImpl(hermitian);


				protected sealed override Scalar DeterminantCore2() => DeterminantImpl();
				protected virtual Scalar DeterminantImpl() {
					Checker.StateTrue(DimI == DimJ);
					var info = Info.Creator;
					info.Type = ValueReferenceType.PipeCrossCalculated;
					info.EditCounter = GetEditCounterImpl();
					info.GetterOfScalar = Info.Calculator.DeterminantFunction(this);
					return info.Create(Dimension.One1, Dimension.One1);
				}




				protected sealed override Matrix<T>.Vector GetVectorCore(int j) => GetVectorImpl(j);
				protected Matrix<T>.Vector.Dim<TDI> GetVectorImpl(int j) {
					Checker.ArgumentInnerRange(DimJ, j);
					if(this is Matrix<T>.Vector.Dim<TDI> cval) return cval;
					var info = Info.Creator;
					info.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
					info.EditCounter = GetEditCounterImpl();
					info.AssignFunction = ans => Info.Calculator.TransposeFunction(ans, this);
					info.GetterOfVector = i => GetItemCore(i, j);
					info.SetterOfVector = CreateReverseSetterOfVector(ans => (i, v) => {
						ans[i, j] = v;
					});
					return info.Create(DimObjectI, Dimension.One1);
				}

				public static object operator ^(Dim<TDI, TDJ> value, int power) => null;

				/// <summary>
				/// 転置行列を返す。
				/// </summary>
				/// <param name="value"></param>
				/// <returns></returns>
				public static Dim<TDJ, TDI> operator ~(Dim<TDI, TDJ> value) => value.TransposeImpl(true);
				/// <summary>
				/// 行列の積を返す。
				/// </summary>
				/// <param name="left"></param>
				/// <param name="right"></param>
				/// <returns></returns>
				public static Generl.Square<TDI> operator &(Dim<TDI, TDJ> left, Dim<TDJ, TDI> right) => left.MultiplyMatrixImpl(right).Cache();
				public static Matrix<T>.Vector.Dim<TDI> operator &(Dim<TDI, TDJ> left, Matrix<T>.Vector.Dim<TDJ> right) => left.MultiplyMatrixImpl(right).Cache();
				/// <summary>
				/// スカラー倍演算。
				/// </summary>
				/// <param name="left"></param>
				/// <param name="right"></param>
				/// <returns></returns>
				public static Dim<TDI, TDJ> operator &(Dim<TDI, TDJ> left, Scalar right) => right.Multiply<Dim<TDI, TDJ>>((INumbers<Dim<TDI, TDJ>, T>)left);
				/// <summary>
				/// スカラー倍演算。
				/// </summary>
				/// <param name="left"></param>
				/// <param name="right"></param>
				/// <returns></returns>
				public static Dim<TDI, TDJ> operator &(Scalar left, Dim<TDI, TDJ> right) => left.Multiply<Dim<TDI, TDJ>>((INumbers<Dim<TDI, TDJ>, T>)right);
			}
		}
	}
#if !NoNamespace
}
#endif
