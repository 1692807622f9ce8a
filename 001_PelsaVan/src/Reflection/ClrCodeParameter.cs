/*
 * Represents a method parameter built in memory from just a type, a name and an optional default
 * value. DefaultValue and RawDefaultValue both return the one stored value. Attributes carries
 * HasDefault only when the three-argument constructor is used, so callers can tell "no default"
 * from "default of null".
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace PelsaVan.Reflection
{
    internal partial class ClrCodeParameter : ParameterInfo
    {
        private readonly ParameterAttributes _atributes;
        private readonly object _default_value;
        private readonly string _name;
        private readonly Type _type;

        /// <summary>
        /// Hides the inherited static object helpers from editor completion while keeping their
        /// behaviour; the ReferenceEquals below does the same.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) => object.Equals(objA, objB);

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) => object.ReferenceEquals(objA, objB);

        private ClrCodeParameter(Type type, string name, object defaultValue, bool hasDefault)
        {
            Checker.ArgumentNotNull(type, 3);
            Checker.ArgumentNotNull(name, 3);
            _type = type;
            _name = name;
            _default_value = defaultValue;
            // The only flag ever set is HasDefault; every other ParameterAttributes bit stays
            // clear.
            _atributes = hasDefault ? ParameterAttributes.HasDefault : 0;
        }
        /// <summary>
        /// HasDefault stays clear here, so the stored value is not marked as a default.
        /// </summary>
        public ClrCodeParameter(Type type, string name) : this(type, name, name, false) { }
        public ClrCodeParameter(Type type, string name, object defaultValue) : this(type, name, defaultValue, true) { }
        public override object DefaultValue => _default_value;
        public override object RawDefaultValue => _default_value;
        public override ParameterAttributes Attributes => _atributes;
        public override string Name => _name;
        public override Type ParameterType => _type;
    }
}
