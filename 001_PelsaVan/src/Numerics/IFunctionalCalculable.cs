using System;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 指数関数で使用する計算機能の定義
	/// </summary>
	public interface IFunctionalCalculable<T>
		: INumeric<T>, IComparable<T>, IEquatable<T>
		where T : IFunctionalCalculable<T>
	{
		#region FunctionalCalculator<T> メソッド

		/// <summary>
		/// 自然対数
		/// </summary>
		T Ln();

		/// <summary>
		/// 任意の底に対する対数
		/// </summary>
		T Log(T newBase);

		/// <summary>
		/// べき乗
		/// </summary>
		T Power(T power);

		/// <summary>
		/// 指数関数
		/// </summary>
		T Exp();

		/// <summary>
		/// 平方根
		/// </summary>
		T Sqrt();

		/// <summary>
		/// 正弦
		/// </summary>
		T Sin();
		/// <summary>
		/// 余弦
		/// </summary>
		T Cos();
		/// <summary>
		/// 正接
		/// </summary>
		T Tan();

		/// <summary>
		/// 余弦の逆関数
		/// </summary>
		T Acos();
		/// <summary>
		/// 正弦の逆関数
		/// </summary>
		T Asin();
		/// <summary>
		/// 正接の逆関数
		/// </summary>
		T Atan();

		/// <summary>
		/// 双曲正弦
		/// </summary>
		T Sinh();
		/// <summary>
		/// 双曲余弦
		/// </summary>
		T Cosh();
		/// <summary>
		/// 双曲正接
		/// </summary>
		T Tanh();
		#endregion
	}

	/// <summary>
	/// 演算窄インターフェイス。
	/// 数学演算に求められる計算を行うもの。
	/// </summary>
	public interface INumbers<TNumbers, T>
		: INumeric<TNumbers>, IEquatable<TNumbers>, IComparable<TNumbers>
		where TNumbers : INumbers<TNumbers, T>
	{
		/// <summary>
		/// 要素を計算する
		/// </summary>
		TNumbers Calculate(Func<T, T> calc, Func<T, T> reverse = null);
		/// <summary>
		/// The binary form applies calc per element with b; reverse may be null.
		/// </summary>
		TNumbers Calculate(TNumbers b, Func<T, T, T> calc, Func<T, T, T> reverse = null);
		/// <summary>
		/// The ternary form has no reverse.
		/// </summary>
		TNumbers Calculate(TNumbers b, TNumbers c, Func<T, T, T, T> calc);

	}
}
