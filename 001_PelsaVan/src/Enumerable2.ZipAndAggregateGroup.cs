namespace PelsaVan
{
    using PelsaVan.Collections.Generic;
    using PelsaVan.Reflection;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public static partial class Enumerable2  
    {

        #region TakeAsList
        
        /// <summary>
        /// Returns a read-only view over the first count items rather than a copy. When count
        /// equals the list length, the list itself is returned, so the caller may get back the
        /// original mutable instance.
        /// </summary>
        public static IList<T> TakeAsList<T>(this IList<T> list, int count)
        {
            // A negative count is rejected; a count above the list length is not checked here.
            Checker.ArgumentTrue(0 <= count);

            if (count == list.Count) return list;

            return new ReadOnlyPipeListTake<T>(list, count);
        }
        #endregion



        #region ElementAtOrDefault
        
        public static T ElementAtOrDefault<T>(this IList<T> list, int index, T @default = default(T))
        {
            if (list == null) return @default;

            if (index < 0 || index >= list.Count) return @default;
            
            return list[index];
        }
        #endregion



        #region SelectValues

        //
        // 摘要:
        //     根据一个值转换函数，将字典的每个值投影到新的类型。
        //
        //
        // 参数:
        //   dict:
        //     一个包含要投影的值的序列。
        //
        //   selector:
        //     用于转换字典的每个值的转换函数。
        //
        // 类型参数:
        //   TValue:
        //     字典和结果的值的类型。
        //
        // 返回结果:
        //     一个值已投影为 TResult 类型的只读字典 ReadOnlyPipeDictionary<TKey, TResult>。
        //
        // 异常:
        //   System.ArgumentNullException:
        //     dict 或 selector 为 null。
        public static ReadOnlyPipeDictionary<TKey, TResult> SelectValues<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dict, Func<TValue, TResult> selector)
        {
            // The projections are read-only views built over dict.
            Checker.NotNull(dict);
            Checker.ArgumentNotNull(selector);

            return new ReadOnlyPipeDictionarySelect<TKey, TValue, TResult>(dict, selector);
        }

        //
        // 摘要:
        //     根据一个值转换函数，将字典的每个值投影到新的类型。
        //
        //
        // 参数:
        //   dict:
        //     一个包含要投影的值的序列。
        //
        //   selector:
        //     用于转换字典的每个值的转换函数，第二个参数是该值对应的键。
        //
        // 类型参数:
        //   TValue:
        //     字典和结果的值的类型。
        //
        // 返回结果:
        //     一个值已投影为 TResult 类型的只读字典 ReadOnlyPipeDictionary<TKey, TResult>。
        //
        // 异常:
        //   System.ArgumentNullException:
        //     dict 或 selector 为 null。
        public static ReadOnlyPipeDictionary<TKey, TResult> SelectValues<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dict, Func<TValue, TKey, TResult> selector)
        {
            Checker.NotNull(dict);
            Checker.ArgumentNotNull(selector);

            return new ReadOnlyPipeDictionarySelectWithIndex<TKey, TValue, TResult>(dict, selector);
        }
        #endregion



        #region Dictionry ChangeElementAt

        /// <summary>
        /// Returns a read-only view of dict with key mapped to element; dict itself is not
        /// modified.
        /// </summary>
        public static ReadOnlyPipeDictionary<TKey, TValue> ChangeElementAt<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue element)
        {
            Checker.NotNull(dict);

            return new ReadOnlyPipeDictionarySetItem<TKey, TValue>(dict, key, element);
        }
        #endregion

        #region ElementAtOrDefault
        
        public static TValue ElementAtOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue @default = default(TValue))
        {
            if (dict == null) return @default;

            var value = @default;

            if (dict.TryGetValue(key, out value))
                return value;

            return @default;
        }
        #endregion


        #region Zip Sequences

        //
        // 摘要:
        //     Zips an ordered sequence of ordered sequences.
        //
        // 参数:
        //   sources:
        //     The ordered sequence of ordered sequences.
        //
        // 类型参数:
        //   TSource:
        //     The type of the elements.
        //
        // 返回结果:
        //     The ordered sequence of ordered sequences.
        //
        // 异常:
        //   System.ArgumentNullException:
        //     sources is null - or one or more of the elements is null.
        public static IEnumerable<IEnumerable<TSource>> Zip<TSource> (this IEnumerable<IEnumerable<TSource>> sources)
        {
            // Each element of every inner sequence is wrapped as a one-item sequence; pairwise Zip
            // plus Concat then joins the sequences column by column. Example: {{1,2},{3,4}} gives
            // {{1,3},{2,4}}. Like Enumerable.Zip, the result is as long as the shortest input.
            // Aggregate without a seed throws on an empty sources list.
            var aggregate = SelectDeep<TSource, IEnumerable<TSource>>(sources, TypeInference.Enumerate)
                .Aggregate((IEnumerable<IEnumerable<TSource>> first, IEnumerable<IEnumerable<TSource>> second) => first.Zip(second, Enumerable.Concat));

            return aggregate;
        }

        //
        // 摘要:
        //     Zips three ordered sequences.
        //
        // 参数:
        //   first:
        //     The first source sequence.
        //
        //   second:
        //     The second source sequence.
        //
        //   third:
        //     The third source sequence.
        //
        //   resultSelector:
        //     The result selector.
        //
        // 类型参数:
        //   TFirst:
        //     The type of the elements on the first source sequence.
        //
        //   TSecond:
        //     The type of the elements on the second source sequence.
        //
        //   TThird:
        //     The type of the elements on the third source sequence.
        //
        //   TResult:
        //     The type of the elements of the source sequences passed to the result selector.
        //
        // 返回结果:
        //     The transformed ordered sequence.
        //
        // 异常:
        //   System.ArgumentNullException:
        //     second is null - or - third is null - or - resultSelector
        //     is null .
        public static IEnumerable<TResult> Zip<TFirst, TSecond, TThird, TResult> (this IEnumerable<TFirst> first, IEnumerable<TSecond> second, IEnumerable<TThird> third, Func<TFirst, TSecond, TThird, TResult> resultSelector)
        {
            Checker.ArgumentNotNull(second);
            Checker.ArgumentNotNull(third);
            Checker.ArgumentNotNull(resultSelector);

            // second and third are paired first and then zipped with first; the result stops at
            // the shortest of the three. The pair arrives from ZipKey with second's item in Value
            // and third's in Key.
            return first.Zip(ZipKey(second, third), (f, st) => resultSelector(f, st.Value, st.Key));
        }

        //
        // 摘要:
        //     Zips an ordered sequence of ordered sequences into a sequence of results.
        //
        // 参数:
        //   args:
        //     The ordered sequence of ordered sequences.
        //
        //   resultSelector:
        //     The result selector.
        //
        // 类型参数:
        //   TSource:
        //     The type of the elements.
        //
        //   TResult:
        //     The type of the elements of the resulting ordered sequence.
        //
        // 返回结果:
        //     The transformed ordered sequence.
        //
        // 异常:
        //   System.ArgumentNullException:
        //     args is null - or - resultSelector is null.
        public static IEnumerable<TResult> Zip<TSource, TResult> (this IEnumerable<IEnumerable<TSource>> args, Func<IEnumerable<TSource>, TResult> resultSelector)
        {
            Checker.NotNull (args);
            Checker.ArgumentNotNull (resultSelector);

            var result = args.ZipCore (resultSelector);

            return result;
        }

        /// <summary>
        /// Walks every non-null inner sequence in step and hands the selector one list per round
        /// holding the current element of each sequence that still has one, so later rounds can be
        /// shorter than earlier ones. Enumeration stops only after a round in which no sequence
        /// produced a value.
        /// </summary>
        private static IEnumerable<TResult> ZipCore<TSource, TResult>(this IEnumerable<IEnumerable<TSource>> args, Func<IEnumerable<TSource>, TResult> resultSelector)
        {
            if (args == null) yield break;

            // Null inner sequences are dropped here, so a null entry in args never stops the zip
            // or raises an error.
            var enumors = args.Where (x => x != null).Select (x => x.GetEnumerator ()).ToList ();

            var count = enumors.Count;

            // Starts true so the loop body runs at least once; an empty args list yields nothing,
            // because the first round finds no values.
            bool haveValue = true;

            try
            {
                while (haveValue)
                {
                    haveValue = false;

                    var list = new List<TSource>(enumors.Count);

                    for (int i = 0; i < count; i++)
                    {
                        var enumor = enumors[i];

                        if (enumor == null)
                            continue;

                        if (enumor.MoveNext() == false)
                        {
                            // An exhausted enumerator is set to null so later rounds skip it and
                            // the finally block does not dispose it a second time.
                            enumors[i] = null;

                            continue;
                        }

                        enumors[i] = enumor;

                        list.Add(enumor.Current);

                        haveValue = true;
                    }

                    // The selector is never called with an empty list; the first round with no
                    // values ends the sequence.
                    if (haveValue == false) yield break;

                    yield return resultSelector(list);
                }
            }
            finally
            {
                // Runs when enumeration finishes or when the caller stops early, so every
                // enumerator still live is disposed.
                foreach (var item in enumors)
                {
                    if (item == null) continue;

                    item.Dispose();
                }
            }
        }

        //
        // 摘要:
        //     Zips three ordered sequences.
        //
        // 参数:
        //   first:
        //     The first source sequence.
        //
        //   second:
        //     The second source sequence.
        //
        //   third:
        //     The third source sequence.
        //
        // 类型参数:
        //   TFirst:
        //     The type of the elements on the first source sequence.
        //
        //   TSecond:
        //     The type of the elements on the second source sequence.
        //
        //   TThird:
        //     The type of the elements on the third source sequence.
        //
        // 返回结果:
        //     A sequence applied zip and tuples.
        //
        // 异常:
        //   System.ArgumentNullException:
        //     second is null - or - third is null.
        public static IEnumerable<Tuple<TFirst, TSecond, TThird>> Zip<TFirst, TSecond, TThird> (this IEnumerable<TFirst> first, IEnumerable<TSecond> second, IEnumerable<TThird> third)
        {
            var sequences = first.Zip (second, third, (_1, _2, _3) => new Tuple<TFirst, TSecond, TThird>(_1, _2, _3));

            return sequences;
        }


        /// <summary>
        /// 合并两个序列
        /// </summary>
        /// <typeparam name="TSource">序列元素的类型</typeparam>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <param name="get1stItem">返回 true 时，获取 <paramref name="first"/> 中的元素，其它情况返回 <paramref name="second"/> 中的元素。</param>
        /// <returns></returns>
        public static IEnumerable<TSource> Merge<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> get1stItem)
        {
            Checker.ArgumentNotNull(first);
            Checker.ArgumentNotNull(second);
            Checker.ArgumentNotNull(get1stItem);

            var merge = first.MergeCore(second, get1stItem);

            return merge;
        }

        /// <summary>
        /// Two-way merge driven by get1stItem: each step yields the current item of whichever side
        /// the predicate picks and advances only that side. If both inputs are ordered by the same
        /// rule, the output is ordered too. Example: first {1,4}, second {2,3}, predicate a &lt;=
        /// b, output {1,2,3,4}.
        /// </summary>
        static IEnumerable<TSource> MergeCore<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second, Func<TSource, TSource, bool> get1stItem)
        {
            using (var f = first.GetEnumerator())
            using (var s = second.GetEnumerator())
            {
                bool moveFNext = f.MoveNext();
                bool moveSNext = s.MoveNext();

                while(moveFNext && moveSNext)
                {
                    if (get1stItem(f.Current, s.Current))
                    {
                        yield return f.Current;

                        moveFNext = f.MoveNext();
                    } else
                    {
                        yield return s.Current;

                        moveSNext = s.MoveNext();
                    }
                }

                // Both inputs are exhausted at the same time, so there is no tail to copy.
                if (moveFNext == false && moveSNext == false) yield break;

                if (moveFNext)
                {
                    // The side that is left has already been advanced onto an unread item, so
                    // Current is yielded before MoveNext is called again; otherwise that item
                    // would be lost.
                    yield return f.Current;

                    while(f.MoveNext())
                    {
                        yield return f.Current;
                    }
                }
                else
                {
                    yield return s.Current;

                    while (s.MoveNext())
                    {
                        yield return s.Current;
                    }
                }
            }
        }
        #endregion Zip sequences


        #region Zip pairs

        public static IEnumerable<TResult> ZipPairs<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TSource, TResult> resultSelector)
        {
            Checker.NotNull(sources);
            Checker.ArgumentNotNull(resultSelector);

            var merge = sources.ZipPairsCore(resultSelector);

            return merge;
        }

        /// <summary>
        /// Yields one result per adjacent pair. Example: {a,b,c} gives (a,b) and (b,c). An empty
        /// input yields nothing. A single item yields one result paired with default(TSource), so
        /// the selector must accept a default second argument.
        /// </summary>
        static IEnumerable<TResult> ZipPairsCore<TSource, TResult>(this IEnumerable<TSource> sources, Func<TSource, TSource, TResult> resultSelector)
        {
            using (var enumor = sources.GetEnumerator())
            {
                if (enumor.MoveNext() == false) yield break;

                var f = enumor.Current;

                if (enumor.MoveNext() == false)
                {
                    yield return resultSelector(f, default(TSource));

                    yield break;
                }

                var s = enumor.Current;

                // The pair (f, s) is yielded only after a next item is known to exist; the last
                // pair is yielded after the loop, so n items (n >= 2) give n - 1 results.
                while (enumor.MoveNext())
                {
                    yield return resultSelector(f, s);

                    f = s;

                    s = enumor.Current;
                }

                yield return resultSelector(f, s);
            }
        }
        #endregion


        #region Zip Conbinations

        /// <summary>
        /// Restarts an enumerator in place. When the enumerator reports that Reset is not
        /// implemented or not supported, and the owning sequence is known, it is disposed and a
        /// fresh enumerator is taken from the owner. Any other exception from Reset propagates.
        /// </summary>
        static IEnumerator<T> Reset<T>(this IEnumerator<T> enumor, IEnumerable<T> owner)
        {
            try
            {
                enumor.Reset();
            }
            catch (NotImplementedException)
            {
                // Without an owner there is nothing to rebuild from, so the original enumerator is
                // returned unchanged.
                if (owner != null)
                {
                    enumor.Dispose();

                    enumor = owner.GetEnumerator();
                }
            }
            catch (NotSupportedException)
            {
                if (owner != null)
                {
                    enumor.Dispose();
                    
                    enumor = owner.GetEnumerator();
                }
            }

            return enumor;
        }

        /// <summary>
        /// dim must be positive. The source is materialized into an array once so that the index
        /// loops can address items by position.
        /// </summary>
        public static IEnumerable<IEnumerable<TSource>> ZipConbinations<TSource>(this IEnumerable<TSource> sources, int dim)
        {
            Checker.ArgumentTrue(dim > 0);

            var args = sources.ToArrayCast();
            
            var sequences = args.ZipConbinationsCore(dim);

            return sequences;
        }

        static IEnumerable<IEnumerable<TSource>> ZipConbinationsCore<TSource>(this TSource[] sources, int dim)
        {
            var length = sources.Length;
            
            var sequences = IxG.Loop(length, dim).ToGroup(sources);

            return sequences;
        }
        #endregion Zip Conbinations


        #region Zip Cross

        //
        // 摘要:
        //     Zips the specified first.
        //
        // 参数:
        //   first:
        //     The first.
        //
        //   second:
        //     The second.
        //
        // 类型参数:
        //   TSource:
        //     The type of the elements of both sequences.
        //
        // 返回结果:
        //     Join each item in the two sequences.
        public static IEnumerable<IEnumerable<TSource>> ZipCross<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            var sequences = first.ZipCross(second, (f, s) => TypeInference.Array(new TSource[] { f, s }));

            return sequences;
        }

        //
        // 摘要:
        //     Zips the cross.
        //
        // 参数:
        //   sources:
        //     The sources.
        //
        // 类型参数:
        //   TSource:
        //     The type of the elements.
        //
        // 返回结果:
        //     Join each elements of First to the all of Second.
        public static IEnumerable<IEnumerable<TSource>> ZipCross<TSource>(this IEnumerable<IEnumerable<TSource>> sources)
        {
            // Same wrapping as Zip, but each step takes the cross product, so the result holds
            // every combination in order with the first sequence varying slowest. Example:
            // {{1,2},{3,4}} gives {1,3},{1,4},{2,3},{2,4}. An empty sources list throws, because
            // Aggregate has no seed.
            var aggregate = SelectDeep<TSource, IEnumerable<TSource>>(sources, TypeInference.Enumerate)
                .Aggregate((first, second) => first.ZipCross(second, Enumerable.Concat));

            return aggregate;
        }

        //
        // 摘要:
        //     Produces Cartesian product of two sequences by performing an inner join.
        //
        // 参数:
        //   first:
        //     The first sequence to join.
        //
        //   second:
        //     The second sequence to join.
        //
        //   resultSelector:
        //     A transform function to apply to pairs of joined elements.
        //
        // 类型参数:
        //   TFirst:
        //     The type of the elements of the first sequence.
        //
        //   TSecond:
        //     The type of the elements of the second sequence.
        //
        //   TResult:
        //     The type of the elements of the result sequence.
        //
        // 返回结果:
        //     The Cartesian product sequence.
        public static IEnumerable<TResult> ZipCross<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector)
        {
            Checker.ArgumentNotNull(second);
            Checker.ArgumentNotNull(resultSelector);

            // second is enumerated again for every item of first, so it should be a sequence that
            // can be read more than once. Result count = |first| × |second|.
            return first.SelectMany(first_item => second.Select(second_item => resultSelector(first_item, second_item)));
        }

        //
        // 摘要:
        //     Zips the cross.
        //
        // 参数:
        //   first:
        //     The first.
        //
        //   second:
        //     The second.
        //
        //   third:
        //     The third.
        //
        // 类型参数:
        //   TFirst:
        //     The type of the FIRST.
        //
        //   TSecond:
        //     The type of the SECOND.
        //
        //   TThird:
        //     The type of the THIRD.
        //
        // 返回结果:
        //     Join each elements in the three sequences.
        public static IEnumerable<TResult> ZipCross<TFirst, TSecond, TThird, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, IEnumerable<TThird> third, Func<TFirst, TSecond, TThird, TResult> resultSelector)
        {
            Checker.ArgumentNotNull(second);
            Checker.ArgumentNotNull(third);
            Checker.ArgumentNotNull(resultSelector);

            // third is enumerated once per (first, second) pair and second once per item of first.
            // Result count = |first| × |second| × |third|.
            return first.SelectMany(first_item => second.SelectMany(second_item => third.Select(third_item => resultSelector(first_item, second_item, third_item))));
        }
        #endregion Zip Cross



        #region ZipOffset

        public static IEnumerable<TResult> ZipOffset<TSource, TResult>(this IEnumerable<TSource> sources, IEnumerable<int> offsets, Func<IEnumerable<TSource>, TResult> resultSelector)
        {
            Checker.NotNull(sources);
            Checker.ArgumentNotNull(offsets);
            Checker.ArgumentNotNull(resultSelector);

            // offsets is materialized once, so Min and the core loop read the same values even
            // when the caller passes a lazy sequence.
            offsets = offsets.ToArray();
            var min = offsets.Min();

            var result = sources.GroupByOffsetCore(offsets.ToArray(), min).Select(resultSelector);

            return result;
        }

        static IEnumerable<IEnumerable<TSource>> ZipOffsetCore<TSource>(this IEnumerable<TSource> sources, IEnumerable<int> offsets, int min)
        {
            using (var idx_enumor = offsets.GetEnumerator())
            using (var seq_enumor = sources.GetEnumerator())
            {
                var seqs = sources.Skip(min);

                seqs = seqs.ZipPairs((f, s) => !idx_enumor.MoveNext() ? default(TSource) : s);

                while(seq_enumor.MoveNext())
                {
                    #region 计算序列
                    var group = ReadOnlyPipeQueueEnumerationHelper.Create(seq_enumor.Current, seqs, offset =>
                    {
                        Checker.ArgumentTrue(min <= offset);

                        return (idx_enumor.MoveNext() ? idx_enumor.Current - 1 : -1)
                            - offset;
                    })
                    .ToArray();

                    yield return group.Where(x => x != null);
                    #endregion

                    #region 推进序列

                    seqs = seqs.Skip(1);
                    #endregion
                }
            }
        }

        /// <summary>
        /// The offsets array serves both as the offsets to read and as the keys of each result
        /// dictionary, so every key in a result is one of the given offsets.
        /// </summary>
        public static IEnumerable<IDictionary<int, TSource>> ZipOffset<TSource>(this IEnumerable<TSource> sources, params int[] offsets)
        {
            var result = sources.ZipOffset(offsets, items => items.ZipKey(offsets).ToDictionary());

            return result;
        }

        #endregion ZipOffset


        #region GroupBy

        /// <summary>
        /// Wraps the values under key without copying them, so the grouping stays lazy over values.
        /// </summary>
        public static IGrouping<TKey, TValue> ToGroup<TKey, TValue>(this IEnumerable<TValue> values, TKey key)
        {
            return new Grouping<TKey, TValue>(key, values);
        }

        //
        // 摘要:
        //     对序列的相邻项进行分组。一组 N 项共用一个值、一组 M 项共用一个值、一组 K 项将共用一个值... 类似于 "aaabbbccddddccbc".GroupBy(x =>
        //     x)，但返回序列中键相同的每一组并不是聚合而来的，而是按序列中的顺序依此扫描并在元素序列与逻辑组相关联时生成的。效果相当于在遍历序列的过程中监视元素，并在值发生变化后，自动调用序列的
        //     ToGroup() 方法。
        //
        // 参数:
        //   source:
        //     An System.Collections.Generic.IEnumerable`1 whose elements to group.
        //
        //   keySelector:
        //     A function to extract the key for each element.
        //
        //   comparer:
        //     A System.Collections.Generic.IEqualityComparer`1 to compare keys.
        //
        // 类型参数:
        //   TSource:
        //     The type of the elements of source.
        //
        //   TKey:
        //     The type of the key returned by keySelector.
        //
        // 返回结果:
        //     A collection of System.Linq.IGrouping`2 where each System.Linq.IGrouping`2 object
        //     contains a sequence of objects and a key.
        //
        // 异常:
        //   System.ArgumentNullException:
        //     source or keySelector is null.
        public static IEnumerable<IGrouping<TKey, TSource>> GroupBySeriesOf<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer = null)
        {
            Checker.NotNull(source);
            Checker.ArgumentNotNull(keySelector);
            // With no comparer, the default equality for TKey is used.
            EqualityComparison<TKey> comparison = comparer == null ? OperationInfo.Func<TKey>.Equal?.ToComparison() ?? OperationInfo.EqualityComparison<TKey>() : comparer.Equals;
            Checker.ArgumentTrue(comparison != null);

            var result = source.GroupBySeriesOfCore(keySelector, comparison);

            return result;
        }

        //
        // 摘要:
        //     对序列的相邻项进行分组。一组 N 项共用一个值、一组 M 项共用一个值、一组 K 项将共用一个值... 类似于 "aaabbbccddddccbc".GroupBy(x =>
        //     x)，但返回序列中键相同的每一组并不是聚合而来的，而是按序列中的顺序依此扫描并在元素序列与逻辑组相关联时生成的。效果相当于在遍历序列的过程中监视元素，并在值发生变化后，自动调用序列的
        //     ToGroup() 方法。
        //
        // 参数:
        //   source:
        //     An System.Collections.Generic.IEnumerable`1 whose elements to group.
        //
        //   keySelector:
        //     A function to extract the key for each element.
        //
        //   comparison:
        //     用于比较两个键是否相等的委托。
        //
        // 类型参数:
        //   TSource:
        //     The type of the elements of source.
        //
        //   TKey:
        //     The type of the key returned by keySelector.
        //
        // 返回结果:
        //     A collection of System.Linq.IGrouping`2 where each System.Linq.IGrouping`2 object
        //     contains a sequence of objects and a key.
        static IEnumerable<IGrouping<TKey, TSource>> GroupBySeriesOfCore<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, EqualityComparison<TKey> comparison)
        {
            if (source == null) yield break;

            TKey key_just_readed = default(TKey);
            var start = 0;
            using (var enumor = source.GetEnumerator())
            {
                // The item that ends a run starts the next one, so it is not read past.
                var has_next = enumor.MoveNext();
                while (has_next)
                {
                    var item = enumor.Current;
                    var key = keySelector(item);

                    int? index = 1;

                    while (has_next = enumor.MoveNext())
                    {
                        if (comparison(key, keySelector(enumor.Current)) == false)
                        {
                            key_just_readed = keySelector(enumor.Current);

                            break;
                        }

                        ++index;
                    }

                    yield return new Grouping<TKey, TSource>(key, source.Skip(start).Take((int)index));
                    start += (int)index;
                }
            }
        }


        //
        // 摘要:
        //     按数量分组。以每组首项经 lengthSelector 得到的数值作为该组的键，并据此依次截取该项之后的项组成一组。
        //
        // 参数:
        //   items:
        //     需要分组的序列
        //
        //   lengthSelector:
        //     根据每组首项获取该组数量的选择器
        //
        // 类型参数:
        //   TSource:
        //     源类型
        //
        // 返回结果:
        //     已分组的键值
        //
        // 异常:
        //   System.ArgumentNullException:
        //     source is null.
        public static IEnumerable<IGrouping<int, TSource>> GroupByCount<TSource> (this IEnumerable<TSource> items, Func<TSource, int> lengthSelector)
        {
            Checker.NotNull (items);
            Checker.ArgumentNotNull (lengthSelector);

            var series = items.GroupByCountCore(lengthSelector);

            return series;
        }

        /// <summary>
        /// Each group starts at the current item. lengthSelector reads that item to get how many
        /// following items join it, so a group holds up to length + 1 items and its key is that
        /// length. Example: {2,x,y,1,z} gives key 2 with {2,x,y}, then key 1 with {1,z}.
        /// </summary>
        static IEnumerable<IGrouping<int, TSource>> GroupByCountCore<TSource>(this IEnumerable<TSource> items, Func<TSource, int> lengthSelector)
        {
            using (var enumor = items.GetEnumerator())
            {
                while (enumor.MoveNext())
                {
                    var length = lengthSelector(enumor.Current);

                    // The inner group must be fully read with ToArray before the outer loop calls
                    // MoveNext again, because both share one enumerator. A lazy group would
                    // interleave with the outer loop.
                    yield return GroupByCountCore(enumor, length).ToArray().ToGroup(length);
                }
            }
        }

        static IEnumerable<TSource> GroupByCountCore<TSource>(IEnumerator<TSource> enumor, int length)
        {
            yield return enumor.Current;

            // A zero or negative length gives a group holding only the head item. When the source
            // runs out early, the group is shorter than requested.
            while (length-- > 0 && enumor.MoveNext())
                yield return enumor.Current;
        }
        #endregion
        

        #region AggregateGroup

        //
        // 摘要:
        //     聚合分组。
        //
        // 参数:
        //   source:
        //     需要分组的序列。
        //
        //   keySelector:
        //     获取项的键的选择器。
        //
        //   seed:
        //     组初始值选择器。
        //
        //   func:
        //     聚合函数，其中第一个参数是上一个聚合结果，第二个参数是序列中的当前项，第三个参数是当前项对应的键值。
        //
        // 类型参数:
        //   TSource:
        //     序列项的类型。
        //
        //   TKey:
        //     键的类型。
        //
        //   TAccumulate:
        //     聚合值的类型。
        //
        // 返回结果:
        //     字典 IDictionary<TKey, TAccumulate>，其中键是每组的键，值是每组的聚合结果。
        public static IDictionary<TKey, TAccumulate> AggregateGroup<TSource, TKey, TAccumulate>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TAccumulate> seed, Func<TAccumulate, TSource, TKey, TAccumulate> func, IDictionary<TKey, TAccumulate> resultContainer = null)
        {
            Checker.NotNull(source);
            Checker.ArgumentNotNull(keySelector);
            Checker.ArgumentNotNull(seed);
            Checker.ArgumentNotNull(func);
            

            // When the caller passes a container, it is filled in place and returned, so existing
            // entries take part in the aggregation as earlier results.
            resultContainer = resultContainer ?? new Dictionary<TKey, TAccumulate>();

            // The dictionary is threaded through Aggregate as the accumulator; AggregateItem
            // mutates it and returns the same instance.
            var dict = source.Aggregate(resultContainer, (group, item) => group.AggregateItem(item, keySelector(item), seed, func));

            return dict;
        }

        //
        // 摘要:
        //     聚合分组（演绎法）。将分组项相互聚合，直至只剩下一个聚合成果。
        //
        // 参数:
        //   source:
        //     需要分组的序列。
        //
        //   keySelector:
        //     获取项的键的选择器。
        //
        //   func:
        //     聚合函数，其中第一个参数是上一个聚合结果，第二个参数是序列中的当前项，第三个参数是当前项对应的键值。
        //
        // 类型参数:
        //   TSource:
        //     序列项的类型。
        //
        //   TKey:
        //     键的类型。
        //
        // 返回结果:
        //     字典 IDictionary<TKey, TSource>，其中键是每组的键，值是每组的聚合结果。
        public static IDictionary<TKey, TSource> AggregateGroup<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TSource, TKey, TSource> func, IDictionary<TKey, TSource> resultContainer = null)
        {
            Checker.NotNull(source);
            Checker.ArgumentNotNull(keySelector);
            Checker.ArgumentNotNull(func);

            resultContainer = resultContainer ?? new Dictionary<TKey, TSource>();

            var dict = source.Aggregate(resultContainer, (group, item) => group.AggregateItem(item, keySelector(item), func));

            return dict;
        }

        /// <summary>
        /// A key seen for the first time is seeded before func is applied, so func always receives
        /// an accumulated value and never a missing entry. seed is called once per distinct key.
        /// </summary>
        static IDictionary<TKey, TAccumulate> AggregateItem<TSource, TKey, TAccumulate>(this IDictionary<TKey, TAccumulate> groups, TSource item, TKey key, Func<TAccumulate> seed, Func<TAccumulate, TSource, TKey, TAccumulate> func)
        {
            if (groups.ContainsKey(key) == false)
                groups[key] = seed();

            groups[key] = func(groups[key], item, key);

            return groups;
        }

        /// <summary>
        /// The first item for a key becomes that group's value as it is, and func is called only
        /// from the second item onward. A key with a single item is therefore never passed through
        /// func.
        /// </summary>
        static IDictionary<TKey, TSource> AggregateItem<TSource, TKey>(this IDictionary<TKey, TSource> groups, TSource item, TKey key, Func<TSource, TSource, TKey, TSource> func)
        {
            if (groups.ContainsKey(key))
                groups[key] = func(groups[key], item, key);
            else
                groups[key] = item;

            return groups;
        }
        #endregion


        #region AggregateGroupCross

        //
        // 摘要:
        //     聚合分组。
        //
        // 参数:
        //   source:
        //     需要分组的序列。
        //
        //   outerKeySelector:
        //     获取项的外键的选择器。
        //
        //   innerKeySelector:
        //     获取项的内键的选择器。
        //
        //   seed:
        //     组初始值。
        //
        //   func:
        //     聚合函数，其中第一个参数是上一个聚合结果，第二个参数是序列中的当前项。
        //
        // 类型参数:
        //   TSource:
        //     序列项的类型。
        //
        //   TOuterKey:
        //     外键的类型。
        //
        //   TInnerKey:
        //     内键的类型。
        //
        //   TAccumulate:
        //     聚合值的类型。
        //
        // 返回结果:
        //     交叉字典 CrossDictionary<TOuterKey, TInnerKey, TAccumulate>，其中外键与内键组成每组的交叉键，值是每组的聚合结果。
        public static CrossDictionary<TOuterKey, TInnerKey, TAccumulate> AggregateGroupCross<TSource, TOuterKey, TInnerKey, TAccumulate>(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, TAccumulate seed, Func<TAccumulate, TSource, TAccumulate> func, IDictionary<CrossKey<TOuterKey, TInnerKey>, TAccumulate> resultContainer = null)
        {
            Checker.NotNull(source);
            Checker.ArgumentNotNull(outerKeySelector);
            Checker.ArgumentNotNull(innerKeySelector);
            Checker.ArgumentNotNull(func);

            // seed is a single value captured by the lambda, so every group starts from the same
            // instance. For a reference type, func must return a new value rather than modify the
            // seed, or the groups share state. The seed is also handed to ToCrossDictionary.
            var dict = source.AggregateGroup(outerKeySelector.ToCrossKeySelector(innerKeySelector), () => seed, (accumulateValue, item, _) => 
                func(accumulateValue, item)
            , resultContainer)
                .ToCrossDictionary(seed);

            return dict;
        }

        //
        // 摘要:
        //     聚合分组。
        //
        // 参数:
        //   source:
        //     需要分组的序列。
        //
        //   outerKeySelector:
        //     获取项的外键的选择器。
        //
        //   innerKeySelector:
        //     获取项的内键的选择器。
        //
        //   seed:
        //     组初始值选择器。
        //
        //   func:
        //     聚合函数，其中第一个参数是上一个聚合结果，第二个参数是序列中的当前项，第三和第四个参数是当前项对应的外键与内键。
        //
        // 类型参数:
        //   TSource:
        //     序列项的类型。
        //
        //   TOuterKey:
        //     外键的类型。
        //
        //   TInnerKey:
        //     内键的类型。
        //
        //   TAccumulate:
        //     聚合值的类型。
        //
        // 返回结果:
        //     交叉字典 CrossDictionary<TOuterKey, TInnerKey, TAccumulate>，其中外键与内键组成每组的交叉键，值是每组的聚合结果。
        public static CrossDictionary<TOuterKey, TInnerKey, TAccumulate> AggregateGroupCross<TSource, TOuterKey, TInnerKey, TAccumulate>(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TAccumulate> seed, Func<TAccumulate, TSource, TOuterKey, TInnerKey, TAccumulate> func, IDictionary<CrossKey<TOuterKey, TInnerKey>, TAccumulate> resultContainer = null)
        {
            Checker.NotNull(source);
            Checker.ArgumentNotNull(outerKeySelector);
            Checker.ArgumentNotNull(innerKeySelector);
            Checker.ArgumentNotNull(seed);
            Checker.ArgumentNotNull(func);

            // seed() is called once more, after aggregation, to produce the value handed to
            // ToCrossDictionary, separate from the per-group seeds.
            var dict = source.AggregateGroup(outerKeySelector.ToCrossKeySelector(innerKeySelector), seed, (accumulateValue, item, key) => func(accumulateValue, item, key.Outer, key.Inner), resultContainer)
                .ToCrossDictionary(seed());

            return dict;
        }
        

        //
        // 摘要:
        //     聚合分组（演绎法）。将分组项相互聚合，直至只剩下一个聚合成果。
        //
        // 参数:
        //   source:
        //     需要分组的序列。
        //
        //   outerKeySelector:
        //     获取项的外键的选择器。
        //
        //   innerKeySelector:
        //     获取项的内键的选择器。
        //
        //   func:
        //     聚合函数，其中第一个参数是上一个聚合结果，第二个参数是序列中的当前项。
        //
        // 类型参数:
        //   TSource:
        //     序列项的类型。
        //
        //
        // 返回结果:
        //     交叉字典 CrossDictionary<TOuterKey, TInnerKey, TSource>，其中外键与内键组成每组的交叉键，值是每组的聚合结果。
        public static CrossDictionary<TOuterKey, TInnerKey, TSource> AggregateGroupCross<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> source, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector, Func<TSource, TSource, TSource> func, IDictionary<CrossKey<TOuterKey, TInnerKey>, TSource> resultContainer = null)
        {
            Checker.NotNull(source);
            Checker.ArgumentNotNull(outerKeySelector);
            Checker.ArgumentNotNull(innerKeySelector);
            Checker.ArgumentNotNull(func);

            // Groups use the first item as their start, so the value handed to ToCrossDictionary
            // is default(TSource).
            var dict = source.AggregateGroup(outerKeySelector.ToCrossKeySelector(innerKeySelector), (accumulateValue, item, _) => func(accumulateValue, item), resultContainer)
                .ToCrossDictionary(default(TSource));

            return dict;
        }

        /// <summary>
        /// Combines the two selectors into one CrossKey selector, so the two-key tables reuse the
        /// single-key AggregateGroup. Both selectors run once per item.
        /// </summary>
        static Func<TSource, CrossKey<TOuterKey, TInnerKey>> ToCrossKeySelector<TSource, TOuterKey, TInnerKey>(this Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            return source => TypeInference.CrossKey(outerKeySelector(source), innerKeySelector(source));
        }
        #endregion
    }
}
