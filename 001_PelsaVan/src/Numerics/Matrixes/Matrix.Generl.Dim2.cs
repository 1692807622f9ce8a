using PelsaVan.Numerics.Matrixes;
using System;
using System.Linq;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;

#if !NoNamespace
namespace PelsaVan.Numerics.Matrixes
{
#endif
	public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>
	{
		public abstract partial class Generl
		{
			public abstract partial class Dim<TDI, TDJ>

				where TDI : Dimension.NotStaticOne
				where TDJ : Dimension.NotStaticOne
			{
				protected static OperationInfoMatrix<T>.Generl<TDI, TDJ> Info => OperationInfoMatrix<T>.Generl<TDI, TDJ>.Info;

				public new TDI DimObjectI => base.DimObjectI as TDI;
				public new TDJ DimObjectJ => base.DimObjectJ as TDJ;

				protected Dim(TDI dimI, TDJ dimJ) : base(dimI, dimJ) {
				}

				public Matrix<T>.AssignManager<TTarget, Matrix<T>.Generl.Dim<TDI, TDJ>> CopyTo<TTarget>(TTarget target)
					where TTarget : AssignableMatrix<T, TDI, TDJ> =>
					Matrix<T>.AssignCore(target, this);







				public new Dim<TDI, TDJ> Cache() {
					if(GetAssignTypeImpl() == ValueReferenceType.Cache) return this;
					var info = Matrix<T>.Generl.Dim<TDI, TDJ>.Info.Creator;
					info.Type = ValueReferenceType.Cache;
					info.EditCounter = GetEditCounterImpl();
					info.AssignFunction = AssignFunction;
					info.Getter = GetItemCore;
					return info.Create(DimObjectI, DimObjectJ);
				}


				public Dim<DistinctIndexesSelector, TDJ> ArrangeDimensionI(DistinctIndexesSelector ii = null) => ArrangeDimensionI<DistinctIndexesSelector>(ii = ii ?? new DistinctIndexesSelector(DimI));
				public Dim<TDI, DistinctIndexesSelector> ArrangeDimensionJ(DistinctIndexesSelector jj = null) => ArrangeDimensionJ<DistinctIndexesSelector>(jj = jj ?? new DistinctIndexesSelector(DimJ));
				public Dim<DistinctIndexes, TDJ> ArrangeDimensionI(int newDimI) {
					Checker.ArgumentInnerRange(DimI, newDimI - 1);
					return ArrangeDimensionI(new DistinctIndexes(newDimI, DimI));
				}
				public Dim<TDI, DistinctIndexes> ArrangeDimensionJ(int newDimJ) {
					Checker.ArgumentInnerRange(DimJ, newDimJ - 1);
					return ArrangeDimensionJ(new DistinctIndexes(newDimJ, DimJ));
				}

				/// <summary>
				/// 次元を並び替えた新しい行列を作成する。これにより、転置行列や正方行列の作成、行ベクトルや列ベクトルの作成が可能になる。
				/// </summary>
				/// <typeparam name="TDDI"></typeparam>
				/// <param name="ii"></param>
				/// <returns></returns>
				public Dim<TDDI, TDJ> ArrangeDimensionI<TDDI>(TDDI ii) where TDDI : Dimension.NotStaticOne, IIndexes {
					Checker.ArgumentNotNull(ii);
					var info = ArrangeDimensionArgumentsI(ii);

					return info.Create(ii, DimObjectJ);
				}
				/// <summary>
				/// 次元を並び替えた新しい行列を作成する。これにより、転置行列や正方行列の作成、行ベクトルや列ベクトルの作成が可能になる。
				/// </summary>
				/// <typeparam name="TDDJ"></typeparam>
				/// <param name="jj"></param>
				/// <returns></returns>
				public Dim<TDI, TDDJ> ArrangeDimensionJ<TDDJ>(TDDJ jj) where TDDJ : Dimension.NotStaticOne, IIndexes {
					Checker.ArgumentNotNull(jj);
					var info = ArrangeDimensionArgumentsJ(jj);
					return info.Create(DimObjectI, jj);
				}
				#region 特異値分解
				public SingularValueDecomposed.Dim<TDI, TDJ> SingularValueDecompose() => SingularValueDecomposeImpl();
				protected virtual SingularValueDecomposed.Dim<TDI, TDJ> SingularValueDecomposeImpl()
					=> SingularValueDecomposed.Dim<TDI, TDJ>.Create(this);

				#endregion

				#region 行列の積
				public void MatrixPowered(int power) {
					throw Checker.NotSupported();
				}





				/// <summary>
				/// 行列の転置行列を得る。エルミート行列なら共役転置、非エルミート行列も共役転置を得る。
				/// </summary>
				/// <param name="hermitian">非エルミート行列でも共役転置にするかどうか。</param>
				/// <returns></returns>
				public Matrix<T>.Generl.Dim<TDJ, TDI> Transpose(bool hermitian = true) => TransposeImpl(hermitian);
				/// <summary>
				/// 行列の転置行列を得る。エルミート行列なら共役転置、非エルミート行列も共役転置を得る。
				/// </summary>
				/// <param name="hermitian">非エルミート行列でも共役転置にするかどうか。</param>
				/// <returns></returns>
				protected Generl.Dim<TDJ, TDI> TransposeImpl(bool hermitian) {
					if(hermitian && this._transpose_cache != null) return _transpose_cache;
					var info = Info.Creator;
					info.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
					info.EditCounter = GetEditCounterImpl();
					info.AssignFunction = ans => Info.Calculator.TransposeFunction(ans, this);
					var conjugate = OperationInfo.Func<T>.NullOrConjugate;
					if(hermitian && conjugate != null) {
						info.Getter = (i, j) => conjugate(GetItemCore(j, i));
						info.Setter = CreateReverseSetter(ans => (i, j, v) => {
							ans[j, i] = conjugate(v);
						});
					} else {
						info.Getter = (i, j) => GetItemCore(j, i);
						info.Setter = CreateReverseSetter(ans => (i, j, v) => {
							ans[j, i] = v;
						});
					}

					if(hermitian) {
						this._transpose_cache = info.Create(DimObjectJ, DimObjectI);
						this._transpose_cache._transpose_cache = this;
						return this._transpose_cache;
					} else
						return info.Create(DimObjectJ, DimObjectI);
				}



				protected sealed override Matrix<T>.Generl InverseCore2(MatrixInverseMethod? method, T epshilon) => InverseImpl(method, epshilon);
				/// <summary>
				/// 逆行列を得る。
				/// </summary>
				/// <param name="method">逆行列の計算方法。</param>
				/// <param name="epshilon">0に対する近似値。</param>
				/// <returns></returns>
				protected virtual Generl.Dim<TDJ, TDI> InverseImpl(MatrixInverseMethod? method, T epshilon) {
					var info = Info.Creator;
					info.Type = ValueReferenceType.Cache;
					info.EditCounter = GetEditCounterImpl();
					info.AssignFunction = ans => Info.Calculator.InverseOrInvalidFunction(ans, this, method, epshilon);
					return info.Create(DimObjectJ, DimObjectI); ;
				}


				/// <summary>
				/// 対角要素を列ベクトルにして返す。
				/// </summary>
				/// <returns></returns>
				public Vector.Dim<TDI> Diagonal() => DiagonalImpl();
				/// <summary>
				/// 対角要素を列ベクトルにして返す。
				/// </summary>
				/// <returns></returns>
				protected sealed override Matrix<T>.Vector DiagonalCore2() => DiagonalImpl();
				/// <summary>
				/// 対角要素を列ベクトルにして返す。
				/// </summary>
				/// <returns></returns>
				protected Vector.Dim<TDI> DiagonalImpl() {
					var info = Info.Creator;
					info.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
					info.EditCounter = GetEditCounterImpl();
					info.Getter = (i, j) => GetItemCore(i, i);
					info.Setter = CreateReverseSetter(ans => (i, j, v) => {
						ans[i, i] = v;
					});
					return info.Create(DimObjectI, Dimension.One1);
				}

				/// <summary>
				/// 右方行列積を得る。
				/// </summary>
				/// <param name="value"></param>
				/// <returns></returns>
				protected sealed override Matrix<T>.Vector MultiplyMatrixCore2(Matrix<T>.Vector value) {
					if(value is Vector.Dim<TDJ> cval) return MultiplyMatrixImpl(cval);
					throw Checker.NotSupported();
				}
				/// <summary>
				/// 右方行列積を得る。
				/// </summary>
				/// <param name="value"></param>
				/// <returns></returns>
				protected virtual Vector.Dim<TDI> MultiplyMatrixImpl(Vector.Dim<TDJ> value) => ArgumentsForMultiply(value).Create(DimObjectI, value.DimObjectJ);
				/// <summary>
				/// 右方行列積を得る。
				/// </summary>
				/// <param name="value"></param>
				/// <returns></returns>
				protected virtual Generl.Square<TDI> MultiplyMatrixImpl(Dim<TDJ, TDI> value) => ArgumentsForMultiply(value).CreateSquare(DimObjectI, value.DimObjectJ);
				/// <summary>
				/// 右方行列積を得る。
				/// </summary>
				/// <param name="value"></param>
				/// <returns></returns>
				protected virtual Dim<TDI, TDK> MultiplyMatrixImpl<TDK>(Dim<TDJ, TDK> value) where TDK : Dimension.NotStaticOne => ArgumentsForMultiply(value).Create(DimObjectI, value.DimObjectJ);

				private MatrixCreator<T> ArgumentsForMultiply(Matrix<T> value) {
					Checker.ArgumentTrue(DimJ == value.DimI);
					var add = OperationInfo.Func<T>.Add;
					var mul = OperationInfo.Func<T>.Multiply;
					var info = Info.Creator;
					info.Type = GetAssignTypeImpl() | value.GetAssignTypeImpl() | ValueReferenceType.PipeCrossCalculated;
					info.EditCounter = GetEditCounterImpl().Merge(value.GetEditCounterImpl());
					info.AssignFunction = ans => Info.Calculator.MultiplyFunction(ans, this, value);
					info.Getter = (i, j) => Enumerable.Range(0, DimJ).Select(k => mul(GetItemCore(i, k), value.GetItemCore(k, j))).Aggregate(add);
					return info;
				}
				#endregion 行列の積





				#region 行列の四則演算

				#region 汎用計算版

				//*****calc用*****
				protected virtual Matrix<TResult>.Generl.Dim<TDI, TDJ> CalculateImpl<TResult>(System.Func<T, TResult> calc, System.Func<TResult, T> reverse = null) {
					Checker.ArgumentNotNull(calc);
					var info = OperationInfoMatrix<TResult>.Info.Creator;
					info.Type = GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
					info.EditCounter = GetEditCounterImpl();
					info.AssignFunction = ans => Info.Calculator.CalculateFunction<TResult>(ans, this, calc);
					info.Getter = (i, j) => calc(GetItemCore(i, j));
					if(reverse != null) info.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v));

					var val = info.Create(DimObjectI, DimObjectJ);
					return val;
				}
				//***calc,b用***
				protected virtual Matrix<TResult>.Generl.Dim<TDI, TDJ> CalculateImpl<TResult, TB>(Matrix<TB>.Generl.Dim<TDI, TDJ> b, System.Func<T, TB, TResult> calc, System.Func<TResult, TB, T> reverse = null) {
					Checker.ArgumentNotNull(b);
					Checker.ArgumentNotNull(calc);
					var info = OperationInfoMatrix<TResult>.Info.Creator;
					info.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
					info.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl());
					info.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, b, calc);
					info.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j));
					if(reverse != null) info.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j)));

					var val = info.Create(DimObjectI.Min(b.DimObjectI), DimObjectJ.Min(b.DimObjectJ));
					return val;
				}
				//***calc,b,c用***
				protected virtual Matrix<TResult>.Generl.Dim<TDI, TDJ> CalculateImpl<TResult, TB, TC>(Matrix<TB>.Generl.Dim<TDI, TDJ> b, Matrix<TC>.Generl.Dim<TDI, TDJ> c, System.Func<T, TB, TC, TResult> calc, System.Func<TResult, TB, TC, T> reverse = null) {
					Checker.ArgumentNotNull(b);
					Checker.ArgumentNotNull(c);
					Checker.ArgumentNotNull(calc);
					var info = OperationInfoMatrix<TResult>.Info.Creator;
					info.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | c.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
					info.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl()).Merge(c.GetEditCounterImpl());
					info.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, b, c, calc);
					info.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j), c.GetItemCore(i, j));
					if(reverse != null) info.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j), c.GetItemCore(i, j)));

					var val = info.Create(DimObjectI.Min(b.DimObjectI).Min(c.DimObjectI), DimObjectJ.Min(b.DimObjectJ).Min(c.DimObjectJ));
					return val;
				}
				#endregion
				#endregion
			}
		}
	}
#if !NoNamespace
}
#endif
