/*
 * An abstract list base that fits the int-keyed editable key/value collection to IList<T>, with
 * each key a position and each item stored as its own value. Subclasses supply only GetValue.
 * Enumeration, TryGetValue and the indexer path all read through GetValueCore. Positions of items
 * are found by a linear IndexOf scan over the enumerated values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using PelsaVan.ComponentModel;


namespace PelsaVan.Collections.Generic
{
    [Serializable]
    public abstract class EditableList<T>
        : EditableKeyValueCollection<int, T, T>,
          IEditableList<T>, IList<T>
    {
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
            // With duplicate items, the key is the position of the first equal element.
            return IndexOf(item);
        }

        protected sealed override IEnumerator<T> GetEnumeratorImpl()
        {
            // The count is read once, when the enumerator is built, and each index 0..n-1 is then
            // fetched through GetValueCore.
            var n = Enumerable.Range(0, CountImpl()).Select(
                 GetValueCore).GetEnumerator();
            return n;
        }

        public sealed override bool TryGetValue(int key, out T value)
        {
            // Bounds are checked here, so an out-of-range key returns false and default(T) without
            // reaching the range check in GetValueCore.
            if (0 <= key && key < CountImpl())
            {
                value = GetValueCore(key);
                return true;
            }

            value = default(T);
            return false;
        }

        protected sealed override T GetValueCore(int key)
        {
            Checker.ArgumentInnerRange(Count, key, 1);
            return GetValue(key);
        }

        protected abstract T GetValue(int index);

        #region Implementations


        #region IList<T> Members


        public void RemoveAt(int index)
        {
            RemoveImpl(index);
        }

        #endregion

        #endregion


        public virtual void Insert(int index, T item)
        {
            SetImpl(index, ValueSelector(item));
        }

        public virtual int IndexOf(T item)
        {
            return this.AsEnumerable().IndexOf(item);
        }

        public T GetRemoved()
        {
            // Count must be above zero. The first element is found by enumeration, and its key by
            // KeySelector (IndexOf, which gives 0 for it). It is removed and then returned.
            Checker.StateTrue(Count > 0, 1, "Count 0 List");
            var n = this.First();
            RemoveImpl(KeySelector(n));

            return n;
        }

        protected sealed override TensorTypes IndexModeImpl()
        {
            return TensorTypes.FlexibleList;
        }

        IList<T> IComposite<IList<T>>.CompositeBase
        {
            get
            {
                // The composite base is the first IList<T> that TypeInference.GetBase finds in the
                // base collection, or this list when it yields null.
                return TypeInference.GetBase(GetBaseCollection() as IEnumerable<T>, (IList<T> list) => true) ?? this;
            }
        }
    }
}
