/*
 * Cost function that also carries its own inner estimator and can compute the cost at zero through
 * CalculateZeroCost.
 */
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
	public interface ICostMinimizingFunctionWithInnerEstimator<T> : ICostMinimizingFunction<T>
	{
		/// <summary>
		/// 独自推定を持っている場合、0の時のコストを算出する。
		/// </summary>
		T CalculateZeroCost();
	}
}
