/*
 * Builds collections from optional arguments instead of concrete types, and lists the concrete
 * collection types the library works with. Dictionary and Set fill in any missing comparer, either
 * from the other comparer or from the comparer of a copied SortedList, SortedDictionary,
 * Dictionary, SortedSet or HashSet, and TensorTypes flags then pick the backing type.
 * EditableKeyValueCollection wraps Dictionary's result. The TypesFor methods chain: the
 * single-type list also pulls in int-keyed dictionaries, and the conversion list pulls in the
 * lists of both element types.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan
{
    public static class Containers
    {
        #region Dark

        /// <summary>
        /// EditorBrowsable Never keeps these forwarding versions of object's static Equals and
        /// ReferenceEquals out of editor completion lists; both only delegate to object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Returns the element collections closed over T, then TypeInference's own types for T,
        /// then TypesFor&lt;int, T&gt;, so callers also get the dictionaries keyed by int that hold
        /// T.
        /// </summary>
        public static IEnumerable<Type> TypesFor<T>()
        {
            return TypeInference.Array(
                    typeof(LinedUpHashSet<T>),
                    typeof(IndexedList<T>),
                    typeof(List<T>),
                    typeof(Stack<T>),
                    typeof(Queue<T>),
                    typeof(LinkedList<T>),
                    typeof(HashSet<T>),
                    typeof(SortedSet<T>),
                    typeof(SubList<T>),
                    typeof(VeiledList<T>),
                    typeof(VeiledListArray<T>),
                    typeof(VeiledListArrayOut<T>),
                    typeof(ReadOnlySearchTree<T>),
                    typeof(ReadOnlyVector<T>),
                    typeof(ReadOnlyObservableVector<T>)
                )
                .Concat(TypeInference.TypesFor<T>())
                .Concat(TypesFor<int, T>());
        }

        public static IEnumerable<Type> TypesFor<TKey, TValue>()
        {
            return TypeInference.Array(
                typeof (LinedUpDictionary<TKey, TValue>),
                typeof (SearchTreeInterpolated<TKey, TValue>),
                typeof (SearchTreeInterpolatedPool<TKey, TValue>),
                typeof (DictionaryList<TKey, TValue>),
                typeof (SearchTreePool<TKey, TValue>),
                typeof (SortedList<TKey, TValue>),
                typeof (SortedDictionary<TKey, TValue>),
                typeof (Dictionary<TKey, TValue>),
                typeof (VeiledDictionary<TKey, TValue>),
                typeof (VeiledDictionarySizeFixed<TKey, TValue>),
                typeof (Collections.Generic.ReadOnlyDictionary<TKey, TValue>),
                typeof (ReadOnlyKeyValueCollection<TKey, TValue>));
        }

        /// <summary>
        /// Both conversion directions come first, followed by everything TypesFor&lt;T&gt; gives
        /// for T1 and then for T2.
        /// </summary>
        public static IEnumerable<Type> TypesForConvert<T1, T2>()
        {
            return TypeInference.Array(
                    typeof(VeiledConvertedList<T1, T2>),
                    typeof(VeiledConvertedList<T2, T1>)
                )
                .Concat(TypesFor<T1>())
                .Concat(TypesFor<T2>());
        }

        #endregion

        /// <summary>
        /// copy takes precedence over capacity; a capacity of zero or less, such as the default -1,
        /// falls through to the parameterless SubList.
        /// </summary>
        public static IEditableList<T> EditableList<T>(IEnumerable<T> copy = null, int capacity = -1)
        {
            if (copy != null)
                return new SubList<T>(copy);
            if (capacity > 0)
                return new SubList<T>(capacity);
            return new SubList<T>();
        }

        /// <summary>
        /// Passes every argument unchanged to Dictionary and wraps whatever backing dictionary it
        /// picks in a VeiledDictionary.
        /// </summary>
        public static IEditableKeyValueCollection<TKey, TValue> EditableKeyValueCollection<TKey, TValue>(
            TensorTypes? indexMode = null,
            IComparer<TKey> comparer = null,
            IEqualityComparer<TKey> equalityComparer = null,
            IDictionary<TKey, TValue> copy = null,
            int capacity = -1)
        {
            var dict = Dictionary(indexMode, comparer, equalityComparer, copy, capacity);
            var result = new VeiledDictionary<TKey, TValue>(dict);
            return result;
        }

        public static IDictionary<TKey, T> Dictionary<TKey, T>(
            TensorTypes? indexMode = null,
            IComparer<TKey> comparer = null,
            IEqualityComparer<TKey> equalityComparer = null,
            IDictionary<TKey, T> copy = null,
            int capacity = -1)
        {
            // With no comparer passed, the comparer of a copy that is a SortedList is used, else
            // one from a SortedDictionary; the equality comparer is taken the same way from a copy
            // that is a Dictionary.
            if (comparer == null)
            {
                comparer = copy.Cache().IfIs<SortedList<TKey, T>, IComparer<TKey>>(dict => dict.Comparer);
                if (comparer == null)
                    comparer = copy.Cache().IfIs<SortedDictionary<TKey, T>, IComparer<TKey>>(dict => dict.Comparer);
            }
            if (equalityComparer == null)
                equalityComparer = copy.Cache().IfIs<Dictionary<TKey, T>, IEqualityComparer<TKey>>(dict => dict.Comparer);

            // The inferred mode starts as FlexibleList and gains the Sorted flag when an ordering
            // comparer is known and the Dictionary flag when an equality comparer is known; an
            // explicit indexMode replaces the inferred one entirely.
            var mode = TensorTypes.FlexibleList;
            if (comparer != null)
                mode |= TensorTypes.IndexModeSorted;
            if (equalityComparer != null)
                mode |= TensorTypes.IndexModeDictionary;
            // Each missing comparer is converted from the other, so a sorted branch still gets an
            // ordering when only an equality comparer was known, and the reverse; if neither is
            // known, both stay null.
            IComparer<TKey> comparerValue = comparer ?? equalityComparer.Cache().IfNotNull(ValueConvertingExtensions.ToComparer);
            IEqualityComparer<TKey> equalityComparerValue = equalityComparer ?? comparer.Cache().IfNotNull(ValueConvertingExtensions.ToEquality);
            TypeInference<T>.TypeFactory factory = TypeInference<T>.Factory;
            switch ((indexMode ?? mode).IndexMode())
            {
                case TensorTypes.IndexModeSorted:
                    return factory.SortedList(comparerValue, copy, capacity);

                // Binary-heap mode is served by factory.SortedDictionary.
                case TensorTypes.IndexModeBinaryHeap:
                    return factory.SortedDictionary(comparerValue, copy, capacity);

                case TensorTypes.IndexModeDictionary:
                    return factory.Dictionary(equalityComparerValue, copy, capacity);

                // Any other mode, including the inferred FlexibleList when no comparer was found,
                // builds a LinedUpDictionary and copies the entries with Add one at a time.
                default:
                    var result = new LinedUpDictionary<TKey, T>(equalityComparerValue, capacity);
                    if (copy != null)
                    {
                        foreach (var item in copy)
                            result.Add(item);
                    }
                    return result;
            }
        }

        /// <summary>
        /// The default indexSortMode has the Sorted bit, so a call with no arguments takes the
        /// sorted branch. Each branch takes the comparer it needs from a copied SortedSet or
        /// HashSet, or else converts it from the other comparer.
        /// </summary>
        public static ISet<T> Set<T>(
            TensorTypes indexSortMode = TensorTypes.IndexModeSorted,
            IComparer<T> comparer = null,
            IEqualityComparer<T> equalityComparer = null,
            IEnumerable<T> copy = null)
        {
            TypeInference<T>.TypeFactory factory = TypeInference<T>.Factory;
            if ((indexSortMode & TensorTypes.IndexModeSorted) != 0)
            {
                if (comparer == null)
                {
                    comparer = copy.Cache().IfIs<SortedSet<T>, IComparer<T>>(@set => @set.Comparer);
                    if (comparer == null)
                        comparer = equalityComparer.Cache().IfNotNull(ValueConvertingExtensions.ToComparer);
                }
                return TypeInference.CreateSet(comparer, copy);
            }
            if (equalityComparer == null)
            {
                equalityComparer = copy.Cache().IfIs<HashSet<T>, IEqualityComparer<T>>(@set => @set.Comparer);
                if (equalityComparer == null)
                    equalityComparer = comparer.Cache().IfNotNull(ValueConvertingExtensions.ToEquality);
            }
            return TypeInference.CreateSet(equalityComparer, copy);
        }

        /// <summary>
        /// Forwards the cacheCount flag and the comparer to ReadOnlySearchTree.Create.
        /// </summary>
        public static ReadOnlySearchTree<T> ReadOnlySearchTree<T>(bool cacheCount = true,
            IComparer<T> comparer = null)
        {
            return Collections.Generic.ReadOnlySearchTree<T>.Create(cacheCount, comparer);
        }
    }
}
