/*
 * Turns the ordered distinct set base into an IDictionary by storing each entry as a KeyValuePair.
 * The three selectors tell the base how to split a stored pair into key and value and how to
 * rebuild one. Add and Remove pass straight through to the base's AddKeyImpl, SetImpl and
 * RemoveImpl.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 追加順を保持する辞書。キーと値の組を追加順に並べて保持する。
	/// </summary>
	[Serializable]
	public class LinedUpDictionary<TKey, TValue>
		: LinedUpDistinctSet<TKey, TValue, KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
	{
		/// <summary>
		/// 初期化パラメータを指定して、クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="equalityComparer">キーの同値比較に使用する比較子。 規定比較子を使用する場合は null</param>
		/// <param name="capacity">内部ディレクトリ構造の初期サイズ。-1 は規定値。</param>
		public LinedUpDictionary(IEqualityComparer<TKey> equalityComparer = null, int capacity = -1)
			: base(equalityComparer, capacity)
		{ }

		/// <summary>
		/// Sealed, so a derived class cannot change how a pair is split into key and value.
		/// </summary>
		protected sealed override TKey KeySelector(KeyValuePair<TKey, TValue> item) => item.Key;
		protected sealed override TValue ValueSelector(KeyValuePair<TKey, TValue> item) => item.Value;
		protected sealed override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value) => new KeyValuePair<TKey, TValue>(key, value);

		/// <summary>
		/// AddKeyImpl decides the key before SetImpl stores the value, so any handling of a
		/// duplicate key happens in the base.
		/// </summary>
		public void Add(TKey key, TValue value)
			=> SetImpl(AddKeyImpl(key), value);

		public bool Remove(TKey key) => RemoveImpl(key);

		/// <summary>
		/// Explicit implementations: Keys and Values are reachable only through an IDictionary
		/// reference.
		/// </summary>
		ICollection<TKey> IDictionary<TKey, TValue>.Keys => GetKeyCollection();
		ICollection<TValue> IDictionary<TKey, TValue>.Values => GetValueCollection();
	}
}
