namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// //コレクションが実装する、要素ごとのアクセスのインターフェイス
	/// </summary>
	public interface IKeyValueCollection<TKey, out T>
		: IKeyCollection<TKey>
	{
		/// <summary>
		/// 値の取得
		/// </summary>
		T this[TKey index] { get; }

		/// <summary>
		/// 設定されている値の取得
		/// </summary>
		IDimension<T> Values { get; }
	}
}
