/*
 * Completes VeiledList by exposing the wrapped list as its composite base and base collection, and
 * by taking its comparers from that list.
 */
using System.Collections;
using System.Collections.Generic;
using PelsaVan.ComponentModel;
namespace PelsaVan.Collections.Generic
{
	partial class VeiledList<T> : IList<T>, IWithComparer<T>, IWithEqualityComparer<T>
	{
		IComparer<T> IWithComparer<T>.Comparer => _list.GetComparer();
		IEqualityComparer<T> IWithEqualityComparer<T>.Comparer => _list.GetEqualityComparer();
		IList<T> IComposite<IList<T>>.CompositeBase => _list;
		sealed protected override System.Collections.IEnumerable GetBaseCollection() { return _list; }
	}
}
