/*
 * Presents an IList<TOriginal> as a list of T by running every element it reads through the stored
 * converter and every value it writes back through it. Conversion happens on each call, so the
 * wrapped list remains the only storage and decides whether the view is read-only or fixed-size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using Enumerator = System.Collections.IEnumerator;
namespace PelsaVan.Collections.Generic
{
	partial class VeiledConvertedList<T, TOriginal>
	{
		private readonly IList<TOriginal> _list;
		private readonly IValueConverter<T, TOriginal> _converter;
		internal VeiledConvertedList(IList<TOriginal> list, IValueConverter<T, TOriginal> converter)
		{
			Checker.ArgumentNotNull(list, 1);
			Checker.ArgumentNotNull(converter, 1);
			_list = list;
			_converter = converter;
		}
		T IKeyValueSetter<int, T>.this[int index] { set { this[index] = value; } }
		sealed public override bool TryGetValue(int key, out T value)
		{
			if (0 <= key && key < _list.Count)
			{
				value = _converter.Convert(_list[key]);
				return true;
			}
			value = default(T);
			return false;
		}
		sealed protected override void SetImpl(int key, T value)
		{
			// An out-of-range key appends instead of failing: on a 3-element list, setting key 10
			// adds the converted value at index 3.
			if (0 <= key && key < _list.Count) _list[key] = _converter.Convert(value);
			else _list.Add(_converter.Convert(value));
		}
		sealed protected override int CountImpl() => _list.Count;
		sealed protected override IEnumerator<T> GetEnumeratorImpl() { return _list.Select(_converter.Convert).GetEnumerator(); }
		sealed protected override bool IsSizeFixedImpl() { return _list.EditMode().IsFixedSize(); }
		sealed protected override bool IsReadOnlyImpl() { return _list.IsReadOnly; }
		sealed protected override int AddKeyImpl(int addKeyCandicate) => _list.Count;
		sealed protected override void ClearImpl() { _list.Clear(); }
		sealed protected override bool RemoveImpl(int key)
		{
			if (0 <= key && key < _list.Count)
			{
				_list.RemoveAt(key);
				return true;
			}
			return false;
		}
		sealed protected override T ItemSelector(int key, T value) => value;
		sealed protected override T ValueSelector(T item) => item;
		/// <summary>
		/// The item is converted back to TOriginal and searched with IndexOf, so the first equal
		/// element wins and an absent one gives -1.
		/// </summary>
		sealed protected override int KeySelector(T item) => _list.IndexOf(_converter.Convert(item));
		T IKeyValueCollection<int, T>.this[int index] => this[index];
	}
}
