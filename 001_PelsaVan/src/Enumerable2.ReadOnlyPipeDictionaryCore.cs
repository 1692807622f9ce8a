/*
 * Base for a read-only dictionary over an optimization dictionary whose keys are mapped by
 * keySelector; the constructor keeps a cache and a read-only view of the source and builds a hash
 * structure for base keys.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PelsaVan.ComponentModel;
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.Collections.Generic.ReadOnly;
using PelsaVan.ComponentModel.PelsaVanCore.Script;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        abstract class ReadOnlyPipeDictionaryCore<TKey, TValue, TBaseKey, TBaseValue> : ReadOnlyPipeDictionary<TKey, TValue>
        {
            ReadOnlyCache<TBaseKey, TBaseValue> cache;
            Func<TBaseKey, TKey> keySelector;
            new ReadOnlySomeInstanceCore<TBaseKey, TBaseValue> readOnly;
            AutoHashCore<TBaseKey, TBaseValue> pipeIn;
            public ReadOnlyPipeDictionaryCore(IOptimizationDictionary<TBaseKey, TBaseValue> dictionary, Func<TBaseKey, TKey> keySelector, IComparer<TKey> comparer)
            {
                this.cache = new ReadOnlyCache<TBaseKey, TBaseValue>(dictionary);
                this.keySelector = keySelector;
                this.readOnly = dictionary.AsReadOnly();
                // With a comparer given, two base keys count as equal when cache.Comparer compares
                // them as 0; hash codes come from the mapped key, so base keys that map to the
                // same key share a hash.
                this.pipeIn = new AutoHashCore<TBaseKey, TBaseValue>(
                    comparer: comparer == null ? null : new EqualityComparison<TBaseKey>(
                        (x, y) => this.cache.Comparer.Compare(x, y) == 0).ToComparer(),
                    hashCode: x => this.comparer.GetHashCode(this.GetKey(keySelector(x)))
                    );
            }
        }
    }
}
