/*
 * Wraps an IDictionary so the values of existing keys can be replaced while the key set stays
 * fixed. Lookups, count and enumeration forward to the dictionary, and read-only state follows it.
 */
using System.Collections.Generic;
namespace PelsaVan.Collections.Generic
{
	partial class VeiledDictionarySizeFixed<TKey, TValue>
	{
		private readonly IDictionary<TKey, TValue> _dict;
		internal VeiledDictionarySizeFixed(IDictionary<TKey, TValue> dict)
		{
			Checker.ArgumentNotNull(dict, 1);
			_dict = dict;
		}
		TValue IKeyValueSetter<TKey, TValue>.this[TKey index] { set { this[index] = value; } }
		sealed public override bool TryGetValue(TKey key, out TValue value)
		{
			return _dict.TryGetValue(key, out value);
		}
		sealed protected override void SetImplCore(TKey key, TValue value)
		{
			// Requiring an existing key turns the indexer write into a pure overwrite, so the
			// count cannot grow through this path.
			Checker.ArgumentTrue(_dict.ContainsKey(key));
			_dict[key] = value;
		}
		sealed protected override int CountImpl() => _dict.Count;
		sealed protected override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl() { return _dict.GetEnumerator(); }
		sealed protected override bool IsReadOnlyImpl() { return _dict.IsReadOnly; }
		sealed protected override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => TypeInference.KeyValuePair(key, value);
		sealed protected override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		sealed protected override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
		TValue IKeyValueCollection<TKey, TValue>.this[TKey index] => this[index];
	}
}
