using System;
using System.Linq.Expressions;
using PelsaVan.Numerics;

namespace PelsaVan.Linq.Expressions
{
	public static partial class Expression2
	{
		/// <summary>
		/// A constant of <paramref name="type"/> holding <paramref name="value"/>.
		/// </summary>
		internal static ConstantExpression ExpressionConst(Type type, int value)
		{
			return ExpressionConst(type, (object)value);
		}

		/// <summary>
		/// A constant of <paramref name="type"/> holding <paramref name="value"/>.
		/// </summary>
		internal static ConstantExpression ExpressionConst(Type type, double value)
		{
			return ExpressionConst(type, (object)value);
		}

		/// <summary>
		/// The base of the natural logarithm as a constant of <paramref name="type"/>.
		/// </summary>
		internal static ConstantExpression ExpressionE(Type type)
		{
			return ExpressionConst(type, Math.E);
		}

		private static ConstantExpression ExpressionConst(Type type, object value)
		{
			Checker.ArgumentNotNull(type);

			if (type == value.GetType())
				return Expression.Constant(value, type);
			if (typeof(IConvertible).IsAssignableFrom(type))
				return Expression.Constant(System.Convert.ChangeType(value, type), type);
			// Other types take the value through their own conversion operator.
			return Expression.Convert(Expression.Constant(value), type).ToConst();
		}

		/// <summary>
		/// The int value as a constant of the type of <paramref name="ex"/>: <c>value.As(ex)</c>.
		/// </summary>
		internal static ConstantExpression As(this Expression ex, int value)
		{
			return value.As(ex);
		}

		/// <summary>
		/// The derivative of <paramref name="node"/> by <paramref name="x"/> left unevaluated, as a
		/// call of <see cref="NumericCalculator.Differentiate{T, TX}(T, TX)"/>.
		/// </summary>
		internal static Expression Differentiated(this Expression node, ParameterExpression x)
		{
			Checker.ArgumentNotNull(node);
			Checker.ArgumentNotNull(x);

			var method = typeof(NumericCalculator).GetMethod("Differentiate").MakeGenericMethod(node.Type, x.Type);
			return Expression.Call(method, node, x);
		}
	}
}
