/*
 * Forwards every key/value operation of the dictionary wrapper to the stored IDictionary. Lookups,
 * writes, removals and enumeration act on it directly, so its own rules for duplicates, read-only
 * state and fixed size apply.
 */
using System.Collections;
using System.Collections.Generic;
namespace PelsaVan.Collections.Generic
{
	partial class VeiledDictionary<TKey, TValue>
	{
		private readonly IDictionary<TKey, TValue> _dict;
		internal VeiledDictionary(IDictionary<TKey, TValue> dict)
		{
			Checker.ArgumentNotNull(dict, 1);
			_dict = dict;
		}
		TValue IKeyValueSetter<TKey, TValue>.this[TKey index] { set { this[index] = value; } }
		sealed public override bool TryGetValue(TKey key, out TValue value)
		{
			return _dict.TryGetValue(key, out value);
		}
		sealed protected override void SetImpl(TKey key, TValue value)
		{
			// The indexer setter adds a missing key or overwrites an existing one, so a set is not
			// limited to keys already present.
			_dict[key] = value;
		}
		sealed protected override int CountImpl() => _dict.Count;
		sealed protected override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumeratorImpl() { return _dict.GetEnumerator(); }
		sealed protected override bool IsReadOnlyImpl() { return _dict.IsReadOnly; }
		sealed protected override bool IsSizeFixedImpl() { return _dict.EditMode().IsFixedSize(); }
		/// <summary>
		/// The key of an added item is the candidate itself; this wrapper does not generate
		/// dictionary keys.
		/// </summary>
		sealed protected override TKey AddKeyImpl(TKey addKeyCandicate) => addKeyCandicate;
		sealed protected override void ClearImpl() { _dict.Clear(); }
		sealed protected override bool RemoveImpl(TKey key) { return _dict.Remove(key); }
		public sealed override void Insert(TKey index, KeyValuePair<TKey, TValue> item)
		{
			// The pair goes through the collection Add, so the dictionary stores it under the
			// pair's own Key, and an existing key is handled however that dictionary's Add handles
			// duplicates.
			_dict.Add(item);
		}
		sealed protected override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => TypeInference.KeyValuePair(key, value);
		sealed protected override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		sealed protected override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
		TValue IKeyValueCollection<TKey, TValue>.this[TKey index] => this[index];
	}
}
