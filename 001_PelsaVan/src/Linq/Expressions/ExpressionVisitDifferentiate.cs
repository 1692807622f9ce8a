/*
 * Builds the symbolic derivative of an expression tree with respect to the parameter _x. Each
 * Visit override returns the derivative of its node, and null stands for a zero derivative, which
 * the callers fold into their rules as a constant operand. Unary and binary nodes, and static or
 * instance method calls with one or two operands, go to the two Remake overloads. These classify
 * the node with ToFundamentalFunction, apply the matching calculus rule, and rebuild nodes of the
 * original kind through an update delegate. Nodes with no rule here are kept symbolic through
 * Differentiated.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.Linq.Expressions
{
	/// <summary>différentiel
	/// </summary>
	internal class ExpressionVisitDifferentiate : ExpressionVisitorSingle
	{
		/// <summary>
		/// The variable of differentiation; VisitParameter maps it to the constant 1.
		/// </summary>
		private readonly ParameterExpression _x;
		/// <summary>
		/// Expressions treated as depending on _x; their own derivative is left symbolic through
		/// Differentiated. An empty array makes every Any check false, so only _x counts.
		/// </summary>
		private readonly Expression[] _following;

		public ExpressionVisitDifferentiate(ParameterExpression x, params Expression[] following)
		{
			_x = x;
			_following = following;
		}

		public override Expression Visit(Expression node)
		{
			return base.Visit(node);
		}

		private bool ContainsParameter(Expression node)
		{
			// True when node holds _x or any of the _following expressions, as reported by
			// Contains.
			bool ret = node.Contains(_x) || _following.Any(e => node.Contains(e));
			return ret;
		}

		/// <summary>
		/// Fallback for nodes the overrides do not handle: a node that depends on x becomes its
		/// symbolic Differentiated form, otherwise null marks a zero derivative; both paths return
		/// false.
		/// </summary>
		protected override bool VisitChildren(ref Expression node)
		{
			if (ContainsParameter(node))
			{
				node = node.Differentiated(_x);
				return false;
			}

			node = null;
			return false;
		}

		protected override bool VisitChildrenObject(object node)
		{
			return false;
		}

		protected override Expression VisitUnary(UnaryExpression node)
		{
			// Remake gets the operand and its derivative; update rebuilds the same unary node
			// around a new operand, so -u gives -du.
			var ret = Remake(node, node.Operand, Visit(node.Operand), ex => node.Update(ex));
			return ret;
		}

		protected override Expression VisitBinary(BinaryExpression node)
		{
			// update keeps the node's operator and Conversion, so on a product update(dl, r)
			// yields dl * r.
			var ret = Remake(node, node.Left, node.Right, Visit(node.Left), Visit(node.Right), (l, r) => node.Update(l, node.Conversion, r));
			return ret;
		}

		protected override Expression VisitMethodCall(MethodCallExpression node)
		{
			// Calls are differentiated like operators: a static call's arguments are its operands,
			// while an instance call's target object is the left or only operand. Other argument
			// counts fall through to the base visitor.
			if (node.Method.IsStatic)
			{
				switch (node.Arguments.Count)
				{
					case 1:
						// One argument: handled as a unary function such as sin or sqrt, with the
						// rebuilt argument handed to Update through Cache().Repeat(1).
						return Remake(node, node.Arguments[0], Visit(node.Arguments[0]), ex => node.Update(node.Object, ex.Cache().Repeat(1)));
					case 2:
						// Two arguments: handled as a binary function such as power or a log with
						// a base, with the pair rebuilt into an argument array by
						// TypeInference.Array.
						return Remake(node, node.Arguments[0], node.Arguments[1], Visit(node.Arguments[0]), Visit(node.Arguments[1]), (l, r) => node.Update(node.Object, TypeInference.Array(new[] { l, r })));
				}
			}
			else
			{
				switch (node.Arguments.Count)
				{
					case 0:
						// The target object is the only operand.
						return Remake(node, node.Object, Visit(node.Object), ex => node.Update(ex, node.Arguments));
					case 1:
						// The target object is the left operand and the argument is the right.
						return Remake(node, node.Object, node.Arguments[0], Visit(node.Object), Visit(node.Arguments[0]), (l, r) => node.Update(l, r.Cache().Repeat(1)));
				}
			}

			return base.VisitMethodCall(node);
		}

		protected override Expression VisitParameter(ParameterExpression node)
		{
			// Identity, not structural equality: a different parameter object is not _x even if it
			// looks the same.
			if (ReferenceEquals(node, _x))
			{
				return 1.As(node);
			}
			// A matching following expression keeps its derivative symbolic; any other parameter
			// is a constant, so null.
			if (_following.Any(e => ReferenceEquals(node, e)))
			{
				return node.Differentiated(_x);
			}
			return null;
		}

		protected override Expression VisitConstant(ConstantExpression node)
		{
			// Constants, defaults and debug info have a zero derivative, signalled by null.
			return null;
		}

		protected override Expression VisitDefault(DefaultExpression node)
		{
			return null;
		}

		protected override Expression VisitDebugInfo(DebugInfoExpression node)
		{
			return null;
		}

		protected override Expression VisitConditional(ConditionalExpression node)
		{
			// With a test that does not depend on x, the chosen branch is fixed, so the derivative
			// is the same conditional over differentiated branches. A null branch derivative
			// becomes an explicit zero so both arms keep a value.
			if (!ContainsParameter(node.Test) && ContainsParameter(node))
			{
				var ret = node.Update(node.Test, Visit(node.IfTrue) ?? node.IfTrue.As(0), Visit(node.IfFalse) ?? node.IfFalse.As(0));
				return ret;
			}
			return base.VisitConditional(node);
		}

		protected override Expression VisitSwitch(SwitchExpression node)
		{
			// Same reasoning as for conditionals: a switch value free of x keeps the case
			// selection fixed.
			if (!ContainsParameter(node.SwitchValue) && ContainsParameter(node))
			{
				var ret = node.Update(node.SwitchValue, node.Cases.Select(VisitSwitchCase), Visit(node.DefaultBody) ?? node.DefaultBody.As(0));
				return ret;
			}
			return base.VisitSwitch(node);
		}

		protected override SwitchCase VisitSwitchCase(SwitchCase node)
		{
			// Test values are kept; only the body is differentiated, and null becomes zero.
			var ret = node.Update(node.TestValues, Visit(node.Body) ?? node.Body.As(0));
			return ret;
		}

		/// <summary>
		/// Binary rule selector: l and r are the operands, dl and dr their derivatives (null
		/// meaning zero), and update builds a node of the original kind from two operands. For l *
		/// r with dl = 1 and dr = null, the dl-only branch returns update(1, r), that is 1 * r.
		/// </summary>
		private Expression Remake(Expression original, Expression l, Expression r, Expression dl, Expression dr, Func<Expression, Expression, Expression> update)
		{
			// Both operands depend on x: sum, product, quotient and chain rules apply in full.
			if (dl != null && dr != null)
			{
				var f = original.ToFundamentalFunction();
				switch (f)
				{
					case FundamentalFunction.Add:
					case FundamentalFunction.Subtract:
						// d(l ± r) = dl ± dr, rebuilt with the same operator.
						return update(dl, dr);
					case FundamentalFunction.Multiply:
						//dl * r + l * dr
						return Expression2.Add(update(dl, r), update(l, dr));
					case FundamentalFunction.Divide:
						//dl / r - l * dr / r ^ 2
						return Expression2.Subtract(update(dl, r), Expression2.Multiply(l, update(dr, Expression2.Pow(r, 2))));
					case FundamentalFunction.Power:
						//(dr * ln(l) + r * dl / l) * original
						return Expression2.Multiply(Expression2.Add(Expression2.Multiply(dr, l.Ln()), Expression2.Divide(Expression2.Multiply(r, dl), l)), original);
					case FundamentalFunction.Log:
						//dl / (l * ln(r)) - ln(l) * dr / (r * (ln(r) ^ 2))
						return Expression2.Subtract(Expression2.Divide(dl, Expression2.Multiply(l, r.Ln())), Expression2.Divide(Expression2.Multiply(l.Ln(), dr), Expression2.Multiply(r, r.Ln().Pow(2))));
					case FundamentalFunction.LeftShift:
						//(dl / l + ln(2) * dr) * (l << r)
						return Expression2.Multiply(Expression2.Add(Expression2.Divide(dl, l), Expression2.Multiply(2.As(dr).Ln(), dr)), original);
					case FundamentalFunction.RightShift:
						//(dl / l - ln(2) * dr) * (l >> r)
						return Expression2.Multiply(Expression2.Subtract(Expression2.Divide(dl, l), Expression2.Multiply(2.As(dr).Ln(), dr)), original);
					case FundamentalFunction.Modulo:
					case FundamentalFunction.And:
					case FundamentalFunction.Or:
					case FundamentalFunction.ExclusiveOr:
					case FundamentalFunction.Coalesce:
					default:
						// No closed rule here, so the derivative stays symbolic.
						return original.Differentiated(_x);
				}
			}
			// Only the right operand depends on x, so l acts as a constant.
			if (dr != null)
			{
				// An assignment keeps the target l and assigns it dr.
				if (original.NodeType == ExpressionType.Assign)
				{
					//dr
					return update(l, dr);
				}
				var f = original.ToFundamentalFunction();
				switch (f)
				{
					case FundamentalFunction.Add:
						//0 + dr
						return dr;
					case FundamentalFunction.Subtract:
						//0 - dr
						return dr.Negate();
					case FundamentalFunction.Multiply:
					case FundamentalFunction.ExclusiveOr:
					case FundamentalFunction.Coalesce:
						//l * dr
						return update(l, dr);
					case FundamentalFunction.Divide:
						//-dr * l / r ^ 2
						return Expression2.Multiply(dr.Negate(), update(l, Expression2.Pow(r, 2)));
					case FundamentalFunction.LeftShift:
						//ln(2) * dr * (l << r)
						return Expression2.Multiply(Expression2.Multiply(2.As(dr).Ln(), dr), original);
					case FundamentalFunction.RightShift:
						//-ln(2) * dr * (l >> r)
						return Expression2.Multiply(Expression2.Multiply(2.As(dr).Ln().Negate(), dr), original);
					case FundamentalFunction.Power:
						//ln(l) * dr * original
						return Expression2.Multiply(Expression2.Multiply(l.Ln(), dr), original);
					case FundamentalFunction.Log:
						//-ln(l) * dr / (r * ln(r) ^ 2)
						return Expression2.Divide(Expression2.Multiply(l.Ln().Negate(), dr), Expression2.Multiply(r, r.Ln().Pow(2)));
					case FundamentalFunction.And:
						// And is given a zero derivative.
						return null;
					case FundamentalFunction.Modulo:
					case FundamentalFunction.Or:
					default:
						return original.Differentiated(_x);
				}
			}
			else if (dl != null)
			{
				// Only the left operand depends on x, so r acts as a constant. For l / r with dl =
				// 2 the result is update(2, r), that is 2 / r.
				var f = original.ToFundamentalFunction();
				switch (f)
				{
					case FundamentalFunction.Add:
					case FundamentalFunction.Subtract:
					case FundamentalFunction.Modulo:
						// Adding, subtracting or taking a modulo by a constant passes dl through
						// unchanged.
						return dl;
					case FundamentalFunction.Multiply:
					case FundamentalFunction.Divide:
					case FundamentalFunction.ExclusiveOr:
					case FundamentalFunction.Coalesce:
					case FundamentalFunction.LeftShift:
					case FundamentalFunction.RightShift:
						// update keeps the operator with r fixed, giving dl * r, dl / r or dl <<
						// r.
						return update(dl, r);
					case FundamentalFunction.Power:
						//r * dl * l ^ (r - 1)
						return Expression2.Multiply(Expression2.Multiply(r, dl), update(l, Expression2.Subtract(r, 1)));
					case FundamentalFunction.Log:
						//(dl / (l * ln(r)) => (dl / l) / ln(r)
						return Expression2.Divide(Expression2.Divide(dl, l), r.Ln());
					case FundamentalFunction.And:
						return null;
					case FundamentalFunction.Or:
					default:
						return original.Differentiated(_x);
				}
			}
			// Neither side depends on x, so the derivative is zero.
			return null;
		}

		/// <summary>
		/// Unary rule selector: ex is the operand, dex its derivative, and by the chain rule each
		/// outer derivative is multiplied by dex. A null dex returns null.
		/// </summary>
		private Expression Remake(Expression original, Expression ex, Expression dex, Func<Expression, Expression> update)
		{
			if (dex != null)
			{
				var f = original.ToFundamentalFunction();
				switch (f)
				{
					case FundamentalFunction.UnaryPlus:
					case FundamentalFunction.Negate:
					case FundamentalFunction.Not:
					case FundamentalFunction.OnesComplement:
						// Linear operators are applied straight to dex, so d(-u) = -du.
						return update(dex);
					case FundamentalFunction.Increment:
					case FundamentalFunction.Decrement:
					case FundamentalFunction.ErrorToZero:
						// These return dex unchanged.
						return dex;
					case FundamentalFunction.Exp:
						//dex * original
						return Expression2.Multiply(dex, original);
					case FundamentalFunction.Log:
						//dex / ex
						return Expression2.Divide(dex, ex);
					case FundamentalFunction.Sqrt:
						//dex / (2 * original)
						return Expression2.Divide(dex, Expression2.Multiply(2, original));
					case FundamentalFunction.Square:
						//2 * dex * ex
						return Expression2.Multiply(Expression2.Multiply(2, dex), ex);
					case FundamentalFunction.Abs:
						//dex * ex / |ex|
						return Expression2.Divide(Expression2.Multiply(dex, ex), original);
					case FundamentalFunction.Sin://cos(ex) * dex;
						return Expression2.Multiply(ex.Cos(), dex);
					case FundamentalFunction.Cos:
						//-sin(ex) * dex;
						return Expression2.Multiply(ex.Sin().Negate(), dex);
					case FundamentalFunction.Tan:
						//dex / (cos(ex) ^ 2);
						return Expression2.Divide(dex, ex.Cos().Pow(2));
					case FundamentalFunction.Asin:
						//dex / ((1 - ex ^ 2) ^ (1 / 2));
						return Expression2.Divide(dex, Expression2.Subtract(1, Expression2.Multiply(ex, ex)).Pow(1, 2));
					case FundamentalFunction.Acos:
						//-dex / ((1 - ex ^ 2) ^ (1 / 2));
						return Expression2.Divide(dex.Negate(), Expression2.Subtract(1, Expression2.Multiply(ex, ex)).Pow(1, 2));
					case FundamentalFunction.Atan:
						//dex / (1 + ex ^ 2);
						return Expression2.Divide(dex, Expression2.Add(1, Expression2.Multiply(ex, ex)));
					case FundamentalFunction.Sinh:
						//dex * (exp(ex) + exp(-ex)) / 2, that is dex * cosh(ex);
						return Expression2.Multiply(dex, Expression2.Divide(Expression2.Add(ex.Exp(), ex.Negate().Exp()), 2));
					case FundamentalFunction.Cosh:
						//dex * (exp(ex) - exp(-ex)) / 2, that is dex * sinh(ex);
						return Expression2.Multiply(dex, Expression2.Divide(Expression2.Subtract(ex.Exp(), ex.Negate().Exp()), 2));
					case FundamentalFunction.Tanh:
						//dex * (1 - original ^ 2)
						return Expression2.Multiply(dex, Expression2.Subtract(1, Expression2.Multiply(original, original)));
					default:
						// Functions without a rule stay symbolic through Differentiated.
						return original.Differentiated(_x);
				}
			}
			return null;
		}
	}
}
