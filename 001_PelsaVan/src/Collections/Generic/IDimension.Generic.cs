using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 次元を有する値の列
	/// </summary>
	public interface IDimension<out T> : IDimension, IEnumerable<T>
	{
	}
}
