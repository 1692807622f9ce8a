/*
 * Gives the row vector VecTrs.Dim<TDJ> (one row, TDJ columns) its structural operations: a
 * diagonal matrix, products with a column and with a matrix, and an inverse. Results are built
 * through a creator taken from VecTrs.Dim<TDJ>.Info. The result type is the OR of the operands'
 * assign types plus a pipe flag, and the result takes the operands' edit counters. The Getter
 * computes single elements on demand, and most methods also set an AssignFunction for filling a
 * whole target. The public methods and the sealed Core2 overrides at the end route every entry
 * point into these Impl methods.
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
		public abstract partial class VecTrs {
			/// <summary>
			/// 维度已知的泛用矩阵
			/// </summary>
			public abstract partial class Dim<TDJ> {
				new protected Matrix<T>.Vector.Dim<TDJ> InverseImpl(MatrixInverseMethod? method, T epshilon) {
					var info = Matrix<T>.VecTrs.Dim<TDJ>.Info;
					var creator = info.Creator;
					creator.Type = GetAssignTypeImpl() | ValType.PipeCalculated;
					creator.EditCounter = GetEditCounterImpl();
					creator.AssignFunction = ans => info.Calculator.TransposeFunction(ans, this);
					T zero = OperationInfo.Zero<T>();
					var conj = OperationInfo.Func<T>.NullOrConjugate;
					if(conj != null) creator.Getter = (i, j) => j == 0 ? conj(GetItemCore(j, i)) : zero;
					else creator.Getter = (i, j) => j == 0 ? GetItemCore(j, i) : zero;
					return creator.Create<TDJ>(DimObjectJ, DimObjectI);
				}
				/// <summary>
				/// Builds a JxJ square matrix with this row on its diagonal and zeros elsewhere;
				/// for the row [a, b] the result is [[a, 0], [0, b]].
				/// </summary>
				new protected Matrix<T>.Generl.Square<TDJ> DiagonalImpl() {
					var info = Matrix<T>.VecTrs.Dim<TDJ>.Info;
					// Zero is read once into a local, and every off-diagonal read returns that
					// value.
					T zero = OperationInfo.Zero<T>();
					var creator = info.Creator;
					// Unlike the products, this result is flagged PipeRefered and is given a
					// Setter, because its diagonal elements are this row's own elements.
					creator.Type = GetAssignTypeImpl() | ValType.PipeRefered;
					creator.EditCounter = GetEditCounterImpl();
					creator.AssignFunction = ans => info.Calculator.DiagonalFunction(ans, this);
					creator.Getter = (i, j) => i == j ? GetItemCore(j) : zero;
					// Writes go back into row 0 of this vector only on the diagonal: setting (1,
					// 1) to v stores v at (0, 1), while a write to an off-diagonal cell such as
					// (0, 1) is dropped.
					creator.Setter = CreateReverseSetter(ans => (i, j, v) => { if (i == j) SetItemCore(0, j, v); });
					return creator.CreateSquare(DimObjectJ, DimObjectJ);
				}
				/// <summary>
				/// 矩阵相乘，返回 1x1 的矩阵
				/// </summary>
				/// <param name="value">Jx1 的矩阵</param>
				/// <returns>结果</returns>
				protected new Matrix<T>.Scalar MultiplyMatrixImpl(Matrix<T>.Vector.Dim<TDJ> value) {
					var mult = Matrix<T>.BaseInfo.Multiply;
					var info = Matrix<T>.VecTrs.Dim<TDJ>.Info;
					var creator = info.Creator;
					// This method sets no AssignFunction, only a Getter, and marks the result with
					// both operands' assign types plus PipeCalculated.
					creator.Type = GetAssignTypeImpl() | value.GetAssignTypeImpl() | ValType.PipeCalculated;
					creator.EditCounter = GetEditCounterImpl();
					// Aggregate(add) below has no seed, so the first product starts the sum; an
					// empty range (DimJ of 0) would throw InvalidOperationException.
					var add = Matrix<T>.BaseInfo.Add;
					// The 1x1 result is the dot product of this row with the column over J.
					creator.Getter = (i, j) => Enumerable.Range(0, DimJ).Select(k => mult(GetItemCore(i, k), value.GetItemCore(k, j))).Aggregate(add);
					// The result is 1x1, from this row's DimObjectI and the column's DimObjectJ;
					// for [1, 2, 3] and the column [4, 5, 6] the getter returns 1*4 + 2*5 + 3*6 =
					// 32.
					return creator.Create(DimObjectI, value.DimObjectJ);
				}
				/// <summary>
				/// 矩阵相乘，返回 1xK 的矩阵
				/// </summary>
				/// <param name="value">JxK 的矩阵</param>
				/// <returns>结果</returns>
				protected virtual Matrix<T>.VecTrs.Dim<TDK> MultiplyMatrixImpl<TDK>(Matrix<T>.Generl.Dim<TDJ, TDK> value) where TDK : Dimension.NotStaticOne {
					// The inner dimensions must agree: this row's length J has to equal the
					// matrix's row count, and this is checked before any creator state is touched.
					Checker.ArgumentTrue(DimJ == value.DimI, 1);
					var add = OperationInfo.Func<T>.Add;
					var mult = OperationInfo.Func<T>.Multiply;
					var info = Matrix<T>.VecTrs.Dim<TDJ>.Info;
					var creator = info.Creator;
					creator.Type = GetAssignTypeImpl() | value.GetAssignTypeImpl() | ValType.PipeCrossCalculated;
					// Both operands' edit counters are merged into the result's counter, and the
					// type flags use PipeCrossCalculated.
					creator.EditCounter = GetEditCounterImpl().Merge(value.GetEditCounterImpl());
					creator.AssignFunction = ans => info.Calculator.MultiplyFunction(ans, this, value);
					// Element (0, j) is the sum over k of this[0, k] * value[k, j]. For the row
					// [1, 2] and the matrix [[1, 0, 2], [0, 1, 3]] the getter yields [1, 2, 8],
					// and it recomputes on every read.
					creator.Getter = (i, j) => Enumerable.Range(0, DimJ).Select(k => mult(GetItemCore(i, k), value.GetItemCore(k, j))).Aggregate(add);
					// The result keeps this vector's single-row dimension and takes the matrix's K
					// columns.
					return creator.Create<TDK>(DimObjectI, value.DimObjectJ);
				}
				public static Matrix<T>.Vector.Dim<TDJ> operator ~(Matrix<T>.VecTrs.Dim<TDJ> value) { return value.TransposeImpl(true); }
				/// <summary>
				/// The &amp; product calls Cache, so the returned value is the cached form and not
				/// the bare getter-based result.
				/// </summary>
				public static Matrix<T>.Scalar operator &(Matrix<T>.VecTrs.Dim<TDJ> left, Matrix<T>.Vector.Dim<TDJ> right) { return left.MultiplyMatrixImpl(right).Cache(); }
				/// <summary>
				/// Scaling works from either side, and both sides delegate to Scalar.Multiply with
				/// the row type as the result type.
				/// </summary>
				public static Matrix<T>.VecTrs.Dim<TDJ> operator &(Matrix<T>.VecTrs.Dim<TDJ> left, Matrix<T>.Scalar right) { return right.Multiply<Matrix<T>.VecTrs.Dim<TDJ>>(left); }
				public static Matrix<T>.VecTrs.Dim<TDJ> operator &(Matrix<T>.Scalar left, Matrix<T>.VecTrs.Dim<TDJ> right) { return left.Multiply<Matrix<T>.VecTrs.Dim<TDJ>>(right); }
				public new Matrix<T>.Generl.Square<TDJ> Diagonal() { return DiagonalImpl(); }
				public new Matrix<T>.Vector.Dim<TDJ> Transpose(bool hermitian = true) { return TransposeImpl(hermitian); }
				public new Matrix<T>.Vector.Dim<TDJ> Inverse(MatrixInverseMethod? method = null, T epshilon=default(T)) { return InverseImpl(method, epshilon); }
				public Matrix<T>.Scalar MultiplyMatrix(Matrix<T>.Vector.Dim<TDJ> value) { return MultiplyMatrixImpl(value); }
				public new Matrix<T>.VecTrs.Dim<TDK> MultiplyMatrix<TDK>(Matrix<T>.Generl.Dim<TDJ, TDK> value) where TDK : Dimension.NotStaticOne { return MultiplyMatrixImpl<TDK>(value); }
				/// <summary>
				/// These sealed overrides let calls through the less specific VecTrs type reach the
				/// typed Impl methods above.
				/// </summary>
				protected sealed override Matrix<T>.Generl DiagonalCore2() { return DiagonalImpl(); }
				protected sealed override Matrix<T>.Vector TransposeCore2(bool hermitian) { return TransposeImpl(hermitian); }
				protected sealed override Matrix<T>.Vector InverseCore2(MatrixInverseMethod? method, T epshilon) { return InverseImpl(method, epshilon); }
				/// <summary>
				/// A Vector whose dimension type is not TDJ cannot be paired with this row, so the
				/// Checker.NotSupported(1) exception is thrown instead of multiplying.
				/// </summary>
				protected sealed override Matrix<T>.Scalar MultiplyMatrixCore2(Matrix<T>.Vector value) { return value is Matrix<T>.Vector.Dim<TDJ> v ? MultiplyMatrixImpl(v) : throw Checker.NotSupported(1); }
			}
		}
	}
}
