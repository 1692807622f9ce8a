/*
 * Supplies double-specific matrix routines that use fast paths over raw arrays when they can. Each
 * override checks whether the operands expose a backing double[,] or double[] through IComposite.
 * When every needed array is non-null, it hands them to MatrixCalculatorCoreArray, and otherwise
 * it falls back to the generic base implementation. Most methods return a deferred Func<int>, so
 * no work happens until the caller invokes it. The static constructor stores an instance in
 * StaticInstance<MatrixCalculator<double>>.ItemCore when the type is first initialized.
 */
using System;
namespace PelsaVan.Numerics.Matrixes
{
	using PelsaVan.Collections.Generic;
	using PelsaVan.ComponentModel;
	/// <summary><typeparamref name="System.Double"/>型を対象とした<see cref="MatrixCalculator{T}()"/>です。</summary>
	public class MatrixCalculatorDouble : MatrixCalculator<double>
	{
		// static constructor
		static MatrixCalculatorDouble()
		{
			StaticInstance<MatrixCalculator<double>>.ItemCore = new MatrixCalculatorDouble();
		}

		/// <summary>
		/// The unsafe array delegate is used only when the matrix wraps a non-null double[,]. Any
		/// other matrix, including a composite whose backing array is null, goes to the generic
		/// delegate.
		/// </summary>
		public override Func<double> DeterminantFunction(IMatrix<double> matrix)
		{
			var composite = matrix as IComposite<double[,]>;
			if (composite != null)
			{
				var array = composite.CompositeBase;
				if (array != null)
					return MatrixCalculatorCoreArray.UnsafeDeterminantDelegate(composite.CompositeBase);
			}
			return MatrixCalculatorCore.DeterminantDelegate<double>(matrix);
		}

		public override Func<int> InverseFunction(IEditableMatrix<double> answer, IMatrix<double> matrix, MatrixInverseMethod? method, double epshilon)
		{
			Checker.ArgumentNotNull(answer, 1);
			Checker.ArgumentNotNull(matrix, 1);
			Checker.ArgumentTrue(answer.DimI == matrix.DimJ, 1);
			Checker.ArgumentTrue(answer.DimJ == matrix.DimI, 1);
			// A matrix with only one row or one column takes this branch. The dimension checks
			// above already force answer to be its transpose, and the delegate writes the
			// transpose divided by the squared norm.
			if (matrix.DimI <= 1 || matrix.DimJ <= 1)
			{
				// These checks matter because the branch condition also admits a dimension of 0,
				// and a zero-size operand is rejected here.
				Checker.ArgumentTrue(matrix.DimI >= 1, 1);
				Checker.ArgumentTrue(matrix.DimJ >= 1, 1);
				// The delegate returns 0 when the squared norm may equal zero, leaving answer all
				// zeros. Otherwise it returns 1 after writing the generalized inverse. For example,
				// [[4]] gives [[0.25]].
				return () =>
				{
					// Because answer is cleared before the norm test, the early return leaves
					// zeros rather than whatever answer held before.
					MatrixCreator.AssignValues(answer, (_, __) => 0d);
					double norm = 0d;
					// This sums the squares of every element. For example, the row [3, 4] gives
					// 25, so answer becomes the column [0.12, 0.16].
					for (int i = 0; i < matrix.DimI; i++)
						for (int j = 0; j < matrix.DimJ; j++)
							norm += matrix[i, j] * matrix[i, j];
					if (OperationInfoDouble.Info.MayEquals(norm, 0d))
						return 0;
					MatrixCreator.AssignValues(answer, (i, j) => matrix[j, i] / norm);
					return 1;
				};
			}
			// A null method selects DefaultInverseMethod.
			var actualMethod = method ?? DefaultInverseMethod;
			IEditableVector<int> rowIndex, columnIndex;
			// The array path is taken only when both inner arrays come back non-null. Note that
			// answer is requested with true and matrix with false.
			var arrayAns = MatrixCreator.GetInnerArray(answer, true);
			var arrayMat = MatrixCreator.GetInnerArray(matrix, false);
			if (arrayAns != null && arrayMat != null)
			{
				MatrixDecomposerUnsafe decomposer;
				// The setter and decomposer are built first. SetTransformerParameters then
				// configures that same decomposer with the caller's method and epshilon before the
				// function is returned, so the settings are in place when the caller runs it.
				var function = MatrixCalculatorCoreArray.UnsafeInverseSetter(arrayAns, arrayMat, out decomposer, out rowIndex, out columnIndex, actualMethod, EpshilonForInverse);
				SetTransformerParameters<double[,]>(decomposer, matrix, actualMethod, epshilon);
				return function;
			}
			MatrixDecomposer<IEditableMatrix<double>, double> decomposerImpl;
			// This generic fallback discards the decomposer and the row and column index vectors,
			// returning only the deferred function.
			return InverseFunctionImpl(answer, matrix, out decomposerImpl, out rowIndex, out columnIndex, actualMethod, epshilon);
		}

		/// <summary>対象行列の転置をする関数を返します。</summary>
		/// <param name="answer">格納先の<see cref="IEditableMatrix{CalculatType}"/></param>
		/// <param name="matrix">対象の<see cref="IMatrix{CalculatType}"/></param>
		/// <returns><paramref name="matrix"/>の転置を<paramref name="answer"/>に格納する処理を内包した関数を返します。</returns>
		public override Func<int> TransposeFunction(IEditableMatrix<double> answer, IMatrix<double> matrix)
		{
			// Unlike inverse, no shape check is made here; the array setter is used only when both
			// operands wrap non-null double[,] arrays.
			Checker.ArgumentNotNull(answer, 1);
			Checker.ArgumentNotNull(matrix, 1);
			var arrayComp = answer as IComposite<double[,]>;
			var arrayCompR = matrix as IComposite<double[,]>;
			if (arrayComp != null && arrayCompR != null)
			{
				var arrayAns = arrayComp.CompositeBase;
				var arrayMat = arrayCompR.CompositeBase;
				if (arrayAns != null && arrayMat != null)
					return MatrixCalculatorCoreArray.SetterTranspose(arrayAns, arrayMat);
			}
			return base.TransposeFunction(answer, matrix);
		}

		/// <summary>
		/// The checks require answer to be left.DimI by right.DimJ with matching inner sizes, for
		/// example 2x3 times 3x4 into 2x4. Branches split on answer shape (scalar, column, row,
		/// full matrix). An inner size of 1 is served by element closures, and otherwise each shape
		/// needs specific backing kinds: double[] for vectors, double[,] for matrices.
		/// </summary>
		public override Func<int> MultiplyFunction(IEditableMatrix<double> answer, IMatrix<double> left, IMatrix<double> right)
		{
			Checker.ArgumentNotNull(answer, 1);
			Checker.ArgumentNotNull(left, 1);
			Checker.ArgumentNotNull(right, 1);
			Checker.ArgumentTrue(answer.DimI == left.DimI, 1);
			Checker.ArgumentTrue(answer.DimJ == right.DimJ, 1);
			Checker.ArgumentTrue(left.DimJ == right.DimI, 1);
			if (answer.DimJ == 1)
			{
				if (answer.DimI == 1)
				{
					// A 1x1 answer from a 1x1 left operand is a single product.
					if (left.DimJ == 1)
						return CalculateFunction(answer, (i, j) => left[0, 0] * right[0, 0]);
					// A 1xn by nx1 product is a dot product; it is computed over the two backing
					// double[] arrays and written through the answer indexer.
					var cc = left as IComposite<double[]>;
					var cr = right as IComposite<double[]>;
					if (cc != null && cr != null)
					{
						Func<int> func = null;
						var array_mat = cc.CompositeBase;
						var array_rgh = cr.CompositeBase;
						if (array_mat != null && array_rgh != null)
						{
							func = () =>
							{
								answer[0, 0] = MatrixCalculatorCoreArray.Multiply(array_mat, array_rgh);
								return 1;
							};
							return func;
						}
					}
				}
				else
				{
					// With an inner size of 1, each entry of the column answer is left[i, 0]
					// scaled by the single value of right.
					if (left.DimJ == 1)
						return CalculateFunction(answer, (i, j) => left[i, 0] * right[0, 0]);
					// The matrix-vector setter needs answer and right backed by double[] and left
					// backed by double[,].
					var ca = answer as IComposite<double[]>;
					var cc = left as IComposite<double[,]>;
					var cr = right as IComposite<double[]>;
					if (ca != null && cc != null && cr != null)
					{
						var array_ans = ca.CompositeBase;
						var array_mat = cc.CompositeBase;
						var array_rgh = cr.CompositeBase;
						if (array_ans != null && array_mat != null && array_rgh != null)
							return MatrixCalculatorCoreArray.SetterMultiplyVectorJ(array_ans, array_mat, array_rgh);
					}
				}
			}
			else
			{
				if (answer.DimI == 1) // answer.DimJ > 1
				{
					// With an inner size of 1, the row answer is right's row scaled by left[0, 0].
					if (left.DimJ == 1)
						return CalculateFunction(answer, (i, j) => left[0, 0] * right[0, j]);
					var ca = answer as IComposite<double[]>;
					var cc = left as IComposite<double[]>;
					var cr = right as IComposite<double[,]>;
					if (ca != null && cc != null && cr != null)
					{
						var array_ans = ca.CompositeBase;
						var array_mat = cc.CompositeBase;
						var array_rgh = cr.CompositeBase;
						if (array_ans != null && array_mat != null && array_rgh != null)
							return MatrixCalculatorCoreArray.SetterMultiplyVectorI(array_ans, array_mat, array_rgh);
					}
				}
				else
				{
					// This is an outer product of a column and a row. There is no element closure
					// here, so missing arrays drop through to the base method.
					if (left.DimJ == 1) // answer.DimI > 1
					{
						var ca = answer as IComposite<double[,]>;
						var cc = left as IComposite<double[]>;
						var cr = right as IComposite<double[]>;
						if (ca != null && cc != null && cr != null)
						{
							var array_ans = ca.CompositeBase;
							var array_mat = cc.CompositeBase;
							var array_rgh = cr.CompositeBase;
							if (array_ans != null && array_mat != null && array_rgh != null)
								return MatrixCalculatorCoreArray.SetterMultiplyMatrixV(array_ans, array_mat, array_rgh);
						}
					}
					else
					{
						// The general product needs all three operands backed by double[,] arrays.
						var ca = answer as IComposite<double[,]>;
						var cc = left as IComposite<double[,]>;
						var cr = right as IComposite<double[,]>;
						if (ca != null && cc != null && cr != null)
						{
							var array_ans = ca.CompositeBase;
							var array_mat = cc.CompositeBase;
							var array_rgh = cr.CompositeBase;
							if (array_ans != null && array_mat != null && array_rgh != null)
								return MatrixCalculatorCoreArray.SetterMultiplyMatrix(array_ans, array_mat, array_rgh);
						}
					}
				}
			}
			// Any operand that lacks the expected backing array ends up here.
			return base.MultiplyFunction(answer, left, right);
		}

		/// <summary>
		/// When answer, u and vt all wrap non-null double[,] arrays, this builds a decomposer over
		/// answer's array, set for GeneralInverse with EpshilonForInverse. setUVt(true) attaches
		/// the u and vt arrays as MatrixL and MatrixR of that decomposer, and setUVt(false) clears
		/// both.
		/// </summary>
		public override MatrixDecomposerCore Decomposer(IEditableMatrix<double> answer, IEditableMatrix<double> u, IEditableMatrix<double> vt, out Action<bool> setUVt)
		{
			IComposite<double[,]> ans = answer as IComposite<double[,]>, lef = u as IComposite<double[,]>, rig = vt as IComposite<double[,]>;
			if (ans != null && lef != null && rig != null)
			{
				var matrix_mat = ans.CompositeBase;
				var array_u = lef.CompositeBase;
				var array_vt = rig.CompositeBase;
				if (matrix_mat != null && array_u != null && array_vt != null)
				{
					MatrixDecomposer<double[,], double> result = MatrixCalculator<double>.Decomposer(matrix_mat);
					SetTransformerParameters<double[,]>(result, (IMatrix<double>)answer, MatrixInverseMethod.GeneralInverse, EpshilonForInverse);
					setUVt = (@set) =>
					{
						if (@set)
						{
							result.MatrixL = array_u;
							result.MatrixR = array_vt;
						}
						else
						{
							result.MatrixL = null;
							result.MatrixR = null;
						}
					};
					return result;
				}
			}
			// Otherwise the base method builds the decomposer and assigns setUVt itself.
			return base.Decomposer(answer, u, vt, out setUVt);
		}
		// constructor
		public MatrixCalculatorDouble() : base() { }
	}
}
