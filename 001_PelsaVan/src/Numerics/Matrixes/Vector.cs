using System;
using System.Runtime.CompilerServices;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
   /// <summary>
   /// <see cref="Matrix{T}.Vector"/> 型が持つメソッドのエイリアスを含んでいます。
   /// </summary>
   public abstract partial class Matrix<T>
   {
      /// <summary>
      /// 列ベクトル行列。
      /// </summary>
      public abstract partial class Vector : Matrix<T>, IKeyValueCollection<int, T>
      {
         /// <summary>
         /// 列ベクトル用の演算情報。
         /// </summary>
         protected static OperationInfoMatrix<T>.Vector Info => OperationInfoMatrix<T>.Vector.Info;
         /// <summary>
         /// 行方向の次元オブジェクト。
         /// </summary>
         public new Dimension.NotStaticOne DimObjectI => base.DimObjectI as Dimension.NotStaticOne;
         /// <summary>
         /// 列方向の次元オブジェクト。
         /// </summary>
         public new Dimension.One DimObjectJ => base.DimObjectJ as Dimension.One;

         /// <summary>
         /// このクラスを継承するものは次の要件を満たす必要があります。
         /// <para>次に指定しているクラスを継承すること : <see cref="Matrix{T}.Vector"/></para>
         /// <para>次に指定しているインターフェイスを実装すること : <see cref="IMatrixGetterPipe"/></para>
         /// <para>[推奨実装対象] IMatrixSetter&lt;T&gt; : 値の設定機能。</para>
         /// <para>initにて次が内部的に定義されていること : <see cref="_assignFunction"/></para>
         /// <para>配列の値取得 : <see cref="GetItemCore(int)"/></para>
         /// <para>数取得 : <see cref="GetItemCore(int, int)"/></para>
         /// </summary>
         /// <param name="dimI">i 方向の数。</param>
         private Vector(Dimension.NotStaticOne dimI, Dimension.One dimJ)
            : base(dimI, dimJ)
         { }

         /// <summary>
         /// 行方向の添え字の指定で <see cref="GetItem(int,int)"/> として解決するインデクサー。
         /// </summary>
         public T this[int index] { get { return this.GetItemCore(index); } } // IL 削減

         /// <summary>
         /// <see cref="GetItem(int,int)"/> の実態。null チェック済み。
         /// </summary>
         protected sealed override T GetItemCore(int i, int j) => this.GetItemCore(i);
         /// <summary>
         /// 列ベクトル用設定演算の実態。
         /// </summary>
         protected virtual void SetItemImpl(int i, T value) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="SetItem(int, int, T)"/> の実態。
         /// </summary>
         protected sealed override void SetItemImpl(int i, int j, T value)
         {
            // Writes to any column other than 0 are silently ignored rather than rejected, because
            // a column vector has only column 0.
            if (j == 0)
               this.SetItemImpl(i, value);
         }

         /// <summary>
         /// この行列をディスパッチした値を用いて <see cref="ValueReferenceType.PipeRefered"/> 型行列に変換します。
         /// </summary>
         public Vector Cache()
         {
            // A matrix that is already a cache is returned as is, so calling Cache repeatedly
            // never stacks wrappers.
            if (GetAssignTypeImpl() == ValueReferenceType.Cache)
               return this;

            // The creator comes from the shared static Info, so its settings are filled in and
            // used immediately by Create.
            var creator = Info.Creator;
            creator.Type = ValueReferenceType.Cache;
            // The cached result keeps the source's edit counter and assign function, so it stays
            // tied to the same source state.
            creator.EditCounter = GetEditCounterImpl();
            creator.AssignFunction = AssignFunction;
            // The row-only getter is used. The column index is always 0 for a vector.
            creator.Getter = GetItemCore;
            return creator.Create(DimObjectI, DimObjectJ);
         }
         /// <summary>
         /// <paramref name="target"/> に使用対象の値を格納して <paramref name="target"/> を返します。
         /// </summary>
         public AssignManager<TTarget, Vector> CopyTo<TTarget>(TTarget target)
            where TTarget : IAssignableVector<T>
            => AssignCore<TTarget, Vector>(target, this);

         /// <summary>
         /// 添字と値のペアの要素に対してベースとなる <see cref="IDimension{T}"/> パイプラインを返します。
         /// </summary>
         IDimension<T> IKeyValueCollection<int, T>.Values => this.Collection;

         /// <summary>
         /// 添字のみの要素に対してベースとなる <see cref="IKeyCollection{TKey}"/> パイプラインを返します。
         /// </summary>
         System.Collections.Generic.IEnumerable<int> IKeyCollection<int>.Keys => this.Collection.Keys;

         /// <summary>
         /// Backs both the IKeyValueCollection views and AsVectorCollection, so they all return the
         /// same instance.
         /// </summary>
         private VectorCollectionCore<T> Collection
         {
            // Not thread-synchronised. Concurrent first reads may each create a collection, and
            // only one of them is kept.
            get
            {
               // Created on first access and reused, so every view over this vector shares one
               // collection. Whether it is editable is decided once, from whether this instance
               // implements IKeyValueSetter<int, T>.
               if (_collection == null)
                  if (this is IKeyValueSetter<int, T>)
                     _collection = new EditableVectorCollection(this);
                  else
                     _collection = new ReadonlyVectorCollection(this);

               // The collection reads and writes through this vector and copies nothing. Its count
               // is DimI * DimJ, so with one column a vector of 4 rows gives 4 elements.
               return _collection;
            }
         }

         /// <summary>
         /// この <see cref="Matrix{DataT}.Vector"/> インスタンスと同じ対象を共有し、
         /// り添字と値のペアの要素に対してのベースとなる <see cref="IVector{T}"/> パイプラインのインスタンスを静的に取得して返します。
         /// </summary>
         public IVector<T> AsVectorCollection => this.Collection;

         /// <summary>
         /// <see cref="ArrangeDimension(int, int)"/> メソッドの動的版。
         /// </summary>
         public new Dim<DistinctIndexesSelector> ArrangeDimensionVariably(DistinctIndexesSelector ii = null, DistinctIndexesSelector jj = null)
         {
            // A null selector means every current row, so calling with no arguments keeps the
            // vector's size unchanged.
            ii = ii ?? new DistinctIndexesSelector(this.DimI);
            // Validates the selected rows against this vector before the new dimension is built.
            this.ArrangeDimensionArgumentsI(ii);
            // Goes through the generic overload, which performs the null check and the final
            // creation.
            return ArrangeDimension(ii);
         }
         /// <summary>
         /// <see cref="ArrangeDimension(int, int)"/> メソッドの静的版。
         /// </summary>
         public new Dim<DistinctIndexes> ArrangeDimension(int dimI = int.MaxValue, int dimJ = int.MaxValue)
         {
            // dimI - 1 must be a valid row index of the current vector, so the new length may not
            // exceed DimI. For example, with DimI = 5, dimI = 3 checks index 2 and passes. dimJ is
            // never used, because a vector always has one column.
            if (dimI == int.MaxValue)
               dimI = this.DimI;
            Checker.ArgumentInnerRange(this.DimI, dimI - 1);
            // Builds the row indexes for the requested length, limited by the current DimI.
            var ii = new DistinctIndexes(dimI, this.DimI);
            this.ArrangeDimensionArgumentsI(ii);
            return ArrangeDimension(ii);
         }
         /// <summary>
         /// <see cref="ArrangeDimensionToSquare(DistinctIndexes, DistinctIndexes)"/> メソッドのパラメーターレス版。
         /// </summary>
         public new void ArrangeDimensionToSquareVariably(DistinctIndexesSelector ii = null) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="ArrangeDimension(int, int)"/> メソッドの静的版。(静的次元自動集約)
         /// </summary>
         public new void ArrangeDimensionToSquare(DistinctIndexes ii = null, DistinctIndexes jj = null) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="ArrangeDimension(int, int)"/> メソッドの静的版。(静的次元自動集約)
         /// </summary>
         public new void ArrangeDimension<TDDI, TDDJ>(TDDI ii, TDDJ jj)
            where TDDI : Dimension.NotStaticOne, IIndexes
            where TDDJ : Dimension.NotStaticOne, IIndexes
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="ArrangeDimension(int, int)"/> メソッドの静的版。(静的次元自動集約)
         /// </summary>
         public Dim<TDDI> ArrangeDimension<TDDI>(TDDI newDimI)
            where TDDI : Dimension.NotStaticOne, IIndexes
         {
            // newDimI must not be null. Both callers above rely on this check.
            Checker.ArgumentNotNull(newDimI);
            // The argument check also supplies the creator that builds the result.
            var creator = this.ArrangeDimensionArgumentsI(newDimI);
            // Only the row dimension changes. The existing one-column dimension object is reused.
            var ans = creator.Create(newDimI, DimObjectJ);
            return ans;
         }

         /// <summary>
         /// <see cref="SingularValueDecompose"/> の実態。
         /// </summary>
         protected sealed override SingularValueDecomposed SingularValueDecomposeCore()
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="MatrixPowered(int)"/> の実態。null チェック済み。
         /// </summary>
         protected sealed override Generl MatrixPoweredCore(int power)
            => throw Checker.NotSupported();
         /// <summary>
         /// <see cref="Diagonal"/> の実態。
         /// </summary>
         protected sealed override Matrix<T> DiagonalCore() => DiagonalCore2();
         /// <summary>
         /// <see cref="Transpose(bool)"/> の実態。
         /// </summary>
         protected sealed override Matrix<T> TransposeCore(bool hermitian) => TransposeCore2(hermitian);
         /// <summary>
         /// <see cref="Inverse(MatrixInverseMethod?,T)"/> の実態。
         /// </summary>
         protected sealed override Matrix<T> InverseCore(MatrixInverseMethod? method, T epshilon)
            => InverseCore2(method, epshilon);
         /// <summary>
         /// <see cref="MultiplyMatrix(Matrix{T})"/> の実態。null チェック済み。
         /// </summary>
         protected sealed override Matrix<T> MultiplyMatrixCore(Matrix<T> value)
         {
            // A column vector can be multiplied only by a scalar, which gives a vector, or by a
            // row vector, which gives the outer product as a general matrix.
            if (value is Matrix<T>.Scalar)
               return MultiplyMatrixCore2(value as Matrix<T>.Scalar);

            if (value is Matrix<T>.VecTrs)
               return MultiplyMatrixCore2(value as Matrix<T>.VecTrs);

            // Any other right-hand matrix type is rejected with NotSupported rather than computed
            // by a general product.
            throw Checker.NotSupported();
         }
         /// <summary>
         /// <see cref="Determinant"/> の実態。
         /// </summary>
         protected sealed override Scalar DeterminantCore()
            => throw Checker.NotSupported();

         /// <summary>
         /// 配列型を迅速に <see cref="Vector"/> 型に変換します。
         /// 明示的に <see cref="ColVector{T}"/> 型に変換することを推奨します。
         /// </summary>
         public static implicit operator Vector(T[] array)
            => MatrixCreator.ToAssignableVector(array, null).AsVector;

         /// <summary>
         /// <see cref="Vector"/> 型行列の累乗。常に特異行列になります。
         /// </summary>
         public static object operator ^(Vector value, int power)
            => null;
         /// <summary>
         /// 行列を転置します。
         /// </summary>
         public static VecTrs operator ~(Vector value)
            => value.TransposeCore2(true);
         /// <summary>
         /// このインスタンスと対象の列ベクトルの外積を返し <see cref="ValueReferenceType.Cache"/> に型付けします。
         /// </summary>
         public static Generl operator &(Vector left, VecTrs right)
            => left.MultiplyMatrixCore2(right).Cache();
         /// <summary>
         /// <see cref="Matrix{T}.Scalar"/> とのスカラー倍。交換則が成り立つため、不要な処理を行います。
         /// </summary>
         public static Vector operator &(Vector left, Scalar right)
            => right.Multiply<Vector>(left);


         /// <summary>
         /// <see cref="SingularValueDecompose"/> の高速版。
         /// </summary>
         public new void SingularValueDecompose() { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="MatrixPowered(int)"/> の高速版。
         /// </summary>
         public new void MatrixPowered(int power) { throw Checker.NotSupported(); }
         /// <summary>
         /// <see cref="Diagonal"/> の高速版。
         /// </summary>
         public new Generl Diagonal() => DiagonalCore2();
         /// <summary>
         /// <see cref="Transpose(bool)"/> の高速版。
         /// </summary>
         public new VecTrs Transpose(bool hermitian = true) => TransposeCore2(hermitian);
         /// <summary>
         /// <see cref="MultiplyMatrix(Matrix{T})"/> の高速版。
         /// </summary>
         public new Vector MultiplyMatrix(Scalar value) => MultiplyMatrixCore2(value);
      }
   }
}
