/*
 * Holds one index per tensor axis, each checked against that axis's length, and steps through
 * every index tuple of the tensor. Iteration yields the same instance each time and changes it in
 * place, so callers must copy any values they keep. Axis 0 changes fastest, and after the last
 * tuple every slot is back at 0.
 */
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public partial class IndexesForTensor : VectorAssignableCollectionCore<int>, IIndexes
    {
        private readonly ITensor _tensor;
        private readonly int[] _indexes;
        /// <summary>
        /// tensor の持つ次元の数の分のIndexesをフィールドに持つ
        /// 独自の反復可能定数を作ります
        /// </summary>
        /// <param name="tensor"></param>
        /// <returns></returns>
        public static IEnumerable<IndexesForTensor> IterateIndexes(ITensor tensor)
        {
            // Argument checks and construction run at call time here, because only the Core helper
            // is a lazy iterator.
            Checker.ArgumentNotNull(tensor);
            IndexesForTensor re = new IndexesForTensor(tensor);
            return re.IterateIndexesCore(tensor);
        }

        private IEnumerable<IndexesForTensor> IterateIndexesCore(ITensor tensor)
        {
            for (int i1 = 0; i1 < Dim; i1++)
            {
                this[i1] = 0;
            }

            // A tensor with no axes yields nothing.
            if (0 < Dim)
            {
                yield return this;
            }
            int k = 0;
            while (IterateIndexesNext(ref k))
            {
                yield return this;
            }
        }

        private bool IterateIndexesNext(ref int i)
        {
            // Odometer step: axis j is incremented, and on overflow it resets to 0 and carries
            // into j+1; for lengths (2, 3) the order is (0,0), (1,0), (0,1), (1,1), (0,2), (1,2).
            for (int j = 0; j < Dim; j++)
            {
                int next = this[j] + 1;
                if (next < _tensor.TensorDim(j))
                {
                    this[j] = next;
                    return true;
                }
                else
                {
                    this[j] = 0;
                }
            }
            // Every axis wrapped, so all slots are 0 and iteration ends.
            return false;
        }


        /// <summary>
        /// tensorの各次元を0から順に列挙する列挙子を作ります
        /// </summary>
        /// <param name="tensor"></param>
        /// <returns></returns>
        public static IEnumerable<int> GetTensorDimensions(ITensor tensor)
        {
            Checker.ArgumentNotNull(tensor);
            return GetTensorDimensionsCore(tensor);
        }

        private static IEnumerable<int> GetTensorDimensionsCore(ITensor tensor)
        {
            for (int i = 0; i < tensor.TensorRank; i++)
            {
                yield return tensor.TensorDim(i);
            }
        }

        public IndexesForTensor(ITensor tensor)
        {
            Checker.ArgumentNotNull(tensor);
            Checker.ArgumentTrue(0 <= tensor.TensorRank);
            _tensor = tensor;
            _indexes = new int[tensor.TensorRank];
        }

        public int Rank
        {
            // Largest axis length, with 0 appended so a tensor with no axes gives 0; lengths (2,
            // 5, 3) give 5.
            get { return GetTensorDimensionsCore(_tensor).ConcatItem(0).Max(); }
        }

        public ITensor Target
        {
            get { return _tensor; }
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
            Checker.ArgumentInnerRange(Dim, index, 1);
            // Each slot is checked against the length of its own axis.
            Checker.ArgumentInnerRange(_tensor.TensorDim(index), value, 1);
            _indexes[index] = value;
        }
    }
}
