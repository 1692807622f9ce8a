namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 値の編集が可能なベクトル
	/// </summary>
	public interface IEditableVector<T>
		: IVector<T>, IVectorSetter<T>, IEditableKeyValueCollection<int, T>
	{
	}
}
