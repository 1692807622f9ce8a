/*
 * Provides the two concrete serializable delegates. One stores the target method of a public
 * static delegate as SerializableMethodInfo and rebuilds the delegate from it. The other stores C#
 * source text and compiles it with a compiler shared by all instances for a given TFunc.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// ISerializable 物件。
    /// </summary>
    [Serializable]
    [KnownType(typeof(SerializableMethodInfo))]
    internal sealed class SerializableFunctionMethod<TFunc>
        : SerializableFunction<TFunc, SerializableMethodInfo>
        where TFunc : class
    {
        #region Constructor

        /// <summary>
        /// The formatter calls this private constructor during deserialization.
        /// </summary>
        private SerializableFunctionMethod(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        public SerializableFunctionMethod(TFunc value)
            : base(MakeMethodInfo(value)) { }

        #endregion

        public static SerializableMethodInfo MakeMethodInfo(TFunc function)
        {
            // 檢查
            var fun = (Delegate)(Object)function;
            // The cast to Delegate above compiles because TFunc is only constrained to class, and
            // a TFunc that is not a delegate fails there with InvalidCastException. Instance
            // methods are rejected because only the method is stored, not its target.
            Checker.ArgumentTrue(fun.Method != null, 1);
            Checker.ArgumentTrue(fun.Method.IsPublic, 1);
            Checker.ArgumentTrue(fun.Method.IsStatic, 1);
            var result = new SerializableMethodInfo(fun.Method);
            return result;
        }
        protected sealed override TFunc GetFunction(SerializableMethodInfo data)
        {
            return data.Item.ToDelegate<TFunc>();
        }
    }

    /// <summary>
    /// ISerializable 物件。
    /// </summary>
    [Serializable]
    internal sealed class SerializableFunctionExpression<TFunc>
        : SerializableFunction<TFunc, String>
        where TFunc : class
    {
        #region Constructor

        private SerializableFunctionExpression(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        public SerializableFunctionExpression(String code)
            : base(code) { }
        /// <summary>
        /// The expression is rewritten to public members, formatted as a single line of code and
        /// wrapped as "return ...;". It is then stored exactly like code passed to the string
        /// constructor.
        /// </summary>
        public SerializableFunctionExpression(Expression<TFunc> value)
            : this("return " + value.ToPublicAccessMembers().ToProgrammingCodetionText(ExpressionFormats.RemonveEndLine | ExpressionFormats.All) + ";") { }

        #endregion
        protected sealed override TFunc GetFunction(String data)
        {
            return __compiler.CompiledValue(data);
        }

        /// <summary>
        /// Static fields are initialized before the first instance is built, so the compiler
        /// already exists when the base constructor calls GetFunction.
        /// </summary>
        private static readonly CSharpFunctionCompiler<TFunc>
            __compiler = new CSharpFunctionCompiler<TFunc>(
 null
, Reflection.CompilerOptions.VersionAware | Reflection.CompilerOptions.DebugMode, "MethodClass", "MethodFunction");
    }
}
