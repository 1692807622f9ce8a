using System.Linq.Expressions;
using PelsaVan.Linq.Expressions;

namespace PelsaVan.Linq.Expressions
{
	public static partial class Expression2
	{
		/// <summary>
		/// Adds <paramref name="x"/> by <paramref name="y"/>: <c>x + y</c>.
		/// </summary>
		/// <param name="x">The int value.</param>
		/// <param name="y">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the addition.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Add(this int x, Expression y)
		{
			// The integer takes y's type, so for a double y, 2.Add(y) builds 2.0 + y.
			return Add(As(x, y), y);
		}

		/// <summary>
		/// Subtracts <paramref name="x"/> by <paramref name="y"/>: <c>x - y</c>.
		/// </summary>
		/// <param name="x">The int value.</param>
		/// <param name="y">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the subtraction.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Subtract(this int x, Expression y)
		{
			return Subtract(As(x, y), y);
		}

		/// <summary>
		/// Multiplies <paramref name="x"/> by <paramref name="y"/>: <c>x * y</c>.
		/// </summary>
		/// <param name="x">The int value.</param>
		/// <param name="y">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the multiplication.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Multiply(this int x, Expression y)
		{
			return Multiply(As(x, y), y);
		}

		/// <summary>
		/// Divides <paramref name="x"/> by <paramref name="y"/>: <c>x / y</c>.
		/// </summary>
		/// <param name="x">The int value.</param>
		/// <param name="y">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the division.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Divide(this int x, Expression y)
		{
			return Divide(As(x, y), y);
		}

		/// <summary>
		/// Subtracts <paramref name="y"/> from <paramref name="x"/>: <c>x - y</c>.
		/// </summary>
		/// <param name="x">The limited <see cref="Expression"/>.</param>
		/// <param name="y">The int value.</param>
		/// <returns>The <see cref="Expression"/> that represents the subtraction.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Subtract(this Expression x, int y)
		{
			// The integer takes x's type before the subtraction is built.
			return Subtract(x, y.As(x));
		}

		/// <summary>
		/// Divides <paramref name="x"/> by <paramref name="y"/>: <c>x / y</c>.
		/// </summary>
		/// <param name="x">The limited <see cref="Expression"/>.</param>
		/// <param name="y">The int value.</param>
		/// <returns>The <see cref="Expression"/> that represents the division.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Divide(this Expression x, int y)
		{
			return Divide(x, y.As(x));
		}

		/// <summary>
		/// Raise <paramref name="x"/> to the <paramref name="y"/>th power: <c>Pow(x, y)</c>.
		/// </summary>
		/// <param name="x">The limited <see cref="Expression"/>.</param>
		/// <param name="y">The int value.</param>
		/// <returns>The <see cref="Expression"/> that represents the raising.</returns>
		/// <exception cref="ArgumentNullException">One or both of <paramref name="x"/> and <paramref name="y"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Pow(this Expression x, int y)
		{
			return Power(x, y.As(x));
		}

		/// <summary>
		/// Raise <paramref name="x"/> to the (<paramref name="over"/> / <paramref name="under"/>)th power: <c>Pow(x, over / under)</c>.
		/// </summary>
		/// <param name="x">The limited <see cref="Expression"/>.</param>
		/// <param name="over">The numerator of the exponent.</param>
		/// <param name="under">The denominator of the exponent.</param>
		/// <returns>The <see cref="Expression"/> that represents the raising.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="x"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression Pow(this Expression x, int over, int under)
		{
			// The exponent is built as a division of two constants of x's type. For an int x,
			// Pow(x, 1, 2) gets the exponent 1 / 2, which is 0 in integer division.
			var result = Power(x, over.AsDivide(under, x));
			return result;
		}

		/// <summary>
		/// Divide <paramref name="over"/> to <paramref name="under"/>: <c>over / under</c>.
		/// </summary>
		/// <param name="over">The first int value to divide.</param>
		/// <param name="under">The second int value to divide.</param>
		/// <param name="ex">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the division.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="ex"/> is <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression AsDivide(this int over, int under, Expression ex)
		{
			var result = Divide(over.As(ex), under.As(ex));
			return result;
		}

		/// <summary>
		/// Raise <c>-1</c> to the <c>(1/2)</c>th power: <c>Sqrt(-1)</c>.
		/// </summary>
		/// <param name="ex">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="Expression"/> that represents the raising.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="ex"/> are <see langword="null"/>.</exception>
		/// <exception cref="InvalidOperationException">The result type.</exception>
		internal static Expression I(this Expression ex)
		{
			// The result is meaningful only when Power over ex's type accepts a negative base with
			// a fractional exponent; with double the value is NaN.
			return As(-1, ex).Pow(1, 2);
		}

		/// <summary>
		/// Insert the source value to the limited <see cref="Expression"/>
		/// as <see cref="ConstantExpression"/>.
		/// </summary>
		/// <param name="value">The value to set.</param>
		/// <param name="ex">The limited <see cref="Expression"/>.</param>
		/// <returns>The <see cref="ConstantExpression"/> that has same type with <paramref name="ex"/>.</returns>
		/// <remarks>
		/// e.g.
		/// when <paramref name="ex"/> is Double, new <see cref="ConstantExpression"/> has Double.
		/// </remarks>
		internal static ConstantExpression As(this int value, Expression ex)
		{
			// The integer is converted to ex's type, so the constant matches ex and the built
			// operators see equal operand types.
			var result = ExpressionConst(ex.Type, value);
			return result;
		}

		/// <summary>
		/// Differentiate the node by <paramref name="x"/>.
		/// </summary>
		/// <param name="node">The expression to differentiate.</param>
		/// <param name="x">The variable that appears in the <paramref name="node"/>.</param>
		/// <returns><see cref="Expression"/> of the derivative.</returns>
		/// <exception cref="ArgumentNullException">Is <see langword="null"/>.</exception>
		internal static Expression Differentiate(this Expression node, ParameterExpression x)
		{
			Checker.ArgumentNotNull(node);
			Checker.ArgumentNotNull(x);

			// The visitor gets the variable to differentiate by and walks the tree.
			var result = new ExpressionVisitDifferentiate(x).Visit(node);

			return result;
		}
	}
}
