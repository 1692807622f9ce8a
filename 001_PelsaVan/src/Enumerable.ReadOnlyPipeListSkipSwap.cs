/*
 * Presents a list read-only with its first skipIndex elements hidden. Each read shifts the index
 * up by skipIndex. The count is the list's Count minus the skip, passed through LimitMin with 0.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using System.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 単純な <see cref="System.Linq.Enumerable.Skip{TSource}(System.Collections.Generic.IEnumerable{TSource},int)"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う要素の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeListSkip<T>: ReadOnlyPipeList<T>
        {
            /// <summary>
            /// Read live on every access, so a later change in its size changes this view's count.
            /// </summary>
            private readonly IList<T> _list;
            /// <summary>
            /// Added to every index; with a skip of 2, view index 0 reads list index 2.
            /// </summary>
            private readonly int _skip_index;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="list">もっている先行評価の要素をかえす<see cref="System.Collections.Generic.IList{T}"/>を指定します。</param>
            /// <param name="skipIndex">使用する開始することになった事を示す値を示す添字を指定します。</param>
            public ReadOnlyPipeListSkip(IList<T> list, int skipIndex)
            {
                _list = list;
                _skip_index = skipIndex;
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/> クラスの <see cref="ReadOnlyPipeList{T}.GetValue(int)"/> メソッドを上書きしています。
            /// </summary>
            protected sealed override T GetValue(int index)
            {
                // With Count 5 and a skip of 2, view indexes 0 to 2 read list indexes 2 to 4.
                return _list[index + _skip_index];
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/> クラスの <see cref="ReadOnlyPipeList{T}.CountImpl"/> プロパティを上書きしています。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // The raw difference is negative when the skip passes the end; for example, Count
                // 3 and skip 5 give -2, which is handed to LimitMin with a bound of 0.
                return TypeInference.LimitMin(_list.Count - _skip_index, 0);
            }
        }
    }
}
