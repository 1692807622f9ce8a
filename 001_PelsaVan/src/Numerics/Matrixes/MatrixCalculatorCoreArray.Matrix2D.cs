/*
 * Dense double[,] kernels that work through pinned pointers with row-major offsets i * stride + j.
 * The stride is the array's own column count from MC.DimJ, so a routine can act on a leading block
 * smaller than the array. On the LU path, UnsafeLUDecomposition leaves unit-lower L and U in one
 * array and records row swaps in pivotY. UnsafeLUtoULInv then turns those factors into L⁻¹ and U⁻¹
 * in the same storage, and UnsafeULInvMul must follow it to form U⁻¹·L⁻¹. UnsafeGaussJordan and
 * UnsafeGaussElimination instead pivot on columns and record the swaps in pivotX. The remaining
 * members transpose, multiply, copy and fill arrays.
 */
using System;

namespace PelsaVan.Numerics.Matrixes
{
    using MC = MatrixCreator;

    internal static partial class MatrixCalculatorCoreArray
    {
        /// <summary>
        /// Exchanges columns j1 and j2 over the first dimI rows.
        /// </summary>
        private static unsafe void SwapJCore(int dimI, int dimJ, double[,] matrix, int j1, int j2)
        {
            if (j1 == j2) return;
            fixed (double* pm = matrix)
            {
                // The stride is the array's full row length, not dimJ, so rows are addressed
                // correctly when only a leading block is in use.
                int stride = MC.DimJ<double>(matrix);
                for (int i = 0; i < dimI; i++)
                    UnsafeSwap(pm + i * stride + j1, pm + i * stride + j2);
            }
        }
        /// <summary>
        /// Exchanges rows i1 and i2 over the first dimJ columns.
        /// </summary>
        private static unsafe void SwapICore(int dimI, int dimJ, double[,] matrix, int i1, int i2)
        {
            if (i1 == i2) return;
            fixed (double* pm = matrix)
            {
                int stride = MC.DimJ<double>(matrix);
                // Both row pointers advance together over dimJ entries, and p1End marks one past
                // the last entry used in row i1.
                double* p1 = pm + i1 * stride, p2 = pm + i2 * stride, p1End = p1 + dimJ;
                for (; p1 != p1End; p1++, p2++)
                    UnsafeSwap(p1, p2);
            }
        }

        /// <summary>
        /// 対角成分の積。
        /// </summary>
        private static unsafe double ProductDiag(int dimI, int dimJ, double[,] matrix)
        {
            int dim = Math.Min(dimI, dimJ);
            // An empty block (dim 0) never enters the loop, so the product is 1.0.
            double answer = 1.0;
            fixed (double* pm = matrix)
            {
                // Adding one to the row length steps from (i, i) to (i+1, i+1). For a 3 x 4 array,
                // dp is 5 and the visited offsets are 0, 5 and 10.
                int dp = MC.DimJ<double>(matrix) + 1;
                for (double* p = pm, pEnd = pm + dp * dim; p != pEnd; p += dp)
                    answer *= *p;
            }
            return answer;
        }

        /// <summary>
        /// In-place LU decomposition (unit lower L, upper U) with row pivoting recorded in pivotY.
        /// A pivot whose magnitude is below epsilon stops the decomposition and returns 0, unless
        /// pivotXY is given: then the last active row and column are moved into its place and the
        /// active size shrinks, and the returned size is the rank reached.
        /// </summary>
        private static unsafe int UnsafeLUDecomposition(int dim, double[,] LU, int[] pivotY, int[] pivotXY, double epsilon)
        {
            // dim_i is the active size. It shrinks each time a column is dropped as numerically
            // dependent, and the loops below cover only this active block.
            int dim_i = dim;
            int s = MC.DimJ<double>(LU);
            fixed (double* p = LU)
            {
                for (int j = 0; j < dim_i; j++)
                {
                    int k;
                    // Crout step for column j: rows 0..j become U entries by subtracting the
                    // products of the finished L rows and U column.
                    for (k = 0; k <= j; k++)
                        for (int l = 0; l < k; l++)
                            p[k * s + j] -= p[k * s + l] * p[l * s + j];
                    k = j;
                    double tmp = Math.Abs(p[j * s + j]);
                    // Below the diagonal the same reduction gives the unscaled L candidates. The
                    // largest magnitude picks pivot row k, and because the test is <=, a tie goes
                    // to the lower row.
                    for (int i = j + 1; i < dim_i; i++)
                    {
                        for (int l = 0; l < j; l++)
                            p[i * s + j] -= p[i * s + l] * p[l * s + j];
                        double tmp2 = Math.Abs(p[i * s + j]);
                        if (tmp <= tmp2)
                        {
                            tmp = tmp2;
                            k = i;
                        }
                    }
                    if (tmp < epsilon)
                    {
                        // Without pivotXY no column may be dropped, so 0 reports that the
                        // factorization failed.
                        if ((pivotXY == null) || (dim_i == 0))
                            return 0;
                        // The last active index trades places with j in both records, because row
                        // dim_i and column dim_i both move into slot j.
                        dim_i--;
                        int t = pivotXY[j];
                        pivotXY[j] = pivotXY[dim_i];
                        pivotXY[dim_i] = t;
                        t = pivotY[j];
                        pivotY[j] = pivotY[dim_i];
                        pivotY[dim_i] = t;

                        // Row and column dim_i are copied into row and column j and then cleared,
                        // which leaves zeros outside the shrunken active block.
                        for (int i = 0; i < dim_i; i++)
                        {
                            p[j * s + i] = p[dim_i * s + i];
                            p[i * s + j] = p[i * s + dim_i];
                        }
                        for (int i = 0; i < dim_i; i++)
                        {
                            p[dim_i * s + i] = 0.0;
                            p[i * s + dim_i] = 0.0;
                        }
                        // The diagonal is moved last because the first loop writes cell (j, j)
                        // twice with off-diagonal values when i equals j.
                        p[j * s + j] = p[dim_i * s + dim_i];
                        p[dim_i * s + dim_i] = 0.0;

                        // Decrementing j makes the loop's increment repeat column j, which now
                        // holds the moved-in column.
                        j--;
                    }
                    else
                    {
                        // The whole active row is exchanged, including the L entries already
                        // stored to its left, so L and U stay consistent with pivotY.
                        if (j != k)
                        {
                            int t = pivotY[j];
                            pivotY[j] = pivotY[k];
                            pivotY[k] = t;
                            for (int i = 0; i < dim_i; i++)
                                UnsafeSwap(p + j * s + i, p + k * s + i);
                        }
                        // Dividing by the pivot turns the candidates into unit-lower L entries,
                        // while the pivot itself stays as U(j, j).
                        double d = p[j * s + j];
                        for (int i = j + 1; i < dim_i; i++)
                            p[i * s + j] /= d;
                    }
                }
            }
            // With no column dropped this equals dim. For example, a 3 x 3 input that drops one
            // column returns 2.
            return dim_i;
        }

        /// <summary>
        /// Turns the LU factors in the leading validDim block into U⁻¹ (upper triangle and
        /// diagonal) and L⁻¹ (strict lower triangle, unit diagonal implied), in place.
        /// </summary>
        private static unsafe void UnsafeLUtoULInv(int dim, int validDim, double[,] LU)
        {
            int s = MC.DimJ<double>(LU);
            fixed (double* p = LU)
            {
                // The first pass inverts the unit-lower L in place. Rows go top to bottom because
                // row j reads rows i < j, which are already inverted.
                for (int j = 0; j < validDim; j++)
                    for (int i = 0; i < j; i++)
                    {
                        p[j * s + i] = -p[j * s + i];
                        for (int k = 0; k < i; k++)
                            p[j * s + k] += p[i * s + k] * p[j * s + i];
                    }
                // The second pass inverts U from the bottom row up. Each diagonal becomes its
                // reciprocal, the rest of row j is scaled by it, and the rows above are updated
                // from row j, which is already final.
                for (int j = validDim - 1; j >= 0; j--)
                {
                    double d = p[j * s + j] = 1.0 / p[j * s + j];
                    for (int k = j + 1; k < validDim; k++)
                        p[j * s + k] *= d;
                    for (int i = j - 1; i >= 0; i--)
                    {
                        double tmp = -p[i * s + j];
                        p[i * s + j] = tmp * d;
                        for (int k = j + 1; k < validDim; k++)
                            p[i * s + k] += tmp * p[j * s + k];
                    }
                }
            }
        }

        /// <summary>
        /// Multiplies U⁻¹·L⁻¹ as stored by UnsafeLUtoULInv, in place.
        /// </summary>
        private static unsafe void UnsafeULInvMul(int dim, int validDim, double[,] ULInv)
        {
            int s = MC.DimJ<double>(ULInv);
            fixed (double* p = ULInv)
            {
                // Row i of the product reads only the L⁻¹ entries of rows k > i, which later
                // iterations have not yet overwritten, so rows must go top to bottom.
                for (int i = 0; i < validDim; i++)
                {
                    // Below the diagonal, each entry starts as U⁻¹(i, i)·L⁻¹(i, j) and then adds
                    // U⁻¹(i, k)·L⁻¹(k, j) for every k > i.
                    for (int j = 0; j < i; j++)
                    {
                        p[i * s + j] *= p[i * s + i];
                        for (int k = i + 1; k < validDim; k++)
                            p[i * s + j] += p[i * s + k] * p[k * s + j];
                    }
                    // On and above the diagonal, the implied unit diagonal of L⁻¹ keeps U⁻¹(i, j)
                    // as the first term. Ascending j matters because each entry reads p(i, k) for
                    // k > j, which still holds U⁻¹.
                    for (int j = i; j < validDim; j++)
                        for (int k = j + 1; k < validDim; k++)
                            p[i * s + j] += p[i * s + k] * p[k * s + j];
                }
            }
        }

        /// <summary>
        /// In-place Gauss-Jordan inversion with column pivoting recorded in pivotX. Returns false
        /// when no pivot of magnitude epsilon or more is left in a row.
        /// </summary>
        private static unsafe bool UnsafeGaussJordan(int dim, double[,] inverse, int[] pivotX, double epsilon)
        {
            int s = MC.DimJ<double>(inverse);
            fixed (double* p = inverse)
            {
                for (int i = 0; i < dim; i++)
                {
                    // The pivot is searched along row i over columns i..dim-1, and the strict <
                    // keeps the leftmost of equal magnitudes.
                    int k = i;
                    double tmp = Math.Abs(p[i * s + i]);
                    for (int j = i + 1; j < dim; j++)
                    {
                        double tmp2 = Math.Abs(p[i * s + j]);
                        if (tmp < tmp2)
                        {
                            tmp = tmp2;
                            k = j;
                        }
                    }
                    if (tmp < epsilon)
                        return false;

                    // Whole columns are exchanged, so the inverse built here belongs to the
                    // column-permuted matrix, and pivotX receives the same exchange.
                    if (i != k)
                    {
                        int t = pivotX[i];
                        pivotX[i] = pivotX[k];
                        pivotX[k] = t;
                        for (int j = 0; j < dim; j++)
                            UnsafeSwap(p + j * s + i, p + j * s + k);
                    }

                    double* pi = p + i * s;
                    // Setting the pivot cell to 1 before scaling leaves 1 / pivot in that cell.
                    // For example, a pivot of 4 becomes 0.25, and the rest of the row is scaled by
                    // 0.25.
                    double val = 1.0 / pi[i];
                    pi[i] = 1.0;
                    for (int j = 0; j < dim; j++)
                        pi[j] *= val;
                    for (int k2 = 0; k2 < dim; k2++)
                    {
                        if (k2 == i) continue;
                        double* pk = p + k2 * s;
                        double val2 = pk[i];
                        // Zeroing pk[i] before the subtraction leaves -val2 / pivot in that cell,
                        // which is the inverse's entry, while the other columns are eliminated.
                        pk[i] = 0.0;
                        for (int j = 0; j < dim; j++)
                            pk[j] -= pi[j] * val2;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gaussian elimination with column pivoting and back substitution. inverse must hold the
        /// identity on entry; matrix is destroyed. Returns false on a pivot below epsilon.
        /// </summary>
        private static unsafe bool UnsafeGaussElimination(int dim, double[,] inverse, double[,] matrix, int[] pivotX, double epsilon)
        {
            int s = MC.DimJ<double>(inverse);
            int sm = MC.DimJ<double>(matrix);
            fixed (double* pv = inverse, pm = matrix)
            {
                for (int i = 0; i < dim; i++)
                {
                    int k = i;
                    double tmp = Math.Abs(pm[i * sm + i]);
                    for (int j = i + 1; j < dim; j++)
                    {
                        double tmp2 = Math.Abs(pm[i * sm + j]);
                        if (tmp < tmp2)
                        {
                            tmp = tmp2;
                            k = j;
                        }
                    }
                    if (tmp < epsilon)
                        return false;

                    // Columns of both arrays are exchanged so that inverse and matrix stay aligned
                    // with pivotX.
                    if (i != k)
                    {
                        int t = pivotX[i];
                        pivotX[i] = pivotX[k];
                        pivotX[k] = t;
                        for (int j = 0; j < dim; j++)
                        {
                            UnsafeSwap(pv + j * s + i, pv + j * s + k);
                            UnsafeSwap(pm + j * sm + i, pm + j * sm + k);
                        }
                    }

                    // Forward elimination runs only below row i, and each row operation is
                    // repeated on inverse so that it accumulates them.
                    for (int k2 = i + 1; k2 < dim; k2++)
                    {
                        double val = pm[k2 * sm + i] / pm[i * sm + i];
                        for (int j = 0; j < dim; j++)
                        {
                            pv[k2 * s + j] -= pv[i * s + j] * val;
                            pm[k2 * sm + j] -= pm[i * sm + j] * val;
                        }
                    }
                }
                // Back substitution starts at the last row. Row i of inverse is divided by U(i, i)
                // and then removed from every row above it, so each row is final before it is
                // used.
                for (int i = dim - 1; i >= 0; i--)
                    for (int j = 0; j < dim; j++)
                    {
                        pv[i * s + j] /= pm[i * sm + i];
                        for (int i2 = i - 1; i2 >= 0; i2--)
                            pv[i2 * s + j] -= pm[i2 * sm + i] * pv[i * s + j];
                    }
            }
            return true;
        }

        /// <summary>
        /// answer[j, i] = a[i, j] for the leading dimI x dimJ block of a.
        /// </summary>
        private static unsafe void Transpose(int dimI, int dimJ, double[,] answer, double[,] a)
        {
            int sa = MC.DimJ<double>(a), sans = MC.DimJ<double>(answer);
            fixed (double* pa = a, pans = answer)
            {
                // answer must be at least dimJ x dimI in size, and only that block is written.
                for (int i = 0; i < dimI; i++)
                    for (int j = 0; j < dimJ; j++)
                        pans[j * sans + i] = pa[i * sa + j];
            }
        }

        // The products below all run on the row-major pointer routine: a (dimI x dim) times
        // b (dim x dimJ); a vector is a matrix with one row or one column.
        private static unsafe void Multiply(double[,] answer, double[,] a, double[,] b)
        {
            fixed (double* pa = a, pb = b, pans = answer)
                Multiply(MC.DimI<double>(a), MC.DimJ<double>(b), MC.DimJ<double>(a), pa, pb, pans);
        }
        private static unsafe void Multiply(double[,] answer, double[,] a, double[] b)
        {
            fixed (double* pa = a, pb = b, pans = answer)
                Multiply(MC.DimI<double>(a), 1, MC.DimJ<double>(a), pa, pb, pans);
        }
        /// <summary>
        /// a is taken as a row vector, so the inner size is a.Length and the result has one row.
        /// </summary>
        private static unsafe void Multiply(double[,] answer, double[] a, double[,] b)
        {
            fixed (double* pa = a, pb = b, pans = answer)
                Multiply(1, MC.DimJ<double>(b), a.Length, pa, pb, pans);
        }
        private static unsafe void Multiply(double[] answer, double[,] a, double[] b)
        {
            fixed (double* pa = a, pb = b, pans = answer)
                Multiply(MC.DimI<double>(a), 1, MC.DimJ<double>(a), pa, pb, pans);
        }
        private static unsafe void Multiply(double[] answer, double[] a, double[,] b)
        {
            fixed (double* pa = a, pb = b, pans = answer)
                Multiply(1, MC.DimJ<double>(b), a.Length, pa, pb, pans);
        }
        /// <summary>
        /// This is an outer product with inner size 1. For lengths 3 and 2 the answer is 3 x 2.
        /// </summary>
        private static unsafe void Multiply(double[,] answer, double[] a, double[] b)
        {
            fixed (double* pa = a, pb = b, pans = answer)
                Multiply(a.Length, b.Length, 1, pa, pb, pans);
        }

        /// <summary>
        /// answer.LongLength values are copied in row-major order, so a must hold at least that
        /// many.
        /// </summary>
        private static unsafe void AssignValues(double[,] answer, double[,] a)
        {
            fixed (double* pa = a, pans = answer)
                CopyValue(answer.LongLength, pa, pans);
        }
        /// <summary>
        /// Copies the leading dimI x dimJ block of a (row length dimFromJ) into answer (row length
        /// dimAnsJ).
        /// </summary>
        private static unsafe void CopyValues(int dimI, int dimJ, int dimFromJ, int dimAnsJ, double[,] a, double[,] answer)
        {
            // Separate strides let a block move between arrays of different widths. For example, a
            // 2 x 2 block taken from a 4-wide array reads offsets 0, 1, 4 and 5.
            fixed (double* pa = a, pans = answer)
            {
                for (int i = 0; i < dimI; i++)
                    CopyValue(dimJ, pa + i * dimFromJ, pans + i * dimAnsJ);
            }
        }
        /// <summary>
        /// value receives the (i, j) index of each element.
        /// </summary>
        private static unsafe void SetValue(double[,] answer, Func<int, int, double> value)
        {
            int dimI = MC.DimI<double>(answer), dimJ = MC.DimJ<double>(answer);
            fixed (double* pans = answer)
            {
                // A single pointer walks the whole array row-major, so value is called once per
                // element in the order (0,0), (0,1), and so on.
                double* p = pans;
                for (int i = 0; i < dimI; i++)
                    for (int j = 0; j < dimJ; j++, p++)
                        *p = value(i, j);
            }
        }
        /// <summary>
        /// Clears answer and writes value on the first dim diagonal entries.
        /// </summary>
        private static unsafe void SetDiag(int dim, double[,] answer, double value)
        {
            fixed (double* pans = answer)
            {
                // The whole array is zeroed first, so every entry off the diagonal, and every
                // diagonal entry past dim, ends as 0.
                SetAll((int)answer.LongLength, pans, 0.0);
                int dp = MC.DimJ<double>(answer) + 1;
                for (double* p = pans, pEnd = pans + dp * dim; p != pEnd; p += dp)
                    *p = value;
            }
        }
    }
}
