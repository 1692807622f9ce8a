/*
 * Reduces a group to a pair of its key and its first element.
 */
using System.Linq;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// <see cref="System.Collections.Generic.KeyValuePair{TKey,TValue}"/>を使ってグループを作ります。
        /// </summary>
        /// <typeparam name="TKey">グループに含まれている要素のキーの型を指定します。</typeparam>
        /// <typeparam name="TValue">グループに含まれている要素の値の型を指定します。</typeparam>
        /// <param name="g">グループを指定します。</param>
        private static System.Collections.Generic.KeyValuePair<TKey, TValue> Pair<TKey, TValue>(
            System.Linq.IGrouping<TKey, TValue> g)
        {
            // First throws InvalidOperationException for an empty group, and every element after
            // the first is dropped.
            return TypeInference.KeyValuePair(g.Key, g.First());
        }
    }
}
