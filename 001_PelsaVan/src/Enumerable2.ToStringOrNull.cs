/*
 * Returns null for a null item, and otherwise the result of OperationInfoConverter.ToStringOrNull.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// 文字列または空参照を取得します。
        /// </summary>
        /// <typeparam name="T">参照元の型を指定します。</typeparam>
        /// <param name="item">文字列に変換する対象の要素を指定します。</param>
        private static string ToStringOrNull<T>(T item)
        {
            // Value types other than a Nullable with no value never compare equal to null, so for
            // them this branch is always taken.
            if (item != null)
            {
                // item.ToString() runs before the call, and its result is passed along with the
                // item itself.
                return OperationInfoConverter.ToStringOrNull(item, item.ToString());
            }
            return null;
        }
    }
}
