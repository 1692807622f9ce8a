/*
 * Counts through every tuple of Dim indexes, each running from 0 to Rank-1 like an odometer with
 * slot 0 changing fastest; Rank defaults to Dim. With Dim 2 and Rank 2, Reset followed by MoveNext
 * gives (0,0), (1,0), (0,1), (1,1), then false with all slots back at 0.
 */
namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// Indexesを初期状態0から、目的の次元の回数回す反復子。
    /// </summary>
    public partial class IndexesIterator : Indexes
    {
        /// <summary>Reset の直後で、次の MoveNext が移動せずに true を返すかどうか</summary>
        private bool _reseted;
        public IndexesIterator(int dim, int rank = -1)
            : base(dim, rank < 0 ? dim : rank)
        {
        }

        /// <summary>
        /// 指定した回数反復する前の状態にします。
        /// つまり、0で初期化します。
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < Dim; i++)
            {
                this[i] = 0;
            }
            _reseted = true;
        }

        /// <summary>
        /// MoveNextIndexを繰り返して可能な範囲を動かし、
        /// 今以前のindex要素を0に戻します。
        /// このとき、i 要素も以前の要素もこのインスタンスでは0に戻り、
        /// i+1 要素から先のものは影響を受けません。
        /// 範囲外の値を指定した場合、falseを返し、何も行われません。
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public bool MoveNext(int i)
        {
            Checker.ArgumentInnerRange(int.MaxValue, i, 1);
            if (Dim <= i)
            {
                return false;
            }
            for (int i1 = 0; i1 < i; i1++)
            {
                this[i1] = 0;
            }
            // Clears the slots below i and advances slot i with carry, which skips the remaining
            // tuples for the lower slots.
            return MoveNextIndex(i);
        }

        public bool MoveNext()
        {
            // _reseted starts false, so without a Reset the first call already advances from all
            // zeros.
            if (_reseted)
            {
                _reseted = false;
                return true;
            }
            return MoveNextIndex(0);
        }

        public bool MoveNextIndex(int i)
        {
            if (Dim <= i)
            {
                return false;
            }
            int idx = this[i] + 1;
            // Reaching Rank wraps this slot to 0 and carries into the next slot; a carry past the
            // last slot returns false.
            if (idx >= Rank)
            {
                this[i] = 0;
                return MoveNext(i + 1);
            }
            this[i] = idx;
            return true;
        }
    }
}
