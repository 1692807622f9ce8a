namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// アナライザの処理上での使用方法の設定。
	/// </summary>
	public enum ParameterUsage
	{
		/// <summary>
		/// なし
		/// </summary>
		None = 0x00,
		/// <summary>
		/// ダミー値としての使用
		/// </summary>
		Dummy = 0x01,
		/// <summary>
		/// 最適化する値としての使用
		/// </summary>
		Coefficient = 0x02,
		/// <summary>
		/// 最適化する値と、そのt値としての使用
		/// </summary>
		CoefficientWithError = 0x03,
		/// <summary>
		/// 特定のパラメータに対する誤差としての使用
		/// </summary>
		CoefficientErrorValue = 0x04,
		/// <summary>
		/// 位相や遅れとしての使用
		/// </summary>
		PhaseIndexDelay = 0x05,
		CooperativeInteraction = PhaseIndexDelay,
	}
}
