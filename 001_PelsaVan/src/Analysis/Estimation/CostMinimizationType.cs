/*
 * Kind of cost function, reported through ModelType; its values run from 0 to 2.
 */
namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// コスト関数の種類。
	/// </summary>
	public enum CostMinimizationType
	{
		StaticFunction = 0,
		LeastSquares = 1,
		LikelihoodMaxismization = 2,
	}
}
