using System;


namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// T のオペレーションのための情報を提供する基底クラスです。
    /// T は IEquatable&lt;T&gt; を実装します。
    /// </summary>
    public abstract class OperationInfoEquatable<T> : OperationInfo<T>
        where T : IEquatable<T>
    {
        /// <summary>
        /// Uses the IEquatable&lt;T&gt; path instead of object.Equals, which avoids the base
        /// class's boxing comparison.
        /// </summary>
        public override bool Equals(T x, T y)
        {
            return OperationInfo.ValueEquals(x, y);
        }
    }
}
