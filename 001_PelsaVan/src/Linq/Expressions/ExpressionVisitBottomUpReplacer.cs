/*
 * Base for top-down converters that force a subtree to one destination type, used by the bottom-up
 * replacer that owns and caches them. Each converter reaches the owner's parameter and label maps,
 * change hash and fault flag through forwarding members. ConvertTo gets a converter for another
 * type from the owner. The sealed Visit returns a node already of the destination type as it is.
 * Otherwise it visits the node and falls back to Expression.Convert; if the type still differs, it
 * raises the owner's fault and returns the original node.
 */
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using PelsaVan.Reflection;

namespace PelsaVan.Linq.Expressions
{
    partial class ExpressionVisitBottomUpReplacer
    {
        internal abstract partial class ExpressionVisitTopDownTypeConverterCore : ExpressionVisitor
        {
            private readonly Func<FundamentalFunction, Delegate> _get_delegate;
            private readonly ExpressionVisitBottomUpReplacer _owner;
            private readonly Type _to;

            protected Type Destination { get { return _to; } }
            protected ExpressionVisitBottomUpReplacer Owner { get { return _owner; } }
            public Delegate GetDelegate(FundamentalFunction operation) { return _get_delegate(operation); }
            protected Expression ConvertTo(Expression node, Type dest)
            {
                var item = _owner.GetTypeConverter(dest).Visit(node);
                return item;
            }
            protected int ChangeHash { get { return _owner.ChangeHash; } }
            protected ParameterExpression Remove(ParameterExpression parameter) { return _owner.Remove(parameter); }
            protected LabelTarget Remove(LabelTarget label) { return _owner.Remove(label); }
            protected ParameterExpression Add(ParameterExpression parameter, ParameterExpression newParameter)
            {
                var exp = _owner.Add(parameter, newParameter);
                return exp;
            }
            protected LabelTarget Add(LabelTarget label, LabelTarget newLabel)
            {
                var label_new = _owner.Add(label, newLabel);
                return label_new;
            }
            public sealed override Expression Visit(Expression node)
            {
                // A node already of the destination type is returned without visiting its
                // children.
                if (node == null || CheckConverted(node)) return node;
                var converted = base.Visit(node);
                if (!CheckConverted(converted)) converted = ExpressionValueConvert(converted);
                if (_owner.FaultToConvert || !CheckConverted(converted))
                {
                    _owner._missing = true;
                    return node;
                }
                return converted;
            }

            private bool CheckConverted(Expression node) { return node.Type == Destination; }
            private Expression ExpressionValueConvert(Expression node)
            {
                // Convert throws InvalidOperationException when no coercion exists; the node is
                // then returned as it is, and the type check in Visit records the fault.
                try { return Expression.Convert(node, Destination); }
                catch (InvalidOperationException) { }
                return node;
            }
        }
    }
}
