/*
 * Three adapters present other sequences as fixed-size int-keyed lists, with positions as keys and
 * items as their own values. VeiledListArrayOut wraps an IList<T>: it sizes by Count, reports
 * read-only and rejects writes. VeiledListVector wraps an IEditableVector<T> and writes through
 * after a range check, while VeiledListOutVector wraps an IVector<T> and rejects writes. Both
 * vector adapters size by Dim and take read-only status from the vector's Type. Comparers,
 * enumeration and IndexOf are forwarded to the wrapped sequence, which is held by reference, so
 * later changes to the source show through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;


namespace PelsaVan.Collections.Generic
{
    [Serializable]
    internal sealed partial class VeiledListArrayOut<T>
        : VeiledKeyValueSizeFixedCollectionCore<int, T, T>,
          IEditableList<T>, IList<T>
    {
        private readonly IList<T> _list;

        IComparer<T> IWithComparer<T>.Comparer
        {
            // Ordering comes from the wrapped list through its GetComparer extension, not from
            // this adapter.
            get { return _list.GetComparer(); }
        }

        IEqualityComparer<T> IWithEqualityComparer<T>.Comparer
        {
            get { return _list.GetEqualityComparer(); }
        }

        IList<T> IComposite<IList<T>>.CompositeBase
        {
            // The adapter reports itself as the composite base, while GetBaseCollection exposes
            // the wrapped list.
            get { return this; }
        }

        protected sealed override IEnumerable GetBaseCollection()
        {
            return _list;
        }

        internal VeiledListArrayOut(IList<T> list)
        {
            // A null source is rejected up front, so later members can use _list without checks.
            Checker.ArgumentNotNull(list, 1);

            _list = list;
        }

        public sealed override bool TryGetValue(int key, out T value)
        {
            // The range is checked against the live Count of the source, so keys follow any
            // resizing of the wrapped list.
            if (0 <= key && key < _list.Count)
            {
                value = _list[key];
                return true;
            }

            value = default(T);
            return false;
        }

        protected sealed override void SetImplCore(int key, T value)
        {
            // Every write is refused by throwing the exception that Checker.NotSupported builds.
            throw Checker.NotSupported(3);
        }

        protected sealed override int CountImpl()
        {
            return _list.Count;
        }

        protected sealed override IEnumerator<T> GetEnumeratorImpl()
        {
            return _list.GetEnumerator();
        }

        protected sealed override bool IsReadOnlyImpl()
        {
            return true;
        }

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
            // Positions come from the source's IndexOf, which by the IList<T> contract is -1 when
            // the item is absent.
            return _list.IndexOf(item);
        }

        /// <summary>
        /// The explicit interface getter forwards to the class indexer.
        /// </summary>
        T IKeyValueCollection<int, T>.this[int a] { get { return this[a]; } }
    }

    [Serializable]
    internal partial class VeiledListVector<T>
        : VeiledKeyValueSizeFixedCollectionCore<int, T, T>,
          IEditableList<T>, IList<T>
    {
        private readonly IEditableVector<T> _list;

        IComparer<T> IWithComparer<T>.Comparer
        {
            // Through the IEnumerable<T> cast, the comparer lookup treats the vector as a plain
            // sequence.
            get { return ((IEnumerable<T>)_list).GetComparer(); }
        }

        IEqualityComparer<T> IWithEqualityComparer<T>.Comparer
        {
            get { return ((IEnumerable<T>)_list).GetEqualityComparer(); }
        }

        IList<T> IComposite<IList<T>>.CompositeBase
        {
            get { return this; }
        }

        protected sealed override IEnumerable GetBaseCollection()
        {
            return _list;
        }

        internal VeiledListVector(IEditableVector<T> list)
        {
            Checker.ArgumentNotNull(list, 1);

            _list = list;
        }

        /// <summary>
        /// The explicit interface setter forwards to the class indexer.
        /// </summary>
        T IKeyValueSetter<int, T>.this[int index] { set { this[index] = value; } }

        public sealed override bool TryGetValue(int key, out T value)
        {
            // Dim is the vector's length and serves as the count.
            if (0 <= key && key < _list.Dim)
            {
                value = _list[key];
                return true;
            }

            value = default(T);
            return false;
        }

        protected sealed override void SetImplCore(int key, T value)
        {
            // The key is range-checked against Count (the vector's Dim) before the write reaches
            // the vector.
            Checker.ArgumentInnerRange(Count, key, 3);

            _list[key] = value;
        }

        protected sealed override int CountImpl()
        {
            return _list.Dim;
        }

        protected sealed override IEnumerator<T> GetEnumeratorImpl()
        {
            return _list.GetEnumerator();
        }

        protected sealed override bool IsReadOnlyImpl()
        {
            // Read-only status follows the vector's Type, so it can differ from one wrapped vector
            // to another.
            return _list.Type.IsReadOnlyValue();
        }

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
            return _list.IndexOf(item);
        }

        T IKeyValueCollection<int, T>.this[int a] { get { return this[a]; } }
    }

    [Serializable]
    internal partial class VeiledListOutVector<T>
        : VeiledKeyValueSizeFixedCollectionCore<int, T, T>,
          IEditableList<T>, IList<T>
    {
        private readonly IVector<T> _list;

        IComparer<T> IWithComparer<T>.Comparer
        {
            get { return ((IEnumerable<T>)_list).GetComparer(); }
        }

        IEqualityComparer<T> IWithEqualityComparer<T>.Comparer
        {
            get
            {
                return ((IEnumerable<T>)_list).GetEqualityComparer();
            }
        }

        IList<T> IComposite<IList<T>>.CompositeBase
        {
            get { return this; }
        }

        protected sealed override IEnumerable GetBaseCollection()
        {
            return _list;
        }

        internal VeiledListOutVector(IVector<T> list)
        {
            Checker.ArgumentNotNull(list, 1);

            _list = list;
        }

        T IKeyValueSetter<int, T>.this[int index] { set { this[index] = value; } }

        public sealed override bool TryGetValue(int key, out T value)
        {
            if (0 <= key && key < _list.Dim)
            {
                value = _list[key];
                return true;
            }

            value = default(T);
            return false;
        }

        protected sealed override void SetImplCore(int key, T value)
        {
            // Writes are refused whatever the vector's Type reports.
            throw Checker.NotSupported(3);
        }

        protected sealed override int CountImpl()
        {
            return _list.Dim;
        }

        protected sealed override IEnumerator<T> GetEnumeratorImpl()
        {
            return _list.GetEnumerator();
        }

        protected sealed override bool IsReadOnlyImpl()
        {
            // Read-only status follows the vector's Type, as in VeiledListVector.
            return _list.Type.IsReadOnlyValue();
        }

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
            // A missing item gives the position that the vector's IndexOf returns.
            return _list.IndexOf(item);
        }

        T IKeyValueCollection<int, T>.this[int a] { get { return this[a]; } }
    }

    partial class VeiledListArrayOut<T> : IWithComparer<T>, IWithEqualityComparer<T> { }
    partial class VeiledListVector<T> : IWithComparer<T>, IWithEqualityComparer<T> { }
    partial class VeiledListOutVector<T> : IWithComparer<T>, IWithEqualityComparer<T> { }
}
