/*
 * Search-tree pool whose GetValueCore returns the value that TryGetNearest finds for the key,
 * using the key type's arithmetic functions. InterpolatingDimension is stored and clamped as in
 * the other interpolating trees, but GetValueCore does not read it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using PelsaVan;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <typeparam name="TKey">キーの方</typeparam>
	/// <typeparam name="TValue">値の方</typeparam>
	public partial class SearchTreeInterpolatedPool<TKey, TValue>
		: SearchTreePool<TKey, TValue>, IInterpolatingCollection<TKey, TValue>
	{
		private readonly OperationInfo<TKey>.FunctionsSet _fk;
		private int _complete_method;

		public SearchTreeInterpolatedPool(IComparer<TKey> comparer = null, IEqualityComparer<TValue> eqComparer = null)
			: base(comparer, eqComparer)
		{
			// Starts at 1; the setter clamps negative values to 0.
			_complete_method = 1;
			_fk = OperationInfo.GetFunctions<TKey>(true, true, false, false);
		}
		protected sealed override TValue GetValueCore(TKey key)
		{
			TValue ret;
			TryGetNearest(key, out ret, _fk);
			return ret;
		}


		public int InterpolatingDimension
		{
			get { return _complete_method; }
			set { _complete_method = PelsaVan.TypeInference.LimitMin(value, 0); }
		}
		int IInterpolatingCollection<TKey, TValue>.InterpolatingDimension
		{
			get { return InterpolatingDimension; }
		}
	}
}
