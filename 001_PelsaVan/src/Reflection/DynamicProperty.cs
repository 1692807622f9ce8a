/*
 * Wraps one instance property in compiled getter and setter delegates, so the property can be read
 * or written without reflection on each call. The constructor builds four getters and, when a
 * public setter exists, four setters, one for each mix of typed or Object instance and typed or
 * Object value, all through ToDynamicDelegate in ExpressionForDelegates. The explicit interface
 * members hand out the matching pair, so which delegate a caller gets depends only on the
 * interface type it holds.
 */
namespace PelsaVan.Reflection
{
    using Linq.Expressions;
    using System;
    using System.Reflection;
    using Text;

    /// <summary>
    /// 编译时不确定支持的属性类
    /// </summary>
    /// <typeparam name="TClass">类型</typeparam>
    /// <typeparam name="T">对象类型</typeparam>
    internal partial class DynamicProperty<TClass, T> : ComponentModel.PelsaVanCore.NonElement, IDynamicProperty<TClass, T>
    {
        private readonly System.Reflection.PropertyInfo _info;
        /// <summary>
        /// Suffix scheme for these fields: no suffix is typed instance and typed value, _c is typed
        /// instance with an Object value, _o is an Object instance with a typed value, _oo is
        /// Object for both.
        /// </summary>
        private readonly Func<TClass, T> _getter;
        private readonly Func<TClass, Object> _getter_c;
        private readonly Func<Object, T> _getter_o;
        private readonly Func<Object, Object> _getter_oo;
        /// <summary>
        /// The four setter fields stay null for a property without a public set accessor, and
        /// HasSetter reports that from _setter alone.
        /// </summary>
        private readonly Action<TClass, T> _setter;
        private readonly Action<TClass, Object> _setter_c;
        private readonly Action<Object, T> _setter_o;
        private readonly Action<Object, Object> _setter_oo;

        /// <summary>
        /// 获取属性的 Get 属性集
        /// </summary>
        public System.Reflection.PropertyInfo Info { get { return _info; } }
        /// <summary>
        /// 获取一个值，该值表示属性是否包含 Set 方法访问器。
        /// 如果 Set 方法访问器不 null，属性包含 Set 方法； 否则为 false。
        /// </summary>
        public Boolean HasSetter { get { return _setter != null; } }
        Func<Object, Object> IDynamicProperty.Get { get { return _getter_oo; } }
        Action<Object, Object> IDynamicProperty.Set { get { return _setter_oo; } }
        Func<Object, T> IDynamicProperty<T>.Get { get { return _getter_o; } }
        Action<Object, T> IDynamicProperty<T>.Set { get { return _setter_o; } }
        Func<TClass, Object> IDynamicPropertyClass<TClass>.Get { get { return _getter_c; } }
        Action<TClass, Object> IDynamicPropertyClass<TClass>.Set { get { return _setter_c; } }
        Func<TClass, T> IDynamicProperty<TClass, T>.Get { get { return _getter; } }
        Action<TClass, T> IDynamicProperty<TClass, T>.Set { get { return _setter; } }

        /// <summary>
        /// Internal, so ExpressionForDelegates creates closed instances through Activator with
        /// BindingFlags.NonPublic.
        /// </summary>
        internal DynamicProperty(System.Reflection.PropertyInfo info)
        {
            _info = info;
            // The parameterless GetGetMethod and GetSetMethod return only public accessors, so a
            // private setter makes the wrapper read-only.
            var getter = info.GetGetMethod();
            var setter = info.GetSetMethod();
            // Each conversion compiles a separate lambda; for an Int32 property, _getter_oo casts
            // the Object argument to the declaring type and boxes the Int32 result.
            _getter = getter.ToDynamicDelegate<Func<TClass, T>>();
            _getter_c = getter.ToDynamicDelegate<Func<TClass, Object>>();
            _getter_o = getter.ToDynamicDelegate<Func<Object, T>>();
            _getter_oo = getter.ToDynamicDelegate<Func<Object, Object>>();
            if (setter != null)
            {
                _setter = setter.ToDynamicDelegate<Action<TClass, T>>();
                _setter_c = setter.ToDynamicDelegate<Action<TClass, Object>>();
                _setter_o = setter.ToDynamicDelegate<Action<Object, T>>();
                _setter_oo = setter.ToDynamicDelegate<Action<Object, Object>>();
            }
        }

        /// <summary>
        /// Joins description, type name and property name with single spaces.
        /// </summary>
        public override String ToString()
        {
            return _info.GetDescription() + " " + _info.PropertyType.ToTypeString() + " " + _info.Name;
        }
    }
}
