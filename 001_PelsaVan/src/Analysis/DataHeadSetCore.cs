/*
 * Holds an ordered, read-only list of data heads and finds entries in it by equality, or by label
 * and optional value type. IndexOf compares with PelsaVanCore.Equals. MatchOf and GetColumn ask
 * DataCollections for a position, then read that position from the list, returning null when the
 * position is negative.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using System.Collections;

namespace PelsaVan.Analysis
{
    /// <summary>
    /// インデックスキーの整理
    /// </summary>
    [Serializable]
    public abstract class DataHeadSetCore<T> : ReadOnlyPipeList<T>, IVector<T> where T : class, IDataHead
    {
        #region Conbtrol Key 

        /// <summary>
        /// Items are matched with PelsaVanCore.Equals rather than the list's default equality.
        /// Returns -1 when there is no match.
        /// </summary>
        public sealed override int IndexOf(T item)
        {
            // The scan runs in list order, so when several heads are equal the lowest position is
            // returned.
            var id = this.Indexed().Where(head => PelsaVan.ComponentModel.PelsaVanCore.Equals(head, item)).SelectIndex().FirstOrDefault(-1);
            return id;
        }

        #endregion

        protected DataHeadSetCore() { }

        /// <summary>
        /// A list of 3 heads prints as "3Columns", with no space.
        /// </summary>
        public override string ToString() { return Count + "Columns"; }

        public T MatchOf(IDataHead head, TypeMatchingOptions options = TypeMatchingOptions.None, Predicate<T> predicate = null)
        {
            Checker.ArgumentNotNull(head);
            // Only the head's Name and ValueType are passed on; the head object itself is never
            // compared.
            var r = MatchOf(head.Name, head.ValueType, options, predicate);
            return r;
        }

        public T MatchOf(object label, Type type = null, TypeMatchingOptions options = TypeMatchingOptions.None, Predicate<T> predicate = null)
        {
            var n = DataCollections.MatchIndexOf(this, label, type, options, predicate);
            if (n < 0) return null;
            var r = this[n];
            return r;
        }

        public T GetColumn(object label, Type type = null, IEqualityComparer<string> comparer = null)
        {
            // Passing a comparer selects the DataCollections.IndexOf overloads, with or without
            // the type; without a comparer, MatchIndexOf decides instead.
            var n = comparer != null ? (type != null ? DataCollections.IndexOf(this, label, type, comparer) : DataCollections.IndexOf(this, label, comparer))
                : DataCollections.MatchIndexOf(this, label, type);
            if (n < 0) return null;
            var r = this[n];
            return r;
        }
    }

}
