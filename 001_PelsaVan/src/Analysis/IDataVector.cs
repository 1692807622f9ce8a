using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// インデックスで値が選択される、次元を持つデータヘッド。
	/// </summary>
	public interface IDataVector : IDataSelectorFrom<int>, IDimension
	{
	}

	/// <summary>
	/// 強い型付けで値が選択される、次元を持つデータヘッド。
	/// </summary>
	public interface IDataVector<T> : IDataVector, IVector<T>, IDataSelector<int, T>
	{
	}
}
