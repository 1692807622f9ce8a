/*
 * Flag set that chooses which sections WriteInformation outputs; members are combined with bitwise
 * OR.
 */
using System;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// 推定結果の情報提供で出力する内容の指定。
	/// </summary>
	[Flags]
	public enum CostMinimizationResults
	{
		None = 0x00,
		Cost = 0x01,
		Dimension = 0x02,
		AdditionalResults = 0x04,
		EpsilonForResult = 0x08,
		FluctuationAnalysis = 0x10,
		FluctuationAnalysisDetail = 0x20,
		Parameter = 0x0100,
		ParameterInfo = 0x0200,
		ParameterTValue = 0x0400,
		ParameterAdditionalInfo = 0x0800,
		SubModels = 0x1000,
		AdditionalInformation = 0x2000,
		AdditionalInformationDetail = 0x4000,
		EstimatedData = 0x8000,
		AllowLongCalcuration = 0x8000000,
		/// <summary>
		/// IsAllExportDemandComplexFunction is an alias with the same bit as AllowLongCalcuration.
		/// </summary>
		IsAllExportDemandComplexFunction = AllowLongCalcuration,

		/// <summary>
		/// Simple is 0x01 | 0x02 | 0x0100 | 0x0400, which is 0x0503.
		/// </summary>
		Simple = Cost | Dimension | Parameter | ParameterTValue,
		/// <summary>
		/// All leaves out EpsilonForResult (0x08), so that bit must be added separately; the
		/// combined value is 0x800FF37.
		/// </summary>
		All = Cost | Dimension | AdditionalResults
			| FluctuationAnalysis | FluctuationAnalysisDetail
			| Parameter | ParameterInfo | ParameterTValue | ParameterAdditionalInfo
			| SubModels | AdditionalInformation | AdditionalInformationDetail | EstimatedData
			| AllowLongCalcuration,
	}
}
