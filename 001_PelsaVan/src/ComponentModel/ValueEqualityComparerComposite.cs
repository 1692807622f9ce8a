/*
 * Wraps a given IEqualityComparer so that equality, hashing and the comparison delegate all come
 * from it, and hands that same comparer back through CompositeBase.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.ComponentModel
{
    /// <summary>
    /// 参照を渡す等価比較子
    /// </summary>
    [Serializable]
    internal sealed partial class ValueEqualityComparerComposite<T> : ValueEqualityComparerCore<T>, IComposite<IEqualityComparer<T>>
    {
        private readonly IEqualityComparer<T> _comparer;

        /// <summary>
        /// A null comparer is rejected here, so the members below call _comparer without checking
        /// it.
        /// </summary>
        public ValueEqualityComparerComposite(IEqualityComparer<T> comparer) { Checker.ArgumentNotNull(comparer); _comparer = comparer; }

        public sealed override bool Equals(T x, T y) { return _comparer.Equals(x, y); }
        public sealed override int GetHashCode(T obj) { return _comparer.GetHashCode(obj); }
        protected sealed override EqualityComparison<T> ComparisonCore { get { var a = new EqualityComparison<T>(_comparer.Equals); return a; } }
        public IEqualityComparer<T> CompositeBase { get { return _comparer; } }
    }

}
