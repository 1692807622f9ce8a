/*
 * Keeps key/value pairs both in position order and by key. An IndexedList holds the pairs as nodes
 * that know their own position, and a Dictionary maps each key to its node, so a key lookup needs
 * no search. IndexedList reorders elements only by swapping nodes, and each swap also exchanges
 * the nodes' Index fields, so a node's Index always equals its position and the key map never has
 * to be rebuilt after inserts or removals. DictionaryList sends every write through Insert and
 * every key removal through RemoveImpl, and each of these updates the list and the key map
 * together.
 */
namespace PelsaVan.Collections.Generic {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using PelsaVan.ComponentModel;

    #region DictionaryList<TKey, TValue>

    /// <summary>
    /// Dictionary whose entries also have positions. Setting the value of an existing key keeps its
    /// slot; the entry moves only when Insert is given an in-range index.
    /// </summary>
    public class DictionaryList<TKey, TValue>
        : EditableDictionary<TKey, TValue>
        , IEditableList<KeyValuePair<TKey, TValue>>
        , IList<KeyValuePair<TKey, TValue>>
        , IWithEqualityComparer<TKey> {
        ///////////////////////////////////////////////////////////
        private IndexedList<KeyValuePair<TKey, TValue>> _list;
        /// <summary>
        /// Maps each key to the node holding its pair; the node's Index gives the pair's current
        /// position in _list.
        /// </summary>
        private Dictionary<TKey, IndexedList<KeyValuePair<TKey, TValue>>.Node> _dict;
        /// <summary>
        /// Built on first use of the IDictionary&lt;int, pair&gt; view and reused after that.
        /// </summary>
        private IDictionary<int, KeyValuePair<TKey, TValue>> _cast;

        IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer {
            // The comparer comes from the key map, so key equality is whatever _dict uses.
            get { return (this._dict.GetEqualityComparer()); }
        }
        public DictionaryList() {
            this._list = new IndexedList<KeyValuePair<TKey, TValue>>();
            this._dict = new Dictionary<TKey, IndexedList<KeyValuePair<TKey, TValue>>.Node>();
        }
        protected sealed override bool IsReadOnlyImpl() {
            return (false);
        }
        protected sealed override bool IsSizeFixedImpl() {
            return (false);
        }
        /// <summary>
        /// Reads through the key map, so the lookup does not depend on the entry's position.
        /// </summary>
        public sealed override bool TryGetValue(TKey key, out TValue value) {
            IndexedList<KeyValuePair<TKey, TValue>>.Node node;
            if (this._dict.TryGetValue(key, out node)) {
                value = node.Element.Value;
                return (true);
            }
            value = default(TValue);
            return (false);
        }
        /// <summary>
        /// Yields the pairs in list order, not hash order.
        /// </summary>
        protected sealed override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl() {
            return (this._list.Select(node => node.Element).GetEnumerator());
        }
        protected sealed override int CountImpl() {
            return (this._list.Count);
        }
        protected sealed override void ClearImpl() {
            this._list.Clear();
            this._dict.Clear();
        }
        /// <summary>
        /// Inserting at Count appends a new key. For an existing key that index is out of range, so
        /// only the value changes and the entry keeps its position.
        /// </summary>
        protected sealed override void SetImpl(TKey key, TValue value) {
            this.Insert(this._list.Count, key, value);
        }
        /// <summary>
        /// The map entry is dropped first. The list removal then shifts later nodes left by swaps
        /// that update their Index, so their map entries stay correct without touching _dict.
        /// </summary>
        protected sealed override bool RemoveImpl(TKey key) {
            if (this._dict.ContainsKey(key) == false) {
                return (false);
            }
            int index = this._dict[key].Index;
            this._dict.Remove(key);
            this._list.RemoveAt(index);
            return (true);
        }
        protected sealed override TensorTypes IndexModeImpl() {
            return (this._dict.IndexMode());
        }
        /// <summary>
        /// For an existing key, the node's pair is replaced and, if index is in range, the node
        /// trades places with the node at index (a swap, not a shift). For example, keys [a,b,c]
        /// with Insert(0, c, v) give [c,b,a]. For a new key, a negative or too-large index appends;
        /// otherwise the pair is inserted there and later pairs shift right, so [a,b,c] with
        /// Insert(1, x, v) gives [a,x,b,c].
        /// </summary>
        public void Insert(int index, TKey key, TValue value) {
            var item = TypeInference.KeyValuePair(key,value);
            // Views the same IndexedList as a list of nodes, so the node at a position can be
            // fetched and stored in the key map.
            var nodes = TypeInference.ReturnAs<IList<IndexedList<KeyValuePair<TKey, TValue>>.Node>>(this._list);

            if (this._dict.ContainsKey(key)) {
                this._dict[key].Element = item;
                if (0 <= index && index < this._list.Count) {
                    this._dict[key].Swap(nodes[index]);
                }
            } else {
                if (index < 0 || this._list.Count <= index) { index = this._list.Count; }
                this._list.Insert(index, item);
                // After the insert the new node sits at index, so nodes[index] is the node for
                // this key.
                this._dict[item.Key] = nodes[index];
            }
        }
        /// <summary>
        /// Returns -1 when the key is absent.
        /// </summary>
        public int IndexOf(TKey key) {
            var node = this._dict.ElementAtOrDefault(key, null);
            if (node != null) { return (node.Index); }
            return (-1);
        }
        /// <summary>
        /// Swaps two positions; the nodes keep their pairs, so the key map stays valid. Returns
        /// false when a equals b or either is out of range.
        /// </summary>
        public bool Swap(int a, int b) {
            return (this._list.Swap(a, b));
        }
        
        /// <summary>
        /// Looks up the pair at index and removes it through the inherited Remove.
        /// </summary>
        public void RemoveAt(int index) {
            this.Remove(this[index]);
        }
        /// <summary>
        /// Setting by index goes through Insert. If the pair's key already exists elsewhere, that
        /// entry is swapped to index when index is in range, rather than being added a second time.
        /// </summary>
        public KeyValuePair<TKey, TValue> this[int index] {
            get {
                return (this._list[index]);
            }
            set {
                this.Insert(index, value.Key, value.Value);
            }
        }
        KeyValuePair<TKey, TValue> IKeyValueCollection<int, KeyValuePair<TKey, TValue>>.this[int index] {
            get { return (this._list[index]); }
        }
        KeyValuePair<TKey, TValue> IKeyValueSetter<int, KeyValuePair<TKey, TValue>>.this[int index] {
            set { this.Insert(index, value.Key, value.Value); }
        }
        IEnumerable<int> IKeyCollection<int>.Keys {
            // Positions 0 to Count-1 serve as the integer keys.
            get { return (Enumerable.Range(0, this.Count)); }
        }

        IList<KeyValuePair<TKey, TValue>> IComposite<IList<KeyValuePair<TKey, TValue>>>.CompositeBase {
            get { return (this); }
        }
        IDimension<KeyValuePair<TKey, TValue>> IKeyValueCollection<int, KeyValuePair<TKey, TValue>>.Values {
            get { return (this); }
        }
        /// <summary>
        /// Cached after the first access.
        /// </summary>
        IDictionary<int, KeyValuePair<TKey, TValue>> IComposite<IDictionary<int, KeyValuePair<TKey, TValue>>>.CompositeBase { get {
            if (this._cast == null) {
                this._cast = this._list.CompositeBase.ToReadOnlyDictionary();
            }
            return (this._cast);
        } }

        int IList<KeyValuePair<TKey, TValue>>.IndexOf(KeyValuePair<TKey, TValue> item) {
            return (this.IndexOf(item.Key));
        }
        void IList<KeyValuePair<TKey, TValue>>.Insert(int index, KeyValuePair<TKey, TValue> item) {
            this.Insert(index, item.Key, item.Value);
        }
        void IList<KeyValuePair<TKey, TValue>>.RemoveAt(int index) {
            // Yields the node at index or null; a null result leaves the collection unchanged.
            var node = this._list.ElementAtOrDefault(index, null);
            if (node != null) { this.RemoveImpl(node.Element.Key); }
        }
        /// <summary>
        /// Removes and returns the last pair in list order; the collection must be non-empty.
        /// </summary>
        KeyValuePair<TKey, TValue> ISequenceCollection<KeyValuePair<TKey, TValue>>.GetRemoved() {
            Checker.StateTrue(this.Count > 0);
            var ret = this._list[this._list.Count - 1];
            this.RemoveImpl(ret.Key);
            return (ret);
        }
    }

    #endregion /////////////////////////////////////////////////

    #region IndexedList<T>

    /// <summary>
    /// List whose elements are wrapped in nodes that know their own position. Every reorder goes
    /// through Node.Swap, so stored indices stay equal to positions and anyone holding a node can
    /// read its current index at once.
    /// </summary>
    public class IndexedList<T>
        : EditableKeyValueCollection<int, T, IndexedList<T>.Node>
        , ISyncCollection
        , IEditableList<IndexedList<T>.Node>
        , IList<IndexedList<T>.Node>
        , IKeyCollection<int> {
        /// <summary>
        /// Element wrapper tied to one IndexedList. Index cannot be set from outside and changes
        /// only through Swap.
        /// </summary>
        public sealed class Node
            : PelsaVanCore.NonElement
            {
            private IndexedList<T> _owner;
            private int _index;
            private T _element;

            internal Node(IndexedList<T> owner, int index, T element) {
                this._owner = owner;
                this._index = index;
                this._element = element;
            }
            public int Index {
                get { return (this._index); }
            }
            public T Element {
                get { return (this._element); }
                set { this._element = value; }
            }
            /// <summary>
            /// Both nodes must belong to the same list. The list entries are swapped first, while
            /// the two index fields still name the old positions, and only then are the index
            /// fields exchanged. In the reverse order the wrong slots would be swapped.
            /// </summary>
            public void Swap(Node node) {
                Checker.ArgumentNotNull(node);
                Checker.ArgumentTrue(object.ReferenceEquals(this._owner, node._owner));
                TypeInference.Swap(this._owner._list, this._index, node._index);
                TypeInference.Swap(ref this._index, ref node._index);
            }
            public sealed override String ToString() {
                // Renders as position, colon, element, for example "2:x".
                return (this._index + ":" + this._element);
            }
        }
        ///////////////////////////////////////////////////////////
        private List<Node> _list;
        /// <summary>
        /// Node dictionary, built lazily and cached after the first access.
        /// </summary>
        private IDictionary<int, Node> _cast;

        public IndexedList() {
            this._list = new List<Node>();
        }
        protected sealed override IEnumerable GetBaseCollection() {
            return (null);
        }
        protected sealed override bool IsReadOnlyImpl() {
            return (false);
        }
        protected sealed override bool IsSizeFixedImpl() {
            return (false);
        }
        public sealed override bool TryGetValue(int key, out T value) {
            if (0 <= key && key < this._list.Count) {
                value = this._list[key].Element;
                return (true);
            }
            value = default(T);
            return (false);
        }
        protected sealed override IEnumerator<Node> GetEnumeratorImpl() {
            return (this._list.GetEnumerator());
        }
        protected sealed override int CountImpl() {
            return (this._list.Count);
        }
        /// <summary>
        /// A null node maps to key -1, which lies outside the valid range.
        /// </summary>
        protected sealed override int KeySelector(Node item) {
            if (item == null) { return (-1); }
            return (item.Index);
        }
        protected sealed override T ValueSelector(Node item) {
            if (item == null) { return (default(T)); }
            return (item.Element);
        }
        /// <summary>
        /// The value argument is ignored. Returns the stored node for an in-range key and null
        /// otherwise.
        /// </summary>
        protected sealed override Node ItemSelector(int key, T value) {
            if (0 <= key && key < this._list.Count) {
                var ret = this._list[key];
                return (ret);
            }
            return (null);
        }
        /// <summary>
        /// New items always go at the end.
        /// </summary>
        protected sealed override int AddKeyImpl(int addKeyCandicate) {
            return (this._list.Count);
        }
        protected sealed override void ClearImpl() {
            this._list.Clear();
        }
        /// <summary>
        /// Bubbles the target node to the end by adjacent swaps, then drops the last slot. For
        /// example, removing 1 from [a,b,c,d] swaps to [a,c,d,b] with the indices renumbered, then
        /// drops b. The removed node keeps its last index, 3.
        /// </summary>
        protected sealed override bool RemoveImpl(int key) {
            if (key < 0 || this._list.Count <= key) {
                return (false);
            }
            for (int i = key; i + 1 < this._list.Count;i++ ) {
                this._list[i].Swap(this._list[i + 1]);
            }
            this._list.RemoveAt(this._list.Count - 1);
            return (true);
        }
        /// <summary>
        /// An in-range key overwrites that node's element in place. Any other key, even a negative
        /// one or one far past the end, appends a new node at Count.
        /// </summary>
        protected sealed override void SetImpl(int key, T value) {
            if (0 <= key && key < this._list.Count) {
                this._list[key].Element = value;
            }else{
                this._list.Add(new Node(this, this._list.Count, value));
            }
        }
        /// <summary>
        /// Negative keys are ignored. The new node is appended and then swapped down to key, which
        /// shifts the nodes behind it right. For example, Insert(1, x) on [a,b,c] goes [a,b,c,x],
        /// then [a,b,x,c], then [a,x,b,c]. A key at or past Count leaves the node at the end.
        /// </summary>
        public void Insert(int key, T value) {
            if (key < 0) {
                return;
            }
            this._list.Add(new Node(this, this._list.Count, value));
            for (int i = this._list.Count - 1; i > key; i--) {
                this._list[i].Swap(this._list[i - 1]);
            }
        }
        public void Add(T value) {
            this.Insert(this.AddKeyImpl(-1), value);
        }
        public void AddRange(IEnumerable<T> items) {
            Checker.ArgumentNotNull(items);
            foreach (var item in items) { this.Add(item); }
        }
        /// <summary>
        /// Returns false and changes nothing when a equals b or either is out of range.
        /// </summary>
        public bool Swap(int a, int b) {
            if (a != b && 0 <= a && a < this._list.Count && 0 <= b && b < this._list.Count) {
                this._list[a].Swap(this._list[b]);
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Copies the node's element into slot key; the node object itself is not stored, so a node
        /// from another list is not adopted. Null is ignored.
        /// </summary>
        private void Set(int key, IndexedList<T>.Node node) {
            if (node == null) { return; }
            this.SetImpl(key, node.Element);
        }
        IndexedList<T>.Node IList<IndexedList<T>.Node>.this[int index] {
            get { return (this._list[index]); }
            set { this.Set(index, value); }
        }
        IndexedList<T>.Node IEditableKeyValueCollection<int, IndexedList<T>.Node>.this[int index] {
            get { return (this._list[index]); }
            set { this.Set(index, value); }
        }
        IndexedList<T>.Node IKeyValueCollection<int, IndexedList<T>.Node>.this[int index] {
            get { return (this._list[index]); }
        }
        IndexedList<T>.Node IKeyValueSetter<int, IndexedList<T>.Node>.this[int index] {
            set { this.Set(index, value); }
        }
        IDictionary<int, IndexedList<T>.Node> IComposite<IDictionary<int, IndexedList<T>.Node>>.CompositeBase { get { if (this._cast == null) { this._cast = this.CompositeBase.SelectValues((item, i) => this.ItemSelector(i, item)); } return (this._cast); } }
        IList<IndexedList<T>.Node> IComposite<IList<IndexedList<T>.Node>>.CompositeBase { get { return (this); } }
        IDimension<IndexedList<T>.Node> IKeyValueCollection<int, IndexedList<T>.Node>.Values { get { return (this); } }

        /// <summary>
        /// Removes the last node and returns it; the list must be non-empty.
        /// </summary>
        public IndexedList<T>.Node GetRemoved() {
            Checker.StateTrue(this.Count > 0);
            var ret = this._list[this._list.Count - 1];
            this.RemoveImpl(ret.Index);
            return (ret);
        }
        int IList<IndexedList<T>.Node>.IndexOf(IndexedList<T>.Node item) {
            // Returns the node's stored index without searching the list.
            return (item.Index);
        }
        /// <summary>
        /// Inserts the node's element as a new node; null is ignored.
        /// </summary>
        public void Insert(int index, IndexedList<T>.Node item) {
            if (item == null) { return; }
            this.Insert(index, item.Element);
        }
        public void RemoveAt(int index) {
            this.RemoveImpl(index);
        }
    }
    #endregion
}
