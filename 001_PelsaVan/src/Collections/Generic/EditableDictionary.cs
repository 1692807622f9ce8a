using System;
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// An editable collection of key/value pairs that is also an <seealso cref="IDictionary{TKey,TValue}"/>.
    /// The derived class gives lookup, enumeration, count and the Set/Remove/Clear hooks.
    /// </summary>
    /// <typeparam name="TKey">The key type of this dictionary.</typeparam>
    /// <typeparam name="TValue">The value type of this dictionary.</typeparam>
    [Serializable]
    public abstract class EditableDictionary<TKey, TValue>
        : EditableKeyValueCollection<TKey, TValue, KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
    {
        protected EditableDictionary()
        {
        }

        protected sealed override TKey KeySelector(KeyValuePair<TKey, TValue> item)
        {
            return item.Key;
        }

        protected sealed override TValue ValueSelector(KeyValuePair<TKey, TValue> item)
        {
            return item.Value;
        }

        protected sealed override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value)
        {
            return new KeyValuePair<TKey, TValue>(key, value);
        }

        /// <summary>
        /// A pair is added under its own key.
        /// </summary>
        protected override TKey AddKeyImpl(TKey addKeyCandicate)
        {
            return addKeyCandicate;
        }

        public void Add(TKey key, TValue value)
        {
            SetImpl(AddKeyImpl(key), value);
        }

        public bool ContainsKey(TKey key)
        {
            return ContainsKeyCore(key);
        }

        public bool Remove(TKey key)
        {
            return RemoveImpl(key);
        }

        ICollection<TKey> IDictionary<TKey, TValue>.Keys
        {
            get { return GetKeyCollection(); }
        }

        ICollection<TValue> IDictionary<TKey, TValue>.Values
        {
            get { return GetValueCollection(); }
        }
    }
}
