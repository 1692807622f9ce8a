using System.Collections.Generic;

namespace PelsaVan.Collections.Generic
{
    public static partial class CollectionExtensions
    {
        /// <summary>
        /// Whether the index lies inside the list, 0 to Count - 1.
        /// </summary>
        private static bool CheckRange<T>(IList<T> collection, int index)
        {
            return 0 <= index && index < collection.Count;
        }

        /// <summary>
        /// Whether the sequence is a null reference.
        /// </summary>
        public static bool IsNull<T>(this IEnumerable<T> items)
        {
            return items == null;
        }
    }
}
