/*
 * Makes delegates serializable by storing data from which they can be rebuilt: either a public
 * static method's metadata or C# source text. Only that data goes into the stream, under the key
 * "Data". Both constructors recreate the delegate from it through the abstract GetFunction. The
 * static SerializableFunction class builds these wrappers, trying an expression, then a static
 * method, then source code, and also wraps several other types in Serializable<T> objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// ISerializable 物件。
    /// </summary>
    [Serializable]
    [KnownType("GetKnownTypes")]
    public abstract class SerializableFunction<TFunc>
        : PelsaVanCore.NonElement, ISerializable
        where TFunc : class
    {
        private const String
            __Data = "Data";
        /// <summary>
        /// Lists both concrete subclasses so that data-contract serializers accept them wherever
        /// SerializableFunction&lt;TFunc&gt; is declared.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(SerializableFunctionMethod<TFunc>);
            yield return typeof(SerializableFunctionExpression<TFunc>);
        }
        /// <summary>
        /// The delegate is not written to the stream; it is rebuilt from _data on deserialization.
        /// </summary>
        [NonSerialized]
        private readonly TFunc _func;
        private readonly object _data;

        /// <summary>
        /// Returns the rebuilt delegate; the property does not call it.
        /// </summary>
        public TFunc Invoke { get { return _func; } }

        protected abstract Type GetDataType();
        protected abstract TFunc GetFunction(object data);

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(__Data, _data);
        }

        #region Constructor
        /// <summary>
        /// GetDataType tells SerializationInfo which type to convert the stored value to, then
        /// GetFunction rebuilds the delegate. Both are virtual calls made from a base constructor,
        /// so their overrides must not depend on anything a derived constructor sets up.
        /// </summary>
        protected SerializableFunction(SerializationInfo info, StreamingContext context)
        {
            _data = info.GetValue(__Data, GetDataType());
            _func = GetFunction(_data);
        }
        protected SerializableFunction(object data)
        {
            // GetFunction runs before _data is assigned. A data value that the subclass cannot
            // turn into a delegate throws here, and no wrapper is created.
            _func = GetFunction(data);
            _data = data;
        }

        #endregion

        /// <summary>
        /// Shows the stored data between "[Serializable:" and "]"; for an expression-based
        /// function, that data is the source text.
        /// </summary>
        public override String ToString()
        {
            return "[Serializable:" + _data.ToString() + "]";
        }
    }

    /// <summary>
    /// Function 相關的函數。
    /// </summary>
    public static class SerializableFunction
    {
        #region Object

        /// <summary>
        /// Hides the static Equals and ReferenceEquals inherited from Object from editor listings.
        /// Both only forward to the Object versions.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        #endregion

        #region Function
        public static SerializableFunction<TFunc> FromStaticMethod<TFunc>(TFunc staticMethod)
            where TFunc : class
        {
            // MakeMethodInfo throws unless the delegate targets a public static method.
            return new SerializableFunctionMethod<TFunc>(staticMethod);
        }
        public static SerializableFunction<TFunc> FromExpression<TFunc>(Expression<TFunc> expression)
                    where TFunc : class
        {
            return new SerializableFunctionExpression<TFunc>(expression);
        }
        public static SerializableFunction<TFunc> FromCode<TFunc>(String code)
                    where TFunc : class
        {
            // The code is stored as given and compiled while the wrapper is being constructed.
            return new SerializableFunctionExpression<TFunc>(code);
        }
        /// <summary>
        /// Works like the out-Exception overload but rethrows the stored exception instead of
        /// returning null. Because it uses throw e, that exception's stack trace restarts at this
        /// line.
        /// </summary>
        public static SerializableFunction<TFunc> From<TFunc>(Expression<TFunc> expression = null, TFunc staticMethod = null, String code = null)
                    where TFunc : class
        {
            Exception e;
            var result = From(out e, expression, staticMethod, code);
            if (result == null)
                throw e;
            return result;
        }

        public static SerializableFunction<TFunc> From<TFunc>(out TFunc function, Expression<TFunc> expression = null, TFunc staticMethod = null, String code = null)
                    where TFunc : class
        {
            Exception e;
            var result = From(out e, expression, staticMethod, code);
            if (result == null)
            {
                // On failure, function is set to staticMethod when one was given. Otherwise it is
                // set to the expression passed through Cache, IfNotNull and Compile. The exception
                // is thrown after that.
                function = staticMethod ?? expression.Cache().IfNotNull(ex => ex.Compile());
                throw e;
            }
            function = result.Invoke;
            return result;
        }
        public static SerializableFunction<TFunc> From<TFunc>(out Exception e, Expression<TFunc> expression = null, TFunc staticMethod = null, String code = null)
                    where TFunc : class
        {
            // Sources are tried in the order expression, static method, code, and the first one
            // that builds is returned at once. A failure moves on to the next source, and e keeps
            // the last exception.
            e = null;

            if (expression != null)
            {
                try
                {
                    return FromExpression(expression);
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            }
            if (staticMethod != null)
            {
                try
                {
                    return FromStaticMethod(staticMethod);
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            }
            if (code != null)
            {
                try
                {
                    return FromCode<TFunc>(code);
                }
                catch (Exception ex)
                {
                    e = ex;
                }
            }
            // If no exception was recorded, every source was null, so e becomes an
            // ArgumentNullException. The method returns null in both cases.
            e = e ?? new ArgumentNullException("All Argumets are null.");
            return default(SerializableFunction<TFunc>);
        }

        public static SerializableFunction<Action<T1>> FromStaticMethod<T1>(Action<T1> staticMethod)
        {
            // The explicit type argument binds the call to the general FromStaticMethod<TFunc>.
            // With T1 = Action<T1>, this overload would need an Action<Action<T1>>, so the call
            // does not bind back here.
            var fun = FromStaticMethod<Action<T1>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Action<T1, T2>> FromStaticMethod<T1, T2>(Action<T1, T2> staticMethod)
        {
            var fun = FromStaticMethod<Action<T1, T2>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Func<T1>> FromStaticMethod<T1>(Func<T1> staticMethod)
        {
            var fun = FromStaticMethod<Func<T1>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Func<T1, T2>> FromStaticMethod<T1, T2>(Func<T1, T2> staticMethod)
        {
            var fun = FromStaticMethod<Func<T1, T2>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Func<T1, T2, T3>> FromStaticMethod<T1, T2, T3>(Func<T1, T2, T3> staticMethod)
        {
            var fun = FromStaticMethod<Func<T1, T2, T3>>(staticMethod);
            return fun;
        }

        public static SerializableFunction<Action<T1>> FromExpression<T1>(Expression<Action<T1>> staticMethod)
        {
            // Forwards the same way to FromExpression<TFunc>, which stores the expression as
            // source text.
            var fun = FromExpression<Action<T1>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Action<T1, T2>> FromExpression<T1, T2>(Expression<Action<T1, T2>> staticMethod)
        {
            var fun = FromExpression<Action<T1, T2>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Func<T1>> FromExpression<T1>(Expression<Func<T1>> staticMethod)
        {
            var fun = FromExpression<Func<T1>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Func<T1, T2>> FromExpression<T1, T2>(Expression<Func<T1, T2>> staticMethod)
        {
            var fun = FromExpression<Func<T1, T2>>(staticMethod);
            return fun;
        }
        public static SerializableFunction<Func<T1, T2, T3>> FromExpression<T1, T2, T3>(Expression<Func<T1, T2, T3>> staticMethod)
        {
            var fun = FromExpression<Func<T1, T2, T3>>(staticMethod);
            return fun;
        }

        #endregion

        #region Transformation

        /// <summary>
        /// 轉換為可序列化的擴充關聯性集合。
        /// </summary>
        public static Serializable<KeyValueCollection<TKey, TValue, T>> ToSerializable<TKey, TValue, T>(this KeyValueCollection<TKey, TValue, T> collection)
        {
            // Serializable<T>.GetKnownTypes registers this three-argument collection wrapper
            // whenever T has three generic arguments.
            Checker.NotNull(collection, 1);
            var stream = new SerializableKeyValueCollection<TKey, TValue, T>(collection);
            return stream;
        }
        /// <summary>
        /// 取得數值的顯示相關參數。
        /// </summary>
        public static Serializable<NumberFormat> ToSerializable(this NumberFormat obj)
        {
            // Each overload from here on follows the same pattern: check the argument with
            // Checker.NotNull, then wrap it in the matching subclass that
            // Serializable<T>.GetKnownTypes also lists.
            Checker.NotNull(obj, 1);
            var stream = new SerializableNumberFormat(obj);
            return stream;
        }
        /// <summary>
        /// 取得字串搜尋相關參數。
        /// </summary>
        public static Serializable<StringSearchArgs> ToSerializable(this StringSearchArgs obj)
        {
            Checker.NotNull(obj, 1);
            var stream = new SerializableSearchArgs(obj);
            return stream;
        }
        /// <summary>
        /// 取得字串編輯相關參數。
        /// </summary>
        public static Serializable<StringEditArgs> ToSerializable(this StringEditArgs obj)
        {
            Checker.NotNull(obj, 1);
            var stream = new SerializableEditArgs(obj);
            return stream;
        }
        /// <summary>
        /// 取得型別相關參數。
        /// </summary>
        public static Serializable<Type> ToSerializable(this Type obj)
        {
            Checker.NotNull(obj, 1);
            var stream = new SerializableType(obj);
            return stream;
        }
        /// <summary>
        /// 取得方法資訊相關參數。
        /// </summary>
        public static Serializable<System.Reflection.MethodInfo> ToSerializable(this System.Reflection.MethodInfo obj)
        {
            Checker.NotNull(obj, 1);
            var stream = new SerializableMethodInfo(obj);
            return stream;
        }

        #endregion
    }
}
