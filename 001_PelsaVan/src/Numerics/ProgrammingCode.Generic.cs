/*
 * Wraps a System.Linq.Expressions tree whose static type is T and lets callers build larger trees
 * with ordinary C# operators, each returning a new ProgrammingValue<T> around a fresh node instead
 * of computing a value. Every operator passes a method from OperationInfo.Method to the expression
 * factory, which uses that method when it is non-null and otherwise falls back to T's own
 * operator. Parameter wrappers are combined into such trees, and MakeFunction then closes a tree
 * over them to give a compilable ProgrammingLambdaExpression. Substitute, Convert and Equate
 * rewrite the tree and rewrap it, and the explicit interface members route INumeric, IInteger and
 * IBitValue calls to the same operators.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Linq.Expressions;
using System.Linq.Expressions;
using expr = System.Linq.Expressions.Expression;

namespace PelsaVan.Numerics
{
    public abstract partial class ProgrammingCode<T> : ProgrammingCode
    {
        internal ProgrammingCode(expr ex) : base(ex)
        {
            // The expression's type must equal T exactly; a subtype of T or Nullable<T> does not
            // pass this comparison.
            Checker.ArgumentTrue(ex.Type == typeof(T), 1 /* ex */);
        }

        public bool Equals(ProgrammingCode<T> other)
        {
            return base.Equals(other);
        }

        public int CompareTo(ProgrammingCode<T> other)
        {
            // Null goes through ProgramCoding.IsNull because == on this type builds a comparison
            // expression rather than returning bool; a non-null instance sorts after null.
            if (ProgramCoding.IsNull(other))
                return 1;
            else
                return Expression.Compare(other.Expression);
        }

        public ProgrammingLambdaExpression<T, TD> MakeFunction<TD>(IEnumerable<ProgrammingCode> parameters) where TD : class
        {
            // Each entry's expression is cast with as, so an entry that does not wrap a
            // ParameterExpression yields null here.
            var parameters2 = parameters
                .Select(p => p.Expression as ParameterExpression)
                .Where() ;

            // Expression.Lambda<TD> requires the parameter count and types to match TD's signature
            // in order and throws ArgumentException otherwise, so the sequence order becomes the
            // delegate's argument order.
            var ex = expr.Lambda<TD>(this.Expression, parameters2) ;
            return new ProgrammingLambdaExpression<T, TD>(ex) ;
        }

        public ProgrammingLambdaExpression<T, TD> MakeFunction<TD>(params ProgrammingCode[] parameters) where TD : class
        {
            return MakeFunction<TD>(parameters.AsEnumerable()) ;
        }

        public ProgrammingLambdaExpression<T, Func<T>> MakeFunction()
        {
            // With no parameters the delegate type is Func<T>, so the compiled function takes no
            // arguments and returns T.
            return MakeFunction<Func<T>>(Enumerable.Empty<ProgrammingCode>().ToArray()) ;
        }

        public ProgrammingLambdaExpression<T, Func<T1, T>> MakeFunction<T1>(
            ProgrammingParameter<T1> p1
            )
        {
            // The typed overloads build the Func type from the parameters' own type arguments, so
            // the array order p1, p2, p3 always matches the argument order of Func<T1, T2, T3, T>.
            return MakeFunction<Func<T1, T>>(new ProgrammingCode[] { p1 });
        }

        public ProgrammingLambdaExpression<T, Func<T1, T2, T>> MakeFunction<T1, T2>(
            ProgrammingParameter<T1> p1,
            ProgrammingParameter<T2> p2
            )
        {
            return MakeFunction<Func<T1, T2, T>>(new ProgrammingCode[] { p1, p2 });
        }

        public ProgrammingLambdaExpression<T, Func<T1, T2, T3, T>> MakeFunction<T1, T2, T3>(
            ProgrammingParameter<T1> p1,
            ProgrammingParameter<T2> p2,
            ProgrammingParameter<T3> p3
            )
        {
            return MakeFunction<Func<T1, T2, T3, T>>(new ProgrammingCode[] { p1, p2, p3 });
        }

        #region Programming Methods
        public ProgrammingCode<T> Substitute<TParam>(ProgrammingParameter<TParam> parameter, ProgrammingCode<TParam> value)
        {
            // TParam ties the parameter and the replacement value to the same type, so the
            // rewritten tree keeps type T and passes the constructor check.
            return ProgramCoding.FromExpression<T>(Expression.Replace(parameter.Expression, value.Expression));
        }

        public ProgrammingCode<T> Equate(EquateOptions option = EquateOptions.Default)
        {
            // The same option is passed to all three stages: the tree is turned into an
            // equivalence set, equated, reduced and then rebuilt as a single expression.
            return ProgramCoding.FromExpression<T>(
                EquivalentExpressions.FromExpression(Expression, option)
                .Equate(option)
                .Reduce(option)
                .MakeExpression()
            );
        }

        public ProgrammingCode<T> ToConst()
        {
            return ProgramCoding.FromExpression<T>(Expression.ToConst());
        }

        public ProgrammingCode<T> ToPublicAccessMembers()
        {
            return ProgramCoding.FromExpression<T>(Expression.ToPublicAccessMembers());
        }

        public ProgrammingCode<TResult> Convert<TResult>()
        {
            // ConvertTo receives typeof(TResult), and the result is wrapped as
            // ProgrammingCode<TResult>, whose constructor requires the converted expression's type
            // to be exactly TResult.
            return ProgramCoding.FromExpression<TResult>(Expression.ConvertTo(typeof(TResult)));
        }

        public ProgrammingCode<TResult> Convert<TResult>(Expression<Func<T, TResult>> conversion)
        {
            // Only the first parameter is used; a conversion lambda always has one because its
            // type is Func<T, TResult>.
            var parameter = conversion.Parameters[0];
            // Rather than wrapping the lambda in an Invoke node, its body is rewritten through
            // Replace with this tree in place of the parameter, so x => (double)x applied to a + b
            // is meant to give (double)(a + b).
            var expression = conversion.Body.Replace(parameter, this.Expression);
            return ProgramCoding.FromExpression<TResult>(expression);
        }

        public ProgrammingCode Convert<TParam, TParamDest>(ProgrammingParameter<TParam> original, ProgrammingParameter<TParamDest> dest)
        {
            // The result is returned as non-generic ProgrammingCode because rewriting a parameter
            // of TParam into one of TParamDest can change the static type of the whole tree.
            var expression = this.Expression.Convert(original.Expression, dest.Expression);
            return ProgramCoding.FromExpression(expression);
        }
        #endregion
        #region operators for ProgramCoding
        // calculations

        // standard
        public static ProgrammingCode<T> operator +(ProgrammingCode<T> x) { return new ProgrammingValue<T>(expr.UnaryPlus(x.Expression, OperationInfo.Method.UnaryPlus<T>())); }
        /// <summary>
        /// When the supplied method is null, the System.Linq.Expressions factory uses T's
        /// predefined or user-defined operator and throws InvalidOperationException if T has none.
        /// </summary>
        public static ProgrammingCode<T> operator -(ProgrammingCode<T> x) { return new ProgrammingValue<T>(expr.Negate(x.Expression, OperationInfo.Method.Negate<T>())); }

        /// <summary>
        /// Operands are not evaluated; a + b yields an Add node whose children are the two operand
        /// trees.
        /// </summary>
        public static ProgrammingCode<T> operator +(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.Add(x.Expression, y.Expression, OperationInfo.Method.Add<T>())); }
        public static ProgrammingCode<T> operator -(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.Subtract(x.Expression, y.Expression, OperationInfo.Method.Subtract<T>())); }
        public static ProgrammingCode<T> operator *(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.Multiply(x.Expression, y.Expression, OperationInfo.Method.Multiply<T>())); }
        public static ProgrammingCode<T> operator /(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.Divide(x.Expression, y.Expression, OperationInfo.Method.Divide<T>())); }
        public static ProgrammingCode<T> operator %(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.Modulo(x.Expression, y.Expression, OperationInfo.Method.Modulo<T>())); }

        public static ProgrammingCode<T> operator &(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.And(x.Expression, y.Expression, OperationInfo.Method.And<T>())); }
        public static ProgrammingCode<T> operator |(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<T>(expr.Or(x.Expression, y.Expression, OperationInfo.Method.Or<T>())); }
        public static ProgrammingCode<T> operator ^(ProgrammingCode<T> x, ProgrammingCode<T> y)
        {
            // A type that reports an exclusive-or method gets Xor; any other type gets Power, so x
            // ^ 2 means x squared there. C# precedence still applies, so a + b ^ c parses as (a +
            // b) ^ c even when ^ means power.
            return OperationInfo.Method.ExclusiveOr<T>() != null ? x.Xor(y) // bool型など
                : x.Power(y); // INumeric<>
        }

        public static ProgrammingCode<T> operator ~(ProgrammingCode<T> x) { return new ProgrammingValue<T>(expr.OnesComplement(x.Expression, OperationInfo.Method.OnesComplement<T>())); }
        public static ProgrammingCode<T> operator !(ProgrammingCode<T> x) { return new ProgrammingValue<T>(expr.Not(x.Expression, OperationInfo.Method.Not<T>())); }

        /// <summary>
        /// The shift amount is embedded as an int constant node, so only the value operand stays
        /// symbolic.
        /// </summary>
        public static ProgrammingCode<T> operator <<(ProgrammingCode<T> x, int y) { return new ProgrammingValue<T>(expr.LeftShift(x.Expression, expr.Constant(y), OperationInfo.Method.LeftShift<T>())); }
        public static ProgrammingCode<T> operator >>(ProgrammingCode<T> x, int y) { return new ProgrammingValue<T>(expr.RightShift(x.Expression, expr.Constant(y), OperationInfo.Method.RightShift<T>())); }

        public static ProgrammingCode<T> operator ++(ProgrammingCode<T> x)
        {
            // For a member access the factory is first tried without a method; if that throws, the
            // exception is reported through Inform and the method-based form below is built
            // instead.
            if(x.Expression.NodeType == ExpressionType.MemberAccess)
                try { return new ProgrammingValue<T>(expr.Increment(x.Expression)) ; } catch (Exception ex) { ex.Inform() ; }
            // Expression.Increment builds value + 1 without assigning it, so the wrapped member is
            // not changed when the tree runs.
            return new ProgrammingValue<T>(expr.Increment(x.Expression, OperationInfo.Method.Increment<T>()));
        }

        public static ProgrammingCode<T> operator --(ProgrammingCode<T> x)
        {
            // Mirrors ++: the method-less Decrement is tried first only for member accesses, and
            // any exception is reported before the fallback.
            if (x.Expression.NodeType == ExpressionType.MemberAccess)
                try { return new ProgrammingValue<T>(expr.Decrement(x.Expression)) ; } catch (Exception ex) { ex.Inform() ; }
            return new ProgrammingValue<T>(expr.Decrement(x.Expression, OperationInfo.Method.Decrement<T>()));
        }

        // comparison
        public static ProgrammingCode<bool> operator ==(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<bool>(expr.Equal(x.Expression, y.Expression, liftToNull: false, method: OperationInfo.Method.Equal<T>())); }
        /// <summary>
        /// liftToNull is false, so nullable operands still give a bool-typed node, which matches
        /// the ProgrammingValue&lt;bool&gt; wrapper.
        /// </summary>
        public static ProgrammingCode<bool> operator !=(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<bool>(expr.NotEqual(x.Expression, y.Expression, liftToNull: false, method: OperationInfo.Method.NotEqual<T>())); }
        public static ProgrammingCode<bool> operator >=(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<bool>(expr.GreaterThanOrEqual(x.Expression, y.Expression, liftToNull: false, method: OperationInfo.Method.GreaterThanOrEqual<T>())); }
        public static ProgrammingCode<bool> operator >(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<bool>(expr.GreaterThan(x.Expression, y.Expression, liftToNull: false, method: OperationInfo.Method.GreaterThan<T>())); }
        public static ProgrammingCode<bool> operator <(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<bool>(expr.LessThan(x.Expression, y.Expression, liftToNull: false, method: OperationInfo.Method.LessThan<T>())); }
        public static ProgrammingCode<bool> operator <=(ProgrammingCode<T> x, ProgrammingCode<T> y) { return new ProgrammingValue<bool>(expr.LessThanOrEqual(x.Expression, y.Expression, liftToNull: false, method: OperationInfo.Method.LessThanOrEqual<T>())); }

        // implicit from constant value
        public static implicit operator ProgrammingCode<T>(T value) { return new ProgrammingValue<T>(expr.Constant(value, typeof(T))) ; }
        #endregion

        #region ImplicitOperators for Interfaces
        // INumeric

        ProgrammingCode<T> INumeric<ProgrammingCode<T>>.Cast { get { return this ; } }
        /// <summary>
        /// Explicit interface members only forward to the operators above, so they get the same
        /// OperationInfo method lookup.
        /// </summary>
        ProgrammingCode<T> INumeric<ProgrammingCode<T>>.Add(ProgrammingCode<T> value) { return this + value; }
        ProgrammingCode<T> INumeric<ProgrammingCode<T>>.Multiply(ProgrammingCode<T> value) { return this * value; }
        ProgrammingCode<T> INumeric<ProgrammingCode<T>>.ToMinus() { return -this; }
        /// <summary>
        /// The constant 1 is made through OperationInfo.ConstInt&lt;T&gt; so both operands of /
        /// have type T; for this = x the result is 1 / x.
        /// </summary>
        ProgrammingCode<T> INumeric<ProgrammingCode<T>>.ToInverse() { return ProgramCoding.Value(OperationInfo.ConstInt<T>(1)) / this; }

        /// <summary>
        /// ++ needs an assignable variable, so this is copied into a local first; the returned tree
        /// is the incremented expression.
        /// </summary>
        ProgrammingCode<T> IInteger<ProgrammingCode<T>>.Increment() { ProgrammingCode<T> value = this; return ++value; }
        ProgrammingCode<T> IInteger<ProgrammingCode<T>>.Decrement() { ProgrammingCode<T> value = this; return --value; }
        /// <summary>
        /// A negative shift goes right by its magnitude: Shift(-3) gives this &gt;&gt; 3 and
        /// Shift(2) gives this &lt;&lt; 2.
        /// </summary>
        ProgrammingCode<T> IInteger<ProgrammingCode<T>>.Shift(int shift) { return shift < 0 ? this >> (-shift) : this << shift ; }
        ProgrammingCode<T> IInteger<ProgrammingCode<T>>.Mod(ProgrammingCode<T> value) { return this % value; }

        /// <summary>
        /// Not maps to the ! operator and OnesComplement to ~, each building its own node type.
        /// </summary>
        ProgrammingCode<T> IBitValue<ProgrammingCode<T>>.Not() { return !this; }
        ProgrammingCode<T> IBitValue<ProgrammingCode<T>>.OnesComplement() { return ~this; }
        ProgrammingCode<T> IBitValue<ProgrammingCode<T>>.And(ProgrammingCode<T> value) { return this & value; }
        ProgrammingCode<T> IBitValue<ProgrammingCode<T>>.Or(ProgrammingCode<T> value) { return this | value; }
        #endregion

        #region Operations not supported in C#
        /// <summary>
        /// xorを演算し、論理結果の式を返します。
        /// </summary>
        /// <param name="value">xorの右辺となる値</param>
        /// <returns>xorの論理結果</returns>
        public ProgrammingCode<T> Xor(ProgrammingCode<T> value) { return new ProgrammingValue<T>(expr.ExclusiveOr(this.Expression, value.Expression, OperationInfo.Method.ExclusiveOr<T>())); }

        /// <summary>
        /// 自然対数の式を返します。
        /// </summary>
        /// <returns>自然対数の式</returns>
        public ProgrammingCode<T> Ln() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Ln<T>(), this.Expression)); }
        /// <summary>
        /// 指定した底における対数の式を返します。
        /// </summary>
        /// <param name="newBase">底</param>
        /// <returns>指定した底における対数の式</returns>
        public ProgrammingCode<T> Log(ProgrammingCode<T> newBase) { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Log<T>(), this.Expression, newBase.Expression)); }
        /// <summary>
        /// 指定した底の指定した乗数における数値の式を返します。
        /// </summary>
        /// <param name="power">乗数</param>
        /// <returns>指定した底の指定した乗数における計算結果</returns>
        public ProgrammingCode<T> Power(ProgrammingCode<T> power) { return new ProgrammingValue<T>(expr.Power(this.Expression, power.Expression, OperationInfo.Method.Power<T>())); }
        /// <summary>
        /// 自然対数の底を底とした数値の式を返します。
        /// </summary>
        /// <returns>自然対数の底を底とした計算結果</returns>
        public ProgrammingCode<T> Exp() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Exp<T>(), this.Expression)); }
        /// <summary>
        /// 平方根の式を返します。
        /// </summary>
        /// <returns>平方根</returns>
        public ProgrammingCode<T> Sqrt() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Sqrt<T>(), this.Expression)); }
        /// <summary>
        /// 正弦の式を返します。
        /// </summary>
        /// <returns>正弦</returns>
        public ProgrammingCode<T> Sin() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Sin<T>(), this.Expression)); }
        /// <summary>
        /// 余弦の式を返します。
        /// </summary>
        /// <returns>余弦</returns>
        public ProgrammingCode<T> Cos() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Cos<T>(), this.Expression)); }
        /// <summary>
        /// 正接の式を返します。
        /// </summary>
        /// <returns>正接</returns>
        public ProgrammingCode<T> Tan() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Tan<T>(), this.Expression)); }
        /// <summary>
        /// 逆正弦の式を返します。
        /// </summary>
        /// <returns>逆正弦</returns>
        public ProgrammingCode<T> Asin() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Asin<T>(), this.Expression)); }
        /// <summary>
        /// 逆余弦の式を返します。
        /// </summary>
        /// <returns>逆余弦</returns>
        public ProgrammingCode<T> Acos() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Acos<T>(), this.Expression)); }
        /// <summary>
        /// 逆正接の式を返します。
        /// </summary>
        /// <returns>逆正接</returns>
        public ProgrammingCode<T> Atan() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Atan<T>(), this.Expression)); }
        /// <summary>
        /// 双曲線正弦の式を返します。
        /// </summary>
        /// <returns>双曲線正弦</returns>
        public ProgrammingCode<T> Sinh() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Sinh<T>(), this.Expression)); }
        /// <summary>
        /// 双曲線余弦の式を返します。
        /// </summary>
        /// <returns>双曲線余弦</returns>
        public ProgrammingCode<T> Cosh() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Cosh<T>(), this.Expression)); }
        /// <summary>
        /// 双曲線正接の式を返します。
        /// </summary>
        /// <returns>双曲線正接</returns>
        public ProgrammingCode<T> Tanh() { return new ProgrammingValue<T>(expr.Call(OperationInfo.Method.Tanh<T>(), this.Expression)); }
        #endregion
    }

    partial class ProgrammingCode<T> : INumeric<ProgrammingCode<T>>, IInteger<ProgrammingCode<T>>, IBitValue<ProgrammingCode<T>>
    {
    }
}
