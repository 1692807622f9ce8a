using System;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// 集計方法
	/// </summary>
	[Flags]
	public enum AggregationMethods
	{
		/// <summary>
		/// The bit values leave gaps at 0x0008 and from 0x4000 to 0x8000, so new flags must use
		/// free bits to stay distinct.
		/// </summary>
		None = 0,
		/// <summary>
		/// 先頭
		/// </summary>
		First = 0x0001,
		/// <summary>
		/// 最後尾
		/// </summary>
		Last = 0x0002,
		/// <summary>
		/// 中間
		/// </summary>
		Middle = 0x0004,
		Min = 0x0010,
		Max = 0x0020,
		Mid = 0x0040,
		StandardDeviation = 0x0080,
		Average = 0x0100,
		Sum = 0x0200,
		Fluctuation = 0x0400,
		Variance = 0x0800,
		Parcentile = 0x1000,
		Class = 0x2000,
		TotalWaight = 0x10000,
		ValidDataCount = 0x20000,
		DataCount = 0x40000,
		/// <summary>
		/// All is -1, so every bit is set, including bits not named here.
		/// </summary>
		All = -1
	}
}
