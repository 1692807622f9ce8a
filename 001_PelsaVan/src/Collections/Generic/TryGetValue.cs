namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// キーに対応する値の取得を試みる。
	/// </summary>
	/// <returns>値があれば true</returns>
	public delegate bool TryGetValue<in TKey, TValue>(TKey key, out TValue value);
}
