/*
 * Presents a vector read-only through a selector that receives each element together with its
 * index. The count is the source's Dim, and CompositeBase returns the wrapped vector.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using System;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 関数を渡すだけの <see cref="System.Linq.Enumerable.Select{TSource,TResult}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,int,TResult})"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用する関数の種類の判定に使う戻り値の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeVectorSelectWithIndex<T, TResult> : VectorCollectionCore<TResult>, IComposite<IVector<T>>
        {
            /// <summary>
            /// Gets the view index, which equals the source index. For example, with (x, i) =&gt; x
            /// - i, the source [4, 4, 4] reads as [4, 3, 2].
            /// </summary>
            private readonly Func<T, int, TResult> _selector;
            /// <summary>
            /// Read live on each access, never copied.
            /// </summary>
            private readonly IVector<T> _vector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector">元になる <see cref="IVector{T}"/>を指定します。</param>
            /// <param name="selector">使用する関数の本体を指定します。</param>
            public ReadOnlyPipeVectorSelectWithIndex(IVector<T> vector, Func<T, int, TResult> selector)
            {
                _vector = vector;
                _selector = selector;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override TResult GetImpl(int index)
            {
                // Runs the selector on every read, so the same index read twice calls it twice.
                return _selector(_vector[index], index);
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Keeps the source's length; the selector has no effect on it.
                return _vector.Dim;
            }
            /// <summary>
            /// <see cref="IComposite{T}.CompositeBase"/>プロパティの実装。
            /// </summary>
            IVector<T> IComposite<IVector<T>>.CompositeBase
            {
                get
                {
                    // Returns the live source, so changes to it appear in later reads of this
                    // view.
                    return _vector;
                }
            }
        }
    }
}
