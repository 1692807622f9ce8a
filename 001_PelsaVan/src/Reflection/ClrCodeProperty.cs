/*
 * Describes a property that is only written as code. It is a PropertyInfo whose getter, and setter
 * when asked for, are defined on the owner type during construction. Every reflection query is
 * then answered from the stored fields. Reading or writing a value is refused. The property
 * reports no attributes, no index parameters and no custom attributes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
namespace PelsaVan.Reflection
{
    internal partial class ClrCodeProperty : PropertyInfo
    {
        private readonly MethodInfo _get;
        private readonly string _name;
        private readonly Type _owner;
        private readonly MethodInfo _set;
        private readonly Type _type;

        /// <summary>
        /// Defines the getter on the owner, and the setter too when <paramref name="setter"/> is
        /// true; both use the attributes passed in.
        /// </summary>
        public ClrCodeProperty(Type owner, string name, MethodAttributes attributes, Type type, bool setter)
        {
            PelsaVan.Checker.ArgumentNotNull(owner, 1, null);
            PelsaVan.Checker.ArgumentNotNull(name, 1, null);
            PelsaVan.Checker.ArgumentNotNull(type, 1, null);

            _owner = owner;
            _name = name;
            _type = type;
            // Accessor names take the get_ and set_ prefixes, so a property named Count gives
            // get_Count and set_Count. The getter returns the property type.
            _get = _owner.DefineMethod("get_" + _name, attributes, type);
            // The setter has a null return type and one parameter named value of the property
            // type.
            if (setter)
                _set = _owner.DefineMethod("set_" + _name, attributes, null, type.ToParameter("value"));
        }

        #region Name
        public override string Name { get { return _name; } }
        public override PropertyAttributes Attributes { get { return PropertyAttributes.None; } }
        #endregion

        #region Type
        public override Type PropertyType { get { return _type; } }
        public override Type DeclaringType { get { return _owner; } }
        /// <summary>
        /// The property is only known through its owner, so the reflected type is the declaring
        /// type.
        /// </summary>
        public override Type ReflectedType { get { return DeclaringType; } }
        /// <summary>
        /// CanRead and CanWrite follow whether the accessor fields were filled. CanWrite is false
        /// when the constructor got setter = false.
        /// </summary>
        public override bool CanRead { get { return _get != null; } }
        public override bool CanWrite { get { return _set != null; } }
        #endregion

        #region Methods
        /// <summary>
        /// nonPublic is not consulted. The result lists the getter, then the setter, and leaves out
        /// a null setter, so a read-only property gives one item.
        /// </summary>
        public override MethodInfo[] GetAccessors(bool nonPublic) { return new[] { _get, _set }.Where(method => method != null).ToArray(); }
        public override MethodInfo GetGetMethod(bool nonPublic) { return _get; }
        public override MethodInfo GetSetMethod(bool nonPublic) { return _set; }
        /// <summary>
        /// An empty array marks the property as not indexed.
        /// </summary>
        public override ParameterInfo[] GetIndexParameters() { return new ParameterInfo[] { }; }
        /// <summary>
        /// A property only written as code has no value to read or set.
        /// </summary>
        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture) { throw new NotSupportedException(); }
        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture) { throw new NotSupportedException(); }
        #endregion

        #region Attributes
        /// <summary>
        /// Both overloads return an empty array and IsDefined returns false, so attribute queries
        /// always come back empty.
        /// </summary>
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[] { }; }
        public override object[] GetCustomAttributes(bool inherit) { return new object[] { }; }
        public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        #endregion
    }
}
