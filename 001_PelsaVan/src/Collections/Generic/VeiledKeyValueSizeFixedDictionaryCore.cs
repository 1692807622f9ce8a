/*
 * Abstract fixed-size base for dictionaries of KeyValuePair items, fixing how a pair splits into
 * key and value and how a key and value are joined back into a pair.
 */
using System.Collections.Generic;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	abstract class VeiledKeyValueSizeFixedDictionaryCore<TKey, TValue> : VeiledKeyValueSizeFixedCollectionCore<TKey, TValue, KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
	{
		protected VeiledKeyValueSizeFixedDictionaryCore() { }
		sealed protected override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
		sealed protected override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		sealed protected override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => TypeInference.KeyValuePair(key, value);
		protected override TValue GetValueCore(TKey key) => base.GetValueCore(key);
	}
}
