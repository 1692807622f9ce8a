using System;
using System.Collections.Generic;

namespace PelsaVan
{
    /// <summary>
    /// Compares items by the keys a selector projects from them, with the default equality of the
    /// key type.
    /// </summary>
    public sealed class KeyEqualityComparer<TSource, TKey> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TKey> _key_selector;
        // Which of equal items is kept is up to the caller that uses the comparer;
        // Enumerable.Distinct keeps the first whatever this says.
        private readonly bool _is_first_wins;

        public KeyEqualityComparer(Func<TSource, TKey> keySelector, bool isFirstWins = true)
        {
            Checker.ArgumentNotNull(keySelector);
            _key_selector = keySelector;
            _is_first_wins = isFirstWins;
        }

        public bool Equals(TSource x, TSource y)
        {
            return EqualityComparer<TKey>.Default.Equals(_key_selector(x), _key_selector(y));
        }

        public int GetHashCode(TSource obj)
        {
            var key = _key_selector(obj);
            return key == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(key);
        }
    }
}
