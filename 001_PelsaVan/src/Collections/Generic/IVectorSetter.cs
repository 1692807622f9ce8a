namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// ベクトルの値の設定
	/// </summary>
	public interface IVectorSetter<in T>
		: IKeyValueSetter<int, T>
	{
	}
}
