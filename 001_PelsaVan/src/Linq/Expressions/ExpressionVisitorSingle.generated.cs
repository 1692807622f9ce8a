/*
 * Extends the standard expression tree visitor with a per-node gate: before a node or node part
 * has its children visited, a subclass decides whether descent continues. Each expression overload
 * widens the node into an Expression local and asks VisitChildren; on false it returns that local,
 * which the subclass may have replaced, and the subtree below is skipped. Overloads for catch
 * blocks, element initializers, label targets, member bindings and switch cases ask
 * VisitChildrenObject instead, which can stop descent but not replace the part. On true each
 * overload defers to the base ExpressionVisitor, which visits the children and rebuilds the node
 * if any changed.
 */
using System;
using PelsaVan;
using System.Linq.Expressions;
using System.ComponentModel;

namespace PelsaVan.Linq.Expressions
{
    /// <summary>
    /// 表达式访问单元
    /// </summary>
     
    public abstract partial class ExpressionVisitorSingle:ExpressionVisitor 
    {
        /// <summary>
        /// Hides the static object.Equals from editor completion on this type and its subclasses
        /// while keeping the same result.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA,objB);
        }

        /// <summary>
        /// Same as the Equals above: delegates to object.ReferenceEquals and stays out of
        /// completion lists.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Sealed so no subclass can change equality; ExpressionVisitor inherits object equality,
        /// so two visitors are equal only when they are the same instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Sealed together with Equals so hashing and equality stay consistent in every subclass.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Decides whether the children of a node are visited. Returning false returns node, which
        /// may have been replaced, without visiting its children.
        /// </summary>
        protected abstract bool VisitChildren(ref Expression node);

        /// <summary>
        /// Decides whether the children of a part that is not an expression are visited.
        /// </summary>
        protected abstract bool VisitChildrenObject(object node);

        protected override Expression VisitBinary(BinaryExpression  node)
        {
            // The ref parameter of VisitChildren needs a variable of type Expression; node is
            // typed BinaryExpression and cannot be passed by ref as Expression, so it is widened
            // into a local first.
            var item = (Expression)node;
            // On false, whatever VisitChildren left in item is returned: the original node if
            // untouched, or a replacement; Left, Conversion and Right are then not visited.
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             // On true the base works on the original node, so a replacement written to item in
             // that case is not used; base visits Left, Conversion and Right and rebuilds only if
             // one of them changed.
             return base.VisitBinary(node);
            
        }

        protected override Expression VisitBlock(BlockExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitBlock(node);
            
        }

        protected override Expression VisitConditional(ConditionalExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitConditional(node);
            
        }

        /// <summary>
        /// Constants have no children and base returns the node as is, so only the false branch can
        /// substitute another expression for the constant.
        /// </summary>
        protected override Expression VisitConstant(ConstantExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitConstant(node);
            
        }

        protected override Expression VisitDebugInfo(DebugInfoExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitDebugInfo(node);
            
        }

        protected override Expression VisitDefault(DefaultExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitDefault(node);
            
        }

        protected override Expression VisitDynamic(DynamicExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitDynamic(node);
            
        }

		/// <summary>
		/// On true the base calls the extension node's own VisitChildren with this visitor, which
		/// throws for a node that cannot reduce.
		/// </summary>
		protected override Expression VisitExtension(Expression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitExtension(node);
            
        }

        protected override Expression VisitGoto(GotoExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitGoto(node);
            
        }

        protected override Expression VisitIndex(IndexExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitIndex(node);
            
        }

        protected override Expression VisitInvocation(InvocationExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitInvocation(node);
            
        }

        protected override Expression VisitLabel(LabelExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitLabel(node);
            
        }

		/// <summary>
		/// Generic over the delegate type so the base call keeps Expression&lt;T&gt;; on false the
		/// returned item may be any Expression, not necessarily a lambda.
		/// </summary>
		protected override Expression VisitLambda<T>(Expression<T>  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitLambda(node);
            
        }

        protected override Expression VisitListInit(ListInitExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitListInit(node);
            
        }

        protected override Expression VisitLoop(LoopExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitLoop(node);
            
        }

        protected override Expression VisitMember(MemberExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitMember(node);
            
        }

        protected override Expression VisitMemberInit(MemberInitExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitMemberInit(node);
            
        }

        /// <summary>
        /// On true base visits Object and then Arguments; returning false stops before either, so
        /// calls nested inside the arguments are never seen.
        /// </summary>
        protected override Expression VisitMethodCall(MethodCallExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitMethodCall(node);
            
        }

        protected override Expression VisitNew(NewExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitNew(node);
            
        }

        protected override Expression VisitNewArray(NewArrayExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitNewArray(node);
            
        }

        /// <summary>
        /// Parameters are leaves and base returns them unchanged, so only the false branch can swap
        /// a parameter for another expression.
        /// </summary>
        protected override Expression VisitParameter(ParameterExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitParameter(node);
            
        }

        protected override Expression VisitRuntimeVariables(RuntimeVariablesExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitRuntimeVariables(node);
            
        }

        

        protected override Expression VisitSwitch(SwitchExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitSwitch(node);
            
        }

        protected override Expression VisitTry(TryExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitTry(node);
            
        }

        protected override Expression VisitTypeBinary(TypeBinaryExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitTypeBinary(node);
            
        }

        

        /// <summary>
        /// On true base visits the Operand and rebuilds the unary node only if the operand changed.
        /// </summary>
        protected override Expression VisitUnary(UnaryExpression  node)
        {
            var item = (Expression)node;
            if(!this.VisitChildren(ref item))
            {
              return item;
            }

             return base.VisitUnary(node);
            
        }

        
        

        

		
        /// <summary>
        /// These non-expression parts get no ref, so they can be skipped here but never replaced;
        /// on false the catch block comes back with its variable, filter and body unvisited.
        /// </summary>
        protected override CatchBlock VisitCatchBlock(CatchBlock  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitCatchBlock(node);
        }

        /// <summary>
        /// On true base visits the Arguments of one initializer call inside a list initializer.
        /// </summary>
        protected override ElementInit VisitElementInit(ElementInit  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitElementInit(node);
        }

        /// <summary>
        /// Base returns the target unchanged, so both branches give the same value; the call still
        /// lets VisitChildrenObject see each label target that the goto, label and loop visits pass
        /// here.
        /// </summary>
        protected override LabelTarget VisitLabelTarget(LabelTarget  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitLabelTarget(node);
        }

        protected override MemberAssignment VisitMemberAssignment(MemberAssignment  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitMemberAssignment(node);
        }

        /// <summary>
        /// Base dispatches on BindingType to VisitMemberAssignment, VisitMemberMemberBinding or
        /// VisitMemberListBinding, so when this returns true VisitChildrenObject is asked again
        /// about the same binding in that overload.
        /// </summary>
        protected override MemberBinding VisitMemberBinding(MemberBinding  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitMemberBinding(node);
        }

        protected override MemberListBinding VisitMemberListBinding(MemberListBinding  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitMemberListBinding(node);
        }

        protected override MemberMemberBinding VisitMemberMemberBinding(MemberMemberBinding  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitMemberMemberBinding(node);
        }

        /// <summary>
        /// On true base visits the TestValues and then the Body of the case.
        /// </summary>
        protected override SwitchCase VisitSwitchCase(SwitchCase  node)
        {
            
            if(!this.VisitChildrenObject(node))
            {
              return node;
            }
            
            return base.VisitSwitchCase(node);
        }

        
    }
}
