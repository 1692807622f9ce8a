/*
 * Enumerates the last count elements of a source. On the first GetEnumerator it drains the source
 * through a queue that never holds more than count + 1 items. It then replaces _items with that
 * queue and sets _count to -1 as a done marker, so later enumerations replay the cached result
 * without reading the source again. A negative count from the start skips buffering and enumerates
 * the source as it is. GetEnumerator is virtual so a subclass can replace the buffering.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;
using System.Collections;
using System.Collections.Generic;
namespace PelsaVan
{
    /// <summary>
    /// 定義などの処理が不要の <see cref="System.Collections.IEnumerable"/>を定義するためのクラス。
    /// </summary>
    public static partial class Enumerable2
    {
        /// <summary>
        /// 末尾の要素を列挙するクラス。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        private partial class TakeLastCore<TSource> : NonElement, IEnumerable<TSource>
        {
            /// <summary>
            /// A value of 0 or more means buffering is still to be done; -1 means _items already
            /// holds the result.
            /// </summary>
            private int _count;
            /// <summary>
            /// Holds the source at first, then the buffered tail after the first enumeration.
            /// </summary>
            private IEnumerable<TSource> _items;

            /// <summary>
            /// 初期化メソッド。
            /// </summary>
            /// <param name="items">処理を行う要素を指定します。</param>
            /// <param name="count">処理をする要素数を指定します。</param>
            public TakeLastCore(IEnumerable<TSource> items, int count)
            {
                _items = items;
                _count = count;
            }
            /// <summary>
            /// <see cref="GetEnumerator"/>メソッドの実装。
            /// </summary>
            public virtual IEnumerator<TSource> GetEnumerator()
            {
                if (_count >= 0)
                {
                    // Sized for count + 1, because the queue holds one extra item just before the
                    // oldest one is dropped.
                    var items = new Queue<TSource>(_count + 1);
                    using (var @enum = _items.GetEnumerator())
                    {
                        while (@enum.MoveNext())
                        {
                            items.Enqueue(@enum.Current);
                            // For example, with source 1 to 5 and count 2, the queue goes [1],
                            // [1,2], [2,3], [3,4], [4,5]. With a count of 0, every item is removed
                            // at once and the result is empty.
                            if (items.Count > _count)
                            {
                                items.Dequeue();
                            }
                        }
                    }
                    // Gives back the spare slot once the final size is known.
                    items.TrimExcess();
                    _items = items;
                    // Marks the work as done, so the source is read only once even if this object
                    // is enumerated many times.
                    _count = -1;
                }
                return _items.GetEnumerator();
            }
            /// <summary>
            /// <see cref="GetEnumerator"/>メソッドの実装。
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                // Routes non-generic enumeration through the virtual method, so an override also
                // applies here.
                return GetEnumerator();
            }
            /// <summary>
            /// 型を示す文字列を取得します。
            /// </summary>
            public override string ToString()
            {
                return ToTypeString();
            }
        }
    }
}
