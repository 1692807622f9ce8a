/*
 * Holds a fixed-length array of integer indexes whose values are checked against an optional rank,
 * and computes the sign of that array read as a permutation. The sign is worked out on demand from
 * a copy and is 0 when the values are not a permutation of 0..Length-1.
 */
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public partial class Indexes : VectorAssignableCollectionCore<int>, IIndexes
    {
        private readonly int _rank;
        private readonly int[] _indexes;
        /// <summary>
        /// index配列から、その順列の符号を計算します。
        /// 同値のものが1つでもあった場合は0を返します。
        /// </summary>
        /// <param name="indexArray"></param>
        /// <returns></returns>
        public static int CalSign(int[] indexArray)
        {
            // A null array, or any value outside 0..Length-1, gives 0 before the swapping pass,
            // which relies on every value being a valid position.
            if (null == indexArray)
                return 0;
            for (int i = 0; i < indexArray.Length; i++)
            {
                if (indexArray[i] < 0 || 
                    indexArray.Length <= indexArray[i])
                {
                    return 0;
                }
            }
            return CalSignChecked(indexArray);
        }
        private static int CalSignChecked(int[] indexArray)
        {
            // Swaps each value into its own slot, flipping the sign per swap, and rewrites the
            // passed array toward the identity; for [2,0,1] two swaps give 1, while [1,1] finds 1
            // already in slot 1 and returns 0 for the duplicate.
            int sign = 1;
            int dim = indexArray.Length;
            for (int i = 0; i < dim; i++)
            {
                for (int next = indexArray[i]; next != i; next = indexArray[i])
                {
                    if (next == indexArray[next])
                    {
                        return 0;
                    }
                    sign = -sign;
                    indexArray[i] = indexArray[next];
                    indexArray[next] = next;
                }
            }
            return sign;
        }


        public Indexes(int dim, int rank = -1)
        {
            Checker.ArgumentTrue(0 <= dim);
            // A negative rank means no bound and is stored as int.MaxValue, which ToString leaves
            // out.
            _rank = rank < 0 ? int.MaxValue : rank;
            _indexes = new int[dim];
        }

        public int Sign
        {
            // Works on a copy because CalSign rewrites a valid array it is given.
            get { return CalSign(_indexes.ToArray()); }
        }

        public int Rank
        {
            get { return _rank; }
        }

        protected sealed override int CountImpl()
        {
            return _indexes.Length;
        }
        protected sealed override int GetImpl(int index)
        {
            return _indexes[index];
        }
        protected sealed override void SetImpl(int index, int value)
        {
            Checker.ArgumentInnerRange(Rank, value, 1);
            Checker.ArgumentInnerRange(Dim, index, 1);
            _indexes[index] = value;
        }

        public override string ToString()
        {
            return "Indexes[" + Dim + (Rank == int.MaxValue ? "" : ":" + Rank) + "]";
        }
    }
}
