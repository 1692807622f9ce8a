/*
 * Declares the fixed-size wrapper over an editable key/value collection; comparers and the base
 * collection are taken from the wrapped collection so key semantics match it.
 */
using System.Collections;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	sealed partial class VeiledKeyValueCollectionSizeFixed<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue, KeyValuePair<TKey, TValue>>, IEditableKeyValueCollection<TKey, TValue>, IDictionary<TKey, TValue>, IWithComparer<TKey>, IWithEqualityComparer<TKey>
	{
		IComparer<TKey> IWithComparer<TKey>.Comparer => _collection.GetComparer();
		IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer => _collection.GetEqualityComparer();
		sealed protected override IEnumerable GetBaseCollection() { return _collection; }
	}
}
