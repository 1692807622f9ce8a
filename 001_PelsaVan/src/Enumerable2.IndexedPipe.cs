using PelsaVan.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 添字と要素を持つ<see cref="Indexed{T}"/>を生成します。
        /// </summary>
        /// <typeparam name="T">使用中の要素の型を指定します。</typeparam>
        /// <param name="item">この<see cref="Indexed{T}"/>が持つ要素を指定します。</param>
        /// <param name="index">この<see cref="Indexed{T}"/>が持つ添字を指定します。</param>
        private static Indexed<T> IndexedPipe<T>(T item, int index)
        {
            // The argument order is swapped here: the constructor takes the index first, while
            // this method takes the item first, to match the Select-with-index delegate shape.
            return new Indexed<T>(index, item);
        }
    }
}
