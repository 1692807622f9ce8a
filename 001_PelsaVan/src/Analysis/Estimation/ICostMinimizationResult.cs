using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// コスト関数を使用した推定結果の表現する型が実装するインターフェイス。
	/// </summary>
	public interface ICostMinimizationResult<T>
		: ICostMinimizingFunction<T>
	{
		/// <summary>
		/// 残差
		/// </summary>
		T CostMin { get; }
		/// <summary>
		/// 0値での残差
		/// </summary>
		T CostZero { get; }
		/// <summary>
		/// The quick flag allows a faster calculation; i selects the parameter.
		/// </summary>
		T StandardError(int i, bool quick = false);
	}
}
