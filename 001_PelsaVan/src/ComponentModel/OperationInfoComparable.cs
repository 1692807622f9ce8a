using System;


namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// T のオペレーションのための情報を提供する基底クラスです。
    /// T は IComparable&lt;T&gt; を実装します。
    /// </summary>
    public abstract class OperationInfoComparable<T> : OperationInfoEquatable<T>
        where T : IComparable<T>, IEquatable<T>
    {
        /// <summary>
        /// Orders values through IComparable&lt;T&gt; instead of comparing their text forms.
        /// </summary>
        public override int Compare(T x, T y)
        {
            return OperationInfo.ValueCompare(x, y);
        }
    }
}
