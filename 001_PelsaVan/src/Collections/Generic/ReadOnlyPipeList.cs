/*
 * Base for read-only lists whose subclasses supply elements through GetValue. Each key is the
 * element's position and each item is its own value. Reads from the indexer, TryGetValue and
 * enumeration all go through GetValueCore, which checks the range against Count before calling
 * GetValue. Every mutating member throws a not-supported error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    [Serializable]
    public abstract class ReadOnlyPipeList<T> : KeyValueCollection<int, T, T>, IList<T>
    {
        #region ICollection<T>

        protected sealed override T ItemSelector(int key, T value)
        {
            return value;
        }

        protected sealed override T ValueSelector(T item)
        {
            return item;
        }

        protected sealed override int KeySelector(T item)
        {
            // The key comes from a linear search, so duplicate items all map to the first matching
            // position.
            return IndexOf(item);
        }

        #endregion

        #region Collection<T>

        protected sealed override bool IsReadOnlyImpl() { return true; }

        protected sealed override bool IsSizeFixedImpl() { return true; }

        protected sealed override int AddKeyImpl(int addKeyCandicate)
        {
            throw Checker.NotSupported(2);
        }

        /// <summary>
        /// There is no backing collection; all values come from GetValue.
        /// </summary>
        protected sealed override IEnumerable GetBaseCollection() { return null; }

        protected sealed override IEnumerator<T> GetEnumeratorImpl()
        {
            // Enumerates positions 0 to CountImpl()-1 through the range-checked accessor.
            var enu = Enumerable.Range(0, CountImpl()).Select(GetValueCore).GetEnumerator();
            return enu;
        }

        #endregion

        public sealed override bool TryGetValue(int key, out T value)
        {
            // Out-of-range keys return false with default(T) instead of throwing.
            if (0 <= key && key < CountImpl())
            {
                value = GetValueCore(key);
                return true;
            }
            else
            {
                value = default(T);
                return false;
            }
        }

        protected sealed override T GetValueCore(int key)
        {
            // An out-of-range index is rejected here, before the subclass's GetValue is called.
            Checker.ArgumentInnerRange(Count, key);
            return GetValue(key);
        }

        protected abstract T GetValue(int index);

        T IList<T>.this[int index]
        {
            get
            {
                return GetValueCore(index);
            }
            set
            {
                throw Checker.NotSupported();
            }
        }

        public virtual int IndexOf(T item)
        {
            // A linear scan using object.Equals, which returns -1 when no element matches.
            var index =
                (from indexed in this.AsEnumerable().Indexed()
                 where Equals(indexed.Element, item)
                 select indexed).SelectIndex().FirstOrDefault(-1);
            return index;
        }


        void ICollection<T>.Add(T item)
        {
            throw Checker.NotSupported();
        }

        void IList<T>.Insert(int index, T item)
        {
            throw Checker.NotSupported();
        }

        void IList<T>.RemoveAt(int index)
        {
            throw Checker.NotSupported();
        }

        bool ICollection<T>.Remove(T item)
        {
            throw Checker.NotSupported();
        }

        void ICollection<T>.Clear()
        {
            throw Checker.NotSupported();
        }
    }
}
