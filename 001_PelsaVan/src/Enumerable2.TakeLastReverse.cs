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
        /// 逆順で列挙するクラス。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        private class TakeLastReverse<TSource> : TakeLastCore<TSource>
        {
            private int _count;
            private IEnumerable<TSource> _items;

            /// <summary>
            /// 初期化メソッド。
            /// </summary>
            /// <param name="items">処理を行う要素を指定します。</param>
            /// <param name="count">処理をする要素数を指定します。</param>
            public TakeLastReverse(IEnumerable<TSource> items, int count)
                : base(items, count)
            {
                _items = items;
                _count = count;
            }
            /// <summary>
            /// <see cref="GetEnumerator"/>メソッドの実装。
            /// </summary>
            public override IEnumerator<TSource> GetEnumerator()
            {
                if (_count >= 0)
                {
                    // The queue holds at most _count + 1 items before it is trimmed back. Because
                    // a queue drops the oldest item, this keeps the last _count items, which are
                    // then returned in reverse order.
                    var items = new Queue<TSource>(_count + 1);
                    using (var @enum = _items.GetEnumerator())
                    {
                        while (@enum.MoveNext())
                        {
                            items.Enqueue(@enum.Current);
                            // With a count of 0 every item is dequeued again, which leaves the
                            // result empty.
                            if (items.Count > _count)
                            {
                                items.Dequeue();
                            }
                        }
                    }
                    items.TrimExcess();
                    // The result is cached, and _count = -1 marks it as done, so the source is
                    // enumerated only once.
                    _items = new Stack<TSource>(items);
                    _count = -1;
                }
                return _items.GetEnumerator();
            }
        }
    }
}
