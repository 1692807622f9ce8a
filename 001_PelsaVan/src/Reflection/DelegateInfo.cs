using System;
using System.Linq;
using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Reflection
{
    /// <summary>
    /// Represents an information of a <see cref="System.Delegate"/> type
    /// </summary>
    public class DelegateInfo : PelsaVanCore.NonElement
    {
        private readonly Type _delegate;
        private readonly Type _return;
        private readonly ReadOnlyVector<Type> _parameters;
        private readonly DelegateInfo _generic_definition;
        private DelegateInfo(Type @delegate, Type @return, Type[] @params, DelegateInfo genericDefinition = null)
        {
            _delegate = @delegate;
            _return = @return;
            _parameters = @params.ToReadOnlyVector();
            // An instance built without a definition is its own definition, and ChangeGenerics
            // matches against this instance's Return and Parameters.
            _generic_definition = genericDefinition ?? this;
        }
        /// <summary>
        /// The <see cref="System.Delegate"/> type
        /// </summary>
        public Type Delegate { get { return _delegate; } }
        /// <summary>
        /// The return type of this <see cref="System.Delegate"/>
        /// </summary>
        public Type Return { get { return _return; } }
        /// <summary>
        /// The parameter types of this <see cref="System.Delegate"/>
        /// </summary>
        public ReadOnlyVector<Type> Parameters { get { return _parameters; } }
        #region FromTypeAndDelegateDefinition
        /// <summary>
        /// Create the instance of <see cref="DelegateInfo"/> by the definition <see cref="System.Type"/>
        /// </summary>
        /// <param name="delegate">the type of the <see cref="System.Delegate"/></param>
        /// <param name="return">the return type of the <see cref="System.Delegate"/></param>
        /// <param name="params">the parameter types of the <see cref="System.Delegate"/>.</param>
        /// <returns>the <see cref="DelegateInfo"/> instance.</returns>
        public static DelegateInfo FromTypeAndDelegateDefinition(Type @delegate,
            Type @return, IEnumerable<Type> @params)
        {
            Checker.ArgumentNotNull(@delegate);
            Checker.ArgumentNotNull(@return);
            Checker.ArgumentNotNull(@params);
            Checker.ArgumentTrue(@delegate.Inherits(typeof(Delegate)));
            // A closed generic type is rejected because ChangeGenerics substitutes only the
            // definition's generic parameters. Return and params written in the delegate's own
            // generic parameters get replaced later; any other types are kept as given.
            Checker.ArgumentTrue(!@delegate.IsGenericType || @delegate.IsGenericTypeDefinition,
                1, "the delegate must be generic type definition");
            return new DelegateInfo(@delegate, @return, @params.Where().ToArray());
        }
        #endregion
        #region FromType
        /// <summary>
        /// Create the instance of <see cref="DelegateInfo"/> by only giving information of the return type and parameter types of the <see cref="System.Delegate"/>
        /// </summary>
        /// <param name="return">the return type of the <see cref="System.Delegate"/></param>
        /// <param name="params">the parameter types of the <see cref="System.Delegate"/>.</param>
        /// <returns>the <see cref="DelegateInfo"/> instance if success, otherwise null</returns>
        public static DelegateInfo FromType(Type @return, IEnumerable<Type> @params)
        {
            Checker.ArgumentNotNull(@return);
            Checker.ArgumentNotNull(@params);
            var p = @params.Where().ToArray();
            // Both lists hold 17 entries, indexed by parameter count from 0 to 16, so 17 or more
            // parameters give null. The lists have the same count, so this check also covers
            // __funcs.
            if (p.Length >= __actions.Count)
                return null;
            if (@return == typeof(void))
            {
                var action = __actions[p.Length];
                return new DelegateInfo(action.Delegate.ChangeGenerics(p), @return, p, action);
            }
            var func = __funcs[p.Length];
            // Func lists the parameters first and the return type last, e.g. (int, string)
            // returning bool gives Func<int, string, bool>.
            return new DelegateInfo(func.Delegate.ChangeGenerics(p.ConcatItem(@return).ToArray()), @return, p, func);
        }
        #endregion
        #region FromDelegateType
        /// <summary>
        /// Get the <see cref="DelegateInfo"/> from the specified <see cref="System.Type"/> of the delegate
        /// </summary>
        /// <param name="delegate">If it is a <see cref="System.Action"/> case, it can be the <see cref="System.Delegate"/> or an <see cref="Action"/> with N (from 0 to 16) generic arguments.
        /// If it is a <see cref="System.Func{TResult}"/> case, the type can be the <see cref="System.Delegate"/> or a <see cref="Func{TResult}"/> with N + 1 (from 1 to 17) generic arguments.
        /// If it is not the two cases mentioned above, it can be one of the <see cref="ReadOnlyVector{T}"/> of <see cref="System.Type"/> defined in this <see cref="DelegateInfo"/>'s "Custom" field.
        /// If it can not be found in the list of the "Custom" field, the result is null.</param>
        /// <returns>the <see cref="DelegateInfo"/> instance only if it is found, otherwise null.</returns>
        public static DelegateInfo FromDelegateType(Type @delegate)
        {
            Checker.ArgumentNotNull(@delegate);
            Checker.ArgumentTrue(@delegate.Inherits(typeof(Delegate)));
            var @def = @delegate.ToGenericTypeDefinition();
            // Dispatch is on the first letter of the definition's name, so a custom delegate is
            // found only if its name starts with P, C or E; one starting with another letter needs
            // its own case here. A type starting with A or F that is not a listed Action or Func
            // gives null.
            switch (@def.Name[0])
            {
                case 'A':
                    return __actions.Where(info => info.Delegate == @def)
                        .Select(info => @def.IsGenericType ? info.ChangeGenerics(@delegate.GetGenericArguments()) : info)
                        .FirstOrDefault();
                case 'F':
                    return __funcs.Where(info => info.Delegate == @def)
                        .Select(info => @def.IsGenericType ? info.ChangeGenerics(@delegate.GetGenericArguments()) : info)
                        .FirstOrDefault();
                case 'P':
                case 'C':
                case 'E':
                    return __custom.Where(info => info.Delegate == @def)
                        .Select(info => @def.IsGenericType ? info.ChangeGenerics(@delegate.GetGenericArguments()) : info)
                        .FirstOrDefault();
                default:
                    return null;
            }
        }
        #endregion
        /// <summary>
        /// Gets the generic <see cref="DelegateInfo"/>. In spite of the name of the method, the result is possibly not a definition.
        /// Use <see cref="System.Type.IsGenericTypeDefinition"/> to check whether the <see cref="Delegate"/> field of result is a generic type definition or not explicitly.
        /// </summary>
        /// <returns>the <see cref="DelegateInfo"/> instance.</returns>
        public DelegateInfo GetGenericDelegateDefinition() { return _generic_definition; }
        #region ChangeGenerics
        /// <summary>
        /// Change the generic arguments of <see cref="Delegate"/> type, and the <see cref="Return"/> and <see cref="Parameters"/> will be changed in the same time.
        /// </summary>
        /// <param name="genericArgs">some <see cref="System.Type"/>(s) of the generic arguments.
        /// The order of this parameter should consider the argument for the return type and the arguement for the parameter types.
        /// One more than the count of the generic arguments of <see cref="Parameters"/> first.
        /// Then the order of the generic arguments of <see cref="Parameters"/>.</param>
        /// <returns>a new <see cref="DelegateInfo"/> instance.</returns>
        public DelegateInfo ChangeGenerics(Type[] genericArgs)
        {
            var genericedDelegate = Delegate.ChangeGenerics(genericArgs);
            // A null from the type-level change passes through as null. A non-generic result has
            // nothing to substitute, so this instance is returned unchanged.
            if (genericedDelegate == null)
                return null;
            else if (!genericedDelegate.IsGenericType)
                return this;
            // Pairs each generic parameter of the delegate's definition (Value) with the supplied
            // argument at the same position (Key), so genericArgs must follow the definition's own
            // parameter order.
            var args_def_pair = Delegate.ToGenericTypeDefinition().GetGenericArguments().ZipKey(genericArgs);
            // A return type that is not a generic parameter, such as void, bool or int, finds no
            // pair and is kept.
            var genericedReturn = args_def_pair
                .Where(pair => pair.Value == _generic_definition.Return)
                .SelectKey()
                .FirstOrDefault() ?? Return;
            // Each parameter is matched against the definition's parameter at the same index, not
            // the current one. A generic parameter used twice is replaced at both positions:
            // Comparison<T> with [string] gives parameters [string, string].
            var genericedParams = Parameters
                .Select((param, i) => args_def_pair
                    .Where(pair => pair.Value == _generic_definition.Parameters[i])
                    .SelectKey()
                    .FirstOrDefault() ?? param)
                .ToArray();
            // The root definition is carried forward so a later ChangeGenerics on this result
            // still matches against the open generic parameters.
            return new DelegateInfo(genericedDelegate, genericedReturn, genericedParams, _generic_definition);
        }
        #endregion
        private static readonly ReadOnlyVector<DelegateInfo> __funcs;
        /// <summary>
        /// One or more <see cref="DelegateInfo"/>(s) of the <see cref="System.Func{TResult}"/>
        /// </summary>
        public static ReadOnlyVector<DelegateInfo> FuncsInfo { get { return __funcs; } }
        static DelegateInfo()
        {
            #region preparing
            #region types of funcs
            // object only fills the type arguments so each arity can be named; only the generic
            // definitions are kept at the end of the static constructor.
            var funcs = new[]
                    {
                        typeof(System.Func<object>),
                        typeof(System.Func<object, object>),
                        typeof(System.Func<object, object, object>),
                        typeof(System.Func<object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Func<object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                    };
            #endregion
            #region types of actions
            var actions = new[]
                    {
                        typeof(System.Action<object>),
                        typeof(System.Action<object, object>),
                        typeof(System.Action<object, object, object>),
                        typeof(System.Action<object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                        typeof(System.Action<object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>),
                    };
            #endregion
            #endregion
            // The last generic argument of Func is the result and the rest are parameters:
            // Func<T1, T2, TResult> gives Return TResult and Parameters [T1, T2].
            __funcs = funcs.Select(func => func.GetGenericTypeDefinition())
                .ZipKey(func => func.GetGenericArguments()).Select(pair =>
                    new DelegateInfo(pair.Value, pair.Key[pair.Key.Length - 1], pair.Key.Take(pair.Key.Length - 1).ToArray())).ToArray().ToReadOnlyVector();
            // Every generic argument of Action is a parameter and the return is void. FromType
            // indexes this list by parameter count, so the non-generic System.Action must end up
            // at index 0.
            __actions = actions.Select(action => action.GetGenericTypeDefinition()).Select(action => new DelegateInfo(action, typeof(void), action.GetGenericArguments()))
                .ConcatInFirst(new[] { new DelegateInfo(typeof(System.Action), typeof(void), Type.EmptyTypes) }).ToArray().ToReadOnlyVector();
            __custom = DelegatesInfoCustomCore().ToArray().ToReadOnlyVector();
        }
        private static readonly ReadOnlyVector<DelegateInfo> __actions;
        /// <summary>
        /// One or more <see cref="DelegateInfo"/>(s) of the <see cref="System.Action"/>
        /// </summary>
        public static ReadOnlyVector<DelegateInfo> ActionsInfo { get { return __actions; } }
        private static readonly ReadOnlyVector<DelegateInfo> __custom;
        /// <summary>
        /// One or more <see cref="DelegateInfo"/>(s) of the other custom types of <see cref="System.Delegate"/>
        /// </summary>
        public static ReadOnlyVector<DelegateInfo> DelegatesInfoCustom { get { return __custom; } }
        /// <summary>
        /// Generic entries are stored as open definitions with Return and Parameters expressed in
        /// their generic parameters, so ChangeGenerics can substitute them. Names must begin with
        /// P, C or E to be reachable from FromDelegateType.
        /// </summary>
        private static IEnumerable<DelegateInfo> DelegatesInfoCustomCore()
        {
            Type raw;

            raw = typeof(Predicate);
            yield return new DelegateInfo(raw, typeof(bool), Type.EmptyTypes);
            raw = typeof(System.Predicate<object>).GetGenericTypeDefinition();
            yield return new DelegateInfo(raw, typeof(bool), raw.GetGenericArguments());
            raw = typeof(Predicate<object, object>).GetGenericTypeDefinition();
            yield return new DelegateInfo(raw, typeof(bool), raw.GetGenericArguments());
            raw = typeof(System.Comparison<>).GetGenericTypeDefinition();
            // Comparison<T> takes two T, so its one generic parameter fills both parameter
            // positions.
            yield return new DelegateInfo(raw, typeof(int), raw.GetGenericArguments()[0].Cache().Repeat(2).ToArray());
            raw = typeof(EqualityComparison<>).GetGenericTypeDefinition();
            yield return new DelegateInfo(raw, typeof(bool), raw.GetGenericArguments()[0].Cache().Repeat(2).ToArray());
            raw = typeof(System.Converter<,>).GetGenericTypeDefinition();
            var raw_args = raw.GetGenericArguments();
            // Converter<TInput, TOutput> returns its second generic argument and takes its first,
            // e.g. closing it with [int, string] gives Return string and Parameters [int].
            yield return new DelegateInfo(raw, raw_args[1], TypeInference.Array(raw_args[0]));
            raw = typeof(System.EventHandler);
            yield return new DelegateInfo(raw, typeof(void), TypeInference.Array(typeof(object), typeof(System.EventArgs)));
            raw = typeof(System.EventHandler<>).GetGenericTypeDefinition();
            yield return new DelegateInfo(raw, typeof(void), TypeInference.Array(typeof(object), raw.GetGenericArguments()[0]));
        }
        /// <summary>
        /// Format the <see cref="TypeStringFormats.Default"/> string of the <see cref="Delegate"/> type.
        /// </summary>
        /// <returns>the string that represents the current object.</returns>
        public override string ToString()
        {
            return _delegate.ToTypeString(TypeStringFormats.Default);
        }
    }
}
