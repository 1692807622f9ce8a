namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 0 から Dim-1 までの整数をキーとするベクトル
	/// </summary>
	public interface IVector<out T>
		: IKeyValueCollection<int, T>, IDimension<T>
	{
	}
}
