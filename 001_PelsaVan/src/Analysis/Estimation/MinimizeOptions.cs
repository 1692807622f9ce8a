using System;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// 方法式指定の列挙。
	/// </summary>
	[Flags]
	internal enum MinimizeOptions
	{
		/// <summary>
		/// 1次微分の情報が必要なもの。
		/// </summary>
		DecentMethod = 0x0001,
		/// <summary>
		/// ネルダーミード法。
		/// 誤差関数を収束二分法で収束させる。
		/// </summary>
		DownHillSimplex = 0x0002,
		/// <summary>
		/// Alias with the same value as DownHillSimplex, so it tests the same bit.
		/// </summary>
		NelderMeadMethod = 0x0002,
		MultipleRegression = 0x0004,

		/// <summary>
		/// 最急降下法。
		/// </summary>
		SteepestDecent = 0x0000,

		/// <summary>
		/// 2次微分の情報ベースのヘルパメソッド
		/// </summary>
		HessianDiverse = 0x0010,
		/// <summary>
		/// 2次微分の情報ベースのヘルパメソッド
		/// </summary>
		HessianLevenbergMarquardt = 0x0020,
		/// <summary>
		/// 2次微分の情報ベースのヘルパメソッド
		/// </summary>
		HessianBFGS = 0x0040,
		/// <summary>
		/// 2次微分の情報ベースのヘルパメソッド
		/// </summary>
		HessianDFP = 0x0080,

		/// <summary>
		/// 下降方向への移動時の更新規則追加
		/// </summary>
		AddFlecherReeves = 0x0100,
		/// <summary>
		/// 下降方向の移動時の更新規則追加
		/// </summary>
		AddPolakRibierePolyak = 0x0200,

		/// <summary>
		/// 下降方向への移動時の正規化の規則追加
		/// </summary>
		ScalaThresholdArmijo = 0x1000,
		/// <summary>
		/// 下降方向への移動時の正規化の規則追加
		/// </summary>
		ScalaThresholdCurry = 0x2000,
		/// <summary>
		/// 下降方向への移動時の正規化の規則追加
		/// </summary>
		ScalaThresholdWolfe = 0x3000,
		/// <summary>
		/// 下降方向への移動時の正規化の規則
		/// </summary>
		ScalaMultipleExp = 0x4000,

		/// <summary>
		/// 黄金分割法
		/// </summary>
		GoldenSectionMethod = 0x8000,

		/// <summary>
		/// 最急降下法。
		/// </summary>
		SteepestDecentMethod = DecentMethod | SteepestDecent | ScalaThresholdArmijo | ScalaMultipleExp,
		/// <summary>
		/// ニュートン法。
		/// 厳密には、最小二乗法におけるガウス・ニュートン法。
		/// </summary>
		NewtonsMethod = DecentMethod | HessianDiverse,
		/// <summary>
		/// NewtonsMethod with HessianLevenbergMarquardt set.
		/// </summary>
		NewtonsMethodLevenbergMarquardt = NewtonsMethod | HessianLevenbergMarquardt,
		/// <summary>
		/// 準ニュートン法。
		/// </summary>
		QuasiNewtonsMethodBFGS = DecentMethod | HessianBFGS | ScalaThresholdArmijo | ScalaMultipleExp,
		/// <summary>
		/// ScalaThresholdWolfe is 0x3000, which is Armijo | Curry, so testing for the Armijo bit
		/// also matches Wolfe.
		/// </summary>
		QuasiNewtonsMethodDFP = DecentMethod | HessianDFP | ScalaThresholdArmijo | ScalaMultipleExp,
		/// <summary>
		/// 共役勾配法
		/// </summary>
		ConjugateGradientMethodFlecher = DecentMethod | AddFlecherReeves,
		/// <summary>
		/// SteepestDecent is 0, so a HasFlag test for it always succeeds and gives no information.
		/// </summary>
		ConjugateGradientMethodPolak = DecentMethod | AddPolakRibierePolyak,

		GeneticAlgorithm = 0x010000,
		SimulatedAnnealing = 0x020000,
		/// <summary>
		/// The global search methods use bits from 0x10000 upward, apart from the descent flags.
		/// </summary>
		MonteCalloSimulation = 0x040000,
	}
}
