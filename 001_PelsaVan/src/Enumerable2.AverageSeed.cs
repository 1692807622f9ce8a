using static PelsaVan.ComponentModel.PelsaVanCore;
using System.Collections.Generic;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 規定値を持ち、弱子 <see cref="System.Double"/>用であることを示す<see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>を生成します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TKey">使用中の要素の型を指定します。</typeparam>
        private static System.Collections.Generic.KeyValuePair<int, double> DefaultSum<TSource, TKey>()
        {
            // Seed for averaging: the key is the count and the value is the running sum, both
            // starting at zero.
            return TypeInference.Cache(0).WithValue(0d);
        }
        /// <summary>
        /// 弱子 <see cref="System.Double"/>用であることを示す <see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>の数の合計で除算した結果を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TKey">使用中の要素の型を指定します。</typeparam>
        /// <param name="sum">計算に使用する弱子 <see cref="System.Double"/>用、総和、数で構成される<see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>を指定します。</param>
        private static double Average<TSource, TKey>(
            KeyValuePair<int, double> sum)
        {
            // The key is the element count. With a count of zero the result is NaN, because this
            // is double division (0/0). For example, a sum of 10.0 over 4 items gives 2.5.
            return sum.Value / sum.Key;
        }
        /// <summary>
        /// 弱子 <see cref="System.Double"/>用であることを示す <see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>の数の合計で除算した結果を取得します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TOuterKey">計算に使用する要素を使って作られた一意となるキーの型を指定します。</typeparam>
        /// <typeparam name="TInnerKey">計算に使用する要素を使って作られた一意となるキーの型を指定します。</typeparam>
        /// <param name="sum">計算に使用する弱子 <see cref="System.Double"/>用、総和、数で構成される<see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>を指定します。</param>
        private static double Average<TSource, TOuterKey, TInnerKey>(
            System.Collections.Generic.KeyValuePair<int, double> sum)
        {
            // Same rule as the two-type overload: the sum divided by the count, giving NaN when
            // nothing was counted.
            return sum.Value / sum.Key;
        }
        /// <summary>
        /// 規定値を持ち、弱子 <see cref="System.Double"/>用であることを示す<see cref="System.Collections.Generic.KeyValuePair{Tkey,TValue}"/>を生成します。
        /// </summary>
        /// <typeparam name="TSource">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TOuterKey">使用中の要素の型を指定します。</typeparam>
        /// <typeparam name="TInnerKey">使用中の要素の型を指定します。</typeparam>
        private static System.Collections.Generic.KeyValuePair<int, double> DefaultSum<TSource, TOuterKey, TInnerKey>()
        {
            // The seed has a count of 0 and a sum of 0, so an empty source stays at zero count.
            return TypeInference.Cache(0).WithValue(0d);
        }
    }
}
