using System.Collections;
using System.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// コレクション機能のうち、要素の編集のための機能のみを提供する
	/// </summary>
	public interface IEditableKeyValueCollection<TKey, T>
		: IKeyValueCollection<TKey, T>, IKeyValueSetter<TKey, T>, IComposite<IDictionary<TKey, T>>
	{
		/// <summary>
		/// 値の設定。
		/// </summary>
		new T this[TKey index] { get; set; }
	}
}
