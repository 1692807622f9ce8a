/*
 * Defines Generl, the matrix kind whose two dimension objects are both Dimension.NotStaticOne. Its
 * public methods narrow the base return types and forward to the Core2 methods, and its sealed
 * overrides send calls made through a plain Matrix<T> reference to those same Core2 methods, so
 * both call paths share one implementation. The operators are shorthand for transpose, power and
 * multiplication. Cache and CopyTo turn a computed matrix into a Cache-type matrix or copy it into
 * an assignable target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using C = System.Runtime.CompilerServices;
using S = PelsaVan.Numerics;
using PelsaVan.Collections.Generic;
using ValType = PelsaVan.Numerics.ValueReferenceType;

namespace PelsaVan.Numerics.Matrixes {
	/// <summary>
	/// 矩阵
	/// </summary>
	public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, IEnumerable, ITensor<T>, ITensor {
		public abstract partial class Generl : Matrix<T> {
			/// <summary>
			/// Hides the base Info so that code in this class gets the Generl-specific operation
			/// info, whose Creator Cache configures.
			/// </summary>
			protected static new OperationInfoMatrix<T>.Generl Info => OperationInfoMatrix<T>.Generl.Info;
			/// <summary>
			/// The as cast gives null if the base dimension object is of another dimension type, so
			/// callers get either a NotStaticOne or null.
			/// </summary>
			public new Dimension.NotStaticOne DimObjectI => base.DimObjectI as Dimension.NotStaticOne;
			public new Dimension.NotStaticOne DimObjectJ => base.DimObjectJ as Dimension.NotStaticOne;
			/// <summary>
			/// Because this constructor is private, only types nested inside Generl can derive from
			/// it.
			/// </summary>
			private Generl(Dimension.NotStaticOne dimI, Dimension.NotStaticOne dimJ) : base(dimI, dimJ) { }
			/// <summary>
			/// 依据给定的级数，求出当前矩阵的矩阵幂
			/// </summary>
			/// <param name="power">幂的级数</param>
			/// <returns>矩阵幂</returns>
			public new Matrix<T>.Generl MatrixPowered(int power) { return MatrixPoweredCore2(power); }
			/// <summary>
			/// 求出矩阵的对角线
			/// </summary>
			/// <returns>对角矩阵</returns>
			public new Matrix<T>.Vector Diagonal() { return DiagonalCore2(); }
			/// <summary>
			/// 矩阵倒置
			/// </summary>
			/// <returns>倒置后的矩阵</returns>
			public new Matrix<T>.Generl Transpose(bool hermitian = true) { return TransposeCore2(hermitian); }
			/// <summary>
			/// 矩阵相乘
			/// </summary>
			/// <param name="value">右边的矩阵</param>
			/// <returns>结果矩阵</returns>
			public new Matrix<T>.Generl MultiplyMatrix(Matrix<T>.Generl value) { return MultiplyMatrixCore2(value); }
			/// <summary>
			/// 矩阵相乘
			/// </summary>
			/// <param name="value">右边的矩阵</param>
			/// <returns>结果矩阵</returns>
			public new Matrix<T>.Vector MultiplyMatrix(Matrix<T>.Vector value) { return MultiplyMatrixCore2(value); }
			/// <summary>
			/// 求出逆矩阵
			/// </summary>
			/// <param name="method">处理方法</param>
			/// <returns>逆矩阵</returns>
			public new Matrix<T>.Generl Inverse(MatrixInverseMethod? method = null, T epshilon=default(T)) => InverseCore2(method, epshilon);
			/// <summary>
			/// 求给定的矩阵的行列式
			/// </summary>
			/// <returns>行列式</returns>
			public new Matrix<T>.Scalar Determinant() => DeterminantCore2();
			/// <summary>
			/// Each sealed override here routes a base-class Core entry point to the matching Core2
			/// method, so Transpose or Inverse called through a Matrix&lt;T&gt; reference reaches
			/// the same code as the typed public methods.
			/// </summary>
			protected sealed override Matrix<T>.Generl MatrixPoweredCore(int power) { return MatrixPoweredCore2(power); }
			protected sealed override Matrix<T> TransposeCore(bool hermitian) { return TransposeCore2(hermitian); }
			protected sealed override Matrix<T> InverseCore(MatrixInverseMethod? method, T epshilon) { return InverseCore2(method, epshilon); }
			protected sealed override Matrix<T> DiagonalCore() { return DiagonalCore2(); }
			/// <summary>
			/// Dispatches on the runtime type of the right operand: a Generl gives a Generl
			/// product, a Vector gives a Vector product, and any other matrix throws the exception
			/// built by Checker.NotSupported(1).
			/// </summary>
			protected sealed override Matrix<T> MultiplyMatrixCore(Matrix<T> value) { return value is Matrix<T>.Generl v ? MultiplyMatrixCore2(v) : value is Matrix<T>.Vector v2 ? MultiplyMatrixCore2(v2) : throw Checker.NotSupported(1); }
			protected sealed override Matrix<T>.Scalar DeterminantCore() { return DeterminantCore2(); }
			/// <summary>
			/// 转换为矩阵
			/// </summary>
			/// <param name="array">数组</param>
			public static implicit operator Matrix<T>.Generl(T[,] array) => MatrixCreator.ToAssignableMatrix(array, null).AsMatrix;
			/// <summary>
			/// ~a is the hermitian transpose (argument true), the same as the default of the public
			/// Transpose.
			/// </summary>
			public static Matrix<T>.Generl operator ~(Matrix<T>.Generl value) => value.TransposeCore2(true);
			/// <summary>
			/// In C# ^ binds more loosely than &amp;, so a &amp; b ^ 2 means (a &amp; b) ^ 2; put
			/// brackets around the power when mixing the two.
			/// </summary>
			public static Matrix<T>.Generl operator ^(Matrix<T>.Generl value, int power) => value.MatrixPoweredCore2(power);
			/// <summary>
			/// Results of &amp; pass through Cache before they are returned, unlike the results of
			/// ~ and ^.
			/// </summary>
			public static Matrix<T>.Generl operator &(Matrix<T>.Generl left, Matrix<T>.Generl right) { return left.MultiplyMatrixCore2(right).Cache(); }
			public static Matrix<T>.Vector operator &(Matrix<T>.Generl left, Matrix<T>.Vector right) { return left.MultiplyMatrixCore2(right).Cache(); }
			/// <summary>
			/// Multiplying by a Scalar is delegated to the scalar's Multiply, and the Generl type
			/// argument keeps the result a Generl.
			/// </summary>
			public static Matrix<T>.Generl operator &(Matrix<T>.Generl left, Matrix<T>.Scalar right) { return right.Multiply<Matrix<T>.Generl>(left); }
			/// <summary>
			/// 缓存化，保证矩阵能被多次调用
			/// </summary>
			/// <returns>缓存化的矩阵</returns>
			public Matrix<T>.Generl Cache() {
				// A matrix that is already of Cache type is returned as it is, so calling Cache
				// twice creates only one cached matrix.
				if(GetAssignTypeImpl() == ValType.Cache) return this;
				// The type, edit counter, assign function and getter are all set on the creator
				// before Create builds the new matrix with the same dimension objects.
				var creator = Info.Creator;
				creator.Type = ValType.Cache;
				creator.EditCounter = GetEditCounterImpl();
				// This matrix's assign function and element getter are handed over, so the cached
				// matrix is filled from the same source computation.
				creator.AssignFunction = AssignFunction;
				creator.Getter = GetItemCore;
				return creator.Create(DimObjectI, DimObjectJ);
			}
			/// <summary>
			/// 复制到另一个矩阵中
			/// </summary>
			/// <typeparam name="TTarget">目标矩阵类型</typeparam>
			/// <param name="target">目标矩阵</param>
			/// <returns>赋值管理器</returns>
			public Matrix<T>.AssignManager<TTarget, Matrix<T>.Generl> CopyTo<TTarget>(TTarget target) where TTarget : IAssignableMatrix<T> =>
				Matrix<T>.AssignCore(target, this);
		}
	}
}
