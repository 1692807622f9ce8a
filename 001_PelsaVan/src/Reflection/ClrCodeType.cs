/*
 * Gives an in-memory type its Type-facing behaviour on top of ClrCodeTypeCore. This covers a
 * declaring type that decides namespace and nested flags, names carrying a backtick count of
 * generic arguments, and equality by structure. Generic instantiation passes this type as the
 * definition to a new ClrCodeType. Queries for methods, fields, properties, events and
 * constructors always come back null or empty, and assembly, module, GUID and qualified name are
 * fixed, so such a type carries shape but no callable members.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace PelsaVan.Reflection
{
    internal partial class ClrCodeType : ClrCodeTypeCore
    {
        /// <summary>
        /// Null for a top-level type; when set it supplies Namespace, and ClrCodeTypeCore uses it
        /// to turn visibility into nested flags and MemberType into NestedType.
        /// </summary>
        private readonly Type _declaring_type;

        #region constructor
        public ClrCodeType(string name, string @namespace, TypeAttributes attributes, Type @base, IEnumerable<Type> @interface, IEnumerable<Type> genaricParameters, Type owner)
            : base(name, @namespace, attributes, @base, @interface, genaricParameters)
        {
            _declaring_type = owner;
        }

        /// <summary>
        /// A closed instantiation keeps the definition's declaring type, so it stays nested in the
        /// same place.
        /// </summary>
        public ClrCodeType(ClrCodeTypeCore def, Type[] typeArguments) : base(def, typeArguments) { _declaring_type = def.DeclaringType; }
        #endregion

        /// <summary>
        /// The checks that the type is a generic definition and that the argument count matches run
        /// in the ClrCodeTypeCore constructor this reaches.
        /// </summary>
        public sealed override Type MakeGenericType(params Type[] typeArguments) => new ClrCodeType(this, typeArguments);

        /// <summary>
        /// Generic parameters skip the namespace; e.g. namespace "A", core name "Map" and arguments
        /// X and Y give "A.Map`2[X,Y]", with the arguments' texts joined by commas.
        /// </summary>
        public sealed override string ToString()
        {
            var prefix = (Namespace.Length > 0 && !IsGenericParameter ? Namespace + "." : "")
                + NameCore;
            if (IsGenericType)
            {
                var args = GetGenericArguments();
                return prefix + "`" + args.Length + "[" + args.ToStrings().ToSingleString(",") + "]";
            }
            else
            {
                return prefix;
            }
        }



        #region base class behavior
        /// <summary>
        /// Equality is structural, not by reference: for generic types only the argument count is
        /// compared, not the arguments themselves. Since Assembly is always null here, two such
        /// types from different builders can still match.
        /// </summary>
        public override bool Equals(Type o) => Name == o.Name
            && Namespace == o.Namespace
            && Attributes == o.Attributes
            && BaseType == o.BaseType
            && IsGenericType == o.IsGenericType
            && Assembly == o.Assembly
            && (IsGenericType ? GetGenericArguments().Length == o.GetGenericArguments().Length : true);

        /// <summary>
        /// Any object that is not a Type is never equal.
        /// </summary>
        public override bool Equals(object o) => o is Type casted && Equals(casted);
        /// <summary>
        /// The hash is derived from the name and namespace, which Equals also compares.
        /// </summary>
        public override int GetHashCode() => Name.GetHashCode() ^ (Namespace?.GetHashCode() ?? 0);
        #endregion

        #region actual impl
        public override Type DeclaringType => _declaring_type;
        /// <summary>
        /// A nested type ignores its own stored namespace and reports the declaring type's, which
        /// also feeds ToString and FullName.
        /// </summary>
        public override string Namespace => _declaring_type != null ? _declaring_type.Namespace : base.Namespace;
        private string GenericCountText => IsGenericType ? "`" + GetGenericArguments().Length : "";
        /// <summary>
        /// e.g. core name "Map" with two arguments gives "Map`2"; a non-generic type gets no
        /// suffix.
        /// </summary>
        public sealed override string Name => NameCore + GenericCountText;
        /// <summary>
        /// Recursive: a closed type counts as open while any of its arguments still holds a generic
        /// parameter, at any depth.
        /// </summary>
        public sealed override bool ContainsGenericParameters => IsGenericParameter || IsGenericTypeDefinition || IsGenericType && GetGenericArguments().Where(arg => arg.ContainsGenericParameters).Any();
        /// <summary>
        /// With ignoreCase both names are upper-cased before comparing; otherwise the match is
        /// exact.
        /// </summary>
        public sealed override Type GetInterface(string name, bool ignoreCase) => GetInterfaces()
            .Where()
            .Where(ignoreCase
                ? (Func<Type, bool>)(inf => inf.Name.ToUpper() == name.ToUpper())
                : (Func<Type, bool>)(inf => inf.Name == name))
            .FirstOrDefault();
        public sealed override Type GetNestedType(string name, BindingFlags bindingAttr) => GetNestedTypes(bindingAttr).Where().Where(type => type.Name == name).FirstOrDefault();
        /// <summary>
        /// Both attribute queries go through GetCustomAttributes(bool), so anything a subclass adds
        /// there, such as the enum type's Flags attribute, is seen; an attribute matches when its
        /// runtime type inherits the requested type.
        /// </summary>
        public sealed override bool IsDefined(Type attributeType, bool inherit) => GetCustomAttributes(inherit).Where().Where(att => att.GetType().Inherits(attributeType)).Any();
        public sealed override object[] GetCustomAttributes(Type attributeType, bool inherit) => GetCustomAttributes(inherit).Where().Where(att => att.GetType().Inherits(attributeType)).ToArray();
        /// <summary>
        /// Value type is decided from the base type alone; a type without one is not a value type.
        /// </summary>
        protected sealed override bool IsValueTypeImpl() => BaseType.Inherits(typeof(ValueType));
        /// <summary>
        /// Overridden by the enum subclass; every other type built here reports false.
        /// </summary>
        public override bool IsEnum => false;
        public override bool IsGenericParameter => false;
        public override string FullName => ToString();
        /// <summary>
        /// No runtime type stands behind this one, so it is its own underlying system type.
        /// </summary>
        public override Type UnderlyingSystemType => this;
        protected override bool HasElementTypeImpl() => false;
        protected override bool IsArrayImpl() => false;
        protected override bool IsByRefImpl() => false;
        protected override bool IsPointerImpl() => false;
        public sealed override Assembly Assembly => null;
        public override Type GetElementType() => null;
        public override Type[] GetNestedTypes(BindingFlags bindingAttr) => Type.EmptyTypes;
        /// <summary>
        /// Subclasses extend this empty list.
        /// </summary>
        public override object[] GetCustomAttributes(bool inherit) => new object[0];
        protected override bool IsCOMObjectImpl() => false;
        protected override bool IsPrimitiveImpl() => false;
        public sealed override Module Module => null;
        public sealed override string AssemblyQualifiedName => "";
        public sealed override Guid GUID => Guid.Empty;
        /// <summary>
        /// Member lookups from here on return null or empty arrays, so reflection over these types
        /// finds no constructors, events, fields, methods or properties, and InvokeMember yields
        /// null.
        /// </summary>
        protected sealed override ConstructorInfo GetConstructorImpl(BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers) => null;
        public sealed override ConstructorInfo[] GetConstructors(BindingFlags bindingAttr) => new ConstructorInfo[0];
        public sealed override EventInfo GetEvent(string name, BindingFlags bindingAttr) => null;
        public sealed override EventInfo[] GetEvents(BindingFlags bindingAttr) => new EventInfo[0];
        public sealed override FieldInfo GetField(string name, BindingFlags bindingAttr) => null;
        public sealed override FieldInfo[] GetFields(BindingFlags bindingAttr) => new FieldInfo[0];
        public sealed override MemberInfo[] GetMembers(BindingFlags bindingAttr) => new MemberInfo[0];
        protected sealed override MethodInfo GetMethodImpl(string name, BindingFlags bindingAttr, Binder binder, CallingConventions callConvention, Type[] types, ParameterModifier[] modifiers) => null;
        public sealed override MethodInfo[] GetMethods(BindingFlags bindingAttr) => new MethodInfo[0];
        public sealed override PropertyInfo[] GetProperties(BindingFlags bindingAttr) => new PropertyInfo[0];
        protected sealed override PropertyInfo GetPropertyImpl(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers) => null;
        public sealed override object InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] namedParameters) => null;

        #endregion
    }
}
