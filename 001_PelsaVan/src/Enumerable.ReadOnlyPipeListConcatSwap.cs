/*
 * Presents two lists as one read-only list, with the first list's elements first. Each read splits
 * the index at the first list's current Count. Nothing is copied, so the view follows later
 * changes in either list.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using System;
using System.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 単純な <see cref="System.Linq.Enumerable.Concat{TSource}(System.Collections.Generic.IEnumerable{TSource},System.Collections.Generic.IEnumerable{TSource})"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う要素の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeListConcat<T>: ReadOnlyPipeList<T>
        {
            /// <summary>
            /// Holds positions 0 to Count-1 of the view.
            /// </summary>
            private readonly IList<T> _list1;
            /// <summary>
            /// Holds the positions after the first list's Count, shifted down by that Count.
            /// </summary>
            private readonly IList<T> _list2;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="list1">もっている1つ目の要素をかえす<see cref="System.Collections.Generic.IList{T}"/>を指定します。</param>
            /// <param name="list2">もっている2つ目の要素をかえす<see cref="System.Collections.Generic.IList{T}"/>を指定します。</param>
            public ReadOnlyPipeListConcat(IList<T> list1, IList<T> list2)
            {
                _list1 = list1;
                _list2 = list2;
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/> クラスの <see cref="ReadOnlyPipeList{T}.GetValue(int)"/> メソッドを上書きしています。
            /// </summary>
            protected sealed override T GetValue(int index)
            {
                // Any index outside the first list's range, negative ones included, goes to the
                // second list. For example, with Counts 2 and 3, index 3 reads list2[1] and index
                // -1 reads list2[-3].
                if (0 > index || index >= _list1.Count)
                {
                    // Out-of-range indexes are left to the second list's indexer to handle.
                    return _list2[index - _list1.Count];
                }
                return _list1[index];
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/> クラスの <see cref="ReadOnlyPipeList{T}.CountImpl"/> プロパティを上書きしています。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Read on every call, so it tracks both lists; with Counts 2 and 3 it returns 5.
                return _list1.Count + _list2.Count;
            }
        }
    }
}
