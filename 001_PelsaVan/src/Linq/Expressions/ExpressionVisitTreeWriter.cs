/*
 * Writes an indented text dump of an expression tree to a TextWriter while the standard
 * ExpressionVisitor walks it. Each override prints a blank guide line and one or more description
 * lines at the current header, then lets the base visitor recurse through Invoke. Invoke deepens
 * the header for the children and restores it afterwards. The header string is the only shared
 * state, so its length follows the recursion depth.
 */
using System.Linq.Expressions;
using PelsaVan.Reflection;
using System;
using System.IO;

namespace PelsaVan.Linq.Expressions {

	/// <summary>
	/// サンプルから丸コピ。 未成。
	/// </summary>
	/// 
	/// 
	internal partial class ExpressionVisitTreeWriter : ExpressionVisitor {
		/// <summary>
		/// Current line prefix, grown by _header_add once per nesting level; at depth 2 it is "   |
		/// |".
		/// </summary>
		private string _header;
		private readonly string _header_add;
		private readonly TextWriter _writer;


		public ExpressionVisitTreeWriter(TextWriter writer) {
			_header_add = "   |";
			_header = "";
			Checker.ArgumentNotNull(writer);
			_writer = writer;
		}
		public override Expression Visit(Expression node) {
			// Visit is also called for optional children that are absent, so null passes straight
			// through.
			if (node == null) return node;
			_writer.WriteLine(_header);
			_writer.Write(_header + "[" + node.ToProgrammingCodetionText() + "]");
			var member = ExpressionForDelegates.GetMember(node);
			if(member != null){
				_writer.Write(" " + member.GetDescription() + " = ");
				// Compiling throws InvalidOperationException when the node uses a parameter or
				// variable that this new lambda does not bind, such as a lambda parameter
				// referenced inside its body; that case prints a placeholder, and any other
				// failure prints its message instead.
				try{
					// The delegate type is derived from Func<object> and node.Type, so the
					// lambda's return type can match the body type that Expression.Lambda checks.
					LambdaExpression lambda = Expression.Lambda(typeof(Func<object>).ChangeGenerics(node.Type), node);
				Delegate compiled = lambda.Compile();
					_writer.Write(compiled.DynamicInvoke().Cache().IfNotNull( v => v.ToString(), "null"));
				} catch (InvalidOperationException) {
					_writer.Write("# VALUE UNDEFINED #");
				} catch (Exception ex) {
					_writer.Write(ex.Message);
				}
			}
			_writer.WriteLine();
			_writer.WriteLine(_header + ": " + node.NodeType + " / " + node.Type.ToTypeString() + " / " + node.GetType().ToTypeString());
			// Children are visited one header level deeper; the result is whatever node the base
			// visitor returns.
			var result = Invoke(() => base.Visit(node));
			return result;
		}

		/// <summary>
		/// Runs one recursive visit with the header extended by one level, then puts the saved
		/// header back so siblings print at the same depth.
		/// </summary>
		protected T Invoke<T>(Func<T> visit){
			var temp_header = _header;
			_header += _header_add;
			var result = visit();
			_header = temp_header;
			return result;
		}

		protected override CatchBlock VisitCatchBlock(CatchBlock node) {
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.GetType().ToTypeString() + " / " + node.Test.ToTypeString());
			var result = Invoke(() => base.VisitCatchBlock(node));
			return result;
		}
		
		protected override LabelTarget VisitLabelTarget(LabelTarget node) {
			// Loop break and continue labels are optional, and the base visitor can pass them here
			// as null.
			if (node == null) return node;
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.Type.ToTypeString() +" / "+ node.GetType().ToTypeString() +" / "+ node.Name);
			var result = Invoke(() => base.VisitLabelTarget(node));
			return result;
		}
		
		protected override SwitchCase VisitSwitchCase(SwitchCase node) {
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.GetType().ToTypeString() +" / "+node.TestValues);
			var result = Invoke(() => base.VisitSwitchCase(node));
			return result;
		}
		
		/// <summary>
		/// Dispatches on the binding's runtime type to the three overrides below so each kind
		/// prints its own line; sealed stops subclasses from replacing this dispatch.
		/// </summary>
		protected sealed override MemberBinding VisitMemberBinding(MemberBinding node) {
			var result = 
			node.Cache().TypeSwitch<MemberBinding, MemberBinding>(node).
			Case<MemberAssignment>( VisitMemberAssignment).
			Case<MemberListBinding>( VisitMemberListBinding).
			Case<MemberMemberBinding>( VisitMemberMemberBinding).
			Result;
			return result;
		}
		
		protected override MemberAssignment VisitMemberAssignment(MemberAssignment node) {
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.GetType().ToTypeString() + " / " + node.Member.Name);
			var result = Invoke(() => base.VisitMemberAssignment(node));
			return result;
		}
		
		protected override MemberListBinding VisitMemberListBinding(MemberListBinding node) {
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.GetType().ToTypeString() + " / " + node.Member.Name);
			var result = Invoke(() => base.VisitMemberListBinding(node));
			return result;
		}
		
		protected override MemberMemberBinding VisitMemberMemberBinding(MemberMemberBinding node) {
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.GetType().ToTypeString() + " / " + node.Member.Name);
			var result = Invoke(() => base.VisitMemberMemberBinding(node));
			return result;
		}
		
		protected override ElementInit VisitElementInit(ElementInit node) {
			_writer.WriteLine(_header);
			_writer.WriteLine(_header + node.GetType().ToTypeString() + " / " + node.AddMethod.Name);
			var result = Invoke(() => base.VisitElementInit(node));
			return result;
		}
	}	
}
