/*
 * Makes the generic three-type search tree a dictionary by storing KeyValuePair items, which the
 * base orders by key with the comparer given to the constructor. The selectors split a pair into
 * key and value and rebuild it. Add stores the value under exactly the caller's key, because
 * AddKeyImpl returns its argument unchanged. The internal next and previous helpers let other code
 * in this assembly step through keys in order.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// キーと値の組を保持する二分探索木です。キーの順に列挙されます。
	/// </summary>
	/// <typeparam name="TKey">キーの型。</typeparam>
	/// <typeparam name="TValue">値の型。</typeparam>
	[Serializable]
	public partial class SearchTree<TKey, TValue>
		: SearchTree<TKey, TValue, KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>
	{
		/// <summary>
		/// 空の木を作成します。
		/// </summary>
		/// <param name="comparer">キーの比較子。null なら既定の比較子。</param>
		public SearchTree(IComparer<TKey> comparer = null)
			: base(comparer)
		{
		}

		/// <summary>
		/// Serialization constructor; the base rebuilds the stored state from info.
		/// </summary>
		protected SearchTree(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		protected sealed override TKey KeySelector(KeyValuePair<TKey, TValue> item)
		{
			return item.Key;
		}

		protected sealed override TValue ValueSelector(KeyValuePair<TKey, TValue> item)
		{
			return item.Value;
		}

		protected sealed override KeyValuePair<TKey, TValue> ItemSelector(TKey key, TValue value)
		{
			return new KeyValuePair<TKey, TValue>(key, value);
		}

		/// <summary>
		/// 組はそれ自身のキーで追加されます。
		/// </summary>
		protected override TKey AddKeyImpl(TKey addKeyCandicate)
		{
			return addKeyCandicate;
		}

		/// <summary>
		/// Goes through AddKeyImpl so that a derived override of that hook still applies to Add.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			SetImpl(AddKeyImpl(key), value);
		}

		/// <summary>
		/// <c>key</c> を昇順にした時に直後に位置する要素のキーに <c>key</c> を進めます。
		/// </summary>
		internal new bool TryGetNextKey(ref TKey key)
		{
			// The new modifier hides the base member with an internal one of the same name; both
			// the result and the moved key come straight from the base.
			return base.TryGetNextKey(ref key);
		}

		/// <summary>
		/// <c>key</c> を降順にした時に直前に位置する要素のキーに <c>key</c> を戻します。
		/// </summary>
		internal new bool TryGetPreviousKey(ref TKey key)
		{
			return base.TryGetPreviousKey(ref key);
		}

		/// <summary>
		/// Explicit, so Keys and Values are exposed only through IDictionary; each call builds its
		/// collection through the base.
		/// </summary>
		ICollection<TKey> IDictionary<TKey, TValue>.Keys
		{
			get { return GetKeyCollection(); }
		}

		ICollection<TValue> IDictionary<TKey, TValue>.Values
		{
			get { return GetValueCollection(); }
		}
	}
}
