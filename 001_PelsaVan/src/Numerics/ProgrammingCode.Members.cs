using System;
using System.Linq.Expressions;

namespace PelsaVan.Numerics {

    public partial class ProgrammingLambdaExpression<T, TD> {
        /// <summary>
        /// The recursive function as one lambda: the recursion argument of the defined lambda is
        /// bound to the compiled recursive delegate.
        /// </summary>
        private ProgrammingLambdaExpression(Tuple<TD, Expression<TD>, ParameterExpression> recursion)
            : this(System.Linq.Expressions.Expression.Lambda<TD>(
                PelsaVan.Linq.Expressions.Expression2.Replace(recursion.Item2.Body, recursion.Item3, System.Linq.Expressions.Expression.Constant(recursion.Item1, typeof(TD))),
                recursion.Item2.Parameters)) { }
    }
}
