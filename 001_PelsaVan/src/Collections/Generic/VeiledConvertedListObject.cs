/*
 * Declares the converted list's base types; its composite view is the wrapper itself, because the
 * wrapped list holds TOriginal, not T.
 */
using System.Collections.Generic;
using PelsaVan.ComponentModel;
using List = System.Collections.IList;
namespace PelsaVan.Collections.Generic
{
	[System.Serializable]
	partial class VeiledConvertedList<T, TOriginal> : VeiledKeyValueCollectionCore<int, T, T>, IEditableList<T>, IList<T>
	{
		IList<T> IComposite<IList<T>>.CompositeBase => this;
		sealed protected override System.Collections.IEnumerable GetBaseCollection() { return _list; }
	}
}
