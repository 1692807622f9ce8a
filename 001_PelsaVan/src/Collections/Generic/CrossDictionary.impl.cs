/*
 * Stores cross-keyed entries in an ordinary dictionary keyed by CrossKey pairs of outer and inner
 * key. It fulfils the CrossDictionary base's Impl hooks by forwarding each one to that dictionary.
 * The base class holds the default value and calls these hooks to count, set, remove, clear and
 * enumerate, while comparers and index mode are read from the wrapped dictionary. Outer and inner
 * key lists are rebuilt from the stored pairs on each request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

namespace PelsaVan.Collections.Generic
{
    [System.Serializable]
    internal sealed class CrossDictionaryImpl<TOuterKey, TInnerKey, TValue>
        :CrossDictionary<TOuterKey, TInnerKey, TValue> 
        ,IWithComparer<CrossKey<TOuterKey, TInnerKey>>
        ,IWithEqualityComparer<CrossKey<TOuterKey, TInnerKey>>
    {
        /// <summary>
        /// Backing store for every entry; the constructor guarantees it is non-null.
        /// </summary>
        private readonly IDictionary<CrossKey<TOuterKey, TInnerKey>, TValue> _core;

        #region IWithComparer<CrossKey<TOuterKey, TInnerKey>>Members
        
        IComparer<CrossKey<TOuterKey, TInnerKey>> IWithComparer<CrossKey<TOuterKey, TInnerKey>>.Comparer
        {
            get
            {
                return _core.GetComparer();
            }
        }
        IEqualityComparer<CrossKey<TOuterKey, TInnerKey>> IWithEqualityComparer<CrossKey<TOuterKey, TInnerKey>>.Comparer
        {
            get
            {
                return _core.GetEqualityComparer();
            }
        }

        #endregion
        #region Constructors

        internal CrossDictionaryImpl(
            IDictionary<CrossKey<TOuterKey, TInnerKey>, TValue> core
            , TValue @default) :base(@default)
        {
            // A null core falls back to a new Dictionary that uses default equality for CrossKey.
            _core = core ?? new Dictionary<CrossKey<TOuterKey, TInnerKey>, TValue>();
        }
        #endregion

        public sealed override TOuterKey[] GetOuterKeys()
        {
            // Entries with a null key or a null value are skipped, and duplicates are kept: keys
            // (a,1) and (a,2), both holding values, give [a, a].
            var allKeys =
                from pair in _core
                where pair.Value != null && pair.Key != null
                select pair.Key.Outer;

            return allKeys.ToArray();
        }
        public sealed override TInnerKey[] GetInnerKeys()
        {
            var allKeys =
                from pair in _core
                where pair.Value != null && pair.Key != null
                select pair.Key.Inner;

            return allKeys.ToArray();
        }
        public sealed override Boolean TryGetValue(CrossKey<TOuterKey, TInnerKey> key, out TValue value)
        {
            return _core.TryGetValue(key, out value);
        }
        protected sealed override IEnumerator<KeyValuePair<CrossKey<TOuterKey, TInnerKey>, TValue>> GetEnumeratorImpl()
        {
            return _core.GetEnumerator();
        }
        protected sealed override int CountImpl()
        {
            return _core.Count;
        }
        protected sealed override void SetImpl(CrossKey<TOuterKey, TInnerKey> key, TValue value)
        {
            _core[key] = value;
        }
        protected sealed override void ClearImpl()
        {
            _core.Clear();
        }
        protected sealed override Boolean RemoveImpl(CrossKey<TOuterKey, TInnerKey> key)
        {
            return _core.Remove(key);
        }
        
        /// <summary>
        /// Reports fixed size exactly when the wrapped dictionary is read-only, the same test that
        /// IsReadOnlyImpl uses.
        /// </summary>
        protected sealed override Boolean IsSizeFixedImpl()
        {
            return _core.IsReadOnly;
        }
        protected sealed override Boolean IsReadOnlyImpl()
        {
            return _core.IsReadOnly;
        }
        #region IWithIndexModeMembers
        
        protected sealed override TensorTypes IndexModeImpl()
        {
            return _core.IndexMode();
        }
        #endregion
        /// <summary>
        /// Hands the wrapped dictionary itself to the base class rather than this wrapper.
        /// </summary>
        protected sealed override System.Collections.IEnumerable GetBaseCollection()
        {
            return this._core;
        }
    }
}
