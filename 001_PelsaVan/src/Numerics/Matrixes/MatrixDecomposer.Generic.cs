/*
 * Decomposes a matrix held by the base class as _A, with optional left and right accumulators _L
 * and _R, using Householder reflections and 2x2 rotations, with all arithmetic routed through a
 * generic function set so that T may be real or complex. The public entry points for QR, LQ, upper
 * bidiagonal reduction, the three SVD variants and the general inverse transpose reset L and R to
 * identity where they call Initialize, reduce A with LeftTransformImpl and RightTransformImpl, and
 * then, for the SVD variants, iterate toward a diagonal. SvdFinalize then takes absolute values,
 * sorts and zeroes off-diagonal entries as the Method flags ask. The work buffers _u and _H are
 * overwritten by most steps, so calls on one instance must not overlap. The nested ForArray wraps
 * a T[,] and hands its decomposition calls to an inner instance after SetToImpl copies its
 * settings across.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// Works directly on an IEditableMatrix&lt;T&gt;, taking the base dimensions from A itself.
    /// </summary>
    internal sealed class MatrixDecomposer<T> : MatrixDecomposer<IEditableMatrix<T>, T>
    {
        /// <summary>要素の演算</summary>
        private readonly OperationInfo<T>.FunctionsSet _f;
        /// <summary>複素共役 (共役の無い型では値そのもの)</summary>
        private readonly Func<T, T> _cnjg;
        /// <summary>ハウスホルダー変換のベクトル、特異値の作業領域</summary>
        private readonly T[] _u;
        /// <summary>ハウスホルダー行列</summary>
        private readonly T[,] _H;
        /// <summary>並べ替えの作業配列。初めて使う時に作られる。</summary>
        private Int32[] _for_sort;

        public MatrixDecomposer(IEditableMatrix<T> A)
            : base(A.DimI, A.DimJ, A)
        {
            this._f = OperationInfo.GetFunctions<T>(true, true, false, false);
            this._cnjg = OperationInfo.Func<T>.NullOrConjugate ?? (value => value);
            // Sized to DimMax because it holds either a column slice (up to DimI) or a row slice
            // (up to DimJ), indexed by absolute row or column number rather than by offset from
            // the pivot.
            this._u = new T[this.DimMax];
            // Indexed with absolute indices from the pivot up to UseDimI or UseDimJ, so only the
            // lower-right block is valid after each transform.
            this._H = new T[this.DimMax, this.DimMax];
        }

        #region Private: Matrix Library
        protected sealed override Int32 GetDimI(IEditableMatrix<T> mat)
        {
            return mat.DimI;
        }

        protected sealed override Int32 GetDimJ(IEditableMatrix<T> mat)
        {
            return mat.DimJ;
        }

        /// <summary>
        /// 2重対角等を回転させ
        /// このあと簡単に対角化できるようにするためのもの
        /// </summary>
        private Boolean GivensAngle(
            ref T a00, ref T a01, ref T a10, ref T a11, ref Boolean swapRowWithL,
            out T cosR, out T sinR, out T cosL, out T sinL)
        {
            // abare00 and abare10 are the two cross terms of the 2x2 block [a00 a01; a10 a11]. The
            // sign of their product selects the case: zero gives identity rotations, negative
            // makes the method return true, and rows are swapped only when the caller asked for a
            // swap and the product is not negative.
            T abare00 = _f.add(_f.mul(a10, a00), _f.mul(a01, a11));
            T abare10 = _f.add(_f.mul(a10, a11), _f.mul(a01, a00));

            Int32 re = _f.Info.Compare(_f.mul(abare00, abare10), _f.x0);
            if (swapRowWithL && re >= 0)
            {
                TypeInference.Swap(ref a00, ref a10);
                TypeInference.Swap(ref a01, ref a11);
            }
            else
            {
                // The ref flag is cleared when no swap happens, so on return it records whether
                // the rows were actually exchanged.
                swapRowWithL = false;
            }

            if (re != 0)
            {
                // When re != 0 both cross terms are non-zero, so the divisions below cannot divide
                // by zero; they are doubled to give the 2*x denominators.
                abare00 = _f.mul(abare00, this._f.p2);
                abare10 = _f.mul(abare10, this._f.p2);

                // cosR,sinR
                {
                    // tanr + sec and tanr - sec are tangents whose product is -1 (tanr² - sec² =
                    // -1), and mapping each through 1/sqrt(1+t²) gives a non-negative cos/sin pair
                    // with cosR² + sinR² = 1. Example: tanr = 0.75 gives sec = 1.25, t = 2 and
                    // -0.5, cosR ≈ 0.447 and sinR ≈ 0.894.
                    T tanr = _f.div(_f.add(
                            _f.sub(_f.mul(a00, a00), _f.mul(a11, a11)),
                            _f.sub(_f.mul(a01, a01), _f.mul(a10, a10))),
                            abare00);
                    T sec = _f.sqrt(_f.add(this._f.p1, _f.mul(tanr, tanr)));

                    cosR = _f.add(tanr, sec);
                    sinR = _f.sub(tanr, sec);

                    cosR = _f.div(this._f.p1, _f.sqrt(_f.add(this._f.p1, _f.mul(cosR, cosR))));
                    sinR = _f.div(this._f.p1, _f.sqrt(_f.add(this._f.p1, _f.mul(sinR, sinR))));
                }

                // cosL,sinL
                {
                    // Same construction for the left side, with a00 and a11 exchanged in the
                    // numerator and the roles of sin and cos swapped, so the left angle comes from
                    // abare10.
                    T tanl = _f.div(_f.add(
                            _f.sub(_f.mul(a11, a11), _f.mul(a00, a00)),
                            _f.sub(_f.mul(a01, a01), _f.mul(a10, a10))),
                            abare10);
                    T sec = _f.sqrt(_f.add(this._f.p1, _f.mul(tanl, tanl)));

                    sinL = _f.add(tanl, sec);
                    cosL = _f.sub(tanl, sec);

                    sinL = _f.div(this._f.p1, _f.sqrt(_f.add(this._f.p1, _f.mul(sinL, sinL))));
                    cosL = _f.div(this._f.p1, _f.sqrt(_f.add(this._f.p1, _f.mul(cosL, cosL))));
                }
            }
            else
            {
                // Cross terms with a zero product: both rotations are the identity (cos 1, sin 0).
                cosR = this._f.p1;
                sinR = this._f.x0;

                cosL = this._f.p1;
                sinL = this._f.x0;
            }

            return re < 0;
        }

        private Boolean MulRotation(
            T a00, T a01, T a10, T a11,
            T cr, T sr, T cl, T sl,
            out T b00, out T b01, out T b10, out T b11)
        {
            // Produces B = [cl -sl; sl cl] * A * [cr sr; -sr cr] written out term by term. b00,
            // for example, is row (cl, -sl) of the left factor against column (cr, -sr) of the
            // right factor.
            b00 =
                _f.sub(
                    _f.sub(
                        _f.mul(_f.mul(cl, cr), a00),
                        _f.mul(_f.mul(cl, sr), a01)),
                    _f.sub(
                        _f.mul(_f.mul(sl, cr), a10),
                        _f.mul(_f.mul(sl, sr), a11)));

            b01 =
                _f.sub(
                    _f.add(
                        _f.mul(_f.mul(cl, sr), a00),
                        _f.mul(_f.mul(cl, cr), a01)),
                    _f.add(
                        _f.mul(_f.mul(sl, sr), a10),
                        _f.mul(_f.mul(sl, cr), a11)));

            b10 =
                _f.add(
                    _f.sub(
                        _f.mul(_f.mul(sl, cr), a00),
                        _f.mul(_f.mul(sl, sr), a01)),
                    _f.sub(
                        _f.mul(_f.mul(cl, cr), a10),
                        _f.mul(_f.mul(cl, sr), a11)));

            b11 =
                _f.add(
                    _f.add(
                        _f.mul(_f.mul(sl, sr), a00),
                        _f.mul(_f.mul(sl, cr), a01)),
                    _f.add(
                        _f.mul(_f.mul(cl, sr), a10),
                        _f.mul(_f.mul(cl, cr), a11)));

            // When the off-diagonal product is negative, negating the top row makes it positive
            // again. The returned flag tells the caller this sign change must also be folded into
            // the left transform (see GivensMatrixLeft).
            Boolean ret = _f.Info.Compare(_f.mul(b01, b10), _f.x0) < 0;
            if (ret)
            {
                b00 = _f.n(b00);
                b01 = _f.n(b01);
            }

            return ret;
        }

        private void GivensMatrixRight(
            T cr, T sr, T cr2, T sr2,
            out T rg00, out T rg10, out T rg01, out T rg11)
        {
            // Composes two right rotations by angle addition: rg00 = cos(a+b) and rg10 = sin(a+b),
            // with the usual antisymmetric off-diagonal.
            rg00 = _f.sub(_f.mul(cr, cr2), _f.mul(sr, sr2));
            rg10 = _f.add(_f.mul(sr, cr2), _f.mul(cr, sr2));

            rg01 = _f.n(rg10);
            rg11 = rg00;
        }

        private void GivensMatrixLeft(
            T cl, T sl, Boolean swap1, Boolean negate1,
            T cl2, T sl2, Boolean swap2, Boolean negate2,
            out T lg00, out T lg01, out T lg10, out T lg11)
        {
            // Starts from the first left rotation [cl sl; -sl cl] and applies the same column
            // negation and column swap that MulRotation and GivensAngle applied to the block. It
            // then multiplies by the second rotation [cl2 sl2; -sl2 cl2] and applies the second
            // pair of flags, giving one composite 2x2 left transform.
            T dela00 = cl;
            T dela01 = sl;
            T dela10 = _f.n(sl);
            T dela11 = cl;
            {
                // negate1 mirrors the top-row negation done in MulRotation; swap1 mirrors a row
                // exchange done in GivensAngle.
                if (negate1)
                {
                    dela00 = _f.n(dela00);
                    dela10 = _f.n(dela10);
                }
                if (swap1)
                {
                    TypeInference.Swap(ref dela00, ref dela01);
                    TypeInference.Swap(ref dela10, ref dela11);
                }
            }

            lg00 = _f.add(_f.mul(cl2, dela00), _f.mul(_f.n(sl2), dela01));
            lg01 = _f.add(_f.mul(sl2, dela00), _f.mul(cl2, dela01));
            lg10 = _f.add(_f.mul(cl2, dela10), _f.mul(_f.n(sl2), dela11));
            lg11 = _f.add(_f.mul(sl2, dela10), _f.mul(cl2, dela11));
            {
                if (negate2)
                {
                    lg00 = _f.n(lg00);
                    lg10 = _f.n(lg10);
                }
                if (swap2)
                {
                    TypeInference.Swap(ref lg00, ref lg01);
                    TypeInference.Swap(ref lg10, ref lg11);
                }
            }
        }

        /// <returns>成功したならtrue
        /// ランクの制限があったら制限位置より外側には回転しないので4x4行列が3x3行列として動くので失敗するときがある</returns>
        private Boolean GeneralGivensRotation(Int32 k, Int32 l, Boolean local)
        {
            // A rotation needs two distinct indices; k == l is reported as failure.
            if (k == l)
                return false;

            Boolean swapRowWithL = false;

            // Works on the 2x2 submatrix at rows and columns k and l only; the rest of A is
            // updated afterwards from the composed rotations.
            T a00 = _A[k, k];
            T a01 = _A[k, l];
            T a10 = _A[l, k];
            T a11 = _A[l, l];
            T cosR, sinR, cosL, sinL;
            // First pass: swapR receives whether the cross-term product was negative, and swapL
            // whether MulRotation had to negate a row.
            Boolean swapR = GivensAngle(ref a00, ref a01, ref a10, ref a11, ref swapRowWithL, out cosR, out sinR, out cosL, out sinL);
            Boolean swapL = MulRotation(a00, a01, a10, a11, cosR, sinR, cosL, sinL, out a00, out a01, out a10, out a11);

            if (swapRowWithL)
                // ローカルモードのとき、ここで失敗するとローカルの行列が破壊される。
                // このせいで失敗していいならここで失敗していいが、あてにしないほうが・・・
                return false;

            T cosR2, sinR2, cosL2, sinL2;
            // Second pass over the already rotated block refines it. swapR is passed by ref here,
            // so afterwards it records whether this second call really exchanged the rows.
            Boolean swapR2 = GivensAngle(ref a00, ref a01, ref a10, ref a11, ref swapR, out cosR2, out sinR2, out cosL2, out sinL2);
            Boolean swapL2 = MulRotation(a00, a01, a10, a11, cosR2, sinR2, cosL2, sinL2, out a00, out a01, out a10, out a11);

            // In local mode only the 2x2 block of A is written back, as needed when A is already
            // bidiagonal and k, l are neighbours; in non-local mode whole rows and columns of A
            // are rotated.
            if (local)
            {
                // 対角行列本体にも回転処理をする
                if (swapR2) { TypeInference.Swap(ref a00, ref a10); TypeInference.Swap(ref a01, ref a11); }
                _A[k, k] = a00;
                _A[k, l] = a01;
                _A[l, k] = a10;
                _A[l, l] = a11;

                if (this.UseableL)
                {
                    T leftGiven00, leftGiven01, leftGiven10, leftGiven11;
                    this.GivensMatrixLeft(cosL, sinL, swapR, swapL, cosL2, sinL2, swapR2, swapL2, out leftGiven00, out leftGiven01, out leftGiven10, out leftGiven11);
                    // Columns k and l of L are mixed with the composed left 2x2 matrix over all
                    // UseDimI rows.
                    for (Int32 i = 0; i < this.UseDimI; i++)
                    {
                        T a = _L[i, k];
                        T b = _L[i, l];
                        _L[i, k] = _f.add(_f.mul(leftGiven00, a), _f.mul(leftGiven10, b));
                        _L[i, l] = _f.add(_f.mul(leftGiven01, a), _f.mul(leftGiven11, b));
                    }
                }
                if (this.UseableR)
                {
                    T rightGiven00, rightGiven01, rightGiven10, rightGiven11;
                    this.GivensMatrixRight(cosR, sinR, cosR2, sinR2, out rightGiven00, out rightGiven01, out rightGiven10, out rightGiven11);
                    // Rows k and l of R are mixed with the composed right rotation over all
                    // UseDimJ columns.
                    for (Int32 i = 0; i < this.UseDimJ; i++)
                    {
                        T a = _R[k, i];
                        T b = _R[l, i];
                        _R[k, i] = _f.add(_f.mul(rightGiven00, a), _f.mul(rightGiven10, b));
                        _R[l, i] = _f.add(_f.mul(rightGiven01, a), _f.mul(rightGiven11, b));
                    }
                }
            }
            else
            {
                T leftGiven00, leftGiven01, leftGiven10, leftGiven11;
                this.GivensMatrixLeft(cosL, sinL, swapR, swapL, cosL2, sinL2, swapR2, swapL2, out leftGiven00, out leftGiven01, out leftGiven10, out leftGiven11);
                T rightGiven00, rightGiven01, rightGiven10, rightGiven11;
                this.GivensMatrixRight(cosR, sinR, cosR2, sinR2, out rightGiven00, out rightGiven01, out rightGiven10, out rightGiven11);

                // The right rotation mixes columns k and l of A; the left one below mixes rows k
                // and l with the same coefficients used for L's columns, so L and R follow exactly
                // what was done to A.
                for (Int32 i = 0; i < this.UseDimI; i++)
                {
                    T a = _A[i, k];
                    T b = _A[i, l];
                    _A[i, k] = _f.add(_f.mul(rightGiven00, a), _f.mul(rightGiven10, b));
                    _A[i, l] = _f.add(_f.mul(rightGiven01, a), _f.mul(rightGiven11, b));
                }
                for (Int32 i = 0; i < this.UseDimJ; i++)
                {
                    T a = _A[k, i];
                    T b = _A[l, i];
                    _A[k, i] = _f.add(_f.mul(leftGiven00, a), _f.mul(leftGiven10, b));
                    _A[l, i] = _f.add(_f.mul(leftGiven01, a), _f.mul(leftGiven11, b));
                }

                if (this.UseableL)
                {
                    for (Int32 i = 0; i < this.UseDimI; i++)
                    {
                        T a = _L[i, k];
                        T b = _L[i, l];
                        _L[i, k] = _f.add(_f.mul(leftGiven00, a), _f.mul(leftGiven10, b));
                        _L[i, l] = _f.add(_f.mul(leftGiven01, a), _f.mul(leftGiven11, b));
                    }
                }
                if (this.UseableR)
                {
                    for (Int32 i = 0; i < this.UseDimJ; i++)
                    {
                        T a = _R[k, i];
                        T b = _R[l, i];
                        _R[k, i] = _f.add(_f.mul(rightGiven00, a), _f.mul(rightGiven10, b));
                        _R[l, i] = _f.add(_f.mul(rightGiven01, a), _f.mul(rightGiven11, b));
                    }
                }
            }

            return true;
        }
        #endregion

        public sealed override Func<Int32> SvdExtendedJacobiMethod()
        {
            // These buffers are allocated once, outside the returned delegate, so every call of
            // the delegate reuses them.
            Queue<Indexes2> que_queue = new Queue<Indexes2>();
            Queue<Indexes2> que_queue2 = new Queue<Indexes2>();
            Indexes2[] ij = new Indexes2[Math.Max(0, (this.DimMin - 2) * 4 + 2)];
            // Room for every ordered off-diagonal pair (i, j) with i != j; slots beyond
            // UseDimMin's pairs are filled with Invalid on each call.
            Indexes2[] ijdonotleffet = new Indexes2[this.DimMin * (this.DimMin - 1)];
            // Orders valid pairs by descending |A[I,J]| and puts invalid pairs last, so sorted
            // arrays start with the largest off-diagonal entry.
            Comparison<Indexes2> comp = (a, b) =>
            {
                return a.IsValid && b.IsValid ? -this._f.Info.Compare(this._f.abs(this._A[a.I, a.J]), this._f.abs(this._A[b.I, b.J])) : a.IsValid ? -1 : b.IsValid ? 1 : 0;
            };

            return () =>
            {
                // UseDimMin is read when the delegate runs, so changes to the used dimensions
                // between calls take effect.
                Int32 dim_min = this.UseDimMin;
                Int32 ret = dim_min;


                // -1 marks an unfinished run; SvdFinalize does nothing while IterationResult is
                // negative.
                this.IterationResult = -1;

                // --- begin: prepair the diagonalization ---

                this.Initialize();

                // With CheckRank, pivoted QR/LQ reduction comes first and ret becomes the rank
                // left after bidiagonalization. A non-square matrix is bidiagonalized without
                // pivoting; a square one without CheckRank is rotated as it stands and ret stays
                // UseDimMin.
                if ((this.Method & SingularValueDecompositionMethod.CheckRank) != 0)
                {
                    this.QQDecompositionWithSwapingImpl();

                    ret = this.UpperDoubleDiagonalDecompositionImpl();
                }
                else if (this.UseDimI != this.UseDimJ)
                {
                    ret = this.UpperDoubleDiagonalDecompositionImpl();
                }

                // Reset because TypeInference.Sort below sorts the whole array, including slots
                // left over from a previous call.
                for (Int32 i = 0; i < ij.Length; i++)
                    ij[i] = Indexes2.Invalid;

                // Builds all ordered off-diagonal pairs of the leading dim_min block, then sorts
                // them so the queue starts with the largest entry.
                Int32 count = 0;
                for (Int32 i = 0; i < dim_min; i++)
                    for (Int32 j = 0; j < dim_min; j++)
                        if (i != j)
                            ijdonotleffet[count++] = new Indexes2(i, j);
                for (; count < ijdonotleffet.Length; count++)
                    ijdonotleffet[count] = Indexes2.Invalid;
                TypeInference.Sort(ijdonotleffet, comp);

                que_queue2.Clear();
                que_queue.Clear();
                // TakeWhile stops at the first invalid pair, which the sort has placed after every
                // valid one.
                foreach (Indexes2 pair in ijdonotleffet.TakeWhile(p => p.IsValid))
                    que_queue.Enqueue(pair);

                // --- end: prepair the diagonalization ---

                // --- begin: diagonalize process

                Int32 it;
                // Each iteration rotates the pair at the head of the queue, which is kept as the
                // largest remaining off-diagonal entry.
                for (it = 0; it < this.MaxIteration; it++)
                {
                    // ヤコビ法
                    if (que_queue.Count == 0)
                        break;
                    Indexes2 max = que_queue.Dequeue();
                    // The head is the largest remaining entry, so once it is below Threashould
                    // every other entry is too and the loop stops.
                    if (this._f.Info.Compare(this._f.abs(this._A[max.I, max.J]), this.Threashould) < 0)
                        break;
                    Boolean success = this.GeneralGivensRotation(max.I, max.J, false);

                    if (success)
                    {
                        que_queue2.Clear();
                        Int32 ij_index = 0;
                        while (que_queue.Count > 0)
                        {
                            Indexes2 clip = que_queue.Dequeue();
                            // maxの兄弟である回転軸をijに集め、それ以外をqueue2に避難させる
                            if (clip.I == max.I || clip.I == max.J
                                || clip.J == max.I || clip.J == max.J)
                            {
                                ij[ij_index++] = clip;
                            }
                            else
                            {
                                que_queue2.Enqueue(clip);
                            }
                        }
                        // The rotated pair itself goes into ij as well, since its entry also
                        // changed.
                        ij[ij_index] = max;

                        TypeInference.Sort(ij, comp);

                        // Refills que_queue from the two ordered sequences so that its head is
                        // again the largest entry.
                        foreach (Indexes2 clip in ij.Merge(que_queue2, (a, b) => comp(a, b) < 0))
                            que_queue.Enqueue(clip);
                    }
                    else
                    {
                        // continue.
                        que_queue.Enqueue(max);
                    }
                }

                // --- end: diagonalize process ---

                this.IterationResult = it;

                // --- begin: post process

                this.SvdFinalize();

                // Returns the rank from bidiagonalization when that ran, otherwise UseDimMin; the
                // iteration count is reported separately through IterationResult.
                return ret;

                // --- end: post process
            };
        }

        public sealed override Func<Int32> SvdQRsMethod()
        {
            // Ba and Bb keep the diagonal and superdiagonal of the bidiagonal matrix B, because A
            // is overwritten with BᵀB and later with its eigen-iteration, while the left vectors
            // still need B. LL collects the eigenvectors of BᵀB; Q is the per-step orthogonal
            // factor.
            T[] Ba = new T[this.DimMin];
            T[] Bb = new T[this.DimMin - 1];
            T[,] Q = new T[this.MaxDimI, this.MaxDimI];
            T[,] LL = new T[this.DimMin, this.DimMin];
            // Wrapping Q lets it be installed as MatrixL, so the Householder products made by
            // QRDecompositionImpl are written into Q.
            Matrix<T>.Generl.Array temp_Q = new Matrix<T>.Generl.Array(Q);

            return () =>
            {
                // The caller's L, R and used dimensions are saved here and restored in the finally
                // block, because the iteration below swaps them out.
                IEditableMatrix<T> temp_L = this.MatrixL;
                IEditableMatrix<T> temp_R = this.MatrixR;
                Int32 temp_use_dim_i = this.UseDimI;
                Int32 temp_use_dim_j = this.UseDimJ;
                Int32 dim;

                try
                {
                    // Prepair the SVD.
                    this.IterationResult = -1;
                    this.Initialize();
                    if ((this.Method & SingularValueDecompositionMethod.CheckRank) != 0)
                        this.QQDecompositionWithSwapingImpl();
                    // dim is the rank found by bidiagonalization; a rank of zero leaves nothing to
                    // iterate, and finally still restores the saved state.
                    dim = this.UpperDoubleDiagonalDecompositionImpl();
                    if (dim == 0)
                        return dim;

                    // 上2重対角成分を抜き出して計算が犯罪的な組体操しないようにする
                    Ba[0] = _A[0, 0];
                    // Copies B before A is overwritten, with superdiagonal entry i-1 stored in
                    // Bb[i-1].
                    for (Int32 i = 1; i < dim; i++)
                    {
                        Bb[i - 1] = _A[i - 1, i];
                        Ba[i] = _A[i, i];
                    }

                    // 対角化、対角でない部分を0にするために行う回転行列を対角項に混ぜる
                    T T = _A[0, 0];
                    // Overwrites the leading block with the tridiagonal BᵀB, using plain products.
                    // Example: B = [2 1; 0 3] gives A00 = 4, A01 = A10 = 2*1 = 2 and A11 = 9 + 1 =
                    // 10, which is [2 0; 1 3]*[2 1; 0 3].
                    T A_1_0 = T;
                    // T here is a local of type T that holds the previous diagonal entry of B as
                    // the loop walks down.
                    _A[0, 0] = this._f.mul(T, T);
                    for (Int32 i = 1; i < dim; i++)
                    {
                        A_1_0 = _A[i - 1, i];
                        _A[i, i - 1] = _A[i - 1, i] = _f.mul(T, A_1_0);
                        T = _A[i, i];
                        _A[i, i] = _f.add(_f.mul(T, T), _f.mul(A_1_0, A_1_0));
                    }

                    // Qの初期化
                    for (Int32 i = 0; i < dim; i++)
                    {
                        // LL starts as the identity and is multiplied by each step's Q,
                        // accumulating the eigenvectors of BᵀB.
                        for (Int32 j = 0; j < dim; j++)
                            LL[i, j] = this._f.x0;
                        LL[i, i] = this._f.p1;
                    }

                    // SVDの実行領域
                    {
                        // During the iteration the decomposer works only on the dim×dim block. R
                        // is disabled and L points at Q, so QRDecompositionImpl changes neither
                        // the caller's L nor R.
                        this.MatrixL = temp_Q;
                        this.MatrixR = null;
                        this.UseDimI = dim;
                        this.UseDimJ = dim;

                        // Fourth root of the threshold: an off-diagonal entry above it counts as
                        // large and ends the search early. Example: Threashould 1e-16 gives 1e-4.
                        T thre_num = this._f.sqrt(this._f.sqrt(this.Threashould));
                        T prev_thre = this._f.x0;
                        Int32 it = 0;
                        Int32 same_count = 0;
                        // Each pass is one shifted QR step A - sI = QR, A <- RQ + sI on the
                        // tridiagonal block.
                        for (; it < this.MaxIteration; it++)
                        {
                            Int32 i = -1;
                            Int32 j = -1;
                            T max = this.Threashould;
                            // Scans the superdiagonals d = 1, 2, ... from the bottom up for the
                            // largest entry above Threashould. Finding one above thre_num stops
                            // the scan at once (d = dim ends the outer loop as well) and selects
                            // its block for the shift.
                            for (Int32 d = 1; d < dim; d++)
                            {
                                for (Int32 p = dim - d - 1; p >= 0; p--)
                                {
                                    T target = this._f.abs(this._A[p, p + d]);
                                    if (this._f.Info.Compare(target, max) > 0)
                                    {
                                        max = target;
                                        i = p;
                                        j = p + d;
                                        if (this._f.Info.Compare(target, thre_num) > 0)
                                        {
                                            prev_thre = this._f.x0;

                                            // 一番大きい要素に関するシフトをすべきなブロックが見つかった。
                                            // こうするとより最適化が進む。ただし、何回か回すのを繰り返す。

                                            d = dim;
                                            break;
                                        }
                                    }
                                }
                            }

                            // prev_thre is reset to zero whenever a large entry is found, so
                            // same_count only grows while every entry is below thre_num and the
                            // largest one has not changed since the previous pass.
                            if (this._f.Info.Compare(prev_thre, max) != 0)
                            {
                                prev_thre = max;
                                same_count = 0;
                            }
                            else
                            {
                                // シフトをしているのだが、QRが収束しないことがある。
                                // 対角成分の整数部分を読み間違って2重対角行列の収束に失敗したときなど。
                                // それで繰り返し数が多かったら収束していない行列をシフトして吸収する、
                                // つまり無理やり収束させて終了する。
                                if (i >= 0)
                                {
                                    // When stalled, the shift block is forced to cycle through
                                    // positions. Example: dim = 5 gives j = 3, 2, 1, 3, ... for
                                    // same_count = 0, 1, 2, 3, with i = j + 1; for dim <= 2 it is
                                    // always j = 0, i = 1.
                                    j = dim > 2 ? dim - 2 - same_count % (dim - 2) : 0;
                                    i = j + 1;
                                }
                                // After more than InnerIteration stalled passes, adding
                                // MaxIteration pushes it past the limit. The loop ends and the
                                // reported IterationResult exceeds MaxIteration.
                                if (this.InnerIteration < ++same_count)
                                {
                                    it += this.MaxIteration; // こうすると今後、外側のループで終了条件になって終了する。
                                    break;
                                }
                            }

                            // No off-diagonal entry above Threashould remains, so the block has
                            // converged.
                            if (i < 0)
                                break;

                            T shift = this._f.x0;

                            // wilkinson shift.
                            // 実対称行列 or 複素エルミート行列なので
                            T a = this._A[i, i];
                            T b = this._A[j, j];
                            T c = this._f.mul(this._A[j, i], this._A[i, j]);
                            // Wilkinson shift: the eigenvalues of the 2x2 block are m ± sqrt(m² -
                            // (ab - c)) with m = (a+b)/2 and c the product of its off-diagonals.
                            // Example: a = 4, b = 10, c = 4 give m = 7 and m² - 36 = 13, so 10.606
                            // and 3.394, and 10.606 is chosen as closer to b.
                            T d_sqrt_el = this._f.div(
                                this._f.add(
                                    b,
                                    a),
                                this._f.p2);
                            T det_of_s_sqrt = this._f.sub(
                                this._f.mul(d_sqrt_el, d_sqrt_el),
                                this._f.sub(
                                    this._f.mul(b, a),
                                    c));
                            // A negative discriminant gives no real shift. i = -1 then tells the
                            // code after the QR step not to add a shift back; the loop still runs
                            // an unshifted step.
                            if (this._f.Info.Compare(det_of_s_sqrt, this._f.x0) < 0)
                            {
                                shift = this._f.x0;
                                i = -1;
                            }
                            else
                            {
                                det_of_s_sqrt = this._f.sqrt(det_of_s_sqrt);
                                T corner1 = this._f.add(d_sqrt_el, det_of_s_sqrt);
                                T corner2 = this._f.sub(d_sqrt_el, det_of_s_sqrt);

                                // どちらが固有値に近いか検査する
                                shift = this._f.Info.Compare(this._f.abs(this._f.sub(b, corner1)), this._f.abs(this._f.sub(b, corner2))) < 0 ? corner1 : corner2;

                                // Subtracting the shift from every diagonal entry makes the
                                // eigenvalue near the shift close to zero, so the QR step splits
                                // it off faster.
                                for (Int32 clip_t = 0; clip_t < dim; clip_t++)
                                {
                                    // シフトによって縮小するときの半径が小さくなるようにする
                                    // shiftに近い固有値はより小さくなる
                                    // 回転後に固有値を前の位置を考慮して並べ替えるが、このため回転させすぎないようにする。
                                    _A[clip_t, clip_t] = this._f.sub(_A[clip_t, clip_t], shift);
                                }
                            }
                            // Q must be the identity before each step because LeftTransformImpl
                            // multiplies its Householder factors into MatrixL, which is Q.
                            for (Int32 u = 0; u < dim; u++)
                            {
                                for (Int32 v = 0; v < dim; v++)
                                    Q[u, v] = this._f.x0;
                                Q[u, u] = this._f.p1;
                            }

                            // QRs: 正規直交化SVD分解
                            {
                                // QR分解
                                this.QRDecompositionImpl();

                                // Hausholder行列でAを変換する
                                // Rから(Q=E-2*u*(u*))A=Rが計算でき
                                // Qを求めるにはGTGがあるので各行毎に内積する。
                                for (Int32 A_i = 0; A_i < dim; A_i++)
                                {
                                    // After QRDecompositionImpl, A holds R. Each row of R is
                                    // multiplied by Q into the buffer _u before being written
                                    // back, since every new entry of the row needs the old row,
                                    // completing A <- RQ.
                                    for (Int32 R_j = 0; R_j < dim; R_j++)
                                    {
                                        T rij = this._f.x0;
                                        for (Int32 A_j = 0; A_j < dim; A_j++)
                                        {
                                            rij = this._f.add(rij,
                                                this._f.mul(
                                                _A[A_i, A_j],
                                                Q[A_j, R_j]));
                                        }
                                        this._u[R_j] = rij;
                                    }

                                    for (Int32 A_j = 0; A_j < dim; A_j++)
                                    {
                                        _A[A_i, A_j] = this._u[A_j];
                                    }
                                }

                                // LL <- LL*Q row by row, the same buffered pattern. It is skipped
                                // when the caller wants neither singular vector matrix.
                                if (temp_L != null || temp_R != null)
                                {
                                    for (Int32 L_i = 0; L_i < dim; L_i++)
                                    {
                                        for (Int32 Q_j = 0; Q_j < dim; Q_j++)
                                        {
                                            T rij = this._f.x0;
                                            for (Int32 L_j = 0; L_j < dim; L_j++)
                                            {
                                                rij = this._f.add(rij,
                                                    this._f.mul(
                                                    LL[L_i, L_j],
                                                    Q[L_j, Q_j]));
                                            }
                                            this._u[Q_j] = rij;
                                        }


                                        for (Int32 L_j = 0; L_j < dim; L_j++)
                                        {
                                            LL[L_i, L_j] = this._u[L_j];

                                        }
                                    }
                                }
                            }
                            // Undoes the shift so that the diagonal again approximates the
                            // eigenvalues of BᵀB.
                            if (i >= 0)
                            {
                                for (Int32 u = 0; u < dim; u++)
                                {
                                    _A[u, u] = this._f.add(_A[u, u], shift);
                                }
                            }
                        }

                        // The caller's used dimensions come back before the vectors are written,
                        // because temp_L and temp_R span those full sizes.
                        this.UseDimI = temp_use_dim_i;
                        this.UseDimJ = temp_use_dim_j;
                        this.IterationResult = it;

                        // それぞれを平方根で割って単位行列の組み合わせに変形
                        for (Int32 i = 0; i < dim; i++)
                        {
                            // The eigenvalues of BᵀB are the squared singular values, so their
                            // square roots give the diagonal. Example: 10.606 gives about 3.257.
                            // _u keeps them as divisors for the left vectors.
                            _A[i, i] = this._u[i] = this._f.sqrt(_A[i, i]);
                        }
                        if (temp_L != null)
                        {
                            // Left vectors follow from U = B V Σ⁻¹. Row i of the bidiagonal B has
                            // only Ba[i] and Bb[i], so (B*LL)[i,j] = Ba[i]*LL[i,j] +
                            // Bb[i]*LL[i+1,j], and the last row has only Ba.
                            Int32 max = dim - 1;
                            for (Int32 i = 0; i < max; i++)
                            {
                                for (Int32 j = 0; j < dim; j++)
                                {
                                    Q[i, j] = this._f.div(
                                        this._f.add(
                                            this._f.mul(
                                                Ba[i],
                                                LL[i, j]),
                                            this._f.mul(
                                                Bb[i],
                                                LL[i + 1, j])),
                                        this._u[j]);
                                }
                            }
                            for (Int32 j = 0; j < dim; j++)
                            {
                                Q[max, j] = this._f.div(
                                    this._f.mul(
                                        Ba[max],
                                        LL[max, j]),
                                    this._u[j]);
                            }
                            // The caller's L is right-multiplied by this Q, replacing its first
                            // dim columns.
                            for (Int32 clip_i = 0; clip_i < this.UseDimI; clip_i++)
                            {
                                for (Int32 QLiQ_j = 0; QLiQ_j < dim; QLiQ_j++)
                                {
                                    T rij = this._f.x0;
                                    for (Int32 k = 0; k < dim; k++)
                                    {
                                        rij = this._f.add(rij,
                                            this._f.mul(
                                            temp_L[clip_i, k],
                                            Q[k, QLiQ_j]));
                                    }
                                    this._u[QLiQ_j] = rij;
                                }

                                for (Int32 j = 0; j < dim; j++)
                                {
                                    temp_L[clip_i, j] = this._u[j];
                                }
                            }
                        }
                        // The first dim rows of the caller's R become LLᵀ*R, read column by column
                        // through _u.
                        if (temp_R != null)
                        {
                            for (Int32 R_i = 0; R_i < this.UseDimJ; R_i++)
                            {
                                for (Int32 UR_j = 0; UR_j < dim; UR_j++)
                                {
                                    T rij = this._f.x0;
                                    for (Int32 k = 0; k < dim; k++)
                                    {
                                        rij = this._f.add(rij,
                                            this._f.mul(
                                            LL[k, UR_j],
                                            temp_R[k, R_i]));
                                    }
                                    this._u[UR_j] = rij;
                                }

                                for (Int32 j = 0; j < dim; j++)
                                {
                                    temp_R[j, R_i] = this._u[j];
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs even on the early return for dim == 0 or on an exception, so the
                    // caller's L, R and dimensions are always restored.
                    this.MatrixL = temp_L;
                    this.MatrixR = temp_R;
                    this.UseDimI = temp_use_dim_i;
                    this.UseDimJ = temp_use_dim_j;
                }

                // SvdFinalize runs after the restore so that sorting and sign flips act on the
                // caller's full L and R.
                this.SvdFinalize();

                return dim;
            };
        }

        #region Private: SwapRow, SwapColumn

        /// <summary>
        /// 列交換
        /// </summary>
        private void SwapR(Int32 k, Int32 l)
        {
            // 対角行列に反映
            for (Int32 i = 0; i < this.UseDimI; i++)
            {
                // Swapping columns k and l of A together with rows k and l of R leaves the product
                // A*R unchanged.
                T temp = _A[i, k];
                _A[i, k] = _A[i, l];
                _A[i, l] = temp;
            }

            // 右隣を回す
            if (this.UseableR)
            {
                for (Int32 i = 0; i < this.UseDimJ; i++)
                {
                    T temp = _R[k, i];
                    _R[k, i] = _R[l, i];
                    _R[l, i] = temp;
                }
            }
        }

        /// <summary>
        /// 行交換
        /// </summary>
        private void SwapL(Int32 k, Int32 l)
        {
            // 対角行列に反映
            for (Int32 i = 0; i < this.UseDimJ; i++)
            {
                // Swapping rows k and l of A together with columns k and l of L leaves the product
                // L*A unchanged.
                T temp = _A[k, i];
                _A[k, i] = _A[l, i];
                _A[l, i] = temp;
            }

            // 左隣を回す
            if (this.UseableL)
            {
                for (Int32 i = 0; i < this.UseDimI; i++)
                {
                    T temp = _L[i, k];
                    _L[i, k] = _L[i, l];
                    _L[i, l] = temp;
                }
            }
        }
        #endregion

        #region Private: 変換ベクトルを使った変換処理
        private Int32 LeftTransformImpl(
            Int32 pivotDimI, Int32 pivotColJ,
            Int32 pivotCheckRank, Boolean pivoting)
        {
            // Householder step on column pivotColJ from row pivotDimI down. It returns
            // pivotCheckRank on success, pivotDimI when pivoting finds no usable column (taken as
            // the new rank), and pivotDimI - 1 when the column is too small without pivoting.
            T dim_L = this._f.x0;
            T dl = this._f.x0;


            // 絶対値の2乗和
            for (Int32 i = pivotDimI; i < this.UseDimI; i++)
            {
                // _u keeps the column slice for building the Householder vector, and dim_L
                // accumulates its squared absolute value.
                T rij = _A[i, pivotColJ];
                this._u[i] = rij;
                dim_L = this._f.add(dim_L, this._f.mul(rij, this._cnjg(rij)));
            }

            // Column pivoting needs R so the column swap can be mirrored, and applies only at or
            // above the diagonal.
            if (pivoting && this.UseableR && pivotDimI <= pivotColJ)
            {
                // Searches candidate columns from pivotCheckRank - 1 down toward the pivot for one
                // whose slice norm reaches Threashould, then swaps it into the pivot position.
                for (Int32 col = pivotCheckRank - 1; ; col--)
                {
                    if (this._f.Info.Compare(dim_L, this.Threashould) >= 0)
                    {
                        break;
                    }

                    // No usable column remains, so the rank is pivotDimI. QRDecompositionImpl
                    // adopts this as its new limit, which ends its loop.
                    if (col <= pivotColJ)
                        return pivotDimI;

                    dim_L = this._f.x0;
                    for (Int32 j = pivotDimI; j < this.UseDimI; j++)
                    {
                        T clip = _A[j, col];
                        this._u[j] = clip;
                        dim_L = this._f.add(dim_L, this._f.mul(clip, clip));
                    }

                    if (this._f.Info.Compare(dim_L, this.Threashould) >= 0)
                    {
                        this.SwapR(pivotColJ, col);
                        break;
                    }
                }
            }
            else
            {
                // Without pivoting a negligible column is left untouched. A return below
                // pivotCheckRank lets UpperDoubleDiagonalDecompositionImpl count one lost rank.
                if (this._f.Info.Compare(dim_L, this.Threashould) < 0)
                    return pivotDimI - 1;
            }

            // 逆言上パバ
            T head = this._u[pivotDimI];
            // v = x - dl*e1 with dl = -sign(x0)*|x| avoids cancellation in the head, and dim_L
            // becomes |v|² by exchanging |x0|² for |head|². Example: x = (3, 4) gives dl = -5,
            // head = 8, v = (8, 4) and |v|² = 25 - 9 + 64 = 80.
            dl = this._f.sqrt(dim_L);
            if (this._f.Info.Compare(head, this._f.x0) >= 0)
                dl = this._f.n(dl);
            head = this._f.sub(head, dl);
            dim_L = this._f.add(dim_L, this._f.sub(this._f.mul(head, this._cnjg(head)), this._f.mul(_u[pivotDimI], this._cnjg(_u[pivotDimI]))));
            _u[pivotDimI] = head;

            // Hausholder行列を計算
            // E-2*ww*(L*L)
            {
                for (Int32 i = pivotDimI; i < this.UseDimI; i++)
                {
                    for (Int32 j = pivotDimI; j < this.UseDimI; j++)
                        this._H[i, j] = this._f.n(this._f.div(this._f.mul(this._f.mul(this._f.p2, this._u[i]), this._cnjg(this._u[j])), dim_L));
                    this._H[i, i] = this._f.add(this._H[i, i], this._f.p1);
                }

                // AHで行列を変形
                for (Int32 j = pivotColJ + 1; j < this.UseDimJ; j++)
                {
                    // Applies H to each later column. _u can serve as the buffer now because v has
                    // already been folded into _H.
                    for (Int32 i = pivotDimI; i < this.UseDimI; i++)
                    {
                        T clip = this._f.x0;
                        for (Int32 k = pivotDimI; k < this.UseDimI; k++)
                            clip = this._f.add(clip, this._f.mul(_H[i, k], _A[k, j]));
                        _u[i] = clip;
                    }
                    for (Int32 i = pivotDimI; i < this.UseDimI; i++)
                        _A[i, j] = _u[i];
                }
                {
                    // The pivot column's result is known to be (dl, 0, ..., 0), so it is written
                    // directly instead of being computed.
                    Int32 j = pivotColJ;
                    for (Int32 i = pivotDimI + 1; i < this.UseDimI; i++)
                        _A[i, j] = this._f.x0;
                    Int32 row = pivotDimI;
                    _A[row, j] = dl;
                }

                // 左辺の積
                if (this.UseableL)
                {
                    // L's columns from pivotDimI on are right-multiplied by the conjugate
                    // transpose of H, read from conjugated _H entries. Since H is unitary, L*A
                    // stays the same after A <- H*A.
                    for (Int32 j = 0; j < this.UseDimI; j++)
                    {
                        for (Int32 i = pivotDimI; i < this.UseDimI; i++)
                        {
                            T clip = this._f.x0;
                            for (Int32 k = pivotDimI; k < this.UseDimI; k++)
                                clip = this._f.add(clip, this._f.mul(_cnjg(this._H[i, k]), _L[j, k]));
                            this._u[i] = clip;
                        }
                        for (Int32 i = pivotDimI; i < this.UseDimI; i++)
                            this._L[j, i] = this._u[i];
                    }
                }
            }
            return pivotCheckRank;
        }

        /// <summary>
        /// Mirror of LeftTransformImpl for row pivotRowI from column pivotDimJ: it applies a
        /// Householder reflection from the right, pivots by swapping rows through SwapL, and uses
        /// the same return convention.
        /// </summary>
        private Int32 RightTransformImpl(Int32 pivotRowI, Int32 pivotDimJ, Int32 pivotCheckRank, Boolean pivoting)
        {
            T dim_R = this._f.x0;
            T dl = this._f.x0;

            // 絶対値の2乗和
            for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
            {
                T rij = _A[pivotRowI, j];
                this._u[j] = rij;
                dim_R = this._f.add(dim_R, this._f.mul(rij, this._cnjg(rij)));
            }

            // Row pivoting needs L so the row swap can be mirrored, and applies only at or below
            // the diagonal.
            if (pivoting && this.UseableL && pivotRowI >= pivotDimJ)
            {
                for (Int32 row = pivotCheckRank - 1; ; row--)
                {
                    if (this._f.Info.Compare(dim_R, this.Threashould) >= 0)
                    {
                        break;
                    }

                    // No later row has enough norm; pivotDimJ becomes the rank and
                    // LQDecompositionImpl's loop ends.
                    if (row <= pivotRowI)
                        return pivotDimJ;

                    dim_R = this._f.x0;
                    for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
                    {
                        T clip = _A[row, j];
                        this._u[j] = clip;
                        dim_R = this._f.add(dim_R, this._f.mul(clip, clip));
                    }

                    if (this._f.Info.Compare(dim_R, this.Threashould) >= 0)
                    {
                        this.SwapL(pivotRowI, row);
                        break;
                    }
                }
            }
            else
            {
                // A negligible row is skipped; a return below pivotCheckRank signals reduced rank.
                if (this._f.Info.Compare(dim_R, this.Threashould) < 0)
                    return pivotDimJ - 1;
            }

            // L=最上行、R=最左列

            // 逆言上パバ
            T head = this._u[pivotDimJ];
            // Same sign-safe head construction as in LeftTransformImpl, here on the row slice.
            dl = this._f.sqrt(dim_R);
            if (this._f.Info.Compare(head, this._f.x0) >= 0)
                dl = this._f.n(dl);
            head = this._f.sub(head, dl);
            dim_R = this._f.add(dim_R, this._f.sub(this._f.mul(head, this._cnjg(head)), this._f.mul(_u[pivotDimJ], this._cnjg(_u[pivotDimJ]))));
            _u[pivotDimJ] = head;

            // Hausholder行列を計算
            // E-2*ww*(L*L)
            {
                for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
                {
                    for (Int32 k = pivotDimJ; k < this.UseDimJ; k++)
                        this._H[j, k] = this._f.n(this._f.div(this._f.mul(this._f.mul(this._f.p2, this._u[j]), this._cnjg(this._u[k])), dim_R));
                    this._H[j, j] = this._f.add(this._H[j, j], this._f.p1);
                }

                // AHで行列を変形
                for (Int32 i = pivotRowI + 1; i < this.UseDimI; i++)
                {
                    // Later rows are right-multiplied by H through the _u buffer; the pivot row is
                    // then set directly to (dl, 0, ..., 0).
                    for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
                    {
                        T clip = this._f.x0;
                        for (Int32 k = pivotDimJ; k < this.UseDimJ; k++)
                            clip = this._f.add(clip, this._f.mul(_A[i, k], _H[k, j]));
                        _u[j] = clip;
                    }
                    for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
                        _A[i, j] = _u[j];
                }
                {
                    Int32 i = pivotRowI;
                    for (Int32 j = pivotDimJ + 1; j < this.UseDimJ; j++)
                        _A[i, j] = this._f.x0;
                    Int32 col = pivotDimJ;
                    _A[i, col] = dl;
                }

                // 右の積
                if (this.UseableR)
                {
                    // R's rows from pivotDimJ on become Hᴴ*R, so A*R stays the same after A <-
                    // A*H.
                    for (Int32 i = 0; i < this.UseDimJ; i++)
                    {
                        for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
                        {
                            T clip = this._f.x0;
                            for (Int32 k = pivotDimJ; k < this.UseDimJ; k++)
                                clip = this._f.add(clip, this._f.mul(_R[k, i], this._cnjg(this._H[k, j])));
                            this._u[j] = clip;
                        }
                        for (Int32 j = pivotDimJ; j < this.UseDimJ; j++)
                            this._R[j, i] = this._u[j];
                    }
                }
            }
            return pivotCheckRank;
        }

        /// <summary>
        /// 上2重対角行列のpivotDim行の2要素に右からHausholder変換を掛ける。
        /// </summary>
        private void RightTransformForUpperDoubleDiagonal(Int32 pivotDim)
        {
            // Two-element Householder on the entries (d, d) and (d, d+1) of row d. Only rows d and
            // d+1 are updated, so the rest of columns d and d+1 is taken to be zero, as it is for
            // an upper bidiagonal matrix swept in increasing d. The fill moves to (d+1, d), making
            // the matrix lower bidiagonal step by step.
            Int32 dim1 = pivotDim + 1;

            // 絶対値の2乗和
            T v_0 = this._A[pivotDim, pivotDim];
            T v_1 = this._A[pivotDim, dim1];
            T dim_L = this._f.add(this._f.mul(v_0, this._cnjg(v_0)), this._f.mul(v_1, this._cnjg(v_1)));
            // Both entries are below the threshold, so the step is skipped and A, R stay as they
            // are.
            if (this._f.Info.Compare(dim_L, this.Threashould) < 0)
            {
                return;
            }

            // 逆言上パバ
            T dl = this._f.sqrt(dim_L);
            // Same sign-safe head as in LeftTransformImpl. Example: (3, 4) gives dl = -5, head = 8
            // and |v|² = 80.
            if (this._f.Info.Compare(v_0, this._f.x0) >= 0)
                dl = this._f.n(dl);
            T head = this._f.sub(v_0, dl);
            dim_L = this._f.add(dim_L, this._f.sub(this._f.mul(head, this._cnjg(head)), this._f.mul(v_0, this._cnjg(v_0))));
            v_0 = head;

            // Hausholder行列を計算
            // E-2*ww*(L*L)
            T om_d = this._f.sub(this._f.p1, this._f.div(this._f.mul(this._f.mul(this._f.p2, v_0), this._cnjg(v_0)), dim_L));
            // om_d, om_d1 and om_d1d are the entries of the 2x2 H. In the example they are -0.6,
            // 0.6 and -0.8, and (3, 4)*H = (-5, 0).
            T om_d1 = this._f.sub(this._f.p1, this._f.div(this._f.mul(this._f.mul(this._f.p2, v_1), this._cnjg(v_1)), dim_L));
            T om_d1d = this._f.n(this._f.div(this._f.mul(this._f.mul(this._f.p2, v_0), this._cnjg(v_1)), dim_L));

            // AHで行列を変形
            this._A[dim1, pivotDim] = this._f.mul(this._A[dim1, dim1], om_d1d);
            // Row d+1 had only its diagonal entry in these two columns, so its new entries are
            // that entry times the second row of H.
            this._A[dim1, dim1] = this._f.mul(this._A[dim1, dim1], om_d1);
            {
                this._A[pivotDim, pivotDim] = dl;
                this._A[pivotDim, dim1] = this._f.x0;
            }

            // 右の積
            if (this.UseableR)
            {
                // Rows d and d+1 of R are mixed with the conjugated H entries so that A*R is kept.
                for (Int32 i = 0; i < this.UseDimJ; i++)
                {
                    T r00 = _R[pivotDim, i];
                    T r10 = _R[dim1, i];
                    _R[pivotDim, i] = this._f.add(this._f.mul(this._cnjg(om_d), r00), this._f.mul(this._cnjg(om_d1d), r10));
                    _R[dim1, i] = this._f.add(this._f.mul(this._cnjg(om_d1d), r00), this._f.mul(this._cnjg(om_d1), r10));
                }
            }
        }

        /// <summary>
        /// 下2重対角行列のpivotDim列の2要素に左からHausholder変換を掛ける。
        /// </summary>
        private void LeftTransformForLowerDoubleDiagonal(Int32 pivotDim)
        {
            // Column counterpart of RightTransformForUpperDoubleDiagonal: it zeroes (d+1, d) and
            // moves the fill to (d, d+1), turning a lower bidiagonal matrix back into an upper
            // one. Alternating the two sweeps is how SvdExtendedQRMethod drives the superdiagonal
            // down.
            Int32 dim1 = pivotDim + 1;

            // 絶対値の2乗和
            T v_0 = this._A[pivotDim, pivotDim];
            T v_1 = this._A[dim1, pivotDim];
            // Both column entries are below the threshold, so nothing is changed.
            T dim_L = this._f.add(this._f.mul(v_0, this._cnjg(v_0)), this._f.mul(v_1, this._cnjg(v_1)));
            if (this._f.Info.Compare(dim_L, this.Threashould) < 0)
            {
                return;
            }

            // 逆言上パバ
            T dl = this._f.sqrt(dim_L);
            if (this._f.Info.Compare(v_0, this._f.x0) >= 0)
                dl = this._f.n(dl);
            T head = this._f.sub(v_0, dl);
            dim_L = this._f.add(dim_L, this._f.sub(this._f.mul(head, this._cnjg(head)), this._f.mul(v_0, this._cnjg(v_0))));
            v_0 = head;

            // Hausholder行列を計算
            // E-2*ww*(L*L)
            T om_d = this._f.sub(this._f.p1, this._f.div(this._f.mul(this._f.mul(this._f.p2, v_0), this._cnjg(v_0)), dim_L));
            T om_d1 = this._f.sub(this._f.p1, this._f.div(this._f.mul(this._f.mul(this._f.p2, v_1), this._cnjg(v_1)), dim_L));
            T om_d1d = this._f.n(this._f.div(this._f.mul(this._f.mul(this._f.p2, v_0), this._cnjg(v_1)), dim_L));

            // AHで行列を変形
            this._A[pivotDim, dim1] = this._f.mul(this._A[dim1, dim1], om_d1d);
            // Column d+1 had only its diagonal entry below row d-1 here, so its new entries are
            // that entry times H's second column.
            this._A[dim1, dim1] = this._f.mul(this._A[dim1, dim1], om_d1);
            {
                this._A[pivotDim, pivotDim] = dl;
                this._A[dim1, pivotDim] = this._f.x0;
            }

            // 左辺の積
            if (this.UseableL)
            {
                // Columns d and d+1 of L are mixed so that L*A is kept.
                for (Int32 i = 0; i < this.UseDimI; i++)
                {
                    T l00 = _L[i, pivotDim];
                    T l01 = _L[i, dim1];
                    _L[i, pivotDim] = this._f.add(this._f.mul(this._cnjg(om_d), l00), this._f.mul(this._cnjg(om_d1d), l01));
                    _L[i, dim1] = this._f.add(this._f.mul(this._cnjg(om_d1d), l00), this._f.mul(this._cnjg(om_d1), l01));
                }
            }
        }
        #endregion

        #region Private: DPflopL : LеftTRaNsformIMPLement
        /// <summary>
        /// Sets L and R to the identity over the used dimensions so that the transforms which
        /// follow accumulate from scratch; each is skipped when it is not usable.
        /// </summary>
        private void Initialize()
        {
            if (this.UseableL)
            {
                for (Int32 i = 0; i < this.UseDimI; i++)
                {
                    for (Int32 j = 0; j < this.UseDimI; j++)
                        this._L[i, j] = this._f.x0;
                    this._L[i, i] = this._f.p1;
                }
            }
            if (this.UseableR)
            {
                for (Int32 i = 0; i < this.UseDimJ; i++)
                {
                    for (Int32 j = 0; j < this.UseDimJ; j++)
                        this._R[i, j] = this._f.x0;
                    this._R[i, i] = this._f.p1;
                }
            }
        }

        /// <summary>
        /// 列ピボット付きでQR分解する。
        /// </summary>
        private Int32 QRDecompositionImpl()
        {
            // dim_min can shrink to the rank that LeftTransformImpl returns when pivoting runs out
            // of columns, which also ends the loop early.
            Int32 dim_min = this.UseDimMin;
            for (Int32 pivoting_col = 0; pivoting_col < dim_min; pivoting_col++)
                dim_min = this.LeftTransformImpl(pivoting_col, pivoting_col, dim_min, true);
            return dim_min;
        }

        private Int32 LQDecompositionImpl()
        {
            // Row-pivoted counterpart; dim_min likewise shrinks when RightTransformImpl finds no
            // usable row.
            Int32 dim_min = this.UseDimMin;
            for (Int32 pivoting_load = 0; pivoting_load < dim_min; pivoting_load++)
                dim_min = this.RightTransformImpl(pivoting_load, pivoting_load, dim_min, true);
            return dim_min;
        }

        /// <summary>
        /// QR分解とLQ分解を順に行う。
        /// </summary>
        private void QQDecompositionWithSwapingImpl()
        {
            // > binds tighter than ^, so pass 0 runs QR when UseDimI > UseDimJ and LQ otherwise,
            // and pass 1 runs the other one. Example: a 5x3 matrix gets QR then LQ; a 3x3 matrix
            // gets LQ then QR.
            for (Int32 ii = 0; ii < 2; ii++)
            {
                if (UseDimI > UseDimJ ^ !(ii == 0))
                {
                    this.QRDecompositionImpl();
                }
                else
                {
                    this.LQDecompositionImpl();
                }
            }
        }

        /// <summary>
        /// 2重対角行列にする。
        /// </summary>
        private Int32 UpperDoubleDiagonalDecompositionImpl()
        {
            Int32 dim_min = this.UseDimMin;
            Int32 ret = dim_min;
            // Golub–Kahan style alternation: the left step zeroes column p below the diagonal,
            // then the right step zeroes row p beyond the superdiagonal. This leaves A upper
            // bidiagonal.
            for (Int32 pivoting = 0; pivoting < dim_min; pivoting++)
            {
                // Each column too small to reflect lowers the returned rank by one.
                if (this.LeftTransformImpl(pivoting, pivoting, dim_min, false) < dim_min)
                    ret--;
                // The last column has nothing right of the superdiagonal, so the right step is
                // skipped there.
                if (pivoting + 1 < this.UseDimJ)
                    RightTransformImpl(pivoting, pivoting + 1, dim_min, false);
            }
            return ret;
        }

        /// <summary>
        /// 左辺正直な行列が格納されているRに、特異値分解した行列の逆行列を乗算して格納する
        /// </summary>
        private void InverseSet(Int32 rank)
        {
            // For the first rank rows, A's row i becomes R's row i divided by the diagonal entry
            // A[i,i]; rows at or beyond rank are ignored.
            for (Int32 i = 0; i < rank; i++)
            {
                T tem = this._f.div(this._f.p1, this._A[i, i]);
                for (Int32 j = 0; j < this.UseDimJ; j++)
                    this._A[i, j] = this._f.mul(tem, _R[i, j]);
            }

            // Each column of the result is L's first rank columns times that scaled block,
            // computed into _u first because column i of A is both read and overwritten.
            for (Int32 i = 0; i < this.UseDimJ; i++)
            {
                for (Int32 j = 0; j < this.UseDimI; j++)
                {
                    T clip = this._f.x0;
                    for (Int32 k = 0; k < rank; k++)
                        clip = this._f.add(clip, this._f.mul(this._L[j, k], this._A[k, i]));
                    _u[j] = clip;
                }
                for (Int32 j = 0; j < this.UseDimI; j++)
                    _A[j, i] = this._u[j];
            }
        }
        #endregion

        #region Private: SvdFinalize

        private void SvdFinalize()
        {
            // Only runs after an iteration has set IterationResult; the order abs, then sort, then
            // zero matters because sorting compares absolute values and moves the off-diagonal
            // entries too.
            if (this.IterationResult >= 0)
            {
                // 固有値を確定的に並べる
                if ((this.Method & SingularValueDecompositionMethod.PositiveEigen) != 0)
                    this.EigenAbs();

                // 固有値を格納する
                if ((this.Method & SingularValueDecompositionMethod.SortEigen) != 0)
                    this.EigenSort();

                if ((this.Method & SingularValueDecompositionMethod.SetZero) != 0)
                    this.NonEigenSetZero();
            }
        }

        /// <summary>
        /// 固有値の絶対値を取る。
        /// </summary>
        private void EigenAbs()
        {
            // Negating a diagonal entry is done as negating column ij of A together with row ij of
            // R, which keeps A*R. In a bidiagonal A that column holds only (ij-1, ij) and (ij,
            // ij). Without R nothing is changed.
            if (this.UseableR)
            {
                Int32 dim_min = this.UseDimMin;
                for (Int32 ij = 0; ij < dim_min; ij++)
                {
                    if (_f.Info.Compare(this._A[ij, ij], this._f.x0) < 0)
                    {
                        this._A[ij, ij] = _f.n(this._A[ij, ij]);

                        if (ij > 0)
                        {
                            this._A[ij - 1, ij] = _f.n(this._A[ij - 1, ij]);
                        }

                        for (Int32 jj = 0; jj < this.UseDimJ; jj++)
                        {
                            this._R[ij, jj] = this._f.n(this._R[ij, jj]);
                        }
                    }
                }
            }
        }

        private void EigenSort()
        {
            Int32 dim_min = this.UseDimMin;
            // 固有値を格納する
            for (Int32 ij = 1; ij < dim_min; ij++)
            {
                // Sorting starts only when some neighbouring pair is out of descending order by
                // absolute value; an already ordered diagonal is left as it is.
                if (this._f.Info.Compare(
                    this._f.abs(this._A[ij - 1, ij - 1]),
                    this._f.abs(this._A[ij, ij])) < 0)
                {
                    // Indices at or past UseDimMin compare by index, so they stay in place after
                    // the sorted ones.
                    Comparison<Int32> get_sort_func = (k, l) =>
                    {
                            return k >= dim_min || l >= dim_min
                                ? k.CompareTo(l)
                                : -this._f.Info.Compare(this._f.abs(this._A[k, k]), this._f.abs(this._A[l, l]));
                    };

                    Int32 dim = this.DimMin;
                    // The index buffer is created once with DimMin entries and reused;
                    // SvdExtendedQRMethod also uses it as its range stack.
                    if (this._for_sort == null)
                        this._for_sort = new Int32[dim];
                    for (Int32 d = 0; d < dim; d++)
                    {
                        this._for_sort[d] = d;
                    }
                    Int32[] bubble = this._for_sort;
                    // After sorting, _for_sort[p] holds the original index that belongs at
                    // position p.
                    TypeInference.Sort(bubble, get_sort_func);
                    this.EigenSortCore();
                    return;
                }
            }
        }

        private void EigenSortCore()
        {
            // 絶対値が大きい順にオンパレードで番号が入っているベクトルの各要素に
            // その要素数をかけて足して徹底を明らかにして置き場所を知る。
            Int32 dim_min = this.DimMin;
            // Turns "position to index" into "index to position" in place: the high part (times n)
            // stores the inverse and % n still recovers the original value. Example n = 3,
            // {2,0,1}: after the loop {5,6,1}, and after dividing by 3 it is {1,2,0}.
            for (Int32 ij = 0; ij < dim_min; ij++)
            {
                // 同じ要素を決して反映させないように集計する。
                // 例:{1,0}は調和が2あり{0,1}の調和は0とすると
                _for_sort[_for_sort[ij] % dim_min] += ij * dim_min;
            }

            // 調和までおろす。
            // 絶対値が大きい順に0から並んでいて。
            for (Int32 ij = 0; ij < dim_min; ij++)
                _for_sort[ij] /= dim_min;

            // 固有値をswapしながら徹底を明らかにして置き場所を知る計算方法で調べて
            // swapを最小減に抑えて反映させる。
            Int32 count = 0;
            // Cycle-following applies the permutation. Each swap puts one index at its final
            // place, and SwapL together with SwapR moves the diagonal entry with its L column and
            // R row. Example {1,2,0}: swap 0↔1, then 0↔2, and d0,d1,d2 become d2,d0,d1.
            while (count < dim_min)
            {
                Int32 to = this._for_sort[count];
                if (count != to)
                {
                    TypeInference.Swap(ref this._for_sort[count], ref this._for_sort[to]);
                    this.SwapL(count, to);
                    this.SwapR(count, to);
                }
                else
                {
                    count++;
                }
            }
        }

        /// <summary>
        /// 0ではない行列の対角成分でない要素を0にする。
        /// </summary>
        private void NonEigenSetZero()
        {
            // Clears every off-diagonal entry in the used block, including leftover superdiagonal
            // values below the threshold.
            for (Int32 i = 0; i < this.UseDimI; i++)
                for (Int32 j = 0; j < this.UseDimJ; j++)
                    if (i != j)
                        this._A[i, j] = this._f.x0;
        }
        #endregion

        /// <summary>
        /// 左辺より右辺が大きい行列をHaushold変換(QR変換することと同じ言葉)して、RF次元行列にする。
        /// 例えば、n行2列の行列に作用させると、自己しない次元が1減り、1，2列目の1次元目行成分だけが非零の値になる。
        /// </summary>
        /// <returns>回転して2重対角化した行数、pivoting失敗判定有り</returns>
        public sealed override Int32 QRDecomposition()
        {
            // Resets L and R, then runs the column-pivoted QR; the result is the rank found by the
            // pivoting.
            this.Initialize();
            return this.QRDecompositionImpl();
        }

        /// <summary>
        /// 左辺より右辺が大きい行列をHaushold変換(QR変換することと同じ言葉)して、RF次元行列にする。
        /// 例えば、n行2列の行列に作用させると、自己しない次元が1減り、1，2列目の1次元目行成分だけが非零の値になる。
        /// </summary>
        /// <returns>回転して2重対角化した行数、pivoting失敗判定有り</returns>
        public sealed override Int32 LQDecomposition()
        {
            // Resets L and R, then runs the row-pivoted LQ; the result is the rank found by the
            // pivoting.
            this.Initialize();
            return this.LQDecompositionImpl();
        }

        /// <summary>
        /// 2重対角行列を作る。(実数の関係で、対角化は2重対角行列から特異値分解する。)
        /// </summary>
        /// <returns>回転して2重対角化した行数</returns>
        public sealed override Int32 UpperDoubleDiagonalDecomposition()
        {
            // With CheckRank, pivoted QR and LQ run first so that the bidiagonal form has the
            // small singular directions at the end.
            this.Initialize();
            if ((this.Method & SingularValueDecompositionMethod.CheckRank) != 0)
                this.QQDecompositionWithSwapingImpl();
            return this.UpperDoubleDiagonalDecompositionImpl();
        }

        /// <summary>
        /// Iterates on the bidiagonal form by alternating the two 2-element Householder sweeps over
        /// an active diagonal range [start, end]. It splits ranges at negligible superdiagonal
        /// entries when ReduceIterationalRank is set.
        /// </summary>
        public sealed override Int32 SvdExtendedQRMethod()
        {
            // 特異値分解はQRを使う。

            // --- begin: prepair for diagonalization ---
            this.IterationResult = -1;
            this.Initialize();
            if ((this.Method & SingularValueDecompositionMethod.CheckRank) != 0)
                this.QQDecompositionWithSwapingImpl();
            // This rank is what the method returns; the second bidiagonalization at the end does
            // not change it.
            Int32 out_matrix_rank = this.UpperDoubleDiagonalDecompositionImpl();
            Int32 min_dimension = this.UseDimMin;   // <-回転後のベクトルで継続
            Int32 start = 0;
            // end is the last diagonal index of the active range and is bounded by the rank, so
            // columns found negligible are left out of the iteration.
            Int32 end = Math.Min(out_matrix_rank, min_dimension - 1);
            Int32 vindex = 0;
            // _for_sort doubles as a stack of pending (start, end) ranges, pushed and popped two
            // ints at a time.
            if (this._for_sort == null)
                this._for_sort = new Int32[this.DimMin];

            // InnerIteration sweeps run per block before convergence is checked again;
            // MaxIteration bounds the total sweep count.
            Int32 max_iterate = this.InnerIteration;
            Int32 total_iterate = this.MaxIteration;
            // --- end: prepair for diagonalization ---


            // --- begin: do diagonalization

            Int32 it = 0;
            while (it < total_iterate)
            {
                #region 2x2 givens transformation

                // 対角化を試みる場所を記憶
                Boolean next = true;
                // Scans the superdiagonal from end down. Without ReduceIterationalRank a small
                // entry is skipped and the first large one stops the scan with next = false.
                for (Int32 j = end; j > start; j--)
                {
                    if (this._f.Info.Compare(this._f.abs(_A[j - 1, j]), this.Threashould) < 0)
                    {
                        if ((this.Method & SingularValueDecompositionMethod.ReduceIterationalRank) == 0)
                            continue;

                        // With ReduceIterationalRank a small entry at (j-1, j) splits the range:
                        // [start, j-1] and [j, end] are pushed when they span more than one index.
                        // The current range is then dropped and the next one is popped.
                        if (start < j - 1)
                        {   // para-done
                            this._for_sort[vindex++] = start;
                            this._for_sort[vindex++] = j - 1;
                        }
                        if (j < end)
                        {   // para-todo
                            this._for_sort[vindex++] = j;
                            this._for_sort[vindex++] = end;
                        }
                        next = true;
                        break;
                    }
                    else
                    {
                        // A large entry means this range still needs sweeps. With
                        // ReduceIterationalRank the scan keeps going down to look for a split
                        // point lower in the range.
                        next = false;

                        if ((this.Method & SingularValueDecompositionMethod.ReduceIterationalRank) == 0)
                        {
                            break;
                        }
                    }
                }
                // Either every entry was small or the range was split; the next range comes from
                // the stack, and an empty stack means everything has converged.
                if (next)
                {
                    // 対角化しなくてすむとき
                    if (vindex < 2)
                        break;
                    end = this._for_sort[--vindex];
                    start = this._for_sort[--vindex];
                    // A range of exactly two indices can be diagonalized directly by a local 2x2
                    // rotation. Setting start = end leaves nothing to scan, so the next pass pops
                    // a further range.
                    if ((this.Method & SingularValueDecompositionMethod.SquareGivensRotation) != 0)
                        if (start + 1 == end && this.GeneralGivensRotation(start, start + 1, true))
                        {
                            start = end;
                            it++;
                        }
                    continue;
                }
                #endregion

                // Givens回転
                {
                    // InnerIteration pairs of sweeps: the right sweep turns the range lower
                    // bidiagonal and the left sweep turns it back, shrinking the superdiagonal.
                    for (Int32 ik = 0; ik < max_iterate; ik++)
                    {
                        for (Int32 i = start; i < end; i++)
                            this.RightTransformForUpperDoubleDiagonal(i);
                        for (Int32 i = start; i < end; i++)
                            this.LeftTransformForLowerDoubleDiagonal(i);
                    }
                }

                // 合計の繰り返し回数を更新
                it += max_iterate;
            }

            // --- end: do diagonalization

            this.IterationResult = it;

            // Bidiagonalizes the nearly diagonal result again, folding the Householder products
            // into L and R; its rank return is discarded.
            this.UpperDoubleDiagonalDecompositionImpl();

            // 固有値の関するメソッド呼び出し
            this.SvdFinalize();

            return out_matrix_rank;
        }

        /// <summary>
        /// 一般逆転置行列
        /// うまく計算できなかったときの返値は順位よりおおきくなる。
        /// </summary>
        public sealed override Func<Int32> GeneralInverseTranspose()
        {
            // The SVD delegate is built once here; each call of the returned function runs it and
            // then turns the result into the inverse.
            Func<Int32> svd = this.SingularValueDecomposition();
            return () =>
            {

                // Both L and R must be usable, since InverseSet reads both of them.
                Checker.StateTrue(this.UseableL);
                Checker.StateTrue(this.UseableR);

                // The rank from the SVD limits how many singular values InverseSet divides by.
                Int32 rank = svd();
                this.InverseSet(rank);
                return rank;
            };
        }
        #region ForArray class

        /// <summary>
        /// Same ordering as the comp delegate in SvdExtendedJacobiMethod: descending |A[I,J]|, with
        /// invalid pairs last.
        /// </summary>
        Int32 CompareIndexes(Indexes2 a, Indexes2 b) => a.IsValid && b.IsValid ? -_f.Info.Compare(_f.abs(_A[a.I, a.J]), _f.abs(_A[b.I, b.J])) : a.IsValid ? -1 : b.IsValid ? 1 : 0;

        /// <summary>
        /// Adapts a plain T[,] to the decomposer by delegating each decomposition to an inner
        /// MatrixDecomposer&lt;T&gt; built over a wrapper of the array.
        /// </summary>
        internal sealed class ForArray : MatrixDecomposer<T[,], T>
        {
            /// <summary>配列の演算を受け持つ内部の変換</summary>
            private readonly MatrixDecomposer<T> _impl;
            private readonly Matrix<T>.Generl.Array _array_A;
            private readonly Matrix<T>.Generl.Array _array_L;
            private readonly Matrix<T>.Generl.Array _array_R;

            public ForArray(T[,] A)
                : base(MatrixCreator.DimI(A), MatrixCreator.DimJ(A), A)
            {
                // The base class may have no L or R array; fresh arrays are then wrapped so that
                // the inner decomposer always has wrappers, and SetToImpl later points them at the
                // current matrices.
                this._array_A = new Matrix<T>.Generl.Array(this._A);
                this._array_L = new Matrix<T>.Generl.Array(this._L ?? new T[MaxDimI, MaxDimI]);
                this._array_R = new Matrix<T>.Generl.Array(this._R ?? new T[MaxDimJ, MaxDimJ]);
                // All numeric work happens in _impl; this class only synchronizes settings and
                // copies IterationResult back.
                this._impl = new MatrixDecomposer<T>(this._array_A);
            }
            protected sealed override Int32 GetDimI(T[,] mat)
            {
                return MatrixCreator.DimI(mat);
            }

            protected sealed override Int32 GetDimJ(T[,] mat)
            {
                return MatrixCreator.DimJ(mat);
            }

            public sealed override Int32 QRDecomposition()
            {
                this.SetToImpl();

                // SetToImpl always installs the R wrapper, so it is removed again when this
                // object's R is not usable and the QR pivoting cannot mirror swaps into it.
                if (!this.UseableR)
                    this._impl.MatrixR = null;

                Int32 rank = this._impl.QRDecomposition();
                return rank;
            }

            public sealed override Int32 LQDecomposition()
            {
                this.SetToImpl();

                // Same for L in the LQ case, which mirrors row swaps into L.
                if (!this.UseableL)
                    this._impl.MatrixL = null;

                Int32 rank = this._impl.LQDecomposition();
                return rank;
            }

            public sealed override Int32 UpperDoubleDiagonalDecomposition()
            {
                this.SetToImpl();

                Int32 rank = this._impl.UpperDoubleDiagonalDecomposition();
                return rank;
            }

            public override Func<Int32> SvdQRsMethod()
            {
                // The inner delegate is built once; each call re-synchronizes settings first, so
                // changes made between calls reach _impl.
                Func<Int32> method = this._impl.SvdQRsMethod();
                return () =>
                {
                    this.SetToImpl();

                    Int32 ret = method();

                    // The inner run sets IterationResult on _impl, so it is copied out to this
                    // object.
                    this.IterationResult = this._impl.IterationResult;

                    return ret;
                };
            }

            public override Func<Int32> SvdExtendedJacobiMethod()
            {
                Func<Int32> method = this._impl.SvdExtendedJacobiMethod();
                return () =>
                {
                    this.SetToImpl();

                    Int32 ret = method();

                    this.IterationResult = this._impl.IterationResult;

                    return ret;
                };
            }

            public override Int32 SvdExtendedQRMethod()
            {
                this.SetToImpl();

                Int32 ret = this._impl.SvdExtendedQRMethod();

                this.IterationResult = this._impl.IterationResult;

                return ret;
            }

            public sealed override Func<Int32> GeneralInverseTranspose()
            {
                // Unlike the SVD wrappers, settings are synchronized only once, when the delegate
                // is created, not on each call.
                this.SetToImpl();
                return this._impl.GeneralInverseTranspose();
            }

            private void SetToImpl()
            {
                // Dimensions, iteration limits, threshold and Method flags are copied on every
                // call so that _impl sees this object's current configuration.
                this._impl.UseDimI = this.UseDimI;
                this._impl.UseDimJ = this.UseDimJ;

                this._impl.MaxIteration = this.MaxIteration;
                this._impl.InnerIteration = this.InnerIteration;
                this._impl.Threashould = this.Threashould;
                this._impl.Method = this.Method;

                // _impl always works through the wrappers, and the wrappers are then pointed at
                // this object's current MatrixL and MatrixR.
                this._impl.MatrixL = this._array_L;
                this._impl.MatrixR = this._array_R;

                this._array_L.BaseArray = this.MatrixL;
                this._array_R.BaseArray = this.MatrixR;
            }
        }
        #endregion
    }
}
