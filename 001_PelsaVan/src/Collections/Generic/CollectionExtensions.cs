/*
 * Extension helpers that inspect collections: they find the comparer or equality comparer a
 * collection carries, classify collections into TensorTypes index and edit-mode flags, and format
 * linked-list nodes and dimensioned containers as short debug strings. Most lookups dispatch on
 * the runtime type through TypeInference.TypeSwitch and give a fixed fallback when no listed type
 * matches. The Equals and ReferenceEquals wrappers let unqualified calls inside the class, such as
 * the one in IndexOf, reach the object versions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    // ReSharper disable once PartialTypeWithSinglePart
    public static partial class CollectionExtensions
    {
        /// <summary>
        /// CS0176 경고를 피하기 위해 정적함수를 사용할 수 없음.
        /// int.Equals(this object, object) -> object Equals(int a, int b) CS0176 경고.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool Equals(object objA, object objB)
        {
            // Forwards to object.Equals, so null equals null and otherwise the first argument's
            // Equals override decides.
            return object.Equals(objA, objB);
        }

        /// <summary>
        /// CS0176 경고를 피하기 위해 정적함수를 사용할 수 없음.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
    }

    public static partial class CollectionExtensions
    {
        internal static IComparer<TKey> GetComparer<TKey, TValue>(this IKeyValueCollection<TKey, TValue> dict)
        {
            // The default passed to TypeSwitch is null, so a collection that does not implement
            // IWithComparer<TKey> gives null.
            return TypeInference.TypeSwitch(dict.Cache(), default(IComparer<TKey>))
                .Case<IWithComparer<TKey>>(cast => cast.Comparer)
                .Result;
        }

        internal static IEqualityComparer<TKey> GetEqualityComparer<TKey, TValue>(this IKeyValueCollection<TKey, TValue> dict)
        {
            return TypeInference.TypeSwitch(dict.Cache(), default(IEqualityComparer<TKey>))
                .Case<IWithEqualityComparer<TKey>>(cast => cast.Comparer)
                .Result;
        }
    }

    public static partial class CollectionExtensions
    {
        public static IComparer<TKey> GetComparer<TKey, TValue>(this IDictionary<TKey, TValue> dict)
        {
            // Covers the library's own interface and the framework's sorted dictionary and sorted
            // list; any other dictionary gives the null default.
            return TypeInference.TypeSwitch(dict.Cache(), default(IComparer<TKey>))
                .Case<IWithComparer<TKey>>(cast => cast.Comparer)
                .Case<SortedDictionary<TKey, TValue>>(cast => cast.Comparer)
                .Case<SortedList<TKey, TValue>>(cast => cast.Comparer)
                .Result;
        }

        public static IEqualityComparer<TKey> GetEqualityComparer<TKey, TValue>(this IDictionary<TKey, TValue> dict)
        {
            // Only the library interface and Dictionary expose a comparer here; other dictionaries
            // give null.
            return TypeInference.TypeSwitch(dict.Cache(), default(IEqualityComparer<TKey>))
                .Case<IWithEqualityComparer<TKey>>(cast => cast.Comparer)
                .Case<Dictionary<TKey, TValue>>(cast => cast.Comparer)
                .Result;
        }
    }

    /// <summary>
    /// List<T>'s TKey is Int32.
    /// </summary>
    public static partial class CollectionExtensions
    {
        public static IComparer<T> GetComparer<T>(this IEnumerable<T> items)
        {
            return TypeInference.TypeSwitch(items.Cache(), default(IComparer<T>))
                .Case<IWithComparer<T>>(cast => cast.Comparer)
                .Case<SortedSet<T>>(cast => cast.Comparer)
                .Result;
        }

        public static IEqualityComparer<T> GetEqualityComparer<T>(this IEnumerable<T> items)
        {
            return TypeInference.TypeSwitch(items.Cache(), default(IEqualityComparer<T>))
                .Case<IWithEqualityComparer<T>>(cast => cast.Comparer)
                .Case<HashSet<T>>(cast => cast.Comparer)
                .Result;
        }

        /// <summary>
        /// Library collections report their own type's index bits; the listed framework
        /// dictionaries map to fixed modes, and anything else is treated as FlexibleList.
        /// </summary>
        public static TensorTypes IndexMode<TKey, TValue>(this IDictionary<TKey, TValue> dict)
        {
            return TypeInference.TypeSwitch(dict.Cache(), TensorTypes.FlexibleList)
                .Case<IEditableKeyValueCollection<TKey, TValue>>(cache => cache.Type.IndexMode())
                .Case<SortedList<TKey, TValue>>(_ => TensorTypes.IndexModeSorted)
                .Case<Dictionary<TKey, TValue>>(_ => TensorTypes.IndexModeDictionary)
                .Case<SortedDictionary<TKey, TValue>>(_ => TensorTypes.IndexModeBinaryHeap)
                .Result;
        }

        public static TensorTypes IndexMode(this TensorTypes type)
        {
            // Keeps only the bits that IndexModeBinaryHeap has set, dropping the edit-mode bits.
            return type & TensorTypes.IndexModeBinaryHeap;
        }
    }

    /// <summary>
    /// List<T>'s TKey is Int32.
    /// </summary>
    public static partial class CollectionExtensions
    {
        public static TensorTypes EditMode<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            var cachedItems = items.Cache();
            // For an IList the flags are built from bit 1 for fixed size and bit 2 for read-only:
            // a fixed-size list that is not read-only gives 1, and one that is both gives 3.
            // Sequences of no listed type, such as a LINQ query, count as read-only.
            return TypeInference.TypeSwitch(cachedItems)
                .Case<IDimension, TensorTypes>(cache => cache.Type.EditMode())
                .Case<Array>(_ => TensorTypes.EditModeFixedSize)
                .Case<IList>(list => (TensorTypes)((list.IsFixedSize ? 1 : 0) | (list.IsReadOnly ? 2 : 0)))
                .Case<ICollection<KeyValuePair<TKey, TValue>>>(dict => dict.IsReadOnly ? TensorTypes.EditModeReadOnly : TensorTypes.FlexibleList)
                .Case<ISyncCollection>(_ => TensorTypes.EditModeFixedSize)
                .Default(() => TensorTypes.EditModeReadOnly);
        }

        public static TensorTypes EditMode<T>(this IEnumerable<T> items)
        {
            var cachedItems = items.Cache();
            return TypeInference.TypeSwitch(cachedItems)
                .Case<IDimension, TensorTypes>(cache => cache.Type.EditMode())
                .Case<Array>(_ => TensorTypes.EditModeFixedSize)
                .Case<IList>(list => (TensorTypes)((list.IsFixedSize ? 1 : 0) | (list.IsReadOnly ? 2 : 0)))
                .Case<ICollection<T>>(collection => collection.IsReadOnly ? TensorTypes.EditModeReadOnly : TensorTypes.FlexibleList)
                .Case<ICollection<KeyValuePair<int, T>>>(dict => dict.IsReadOnly ? TensorTypes.EditModeReadOnly : TensorTypes.FlexibleList)
                .Case<ISyncCollection>(_ => TensorTypes.EditModeFixedSize)
                .Default(() => TensorTypes.EditModeReadOnly);
        }

        /// <summary>
        /// Keeps only the bits that EditModeReadOnly has set.
        /// </summary>
        public static TensorTypes EditMode(this TensorTypes type)
        {
            return type & TensorTypes.EditModeReadOnly;
        }

        public static bool IsFixedSize(this TensorTypes type)
        {
            // A read-only-value type always counts as fixed size, even when the fixed-size bit is
            // clear.
            return type.IsReadOnlyValue() || (type & TensorTypes.EditModeFixedSize) != 0;
        }

        public static bool IsReadOnlyValue(this TensorTypes type)
        {
            return (type & TensorTypes.EditModeReadOnlyValue) != 0;
        }
    }

    public static partial class CollectionExtensions
    {
        internal static string ToOutString<T>(this IDimension<T> container)
        {
            if (container == null)
            {
                return "null";
            }

            // Example: with Dim 3 and first item "a" the text is "[a] ... 3 Items"; with Dim 1 it
            // is "[a]"; with Dim 0 or less it is "No Item". A null first item prints as "null".
            var dim = container.Dim;
            string result;
            if (dim > 0)
            {
                var first = container.FirstOrDefault();
                var firstText = first != null ? first.ToString() : "null";
                result = $@"[{firstText}]{(dim > 1 ? $@" ... {dim} Items" : "")}";
            }
            else
            {
                result = "No Item";
            }
            return result;
        }

        internal static string ToOutString<T>(this LinkedListNode<T> node)
        {
            if (node == null)
            {
                return "null";
            }

            const string opentag = "[";
            const string closetag = "]";

            // The builder comes from a pool and goes back through ReturnString, so it must not be
            // used after that call.
            var builder = Text.StaticStringBuilder.Take();
            builder.Append(node.Value);
            builder.Insert(0, opentag);

            // Walking backwards and inserting each value at the front keeps list order. For nodes
            // a, b, c with b given, the text grows "[b", then "a [b", and after the closing
            // bracket and forward walk it becomes "a [b] c <<< List[3]".
            for (var prev = node.Previous; prev != null; prev = prev.Previous)
            {
                builder.Insert(0, " ");
                builder.Insert(0, prev.Value);
            }

            builder.Append(closetag);

            for (var next = node.Next; next != null; next = next.Next)
            {
                builder.Append(" ");
                builder.Append(next.Value);
            }

            if (node.List != null)
            {
                builder.Append(" <<< ");

                builder.Append("List[");
                builder.Append(node.List.Count);
                builder.Append(closetag);
            }

            return Text.StaticStringBuilder.ReturnString(builder);
        }
    }
}
