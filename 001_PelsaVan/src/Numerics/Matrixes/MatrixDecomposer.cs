/*
 * Holds the settings and matrices shared by a family of matrix decompositions; the algorithms
 * themselves are declared abstract, and each returns a rank. The core class fixes upper limits for
 * the row and column counts at construction, keeps adjustable working sizes within them, and
 * stores iteration limits and the chosen SVD method. It also picks which abstract routine
 * SingularValueDecomposition hands back. The generic class adds the source matrix A, checked
 * against the limits in its constructor, and optional L and R matrices that are kept only when
 * large enough. It also adds a threshold of type T. Derived classes supply the routines and the
 * way to read a matrix's size.
 */
namespace PelsaVan.Numerics.Matrixes
{
  using PelsaVan.Collections.Generic;
  using PelsaVan.Collections;
  using System;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Runtime.CompilerServices;
  using PelsaVan.Numerics;

  public abstract partial class MatrixDecomposerCore
    : ComponentModel.PelsaVanCore.NonElement
  {
     /// <summary>行列の行数・列数の上限</summary>
     protected readonly int _dim_i_limit;
     protected readonly int _dim_j_limit;
     /// <summary>変換に使う行数・列数</summary>
     private int _dim_i;
     private int _dim_j;
     private int _iteration;
     private int _iteration_max;
     private int _iteration_inner;
     private SingularValueDecompositionMethod _method;

     /// <summary>L が設定されていて使えるかどうか。</summary>
     protected abstract bool UseableL { get; }
     /// <summary>R が設定されていて使えるかどうか。</summary>
     protected abstract bool UseableR { get; }
     /// <summary>拡張ヤコビ法による特異値分解を行う関数。戻り値は階数。</summary>
     public abstract Func<int> SvdExtendedJacobiMethod();
     /// <summary>QR シフト法による特異値分解を行う関数。戻り値は階数。</summary>
     public abstract Func<int> SvdQRsMethod();
     /// <summary>拡張 QR 法による特異値分解。戻り値は階数。</summary>
     public abstract int SvdExtendedQRMethod();
     /// <summary>QR 分解。戻り値は階数。</summary>
     public abstract int QRDecomposition();
     /// <summary>LQ 分解。戻り値は階数。</summary>
     public abstract int LQDecomposition();
     /// <summary>上二重対角化。戻り値は階数。</summary>
     public abstract int UpperDoubleDiagonalDecomposition();
     /// <summary>一般逆行列の転置を A に求める関数。戻り値は階数。</summary>
     public abstract Func<int> GeneralInverseTranspose();

    /// <summary>
    /// 行数列数を小さい方を取得します。
    /// </summary>
    protected int DimMin { get { return Math.Min(_dim_i_limit, _dim_j_limit); } }

    /// <summary>
    /// 行数列数を大きい方を取得します。
    /// </summary>
    protected int DimMax { get { return Math.Max(_dim_i_limit, _dim_j_limit); } }

    /// <summary>
    /// 行列Aの行数を取得します。
    /// </summary>
    public int MaxDimI { get { return _dim_i_limit; } }

    /// <summary>
    /// 行列Aの列数を取得します。
    /// </summary>
    public int MaxDimJ { get { return _dim_j_limit; } }

    protected MatrixDecomposerCore(int dimI, int dimJ)
    {
      // The defaults are at most 1000 iterations, 10 inner iterations and the Default SVD method.
      _iteration_max = 1000;
      _iteration_inner = 10;
      _method = SingularValueDecompositionMethod.Default;

      // Each limit is at least 1, and the working sizes start equal to the limits.
      _dim_i_limit = dimI.LimitMin(1);
      _dim_j_limit = dimJ.LimitMin(1);

      _dim_i = _dim_i_limit;
      _dim_j = _dim_j_limit;
    }

    public Func<Int32> SingularValueDecomposition()
    {
      // Only the bits of Method shared with QRShiftMethod are compared. A masked value that
      // matches no listed case falls to the default branch and so to the extended QR method.
      switch (this.Method & SingularValueDecompositionMethod.QRShiftMethod)
      {
        case SingularValueDecompositionMethod.ExtendedJacobiMethod:
          // The Jacobi and QR-shift branches call their abstract method now and return the
          // function it builds. The extended QR branch returns a delegate to SvdExtendedQRMethod,
          // which runs only when the caller invokes it.
          return this.SvdExtendedJacobiMethod();

        default:
        case SingularValueDecompositionMethod.OrthogonalQuotientDifferenceMethod:
        case SingularValueDecompositionMethod.ExtendedQRMethod:
          return this.SvdExtendedQRMethod;

        case SingularValueDecompositionMethod.QRShiftMethod:
          return this.SvdQRsMethod();
      }
    }

    /// <summary>
    /// この行列の要素を変換する際に使用する、元の行列Mの行方向の大きさを取得設定します。
    /// </summary>
    public int UseDimI
    {
      get { return _dim_i; }
      // The value passes through Limit with 2 and the row limit as bounds; UseDimJ does the same
      // with the column limit.
      set { _dim_i = value.Limit(2, _dim_i_limit); }
    }

    /// <summary>
    /// この行列の要素を変換する際に使用する、元の行列Mの列方向の大きさを取得設定します。
    /// </summary>
    public int UseDimJ
    {
      get { return _dim_j; }
      set { _dim_j = value.Limit(2, _dim_j_limit); }
    }

    /// <summary>
    /// Takes the smaller of the working sizes, unlike DimMin, which compares the fixed limits.
    /// </summary>
    public int UseDimMin { get { return Math.Min(_dim_i, _dim_j); } }

    /// <summary>
    /// 演算に使用した反復回数を取得/設定します。
    /// </summary>
    public int IterationResult
    {
      get { return _iteration; }
      // Values below -1 are raised to -1, and only derived classes can set this.
      protected set { _iteration = value.LimitMin(-1); }
    }

    /// <summary>
    /// 最大反復回数を取得/設定します。
    /// </summary>
    public int MaxIteration
    {
      get { return _iteration_max; }
      // Negative maxima are raised to 0, while InnerIteration raises values below 1 to 1.
      set { _iteration_max = value.LimitMin(0); }
    }

    /// <summary>
    /// 内部で使用する反復回数の最大値を取得/設定します。
    /// </summary>
    public int InnerIteration
    {
      get { return _iteration_inner; }
      set { _iteration_inner = value.LimitMin(1); }
    }

    /// <summary>
    /// 特異値分解方式を取得/設定します。
    /// </summary>
    public SingularValueDecompositionMethod Method
    {
      get { return _method; }
      set { _method = value; }
    }

    sealed public override string ToString()
    {
      // Shows the fixed limits, not the working sizes.
      return this.ToTypeString() + "[" + MaxDimI + "x" + MaxDimJ + "]";
    }
  }

  /// <summary>
  /// 行列変換を行うクラスです。
  /// </summary>
  public abstract partial class MatrixDecomposer<TMatrix, T> : MatrixDecomposerCore
    where TMatrix : class
  {
     /// <summary>
     /// A is fixed at construction, while L and R stay null until a large enough matrix is
     /// assigned.
     /// </summary>
     private readonly TMatrix _mat_A;
     private TMatrix _mat_L;
     private TMatrix _mat_R;
     private T _threashould;

     /// <summary>行列の行数。</summary>
     protected abstract int GetDimI(TMatrix mat);
     /// <summary>行列の列数。</summary>
     protected abstract int GetDimJ(TMatrix mat);

    /// <summary>
    /// この行列演算の変換元行列 A を取得します。
    /// </summary>
    public TMatrix MatrixA { get { return _mat_A; } }

    /// <summary>
    /// 左行列 L を取得/設定します。
    /// </summary>
    public TMatrix MatrixL
    {
      get
      {
        return _mat_L;
      }
      set
      {
        // L is cleared first. Assigning null, or a matrix smaller than MaxDimI by MaxDimI in
        // either direction, therefore leaves L null and UseableL false rather than keeping the old
        // L.
        _mat_L = null;
        if (null != value && GetDimI(value) >= MaxDimI && GetDimJ(value) >= MaxDimI)
        {
          _mat_L = value;
        }
      }
    }

    /// <summary>
    /// 右行列 R を取得/設定します。
    /// </summary>
    public TMatrix MatrixR
    {
      get
      {
        return _mat_R;
      }
      set
      {
        // R follows the same rule with MaxDimJ on both sides: for limits 4 by 3, R must be at
        // least 3 by 3 and L at least 4 by 4.
        _mat_R = null;
        if (null != value && GetDimI(value) >= MaxDimJ && GetDimJ(value) >= MaxDimJ)
        {
          _mat_R = value;
        }
      }
    }

    /// <summary>
    /// 演算において発生する値の誤差を調節するためのしきい値を取得/設定します。
    /// </summary>
    public T Threashould { get { return _threashould; } set { _threashould = value; } }

    internal TMatrix _A { get { return _mat_A; } }
    internal TMatrix _L { get { return _mat_L; } }
    internal TMatrix _R { get { return _mat_R; } }


    protected MatrixDecomposer(int dimI, int dimJ, TMatrix A)
      : base(dimI, dimJ)
    {
      _mat_L = null;
      _mat_R = null;

      // GetDimI and GetDimJ are abstract and called here from the base constructor, so overrides
      // run before the derived constructor body and must not rely on state it sets.
      Checker.ArgumentNotNull(A);

      // A may be larger than the limits but not smaller in either direction.
      Checker.ArgumentTrue(GetDimI(A) >= MaxDimI);

      Checker.ArgumentTrue(GetDimJ(A) >= MaxDimJ);

      _mat_A = A;

      // The default threshold is 1E-10 converted to T through OperationInfo.ConstReal.
      _threashould = OperationInfo.ConstReal<T>(1E-10);
    }

    /// <summary>
    /// L and R count as usable exactly when their setter accepted a matrix.
    /// </summary>
    protected sealed override bool UseableL { get { return null != _mat_L; } }
    protected sealed override bool UseableR { get { return null != _mat_R; } }
  }
}
