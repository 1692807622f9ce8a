/*
 * An ordered, read-only set of data heads, read through GetValue and CountImpl. The constructor
 * first picks the equality, either DataHead's own or a supplied comparer, and the set then serves
 * as that comparer. With constantOrder the labels are kept as given, duplicates included.
 * Otherwise they pass through Where() and Distinct. The non-generic form converts each label with
 * ToDataHead, keeps nulls, and uses DataHead equality.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
    public partial class DataHeadSet<T> : DataHeadSetCore<T>, IEqualityComparer<T> where T : class, IDataHead
    {
        readonly Func<T, T, bool> _comparison;
        readonly Func<T, int> _get_hash;
        readonly ReadOnlyVector<T> _collection;

        internal DataHeadSet(IEnumerable<T> labels, bool constantOrder, IEqualityComparer<T> comparer)
        {
            _comparison = DataHead.Equals;
            _get_hash = DataHead.GetHashCode;
            if (comparer != null)
            {
                _comparison = comparer.Equals;
                _get_hash = comparer.GetHashCode;
            }
            Checker.ArgumentNotNull(labels, 1);
            // The comparison fields must already be set, because Distinct(this) calls back into
            // Equals and GetHashCode below. ToArray runs the query here, so labels are read only
            // once.
            if (constantOrder)
            {
                _collection = labels.ToArray().ToReadOnlyVector();
                Checker.ArgumentTrue(_collection.All(label => label != null), 2);
            }
            else
                _collection = labels.Where().Distinct(this).ToArray().ToReadOnlyVector();
        }

        bool IEqualityComparer<T>.Equals(T x, T y) { return _comparison(x, y); }
        int IEqualityComparer<T>.GetHashCode(T obj) { return _get_hash(obj); }

        protected sealed override T GetValue(int index) { return _collection[index]; }
        protected sealed override int CountImpl() { return _collection.Count; }
    }
    public class DataHeadSet : DataHeadSet<DataHead>
    {
        internal DataHeadSet(IEnumerable<IDataHead> labels, bool constantOrder) : base(labels.Select(label => label != null ? label.ToDataHead() : null), constantOrder, null) { }
    }
}
