using System.Collections;

namespace PelsaVan.Data {
	/// <summary>
	/// 現在の位置の値を書き換えられる列挙子を表します。
	/// </summary>
	public interface IIterator : IEnumerator {
		/// <summary>
		/// 現在の位置に値を設定します。
		/// </summary>
		void SetCurrent(object value);
	}
}
