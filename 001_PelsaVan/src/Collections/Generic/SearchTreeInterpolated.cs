/*
 * Computes the value for a key by calling LagrangeInterpolate over the search tree, with
 * InterpolatingDimension as the order. The constructor gathers arithmetic function sets for the
 * key type and, when available, the value type. It also sets a value-by-key multiply, which
 * defaults to the key type's Multiply when both types are the same. GetValueCore passes all of
 * these to LagrangeInterpolate on each lookup.
 */
using System.Diagnostics.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// N次ラグランジュ補完による補間探索木
	/// </summary>
	/// <typeparam name="TKey">キーの方</typeparam>
	/// <typeparam name="TValue">値の方</typeparam>
	public partial class SearchTreeInterpolated<TKey, TValue>
		: SearchTree<TKey, TValue>, IInterpolatingCollection<TKey, TValue>
	{
		private readonly OperationInfo<TKey>.FunctionsSet _fk;
		private readonly OperationInfo<TValue>.FunctionsSet _fv;
		private readonly Func<TValue, TKey, TValue> _mul_key;
		/// <summary>
		/// Starts at 1; the setter clamps negative values to 0.
		/// </summary>
		private int _complete_method;

		public SearchTreeInterpolated(Func<TValue, TKey, TValue> multiplyKey = null, IComparer<TKey> comparer = null)
			: base(comparer: comparer)
		{
			_complete_method = 1;
			_fk = OperationInfo.GetFunctions<TKey>(true, true, false, false);
			var tvi = OperationInfo<TValue>.Info;
			if (tvi != null) {
				try {
					_fv = tvi.GetFunctions(true, true, false, false);
				} catch (Exception) {
					// A value type without these functions leaves _fv null instead of failing
					// construction, and null is then passed on to LagrangeInterpolate.
					_fv = null;
				}
			}

			_mul_key = multiplyKey;
			if (_mul_key == null && typeof(TValue) == typeof(TKey))
				_mul_key = (Func<TValue, TKey, TValue>)(object)_fk.Multiply;
		}
		public int InterpolatingDimension
		{
			get{return _complete_method;}
			set { _complete_method = PelsaVan.TypeInference.LimitMin(value, 0); }
		}
		int IInterpolatingCollection<TKey,TValue>.InterpolatingDimension
		{
			get { return InterpolatingDimension; }
		}
		protected sealed override TValue GetValueCore(TKey key)
		{
			return LagrangeInterpolate(this.InterpolatingDimension, key, _mul_key, null, _fv, _fk);
		}

		/// <summary>要素を変換したコレクションを生成します。</summary>
		/// <typeparam name="TResult">新しい要素の型。</typeparam>
		/// <param name="selector">新しい要素を生成する関数。</param>
		/// <param name="multiplyKey">キーに対する乗算をする関数。 multiplyKey(selector(value), key) のように使用されます。</param>
		/// <returns>新しいコレクション。</returns>
		new public IInterpolatingCollection<TKey, TResult>
			Select<TResult>(Func<TValue, TResult> selector, Func<TResult, TKey, TResult> multiplyKey)
		{
			// Projects each pair's value and hands multiplyKey to the base Select, so the new
			// collection can multiply the result type by keys.
			return base.Select(pair => selector(pair.Value), multiplyKey);
		}
	}
}
