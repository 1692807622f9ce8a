using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 行列の値がどこから来るか。
	/// </summary>
	[Flags]
	public enum ValueReferenceType
	{
		/// <summary>
		/// 未定義。
		/// </summary>
		Undefined = 0x00,
		/// <summary>
		/// 値そのものを保持している(配列など)。
		/// </summary>
		OriginalSource = 0x01,
		/// <summary>
		/// 計算結果を保持している。
		/// </summary>
		Cache = 0x02,
		/// <summary>
		/// 変化しない値。
		/// </summary>
		Constant = 0x04,
		/// <summary>
		/// 他の行列を参照している。
		/// </summary>
		PipeRefered = 0x10,
		/// <summary>
		/// 他の行列から要素ごとに計算している。
		/// </summary>
		PipeCalculated = 0x20,
		/// <summary>
		/// 他の行列の行と列をまたいで計算している。
		/// </summary>
		PipeCrossCalculated = 0x40,
		/// <summary>
		/// 引き継ぐことのできる印のマスク。
		/// </summary>
		MacroValid = OriginalSource | Cache | Constant,
	}
}
