using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using System.Linq.Expressions;
using PelsaVan.Collections.Generic;

namespace PelsaVan
{
    public static partial class Enumerable2
    {
        /// <summary>
        /// This is the population variance, dividing by n rather than n minus 1. The sequence is
        /// enumerated twice, and an empty sequence makes Average throw.
        /// </summary>
        public static double AverageAndVariance<T>(this IEnumerable<T> sequence, Func<T, double> selector, out double variance)
        {
            double average = sequence.Average(selector);
            variance = sequence.Select(x => (selector(x) - average)).Select(OperationInfo.Func<double>.Square)
                .Average();
            return average;
        }

#if PELSAVAN_REPEATS // repeat of Average in Enumerable2.cs (kept there, checks its argument); not built
        /// <summary>
        /// Works for any type that the operator table supports; the count is built by repeated
        /// addition of one. For 2, 4 and 9 it gives 15 divided by 3, which is 5.
        /// </summary>
        public static TSource Average<TSource>(this IEnumerable<TSource> sequence)
        {
            var f = OperationInfo.Invoke.GetAll<TSource>();
            TSource count = f.zero, sum = f.zero;
            foreach (var s in sequence)
            {
                count = f.add(count, f.one);
                sum = f.add(sum, s);
            }
            // For an empty sequence this divides zero by zero, so the result follows the type: NaN
            // for floating point, an exception for integers.
            return f.div(sum, count);
        }
#endif

        /// <summary>
        /// Population variance computed with the generic operators: for 2, 4 and 9 the mean is 5
        /// and the squared deviations 9, 1 and 16 average to 26/3.
        /// </summary>
        public static TSource Variance<TSource>(this IEnumerable<TSource> sequence)
        {
            var f = OperationInfo.Invoke.GetAll<TSource>();

            TSource average = Average(sequence);

            return sequence.Select(value => f.sub(value, average))
                .Select(value => f.mul(value, value))
                .Average();
        }

        /// <summary>
        /// Population covariance, and the source is enumerated three times in all. With integer
        /// types every average is truncated.
        /// </summary>
        public static TResult Covariance<TSource, TResult>(this IEnumerable<TSource> array, Func<TSource, TResult> aSelector, Func<TSource, TResult> bSelector)
        {
            var f = OperationInfo.Invoke.GetAll<TResult>();

            var average_a = array.Select(aSelector).Average();
            var average_b = array.Select(bSelector).Average();

            return array.Select(obj => f.mul(f.sub(aSelector(obj), average_a), f.sub(bSelector(obj), average_b)))
                .Average();
        }

        public static double Average<TSource>(this IEnumerable<TSource> sequence, Func<TSource, double> valueSelector)
        {
            return (from n in sequence
                    select valueSelector(n)).Average();
        }

        /// <summary>
        /// Each value in the result pairs the group size with the group mean: values 2 and 4 under
        /// one key give (2, 3.0).
        /// </summary>
        public static Dictionary<TKey, KeyValuePair<int, double>> AverageWithCount<TSource, TKey>(this IEnumerable<TSource> sequence, Func<TSource, double> valueSelector, Func<TSource, TKey> keySelector)
        {
            return (from n in sequence
                    let key = keySelector(n)
                    group valueSelector(n) by key
                        into g
                        select TypeInference.KeyValuePair(g.Key, g.Aggregate(new KeyValuePair<int, double>(), (seed, next) => TypeInference.Cache(seed.Key + 1).WithValue(seed.Value + next))))
                    .ToDictionary(group => group.Key, group => TypeInference.KeyValuePair(group.Value.Key, group.Value.Value / group.Value.Key));
        }

        /// <summary>
        /// Deviations are measured from each group's own mean, then averaged across all items
        /// together, so larger groups carry more weight.
        /// </summary>
        public static double Variance<TSource, TKey>(this IEnumerable<TSource> sequence, Func<TSource, double> valueSelector, Func<TSource, TKey> keySelector)
        {
            var as_gp = sequence.AsGrouped(keySelector);
            var average = as_gp.Average(valueSelector, keySelector);

            return as_gp.Select((item, key) => OperationInfo.Invoke.Square<double>(valueSelector(item) - average[key]))
                .Average();
        }

        /// <summary>
        /// Each group is folded with the generic addition operator and no seed, so every key that
        /// appears has at least one item.
        /// </summary>
        public static Dictionary<TKey, TResult> Sum<TSource, TKey, TResult>(this IEnumerable<TSource> sequence, Func<TSource, TResult> valueSelector, Func<TSource, TKey> keySelector)
        {
            var op = OperationInfo.Func<TResult>.Add;
            return (from n in sequence
                    let key = keySelector(n)
                    group valueSelector(n) by key
                        into g
                        select TypeInference.KeyValuePair(g.Key, g.Aggregate(op)))
                    .ToDictionary(x => x.Key, x => x.Value);
        }

        public static double Average<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sequence, Func<TSource, double> valueSelector, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            return (from n in sequence
                    select valueSelector(n)).Average();
        }

        /// <summary>
        /// Nested form of AverageWithCount: each inner pair holds the item count and mean for one
        /// outer and inner key combination.
        /// </summary>
        public static Dictionary<TOuterKey, Dictionary<TInnerKey, KeyValuePair<int, double>>> AverageWithCount<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sequence, Func<TSource, double> valueSelector, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            return (from n in sequence
                    let outerKey = outerKeySelector(n)
                    group n by outerKey
                        into outerGroup
                        select
                            TypeInference.KeyValuePair(
                            outerGroup.Key,
                            (from n in outerGroup
                             let innerKey = innerKeySelector(n)
                             group valueSelector(n) by innerKey
                                 into innerGroup
                                 select
                                     TypeInference.KeyValuePair(innerGroup.Key, innerGroup.Aggregate(new KeyValuePair<int, double>(), (seed, next) => TypeInference.Cache(seed.Key + 1).WithValue(seed.Value + next))))
                            .ToDictionary(pair => pair.Key, pair => TypeInference
                                .KeyValuePair(pair.Value.Key, pair.Value.Value / pair.Value.Key))
                            ))
                    .ToDictionary(group => group.Key, group => group.Value);
        }

        /// <summary>
        /// Each item is measured against the mean of its own outer and inner cell before the
        /// squares are averaged across all items.
        /// </summary>
        public static double Variance<TSource, TOuterKey, TInnerKey>(this IEnumerable<TSource> sequence, Func<TSource, double> valueSelector, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            var as_gp = sequence.AsGrouped(outerKeySelector, innerKeySelector);
            var average = as_gp.Average(valueSelector, outerKeySelector, innerKeySelector);

            return as_gp.Select((item, outerKey, innerKey) => OperationInfo.Invoke.Square<double>(valueSelector(item) - average[outerKey, innerKey]))
                .Average();
        }

        public static Dictionary<TOuterKey, Dictionary<TInnerKey, TResult>> Sum<TSource, TOuterKey, TInnerKey, TResult>(this IEnumerable<TSource> sequence, Func<TSource, TResult> valueSelector, Func<TSource, TOuterKey> outerKeySelector, Func<TSource, TInnerKey> innerKeySelector)
        {
            var op = OperationInfo.Func<TResult>.Add;
            return (from n in sequence
                    let outerKey = outerKeySelector(n)
                    group n by outerKey
                        into outerGroup
                        select
                            TypeInference.KeyValuePair(
                                outerGroup.Key,
                                (from n in outerGroup
                                 let innerKey = innerKeySelector(n)
                                 group valueSelector(n) by innerKey
                                     into innerGroup
                                     select
                                         TypeInference.KeyValuePair(innerGroup.Key, innerGroup.Aggregate(op)))
                                .ToDictionary(pair => pair.Key, pair => pair.Value)
                                )
                    )
                    .ToDictionary(group => group.Key, group => group.Value);
        }

        /// <summary>
        /// The index can be raised before an item, after it, or both times; these two hooks decide
        /// where the boundary between runs falls.
        /// </summary>
        public static IEnumerable<Indexed<TSource>> AsIndexed<TSource>(this IEnumerable<TSource> sources, Func<TSource, bool> isPreviousIncriment, Func<TSource, bool> isNextIncriment)
        {
            int nowIndex = 0; var sources_enumerator = sources.GetEnumerator();

            try
            {
                while (sources_enumerator.MoveNext())
                {
                    TSource next = sources_enumerator.Current;

                    // Incrementing before the yield moves this item itself into the next index.
                    if (isPreviousIncriment(next)) nowIndex++;
                    yield return (Indexed<TSource>)TypeInference.KeyValuePair(nowIndex, next);
                    // Incrementing after the yield leaves this item where it is and moves only the
                    // items that follow.
                    if (isNextIncriment(next)) nowIndex++;
                }
            }
            finally
            {
                sources_enumerator.Dispose();
            }
        }
    }
}
