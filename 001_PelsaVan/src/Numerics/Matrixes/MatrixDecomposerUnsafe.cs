/*
 * Computes singular value decompositions of a double[,] matrix in place through raw pointers,
 * collecting the left transforms in L and the right transforms in R while A is driven toward
 * diagonal form; A and R use row stride _dim_j_limit and L uses _dim_i_limit. The QR path first
 * brings A to upper bidiagonal form with column and row Householder reflections, optionally after
 * a pivoting pass that swaps low-norm columns or rows aside. It then runs 2x2 reflection sweeps
 * over diagonal segments, kept on a stack, until the superdiagonal falls below Threashould. The
 * Jacobi path instead applies two-round Givens rotations to every off-diagonal pair that is still
 * large. Other routines flip signs, clear off-diagonal entries, sort the diagonal with matching
 * swaps in L and R, and form L·diag(1/σ)·R; the public members return Func<int> delegates, so this
 * work runs only when a delegate is invoked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Numerics.Matrixes
{
    internal sealed partial class MatrixDecomposerUnsafe : MatrixDecomposer<double[,], double>
    {
        /// <summary>ハウスホルダー行列</summary>
        private readonly double[,] _H;
        /// <summary>ハウスホルダー変換のベクトル、特異値の作業領域</summary>
        private readonly double[] _u;

        /// <summary>
        /// Work arrays for the index merge sort in UnsafeEigenSort, created or grown on demand and
        /// kept between calls; _for_sort also serves as the stack of pending diagonal segments in
        /// UnsafeSvdExtendedQRMethodCore.
        /// </summary>
        private int[] _for_sort = null;
        private int[] _for_sort2 = null;
        private int[] _for_sort3 = null;
        /// <summary>
        /// Receives the swap pairs derived from the sorted order; its length can exceed the number
        /// of pairs in use.
        /// </summary>
        private Indexes2[] _for_sort4 = null;

        /// <summary>
        /// The three int arrays are prepared through the shared helper, and _for_sort4 is replaced
        /// only when it is null or shorter than dim, so a longer array from an earlier call is kept
        /// and returned as is.
        /// </summary>
        private Indexes2[] InitializeForSort(int dim)
        {
            MatrixCalculatorCoreArray.IndexMergeSortArrayInitialize(dim, 
                ref _for_sort, ref _for_sort2, ref _for_sort3);
            if (_for_sort4 == null || _for_sort4.Length < dim) _for_sort4 = new Indexes2[dim];
            return _for_sort4;
        }

        /// <summary>
        /// Both work buffers are sized by DimMax, the larger of the two dimensions, so the same
        /// buffer can serve a column-length step or a row-length step.
        /// </summary>
        internal MatrixDecomposerUnsafe(double[,] A)
            : base(MatrixCreator.DimI(A), MatrixCreator.DimJ(A), A)
        {
            this._H = new double[this.DimMax, this.DimMax];
            this._u = new double[this.DimMax];
        }

        protected sealed override int GetDimI(double[,] mat)
        {
            return MatrixCreator.DimI(mat);
        }

        protected sealed override int GetDimJ(double[,] mat)
        {
            return MatrixCreator.DimJ(mat);
        }

        /// <summary>
        /// 指定された a_ij, a_ji, a_i'j', a_j'i' による参照を受け, 必要ならその値を置き換える
        /// </summary>
        /// <param name="pa00">行列の a_ij 要素.</param>
        /// <param name="pa01">行列の a_i'j' 要素.</param>
        /// <param name="pa10">行列の a_ji 要素.</param>
        /// <param name="pa11">行列の a_j'i' 要素.</param>
        /// <param name="pcosR">右から行ベクトルを加算する回転行列の行 ij 要素.</param>
        /// <param name="psinR">右から行ベクトルを加算する回転行列の行 i'j' 要素.</param>
        private static unsafe bool UnsafeGivensAngle(double* pa00, double* pa01, double* pa10, double* pa11,
            bool* swapRowWithL, double* pcosR, double* psinR, double* pcosL, double* psinL)
        {
            // upL and upR cross-multiply the block's entries. The sign of their product, taken
            // before any swap, decides both whether the rows may be swapped and what is returned.
            // Example: a00 = 1, a01 = 2, a10 = 3, a11 = 4 give upL = 3 + 8 = 11 and upR = 12 + 2 =
            // 14, so the product is positive.
            double upL = *pa10 * *pa00 + *pa01 * *pa11;
            double upR = *pa10 * *pa11 + *pa01 * *pa00;
            int upReal = (upL * upR).CompareTo(0.0);
            // Rows are exchanged in place only when the caller asks for it and the product is not
            // negative. Otherwise the flag is cleared, so on return *swapRowWithL tells whether
            // the block's rows were actually swapped.
            if (*swapRowWithL && upReal >= 0)
            {
                MatrixCalculatorCoreArray.UnsafeSwap(pa00, pa10);
                MatrixCalculatorCoreArray.UnsafeSwap(pa01, pa11);
            }
            else
            {
                *swapRowWithL = false;
            }

            // A zero product means upL or upR is zero, so both rotations stay the identity and the
            // divisions below are never reached.
            if (upReal != 0)
            {
                upL *= 2.0;
                upR *= 2.0;

                // Each angle comes from a ratio t. cos is 1/√(1 + (t + √(1 + t²))²) and sin is
                // 1/√(1 + (t − √(1 + t²))²), so both come out positive. Example: t = 0 gives roots
                // 1 and −1, so cosR = sinR = 1/√2.
                double y2addx2 = (*pa00 * *pa00 - *pa11 * *pa11 + (*pa01 * *pa01 - *pa10 * *pa10)) / upL;
                double b = Math.Sqrt(1.0 + y2addx2 * y2addx2);
                *pcosR = y2addx2 + b;
                *psinR = y2addx2 - b;
                *pcosR = 1.0 / Math.Sqrt(1.0 + *pcosR * *pcosR);
                *psinR = 1.0 / Math.Sqrt(1.0 + *psinR * *psinR);

                // The left angle uses upR and the reversed difference a11² − a00². Here the '+'
                // root feeds sinL and the '−' root feeds cosL, the opposite of the right angle.
                y2addx2 = (*pa11 * *pa11 - *pa00 * *pa00 + (*pa01 * *pa01 - *pa10 * *pa10)) / upR;
                b = Math.Sqrt(1.0 + y2addx2 * y2addx2);
                *psinL = y2addx2 + b;
                *pcosL = y2addx2 - b;
                *psinL = 1.0 / Math.Sqrt(1.0 + *psinL * *psinL);
                *pcosL = 1.0 / Math.Sqrt(1.0 + *pcosL * *pcosL);
            }
            else
            {
                *pcosR = 1.0;
                *psinR = 0.0;
                *pcosL = 1.0;
                *psinL = 0.0;
            }

            // Callers pass this result as the swap request of their second call, so only a
            // negative product on the first pass allows a row swap before the second rotation.
            return upReal < 0;
        }

        /// <summary>
        /// Forms Lrot·A·Rrot with Lrot = [[cosL, −sinL], [sinL, cosL]] and Rrot = [[cosR, sinR],
        /// [−sinR, cosR]]. The input entries arrive by value, so callers may point the outputs at
        /// the storage the inputs were read from.
        /// </summary>
        private static unsafe bool UnsafeMulRotation(
            double a00, double a01,
            double a10, double a11,
            double* pcosR, double* psinR,
            double* pcosL, double* psinL,
            double* pb00, double* pb01,
            double* pb10, double* pb11)
        {
            *pb00 = *pcosL * *pcosR * a00 - *pcosL * *psinR * a01 - (*psinL * *pcosR * a10 - *psinL * *psinR * a11);
            *pb01 = *pcosL * *psinR * a00 + *pcosL * *pcosR * a01 - (*psinL * *psinR * a10 + *psinL * *pcosR * a11);
            *pb10 = *psinL * *pcosR * a00 - *psinL * *psinR * a01 + (*pcosL * *pcosR * a10 - *pcosL * *psinR * a11);
            *pb11 = *psinL * *psinR * a00 + *psinL * *pcosR * a01 + (*pcosL * *psinR * a10 + *pcosL * *pcosR * a11);
            // If the new off-diagonal entries have opposite signs, row 0 is negated so that their
            // product becomes positive. The returned flag lets the caller fold the same negation
            // into the accumulated left matrix.
            bool negate = (*pb01 * *pb10).CompareTo(0.0) < 0;
            if (negate)
            {
                *pb00 = -*pb00;
                *pb01 = -*pb01;
            }
            return negate;
        }

        /// <summary>
        /// Merges two right rotations through the angle-sum identities: r00 = cos(α+β), r10 =
        /// sin(α+β), r01 = −r10 and r11 = r00. Example: two 45° angles give r00 = ½ − ½ = 0 and r10
        /// = 1, a 90° rotation. The outputs are ordered pr00, pr10, pr01, pr11.
        /// </summary>
        private static unsafe void UnsafeGivensMatrixRight(
            double* pcosR, double* psinR,
            double* pcosR2, double* psinR2,
            double* pr00, double* pr10, double* pr01, double* pr11)
        {
            *pr00 = *pcosR * *pcosR2 - *psinR * *psinR2;
            *pr10 = *psinR * *pcosR2 + *pcosR * *psinR2;
            *pr01 = -*pr10;
            *pr11 = *pr00;
        }

        /// <summary>
        /// Rebuilds the first left rotation [[cosL, −sinL], [sinL, cosL]], negates its row 0 when
        /// negate1 is set and exchanges its rows when swap1 is set. It then multiplies it from the
        /// left by the second rotation and applies negate2 and swap2 to the product. The result is
        /// stored transposed: pl01 gets the (1,0) entry and pl10 the (0,1) entry, which is why
        /// callers build row k from gl00 and gl10 and row l from gl01 and gl11.
        /// </summary>
        private static unsafe void UnsafeGivensMatrixLeft(
            double* pcosL, double* psinL, bool* swap1, bool* negate1,
            double* pcosL2, double* psinL2, bool* swap2, bool* negate2,
            double* pl00, double* pl01, double* pl10, double* pl11)
        {
            double l00 = *pcosL;
            double l10 = *psinL;
            double l01 = -*psinL;
            double l11 = *pcosL;
            if (*negate1)
            {
                l00 = -l00;
                l01 = -l01;
            }
            if (*swap1)
            {
                MatrixCalculatorCoreArray.UnsafeSwap(&l00, &l10);
                MatrixCalculatorCoreArray.UnsafeSwap(&l01, &l11);
            }

            *pl00 = *pcosL2 * l00 + (-*psinL2 * l10);
            *pl01 = *psinL2 * l00 + (*pcosL2 * l10);
            *pl10 = *pcosL2 * l01 + (-*psinL2 * l11);
            *pl11 = *psinL2 * l01 + (*pcosL2 * l11);
            // In the transposed storage pl00 and pl10 form row 0, and the swaps below exchange
            // whole rows.
            if (*negate2)
            {
                *pl00 = -*pl00;
                *pl10 = -*pl10;
            }
            if (*swap2)
            {
                MatrixCalculatorCoreArray.UnsafeSwap(pl00, pl01);
                MatrixCalculatorCoreArray.UnsafeSwap(pl10, pl11);
            }
        }

        /// <summary>
        /// Finds the rotations in two rounds on a copy of the 2x2 block at rows and columns k and
        /// l. It then applies the combined right rotation to columns k and l of A, the combined
        /// left matrix to rows k and l, and mirrors both into L and R, so A changes only through
        /// these full passes. Returns false without any change when k equals l, otherwise true.
        /// </summary>
        private unsafe bool UnsafeGeneralGivensRotation(int k, int l, double* pA, double* pL0k, double* pRk0)
        {
            if (k == l) return false;

            // Copies of A[k,k], A[k,l], A[l,k] and A[l,l]; the angle and rotation helpers
            // overwrite these locals, not A.
            double a = pA[k * _dim_j_limit + k];
            double b = pA[k * _dim_j_limit + l];
            double c = pA[l * _dim_j_limit + k];
            double d = pA[l * _dim_j_limit + l];

            // Starting false, this flag keeps the first angle call from swapping the copied rows.
            // Only the second call, fed with the first call's result, can swap them.
            bool swapRowWithL = false;
            double cosR, sinR, cosL, sinL;
            bool swapBefore = UnsafeGivensAngle(&a, &b, &c, &d,
                &swapRowWithL, &cosR, &sinR, &cosL, &sinL);

            bool negateBefore = UnsafeMulRotation(a, b, c, d,
                &cosR, &sinR, &cosL, &sinL, &a, &b, &c, &d);

            if (swapRowWithL)
            {
                return false;
            }

            bool negateAfter = false;
            double cosR2, sinR2, cosL2, sinL2;
            // swapBefore stays true only if the copied rows were swapped before the second
            // rotation, and it then reaches the left-matrix builder as swap1. swapAfter, the
            // second sign result, becomes swap2.
            bool swapAfter = UnsafeGivensAngle(&a, &b, &c, &d,
                &swapBefore, &cosR2, &sinR2, &cosL2, &sinL2);
            negateAfter = UnsafeMulRotation(a, b, c, d,
                &cosR2, &sinR2, &cosL2, &sinL2, &a, &b, &c, &d);

            double gr00, gr10, gr01, gr11;
            UnsafeGivensMatrixRight(
                &cosR, &sinR, &cosR2, &sinR2, &gr00, &gr10, &gr01, &gr11);

            // 右から作用する行列を適用する
            double* pAk = pA + k;
            // Columns k and l of A are walked together over UseDimI rows, one row stride per step.
            // The old values go into locals first because each new entry depends on both old ones.
            double* pAl = pA + l;
            double* pAl_End = pAl + this.UseDimI * _dim_j_limit;
            double AkN, AlN;
            while (pAl != pAl_End)
            {
                AkN = *pAk;
                AlN = *pAl;
                *pAk = gr00 * AkN + gr01 * AlN;
                *pAl = gr10 * AkN + gr11 * AlN;
                pAk += _dim_j_limit;
                pAl += _dim_j_limit;
            }

            double gl00, gl01, gl10, gl11;
            UnsafeGivensMatrixLeft(
                &cosL, &sinL, &swapBefore, &negateBefore,
                &cosL2, &sinL2, &swapAfter, &negateAfter,
                &gl00, &gl01, &gl10, &gl11);

            // Rows k and l are updated across UseDimJ columns after the column pass, so the left
            // matrix acts on entries the right rotation has already changed.
            double* pAi = pA + k * _dim_j_limit;
            double* pAj = pA + l * _dim_j_limit;
            double* pAj_End = pAj + this.UseDimJ;
            double AiN, AjN;
            while (pAj != pAj_End)
            {
                AiN = *pAi;
                AjN = *pAj;
                *pAi = gl00 * AiN + gl10 * AjN;
                *pAj = gl01 * AiN + gl11 * AjN;
                pAi++;
                pAj++;
            }

            double gl00_2, gl01_2, gl10_2, gl11_2;
            // L is updated on columns k and l (pL0k is L[0,k], row stride _dim_i_limit) with the
            // same coefficients used for rows k and l of A.
            if (this.UseableL)
            {
                UnsafeGivensMatrixLeft(
                    &cosL, &sinL, &swapBefore, &negateBefore,
                    &cosL2, &sinL2, &swapAfter, &negateAfter,
                    &gl00_2, &gl01_2, &gl10_2, &gl11_2);
                double* pL0i = pL0k;
                double* pL0j = pL0k + (l - k);
                double* pL0_End = pL0j + this.UseDimI * _dim_i_limit;
                double L0iN, L0jN;
                while (pL0j != pL0_End)
                {
                    L0iN = *pL0i;
                    L0jN = *pL0j;
                    *pL0i = gl00_2 * L0iN + gl10_2 * L0jN;
                    *pL0j = gl01_2 * L0iN + gl11_2 * L0jN;
                    pL0i += _dim_i_limit;
                    pL0j += _dim_i_limit;
                }
            }

            double gr00_2, gr10_2, gr01_2, gr11_2;
            // Rows k and l of R (pRk0 is R[k,0]) receive the same coefficients as columns k and l
            // of A.
            if (this.UseableR)
            {
                UnsafeGivensMatrixRight(
                    &cosR, &sinR, &cosR2, &sinR2, &gr00_2, &gr10_2, &gr01_2, &gr11_2);
                double* pR0i = pRk0;
                double* pR0j = pRk0 + (l - k) * _dim_j_limit;
                double* pR0j_End = pR0j + this.UseDimJ;
                double R0iN, R0jN;
                while (pR0j != pR0j_End)
                {
                    R0iN = *pR0i;
                    R0jN = *pR0j;
                    *pR0i = gr00_2 * R0iN + gr01_2 * R0jN;
                    *pR0j = gr10_2 * R0iN + gr11_2 * R0jN;
                    pR0i++;
                    pR0j++;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same two-round scheme as UnsafeGeneralGivensRotation but works on A's 2x2 block
        /// in place through four pointers. Only those four entries of A change, while L and R still
        /// get full column and row updates. pAkk and pAkl must lie in the same row of A.
        /// </summary>
        private unsafe bool UnsafeGeneralGivensRotationLocal(double* pAkk, double* pAkl, double* pL0k, double* pRk0)
        {
            if (pAkk == pAkl) return false;

            // dl is the column distance l − k, and adding dl rows reaches the lower pair. Example:
            // pAkk = A[1,1] and pAkl = A[1,3] give dl = 2, pa10 = A[3,1] and pa11 = A[3,3].
            int dl = (int)(pAkl - pAkk);
            double* pa00 = pAkk;
            double* pa01 = pAkl;
            double* pa10 = pAkk + dl * _dim_j_limit;
            double* pa11 = pAkl + dl * _dim_j_limit;

            bool swapRowWithL_2 = false;
            double cosR, sinR, cosL, sinL;
            // a_nega carries the first sign result into the second call as its swap request, and
            // afterwards records whether the block's rows were swapped.
            bool a_nega = UnsafeGivensAngle(pa00, pa01, pa10, pa11,
                &swapRowWithL_2, &cosR, &sinR, &cosL, &sinL);
            bool b_nega = UnsafeMulRotation(*pa00, *pa01, *pa10, *pa11,
                &cosR, &sinR, &cosL, &sinL, pa00, pa01, pa10, pa11);

            if (swapRowWithL_2)
            {
                return false;
            }

            double cosR2, sinR2, cosL2, sinL2;
            bool c_swap = UnsafeGivensAngle(pa00, pa01, pa10, pa11,
                &a_nega, &cosR2, &sinR2, &cosL2, &sinL2);
            bool d_nega = UnsafeMulRotation(*pa00, *pa01, *pa10, *pa11,
                &cosR2, &sinR2, &cosL2, &sinL2, pa00, pa01, pa10, pa11);

            // swapped before matrix-multiplication of givens rotation.
            if (c_swap)
            {
                // When the second sign test is negative, the block's rows are exchanged in A once
                // more. The same c_swap reaches the left-matrix builder as swap2, so L gets the
                // matching exchange.
                MatrixCalculatorCoreArray.UnsafeSwap(pa00, pa10);
                MatrixCalculatorCoreArray.UnsafeSwap(pa01, pa11);
            }

            if (this.UseableL)
            {
                double l00_2, l01_2, l10_2, l11_2;
                UnsafeGivensMatrixLeft(
                    &cosL, &sinL, &a_nega, &b_nega,
                    &cosL2, &sinL2, &c_swap, &d_nega,
                    &l00_2, &l01_2, &l10_2, &l11_2);

                double* pL0i = pL0k;
                double* pL0j = pL0k + (dl);
                double* pL0_End = pL0j + this.UseDimI * _dim_i_limit;
                double L0iN, L0jN;
                while (pL0j != pL0_End)
                {
                    L0iN = *pL0i;
                    L0jN = *pL0j;
                    *pL0i = l00_2 * L0iN + l10_2 * L0jN;
                    *pL0j = l01_2 * L0iN + l11_2 * L0jN;
                    pL0i += _dim_i_limit;
                    pL0j += _dim_i_limit;
                }
            }

            if (UseableR)
            {
                double r00_2, r01_2, r10_2, r11_2;
                // The r01_2 and r10_2 locals land in the pr10 and pr01 slots, and the loop below
                // reads them in the matching swapped places. R's rows therefore get the same
                // coefficients as in UnsafeGeneralGivensRotation.
                UnsafeGivensMatrixRight(&cosR, &sinR, &cosR2, &sinR2, &r00_2, &r01_2, &r10_2, &r11_2);
                double* pRk0Min = pRk0;
                double* pRl0Min = pRk0 + (dl) * _dim_j_limit;
                double* pR0Max = pRl0Min + this.UseDimJ;
                double RiN, RjN;
                while (pRl0Min != pR0Max)
                {
                    RiN = *pRk0Min;
                    RjN = *pRl0Min;
                    *pRk0Min = r00_2 * RiN + r10_2 * RjN;
                    *pRl0Min = r01_2 * RiN + r11_2 * RjN;
                    pRk0Min++;
                    pRl0Min++;
                }
            }

            return true;
        }

        /// <summary>
        /// The delegate resets L and R to identity when they are usable and calls
        /// UnsafeLowerDecomposition on A. Each round then collects every pair i &lt; j &lt;
        /// UseDimMin whose A[i,j] or A[j,i] reaches Threashould and rotates the whole list
        /// InnerIteration times. It stops when a scan finds no pair or MaxIteration rounds have
        /// run, stores the round count in IterationResult (−1 while running) and returns UseDimMin.
        /// </summary>
        public sealed override unsafe Func<int> SvdExtendedJacobiMethod()
        {
            // Created once per delegate, so repeated invocations reuse this queue, which is
            // cleared before each scan.
            Queue<Indexes2> i_queue1 = new Queue<Indexes2>();
            Queue<Indexes2> i_queue2 = new Queue<Indexes2>();
            return delegate
            {
                this.IterationResult = -1;

                int iterativeCount = 0;
                int maxIteration = this.MaxIteration;
                int innerIteration = this.InnerIteration;
                int dimMin = this.UseDimMin;
                bool squareGivens = (Method & SingularValueDecompositionMethod.SquareGivensRotation) != 0;

                // Pinning A, L and R lets the rotation helpers address them by pointer for the
                // whole run.
                fixed (double* pA = A, pL = L, pR = R)
                {
                    // Initialize
                    if (UseableL) UnsafeInitialize(pL, _dim_i_limit, UseDimI);
                    if (UseableR) UnsafeInitialize(pR, _dim_j_limit, UseDimJ);
                    // Do initial decomposition without requiring Jacobi-stopping-check.
                    this.UnsafeLowerDecomposition(A);

                    // A negative MaxIteration removes the cap, leaving an empty scan as the only
                    // exit.
                    while (maxIteration < 0 || iterativeCount < maxIteration)
                    {
                        Queue<Indexes2> i_queue = i_queue1;
                        i_queue.Clear();
                        // Only the leading UseDimMin × UseDimMin square is scanned. A pair counts
                        // if either of its two mirrored off-diagonal values is at least
                        // Threashould.
                        for (int dimi = 0; dimi < dimMin; ++dimi)
                        {
                            for (int dimj = dimi + 1; dimj < dimMin; ++dimj)
                            {
                                if (Math.Abs(A[dimi, dimj]) >= Threashould
                                    || Math.Abs(A[dimj, dimi]) >= Threashould)
                                {
                                    i_queue.Enqueue(new Indexes2(dimi, dimj));
                                }
                            }
                        }

                        // An empty list ends the loop before the round counter moves, so
                        // IterationResult counts only rounds that rotated something.
                        if (i_queue.Count <= 0)
                        {
                            break;
                        }

                        // 再反復
                        ++iterativeCount;
                        // The pair list is not rescanned between these repetitions, so a pair that
                        // has already dropped below the threshold is still rotated until the next
                        // round.
                        for (int rep = 0, repLimit = innerIteration; rep < repLimit; ++rep)
                        {
                            foreach (Indexes2 ind in i_queue)
                            {
                                int row = ind.I, column = ind.J;
                                // pL0k is L[0,row] and pRk0 is R[row,0]. The local rotation gets
                                // A[row,row] (diagonal step _dim_j_limit + 1) and A[row,column].
                                double* pL0k = pL + row;
                                double* pRk0 = pR + row * _dim_j_limit;
                                // With SquareGivensRotation set, the in-place block rotation is
                                // tried first. The full row-and-column rotation runs when that
                                // flag is clear or the local call returns false.
                                if (squareGivens
                                    && UnsafeGeneralGivensRotationLocal(
                                        pA + row * (_dim_j_limit + 1),
                                        pA + row * _dim_j_limit + column,
                                        pL0k, pRk0)) continue;

                                // k = row, l = column
                                UnsafeGeneralGivensRotation(row, column, pA, pL0k, pRk0);
                            }
                        }
                    }

                    this.IterationResult = iterativeCount;

                    this.UnsafeLowerDecomposition(A);
                }

                return dimMin;
            };
        }

        /// <summary>
        /// Allocates the coefficient arrays once per delegate from DimMin. Bb has DimMin − 1
        /// entries, so DimMin must be at least 1, because a negative array length throws. The
        /// delegate runs exactly MaxIteration passes with no convergence test. Each pass walks i
        /// from 0 to DimMin − 2, derives Ba[i], Bb[i] and p11 from entries near A[i,i], applies
        /// them to rows i and i+1 of R and columns i and i+1 of L, and rewrites entries around A's
        /// diagonal.
        /// </summary>
        public sealed override unsafe Func<int> SvdQRsMethod()
        {
            int dim_len = this.DimMin;
            double[] Ba = new double[dim_len];
            double[] Bb = new double[dim_len - 1];
            double[,] Q = new double[dim_len, dim_len];
            double[,] LL = new double[dim_len, dim_len];

            return delegate
            {
                this.IterationResult = -1;
                fixed (double* pLL = LL)
                {
                    UnsafeInitialize(pLL, dim_len, dim_len);
                }

                for (int iter = 0; iter < MaxIteration; ++iter)
                {
                    for (int i = 0; i < dim_len - 1; i++)
                    {
                        // Entries beyond the used part of A are read as 0 for m00 and m10.
                        double m00 = UseDimMin <= i + 1 ? 0 : A[i + 0, i + 1];
                        double m10 = UseDimI <= i + 1 ? 0 : A[i + 1, i + 1];
                        // The value given to n10 when row i+1 is outside UseDimI never reaches a
                        // result. That case takes the zeroing branch below, and n10 is then
                        // overwritten by p11.
                        double n10 = UseDimI <= i + 1 ? 100 : A[i + 0, i + 0];
                        double x2my2 = n10 * n10 - m10 * m10;
                        // The else branch needs xye2 ≠ 0, so n10 and m10 are both nonzero there.
                        // That makes n0 ≥ |n10| > 0 and xx2yy2 ≥ |xye2| > 0, so both divisions are
                        // defined.
                        double xye2 = (n10 * m10 == 0.0 ? 0.0 : (2.0 * n10 * m10));
                        double p11 = 1.0;
                        // With Ba = Bb = 0 and p11 = 1, the R and L updates below leave the rows
                        // and columns unchanged.
                        if (UseDimI <= i + 1 || xye2 == 0.0)
                        {
                            Ba[i] = 0.0;
                            Bb[i] = 0.0;
                        }
                        else
                        {
                            double xx2yy2 = Math.Sqrt(x2my2 * x2my2 + xye2 * xye2);
                            double n0 = Math.Sqrt(m00 * m00 + n10 * n10);

                            double p00 = (m00 * (m00 * m00 - m10 * m10) + n10 * xye2)
                                * 2.0 / (n0 * xx2yy2);
                            p11 = (n0 * n0 * m10 * (m00 * m00 - n10 * n10) + n10 * xye2)
                                * 2.0 / (n0 * xx2yy2);

                            Ba[i] = m10 * m00 / n0;
                            Bb[i] = p00;
                        }

                        if (this.UseableR)
                        {
                            for (int j = i + 1; j < this.UseDimJ; ++j)
                            {
                                // R[i+1,j] is computed from the R[i,j] just updated on this line,
                                // so swapping the two lines would change the result.
                                R[i, j] += Bb[i] * R[i + 1, j];
                                R[i + 1, j] = Ba[i] * R[i, j] + p11 * R[i + 1, j];
                            }
                        }

                        if (this.UseableL)
                        {
                            for (int j = 0; j < UseDimI; ++j)
                            {
                                // L[j, i] uses the new L[j, i+1], so this order matters too.
                                L[j, i + 1] = Ba[i] * L[j, i] + p11 * L[j, i + 1];
                                L[j, i] = L[j, i] + Bb[i] * L[j, i + 1];
                            }
                        }

                        // From here on, m10 and n10 hold the pass coefficients Ba[i] and p11
                        // rather than matrix entries.
                        m10 = Ba[i];
                        n10 = p11;
                        for (int j = i; j < UseDimMinI; ++j)
                        {
                            double m01 = 0 == j ? 0 : A[j - 1, j];
                            double m11 = UseDimI <= j ? 0 : A[j, j];
                            double n11 = UseDimI <= j ? 100 : A[j + 0, j + 0];

                            A[j, j] = m01 * m10 + n10 * n11;
                            if (j != dim_len - 1)
                                A[j, j + 1] = m01 * 0     + n10 * m11;
                            if (j != 0)
                            {
                                A[j - 1, j] = m00 * m10 + m11 * 0;
                                if (j != dim_len - 1)
                                    A[j - 1, j + 1] = m00 * 0     + m11 * m11;
                            }
                        }
                    }
                }

                // IterationResult reports the fixed pass count, because the loop above has no
                // early exit.
                IterationResult = MaxIteration;
                return dim_len;
            };
        }

        /// <summary>
        /// Performs a Householder step on column pivotColJ from row pivotDimI down. It reflects
        /// that column segment onto its first entry, zeroes the rest, applies the same reflector to
        /// the later columns of A and, when L is usable, to the matching columns of L. With
        /// pivoting it may first swap in a later column whose segment is large enough. It returns
        /// pivotCheckRank on success and a smaller value when the column is too small.
        /// </summary>
        private unsafe int UnsafeLeftTransformImpl(
            double* pAij, double* pL0i, double* pRj0, double* pH, double* pu,
            int pivotDimI,
            int pivotColJ,
            int pivotCheckRank,
            bool pivoting)
        {
            // dim counts the columns from pivotColJ to UseDimJ, and dim2 counts the rows from
            // pivotDimI to UseDimI; the reflector is dim2 × dim2.
            int dim = UseDimJ - pivotColJ,
                dim2 = UseDimI - pivotDimI;
            int H_len = dim2;
            double* pu_end = pu + H_len;
            double uku = 0.0;
            double iku = 0.0;
            double* pA = pAij;

            // Copies the column segment into pu while summing its squared norm into uku.
            for (double* up = pu; up != pu_end; )
            {
                iku = *up = *pA; // A[dimi, dimj];
                uku += iku * iku;

                ++up;
                pA += _dim_j_limit;
            }

            // Runs only when pivotDimI ≤ pivotColJ. The search scans candidate columns from offset
            // pivotCheckRank − 1 − pivotColJ back toward the pivot and compares each squared norm
            // with Threashould. Example: pivotCheckRank = 5 and pivotColJ = 1 try columns 4, 3 and
            // 2; if none qualifies, i reaches 0 and the method returns.
            if (pivoting && pivotDimI <= pivotColJ)
            {
                int i = pivotCheckRank - 1 - pivotColJ;
                while (uku < Threashould)
                {
                    if (i <= 0)
                    {
                        // pivotDimI is below the pivotCheckRank returned on success in both
                        // callers, so they can tell failure from success.
                        return pivotDimI;
                    }

                    uku = 0.0;
                    double* pAik = pAij + i;
                    for (double* up = pu; up != pu_end; )
                    {
                        iku = *up = *pAik;
                        uku += iku * iku;

                        ++up;
                        pAik += _dim_j_limit;
                    }

                    if (uku >= Threashould)
                    {
                        // The first qualifying column is swapped with the pivot column over all
                        // UseDimI rows, starting from A[0, pivotColJ], and R's rows receive the
                        // same permutation. pu already holds the new segment.
                        UnsafeSwapR(pAij - pivotDimI * _dim_j_limit, pRj0, i);
                        break;
                    }

                    --i;
                }
            }
            else
            {
                // Without pivoting, a column that is too small ends the step before A or L is
                // touched and returns pivotDimI − 1. That value is below the dim bound the
                // bidiagonal caller checks.
                if (uku < Threashould)
                {
                    return pivotDimI - 1;
                }
            }

            // Builds the Householder vector. norm takes the sign opposite to the first entry, so
            // vk = uk − norm adds magnitudes instead of cancelling, and uku changes from |u|² to
            // |v|². Example: u = (3, 4) gives uku = 25, norm = −5, vk = 8 and uku = 25 + 64 − 9 =
            // 80 = 8² + 4².
            double uk = pu[0];
            int sign = Math.Sign(uk);
            if (sign == 0) sign = 1;
            double norm = -Math.Sqrt(uku) * sign; // 0.0 .. - or +
            double vk = uk - norm;
            uku += vk * vk - uk * uk;
            pu[0] -= norm;

            // Fills pH row by row with −2·v·vᵀ/|v|². Adding 1 on the diagonal next gives the
            // reflector I − 2vvᵀ/|v|², which maps u to (norm, 0, …). For u = (3, 4), v·u = 40, so
            // Hu = u − v = (−5, 0).
            double* pHij = pH;
            for (double* pi_u = pu; pi_u != pu_end; ++pi_u)
            {
                for (double* pj_u = pu; pj_u != pu_end; ++pj_u)
                {
                    *pHij = -2.0 * *pi_u * *pj_u / uku; // uku, not ukl
                    ++pHij;
                }
            }

            // Stepping H_len + 1 elements visits exactly the diagonal of the H_len × H_len block.
            int dp = H_len + 1;
            double* pH_CompEnd = pH + dp * H_len;
            for (double* pH_c = pH; pH_c != pH_CompEnd; pH_c += dp)
            {
                *pH_c = 1 + *pH_c;
            }

            // The pivot column's result is already known, so it is written directly as norm with
            // zeros below rather than multiplied through H.
            double* pAij_end = pAij + dim;
            double* pAlj = pAij + dim2 * _dim_j_limit;
            *pAij = norm;
            for (double* pAlj_Init = pAij + _dim_j_limit;
                pAlj_Init != pAlj; pAlj_Init += _dim_j_limit)
            {
                *pAlj_Init = 0.0;
            }
            ++pAij; // A[dimi, dimj + 1];

            // Each later column is multiplied by H using pu as scratch. The reflector vector in pu
            // is no longer needed once H is built, and the scratch copy keeps the loop from
            // reading entries it has already overwritten.
            for (; pAij != pAij_end; ++pAij)
            {
                double* pAli = pAij + dim2 * _dim_j_limit;
                double* pH2 = pH;
                double* pu2;
                for (pu2 = pu; pu2 != pu_end; ++pu2)
                {
                    *pu2 = 0;
                    for (double* pAlj2 = pAij; pAlj2 != pAli; pAlj2 += _dim_j_limit)
                    {
                        *pu2 = *pu2 + *pAlj2 * *pH2;

                        ++pH2;
                    }
                }

                pu2 = pu;
                for (double* pAlj2 = pAij; pAlj2 != pAli; pAlj2 += _dim_j_limit)
                {
                    *pAlj2 = *pu2;

                    ++pu2;
                }
            }

            // Each row of L is multiplied by H on its columns pivotDimI onward. H is symmetric, so
            // this gives L·H, and L accumulates the same reflection that was applied to A.
            if (this.UseableL)
            {
                // Left transform.
                for (double* pHij2 = pL0i, pL0_End = pL0i + UseDimI * _dim_i_limit;
                    pHij2 != pL0_End; pHij2 += _dim_i_limit)
                {
                    double* pI_End = pHij2 + dim2;
                    double* pH2 = pH;
                    double* pu2;
                    for (pu2 = pu; pu2 != pu_end; ++pu2)
                    {
                        *pu2 = 0;
                        for (double* pI = pHij2; pI != pI_End; ++pI)
                        {
                            *pu2 = *pu2 + *pI * *pH2;
                            ++pH2;
                        }
                    }

                    pu2 = pu;
                    for (double* pI = pHij2; pI != pI_End; ++pI)
                    {
                        *pI = *pu2;
                        ++pu2;
                    }
                }
            }

            return pivotCheckRank;
        }

        /// <summary>
        /// Row counterpart of UnsafeLeftTransformImpl. It reflects row pivotRowI from column
        /// pivotDimJ onward, applies the reflector to the lower rows of A from the right and to
        /// rows pivotDimJ onward of R from the left. When pivoting, it may swap in a lower row and
        /// mirror that swap in L's columns. The return values follow the same pattern, with
        /// pivotDimJ in place of pivotDimI.
        /// </summary>
        private unsafe int UnsafeRightTransformImpl(
            double* pAij, double* pL0i, double* pRj0, double* pH, double* pu,
            int pivotRowI,
            int pivotDimJ,
            int pivotCheckRank,
            bool pivoting)
        {
            // The reflector here is dim × dim, where dim is the column count from pivotDimJ; dim2
            // counts the rows it is applied to.
            int dim = UseDimJ - pivotDimJ,
                dim2 = UseDimI - pivotRowI;
            int H_len = dim;
            double* pu_end = pu + H_len;
            double uku = 0.0;
            double iku = 0.0;
            double* pA = pAij;

            for (double* up = pu; up != pu_end; )
            {
                iku = *up = *pA; // A[dimi, dimj];
                uku += iku * iku;

                ++up;
                ++pA;
            }

            // Candidate rows are searched from offset pivotCheckRank − 1 − pivotRowI back toward
            // the pivot, and only when pivotRowI ≥ pivotDimJ.
            if (pivoting && pivotRowI >= pivotDimJ)
            {
                int i = pivotCheckRank - 1 - pivotRowI;
                while (uku < Threashould)
                {
                    if (i <= 0)
                    {
                        return pivotDimJ;
                    }

                    uku = 0.0;
                    double* pAkj = pAij + i * _dim_j_limit;
                    for (double* up = pu; up != pu_end; )
                    {
                        iku = *up = *pAkj;
                        uku += iku * iku;

                        ++up;
                        ++pAkj;
                    }

                    if (uku >= Threashould)
                    {
                        // The qualifying row is swapped with the pivot row across UseDimJ columns,
                        // starting from A[pivotRowI, 0], and L's matching columns are swapped as
                        // well.
                        UnsafeSwapL(pAij - pivotDimJ, pL0i, i);
                        break;
                    }

                    --i;
                }
            }
            else
            {
                if (uku < Threashould)
                {
                    return pivotDimJ - 1;
                }
            }

            double uk = pu[0];
            int sign = Math.Sign(uk);
            if (sign == 0) sign = 1;
            double norm = -Math.Sqrt(uku) * sign; // 0.0 .. - or +
            double vk = uk - norm;
            uku += vk * vk - uk * uk;
            pu[0] -= norm;

            double* pHij = pH;
            for (double* pi_u = pu; pi_u != pu_end; ++pi_u)
            {
                for (double* pj_u = pu; pj_u != pu_end; ++pj_u)
                {
                    *pHij = -2.0 * *pi_u * *pj_u / uku; // uku, not ukl
                    ++pHij;
                }
            }

            int dp = H_len + 1;
            double* pH_CompEnd = pH + dp * H_len;
            for (double* pH_c = pH; pH_c != pH_CompEnd; pH_c += dp)
            {
                *pH_c = 1 + *pH_c;
            }

            double* pAij_end = pAij + dim2 * _dim_j_limit;
            double* pAil = pAij + dim;
            *pAij = norm;
            for (double* pAil_Init = pAij + 1; pAil_Init != pAil; ++pAil_Init)
            {
                *pAil_Init = 0.0;
            }
            pAij += _dim_j_limit; // A[dimi + 1, dimj];

            // Each lower row is multiplied by H from the right: pu[c] sums A[r,k]·H[k,c], stepping
            // down a column of H by H_len.
            for (; pAij != pAij_end; pAij += _dim_j_limit)
            {
                double* pAilRow = pAij + dim;
                double* pH0 = pH;
                double* pu2;
                for (pu2 = pu; pu2 != pu_end; ++pu2)
                {
                    *pu2 = 0;
                    double* pHk = pH0;
                    for (double* pAlj2 = pAij; pAlj2 != pAilRow; ++pAlj2)
                    {
                        *pu2 = *pu2 + *pAlj2 * *pHk;

                        pHk += H_len;
                    }

                    ++pH0;
                }

                pu2 = pu;
                for (double* pAlj2 = pAij; pAlj2 != pAilRow; ++pAlj2)
                {
                    *pAlj2 = *pu2;

                    ++pu2;
                }
            }

            // Each column of R is multiplied by H on rows pivotDimJ onward, giving H·R for that
            // block.
            if (this.UseableR)
            {
                // Right transform.
                for (double* pR = pRj0, pR_End = pR + UseDimJ; pR != pR_End; ++pR)
                {
                    double* pI_End = pR + dim * _dim_j_limit;
                    double* pH0 = pH;
                    double* pu2;
                    for (pu2 = pu; pu2 != pu_end; ++pu2)
                    {
                        *pu2 = 0;
                        double* pHk = pH0;
                        for (double* pW = pR; pW != pI_End; pW += _dim_j_limit)
                        {
                            *pu2 = *pu2 + *pW * *pHk;
                            pHk += H_len;
                        }

                        ++pH0;
                    }

                    pu2 = pu;
                    for (double* pW = pR; pW != pI_End; pW += _dim_j_limit)
                    {
                        *pW = *pu2;
                        ++pu2;
                    }
                }
            }

            return pivotCheckRank;
        }

        /// <summary>
        /// Writes an identity of size dim into storage with row stride dimArray. It zeroes dim full
        /// rows, including any stride padding, then sets every (dimArray + 1)-th entry. Example:
        /// dim = 2 and dimArray = 3 zero six entries and set offsets 0 and 4.
        /// </summary>
        private static unsafe void UnsafeInitialize(double* pS, int dimArray, int dim)
        {
            double* pTa = pS + dim * dimArray;
            for (double* pT = pS; pT != pTa; ++pT)
            {
                *pT = 0.0;
            }

            int dp = dimArray + 1;
            double* pT2 = pS;
            double* pT2_CompEnd = pS + dp * dim;
            for (; pT2 != pT2_CompEnd; pT2 += dp)
            {
                *pT2 = 1.0; // t[i, i] = 1.0;
            }
        }

        /// <summary>
        /// Swaps column k of A with column k + dIndex over UseDimI rows (pA0k is A[0,k]). When R is
        /// usable, it also swaps rows k and k + dIndex of R over UseDimJ entries, so the column
        /// permutation of A is matched in R.
        /// </summary>
        private unsafe void UnsafeSwapR(double* pA0k, double* pRk0, int dIndex)
        {
            double* pA0l = pA0k + dIndex;
            double* pA_End = pA0k + UseDimI * _dim_j_limit;
            while (pA0k != pA_End)
            {
                double tmp = *pA0k;
                *pA0k = *pA0l;
                *pA0l = tmp;
                pA0k += _dim_j_limit;
                pA0l += _dim_j_limit;
            }

            if (this.UseableR)
            {
                double* pRl0 = pRk0 + dIndex * _dim_j_limit;
                double* pR_End = pRk0 + UseDimJ;
                while (pRk0 != pR_End)
                {
                    double tmp = *pRk0;
                    *pRk0 = *pRl0;
                    *pRl0 = tmp;
                    ++pRk0;
                    ++pRl0;
                }
            }
        }

        /// <summary>
        /// Swaps row k of A with row k + dIndex over UseDimJ entries and, when L is usable, columns
        /// k and k + dIndex of L over UseDimI rows.
        /// </summary>
        private unsafe void UnsafeSwapL(double* pAk0, double* pL0k, int dIndex)
        {
            double* pAl0 = pAk0 + dIndex * _dim_j_limit;
            double* pA_End = pAk0 + UseDimJ;
            while (pAk0 != pA_End)
            {
                double tmp = *pAk0;
                *pAk0 = *pAl0;
                *pAl0 = tmp;
                ++pAk0;
                ++pAl0;
            }

            if (this.UseableL)
            {
                double* pL0l = pL0k + dIndex;
                double* pL_End = pL0k + UseDimI * _dim_i_limit;
                while (pL0k != pL_End)
                {
                    double tmp = *pL0k;
                    *pL0k = *pL0l;
                    *pL0l = tmp;
                    pL0k += _dim_i_limit;
                    pL0l += _dim_i_limit;
                }
            }
        }

        /// <summary>
        /// Makes two pivoted Householder passes along the diagonal, one with column reflections and
        /// one with row reflections. Each swaps a later column or row into place when the remaining
        /// segment at the pivot is too small.
        /// </summary>
        private unsafe void UnsafeQQDecompositionWithSwapingImpl(double* pA, double* pL, double* pR, double* pH, double* pu)
        {
            int dim = this.UseDimMin;
            for (int left_f = 0; left_f < 2; ++left_f)
            {
                // The test is true when (UseDimI > UseDimJ) equals (left_f == 0). A tall matrix
                // gets the column pass first and the row pass second; any other shape gets the
                // reverse order.
                if (!((UseDimI > UseDimJ) ^ (left_f == 0)))
                {
                    double* pAij = pA;
                    double* pL0i = pL;
                    double* pRj0 = pR;
                    for (int i = dim, row_i = 0; row_i < i; ++row_i)
                    {
                        // The returned value replaces the loop bound: it stays i on success and
                        // becomes row_i on failure, which ends the pass.
                        i = this.UnsafeLeftTransformImpl(pAij, pL0i, pRj0, pH, pu, row_i, row_i, i, true);
                        // The three pointers step to the next pivot together: A's next diagonal
                        // entry, R's next row and L's next column.
                        pAij += _dim_j_limit + 1; // A[row_i + 1, row_i + 1];
                        pRj0 += _dim_j_limit;
                        pL0i++;
                    }
                }
                else
                {
                    double* pAij = pA;
                    double* pL0i = pL;
                    double* pRj0 = pR;
                    for (int j = dim, col_j = 0; col_j < j; ++col_j)
                    {
                        j = this.UnsafeRightTransformImpl(pAij, pL0i, pRj0, pH, pu, col_j, col_j, j, true);
                        pAij += _dim_j_limit + 1; // A[col_j + 1, col_j + 1];
                        pRj0 += _dim_j_limit;
                        pL0i++;
                    }
                }
            }
        }

        /// <summary>
        /// Alternates a column reflection at A[row_i,row_i] with a row reflection starting at
        /// A[row_i,row_i+1], which leaves A upper bidiagonal. It returns UseDimMin minus the number
        /// of column steps whose segment was below Threashould, and callers use this as the rank.
        /// </summary>
        private unsafe int UnsafeUpperDoubleDiagonalDecompositionImpl(double* pA, double* pL0, double* pR, double* pH0, double* pu)
        {
            int dim = this.UseDimMin;

            double* pAij = pA;
            double* pL0i = pL0;
            double* pRj0 = pR;
            int k = dim;
            for (int row_i = 0; row_i < dim; ++row_i)
            {
                // Without pivoting, a failed step returns row_i − 1, which is below dim, so each
                // failure lowers k by one. Example: dim = 3 with one small column gives k = 2.
                if (this.UnsafeLeftTransformImpl(pAij, pL0i, pRj0, pH0, pu, row_i, row_i, dim, false) < dim)
                {
                    --k;
                }
                pRj0 += _dim_j_limit;
                // pAij now sits on A[row_i,row_i+1] and pRj0 on R[row_i+1,0]. The row reflection
                // therefore starts one column right of the diagonal and leaves the row's norm in
                // the superdiagonal entry.
                pAij++;

                // Right transform
                if (row_i + 1 < UseDimJ)
                    this.UnsafeRightTransformImpl(pAij, pL0i, pRj0, pH0, pu, row_i, row_i + 1, dim, false);

                pAij += _dim_j_limit;
                pL0i++;
            }

            return k;
        }

        /// <summary>
        /// Runs the extended QR path: identity L and R, an optional pivoted pass when CheckRank is
        /// set, bidiagonalization, then reflection sweeps over diagonal segments. These continue
        /// until the superdiagonal entries fall below Threashould or the iteration budget is spent.
        /// IterationResult stays −1 until the loop ends and then holds the count; the return value
        /// is the rank from the first bidiagonalization.
        /// </summary>
        private unsafe int UnsafeSvdExtendedQRMethodCore(
            double* pA, double* pL, double* pR, double* pH, double* pu)
        {
            this.IterationResult = -1;

            // Initialize
            if (UseableL) UnsafeInitialize(pL, _dim_i_limit, UseDimI);
            if (UseableR) UnsafeInitialize(pR, _dim_j_limit, UseDimJ);

            if ((Method & SingularValueDecompositionMethod.CheckRank) != 0)
                this.UnsafeQQDecompositionWithSwapingImpl(pA, pL, pR, pH, pu);

            int rank = this.UnsafeUpperDoubleDiagonalDecompositionImpl(pA, pL, pR, pH, pu);
            // ここから斜めの二重対角行列化された行列

            int dimMin = this.UseDimMin;
            int dimMinLimit = dimMin - 1;

            // Adding shift moves one step along A's diagonal.
            int shift = _dim_j_limit + 1;

            #region Max Iteration Loop. Main loop of decomposition.
            int len1 = 0;
            // The segment covers diagonal indices len1 through len2Limit, capped by the rank and
            // by UseDimMin − 1. Example: UseDimMin = 4 and rank 4 give 3, so superdiagonal entries
            // A[0,1] through A[2,3] are checked.
            int len2Limit = Math.Min(rank, dimMinLimit);
            int iterativeCount = 0;

            // _for_sort is used here as a stack of (start, end) segment pairs, with distance as
            // its top.
            _for_sort = _for_sort ?? new int[DimMin];

            double* pAii = pA;
            // pAii and pAii2 point at A[len1,len1] and A[len2Limit,len2Limit], the ends of the
            // current segment. pLl_i is L's column len1 and pLl_j is R's row len1.
            double* pAii2 = pA + len2Limit * shift;
            double* pLl_i = pL, pLl_j = pR;
            var distance = 0;
            int maxIteration = this.MaxIteration;
            int innerIteration = this.InnerIteration;

            bool squareGivens = !((Method & SingularValueDecompositionMethod.SquareGivensRotation) == 0);
            // reduceIterRank is true when ReduceIterationalRank is not set. In that mode the
            // segment counts as converged only when every superdiagonal entry is below
            // Threashould, and no segments are pushed.
            bool reduceIterRank = (Method & SingularValueDecompositionMethod.ReduceIterationalRank) == 0;

            // Unlike the Jacobi delegate, a negative MaxIteration makes this loop not run at all.
            while (iterativeCount < maxIteration)
            {
                bool nextRankReduction = true;
                // The scan starts at A[len2Limit − 1, len2Limit] and moves up the superdiagonal.
                // Its stop mark A[len1 − 1, len1] is only compared, never read.
                double* pAxx2_results = pAii2 - _dim_j_limit;
                double* pAxx_results = pAii - _dim_j_limit;
                if (reduceIterRank)
                {
                    for (; pAxx2_results != pAxx_results;
                        pAxx2_results -= shift)
                    {
                        if (Math.Abs(*pAxx2_results) >= Threashould)
                        {
                            nextRankReduction = false;
                            break;
                        }
                    }
                }
                else
                {
                    // Scanning from the bottom, the first small entry splits the segment. If no
                    // entry is small, the last comparison leaves nextRankReduction false; an empty
                    // range leaves it true.
                    for (; pAxx2_results != pAxx_results;
                        pAxx2_results -= shift)
                    {
                        nextRankReduction = Math.Abs(*pAxx2_results) < Threashould;
                        if (nextRankReduction)
                        {
                            // dist is m − len1 for the small entry A[m − 1, m]. Example: len1 = 0,
                            // len2Limit = 4, and a small A[2,3] found after a large A[3,4] give m
                            // = 3, which pushes (0, 2) and then (3, 4).
                            var dist = (int)(pAxx2_results - pAxx_results) / shift;
                            var m = len1 + dist;
                            // Additional diagonal-sorting
                            if (1 < dist)
                            {
                                // For sending Givens rotation L[len1, m - 1]
                                _for_sort[distance++] = len1;
                                _for_sort[distance++] = m - 1;
                            }
                            // Restart(L[m, len2] remaining).
                            if (m < len2Limit)
                            {
                                // For sending Givens rotation L[m, len2].
                                _for_sort[distance++] = m;
                                _for_sort[distance++] = len2Limit;
                            }
                            break;
                        }
                    }
                }

                if (nextRankReduction)
                {
                    // With fewer than two stack entries no segment is pending, so the iteration is
                    // finished.
                    if (distance < 2) break;

                    // Pops in reverse push order, end index first and then start, so the most
                    // recently pushed segment is processed next.
                    len2Limit = _for_sort[--distance];
                    len1 = _for_sort[--distance];

                    // Recompute L[len1, len2]...
                    pAii2 = pA + len2Limit * shift;
                    pAii = pA + len1 * shift;
                    pLl_i = pL + len1;
                    pLl_j = pR + len1 * _dim_j_limit;

                    // With SquareGivensRotation, a 2x2 segment gets one in-place block rotation,
                    // counted as one iteration. In either case control returns to the scan, which
                    // examines the popped segment next.
                    if (squareGivens)
                    {
                        if (len1 + 1 == len2Limit
                            && UnsafeGeneralGivensRotationLocal(
                            pAii, pAii + 1, pLl_i, pLl_j))
                        {
                            len1 = len2Limit;
                            ++iterativeCount;
                        }
                        continue;
                    }
                    continue;
                }
                else
                {
                    // One call performs InnerIteration sweeps over the segment, so the budget is
                    // charged by that amount.
                    UnsafeTransformForDoubleDiagonal(pAii, pAii2,
                        pLl_i, pLl_j);

                    iterativeCount += innerIteration;
                }
                // A => A'
                // L => L * H
                // R => H * R
            }
            #endregion

            this.IterationResult = iterativeCount;

            // After the loop, A is bidiagonalized once more by Householder steps. The rank this
            // call reports is discarded, and the first one is returned.
            this.UnsafeUpperDoubleDiagonalDecompositionImpl(pA, pL, pR, pH, pu);

            return rank;
        }

        private unsafe void UnsafeTransformForDoubleDiagonal(
            double* pAxxMin,
            double* pAxxMax,
            double* pL0Min,
            double* pRMin0)
        {
            int dp = _dim_j_limit + 1;
            for (int innerIterCount = this.InnerIteration, iterativeCount = 0;
                iterativeCount < innerIterCount; ++iterativeCount)
            {
                // I. Apply Givens rotation
                double* pR = pRMin0;
                for (double* pAvq = pAxxMin; pAvq != pAxxMax;)
                {
                    // pApq and pApq2 are A[p,p] and A[p,p+1]; pAvq2 and pAvq3 are A[p+1,p] and
                    // A[p+1,p+1].
                    double* pApq = pAvq, pApq2 = pAvq + 1,
                        pAvq2 = pAvq + _dim_j_limit, pAvq3 = pAvq2 + 1;
                    double App = *pApq, Aqq = *pApq2;
                    double ApqAvq = App * App + Aqq * Aqq;
                    // A pair whose squared norm is below Threashould is skipped, but the R row
                    // pointer still advances so it stays aligned with p.
                    if (ApqAvq < Threashould)
                    {
                        pAvq += dp;
                        pR += _dim_j_limit;
                        continue;
                    }

                    int sign = Math.Sign(App);
                    if (sign == 0) sign = 1;

                    // Uses the same Householder construction as UnsafeLeftTransformImpl, for a
                    // vector of two entries.
                    double xNorm = -Math.Sqrt(ApqAvq) * sign; // 0.0 .. - or +
                    double vp = App - xNorm;
                    ApqAvq += vp * vp - App * App;
                    App -= xNorm;

                    // cos, cosNp and sinV are the entries H00, H11 and H01 = H10 of the 2x2
                    // reflector I − 2vvᵀ/|v|². Example: (App, Aqq) = (3, 4) gives xNorm = −5, v =
                    // (8, 4), |v|² = 80, cos = −0.6, cosNp = 0.6 and sinV = −0.8, mapping (3, 4)
                    // to (−5, 0).
                    double cos = 1.0 - 2.0 * App * App / ApqAvq;
                    double cosNp = 1.0 - 2.0 * Aqq * Aqq / ApqAvq;
                    double sinV = -2.0 * App * Aqq / ApqAvq;

                    *pAvq2 = *pAvq3 * sinV;
                    *pAvq3 = *pAvq3 * cosNp;
                    *pApq = xNorm;
                    *pApq2 = 0.0;

                    // Row p becomes (xNorm, 0). Row p+1 is written as (d·sinV, d·cosNp) with d =
                    // A[p+1,p+1], which is the reflector's result when A[p+1,p] is zero. Rows p
                    // and p+1 of R are then combined with the same coefficients.
                    if (this.UseableR)
                    {
                        for (double* pR2 = pR,
                            pR_EndY = pR + UseDimJ; pR2 != pR_EndY; ++pR2)
                        {
                            double* pR2y = pR2 + _dim_j_limit;
                            double x = *pR2;
                            *pR2 = cos * x + sinV * *pR2y;
                            *pR2y = sinV * x + cosNp * *pR2y;
                        }
                    }

                    // set next loop value
                    pAvq += dp;
                    pR += _dim_j_limit;
                }

                // II. Apply Householder's reflection
                for (double* pAvq = pAxxMin, pL0i = pL0Min;
                    pAvq != pAxxMax; )
                {
                    double* pApq = pAvq, pApq2 = pAvq + 1;
                    double* pAvq2 = pAvq + _dim_j_limit, pAvq3 = pAvq2 + 1;
                    double App = *pApq, Avq = *pAvq2;

                    double ApqAvq = App * App + Avq * Avq;

                    if (ApqAvq < Threashould)
                    {
                        pAvq += dp;
                        ++pL0i;
                        continue;
                    }

                    int sign = Math.Sign(App);
                    if (sign == 0) sign = 1;

                    double xNorm = -Math.Sqrt(ApqAvq) * sign; // 0.0 .. - or +
                    double vp = App - xNorm;
                    ApqAvq += vp * vp - App * App;
                    App -= xNorm;

                    double cos = 1.0 - 2.0 * App * App / ApqAvq;
                    double cosNp = 1.0 - 2.0 * Avq * Avq / ApqAvq;
                    double sinV = -2.0 * App * Avq / ApqAvq;

                    *pApq2 = *pAvq3 * sinV;
                    *pAvq3 = *pAvq3 * cosNp;
                    *pApq = xNorm;
                    *pAvq2 = 0.0;

                    // Columns p and p+1 of L sit one entry apart in each row and get the same
                    // coefficients over UseDimI rows.
                    if (this.UseableL)
                    {
                        for (double* pR2 = pL0i,
                            pL_End = pL0i + UseDimI * _dim_i_limit;
                            pR2 != pL_End;)
                        {
                            double* pR2y = pR2 + 1;
                            double x = *pR2;
                            *pR2 = cos * x + sinV * *pR2y;
                            *pR2y = sinV * x + cosNp * *pR2y;
                            pR2 += _dim_i_limit;
                        }
                    }

                    pAvq += dp;
                    ++pL0i;
                }
            }
        }

        /// <summary>
        /// First overwrites rows 0..rank−1 of A with R's rows divided by A's diagonal. It then
        /// replaces each column of A, over UseDimI rows, with the first rank columns of L times
        /// that column, so A ends as L·diag(1/σ)·R restricted to the first rank indices. A zero
        /// among those diagonal entries turns its row into infinities or NaNs.
        /// </summary>
        private unsafe void UnsafeTransposeForGeneralInverseCore(int rank,
            double* pA, double* pL, double* pR, double* pu)
        {
            int dp = _dim_j_limit + 1;
            double* pAxx = pA, pAxx_Max = pA + dp * rank;
            double* pA2 = pA;
            double* pR2 = pR;
            // calc: lambda^(-1) * R(transpose)
            for (; pAxx != pAxx_Max; pAxx += dp)
            {
                // diag is read before row k of A is overwritten with the scaled row of R. Later
                // rows keep their own diagonal entries until their turn.
                double diag = 1.0 / *pAxx;
                double* pA2_e = pA2 + UseDimJ;
                for (double* pA2n = pA2, pR2n = pR2;
                    pA2n != pA2_e; ++pA2n, ++pR2n)
                {
                    *pA2n = diag * *pR2n;
                }

                pA2 += _dim_j_limit;
                pR2 += _dim_j_limit;
            }

            // pu buffers the new column because rows 0..rank−1 of that column are still being read
            // while it is computed. Each column depends only on itself, so it can be replaced
            // right away.
            double* pLu_Max = pu + UseDimI;
            for (double* pAij = pA, pAij_L = pA + UseDimJ;
                pAij != pAij_L; ++pAij)
            {
                double* pLku = pL;
                for (double* pAlu = pu; pAlu != pLu_Max; ++pAlu)
                {
                    *pAlu = 0;
                    for (double* pAij2 = pLku, pA2i = pAij,
                        pAij2e = pA2i + rank * _dim_j_limit;
                        pA2i != pAij2e;
                        ++pAij2, pA2i += _dim_j_limit)
                    {
                        *pAlu = *pAlu + *pAij2 * *pA2i;
                    }
                    pLku += _dim_i_limit;
                }

                for (double* pAij2 = pAij, pLu2 = pu;
                    pLu2 != pLu_Max; ++pLu2)
                {
                    *pAij2 = *pLu2; // matrix copy
                    pAij2 += _dim_j_limit;
                }
            }
        }

        /// <summary>
        /// Runs only when IterationResult is non-negative. Each step is gated by its own Method
        /// flag: flipping negative diagonal values, clearing everything except the diagonal, and
        /// sorting the diagonal with matching swaps in L and R.
        /// </summary>
        private unsafe void UnsafeSvdFinalize(
            double* pA, double* pL, double* pR, double* pu)
        {
            if (this.IterationResult >= 0)
            {
                int dim = this.UseDimMin;
                int dp = _dim_j_limit + 1;
                double* pA_dpEnd = pA + dp * dim;

                // make all eigens non-negative..
                if (this.UseableR && (Method & SingularValueDecompositionMethod.PositiveEigen) != 0)
                    UnsafeEigenAbs(pA, pA_dpEnd, pR);
                // SetZero saves the UseDimMin diagonal entries in pu, zeroes all UseDimI rows of A
                // including stride padding, then writes the diagonal back.
                if ((Method & SingularValueDecompositionMethod.SetZero) != 0)
                {
                    double* pu2 = pu;
                    for (double* pA2 = pA; pA2 != pA_dpEnd; pA2 += dp, ++pu2)
                    {
                        *pu2 = *pA2;
                    }
                    for (double* pA2 = pA,
                        pA2e = pA + _dim_j_limit * UseDimI; pA2 != pA2e; ++pA2)
                    {
                        *pA2 = 0.0;
                    }
                    pu2 = pu;
                    for (double* pA2 = pA; pA2 != pA_dpEnd; pA2 += dp, ++pu2)
                    {
                        *pA2 = *pu2;
                    }
                }

                #region Sort
                // Sorting requires both L and R, because each move swaps rows and columns of A
                // together with L's columns and R's rows.
                if (this.UseableL && this.UseableR && (Method & SingularValueDecompositionMethod.SortEigen) != 0)
                {
                    UnsafeEigenSort(pA, pL, pR);
                }
                #endregion
            }
        }

        /// <summary>
        /// Makes the diagonal non-negative by flipping the sign of column k of A (A[k,k] and, for k
        /// &gt; 0, A[k−1,k]) together with row k of R. For an upper bidiagonal A this leaves the
        /// product A·R unchanged.
        /// </summary>
        private unsafe void UnsafeEigenAbs(double* pA,
            double* pAMax, double* pR)
        {
            int dp = _dim_j_limit + 1;
            double* pA1 = pA, pR1 = pR;

            // The first diagonal entry has no superdiagonal entry above it, so it is handled
            // before the loop.
            if (pA1[0] < 0.0)
            {
                pA1[0] *= -1.0;
                double* pR1Col = pR1,
                    pR1Col_End = pR1Col + UseDimJ;
                for (; pR1Col != pR1Col_End; ++pR1Col)
                {
                    *pR1Col *= -1.0;
                }
            }

            pA1 += dp;
            pR1 += _dim_j_limit;
            for (; pA1 != pAMax; pA1 += dp)
            {
                if (pA1[0] < 0.0)
                {
                    pA1[0] *= -1.0;
                    // For k > 0 the superdiagonal entry in the same column is flipped too, which
                    // completes the column sign change.
                    pA1[-_dim_j_limit] *= -1.0;
                    double* pR1Col = pR1,
                        pR1Col_End = pR1Col + UseDimJ;
                    while (pR1Col != pR1Col_End)
                    {
                        *pR1Col *= -1.0;
                        ++pR1Col;
                    }
                }

                pR1 += _dim_j_limit;
            }
        }

        /// <summary>
        /// Drives the merge sort one comparison at a time. Each call returns a pair of indices
        /// whose diagonal entries are compared here, and the outcome goes to the next call until
        /// the returned pair is no longer valid. The resulting order is then turned into swap pairs
        /// and applied to A, L and R.
        /// </summary>
        private unsafe void UnsafeEigenSort(double* pA, double* pL, double* pR)
        {
            // sorts is the same array as _for_sort4, so the swap pairs written through sorts are
            // the ones read back below.
            Indexes2[] sorts = InitializeForSort(DimMin);

            int dim = this.UseDimMin;
            int dp = _dim_j_limit + 1;
            int dimToSwapCount;
            fixed (int* pi = _for_sort, pQ = _for_sort2, pu = _for_sort3)
            {
                int* pi2 = pi, pQ2 = pQ;
                var result = MatrixCalculatorCoreArray.UnsafeIndexMergeSortCore(dim,
                    pi, pQ, pu);
                for (; result.IsValid; )
                {
                    bool flag = pA[result.I * dp] < pA[result.J * dp];
                    result = MatrixCalculatorCoreArray.UnsafeIndexMergeSortCore(dim,
                        &pi2, &pQ2, pu, flag);
                }
            }

            // Only the first dimToSwapCount pairs are meaningful; the array may be longer.
            dimToSwapCount = MatrixCalculatorCoreArray.UnsafeSwapOrderIndexesToValues(
                dim, sorts, _for_sort);

            fixed (Indexes2* pI3 = _for_sort4)
            {
                Indexes2* pI3_Compare = pI3 + dimToSwapCount;
                for (Indexes2* pI3_ok = pI3; pI3_ok != pI3_Compare; ++pI3_ok)
                {
                    UnsafeSwapL(pA + pI3_ok->I * _dim_j_limit, pL + pI3_ok->I, pI3_ok->J - pI3_ok->I);
                    UnsafeSwapR(pA + pI3_ok->I, pR + pI3_ok->I * _dim_j_limit, pI3_ok->J - pI3_ok->I);
                }
            }
        }

        /// <summary>
        /// When the masked Method equals QRShiftMethod or ExtendedJacobiMethod, the decomposition
        /// delegate is built once here and run on every call, and its result goes to
        /// GeneralInverseTransposeQRShiftMethod. Any other value returns
        /// GeneralInverseTransposeExtendedQRMethod directly as a method group.
        /// </summary>
        public sealed override Func<int> GeneralInverseTranspose()
        {
            switch (Method & SingularValueDecompositionMethod.QRShiftMethod)
            {
                case SingularValueDecompositionMethod.QRShiftMethod:
                case SingularValueDecompositionMethod.ExtendedJacobiMethod:
                    Func<int> svd = SingularValueDecomposition();
                    return delegate { return GeneralInverseTransposeQRShiftMethod(svd()); };
            }
            return GeneralInverseTransposeExtendedQRMethod;
        }
    }
}
