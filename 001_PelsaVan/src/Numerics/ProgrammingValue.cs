/*
 * Wraps any expression of type T other than a parameter or lambda; every operator result is one of
 * these.
 */
using expr = System.Linq.Expressions.Expression;
namespace PelsaVan.Numerics
{
    /// <summary>
    /// 値を表す式木のラップです。
    /// </summary>
    /// <typeparam name="T">計算の型</typeparam>
    public class ProgrammingValue<T> : ProgrammingCode<T>
    {
        /// <summary>
        /// Parameter and lambda nodes are rejected because they have their own wrappers,
        /// ProgrammingParameter and ProgrammingLambdaExpression.
        /// </summary>
        internal ProgrammingValue(expr ex) : base(ex) { Checker.ArgumentTrue(!(ex is System.Linq.Expressions.ParameterExpression || ex is System.Linq.Expressions.LambdaExpression), 1 /* ex */); }
    }
}
