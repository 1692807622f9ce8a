namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 指定した値比較の結果を降順にした値を取得します。
        /// </summary>
        /// <typeparam name="TSource">列挙中の要素の型を指定します。</typeparam>
        /// <typeparam name="TKey">列挙中の要素のキーの型を指定します。</typeparam>
        /// <param name="x">同じ型の要素を指定します。</param>
        /// <param name="y">同じ型の要素を指定します。</param>
        private static int Descending<TSource, TKey>(
            TKey x, TKey y)
        {
            // Negates the ascending comparison to reverse the order. Negating int.MinValue
            // overflows to itself, so a comparer returning it would keep its sign.
            return -OperationInfo.Info<TKey>().Compare(x, y);
        }
    }
}
