/*
 * Declares the fixed-size dictionary wrapper, whose key comparers and base collection come
 * straight from the wrapped dictionary so equality and ordering match it.
 */
using System.Collections;
using System.Collections.Generic;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	sealed partial class VeiledDictionarySizeFixed<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue, KeyValuePair<TKey, TValue>>, IEditableKeyValueCollection<TKey, TValue>, IDictionary<TKey, TValue>, IWithComparer<TKey>, IWithEqualityComparer<TKey>
	{
		IComparer<TKey> IWithComparer<TKey>.Comparer => _dict.GetComparer();
		IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer => _dict.GetEqualityComparer();
		sealed protected override IEnumerable GetBaseCollection() { return _dict; }
	}
}
