/*
 * Exposes an IKeyValueCollection as a read-only, fixed-size dictionary. Values are fetched through
 * the wrapped collection's indexer, and enumeration rebuilds pairs by walking its Keys and reading
 * each value, so nothing is copied ahead of time. VeiledKeyValueCollectionOut adds the editable
 * interface with only the read indexer.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	partial class ReadOnlyKeyValueCollection<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue, KeyValuePair<TKey, TValue>>
		, IDictionary<TKey, TValue>, IWithComparer<TKey>, IWithEqualityComparer<TKey>
	{
		private readonly IKeyValueCollection<TKey, TValue> _collection;
		IComparer<TKey> IWithComparer<TKey>.Comparer => _collection.GetComparer();
		IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer => _collection.GetEqualityComparer();
		sealed protected override System.Collections.IEnumerable GetBaseCollection() { return _collection; }
		internal ReadOnlyKeyValueCollection(IKeyValueCollection<TKey, TValue> collection)
		{
			Checker.ArgumentNotNull(collection, 1);
			_collection = collection;
		}
		/// <summary>
		/// Plain reads go straight to the wrapped collection's indexer.
		/// </summary>
		sealed protected override TValue GetValueCore(TKey key) => _collection[key];
		sealed public override bool TryGetValue(TKey key, out TValue value)
		{
			// Key presence is tested on Keys before indexing, so a missing key yields false and
			// default(TValue) instead of reaching the indexer.
			if (_collection.Keys.Contains(key))
			{
				value = _collection[key];
				return true;
			}
			value = default(TValue);
			return false;
		}
		sealed protected override void SetImplCore(TKey key, TValue value) { throw Checker.NotSupported(2); }	//Read Only
		sealed protected override int CountImpl() => _collection.Dim;
		sealed protected override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl()
		{
			// Each key is paired with the value the lambda reads for it, so keys a, b yield (a,
			// value of a), then (b, value of b), in the order Keys gives them.
			var enumerator = _collection.Keys.ZipValue(key => _collection[key]).GetEnumerator();
			return enumerator;
		}
		sealed protected override bool IsReadOnlyImpl() { return true; }	//Readonly
		sealed protected override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => TypeInference.KeyValuePair(key, value);
		sealed protected override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		sealed protected override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
	}
	[System.Serializable]
	sealed class VeiledKeyValueCollectionOut<TKey, TValue> : ReadOnlyKeyValueCollection<TKey, TValue>, IEditableKeyValueCollection<TKey, TValue>
	{
		internal VeiledKeyValueCollectionOut(IKeyValueCollection<TKey, TValue> collection) : base(collection) { }
		TValue IKeyValueCollection<TKey, TValue>.this[TKey index] => this[index];
	}
}
