/*
 * Base for collections read by key. Derived classes supply lookup, count, enumeration and the
 * mapping between an item T and its key and value. On top of these the class builds indexing,
 * Contains, CopyTo, ToString and a set of IDimension type flags. It also exposes views of itself:
 * its pairs as an IDictionary, its values and its keys. Each view is a VeiledCollection that
 * forwards reads to its owner. A view forwards writes only when the owner implements a matching
 * editable interface, and otherwise falls back to base members that report not supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// A class represents collection iterable with key.
    /// This object <seealso cref="IKeyValueCollection"/> also represents a collection <seealso cref="IComposite{TValue}"/>.
    /// </summary>
    /// <typeparam name="TKey">The key type of this collection.</typeparam>
    /// <typeparam name="TValue">The value type of this collection.</typeparam>
    [Serializable]
    public abstract partial class KeyValueCollection<TKey, TValue, T>
        : NonElement, IKeyValueCollection<TKey, TValue>, IEnumerable<T>
    {

        #region Members the derived classes give

        /// <summary>
        /// Gets the value with the key; false and default when the key is not in this collection.
        /// </summary>
        public abstract bool TryGetValue(TKey key, out TValue value);

        /// <summary>
        /// The number of items.
        /// </summary>
        protected abstract int CountImpl();

        /// <summary>
        /// Enumerates the items.
        /// </summary>
        protected abstract IEnumerator<T> GetEnumeratorImpl();

        /// <summary>
        /// The key of an item.
        /// </summary>
        protected abstract TKey KeySelector(T item);

        /// <summary>
        /// The value of an item.
        /// </summary>
        protected abstract TValue ValueSelector(T item);

        /// <summary>
        /// The item made of a key and its value.
        /// </summary>
        protected abstract T ItemSelector(TKey key, TValue value);

        /// <summary>
        /// These caches are shared: Values and GetValueCollection reuse each other's view, as do
        /// Keys and GetKeyCollection.
        /// </summary>
        private IDimension<TValue> _values;
        private IEnumerable<TKey> _keys;
        private ICollection<TValue> _values_collection;
        private ICollection<TKey> _keys_collection;

        #endregion

        #region Index

        /// <summary>
        /// Gets value with key.
        /// This is same as <seealso cref="GetValueCore"/>.
        /// </summary>
        /// <exception cref="KeyNotFoundException">Key is not found in this collection.</exception>
        public TValue this[TKey index]
        {
            // This type has no setter; the editable subclass hides this indexer with a writable
            // one.
            get { return GetValueCore(index); }
        }

        #endregion

        #region Compositor

        public int Count
        {
            get { return CountImpl(); }
        }

        public bool IsReadOnly
        {
            get { return IsReadOnlyImpl(); }
        }


        /// <summary>
        /// Copying starts at arrayIndex and stops at whichever ends first, the items or the array,
        /// with no error raised. Example: with 5 items, an array of length 4 and arrayIndex 2,
        /// items 0 and 1 go to slots 2 and 3 and the rest are not written.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            Checker.ArgumentTrue(array != null, 1);
            using (var iterator = GetEnumerator())
            {
                for (var i = arrayIndex; iterator.MoveNext() && i < array.Length ; i++)
                {
                    array[i] = iterator.Current;
                }
            }
        }


        public new IEnumerator<T> GetEnumerator()
        {
            return GetEnumeratorImpl();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumeratorImpl();
        }
        
        #endregion

        #region Object

        /// <summary>
        /// Only the first item and a count are shown. ["a","b","c"] gives "[a] ... 3 Items", ["a"]
        /// gives "[a]", and an empty collection gives "No Item"; a null first item prints as
        /// "null".
        /// </summary>
        public override string ToString()
        {
            var count = Count;
            var items = "";
            if (count > 0)
            {
                var item = this.FirstOrDefault();
                items = "[" + (item == null ? "null" : item.ToString()) + "]";
                if (count > 1) 
                    items += " ... " + count + " Items";
            }
            else
                items = "No Item";
            return items;
        }

        #endregion

        #region Contains

        protected bool ContainsKeyCore(TKey key)
        {
            TValue value;
            return TryGetValue(key, out value);
        }

        /// <summary>
        /// Membership is decided by key alone: KeySelector turns item into a key and that key is
        /// looked up, so the value part of item is never compared.
        /// </summary>
        public bool Contains(T item)
        {
            var result = ContainsKeyCore(KeySelector(item));
            return result;
        }

        #endregion

        /// <summary>
        /// Null means no wrapped collection. A derived class returns the collection it wraps so
        /// that the index mode and the synchronization members can be read from it.
        /// </summary>
        protected virtual IEnumerable GetBaseCollection()
        {
            return null;
        }

        #region Getter with key

        /// <summary>
        /// Gets value with the key is specified in the derived classes.
        /// 
        /// How to specify key, see <seealso cref="TryGetValue"/>.
        /// </summary>
        /// <param name="key">The key of the value.</param>
        /// <returns>Value the respective key.</returns>
        /// <exception cref="KeyNotFoundException">Key is not found in this collection.</exception>
        protected virtual TValue GetValueCore(TKey key)
        {
            TValue value;
            // A missing key fails through Checker.ArgumentTrue instead of returning a default
            // value.
            Checker.ArgumentTrue(TryGetValue(key, out value), 1);
            return value;
        }

        #endregion

        #region Adder Key

        /// <summary>
        /// Gets added new dictionary key.
        /// Default = not supported.
        /// </summary>
        /// <param name="addKeyCandicate">Add key candicate.</param>
        /// <returns>Add the key that you can add.</returns>
        protected virtual TKey AddKeyImpl(TKey addKeyCandicate)
        {
            // By default keys cannot be added, so any add path that asks for a key fails here.
            throw Checker.NotSupported(2);
        }
        #endregion

        #region Type Information

        /// <summary>
        /// The defaults are read-only and fixed size; a derived class must override these to report
        /// that it can be edited.
        /// </summary>
        protected virtual bool IsReadOnlyImpl()
        {
            return true;
        }

        protected virtual bool IsSizeFixedImpl()
        {
            return true;
        }

        protected virtual TensorTypes IndexModeImpl()
        {
            // If no wrapped collection is given, this object's own type is inspected.
            return IndexModeCore(GetBaseCollection() ?? this);
        }

        private static TensorTypes IndexModeCore(IEnumerable @base)
        {
            // FlexibleList is passed as the starting result. Each known collection type then maps
            // to an index mode: for example, a Dictionary base gives IndexModeDictionary, and a
            // SortedList or SearchTree gives IndexModeSorted.
            TensorTypes type = TensorTypes.FlexibleList;
            type = TypeInference.TypeSwitch(TypeInference.Cache(@base), type)
                .Case((IEditableKeyValueCollection<TKey, TValue> cache) => cache.Type & TensorTypes.IndexModeBinaryHeap)
                .Case((SortedDictionary<TKey, TValue> _) => TensorTypes.IndexModeBinaryHeap)
                .Case((Dictionary<TKey, TValue> _) => TensorTypes.IndexModeDictionary)
                .Case((SortedList<TKey, TValue> _) => TensorTypes.IndexModeSorted)
                .Case((SearchTree<TKey, TValue> _) => TensorTypes.IndexModeSorted)
                .Result;
            return type;

        }


        TensorTypes IDimension.Type
        {
            get
            {
                // The flags combine the index mode, Refered, and one flag each for read-only and
                // fixed size. With the base defaults both IsReadOnlyImpl and IsSizeFixedImpl are
                // true, so EditModeFixedSize and DynamicSizeFixed are both set.
                var type =
                    CollectionExtensions.IndexMode(this.IndexModeImpl())
                    | TensorTypes.Refered
                    | (this.IsReadOnly ? TensorTypes.EditModeFixedSize : 0)
                    | (this.IsSizeFixedImpl() ? TensorTypes.DynamicSizeFixed : 0);
                return type;
            }
        }

        int IDimension.Dim
        {
            get { return CountImpl(); }
        }

        #endregion

        #region Composite

        private IDictionary<TKey, TValue> _pairs;

        public IDictionary<TKey, TValue> CompositeBase
        {
            get
            {
                // If this object is itself an IDictionary it is returned. Otherwise every read
                // builds a new PairsCollection over this object and replaces _pairs with it.
                _pairs = this as IDictionary<TKey, TValue> ?? new PairsCollection(this);
                return _pairs;
            }
        }

        #endregion


        #region Veiled Collection

        /// <summary>
        /// Base class for veiled collection.
        /// </summary>
        /// <typeparam name="TEnumerate">Element type of derived veiled collection.</typeparam>
        private abstract partial class VeiledCollection<TEnumerate>
            : EditableKeyValueCollection<TKey, TValue, TEnumerate>
        {
            /// <summary>
            /// The collection every view reads from and writes to; a view holds no items of its
            /// own.
            /// </summary>
            protected readonly KeyValueCollection<TKey, TValue, T> _owner;

            #region Constructor

            /// <summary>
            /// Inherits from owner.
            /// </summary>
            /// <param name="owner">Owner of this collection.</param>
            protected VeiledCollection(KeyValueCollection<TKey, TValue, T> owner)
            {
                _owner = owner;
            }

            #endregion

            #region IReadable

            /// <summary>
            /// Calls owner's function.
            /// </summary>
            public override sealed bool TryGetValue(TKey key, out TValue value)
            {
                var result = _owner.TryGetValue(key, out value);
                return result;
            }

            /// <summary>
            /// Calls owner's function.
            /// </summary>
            protected sealed override TValue GetValueCore(TKey key)
            {
                var result = _owner.GetValueCore(key);
                return result;
            }

            /// <summary>
            /// Sealed method.
            /// </summary>
            protected sealed override IEnumerator<TEnumerate> GetEnumeratorImpl()
            {
                // Each owner item is split by the owner's selectors and rebuilt by this view's
                // ItemSelector, giving a KeyValuePair, a value or a key depending on the view.
                var enumerator = _owner.Select(item => ItemSelector(_owner.KeySelector(item), _owner.ValueSelector(item))).GetEnumerator();
                return enumerator;
            }

            /// <summary>
            /// Calls owner's function.
            /// </summary>
            protected sealed override int CountImpl()
            {
                var count = _owner.CountImpl();
                return count;
            }

            /// <summary>
            /// Calls owner's function.
            /// </summary>
            protected sealed override TKey AddKeyImpl( TKey addKeyCandicate)
            {
                var key = _owner.AddKeyImpl(addKeyCandicate);
                return key;
            }

            /// <summary>
            /// Calls owner's function.
            /// </summary>
            protected sealed override bool IsReadOnlyImpl()
            {
                var result = _owner.IsReadOnlyImpl();
                return result;
            }

            /// <summary>
            /// Calls owner's function.
            /// </summary>
            protected sealed override bool IsSizeFixedImpl()
            {
                var result = _owner.IsSizeFixedImpl();
                return result;
            }

            protected sealed override IEnumerable GetBaseCollection()
            {
                var result = _owner.GetBaseCollection();
                return result;
            }

            #endregion

            #region Object

            /// <summary>
            /// Sealed method. 
            /// Expression is following.
            ///     owner.ToString() + ToTypeString().Replace("Collection", "");
            /// If you want change the pattern, override ToTypeString().
            /// </summary>
            public override sealed string ToString()
            {
                var result = _owner.ToString() + ToTypeString().Replace("Collection", "");
                return result;
            }

            #endregion

            #region Collection

            /// <summary>
            /// Call owner's Clear() if it is editable.
            /// </summary>
            protected sealed override void ClearImpl()
            {
                // An owner that is an ICollection of this view's element type is cleared directly.
                // Otherwise the inherited clear removes one key at a time through RemoveImpl and
                // stops once the count no longer shrinks.
                var collection = _owner as ICollection<TEnumerate>;
                if (collection != null)
                    collection.Clear();
                else
                    base.ClearImpl();
            }

            /// <summary>
            /// Call owner's Remove() if it is editable.
            /// </summary>
            protected sealed override bool RemoveImpl(TKey key)
            {
                // Owner interfaces are tried in this order: dictionary by key, then a collection
                // of keys, then a collection of this view's items. For the last, the item is built
                // from the key with a default value, so the outcome depends on how the owner
                // matches that item. If none applies, the base reports not supported.
                var dictionary = _owner as IDictionary<TKey, TValue>;
                if (dictionary != null)
                {
                    return dictionary.Remove(key);
                }
                var collection = _owner as ICollection<TKey>;
                if (collection != null)
                {
                    return collection.Remove(key);
                }
                var pairCollection = _owner as ICollection<TEnumerate>;
                if (pairCollection != null)
                {
                    return pairCollection.Remove(ItemSelector(key, default(TValue)));
                }
                return base.RemoveImpl(key);
            }
            #endregion

            #region Setter

            protected override sealed void SetImpl(TKey key, TValue value)
            {
                // Writes go through the owner's IKeyValueSetter first, then its IDictionary
                // indexer; an owner with neither lets the inherited SetImpl report not supported.
                var setter = _owner as IKeyValueSetter<TKey, TValue>;
                if (setter != null)
                    setter[key] = value;

                else if (_owner is IDictionary<TKey, TValue>)
                {
                    ((IDictionary<TKey, TValue>)_owner)[key] = value;
                }
                else
                {
                    // When the owner cannot be written to, the base implementation handles the
                    // set.
                    base.SetImpl(key, value);
                }
            }
            #endregion

            #region Hide class

            /// <summary>
            /// Converts an owner item to this view's element type, using the same mapping as
            /// GetEnumeratorImpl.
            /// </summary>
            private TEnumerate ItemSelector(T item)
            {
                var result = ItemSelector(_owner.KeySelector(item), _owner.ValueSelector(item));
                return result;
            }

            #endregion
        }
        #endregion


        #region Veiled class

        /// <summary>
        /// Presents the owner as an IDictionary; CompositeBase returns this view when the owner is
        /// not a dictionary itself.
        /// </summary>
        private sealed class PairsCollection
            : VeiledCollection<KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
        {
            public PairsCollection(KeyValueCollection<TKey, TValue, T> owner)
                :base(owner)
            {
            }

            protected sealed override TKey KeySelector(KeyValuePair<TKey, TValue> item)
            {
                var value = item.Key;
                return value;
            }

            protected sealed override TValue ValueSelector(KeyValuePair<TKey, TValue> item)
            {
                var value = item.Value;
                return value;
            }

            protected sealed override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value)
            {
                var item = new KeyValuePair<TKey, TValue>(key, value);
                return item;
            }

            public new void Add(TKey key, TValue value)
            {
                // Add goes through SetImpl, so it assigns through the owner and makes no
                // duplicate-key check of its own.
                SetImpl(key, value);
            }

            public bool ContainsKey(TKey key)
            {
                TValue value;
                var result = TryGetValue(key, out value);
                return result;
            }

            public bool Remove(TKey key)
            {
                var result = RemoveImpl(key);
                return result;
            }

            /// <summary>
            /// Keys and Values are built over this pairs view itself by its inherited getters and
            /// cached in this view's fields. Because CompositeBase makes a new pairs view on each
            /// read, these caches last only as long as that view.
            /// </summary>
            ICollection<TValue> IDictionary<TKey, TValue>.Values
            {
                get { return GetValueCollection(); }
            }

            ICollection<TKey> IDictionary<TKey, TValue>.Keys
            {
                get { return GetKeyCollection(); }
            }
        }

        private sealed class ValuesCollection
            : VeiledCollection<TValue>, ICollection<TValue>, IDimension<TValue>
        {
            public ValuesCollection(KeyValueCollection<TKey, TValue, T> owner)
                : base(owner)
            {
            }

            /// <summary>
            /// A bare value carries no key, so the key comes from AddKeyImpl with a default
            /// candidate. That call is forwarded to the owner, which by default reports not
            /// supported.
            /// </summary>
            protected sealed override TKey KeySelector(TValue item)
            {
                var key = AddKeyImpl(default(TKey));
                return key;
            }

            protected sealed override TValue ValueSelector(TValue item)
            {
                return item;
            }

            protected sealed override TValue ItemSelector(TKey key, TValue value)
            {
                return value;
            }

            bool ICollection<TValue>.Contains(TValue value)
            {
                // A linear scan over all values using the default equality of Enumerable.Contains.
                var result = this.Select(ValueSelector).Contains(value);
                return result;
            }

            bool ICollection<TValue>.Remove(TValue value)
            {
                // Removal needs the owner to be an ICollection<T>. The first item whose value
                // equals value by object.Equals is removed. The method returns at once, so the
                // owner is never enumerated further after being changed; false means nothing was
                // removed.
                var editable = _owner as ICollection<T>;
                if (editable == null)
                    throw Checker.NotSupported(1);
                foreach (var item in _owner)
                {
                    if (object.Equals(_owner.ValueSelector(item), value) && editable.Remove(item))
                        return true;
                }
                return false;
            }

        }

        private sealed class KeysCollection
            : VeiledCollection<TKey>
        {
            public KeysCollection(KeyValueCollection<TKey, TValue, T> owner)
                : base(owner)
            {
            }

            protected sealed override TKey KeySelector(TKey item)
            {
                return item;
            }

            protected sealed override TValue ValueSelector(TKey item)
            {
                // Keys carry no value, so the default of TValue stands in for one.
                return default(TValue);
            }

            protected sealed override TKey ItemSelector(TKey key, TValue value)
            {
                return key;
            }
        }
        #endregion

        #region Veiled content

        public IDimension<TValue> Values
        {
            get {
                // This object is returned when it is itself an IDimension of values; otherwise a
                // view made earlier by GetValueCollection is reused if it qualifies. Without
                // either, every read builds a new ValuesCollection.
                _values = (this as IDimension<TValue>)
                    ?? _values_collection as IDimension<TValue>
                    ?? new ValuesCollection(this);
                return _values;
            }
        }

        public IEnumerable<TKey> Keys
        {
            get
            {
                // Same order for keys: this object, then a view made by GetKeyCollection, then a
                // new KeysCollection.
                _keys = this 
                    as IEnumerable<TKey>
                    ?? _keys_collection
                    ?? new KeysCollection(this);
                return _keys;
            }
        }

        protected ICollection<TValue> GetValueCollection()
        {
            // Mirrors Values: this object, then the view Values cached, then a new
            // ValuesCollection.
            _values_collection = this 
                as ICollection<TValue> 
                ?? _values as ICollection<TValue>
                ?? new ValuesCollection(this);
            return _values_collection;
        }

        protected ICollection<TKey> GetKeyCollection()
        {
            // Mirrors Keys: this object, then the view Keys cached, then a new KeysCollection.
            _keys_collection = this 
                as ICollection<TKey> 
                ?? _keys as ICollection<TKey>
                ?? new KeysCollection(this);
            return _keys_collection;
        }
        #endregion

        #region Editable methods

        protected KeyValueCollection()
        {
        }
        #endregion

    }
}
