/*
 * Wraps a PropertyInfo with getter and setter delegates made once from its accessor methods, typed
 * both as T and as object to serve the two IProperty interfaces. The base class binds either to a
 * static property or to the instance given at construction. The derived class keeps that instance
 * and rebinds every delegate when Instance is assigned.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using PelsaVan.ComponentModel;
using PelsaVan.Linq.Expressions;
using Emit = System.Reflection.Emit;

namespace PelsaVan.Reflection
{
    internal partial class Property<T> : PelsaVanCore.NonElement,
                                         IProperty<T>
    {
        private readonly PropertyInfo _info;
        /// <summary>
        /// The typed delegates and the object delegates are built together in SetObject. The
        /// setters stay null when there is no public set accessor.
        /// </summary>
        private Func<T> _getter;
        private Func<object> _getter_o;
        private Action<T> _setter;
        private Action<object> _setter_o;

        public PropertyInfo Info { get { return _info; } }
        /// <summary>
        /// Only the typed setter is checked; SetObject always assigns it together with the object
        /// setter.
        /// </summary>
        public bool HasSetter { get { return _setter != null; } }

        Func<T> IProperty<T>.Get { get { return _getter; } }
        Action<T> IProperty<T>.Set { get { return _setter; } }
        Func<object> IProperty.Get { get { return _getter_o; } }
        Action<object> IProperty.Set { get { return _setter_o; } }

        internal Property(PropertyInfo info) : this(info, null) { }
        protected Property(PropertyInfo info, object obj)
        {
            _info = info;
            SetObject(obj);
        }

        protected void SetObject(object obj)
        {
            // GetGetMethod and GetSetMethod with no arguments return only public accessors.
            var mi_getter = Info.GetGetMethod();
            var mi_setter = Info.GetSetMethod();
            // For a static property obj is ignored and the delegates have no target.
            if (mi_getter.IsStatic)
            {
                _getter = mi_getter.ToDelegate<Func<T>>();
                _getter_o = mi_getter.ToDelegate<Func<object>>();
                if (mi_setter != null)
                {
                    _setter = mi_setter.ToDelegate<Action<T>>();
                    _setter_o = mi_setter.ToDelegate<Action<object>>();
                }
            }
            else
            {
                _getter = mi_getter.ToDelegate<Func<T>>(obj);
                _getter_o = mi_getter.ToDelegate<Func<object>>(obj);
                if (mi_setter != null)
                {
                    _setter = mi_setter.ToDelegate<Action<T>>(obj);
                    _setter_o = mi_setter.ToDelegate<Action<object>>(obj);
                }
            }
        }

        public override string ToString()
        {
            var str = _info.GetDescription() + " " + _info.PropertyType.ToTypeString() + " " + _info.Name;
            return str;
        }
    }

    internal partial class Property<TClass, T> : Property<T>,
                                                 IProperty<TClass, T>
    {
        private TClass _obj;

        /// <summary>
        /// Assigning null is ignored, which keeps the previous instance and delegates. Any other
        /// value rebinds both getter and setter to it.
        /// </summary>
        public TClass Instance { get { return _obj; } set { if (value != null) { _obj = value; SetObject(_obj); } } }

        /// <summary>
        /// The base constructor binds the delegates to obj before _obj is stored.
        /// </summary>
        internal Property(PropertyInfo info, TClass obj) : base(info, obj) { _obj = obj; }
    }
}
