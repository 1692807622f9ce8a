/*
 * Static forwarders that expose the two state flags of AggregateAsParallelCore as generic methods.
 * The TArgs and TResult type parameters play no part in the bodies.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;
using System.Collections;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/>メソッドが初めて実行されたのかを判定する鍵を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TArgs">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用中の要素の型を指定します。</typeparam>
        /// <param name="signal">条件を判定する値を取得する鍵を指定します。</param>
        private static bool IsNextEnumeration<TSource, TArgs, TResult>(AggregateAsParallelCore<TSource> signal)
        {
            // True while no enumerator is live: before the first GetEnumerator, and again after
            // ThreadComplete or CompleteEnumeration clears it.
            return signal.NextEnumeration;
        }
        /// <summary>
        /// <see cref="System.Collections.Generic.IEnumerable{T}.GetEnumerator"/>メソッド内でメソッド側の処理が完了したのかを判定する鍵を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TArgs">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用中の要素の型を指定します。</typeparam>
        /// <param name="signal">条件を判定する値を取得する鍵を指定します。</param>
        private static bool IsComplete<TSource, TArgs, TResult>(AggregateAsParallelCore<TSource> signal)
        {
            // Becomes true once ThreadComplete runs; nothing in the core class sets it back to
            // false.
            return signal.Complete;
        }
    }
}
