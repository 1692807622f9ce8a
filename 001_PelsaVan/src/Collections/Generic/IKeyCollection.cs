using System.Collections;
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 指定したキーを保存する
	/// </summary>
	public interface IKeyCollection<out TKey> : IDimension, IEnumerable
	{
		/// <summary>
		/// キーの集合を取得する。
		/// </summary>
		IEnumerable<TKey> Keys { get; }
	}
}
