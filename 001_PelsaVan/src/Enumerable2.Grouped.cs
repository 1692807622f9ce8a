using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// The items with the key each one belongs to.
        /// </summary>
        public static Grouped<TSource, TKey> AsGrouped<TSource, TKey>(this IEnumerable<TSource> sequence, Func<TSource, TKey> keySelector)
        {
            return new Grouped<TSource, TKey>(sequence, keySelector);
        }

        /// <summary>
        /// The items with the outer and inner keys each one belongs to.
        /// </summary>
        public static Grouped<TSource, TOuterKey, TInnerKey> AsGrouped<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sequence, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            return new Grouped<TSource, TOuterKey, TInnerKey>(sequence, outerKeySelector, innerKeySelector);
        }
    }

    /// <summary>
    /// A sequence whose items each belong to the group of their key.
    /// </summary>
    public sealed class Grouped<TSource, TKey> : IEnumerable<TSource>
    {
        private readonly IEnumerable<TSource> _items;
        private readonly Func<TSource, TKey> _key_selector;

        internal Grouped(IEnumerable<TSource> items, Func<TSource, TKey> keySelector)
        {
            Checker.ArgumentNotNull(items);
            Checker.ArgumentNotNull(keySelector);
            _items = items;
            _key_selector = keySelector;
        }

        /// <summary>
        /// The mean of the values in each group.
        /// </summary>
        public Dictionary<TKey, double> Average(Func<TSource, double> valueSelector, Func<TSource, TKey> keySelector)
        {
            return _items.AverageWithCount(valueSelector, keySelector).ToDictionary(pair => pair.Key, pair => pair.Value.Value);
        }

        /// <summary>
        /// Projects each item together with its key.
        /// </summary>
        public IEnumerable<TResult> Select<TResult>(Func<TSource, TKey, TResult> selector)
        {
            return _items.Select(item => selector(item, _key_selector(item)));
        }

        public IEnumerator<TSource> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// A sequence whose items each belong to the group of their outer and inner keys.
    /// </summary>
    public sealed class Grouped<TSource, TOuterKey, TInnerKey> : IEnumerable<TSource>
    {
        private readonly IEnumerable<TSource> _items;
        private readonly Func<TSource, TOuterKey> _outer_key_selector;
        private readonly Func<TSource, TInnerKey> _inner_key_selector;

        internal Grouped(IEnumerable<TSource> items, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            Checker.ArgumentNotNull(items);
            Checker.ArgumentNotNull(outerKeySelector);
            Checker.ArgumentNotNull(innerKeySelector);
            _items = items;
            _outer_key_selector = outerKeySelector;
            _inner_key_selector = innerKeySelector;
        }

        /// <summary>
        /// The mean of the values in each pair of keys.
        /// </summary>
        public CrossDictionary<TOuterKey, TInnerKey, double> Average(Func<TSource, double> valueSelector, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            var result = CrossDictionary<TOuterKey, TInnerKey, double>.Create();
            foreach (var outer in _items.AverageWithCount(valueSelector, outerKeySelector, innerKeySelector))
                foreach (var inner in outer.Value)
                    result[outer.Key, inner.Key] = inner.Value.Value;
            return result;
        }

        /// <summary>
        /// Projects each item together with its keys.
        /// </summary>
        public IEnumerable<TResult> Select<TResult>(Func<TSource, TOuterKey, TInnerKey, TResult> selector)
        {
            return _items.Select(item => selector(item, _outer_key_selector(item), _inner_key_selector(item)));
        }

        public IEnumerator<TSource> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
