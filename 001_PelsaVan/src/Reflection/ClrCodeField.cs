/*
 * Describes a field of a type under construction as a FieldInfo holding only its owner, name,
 * attributes and field type. The constructor checks and stores these values, and the properties
 * return them unchanged. Declaring type and reflected type are both the owner, and
 * custom-attribute queries report none. The static Equals and ReferenceEquals hide the ones
 * inherited from Object for calls made through this class.
 */
using System;
using System.Reflection;
namespace PelsaVan.Reflection
{
    internal partial class ClrCodeField : FieldInfo
    {
        private readonly FieldAttributes _attributes;
        private readonly string _name;
        private readonly Type _owner;
        private readonly Type _type;

        #region Ref
        /// <summary>
        /// These forward straight to Object's own static methods, so comparisons keep Object's
        /// behaviour, and EditorBrowsableState.Never keeps them out of editor completion lists.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) { return Object.Equals(objA, objB); }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) { return Object.ReferenceEquals(objA, objB); }
        #endregion

        /// <summary>
        /// Owner, name and type are checked for null; attributes is an enum value and is stored
        /// without a check.
        /// </summary>
        public ClrCodeField(Type owner, string name, FieldAttributes attributes, Type type)
        {
            PelsaVan.Checker.ArgumentNotNull(owner, 1, null);
            PelsaVan.Checker.ArgumentNotNull(name, 1, null);
            PelsaVan.Checker.ArgumentNotNull(type, 1, null);

            _owner = owner;
            _name = name;
            _attributes = attributes;
            _type = type;
        }

        #region Name
        public override string Name { get { return _name; } }
        public override FieldAttributes Attributes { get { return _attributes; } }
        public override Type FieldType { get { return _type; } }
        public override Type DeclaringType { get { return _owner; } }
        /// <summary>
        /// ReflectedType reuses DeclaringType, so both give the constructor's owner.
        /// </summary>
        public override Type ReflectedType { get { return DeclaringType; } }
        #endregion

        #region Get/Set
        public override RuntimeFieldHandle FieldHandle { get { return default(RuntimeFieldHandle); } }
        public override object GetValue(object obj) { return null; }
        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, System.Globalization.CultureInfo culture) { }
        #endregion

        #region Attributes
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[] { }; }
        public override object[] GetCustomAttributes(bool inherit) { return new object[] { }; }
        public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        #endregion
    }
}
