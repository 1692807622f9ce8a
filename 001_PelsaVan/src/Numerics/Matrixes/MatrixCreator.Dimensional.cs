/*
 * Builds matrices, vectors and scalars whose sizes come from dimension objects held by the
 * creator. The core class keeps the row and column dimension objects and exposes their current
 * sizes and the row-major (i, j) keys. Each factory method fetches the element creator from
 * OperationInfoMatrix<T>.Info and sets its edit counter; the delegate overloads also set its
 * getter, setter and value type. The method then asks the creator for a matrix. Overloads that
 * take items fill the new assignable matrix through MatrixCreator.AssignValues. The generic
 * classes keep the dimension types in their result types, and the one-parameter class uses one
 * dimension object for both sides.
 */
namespace PelsaVan.Numerics.Matrixes
{
  using PelsaVan.Collections.Generic;
  using PelsaVan.Collections;
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Runtime.CompilerServices;

  public abstract partial class MatrixCreatorDimensionalCore<TDI, TDJ>
    : ComponentModel.PelsaVanCore.NonElement, Collections.Generic.IDimension, IEnumerable
    where TDI : Dimension
    where TDJ : Dimension
  {
     /// <summary>
     /// The dimension objects are stored rather than their sizes, so DimI and DimJ report each
     /// object's Dim at the moment they are read.
     /// </summary>
     private readonly TDI _dim_i;
     private readonly TDJ _dim_j;
    /// <summary>
    /// インスタンスを初期化します。
    /// </summary>
    protected MatrixCreatorDimensionalCore(TDI dimI, TDJ dimJ)
    {
      // Both dimension objects must be passed; ArgumentNotNull is applied to each before it is
      // stored.
      Checker.ArgumentNotNull(dimI);
      Checker.ArgumentNotNull(dimJ);

      _dim_i = dimI;
      _dim_j = dimJ;
    }

    /// <summary>
    /// この行列の行数を操作するインスタンスを取得します。
    /// </summary>
    public TDI DimObjectI { get { return _dim_i; } }

    /// <summary>
    /// この行列の列数を操作するインスタンスを取得します。
    /// </summary>
    public TDJ DimObjectJ { get { return _dim_j; } }

    /// <summary>
    /// この行列の行数を取得します。
    /// </summary>
    public int DimI { get { return _dim_i.Dim; } }

    /// <summary>
    /// この行列の列数を取得します。
    /// </summary>
    public int DimJ { get { return _dim_j.Dim; } }

    /// <summary>
    /// Builds a 1 by 1 assignable matrix with Dimension.One1 on both sides and stores value at [0,
    /// 0], or default(T) when value is omitted. The creator's own dimensions play no part.
    /// </summary>
    public AssignableScalar<T> CreateScalar<T>(T value = default(T))
    {
      var co = OperationInfoMatrix<T>.Info.Creator;
      var mat = co.CreateAssignable(Dimension.One1, Dimension.One1);

      mat[0, 0] = value;

      return mat;
    }

    /// <summary>
    /// Keys run row by row: a 2 by 3 creator gives (0,0), (0,1), (0,2), (1,0), (1,1), (1,2). The
    /// row count is read when Keys is read, and the column count while enumerating.
    /// </summary>
    public IEnumerable<Indexes2> Keys { get { return Enumerable.Range(0, DimI).SelectMany(i => Enumerable.Range(0, DimJ).Select(j => new Indexes2(i, j))); } }
    public TensorTypes Type { get { return TensorTypes.Matrix; } }

    /// <summary>
    /// Seen through IDimension, the dimension is the element count, DimI times DimJ, so a 2 by 3
    /// creator gives 6.
    /// </summary>
    Int32 IDimension.Dim { get { return this.DimI * this.DimJ; } }

    System.Collections.IEnumerator IEnumerable.GetEnumerator() { return Keys.GetEnumerator(); }

    sealed public override string ToString()
    {
      // Uses the dimension objects' own ToString, not the numbers from DimI and DimJ.
      return "[" + DimObjectI + "x" + DimObjectJ + "]";
    }
  }

  /// <summary>
  /// 行列を作成する系のクラスです。
  /// </summary>
  public class MatrixCreatorDimensional
    : MatrixCreatorDimensionalCore<Dimension.NotStaticOne, Dimension.NotStaticOne>
  {
    /// <summary>
    /// 行列を作成するクラスを初期化します。
    /// </summary>
    public MatrixCreatorDimensional(Dimension.NotStaticOne dimI, Dimension.NotStaticOne dimJ)
      : base(dimI, dimJ)
    {
    }

    /// <summary>
    /// 値を指定して行列を作成します。
    /// </summary>
    public IAssignableGenerl<T> Create<T>(EditCounter counter = null, params T[] items)
    {
      // Only the edit counter is set before creation, and a null counter is passed on as given.
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      var mat = coT.CreateAssignable(this.DimObjectI, this.DimObjectJ);

      // Calling without items makes params pass an empty array, not null, so AssignValues still
      // runs; only an explicit null skips it.
      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }
    public IAssignableVector<T> CreateVector<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      // Builds a column vector with rows from DimObjectI and one column; the creator's column
      // dimension is not used.
      var mat = coT.CreateAssignable(DimObjectI, Dimension.One1);
      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }
    public IAssignableVecTrs<T> CreateVecTrs<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      // Builds a row vector with one row and columns from DimObjectJ; the creator's row dimension
      // is not used.
      var mat = coT.CreateAssignable(Dimension.One1, DimObjectJ);
      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }

    /// <summary>
    /// 行数、列数および値の指定から行列を作成します。
    /// </summary>
    public Matrix<T>.Generl Create<T>(Func<int, int, T> getter, Action<int, int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      // The delegate-backed forms set the value type to Undefined and install the given getter and
      // setter before creating; a null setter is passed on as given.
      coT.Type = ValueReferenceType.Undefined;
      coT.Getter = getter;
      coT.Setter = setter;
      coT.EditCounter = counter;

      var mat = coT.Create(DimObjectI, DimObjectJ);

      return mat;
    }
    public Matrix<T>.Vector Create<T>(Func<int, T> getter, Action<int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      // The vector forms use the one-index GetterOfVector and SetterOfVector in place of Getter
      // and Setter.
      coT.GetterOfVector = getter;
      coT.SetterOfVector = setter;
      coT.EditCounter = counter;

      var mat = coT.Create(DimObjectI, Dimension.One1);

      return mat;
    }
    public Matrix<T>.VecTrs CreateTrs<T>(Func<int, T> getter, Action<int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      // Uses the same one-index delegates, but for a 1 by DimJ row vector.
      coT.GetterOfVector = getter;
      coT.SetterOfVector = setter;
      coT.EditCounter = counter;

      var mat = coT.Create(Dimension.One1, DimObjectJ);

      return mat;
    }
  }

  /// <summary>
  /// 行列を作成する系のクラスです。
  /// </summary>
  public class MatrixCreatorDimensional<TDI, TDJ>
    : MatrixCreatorDimensionalCore<TDI, TDJ>
    where TDI : Dimension.NotStaticOne
    where TDJ : Dimension.NotStaticOne
  {
    /// <summary>
    /// 行列を作成するクラスを初期化します。
    /// </summary>
    public MatrixCreatorDimensional(TDI dimI, TDJ dimJ)
      : base(dimI, dimJ)
    {
    }

    /// <summary>
    /// 値を指定して行列を作成します。
    /// </summary>
    public AssignableMatrix<T, TDI, TDJ> Create<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      // The dimension types are passed as type arguments, so the result carries TDI and TDJ in its
      // type.
      var mat = coT.CreateAssignable<TDI, TDJ>(this.DimObjectI, this.DimObjectJ);

      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }
    public AssignableVector<T, TDI> CreateVector<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      var mat = coT.CreateAssignable<TDI>(DimObjectI, Dimension.One1);
      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }
    public AssignableVecTrs<T, TDJ> CreateVecTrs<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      var mat = coT.CreateAssignable<TDJ>(Dimension.One1, DimObjectJ);
      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }

    public AssignableSquare<T, TDI> CreateSquare<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      // Builds a square from the row dimension: a 3 by 5 creator gives a 3 by 3 matrix here and a
      // 5 by 5 matrix from CreateSquareTrs.
      var mat = coT.CreateAssignableSquare<TDI>(this.DimObjectI, this.DimObjectI);

      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }
    public AssignableSquare<T, TDJ> CreateSquareTrs<T>(EditCounter counter = null, params T[] items)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      // Builds a square from the column dimension, with DimObjectJ on both sides.
      var mat = coT.CreateAssignableSquare<TDJ>(this.DimObjectJ, this.DimObjectJ);

      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }

    /// <summary>
    /// 行数、列数および値の指定から行列を作成します。
    /// </summary>
    public Matrix<T>.Generl.Dim<TDI,TDJ> Create<T>(Func<int, int, T> getter, Action<int, int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      // Works as in the non-generic class, but the result type is keyed by TDI and TDJ.
      coT.Type = ValueReferenceType.Undefined;
      coT.Getter = getter;
      coT.Setter = setter;
      coT.EditCounter = counter;

      var mat = coT.Create<TDI, TDJ>(DimObjectI, DimObjectJ);

      return mat;
    }
    public Matrix<T>.Generl.Square<TDI> CreateSquare<T>(Func<int, int, T> getter, Action<int, int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      coT.Getter = getter;
      coT.Setter = setter;
      coT.EditCounter = counter;

      // Uses the row dimension twice, so the result is DimI by DimI whatever DimJ is.
      var mat = coT.CreateSquare<TDI>(DimObjectI, DimObjectI);

      return mat;
    }
    public Matrix<T>.Generl.Square<TDJ> CreateSquareTrs<T>(Func<int, int, T> getter, Action<int, int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      coT.Getter = getter;
      coT.Setter = setter;
      coT.EditCounter = counter;

      var mat = coT.CreateSquare<TDJ>(DimObjectJ, DimObjectJ);

      return mat;
    }

    public Matrix<T>.Vector.Dim<TDI> Create<T>(Func<int, T> getter, Action<int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      coT.GetterOfVector = getter;
      coT.SetterOfVector = setter;
      coT.EditCounter = counter;

      // Builds a column vector of DimI rows whose type keeps TDI.
      var mat = coT.Create<TDI>(DimObjectI, Dimension.One1);

      return mat;
    }
    public Matrix<T>.VecTrs.Dim<TDJ> CreateTrs<T>(Func<int, T> getter, Action<int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      coT.GetterOfVector = getter;
      coT.SetterOfVector = setter;
      coT.EditCounter = counter;

      // Builds a row vector of DimJ columns whose type keeps TDJ.
      var mat = coT.Create<TDJ>(Dimension.One1, DimObjectJ);

      return mat;
    }
  }


  /// <summary>
  /// 正方行列を作成する系のクラスです。
  /// </summary>
  public class MatrixCreatorDimensional<TDI> : MatrixCreatorDimensional<TDI, TDI>
    where TDI : Dimension.NotStaticOne
  {
    /// <summary>
    /// 正方行列を作成するクラスを初期化します。
    /// </summary>
    public MatrixCreatorDimensional(TDI dimI)
      : base(dimI, dimI)
    {
    }

    /// <summary>
    /// 値を指定して正方行列を作成します。
    /// </summary>
    public AssignableSquare<T, TDI> Create<T>(EditCounter counter = null, params T[] items)
    {
      // The constructor passes the same dimension object for both sides, so DimObjectI and
      // DimObjectJ are one instance and CreateAssignableSquare gets equal dimensions.
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.EditCounter = counter;

      var mat = coT.CreateAssignableSquare<TDI>(this.DimObjectI, this.DimObjectJ);
      if (null != items)
        MatrixCreator.AssignValues(mat, items);

      return mat;
    }

    /// <summary>
    /// 行列一次正方行列を作成します。
    /// </summary>
    public Matrix<T>.Generl.Square<TDI> Create<T>(Func<int, int, T> getter, Action<int, int, T> setter = null, EditCounter counter = null)
    {
      var coT = OperationInfoMatrix<T>.Info.Creator;
      coT.Type = ValueReferenceType.Undefined;
      coT.Getter = getter;
      coT.Setter = setter;
      coT.EditCounter = counter;

      // Delegate-backed square form; because both sides share one dimension object, the result is
      // square.
      var mat = coT.CreateSquare<TDI>(DimObjectI, DimObjectJ);

      return mat;
    }
  }
}
