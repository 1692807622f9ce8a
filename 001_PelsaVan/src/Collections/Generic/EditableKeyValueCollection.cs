using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// An interface represents editable colelction <seealso cref="IEditableKeyCollection{TKey,TValue}"/>.
    /// This type is not stabilized. Not recommended to use.
    /// </summary>
    /// <typeparam name="TKey">The key type of this collection.</typeparam>
    /// <typeparam name="TValue">The value type of this collection.</typeparam>
    [Serializable]
    public abstract class EditableKeyValueCollection<TKey, TValue, T>
        : KeyValueCollection<TKey, TValue, T>, IEditableKeyValueCollection<TKey, TValue>, ICollection<T>, ICollection
    {

        #region IEditableKeyCollection<TKey,TValue> members

        #region Indexer

        /// <summary>
        /// Gets or sets value with key.
        /// This is same as <seealso cref="GetValueCore"/> and <seealso cref="SetImpl"/>.
        /// </summary>
        /// <exception cref="KeyNotFoundException">
        /// When key is not found and this has not editable mode, not supported.
        /// This means if collection is readonly Getter throws this expression. else if the key exists then same as Getter.
        /// </exception>
        public new TValue this[TKey index]
        {
            get { return GetValueCore(index); }
            set { SetImpl(index, value); }
        }
        #endregion



        #region Adder

        /// <summary>
        /// Add item to this collection.
        /// </summary>
        /// <param name="item">Value instance to add.</param>
        /// <remarks>
        /// AddCore( *Key( this ), item );
        /// </remarks>
        public void Add(T item)
        {
            // The key is routed through AddKeyImpl so that derived types can choose or reject the
            // key for a new item.
            SetImpl(AddKeyImpl(KeySelector(item)), ValueSelector(item));
        }


        #endregion

        #region Remover

        /// <summary>
        /// Removes <paramref name="item"/> from the collection.
        /// </summary>
        /// <param name="item">item to remove.</param>
        /// <returns>if this collection do not include item, then return false, else return RemoveCore(*Key(item)).</returns>
        public bool Remove(T item)
        {
            // Removal is by the key derived from the item, so another item with the same key may
            // be removed.
            return RemoveImpl(KeySelector(item));
        }

        /// <summary>
        /// Removes all item from the collection.
        /// </summary>
        public void Clear()
        {
            ClearImpl();
        }


        /// <summary>
        /// Assign value to key.
        /// Remember: You can't override Indexer, we recommend to override Assigner because Add() use Assigner instead of Indexer.
        /// </summary>
        /// <param name="key">Key to assign.</param>
        /// <param name="value">Value to assign.</param>
        protected virtual void SetImpl(TKey key, TValue value)
        {
            throw Checker.NotSupported(2);
        }

        /// <summary>
        /// Remove value to key.
        /// Overriding is recommended.
        /// </summary>
        /// <param name="key">Key to remove.</param>
        /// <returns>Succeed = true, Not succeed = false.</returns>
        protected virtual bool RemoveImpl(TKey key)
        {
            throw Checker.NotSupported(2);
        }


        /// <summary>
        /// Clear impl.
        /// Recommend to overload.
        /// If overload please call base.ClearImpl() at end of the code.
        /// </summary>
        protected virtual void ClearImpl()
        {
            // Removes items one key at a time and stops if the count does not shrink, which prevents an
            // endless loop.
            int preCount = Count + 1;
            while (Count != 0)
            {
                if (!(Count < preCount))
                    break;
                preCount = Count;
                // With no items left, FirstOrDefault gives default(TKey).
                var key = this.Select(KeySelector).FirstOrDefault();
                this.RemoveImpl(key);
            }
            // Throws when items are still left, such as when a removal had no effect.
            Checker.StateTrue(Count == 0, 1);
        }

        #endregion

        void ICollection.CopyTo(Array array, int index)
        {
            // A T[] takes the typed copy; any other array whose element type is compatible with T
            // takes the items through Array.CopyTo.
            var typed = array as T[];
            if (typed != null)
                CopyTo(typed, index);
            else
                this.ToArray().CopyTo(array, index);
        }

        #endregion

        #region IKeyValueCollection<TKey,TValue> members
        TValue IKeyValueSetter<TKey,TValue>.this[TKey index]
        {
            set { this[index] = value; }
        }
        #endregion

        #region ISyncCollection

        public bool IsSynchronized
        {
            get
            {
                bool result = false;
                var collection = this.GetBaseCollection();
                // A collection that is its own base is treated as unsynchronized.
                if (!object.ReferenceEquals(this, collection))
                {
                    result = TypeInference.TypeSwitch(TypeInference.Cache(collection), result)
                        .Case((ISyncCollection cast) => cast.IsSynchronized)
                        .Case((System.Collections.IList cast) => cast.IsSynchronized)
                        .Result;
                }
                return result;
            }
        }

        private object _sync_root;
        public object SyncRoot
        {
            get
            {
                // The lock makes the sync root be set only once, even when threads race on the
                // first call.
                lock (this)
                {
                    if (_sync_root == null)
                    {
                        var collection = this.GetBaseCollection();
                        if (!object.ReferenceEquals(this, collection))
                        {
                            _sync_root = TypeInference.TypeSwitch(TypeInference.Cache(collection), _sync_root)
                            .Case((ISyncCollection cast) => cast.SyncRoot)
                            .Case((System.Collections.IList cast) => cast.SyncRoot)
                            .Result;
                        }
                        // Falls back to a private object when the base offers no sync root.
                        _sync_root = _sync_root ?? new object();
                    }
                }
                return _sync_root;
            }
        }

        #endregion

        #region Constructor

        protected EditableKeyValueCollection()
        {
        }

        #endregion
    }
}
