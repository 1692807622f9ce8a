/*
 * Wraps a ParameterExpression of type T so it can take part in operator-built trees and later be
 * passed to MakeFunction as a lambda parameter; a string converts implicitly into such a parameter
 * through ProgramCoding.Parameter.
 */
using System;
using PelsaVan.Linq.Expressions;
using System.Linq.Expressions;
using expr = System.Linq.Expressions.ParameterExpression;

namespace PelsaVan.Numerics
{
    /// <summary>
    /// 式木のパラメータ式のラップです。
    /// </summary>
    /// <typeparam name="T">計算の型</typeparam>
    public partial class ProgrammingParameter<T> : ProgrammingCode<T>
    {
        private readonly expr _ex;

        /// <summary>
        /// パラメータ式を取得します。
        /// </summary>
        public new ParameterExpression Expression { get { return _ex; } }

        /// <summary>
        /// The parameter's type must equal T exactly, the same rule the base constructor applies.
        /// </summary>
        internal ProgrammingParameter(expr ex) : base(ex) { Checker.ArgumentNotNull(ex, 1 /* ex */); Checker.ArgumentTrue(ex.Type == typeof(T), 1 /* ex */); _ex = ex; }

        public static implicit operator ProgrammingParameter<T>(string name) { return ProgramCoding.Parameter<T>(name) ; }
    }
}
