/*
 * Presents two read-only vectors as one vector, with the first vector's elements first. Each read
 * splits the index at the first vector's current Dim. Nothing is copied, so the view follows
 * changes in either source.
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
        private sealed partial class ReadOnlyPipeVectorConcat<T> : VectorCollectionCore<T>
        {
            /// <summary>
            /// Holds positions 0 to Dim-1.
            /// </summary>
            private readonly IVector<T> _vector1;
            /// <summary>
            /// Holds the positions after the first vector's Dim, shifted down by it.
            /// </summary>
            private readonly IVector<T> _vector2;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector1">1つ目の <see cref="IVector{T}"/>を指定します。</param>
            /// <param name="vector2">2つ目の <see cref="IVector{T}"/>を指定します。</param>
            public ReadOnlyPipeVectorConcat(IVector<T> vector1, IVector<T> vector2)
            {
                _vector1 = vector1;
                _vector2 = vector2;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override T GetImpl(int index)
            {
                // Anything outside the first vector's range, negative ones included, goes to the
                // second vector. For example, with Dims 3 and 2, index 4 reads vector2[1] and
                // index -1 reads vector2[-4].
                if (0 > index || index >= _vector1.Dim)
                {
                    // Range checks for such indexes are left to the second vector's indexer.
                    return _vector2[index - _vector1.Dim];
                }
                return _vector1[index];
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Recomputed on each call; with Dims 3 and 2 it returns 5.
                return _vector1.Dim + _vector2.Dim;
            }
        }
    }
}
