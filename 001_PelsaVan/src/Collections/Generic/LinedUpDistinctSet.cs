/*
 * Keeps items with distinct keys in the order they were placed. A linked list holds that order,
 * and a dictionary maps each key to its list node, so lookup, removal and neighbour access by key
 * need no scan. Derived classes supply KeySelector, ValueSelector and ItemSelector to split an
 * item into key and value and to rebuild it. Each mutation here updates both structures together;
 * enumeration walks the list while Count reads the dictionary. Serialization stores the key
 * comparer and the key/value pairs, and the private constructor replays the pairs through SetImpl.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Collections.Generic
{
	[Serializable]
	public abstract partial class LinedUpDistinctSet<TKey, TValue, T>
		: EditableKeyValueCollection<TKey, TValue, T>, IWithEqualityComparer<TKey>, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Entry names shared by GetObjectData and the deserializing constructor; both sides must
		/// use the same strings for data to round-trip.
		/// </summary>
		private const string __key_comparer = "KeyComparer";
		private const string __data = "Data";
		/// <summary>追加順に並べたアイテム</summary>
		private LinkedList<T> _list;
		/// <summary>キーから _list のノードへの対応</summary>
		private Dictionary<TKey, LinkedListNode<T>> _hash;

		IEqualityComparer<TKey> IWithEqualityComparer<TKey>.Comparer
			=> _hash.GetEqualityComparer();

		/// <summary>
		/// 初期化パラメータを指定して、クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="equalityComparer">キーの同値比較に使用する比較子。 規定比較子を使用する場合は refnull/ref</param>
		/// <param name="capacity">内部ディレクトリ構造の初期サイズ。-1 は規定値。</param>
		protected LinedUpDistinctSet(IEqualityComparer<TKey> equalityComparer = null, int capacity = -1)
		{
			_list = new LinkedList<T>();
			// The null argument means no initial contents; capacity -1 is passed through
			// unchanged, as the factory's default size.
			_hash = TypeInference<LinkedListNode<T>>.Factory.Dictionary<TKey>(equalityComparer, (IDictionary<TKey, LinkedListNode<T>>)null, capacity);
		}
		public bool ContainsKey(TKey key)
			=> _hash.ContainsKey(key);

		/// <summary>追加順で最初のキーに対応する値</summary>
		public TValue First => ValueSelector(_list.First.Value);
		/// <summary>追加順で最後のキーに対応する値</summary>
		public TValue Last => ValueSelector(_list.Last.Value);

		/// <summary>追加順で指定のキー以前の全てのアイテムを取得する列挙子</summary>
		/// <param name="key">対象のキー</param>
		/// <returns>指定のキー以前のアイテムの列挙子</returns>
		public IEnumerable<TValue> BeforeAllItems(TKey key)
		{
			// The check returns an empty sequence for an unknown key instead of letting the
			// dictionary indexer throw KeyNotFoundException.
			if (!_hash.ContainsKey(key)) return Enumerable.Empty<TValue>();
			return _hash[key].BeforeAllItems().Select(node => ValueSelector(node.Value));
		}
		/// <summary>追加順で指定のキー以降の全てのアイテムを取得する列挙子</summary>
		/// <param name="key">対象のキー</param>
		/// <returns>指定のキー以降のアイテムの列挙子</returns>
		public IEnumerable<TValue> AfterAllItems(TKey key)
		{
			if (!_hash.ContainsKey(key)) return Enumerable.Empty<TValue>();
			return _hash[key].AfterAllItems().Select(node => ValueSelector(node.Value));
		}

		public override string ToString()
			=> ToTypeString();

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		void System.Runtime.Serialization.ISerializable.GetObjectData(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
		{
			info.AddValue(__key_comparer, _hash.GetEqualityComparer());
			// Pairs are written in list order; on reading, SetImpl appends each new key at the
			// end, so the same order is restored.
			info.AddValue(__data, this.Select(item => TypeInference.KeyValuePair(KeySelector(item), ValueSelector(item))).ToArray());
		}
		private LinedUpDistinctSet(
			System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: this(equalityComparer: OperationInfoConverter.Get<IEqualityComparer<TKey>>(info, __key_comparer))
		{
			var collection = OperationInfoConverter.Get<KeyValuePair<TKey, TValue>[]>(info, __data);
			foreach (var item in collection)
				SetImpl(item.Key, item.Value);
		}

		/// <summary>
		/// TryGetNext デリゲートを生成します。
		/// </summary>
		/// <param name="backward">true の場合、後方に移動する デリゲートを生成します。</param>
		public TryGetNextValue<T> TryGetNextDelegate(bool backward = false)
		{
			return TryGetNextValue.TryGetNextDelegate(_list, backward);
		}
		/// <summary>指定のキーの次に追加された要素の値を取得します。</summary>
		/// <param name="key">対象キー</param>
		/// <param name="next">指定のキーの次に追加された要素の値</param>
		/// <param name="forward">true の場合、指定のキーの次に追加された要素を取得します。 false の場合は前に追加された要素。</param>
		/// <returns>指定のキーが存在し next が指定のキーの次に追加された要素の値を取得できたかどうか。</returns>
		public bool TryGetNext(TKey key, out T next, bool forward = true)
		{
			LinkedListNode<T> node;
			if (_hash.TryGetValue(key, out node)) {
				// With forward false this steps to the node placed before. A key at either end of
				// the list, or a missing key, falls through to return false with default(T).
				node = forward ? node.Next : node.Previous;
				if (node != null) {
					next = node.Value;
					return true;
				}
			}

			next = default(T);
			return false;
		}
		/// <summary>キーから値を取得を試行する。</summary>
		/// <param name="key">キー</param>
		/// <param name="value">キーに対する値。キーが無い場合は規定値。</param>
		/// <returns>対象のキーが存在するかどうか。</returns>
		public sealed override bool TryGetValue(TKey key, out TValue value)
		{
			LinkedListNode<T> node;
			if (_hash.TryGetValue(key, out node)) {
				value = ValueSelector(node.Value);
				return true;
			}
			value = default(TValue);
			return false;
		}

		/// <summary>値を追加順の先頭に追加する。</summary>
		/// <param name="item">追加する値。</param>
		/// <exception cref="ArgumentNullException">引数が参照型で null。</exception>
		public void AddFirst(T item)
		{
			var key = KeySelector(item);
			// An existing key is removed first, so the item moves rather than leaving a second
			// node; e.g. order A,B,C followed by AddFirst(C) gives C,A,B.
			if (_hash.ContainsKey(key)) RemoveAt(key);
			_hash[key] = _list.AddFirst(item);
		}
		/// <summary>値を追加順の最後に追加する。</summary>
		/// <param name="item">追加する値。</param>
		/// <exception cref="ArgumentNullException">引数が参照型で null。</exception>
		public void AddLast(T item)
		{
			var key = KeySelector(item);
			if (_hash.ContainsKey(key)) RemoveAt(key);
			_hash[key] = _list.AddLast(item);
		}
		/// <summary>値を追加順の先頭から除去する。</summary>
		/// <returns>除去した値</returns>
		/// <exception cref="InvalidOperationException">コレクションが空。</exception>
		public TValue RemoveFirst()
		{
			// The key is recomputed from the first item, and removal goes through RemoveAt so the
			// dictionary entry and the node leave together.
			var key = KeySelector(_list.First.Value);
			var value = RemoveAt(key);
			return value;
		}
		/// <summary>値を追加順の最後から除去する。</summary>
		/// <returns>除去した値</returns>
		/// <exception cref="InvalidOperationException">コレクションが空。</exception>
		public TValue RemoveLast()
		{
			var key = KeySelector(_list.Last.Value);
			var value = RemoveAt(key);
			return value;
		}
		/// <summary>指定のキーの値を除去する。</summary>
		/// <param name="key">対象のキー。</param>
		/// <returns>除去した値</returns>
		/// <exception cref="KeyNotFoundException">指定のキーのアイテムが存在しない。</exception>
		public TValue RemoveAt(TKey key)
		{
			// The indexer throws for a missing key before any state changes. The entry is dropped
			// from the dictionary, then the node is unlinked, and the value is read from the
			// detached node.
			var node = _hash[key];
			_hash.Remove(key);
			TypeInference.Remove(node);
			return ValueSelector(node.Value);
		}

		protected sealed override TKey AddKeyImpl(TKey addKeyCandicate)
			=> addKeyCandicate;

		protected sealed override void SetImpl(TKey key, TValue value)
		{
			// An existing key keeps its position and only the node's item is replaced; a new key
			// is appended. By contrast, AddFirst and AddLast move an existing key.
			var item = ItemSelector(key, value);
			if (_hash.ContainsKey(key))
				_hash[key].Value = item;
			else
				_hash[key] = _list.AddLast(item);
		}
		protected sealed override void ClearImpl()
		{
			_list.Clear();
			_hash.Clear();
		}
		protected sealed override bool RemoveImpl(TKey key)
		{
			// Checks first because RemoveAt throws on a missing key, while this method reports it
			// as false.
			if (ContainsKey(key)) {
				RemoveAt(key);
				return true;
			}
			return false;
		}
		protected sealed override IEnumerator<T> GetEnumeratorImpl() => _list.GetEnumerator();
		/// <summary>
		/// Count comes from the dictionary, which has one entry per list node as long as every
		/// change goes through these methods.
		/// </summary>
		protected sealed override int CountImpl() => _hash.Count;

	}
	[Serializable]
	public class LinedUpHashSet<T>
		: LinedUpDistinctSet<T, T, T>
	{
		public LinedUpHashSet(IEqualityComparer<T> equalityComparer = null, int capacity = -1)
			: base(equalityComparer, capacity)
		{ }
		/// <summary>
		/// All three selectors are the identity, so the item is both key and value; AddLast of an
		/// equal item replaces it and moves it to the end.
		/// </summary>
		protected sealed override T KeySelector(T item) => item;
		protected sealed override T ValueSelector(T item) => item;
		protected sealed override T ItemSelector(T key, T value) => value;
	}
}
