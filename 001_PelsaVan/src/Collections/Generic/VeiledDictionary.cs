/*
 * Declares the growable dictionary wrapper's interfaces and takes its key comparers and base
 * collection from the wrapped dictionary, so callers see the same key semantics.
 */
using System.Collections;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using Dictionary = System.Collections.IDictionary;
using Enumerator = System.Collections.IEnumerator;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	sealed partial class VeiledDictionary<TKey, TValue> : VeiledKeyValueCollectionCore<TKey, TValue, KeyValuePair<TKey, TValue>>, ISequenceCollection<KeyValuePair<TKey, TValue>>, ISequenceSetter<KeyValuePair<TKey, TValue>>, IEditableKeyValueCollection<TKey, TValue>, IDictionary<TKey, TValue>, IWithComparer<TKey>, IWithEqualityComparer<TKey>
	{
		IComparer<TKey> IWithComparer<TKey>.Comparer => _dict.GetComparer();
		IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer => _dict.GetEqualityComparer();
		sealed protected override IEnumerable GetBaseCollection() { return _dict; }
	}
}
