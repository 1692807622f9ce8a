/*
 * Keeps, for each enum type, the array of its non-zero defined values. The nested generic class
 * builds that array once, the first time a given TEnum is used, and GetEnumCheckFlags hands out
 * that same array on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan
{
    /// <summary>
    /// 型ごとに一度だけ作る値の置き場。
    /// </summary>
    internal static class OperationCache
    {
        /// <summary>
        /// 列挙型 <typeparamref name="TEnum"/> に定義された、0 でない値の一覧 (重複なし、定義の順)。
        /// </summary>
        public static IEnumerable<TEnum> GetEnumCheckFlags<TEnum>() where TEnum : struct, IComparable, IFormattable
        {
            return EnumCheckFlags<TEnum>.Flags;
        }

        private static class EnumCheckFlags<TEnum> where TEnum : struct, IComparable, IFormattable
        {
            /// <summary>
            /// Distinct merges names that share a value into one entry. Comparing with
            /// default(TEnum), which is zero, leaves out a None-like member.
            /// </summary>
            public static readonly TEnum[] Flags = Enum.GetValues(typeof(TEnum)).Cast<TEnum>()
                .Where(value => !EqualityComparer<TEnum>.Default.Equals(value, default(TEnum)))
                .Distinct()
                .ToArray();
        }
    }
}
