namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// //コレクションが実装する、値を編集する操作を提供するためのインターフェイス
	/// </summary>
	public interface IKeyValueSetter<TKey, in T>
		: IKeyCollection<TKey>, ISyncCollection
	{
		/// <summary>
		/// 値の設定
		/// </summary>
		T this[TKey index] { set; }
	}
}
