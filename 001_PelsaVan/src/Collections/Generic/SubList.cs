/*
 * Provides a List<T> subclass that also exposes the library's list and dictionary interfaces, plus
 * an abstract base for collections that present key/value items as an ICollection. SubList keeps
 * its data in List<T> itself. On first request it builds a nested Dictionary view whose keys are
 * list positions and whose reads and writes go straight to the list. VeiledKeyValueCollectionCore
 * maps item-level calls onto key-level SetImpl and RemoveImpl, which throw until a derived class
 * overrides them, and takes its synchronisation state from its base collection.
 */
namespace PelsaVan.Collections.Generic {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using PelsaVan.ComponentModel;

    #region SubList<T>
    /// <summary>
    /// List&lt;T&gt; with dimension and composite-view members. GetRemoved takes from the front, so
    /// repeated calls drain the list in FIFO order.
    /// </summary>
    [Serializable]
    internal sealed class SubList<T>
        : List<T>
        , IEditableList<T>
        , IComposite<IDictionary<int, T>> {
        /////////////////////////////////////////////////////
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) { return (object.Equals(objA, objB)); }
        /// <summary>
        /// Hides object.ReferenceEquals and forwards unchanged. EditorBrowsable keeps it out of
        /// editor suggestions, as it does for the Equals and GetHashCode members next to it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) { return (object.ReferenceEquals(objA, objB)); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj) { return (base.Equals(obj)); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode() { return (base.GetHashCode()); }
        /////////////////////////////////////////////////////
        internal SubList() {
        }
        internal SubList(int capacity)
            : base(capacity) {
        }
        internal SubList(IEnumerable<T> collection)
            : base(collection) {
        }
        /// <summary>
        /// A flat list's dimension is its element count.
        /// </summary>
        public int Dim { get { return (this.Count); } }
        public TensorTypes Type { get { return (TensorTypes.FlexibleList); } }
        public sealed override String ToString() {
            return (this.ToOutString());
        }


        /// <summary>
        /// Removes and returns the first item and shifts the rest left; the list must be non-empty.
        /// </summary>
        public T GetRemoved() {
            Checker.StateTrue(this.Count > 0);
            var ret = this[0];
            this.RemoveAt(0);
            return (ret);
        }
        public bool IsSynchronized {
            // Forwards to List<T>'s explicit ICollection member.
            get { var ret = TypeInference.ReturnAs<System.Collections.ICollection>(this).IsSynchronized; return (ret); }
        }
        public object SyncRoot {
            get { var ret = TypeInference.ReturnAs<System.Collections.ICollection>(this).SyncRoot; return (ret); }
        }

        /// <summary>
        /// Created on the first access to Pairs and reused. It holds no copy of the items, only a
        /// reference to this list.
        /// </summary>
        private Dictionary _pairs;
        private Dictionary Pairs {
            get {
                if (this._pairs == null) { this._pairs = new Dictionary(this); }
                return (this._pairs);
            }
        }
        IEnumerable<int> IKeyCollection<int>.Keys {
            get {
                return (this.Pairs.Keys);
            }
        }
        IDimension<T> IKeyValueCollection<int, T>.Values {
            get { return (this); }
        }
        IDictionary<int, T> IComposite<IDictionary<int, T>>.CompositeBase {
            get {
                return (this.Pairs);
            }
        }
        IList<T> IComposite<IList<T>>.CompositeBase {
            get { return (this); }
        }
        #region SubList<T>.Dictionary

        /// <summary>
        /// Dictionary view keyed by position. Every member reads or writes the owner list, so a
        /// change made through either one shows in the other.
        /// </summary>
        private sealed class Dictionary
            : EditableKeyValueCollection<int, T, KeyValuePair<int, T>>
            , IDictionary<int, T>{
            private readonly SubList<T> _owner;

            public Dictionary(SubList<T> owner) {
                Checker.ArgumentNotNull(owner);
                this._owner = owner;
            }
            protected sealed override KeyValuePair<int, T> ItemSelector(int key, T value) {
                return (TypeInference.KeyValuePair(key, value));
            }
            protected sealed override T ValueSelector(KeyValuePair<int, T> item) {
                return (item.Value);
            }
            protected sealed override int KeySelector(KeyValuePair<int, T> item) {
                return (item.Key);
            }
            protected sealed override int AddKeyImpl(int addKeyCandicate) {
                return (this._owner.Count);
            }
            protected sealed override bool IsReadOnlyImpl() {
                return (false);
            }
            protected sealed override bool IsSizeFixedImpl() {
                // Whether the size is fixed is taken from the owner's edit mode.
                return ((this._owner as IEnumerable<T>).EditMode().IsFixedSize());
            }
            protected sealed override int CountImpl() {
                return (this._owner.Count);
            }
            protected sealed override System.Collections.IEnumerable GetBaseCollection() {
                return (this._owner);
            }
            /////////////////////////////////////
            public sealed override bool TryGetValue(int key, out T value) {
                if (0 <= key && key < this._owner.Count) {
                    value = this._owner[key];
                    return (true);
                }
                value = default(T);
                return (false);
            }
            protected sealed override IEnumerator<KeyValuePair<int, T>> GetEnumeratorImpl() {
                // Pairs each element with its current position; for example, [x,y] yields (0,x)
                // and (1,y).
                var ret = this._owner.Select((v, i) => TypeInference.KeyValuePair(i, v)).GetEnumerator();
                return (ret);
            }
            public bool ContainsKey(int key) {
                return (this.ContainsKeyCore(key));
            }
            /// <summary>
            /// The key must be non-negative. A key at or past Count appends, so the stored key can
            /// differ from the one given: Add(10, v) on three items puts v at key 3. A smaller key
            /// overwrites that slot.
            /// </summary>
            public void Add(int key, T value) {
                Checker.ArgumentTrue(key >= 0);
                if (key >= this._owner.Count) {
                    this._owner.Add(value);
                } else {
                    this._owner[key] = value;
                }
            }
            /// <summary>
            /// Removing a key shifts the later items left, so each later key drops by one.
            /// </summary>
            public bool Remove(int key) {
                if (0 <= key && key < this._owner.Count) {
                    this._owner.RemoveAt(key);
                    return (true);
                }
                return (false);
            }
            public ICollection<int> Keys {
                get { return (this.GetKeyCollection()); }
            }
            public ICollection<T> Values {
                get { return (this.GetValueCollection()); }
            }

        }
        #endregion
    }
    #endregion /////////////////////////////////////////////////

    #region VeiledKeyValueCollection<TKey, TValue>
    /// <summary>
    /// Abstract base that turns item-level ICollection calls into key-level ones through
    /// KeySelector, ValueSelector and AddKeyImpl.
    /// </summary>
    [Serializable]
    internal abstract class VeiledKeyValueCollectionCore<TKey, TValue, T>
        : KeyValueCollection<TKey, TValue, T>
        , ICollection<T>
        , System.Collections.ICollection {
        /// <summary>
        /// Lock object chosen lazily and set once under lock(this).
        /// </summary>
        private object _sync_root;

        protected VeiledKeyValueCollectionCore() {
        }
        public TValue this[TKey index] {
            get { return (this.GetValueCore(index)); }
            set { this.SetImpl(index, value); }
        }
        /// <summary>
        /// Splits the item into key and value and goes through Add(key, value), so AddKeyImpl can
        /// choose the key.
        /// </summary>
        public void Add(T item) {
            this.Add(this.KeySelector(item), this.ValueSelector(item));
        }
        public bool Remove(T item) {
            return (this.RemoveImpl(this.KeySelector(item)));
        }

        public bool Remove(TKey key) {
            return (this.RemoveImpl(key));
        }
        public void Clear() {
            this.ClearImpl();
        }
        /// <summary>
        /// Throws by default; a derived class must override it before writes work.
        /// </summary>
        protected virtual void SetImpl(TKey key, TValue value) {
            throw Checker.NotSupported(2);
        }
        /// <summary>
        /// Same rule as SetImpl: removals throw until a derived class overrides this.
        /// </summary>
        protected virtual bool RemoveImpl(TKey key) {
            throw Checker.NotSupported(2);
        }
        /// <summary>
        /// Removes the first key one at a time. The loop stops once Count rises, reaches zero or a removal
        /// fails, and the final check throws if any entries are still there.
        /// </summary>
        protected virtual void ClearImpl() {
            var pre = this.Count;
            while (0 < this.Count && this.Count <= pre) {
                pre = this.Count;
                var candicate = this.Select(this.KeySelector).FirstOrDefault();
                if (!this.RemoveImpl(candicate)) { break; }
            }
            Checker.StateTrue(this.Count == 0);
        }
        void System.Collections.ICollection.CopyTo(Array array, int index) {
            // A T[] takes the typed copy; any other array whose element type is compatible with T
            // takes the items through Array.CopyTo.
            var typed = array as T[];
            if (typed != null) { this.CopyTo(typed, index); } else { this.ToArray().CopyTo(array, index); }
        }
        /// <summary>
        /// False when the base collection is this object. Otherwise the value comes from the base
        /// when it is an ISyncCollection or, failing that, an IList, and stays false for any other
        /// type.
        /// </summary>
        public bool IsSynchronized {
            get {
                var ret = false;
                var baseC = this.GetBaseCollection();
                if (!object.ReferenceEquals(this, baseC)) {
                    ret = baseC
                        .Cache()
                        .TypeSwitch(ret)
                        .Case<ISyncCollection>(cast => cast.IsSynchronized)
                        .Case<IList>(cast => cast.IsSynchronized)
                        .Result;
                }
                return (ret);
            }
        }
        /// <summary>
        /// Computed once under lock(this), so concurrent first calls get the same object. Uses the
        /// base collection's root when it is an ISyncCollection or IList, and a new private object
        /// otherwise.
        /// </summary>
        public object SyncRoot {
            get {
                lock (this) {
                    if (this._sync_root == null) {
                        var baseC = this.GetBaseCollection();
                        if (!object.ReferenceEquals(this, baseC)) {
                            this._sync_root = baseC
                                .Cache()
                                .TypeSwitch(this._sync_root)
                                .Case<ISyncCollection>(cast => cast.SyncRoot)
                                .Case<IList>(cast => cast.SyncRoot)
                                .Result;
                        }
                        this._sync_root = this._sync_root ?? new object();
                    }
                }
                return (this._sync_root);
            }
        }
        public void RemoveAt(TKey index) {
            this.RemoveImpl(index);
        }
        /// <summary>
        /// Removes and returns the first item in enumeration order; throws when the collection is
        /// empty.
        /// </summary>
        public T GetRemoved() {
            Checker.StateTrue(this.Count > 0, 1, "Count 0 List");
            var ret = this.First();
            this.RemoveImpl(this.KeySelector(ret));
            return (ret);
        }
        public bool ContainsKey(TKey key) {
            return (this.ContainsKeyCore(key));
        }
        public void Add(TKey key, TValue value) {
            // AddKeyImpl may replace the given key before SetImpl stores the value.
            this.SetImpl(this.AddKeyImpl(key), value);
        }
        /// <summary>
        /// Taken from the item's own key; the collection is not searched.
        /// </summary>
        public TKey IndexOf(T item) {
            return (KeySelector(item));
        }
        /// <summary>
        /// Stores the item's value under index; the item's own key is ignored.
        /// </summary>
        public virtual void Insert(TKey index, T item) {
            this.SetImpl(index, this.ValueSelector(item));
        }
        public ICollection<TKey> Keys {
            get { return (this.GetKeyCollection()); }
        }
        public ICollection<TValue> Values {
            get { return (this.GetValueCollection()); }
        }
    }
    #endregion /////////////////////////////////////////////////
}
