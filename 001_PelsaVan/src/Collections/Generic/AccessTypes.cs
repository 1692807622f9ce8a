using System;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// ブロックに対するアクセス戦略。
	/// 作成法や、レイアウト方法を指し示す。
	/// </summary>
	[Flags]
	public enum AccessTypes
	{
		/// <summary>
		/// 範囲を超えている。
		/// </summary>
		OutOfRange = 0x00,

		/// <summary>
		/// 読み出し可能。
		/// TryGet から値を取得できる。
		/// </summary>
		CanRead = 0x01,

		/// <summary>
		/// 書き込み可能。
		/// Clear が使用可能。
		/// </summary>
		CanWrite = 0x02,

		/// <summary>
		/// 編集機能付き。
		/// TrySer から値の設定が可能。
		/// </summary>
		Editable = 0x03,

		/// <summary> OutOfRange の別名。 </summary>
		None = OutOfRange,

		/// <summary> CanRead の別名。 </summary>
		Read = CanRead,

		/// <summary> CanWrite の別名。 </summary>
		Write = CanWrite,

		/// <summary> 読み出しのみ可能 (CanRead)。 </summary>
		ReadOnly = CanRead,
	};
}
