using System;
using System.Linq.Expressions;

namespace PelsaVan.Numerics {

    public abstract partial class ProgrammingCode {
        private readonly Expression _ex;
    }

    public partial class ProgrammingParameter<T> {
        private readonly ParameterExpression _ex;
    }

    public partial class ProgrammingLambdaExpression<T, TD> {
        private readonly Expression<TD> _ex;
        private TD _delegate;
        private bool _compiled;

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
