/*
 * Base for element-wise numeric containers, whose operators and functions all go through the three
 * abstract Calculate overloads. These apply a T-level function to the elements of one, two or
 * three containers. Scalar operators wrap the scalar in a lambda, while Add, Multiply, ToMinus and
 * ToInverse reuse the unary and binary forms. Most calls also pass an inverse function as reverse,
 * such as Subtract for Add, Ln for Exp or Square for Sqrt; for Power it raises to the reciprocal
 * exponent, and for Log it raises the base to the value. Calculate decides how reverse is used;
 * Add, Multiply and ToMinus are sealed here, while ToInverse stays overridable.
 */
using System;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 基本的な算術演算子群を実装した型。
	/// 演算窄の共通的な実装を行う。
	/// </summary>
	[Serializable]
	abstract public class OperatorDefinitionNumbers<TNumbers, T>
		: OperatorDefinitionNumeric<TNumbers>, INumbers<TNumbers, T>, IFunctionalCalculable<TNumbers>
		where TNumbers : OperatorDefinitionNumbers<TNumbers, T>
	{
		/// <summary>
		/// 数を算出する対象を指定する。
		/// </summary>
		abstract public TNumbers Calculate(Func<T, T> calc, Func<T, T> reverse = null);
		/// <summary>
		/// Binary form that pairs this container with b element by element.
		/// </summary>
		abstract public TNumbers Calculate(TNumbers b, Func<T, T, T> calc, Func<T, T, T> reverse = null);
		/// <summary>
		/// Ternary form that combines three containers and takes no reverse function.
		/// </summary>
		abstract public TNumbers Calculate(TNumbers b, TNumbers c, Func<T, T, T, T> calc);

		#region operator
		/// <summary>
		/// スカラー+
		/// </summary>
		public static TNumbers operator +(OperatorDefinitionNumbers<TNumbers, T> left, T right)
		{
			// Scalar on the right: each element v becomes v + right, e.g. [1,4] + 2 gives [3,6].
			var op = OperationInfo.Func<T>.Add;
			// The delegate is looked up once and captured by the lambda that Calculate applies to
			// each element.
			return left.Calculate(v => op(v, right));
		}

		/// <summary>
		/// スカラー-
		/// </summary>
		public static TNumbers operator -(OperatorDefinitionNumbers<TNumbers, T> left, T right)
		{
			// Each element v becomes v - right.
			var op = OperationInfo.Func<T>.Subtract;
			return left.Calculate(v => op(v, right));
		}

		/// <summary>
		/// スカラー*
		/// </summary>
		public static TNumbers operator *(OperatorDefinitionNumbers<TNumbers, T> left, T right)
		{
			// Each element v becomes v * right.
			var op = OperationInfo.Func<T>.Multiply;
			return left.Calculate(v => op(v, right));
		}

		/// <summary>
		/// スカラー/
		/// </summary>
		public static TNumbers operator /(OperatorDefinitionNumbers<TNumbers, T> left, T right)
		{
			// Each element v becomes v / right; none of the scalar operators passes a reverse
			// function to Calculate.
			var op = OperationInfo.Func<T>.Divide;
			return left.Calculate(v => op(v, right));
		}

		/// <summary>
		/// スカラー+
		/// </summary>
		public static TNumbers operator +(T left, OperatorDefinitionNumbers<TNumbers, T> right)
		{
			// Scalar on the left keeps the operand order, so left stays the first argument of op.
			var op = OperationInfo.Func<T>.Add;
			return right.Calculate(v => op(left, v));
		}

		/// <summary>
		/// スカラー-
		/// </summary>
		public static TNumbers operator -(T left, OperatorDefinitionNumbers<TNumbers, T> right)
		{
			// Each element v becomes left - v, e.g. 10 - [1,4] gives [9,6], unlike the right-hand
			// form.
			var op = OperationInfo.Func<T>.Subtract;
			return right.Calculate(v => op(left, v));
		}

		/// <summary>
		/// スカラー*
		/// </summary>
		public static TNumbers operator *(T left, OperatorDefinitionNumbers<TNumbers, T> right)
		{
			var op = OperationInfo.Func<T>.Multiply;
			return right.Calculate(v => op(left, v));
		}

		/// <summary>
		/// スカラー/
		/// </summary>
		public static TNumbers operator /(T left, OperatorDefinitionNumbers<TNumbers, T> right)
		{
			// Each element v becomes left / v, e.g. 1 / [2,4] gives [0.5,0.25].
			var op = OperationInfo.Func<T>.Divide;
			return right.Calculate(v => op(left, v));
		}
		#endregion

		#region INumbers<TNumbers, T> 演算処理メソッドの既定値

		/// <summary>
		/// 既定の加算処理。
		/// </summary>
		sealed override public TNumbers Add(TNumbers value)
		{ return Calculate(value, OperationInfo.Func<T>.Add, OperationInfo<T>.Info.Subtract); }

		/// <summary>
		/// 既定の乗算処理。
		/// </summary>
		sealed override public TNumbers Multiply(TNumbers value)
		{ return Calculate(value, OperationInfo.Func<T>.Multiply, OperationInfo<T>.Info.Divide); }

		/// <summary>
		/// 既定のマイナス処理。
		/// </summary>
		sealed override public TNumbers ToMinus()
		{ return Calculate(OperationInfo.Func<T>.Negate, OperationInfo.Func<T>.Negate); }

		/// <summary>
		/// 既定の逆数処理。
		/// </summary>
		override public TNumbers ToInverse()
		{ return Calculate(OperationInfo.Func<T>.Reciprocal, OperationInfo.Func<T>.Reciprocal); }
		#endregion

		#region FunctionalCalculator<T>, INumbers<T> メソッドの既定値

		/// <summary>
		/// 自然対数
		/// </summary>
		public TNumbers Ln()
		{ return Calculate(OperationInfo.Func<T>.Ln, OperationInfo<T>.Info.Exp); }

		/// <summary>
		/// 任意の底に対する対数
		/// </summary>
		public TNumbers Log(TNumbers newBase)
		{ return Calculate(newBase, OperationInfo.Func<T>.Log, (v, b) => OperationInfo<T>.Info.Power(b, v)); }

		/// <summary>
		/// べき乗
		/// </summary>
		public TNumbers Power(TNumbers power)
		{ return Calculate(power, OperationInfo.Func<T>.Power, (v, p) => OperationInfo<T>.Info.Power(v, OperationInfo.Func<T>.Reciprocal(p))); }

		/// <summary>
		/// 指数関数
		/// </summary>
		public TNumbers Exp()
		{ return Calculate(OperationInfo.Func<T>.Exp, OperationInfo<T>.Info.Ln); }

		/// <summary>
		/// 平方根
		/// </summary>
		public TNumbers Sqrt()
		{ return Calculate(OperationInfo.Func<T>.Sqrt, OperationInfo.Func<T>.Square); }

		/// <summary>
		/// 正弦
		/// </summary>
		public TNumbers Sin()
		{ return Calculate(OperationInfo.Func<T>.Sin, OperationInfo<T>.Info.Asin); }
		/// <summary>
		/// 余弦
		/// </summary>
		public TNumbers Cos()
		{ return Calculate(OperationInfo.Func<T>.Cos, OperationInfo<T>.Info.Acos); }
		/// <summary>
		/// Tan pairs with Atan as its reverse, as Sin pairs with Asin. The hyperbolic functions
		/// below pass no reverse, so it stays null for them.
		/// </summary>
		public TNumbers Tan()
		{ return Calculate(OperationInfo.Func<T>.Tan, OperationInfo<T>.Info.Atan); }

		/// <summary>
		/// 余弦の逆関数
		/// </summary>
		public TNumbers Acos()
		{ return Calculate(OperationInfo.Func<T>.Acos, OperationInfo<T>.Info.Cos); }
		/// <summary>
		/// 正弦の逆関数
		/// </summary>
		public TNumbers Asin()
		{ return Calculate(OperationInfo.Func<T>.Asin, OperationInfo<T>.Info.Sin); }
		/// <summary>
		/// 正接の逆関数
		/// </summary>
		public TNumbers Atan()
		{ return Calculate(OperationInfo.Func<T>.Atan, OperationInfo<T>.Info.Tan); }

		/// <summary>
		/// 双曲正弦
		/// </summary>
		public TNumbers Sinh()
		{ return Calculate(OperationInfo.Func<T>.Sinh); }
		/// <summary>
		/// 双曲余弦
		/// </summary>
		public TNumbers Cosh()
		{ return Calculate(OperationInfo.Func<T>.Cosh); }
		/// <summary>
		/// 双曲正接
		/// </summary>
		public TNumbers Tanh()
		{ return Calculate(OperationInfo.Func<T>.Tanh); }
		#endregion
	}
}
