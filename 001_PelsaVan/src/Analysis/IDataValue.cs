using System.Collections.Generic;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
	/// <summary>
	/// ヘッドで指定された一つの値。
	/// </summary>
	public interface IDataValue<T> : IDataHead, IEditableValue<T>
	{
	}

	/// <summary>
	/// ヘッドで指定された値の列挙。
	/// </summary>
	public interface IDataEnumerable<T> : IDataHead, IEnumerable<T>
	{
	}
}
