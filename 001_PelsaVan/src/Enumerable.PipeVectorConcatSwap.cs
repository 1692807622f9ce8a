/*
 * Presents two editable vectors as one editable vector laid end to end, with the first vector's
 * elements first. Reads and writes both split the index at the first vector's current Dim and go
 * straight through to the matching source. Nothing is copied, so the view follows later changes in
 * either vector.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 単純な <see cref="System.Linq.Enumerable.Concat{TSource}(System.Collections.Generic.IEnumerable{TSource},System.Collections.Generic.IEnumerable{TSource})"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する要素の型を指定します。</typeparam>
        private sealed partial class PipeVectorConcat<T> : VectorAssignableCollectionCore<T>
        {
            /// <summary>
            /// Holds positions 0 to Dim-1 of the view.
            /// </summary>
            private readonly IEditableVector<T> _vector1;
            /// <summary>
            /// Holds the positions after the first vector's Dim, shifted down by that Dim.
            /// </summary>
            private readonly IEditableVector<T> _vector2;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector1">1つ目の <see cref="IEditableVector{T}"/>を指定します。</param>
            /// <param name="vector2">2つ目の <see cref="IEditableVector{T}"/>を指定します。</param>
            public PipeVectorConcat(IEditableVector<T> vector1, IEditableVector<T> vector2)
            {
                _vector1 = vector1;
                _vector2 = vector2;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override T GetImpl(int index)
            {
                // Any index outside the first vector's range, negative ones included, goes to the
                // second vector. For example, with Dims 3 and 5, index 4 reads vector2[1] and
                // index -1 reads vector2[-4]; the range check for those is left to vector2's
                // indexer.
                if (0 > index || index >= _vector1.Dim)
                {
                    return _vector2[index - _vector1.Dim];
                }
                return _vector1[index];
            }
            /// <summary>
            /// 要素を設定する処理の実装。
            /// </summary>
            protected sealed override void SetImpl(int index, T value)
            {
                // Uses the same split as GetImpl, so a value written at an index is read back from
                // the same source.
                if (0 <= index && index < _vector1.Dim)
                {
                    ((IEditableKeyValueCollection<int, T>)_vector1)[index] = value;
                    // The early return keeps the write from also reaching the second vector.
                    return;
                }
                ((IEditableKeyValueCollection<int, T>)_vector2)[index - _vector1.Dim] = value;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Recomputed on every call so the length follows both sources as they change; with
                // Dims 3 and 5 it is 8.
                return _vector1.Dim + _vector2.Dim;
            }
        }
    }
}
