namespace PelsaVan.Analysis
{
	/// <summary>
	/// 線形近似表現のためのカーブフィッティング。
	/// </summary>
	public enum LinerApproximation
	{
		/// <summary>
		/// Y誤差最小化
		/// 単回帰分析
		/// </summary>
		MinimizingYError = 0x01,
		/// <summary>
		/// 単回帰分析
		/// </summary>
		SingleRegression = 0x01,
		/// <summary>
		/// 距離誤差最小化
		/// 1次元固有ベクトル分析
		/// </summary>
		Eigenvector = 0x02,
		/// <summary>
		/// 距離誤差最小化
		/// 2次元固有ベクトル分析
		/// </summary>
		MinimizingDistance = 0x02,
		/// <summary>
		/// X誤差最小化
		/// </summary>
		MinimizingXError = 0x03,
	}
}
