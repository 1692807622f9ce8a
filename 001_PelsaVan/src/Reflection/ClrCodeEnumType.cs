/*
 * Describes an enum type that exists only in memory. The underlying type is T, and its names and
 * values come from pairs fixed at construction. The Flags attribute is reported only when it was
 * asked for. IsEnumDefined, GetEnumName, GetEnumNames and GetEnumValues all answer from the same
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace PelsaVan.Reflection
{
    internal partial class ClrCodeEnumType<T> : ClrCodeType where T : struct
    {
        private readonly FlagsAttribute _is_flag;
        private readonly Dictionary<T, string> _values;

        public sealed override bool IsEnum => true;

        public ClrCodeEnumType(string name, string @namespace, TypeAttributes attributes, bool isFlag, IEnumerable<KeyValuePair<T, string>> values, Type owner)
            : base(name, @namespace, attributes | TypeAttributes.Sealed, typeof(Enum), null,null, owner)
        {
            // Stays null for a non-flags enum, so no FlagsAttribute joins the attribute list
            // below.
            _is_flag = isFlag ? new FlagsAttribute() : null;
            // Pairs whose name is null, empty or whitespace are dropped, so such values are never
            // defined and never appear among the names or values.
            _values = (values ?? values.ToEmpty())
                .Where(pair => !string.IsNullOrWhiteSpace(pair.Value))
                .ToDictionary();
        }

        public override object[] GetCustomAttributes(bool inherit) =>
            base.GetCustomAttributes(inherit)
            .ConcatItem(_is_flag)
            .Where()
            .ToArray();
        public sealed override Type GetEnumUnderlyingType() => typeof(T);
        public sealed override string[] GetEnumNames() => _values.Values.ToArrayCast<string>();
        /// <summary>
        /// Yields null when the value is not a T or has no entry, instead of throwing on the
        /// lookup.
        /// </summary>
        public sealed override string GetEnumName(object value) => IsEnumDefined(value) ? _values[(T)value] : null;
        public sealed override bool IsEnumDefined(object value) => value is T && _values.ContainsKey((T)value);
        public sealed override Array GetEnumValues() => _values.Keys.ToArrayCast<T>();
    }
}
