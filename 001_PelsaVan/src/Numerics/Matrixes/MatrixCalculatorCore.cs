/*
 * Generic dense linear-algebra kernels over element type T, where all arithmetic on T goes through
 * the delegates and helpers of OperationInfo<T>. DeterminantDelegate and InverseSetter do their
 * setup once (operation lookup, pivot vectors, scratch matrices) and return closures that redo the
 * whole computation from the current contents of the input on each call. Inside those closures the
 * elimination routines record column or row exchanges in integer pivot vectors that start as the
 * identity, and PivotRerease replays the recorded permutation through a swap action to put the
 * result back in the input's order. The LU path chains LUDecomposition, LUtoULInv and ULInvMul on
 * one matrix in place.
 */
namespace PelsaVan.Numerics.Matrixes
{
	using PelsaVan.Collections.Generic;
	using System;

	static class MatrixCalculatorCore
	{

		/// <summary>
		/// Fails early if a delegate the kernels call is missing: Add and Multiply always, plus
		/// Divide and Negate when inverse is true, which the determinant also requests for its LU
		/// divisions and sign flip.
		/// </summary>
		internal static OperationInfo<T> GetOperationForCalculator<T>(bool inverse = false)
		{
			OperationInfo<T> info;
			info = OperationInfo.Info<T>();
			Checker.ShouldNotBeNull(info.Add);
			Checker.ShouldNotBeNull(info.Multiply);
			if(inverse)
			{
				Checker.ShouldNotBeNull(info.Divide);
				Checker.ShouldNotBeNull(info.Negate);
			}
			return info;
		}

		/// <summary>
		/// The returned function copies value into a private scratch matrix on each call, so value
		/// is not modified and later edits to it are seen by the next call; pivot_y and cache_m are
		/// shared by every call of that function.
		/// </summary>
		internal static Func<T> DeterminantDelegate<T>(IMatrix<T> value)
		{
			OperationInfo<T> info;
			IEditableVector<int> pivot_x;
			IEditableVector<int> pivot_y;
			Matrix<T>.Generl.Array cache_m;
			Action cache_value;

			Checker.ArgumentTrue(value.DimI == value.DimJ);
			info = GetOperationForCalculator<T>(true);
			pivot_x = new Matrix<int>.Vector.Array(value.DimI);
			pivot_y = new Matrix<int>.Vector.Array(value.DimJ);
			cache_m = new Matrix<T>.Generl.Array(value.DimI, value.DimJ);
			cache_value = ()=>AssignValues(cache_m, value);
			return ()=>{
				T val;

				cache_value();
				ResetPivot(pivot_y);
				// Passing pivot_x selects the rank-reducing path, so a zero pivot does not abort:
				// it zeroes a trailing diagonal entry, which makes the product below zero.
				LUDecomposition(cache_m, info, pivot_y, pivot_x);
				// The unit-lower/upper LU form puts the determinant in the product of U's
				// diagonal; each row swap in the decomposition flips its sign.
				val = ProductDiag(cache_m, info);
				// PivotRerease makes one swap per cycle element beyond the first, so the count has
				// the parity of the row permutation; e.g. one exchange of rows 0 and 1 leaves
				// pivot_y as [1,0], giving one swap and a negated result.
				int swaps = 0;
				PivotRerease((a, b) => swaps++, pivot_y);
				return (swaps & 1) == 0 ? val : info.Negate(val);
			};
		}
		/// <summary>
		/// Builds a reusable function that fills answer from value and returns 0 when elimination
		/// meets a zero pivot, otherwise the dimension used. answer must have at least value's
		/// transposed shape. The out parameters are null except for the pivot vectors or decomposer
		/// that the chosen branch fills.
		/// </summary>
		internal static Func<int> InverseSetter<T>(IEditableMatrix<T> answer, IMatrix<T> value, out MatrixDecomposer<T> transformer, out IEditableVector<int> pivotx, out IEditableVector<int> pivoty, MatrixInverseMethod method)
		{
			Checker.ArgumentNotNull(answer);
			Checker.ArgumentNotNull(value);
			Checker.ArgumentTrue(value.DimI <= answer.DimJ);
			Checker.ArgumentTrue(value.DimJ <= answer.DimI);
			
			// Masks out the bits the switch selects on, so a non-square input is dispatched on a
			// zero value.
			if(value.DimI != value.DimJ)
				method &= ~MatrixInverseMethod.LUDecomposition;

			var info = MatrixCalculatorCore.GetOperationForCalculator<T>(true);
			transformer = null;
			pivotx = pivoty = null;
			// Column and row swap actions on answer, used after each run to undo pivoting on the
			// result.
			var swap_x = SwapX(answer);
			var swap_y = SwapY(answer);
			var copy_to_this = (Action)(()=>AssignValues(answer, value));
			// Copying is skipped when answer is value itself or both wrap the same T[,] array,
			// since it would only write each element onto itself; GetArray2 may return null, so
			// both results are checked.
			if(object.ReferenceEquals(answer, value))
				copy_to_this = ()=>{};
			else
			{
				T[,] answer_array = MatrixCreator.GetArray2(answer);
				T[,] value_array = MatrixCreator.GetArray2(value);
				if(answer_array != null && value_array != null && object.ReferenceEquals(answer_array, value_array))
					copy_to_this = ()=>{};
			}
			
			switch(method & MatrixInverseMethod.LUDecomposition)
			{
				case MatrixInverseMethod.GaussJordan:
					{
						var pivot_x = new Matrix<int>.Vector.Array(answer.DimI, null);
						pivotx = pivot_x;
						// Inverts answer in place; column exchanges of the input become row
						// exchanges of the inverse, which is why swap_y replays pivot_x.
						return ()=>{
							copy_to_this();
							ResetPivot(pivot_x);
							if(!GaussJordan(answer, info, pivot_x))
								return 0;
							PivotRerease(swap_y, pivot_x);
							return answer.DimI;
						};
					}
				case MatrixInverseMethod.GaussElimination:
					{
						var pivot_x = new Matrix<int>.Vector.Array(answer.DimI, null);
						pivotx = pivot_x;
						var one = info.ConstInt(1);
						Action cache_value = ()=>{};
						// With AllowBaseChange and an editable value, elimination runs directly on
						// value and overwrites it; otherwise a scratch copy is refreshed on every
						// call.
						var source = value as IEditableMatrix<T>;
						if(((method & MatrixInverseMethod.AllowBaseChange) == 0) || (source == null))
						{
							source = new Matrix<T>.Generl.Array(answer.DimI, answer.DimJ);
							cache_value = ()=>AssignValues(source, value);
						}
						return ()=>{
							cache_value();
							ResetPivot(pivot_x);
							AssignValues(answer, _=>one, info);
							if(!GaussElimination(answer, source, info, pivot_x))
								return 0;
							PivotRerease(swap_x, pivot_x);
							PivotRerease(swap_y, pivot_x);
							return answer.DimI;
						};
					}
				case MatrixInverseMethod.LUDecomposition:
					{
						var pivot_y = new Matrix<int>.Vector.Array(answer.DimJ, null);
						pivoty = pivot_y;
						// Supplying a second pivot vector lets LUDecomposition drop dependent
						// row/column pairs instead of returning 0; the returned dim is then the
						// size kept.
						if((method & MatrixInverseMethod.PivotSquare) != 0)
						{
							var pivot_x = new Matrix<int>.Vector.Array(answer.DimI, null);
							pivotx = pivot_x;
							return ()=>{
								copy_to_this();
								ResetPivot(pivot_x);
								ResetPivot(pivot_y);
								// PA = LU gives inv(U)·inv(L) = inv(A)·P^T, so the row order
								// recorded in pivot_y is undone on the result's columns through
								// swap_x.
								int dim = LUDecomposition(answer, info, pivot_y, pivot_x);
								LUtoULInv(dim, answer, info);
								ULInvMul(dim, answer, info);
								PivotRerease(swap_x, pivot_y);
								PivotRerease(swap_y, pivot_x);
								return dim;
							};
						}
						else
						{
							// Here a zero pivot makes LUDecomposition return 0; the two later
							// steps then loop over nothing and the function returns 0, leaving
							// answer partly reduced.
							return ()=>{
								copy_to_this();
								ResetPivot(pivot_y);
								int dim = LUDecomposition(answer, info, pivot_y);
								LUtoULInv(dim, answer, info);
								ULInvMul(dim, answer, info);
								PivotRerease(swap_x, pivot_y);
								return dim;
							};
						}
					}
				case MatrixInverseMethod.GeneralInverse:
				default:
					{
						Action cache_value = ()=>{};
						var source = value as IEditableMatrix<T>;
						if(((method & MatrixInverseMethod.AllowBaseChange) == 0) || (source == null))
						{
							source = new Matrix<T>.Generl.Array(value.DimI, value.DimJ);
							cache_value = ()=>AssignValues(source, value);
						}
						// The decomposer's function is built once and rerun on each call; its int
						// result is returned, then answer receives the conjugate transpose of
						// source.
						var transform = new MatrixDecomposer<T>(source);
						transformer = transform;
						transform.MatrixL = new Matrix<T>.Generl.Array(value.DimI, value.DimI);
						transform.MatrixR = new Matrix<T>.Generl.Array(value.DimJ, value.DimJ);
						var core_func = transform.GeneralInverseTranspose();
						return ()=>{
							cache_value();
							var r = core_func();
							AssignHermitianTranspose(answer, source);
							return r;
						};
					}
			}
		}

		//***********************************************************************

		internal static T Multiply<T>(IVector<T> a, IVector<T> b, OperationInfo<T> info)
		{
			// Dot product over a.Dim entries, so b must be at least as long; empty vectors give
			// ConstInt(0).
			var add = info.Add;
			var mul = info.Multiply;
			T ret;

			ret = info.ConstInt(0);
			for(int i = 0; i < a.Dim; i++)
				ret = add(ret, mul(a[i], b[i]));
			return ret;
		}
		/// <summary>
		/// answer's dimensions drive the loops and a.DimJ the sum. answer is written while a and b
		/// are still read, so it must not share storage with either.
		/// </summary>
		internal static void AssignMultiply<T>(IMatrixSetter<T> answer, IMatrix<T> a, IMatrix<T> b, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;

			for(int i = 0; i < answer.DimI; i++)
				for(int j = 0; j < answer.DimJ; j++)
				{
					T tmp = info.ConstInt(0);
					for(int k = 0; k < a.DimJ; k++)
						tmp = add(tmp, mul(a[i, k], b[k, j]));
					answer[i, j] = tmp;
				}
		}
		/// <summary>
		/// answer's dimensions drive the loops, so matrix needs at least answer.DimJ rows and
		/// answer.DimI columns.
		/// </summary>
		internal static void AssignTranspose<T>(IMatrixSetter<T> answer, IMatrix<T> matrix)
		{
			for(int i = 0; i < answer.DimI; i++)
				for(int j = 0; j < answer.DimJ; j++)
					answer[i, j] = matrix[j, i];
		}
		internal static void AssignHermitianTranspose<T>(IMatrixSetter<T> answer, IMatrix<T> matrix)
		{
			// Element types without a conjugate fall back to OperationInfoConverter.NoChange.
			var conjugate = OperationInfo.Func<T>.NullOrConjugate
				?? OperationInfoConverter.NoChange<T>();
			for(int i = 0; i < answer.DimI; i++)
				for(int j = 0; j < answer.DimJ; j++)
					answer[i, j] = conjugate(matrix[j, i]);
		}
		
		/// <summary>
		/// Writes the identity permutation, the starting state each elimination expects before it
		/// records swaps.
		/// </summary>
		internal static void ResetPivot(IVectorSetter<int> pivot)
		{
			for(int i = 0; i < pivot.Dim; i++)
				pivot[i] = i;
		}
		/// <summary>
		/// Copies only the overlapping top-left block and leaves the rest of answer untouched; e.g.
		/// a 3×2 source into a 2×3 answer copies a 2×2 block.
		/// </summary>
		internal static void AssignValues<T>(IMatrixSetter<T> answer, IMatrix<T> matrix)
		{
			int dimI, dimJ;

			dimI = Math.Min(answer.DimI, matrix.DimI);
			dimJ = Math.Min(answer.DimJ, matrix.DimJ);
			for(int i = 0; i < dimI; i++)
				for(int j = 0; j < dimJ; j++)
					answer[i, j] = matrix[i, j];
		}
		internal static void AssignValues<T>(IVectorSetter<T> answer, IVector<T> vector)
		{
			int dim = Math.Min(answer.Dim, vector.Dim);

			for(int i = 0; i < dim; i++)
				answer[i] = vector[i];
		}
		internal static void AssignValues<T>(IVectorSetter<T> answer, Func<int, T> calc)
		{
			for(int i = 0; i < answer.Dim; i++)
				answer[i] = calc(i);
		}
		internal static void AssignValues<T>(IMatrixSetter<T> answer, Func<int, int, T> calc)
		{
			for(int i = 0; i < answer.DimI; i++)
				for(int j = 0; j < answer.DimJ; j++)
					answer[i, j] = calc(i, j);
		}
		/// <summary>
		/// With calc = _=&gt;one this gives the identity, or ones on the leading diagonal when
		/// answer is rectangular.
		/// </summary>
		internal static void AssignValues<T>(IMatrixSetter<T> answer, Func<int, T> calc, OperationInfo<T> info)
		{
			T zero = info.ConstInt(0);

			for(int i = 0; i < answer.DimI; i++)
			{
				for(int j = 0; j < answer.DimJ; j++)
					answer[i, j] = zero;
				if(i < answer.DimJ)
					answer[i, i] = calc(i);
			}
		}

		/// <summary>
		/// Overwrites the square matrix with the inverse of its column-permuted form; pivotx
		/// records which original column now sits at each index.
		/// </summary>
		internal static bool GaussJordan<T>(IEditableMatrix<T> inverse, OperationInfo<T> info, IEditableVector<int> pivotx)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			T zero = info.ConstInt(0);
			T one = info.ConstInt(1);

			for(int i = 0; i < inverse.DimI; i++)
			{
				int k = i;
				// Pivot is the entry of row i, among columns i onward, with the largest mul(x,x);
				// strict Compare keeps the earliest of equal candidates.
				T tmp = mul(inverse[i, i], inverse[i, i]);
				for(int j = i + 1; j < inverse.DimJ; j++)
				{
					if(info.Compare(tmp, mul(inverse[i, j], inverse[i, j])) < 0)
					{
						tmp = mul(inverse[i, j], inverse[i, j]);
						k = j;
					}
				}
				// On a zero pivot the matrix is left partly transformed.
				if(info.IsSameValue(tmp, 0))
					return false;
				
				pivotx.Swap(i, k);
				for(int j = 0; j < inverse.DimI; j++)
					inverse.Swap(j, i, j, k);

				//掃き出し
				T val;
				// Setting the diagonal to one before scaling leaves the reciprocal there, which is
				// the inverse's entry for that slot.
				val = div(one, inverse[i, i]);
				inverse[i, i] = one;
				for(int j = 0; j < inverse.DimJ; j++)
					inverse[i, j] = mul(inverse[i, j], val);
				for(int k2 = 0; k2 < i; k2++)
				{
					// Zeroing the slot before the row update makes it receive -val2 times the
					// pivot row's entry, storing the inverse's column in place.
					T val2 = inverse[k2, i];
					inverse[k2, i] = zero;
					for(int j = 0; j < inverse.DimJ; j++)
						inverse[k2, j] = add(inverse[k2, j], neg(mul(inverse[i, j], val2)));
				}
				for(int k2 = i + 1; k2 < inverse.DimI; k2++)
				{
					T val2 = inverse[k2, i];
					inverse[k2, i] = zero;
					for(int j = 0; j < inverse.DimJ; j++)
						inverse[k2, j] = add(inverse[k2, j], neg(mul(inverse[i, j], val2)));
				}

			}
			return true;
		}
		/// <summary>
		/// Reduces matrix to upper triangular form with column pivoting while applying the same
		/// operations to inverse, which starts as the identity; both matrices are overwritten.
		/// </summary>
		internal static bool GaussElimination<T>(IEditableMatrix<T> inverse, IEditableMatrix<T> matrix, OperationInfo<T> info, IEditableVector<int> pivotx)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			T one = info.ConstInt(1);
			
			//標準単位行列にする
			PelsaVan.Numerics.Matrixes.MatrixCalculatorCore.AssignValues(inverse, _=>one, info);

			for(int i = 0; i < matrix.DimI; i++)
			{
				int k = i;
				T tmp = mul(matrix[i, i], matrix[i, i]);
				for(int j = i + 1; j < matrix.DimJ; j++)
				{
					if(info.Compare(tmp, mul(matrix[i, j], matrix[i, j])) < 0)
					{
						tmp = mul(matrix[i, j], matrix[i, j]);
						k = j;
					}
				}
				if(info.IsSameValue(tmp, 0))
					return false;
				
				pivotx.Swap(i, k);
				for(int j = 0; j < matrix.DimI; j++)
				{
					inverse.Swap(j, i, j, k);
					matrix.Swap(j, i, j, k);
				}

				for(int k2 = i + 1; k2 < matrix.DimI; k2++)
				{
					T val = div(matrix[k2, i], matrix[i, i]);
					for(int j = 0; j < matrix.DimJ; j++)
					{
						inverse[k2, j] = add(inverse[k2, j], neg(mul(inverse[i, j], val)));
						matrix[k2, j] = add(matrix[k2, j], neg(mul(matrix[i, j], val)));
					}
				}
			}
			// Back substitution: each row of inverse is divided by matrix's diagonal, then removed
			// from the rows above.
			for(int i = matrix.DimI - 1; i >= 0; i--)
				for(int j = 0; j < matrix.DimJ; j++)
				{
					inverse[i, j] = div(inverse[i, j], matrix[i, i]);
					for(int i2 = i - 1; i2 >= 0; i2--)
						inverse[i2, j] = add(inverse[i2, j], neg(mul(matrix[i2, i], inverse[i, j])));
				}
			return true;
		}
		/// <summary>
		/// In-place decomposition with row pivoting: L below the diagonal (unit diagonal implied),
		/// U on and above it. Returns 0 on a zero pivot when pivotxy is null, otherwise the active
		/// size.
		/// </summary>
		internal static int LUDecomposition<T>(IEditableMatrix<T> LU, OperationInfo<T> info, IEditableVector<int> pivoty, IEditableVector<int> pivotxy = null)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			T zero = info.ConstInt(0);

			int dim_i = LU.DimI;

			for(int j = 0; j < dim_i; j++)
			{
				int k;
				// Finishes the U entries of column j for rows 0..j.
				for(k = 0; k <= j; k++)
					for(int l = 0; l < k; l++)
						LU[k, j] = add(LU[k, j], neg(mul(LU[k, l], LU[l, j])));
				k = j;
				T tmp = mul(LU[j, j], LU[j, j]);
				for(int i = j + 1; i < dim_i; i++)
				{
					for(int l = 0; l < j; l++)
						LU[i, j] = add(LU[i, j], neg(mul(LU[i, l], LU[l, j])));
					T tmp2 = mul(LU[i, j], LU[i, j]);
					// Using <= lets a later row win a tie.
					if(info.Compare(tmp, tmp2) <= 0)
					{
						tmp = tmp2;
						k = i;
					}
				}
				// A zero pivot with pivotxy swaps index j with the last active index in both pivot
				// vectors and shrinks the active size by one.
				if(info.IsSameValue(tmp, 0))
				{
					if((pivotxy == null) || (dim_i == 0))
						return 0;
					dim_i--;
					int tmp2 = pivotxy[j];
					pivotxy[j] = pivotxy[dim_i];
					pivotxy[dim_i] = tmp2;
					tmp2 = pivoty[j];
					pivoty[j] = pivoty[dim_i];
					pivoty[dim_i] = tmp2;

					// Moves the last active row and column into slot j, then zeroes the vacated
					// ones.
					for(int i = 0; i < dim_i; i++)
					{
						LU[j, i] = LU[dim_i, i];
						LU[i, j] = LU[i, dim_i];
					}
					for(int i = 0; i < dim_i; i++)
					{
						LU[dim_i, i] = zero;
						LU[i, dim_i] = zero;
					}
					LU[j, j] = LU[dim_i, dim_i];
					LU[dim_i, dim_i] = zero;

					// Reprocesses column j, which now holds the moved-in column.
					j--;
				}
				else
				{
					// Swaps whole active rows, including the finished L part; dividing the entries
					// below the pivot makes L unit-lower.
					pivoty.Swap(j, k);
					for(int i = 0; i < dim_i; i++)
						LU.Swap(j, i, k, i);
					for(int i = j + 1; i < dim_i; i++)
						LU[i, j] = div(LU[i, j], LU[j, j]);
				}
			}
			return dim_i;
		}
		/// <summary>
		/// Replaces the strict lower part with inv(L) and the upper part with inv(U), within the
		/// leading validDim block only.
		/// </summary>
		internal static void LUtoULInv<T>(int validDim, IEditableMatrix<T> LU, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;
			var div = info.Divide;
			var neg = info.Negate;
			T one = info.ConstInt(1);

			for(int j = 0; j < validDim; j++)
				for(int i = 0; i < j; i++)
				{
					LU[j, i] = neg(LU[j, i]);
					for(int k = 0; k < i; k++)
						LU[j, k] = add(LU[j, k], mul(LU[i, k], LU[j, i]));
				}
			for(int j = validDim - 1; j >= 0; j--)
			{
				LU[j, j] = div(one, LU[j, j]);
				for(int k = j + 1; k < validDim; k++)
					LU[j, k] = mul(LU[j, k], LU[j, j]);
				for(int i = j - 1; i >= 0; i--)
				{
					T tmp = neg(LU[i, j]);
					LU[i, j] = mul(tmp, LU[j, j]);
					for(int k = j + 1; k < validDim; k++)
						LU[i, k] = add(LU[i, k], mul(tmp, LU[j, k]));
				}
			}
		}

		/// <summary>
		/// Forms inv(U)·inv(L) in place. Rows go top to bottom and entries are updated in an order
		/// that reads only rows below i and entries of row i not yet overwritten, so no scratch
		/// storage is needed.
		/// </summary>
		internal static void ULInvMul<T>(int validDim, IEditableMatrix<T> ULInv, OperationInfo<T> info)
		{
			var add = info.Add;
			var mul = info.Multiply;

			for(int i = 0; i < validDim; i++)
			{
				for(int j = 0; j < i; j++)
				{
					ULInv[i, j] = mul(ULInv[i, j], ULInv[i, i]);
					for(int k = i + 1; k < validDim; k++)
						ULInv[i, j] = add(ULInv[i, j], mul(ULInv[i, k], ULInv[k, j]));
				}
				for(int j = i; j < validDim; j++)
					for(int k = j + 1; k < validDim; k++)
						ULInv[i, j] = add(ULInv[i, j], mul(ULInv[i, k], ULInv[k, j]));
			}
		}

		/// <summary>
		/// Product over DimI diagonal entries, starting from one, so a 0×0 matrix yields one.
		/// </summary>
		internal static T ProductDiag<T>(IMatrix<T> matrix, OperationInfo<T> info)
		{
			var mul = info.Multiply;
			T ret;

			ret = info.ConstInt(1);
			for(int i = 0; i < matrix.DimI; i++)
				ret = mul(ret, matrix[i, i]);
			return ret;
		}

		//***********************************************************************
		
		static void Pivot(Action<int, int> swap, IEditableVector<int> pivotAfter)
		{
			// Gathers by the permutation: afterwards element i holds what was at pivotAfter[i].
			// Visited entries are marked with ~ (indices are non-negative) and unmarked at the
			// end, so the vector is unchanged.
			for(int i = 0; i < pivotAfter.Dim; i++)
				if(pivotAfter[i] >= 0)
				{
					int j = pivotAfter[i], k = i;
					for(; j != i; j = pivotAfter[j])
					{
						swap(j, k);
						pivotAfter[k] = ~pivotAfter[k];
						k = j;
					}
					pivotAfter[k] = ~pivotAfter[k];
				}
			for(int i = 0; i < pivotAfter.Dim; i++)
				pivotAfter[i] = ~pivotAfter[i];
		}
		/// <summary>
		/// Scatters by the permutation: the element at i moves to pivotBefore[i]; e.g. [2,0,1]
		/// turns [a,b,c] into [b,c,a] with two swaps. Marks with ~ and restores the vector at the
		/// end.
		/// </summary>
		internal static void PivotRerease(Action<int, int> swap, IEditableVector<int> pivotBefore)
		{
			for(int i = 0; i < pivotBefore.Dim; i++)
				if(pivotBefore[i] >= 0)
				{
					int j = i, k = pivotBefore[i];
					pivotBefore[i] = ~pivotBefore[i];
					for(; j != k;)
					{
						swap(j, k);
						int tmp = pivotBefore[k];
						pivotBefore[k] = ~pivotBefore[k];
						k = tmp;
					}
				}
			for(int i = 0; i < pivotBefore.Dim; i++)
				pivotBefore[i] = ~pivotBefore[i];
		}
		
		static Action<int, int> Swap<T>(IEditableVector<T> vector)
			=> (k,i)=>vector.Swap(k, i);
		/// <summary>
		/// Calls Swap on entries (j,k) and (j,i) for every row j, acting on columns k and i.
		/// </summary>
		internal static Action<int, int> SwapX<T>(IEditableMatrix<T> matrix)
			=> (k,i)=>{for(int j = 0; j < matrix.DimI; j++) matrix.Swap(j, k, j, i);};
		/// <summary>
		/// Calls Swap on entries (k,j) and (i,j) for every column j, acting on rows k and i.
		/// </summary>
		internal static Action<int, int> SwapY<T>(IEditableMatrix<T> matrix)
			=> (k,i)=>{for(int j = 0; j < matrix.DimJ; j++) matrix.Swap(k, j, i, j);};
		
	}
}
