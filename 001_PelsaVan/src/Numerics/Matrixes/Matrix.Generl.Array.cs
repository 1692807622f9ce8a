/*
 * Wraps a caller-supplied T[,] as a general matrix whose two sizes are fixed as DynamicConst
 * objects when it is built. Every read and write, whether through the indexers, the interface
 * setters or GetItemCore/SetItemImpl, goes straight to the backing array. Only replacing the whole
 * array through BaseArray notifies the edit counter. The assign type it reports is OriginalSource.
 */
using PelsaVan.Collections.Generic;

#pragma warning disable 1591
namespace PelsaVan.Numerics.Matrixes
{
    partial class Matrix<T>
    {
        public abstract partial class Generl : Matrix<T>
        {
            #region ArrayBase
            public sealed partial class Array :
                Dim<Dimension.DynamicConst, Dimension.DynamicConst>,
                ISyncCollection
            {
                /// <summary>
                /// Both explicit interface views return this same object, so assignment helpers
                /// work on this instance and not on a copy.
                /// </summary>
                Matrix<T>.Generl IAssignableGenerl<T>.AsMatrix { get { return this; } }
                Matrix<T> IAssignableMatrix<T>.AsBase { get { return this; } }

                public new T[,] BaseArray { get { return _array; }
                    set {
                        // A null array, or one smaller than the current DimI or DimJ in either
                        // direction, is ignored without error; a larger one is accepted, and this
                        // setter itself does not change DimI or DimJ.
                        if (value != null && value.DimI() >= DimI && value.DimJ() >= DimJ)
                        {
                            _array = value;
                            GetEditCounterImpl().Edited();
                        }
                    }
                }
                /// <summary>
                /// Falls back to EditCounter.NullCounter when no counter was given, so callers
                /// never receive null.
                /// </summary>
                protected sealed override EditCounter GetEditCounterImpl() { return _counter ?? EditCounter.NullCounter; }
                /// <summary>
                /// LimitMin(2) is applied to each requested size before the array is allocated.
                /// </summary>
                public Array(int dimI, int dimJ, EditCounter counter = null) : this(new T[dimI.LimitMin(2), dimJ.LimitMin(2)], counter) { }
                /// <summary>
                /// The sizes come from the array once, here; the array reference itself is stored,
                /// so the caller and this matrix share the same storage.
                /// </summary>
                public Array(T[,] array, EditCounter counter = null) : base(new Dimension.DynamicConst(array.DimI()), new Dimension.DynamicConst(array.DimJ()))
                {
                    _array = array;
                    _counter = counter;
                }
                /// <summary>
                /// 指定したインデックスの値を取得、設定します。
                /// </summary>
                /// <param name="i">i番目の次元です。</param>
                /// <param name="j">j番目の次元です。</param>
                public new T this[int i, int j] { get { return _array[i, j]; } set { _array[i, j] = value; } }
                /// <summary>
                /// 指定した<paramref name="index"/>の値を取得、設定します。
                /// </summary>
                /// <param name="index">インデックスを格納した値です。</param>
                public new T this[Indexes2 index] { get { return _array[index.I, index.J]; } set { _array[index.I, index.J] = value; } }
                /// <summary>
                /// These setter-only interface indexers write into the same backing array as the
                /// public indexers.
                /// </summary>
                T IMatrixSetter<T>.this[int i, int j] { set { _array[i, j] = value; } }
                T IKeyValueSetter<Indexes2, T>.this[Indexes2 index] { set { _array[index.I, index.J] = value; } }
                /// <summary>
                /// 行列の内容を指定した行列へコピーします。
                /// </summary>
                /// <param name="value">コピー先です。</param>
                public void Assign(IMatrix<T> value) { AssignImpl(value); }
                protected sealed override T GetItemCore(int i, int j) { return _array[i, j]; }
                protected sealed override void SetItemImpl(int i, int j, T value) { _array[i, j] = value; }
                /// <summary>
                /// Returning true marks this matrix as writable element by element through
                /// SetItemImpl.
                /// </summary>
                protected override sealed bool SetItemImplemented() { return true; }

                protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }
            }
            #endregion
           
        }
    }

    partial class Matrix<T>
    {
        partial class Generl
        {
            partial class Array : IAssignableGenerl<T>
            {
            }
        }
    }
}
#pragma warning restore 1591
