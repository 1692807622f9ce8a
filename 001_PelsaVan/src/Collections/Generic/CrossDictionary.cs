/*
 * Stores values under pairs of an outer and an inner key. Each pair is wrapped in a CrossKey and
 * storage is delegated to the editable dictionary base. Create builds a backing dictionary through
 * Containers.Dictionary and wraps it in CrossDictionaryImpl. SelectValues wraps this instance in
 * CrossDictionarySelected with a selector and its own fallback value. The two-key indexer,
 * ContainsKey, Remove and TryGetValue all build the pair key and route through the single-key
 * TryGetValue, SetImpl or RemoveImpl.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// マルチキー辞書。
	/// それぞれのキーに対して全てのキーの値が有る二重キー辞書。
	/// </summary>
	/// <typeparam name="TOuterKey">外部キー</typeparam>
	/// <typeparam name="TInnerKey">内部キー</typeparam>
	/// <typeparam name="TValue">値</typeparam>
	[Serializable]
	public abstract partial class CrossDictionary<TOuterKey, TInnerKey, TValue>
		: EditableDictionary<CrossKey<TOuterKey, TInnerKey>, TValue>
	{
		/// <summary>
		/// Value the two-key getter returns for a pair with no entry; it is fixed at construction
		/// and has no setter.
		/// </summary>
		private readonly TValue _default;

		/// <summary>
		/// 値を持つ組の外部キー。
		/// </summary>
		public abstract TOuterKey[] GetOuterKeys();
		/// <summary>
		/// 値を持つ組の内部キー。
		/// </summary>
		public abstract TInnerKey[] GetInnerKeys();

		public  TValue Default { get { return _default; } }
		internal CrossDictionary(TValue @default)
		{
			_default = @default;
		}

		public static CrossDictionary<TOuterKey, TInnerKey, TValue>
			Create(
		TensorTypes? indexMode = null,
			IComparer<CrossKey<TOuterKey, TInnerKey>> comparer = null,
			IEqualityComparer<CrossKey<TOuterKey, TInnerKey>> equalityComparer = null,
			TValue @default = default(TValue))
		{
			var origin = Containers.Dictionary<CrossKey<TOuterKey, TInnerKey>, TValue>(indexMode, comparer, equalityComparer);
			return new CrossDictionaryImpl<TOuterKey, TInnerKey, TValue>(origin, @default);
		}
		public CrossDictionary<TOuterKey, TInnerKey, TResult>
			SelectValues<TResult>(Func<TValue, TResult> selector, TResult @default = default(TResult))
		{
			var result = new CrossDictionarySelected<TOuterKey, TInnerKey, TResult, TValue>(this, selector, @default);
			return result;
		}


		public TValue this[TOuterKey outerKey, TInnerKey innerKey]
		{
			get
			{
				TValue ret;
				// A missing pair does not throw and is not added: with Default 0, reading an unset
				// pair yields 0 and Count is unchanged.
				return this.TryGetValue(outerKey, innerKey, out ret)
					? ret
					: _default;
			}
			set { SetImpl(TypeInference.CrossKey(outerKey, innerKey), value); }
		}
		public bool ContainsKey(TOuterKey outerKey, TInnerKey innerKey)
		{
			TValue ret;
			// Presence comes from TryGetValue alone, so a pair stored with a value equal to
			// Default still counts as present.
			return this.TryGetValue(outerKey, innerKey, out ret);
		}
		public bool Remove(TOuterKey outerKey, TInnerKey innerKey)
		{
			return RemoveImpl(TypeInference.CrossKey(outerKey, innerKey));
		}
		public bool TryGetValue(TOuterKey outerKey, TInnerKey innerKey, out TValue value)
		{
			return this.TryGetValue(TypeInference.CrossKey(outerKey, innerKey), out value);
		}
		public sealed override string ToString()
		{
			return ToTypeString();
		}
	}

}
