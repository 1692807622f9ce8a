/*
 * Wraps an IDictionary as a read-only, fixed-size key/value collection. Lookups, count,
 * enumeration and comparers forward to the wrapped dictionary, while writes throw.
 * VeiledDictionaryOut adds the editable-collection interface but supplies only its read indexer,
 * so it still refuses writes through the inherited members.
 */
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using Enumerator = System.Collections.IEnumerator;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	partial class ReadOnlyDictionary<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue, KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>, IWithComparer<TKey>, IWithEqualityComparer<TKey>
	{
		private readonly IDictionary<TKey, TValue> _dict;
		/// <summary>
		/// Both comparers come from the wrapped dictionary, so key ordering and equality follow it.
		/// </summary>
		IComparer<TKey> IWithComparer<TKey>.Comparer => _dict.GetComparer();
		IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer => _dict.GetEqualityComparer();
		sealed protected override System.Collections.IEnumerable GetBaseCollection() { return _dict; }
		internal ReadOnlyDictionary(IDictionary<TKey, TValue> dict)
		{
			Checker.ArgumentNotNull(dict, 1);
			_dict = dict;
		}
		sealed public override bool TryGetValue(TKey key, out TValue value)
		{
			return _dict.TryGetValue(key, out value);
		}
		/// <summary>
		/// A set is refused here even for an existing key; adding, removing and clearing are
		/// already refused by the fixed-size base.
		/// </summary>
		sealed protected override void SetImplCore(TKey key, TValue value) { throw Checker.NotSupported(2); }	//Read Only
		sealed protected override int CountImpl() => _dict.Count;
		sealed protected override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl() { return _dict.GetEnumerator(); }
		sealed protected override bool IsReadOnlyImpl() { return true; }	//Read Only
		sealed protected override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => TypeInference.KeyValuePair(key, value);
		sealed protected override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		sealed protected override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
	}
	[System.Serializable]
	sealed class VeiledDictionaryOut<TKey, TValue> : ReadOnlyDictionary<TKey, TValue>, IEditableKeyValueCollection<TKey, TValue>
	{
		internal VeiledDictionaryOut(IDictionary<TKey, TValue> dict) : base(dict) { }
		/// <summary>
		/// Only the getter is supplied for the editable interface, and it reads through this
		/// class's own indexer.
		/// </summary>
		TValue IKeyValueCollection<TKey, TValue>.this[TKey index] => this[index];
	}
}
