/*
 * Keeps a sorted set of T values in a binary search tree in which each element is its own key,
 * value and item. Adding stores the element under itself through the indexer. Nodes keep only the
 * key and report it as their value, and every selector passes the element through unchanged, so
 * key neighbour searches are element neighbour searches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// 二分探索木の集合です。
    /// </summary>
    /// <typeparam name="T">キーと値の型です。</typeparam>
    [Serializable]
    public class SearchTreeCollection<T> : SearchTree<T, T, T>
    {

        /// <summary>
        /// 指定した値よりも小さい、最も近い値を取得します。
        /// </summary>
        /// <param name="item">coreValueに対して最も近い少ない値。</param>
        public bool TryGetPrevious(ref T item)
        {
            // Keys and elements are the same here, so the key lookup serves directly; on success
            // item is replaced by the neighbouring element.
            return TryGetPreviousKey(ref item);
        }

        /// <summary>
        /// 指定した値よりも大きい、最も近い値を取得します。
        /// </summary>
        /// <param name="item">coreValueに対して最も近い大きい値。</param>
        public bool TryGetNext(ref T item)
        {
            return TryGetNextKey(ref item);
        }

        /// <summary>
        /// 新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="comparer">キーの値の大きさを比較する比較子です。</param>
        public SearchTreeCollection(IComparer<T> comparer = null)
            : base(comparer)
        {
        }

        /// <summary>
        /// Writes the candidate under itself through the indexer and returns the assigned value,
        /// which is the candidate.
        /// </summary>
        protected sealed override T AddKeyImpl(T addKeyCandicate)
        {
            return (this[addKeyCandicate] = addKeyCandicate);
        }

        #region ISerializable

        protected SearchTreeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Node for the set: it holds only the key and returns it as Value, so no separate value is
        /// stored.
        /// </summary>
        private sealed class KeyValueNode : Node
        {

            public KeyValueNode(T key)
                : base(key)
            {
            }

            public sealed override T Value
            {
                get
                {
                    return _key;
                }
            }

            /// <summary>
            /// Passes the comparison result through unchanged.
            /// </summary>
            public sealed override int ResultSelect(Node other, int result)
            {
                return result;
            }
        }

        #endregion

        /// <summary>
        /// The value argument is ignored because values equal keys here, so a node built from the
        /// key alone is enough.
        /// </summary>
        internal sealed override Node CreateNodeForSet(T key, T value)
        {
            return new KeyValueNode(key);
        }

        #region ISearchTree

        protected sealed override T KeySelector(T item)
        {
            return item;
        }

        protected sealed override T ValueSelector(T item)
        {
            return item;
        }
        
        /// <summary>
        /// Key and value are the same element, and the key is returned as the item.
        /// </summary>
        protected sealed override T ItemSelector(T key, T value)
        {
            return key;
        }

        #endregion
    }
}
