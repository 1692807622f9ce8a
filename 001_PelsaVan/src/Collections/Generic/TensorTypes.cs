using System;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// コレクションの種類。
	/// 編集モード(EditMode* のビット)、インデックスモード(IndexMode* のビット)と、形の印からなる。
	/// </summary>
	[Flags]
	public enum TensorTypes
	{
		/// <summary>
		/// 指定なし。
		/// </summary>
		None = 0x00,

		/// <summary>
		/// 追加・削除・設定のできるリスト。
		/// </summary>
		FlexibleList = 0x00,

		/// <summary>
		/// 大きさは固定で、値の設定はできる。
		/// </summary>
		EditModeFixedSize = 0x01,

		/// <summary>
		/// 大きさは固定。
		/// </summary>
		FixedSize = EditModeFixedSize,

		/// <summary>
		/// 値は設定できない。
		/// </summary>
		EditModeReadOnlyValue = 0x02,

		/// <summary>
		/// 読み取り専用。編集モードのマスクでもある。
		/// </summary>
		EditModeReadOnly = EditModeFixedSize | EditModeReadOnlyValue,

		/// <summary>
		/// 整列したキー。
		/// </summary>
		IndexModeSorted = 0x04,

		/// <summary>
		/// ハッシュによるキー。
		/// </summary>
		IndexModeDictionary = 0x08,

		/// <summary>
		/// 二分木によるキー。インデックスモードのマスクでもある。
		/// </summary>
		IndexModeBinaryHeap = IndexModeSorted | IndexModeDictionary,

		/// <summary>
		/// 他のコレクションを参照している。
		/// </summary>
		Refered = 0x10,

		/// <summary>
		/// 参照先の値を編集する。
		/// </summary>
		EditModeReferencing = 0x20,

		/// <summary>
		/// 参照先の大きさが固定。
		/// </summary>
		DynamicSizeFixed = 0x40,

		/// <summary>
		/// 配列(大きさ固定、値は設定可能)。
		/// </summary>
		Array = 0x80 | EditModeFixedSize,

		/// <summary>
		/// ベクトル。
		/// </summary>
		Vector = 0x100,

		/// <summary>
		/// 行列。
		/// </summary>
		Matrix = 0x200,

		/// <summary>
		/// ベクトルを要素とするテンソル。
		/// </summary>
		VectorTensor = 0x400,
	}
}
