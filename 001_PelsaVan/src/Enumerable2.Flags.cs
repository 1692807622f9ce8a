/*
 * Lists which flags from a cached per-enum set are fully present in a value. A flag is kept when
 * ANDing it with the value gives back that same flag.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Linq;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        public static IEnumerable<TEnum> GetFlags<TEnum>(this TEnum flags) where TEnum : struct, IComparable, IFormattable
        {
            var op = EqualityComparer<TEnum>.Default;
            var and = OperationInfo.Func<TEnum>.And;
            var checkFlags = OperationCache.GetEnumCheckFlags<TEnum>();
            return checkFlags.Where(flag => op.Equals(and(flags, flag), flag));
        }
    }
}
