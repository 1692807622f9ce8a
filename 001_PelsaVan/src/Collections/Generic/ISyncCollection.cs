/*
 * Exposes IsSynchronized and SyncRoot, the same pair that ICollection uses for synchronization.
 */
using System;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 同期処理が可能な型が実装するインターフェイス。
	/// </summary>
	public interface ISyncCollection
	{
		Boolean IsSynchronized { get; }
		Object SyncRoot { get; }
	}
}
