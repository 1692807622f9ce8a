namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 同じ型のベクトルどうしで演算できることを示す。
	/// </summary>
	/// <typeparam name="TVector">ベクトルの型</typeparam>
	public interface ISameVector<TVector>
	{
	}
}
