using PelsaVan.Numerics;

namespace PelsaVan.Collections.Generic
{
	/// <summary>
	/// 補間記録を行う機能が実装するインターフェイス。
	/// </summary>
	public interface IInterpolatingCollection<TKey, out TValue>
		: IKeyValueCollection<TKey, TValue>
	{
		/// <summary>
		/// この集合に含まれる最大キー。
		/// </summary>
		TKey MaxKey { get; }
		/// <summary>
		/// この集合に含まれる最小キー。
		/// </summary>
		TKey MinKey { get; }

		/// <summary>
		/// 指定したキーのポジション上では次のキー値を返す。
		/// </summary>
		/// <param name="key">基準となるキー</param>
		/// <param name="next">指定キーポジションの次のキー</param>
		/// <param name="previous">指定キーポジションの前のキーを得たい</param>
		/// <returns>次のキーが存在したら true</returns>
		bool TryGetNextKey(TKey key, out TKey next, bool previous = false);

		/// <summary>
		/// 値を別種類でのものに変更したコレクションを作り出す。
		/// </summary>
		IInterpolatingCollection<TKey, TResult> Select<TResult>(System.Func<TValue, TResult> selector, System.Func<TResult, TKey, TResult> multiplyKey);

		/// <summary>
		/// 補間などの処理の為の次元数。
		/// </summary>
		int InterpolatingDimension { get; }
	}
}
