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
        private sealed partial class ReadOnlyPipeVectorTake<T> : VectorCollectionCore<T>
        {
            private readonly int _take_index;
            private readonly IVector<T> _vector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector">使用する <see cref="IVector{T}"/>を指定します。</param>
            /// <param name="takeIndex">使用する終了することになった事を示す値を指定します。</param>
            public ReadOnlyPipeVectorTake(IVector<T> vector, int takeIndex)
            {
                _vector = vector;
                _take_index = takeIndex;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override T GetImpl(int index)
            {
                // Reads pass straight through to the source.
                return _vector[index];
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // The length is the take amount, capped at the source length.
                return System.Math.Min(_take_index, _vector.Dim);
            }
        }
    }
}
