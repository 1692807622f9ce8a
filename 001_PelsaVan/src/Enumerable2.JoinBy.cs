using System;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 外部要素と指定したキーを持つ内部要素の一致条件を <see cref="PelsaVan.Enumerable2.Join{TOuter,TInner,TKey,TResult}"/>に使用できます。
        /// </summary>
        /// <typeparam name="TKey">内部要素と外部要素を一致させる対象となるキーの型を指定します。</typeparam>
        /// <typeparam name="TOuter">外部要素の型を指定します。</typeparam>
        /// <typeparam name="TInner">内部要素の型を指定します。</typeparam>
        /// <param name="o">外部要素を指定します。</param>
        /// <param name="i">内部要素を指定します。</param>
        private static Tuple<TOuter, TInner, TKey> JoinBy<TKey, TOuter, TInner>(
            System.Collections.Generic.KeyValuePair<TKey, TOuter> o,
            System.Collections.Generic.KeyValuePair<TKey, TInner> i)
        {
            // Takes the key from the outer pair only; when this is used as a join result the inner
            // key is equal to it, so it is not stored.
            return Tuple.Create(o.Value, i.Value, o.Key);
        }
        /// <summary>
        /// 外部要素と指定したキーを持つ内部要素の一致条件を <see cref="PelsaVan.Enumerable2.GroupJoin{TOuter,TInner,TKey,TResult}"/>に使用できます。
        /// </summary>
        /// <typeparam name="TKey">内部要素と外部要素を一致させる対象となるキーの型を指定します。</typeparam>
        /// <typeparam name="TOuter">外部要素の型を指定します。</typeparam>
        /// <typeparam name="TInner">内部要素の型を指定します。</typeparam>
        /// <param name="o">外部要素を指定します。</param>
        /// <param name="i">内部要素を指定します。</param>
        private static Tuple<TOuter, TInner, TKey> GroupJoinBy<TKey, TOuter, TInner>(
            System.Collections.Generic.KeyValuePair<TKey, TOuter> o,
            System.Collections.Generic.KeyValuePair<TKey, TInner> i)
        {
            // Same body as JoinBy, kept under its own name for the GroupJoin path.
            return Tuple.Create(o.Value, i.Value, o.Key);
        }
    }
}
