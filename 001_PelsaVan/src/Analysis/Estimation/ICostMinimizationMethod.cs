/*
 * Contract for a cloneable minimization method that exposes its result and an UpdateResult step
 * returning a bool.
 */
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
	public interface ICostMinimizationMethod<T> : ICloneable<ICostMinimizationMethod<T>>
	{
		/// <summary>
		/// 最小化処理を行った結果にアクセスするためのインスタンス。
		/// </summary>
		ICostMinimizationResult<T> Result { get; }

		bool UpdateResult();
	}
}
