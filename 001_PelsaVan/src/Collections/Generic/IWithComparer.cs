/*
 * Exposes the IComparer<T> that orders elements of the implementing type.
 */
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 比較機能をのガッガリ。
	/// </summary>
	public interface IWithComparer<T>
	{
		IComparer<T> Comparer { get; }
	}
}
