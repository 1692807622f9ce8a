using System.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 追加・取り出しも可能な編集可能リスト
	/// </summary>
	public interface IEditableList<T>
		: IEditableVector<T>, ISequenceCollection<T>, ISequenceSetter<T>, IComposite<IList<T>>
	{
	}
}
