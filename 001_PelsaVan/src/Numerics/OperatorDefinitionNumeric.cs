/*
 * Base for self-typed numeric values, where every arithmetic operator reduces to Cast, Add,
 * Multiply, ToMinus and ToInverse. A subclass supplies those members plus CompareTo and
 * GetHashCode. Subtraction adds the negated right side, and division multiplies by the inverse of
 * the right side. Orderings go through CompareTo, and Equals is defined as CompareTo returning 0.
 */
using System;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 基本的な算術演算子群を実装した型。
	/// 算術演算を使用した自分自身への操作を演算子で行う。
	/// </summary>
	[Serializable]
	abstract public class OperatorDefinitionNumeric<T> : ElementValue<T>, INumeric<T>
		where T : OperatorDefinitionNumeric<T>
	{
		/// <summary>
		/// キャスト
		/// </summary>
		abstract public T Cast { get; }

		/// <summary>
		/// 自分自身の加算メソッド
		/// </summary>
		abstract public T Add(T value);

		/// <summary>
		/// 自分自身の乗算メソッド
		/// </summary>
		abstract public T Multiply(T value);

		/// <summary>
		/// マイナス
		/// </summary>
		abstract public T ToMinus();

		/// <summary>
		/// 逆数
		/// </summary>
		abstract public T ToInverse();

		#region operator

		/// <summary>
		/// Unary plus returns Cast instead of building a new value.
		/// </summary>
		public static T operator +(OperatorDefinitionNumeric<T> value)
		{ return value.Cast; }

		/// <summary>
		/// Unary minus goes through ToMinus; binary minus below reuses it as
		/// left.Add(right.ToMinus()).
		/// </summary>
		public static T operator -(OperatorDefinitionNumeric<T> value)
		{ return value.ToMinus(); }

		/// <summary>
		/// 加算メソッドを使用する加算演算子の定義。
		/// </summary>
		public static T operator +(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return left.Add(right.Cast); }

		/// <summary>
		/// 加算メソッドを使用する減算演算子の定義。
		/// </summary>
		public static T operator -(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return left.Add(right.ToMinus()); }

		/// <summary>
		/// 乗算メソッドを使用する乗算演算子の定義。
		/// </summary>
		public static T operator *(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return left.Multiply(right.Cast); }

		/// <summary>
		/// 乗算メソッドを使用する除算演算子の定義。
		/// </summary>
		public static T operator /(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return left.Multiply(right.Cast.ToInverse()); }

		/// <summary>
		/// Compares against the int with OperationInfo&lt;T&gt;.Info.IsSameValue. If there is no
		/// Info for T, == gives false and != gives true.
		/// </summary>
		public static bool operator ==(OperatorDefinitionNumeric<T> left, int right)
		{ var info = OperationInfo<T>.Info; return (info != null && info.IsSameValue(left.Cast, right)); }
		public static bool operator !=(OperatorDefinitionNumeric<T> left, int right)
		{ return !(left == right); }

		/// <summary>
		/// Orderings compare left with right.Cast through CompareTo; e.g. a &lt;= b holds when
		/// CompareTo returns 0 or a negative number.
		/// </summary>
		public static bool operator <=(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return (left.CompareTo(right.Cast) <= 0); }
		public static bool operator <(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return (left.CompareTo(right.Cast) < 0); }

		public static bool operator >=(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return (left.CompareTo(right.Cast) >= 0); }
		public static bool operator >(OperatorDefinitionNumeric<T> left, OperatorDefinitionNumeric<T> right)
		{ return (left.CompareTo(right.Cast) > 0); }

		/// <summary>
		/// Implicit conversions build constants through ConstReal and ConstInt, so literals such as
		/// 0.5 or 2 can be used as operands of the binary operators.
		/// </summary>
		public static implicit operator OperatorDefinitionNumeric<T>(double value)
		{ return OperationInfo<T>.Info.ConstReal(value); }
		public static implicit operator OperatorDefinitionNumeric<T>(int value)
		{ return OperationInfo<T>.Info.ConstInt(value); }
		#endregion

		#region IBasicMethodable メソッド
		/// <summary>
		/// 比較一致。
		/// </summary>
		public override bool Equals(T other) { return (CompareTo(other) == 0); }

		/// <summary>
		/// 現在のオブジェクトを比較します。
		/// </summary>
		abstract public int CompareTo(T other);

		/// <summary>
		/// ハッシュコードを取得する
		/// </summary>
		abstract override public int GetHashCode();

		#endregion
	}
}
