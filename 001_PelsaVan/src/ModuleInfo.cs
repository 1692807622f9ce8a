/*
 * Static helpers that define code-model types, pull reflection members out of lambda expressions
 * and invoke them, and read the call stack and entry point. The short DefineType and
 * DefineGenericParameter overloads fill in defaults and forward to the fullest overload, which
 * builds a ClrCode object. Member lookup goes through the two private GetMember overloads. Each
 * hands the lambda to an expression searcher together with a checker delegate that accepts and
 * converts a visited member. The public Get and Invoke methods differ only in that checker and in
 * what they do with its result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using PelsaVan.Reflection;
using PelsaVan.Linq.Expressions;

namespace PelsaVan
{
    public static class ModuleInfo
    {
        /// <summary>
        /// Hides the inherited object.Equals from IntelliSense on this static class; it only
        /// forwards the call.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

        /// <summary>
        /// A missing namespace is taken from the base type. For example, a null namespace with base
        /// typeof(List&lt;int&gt;) yields System.Collections.Generic. A null base becomes object.
        /// </summary>
        public static Type DefineType(string @namespace, string name, Type owner, TypeAttributes attributes, IEnumerable<Type> generics, Type @base, IEnumerable<Type> @interface)
        {
            if (@base != null)
                @namespace = @namespace ?? @base.Namespace;
            Checker.ArgumentNotNull(@namespace);
            Checker.ArgumentNotNull(name);
            return new ClrCodeType(name, @namespace, attributes, @base ?? typeof(object), @interface, generics, owner);
        }
        public static Type DefineType(string @namespace, string name, Type owner, TypeAttributes attributes, params Type[] genericsBaseInterfaces)
        {
            var genInt = (genericsBaseInterfaces ?? new Type[0]).Where();
            // One array mixes generic parameters, base class and interfaces. The same filtered
            // sequence is passed as both generics and interfaces, and the base is the first entry
            // that is an unsealed class and not a generic parameter.
            return DefineType(@namespace, name, owner, attributes, genInt, genInt.Where(type => type.IsClass && !type.IsValueType && !type.IsSealed && !type.IsGenericParameter).FirstOrDefault(), genInt);
        }
        public static Type DefineType(string @namespace, string name, params Type[] genericsBaseInterfaces)
        {
            // Defines a public type with no owner.
            return DefineType(@namespace, name, null, TypeAttributes.Public, genericsBaseInterfaces);
        }

        public static Type DefineGenericParameter(string name, GenericParameterAttributes attributes, Type @base, IEnumerable<Type> @interface)
        {
            Checker.ArgumentNotNull(name);
            return new ClrCodeGenericParameter(name, attributes, @base, @interface, null);
        }
        public static Type DefineGenericParameter(string name, GenericParameterAttributes attributes, params Type[] contracts)
        {
            var genInt = (contracts ?? new Type[0]).Where();
            // The base constraint is picked the same way as a base class in DefineType; every
            // contract is also passed as an interface constraint.
            return DefineGenericParameter(name, attributes, genInt.Where(type => type.IsClass && !type.IsValueType && !type.IsSealed && !type.IsGenericParameter).FirstOrDefault(), genInt);
        }
        public static Type DefineGenericParameter(string name = "T", params Type[] contracts)
        {
            return DefineGenericParameter(name, GenericParameterAttributes.None, contracts);
        }

        /// <summary>
        /// T is the underlying value type of the constants, and each pair maps a constant to its
        /// member name.
        /// </summary>
        public static Type DefineEnum<T>(string @namespace, string name, Type owner = null, IEnumerable<KeyValuePair<T, string>> values = null, bool isFlag = false, TypeAttributes attributes = TypeAttributes.Public)
            where T : struct
        {
            Checker.ArgumentNotNull(@namespace);
            Checker.ArgumentNotNull(name);
            return new ClrCodeEnumType<T>(name, @namespace, attributes, isFlag, values, owner);
        }

        /// <summary>
        /// Builds and compiles a Convert expression on every call. Where no conversion exists,
        /// Expression.Convert throws and null is returned, so callers must check. For example, int
        /// to long yields a widening delegate, while string to int yields null.
        /// </summary>
        public static Func<T, TResult> GetConverter<T, TResult>()
        {
            try
            {
                var param = Expression.Parameter(typeof(T));
                var exp = Expression.Convert(param, typeof(TResult));
                if (exp == null)
                    return null;
                var func = Expression.Lambda<Func<T, TResult>>(exp, param).Compile();
                return func;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Pass a lambda such as () =&gt; new Foo(). It is only inspected, never run, and the
        /// constructor the searcher accepts is returned, or null if none is found.
        /// </summary>
        public static ConstructorInfo GetConstructor(Expression<Func<Object>> constructorLambda)
        {
            var ctor = GetMember<ConstructorInfo>(constructorLambda, member => member as ConstructorInfo);
            return ctor;
        }
        public static PropertyInfo GetProperty(Expression<Func<Object>> propertyLambda)
        {
            var prop = GetMember<PropertyInfo>(propertyLambda, member => member as PropertyInfo);
            return prop;
        }
        public static MethodInfo GetMethod(Expression<Func<Object>> methodLambda)
        {
            var mi = GetMember<MethodInfo>(methodLambda, member => member as MethodInfo);
            return mi;
        }
        public static MethodInfo GetMethod(Expression<Action> methodLambda)
        {
            var mi = GetMember<MethodInfo>(methodLambda, member => member as MethodInfo);
            return mi;
        }
        /// <summary>
        /// Allows lambdas with parameters, for any delegate type.
        /// </summary>
        public static MethodInfo GetMethod<TDelegate>(Expression<TDelegate> methodLambda)
        {
            var mi = GetMember<MethodInfo>(methodLambda, member => member as MethodInfo);
            return mi;
        }

        /// <summary>
        /// Wraps the single generic type argument into an array for the overload below.
        /// </summary>
        public static T InvokeStaticMethod<T>(Expression<Func<T>> methodLambda, Type changeGenerics, params object[] args)
        {
            return InvokeStaticMethod(methodLambda, changeGenerics.Array(), args);
        }
        /// <summary>
        /// The checker rejects non-static members, so only a static method is found. ChangeGenerics
        /// replaces its generic arguments, and it is then invoked with a null target and args as
        /// the real arguments; the values in the lambda body only name the method. The cast to T
        /// throws if the return type doesn't match.
        /// </summary>
        public static T InvokeStaticMethod<T>(Expression<Func<T>> methodLambda, Type[] changeGenerics, params object[] args)
        {
            var mi = GetMember<MethodInfo>(methodLambda, member =>
            {
                if (!member.IsStatic())
                    return null;
                return member as MethodInfo;
            });
            Checker.ArgumentTrue(mi != null);
            var result = (T)mi.ChangeGenerics(changeGenerics).Invoke(null, args);
            return result;
        }
        public static T InvokeInstanceMethod<T>(Expression<Func<T>> methodLambda, Type changeGenerics, params object[] args)
        {
            return InvokeInstanceMethod(methodLambda, changeGenerics.Array(), args);
        }
        public static T InvokeInstanceMethod<T>(Expression<Func<T>> methodLambda, Type[] changeGenerics, params object[] args)
        {
            // The key-aware searcher also passes the visited expression, from which
            // GetMemberInstance recovers the object the call is made on; that object becomes the
            // invocation target.
            var mi = GetMember<Tuple<MethodInfo, object>>(methodLambda, (member, ex) =>
            {
                if (member.IsStatic())
                    return null;
                return Tuple.Create(member as MethodInfo, ex.GetMemberInstance());
            });
            Checker.ArgumentTrue(mi != null);
            Checker.ArgumentNotNull(mi.Item2);
            var result = (T)mi.Item1.ChangeGenerics(changeGenerics).Invoke(mi.Item2, args);
            return result;
        }
        public static T TryInvokeMethod<T>(T errorValue, Expression<Action> methodLambda, Type changeGenerics, params object[] args)
        {
            return TryInvokeMethod(errorValue, methodLambda, changeGenerics.Array(), args);
        }
        /// <summary>
        /// Any failure returns errorValue: no method found, ChangeGenerics returning null, or an
        /// exception thrown by the call.
        /// </summary>
        public static T TryInvokeMethod<T>(T errorValue, Expression<Action> methodLambda, Type[] changeGenerics, params object[] args)
        {
            var mi = GetMember<MethodInfo>(methodLambda, (member, ex) => member as MethodInfo);
            if (mi == null)
                return errorValue;
            mi = mi.ChangeGenerics(changeGenerics);
            if (mi == null)
                return errorValue;
            try
            {
                // For an instance method, args[0] is the target and the rest are the arguments. An
                // instance method with empty args is not invoked at all.
                if (mi.IsStatic)
                    errorValue = (T)mi.Invoke(null, args);
                else if (args.Length > 0)
                    errorValue = (T)mi.Invoke(args[0], args.Skip(1).ToArray());
            }
            catch (Exception) { }
            return errorValue;
        }

        /// <summary>
        /// VisitContains reports whether the checker produced a value anywhere in the expression; a
        /// false result maps to null.
        /// </summary>
        private static T GetMember<T>(Expression memberLambda, Func<MemberInfo, T> checker) where T : class
        {
            Checker.ArgumentNotNull(memberLambda);
            T y;
            if (new ExpressionVisitMemberSearcher<T>(checker).VisitContains(memberLambda, out y))
                return y;
            return null;
        }
        private static T GetMember<T>(Expression memberLambda, Func<MemberInfo, Expression, T> checker) where T : class
        {
            Checker.ArgumentNotNull(memberLambda);
            T y;
            if (new ExpressionVisitMemberSearcherWithKey<T>(checker).VisitContains(memberLambda, out y))
                return y;
            return null;
        }

        public static Boolean IsSTAThread
        {
            get
            {
                // Assembly.GetEntryAssembly() returns null when called from unmanaged code or some
                // hosts. In that case the property returns false.
                var entry = Assembly.GetEntryAssembly();
                if (entry == null)
                    return false;
                // Attributes on the entry point method are matched by exact type, so a subclass of
                // STAThreadAttribute would not count.
                var res = entry.EntryPoint.Cache().IfNotNull(ep =>
                            ep.GetCustomAttributes(false).Select(obj => obj.GetType()).Contains(typeof(STAThreadAttribute)), false);
                return res;
            }
        }

        /// <summary>
        /// The + 1 drops this method's own frame. Source file information is requested through the
        /// true argument.
        /// </summary>
        public static StackFrame[] GetStackFrames(int skipFrames)
        {
            var enable = true;
            var frames = new StackTrace((skipFrames.LimitMin(0)) + 1, true)
                                    .GetFrames()
                                    .TakeWhile(frame =>
                                    {
                                        var method = frame.GetMethod();
                                        // Frames run up to and including the first one named Main
                                        // or equal to Assert.DebugEntry. Host frames beneath that
                                        // point are cut off.
                                        if (method.Name == "Main" || method == Assert.DebugEntry)
                                        {
                                            // The flag flips only after the boundary frame has
                                            // returned true, so that frame is kept and every later
                                            // frame is dropped.
                                            enable = false;
                                            return true;
                                        }
                                        else
                                        {
                                            return enable;
                                        }
                                    })
                                    .ToArray();
            return frames;
        }

        /// <summary>
        /// With the + 1, level 0 returns the method that called CallingMethod, and the default of 1
        /// returns that method's caller. The result is null when the stack is shorter.
        /// </summary>
        public static MethodBase CallingMethod(int callingLevel = 1)
        {
            var mb = new StackTrace((callingLevel.LimitMin(0)) + 1, false)
                                        .GetFrames()
                                        .Select(frame => frame.GetMethod())
                                        .FirstOrDefault();
            return mb;
        }

        public static IDynamicPropertyClass<TClass>[] GetDynamicDelegates<TClass>()
        {
            // Only instance properties that IsDelegateMakable accepts are wrapped, and null
            // results are filtered out by the parameterless Where.
            var delegates = typeof(TClass)
                                .GetProperties()
                                .Where(info => info.IsDelegateMakable() && !info.IsStatic())
                                .Select(info => info.ToDynamicDelegateClass<TClass>())
                                .Where()
                                .ToArray();
            return delegates;
        }

        public static IDynamicProperty<TClass, T>[] GetDynamicDelegates<TClass, T>()
        {
            // Also requires the property type to inherit T, so each wrapper can be typed as T.
            var delegates = typeof(TClass)
                                .GetProperties()
                                .Where(info => info.IsDelegateMakable() && !info.IsStatic() && info.PropertyType.Inherits(typeof(T)))
                                .Select(info => info.ToDynamicDelegate<TClass, T>())
                                .Where()
                                .ToArray();
            return delegates;
        }
    }
}
