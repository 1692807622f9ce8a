/*
 * Step function for a running aggregate that counts items in the key and combines values in the
 * value.
 */
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 次の添字と、要素を加算した値を持つ<see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>を生成します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <param name="seed">基になる<see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>を指定します。</param>
        /// <param name="next">加算する要素を指定します。</param>
        private static System.Collections.Generic.KeyValuePair<int, TSource> NextIndex<TSource>(
        System.Collections.Generic.KeyValuePair<int, TSource> seed, TSource next)
        {
            // The key goes up by one per item, and the value is combined with
            // OperationInfo.Invoke.Add. For example, seed (2, s) and next n give key 3 and Add(s,
            // n).
            return TypeInference.Cache(seed.Key + 1).WithValue(OperationInfo.Invoke.Add(seed.Value, next));
        }
    }
}
