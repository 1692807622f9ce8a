using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;
using System.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 単純な <see cref="System.Linq.Enumerable.Take{TSource}(System.Collections.Generic.IEnumerable{TSource},int)"/>の代理クラス。
        /// </summary>
        /// <typeparam name="T">使用する関数の種類の判定に使う要素の型を指定します。</typeparam>
        private sealed partial class ReadOnlyPipeListTake<T>: ReadOnlyPipeList<T>
        {
            private readonly IList<T> _list;
            private readonly int _take_index;

            /// <summary>
            /// 初期化クラス。
            /// </summary>
            /// <param name="list">もっている先行評価の要素をかえす<see cref="System.Collections.Generic.IList{T}"/>を指定します。</param>
            /// <param name="takeIndex">使用する終了することになった事を示す値を示す添字を指定します。</param>
            public ReadOnlyPipeListTake(IList<T> list, int takeIndex)
            {
                _list = list;
                _take_index = takeIndex;
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/> クラスの <see cref="ReadOnlyPipeList{T}.GetValue(int)"/> メソッドを上書きしています。
            /// </summary>
            protected sealed override T GetValue(int index)
            {
                // Reads pass straight through to the source list.
                return _list[index];
            }
            /// <summary>
            /// <see cref="ReadOnlyPipeList{T}"/> クラスの <see cref="ReadOnlyPipeList{T}.CountImpl"/> プロパティを上書きしています。
            /// </summary>
            protected sealed override int CountImpl()
            {
                // Returns the take amount, limited to list.Count.
                return System.Math.Min(_take_index, _list.Count);
            }
        }
    }
}
