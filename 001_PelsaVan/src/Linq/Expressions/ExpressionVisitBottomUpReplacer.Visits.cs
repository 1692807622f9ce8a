/*
 * Rewrites an expression tree bottom-up after some of its nodes, parameters or labels have been
 * given replacements of a different type, rebuilding each parent so that it accepts the new child
 * types. Replacements are kept in three maps keyed by reference. Visit returns a registered
 * replacement for a whole expression at once, and parameters and labels are looked up in their own
 * maps. Each visit method compares the types of its visited children with the original ones. From
 * that it chooses a plain Update, a rebuild around a re-resolved member, or converting sibling
 * nodes through a per-type converter from GetTypeConverter. Those converters share the maps and
 * the fault flag through this owner; once the flag is set, visits return their input unchanged and
 * FaultToConvert reports that the rewrite could not be finished.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Linq.Expressions;
using PelsaVan.Reflection;

namespace PelsaVan.Linq.Expressions
{
    internal partial class ExpressionVisitBottomUpReplacer : ExpressionVisitor, IEqualityComparer<Expression>, IEqualityComparer<LabelTarget>
    {
        /// <summary>
        /// Fault flag shared with the converters. It is only ever set to true, so after the first
        /// failure every later Visit returns its input unchanged.
        /// </summary>
        private bool _missing;

        /// <summary>
        /// Callers read this after a rewrite; when it is true, the returned tree cannot be taken as
        /// fully converted.
        /// </summary>
        public bool FaultToConvert { get { return _missing; } }

        #region Equatable
        /// <summary>
        /// Together with the two Equals methods below, this is the comparer handed to the
        /// change-list dictionaries. Keys match by reference only, so two structurally equal
        /// expressions are separate entries.
        /// </summary>
        int IEqualityComparer<LabelTarget>.GetHashCode(LabelTarget obj)
        { return obj == null ? 0 : obj.GetHashCode(); }
        int IEqualityComparer<Expression>.GetHashCode(Expression obj)
        { return obj == null ? 0 : obj.GetHashCode(); }
        public bool Equals(LabelTarget x, LabelTarget y) { return object.ReferenceEquals(x, y); }
        public bool Equals(Expression x, Expression y) { return object.ReferenceEquals(x, y); }
        /// <summary>
        /// Compares result types by reference of the Type objects. Two nulls count as equal, so
        /// optional children such as a goto value or a finally block compare as unchanged when both
        /// are absent.
        /// </summary>
        public static bool TypeEquals(Expression x, Expression y)
        { return x == null ? y == null : object.ReferenceEquals(x.Type, y.Type); }
        /// <summary>
        /// Both sequences null counts as equal and exactly one null as different. Otherwise the
        /// items are paired by Zip, so only as many pairs as the shorter sequence has are compared.
        /// </summary>
        public static bool TypeEquals(IEnumerable<Expression> x, IEnumerable<Expression> y)
        { return x == null || y == null ? x == y : x.Zip(y, TypeEquals).All(); }
        #endregion // Equatable
        #region Change list
        private IDictionary<LabelTarget, LabelTarget> LabelChangeList { get { return _label_list; } }
        private IDictionary<Expression, Expression> ChangeList { get { return _exchange_list; } }
        private IDictionary<ParameterExpression, ParameterExpression> ParameterChangeList { get { return _parameter_list; } }
        /// <summary>
        /// Packs the parameter count into the upper bits and the label count into the low 16 bits.
        /// For example, 3 parameters and 2 labels give 3 &lt;&lt; 16 | 2 = 196610.
        /// </summary>
        private int ChangeHash { get { return _parameter_list.Count << 16 | _label_list.Count; } }
        /// <summary>
        /// Each Remove overload returns the mapped replacement and deletes the entry. When no
        /// mapping exists, it returns its argument unchanged.
        /// </summary>
        private LabelTarget Remove(LabelTarget label) { if (_label_list.ContainsKey(label)) { var item = label; label = _label_list[item]; _label_list.Remove(item); } return label; }
        private Expression Remove(Expression node) { if (_exchange_list.ContainsKey(node)) { var item = node; node = _exchange_list[item]; _exchange_list.Remove(item); } return node; }
        private ParameterExpression Remove(ParameterExpression parameter) { if (_parameter_list.ContainsKey(parameter)) { var item = parameter; parameter = _parameter_list[item]; _parameter_list.Remove(item); } return parameter; }

        /// <summary>Gets converted parameter expression. If the expression has not marked converted, returns new parameter expression.</summary>
        public ParameterExpression Add(ParameterExpression parameter, ParameterExpression newParameter)
        { if (_parameter_list.ContainsKey(parameter)) return _parameter_list[parameter]; _parameter_list.Add(parameter, newParameter); return newParameter; }
        /// <summary>
        /// The first registration wins: if the label is already mapped, the earlier replacement is
        /// returned and newLabel is discarded, just as with parameters.
        /// </summary>
        public LabelTarget Add(LabelTarget label, LabelTarget newLabel)
        { if (_label_list.ContainsKey(label)) return _label_list[label]; _label_list.Add(label, newLabel); return newLabel; }
        #endregion // Change list
        public ExpressionVisitTopDownTypeConverter GetTypeConverter(Type dest)
        {
            // Converters are cached per destination type and all get this replacer as owner, so
            // they read and write the same change lists and the same fault flag.
            Checker.ArgumentNotNull(dest, 1); if (!_type_converter.ContainsKey(dest)) _type_converter[dest] = new ExpressionVisitTopDownTypeConverter(dest, this); return _type_converter[dest];
        }

        private Dictionary<Type, ExpressionVisitTopDownTypeConverter> _type_converter;
        private Dictionary<LabelTarget, LabelTarget> _label_list;
        private Dictionary<Expression, Expression> _exchange_list;
        private Dictionary<ParameterExpression, ParameterExpression> _parameter_list;
        public ExpressionVisitBottomUpReplacer()
        {
            _type_converter = new Dictionary<Type, ExpressionVisitTopDownTypeConverter>();
            // Passing this as the comparer makes each map use the reference-identity Equals and
            // GetHashCode above.
            _label_list = new Dictionary<LabelTarget, LabelTarget>(this);
            _exchange_list = new Dictionary<Expression, Expression>(this);
            _parameter_list = new Dictionary<ParameterExpression, ParameterExpression>(this);
        }

        #region Visit base overloader
        /// <summary>
        /// Every child visit passes through here. A registered whole-expression replacement
        /// short-circuits the base dispatch, so the subtree beneath it is not visited.
        /// </summary>
        public override Expression Visit(Expression node)
        {
            // After a fault, nodes pass through unchanged so the enclosing methods can return
            // their original subtrees.
            if (FaultToConvert || node == null) return node;
            Expression replaced;
            if (_exchange_list.TryGetValue(node, out replaced)) return replaced;
            var visited = base.Visit(node);
            return visited;
        }
        #endregion
        #region Core operations
        /// <summary>Visits parameter if the parameter has been marked as converted.</summary>
        private ParameterExpression VisitParameterCore(ParameterExpression node)
        {
            ParameterExpression node_replaced;
            // An unmapped parameter comes back as the same instance, which the type comparisons
            // then treat as unchanged.
            return _parameter_list.TryGetValue(node, out node_replaced) ? node_replaced : node;
        }
        #endregion // Core operations

        #region Node checker
        protected override Expression VisitParameter(ParameterExpression node)
        {
            var replaced = VisitParameterCore(node);
            return replaced;
        }
        protected override LabelTarget VisitLabelTarget(LabelTarget node)
        {
            LabelTarget node_replaced;
            // A null target, as in a loop without a break label, passes through. Otherwise the
            // label map supplies the retyped label.
            return node != null && _label_list.TryGetValue(node, out node_replaced) ? node_replaced : node;
        }
        protected override Expression VisitGoto(GotoExpression node)
        {
            // GotoExpression: LabelTarget, Expression
            // Label: LabelTarget
            var target = VisitLabelTarget(node.Target);
            var value = Visit(node.Value);
            // A fault while visiting the value keeps the original goto.
            if (FaultToConvert) return node;
            // When the target label was not remapped and the value kept its type, the goto is
            // only updated with the visited value.
            if (Equals(target, node.Target) && TypeEquals(value, node.Value)) return node.Update(target, value);
            // A goto without a value is rebuilt with the remapped label alone.
            if (value != null && value.Type != target.Type) value = GetTypeConverter(target.Type).Visit(value);
            // Converting the value to the label type can raise the fault, in which case the
            // original goto is kept.
            if (FaultToConvert) return node;
            var restructed = node.Update(target, value);
            return restructed;
        }
        protected override Expression VisitLabel(LabelExpression node)
        {
            var label = VisitLabelTarget(node.Target);
            // If the label or the visited default value changed type, the default value is forced
            // to the label type.
            var value = Visit(node.DefaultValue);
            if (value != null && (label.Type != node.Type || !TypeEquals(value, node.DefaultValue))) value = GetTypeConverter(label.Type).Visit(value);
            // Converting the default value to the label type may have raised the fault, in which
            // case the original label expression is returned.
            if (FaultToConvert) return node;
            var converted = node.Update(label, value);
            return converted;
        }
        protected override Expression VisitLoop(LoopExpression node)
        {
            // node: Break, Continue, Body
            // visit each:
            //   each visit with definition of break and continue type
            //   if each break and continue type not equal definition,
            //   redefine them and visit these (break instead)
            var br = node.BreakLabel;
            // The loop below runs until the body type and the break label stop changing, because
            // each one can retype the other. Suppose the body type changes from int to long. The
            // break label is retyped to long and remembered. The next pass visits again, and if
            // visiting the label now yields a label other than the remembered one, the body is
            // converted to that label's type. The loop stops when a pass changes neither.
            var co = node.ContinueLabel;
            var bo = node.Body;
            var bo_visit = bo;
            var label_before = br;
            while (true)
            {
                br = VisitLabelTarget(br);
                co = VisitLabelTarget(co);
                bo = Visit(bo);
                // LoopExpression requires a void continue label, so a continue label that came
                // back typed is treated as a failure.
                if (FaultToConvert || (co != null && co.Type != typeof(void))) { _missing = true; return node; }
                // The body changed type, so the break label is converted to the body type. It is
                // remembered in label_before so a later pass can tell whether visiting it produced
                // yet another label.
                if (!TypeEquals(bo, bo_visit)) { bo_visit = bo; br = GetTypeConverter(bo.Type).VisitLabelTargetConvert(br); label_before = br; }
                else if (br != null && br != label_before) { label_before = br; bo = GetTypeConverter(br.Type).Visit(bo); bo_visit = bo; }
                else break;
            }
            // When the body type changed, a new loop is built from the final body and labels.
            // Otherwise Update returns the original node if nothing changed.
            if (!TypeEquals(bo, node.Body)) return Expression.Loop(bo, br, co);
            return node.Update(br, co, bo);
        }
        #endregion // Node visit
        #region For unconditional node
        protected override Expression VisitConditional(ConditionalExpression node)
        {
            // The branches are balanced. Whichever branch changed type, the other one is converted
            // to match, because Condition needs branches of equal type.
            var test_visit = Visit(node.Test);
            var true_visit = Visit(node.IfTrue);
            var false_visit = Visit(node.IfFalse);
            if (!TypeEquals(test_visit, node.Test))
            {
                // The test is cast back to its original type. Expression.Convert throws
                // InvalidOperationException when no conversion exists, and that becomes a fault.
                try { test_visit = Expression.Convert(test_visit, node.Test.Type); }
                catch (InvalidOperationException) { _missing = true; return node; }
            }
            // If both branches changed, the true branch's type wins and the false branch is
            // converted to it.
            if (!TypeEquals(true_visit, node.IfTrue))
            {
                false_visit = GetTypeConverter(true_visit.Type).Visit(false_visit);
                if (FaultToConvert) return node;
                var cond = Expression.Condition(test_visit, true_visit, false_visit);
                return cond;
            }
            else if (!TypeEquals(false_visit, node.IfFalse))
            {
                true_visit = GetTypeConverter(false_visit.Type).Visit(true_visit);
                if (FaultToConvert) return node;
                var cond = Expression.Condition(test_visit, true_visit, false_visit);
                return cond;
            }
            // Neither branch changed type, so the original conditional's type is still valid.
            var converted = node.Update(test_visit, true_visit, false_visit);
            return converted;
        }
        #endregion // For unconditional node
        #region Operator
        /// <summary>Check the node either basic operator or user operator.</summary>
        protected override Expression VisitBinary(BinaryExpression node)
        {
            // The node is mapped to a FundamentalFunction. IsBinary selects the operators that get
            // re-resolved through a converter delegate; other nodes go to the member branch or the
            // plain branch below.
            var function = node.ToFundamentalFunction();
            if (OperationInfoConverter.IsBinary(function))
            {
                var left = Visit(node.Left);
                var right = Visit(node.Right);
                var lt = !TypeEquals(left, node.Left);
                var rt = !TypeEquals(right, node.Right);
                if (!FaultToConvert && (lt || rt))
                {
                    // The left operand's new type takes precedence. For example, if the left side
                    // of a + b became long while b stayed int, both sides are converted to long.
                    var arg_type = lt ? left.Type : right.Type;
                    // The converter for the new type supplies a delegate for the operator. The
                    // delegate's public method then becomes the method that implements the rebuilt
                    // binary node.
                    var del = GetTypeConverter(arg_type).GetDelegate(function);
                    if (del != null)
                    {
                        left = GetTypeConverter(arg_type).Visit(left);
                        right = GetTypeConverter(arg_type).Visit(right);
                        if (!FaultToConvert)
                        {
                            var conv = Expression.MakeBinary(node.NodeType, left, right, node.IsLiftedToNull, del.GetPublicMethod());
                            return conv;
                        }
                    }
                }
                else if (!FaultToConvert)
                {
                    // Neither operand changed type, so the node is updated with the visited
                    // operands and its original conversion lambda.
                    var conv = node.Update(left, node.Conversion, right);
                    return conv;
                }
            }
            else if (node.Method != null)
            {
                // A user-defined operator is treated like a call to node.Method with the two
                // operands as arguments, so a changed operand type re-resolves the operator
                // method. A null from the template falls back to the original node.
                var converted = VisitMemberTemplate(node.Method, null, new[] { node.Left, node.Right }
                    , (method, instance, args) => Expression.MakeBinary(node.NodeType, args[0], args[1], node.IsLiftedToNull, method)
                    , (instance, args) => node.Update(args[0], null, args[1]))
                    ?? node;
                return converted;
            }
            else
            {
                // Any other operator, such as a comparison or an assignment, is updated only when
                // its operands keep their types.
                var left = Visit(node.Left);
                var right = Visit(node.Right);
                if (!FaultToConvert && TypeEquals(left, node.Left) && TypeEquals(right, node.Right)) return node.Update(left, node.Conversion, right);
            }
            // This point is reached when there is no delegate, the conversion failed, or an
            // operand of any other operator changed type.
            _missing = true;
            return node;
        }
        protected override Expression VisitUnary(UnaryExpression node)
        {
            var function = node.ToFundamentalFunction();
            // This mirrors VisitBinary for one operand: built-in operators are re-resolved through
            // a delegate on the operand's new type.
            if (OperationInfoConverter.IsUnary(function))
            {
                var value = Visit(node.Operand);
                if (!FaultToConvert && !TypeEquals(value, node.Operand))
                {
                    var del = GetTypeConverter(value.Type).GetDelegate(function);
                    if (del != null)
                    {
                        // The rebuilt node takes its result type from the operand's new type.
                        var conv = Expression.MakeUnary(node.NodeType, value, value.Type, del.GetPublicMethod());
                        return conv;
                    }
                }
                else if (!FaultToConvert)
                {
                    var conv = node.Update(value);
                    return conv;
                }
            }
            else if (node.Method != null)
            {
                // A user-defined unary operator is re-resolved like a one-argument call. The
                // rebuilt node takes its result type from the resolved method's return type.
                var converted = VisitMemberTemplate(node.Method, null, new[] { node.Operand }
                    , (method, instance, args) => Expression.MakeUnary(node.NodeType, args[0], method.ReturnType, method)
                    , (instance, args) => node.Update(args[0]))
                    ?? node;
                return converted;
            }
            else
            {
                // Any other operator, such as a conversion, is updated only when its operand keeps
                // its type.
                var value = Visit(node.Operand);
                if (!FaultToConvert && TypeEquals(value, node.Operand)) return node.Update(value);
            }
            // This is reached when no delegate exists, a conversion failed, or an operand of
            // another operator changed type.
            _missing = true;
            return node;
        }
        #endregion // Operator

        #region Member template
        /// <summary>
        /// Shared by calls, constructors, indexers, member access, element initializers and
        /// user-defined operators. It returns null on a fault and when there is no member and no
        /// fallback; callers then fall back with ?? to the original node. makeExpression builds a
        /// node around a re-resolved member, while updateExpression keeps the original member.
        /// </summary>
        private TResult VisitMemberTemplate<T, TResult>(T memberDefault, Expression instanceObject, IList<Expression> argumentsObject
            , Func<T, Expression, IList<Expression>, TResult> makeExpression
            , Func<Expression, IList<Expression>, TResult> updateExpression
            , Func<Expression, IList<Expression>, TResult> makeExpressionWithoutMember = null)
            where T : MemberInfo where TResult : class
        {
            var instance = instanceObject;
            var arguments = argumentsObject;
            var member = memberDefault;
            var instance_before = instance;
            var args_before = arguments;
            // On the first pass the _before values are the original children, so a subtree whose
            // types did not change breaks out at once and reaches updateExpression.
            while (true)
            {
                instance = Visit(instance);
                // Visit is applied to each argument; a null list, as in member access, stays null.
                arguments = arguments == null ? null : arguments.Select(Visit).ToArray();
                if (FaultToConvert) return null;
                // If the instance is not convertible, at initial, new type is `null` and the member is first registered,
                //   but a next member does not exist, `ChangeMemberType` throws an InvalidOperationException exception.
                // However `instance` and `arguments` are reached steady state.
                if (TypeEquals(instance, instance_before) && TypeEquals(arguments, args_before)) break;
                instance_before = instance;
                args_before = arguments;
                if (member != null)
                {
                    // For each slot, the new type is passed when it changed and null when it did
                    // not. For example, a call whose first of two arguments became long passes
                    // that long type and null for the second. A null result means no matching
                    // member exists.
                    member = member.ChangeMemberType(TypeEquals(instance, instanceObject) ? null : instance.Type, null
                        , arguments == null ? null : arguments.Zip(argumentsObject, (arg, from) => TypeEquals(arg, from) ? null : arg.Type).ToArray());
                    if (member == null) { _missing = true; return null; }
                    // The instance of an instance member is converted to the declaring type of the
                    // resolved member.
                    if (!member.IsStatic() && instance != null) instance = GetTypeConverter(member.DeclaringType).Visit(instance);
                }
                else
                {
                    // A null member, as for array indexing where Indexer is null, can only be
                    // rebuilt by the fallback builder.
                    if (makeExpressionWithoutMember == null) return null;
                    var without_member = makeExpressionWithoutMember(instance, arguments);
                    if (without_member == null) _missing = true;
                    return without_member;
                }
                // Arguments are converted to the resolved parameter types. This can change their
                // types again, so the loop visits once more until they are stable.
                if (arguments != null) arguments = arguments.Zip(member.GetParameterTypes()
                    , (arg, param) => GetTypeConverter(param).Visit(arg)).ToArray();
            }
            // A re-resolved member needs the factory; the original member can be kept through
            // Update.
            if (member != memberDefault) return makeExpression(member, instance, arguments);
            return updateExpression(instance, arguments);
        }
        #endregion // Member template

        #region For method calling
        /// <summary>
        /// A call re-resolves its method from the new types of the receiver and arguments.
        /// Expression.Call then builds the call on the retyped receiver.
        /// </summary>
        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            // node: Method ,Object ,Arguments
            // visit each member:
            //   if one of expression base is missing, modify member (TypeInfo method with expression type), visit arguments
            //   if size of arguments is different, convert
            var converted = VisitMemberTemplate(node.Method, node.Object, node.Arguments
                , (method, instance, args) => Expression.Call(instance, method, args)
                , (instance, args) => node.Update(instance, args)) ?? node;
            return converted;
        }
        protected override Expression VisitNew(NewExpression node)
        {
            // A NewExpression that lists Members, as anonymous-type constructions do, is not
            // retyped; it is recorded as a fault.
            if (node.Members != null && node.Members.Count > 0) { _missing = true; return node; }
            var converted = VisitMemberTemplate(node.Constructor, null, node.Arguments
                , (ctor, instance, args) => Expression.New(ctor, args)
                , (instance, args) => node.Update(args)) ?? node;
            return converted;
        }
        /// <summary>Visit indexer expression or array expressions.</summary>
        protected override Expression VisitIndex(IndexExpression node)
        {
            // For array indexing the fallback builds an ArrayAccess on the converted array; for a
            // property indexer the fallback yields null.
            var converted = VisitMemberTemplate(node.Indexer, node.Object, node.Arguments
                , (property, instance, args) => Expression.MakeIndex(instance, property, args)
                , (instance, args) => node.Update(instance, args)
                , (instance, args) => node.Indexer != null ? null : Expression.ArrayAccess(instance, args).ReturnAs<Expression>()) ?? node;
            return converted;
        }
        #endregion // For method calling
        #region Others expressions

        protected override Expression VisitMember(MemberExpression node)
        {
            // Member access has no argument list, so only the instance type can change which
            // member is resolved.
            var converted = VisitMemberTemplate(node.Member, node.Expression, null
                , (member, instance, args) => Expression.MakeMemberAccess(instance, member)
                , (instance, args) => node.Update(instance)) ?? node;
            return converted;
        }
        protected override ElementInit VisitElementInit(ElementInit node)
        {
            // The Add method of a collection initializer is re-resolved from the new types of its
            // arguments.
            var converted = VisitMemberTemplate(node.AddMethod, null, node.Arguments
                , (add, instance, args) => Expression.ElementInit(add, args)
                , (instance, args) => node.Update(args)) ?? node;
            return converted;
        }
        protected override MemberAssignment VisitMemberAssignment(MemberAssignment node)
        {
            var converted = Visit(node.Expression);
            if (FaultToConvert) return node;
            if (!TypeEquals(converted, node.Expression))
            {
                // The bound member is looked up with the new value type in the second slot and an
                // empty argument array. A null result is a fault.
                var member = node.Member.ChangeMemberType(null, converted.Type, new Type[] { });
                if (member != null) return Expression.Bind(member, converted);
                _missing = true; return node;
            }
            var updated = node.Update(converted);
            return updated;
        }
        /// <summary>Visit delegate-like object expression.</summary>
        protected override Expression VisitInvocation(InvocationExpression node)
        {
            // node: Expression, [Arguments]
            // reconstruct a delegate - first visit arguments and expression, second invert them, third visit each combined;
            //   -> after, reconstruct a parameter definition with arguments and expression visited-and-new type,
            //      * Expression and Invoke do not exchanged if order is third -> first visit expression,
            //        because arguments of the delegate can inference each type from expression type.
            //        if visit arguments -> visit type -> combine -> re-visit, second and third are semantically the same,
            //        therefore it enough only once executed. :)
            var arguments = node.Arguments.Select(Visit).ToArray();
            var node_visited = Visit(node.Expression);
            // A fault from visiting either the arguments or the callee keeps the original
            // invocation.
            if (FaultToConvert) return node;
            if (!TypeEquals(node_visited, node.Expression))
            {
                // When the callee changed type, its new delegate signature decides the argument
                // types. A parameter count that differs from the argument count is a fault.
                if (node_visited.Type.Inherits(typeof(Delegate)))
                {
                    var info = DelegateInfo.FromDelegateType(node_visited.Type);
                    if (info != null && arguments.Length == info.Parameters.Count)
                    {
                        // The original arguments, not the visited ones, are passed to the
                        // converters for the new parameter types.
                        arguments = node.Arguments.Zip(info.Parameters, (arg, param) => GetTypeConverter(param).Visit(arg)).ToArray();
                        if (!FaultToConvert) return Expression.Invoke(node_visited, arguments);
                    }
                }
                _missing = true; return node;
            }
            else if (!TypeEquals(arguments, node.Arguments))
            {
                // When only the arguments changed, a delegate type is requested for the node's
                // result type and the new argument types, and the callee is converted to it.
                var del = DelegateInfo.FromType(node.Type, arguments.Select(arg => arg.Type));
                if (del != null)
                {
                    node_visited = GetTypeConverter(del.Delegate).Visit(node_visited);
                    if (!FaultToConvert) return Expression.Invoke(node_visited, arguments);
                }
                _missing = true; return node;
            }
            // Neither the callee nor any argument changed type, so the invocation is updated in
            // place.
            var updated = node.Update(node_visited, arguments);
            return updated;
        }
        #endregion // Other expression
        #region Lambda
        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            var value = Visit(node.Body);
            // Parameters are only looked up in the parameter map, not visited. A lambda therefore
            // picks up retyped parameters registered earlier by converters.
            var args_visited = node.Parameters.Select(VisitParameterCore).ToArray();
            if (FaultToConvert) return node;
            else if (!TypeEquals(value, node.Body) || !TypeEquals(args_visited, node.Parameters))
            {
                // A changed body or parameter needs a new delegate type, requested from the body
                // type and the parameter types. If none is found, it is a fault.
                var del = DelegateInfo.FromType(value.Type, args_visited.Select(param => param.Type));
                if (del != null) return Expression.Lambda(del.Delegate, value, args_visited);
                _missing = true; return node;
            }
            var updated = node.Update(value, args_visited);
            return updated;
        }
        #endregion

        #region For arrays
        /// <summary>This is impossible to compatible all array assignments, because type of an array element is different, though CFA does not exists.</summary>
        protected override Expression VisitNewArray(NewArrayExpression node)
        {
            // for new array type compatibility, prepare a group of types combined with each expression arguments
            var expressions = node.Expressions.Select(Visit).ToArray();
            // A fault from visiting any element keeps the original array expression.
            if (FaultToConvert) return node;
            else if (!TypeEquals(expressions, node.Expressions))
            {
                // Only NewArrayInit is rebuilt; a NewArrayBounds whose bound expressions changed
                // type is a fault.
                if (node.NodeType == ExpressionType.NewArrayInit && node.Type.IsArray)
                {
                    // All elements are converted to their common base type, which becomes the
                    // element type of the array.
                    var type = expressions.Select(item => item.Type).GetCommonBaseType();
                    // Each element is converted through the converter for the common type, and a
                    // failed conversion raises the fault.
                    expressions = expressions.Select(GetTypeConverter(type).Visit).ToArray();
                    if (FaultToConvert) return node;
                    var converted = Expression.NewArrayInit(type, expressions);
                    return converted;
                }
                _missing = true; return node;
            }
            var updated = node.Update(expressions);
            return updated;
        }
        #endregion // For arrays

        #region Branch
        protected override Expression VisitSwitch(SwitchExpression node)
        {
            var value = Visit(node.SwitchValue);
            // The cases go through VisitSwitchCase, which visits their test values and bodies
            // through this visitor's Visit.
            var cases = node.Cases.Select(VisitSwitchCase).ToArray();
            var default_body = Visit(node.DefaultBody);

            if (FaultToConvert) return node;
            if (!TypeEquals(value, node.SwitchValue))
            {
                // A changed switch value makes each test value convert to the value's new type.
                // The bodies are handled in the next step.
                cases = cases.Select(@case => Expression.SwitchCase(@case.Body, @case.TestValues.Select(test => GetTypeConverter(value.Type).Visit(test)))).ToArray();
            }
            else if (!cases.Zip(node.Cases, (to, from) => TypeEquals(to.TestValues, from.TestValues)).All())
            {
                // Otherwise, when only test values changed, the switch value and all tests are
                // converted to the common base type of the test values.
                var test_type = cases.SelectMany(@case => @case.TestValues.Select(test => test.Type)).GetCommonBaseType();
                value = GetTypeConverter(test_type).Visit(value);
                cases = cases.Select(@case => Expression.SwitchCase(@case.Body, @case.TestValues.Select(test => GetTypeConverter(test_type).Visit(test)))).ToArray();
            }
            if (FaultToConvert) return node;
            if (!TypeEquals(default_body, node.DefaultBody) || !TypeEquals(cases.Select(@case => @case.Body), node.Cases.Select(@case => @case.Body)))
            {
                // When any body changed type, the default body and every case body are converted
                // to one common type taken from the case bodies and the default body.
                var new_type = cases.Select(@case => @case.Body).ConcatItem(default_body).Where().Select(ex => ex.Type).GetCommonBaseType();
                default_body = GetTypeConverter(new_type).Visit(default_body);
                cases = cases.Select(@case => Expression.SwitchCase(GetTypeConverter(new_type).Visit(@case.Body), @case.TestValues)).ToArray();
            }
            if (FaultToConvert) return node;
            // Switch is rebuilt when the value type or a non-void body type changed, because
            // Update keeps the original switch type.
            if (!TypeEquals(value, node.SwitchValue))
                return Expression.Switch(value, default_body, cases);
            // The switch value kept its type here, so the original comparison method can be passed
            // on to the new switch.
            if (node.Type != typeof(void) && (!TypeEquals(default_body, node.DefaultBody) || !TypeEquals(cases.Select(@case => @case.Body), node.Cases.Select(@case => @case.Body))))
                return Expression.Switch(value, default_body, node.Comparison, cases);
            // No type change needs a new switch type, so Update rebuilds the switch with the
            // visited value, cases and default body.
            return node.Update(value, cases, default_body);
        }
        #endregion // Branch

        #region Try
        protected override Expression VisitTry(TryExpression node)
        {
            var body = Visit(node.Body);
            var fault = Visit(node.Fault);
            var fin = Visit(node.Finally);
            // Handlers go through VisitCatchBlock, which visits their bodies through this visitor.
            var catchs = node.Handlers.Select(VisitCatchBlock).ToArray();
            if (FaultToConvert) return node;
            else if (!TypeEquals(body, node.Body) || !TypeEquals(fault, node.Fault) || !TypeEquals(fin, node.Finally)
                || !TypeEquals(catchs.Select(c => c.Body), node.Handlers.Select(c => c.Body)))
            {
                // The body, fault, finally and handler bodies are all converted to one common type
                // gathered from the parts that are present.
                var type = catchs.Select(c => c.Body).ConcatItem(body, fault, fin).Where()
                    .Select(ex => ex.Type).GetCommonBaseType();
                var converter = GetTypeConverter(type);
                body = converter.Visit(body);
                fault = converter.Visit(fault);
                fin = converter.Visit(fin);
                catchs = catchs.Select(c => Expression.Catch(c.Variable, converter.Visit(c.Body))).ToArray();
            }
            // Any conversion above may have raised the fault, in which case the original try is
            // returned.
            if (FaultToConvert) return node;
            // A void try or an unchanged body can go through Update. Otherwise MakeTry sets the
            // result type from the converted body.
            var converted = node.Type == typeof(void) || TypeEquals(body, node.Body) ? node.Update(body, catchs, fin, fault) : Expression.MakeTry(body.Type, body, fin, fault, catchs);
            return converted;
        }
        #endregion // Try
    }
}
