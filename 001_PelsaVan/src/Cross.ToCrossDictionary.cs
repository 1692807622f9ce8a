/*
 * Turns a dictionary keyed by two-part cross keys into a CrossDictionary. If the argument already
 * is one, it is returned as it is. Otherwise it is wrapped in CrossDictionaryImpl together with
 * the value to use for missing entries.
 */
using System.Collections.Generic;
namespace PelsaVan
{
    /// <summary>
    /// クロス ディクショナリーを生成するエクステンションが定義されているクラスを提供します。
    /// </summary>
    public static partial class Enumerable2
    {
        /// <summary>
        /// <see cref="PelsaVan.Collections.Generic.CrossDictionary{TOuterKey,TInnerkey,TValue}"/>を生成します。
        /// </summary>
        /// <typeparam name="TOuterKey">最初に使用するキーの型を指定します。</typeparam>
        /// <typeparam name="TInnerKey">次に使用するキーの型を指定します。</typeparam>
        /// <typeparam name="TValue">値の型を指定します。</typeparam>
        /// <param name="crossDict">元になるディクショナリーを指定します。</param>
        /// <param name="default">存在しない場合の規定値を指定します。</param>
        private static Collections.Generic.CrossDictionary<TOuterKey, TInnerKey, TValue> ToCrossDictionary<TOuterKey, TInnerKey, TValue>(
            this IDictionary<Collections.Generic.CrossKey<TOuterKey, TInnerKey>, TValue> crossDict, TValue @default)
        {
            // The as cast returns the same instance when crossDict already is a CrossDictionary,
            // and in that case @default is dropped. A null crossDict also gives null from the
            // cast, so null is passed on to a new CrossDictionaryImpl.
            var cdict = crossDict as Collections.Generic.CrossDictionary<TOuterKey, TInnerKey, TValue> ??
                new Collections.Generic.CrossDictionaryImpl<TOuterKey, TInnerKey, TValue>(crossDict, @default);
            // The result is never the cast's null: the ?? operator swaps in the new wrapper.
            return cdict;
        }
    }
}
