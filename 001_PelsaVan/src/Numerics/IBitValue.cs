using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// ビット演算の定義
	/// </summary>
	/// <typeparam name="T">実体となる自分自身の型</typeparam>
	public interface IBitValue<T>
		where T : IBitValue<T>
	{
		/// <summary>
		/// 否定 (bool では論理否定、整数ではビット反転)
		/// </summary>
		T Not();
		/// <summary>
		/// 1 の補数
		/// </summary>
		T OnesComplement();
		/// <summary>
		/// 論理積
		/// </summary>
		T And(T value);
		/// <summary>
		/// 論理和
		/// </summary>
		T Or(T value);
		/// <summary>
		/// 排他的論理和
		/// </summary>
		T Xor(T value);
	}
}
