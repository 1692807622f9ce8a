
namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// パラメータの最小化を行います。
	/// </summary>
	/// <typeparam name="T">数値の型</typeparam>
	public abstract class ScalaCostLoopMinimizationCore<T> : ScalaCostMinimizationCore<T>
	{
	}
}
