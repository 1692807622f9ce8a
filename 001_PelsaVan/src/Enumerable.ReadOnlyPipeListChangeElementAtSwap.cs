/*
 * Presents a list as read-only with one position showing a replacement value, without writing to
 * the list. Every other index reads straight from the list, and the count is the list's own Count,
 * so the replacement never changes the length.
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
        /// 指定した添字の要素を新しい値に置き換える代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う戻り値の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeListChangeElementAt<T> : ReadOnlyPipeList<T>
        {
            /// <summary>
            /// The value shown at _index instead of the list's element.
            /// </summary>
            private readonly T _element;
            /// <summary>
            /// The position that is replaced. If it falls outside 0 to Count-1, the replacement
            /// never appears.
            /// </summary>
            private readonly int _index;
            /// <summary>
            /// The list is not changed; the view keeps reading from it live.
            /// </summary>
            private readonly IList<T> _list;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="list">もっている要素をかえす<see cref="System.Collections.Generic.IList{T}"/>を指定します。</param>
            /// <param name="index">使用する変更の要因となる添字を指します。</param>
            /// <param name="element">変更後の値を指します。</param>
            public ReadOnlyPipeListChangeElementAt(IList<T> list, int index, T element)
            {
                _list = list;
                _index = index;
                _element = element;
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/>クラスの<see cref="ReadOnlyPipeList{T}.GetValue(int)"/>メソッドを上書きしています。
            /// </summary>
            protected sealed override T GetValue(int index)
            {
                // For example, with list [a, b, c], index 1 and element x, the view reads a, x, c.
                if (index != _index)
                {
                    return _list[index];
                }
                // Reached only for _index itself, so the list's element there is never read.
                return _element;
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/>クラスの<see cref="ReadOnlyPipeList{T}.CountImpl"/> プロパティを上書きしています。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // The replacement never adds an element, so the length matches the list.
                return _list.Count;
            }
        }
    }
}
