/*
 * Makes a column vector directly over a caller's one-dimensional array, sized by the array length
 * with one column. Reads and writes go to that array, so changes made through either the vector or
 * the array show in the other.
 */
using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

#pragma warning disable 1591
namespace PelsaVan.Numerics.Matrixes
{
    partial class Matrix<T>
    {
        partial class Vector
        {
            #region ArrayBase
            /// <summary>
            /// 配列を元にした列ベクトルです。ピボットなどの作業用ベクトルとしても使います。
            /// </summary>
            public sealed partial class Array :
                AssignableVector<T, Dimension.DynamicConst>,
                IEditableVector<T>, IComposite<T[]>
            {
                private readonly T[] _array;

                /// <summary>
                /// 要素数 <paramref name="dim"/> の既定値の配列を作ります。
                /// </summary>
                public Array(int dim, EditCounter counter = null) : this(new T[dim], counter) { }
                /// <summary>
                /// 配列は複写せずにそのまま使います。
                /// </summary>
                public Array(T[] array, EditCounter counter = null)
                    : base(new Dimension.DynamicConst(array.Length), Dimension.One1, counter)
                {
                    // Kept by reference, so the length stays array.Length. A null array fails at
                    // array.Length in the base call, before this line runs.
                    _array = array;
                }

                /// <summary>
                /// 元の配列を取得します。
                /// </summary>
                public T[] BaseArray { get { return _array; } }
                T[] IComposite<T[]>.CompositeBase { get { return _array; } }

                /// <summary>
                /// 指定したインデックスの値を取得、設定します。
                /// </summary>
                public new T this[int index] { get { return _array[index]; } set { _array[index] = value; } }

                /// <summary>
                /// No bounds check here; an index outside 0 to Length-1 throws
                /// IndexOutOfRangeException from the array.
                /// </summary>
                protected sealed override T GetItemCore(int i) { return _array[i]; }
                protected sealed override void SetItemImpl(int i, T value) { _array[i] = value; }
                /// <summary>
                /// Hands out the backing array itself, whether forAssign is true or false.
                /// </summary>
                internal sealed override object __GetData(bool forAssign) { return _array; }
                /// <summary>
                /// OriginalSource is the flag that the outer-product creator ORs into its result
                /// type.
                /// </summary>
                protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }
                public sealed override bool IsSynchronized { get { return false; } }

                /// <summary>
                /// Enumerates the backing array in index order, from 0 upward.
                /// </summary>
                IEnumerator<T> IEnumerable<T>.GetEnumerator() { return ((IEnumerable<T>)_array).GetEnumerator(); }
            }
            #endregion
        }
    }
}
#pragma warning restore 1591
