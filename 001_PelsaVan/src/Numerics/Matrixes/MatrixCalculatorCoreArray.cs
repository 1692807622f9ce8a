/*
 * Array and pointer building blocks for dense matrix work on double[,] and double[] data. Pointer
 * helpers compute dot products, row-by-column products, copies, fills and sums. Two routines apply
 * a permutation in place by walking its cycles, making one transposition per step. Index merge
 * sorts order element indexes by a caller's comparison, either in one call or as a resumable state
 * machine that hands back each pair to compare and keeps its progress in a small int cache. The
 * Setter and delegate factories check shapes once and return closures that redo a computation into
 * the same captured arrays on each call; the determinant and inverse closures chain copying, a
 * decomposition and the permutation routines, resetting their pivot arrays first.
 */
using System;
using System.ComponentModel;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    using MC = MatrixCreator;

    internal static partial class MatrixCalculatorCoreArray
    {
        /// <summary>
        /// Exchanges the two ints the pointers address; UnsafeIndexMergeSortCore uses it to reverse
        /// descending runs.
        /// </summary>
        internal static unsafe void UnsafeSwap(int* a, int* b)
        {
            int temp = *a;
            *a = *b;
            *b = temp;
        }
        internal static unsafe void UnsafeSwap(double* a, double* b)
        {
            double temp = *a;
            *a = *b;
            *b = temp;
        }

        /// <summary>
        /// Binds dimI, dimJ and the matrix into a two-index callback forwarding to SwapJCore, so
        /// the permutation routines can drive it without knowing about the matrix.
        /// </summary>
        internal static Action<int, int> SwapJ(int dimI, int dimJ, double[,] matrix)
        {
            return (j1, j2) => SwapJCore(dimI, dimJ, matrix, j1, j2);
        }
        internal static Action<int, int> SwapI(int dimI, int dimJ, double[,] matrix)
        {
            return (i1, i2) => SwapICore(dimI, dimJ, matrix, i1, i2);
        }

        /// <summary>
        /// Applies the permutation iValues through swap calls so that, if swap exchanges two
        /// entries, entry k ends up holding what was at iValues[k]. Example with [1,2,0]: the cycle
        /// from 0 calls swap(1,0) then swap(2,1), turning r0,r1,r2 into r1,r2,r0. A cycle of length
        /// L costs L-1 calls. iValues must be a permutation of 0..dim-1, as each walk stops only
        /// when it returns to its start.
        /// </summary>
        internal static unsafe void UnsafeSwapOrderIndexesToValues(int dim, Action<int, int> swap, int[] iValues)
        {
            fixed (int*
                piV = iValues)
            {
                int*
                    piiEnd = piV + dim;
                for (int*
                    pi = piV; pi != piiEnd; pi++)
                {
                    // Non-negative entries belong to cycles not yet walked; a visited entry is
                    // flipped with ~, which maps 0..dim-1 onto -1..-dim, so no separate visited
                    // array is needed.
                    if (*pi >= 0)
                    {
                        int
                            i = (int)(pi - piV);
                        int
                            j = *pi;
                        int
                            maxI = i;
                        // Each step exchanges the entry that belongs in maxI, marks maxI and moves
                        // to the position whose content is needed next.
                        while (j != i)
                        {
                            swap(j, maxI);
                            piV[maxI] = ~piV[maxI];
                            maxI = j;
                            j = piV[j];
                        }

                        // The loop stops before marking the last slot of the cycle; for a fixed
                        // point, iValues[i] == i, this is the only mark and no swap happens.
                        piV[maxI] = ~piV[maxI];
                    }
                }

                // Flips every entry back so the caller's permutation is unchanged; this relies on
                // each entry having been marked exactly once above.
                for (int*
                    pi = piV; pi != piiEnd; pi++)
                {
                    *pi = ~*pi;
                }
            }
        }
        /// <summary>
        /// Inverse direction: with swap exchanging entries, the entry initially at k moves to
        /// position iValues[k]. Example with [1,2,0]: swap(0,1) then swap(0,2) turn r0,r1,r2 into
        /// r2,r0,r1. Each call keeps i as one side, pulling the next cycle member into slot i. The
        /// number of calls is dim minus the number of cycles, which UnsafeDeterminantDelegate uses
        /// for the sign.
        /// </summary>
        internal static unsafe void UnsafeSwapOrderValuesToIndexes(int dim, Action<int, int> swap, int[] iValues)
        {
            fixed (int*
                piV = iValues)
            {
                int*
                    piiEnd = piV + dim;
                for (int*
                    pi = piV; pi != piiEnd; pi++)
                {
                    if (*pi >= 0)
                    {
                        int
                            i = (int)(pi - piV);
                        int*
                            ppi = pi;
                        // Slot i is marked before the loop; every later slot of the cycle is
                        // marked as its value is read, so each slot is marked once.
                        int
                            j = *ppi;
                        *ppi = ~*ppi;
                        while (i != j)
                        {
                            swap(i, j);
                            ppi = piV + j;
                            j = *ppi;
                            *ppi = ~*ppi;
                        }
                    }
                }

                for (int*
                    pi = piV; pi != piiEnd; pi++)
                {
                    *pi = ~*pi;
                }
            }
        }

        /// <summary>
        /// Records the same transpositions as the Action overload into swaps instead of performing
        /// them, and returns how many were written. Writes go through a raw pointer, so swaps must
        /// hold dim minus the number of cycles entries, at most dim - 1.
        /// </summary>
        internal static unsafe int /*LoopCount*/ UnsafeSwapOrderIndexesToValues(int dim, Indexes2[] swaps, int[] iValues)
        {
            fixed (int*
                piV = iValues)
            {
                fixed (Indexes2*
                    pswaps0 = swaps)
                {
                    Indexes2*
                        pswaps = pswaps0;
                    int*
                        piiEnd = piV + dim;
                    for (int*
                        pi = piV; pi != piiEnd; pi++)
                    {
                        if (*pi >= 0)
                        {
                            int
                                i = (int)(pi - piV);
                            int
                                j = *pi;
                            int
                                maxI = i;
                            while (j != i)
                            {
                                *pswaps = new Indexes2(j, maxI);
                                pswaps++;
                                piV[maxI] = ~piV[maxI];
                                maxI = j;
                                j = piV[j];
                            }

                            piV[maxI] = ~piV[maxI];
                        }
                    }

                    for (int*
                        pi = piV; pi != piiEnd; pi++)
                    {
                        *pi = ~*pi;
                    }

                    // The distance between the write cursor and the start is the pair count, e.g.
                    // 2 for [1,2,0].
                    return (int)(pswaps - pswaps0);
                }
            }
        }
        /// <summary>
        /// Recording form of UnsafeSwapOrderValuesToIndexes: j stays at the cycle start while minI
        /// follows iValues, giving the same (i, next) pairs as that overload's swap calls.
        /// </summary>
        internal static unsafe int /*LoopCount*/ UnsafeSwapOrderValuesToIndexes(int dim, Indexes2[] swaps, int[] iValues)
        {
            fixed (int*
                piV = iValues)
            {
                fixed (Indexes2*
                    pswaps0 = swaps)
                {
                    Indexes2*
                        pswaps = pswaps0;
                    int*
                        piiEnd = piV + dim;
                    for (int*
                        pi = piV; pi != piiEnd; pi++)
                    {
                        if (*pi >= 0)
                        {
                            int
                                i = (int)(pi - piV);
                            int
                                j = i;
                            int*
                                ppi = pi;
                            int
                                minI = *ppi;
                            *ppi = ~*ppi;
                            while (j != minI)
                            {
                                *pswaps = new Indexes2(j, minI);
                                pswaps++;
                                ppi = piV + minI;
                                minI = *ppi;
                                *ppi = ~*ppi;
                            }
                        }
                    }

                    for (int*
                        pi = piV; pi != piiEnd; pi++)
                    {
                        *pi = ~*pi;
                    }

                    return (int)(pswaps - pswaps0);
                }
            }
        }

        /// <summary>
        /// Stable natural merge sort of the indexes 0..dim-1, where changeOrder(x, y) true means y
        /// must come before x. Runs already in order are found first, then merged pairwise until
        /// one remains, with answer and a as alternating buffers and b holding run ends. Example,
        /// keys [3,1,2,0] compared with &gt;: runs [0],[1,2],[3] merge to [1,2,0],[3], then to
        /// [3,1,2,0].
        /// </summary>
        internal static void IndexMergeSort0(int dim, int[] answer, int[] a, int[] b, Predicate<int, int> changeOrder)
        {
            int
                count = 0;
            var
                answers = answer;
            var
                listA = a;
            var
                listB = b;
            for (int
                i = 0; i < dim; i++)
            {
                answers[i] = i;
            }

            // A run ends wherever neighbours are out of order; listB gets each such break
            // position, so a run spans [previous break, break).
            for (int
                i = 1; i < dim; i++)
            {
                if (changeOrder(answers[i - 1], answers[i]))
                    listB[count++] = i;
            }

            // dim closes the last run; for dim 0 it is the only end and the merge loop is skipped.
            listB[count++] = dim;
            while (count > 1)
            {
                int
                    ansI = 0;
                int
                    a2k1 = 0;
                // Merges the run [a2k1, listB[k-1]) with [listB[k-1], listB[k]) into listA; a2k1
                // then moves to the right run's end, where the next pair starts. Both runs are
                // non-empty because run ends strictly increase.
                for (int
                    k = 1; k < count; k += 2)
                {
                    int
                        kk = a2k1;
                    int
                        a2k2 = listB[k - 1];
                    int
                        a2kk = a2k2;
                    int
                        a2k3 = a2k1 = listB[k];
                    while (true)
                    {
                        // The right element is taken only when the left one must follow it, so
                        // equal elements keep left-first order and the sort stays stable.
                        if (changeOrder(answers[kk], answers[a2kk]))
                        {
                            listA[ansI++] = answers[a2kk++];
                            if (a2kk == a2k3)
                            {
                                while (kk != a2k2)
                                    listA[ansI++] = answers[kk++];
                                break;
                            }
                        }
                        else
                        {
                            listA[ansI++] = answers[kk++];
                            if (kk == a2k2)
                                break;
                        }
                    }

                    while (a2kk != a2k3)
                        listA[ansI++] = answers[a2kk++];
                }

                // With an odd run count the last run had no partner and is copied unchanged.
                if ((count & 1) == 1)
                {
                    for (int
                        i = a2k1; i < dim; i++)
                        listA[ansI++] = answers[i];
                }

                // Keeps every second run end, the end of each merged pair; ends [1,3,4] become [3]
                // and the odd branch appends dim to give [3,4] with count 2.
                for (int
                    k = 1; k < count; k += 2)
                    listB[k / 2] = listB[k];

                if ((count & 1) == 1)
                {
                    count /= 2;
                    listB[count] = dim;
                    count++;
                }
                else
                {
                    count /= 2;
                }

                // Only the local references are exchanged, so the merged output becomes the next
                // pass's input without copying.
                TypeInference.Swap<int[]>(ref answers, ref listA);
            }

            // answers holds the sorted order and listA the other buffer, so this copy leaves the
            // result in both answer and a however many passes ran.
            for (int
                i = 0; i < dim; i++)
            {
                listA[i] = answers[i];
            }
        }
        /// <summary>
        /// Drives the resumable sort: the core returns a pair of indexes, changeOrder is evaluated
        /// on it and the result fed back until an invalid pair ends the loop. answer receives the
        /// sorted order, a is the merge buffer, and b the cache, which needs at least dim + 5
        /// entries.
        /// </summary>
        internal static unsafe void IndexMergeSort(int dim, int[] answer, int[] a, int[] b, Predicate<int, int> changeOrder)
        {
            // The managed core overloads run only when dim is zero; every other size uses the
            // pinned pointer overloads.
            if (dim == 0)
            {
                var
                    listA = answer;
                var
                    listB = a;
                var
                    cacheB = b;
                var
                    ij = IndexMergeSortCore(dim, listA, listB, cacheB);
                while (ij.IsValid)
                {
                    var
                        comp = changeOrder(ij.I, ij.J);
                    ij = IndexMergeSortCore(dim, ref listA, ref listB, cacheB, comp);
                }
            }
            else
            {
                fixed (int*
                    listA0 = answer)
                    fixed (int*
                        listB0 = a)
                        fixed (int*
                            cacheB0 = b)
                        {
                            var
                                listA = listA0;
                            var
                                listB = listB0;
                            var
                                ij = UnsafeIndexMergeSortCore(dim, listA0, listB0, cacheB0);
                            while (ij.IsValid)
                            {
                                var
                                    comp = changeOrder(ij.I, ij.J);
                                // The addresses of the local pointers are passed so the core can
                                // exchange the buffers between passes.
                                ij = UnsafeIndexMergeSortCore(dim, &listA, &listB, cacheB0, comp);
                            }
                        }
            }
        }
        /// <summary>
        /// Grows each buffer only when null or too short, so they can be reused for sorts of up to
        /// maxDim indexes; the cache's extra slots hold the five state values ahead of the run ends
        /// at index 5.
        /// </summary>
        internal static void IndexMergeSortArrayInitialize(int maxDim, ref int[] listA, ref int[] listB, ref int[] cache)
        {
            if (listA == null || listA.Length < maxDim)
                listA = new int[maxDim];
            if (listB == null || listB.Length < maxDim)
                listB = new int[maxDim];
            if (cache == null || cache.Length < maxDim + 6)
                cache = new int[maxDim + 6];
        }

        /// <summary>
        /// Starts a resumable sort with listA as the identity and the cache in run-detection state.
        /// Returns the first pair, (0, 1), or Indexes2.Invalid when dim is below 2, with listA
        /// already final.
        /// </summary>
        internal static Indexes2 IndexMergeSortCore(int dim, int[] listA, int[] listB, int[] cache)
        {
            for (int
                i = 0; i < dim; i++)
            {
                listA[i] = i;
            }

            // Cache layout: [0] is -1 minus the run ends found while detecting runs, then the run
            // count while merging; [1] the position or odd pair index; [2] run direction, later
            // output position; [3] run start, later left cursor; [4] right cursor; run ends from
            // [5].
            cache[3] = 0;
            cache[2] = 0;
            cache[1] = 1;
            cache[0] = -1;
            if (dim < 2)
                return Indexes2.Invalid;
            return new Indexes2(0, 1);
        }
        /// <summary>
        /// Advances by one comparison, comp being changeOrder on the pair returned last time, and
        /// returns the next pair or Indexes2.Invalid once listA is sorted. listA and listB are by
        /// ref because merge passes exchange them.
        /// </summary>
        internal static Indexes2 IndexMergeSortCore(int dim, ref int[] listA, ref int[] listB, int[] cache, bool comp)
        {
            // index2 decodes the count of run ends recorded so far: -1 gives 0, -3 gives 2.
            if (cache[0] < 0)
            {
                var
                    index2 = -cache[0] - 1;
                // Run direction: 0 when only the run's first element has been seen, 1 descending
                // (every pair needed reordering), -1 ascending.
                switch (cache[2])
                {
                    case 0:
                        cache[2] = comp ? 1 : -1;
                        break;

                    // An ascending run ends at the first out-of-order pair; that position is
                    // recorded and starts a run of unknown direction.
                    case -1:
                        if (comp)
                        {
                            cache[5 + index2++] = cache[1];
                            cache[3] = cache[1];
                            cache[2] = 0;
                        }
                        break;

                    // A descending run ends at the first pair already in order, and [cache[3],
                    // cache[1]-1] is reversed in place. If changeOrder is false for equal elements
                    // they end a descending run, so reversing keeps stability. Example: keys 3,1,2
                    // reverse [0,1] to [1,0] and record end 2.
                    case 1:
                        if (!comp)
                        {
                            var
                                i1 = cache[3];
                            var
                                i2 = cache[1] - 1;
                            var
                                idiv = (i2 - i1 + 1) / 2;
                            for (int
                                i = 0; i < idiv; i++)
                            {
                                TypeInference.Swap<int>(ref listA[i1 + i], ref listA[i2 - i]);
                            }

                            cache[5 + index2++] = cache[1];
                            cache[3] = cache[1];
                            cache[2] = 0;
                        }
                        break;
                } // switch (cache[2])

                // Moves to the next neighbour pair and re-encodes the state, as index2 may have
                // grown.
                cache[1]++;
                if (cache[1] < dim)
                {
                    cache[0] = -index2 - 1;
                    return new Indexes2(listA[cache[1] - 1], listA[cache[1]]);
                }

                // A still-descending final run is reversed up to dim-1 so every run ascends before
                // merging.
                if (cache[2] == 1)
                {
                    var
                        i1 = cache[3];
                    var
                        i2 = dim - 1;
                    var
                        idiv = (i2 - i1 + 1) / 2;
                    for (int
                        i = 0; i < idiv; i++)
                    {
                        TypeInference.Swap<int>(ref listA[i1 + i], ref listA[i2 - i]);
                    }
                }

                // No run end was recorded: the whole input was one run, now ascending, so no merge
                // is needed.
                if (index2 == 0)
                {
                    return Indexes2.Invalid;
                }

                // Closes the last run with dim and switches to merging. With keys [3,1,2,0], listA
                // is [1,0,3,2], run ends [2,4], and the first merge pair is (1, 3).
                cache[5 + index2++] = dim;
                cache[0] = index2;
                cache[3] = 0;
                cache[4] = cache[5];
                cache[2] = 0;
                cache[1] = 1;
                return new Indexes2(listA[cache[3]], listA[cache[4]]);
            }
            else
            {
                // Pair p = cache[1] merges the left run, from cache[3] up to pmi, with the right
                // run, from cache[4] up to pni, into listB.
                Indexes2
                    ij = Indexes2.Invalid;
                var
                    pmi = cache[5 + cache[1] - 1];
                var
                    pni = cache[5 + cache[1]];
                // The right element goes first; if the right run is now exhausted, the rest of the
                // left run is copied and the pair is done.
                if (comp)
                {
                    listB[cache[2]++] = listA[cache[4]++];
                    if (cache[4] != pni)
                        goto L1;
                    while (cache[3] != pmi)
                    {
                        listB[cache[2]++] = listA[cache[3]++];
                    }
                    goto L2;
                }
                else
                {
                    // The left element goes first, which includes ties; when the left run runs
                    // out, the rest of the right run is copied.
                    listB[cache[2]++] = listA[cache[3]++];
                    if (cache[3] == pmi)
                    {
                        while (cache[4] != pni)
                        {
                            listB[cache[2]++] = listA[cache[4]++];
                        }
                        goto L2;
                    }
                }

            L1:

                return new Indexes2(listA[cache[3]], listA[cache[4]]);
            // The next pair's left run starts where the finished right run ended; a pair is
            // returned only while p is inside the run count.
            L2:

                cache[3] = cache[5 + cache[1]];
                cache[4] = cache[5 + cache[1] + 1];
                cache[1] += 2;
                if (cache[1] < cache[0])
                    ij = new Indexes2(listA[cache[3]], listA[cache[4]]);

                // End of pass: with an odd count the unpaired last run, starting at the last
                // pair's end, is copied over unchanged.
                if (cache[1] >= cache[0])
                {
                    if ((cache[0] & 1) == 1)
                    {
                        var
                            restStart = cache[5 + cache[1] - 2];
                        for (int
                            i = restStart; i < dim; i++)
                            listB[cache[2]++] = listA[i];
                    }

                    // At most two runs were merged, so this was the last pass; copying listB back
                    // leaves the result in both buffers.
                    if (cache[0] <= 2)
                    {
                        for (int
                            i = 0; i < dim; i++)
                        {
                            listA[i] = listB[i];
                        }

                        return Indexes2.Invalid;
                    }

                    // Keeps each merged pair's end; add1 is 1 for an even count so the loop
                    // reaches the last odd index. An odd count gets dim appended for the carried
                    // run, e.g. 5 runs become 3.
                    var
                        add1 = ~cache[0] & 1;
                    for (int
                        p = 1, pe = cache[0] + add1; p < pe; p += 2)
                    {
                        cache[5 + p / 2] = cache[5 + p];
                    }

                    if ((cache[0] & 1) == 1)
                    {
                        cache[0] /= 2;
                        cache[5 + cache[0]] = dim;
                        cache[0]++;
                    }
                    else
                    {
                        cache[0] /= 2;
                    }

                    // The merged buffer becomes the next pass's input, restarting at pair 1 and
                    // output position 0.
                    TypeInference.Swap<int[]>(ref listA, ref listB);
                    cache[3] = 0;
                    cache[4] = cache[5];
                    cache[2] = 0;
                    cache[1] = 1;
                    ij = new Indexes2(listA[cache[3]], listA[cache[4]]);
                }

                return ij;
            } // end if (cache[0] >= 0)
        }

        /// <summary>
        /// Pointer form of the managed initializer with the same cache layout; advancing listA
        /// changes only this local pointer.
        /// </summary>
        internal static unsafe Indexes2 UnsafeIndexMergeSortCore(int dim, int* listA, int* listB, int* cache)
        {
            for (int
                i = 0; i < dim; i++)
            {
                *listA = i;
                listA++;
            }

            cache[3] = 0;
            cache[2] = 0;
            cache[1] = 1;
            *cache = -1;
            if (dim < 2)
                return Indexes2.Invalid;
            return new Indexes2(0, 1);
        }
        /// <summary>
        /// Pointer form of the managed step, with the same states and results; listA and listB are
        /// addresses of the caller's pointers so the end-of-pass exchange reaches them.
        /// </summary>
        internal static unsafe Indexes2 UnsafeIndexMergeSortCore(int dim, int** listA, int** listB, int* cache, bool comp)
        {
            // Aliases into the cache: tempF the run ends, loopCount slot 0, j slot 1, pars slot 2,
            // ii_1 and j_1 slots 3 and 4.
            var
                tempF = cache + 5;
            var
                loopCount = cache;
            var
                ii_1 = cache + 3;
            var
                j_1 = cache + 4;
            var
                pars = cache + 2;
            var
                j = cache + 1;
            if (*loopCount < 0)
            {
                var
                    index2 = -*loopCount - 1;
                switch (*pars)
                {
                    case 0:
                        *pars = comp ? 1 : -1;
                        break;
                    case -1:
                        if (comp)
                        {
                            tempF[index2++] = *j;
                            *ii_1 = *j;
                            *pars = 0;
                        }

                        break;
                    case 1:
                        if (!comp)
                        {
                            // Half the length of the run [*ii_1, *j - 1]; a run from 2 to 4 gives
                            // one exchange, leaving the middle element in place.
                            var
                                idiv = (*j - *ii_1) / 2;
                            for (int
                                i = 0; i < idiv; i++)
                            {
                                UnsafeSwap((*listA) + *ii_1 + i, (*listA) + *j - 1 - i);
                            }

                            tempF[index2++] = *j;
                            *ii_1 = *j;
                            *pars = 0;
                        }

                        break;
                }

                *j = *j + 1;
                if (*j < dim)
                {
                    *loopCount = -index2 - 1;
                    return new Indexes2((*listA)[*j - 1], (*listA)[*j]);
                }

                if (*pars == 1)
                {
                    var
                        idiv = (dim - *ii_1) / 2;
                    for (int
                        i = 0; i < idiv; i++)
                    {
                        UnsafeSwap((*listA) + *ii_1 + i, (*listA) + dim - 1 - i);
                    }
                }

                if (index2 == 0)
                {
                    return Indexes2.Invalid;
                }

                tempF[index2++] = dim;
                *loopCount = index2;
                *ii_1 = 0;
                *j_1 = *tempF;
                *pars = 0;
                *j = 1;
                return new Indexes2((*listA)[*ii_1], (*listA)[*j_1]);
            }
            else
            {
                Indexes2
                    ij = Indexes2.Invalid;
                var
                    pmi = tempF[*j - 1];
                var
                    pni = tempF[*j];
                // Output cursor into listB; pars advances only at L1, or is set after a drain to
                // tempF[*j], as a drained pair has filled exactly up to its right run's end.
                var
                    pcache2 = (*listB) + (*pars);
                if (comp)
                {
                    *pcache2 = (*listA)[(*j_1)++];
                    if (*j_1 != pni)
                        goto L1;
                    // Right run exhausted: the cursor steps past the element just written and the
                    // left run's remainder is copied up to tempF[*j - 1].
                    ++pcache2;
                    for (int*
                        pj = (*listA) + *ii_1, pj_e = (*listA) + tempF[*j - 1]; pj != pj_e; pj++)
                    {
                        *pcache2 = *pj;
                        ++pcache2;
                    }

                    *pars = tempF[*j];
                    goto L2;
                }
                else
                {
                    *pcache2 = (*listA)[(*ii_1)++];
                    if (*ii_1 == pmi)
                    {
                        ++pcache2;
                        for (int*
                            pj = (*listA) + *j_1, pj_e = (*listA) + tempF[*j]; pj != pj_e; pj++)
                        {
                            *pcache2 = *pj;
                            ++pcache2;
                        }

                        *pars = tempF[*j];
                        goto L2;
                    }
                }

            // One element was written, so the output position advances by one before the next pair
            // is handed back.
            L1:

                ++*pars;
                return new Indexes2((*listA)[(*ii_1)], (*listA)[(*j_1)]);
            L2:

                *ii_1 = tempF[*j];
                *j_1 = tempF[*j + 1];
                *j += 2;
                ij = new Indexes2((*listA)[*ii_1], (*listA)[*j_1]);

                // Same end-of-pass steps as the managed form: copy the unpaired run, stop if at
                // most two runs remained, else compact run ends and start a new pass.
                if (*j >= *loopCount)
                {
                    if ((*loopCount & 1) == 1)
                    {
                        var
                            pRest = (*listB) + (*pars);
                        for (int*
                            i = (*listA) + tempF[*j - 2], i_e = (*listA) + dim; i != i_e; i++)
                        {
                            *pRest = *i;
                            ++pRest;
                        }
                    }

                    if (*loopCount <= 2)
                    {
                        var
                            pSource = *listB;
                        for (int*
                            i = (*listA), i_e = (*listA) + dim; i != i_e; i++)
                        {
                            *i = *pSource;
                            ++pSource;
                        }

                        return Indexes2.Invalid;
                    }

                    var
                        add1 = ~(*loopCount) & 1;
                    int*
                        pTo = tempF;
                    for (int*
                        p = tempF + 1, pe = tempF + (*loopCount) + add1; p != pe; p += 2)
                    {
                        *pTo = *p;
                        ++pTo;
                    }

                    if ((*loopCount & 1) == 1)
                    {
                        *loopCount /= 2;
                        tempF[*loopCount] = dim;
                        (*loopCount)++;
                    }
                    else
                    {
                        *loopCount /= 2;
                    }

                    // Exchanges the caller's buffer pointers through the double indirection, so
                    // the next pass reads the merged data.
                    int*
                        temp = *listA;
                    *listA = *listB;
                    *listB = temp;
                    *ii_1 = 0;
                    *j_1 = *tempF;
                    *pars = 0;
                    *j = 1;
                    ij = new Indexes2((*listA)[*ii_1], (*listA)[*j_1]);
                }

                return ij;
            } // end if (*cache >= 0)
        }

        /// <summary>
        /// Hides the static object members from editor completion and forwards to object;
        /// ReferenceEquals calls inside this class bind to these forwards.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }

        /// <summary>
        /// Dot product over a.Length entries; b must be at least as long, as reads go through raw
        /// pointers. An empty a gives 0.
        /// </summary>
        internal static unsafe double Multiply(double[] a, double[] b)
        {
            fixed (double*
                pa = a)
                fixed (double*
                    pb = b)
                {
                    var
                        t = Multiply(a.Length, pa, pb); return t;
                }
        }
        /// <summary>
        /// Product of a row-major dimI×dim block at pa__ and a dim×dimJ block at pb__, written row
        /// by row into ans__; each entry is a row of a dotted with a column of b read at stride
        /// dimJ. Example, dim 3 and dimJ 2: ans__[2] sums pa__[3+k] * pb__[2k] for k 0..2.
        /// </summary>
        private static unsafe void Multiply(int dimI, int dimJ, int dim, double* pa__, double* pb__, double* ans__)
        {
            var
                pmI = pa__;
            var
                pans = ans__;
            var
                pmIe = pmI + dimI * dim;
            var
                pJe = pb__ + dimJ;
            while (pmI != pmIe)
            {
                for (double*
                    pJ = pb__; pJ != pJe; pJ++)
                {
                    *pans = Multiply(dim, pmI, pJ, dimJ);
                    ++pans;
                }

                pmI += dim;
            }
        }
        /// <summary>
        /// Steps pa by 1 and pb by addPb; a stride of dimJ walks down a column of a row-major
        /// matrix.
        /// </summary>
        private static unsafe double Multiply(int length, double* pa, double* pb, int addPb = 1)
        {
            double
                answer = 0;
            double*
                pae = pa + length;
            while (pa != pae)
            {
                answer += *pa * *pb;
                pa++;
                pb += addPb;
            }

            return answer;
        }
        /// <summary>
        /// Copies answer.LongLength values, so a must be at least as long as answer.
        /// </summary>
        private static unsafe void AssignValues(double[] answer, double[] a)
        {
            fixed (double*
                pa = a, pans = answer)
                CopyValue(answer.LongLength, pa, pans);
        }
        private static unsafe void CopyValue(long length, double* pa, double* ans)
        {
            var
                paEnd = pa + length;
            for (; pa != paEnd; pa++, ans++)
            {
                *ans = *pa;
            }
        }

        private static unsafe void AssignValues(int[] answer, int[] a)
        {
            fixed (int*
                pa = a, pans = answer)
                CopyValue(answer.LongLength, pa, pans);
        }
        private static unsafe void CopyValue(long length, int* pa, int* ans)
        {
            var
                paEnd = pa + length;
            for (; pa != paEnd; pa++, ans++)
            {
                *ans = *pa;
            }
        }

        /// <summary>
        /// Sum of all elements, 0 for an empty array.
        /// </summary>
        private static unsafe double Sum(double[] array)
        {
            fixed (double*
                p = array)
            {
                var
                    answer = Sum(array.Length, p); return answer;
            }
        }
        private static unsafe double Sum(int length, double* array)
        {
            double
                rs = 0;
            double*
                ae = array + length;
            while (array != ae)
            {
                rs += *array;
                array++;
            }

            return rs;
        }

        /// <summary>
        /// Identity permutation; the closures below call it before each decomposition or
        /// elimination.
        /// </summary>
        internal static void ResetPivot(int[] pivot)
        {
            for (int
                i = 0; i < pivot.Length; i++)
            {
                pivot[i] = i;
            }
        }

        /// <summary>
        /// Fills answer with value(i), calling value once per element in index order.
        /// </summary>
        private static unsafe void SetValue(double[] answer, Func<int, double> value)
        {
            fixed (double*
                pans = answer)
                SetValue(answer.Length, pans, value);
        }
        internal static unsafe void SetAll(double[] answer, double value = 0.0)
        {
            fixed (double*
                pans = answer)
                SetAll(answer.Length, pans, value);
        }
        private static unsafe void SetValue(int length, double* ans, Func<int, double> value)
        {
            var
                pansEnd = ans + length;
            int
                i = 0;
            while (ans != pansEnd)
            {
                *ans = value(i++);
                ++ans;
            }
        }
        private static unsafe void SetAll(int length, double* ans, double value)
        {
            var
                pansEnd = ans + length;
            while (ans != pansEnd)
            {
                *ans = value;
                ++ans;
            }
        }

        /// <summary>
        /// Returns a closure computing the determinant of a square matrix. Buffers are allocated
        /// once; each call copies value into cache_m_array, so later changes to value are picked up
        /// and value itself is never decomposed.
        /// </summary>
        internal static Func<double> UnsafeDeterminantDelegate(double[,] value)
        {
            Checker.ArgumentTrue(MC.DimI<double>(value) == MC.DimJ<double>(value));

            int
                dim = MC.DimI<double>(value);
            int[]
            pivot_x = new int[dim], pivot_y = new int[dim];
            double[,]
            cache_m_array = new double[dim, dim];
            var
                copy = SetterValuesM(cache_m_array, value);
            return () =>
            {
                copy();
                ResetPivot(pivot_y);
                UnsafeLUDecomposition
                    (dim, cache_m_array, pivot_y, pivot_x, double.Epsilon);
                // The determinant is read from the product of the diagonal of the decomposed
                // matrix, with the sign of the row permutation.
                double
                    answer = ProductDiag(dim, dim, cache_m_array);
                int swaps = 0;
                // Counts the transpositions that would apply pivot_y without moving data; the
                // count is dim minus the cycle count, so its parity is the permutation's sign.
                // Example: [1,0,2] gives one and a negated product, [1,2,0] gives two.
                UnsafeSwapOrderValuesToIndexes(dim, (a, b) => swaps++, pivot_y);
                return
                    (swaps & 1) == 0 ? answer : -answer;
            };
        }
        /// <summary>
        /// Builds a closure writing an inverse of value into answer and returning a count, 0 when a
        /// Gauss method fails. answer must be at least value's transposed size. The out parameters
        /// expose pivot arrays, or the decomposer, for reading after each run.
        /// </summary>
        internal static Func<int> UnsafeInverseSetter(double[,] answer, double[,] value, out MatrixDecomposerUnsafe transformer,
            out IEditableVector<int> pivotx, out IEditableVector<int> pivoty, MatrixInverseMethod method, double epsilon)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[,]>(value);
            Checker.ArgumentTrue(MC.DimI<double>(value) <= MC.DimJ<double>(answer));
            Checker.ArgumentTrue(MC.DimJ<double>(value) <= MC.DimI<double>(answer));

            // Clearing the LUDecomposition bits makes the switch see zero, so it runs the case
            // whose value is zero or the default.
            if (MC.DimI<double>(value) != MC.DimJ<double>(value))
            {
                method = method & ~MatrixInverseMethod.LUDecomposition;
            }

            int
                dim = MC.DimI<double>(answer);
            // Zero, negative and NaN epsilon are all raised to double.Epsilon.
            if (double.IsNaN(epsilon) || epsilon < double.Epsilon)
            {
                epsilon = double.Epsilon;
            }

            transformer = null;
            pivotx = pivoty = null;
            switch (method & MatrixInverseMethod.LUDecomposition)
            {
                case MatrixInverseMethod.GaussJordan:
                    {
                        var
                            swap_y = SwapI(dim, dim, answer);
                        var
                            copy_to_this = SetterValuesM(answer, value);
                        // When answer and value are the same array the copy would overwrite data
                        // with itself, so it becomes a no-op and inversion happens in place.
                        if (ReferenceEquals(answer, value))
                        {
                            copy_to_this = () => { };
                        }
                        var
                            pivot_x = new int[dim];
                        pivotx = new Matrix<int>.Vector.Array(pivot_x);
                        return () =>
                        {
                            copy_to_this();
                            ResetPivot(pivot_x);

                            if (!UnsafeGaussJordan(dim, answer, pivot_x, epsilon))
                            {
                                return 0;  // Not inversible matrix.
                            }

                            // After success the recorded pivot order is undone by handing swap_y
                            // each transposition.
                            UnsafeSwapOrderValuesToIndexes(dim, swap_y, pivot_x);
                            return dim;
                        };
                    }
                // Gauss elimination writes into answer, which set_diag resets with 1.0 before each
                // run, and works against value.
                case MatrixInverseMethod.GaussElimination:
                    {
                        var
                            swap_x = SwapJ(dim, dim, answer);
                        var
                            swap_y = SwapI(dim, dim, answer);
                        var
                            pivot_x = new int[dim];
                        pivotx = new Matrix<int>.Vector.Array(pivot_x);
                        var
                            cache_value = (Action)(() => { });
                        // Without AllowBaseChange, value is replaced by a private copy refreshed
                        // on each call, so the caller's matrix is never handed to the elimination.
                        if ((method & MatrixInverseMethod.AllowBaseChange) == 0)
                        {
                            var
                                m2 = new double[dim, dim];
                            cache_value = SetterValuesM(m2, value);
                            value = m2;
                        }

                        var
                            set_diag = SetterDiagMatrix(answer, 1.0);
                        return () =>
                        {
                            cache_value();
                            set_diag();
                            ResetPivot(pivot_x);

                            if (!UnsafeGaussElimination(dim, answer, value, pivot_x, epsilon))
                            {
                                return 0;  // Not inversible matrix.
                            }

                            // The same pivot_x order is applied along both axes, through swap_x
                            // and swap_y.
                            UnsafeSwapOrderValuesToIndexes(dim, swap_x, pivot_x);
                            UnsafeSwapOrderValuesToIndexes(dim, swap_y, pivot_x);
                            return dim;
                        };
                    }
                // Copies into answer, decomposes with pivoting, then runs UnsafeLUtoULInv and
                // UnsafeULInvMul with the decomposition's p_count, which is also the closure's
                // result.
                case MatrixInverseMethod.LUDecomposition:
                    {
                        Func<int>
                            core_with_pivot_x = null;
                        var
                            swap_x = SwapJ(dim, dim, answer);
                        var
                            swap_y = SwapI(dim, dim, answer);
                        var
                            copy_to_this = SetterValuesM(answer, value);
                        if (ReferenceEquals(answer, value))
                        {
                            copy_to_this = () => { };
                        }
                        var
                            pivot_y = new int[dim];
                        pivoty = new Matrix<int>.Vector.Array(pivot_y);

                        // PivotSquare adds column pivoting through pivot_x; otherwise null is
                        // passed for it and pivotx stays null.
                        if ((method & MatrixInverseMethod.PivotSquare) != 0)
                        {
                            var
                                pivot_x = new int[dim];
                            pivotx = new Matrix<int>.Vector.Array(pivot_x);
                            return () =>
                            {
                                copy_to_this();
                                ResetPivot(pivot_x);
                                ResetPivot(pivot_y);

                                int
                                    p_count = UnsafeLUDecomposition(dim, answer, pivot_y, pivot_x, epsilon);
                                UnsafeLUtoULInv(dim, p_count, answer);
                                UnsafeULInvMul(dim, p_count, answer);
                                // The exchanges are undone crosswise: pivot_y drives swap_x and
                                // pivot_x drives swap_y.
                                UnsafeSwapOrderValuesToIndexes(dim, swap_x, pivot_y);
                                UnsafeSwapOrderValuesToIndexes(dim, swap_y, pivot_x);
                                return p_count;
                            };
                        }

                        if (core_with_pivot_x == null)
                        {
                            core_with_pivot_x = () =>
                            {
                                copy_to_this();
                                ResetPivot(pivot_y);

                                int
                                    p_count = UnsafeLUDecomposition(dim, answer, pivot_y, null, epsilon);
                                UnsafeLUtoULInv(dim, p_count, answer);
                                UnsafeULInvMul(dim, p_count, answer);
                                UnsafeSwapOrderValuesToIndexes(dim, swap_x, pivot_y);
                                return p_count;
                            };
                        }

                        return core_with_pivot_x;
                    }
                case MatrixInverseMethod.GeneralInverse:
                default:
                    {
                        var
                            dimI = MC.DimI<double>(value); var dimJ = MC.DimJ<double>(value);
                        var
                            cache_value = (Action)(() => { });
                        // As in the elimination case, the decomposer gets a refreshed private copy
                        // unless AllowBaseChange is set.
                        if ((method & MatrixInverseMethod.AllowBaseChange) == 0)
                        {
                            var
                                m2 = new double[dimI, dimJ];
                            cache_value = SetterValuesM(m2, value);
                            value = m2;
                        }

                        // The decomposer is built once over value with square L and R work
                        // matrices sized from value's rows and columns; core_func is reused on
                        // each call.
                        var
                            decomposer = transformer = new MatrixDecomposerUnsafe(value);
                        decomposer.MatrixL = new double[dimI, dimI];
                        decomposer.MatrixR = new double[dimJ, dimJ];
                        decomposer.Threashould = epsilon;
                        var
                            core_func = decomposer.GeneralInverseTranspose();
                        return () =>
                        {
                            cache_value();
                            var
                                dimB = core_func();
                            // Transpose reads value as dimI×dimJ into answer, hence the check that
                            // answer is at least dimJ×dimI; dimB is passed through unchanged.
                            Transpose(dimI, dimJ, answer, value);
                            return dimB;
                        };
                    }
            } // switch (method & MatrixInverseMethod.LUDecomposition)
        }

        /// <summary>
        /// Checks once that answer has a's rows and b's columns; the closure recomputes the product
        /// on each call and returns the element count of answer.
        /// </summary>
        internal static Func<int> SetterMultiplyMatrix(double[,] answer, double[,] a, double[,] b)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[,]>(a);
            Checker.ArgumentNotNull<double[,]>(b);
            Checker.ArgumentTrue(MC.DimI<double>(answer) == MC.DimI<double>(a));
            Checker.ArgumentTrue(MC.DimJ<double>(answer) == MC.DimJ<double>(b));
            Checker.ArgumentTrue(MC.DimJ<double>(a) == MC.DimI<double>(b));
            return () => { Multiply(answer, a, b); return answer.Length; };
        }
        /// <summary>
        /// Matrix times vector into a DimI(a)×1 matrix; b's length must equal a's column count.
        /// </summary>
        internal static Func<int> SetterMultiplyMatrixJ(double[,] answer, double[,] a, double[] b)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[,]>(a);
            Checker.ArgumentNotNull<double[]>(b);
            Checker.ArgumentTrue(MC.DimI<double>(answer) == MC.DimI<double>(a));
            Checker.ArgumentTrue(MC.DimJ<double>(answer) == 1);
            Checker.ArgumentTrue(MC.DimJ<double>(a) == MC.Dim<double>(b));
            return () => { Multiply(answer, a, b); return answer.Length; };
        }
        /// <summary>
        /// Vector times matrix into a 1×DimJ(b) matrix; a's length must equal b's row count.
        /// </summary>
        internal static Func<int> SetterMultiplyMatrixI(double[,] answer, double[] a, double[,] b)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[]>(a);
            Checker.ArgumentNotNull<double[,]>(b);
            Checker.ArgumentTrue(MC.DimI<double>(answer) == 1);
            Checker.ArgumentTrue(MC.DimJ<double>(answer) == MC.DimJ<double>(b));
            Checker.ArgumentTrue(MC.Dim<double>(a) == MC.DimI<double>(b));
            return () => { Multiply(answer, a, b); return answer.Length; };
        }

        /// <summary>
        /// Matrix times vector into a plain vector of length DimI(a).
        /// </summary>
        internal static Func<int> SetterMultiplyVectorJ(double[] answer, double[,] a, double[] b)
        {
            Checker.ArgumentNotNull<double[]>(answer);
            Checker.ArgumentNotNull<double[,]>(a);
            Checker.ArgumentNotNull<double[]>(b);
            Checker.ArgumentTrue(MC.Dim<double>(answer) == MC.DimI<double>(a));
            Checker.ArgumentTrue(MC.DimJ<double>(a) == MC.Dim<double>(b));
            return () => { Multiply(answer, a, b); return answer.Length; };
        }
        /// <summary>
        /// Vector times matrix into a plain vector of length DimJ(b).
        /// </summary>
        internal static Func<int> SetterMultiplyVectorI(double[] answer, double[] a, double[,] b)
        {
            Checker.ArgumentNotNull<double[]>(answer);
            Checker.ArgumentNotNull<double[]>(a);
            Checker.ArgumentNotNull<double[,]>(b);
            Checker.ArgumentTrue(MC.Dim<double>(answer) == MC.DimJ<double>(b));
            Checker.ArgumentTrue(MC.Dim<double>(a) == MC.DimI<double>(b));
            return () => { Multiply(answer, a, b); return answer.Length; };
        }
        /// <summary>
        /// Two vectors into a matrix that must be a.Length×b.Length.
        /// </summary>
        internal static Func<int> SetterMultiplyMatrixV(double[,] answer, double[] a, double[] b)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[]>(a);
            Checker.ArgumentNotNull<double[]>(b);
            Checker.ArgumentTrue(MC.DimI<double>(answer) == MC.Dim<double>(a));
            Checker.ArgumentTrue(MC.DimJ<double>(answer) == MC.Dim<double>(b));
            return () => { Multiply(answer, a, b); return answer.Length; };
        }

        /// <summary>
        /// a's dimensions are read once here rather than on every call.
        /// </summary>
        internal static Func<int> SetterTranspose(double[,] answer, double[,] a)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[,]>(a);
            Checker.ArgumentTrue(MC.DimI<double>(answer) == MC.DimJ<double>(a));
            Checker.ArgumentTrue(MC.DimJ<double>(answer) == MC.DimI<double>(a));
            var
                dim_i = MC.DimI<double>(a); var dim_j = MC.DimJ<double>(a);
            return
            () => { Transpose(dim_i, dim_j, answer, a); return answer.Length; };
        }
        /// <summary>
        /// Copy action for two arrays of identical shape; it is the copy step of the determinant
        /// and inverse closures.
        /// </summary>
        internal static Action SetterValuesM(double[,] answer, double[,] a)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[,]>(a);
            Checker.ArgumentTrue(MC.DimI<double>(answer) == MC.DimI<double>(a));
            Checker.ArgumentTrue(MC.DimJ<double>(answer) == MC.DimJ<double>(a));
            return
            () => { AssignValues(answer, a); };
        }
        /// <summary>
        /// Equal shapes use the flat copy; otherwise only a min(rows)×min(columns) block is copied,
        /// with both row lengths passed so each array uses its own stride. Copying 3×4 into 2×5
        /// moves a 2×4 block.
        /// </summary>
        internal static Action SetterValuesDifferentM(double[,] answer, double[,] a)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<double[,]>(a);
            var
                dimFromJ = MC.DimJ<double>(a);
            var
                dimAnsJ = MC.DimJ<double>(answer);
            if (MC.DimI<double>(answer) == MC.DimI<double>(a) && dimAnsJ == dimFromJ)
            {
                return () => AssignValues(answer, a);
            }
            else
            {
                var
                    dimI = Math.Min(MC.DimI<double>(answer), MC.DimI<double>(a)); var dimJ = Math.Min(dimAnsJ, dimFromJ);
                return
                () => { CopyValues(dimI, dimJ, dimFromJ, dimAnsJ, a, answer); };
            }
        }
        /// <summary>
        /// Copies the first min(a.Length, answer.Length) elements; the rest of a longer answer
        /// keeps its values.
        /// </summary>
        internal static Action SetterValuesDifferentV(double[] answer, double[] a)
        {
            Checker.ArgumentNotNull<double[]>(answer);
            Checker.ArgumentNotNull<double[]>(a);
            var
                dim = Math.Min(a.Length, answer.Length);
            return
            () => { Array.Copy(a, answer, dim); };
        }

        /// <summary>
        /// value is called again on every run, so the results may change between calls.
        /// </summary>
        internal static Action SetterValueVector(double[] answer, Func<int, double> value)
        {
            Checker.ArgumentNotNull<double[]>(answer);
            Checker.ArgumentNotNull<Func<int, double>>(value);
            return
            () => { SetValue(answer, value); };
        }
        /// <summary>
        /// Matrix counterpart, refilling from value(i, j) on each call.
        /// </summary>
        internal static Action SetterValueMatrix(double[,] answer, Func<int, int, double> value)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            Checker.ArgumentNotNull<Func<int, int, double>>(value);
            return
            () => { SetValue(answer, value); };
        }

        /// <summary>
        /// The diagonal length given to SetDiag is the smaller dimension, 3 for a 3×5 matrix.
        /// </summary>
        internal static Action SetterDiagMatrix(double[,] answer, double value = 1.0)
        {
            Checker.ArgumentNotNull<double[,]>(answer);
            var
                dim = Math.Min(MC.DimI<double>(answer), MC.DimJ<double>(answer));
            return
            () => { SetDiag(dim, answer, value); };
        }
    }
}
