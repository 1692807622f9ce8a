/*
 * Builds delegates from reflection metadata by compiling LINQ expression trees. ToDynamicDelegate
 * makes an open delegate whose first parameter is the instance, while ToDelegate first tries
 * Delegate.CreateDelegate and otherwise compiles a call with the instance embedded as a constant.
 * Both map delegate parameters onto method parameters through MethodParameterList and insert a
 * result conversion when ReturnType differs from the delegate's return type. Property helpers
 * check a PropertyInfo with IsDelegateMakable and wrap it in Property or DynamicProperty types;
 * the rest turn ExpressionType values into operator delegates, re-type existing delegates, read
 * the member of an expression node and look up static methods by name and signature, climbing base
 * types.
 */
namespace PelsaVan.Reflection
{
    using Linq.Expressions;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Reflection;
    using Text;

    /// <summary>
    /// 列举委托生成中需要的表达式方法
    /// </summary>
    public static class ExpressionForDelegates
    {
        /// <summary>
        /// 确定指定的 Object 是否等于当前的 Object
        /// </summary>
        /// <param name="objA"></param>
        /// <param name="objB"></param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean Equals(Object objA, Object objB)
        { return Object.Equals(objA, objB); }
        /// <summary>
        /// Like Equals above, hidden from the editor and forwarding to the Object static, so these
        /// calls resolve here instead of to the inherited members.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new Boolean ReferenceEquals(Object objA, Object objB)
        { return Object.ReferenceEquals(objA, objB); }

        /// <summary>
        /// 用动态生成的委托替换原来的 MethodInfo.CreateDelegate(Type type, object target) 方法。
        /// 返回动态生成的静态委托。该委托第一个参数为实例对象。
        /// </summary>
        /// <typeparam name="TFunc">要生成的委托类型</typeparam>
        /// <param name="method">当前的方法对象</param>
        /// <param name="assignValues">方法的参数列表</param>
        /// <returns>静态委托，类型为 TFunc</returns>
        public static TFunc ToDynamicDelegate<TFunc>(this MethodInfo method, params Object[] assignValues) where TFunc : class
        {
            Checker.ArgumentNotNull(method);
            // Only instance methods are accepted, because the first delegate parameter always
            // becomes the call target.
            Checker.ArgumentTrue(!method.IsStatic); // 必须为非静态方法
            try
            {
                var delInfo = DelegateInfo.FromDelegateType(typeof(TFunc));
                Checker.ArgumentTrue(delInfo != null);
                // At least one delegate parameter is required, since parameter 0 is consumed as
                // the instance and only the rest feed the method.
                Checker.ArgumentTrue(delInfo.Parameters.Count > 0);
                // Example: for a getter with TFunc Func<Object, Object>, instance is an Object
                // parameter and funcParamsList is empty, so the getter is called with no
                // arguments.
                var instance = Expression.Parameter(delInfo.Parameters[0]); // 第一个参数为实例对象。
                ParameterExpression[] funcParamsList = delInfo.Parameters.Skip(1).Select(Expression.Parameter).ToArray();
                Expression instanceParam = instance; // 参数默认为第一个参数。
                // Expression.Call needs an instance of the declaring type, so an Object or
                // base-typed first parameter is cast here; passing an object of the wrong type
                // then fails with an invalid cast when the delegate runs.
                if (method.DeclaringType != null && method.DeclaringType != instance.Type)
                {
                    instanceParam = Expression.Convert(instance, method.DeclaringType); // 必须在这里转换类型。
                }
                IEnumerable<Expression> paramList = MethodParameterList(method, funcParamsList, assignValues);
                Expression methodCall = Expression.Call(instanceParam, method, paramList);
                // Example: an Int32 getter compiled as Func<Object, Object> gets Convert to
                // Object, which boxes; a setter returns void and an Action delegate returns
                // nothing, so no conversion is added.
                if (ReturnType(method) != delInfo.Return) // 方法的返回值与委托的返回值不相同时，需要转换（当方法的返回值可转换为委托的返回值时）。
                {
                    methodCall = Expression.Convert(methodCall, delInfo.Return); // BlockExpression 需要类型相同。
                }
                // The lambda's parameter order has to match TFunc, with the instance parameter
                // first and the remaining parameters after it.
                var func = Expression.Lambda<TFunc>(methodCall, funcParamsList.ConcatInFirst(instance)).Compile();
                return func;
            }
            catch (Exception ex)
            {
                // Any exception from building or compiling the tree is passed to
                // Checker.ArgumentTrue with its message and then rethrown.
                Checker.ArgumentTrue(false, 1, ex.Message);
                throw ex;
            }
        }
        /// <summary>替换 MethodInfo.CreateDelegate(Type type, object target)。</summary>
        /// <typeparam name="TFunc">要动态生成的委托类型</typeparam>
        /// <param name="method">方法。</param>
        /// <param name="obj">类实例</param>
        /// <param name="assignValues"></param>
        /// <returns></returns>
        public static TFunc ToDelegate<TFunc>(this MethodInfo method, Object obj = null, params Object[] assignValues) where TFunc : class
        {
            Checker.ArgumentNotNull(method);
            try
            {
                // With throwOnBindFailure set to false, CreateDelegate returns null when the
                // signatures do not bind directly, which sends the call to the expression fallback
                // below.
                Object del = Delegate.CreateDelegate(typeof(TFunc), obj, method, false);
                var func = (TFunc)del.ReturnAs<Object>();
                if (func != null) return func;
                var info = DelegateInfo.FromDelegateType(typeof(TFunc));
                // Unlike ToDynamicDelegate, every delegate parameter maps to a method parameter,
                // because the instance is captured rather than passed.
                ParameterExpression[] funcParamsList = info.Parameters.Select(Expression.Parameter).ToArray();
                Expression[] paramList = MethodParameterList(method, funcParamsList, assignValues).ToArrayCast();
                Expression methodCall;
                if (method.IsStatic) { methodCall = Expression.Call(method, paramList); }
                else
                {
                    // The target object is baked into the compiled delegate, so every call goes to
                    // this one obj.
                    var instance = Expression.Constant(obj); // 第一个参数为实例对象。
                    methodCall = Expression.Call(instance, method, paramList);
                }
                // Same rule as in ToDynamicDelegate: the result is converted only when the
                // method's return type differs from the delegate's.
                if (ReturnType(method) != info.Return) methodCall = Expression.Convert(methodCall, info.Return); // BlockExpression 需要类型相同。
                func = Expression.Lambda<TFunc>(methodCall, funcParamsList).Compile();
                return func;
            }
            catch (Exception ex)
            {
                Checker.ArgumentTrue(false, 1, ex.Message);
                throw ex;
            }
        }
        /// <summary>
        /// Argument i uses delegate parameter i, cast when its type differs; past the delegate's
        /// count it takes the next assignValues entry, else the parameter's DefaultValue. Example:
        /// method (Int32 a, String b, Boolean c = true), one Object delegate parameter,
        /// assignValues {"x"}: a is Convert(p0, Int32), b is Constant("x"), c is Constant(true).
        /// Delegate parameters beyond the method's own count are left unused.
        /// </summary>
        private static IEnumerable<Expression> MethodParameterList(MethodInfo method, ParameterExpression[] funcParamsList, Object[] assignValues)
        {
            var paramList = method.GetParameters().Select((arg, index) =>
            {
                if (index >= funcParamsList.Length) { return index - funcParamsList.Length < assignValues.Length ? Expression.Constant(assignValues[index - funcParamsList.Length], arg.ParameterType) : Expression.Constant(arg.DefaultValue, arg.ParameterType); }
                if (funcParamsList[index].Type != arg.ParameterType) return Expression.Convert(funcParamsList[index], arg.ParameterType);
                return funcParamsList[index].ReturnAs<Expression>();
            });
            return paramList;
        }
        /// <summary>
        /// 得到方法的参数和返回值的委托信息。
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        public static DelegateInfo ToDelegateInfo(this MethodBase method)
        {
            // Uses the private ReturnType below, so a constructor reports its declaring type as
            // the return type.
            var item = DelegateInfo.FromType(method.ReturnType(), method.GetParameters().Select(param => param.ParameterType));
            return item;
        }
        /// <summary>
        /// MethodInfo yields its return type, ConstructorInfo the type it builds, and any other
        /// MethodBase falls back to typeof(void).
        /// </summary>
        private static Type ReturnType(this MethodBase method)
        {
            var result = method.Cache().TypeSwitch(typeof(void))
                .Case((MethodInfo m) => m.ReturnType)
                .Case((ConstructorInfo m) => m.DeclaringType)
                .Result;
            return result;
        }
        /// <summary>
        /// True only when the return type is neither null nor void.
        /// </summary>
        private static Boolean HasReturnValue(this MethodBase method)
        {
            var type = method.ReturnType();
            var result = type != null && type != typeof(void);
            return result;
        }

        // From PropertyInfo
        /// <summary>获取属性的动态委托。</summary>
        public static IProperty<TClass, T> ToDelegate<TClass, T>(this PropertyInfo info, TClass obj)
        {
            // Preconditions: a public getter and no index parameters, an instance property, a
            // non-null obj, PropertyType.Inherits(T) and TClass.Inherits(DeclaringType); the
            // result is bound to obj.
            Checker.ArgumentTrue(info.IsDelegateMakable());
            Checker.ArgumentTrue(!info.IsStatic());
            Checker.ArgumentTrue(obj != null);
            Checker.ArgumentTrue(info.PropertyType.Inherits(typeof(T)));
            Checker.ArgumentTrue(typeof(TClass).Inherits(info.DeclaringType));
            Property<TClass, T> item = new Property<TClass, T>(info, obj);
            return item;
        }
        /// <summary>获取静态属性的动态委托。</summary>
        public static IProperty<T> ToDelegate<T>(this PropertyInfo info)
        {
            // Static counterpart: no instance is checked or stored, and the property must be
            // static.
            Checker.ArgumentTrue(info.IsDelegateMakable());
            Checker.ArgumentTrue(info.IsStatic());
            Checker.ArgumentTrue(info.PropertyType.Inherits(typeof(T)));
            Property<T> item = new Property<T>(info);
            return item;
        }
        /// <summary>获取属性的动态委托。</summary>
        public static IDynamicProperty<TClass, T> ToDynamicDelegate<TClass, T>(this PropertyInfo info)
        {
            // Same checks as the bound version minus obj; the DynamicProperty is not tied to an
            // object, so the instance is supplied on each call.
            Checker.ArgumentTrue(info.IsDelegateMakable());
            Checker.ArgumentTrue(!info.IsStatic());
            Checker.ArgumentTrue(info.PropertyType.Inherits(typeof(T)));
            Checker.ArgumentTrue(typeof(TClass).Inherits(info.DeclaringType));
            DynamicProperty<TClass, T> item = new DynamicProperty<TClass, T>(info);
            return item;
        }
        /// <summary>获取属性的动态委托。属性的类型由 info 决定。</summary>
        public static IDynamicPropertyClass<TClass> ToDynamicDelegateClass<TClass>(this PropertyInfo info)
        {
            Checker.ArgumentTrue(info.IsDelegateMakable());
            Checker.ArgumentTrue(!info.IsStatic());
            Checker.ArgumentTrue(typeof(TClass).Inherits(info.DeclaringType));
            // PropertyType is known only at run time, so the generic type is closed here; example:
            // an Int32 property declared on type P gives DynamicProperty<P, Int32>. NonPublic is
            // needed because that constructor is internal.
            var type = typeof(DynamicProperty<,>).MakeGenericType(typeof(TClass), info.PropertyType);
            var item = (IDynamicPropertyClass<TClass>)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new Object[] { info }, null);
            return item;
        }

        /// <summary>获取属性的动态委托。类和属性的类型由 info 决定。</summary>
        public static IDynamicProperty ToDynamicDelegate(this PropertyInfo info)
        {
            Checker.ArgumentTrue(info.IsDelegateMakable());
            Checker.ArgumentTrue(!info.IsStatic());
            // Both type arguments come from info, so the typed delegates use DeclaringType as the
            // instance type.
            var type = typeof(DynamicProperty<,>).MakeGenericType(info.DeclaringType, info.PropertyType);
            var item = (IDynamicProperty)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new Object[] { info }, null);
            return item;
        }

        /// <summary>得到将 TClass 装换为 String 的委托。属性的类型由 property.Info 决定。</summary>
        public static Func<TClass, String> ToStringDelegate<TClass>(this IDynamicPropertyClass<TClass> property, PelsaVan.Text.NumberFormat format = null)
        {
            Checker.NotNull(property);
            // Finds the overload with two type parameters by name and arity, closes it with the
            // runtime PropertyType and invokes it.
            var method = typeof(ExpressionForDelegates).GetMethods().First(m => m.Name == nameof(ToStringDelegate) && m.GetGenericArguments().Length == 2);
            return (Func<TClass, String>)method.MakeGenericMethod(typeof(TClass), property.Info.PropertyType).Invoke(null, new Object[] { property, format });
        }

        /// <summary>得到将 TClass 装换为 String 的委托。会对取得的数值进行格式化。</summary>
        /// <typeparam name="TClass">类</typeparam>
        /// <typeparam name="T">属性的类型</typeparam>
        /// <param name="property">属性</param>
        /// <param name="format">格式化属性</param>
        /// <returns>参数为当前类，返回值为属性的格式化后的委托。</returns>
        public static Func<TClass, String> ToStringDelegate<TClass, T>(this IDynamicProperty<TClass, T> property, PelsaVan.Text.NumberFormat format = null)
        {
            Checker.NotNull(property);
            var op = OperationInfo<T>.Info;
            // With no OperationInfo for T, formatting falls back to ToString of the value and the
            // DefaultDouble format unless one is given.
            if (op == null)
            {
                format = format ?? Text.NumberFormats.DefaultDouble;
                // The fallback lambda formats the property value read from the TClass instance,
                // and shows the NaN symbol for null.
                return obj => { T value = property.Get(obj); return (value == null ? format.Format.NaNSymbol : value.ToString()).ToString(format.Length, format.Style.Alignment(), "*"); };
            }
            // A caller's format takes precedence over the type's OutputFormat.
            format = format ?? op.OutputFormat;
            return obj => op.ToString(property.Get(obj), format);
        }

        /// <summary>获取属性是否可以用 ToDelegate 等函数分配委托。</summary>
        internal static Boolean IsDelegateMakable(this PropertyInfo info)
        {
            // A missing public getter fails the Checker call, while an indexed property only
            // returns false, which makes the callers' own ArgumentTrue checks reject it.
            Checker.NotNull(info, 2);
            MethodInfo method = info.GetGetMethod();
            Checker.ArgumentTrue(method != null, 2); // 属性必须有 get
            Boolean result = info.GetIndexParameters().Length == 0; // 不支持参数为索引的属性。
            return result;
        }

        #region Operat
        /// <summary>
        /// 将 <see cref="System.Linq.Expressions.ExpressionType"/> 转换为委托对象。
        /// </summary>
        /// <typeparam name="T">类的类型</typeparam>
        /// <param name="operation">要转换的运算</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<T, T> ToFunc<T>(this System.Linq.Expressions.ExpressionType operation)
        {
            try
            {
                var x = Expression.Parameter(typeof(T));
                // Any exception, such as an operation that is not unary or not defined for T,
                // makes this method return null instead of throwing.
                var body = Expression.MakeUnary(operation, x, typeof(T));
                if (body == null) { return null; }
                var result = Expression.Lambda<Func<T, T>>(body, operation.ToString(), x.Cache().Repeat(1)).Compile();
                return result;
            }
            catch (Exception) { return null; }
        }
        /// <summary>
        /// 将 <see cref="System.Linq.Expressions.ExpressionType"/> 转换为委托对象。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="operation"></param>
        /// <returns></returns>
        public static Func<T, T, TResult> ToFunc<T, TResult>(this System.Linq.Expressions.ExpressionType operation)
        {
            // Both operands share type T.
            var result = operation.ToFunc<T, T, TResult>();
            return result;
        }
        /// <summary>
        /// 将 <see cref="System.Linq.Expressions.ExpressionType"/> 转换为委托对象。第一个参数为第一个类，第二个参数为第二个类。
        /// </summary>
        /// <typeparam name="TX">类的类型</typeparam>
        /// <typeparam name="TY">对象的类型</typeparam>
        /// <param name="operation">要转换的运算</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<TX, TY, TResult> ToFunc<TX, TY, TResult>(this System.Linq.Expressions.ExpressionType operation)
        {
            try
            {
                var x = Expression.Parameter(typeof(TX));
                var y = Expression.Parameter(typeof(TY));
                // MakeBinary picks the operator and its result type; example: Equal on Int32 gives
                // Boolean, so TResult must be Boolean, otherwise Lambda throws and null is
                // returned.
                var body = Expression.MakeBinary(operation, x, y);
                if (body == null) { return null; }
                var result = Expression.Lambda<Func<TX, TY, TResult>>(body, operation.ToString(), TypeInference.Array(x, y)).Compile();
                return result;
            }
            catch (Exception) { return null; }
        }

        #endregion
        #region Changer
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<T, T, Boolean> ToFunc<T>(this EqualityComparison<T> @delegate)
        {
            // The Changer methods rebuild a delegate as another type with the same signature via
            // ChangeDelegate.
            return @delegate.ChangeDelegate<Func<T, T, Boolean>>();
        }
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<T, T, Int32> ToFunc<T>(this Comparison<T> @delegate)
        {
            return @delegate.ChangeDelegate<Func<T, T, Int32>>();
        }
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static EqualityComparison<T> ToComparison<T>(this Func<T, T, Boolean> @delegate)
        {
            return @delegate.ChangeDelegate<EqualityComparison<T>>();
        }
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Comparison<T> ToComparison<T>(this Func<T, T, Int32> @delegate)
        {
            return @delegate.ChangeDelegate<Comparison<T>>();
        }

        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<Boolean> ToFunc(this Predicate @delegate)
        {
            return @delegate.ChangeDelegate<Func<Boolean>>();
        }
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<T, Boolean> ToFunc<T>(this Predicate<T> @delegate)
        {
            return @delegate.ChangeDelegate<Func<T, Boolean>>();
        }
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<T1, T2, Boolean> ToFunc<T1, T2>(this Predicate<T1, T2> @delegate)
        {
            return @delegate.ChangeDelegate<Func<T1, T2, Boolean>>();
        }
        /// <summary>
        /// 修改自带的委托和实际调用的委托之间的差异。
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <param name="delegate">要用真实委托实现的动态委托</param>
        /// <returns>对象的委托。第一个参数为类，返回值仍为原类类型。</returns>
        public static Func<T1, T2> ToFunc<T1, T2>(this Converter<T1, T2> @delegate)
        {
            return @delegate.ChangeDelegate<Func<T1, T2>>();
        }
        private static TDelegate ChangeDelegate<TDelegate>(this Delegate @delegate) where TDelegate : class
        {
            var method = @delegate.Method;
            // The method and target are rebound through ToDelegate; when the method has no
            // declaring type or lives in a dynamic assembly, null is returned instead.
            if (method != null && method.DeclaringType != null && method.DeclaringType.Assembly != null && !method.DeclaringType.Assembly.IsDynamic) return method.ToDelegate<TDelegate>(@delegate.Target);
            return default(TDelegate);
        }
        #endregion

        /// <summary>
        /// 获取 Lambda 表达式的最内层的成员。
        /// </summary>
        /// <param name="ex">返回值可能为空。</param>
        /// <returns>表达式最里层对应的成员信息</returns>
        public static MemberInfo GetMember(this Expression ex)
        {
            // Looks only at the node passed in, not into its operands: for x => x.Name, passing
            // the lambda's Body, a MemberExpression, gives Name, while the lambda itself matches
            // no case and gives null. For binary and unary nodes this is the operator method, null
            // for built-in operators.
            return ex.Cache().TypeSwitch((MemberInfo)null)
                    .Case((MemberExpression node) => node.Member)
                    .Case((MethodCallExpression node) => node.Method)
                    .Case((IndexExpression node) => node.Indexer)
                    .Case((NewExpression node) => node.Constructor)
                    .Case((BinaryExpression node) => node.Method)
                    .Case((UnaryExpression node) => node.Method)
                    .Case((SwitchExpression node) => node.Comparison)
                    .Result;
        }
        /// <summary>
        /// 获取 Lambda 表达式的最内层的成员所在的实例。仅处理了 MemberExpression、MethodCallExpression、IndexExpression。
        /// </summary>
        /// <param name="ex"></param>
        /// <returns>成员的实例，返回值可能为空。</returns>
        public static Object GetMemberInstance(this Expression ex)
        {
            // The instance expression is evaluated with ToValue when present; static members and
            // other node kinds give null.
            var item = ex.Cache().TypeSwitch()
                .Case((MemberExpression node) => node.Expression)
                .Case((MethodCallExpression node) => node.Object)
                .Case((IndexExpression node) => node.Object)
                .Result;
            return item.Cache().IfNotNull(obj => obj.ToValue(), (object)null);
        }

        /// <summary>
        /// 通过反射获取静态方法。
        /// 若通过名称搜索到的静态方法为泛型方法，会查找该类型为这些泛型参数可能为的几种类型时的方法。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="type">静态类</param>
        /// <param name="name">方法名称</param>
        /// <returns></returns>
        public static Func<T> GetFunc<T>(this Type type, String name)
        {
            // Each GetFunc overload passes its Func type to GetFuncDelegate, which derives the
            // parameter and return types from it.
            var result = GetFuncDelegate<Func<T>>(type, name);
            return result;
        }
        /// <summary>
        /// 通过反射获取静态方法。
        /// 若通过名称搜索到的静态方法为泛型方法，会查找该类型为这些泛型参数可能为的几种类型时的方法。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="type">静态类</param>
        /// <param name="name">方法名称</param>
        /// <returns></returns>
        public static Func<T, TResult> GetFunc<T, TResult>(this Type type, String name)
        {
            var result = GetFuncDelegate<Func<T, TResult>>(type, name);
            return result;
        }
        /// <summary>
        /// 通过反射获取静态方法。
        /// 若通过名称搜索到的静态方法为泛型方法，会查找该类型为这些泛型参数可能为的几种类型时的方法。
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <typeparam name="T2"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="type">静态类</param>
        /// <param name="name">方法名称</param>
        /// <returns></returns>
        public static Func<T1, T2, TResult> GetFunc<T1, T2, TResult>(this Type type, String name)
        {
            var result = GetFuncDelegate<Func<T1, T2, TResult>>(type, name);
            return result;
        }

        private static TFunc GetFuncDelegate<TFunc>(this Type type, String name) where TFunc : class
        {
            Checker.NotNull(type);
            Checker.ArgumentNotNull(name);
            Checker.ArgumentTrue(typeof(TFunc).IsSubclassOf(typeof(Delegate)));
            var delegateType = typeof(TFunc);
            // The last generic argument is the return type and is nulled out so the next overload
            // drops it; example: Func<Int32, String, Boolean> gives parameters {Int32, String} and
            // return Boolean, while Func<T> gives no parameters.
            var typeArgs = delegateType.GetGenericArguments();
            var returnType = typeArgs[typeArgs.Length - 1];
            typeArgs[typeArgs.Length - 1] = null;
            return type.GetFuncDelegate<TFunc>(name, typeArgs, returnType);
        }

        /// <summary>
        /// 通过反射获取静态方法。
        /// 若通过名称搜索到的静态方法为泛型方法，会查找该类型为这些泛型参数可能为的几种类型时的方法。
        /// </summary>
        /// <typeparam name="TFunc"></typeparam>
        /// <param name="type">静态类</param>
        /// <param name="name">方法名称</param>
        /// <param name="paramTypes">参数类型</param>
        /// <param name="returnType">返回值类型</param>
        /// <returns></returns>
        private static TFunc GetFuncDelegate<TFunc>(this Type type, String name, Type[] paramTypes, Type returnType = null) where TFunc : class
        {
            paramTypes = paramTypes ?? new Type[0];
            paramTypes = paramTypes.Where().ToArray(); // 去掉 null 的类型（返回值）
            returnType = returnType ?? typeof(void);
            // The exact lookup is accepted only for a static method with the same return type and
            // parameter list; otherwise a generic method matching these types is tried.
            MethodInfo method = type.GetMethod(name, paramTypes);
            if (method == null || !method.IsStatic || method.ReturnType != returnType || !method.GetParameters().Select(p => p.ParameterType).SequenceEqual(paramTypes))
                method = type.GetGenericMethod(name, returnType, paramTypes);
            // When no exact static, non-generic match exists here, the search moves to the base
            // type, so it climbs until a type without BaseType, where Checker requires a method to
            // have been found.
            if (type.BaseType != null) if (method == null || !method.IsStatic || method.ContainsGenericParameters || method.ReturnType != returnType || !method.GetParameters().Select(p => p.ParameterType).SequenceEqual(paramTypes)) return type.BaseType.GetFuncDelegate<TFunc>(name, paramTypes, returnType);
            Checker.ArgumentTrue(method != null, 3, "there is no method.");
            var result = method.ToDelegate<TFunc>(method);
            return result;
        }

    }
}
