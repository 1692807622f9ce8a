/*
 * Presents an editable vector through a pair of conversion functions. Reads apply the forward
 * selector to the source element. Writes convert the value back with the reverse selector and
 * store the result in the source, so nothing is buffered and every access goes to the source. The
 * element count is the source's Dim, and the IComposite interface hands out the wrapped vector
 * itself.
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
        /// 関数を渡すだけの <see cref="System.Linq.Enumerable.Select{TSource,TResult}(System.Collections.Generic.IEnumerable{TSource},System.Func{TSource,TResult})"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う要素の型を指定します。</typeparam>
        /// <typeparam name="TResult">使用する関数の種類の判定に使う戻り値の型を指定します。</typeparam>
        private sealed partial class PipeVectorSelect<T, TResult> : VectorAssignableCollectionCore<TResult>, IComposite<IEditableVector<T>>
        {
            /// <summary>
            /// Runs on every read, so an expensive or side-effecting selector runs once per access
            /// and is never cached.
            /// </summary>
            private readonly Func<T, TResult> _selector;
            /// <summary>
            /// Used only by writes. A value v written and then read back comes out as
            /// _selector(_selector_rev(v)), which equals v only when the two functions undo each
            /// other.
            /// </summary>
            private readonly Func<TResult, T> _selector_rev;
            /// <summary>
            /// The source keeps the stored elements; this view holds no copies of them.
            /// </summary>
            private readonly IEditableVector<T> _vector;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="vector">元になる <see cref="IEditableVector{T}"/>を指定します。</param>
            /// <param name="selector">使用する関数の本体を指定します。</param>
            /// <param name="selectorRev">使用する関数の本体を指定します。（逆方向へ変換する）</param>
            public PipeVectorSelect(IEditableVector<T> vector, Func<T, TResult> selector, Func<TResult, T> selectorRev)
            {
                _vector = vector;
                _selector = selector;
                _selector_rev = selectorRev;
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.GetImpl(int)"/>の実装。
            /// </summary>
            protected sealed override TResult GetImpl(int index)
            {
                // The index is passed unchanged, because the view maps one to one onto the source.
                return _selector(_vector[index]);
            }
            /// <summary>
            /// 要素を設定する処理の実装。
            /// </summary>
            protected sealed override void SetImpl(int index, TResult value)
            {
                ((IEditableKeyValueCollection<int, T>)_vector)[index] = _selector_rev(value);
            }
            /// <summary>
            /// <see cref="VectorCollectionCore{T}.CountImpl"/>の実装。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // The view is exactly as long as the source, and that length is read again on each
                // call.
                return _vector.Dim;
            }
            /// <summary>
            /// <see cref="IComposite{T}.CompositeBase"/>プロパティの実装。
            /// </summary>
            IEditableVector<T> IComposite<IEditableVector<T>>.CompositeBase
            {
                get
                {
                    // Returns the live source rather than a snapshot, so changes made through it
                    // show up in this view.
                    return _vector;
                }
            }
        }
    }
}
