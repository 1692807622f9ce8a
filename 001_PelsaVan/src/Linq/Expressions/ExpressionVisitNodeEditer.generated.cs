using System;
using System.Linq;
using PelsaVan;
using System.Linq.Expressions;

namespace PelsaVan.Linq.Expressions
{
        /// <summary>
        /// Rewrites unary Not nodes whose operator method is a ones-complement operator into
        /// OnesComplement nodes, so later code sees the node type that matches the call.
        /// </summary>
        internal class  ExpressionVisitNodeEditer:ExpressionVisitor 
    {
        protected override Expression VisitUnary(UnaryExpression  node)
        {
            // The name check is a substring match on the enum name, so any user operator method
            // whose name contains it is also rewritten. Nodes without a Method, and plain logical
            // or bitwise Not, pass through unchanged.
            if (node.NodeType == ExpressionType.Not && node.Method != null && node.Method.Name.Contains(ExpressionType.OnesComplement.ToString()))
            {
                // The operand is visited before rebuilding, so rewrites inside this subtree
                // are applied too.
                return Expression.OnesComplement(Visit(node.Operand), node.Method);
            }

            return base.VisitUnary(node);
        }
    }
}
