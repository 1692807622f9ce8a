/*
 * Wraps any sequence as a plain IEnumerable, with a null argument replaced in the constructor so
 * that enumeration never starts from a null field. Both GetEnumerator methods delegate to the
 * stored sequence.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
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
        /// 定義などの処理が不要の <see cref="IEnumerable"/>を定義するためのクラス。
        /// </summary>
        /// <typeparam name="T">使用中の要素の型を指定します。</typeparam>
        private partial class EnumerableComponent<T> : IEnumerable<T>
        {
            /// <summary>
            /// Holds the caller's sequence by reference, not a copy, so enumeration shows later
            /// changes in it.
            /// </summary>
            private readonly IEnumerable<T> _component;

            /// <summary>
            /// 初期化メソッド。
            /// </summary>
            public EnumerableComponent(IEnumerable<T> component)
            {
                // A null argument is swapped for what TypeInference.ToEmpty returns; a non-null
                // one is kept as given.
                _component = component ?? TypeInference.ToEmpty(component);
            }
            /// <summary>
            /// <see cref="_component"/>プロパティの<see cref="GetEnumerator"/>メソッドを実行します。
            /// </summary>
            public IEnumerator<T> GetEnumerator()
            {
                // Every call asks the stored sequence for a fresh enumerator, so each enumeration
                // starts from its beginning.
                return _component.GetEnumerator();
            }
            /// <summary>
            /// <see cref="_component"/>プロパティの<see cref="GetEnumerator"/>メソッドを実行します。
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                // Same as the generic GetEnumerator, for non-generic callers.
                return _component.GetEnumerator();
            }
        }
    }
}
