/*
 * Wraps a typed Expression<TD> so it can be combined like any ProgrammingCode<TD> and compiled on
 * demand. The constructors check that the lambda's return type is T and its type is TD, and the
 * static constructor checks that TD is a delegate type. Function compiles the lambda once on first
 * read and caches the delegate, and Body rewraps the lambda body as ProgrammingCode<T>.
 */
using System;
using PelsaVan.Linq.Expressions;
using System.Linq.Expressions;
using expr = System.Linq.Expressions.Expression;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// ラムダ式のラッパーです。
    /// </summary>
    /// <typeparam name="T">返り値の型</typeparam>
    /// <typeparam name="TD">デリゲートの型</typeparam>
    public partial class ProgrammingLambdaExpression<T, TD> : ProgrammingCode<TD> where TD : class
    {
        private readonly Expression<TD> _ex;
        /// <summary>コンパイルしたデリゲート。初めて使う時に作られる。</summary>
        private TD _delegate;
        /// <summary>コンパイルを試みたかどうか</summary>
        private bool _compiled;

        /// <summary>
        /// Runs once per closed generic type; if the check throws, the runtime reports it as a
        /// TypeInitializationException on first use of that type.
        /// </summary>
        static ProgrammingLambdaExpression() { Checker.ArgumentTrue(typeof(TD).IsSubclassOf(typeof(Delegate)), 1 /* TD */) ; }

        /// <summary>
        /// ラムダ式を取得します。
        /// </summary>
        public new LambdaExpression Expression { get { return _ex; } }

        internal ProgrammingLambdaExpression(Expression<TD> ex) : base(ex)
        {
            Checker.ArgumentNotNull(ex, 1 /* ex */);
            // T must be the exact return type, so a lambda returning a subtype of T is rejected.
            Checker.ArgumentTrue(ex.ReturnType == typeof(T), 1 /* ex */);
            Checker.ArgumentTrue(ex.Type == typeof(TD), 1 /* ex */);
            _ex = ex; _delegate = default(TD);
        }

        internal ProgrammingLambdaExpression(Expression<Func<TD, Expression<TD>>> recursiveDefinition, bool tailCall) : this(recursiveDefinition.RecursiveTuple(tailCall)) { }

        /// <summary>
        /// 関数のコンパイル結果のデリゲートを取得します。
        /// </summary>
        public TD Function
        {
            get
            {
                // Compilation is attempted at most once; a failure is cached as default(TD), so
                // every later read returns null without retrying.
                if (!_compiled)
                {
                    try
                    {
                        _delegate = _ex.Compile();
                    }
                    catch (Exception)
                    {
                        _delegate = default(TD);
                    }
                    _compiled = true;
                }
                return _delegate;
            }
        }

        /// <summary>
        /// 関数のコンパイル結果のデリゲートを取得します。
        /// </summary>
        public new Delegate Delegate { get { return (System.Delegate)(object)Function; } }

        /// <summary>
        /// デリゲートのラップを通した関数の本体を取得します。
        /// </summary>
        public ProgrammingCode<T> Body { get { return ProgramCoding.FromExpression<T>(this.Expression.Body) ; } }
    }
}
