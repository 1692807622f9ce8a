/*
 * Builds typed wrappers around System.Linq.Expressions trees: ProgrammingValue<T> for general
 * nodes, ProgrammingParameter<T> for parameters and ProgrammingLambdaExpression for lambdas, all
 * used as ProgrammingCode<T>. FromExpression and FromLambdaExpression insist that a node's static
 * type equal T exactly, and their untyped forms reach the generic ones by reflection. The
 * ProgrammingCode overloads keep a C# lambda's body and tie its parameters to ProgrammingParameter
 * objects the caller can reuse. Call, Invoke, Item, Sum, Product and IF combine the Expression of
 * each wrapped argument into one new node, so nothing is evaluated until the tree is compiled and
 * run.
 */
namespace PelsaVan.Numerics {
    using System;
    using PelsaVan.Linq.Expressions;
    using System.Collections.Generic;
    using System.Linq;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using Expression = System.Linq.Expressions.Expression;

    public static class ProgramCoding {

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// The lambda's return type must equal T exactly: a lambda returning int is rejected when T
        /// is object.
        /// </summary>
        public static ProgrammingLambdaExpression<T, TD> FromLambdaExpression<T, TD>(Expression<TD> ex)
            where TD : class {

            ex.ArgumentNotNull();
            Checker.ArgumentTrue(ex.ReturnType == typeof(T));

            return new ProgrammingLambdaExpression<T, TD>(ex);
        }

        /// <summary>
        /// After the same exact type check, a ParameterExpression becomes a ProgrammingParameter, a
        /// LambdaExpression goes through the untyped FromLambdaExpression with its result cast by
        /// as, and any other node becomes a ProgrammingValue.
        /// </summary>
        public static ProgrammingCode<T> FromExpression<T>(Expression ex) {
            ex.ArgumentNotNull();
            Checker.ArgumentTrue(ex.Type == typeof(T));

            return ex.Cache().TypeSwitch<Expression, ProgrammingCode<T>>(null)
                    .Case((ParameterExpression cast) => new Numerics.ProgrammingParameter<T>(cast))
                    .Case((LambdaExpression cast) => FromLambdaExpression(cast) as ProgrammingCode<T>)
                    .Default(() => new Numerics.ProgrammingValue<T>(ex));
        }

        /// <summary>
        /// The untyped form of <see cref="FromLambdaExpression{T, TD}(Expression{TD})"/>: the result
        /// type and the delegate type are taken from the lambda.
        /// </summary>
        public static ProgrammingCode FromLambdaExpression(LambdaExpression ex) {
            ex.ArgumentNotNull();

            // The closed FromLambdaExpression<object, Action> delegate serves only to reach its
            // generic definition, which is closed over the lambda's return and delegate types, so
            // a Func<int, int> lambda calls FromLambdaExpression<int, Func<int, int>>; delegate
            // types are classes, so TD : class holds. An exception thrown inside reaches the
            // caller wrapped in TargetInvocationException.
            var method = new Func<Expression<Action>, ProgrammingLambdaExpression<object, Action>>(FromLambdaExpression<object, Action>)
                .Method.GetGenericMethodDefinition().MakeGenericMethod(ex.ReturnType, ex.Type);
            return (ProgrammingCode)method.Invoke(null, new object[] { ex });
        }

        /// <summary>
        /// The untyped form of <see cref="FromExpression{T}(Expression)"/>: the type is the
        /// expression's own static type.
        /// </summary>
        public static ProgrammingCode FromExpression(Expression ex) {
            ex.ArgumentNotNull();

            // Same reflection pattern closed over ex.Type, so Expression.Constant(2.5) calls
            // FromExpression<double> and its type check cannot fail.
            var method = new Func<Expression, ProgrammingCode<object>>(FromExpression<object>)
                .Method.GetGenericMethodDefinition().MakeGenericMethod(ex.Type);
            return (ProgrammingCode)method.Invoke(null, new object[] { ex });
        }

        public static ProgrammingValue<T> Value<T>(T value) {
            // Passing typeof(T) gives the constant the static type T rather than the runtime type
            // of value, so a derived instance or a null still passes FromExpression's exact type
            // check.
            return new Numerics.ProgrammingValue<T>(Expression.Constant(value, typeof(T)));
        }

        public static ProgrammingParameter<T> Parameter<T>(string name) {
            return new Numerics.ProgrammingParameter<T>(Expression.Parameter(typeof(T), name));
        }

        public static ProgrammingCode<TResult> ProgrammingCode<TResult>(Expression<Func<TResult>> ex) {
            // Only the body is kept and the surrounding parameterless lambda dropped, so () => a +
            // b gives the wrapper of the addition node.
            return FromExpression<TResult>(ex.Body);
        }

        public static ProgrammingCode<TResult> ProgrammingCode<T1, TResult>(Expression<Func<T1, TResult>> ex, ref ProgrammingParameter<T1> p1) {
            // p1 is a ref: a null is replaced by a parameter built from the lambda's own parameter
            // and handed back, so the caller can pass the same object to later calls. The body,
            // the lambda's parameter and p1's expression then go to Expression2.Replace before
            // FromExpression.
            p1 = p1 ?? new Numerics.ProgrammingParameter<T1>(ex.Parameters[0]);

            return FromExpression<TResult>(PelsaVan.Linq.Expressions.Expression2.Replace(ex.Body, ex.Parameters[0], p1.Expression));
        }

        public static ProgrammingCode<TResult> ProgrammingCode<T1, T2, TResult>(Expression<Func<T1, T2, TResult>> ex,
           ref ProgrammingParameter<T1> p1, ref ProgrammingParameter<T2> p2) {

            p1 = p1 ?? new Numerics.ProgrammingParameter<T1>(ex.Parameters[0]);
            p2 = p2 ?? new Numerics.ProgrammingParameter<T2>(ex.Parameters[1]);

            // The Replace calls nest, parameter 0 with p1 first and then parameter 1 with p2 on
            // that result; each ref is filled on its own, so a caller may supply p1 and leave p2
            // null.
            return FromExpression<TResult>(PelsaVan.Linq.Expressions.Expression2.Replace(
                PelsaVan.Linq.Expressions.Expression2.Replace(ex.Body, ex.Parameters[0], p1.Expression),
                ex.Parameters[1], p2.Expression));
        }

        public static ProgrammingCode<TResult> ProgrammingCode<T1, T2, T3, TResult>(Expression<Func<T1, T2, T3, TResult>> ex,
            ref ProgrammingParameter<T1> p1, ref ProgrammingParameter<T2> p2, ref ProgrammingParameter<T3> p3) {

            p1 = p1 ?? new Numerics.ProgrammingParameter<T1>(ex.Parameters[0]);
            p2 = p2 ?? new Numerics.ProgrammingParameter<T2>(ex.Parameters[1]);
            p3 = p3 ?? new Numerics.ProgrammingParameter<T3>(ex.Parameters[2]);

            return FromExpression<TResult>(PelsaVan.Linq.Expressions.Expression2.Replace(
                PelsaVan.Linq.Expressions.Expression2.Replace(PelsaVan.Linq.Expressions.Expression2.Replace(ex.Body,
                ex.Parameters[0], p1.Expression), ex.Parameters[1], p2.Expression), ex.Parameters[2], p3.Expression));
        }

        /// <summary>
        /// The definition receives a delegate of the same type as the result and returns the
        /// expression of the body lambda; tailCall goes to the constructor unchanged.
        /// </summary>
        public static ProgrammingLambdaExpression<TResult, Func<TResult>> RecursiveLambda<TResult>(Expression<
            Func<Func<TResult>, Expression<Func<TResult>>>> recursiveDefinition, bool tailCall = false) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<TResult>>(recursiveDefinition, tailCall);
        }

        public static ProgrammingLambdaExpression<TResult, Func<T1, TResult>> RecursiveLambda<T1, TResult>(
            Expression<Func<Func<T1, TResult>, Expression<Func<T1, TResult>>>> recursiveDefinition, bool tailCall = false) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<T1, TResult>>(recursiveDefinition, tailCall);
        }

        public static ProgrammingLambdaExpression<TResult, Func<T1, T2, TResult>> RecursiveLambda<T1, T2, TResult>(
            Expression<Func<Func<T1, T2, TResult>, Expression<Func<T1, T2, TResult>>>> recursiveDefinition, bool tailCall = false) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<T1, T2, TResult>>(recursiveDefinition, tailCall);
        }

        public static ProgrammingLambdaExpression<TResult, Func<T1, T2, T3, TResult>> RecursiveLambda<T1, T2, T3, TResult>(
            Expression<Func<Func<T1, T2, T3, TResult>, Expression<Func<T1, T2, T3, TResult>>>> recursiveDefinition, bool tailCall = false) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<T1, T2, T3, TResult>>(recursiveDefinition, tailCall);
        }

        /// <summary>
        /// These overloads make no runtime type check, unlike FromLambdaExpression; the
        /// Expression&lt;Func&lt;...&gt;&gt; parameter already fixes the return and delegate types
        /// at compile time.
        /// </summary>
        public static ProgrammingLambdaExpression<TResult, Func<TResult>> Lambda<TResult>(Expression<Func<TResult>> ex) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<TResult>>(ex);
        }

        public static ProgrammingLambdaExpression<TResult, Func<T1, TResult>> Lambda<T1, TResult>(
            Expression<Func<T1, TResult>> ex) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<T1, TResult>>(ex);
        }

        public static ProgrammingLambdaExpression<TResult, Func<T1, T2, TResult>> Lambda<T1, T2, TResult>(
            Expression<Func<T1, T2, TResult>> ex) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<T1, T2, TResult>>(ex);
        }

        public static ProgrammingLambdaExpression<TResult, Func<T1, T2, T3, TResult>> Lambda<T1, T2, T3, TResult>(
            Expression<Func<T1, T2, T3, TResult>> ex) {

            return new Numerics.ProgrammingLambdaExpression<TResult, Func<T1, T2, T3, TResult>>(ex);
        }

        /// <summary>
        /// Only the delegate's Method is kept and Expression.Call gets no instance, so the delegate
        /// must refer to a static method; for an instance method Expression.Call throws
        /// ArgumentException.
        /// </summary>
        public static ProgrammingValue<TResult> Call<TResult>(Func<TResult> ex) {
            return new Numerics.ProgrammingValue<TResult>(Expression.Call(ex.Method));
        }

        public static ProgrammingValue<TResult> Call<T1, TResult>(Func<T1, TResult> ex, ProgrammingCode<T1> p1) {
            return new Numerics.ProgrammingValue<TResult>(Expression.Call(ex.Method, p1.Expression));
        }

        public static ProgrammingValue<TResult> Call<T1, T2, TResult>(Func<T1, T2, TResult> ex, ProgrammingCode<T1> p1
            , ProgrammingCode<T2> p2) {

            return new Numerics.ProgrammingValue<TResult>(Expression.Call(ex.Method, p1.Expression, p2.Expression));
        }

        public static ProgrammingValue<TResult> Call<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> ex
            , ProgrammingCode<T1> p1, ProgrammingCode<T2> p2, ProgrammingCode<T3> p3) {

            return new Numerics.ProgrammingValue<TResult>(Expression.Call(ex.Method, p1.Expression, p2.Expression,
                p3.Expression));
        }

        public static ProgrammingValue<TResult> Invoke<TResult>(this ProgrammingCode<Func<TResult>> ProgrammingCode) {

            // Unlike Call, the delegate is itself a node of the tree, so Expression.Invoke applies
            // whatever delegate that code yields when run, with each argument's Expression in
            // order.
            return new Numerics.ProgrammingValue<TResult>(Expression.Invoke(ProgrammingCode.Expression));
        }

        public static ProgrammingValue<TResult> Invoke<T1, TResult>(this ProgrammingCode<Func<T1, TResult>> ProgrammingCode
                , ProgrammingCode<T1> p1) {

            return new Numerics.ProgrammingValue<TResult>(Expression.Invoke(ProgrammingCode.Expression, p1.Expression));
        }

        public static ProgrammingValue<TResult> Invoke<T1, T2, TResult>(this ProgrammingCode<Func<T1, T2, TResult>> ProgrammingCode
            , ProgrammingCode<T1> p1, ProgrammingCode<T2> p2) {

            return new Numerics.ProgrammingValue<TResult>(Expression.Invoke(ProgrammingCode.Expression,
                p1.Expression, p2.Expression));
        }

        public static ProgrammingValue<TResult> Invoke<T1, T2, T3, TResult>(this ProgrammingCode<Func<T1, T2, T3, TResult>> ProgrammingCode
            , ProgrammingCode<T1> p1, ProgrammingCode<T2> p2, ProgrammingCode<T3> p3) {

            return new Numerics.ProgrammingValue<TResult>(Expression.Invoke(ProgrammingCode.Expression,
                p1.Expression, p2.Expression, p3.Expression));
        }

        public static ProgrammingValue<T> Item<T>(this ProgrammingCode<T[]> array, ProgrammingCode<int> index) {
            // One index gives an array-access node; the two-index overload gives a call to the
            // multidimensional array's Get method, as Expression.ArrayIndex does for several
            // indexes.
            return new Numerics.ProgrammingValue<T>(Expression.ArrayIndex(array.Expression, index.Expression));
        }

        public static ProgrammingValue<T> Item<T>(this ProgrammingCode<T[,]> array
            , ProgrammingCode<int> i, ProgrammingCode<int> j) {

            return new Numerics.ProgrammingValue<T>(Expression.ArrayIndex(array.Expression, i.Expression,
                j.Expression));
        }

        public static ProgrammingValue<T> Sum<T>(this ProgrammingCode<IEnumerable<T>> items) {
            // Builds a call to Enumerable2.Sum<T> with items as its only argument; the sum is
            // computed only when the tree runs, and Product does the same with
            // Enumerable2.Product<T>.
            return Call(Enumerable2.Sum<T>, items);
        }

        public static ProgrammingValue<T> Product<T>(this ProgrammingCode<IEnumerable<T>> items) {
            return Call(Enumerable2.Product<T>, items);
        }

        public static ProgrammingCode<T> IF<T>(this ProgrammingCode<bool> check, ProgrammingCode<T> @true, ProgrammingCode<T> @false) {
            // When the tree runs Expression.Condition evaluates only the chosen branch, and both
            // branches must have the same type.
            return new ProgrammingValue<T>(Expression.Condition(check.Expression, @true.Expression, @false.Expression));
        }

        public static bool IsNull<T>(this ProgrammingCode<T> ProgrammingCode) {
            // The cast to object makes this a reference comparison that skips any == overload, and
            // as an extension method it can be called on a null receiver without throwing.
            return null == (object)ProgrammingCode;
        }
    }
}
