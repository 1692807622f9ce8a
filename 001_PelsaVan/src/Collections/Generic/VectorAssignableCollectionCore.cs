/*
 * Adds writing by index to the vector base, plus lazy synchronization members. The public indexer
 * and the IKeyValueSetter indexer both send writes to SetImpl, which refuses them unless a derived
 * class overrides it. Reads still go through GetValueCore and its bounds check. SyncRoot is chosen
 * once, under a lock, from the wrapped collection or else a new object.
 */
using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// A class imprements <seealso cref="IVector{T}"/> in general way.
    /// </summary>
    /// <typeparam name="T">Value type of this vector the derived class.</typeparam>
    [Serializable]
    public abstract partial class VectorAssignableCollectionCore<T>
        : VectorCollectionCore<T>, IEditableVector<T>
    {

        #region Constructor

 
        protected VectorAssignableCollectionCore() 
        {
        }

        /// <summary>
        /// Sets the item at the index; not supported unless a derived class overrides it.
        /// </summary>
        protected virtual void SetImpl(int index, T value)
        {
            throw Checker.NotSupported(2);
        }


        #endregion

        #region IEditableKeyValueCollection<int,T>


        public new T this[int index]
        {
            get { return GetValueCore(index); }
            // The getter and setter are asymmetric: a read of an out-of-range index fails in the
            // lookup, while a write is judged only by the override of SetImpl.
            set { SetImpl(index, value); }
        }

        T IKeyValueSetter<int, T>.this[int index]
        {
            set { SetImpl(index, value); }
        }

        #endregion

        #region ISyncCollection

        bool ISyncCollection.IsSynchronized
        {
            get
            {
                bool result = false;
                var collection = this.GetBaseCollection();
                // A wrapped collection that is this object is not asked, since asking it would
                // call this same getter again.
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
        object ISyncCollection.SyncRoot
        {
            get
            {
                // Locking on this keeps two threads from picking different roots on the first
                // read; once set, _sync_root is returned unchanged.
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
                        // When the wrapped collection gives no root, a new private object is made,
                        // so SyncRoot is never null.
                        _sync_root = _sync_root ?? new object();
                    }
                }
                return _sync_root;
            }
        }

        #endregion

    }
}
