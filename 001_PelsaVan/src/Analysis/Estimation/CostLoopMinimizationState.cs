namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// Debug用。ループ最適化の状態定義。
	/// 各段階ごとの処理時間等について、
	/// ユーザーに対して情報提供するための遷移状態。
	/// </summary>
	public enum CostLoopMinimizationState
	{
		/// <summary>
		/// コスト関数の最小値を検出している時は 0 を出す。
		/// </summary>
		CostMinimized = 0,
		/// <summary>
		/// 変化勾配を計算中は  1 を出す。
		/// </summary>
		CostUpdated = 1,
		/// <summary>
		/// ベクトル解析を行っている間は 2 を出す。
		/// </summary>
		ParameterChanged = 2,
	}

}
