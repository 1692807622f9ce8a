/*
 * Read-only, fixed-size dictionary base whose items are plain KeyValuePairs. Reads go through the
 * inherited GetValueCore and ContainsKeyCore, and the entries come from whatever a derived class
 * supplies. Every IDictionary or ICollection member that would change the contents throws
 * NotSupported.
 */
namespace PelsaVan.Collections.Generic {
    using System;
    using System.Collections;
    using System.Collections.Generic;

    #region ReadOnlyPipeDictionary<TKey, TValue>

    [Serializable]
    public abstract class ReadOnlyPipeDictionary<TKey, TValue>
        : KeyValueCollection<TKey, TValue, KeyValuePair<TKey, TValue>>
        , IDictionary<TKey, TValue> {
        ///////////////////////////////////////////////////////////
        protected sealed override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) {
            // Items are built from and split into key and value directly, so each item maps
            // one-to-one to its pair.
            return (TypeInference.KeyValuePair(key, value));
        }
        protected sealed override TValue ValueSelector(KeyValuePair<TKey, TValue> item) {
            return (item.Value);
        }
        protected sealed override TKey KeySelector(KeyValuePair<TKey, TValue> item) {
            return (item.Key);
        }
        protected sealed override bool IsReadOnlyImpl() {
            return (true);
        }
        protected sealed override bool IsSizeFixedImpl() {
            return (true);
        }
        /// <summary>
        /// No key can be chosen for a new entry, since adding is not supported.
        /// </summary>
        protected sealed override TKey AddKeyImpl(TKey addKeyCandicate) {
            throw Checker.NotSupported(2);
        }
        /// <summary>
        /// Returns null: there is no underlying collection to forward to.
        /// </summary>
        protected sealed override System.Collections.IEnumerable GetBaseCollection() {
            return (null);
        }
        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            get { return (this.GetValueCore(key)); }
            // The setter exists only to satisfy IDictionary; a write always throws.
            set { throw Checker.NotSupported(2); }
        }
        public bool ContainsKey(TKey key) {
            return (this.ContainsKeyCore(key));
        }
        public ICollection<TKey> Keys {
            get { return (this.GetKeyCollection()); }
        }
        public ICollection<TValue> Values {
            get { return (this.GetValueCollection()); }
        }
        void IDictionary<TKey, TValue>.Add(TKey key, TValue value) {
            throw Checker.NotSupported();
        }
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) {
            throw Checker.NotSupported();
        }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) {
            throw Checker.NotSupported();
        }
        bool IDictionary<TKey, TValue>.Remove(TKey key) {
            throw Checker.NotSupported();
        }
        void ICollection<KeyValuePair<TKey, TValue>>.Clear() {
            throw Checker.NotSupported();
        }
    }

    #endregion /////////////////////////////////////////////////
}
