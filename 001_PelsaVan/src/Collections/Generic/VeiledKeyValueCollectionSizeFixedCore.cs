/*
 * Lets an editable key/value collection be written only at keys it already has. Reads and
 * enumeration go through its CompositeBase view, while writes go through the collection's own
 * indexer after the key check.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
namespace PelsaVan.Collections.Generic
{
	partial class VeiledKeyValueCollectionSizeFixed<TKey, TValue>
	{
		private readonly IEditableKeyValueCollection<TKey, TValue> _collection;
		internal VeiledKeyValueCollectionSizeFixed(IEditableKeyValueCollection<TKey, TValue> collection)
		{
			Checker.ArgumentNotNull(collection, 1);
			_collection = collection;
		}
		TValue IKeyValueSetter<TKey, TValue>.this[TKey index] { set { this[index] = value; } }
		sealed public override bool TryGetValue(TKey key, out TValue value)
		{
			return _collection.CompositeBase.TryGetValue(key, out value);
		}
		sealed protected override void SetImplCore(TKey key, TValue value)
		{
			// The key must already be among the composite view's keys, so writes overwrite and
			// never add.
			Checker.ArgumentTrue(_collection.CompositeBase.Keys.Contains(key));
			_collection[key] = value;
		}
		sealed protected override int CountImpl() => _collection.Dim;
		sealed protected override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl() { return _collection.CompositeBase.GetEnumerator(); }
		/// <summary>
		/// Read-only state comes from the wrapped collection's Type, not from the composite view.
		/// </summary>
		sealed protected override bool IsReadOnlyImpl() { return _collection.Type.IsReadOnlyValue(); }
		sealed protected override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => TypeInference.KeyValuePair(key, value);
		sealed protected override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		sealed protected override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
		TValue IKeyValueCollection<TKey, TValue>.this[TKey index] => this[index];
	}
}
