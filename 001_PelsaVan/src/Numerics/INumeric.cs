using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 数値データ型
	/// 算術が可能であり、比較ができるもの。
	/// または、ゼロから算出できるもの。
	/// </summary>
	/// <typeparam name="T">実体となる自分自身の型</typeparam>
	public interface INumeric<T> : IComparable<T>, IEquatable<T>
		where T : INumeric<T>
	{
		/// <summary>
		/// プロパティ未使用型の場合、デザイン側でのキャストになる。
		/// </summary>
		T Cast { get; }
		/// <summary>
		/// 自分自身の加算メソッド
		/// </summary>
		T Add(T value);
		/// <summary>
		/// 自分自身の乗算メソッド
		/// </summary>
		T Multiply(T value);

		/// <summary>
		/// マイナス
		/// </summary>
		T ToMinus();
		/// <summary>
		/// 乗算メソッドによる逆数
		/// </summary>
		T ToInverse();
	}
}
