/*
 * Exposes an IEqualityComparer<T>. Its Comparer name clashes with IWithComparer, so a type that
 * implements both needs explicit interface implementation.
 */
using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 等値判断ガッガリ
	/// </summary>
	public interface IWithEqualityComparer<T>
	{
		IEqualityComparer<T> Comparer { get; }
	}
}
