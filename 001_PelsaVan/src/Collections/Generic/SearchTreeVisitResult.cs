using System;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 二分探索のノード訪問先。
	/// </summary>
	[Flags]
	public enum SearchTreeVisitResult
	{
		/// <summary>
		/// 検索失敗
		/// </summary>
		Failed = 0,
		/// <summary>
		/// 探索元のキーに最も近い方
		/// </summary>
		FoundNext = 0x01,
		/// <summary>
		/// 探索元のキーと完全に一致する
		/// </summary>
		FoundSearchKey = 0x02,
	}
}
