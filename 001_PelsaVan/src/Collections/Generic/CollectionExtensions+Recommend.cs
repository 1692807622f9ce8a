/*
 * Extension methods that fill lists, vectors, matrices and key-indexed collections from index
 * callbacks or item sequences, and read two-dimensional and n-dimensional arrays back out as
 * nested lazy sequences. Every SetValues overload follows the same range rule: a negative begin
 * becomes 0, a negative count means the whole length, and the end is clamped to the real size, so
 * oversize ranges are cut short instead of throwing. ToArrayMatrix sizes a matrix and fills it
 * through the row-sequence SetValues overload. The remaining parts add dictionary lookup
 * delegates, sorted and interpolated pool builders, and grid row and column helpers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    public static partial class CollectionExtensions
    {
        /// <summary>
        /// Range example: with Count 5, begin 3 and count 10, end is Math.Min(5, 13) = 5, so only
        /// indices 3 and 4 are written; a begin at or past Count writes nothing.
        /// </summary>
        public static void SetValues<T>(this IList<T> array, Func<int, T> itemGetter, int begin = -1, int count = -1)
        {
            Checker.ArgumentNotNull(itemGetter);

            if (count < 0)
            {
                count = array.Count;
            }
            if (begin < 0)
            {
                begin = 0;
            }

            var end = Math.Min(array.Count, begin + count);

            for (var i = begin; i < end; i++)
            {
                array[i] = itemGetter(i);
            }
        }

        /// <summary>
        /// Items are copied in order from begin until either the range or the sequence runs out;
        /// slots past the last copied item keep their old values.
        /// </summary>
        public static void SetValues<T>(this IList<T> array, IEnumerable<T> items, int begin = -1, int count = -1)
        {
            Checker.ArgumentNotNull(items);

            if (count < 0)
            {
                count = array.Count;
            }
            if (begin < 0)
            {
                begin = 0;
            }

            var index = begin - 1;
            var end = Math.Min(array.Count, begin + count);

            using (var etor = items.GetEnumerator())
            {
                // index starts at begin - 1 so the pre-increment lands on begin; MoveNext runs
                // before the range test, so when the range fills first the enumerator has already
                // taken one item beyond the last one written.
                while (etor.MoveNext() && ++index < end)
                {
                    array[index] = etor.Current;
                }
            }
        }

        /// <summary>
        /// Same rules as the IList overload, with Dim as the length.
        /// </summary>
        public static void SetValues<T>(this IVectorSetter<T> vector, IEnumerable<T> items, int begin = -1, int count = -1)
        {
            Checker.ArgumentNotNull(items);

            if (count < 0)
            {
                count = vector.Dim;
            }
            if (begin < 0)
            {
                begin = 0;
            }

            var index = begin - 1;
            var end = Math.Min(vector.Dim, begin + count);

            using (var etor = items.GetEnumerator())
            {
                while (etor.MoveNext() && ++index < end)
                {
                    vector[index] = etor.Current;
                }
            }
        }

        /// <summary>
        /// A negative countR or countC defaults to matrix.Length, the total element count, which
        /// the Math.Min clamps below always cut down to the real row or column length. itemGetter
        /// receives (row, column).
        /// </summary>
        public static void SetValues<T>(this T[,] matrix, Func<int, Int32, T> itemGetter, int beginR = -1, int countR = -1, int beginC = -1, int countC = -1)
        {
            Checker.ArgumentNotNull(itemGetter);

            if (countR < 0)
            {
                countR = matrix.Length;
            }
            if (beginR < 0)
            {
                beginR = 0;
            }
            if (countC < 0)
            {
                countC = matrix.Length;
            }
            if (beginC < 0)
            {
                beginC = 0;
            }

            var endR = Math.Min(matrix.GetLength(0), beginR + countR);
            var endC = Math.Min(matrix.GetLength(1), beginC + countC);

            for (var r = beginR; r < endR; r++)
            {
                for (var c = beginC; c < endC; c++)
                {
                    matrix[r, c] = itemGetter(r, c);
                }
            }
        }

        /// <summary>
        /// Fills column by column: the row index moves first and wraps to beginR, which then moves
        /// to the next column; filling stops when the columns run out or the items end. For a 2x2
        /// matrix and items a, b, c, d: [0,0]=a, [1,0]=b, [0,1]=c, [1,1]=d.
        /// </summary>
        public static void SetValues<T>(this T[,] matrix, IEnumerable<T> items, int beginR = -1, int countR = -1, int beginC = -1, int countC = -1)
        {
            Checker.ArgumentNotNull(items);

            if (countR < 0)
            {
                countR = matrix.Length;
            }
            if (beginR < 0)
            {
                beginR = 0;
            }
            if (countC < 0)
            {
                countC = matrix.Length;
            }
            if (beginC < 0)
            {
                beginC = 0;
            }

            var endR = Math.Min(matrix.GetLength(0), beginR + countR);
            var endC = Math.Min(matrix.GetLength(1), beginC + countC);

            // r starts one below beginR so the first pre-increment lands on beginR in column
            // beginC.
            var r = beginR - 1;
            var c = beginC;

            foreach (var item in items)
            {
                if (++r >= endR)
                {
                    r = beginR;
                    if (++c >= endC)
                    {
                        break;
                    }
                }

                matrix[r, c] = item;
            }
        }

        /// <summary>
        /// Each inner sequence fills one row from beginC; rows or items beyond the clamped range
        /// are dropped, and a short row leaves the rest of its cells unchanged.
        /// </summary>
        public static void SetValues<T>(this T[,] matrix, IEnumerable<IEnumerable<T>> lines, int beginR = -1, int countR = -1, int beginC = -1, int countC = -1)
        {
            Checker.ArgumentNotNull(lines);

            if (countR < 0)
            {
                countR = matrix.Length;
            }
            if (beginR < 0)
            {
                beginR = 0;
            }
            if (countC < 0)
            {
                countC = matrix.Length;
            }
            if (beginC < 0)
            {
                beginC = 0;
            }

            var endR = Math.Min(matrix.GetLength(0), beginR + countR);
            var endC = Math.Min(matrix.GetLength(1), beginC + countC);

            var r = beginR - 1;
            foreach (var line in lines)
            {
                if (++r >= endR)
                {
                    break;
                }

                var c = beginC - 1;
                foreach (var item in line)
                {
                    if (++c >= endC)
                    {
                        break;
                    }

                    matrix[r, c] = item;
                }
            }
        }

        /// <summary>
        /// begin and end are inclusive bounds on key values, not positions. Items are paired with
        /// the qualifying keys in the order collection.Keys yields them, and Zip stops at whichever
        /// runs out first.
        /// </summary>
        public static void SetValues<T>(this IKeyValueSetter<int, T> collection, IEnumerable<T> items, Int32 begin = Int32.MinValue, Int32 end = Int32.MaxValue)
        {
            Checker.ArgumentNotNull(items);

            var keys = from keyIndex in collection.Keys
                       where (begin <= keyIndex) && (keyIndex <= end)
                       select keyIndex;

            var zip = items.Zip(keys, (Item, Index) => new { Item, Index });
            foreach (var each in zip)
            {
                collection[each.Index] = each.Item;
            }
        }

        /// <summary>
        /// Adds each item in sequence order through the container's Add.
        /// </summary>
        public static void AddItems<T>(this ISequenceSetter<T> container, IEnumerable<T> items)
        {
            Checker.NotNull(container);
            Checker.ArgumentNotNull(items);

            items.Eval(container.Add);
        }

        public static void AddRange<T>(this ICollection<T> container, IEnumerable<T> items)
        {
            Checker.NotNull(container);
            Checker.ArgumentNotNull(items);

            items.Eval(container.Add);
        }

        /// <summary>
        /// source is enumerated twice, first to count rows and find the widest one, then again by
        /// SetValues, and each line is read twice too, so they must yield the same items on each
        /// pass. Rows shorter than the widest one keep default(TSource): rows {1,2} and {3} give a
        /// 2x2 matrix whose [1,1] is default.
        /// </summary>
        public static TSource[,] ToArrayMatrix<TSource>(this IEnumerable<IEnumerable<TSource>> source)
        {
            var columnsCount = 0;
            var rowCount = 0;
            foreach (var items in source)
            {
                columnsCount = Math.Max(columnsCount, items.Count());
                rowCount++;
            }

            var result = new TSource[rowCount, columnsCount];
            SetValues(result, source);
            return result;
        }

        /// <summary>
        /// Writing starts at arrayIndex and stops at the end of array, so extra items are dropped.
        /// </summary>
        public static void CopyTo<T>(this IEnumerable<T> items, IList<T> array, Int32 arrayIndex)
        {
            Checker.ArgumentNotNull(array);
            Checker.ArgumentInnerRange(array, arrayIndex);
            Checker.ArgumentTrue(!array.EditMode().IsReadOnlyValue());
            Checker.NotNull(items);

            // Decremented first so that the increment at the top of each pass lands on arrayIndex
            // for the first item; positions below zero are skipped, not written.
            arrayIndex--;
            foreach (var item in items)
            {
                arrayIndex++;
                if (arrayIndex >= 0)
                {
                    if (arrayIndex >= array.Count)
                    {
                        break;
                    }
                    array[arrayIndex] = item;
                }
            }
        }

        /// <summary>
        /// The unqualified Equals resolves to this class's wrapper over object.Equals, so T's own
        /// Equals override decides and null matches null. Returns the position of the first match,
        /// or -1.
        /// </summary>
        public static Int32 IndexOf<T>(this IEnumerable<T> items, T item)
        {
            Checker.NotNull(items);

            var index = 0;
            foreach (var curr in items)
            {
                if (Equals(curr, item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// equals is called with the sought item first and the list element second; returns the
        /// first matching index or -1.
        /// </summary>
        public static Int32 IndexOf<T>(this IList<T> list, T item, Predicate<T, T> equals)
        {
            Checker.ArgumentNotNull(equals);

            for (var i = 0; i < list.Count; i++)
            {
                if (equals(item, list[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Yields one lazy sequence per row; each row reads the array only when it is enumerated,
        /// so later writes to the array show up.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetValues<T>(this T[,] array)
        {
            var dim1 = array.GetLength(0);
            var dim2 = array.GetLength(1);
            for (var i = 0; i < dim1; i++)
            {
                yield return GetLineValuesEnum(array, i, dim2);
            }
        }

        /// <summary>
        /// selector runs at enumeration time, once per cell each time a row is read.
        /// </summary>
        public static IEnumerable<IEnumerable<TResult>> GetValues<TSource, TResult>(this TSource[,] array, Func<TSource, TResult> selector)
        {
            Checker.ArgumentNotNull(selector);

            var dim1 = array.GetLength(0);
            var dim2 = array.GetLength(1);
            for (var i = 0; i < dim1; i++)
            {
                yield return GetLineValuesEnum(array, i, dim2, selector);
            }
        }

        public static IEnumerable<T> GetDiagValues<T>(this T[,] array)
        {
            yield break;
        }

        /// <summary>
        /// A row index outside [0, GetLength(0)) gives an empty sequence instead of throwing.
        /// </summary>
        public static IEnumerable<T> GetLineValues<T>(this T[,] array, Int32 lineIndex)
        {
            var dim1 = array.GetLength(0);
            var dim2 = array.GetLength(1);

            return lineIndex < 0 || dim1 <= lineIndex ? Enumerable.Empty<T>() : GetLineValuesEnum(array, lineIndex, dim2);
        }

        private static IEnumerable<T> GetLineValuesEnum<T>(this T[,] array, Int32 lineIndex, Int32 columnDim)
        {
            for (var i = 0; i < columnDim; i++)
            {
                yield return array[lineIndex, i];
            }
        }

        private static IEnumerable<TResult> GetLineValuesEnum<TSource, TResult>(this TSource[,] array, Int32 lineIndex, Int32 columnDim, Func<TSource, TResult> selector)
        {
            for (var i = 0; i < columnDim; i++)
            {
                yield return selector(array[lineIndex, i]);
            }
        }

        /// <summary>
        /// Yields the length of each dimension, first dimension first.
        /// </summary>
        public static IEnumerable<Int32> GetDimensions(this System.Array array)
        {
            for (var i = 0; i < array.Rank; i++)
            {
                yield return array.GetLength(i);
            }
        }

        /// <summary>
        /// Dimensions are reversed so dim[rank] counts the outermost level. For int[2,3] the
        /// lengths [2,3] become [3,2]: the outer sequence yields dim[1] = 2 groups and each group
        /// yields dim[0] = 3 elements, in the row-major order of the array's enumerator.
        /// </summary>
        public static IEnumerable GetValues(this System.Array array)
        {
            var dimensions = array.GetDimensions().Reverse().ToArray();
            return dimensions.Length == 0 ? Enumerable.Empty<object>() : GetValuesCheck(array.GetEnumerator(), dimensions, dimensions.Length - 1);
        }

        /// <summary>
        /// Rank 0 is the innermost level and yields elements; higher ranks yield further nested
        /// sequences.
        /// </summary>
        private static IEnumerable GetValuesCheck(IEnumerator enumor, Int32[] dim, Int32 rank)
        {
            if (rank <= 0)
            {
                 return GetValues(enumor, dim[0]);
            }
            return GetValues(enumor, dim, rank);
        }

        /// <summary>
        /// All nested sequences share one enumerator, so they must each be read once, fully and in
        /// order, for the elements to land in the right groups.
        /// </summary>
        private static IEnumerable GetValues(IEnumerator enumor, Int32[] dim, Int32 rank)
        {
            for (var i = 0; i < dim[rank]; i++)
            {
                yield return GetValuesCheck(enumor, dim, rank - 1);
            }
        }

        /// <summary>
        /// Stops early if the shared enumerator runs out before length items.
        /// </summary>
        private static IEnumerable GetValues(IEnumerator enumor, Int32 length)
        {
            for (var i = 0; i < length && enumor.MoveNext(); i++)
            {
                yield return enumor.Current;
            }
        }
    }

    public static partial class CollectionExtensions
    {
        /// <summary>
        /// Looks the key up twice, once for ContainsKey and once through the indexer; on a miss
        /// value is default(T) and the result is false.
        /// </summary>
        public static bool TryGetValueCore<TKey, T>(this IDictionary<TKey, T> collection, TKey key, out T value)
        {
            Checker.NotNull(collection);

            if (collection.ContainsKey(key))
            {
                value = collection[key];
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Hands back the dictionary's own TryGetValue as a delegate.
        /// </summary>
        public static TryGetValue<TKey, TValue> TryGetMethod<TKey, TValue>(this IDictionary<TKey, TValue> collection)
        {
            Checker.ArgumentNotNull(collection);
            return collection.TryGetValue;
        }

        /// <summary>
        /// The returned delegate reads collection on each call, so later list changes are seen;
        /// out-of-range keys, as judged by CheckRange, give default(T) and false.
        /// </summary>
        public static TryGetValue<Int32, T> TryGetMethod<T>(this IList<T> collection)
        {
            Checker.ArgumentNotNull(collection);

            return (int key, out T value) =>
                {
                    if (CheckRange(collection, key))
                    {
                        value = collection[key];
                        return true;
                    }
                    value = default(T);
                    return false;
                };
        }

        /// <summary>
        /// The argument checks run at call time because the iteration lives in the separate
        /// iterator SelectPairCore; pairs come back only for keys where method returns true.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> SelectPair<TKey, TValue>(this TryGetValue<TKey, TValue> method, IEnumerable<TKey> keys)
        {
            Checker.NotNull(method);
            Checker.ArgumentNotNull(keys);

            var getter = SelectPairCore(method, keys);
            return getter;
        }

        private static IEnumerable<KeyValuePair<TKey, TValue>> SelectPairCore<TKey, TValue>(TryGetValue<TKey, TValue> method, IEnumerable<TKey> keys)
        {
            foreach (var key in keys)
            {
                TValue value;
                if (method(key, out value))
                {
                    yield return value.Cache().WithKey(key);
                }
            }
        }
    }

    public static partial class CollectionExtensions
    {
        public static BitVector ToBitVector(this Byte[] data)
        {
            return BitVector.FromArray(data);
        }
    }

    public static partial class CollectionExtensions
    {
        public static ExpandingList<T> ToExpandingList<T>(this IEnumerable<T> items, Func<Int32, T> @default = null, TensorTypes editMode = TensorTypes.Refered, Analysis.IDataHead head = null)
        {
            if (items is ExpandingList<T>)
            {
                return items as ExpandingList<T>;
            }
            return ExpandingList<T>.Create(@default ?? (_ => default(T)), items, head, editMode);
        }

        public static Spline3DInterpolatedCollection<T, T> SplineInterpolate<T>(this SearchTree<T, T> tree, T u0 = default(T), T uN = default(T))
        {
            return tree.SplineInterpolate(OperationInfo.Func<T>.Multiply, null, null, u0, uN);
        }
    }

    // ReSharper restore PartialTypeWithSinglePart
    public static partial class CollectionExtensions
    {
        /// <summary>
        /// 함수들이 다공간 문제를 안고있고, 공간 최적화를 원한다면 이함수를 사용하면 됨.
        /// </summary>
        /// <param name="items"> 리스트에 대응해야하는 항목 </param>
        /// <param name="sortKeySelector"> TKey를 추출, TKey는 null을 허용하지 않는 타입으로 유추. </param>
        /// <param name="comparer"> null이면 sortKeySelector 값의 기본 비교자 </param>
        /// <param name="eqComparer"> null이면 items 값의 기본 비교자 </param>
        /// <param name="comparison"> comparer가 없다면 이 함수를 이용해서 가능한 최적화를 시도함 </param>
        /// <returns> 서치트리풀 </returns>
        public static SearchTreeInterpolatedPool<TKey, TItem> Interpolate<TKey, TItem>(this IEnumerable<TItem> items, Func<TItem, TKey> sortKeySelector, IComparer<TKey> comparer = null, IEqualityComparer<TItem> eqComparer = null, Comparison<TKey> comparison = null)
        {
            // An OperationInfo must be available, either comparer itself or
            // OperationInfo<TKey>.Info; ToSortedPool uses the same test to choose an interpolated
            // pool, so the cast below then yields a non-null result.
            Checker.StateTrue((comparer as OperationInfo<TKey> ?? OperationInfo<TKey>.Info) != null);

            var result = items.ZipKey(sortKeySelector).ToSortedPool(comparer, eqComparer, comparison) as SearchTreeInterpolatedPool<TKey, TItem>;
            Checker.ArgumentTrue(result != null);
            return result;
        }

        /// <summary>
        /// comparison is used only when comparer is null. The pool type follows the same
        /// OperationInfo test as Interpolate, and pairs are written through the indexer in input
        /// order.
        /// </summary>
        public static SearchTreePool<TKey, TValue> ToSortedPool<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> items, IComparer<TKey> comparer = null, IEqualityComparer<TValue> eqComparer = null, Comparison<TKey> comparison = null)
        {
            if (comparer == null && comparison != null)
            {
                comparer = comparison.ToComparer();
            }

            var intOption = comparer as OperationInfo<TKey> ?? OperationInfo<TKey>.Info;
            var result = intOption == null ? new SearchTreePool<TKey, TValue>(comparer, eqComparer) : new SearchTreeInterpolatedPool<TKey, TValue>(comparer, eqComparer);
            foreach (var pair in items ?? items.ToEmpty())
            {
                result[pair.Key] = pair.Value;
            }
            return result;
        }
    }

    public static partial class CollectionExtensions
    {
        public static void AddRow<TRow>(this IGridCollectionRows<TRow> grid, TRow newLine = default(TRow))
        {
            grid.InsertRow(-1, newLine);
        }

        public static void AddColumn<TColumn>(this IGridCollectionColumns<TColumn> grid, TColumn newLine = default(TColumn))
        {
            grid.InsertColumn(-1, newLine);
        }

        /// <summary>
        /// RowCount is read once, when Rows is called; each GetRow call happens lazily during
        /// enumeration.
        /// </summary>
        public static IEnumerable<TRow> Rows<TRow>(this IGridCollectionRows<TRow> grid)
        {
            return Enumerable.Range(0, grid.RowCount).Select(grid.GetRow);
        }

        public static IEnumerable<TColumn> Columns<TColumn>(this IGridCollectionColumns<TColumn> grid)
        {
            return Enumerable.Range(0, grid.ColumnCount).Select(grid.GetColumn);
        }

        public static IGridCollection<TResult> Select<TResult, T>(this IGridCollection<T> grid, IValueConverter<TResult, T> converter)
        {
            Checker.NotNull(grid);
            Checker.ArgumentNotNull(converter);

            return new GridCollectionConverted<TResult, T>(grid, converter);
        }

        /// <summary>
        /// Takes the column first, then the row; a null item gives an empty string.
        /// </summary>
        public static string GetItemText(this IGridCollection grid, Int32 columnIndex, Int32 rowIndex)
        {
            Checker.NotNull(grid);

            var item = grid.GetItem(columnIndex, rowIndex);
            return item == null ? string.Empty : item.ToString();
        }
    }
}
