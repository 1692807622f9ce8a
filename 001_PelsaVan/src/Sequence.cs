/*
 * Builds lazy, often endless sequences: primes for any type T that has operations in
 * OperationInfo, prime factorization, index combinations, and simple repeat and unfold generators.
 * PrimeNumbers seeds a sorted set with 2 and 3 and passes it to one of two iterators that grow it
 * by trial division. Every enumeration of one returned sequence shares that set, so later
 * enumerations reuse primes already found. PrimeNumbersDivider enumerates such a sequence again
 * for each number it factors. Public methods check their arguments at call time and then hand off
 * to private iterator cores, which run only when enumerated.
 */
using System;
using System.Linq;

namespace PelsaVan
{

    public static class Sequence
    {
        /// <summary>
        /// These hide the static Equals and ReferenceEquals inherited from object and keep them out
        /// of editor suggestions, while still calling the object versions.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }

        /// <summary>【機能】素数列 / Prime numbers
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <remarks>
        /// ・パフォーマンス優先でやや行数が長くなっている。
        /// ・各クエリ毎に別個のメモをとるようにして、マルチスレッドを実現するもの。
        /// </remarks>
        public static System.Collections.Generic.IEnumerable<T> PrimeNumbers<T>(bool sync = false)
        {
            // The checks run at call time because PrimeNumbers is not itself an iterator, so an
            // operation missing for T fails here rather than on first enumeration.
            var info = OperationInfo.Info<T>();
            Checker.ArgumentNotNull(info.Add);
            Checker.ArgumentNotNull(info.Modulo);
            Checker.ArgumentNotNull(info.Sqrt);
            // info is the comparer, so the set stays in ascending order by T's ordering, which the
            // TakeWhile cutoff in both cores relies on.
            var primeNumbers = new System.Collections.Generic.SortedSet<T>(info);
            primeNumbers.Add(info.ConstInt(2));
            primeNumbers.Add(info.ConstInt(3));
            return sync ? PrimeNumbersSyncCore(primeNumbers, info) : PrimeNumbersCore(primeNumbers, info);
        }
        private static System.Collections.Generic.IEnumerable<T> PrimeNumbersCore<T>(System.Collections.Generic.SortedSet<T> primeNumbers, OperationInfo<T> info)
        {
            var add = OperationInfo.Func<T>.Add;
            var mod = OperationInfo.Func<T>.Modulo;
            var sqrt = OperationInfo.Func<T>.Sqrt;
            var one = info.ConstInt(1);
            // A later enumeration of the same sequence first replays every prime that earlier
            // enumerations added, then continues above the largest one.
            foreach (var item in primeNumbers)
            {
                yield return item;
            }
            // The loop never ends, so callers must bound it. Candidates rise by one, so every
            // prime below cand is already in the set when cand is tested.
            for (T cand = add(primeNumbers.Max, one); ; cand = add(cand, one))
            {
                var last_check = sqrt(cand);
                // Divides only by known primes up to sqrt(cand). For cand 9, primes 2 and 3 are
                // tried, 9 mod 3 is 0, and 9 is rejected.
                if (primeNumbers.TakeWhile(nn => info.Compare(nn, last_check) <= 0).All(nn => !info.IsSameValue(mod(cand, nn), 0)))
                {

                    primeNumbers.Add(cand);
                    yield return cand;
                }
            }
        }

        private static System.Collections.Generic.IEnumerable<T> PrimeNumbersSyncCore<T>(System.Collections.Generic.SortedSet<T> primeNumbers, OperationInfo<T> info)
        {
            var add = OperationInfo.Func<T>.Add;
            var mod = OperationInfo.Func<T>.Modulo;
            var sqrt = OperationInfo.Func<T>.Sqrt;
            var one = info.ConstInt(1);
            // Walks every candidate from 2 and asks Contains instead of iterating over the set, so
            // enumerators sharing the set never hold a set iterator while another one adds to it.
            for (T cand = add(one, one); ; cand = add(cand, one))
            {
                // added stays true when the candidate is already in the set, such as the seeded 2
                // and 3 or a prime another enumerator found, so it is yielded without being tested
                // again.
                bool added = true;
                // The lock covers both the Contains check and the test-and-add, so another
                // enumerator cannot add the same candidate in between.
                lock (primeNumbers)
                if (!primeNumbers.Contains(cand))
                {
                    added = false;
                    lock (primeNumbers)
                    {
                        var last_check = sqrt(cand);
                        if (primeNumbers.TakeWhile(nn => info.Compare(nn, last_check) <= 0).All(nn => !info.IsSameValue(mod(cand, nn), 0)))
                        {
                            added = true;
                            primeNumbers.Add(cand);
                        }
                    }
                }
                if (added)
                {
                    yield return cand;
                }
            }
        }


        /// <summary>【機能】素数を全部展開して因数を返す / Prime numbers decomposition.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class PrimeNumbersDivider<T> : ComponentModel.PelsaVanCore.NonElement
        {
            private readonly OperationInfo<T> _info;
            private readonly T _zero;
            /// <summary>
            /// Built once per divider, so each ToFactors call enumerates the same memoized prime
            /// sequence and reuses primes found by earlier calls.
            /// </summary>
            private readonly System.Collections.Generic.IEnumerable<T> _prime_numbers;

            /// <summary>
            /// Yields (prime, exponent) pairs in ascending prime order. For example, -12 gives
            /// (-1,1), (2,2), (3,1): 2 reduces 12 to 6 and then 3, 3 reduces it to 1, and the loop
            /// stops at prime 5.
            /// </summary>
            public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<T, int>> ToFactors(T number)
            {
                // Zero is reported as a single pair with key zero and count 1.
                if (_info.IsSameValue(number, 0))
                {
                    yield return TypeInference.Cache(1).WithKey(_zero);
                    yield break;
                }
                // A negative number yields a (-1, 1) pair and is then factored as its negation.
                if (_info.Compare(number, _zero) < 0)
                {
                    yield return TypeInference.Cache(1).WithKey(_info.ConstInt(-1));
                    number = _info.Negate(number);
                }
                foreach (var n in _prime_numbers)
                {
                    // This is the only way out of the endless prime sequence. An input of 1 yields
                    // no pairs.
                    if (_info.IsSameValue(number, 1))
                    {
                        break;
                    }
                    int count = 0;
                    while (_info.IsSameValue(_info.Modulo(number, n), 0))
                    {
                        ++count;
                        number = _info.Divide(number, n);
                    }
                    if (0 < count)
                    {
                        yield return TypeInference.Cache(count).WithKey(n);
                    }
                }
            }
            public override string ToString()
            {
                return ToTypeString();
            }
            public PrimeNumbersDivider()
            {
                _info = OperationInfo.Info<T>();
                _zero = OperationInfo.Zero<T>();
                _prime_numbers = PrimeNumbers<T>(false);
            }
        }
        /// <summary>【機能】組合せ / Combination.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<int>> Combination(int from, int take, bool containsInvalidIndex = false)
        {
            // Starts from one pair whose key 0 is the lowest index the next round may pick and
            // whose value is an empty index list.
            var dummy = TypeInference.Cache(System.Linq.Enumerable.Empty<int>()).WithKey(0).Cache().Repeat(1);

            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.IEnumerable<int>>> margin_enums = dummy;
            for (int i = 0; i < take; ++i)
            {
                // Each round replaces every partial list with its extensions. Each new key is the
                // chosen index plus one, so the indexes in a list strictly increase. Nothing is
                // computed until the result is enumerated.
                margin_enums = margin_enums.SelectMany(next_indexes =>
                {
                    // Enumerable.Range throws if its computed count is negative, for instance when
                    // take exceeds from, but only once the result is enumerated.
                    var indexes = System.Linq.Enumerable.Range(next_indexes.Key, from - next_indexes.Key - (take - i)).Select(index => TypeInference.Cache(next_indexes.Value.ConcatItem(index)).WithKey(index + 1));
                    // With containsInvalidIndex, each partial list also gets a variant that
                    // appends -1 and keeps its key, so a slot can stay empty without using up an
                    // index.
                    return containsInvalidIndex ? indexes.ConcatItem(TypeInference.Cache(next_indexes.Value.ConcatItem(-1)).WithKey(next_indexes.Key)) : indexes;
                });
            }
            return margin_enums.Select(margin_enum => margin_enum.Value);
        }
        public static System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<int>> Conbinations(int dim, int rank)
        {
            // These checks run at call time; the core's body runs only when enumerated.
            Checker.ArgumentTrue(0 < rank);
            Checker.ArgumentTrue(0 < dim);
            return ConbinationsCore(dim, rank);
        }
        private static System.Collections.Generic.IEnumerable<System.Collections.Generic.IEnumerable<int>> ConbinationsCore(int dim, int rank)
        {
            // 以下のようにして全パターンを列挙する。
            // 　0～rank-1で初期化
            // 　繰り返す
            // 　　1.配列を返す
            // 　　2.0～rank-1にインクリメント
            // 　　　rank-1(CurrentIndex:i)がdim-1を超えたら一つ上の桁(CurrentIndex:i-1)もインクリメントする
            // 　　　i=-1になったら終了
            // 　　　CurrentIndex:i以下を更新する
            //         CurrentIndex以降で、一つ前のindexに対して大きい値になるようにする
            var c = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Range(0, rank));
            for (; ; )
            {
                // The same array is yielded every time and changed in place afterwards, so a
                // caller that keeps a result past the next step must copy it.
                yield return c;
                var i = rank - 1;
                var m = rank - 1;
                while (0 <= i)    // i(0:rank-1):slot_index, indexes[i](0:dim-1):slot value
                {
                    // Slot i cannot grow past dim-rank+i, because the slots after it need larger
                    // values below dim, so the carry moves to the slot before it.
                    if (dim - rank + i <= c[i])
                    {
                        // i番目の繰り上がり
                        m = c[i] - 1;
                        --i;
                        continue;
                    }
                    break;
                }
                // Every slot at its limit means the last combination has been yielded. For dim 4
                // and rank 2 the output is [0,1], [0,2], [0,3], [1,2], [1,3], [2,3], and it stops
                // after [2,3].
                if ((i < 0)) break;

                // 繰り上がる桁を後ろに降ろす
                ++c[i];
                // The slots after i restart just above it. From [0,3] with dim 4, slot 0 becomes 1
                // and slot 1 becomes 2, giving [1,2].
                for (int j = i + 1; j < c.Length; ++j)
                {
                    c[j] = c[j - 1] + 1;
                }
            }
        }

        /// <summary>
        /// Repeats the same item forever, so callers must bound it.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<TSource> Loop<TSource>(TSource item)
        {
            for (; ; )
            {
                yield return item;
            }
        }
        public static System.Collections.Generic.IEnumerable<int> Loop()
        {
            // Starting at -1 and incrementing before each yield makes the first value 0.
            for (var i = -1; ; )
            {
                ++i;
                yield return i;
            }
        }
        /// <summary><![CDATA[【機能】一つのSourceから数列を生成する / 'for(TSource first; first.Condition() || takeWhile(first) == true; first = nextSelector(first))' cf. Seq.unfold]]></summary>
        /// <typeparam name="TSource">項の型を指定します。 / The-Type-Of-A-Item.</typeparam>
        /// <param name="first">初期値を指定します。 / Initial value.</param>
        /// <param name="takeWhile">継続条件を指定します。[]申し訳ないが、実装から不変にしてもらう。 / Break-condition.</param>
        /// <param name="nextSelector">次の値を生成するコアとなる関数。 / Core function for generating next item.</param>
        /// <returns>項の列（無限の可能性あり） / sequense-of-the-items(infinate-sequence is possible).</returns>
        public static System.Collections.Generic.IEnumerable<TSource> For<TSource>(this TSource first, System.Predicate<TSource> takeWhile, System.Func<TSource, TSource> nextSelector)
        {
            // Only nextSelector is required. A null takeWhile selects the endless overload.
            Checker.ArgumentNotNull(nextSelector);
            return (takeWhile == null) ? ForCore(first, nextSelector) : ForCore(first, takeWhile, nextSelector);
        }
        private static System.Collections.Generic.IEnumerable<TSource> ForCore<TSource>(TSource first, System.Func<TSource, TSource> nextSelector)
        {
            // nextSelector runs only when the next item is requested.
            for (var current = first; ; current = nextSelector(current))
            {
                yield return current;
            }
        }
        private static System.Collections.Generic.IEnumerable<TSource> ForCore<TSource>(TSource first, System.Predicate<TSource> takeWhile, System.Func<TSource, TSource> nextSelector)
        {
            // The condition is tested before each yield, so a first value that fails it gives an
            // empty sequence. For example, 1 with x < 10 and x * 2 yields 1, 2, 4, 8 and stops at
            // 16.
            for (var current = first; takeWhile(current); current = nextSelector(current))
            {
                yield return current;
            }
        }
    }
}
