/*
 * Presents the first takeIndex elements of an editable vector. Reads and writes pass the index to
 * the source unchanged, and only the reported count is cut down to the smaller of the take amount
 * and the source's Dim. The view holds no copy, so it follows later changes in the source.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 単純な <see cref="System.Linq.Enumerable.Take{TSource}(System.Collections.Generic.IEnumerable{TSource},int)"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する要素の型を指定します。</typeparam>
        private sealed partial class PipeVectorTake<T> : VectorAssignableCollectionCore<T>
        {
            /// <summary>
            /// The take amount. For example, a take of 3 over a source of 5 gives a count of 3,
            /// while a take of 10 over a source of 4 gives 4.
            /// </summary>
            private readonly int _take_index;
            /// <summary>
            /// The source that every element access passes through to.
            /// </summary>
            private readonly IEditableVector<T> _vector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector">使用する <see cref="IEditableVector{T}"/>を指定します。</param>
            /// <param name="takeIndex">使用する終了することになった事を示す値を指定します。</param>
            public PipeVectorTake(IEditableVector<T> vector, int takeIndex)
            {
                // takeIndex is stored as given; a negative value is not rejected here and would
                // come through Math.Min as a negative count.
                _vector = vector;
                _take_index = takeIndex;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override T GetImpl(int index)
            {
                // No offset is needed, because the view starts at the source's first element.
                return _vector[index];
            }
            /// <summary>
            /// 要素を設定する処理の実装。
            /// </summary>
            protected sealed override void SetImpl(int index, T value)
            {
                ((IEditableKeyValueCollection<int, T>)_vector)[index] = value;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Returns takeIndex limited to the source length.
                return System.Math.Min(_take_index, _vector.Dim);
            }
        }
    }
}
