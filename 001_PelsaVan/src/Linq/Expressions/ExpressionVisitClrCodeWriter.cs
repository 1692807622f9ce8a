/*
 * Turns a LINQ expression tree into C#-style source text by walking it as an ExpressionVisitor and
 * sending keywords, names, types and values to a shared ClrCodeBuilder; the visit methods hand
 * back the nodes they receive rather than rewriting the tree. Two flags carry context down the
 * walk: _expects_return asks the next value-writing node to be preceded by a return keyword, and
 * _skip_parenthesis tells the next operator node whether to wrap itself in parentheses. Statement
 * positions such as block members, if branches, switch cases and try bodies go through
 * VisitStatement, operator operands go through Visit(node, owner), and arguments go through
 * ParenthesisInner delegates that the builder runs in place. Loops whose body starts or ends with
 * a conditional break are written as while, do-while or for statements, and breaks out of a loop
 * in return position become return statements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan;
using PelsaVan.Reflection;
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;

namespace PelsaVan.Linq.Expressions
{
	/// <summary>
	/// Documenting the Lamda-Expression for output as *.cs.
	/// </summary>
	internal partial class ExpressionVisitClrCodeWriter : ExpressionVisitor
	{
		/// <summary>
		/// Receives all written text; nested output is produced by passing delegates to its
		/// NextParenthesis, NextBlock and similar calls, which run them where the nested text
		/// belongs.
		/// </summary>
		private readonly ClrCodeBuilder _code;
		/// <summary>
		/// Set for a statement whose value is the result; the first value-writing visit consumes it
		/// through Returns, while blocks, conditionals, switches, try and loops pass it on to their
		/// last statement or branches instead.
		/// </summary>
		private bool _expects_return;
		private readonly ExpressionFormats _format;
		/// <summary>
		/// Break labels of loops met in return position; VisitGoto writes a jump to one of them as
		/// a return of its value, and VisitLoopCore removes the label once its loop is written.
		/// </summary>
		private readonly HashSet<LabelTarget> _return_labels;
		/// <summary>
		/// Read by WithParenthesis at the moment a node starts writing; child visits overwrite it,
		/// so each node must read it before visiting its operands.
		/// </summary>
		private bool _skip_parenthesis;

		internal ExpressionVisitClrCodeWriter (ClrCodeBuilder codeBuilder, ExpressionFormats format)
		{
			_return_labels = new HashSet<LabelTarget> ();
			_code = codeBuilder;
			_format = format;
		}

		/// <summary>
		/// Called first by value-writing visits, so the return keyword comes before the expression
		/// and is written at most once per statement.
		/// </summary>
		protected void Returns ()
		{
			if (_expects_return)
				_code.NextReturns ();
			_expects_return = false;
		}

		/// <summary>
		/// Visits through base.Visit so the sealed override cannot reset the flag; the node then
		/// writes without its own outer parentheses, as the builder supplies the surrounding
		/// brackets or separators. The flag is cleared afterward, not restored.
		/// </summary>
		protected Action ParenthesisInner (Expression node)
		{
			return delegate
			{
				_skip_parenthesis = true;
				base.Visit (node);
				_skip_parenthesis = false;
			};
		}

		/// <summary>
		/// Runs the writer bare when the current node is exempt from parentheses, otherwise lets
		/// the builder wrap its output in parentheses.
		/// </summary>
		protected void WithParenthesis (Action parenthesisInner)
		{
			if (_skip_parenthesis) {
				parenthesisInner ();
				return;
			}

			_code.NextParenthesis (parenthesisInner);
		}

		/// <summary>
		/// Visiting statements of specific expression.
		/// </summary>
		public void VisitStatement (Expression node, bool expectReturn)
		{
			// A statement stands alone, so its top operator needs no parentheses; base.Visit is
			// called directly because the sealed Visit would clear the flag again.
			_expects_return = expectReturn;
			_skip_parenthesis = true;
			base.Visit (node);
			// Both flags are cleared afterward so a return request that no node consumed does not
			// leak into the next statement.
			_expects_return = false;
			_skip_parenthesis = false;
		}

		public sealed override Expression Visit (Expression node)
		{
			// Any node reached through the plain Visit, such as a member's object or a lambda
			// body, is parenthesized when it is an operator.
			_skip_parenthesis = false;
			node = base.Visit (node);
			return node;
		}

		protected void Visit (Expression node, Expression owner)
		{
			// Example in fuzzy mode: in (a - b) - c the left Subtract shares its owner's level and
			// is not the Right operand, so it is written bare as a - b - c; in a - (b - c) the
			// child is the Right operand, so its parentheses stay.
			int node_level = Expression2.GetCombineLevel (node.NodeType);
			int owner_level = Expression2.GetCombineLevel (owner.NodeType);
			// Parentheses are dropped only in fuzzy mode, when the owner binds looser than the
			// child, or both share the same non-negative level and the child is not the right
			// operand of an owner other than + and *: x - (y - 1) is not x - y - 1. In strict tree
			// style every nested operator stays parenthesized.
			_skip_parenthesis = (IsFuzzyTree && (owner_level < node_level || owner_level == node_level && node_level >= 0
				&& (owner.NodeType == ExpressionType.Add || owner.NodeType == ExpressionType.Multiply || (owner as BinaryExpression)?.Right != node)));
			node = base.Visit (node);
		}

		protected virtual bool WriteSpecialBlock (BlockExpression node)
		{
			Checker.ArgumentNotNull (node, 1);
			// { loop }
			if (node.Expressions.Count == 2 && !_expects_return) {
				// Example: a block holding i = 0 followed by a loop that tests i < 10 first and
				// ends with i++ is handed to WriteSpecialLoop with i = 0 as prev.
				Expression next = node.Expressions [0];
				LoopExpression loop = node.Expressions [1] as LoopExpression;
				// The name test also accepts compound assignments such as AddAssign. The
				// definePrev flag is true only when the first expression is a plain Assign to a
				// variable of this block, so the type is written in front of it. A block with any
				// other variable is written plainly, since only the for form would declare it.
				if (loop != null && next.NodeType.ToString ().Contains (ExpressionType.Assign.ToString ())
					&& node.Variables.All (val => next.NodeType == ExpressionType.Assign && ((BinaryExpression)next).Left == val)) {
					// With an initializer only the for form can succeed; if it does not, false
					// goes back and VisitBlock writes the block normally, so the initializer is
					// not lost.
					return WriteSpecialLoop (loop, TypeInference.Cache (next).IfIs<BinaryExpression, bool> (cache => cache.NodeType == ExpressionType.Assign && node.Variables.Contains (cache.Left), false), ref next);
				}
			}
			return false;
		}

		protected bool WriteSpecialLoop (LoopExpression node)
		{
			// Called from VisitLoop with no initializer, so only the while and do-while forms can
			// result.
			Expression prev = null;
			return WriteSpecialLoop (node, false, ref prev);
		}

		protected virtual bool WriteSpecialLoop (LoopExpression node, bool definePrev, ref Expression prev)
		{
			Checker.ArgumentNotNull (node, 1);
			Expression check = null;
			Expression do_check = null;
			Expression continuation = null;
			BlockExpression body = node.Body as BlockExpression;
			LabelTarget _break = node.BreakLabel;

			// A loop without a break label, with a break that carries a value, or without a block
			// body cannot be rewritten. It falls through and returns false, and VisitLoop then
			// writes the raw loop form.
			if (_break != null && _break.Type == typeof (void) && body != null) {
				// Empty statements are skipped so a leading or trailing break test is found even
				// after a no-op.
				var body_exs = body.Expressions.Where (ex => !IsEmpty (ex));
				Expression break_test;
				// A leading break test: check receives the condition under which the loop goes on,
				// and break_test the branch that does not break, which stays in the body. Example:
				// if (i < 10) {} else break; gives check i < 10 and an empty branch.
				if (GetBreak (body_exs.FirstOrDefault () as ConditionalExpression, _break, out check, out break_test)) {
					body_exs = body_exs.Skip (1).ConcatInFirst (break_test);
					// The last statement is taken as the for increment only when an initializer
					// was given and the break label is not one written as return.
					if (prev != null && !_return_labels.Contains (node.BreakLabel)) {
						// remains in if
						continuation = body_exs.LastOrDefault ();
						body_exs = body_exs.Take (body_exs.Count () - 1);
					}
				}
				else if (GetBreak (body_exs.LastOrDefault () as ConditionalExpression, _break, out do_check, out break_test)) {
					// A trailing break test makes a do-while: the test is dropped and its
					// non-breaking branch appended to the body.
					body_exs = body_exs.Take (body_exs.Count () - 1).ConcatItem (break_test);
				}
				// The block is rebuilt with the same variables; filtering again removes an empty
				// non-breaking branch, and the fallback Empty keeps at least one expression, which
				// Expression.Block requires.
				body = Expression.Block (body.Variables, body_exs.Where (ex => !IsEmpty (ex)).DefaultIfEmpty (Expression.Empty ()));
			}

			if (check != null && body != null && (prev == null || continuation != null)) {
				if (prev != null && continuation != null) {
					// For form: prev becomes the first clause, with its type in front when
					// definePrev is set, giving a header shaped like for (int i = 0; i < 10; i++).
					var prev_def = ParenthesisInner (prev);
					if (definePrev) {
						var original = prev_def;
						var type = prev.Type;
						prev_def = delegate {
							_code.NextItem (type);
							original ();
						};
					}
					_code.NextItem ("for ").NextParenthesis (" ;", prev_def, ParenthesisInner (check), ParenthesisInner (continuation)).EndDefinition ();
				}
				else {
					_code.NextItem ("while ").NextParenthesis (ParenthesisInner (check)).EndDefinition ();
					prev = null;
				}
				Visit (body);
				return true;
			}

			// do-while
			else if (do_check != null && body != null && prev == null) {
				_code.NextItem ("do");
				Visit (body);
				_code.NextItem ("while ").NextParenthesis (ParenthesisInner (do_check)).EndStatement ();
				prev = null;
				return true;
			}
			prev = null;
			return false;
		}

		/// <summary>
		/// Matches a conditional with a boolean test where one branch is a goto to the given break
		/// label. breakTest gets the condition under which the loop continues, negated when the
		/// true branch breaks, and nonBreak the other branch. Example: if (done) break; gives !done
		/// and the empty else part.
		/// </summary>
		static bool GetBreak (ConditionalExpression check, LabelTarget _break, out Expression breakTest, out Expression nonBreak)
		{
			if (check != null && check.Test.Type == typeof (bool)) {
				GotoExpression ifTrue = check.IfTrue as GotoExpression;
				GotoExpression ifFalse = check.IfFalse as GotoExpression;
				if (ifTrue != null && Object.ReferenceEquals (ifTrue.Target, _break)) {
					breakTest = Expression.Not (check.Test);
					nonBreak = check.IfFalse;
					return true;
				}
				if (ifFalse != null && Object.ReferenceEquals (ifFalse.Target, _break)) {
					breakTest = check.Test;
					nonBreak = check.IfTrue;
					return true;
				}
			}
			breakTest = null;
			nonBreak = null;
			return false;
		}

		/// <summary>
		/// A void default, or a block whose parts are all empty, counts as empty, so a block with
		/// no expressions is empty too.
		/// </summary>
		protected static bool IsEmpty (Expression node)
		{

			return TypeInference
				.TypeSwitch (
					TypeInference.Cache (node),
					node == null)
				.Case <DefaultExpression> (cast => node.Type == typeof (void))
				.Case <BlockExpression> (cast => cast.Expressions.All (IsEmpty))
				.Result;
		}

		/// <summary>
		/// True when the CodeStylePower flag is absent; VisitBinary then writes Power as an
		/// operator, and only with the flag set is a static power method written as a call.
		/// </summary>
		protected bool IsProgrammingCodeStylePower { 
			get {
				return (_format & ExpressionFormats.CodeStylePower) == 0;
			}
		}

		/// <summary>
		/// True unless StrictTreeStyle is set; only then may Visit(node, owner) drop parentheses.
		/// </summary>
		protected bool IsFuzzyTree { 
			get {
				return (_format & ExpressionFormats.StrictTreeStyle) == 0;
			}
		}

		// ========================== Visiting ==========================

		protected sealed override Expression VisitUnary (UnaryExpression node)
		{
			// Convert becomes a cast written as (Type) joined to its operand; TypeAs writes the
			// operand, the operator and the type; any other unary operator writes its prefix, the
			// operand and, for postfix forms, its suffix.
			Returns ();
			if (node.NodeType == ExpressionType.TypeAs) {
				WithParenthesis (delegate {
					Visit (node.Operand, node);
					_code.NextItem (node.NodeType, true).NextItem (node.Type);
				});
			}
			else if (node.NodeType == ExpressionType.Convert) {
				WithParenthesis (delegate {
					_code.NextParenthesis (delegate {
						_code.NextItem (node.Type);
					});
					// Drops the separator after the cast so the operand follows the closing
					// parenthesis directly.
					_code.SkipSeparatorWriting (1);
					Visit (node.Operand, node);
				});
			}
			else {
				WithParenthesis (delegate {
					var type = node.NodeType;
					// Expression.Not on a non-bool operand is a bitwise complement, so it is
					// written as the complement operator instead.
					if (type == ExpressionType.Not && node.Type != typeof (bool))
						type = ExpressionType.OnesComplement;

					// Only a written prefix is joined to the operand, so "return x++" keeps its space.
					_code.NextItem (type, true).SkipSeparatorWriting (_code.GetItemText (type, true) == null ? 0 : 1);
					Visit (node.Operand, node);
					switch (node.NodeType) {
					// A postfix operator and ".Length" are written after the operand. Every other
					// unary form is written as a prefix.
					case ExpressionType.PostIncrementAssign:
					case ExpressionType.PostDecrementAssign:
					case ExpressionType.ArrayLength:
						_code.NextItem (node.NodeType, false);
						break;
					}
				});
			}
			return node;
		}

		protected sealed override Expression VisitBinary (BinaryExpression node)
		{
			// With CodeStylePower set, Power with a static method becomes a call on the method's
			// declaring type with both operands as arguments; ArrayIndex writes the left operand,
			// then the right one inside the index brackets, never parenthesized as a whole; other
			// binaries write left, operator, right.
			Returns ();
			if (!IsProgrammingCodeStylePower && node.NodeType == ExpressionType.Power && node.Method != null && node.Method.IsStatic) {
				_code.NextItem (node.Method.DeclaringType).NextRef (node.Method, new Expression [] { node.Left, node.Right }.Select (ParenthesisInner).ToArray ());
			}
			else if (node.NodeType == ExpressionType.ArrayIndex) {
				Visit (node.Left, node);
				_code.NextParenthesis (_code.GetItemText (node.NodeType, true), _code.GetItemText (node.NodeType, false), delegate {
					Visit (node.Right, node);
				});
			}
			else {
				WithParenthesis (delegate {
					Visit (node.Left, node);
					_code.NextItem (node.NodeType, true);
					Visit (node.Right, node);
				});
			}
			return node;
		}

		protected override Expression VisitTypeBinary (TypeBinaryExpression node)
		{
			// The operand is written, then the operator text and the tested type.
			Returns ();
			WithParenthesis (delegate {
				Visit (node.Expression, node);
				_code.NextItem (node.NodeType, true).NextItem (node.TypeOperand);
			});
			return node;
		}

		protected sealed override Expression VisitBlock (BlockExpression node)
		{
			// A block without expressions writes only the builder's empty block.
			if (node.Expressions.Count == 0) {
				_code.NextBlock (null);
			}
			else if (!WriteSpecialBlock (node)) {
				// The return request is taken from the block itself and given only to its last
				// expression; variables are declared first, one Type name statement each.
				bool returns = _expects_return;
				_expects_return = false;
				_code.NextBlock (delegate {
					foreach (var val in node.Variables) {
						_code.NextItem (val.Type).NextItem (val.Name).EndStatement ();
					}
					foreach (var bex in node.Expressions.Indexed ()) {
						VisitStatement (bex.Element, returns && bex.Index == node.Expressions.Count - 1);
						_code.EndStatement ();
					}
				});
			}
			return node;
		}

		protected sealed override Expression VisitConditional (ConditionalExpression node)
		{
			// A valued conditional is written as a ternary; a void one becomes an if statement
			// whose branches both inherit the return request, and whose else part is left out when
			// absent or empty.
			if (node.Type != typeof (void)) {
				Returns ();
				WithParenthesis (delegate {
					Visit (node.Test, node);
					_code.NextItem (node.NodeType, true);
					Visit (node.IfTrue, node);
					_code.NextItem (node.NodeType, false);
					Visit (node.IfFalse, node);
				});
			}
			else {
				bool returns = _expects_return;
				_expects_return = false;
				_code.NextIf (ParenthesisInner (node.Test),
					delegate { VisitStatement (node.IfTrue, returns); },
					node.IfFalse == null || IsEmpty (node.IfFalse) ? null :

					(Action)delegate { VisitStatement (node.IfFalse, returns); });
			}
			return node;
		}

		protected sealed override Expression VisitConstant (ConstantExpression node)
		{
			Returns ();
			_code.NextValue (node.Value);
			return node;
		}

		protected sealed override Expression VisitDefault (DefaultExpression node)
		{
			// A void default writes nothing and leaves the return request for a later node.
			if (node.Type != typeof (void)) {
				Returns ();
				_code.NextDefaultValue (node.Type);
			}
			return node;
		}

		protected sealed override Expression VisitIndex (IndexExpression node)
		{
			Returns ();
			// For a static indexer Object is null, so base visiting writes nothing and the
			// declaring type is written in its place.
			Visit (node.Object);
			if (node.Object == null)
				_code.NextItem (node.Indexer.DeclaringType);
			// An array element access has no indexer property, so only the brackets follow.
			if (node.Indexer != null)
				_code.NextRef ().NextItem (node.Indexer.Name);
			_code.NextParenthesis ("[", "]", node.Arguments.Select (ParenthesisInner).ToArray ());
			return node;
		}

		protected sealed override Expression VisitInvocation (InvocationExpression node)
		{
			Returns ();
			Visit (node.Expression);
			// Arguments follow the invoked expression with no separator, as in f(x).
			_code.SkipSeparatorWriting (1).NextParenthesis (node.Arguments.Select (ParenthesisInner).ToArray ());
			return node;
		}

		protected sealed override Expression VisitLabel (LabelExpression node)
		{
			// The label is written as a definition line; its default value is not written.
			_code.NextItem (node.Target.Name).NextItem (node.NodeType, true).EndDefinition ();
			Returns ();
			return node;
		}

		protected sealed override Expression VisitLambda<T> (Expression<T> node)
		{
			Returns ();
			// Parameters are written as Type name pairs inside parentheses, then the lambda
			// operator and the body; NextConvert is given the delegate type along with this
			// writer.
			_code.NextConvert (node.Type, delegate {
				_code.NextParenthesis (node.Parameters.Select (param => TypeInference.Action (
							delegate {
								_code.NextItem (param.Type);
								Visit (param);
							}
						)).ToArray ()).NextItem (node.NodeType, true);
				Visit (node.Body);
			});
			return node;
		}

		protected sealed override Expression VisitLoop (LoopExpression node)
		{
			// Falls back to the raw loop keyword and body when no while, do-while or for shape is
			// found.
			VisitLoopCore (node, delegate {
				if (!WriteSpecialLoop (node)) {
					_code.NextItem (node.NodeType, true);
					Visit (node.Body);
				}
			});
			return node;
		}

		protected void VisitLoopCore (LoopExpression node, Action core)
		{
			// In return position the loop itself writes no return; its break label is registered
			// instead, so each break out of it is written as return with the break value.
			if (_expects_return) {
				if (node.BreakLabel != null)
					_return_labels.Add (node.BreakLabel);
				_expects_return = false;
			}
			core ();
			if (node.BreakLabel != null)
				_return_labels.Remove (node.BreakLabel);
		}

		protected sealed override Expression VisitMember (MemberExpression node)
		{
			Returns ();
			// An instance member on a constant of a non-public type is written as a bare name; a
			// static member is prefixed with its declaring type.
			if (node.Expression != null && node.Expression.NodeType == ExpressionType.Constant && !node.Expression.Type.IsPublicAccessLevel ())
				_code.NextItem (node.Member.Name);
			else {
				Visit (node.Expression);
				if (node.Expression == null)
					_code.NextItem (node.Member.DeclaringType);
				_code.NextRef ().NextItem (node.Member.Name);
			}
			return node;
		}

		protected sealed override Expression VisitMethodCall (MethodCallExpression node)
		{
			Returns ();
			var args = node.Arguments.AsEnumerable ();
			// The receiver is the instance, the first argument of an extension method, or the
			// declaring type for other static calls; NextRef then writes the member access and the
			// remaining arguments.
			if (node.Object != null) {
				Visit (node.Object);
			}
			else if (node.Method.IsExtension ()) {
				Visit (args.FirstOrDefault ());
				args = args.Skip (1);
			}
			else {
				_code.NextItem (node.Method.DeclaringType);
			}

			_code.NextRef (node.Method, args.Select (arg => ParenthesisInner (arg)).ToArray ());

			return node;
		}

		protected sealed override Expression VisitNew (NewExpression node)
		{
			Returns ();

			// A type whose name starts with <> is written as an object initializer new { ... },
			// pairing each argument with the constructor parameter at the same position.
			if (node.Constructor != null && node.Type.Name.StartsWith ("<>")) {
				ParameterInfo [] parameters = node.Constructor.GetParameters ();
				_code.NextItem (node.NodeType, true).NextParenthesis ("{", "}", node.Arguments.Select ((arg, i) => TypeInference.Action (
					delegate {
						MemberInfo member = ExpressionForDelegates.GetMember (arg);
						// skip_member holds when the argument reads a field or non-indexed
						// property with the parameter's type and name, e.g. x.Name for parameter
						// Name, so the Name = prefix can be left out.
						bool skip_member = !(arg.Type != parameters [i].ParameterType) && !(member == null) && !(member.Name != parameters [i].Name)
							&& (TypeInference.Cache (member).IfIs<PropertyInfo, bool> (prop => prop.GetIndexParameters ().Length == 0, true)
								|| member is FieldInfo);

						// A parameter argument carrying the parameter's name, like id for id, also
						// needs no prefix.
						if (!skip_member && TypeInference.Cache (arg).IfIs<ParameterExpression, bool> (param => param.Name != parameters [i].Name, true))
							_code.NextItem (parameters [i].Name).NextAssignment ();

						// On a type mismatch the argument is cast to the parameter type, as in
						// (long)(count).
						if (arg.Type != parameters [i].ParameterType) {
							_code.NextParenthesis (TypeInference.Action (
								delegate {
									_code.NextItem (parameters [i].ParameterType);
								}
							)).SkipSeparatorWriting (1).NextParenthesis (ParenthesisInner (arg));
						}
						else
							Visit (arg);
					})).ToArray ());
			}
			else {
				// Any other constructor call is written as new Type(args).
				_code.NextItem (node.NodeType, true).NextItem (node.Type).SkipSeparatorWriting (1).NextParenthesis (node.Arguments.Select (ParenthesisInner).ToArray ());
			}
			return node;
		}

		protected sealed override Expression VisitNewArray (NewArrayExpression node)
		{
			Returns ();
			_code.NextItem (node.NodeType, true);
			switch (node.NodeType) {
			case ExpressionType.NewArrayBounds:
				// The sizes follow the innermost element type and a jagged element's own
				// brackets follow the sizes, as in "new int[3][]".
				Type element = node.Type.GetElementType (), inner = element;
				while (inner.IsArray)
					inner = inner.GetElementType ();
				_code.NextItem (inner).SkipSeparatorWriting (1).NextParenthesis ("[", "]", node.Expressions.Select (ParenthesisInner).ToArray ());
				for (; element.IsArray; element = element.GetElementType ())
					_code.SkipSeparatorWriting (1).NextItem ("[" + ','.Repeat (element.GetArrayRank () - 1) + "]");
				break;
			case ExpressionType.NewArrayInit:
				// node.Type is the array type itself, so this yields new T[] { ... }.
				_code.NextItem (node.Type).NextParenthesis ("{", "}", node.Expressions.Select (ParenthesisInner).ToArray ());
				break;
			}
			return node;
		}

		protected sealed override Expression VisitParameter (ParameterExpression node)
		{
			Returns ();
			_code.NextItem (node.Name);
			return node;
		}

		protected sealed override Expression VisitSwitch (SwitchExpression node)
		{
			bool returns = this._expects_return;
			_expects_return = false;
			// Each test value gets its own case label line, and cases are separated by a blank
			// line; the return request goes to each case body and the default, and while it is set
			// no break is written after a body.
			_code.NextItem (node.NodeType, true).NextParenthesis (ParenthesisInner (node.SwitchValue)).NextBlock (delegate {
				foreach (var case_block in node.Cases.Indexed ()) {
					if (case_block.Index > 0)
						_code.NextLine ();
					foreach (var test_ex in case_block.Element.TestValues) {
						_code.NextItem ("case ");
						ParenthesisInner (test_ex) ();
						_code.SkipSeparatorWriting (1).NextItem (":").EndDefinition ();
					}
					_code.NextIndentedStatements (delegate {
						VisitStatement (case_block.Element.Body, returns);
						if (!returns)
							_code.EndStatement ().NextItem ("break").EndStatement ();
					});
				}

				if (node.DefaultBody != null) {
					_code
						 .NextLine ()
						 .NextItem ("default")
						 .NextItem (":")
						 .EndDefinition ().NextIndentedStatements (delegate {
						 VisitStatement (node.DefaultBody, returns);
						 if (!returns)
							 _code.EndStatement ().NextItem ("break").EndStatement ();
						 });
				}
			});
			return node;
		}

		protected sealed override Expression VisitTry (TryExpression node)
		{
			// The try body and every catch body inherit the return request.
			bool returns = this._expects_return;
			_expects_return = false;
			_code.NextItem (node.NodeType, true).NextBlock (delegate {
				VisitStatement (node.Body, returns);
			});
			foreach (CatchBlock catch_block in node.Handlers) {
				_code.NextItem ("catch").NextParenthesis (delegate {
					_code.NextItem (catch_block.Test);
					// A catch without a variable visits null, which writes nothing, leaving only
					// the caught type.
					Visit (catch_block.Variable);
				}).NextBlock (delegate {
					VisitStatement (catch_block.Body, returns);
				});
			}
			// The fault and finally bodies give no value, so they never return.
			VisitedFault (node.Fault, false);
			if (node.Finally != null) {
				_code.NextItem ("finally").NextBlock (delegate {
					VisitStatement (node.Finally, false);
				});
			}
			return node;
		}

		protected sealed override LabelTarget VisitLabelTarget (LabelTarget node)
		{
			// Returned untouched so base traversal emits nothing; the owning visit methods write
			// these parts themselves.
			return node;
		}

		protected sealed override SwitchCase VisitSwitchCase (SwitchCase node)
		{
			return node;
		}

		protected sealed override CatchBlock VisitCatchBlock (CatchBlock node)
		{
			return node;
		}

		protected virtual void VisitedFault (Expression fault, bool expectsReturn)
		{
			// The fault body is written as a catch of Exception, preceded by a fault comment.
			if (fault != null) {
				_code
					.NextComment ("fault")
					.NextItem ("catch").NextParenthesis (delegate {
					_code.NextItem (typeof (Exception));
				}).NextBlock (delegate {
					VisitStatement (fault, expectsReturn);
					// A fault handler does not catch: the exception goes on after it.
					_code.EndStatement ().NextItem ("throw").EndStatement ();
				});
			}
		}

		protected override Expression VisitDebugInfo (DebugInfoExpression node)
		{
			// Node kinds with no C# form here are written as a comment holding their ToString
			// text.
			this._code.NextComment (node.ToString ());
			return node;
		}

		protected override Expression VisitDynamic (DynamicExpression node)
		{
			this._code.NextComment (node.ToString ());
			return node;
		}

		protected override Expression VisitExtension (Expression node)
		{
			this._code.NextComment (node.ToString ());
			return node;
		}

		protected override Expression VisitRuntimeVariables (RuntimeVariablesExpression node)
		{
			this._code.NextComment (node.ToString ());
			return node;
		}

		protected override Expression VisitGoto (GotoExpression node)
		{
			// A jump to a registered return label is written as return with the jump's value; no
			// statement end is added here.
			if (_return_labels.Contains (node.Target)) {
				_code.NextReturns ();
				Visit (node.Value);
				return node;
			}

			switch (node.Kind) {
			case GotoExpressionKind.Goto:
				_code.NextItem (node.NodeType, true).NextItem (node.Target.Name);
				break;
			case GotoExpressionKind.Break:
			case GotoExpressionKind.Continue:
				// Break and continue take their keyword from the kind name in lower case and write
				// no target label.
				_code.NextItem (node.Kind.ToString ().ToLower ());
				break;
			case GotoExpressionKind.Return:
				_code.NextItem (node.Kind.ToString ().ToLower ());
				// The returned value follows the keyword without parentheses; a null value writes
				// nothing.
				ParenthesisInner (node.Value) ();
				break;
			}

			_code.EndStatement ();

			return node;
		}

		protected sealed override Expression VisitListInit (ListInitExpression node)
		{
			Returns ();
			// Writes the constructor call, then the initializers in braces, e.g. new List<int>() {
			// 1, 2 }.
			Visit (node.NewExpression);
			VisitMembersBinding (node.Initializers, node);
			return node;
		}

		protected sealed override Expression VisitMemberInit (MemberInitExpression node)
		{
			Returns ();
			Visit (node.NewExpression);
			VisitMembersBinding (node.Bindings);
			return node;
		}

		protected sealed override MemberBinding VisitMemberBinding (MemberBinding node)
		{
			// Each binding starts with Member =, then dispatches on its kind: an assignment writes
			// the value, a list binding its element initializers and a member binding a nested
			// brace list.
			_code.NextItem (node.Member.Name).NextAssignment ();
			return TypeInference
				.TypeSwitch (
					TypeInference.Cache (node),
					node)
				.Case <MemberAssignment> (VisitMemberAssignment)
				.Case <MemberListBinding> (VisitMemberListBinding)
				.Case <MemberMemberBinding> (VisitMemberMemberBinding)
				.Result;
		}

		protected sealed override MemberListBinding VisitMemberListBinding (MemberListBinding node)

		{
			VisitMembersBinding (node.Initializers, node);
			return node;
		}

		protected sealed override MemberMemberBinding VisitMemberMemberBinding (MemberMemberBinding node)
		{
			VisitMembersBinding (node.Bindings);
			return node;
		}

		protected sealed override MemberAssignment VisitMemberAssignment (MemberAssignment node)
		{
			Visit (node.Expression);
			return node;
		}

		protected override ElementInit VisitElementInit (ElementInit node)
		{
			// A single-argument initializer, as in a list, is written bare; several arguments, as
			// for a dictionary Add, go in braces like { key, value }.
			if (node.Arguments.Count == 1) {
				Visit (node.Arguments [0]);
			}
			else {
				_code.NextParenthesis ("{", "}", node.Arguments.Select (
					arg => TypeInference.Action (
						delegate {
							Visit (arg);
						})).ToArray ());
			}
			return node;
		}

		// ========================== Extend Methods ==========================

		protected virtual void VisitMembersBinding (IEnumerable<MemberBinding> nodes)
		{
			// Member bindings form a brace list, each written through VisitMemberBinding.
			_code.NextParenthesis ("{", "}", nodes.Select (bind => TypeInference.Action (
						delegate {
							VisitMemberBinding (bind);
						}
					)).ToArray ());
		}

		protected virtual void VisitMembersBinding (IEnumerable<ElementInit> nodes, object owner)
		{
			// Element initializers likewise form a brace list, each written through
			// VisitElementInit.
			_code.NextParenthesis ("{", "}", nodes.Select (init => TypeInference.Action (
						delegate {
							VisitElementInit (init);
						}
					)).ToArray ());
		}
	}
}
