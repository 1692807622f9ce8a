/*
 * Presents a read-only vector with its first skipIndex elements hidden. Each read shifts the index
 * up by skipIndex, and the count is Dim minus the skip, passed through LimitMin with 0.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 単純な <see cref="System.Linq.Enumerable.Skip{TSource}(System.Collections.Generic.IEnumerable{TSource},int)"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する要素の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeVectorSkip<T> : VectorCollectionCore<T>
        {
            /// <summary>
            /// Added to every index; with a skip of 3, view index 0 reads source index 3.
            /// </summary>
            private readonly int _skip_index;
            /// <summary>
            /// Read live, so a later change in the source's Dim changes the count.
            /// </summary>
            private readonly IVector<T> _vector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector">使用する <see cref="IVector{T}"/>を指定します。</param>
            /// <param name="skipIndex">使用する開始することになった事を示す値を指定します。</param>
            public ReadOnlyPipeVectorSkip(IVector<T> vector, int skipIndex)
            {
                _vector = vector;
                _skip_index = skipIndex;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override T GetImpl(int index)
            {
                // With Dim 6 and a skip of 3, view indexes 0 to 2 read source indexes 3 to 5.
                return _vector[index + _skip_index];
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // The raw difference goes negative once the skip passes the end; for example, Dim
                // 2 and skip 4 give -2, which is handed to LimitMin with a bound of 0.
                return TypeInference.LimitMin(_vector.Dim - _skip_index, 0);
            }
        }
    }
}
