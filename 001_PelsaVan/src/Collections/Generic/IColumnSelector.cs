using PelsaVan.Analysis;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 値を取得する列の定義。
	/// 強い型付けを行う。
	/// </summary>
	public interface IColumnSelector<TRow, T> : IDataHead
	{
		/// <summary>
		/// 値だけを取得するメソッド。
		/// </summary>
		T ToValue(TRow row);

		/// <summary>
		/// 値を変更した行を更新したものを得る。
		/// </summary>
		TRow Update(TRow row, T item);

		/// <summary>
		/// このセレクターが値を上書きできるかどうかを確認する。
		/// </summary>
		bool CanUpdate { get; }
	}
}
