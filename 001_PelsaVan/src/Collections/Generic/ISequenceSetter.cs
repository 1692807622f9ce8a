namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 値追加の操作を検証する。
	/// </summary>
	public interface ISequenceSetter<in T>
		: ISyncCollection
	{
		/// <summary>
		/// 値を追加する。
		/// </summary>
		void Add(T item);
	}
}
