/*
 * Base for vectors whose keys are the indexes 0 to Count minus one. Derived classes supply GetImpl
 * and CountImpl, and this class fixes key lookup, enumeration and the item mapping. An item is its
 * own value, and its key is the index of the first equal element.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using PelsaVan.Numerics;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// A class imprements <seealso cref="IVector{T}"/> in general way.
    /// </summary>
    /// <typeparam name="T">Value type of this vector the derived class.</typeparam>
    [Serializable]
    public abstract partial class VectorCollectionCore<T>
        : KeyValueCollection<int, T, T>, IVector<T>
    {

        #region Constructor


        protected VectorCollectionCore()
        {
        }

        /// <summary>
        /// Gets the item at the index, which is from 0 to count minus one.
        /// </summary>
        protected abstract T GetImpl(int index);


        #endregion

        #region IEditableKeyValueCollection<int,T>


        public sealed override bool TryGetValue(int key, out T value)
        {
            // Example: with Count 3, keys 0, 1 and 2 read GetImpl, while -1 or 3 give false and
            // the default.
            if (0 <= key && key < this.CountImpl())
            {
                value = GetImpl(key);
                return true;
            }
            value = default(T);
            return false;
        }
        #endregion

        #region IEditableVector<T>

        #region Propeties

        public int Dim
        {
            get { return CountImpl(); }
        }

        #endregion

        #region Get/Set

        /// <summary>
        /// Returns enumerators of each item.
        /// </summary>
        /// <returns>Enumerators of each item.</returns>
        protected sealed override IEnumerator<T> GetEnumeratorImpl()
        {
            // Count is read once when enumeration starts; each index is then read through
            // GetValueCore and TryGetValue.
            var enumerator = Enumerable.Range(0, CountImpl()).Select(GetValueCore).GetEnumerator();
            return enumerator;
        }

        protected sealed override int KeySelector(T item)
        {
            // A linear search by object.Equals. For [5,7,5], item 5 gives 0 and item 9 gives -1.
            // Because -1 fails TryGetValue, Contains(9) is false.
            var key = Enumerable2.FirstOrDefault(Enumerable2.SelectIndex(Enumerable2.Indexed<T>(this).Where(i => object.Equals(item, i.Element))), -1);
            return key;
        }


        protected sealed override T ValueSelector(T item)
        {
            return item;
        }

        protected sealed override T ItemSelector(int key, T value)
        {
            return value;
        }

        protected sealed override T GetValueCore(int key)
        {
            return base.GetValueCore(key);
        }

        #endregion

        #endregion

        #region IDimension

        protected sealed override TensorTypes IndexModeImpl()
        {
            // The mode is fixed here and does not depend on any wrapped collection.
            return TensorTypes.EditModeFixedSize | TensorTypes.Refered;
        }

        protected sealed override bool IsSizeFixedImpl()
        {
            return true;
        }


        protected sealed override int AddKeyImpl(int addKeyCandicate)
        {
            // -1 is never a valid index, so a key requested for adding names no position.
            return -1;
        }

        #endregion

        #region Object

        public override string ToString()
        {
            // Example: a vector of three items shows its type string followed by "[3]".
            string str = this.ToTypeString() + "[" + this.CountImpl() + "]";
            return str;
        }
        #endregion
    }
}
