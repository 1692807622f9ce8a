using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// シーケンスの操作の実装が行えるかどうかの検証。
	/// </summary>
	public interface ISequenceCollection<out T>
		: IDimension<T>, IEnumerable<T>, ISyncCollection
	{
		/// <summary>
		/// 値の取得と破棄を行う。
		/// </summary>
		T GetRemoved();
	}
}
