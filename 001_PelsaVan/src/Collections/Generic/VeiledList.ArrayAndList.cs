/*
 * Holds two wrappers over an IList<T> keyed by index. VeiledListArray keeps the length fixed and
 * only replaces elements, while VeiledList grows by appending and supports insertion and removal.
 * Both read, enumerate and look up items directly on the wrapped list, and KeySelector gives -1
 * for an item not in it.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using Enumerator = System.Collections.IEnumerator;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	partial class VeiledListArray<T> : VeiledKeyValueSizeFixedCollectionCore<int, T, T>, IEditableList<T>, IList<T>, IWithComparer<T>, IWithEqualityComparer<T>
	{
		private readonly IList<T> _list;
		IComparer<T> IWithComparer<T>.Comparer => _list.GetComparer();
		IEqualityComparer<T> IWithEqualityComparer<T>.Comparer => _list.GetEqualityComparer();
		IList<T> IComposite<IList<T>>.CompositeBase => _list;
		sealed protected override System.Collections.IEnumerable GetBaseCollection() { return _list; }
		internal VeiledListArray(IList<T> list)
		{
			Checker.ArgumentNotNull(list, 1);
			_list = list;
		}
		T IKeyValueSetter<int, T>.this[int index] { set { this[index] = value; } }
		sealed public override bool TryGetValue(int key, out T value)
		{
			// A key equal to Count is out of range: a 3-element list accepts 0, 1 and 2 only, and
			// any other key gives false and default(T).
			if (0 <= key && key < _list.Count)
			{
				value = _list[key];
				return true;
			}
			value = default(T);
			return false;
		}
		sealed protected override void SetImplCore(int key, T value)
		{
			// The index is checked against Count before the element is replaced; the list's length
			// is never changed here.
			Checker.ArgumentInnerRange(Count, key, 3);
			_list[key] = value;
		}
		sealed protected override int CountImpl() => _list.Count;
		sealed protected override IEnumerator<T> GetEnumeratorImpl() { return _list.GetEnumerator(); }
		sealed protected override bool IsReadOnlyImpl() { return _list.IsReadOnly; }
		sealed protected override T ItemSelector(int key, T value) => value;
		sealed protected override T ValueSelector(T item) => item;
		/// <summary>
		/// Duplicates resolve to the first matching index: in [a, b, a], item a maps to key 0.
		/// </summary>
		sealed protected override int KeySelector(T item) => _list.IndexOf(item);
		T IKeyValueCollection<int, T>.this[int index] => this[index];
	}
	[System.Serializable]
	sealed partial class VeiledList<T> : VeiledKeyValueCollectionCore<int, T, T>, IList<T>, IEditableList<T>
	{
		private readonly IList<T> _list;
		internal VeiledList(IList<T> list)
		{
			Checker.ArgumentNotNull(list, 1);
			_list = list;
		}
		T IKeyValueSetter<int, T>.this[int index] { set { this[index] = value; } }
		sealed public override bool TryGetValue(int key, out T value)
		{
			if (0 <= key && key < _list.Count)
			{
				value = _list[key];
				return true;
			}
			value = default(T);
			return false;
		}
		sealed protected override void SetImpl(int key, T value)
		{
			// Out-of-range keys append rather than throw: setting key 7 on a 2-element list adds
			// the value at index 2.
			if (0 <= key && key < _list.Count) _list[key] = value;
			else _list.Add(value);
		}
		sealed protected override int CountImpl() => _list.Count;
		sealed protected override IEnumerator<T> GetEnumeratorImpl() { return _list.GetEnumerator(); }
		sealed protected override bool IsSizeFixedImpl() { return _list.EditMode().IsFixedSize(); }
		sealed protected override bool IsReadOnlyImpl() { return _list.IsReadOnly; }
		/// <summary>
		/// The key handed back for a new item is the current Count, which is the index an append
		/// lands on, such as 3 for a 3-element list.
		/// </summary>
		sealed protected override int AddKeyImpl(int addKeyCandicate) => _list.Count;
		sealed protected override void ClearImpl() { _list.Clear(); }
		sealed protected override bool RemoveImpl(int key)
		{
			// A removal outside 0..Count-1 returns false instead of reaching RemoveAt.
			if (0 <= key && key < _list.Count)
			{
				_list.RemoveAt(key);
				return true;
			}
			return false;
		}
		sealed protected override T ItemSelector(int key, T value) => value;
		sealed protected override T ValueSelector(T item) => item;
		sealed protected override int KeySelector(T item) => _list.IndexOf(item);
		public sealed override void Insert(int index, T item) { _list.Insert(index, item); }
		T IKeyValueCollection<int, T>.this[int index] => this[index];
	}
}
