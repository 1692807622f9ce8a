/*
 * Builds an IGrouping from a sequence of key/value pairs. The pairs are projected with the
 * selector from OperationInfoConverter.ValueGetter, and the result is handed to ToGroup together
 * with a group key. Two overloads take that key from the Value of a KeyValuePair, and the other
 * two take it directly. The Join-named and plain variants have identical bodies, so changing one
 * and not its twin would make them diverge.
 */
using System.Linq;
using System.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 結合に失敗した要素を<see cref="Enumerable.Empty{T}"/>を使って補ったグループを取得します。
        /// </summary>
        /// <typeparam name="TKey">列挙中の要素のキーの型を指定します。</typeparam>
        /// <typeparam name="TGroupValue">グループに含まれている結合先で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <typeparam name="TValueValue">グループに含まれている結合元で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <param name="group">規定値を補う対象となるグループを指定します。</param>
        /// <param name="items">補う容量を決めるのに使用する要素を指定します。</param>
        private static IGrouping<TGroupValue, TValueValue> DefaultGroup
            <TKey, TGroupValue, TValueValue>(
                KeyValuePair<TKey, TGroupValue> group,
                IEnumerable<KeyValuePair<TKey, TValueValue>> items)
        {
            // Only group.Value becomes the grouping's key; group.Key is not read, and the keys
            // inside items are not compared with it.
            return
                ToGroup(
                    items
                    .Select(OperationInfoConverter.ValueGetter<TKey, TValueValue>()),
                    group.Value);
        }
        /// <summary>
        /// 結合に失敗した要素を<see cref="Enumerable.Empty{T}"/>を使って補ったグループを取得します。
        /// </summary>
        /// <typeparam name="TKey">列挙中の要素のキーの型を指定します。</typeparam>
        /// <typeparam name="TGroupValue">グループに含まれている結合先で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <typeparam name="TValueValue">グループに含まれている結合元で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <param name="group">規定値を補う対象となるグループを指定します。</param>
        /// <param name="items">補う容量を決めるのに使用する要素を指定します。</param>
        private static IGrouping<TGroupValue, TValueValue> DefaultGroupJoin
            <TKey, TGroupValue, TValueValue>(
                KeyValuePair<TKey, TGroupValue> group,
                IEnumerable<KeyValuePair<TKey, TValueValue>> items)
        {
            // Same steps as DefaultGroup with the same type parameters. Select is deferred, so the
            // projection runs only when the produced sequence is enumerated.
            return
                ToGroup(
                    items
                    .Select(OperationInfoConverter.ValueGetter<TKey, TValueValue>()),
                    group.Value);
        }
        /// <summary>
        /// 結合に失敗した要素を<see cref="Enumerable.Empty{T}"/>を使って補ったグループを取得します。
        /// </summary>
        /// <typeparam name="TGroupValue">グループに含まれている結合先で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <typeparam name="TValueValue">グループに含まれている結合元で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <param name="group">規定値を補う対象となるグループを指定します。</param>
        /// <param name="items">補う容量を決めるのに使用する要素を指定します。</param>
        private static IGrouping<TGroupValue, TValueValue> DefaultGroup
            <TGroupValue, TValueValue>(
                TGroupValue group,
                IEnumerable<KeyValuePair<TGroupValue, TValueValue>> items)
        {
            // Here the key is passed in directly. The keys carried by the items have the key's
            // type, but they are not checked against it.
            return
                ToGroup(
                    items
                    .Select(OperationInfoConverter.ValueGetter<TGroupValue, TValueValue>()),
                    group);
        }
        /// <summary>
        /// 結合に失敗した要素を<see cref="Enumerable.Empty{T}"/>を使って補ったグループを取得します。
        /// </summary>
        /// <typeparam name="TGroupValue">グループに含まれている結合先で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <typeparam name="TValueValue">グループに含まれている結合元で使用されているキーを含んだ要素の型を指定します。</typeparam>
        /// <param name="group">規定値を補う対象となるグループを指定します。</param>
        /// <param name="items">補う容量を決めるのに使用する要素を指定します。</param>
        private static IGrouping<TGroupValue, TValueValue> DefaultGroupJoin
            <TGroupValue, TValueValue>(
                TGroupValue group,
                IEnumerable<KeyValuePair<TGroupValue, TValueValue>> items)
        {
            // Same steps as the two-argument DefaultGroup. An empty items sequence still yields a
            // grouping with the given key and nothing to enumerate in the projected values.
            return
                ToGroup(
                    items
                    .Select(OperationInfoConverter.ValueGetter<TGroupValue, TValueValue>()),
                    group);
        }
    }
}
