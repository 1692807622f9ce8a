using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// コスト関数演算器ガッガリ。
	/// </summary>
	public interface ICostMinimizingFunction<T>
		: IModelParameterValueSet<T>, ICloneable<ICostMinimizingFunction<T>>
	{
		/// <summary>
		/// 推定結果のモデルの定義。
		/// </summary>
		ModelScheme Model { get; }

		/// <summary>
		/// コスト関数のタイプは何か。
		/// </summary>
		CostMinimizationType ModelType { get; }

		/// <summary>
		/// 残差の算出メソッド。
		/// </summary>
		T CalculateCost();

		/// <summary>
		/// データ数
		/// </summary>
		int DataCount { get; }

		/// <summary>
		/// 説明変数の数。
		/// </summary>
		int ConditionDim { get; }

		/// <summary>
		/// サブルーチンによる算出である結果に対応する、サブルーチンそのものの結果。
		/// </summary>
		IEnumerable<ICostMinimizationResult<T>> SubordinateResults { get; }

		/// <summary>
		/// 推定結果の情報を書き出す。
		/// </summary>
		void WriteInformation(TableWriter tableWriter, CostMinimizationResults contents);
	}
}
