using System;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Numerics.Matrixes
{
    partial class Matrix<T>
    {
        #region ! Matrix<T>.SingularValueDecomposed

        /// <summary>
        /// <para>Singular value decomposed matrix.</para>
        /// <para>特異値分解された行列。</para>
        /// </summary>
        public abstract partial class SingularValueDecomposed : NonElement
        {
            /// <summary>
            /// Private, so only the nested Dim and Square types can build a decomposition.
            /// </summary>
            private SingularValueDecomposed(MatrixDecomposerCore core)
            {
                // The core holds every setting and the algorithm, so a null core is rejected here
                // instead of failing later on property access.
                Checker.ArgumentNotNull(core, 1, null);

                _core = core;
            }

            /// <summary>
            /// <para>Get the original matrix.</para>
            /// <para>元の行列を取得する。</para>
            /// </summary>
            public Generl Source { get { return GetSourceImpl(); } }

            /// <summary>
            /// <para>Get a singular value decomposed diagonal matrix.</para>
            /// <para>特異値分解された対角行列を取得する。</para>
            /// </summary>
            public Generl D { get { return GetEigenDiagImpl(); } }

            /// <summary>
            /// <para>Get a left eigen orthogonal matrix.</para>
            /// <para>左固有直交行列を取得する。</para>
            /// </summary>
            public Generl U { get { return GetLeftUImpl(); } }

            /// <summary>
            /// <para>Get right eigen orthogonal matrix.</para>
            /// <para>右固有直交行列を取得する。</para>
            /// </summary>
            public Generl Vt { get { return GetRightVtImpl(); } }

            /// <summary>
            /// <para>Gets or sets the number of rows used in the decomposition.</para>
            /// <para>分解に使用する行数を取得または設定する。</para>
            /// </summary>
            public int UseDimI
            {
                get { return _core.UseDimI; }
                set { _core.UseDimI = value; }
            }

            /// <summary>
            /// <para>Gets or sets the number of columns used in the decomposition.</para>
            /// <para>分解に使用する列数を取得または設定する。</para>
            /// </summary>
            public int UseDimJ
            {
                get { return _core.UseDimJ; }
                set { _core.UseDimJ = value; }
            }

            /// <summary>
            /// <para>Gets or sets the maximum number of iterations.</para>
            /// <para>最大反復回数を取得または設定する。</para>
            /// </summary>
            public int MaxIteration
            {
                get { return _core.MaxIteration; }
                set { _core.MaxIteration = value; }
            }

            /// <summary>
            /// <para>Gets or sets the number of inner iterations.</para>
            /// <para>内部反復回数を取得または設定する。</para>
            /// </summary>
            public int InnerIteration
            {
                get { return _core.InnerIteration; }
                set { _core.InnerIteration = value; }
            }

            /// <summary>
            /// <para>Gets or sets the decomposition method.</para>
            /// <para>分解方法を取得または設定する。</para>
            /// </summary>
            public SingularValueDecompositionMethod Method
            {
                get { return _core.Method; }
                set { _core.Method = value; }
            }

            /// <summary>
            /// <para>Gets the number of iterations performed.</para>
            /// <para>実行された反復回数を取得する。</para>
            /// </summary>
            public int IterationResult { get { return _core.IterationResult; } }

            /// <summary>
            /// <para>Gets the rank obtained by the last update.</para>
            /// <para>最後の更新で得られた階数を取得する。</para>
            /// </summary>
            public int RankResult { get { return _rank; } }

            /// <summary>
            /// <para>Gets a function that recomputes the decomposition when the source has been edited.</para>
            /// <para>元の行列が編集されていれば分解を再計算する関数を取得する。</para>
            /// </summary>
            public Func<int> UpdateMethod()
            {
                // Edit counters compare the source state with what D was last computed from,
                // allowing recomputation to be skipped.
                var source_counter = GetSourceImpl().GetEditCounterImpl();
                var answer_counter = GetEigenDiagImpl().GetEditCounterImpl();
                // The decomposition function is obtained once and reused on every call of the
                // returned delegate.
                var func = _core.SingularValueDecomposition();

                return () =>
                {
                    // Runs only when the source was edited since the last run; otherwise the
                    // cached rank is returned unchanged.
                    if (answer_counter.NeedUpdate(source_counter))
                    {
                        // The counter is marked before computing, so if func throws, the next call
                        // will not retry until the source changes again.
                        answer_counter.Edited(source_counter);
                        _rank = func();
                    }
                    return _rank;
                };
            }

            public sealed override string ToString()
            {
                return string.Concat(ToTypeString(), GetSourceImpl().ToString());
            }

            #region !! Dim<TDI, TDJ> --------------------------------------------------------------------------------------

            /// <summary>
            /// <para>非正方行列。</para>
            /// <para>Non-square matirx.</para>
            /// </summary>
            public partial class Dim<TDI, TDJ> : SingularValueDecomposed
                where TDI : Dimension.NotStaticOne
                where TDJ : Dimension.NotStaticOne
            {
                #region Info

                /// <summary>
                /// <para>Singular-Value Decomposition.</para>
                /// <para>特異値分解。</para>
                /// </summary>
                internal static Dim<TDI, TDJ> Create(Generl.Dim<TDI, TDJ> source)
                {
                    // Passes a factory so that CreateCore can also build derived types, as
                    // Square<TDI> does.
                    return CreateCore(source, (a, b, c, d, e, f) => new Dim<TDI, TDJ>(a, b, c, d, e, f));
                }

                internal static TResult CreateCore<TResult>(Generl.Dim<TDI, TDJ> source, Func<Generl.Dim<TDI, TDJ>, Generl.Dim<TDI, TDJ>, Generl.Square<TDI>, Generl.Square<TDJ>, MatrixDecomposerCore, Action<bool>, TResult> createCore)
                    where TResult : Dim<TDI, TDJ>
                {
                    TResult ans = default(TResult);
                    // Stays null; nothing assigns it before it is passed to the constructor.
                    Action<bool> setter = null;

                    var core = Info.Calculator.DecompositionCore((ITensor<T>)source);
                    // Defaults the decomposition to the smaller row and column extents of the
                    // source; callers can change them later through UseDimI and UseDimJ.
                    core.UseDimI = source.DimMinI;
                    core.UseDimJ = source.DimMinJ;

                    var svd_core = core.SingularValueDecomposition();

                    #region Create(a3)

                    // The same creator is reused for all three results, so Type, EditCounter and
                    // AssignFunction are set again before each Create call.
                    var creator = Info.Creator;
                    #endregion // Create(a3)

                    #region Create(matrix)

                    creator.Type = ValueReferenceType.Cache;
                    // One counter is shared by D, U and Vt, so they are marked stale or current
                    // together and stay consistent.
                    var answer_counter = EditCounter.Create();
                    creator.EditCounter = answer_counter;
                    // The lambdas capture source and core, and read them when the cached value is
                    // filled, not at creation time.
                    creator.AssignFunction = target => core.AssignSourceFunction(target, (ITensor<T>)source);
                    var d = creator.Create<TDI, TDJ>(source.DimObjectI, source.DimObjectJ);

                    creator.Type = ValueReferenceType.Cache;
                    creator.EditCounter = answer_counter;
                    creator.AssignFunction = target => core.GetLeftU(target, (ITensor<T>)source);
                    // U is square in the row dimension and Vt in the column dimension, so an
                    // m-by-n source gives an m-by-m U, an m-by-n D and an n-by-n Vt.
                    var u = creator.CreateSquare<TDI>(source.DimObjectI, source.DimObjectI);

                    creator.Type = ValueReferenceType.Cache;
                    creator.EditCounter = answer_counter;
                    creator.AssignFunction = target => core.GetRightVt(target, (ITensor<T>)source);
                    var vt = creator.CreateSquare<TDJ>(source.DimObjectJ, source.DimObjectJ);

                    #endregion // Create(matrix)

                    #region SetupResult

                    ans = createCore(source, d, u, vt, core, setter);

                    #endregion // SetupResult
                    return ans;
                }

                internal Dim(Generl.Dim<TDI, TDJ> source, Generl.Dim<TDI, TDJ> d, Generl.Square<TDI> u, Generl.Square<TDJ> vt, MatrixDecomposerCore core, Action<bool> setter)
                    : base(core)
                {
                    _source = source;
                    _d = d;
                    _u = u;
                    _vt = vt;
                }

                /// <summary>
                /// <para>Get the original matrix.</para>
                /// <para>元の行列を取得する。</para>
                /// </summary>
                public new Generl.Dim<TDI, TDJ> Source { get { return _source; } }

                /// <summary>
                /// <para>Get a singular value decomposed diagonal matrix.</para>
                /// <para>特異値分解された対角行列を取得する。</para>
                /// </summary>
                public new Generl.Dim<TDI, TDJ> D { get { return _d; } }

                /// <summary>
                /// <para>Get a left eigen orthogonal matrix.</para>
                /// <para>左固有直交行列を取得する。</para>
                /// </summary>
                public new Generl.Square<TDI> U { get { return _u; } }

                /// <summary>
                /// <para>Get right eigen orthogonal matrix.</para>
                /// <para>右固有直交行列を取得する。</para>
                /// </summary>
                public new Generl.Square<TDJ> Vt { get { return _vt; } }

                #region Core

                protected sealed override Generl GetSourceImpl() { return _source; }
                protected sealed override Generl GetEigenDiagImpl() { return _d; }
                protected sealed override Generl GetLeftUImpl() { return _u; }
                protected sealed override Generl GetRightVtImpl() { return _vt; }
                #endregion // Core
                #endregion // Info
            }

            #endregion // Dim<TDI, TDJ>

            #region !! Square<TDI> ----------------------------------------------------------------------------------------

            /// <summary>
            /// <para>正方行列。</para>
            /// <para>Square matirx.</para>
            /// </summary>
            public sealed partial class Square<TDI> : Dim<TDI, TDI>
                where TDI : Dimension.NotStaticOne
            {
                #region Info

                /// <summary>
                /// <para>Singular-Value Decomposition.</para>
                /// <para>特異値分解。</para>
                /// </summary>
                internal new static Square<TDI> Create(Generl.Square<TDI> source)
                {
                    // Within CreateCore a Square source yields Square results, so the as casts
                    // match; a null would reach the constructor only if a non-square matrix
                    // arrived.
                    return CreateCore(source, (a, b, c, d, e, f) => new Square<TDI>(a as Generl.Square<TDI>, b as Generl.Square<TDI>, c as Generl.Square<TDI>, d as Generl.Square<TDI>, e, f) as Square<TDI>);
                }

                /// <summary>
                /// <para>Get the original matrix.</para>
                /// <para>元の行列を取得する。</para>
                /// </summary>
                public new Generl.Square<TDI> Source { get { return _a; } }

                /// <summary>
                /// <para>Get a singular value decomposed diagonal matrix.</para>
                /// <para>特異値分解された対角行列を取得する。</para>
                /// </summary>
                public new Generl.Square<TDI> D { get { return _b; } }

                /// <summary>
                /// Stores the square-typed source and diagonal as well, so Source and D can return
                /// Square&lt;TDI&gt; without casting the base fields.
                /// </summary>
                private Square(Generl.Square<TDI> a, Generl.Square<TDI> b, Generl.Square<TDI> c, Generl.Square<TDI> d, MatrixDecomposerCore core, Action<bool> setter)
                    : base(a, b, c, d, core, setter)
                {
                    _a = a;
                    _b = b;
                }
                #endregion // Info
            }
            #endregion // Square<TDI>
        }
        #endregion // Matrix<T>.SingularValueDecomposed
    }
}
