/*
 * Presents a list read-only through a selector that is applied to each element when it is read.
 * Nothing is buffered, so the selector runs on every access and the view follows changes in the
 * list. The count is the list's Count.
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
        /// 関数を渡すだけの <see cref="System.Linq.Enumerable.Select{TSource,TResult}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,TResult})"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用する関数の種類の判定に使う戻り値の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeListSelect<T, TResult> : ReadOnlyPipeList<TResult>
        {
            /// <summary>
            /// The list is read live, never copied.
            /// </summary>
            private readonly IList<T> _list;
            /// <summary>
            /// Has no reverse function, which is why this view only reads.
            /// </summary>
            private readonly Func<T, TResult> _selector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="list">もっている要素をかえす<see cref="System.Collections.Generic.IList{T}"/>を指定します。</param>
            /// <param name="selector">使用する関数を示す<see cref="System.Func{T1,T2}"/>を指定します。</param>
            public ReadOnlyPipeListSelect(IList<T> list, Func<T, TResult> selector)
            {
                _list = list;
                _selector = selector;
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/>クラスの<see cref="ReadOnlyPipeList{T}.GetValue(int)"/>メソッドを上書きしています。
            /// </summary>
            protected sealed override TResult GetValue(int index)
            {
                // Runs on each read, so reading the same index twice calls the selector twice.
                return _selector(_list[index]);
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/>クラスの<see cref="ReadOnlyPipeList{T}.CountImpl"/> プロパティを上書きしています。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Selection never changes the length, so a list of 4 gives a view of 4.
                return _list.Count;
            }
        }
    }
}
