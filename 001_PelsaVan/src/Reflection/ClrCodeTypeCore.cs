/*
 * Holds the stored shape of an in-memory type and builds it in one private constructor that the
 * other two constructors reach. For a new type it creates a ClrCodeGenericParameter for each
 * distinct generic parameter; for an instantiation it pairs the definition's parameters with the
 * supplied arguments. It then closes the interface list over the base type and inherited
 * interfaces. Finally it rewrites the base type and interfaces so that generic parameters are
 * replaced by their paired types. That rewrite mutates _base_type and _interfaces, so it must run
 * after both are assigned and after the generic arguments are fixed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PelsaVan.Reflection
{
    internal abstract partial class ClrCodeTypeCore : Type
    {
        private readonly TypeAttributes _attributes;
        /// <summary>
        /// Not readonly because ToGenericReplacedType swaps in the substituted base type after
        /// construction.
        /// </summary>
        private Type _base_type;
        private readonly Type[] _genaric_arguments;
        /// <summary>
        /// Refers to this object itself when the type was built from a name rather than
        /// instantiated.
        /// </summary>
        private readonly Type _generic_type_definition;
        private readonly Type[] _interfaces;
        private readonly string _name_core;
        private readonly string _name_space;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) => object.Equals(objA, objB);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

        #region base type
        protected string NameCore => _name_core;
        public override string Namespace => _name_space;
        public sealed override Type BaseType => _base_type;
        protected sealed override TypeAttributes GetAttributeFlagsImpl()
        {
            // Nested types need nested visibility flags: Public becomes NestedPublic and NotPublic
            // becomes NestedPrivate, with other bits kept; any other visibility value is returned
            // unchanged.
            return DeclaringType == null
                ? _attributes
                : (_attributes & TypeAttributes.VisibilityMask) == TypeAttributes.Public
                    ? (_attributes & ~TypeAttributes.VisibilityMask) | TypeAttributes.NestedPublic
                    : (_attributes & TypeAttributes.VisibilityMask) == TypeAttributes.NotPublic
                        ? (_attributes & ~TypeAttributes.VisibilityMask) | TypeAttributes.NestedPrivate
                        : _attributes;
        }
        public sealed override MemberTypes MemberType => base.MemberType | (DeclaringType == null ? MemberTypes.TypeInfo : MemberTypes.NestedType);

        /// <summary>
        /// Returns a fresh copy, so callers cannot alter the stored interfaces; GetGenericArguments
        /// does the same.
        /// </summary>
        public sealed override Type[] GetInterfaces() => _interfaces.ToArray();
        #endregion
        #region generic

        public sealed override Type GetGenericTypeDefinition()
        {
            // Only closed instantiations may ask; a definition or non-generic type fails
            // Checker.StateTrue.
            Checker.StateTrue(IsGenericType && !IsGenericTypeDefinition);
            return _generic_type_definition;
        }

        /// <summary>
        /// A generic type is a definition exactly when its definition is itself, which the private
        /// constructor sets when none is given.
        /// </summary>
        public override bool IsGenericTypeDefinition => IsGenericType && ReferenceEquals(this, _generic_type_definition);

        /// <summary>
        /// Generic means having at least one parameter or argument; a type whose parameter list
        /// filtered down to nothing is not generic.
        /// </summary>
        public override bool IsGenericType => _genaric_arguments.Length > 0;

        public sealed override Type[] GetGenericArguments() => _genaric_arguments.ToArray();

        /// <summary>
        /// The chained constructor runs before this body, so the pairing of parameters and
        /// arguments happens before the argument checks below.
        /// </summary>
        protected ClrCodeTypeCore(ClrCodeTypeCore def, Type[] typeArguments)
            : this(def._name_core, def._name_space, def._attributes, def._base_type, def._interfaces, null, def._generic_type_definition, typeArguments.ZipKey(def._genaric_arguments).ToArray())
        {
            Checker.ArgumentNotNull(def);
            Checker.ArgumentNotNull(typeArguments);
            Checker.ArgumentTrue(def.IsGenericType);
            Checker.ArgumentTrue(def.IsGenericTypeDefinition);
            Checker.ArgumentTrue(def._genaric_arguments.Length == typeArguments.Length);
            Checker.ArgumentTrue(def._genaric_arguments
                .Zip(typeArguments, (para, cand) => cand.IsMatchedGemerics(para))
                .All()
                );

            // A value type may not take an instantiation of its own definition as an argument,
            // since it would contain itself.
            if (IsValueType)
                Checker.ArgumentTrue(typeArguments.All(cand => cand.ToGenericTypeDefinition() != def));
        }


        public ClrCodeTypeCore(string name, string @namespace, TypeAttributes attributes, Type @base, IEnumerable<Type> @interface, IEnumerable<Type> genaricParameters)
            : this(name, @namespace, attributes, @base, @interface, genaricParameters, null, null)
        { }

        private ClrCodeTypeCore(string name, string @namespace, TypeAttributes attributes, Type @base, IEnumerable<Type> @interface, IEnumerable<Type> genaricParameters, Type genericTypeDefinition, IEnumerable<KeyValuePair<Type, Type>> genaricParamArgPairs)
        {
            // With no pairs given, only real generic parameters are kept, duplicates are dropped,
            // and each is paired with a new ClrCodeGenericParameter built from it, its position
            // and this type.
            genaricParamArgPairs = genaricParamArgPairs
                ?? (genaricParameters ?? Type.EmptyTypes)
                .Where()
                .Where(g => g.IsGenericParameter)
                .Distinct()
                .ZipValue((gp, index) => new ClrCodeGenericParameter(gp, index, this).ReturnAs<Type>()).ToArray();

            Checker.ArgumentNotNull(name);
            Checker.ArgumentNotNull(@namespace);
            Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(name));
            // A base type must be a non-sealed reference class and not a generic parameter.
            if (@base != null)
                Checker.ArgumentTrue(@base.IsClass && !@base.IsValueType && !@base.IsSealed && !@base.IsGenericParameter);

            _name_core = name;
            _name_space = @namespace;
            _attributes = attributes;

            _base_type = @base;
            // Declared interfaces plus the base type are each expanded with their own interfaces,
            // then only interfaces are kept. Duplicates are removed, and types for which IsUnknown
            // holds are compared by their ToString text.
            _interfaces = (@interface ?? Type.EmptyTypes)
                .Where()
                .Where(inf => inf.IsInterface)
                .ConcatItem(@base)
                .Where()
                .SelectMany(inf => inf.SafeGetInterfaces().ConcatInFirst(inf))
                .Where(inf => inf.IsInterface)
                .Distinct(inf => inf.IsUnknown() ? (object)inf.ToString() : inf)
                .ToArray();

            // A null definition makes this type its own definition, which IsGenericTypeDefinition
            // relies on.
            _generic_type_definition = genericTypeDefinition ?? this;
            _genaric_arguments = genaricParamArgPairs.SelectValue().ToArray();
            // Each generic parameter created here is given the same pairs, so its own types are
            // substituted too.
            foreach (var g in _genaric_arguments.OfType<ClrCodeGenericParameter>())
                g.ToGenericReplacedType(genaricParamArgPairs);

            // Adds pairs from what TypeInference.Cache returns for the definition and from every
            // base or interface argument that is still its definition's own parameter; all of
            // these map to this type.
            genaricParamArgPairs = genaricParamArgPairs.Concat(TypeInference.Cache(genericTypeDefinition).Repeat(1)
                .Concat(_interfaces.ConcatItem(_base_type)
                    .Where()
                    .SelectMany(inf => inf.GetGenericArguments().Zip(inf.ToGenericTypeDefinition().GetGenericArguments(), (arg, param) => arg == param ? param : null)))
                .Where()
                .ZipValue(from => this.ReturnAs<Type>())
                .ToArray());
            // One substitution pass over base type and interfaces with the full set of pairs.
            ToGenericReplacedType(genaricParamArgPairs);
        }

        /// <summary>
        /// Rewrites the stored base type and interfaces in place; the changed flag is not needed
        /// here.
        /// </summary>
        private void ToGenericReplacedType(IEnumerable<KeyValuePair<Type, Type>> paramArgPairs)
        {
            bool changed;
            if (_base_type != null) _base_type = ToGenericReplacedType(_base_type, paramArgPairs, out changed);
            for (int i = 0; i < _interfaces.Length; i++)
                _interfaces[i] = ToGenericReplacedType(_interfaces[i], paramArgPairs, out changed);
        }

        /// <summary>
        /// Recursive substitution. A type with no open parameters is returned as is, and a type
        /// matching a pair key is replaced outright. Otherwise each open argument is substituted
        /// and the type is rebuilt, e.g. IEnumerable&lt;T&gt; with T paired to int becomes
        /// IEnumerable&lt;int&gt;.
        /// </summary>
        private Type ToGenericReplacedType(Type from, IEnumerable<KeyValuePair<Type, Type>> paramArgPairs, out bool changed)
        {
            changed = false;
            if (!from.ContainsGenericParameters)
                return from;
            {
                // When no key matches, FirstOrDefault yields a default pair whose Value is null,
                // which means no mapping; with several matches the first wins.
                var toType = paramArgPairs.Where(pair => from == pair.Key).FirstOrDefault().Value;
                if (toType != null)
                {
                    changed = true;
                    return toType;
                }
            }
            {
                var args = from.GetGenericArguments();
                for (int i = 0; i < args.Length; i++)
                    if (args[i].ContainsGenericParameters)
                    {
                        args[i] = ToGenericReplacedType(args[i], paramArgPairs, out var childgc);
                        if (childgc) changed = true;
                    }
                // The type is rebuilt from its definition only if some argument changed; otherwise
                // the original object is kept.
                var to = changed
                    ? from.ToGenericTypeDefinition().MakeGenericType(args)
                    : from;
                return to;
            }
        }
        #endregion
    }
}
