using System;
using PelsaVan.Collections.Generic;
using PelsaVan.Text;
using PelsaVan.ComponentModel;

namespace PelsaVan.ComponentModel
{
    /// <summary>包含兩個泛型變數之泛型類別提供主要功能與運算功能。</summary>
    /// <typeparam name="T">指定主要變數之型態資訊。</typeparam>
    /// <typeparam name="TKey">指定鍵值變數之型態資訊。</typeparam>
    /// <typeparam name="TValue">指定實質變數之型態資訊。</typeparam>
    public abstract class OperationInfoPairComparable<T, TKey, TValue> : OperationInfoPair<T, TKey, TValue>
		where T : IComparable<T>, IEquatable<T>
    {
        #region Compare
        /// <summary>
        /// 以變數本身之相等比較判斷兩個變數是否相等。
        /// </summary>
        /// <param name="x">第一個變數。</param>
        /// <param name="y">第二個變數。</param>
        /// <returns>若相等，則為 TRUE，否則為 FALSE。</returns>
        public sealed override bool Equals(T x, T y)
        {
            // Sealed, so equality comes from T's own IEquatable<T> instead of the base's part-wise
            // rule. GetHashCode is still part-wise.
            return OperationInfo.ValueEquals(x, y);
        }
        /// <summary>
        /// 以變數本身之大小比較比較兩個變數。
        /// </summary>
        /// <param name="x">第一個變數。</param>
        /// <param name="y">第二個變數。</param>
        /// <returns>比較之結果。</returns>
        public sealed override int Compare(T x, T y)
        {
            // Ordering likewise comes from T's IComparable<T> rather than comparing the key first
            // and then the value.
            return OperationInfo.ValueCompare(x, y);
        }
        #endregion
    }
}
