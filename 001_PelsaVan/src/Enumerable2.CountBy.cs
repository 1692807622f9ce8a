namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 列挙した要素を数える数式を集計処理に使用できます。
        /// </summary>
        /// <typeparam name="TSource">列挙中の要素の型を指定します。</typeparam>
        /// <typeparam name="TOuterKey">列挙元の要素を数える際の一意となる要素の型を指定します。</typeparam>
        /// <typeparam name="TInnerKey">列挙済みの要素を数える際の一意となる要素の型を指定します。</typeparam>
        /// <param name="count">累計要素数を指定します。</param>
        /// <param name="item">累計要素数に加える要素を指定します。</param>
        private static int CountBy<TSource, TOuterKey, TInnerKey>(
            int count, TSource item)
        {
            // The item is ignored; each call adds one, so folding over three items from 0 gives 3.
            return ++count;
        }
    }
}
