/*
 * Expression-tree visitors that search, collect or rewrite nodes. The searchers share one pattern.
 * VisitContains clears a found flag and walks the tree, and once Find sets the flag every later
 * Visit returns its node untouched, so the walk ends early. The item searchers also carry the
 * value that matched. The decomposers fill the DecomposedItems list. The rewriters do one of these
 * jobs: replace a node by identity, inline lambda invocations, fold non-public constructs or
 * Expression2.Const calls into constants, turn operator-like calls into unary or binary nodes, or
 * turn self-invocations in tail position into parameter reassignment inside a loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using System.ComponentModel;
using PelsaVan.Reflection;

namespace PelsaVan.Linq.Expressions
{
    public abstract partial class ExpressionVisitSearcher : ExpressionVisitor
    {
        /// <summary>
        /// Set by Find and cleared at the start of each VisitContains; while it is true, Visit
        /// stops descending.
        /// </summary>
        private bool _found;

        /// <summary>
        /// The static Equals and ReferenceEquals are redeclared only to hide them from editor
        /// completion; they forward to object's versions, and derived searchers that call
        /// ReferenceEquals unqualified get this one.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object? objA, object? objB)
            => object.Equals(objA, objB);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object? objA, object? objB)
            => object.ReferenceEquals(objA, objB);

        /// <summary>
        /// Instance Equals and GetHashCode are sealed so no derived searcher can change the
        /// inherited identity behaviour.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
            => base.Equals(obj);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
            => base.GetHashCode();

        /// <summary>
        /// The node is checked with Checker.ArgumentNotNull, and the flag is cleared before the
        /// walk so one visitor instance can be reused for many searches.
        /// </summary>
        public bool VisitContains(Expression node)
        {
            Checker.ArgumentNotNull(node);
            this._found = false;
            this.Visit(node);
            return this._found;
        }

        /// <summary>
        /// After a match every call returns its node as is, so nodes the base visitor has not
        /// reached yet are skipped and nothing is rewritten.
        /// </summary>
        public override Expression Visit(Expression node)
            => this._found ? node : base.Visit(node);

        /// <summary>
        /// Called by subclasses at a matching node; returning the node unchanged lets it serve as
        /// the visit result while the set flag ends the walk.
        /// </summary>
        protected T Find<T>(T node)
        {
            this._found = true;
            return node;
        }
    }

    public abstract partial class ExpressionVisitItemSearcher<T> : ExpressionVisitSearcher
    {
        /// <summary>
        /// Reset to default before each search, so a search without a match yields default.
        /// </summary>
        private T _found_item;

        protected ExpressionVisitItemSearcher() => this._found_item = default!;

        public bool VisitContains(Expression node, out T value)
        {
            this._found_item = default!;
            var result = this.VisitContains(node);
            value = this._found_item;
            return result;
        }

        /// <summary>
        /// The item is stored before the flag is set, so both describe the same match.
        /// </summary>
        protected TNode Find<TNode>(TNode node, T item)
        {
            this._found_item = item;
            return base.Find(node);
        }
    }

    /// <summary>
    /// Records every node passed to Visit, parent before its children, before the base visitor
    /// descends.
    /// </summary>
    class ExpressionVisitAllDecomposer : ExpressionVisitDecomposer<Expression>
    {
        public sealed override Expression Visit(Expression node)
        {
            this.DecomposedItems.AddLast(node);
            return base.Visit(node);
        }
    }

    /// <summary>
    /// Collects parameter occurrences in the visited tree, then drops those bound by a lambda
    /// inside that tree.
    /// </summary>
    class ExpressionVisitFreeParameterDecomposer : ExpressionVisitDecomposer<ParameterExpression>
    {
        protected sealed override Expression VisitParameter(ParameterExpression node)
        {
            this.DecomposedItems.AddLast(node);
            return base.VisitParameter(node);
        }

        protected sealed override Expression VisitLambda<T>(Expression<T> node)
        {
            // Remembers a position near the current end of the list before the lambda is visited,
            // as the starting point for the clean-up below.
            var last = this.DecomposedItems.Last.Previous ?? this.DecomposedItems.Last;
            base.VisitLambda(node);
            // Entries reached from that position whose value is one of this lambda's own
            // parameters are removed through TypeInference.Remove; the original node is returned
            // because this visitor only collects.
            foreach (var item in last.AfterAllItems())
                if (node.Parameters.Contains(item.Value))
                    TypeInference.Remove(item);
            return node;
        }
    }

    partial class ExpressionVisitMemberSearcher<T> : ExpressionVisitItemSearcher<T> where T : class
    {
        /// <summary>
        /// Maps a member to an item, or to null when the member does not match.
        /// </summary>
        private readonly Func<MemberInfo, T> _checker;

        public ExpressionVisitMemberSearcher(Func<MemberInfo?, T?> checker)
        {
            Checker.ArgumentNotNull(checker);
            this._checker = checker;
        }

        /// <summary>
        /// The member is tested before the children are visited, so an outer matching node wins
        /// over inner ones; a null member goes through IfNotNull instead of to the checker.
        /// </summary>
        public sealed override Expression Visit(Expression node)
        {
            var member = node.GetMember();
            var item = member.Cache().IfNotNull(this._checker).Cache();
            if (item != null)
                return this.Find(node, (T)item);
            return base.Visit(node);
        }
    }

    partial class ExpressionVisitMemberSearcherWithKey<T> : ExpressionVisitItemSearcher<T> where T : class
    {
        /// <summary>
        /// Like the member checker, but it also receives the node the member came from.
        /// </summary>
        private readonly Func<MemberInfo, Expression, T> _checker;

        public ExpressionVisitMemberSearcherWithKey(Func<MemberInfo?, Expression, T?> checker)
        {
            Checker.ArgumentNotNull(checker);
            this._checker = checker;
        }

        public sealed override Expression Visit(Expression node)
        {
            var member = node.GetMember();
            var item = member.Cache().IfNotNull(member => this._checker(member, node)).Cache();
            if (item != null)
                return this.Find(node, (T)item);
            return base.Visit(node);
        }
    }

    partial class ExpressionVisitExpressionSearcher : ExpressionVisitSearcher
    {
        /// <summary>
        /// Matched by reference, so a separately built but identical tree does not match.
        /// </summary>
        private readonly Expression _search_ex;

        public ExpressionVisitExpressionSearcher(Expression searchEx)
            => this._search_ex = searchEx;

        public override Expression Visit(Expression node)
            => ReferenceEquals(node, this._search_ex) ? this.Find(node) : base.Visit(node);
    }

    /// <summary>
    /// Flags the first non-public operator method, switch comparison, call, indexer, constructor or
    /// member, and any member-init, binding, dynamic or extension node regardless of access.
    /// </summary>
    class ExpressionVisitPrivateMemberSearcher : ExpressionVisitSearcher
    {
        protected sealed override Expression VisitBinary(BinaryExpression node)
        {
            // A null Method means a built-in operator; the default of true passed to IfNotNull
            // counts that case as public.
            var value = node.Method.Cache();
            if (!value.IfNotNull(method => method.IsPublicAccessLevel(), true))
                return this.Find(node);
            return base.VisitBinary(node);
        }

        protected sealed override Expression VisitUnary(UnaryExpression node)
        {
            var value = node.Method.Cache();
            if (!value.IfNotNull(method => method.IsPublicAccessLevel(), true))
                return this.Find(node);
            return base.VisitUnary(node);
        }

        protected sealed override Expression VisitSwitch(SwitchExpression node)
        {
            var value = node.Comparison.Cache();
            if (!value.IfNotNull(method => method.IsPublicAccessLevel(), true))
                return this.Find(node);
            return base.VisitSwitch(node);
        }

        protected sealed override Expression VisitMethodCall(MethodCallExpression node)
        {
            if (!node.Method.IsPublicAccessLevel())
                return this.Find(node);
            return base.VisitMethodCall(node);
        }

        protected sealed override Expression VisitIndex(IndexExpression node)
        {
            if (!node.Indexer.IsPublicAccessLevel())
                return this.Find(node);
            return base.VisitIndex(node);
        }

        protected sealed override Expression VisitNew(NewExpression node)
        {
            if (!node.Constructor.IsPublicAccessLevel())
                return this.Find(node);
            return base.VisitNew(node);
        }

        protected sealed override Expression VisitMember(MemberExpression node)
        {
            if (!node.Member.IsPublicAccessLevel())
                return this.Find(node);
            return base.VisitMember(node);
        }

        /// <summary>
        /// These node kinds are reported at once, so their contents are never inspected.
        /// </summary>
        protected sealed override Expression VisitMemberInit(MemberInitExpression node)
            => this.Find(node);

        protected sealed override MemberAssignment VisitMemberAssignment(MemberAssignment node)
            => this.Find(node);

        protected sealed override MemberBinding VisitMemberBinding(MemberBinding node)
            => this.Find(node);

        protected sealed override MemberListBinding VisitMemberListBinding(MemberListBinding node)
            => this.Find(node);

        protected sealed override MemberMemberBinding VisitMemberMemberBinding(MemberMemberBinding node)
            => this.Find(node);

        protected sealed override Expression VisitDynamic(DynamicExpression node)
            => this.Find(node);

        protected sealed override Expression VisitExtension(Expression node)
            => this.Find(node);
    }

    partial class ExpressionVisitorToPublicMembers : ExpressionVisitor
    {
        /// <summary>
        /// Reused for every subtree, since its VisitContains resets the flag on each call.
        /// </summary>
        private readonly ExpressionVisitPrivateMemberSearcher _private_member_searcher;
        /// <summary>
        /// Receives one log line per rewrite, showing the text before and after.
        /// </summary>
        private readonly System.IO.TextWriter _inform_change;
        /// <summary>
        /// Decides by node type whether a subtree may be replaced by a constant.
        /// </summary>
        private readonly Predicate<Type> _is_changable;

        public ExpressionVisitorToPublicMembers(System.IO.TextWriter informChange, Predicate<Type> isChangable)
        {
            this._private_member_searcher = new ExpressionVisitPrivateMemberSearcher();
            this._inform_change = informChange;
            this._is_changable = isChangable;
        }

        /// <summary>
        /// Children are rewritten first, so a parent is tested only after its inner parts are
        /// folded. A subtree becomes a constant through ToConst when its type passes the predicate,
        /// it contains a non-public construct and it has no free parameter, because a lambda
        /// parameter has no value at rewrite time. Example: in x =&gt; x.Id == holder.secret with a
        /// private field secret, holder.secret is folded if its type is accepted, but the
        /// comparison stays because it uses x.
        /// </summary>
        public sealed override Expression Visit(Expression node)
        {
            if (node == null)
                return node;
            node = base.Visit(node);
            if (this._is_changable(node.Type) && this._private_member_searcher.VisitContains(node) && !node.ContainsFreeParameter())
            {
                this._inform_change.Write("[" + node.ToProgrammingCodetionText() + "] " + node.GetMember().Cache().IfNotNull(member => member.GetDescription() + " ", ""));
                node = node.ToConst();
                this._inform_change.WriteLine(">>> [" + node.ToProgrammingCodetionText() + "]");
                return node;
            }
            return node;
        }

        protected sealed override Expression VisitMember(MemberExpression node)
        {
            if (node == null)
                return base.VisitMember(node);
            // Value-typed members are left to the general rule in Visit.
            if ((node.Type.IsInterface || node.Type.IsClass) && !node.ContainsFreeParameter())
            {
                // A reference-typed member without free parameters is evaluated here. If its value is null it is replaced
                // by a null constant of the same type, so the tree keeps its static type.
                if (node.ToValue() == null)
                {
                    var target = System.Linq.Expressions.Expression.Constant(null, node.Type);
                    this._inform_change.WriteLine("[" + node.ToProgrammingCodetionText() + "] " + node.GetMember().Cache().IfNotNull(member => member.GetDescription() + " ", "") + ">>> [" + target.ToProgrammingCodetionText() + "]");
                    return target;
                }
            }
            var result = base.VisitMember(node);
            return result;
        }
    }

    partial class ExpressionVisitReplacer : ExpressionVisitor
    {
        /// <summary>
        /// Compared by reference; the replacement is returned without further visiting, so
        /// occurrences of before inside after stay.
        /// </summary>
        private readonly Expression _before;
        private readonly Expression _after;

        public ExpressionVisitReplacer(Expression before, Expression after)
        {
            this._before = before;
            this._after = after;
        }

        public sealed override Expression Visit(Expression node)
            => ReferenceEquals(this._before, node) ? this._after : base.Visit(node);
    }

    class ExpressionVisitParameterReplacer : ExpressionVisitor
    {
        protected override Expression VisitInvocation(InvocationExpression node)
        {
            // Each argument and parameter pair from ZipKey is applied to the lambda body with
            // Expression2.Replace, and the resulting body replaces the invocation; neither the
            // arguments nor the new body are visited again.
            if (node.Expression is LambdaExpression lambder)
                return node.Arguments.ZipKey(lambder.Parameters).Aggregate(lambder.Body, (body, pair) => Expression2.Replace(body, pair.Key, pair.Value));
            var result = base.VisitInvocation(node);
            return result;
        }
    }

    partial class ExpressionVisitConstReplacer : ExpressionVisitor
    {
        /// <summary>
        /// Looked up once; the match below compares only name and declaring type, so a call to any
        /// Expression2 method with that name is replaced.
        /// </summary>
        private static readonly MethodInfo __method = typeof(Expression2).GetMethod(nameof(Expression2.Const));

        protected override System.Linq.Expressions.Expression VisitMethodCall(MethodCallExpression node)
        {
            // The first argument is evaluated through ToConst, and the call node is dropped; the
            // argument's subtree is not visited.
            if (node.Method.Name == __method.Name && node.Method.DeclaringType == __method.DeclaringType)
            {
                var constExpr = node.Arguments[0].ToConst();
                return constExpr;
            }
            var result = base.VisitMethodCall(node);
            return result;
        }
    }

    class ExpressionVisitOperationReplacer : ExpressionVisitor
    {
        protected override System.Linq.Expressions.Expression VisitMethodCall(MethodCallExpression node)
        {
            // Unary and binary kinds keep node.Method as the implementing method, so evaluation
            // still calls it; other calls are returned unchanged and their object and arguments
            // are not visited.
            var fundamental = node.ToFundamentalFunction();
            if (fundamental.IsUnary())
            {
                // The operand is the first argument when there is one; a call without arguments
                // uses its instance.
                var ex = System.Linq.Expressions.Expression.MakeUnary
                    (
                        fundamental.ToExpressionType(),
                        node.Arguments.Count > 0 ? node.Arguments[0] : node.Object!,
                        node.Type,
                        node.Method
                    );
                return ex;
            }
            else if (fundamental.IsBinary() || fundamental.IsBinaryBoolean() || fundamental.IsBinaryInt())
            {
                // With two arguments they become left and right, as for a static M(a, b);
                // otherwise the instance is left and the first argument right, as for a.M(b).
                var ex = System.Linq.Expressions.Expression.MakeBinary
                    (
                        fundamental.ToExpressionType(),
                        node.Arguments.Count >= 2 ? node.Arguments[0] : node.Object!,
                        node.Arguments.Count >= 2 ? node.Arguments[1] : node.Arguments[0],
                        false,
                        node.Method
                    );
                return ex;
            }
            return node;
        }
    }

    partial class ExpressionVisitTailCall : ExpressionVisitorSingle
    {
        /// <summary>
        /// Invoking this expression counts as a recursive self-call.
        /// </summary>
        private readonly Expression _call_target;
        private readonly System.Collections.ObjectModel.ReadOnlyCollection<ParameterExpression> _parameters;
        /// <summary>
        /// Typed with the lambda's return type and used both as the loop's break label and as the
        /// target of every Return built here.
        /// </summary>
        private readonly LabelTarget _return_label;
        /// <summary>
        /// Set when at least one self-call was rewritten.
        /// </summary>
        private bool _convert_invokation;

        private ExpressionVisitTailCall(LambdaExpression node, Expression callTarget)
        {
            Checker.ArgumentNotNull(node);
            Checker.ArgumentNotNull(callTarget);
            this._call_target = callTarget;
            this._parameters = node.Parameters;
            this._return_label = System.Linq.Expressions.Expression.Label(node.ReturnType, "return");
        }

        protected sealed override bool VisitChildren(ref Expression node)
            => false;

        protected sealed override bool VisitChildrenObject(object node)
            => false;

        /// <summary>
        /// A tail value leaves the loop through a Return to the break label. A rewritten self-call
        /// only reassigns the parameters and falls through to the end of the loop body, which
        /// starts the next iteration. When no self-call was rewritten, the original lambda is
        /// returned unchanged.
        /// </summary>
        public static LambdaExpression VisitStart(LambdaExpression node, Expression callTarget, string name)
        {
            var visitor = new ExpressionVisitTailCall(node, callTarget);
            var body = visitor.Visit(node.Body);
            if (!visitor._convert_invokation)
                return node;
            body = System.Linq.Expressions.Expression.Loop(body, visitor._return_label);
            var result = System.Linq.Expressions.Expression.Lambda(node.Type, body, name, true, node.Parameters);
            return result;
        }

        /// <summary>
        /// A null position becomes a valueless return, and an untouched subtree is wrapped in a
        /// Return carrying its value. A changed result, such as a rewritten self-call, is kept as
        /// it is.
        /// </summary>
        public Expression VisitToReturn(Expression node)
        {
            var result = base.Visit(node);
            if (node == null)
                return System.Linq.Expressions.Expression.Return(this._return_label);
            if (ReferenceEquals(result, node))
                result = System.Linq.Expressions.Expression.Return(this._return_label, result, node.Type);
            return result;
        }

        /// <summary>
        /// Self-calls are recognised with object.Equals on the invocation target.
        /// </summary>
        protected override Expression VisitInvocation(InvocationExpression node)
        {
            if (!Equals(node.Expression, this._call_target))
                return node;
            // An argument that is already the parameter at the same position needs no temp and
            // gets null. The other arguments are copied into temps before any parameter is
            // assigned, so arguments read the old values. Example: with parameters (a, b), f(b, a)
            // yields t0 = b, t1 = a, a = t0, b = t1; assigning directly would leave both
            // parameters holding the old b.
            var temps = node.Arguments.Select((arg, i) => ReferenceEquals(arg, this._parameters[i]) ? null : System.Linq.Expressions.Expression.Variable(this._parameters[i].Type)).ToArray();
            var exprs = node.Arguments.Select((arg, i) => temps[i] == null ? null : System.Linq.Expressions.Expression.Assign(temps[i], arg)).Concat(temps.Select((temp, i) => temp == null ? null : System.Linq.Expressions.Expression.Assign(this._parameters[i], temp))).Where().ToArray();
            this._convert_invokation = true;
            switch (exprs.Length)
            {
            // With no assignments the call passes the same arguments again, so an empty expression
            // just continues the loop.
            case 0: return System.Linq.Expressions.Expression.Empty();
            case 1: return exprs[0];
            default:
                var exWrap = System.Linq.Expressions.Expression.Block(temps.Where(), exprs);
                return exWrap;
            }
        }

        protected override Expression VisitBlock(BlockExpression node)
        {
            // Only the last expression of a block is in tail position.
            var index = node.Expressions.Count - 1;
            var last = this.VisitToReturn(node.Expressions[index]);
            if (ReferenceEquals(last, node.Expressions[index]))
                return node;
            var exprs = node.Expressions.Take(index);
            var vars = node.Variables.AsEnumerable();
            // A rewritten last step that is itself a block is merged into this one, adding its
            // variables and expressions, instead of being nested.
            if (last is BlockExpression lastBlock)
            {
                exprs = exprs.Concat(lastBlock.Expressions);
                vars = vars.Concat(lastBlock.Variables);
            }
            else
            {
                exprs = exprs.ConcatItem(last);
            }
            var result = System.Linq.Expressions.Expression.Block(vars, exprs);
            return result;
        }

        protected override Expression VisitLoop(LoopExpression node)
        {
            // Inside a loop the values carried by breaks out of it are what count as tail results,
            // so a separate visitor rewrites the gotos aimed at its break label.
            var result = new VisitLoopBreak(node, this).Visit(node);
            return result;
        }

        protected override Expression VisitConditional(ConditionalExpression node)
        {
            // The test is not in tail position; both branches are.
            var result = node.Update(node.Test, this.VisitToReturn(node.IfTrue), this.VisitToReturn(node.IfFalse));
            return result;
        }

        protected override Expression VisitSwitch(SwitchExpression node)
        {
            // Every case body and the default body are tail positions; a null default body becomes
            // a valueless return.
            var result = node.Update(node.SwitchValue, node.Cases.Select((@case) => @case.Update(@case.TestValues, this.VisitToReturn(@case.Body))), this.VisitToReturn(node.DefaultBody));
            return result;
        }

        protected override Expression VisitTry(TryExpression node)
        {
            // Body and handler bodies are each rewritten as tail positions; finally and fault are kept as they are.
            var result = node.Update(this.VisitToReturn(node.Body), node.Handlers.Select((@catch) => @catch.Update(@catch.Variable, @catch.Filter, this.VisitToReturn(@catch.Body))), node.Finally, node.Fault);
            return result;
        }

        partial class VisitLoopBreak : ExpressionVisitor
        {
            private readonly ExpressionVisitTailCall _owner;
            /// <summary>
            /// Gotos to any other label pass through the base visitor.
            /// </summary>
            private readonly LabelTarget _break;

            public VisitLoopBreak(LoopExpression node, ExpressionVisitTailCall owner)
            {
                this._owner = owner;
                this._break = node.BreakLabel;
            }

            protected override Expression VisitGoto(GotoExpression node)
            {
                if (ReferenceEquals(node.Target, this._break))
                {
                    // The goto's value is visited here first and then made a tail result by the
                    // owner, which replaces the goto itself.
                    var result = this._owner.VisitToReturn(this.Visit(node.Value));
                    return result;
                }
                else
                {
                    var result = base.VisitGoto(node);
                    return result;
                }
            }
        }
    }
}
