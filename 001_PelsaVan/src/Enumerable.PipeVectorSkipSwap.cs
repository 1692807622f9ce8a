/*
 * Presents an editable vector with its first skipIndex elements hidden. Every read and write
 * shifts the index up by skipIndex before going to the source. The length is the source's Dim
 * minus the skip, passed through LimitMin with 0. Nothing is copied, so a change in the source's
 * size moves the view's length with it.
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
        private sealed partial class PipeVectorSkip<T> : VectorAssignableCollectionCore<T>
        {
            /// <summary>
            /// Added to every index. For example, with a skip of 2, view index 0 is source index 2.
            /// </summary>
            private readonly int _skip_index;
            private readonly IEditableVector<T> _vector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector">使用する <see cref="IEditableVector{T}"/>を指定します。</param>
            /// <param name="skipIndex">使用する開始することになった事を示す値を指定します。</param>
            public PipeVectorSkip(IEditableVector<T> vector, int skipIndex)
            {
                // A negative skipIndex is stored as given; it would move reads before the source's
                // start and make the count larger than Dim.
                _vector = vector;
                _skip_index = skipIndex;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override T GetImpl(int index)
            {
                // With a source Dim of 5 and a skip of 2, view indexes 0 to 2 read source indexes
                // 2 to 4.
                return _vector[index + _skip_index];
            }
            /// <summary>
            /// 要素を設定する処理の実装。
            /// </summary>
            protected sealed override void SetImpl(int index, T value)
            {
                ((IEditableKeyValueCollection<int, T>)_vector)[index + _skip_index] = value;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // The raw difference goes negative when the skip passes the end; for example, Dim
                // 5 and skip 7 give -2, which is then handed to LimitMin with a bound of 0.
                return TypeInference.LimitMin(_vector.Dim - _skip_index, 0);
            }
        }
    }
}
