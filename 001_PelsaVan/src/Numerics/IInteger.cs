using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 整数型の計算機能の定義
	/// </summary>
	/// <typeparam name="T">実体となる自分自身の型</typeparam>
	public interface IInteger<T>
		where T : IInteger<T>
	{
		/// <summary>
		/// 1 を加えた値
		/// </summary>
		T Increment();
		/// <summary>
		/// 1 を引いた値
		/// </summary>
		T Decrement();
		/// <summary>
		/// シフト。正は左シフト、負は右シフト。
		/// </summary>
		T Shift(int shift);
		/// <summary>
		/// 剰余
		/// </summary>
		T Mod(T value);
	}
}
