using System;

namespace PelsaVan.Numerics.Matrixes
{
    partial class MatrixDecomposerUnsafe
    {
        /// <summary>変換元の行列 A</summary>
        private double[,] A { get { return this._A; } }
        /// <summary>左行列 L (未設定なら null)</summary>
        private double[,] L { get { return this._L; } }
        /// <summary>右行列 R (未設定なら null)</summary>
        private double[,] R { get { return this._R; } }
        /// <summary>対角化に使う行数・列数の小さい方</summary>
        private int UseDimMinI { get { return this.UseDimMin; } }

        /// <summary>
        /// L and R are reset to the identity over the used rows and columns.
        /// </summary>
        private unsafe void UnsafeInitializeLR(double* pL, double* pR)
        {
            if (UseableL) UnsafeInitialize(pL, _dim_i_limit, UseDimI);
            if (UseableR) UnsafeInitialize(pR, _dim_j_limit, UseDimJ);
        }

        /// <summary>
        /// Column-pivoted QR: left reflections column by column. Returns the rank reached.
        /// </summary>
        private unsafe int UnsafeQRDecompositionImpl(double* pA, double* pL, double* pR, double* pH, double* pu)
        {
            double* pAij = pA;
            double* pL0i = pL;
            double* pRj0 = pR;
            int i = this.UseDimMin;
            for (int row_i = 0; row_i < i; ++row_i)
            {
                i = this.UnsafeLeftTransformImpl(pAij, pL0i, pRj0, pH, pu, row_i, row_i, i, true);
                pAij += _dim_j_limit + 1;
                pRj0 += _dim_j_limit;
                pL0i++;
            }
            return i;
        }

        /// <summary>
        /// Row-pivoted LQ: right reflections row by row. Returns the rank reached.
        /// </summary>
        private unsafe int UnsafeLQDecompositionImpl(double* pA, double* pL, double* pR, double* pH, double* pu)
        {
            double* pAij = pA;
            double* pL0i = pL;
            double* pRj0 = pR;
            int j = this.UseDimMin;
            for (int col_j = 0; col_j < j; ++col_j)
            {
                j = this.UnsafeRightTransformImpl(pAij, pL0i, pRj0, pH, pu, col_j, col_j, j, true);
                pAij += _dim_j_limit + 1;
                pRj0 += _dim_j_limit;
                pL0i++;
            }
            return j;
        }

        public sealed override unsafe int QRDecomposition()
        {
            fixed (double* pA = A, pL = L, pR = R, pH = _H, pu = _u)
            {
                UnsafeInitializeLR(pL, pR);
                return UnsafeQRDecompositionImpl(pA, pL, pR, pH, pu);
            }
        }

        public sealed override unsafe int LQDecomposition()
        {
            fixed (double* pA = A, pL = L, pR = R, pH = _H, pu = _u)
            {
                UnsafeInitializeLR(pL, pR);
                return UnsafeLQDecompositionImpl(pA, pL, pR, pH, pu);
            }
        }

        public sealed override unsafe int UpperDoubleDiagonalDecomposition()
        {
            fixed (double* pA = A, pL = L, pR = R, pH = _H, pu = _u)
            {
                UnsafeInitializeLR(pL, pR);
                if ((Method & SingularValueDecompositionMethod.CheckRank) != 0)
                    this.UnsafeQQDecompositionWithSwapingImpl(pA, pL, pR, pH, pu);
                return this.UnsafeUpperDoubleDiagonalDecompositionImpl(pA, pL, pR, pH, pu);
            }
        }

        public sealed override unsafe int SvdExtendedQRMethod()
        {
            fixed (double* pA = A, pL = L, pR = R, pH = _H, pu = _u)
            {
                int rank = this.UnsafeSvdExtendedQRMethodCore(pA, pL, pR, pH, pu);
                this.UnsafeSvdFinalize(pA, pL, pR, pu);
                return rank;
            }
        }

        /// <summary>
        /// Runs around the Jacobi sweep. Before it (IterationResult &lt; 0) this does the
        /// preliminary reduction: with CheckRank the pivoted QR/LQ pass and the bidiagonal
        /// reduction, and for a non-square used block the bidiagonal reduction alone. After it,
        /// the singular values are finalized. Returns the rank reached.
        /// </summary>
        private unsafe int UnsafeLowerDecomposition(double[,] a)
        {
            fixed (double* pA = a, pL = L, pR = R, pH = _H, pu = _u)
            {
                if (this.IterationResult < 0)
                {
                    if ((Method & SingularValueDecompositionMethod.CheckRank) != 0)
                    {
                        this.UnsafeQQDecompositionWithSwapingImpl(pA, pL, pR, pH, pu);
                        return this.UnsafeUpperDoubleDiagonalDecompositionImpl(pA, pL, pR, pH, pu);
                    }
                    if (this.UseDimI != this.UseDimJ)
                        return this.UnsafeUpperDoubleDiagonalDecompositionImpl(pA, pL, pR, pH, pu);
                    return this.UseDimMin;
                }
                this.UnsafeSvdFinalize(pA, pL, pR, pu);
                return this.UseDimMin;
            }
        }

        /// <summary>
        /// Overwrites A, which holds the decomposed Σ, with L·Σ⁺·R over the first rank singular
        /// values: the transpose of the generalized inverse. Returns rank.
        /// </summary>
        private unsafe int GeneralInverseTransposeQRShiftMethod(int rank)
        {
            Checker.StateTrue(this.UseableL);
            Checker.StateTrue(this.UseableR);
            fixed (double* pA = A, pL = L, pR = R, pu = _u)
            {
                this.UnsafeTransposeForGeneralInverseCore(rank, pA, pL, pR, pu);
            }
            return rank;
        }

        /// <summary>
        /// Decomposes by the extended QR method and overwrites A with the transpose of the
        /// generalized inverse. Returns the rank.
        /// </summary>
        private unsafe int GeneralInverseTransposeExtendedQRMethod()
        {
            Checker.StateTrue(this.UseableL);
            Checker.StateTrue(this.UseableR);
            int rank = this.SvdExtendedQRMethod();
            return this.GeneralInverseTransposeQRShiftMethod(rank);
        }
    }
}
