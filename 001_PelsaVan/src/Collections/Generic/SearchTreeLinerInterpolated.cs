/*
 * Binary search tree that computes the value for a key by LinerInterpolate. It uses the value
 * selector, the value-by-key multiply and the key and value function sets, all gathered in the
 * constructor as in the Lagrange tree. InterpolatingDimension always reports 1. The subclass
 * overrides LinerInterpolateOverMax and LinerInterpolateUnderMin to return the selector applied to
 * Max or Min, ignoring the key and all arithmetic.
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
	/// 線形補間をする二分探索木
	/// </summary>
	/// <typeparam name="TKey">キーの方</typeparam>
	/// <typeparam name="TValue">値の方</typeparam>
	public partial class SearchTreeLinerInterpolated<TKey, TValue>
		: SearchTree<TKey, TValue>, IInterpolatingCollection<TKey, TValue>
	{
		private readonly OperationInfo<TKey>.FunctionsSet _fk;
		private readonly OperationInfo<TValue>.FunctionsSet _fv;
		private readonly Func<TValue, TKey, TValue> _mul_key;

		public SearchTreeLinerInterpolated(Func<TValue, TKey, TValue> multiplyKey = null, IComparer<TKey> comparer = null)
			: base(comparer: comparer)
		{
			_fk = OperationInfo.GetFunctions<TKey>(true, true, false, false);
			var tvi = OperationInfo<TValue>.Info;
			if (tvi != null) {
				try {
					_fv = tvi.GetFunctions(true, true, false, false);
				} catch (Exception) {
					// A value type without these functions leaves _fv null rather than failing
					// construction; null is then passed to LinerInterpolate.
					_fv = null;
				}
			}


			_mul_key = multiplyKey;
			if (_mul_key == null && typeof(TValue) == typeof(TKey))
				_mul_key = (Func<TValue, TKey, TValue>)(object)_fk.Multiply;
		}

		/// <summary>
		/// 補完の次元
		/// これは 1 で固定です。
		/// </summary>
		public int InterpolatingDimension { get { return 1; } }
		protected sealed override TValue GetValueCore(TKey key)
		{
			return this.LinerInterpolate<TValue>(ValueSelector, key, _mul_key, _fv, _fk);
		}


		/// <summary>要素を変換したコレクションを生成します。</summary>
		/// <typeparam name="TResult">新しい要素の型。</typeparam>
		/// <param name="selector">新しい要素を生成する関数。</param>
		/// <param name="multiplyKey">キーに対する乗算をする関数。 multiplyKey(selector(value), key) のように使用されます。</param>
		/// <returns>新しいコレクション。</returns>
		new public IInterpolatingCollection<TKey, TResult>
			Select<TResult>(Func<TValue, TResult> selector, Func<TResult, TKey, TResult> multiplyKey)
		{
			return base.Select(pair => selector(pair.Value), multiplyKey);
		}
	}

	/// <summary>
	/// 線形補間をする二分探索木
	/// </summary>
	/// <typeparam name="TKey">キーの方</typeparam>
	/// <typeparam name="TValue">値の方</typeparam>
	public class SearchTreeLinerInterpolatedWithHorizontalEdge<TKey, TValue>
		: SearchTreeLinerInterpolated<TKey, TValue>
	{
		public SearchTreeLinerInterpolatedWithHorizontalEdge(Func<TValue, TKey, TValue> multiplyKey = null,
			System.Collections.Generic.IComparer<TKey> comparer = null)
			: base(multiplyKey, comparer)
		{ }

		protected internal sealed override TResult LinerInterpolateOverMax<TResult>(Func<KeyValuePair<TKey, TValue>, TResult> selector, TKey key, Func<TResult, TKey, TResult> multiplyKey, OperationInfo<TResult>.FunctionsSet fr, OperationInfo<TKey>.FunctionsSet fk)
		{
			// Ignores key, multiplyKey and both function sets. For example, with entries 0→10 and
			// 5→20, where Max is the 5→20 pair, any key this override handles gets 20.
			return selector(Max);
		}
		protected internal sealed override TResult LinerInterpolateUnderMin<TResult>(Func<KeyValuePair<TKey,TValue>,TResult> selector, TKey key, Func<TResult, TKey, TResult> multiplyKey, OperationInfo<TResult>.FunctionsSet fr, OperationInfo<TKey>.FunctionsSet fk)
		{
			// Mirror of the case above: any key handled here gets the value at Min, e.g. 10 in
			// that example.
			return selector(Min);
		}
	}
}
