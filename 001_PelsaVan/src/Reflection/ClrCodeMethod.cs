/*
 * Describes a method of a type under construction, either a generic method definition or a method
 * built from one by MakeGenericMethod. Both public construction and MakeGenericMethod end in one
 * shared constructor. It builds key-value pairs that map generic types to replacements, then uses
 * those pairs to replace the return type and any parameter whose type is a key. A definition
 * stores itself as _generic_definition, and that is how IsGenericMethodDefinition tells it apart
 * from a constructed method.
 */
using PelsaVan;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
namespace PelsaVan.Reflection
{
    internal partial class ClrCodeMethod : MethodInfo
    {
        private readonly MethodAttributes _attributes;
        /// <summary>
        /// Holds the values of the pairs: the method's own generic parameter objects on a
        /// definition, and the supplied type arguments on a constructed method.
        /// </summary>
        private readonly Type[] _genaric_arguments;
        private readonly ClrCodeMethod _generic_definition;
        private readonly string _name_core;
        private readonly Type _owner;
        private readonly ParameterInfo[] _parameters;
        private readonly Type _return;

        #region Ref
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) { return Object.Equals(objA,objB); }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) { return Object.ReferenceEquals(objA, objB); }
        #endregion

        private ClrCodeMethod(ClrCodeMethod def, Type[] generics)
            : this(def._owner, def._name_core, def._attributes, def._return, def._parameters, null, def, generics.ZipKey(def._genaric_arguments).ToArray()) { }

        public ClrCodeMethod(Type owner, string name, MethodAttributes attributes, IEnumerable<Type> generics, Type @return, IEnumerable<ParameterInfo> parameters)
            : this(owner, name, attributes, @return, parameters,
            generics, null, null) { }

        private ClrCodeMethod(Type owner, string name, MethodAttributes attributes, Type @return, IEnumerable<ParameterInfo> parameters,
            IEnumerable<Type> generics, ClrCodeMethod genericDefinition, KeyValuePair<Type, Type>[] pairs)
        {
            PelsaVan.Checker.ArgumentNotNull(owner, 3, null);
            PelsaVan.Checker.ArgumentNotNull(name, 3, null);
            PelsaVan.Checker.ArgumentNotNull(@return, 3, null);
            PelsaVan.Checker.ArgumentNotNull(parameters, 3, null);

            // With pairs supplied, the definition must be a generic method definition, its
            // argument count must equal the pair count, and each argument must match its candidate
            // through IsMatchedGemerics.
            if (pairs == null) { PelsaVan.Checker.ArgumentNotNull(generics, 3, null); }
            else
            {
                PelsaVan.Checker.ArgumentNotNull(genericDefinition, 3, null);
                PelsaVan.Checker.ArgumentTrue(genericDefinition.IsGenericMethod, 3, null);
                PelsaVan.Checker.ArgumentTrue(genericDefinition.IsGenericMethodDefinition, 3, null);
                PelsaVan.Checker.ArgumentTrue(genericDefinition._genaric_arguments.Length == pairs.Length, 3, null);
                PelsaVan.Checker.ArgumentTrue(genericDefinition._genaric_arguments.Zip(pairs.SelectValue(), (para, cand) => cand.IsMatchedGemerics(para)).All(), 3, null);
            }
            // Types that aren't generic parameters are dropped and duplicates collapse, so
            // generics T, int, T yield a single pair for T, whose value is a
            // ClrCodeGenericParameter owned by this method.
            var _pairs = pairs ?? (generics ?? Type.EmptyTypes).Where().Where(g => g.IsGenericParameter).Distinct().ZipValue((gp, index) => TypeInference.ReturnAs<Type>(new ClrCodeGenericParameter(gp, index, this))).ToArray();

            #region Init Name
            _name_core = name;
            _attributes = attributes;
            #endregion

            #region Init Methods
            _owner = owner;
            _generic_definition = genericDefinition ?? this;
            _genaric_arguments = _pairs.SelectValue().ToArray();
            // The return type becomes the value of the pair whose key equals it, so a definition
            // returning T returns its own generic parameter object for T; other return types stay
            // as given.
            _return = _pairs.Where(pair => pair.Key == @return).SelectValue().FirstOrDefault(@return);
            // A parameter whose type matches a key becomes a new parameter of the replacement type
            // under the same name; a parameter with no match is kept as it is.
            _parameters = parameters.Where()
                .ZipKey(para => para.ParameterType).GroupJoin(_pairs)
                .Select(excange => excange
                    .Select(type => type.ToParameter(excange.Key.Name))
                    .FirstOrDefault(excange.Key))
                .ToArray();
            #endregion
        }

        #region Name
        public override string Name { get { return _name_core; } }
        public override MethodAttributes Attributes { get { return _attributes; } }
        public override Type DeclaringType { get { return _owner; } }
        public override Type ReflectedType { get { return DeclaringType; } }
        public override Type ReturnType { get { return _return; } }
        #endregion

        #region Generic
        public override bool ContainsGenericParameters { get { return _genaric_arguments.Any(arg => arg.IsGenericParameter); } }
        public override bool IsGenericMethod { get { return _genaric_arguments.Length > 0; } }
        public override bool IsGenericMethodDefinition { get { return IsGenericMethod && ReferenceEquals(this, _generic_definition); } }
        public override Type[] GetGenericArguments() { return _genaric_arguments.ToArray(); }
        /// <summary>
        /// Only a constructed method passes both checks, and it gets back the definition it was
        /// built from.
        /// </summary>
        public override MethodInfo GetGenericMethodDefinition() { PelsaVan.Checker.StateTrue(IsGenericMethod, 1, (string)null); PelsaVan.Checker.StateTrue(!IsGenericMethodDefinition, 1, (string)null); return _generic_definition; }
        public override MethodInfo MakeGenericMethod(params Type[] typeArguments)
        {
            // The private constructor requires this to be a generic method definition and requires
            // typeArguments to hold one entry per generic argument.
            return new ClrCodeMethod(this, typeArguments);
        }
        #endregion

        #region Parameters
        public override MethodInfo GetBaseDefinition() { return this; }
        public override ICustomAttributeProvider ReturnTypeCustomAttributes { get { return null; } }
        public override MethodImplAttributes GetMethodImplementationFlags() { return MethodImplAttributes.IL; }
        public override ParameterInfo[] GetParameters() { return _parameters.ToArray(); }
        #endregion

        #region Invoke
        public override RuntimeMethodHandle MethodHandle { get { return default(RuntimeMethodHandle); } }
        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture) { return null; }
        #endregion

        #region Attributes
        public override object[] GetCustomAttributes(Type attributeType, bool inherit) { return new object[] { }; }
        public override object[] GetCustomAttributes(bool inherit) { return new object[] { }; }
        public override bool IsDefined(Type attributeType, bool inherit) { return false; }
        #endregion
    }
}
