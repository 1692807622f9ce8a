/*
 * Describes a constructor of a type under construction as a ConstructorInfo built from an owner
 * type, attributes and a parameter list. The constructor checks its inputs and stores them once,
 * and every later reflection query reads those stored fields. The name, the declaring type and the
 * reflected type all come from the owner, and custom-attribute queries report that none exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace PelsaVan.Reflection
{
    internal partial class ClrCodeConstructor : ConstructorInfo
    {
        private readonly MethodAttributes _attributes;
        private readonly Type _owner;
        private readonly ParameterInfo[] _parameters;

        public ClrCodeConstructor(Type owner, MethodAttributes attributes, IEnumerable<ParameterInfo> parameters)
        {
            PelsaVan.Checker.ArgumentNotNull(owner, 1, null);
            PelsaVan.Checker.ArgumentNotNull(parameters, 1, null);

            _attributes = attributes;
            _owner = owner;
            // The sequence is materialised into a new array here, so a lazy enumerable is read
            // only once and later changes to the caller's collection don't reach this object.
            _parameters = parameters.Where().ToArray();
        }

        #region Name
        /// <summary>
        /// The constructor takes the owner's type name rather than a ".ctor" style name.
        /// </summary>
        public override string Name { get { return _owner.Name; } }
        public override MethodAttributes Attributes { get { return _attributes; } }
        public override Type DeclaringType { get { return _owner; } }
        public override Type ReflectedType { get { return DeclaringType; } }
        #endregion

        #region Parameters
        /// <summary>
        /// Returns a fresh copy on each call, so callers can't alter the stored parameter array.
        /// </summary>
        public override ParameterInfo[] GetParameters() { return _parameters.ToArray(); }
        public override MethodImplAttributes GetMethodImplementationFlags() { return MethodImplAttributes.IL; }
        #endregion

        #region Invoke
        public override RuntimeMethodHandle MethodHandle { get { return default(RuntimeMethodHandle); } }
        public override object Invoke(BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture) { return null; }
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture) { return null; }
        #endregion

        #region Attributes
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[] { }; }
        public override object[] GetCustomAttributes(bool inherit) { return new object[] { }; }
        public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        #endregion
    }
}
