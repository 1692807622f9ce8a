/*
 * A dictionary stored as a search tree of key/value pairs, ordered by key alone. Every change
 * assigns the tree returned by Add or Remove, or an emptied tree, back to the single field.
 * Lookups, counting and enumeration read whichever tree is current. Lookups and removals build a
 * probe pair with a default value, since only its key is compared.
 */
using System.Collections;
using System.Collections.Generic;

using PelsaVan;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    ///<summary>
    ///Ŀ
    ///</summary>
    public partial class SearchTreeSyncDictionary<TKey, TValue> : EditableDictionary<TKey, TValue>, IWithComparer<TKey>, IComposite<ReadOnlySearchTree<KeyValuePair<TKey, TValue>>>
    {
        /// <summary>
        /// Reassigned on every change, so this field and the tree it holds must stay in step.
        /// </summary>
        private ReadOnlySearchTree<KeyValuePair<TKey, TValue>> _tree;

        ///<summary>
        ///Ŀ.Ʒֵ.
        ///</summary>
        ///<param name="keyComparer">Ƚ.</param>
        public SearchTreeSyncDictionary(IComparer<TKey> keyComparer = null)
        {
            // Pairs are compared by key only, so a probe pair carrying a default value matches a
            // stored pair with the same key. A null keyComparer falls back to
            // OperationInfo.Info<TKey>().
            var comparer = (keyComparer ?? OperationInfo.Info<TKey>()).SelectDelegate((KeyValuePair<TKey, TValue> pair) => pair.Key);
            Checker.ArgumentNotNull(comparer, 1, null);

            _tree = Containers.ReadOnlySearchTree<KeyValuePair<TKey, TValue>>(true, comparer);
        }

        ///<summary>
        ///ȡ洢ʽ.
        ///</summary>
        protected sealed override TensorTypes IndexModeImpl()
        {
            return TensorTypes.IndexModeBinaryHeap;
        }

        ///<summary>
        ///ȡâ
        ///</summary>
        ///<param name="key">.</param>
        ///<param name="value">Ӧ.</param>
        ///<returns>false.</returns>
        public sealed override bool TryGetValue(TKey key, out TValue value)
        {
            // Probe pair: the value part is ignored by the key-only comparer.
            var node = _tree.Search(TypeInference.Cache(key).WithValue(default(TValue)));
            if (node == null)
            {
                value = default(TValue);
                return false;
            }

            value = node.Item.Value;
            return true;
        }

        ///<summary>
        ///ȡö.
        ///</summary>
        protected sealed override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl()
        {
            return _tree.GetEnumerator();
        }

        ///<summary>
        ///ȡ.
        ///</summary>
        protected sealed override int CountImpl()
        {
            return _tree.Count;
        }

        ///<summary>
        ///ȡԪ.
        ///</summary>
        protected sealed override IEnumerable GetBaseCollection() { return _tree; }

        ///<summary>
        ///ɾ.
        ///</summary>
        ///<param name="key">.</param>
        ///<returns>true.</returns>
        protected sealed override bool RemoveImpl(TKey key)
        {
            var result = _tree.Remove(TypeInference.Cache(key).WithValue(default(TValue)));
            // A null result means the key was not found, and the current tree is kept unchanged.
            if (result == null)
                return false;

            _tree = result;
            return true;
        }

        ///<summary>
        ///Ԫ.
        ///</summary>
        ///<param name="key">Ԫ.</param>
        ///<param name="value">Ԫ.</param>
        protected sealed override void SetImpl(TKey key, TValue value)
        {
            // The tree returned by Add replaces the current one.
            _tree = _tree.Add(TypeInference.Cache(key).WithValue(value));
        }

        ///<summary>
        ///.
        ///</summary>
        protected sealed override void ClearImpl()
        {
            // An empty tree is assigned instead of null, so Search, Add and Count keep working
            // after a clear.
            _tree = _tree.__CreateNull();
        }

        ReadOnlySearchTree<KeyValuePair<TKey, TValue>> IComposite<ReadOnlySearchTree<KeyValuePair<TKey, TValue>>>.CompositeBase
        {
            get { return _tree; }
        }

        IComparer<TKey> IWithComparer<TKey>.Comparer
        {
            get
            {
                // Gives null when the current tree does not implement IWithComparer<TKey>.
                var withComparer = _tree as IWithComparer<TKey>;
                return withComparer == null ? null : withComparer.Comparer;
            }
        }
    }
}
