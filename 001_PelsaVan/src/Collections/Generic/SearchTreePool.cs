/*
 * A multi-map from keys to values: a search tree maps each key to a linked list of its values in
 * insertion order, and _count totals the values over all lists. A non-null equality comparer turns
 * on distinct mode. In that mode _distinct_checker records each value's key, so a value lives
 * under one key at most, and adding it again moves it. Every mutator keeps three things in step:
 * the lists, _count and the distinct index, and it drops a key whose list becomes empty.
 * Serialization writes both comparers and the flattened pairs, and the private constructor replays
 * the pairs through SetImpl.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace PelsaVan.Collections.Generic
{
    public partial class SearchTreePool<TKey, T>
        : SearchTreeCore<TKey, T, T>,
          IWithEqualityComparer<T>, ISerializable
    {
        private const string __key_comparer = "KeyComparer";
        private const string __value_comparer = "ValueComparer";
        private const string __data = "Data";

        /// <summary>
        /// Each key holds the list of its values in insertion order.
        /// </summary>
        private readonly SearchTree<TKey, LinkedList<T>> _tree;
        /// <summary>
        /// In distinct mode, the key of each value; null otherwise.
        /// </summary>
        private readonly Dictionary<T, TKey> _distinct_checker;
        /// <summary>
        /// The number of values over all keys.
        /// </summary>
        private int _count;

        public sealed override IComparer<TKey> Comparer
        {
            get { return _tree.Comparer; }
        }

        IEqualityComparer<T> IWithEqualityComparer<T>.Comparer
        {
            // Null outside distinct mode, because no value index exists then.
            get { return _distinct_checker == null ? null : _distinct_checker.Comparer; }
        }

        public bool TryGetPreviousKey(ref TKey key)
        {
            return _tree.TryGetPreviousKey(ref key);
        }

        public bool TryGetNextKey(ref TKey key)
        {
            return _tree.TryGetNextKey(ref key);
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(__key_comparer, _tree.Comparer);
            // Outside distinct mode a null comparer is written, so the constructor leaves the
            // restored pool non-distinct as well.
            info.AddValue(__value_comparer, _distinct_checker == null ? null : _distinct_checker.Comparer);
            // Pairs come out in tree enumeration order, each key's values in list order, so
            // replaying them rebuilds the same lists.
            info.AddValue(__data, KeyValuePairs().ToArray());
        }

        /// <summary>
        /// The constructor reads the comparers by the same constants GetObjectData writes.
        /// Values are re-added through SetImpl, so the count and
        /// the distinct index are rebuilt.
        /// </summary>
        private SearchTreePool(SerializationInfo info, StreamingContext context)
            : this(info.Get<IComparer<TKey>>(__key_comparer), info.Get<IEqualityComparer<T>>(__value_comparer))
        {
            var pairs = info.Get<KeyValuePair<TKey, T>[]>(__data);

            foreach (var pair in pairs)
                SetImpl(pair.Key, pair.Value);
        }

        /// <summary>
        /// A null eqComparer leaves _distinct_checker null, which is what DistinctMode and every
        /// distinct branch test.
        /// </summary>
        public SearchTreePool(IComparer<TKey> comparer = null, IEqualityComparer<T> eqComparer = null)
        {
            _tree = new SearchTree<TKey, LinkedList<T>>(comparer);

            if (eqComparer != null)
                _distinct_checker = new Dictionary<T, TKey>(eqComparer);
        }

        internal sealed override SearchTreeVisitResult TryGetNextImpl(
            TKey key, bool previous, out TKey next, out T nextValue, out TKey current, out T currentValue)
        {
            LinkedList<T> nv, cv;
            var visit = _tree.TryGetNextImpl(key, previous, out next, out nv, out current, out cv);
            // Going forward, a key reports the first value of its list. Going backward (previous),
            // it reports the last value, so the value reported is the one at the end facing the
            // direction of travel. A missing or empty list gives default(T).
            nextValue = nv == null || nv.Count == 0 ? default(T) : (previous ? nv.Last : nv.First).Value;
            currentValue = cv == null || cv.Count == 0 ? default(T) : (previous ? cv.Last : cv.First).Value;

            return visit;
        }

        public bool DistinctMode
        {
            get
            {
                return _distinct_checker != null;
            }
        }

        public bool TryGetKey(T value, out TKey key)
        {
            // Only meaningful in distinct mode; the state check guards the dictionary access.
            Checker.StateTrue(this._distinct_checker != null, 1);
            var result = _distinct_checker.TryGetValue(value, out key);

            return result;
        }

        /// <summary>
        /// Distinct mode removes the single indexed copy from its key's list. The loop has no null
        /// check, so it relies on the invariant that an indexed value is present in the list of its
        /// recorded key. Non-distinct mode removes every node equal by object.Equals under every
        /// key. For example, with 1 -&gt; [a, b, a] and 2 -&gt; [a], RemoveValue(a) removes three
        /// nodes, lowers _count by 3, drops key 2, leaves 1 -&gt; [b] and returns true.
        /// </summary>
        public bool RemoveValue(T value)
        {
            TKey key;

            if (_distinct_checker != null)
            {
                if (_distinct_checker.TryGetValue(value, out key))
                {
                    var list = _tree.ElementAtOrDefault(key);
                    var node = list.First;

                    while (true)
                    {
                        if (_distinct_checker.Comparer.Equals(node.Value, value))
                        {
                            node.Remove();

                            _distinct_checker.Remove(value);
                            _count--;
                            break;
                        }

                        node = node.Next;
                    }

                    if (list.Count == 0)
                        _tree.Remove(key);

                    return true;
                }
            }
            else
            {
                // The tree is snapshotted with ToArray, so keys can be removed from it while the
                // loop walks the pairs.
                var pairs = _tree.ToArray();
                var removed = false;

                for (int i = 0; i < pairs.Length; i++)
                {
                    var pair = pairs[i];
                    var list = pair.Value;
                    var node = list.First;

                    while (node != null)
                    {
                        if (object.Equals(node.Value, value))
                        {
                            // The loop advances before removing, because the removed node is
                            // detached and no longer leads to the rest of the list.
                            var next = node;
                            node = node.Next;
                            next.Remove();

                            _count--;
                            removed = true;
                        }
                        else
                        {
                            node = node.Next;
                        }
                    }
                    if (list.Count == 0)
                        _tree.Remove(pair.Key);
                }

                return removed;
            }

            // Reached only in distinct mode when the value is not indexed.
            return false;
        }


        protected sealed override void SetImpl(TKey key, T value)
        {
            if (_distinct_checker != null)
            {
                // This moves an existing value. If x sits under key 3, SetImpl(5, x) first takes x
                // out of key 3 (dropping key 3 if it empties) and decrements _count. It then
                // indexes x to 5 and appends it under 5, so the total count is unchanged.
                RemoveValue(value);

                _distinct_checker[value] = key;
            }

            LinkedList<T> list;

            if (!_tree.TryGetValue(key, out list))
            {
                list = new LinkedList<T>();
                _tree[key] = list;
            }

            // Values are always appended, which keeps each key's list in insertion order; Min,
            // Max, RemoveFirst and RemoveLast depend on that order.
            _count++;
            list.AddLast(value);
        }

        protected sealed override void ClearImpl()
        {
            if (_distinct_checker != null)
                _distinct_checker.Clear();

            _count = 0;
            _tree.Clear();
        }

        /// <summary>
        /// Removes the key together with all its values, unindexing each one in distinct mode and
        /// subtracting the whole list length from _count.
        /// </summary>
        protected sealed override bool RemoveImpl(TKey key)
        {
            LinkedList<T> list;

            if (_tree.TryGetValue(key, out list))
            {
                if (_distinct_checker != null)
                    foreach (var item in list)
                        _distinct_checker.Remove(item);

                _count -= list.Count;
                _tree.Remove(key);
                return true;
            }

            return false;
        }


        public sealed override bool TryGetValue(TKey key, out T value)
        {
            LinkedList<T> list;

            if (_tree.TryGetValue(key, out list))
            {
                // Stored lists are never empty, because every removal path drops emptied keys, so
                // First is set here and the earliest-inserted value is returned.
                value = list.First.Value;
                return true;
            }

            value = default(T);
            return false;
        }

        protected sealed override int CountImpl()
        {
            return _count;
        }

        protected sealed override TKey KeySelector(T item)
        {
            if (_distinct_checker == null)
            {
                // Without an index, this is a linear search for the first pair holding an equal
                // value, giving default(TKey) when none matches.
                return KeyValuePairs().Where((pair) => { return object.Equals(item, pair.Value); }).SelectKey().FirstOrDefault();
            }
            else
            {
                return _distinct_checker.ElementAtOrDefault(item);
            }
        }

        protected sealed override T ValueSelector(T item)
        {
            return item;
        }

        protected sealed override T ItemSelector(TKey key, T value)
        {
            return value;
        }

        public IEnumerable<KeyValuePair<TKey, T>> KeyValuePairs()
        {
            // Lazy, so it reflects the tree as it stands when enumerated.
            var n = _tree.SelectMany(
                (pair) => pair.Value.Select((v) => TypeInference.KeyValuePair<TKey, T>(pair.Key, v)));
            return n;
        }

        public KeyValuePair<TKey, T> RemoveFirst()
        {
            // Pops the first value of the MinKey list. The node's value stays readable after
            // Remove, so it can still be unindexed and returned.
            Checker.StateTrue(Count > 0, 1);
            var key = MinKey;
            var node = _tree[key].First;
            node.Remove();
            _count--;

            if (_distinct_checker != null)
                _distinct_checker.Remove(node.Value);

            // An emptied key is dropped to keep the no-empty-list invariant.
            if (_tree[key].Count == 0)
                _tree.Remove(key);

            return TypeInference.KeyValuePair(key, node.Value);
        }

        public KeyValuePair<TKey, T> RemoveLast()
        {
            Checker.StateTrue(Count > 0, 1);
            // Mirrors RemoveFirst from the other end: the last value under MaxKey, matching what
            // Max reports.
            var key = MaxKey;
            var node = _tree[key].Last;
            node.Remove();
            _count--;

            if (_distinct_checker != null)
                _distinct_checker.Remove(node.Value);

            if (_tree[key].Count == 0)
                _tree.Remove(key);

            return TypeInference.KeyValuePair(key, node.Value);
        }

        public sealed override T Max
        {
            get
            {
                // The last-inserted value of the greatest tree entry, just as Min below takes the
                // first value of the least entry.
                return _tree.Max.Value.Last.Value;
            }
        }

        public sealed override T Min
        {
            get
            {
                return _tree.Min.Value.First.Value;
            }
        }

        public sealed override IEnumerable<T> Enumerate(bool reverse)
        {
            // Reverse reorders only the keys, while each key's values are still yielded in
            // insertion order.
            return _tree.Enumerate(reverse).SelectMany((pair) => pair.Value);
        }
        public sealed override IEnumerable<T> Enumerate(bool reverse, TKey start)
        {
            return _tree.Enumerate(reverse, start).SelectMany((pair) => pair.Value);
        }
    }
}
