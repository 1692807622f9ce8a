/*
 * Presents one axis of a tensor as a read-only vector. Indexes holds a full tensor position, and
 * RankOfVector picks the one entry that the vector index replaces. Count is the tensor's length
 * along that axis, and each read writes the index into Indexes before it reads the tensor.
 * IterateIndexes steps every other position through all its combinations and yields this same
 * instance each time. Callers must therefore read the vector before they advance the iteration.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PelsaVan.ComponentModel;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// テンソルの列ベクトルのテンプレートクラス。
    /// </summary>
    /// <typeparam name="T">ベクトルの要素の型</typeparam>
    public partial class VectorInTensor<T> : VectorCollectionCore<T>
    {
        private readonly ITensor<T> _tensor;
        private readonly IndexesForTensor _indexes;
        /// <summary>ベクトルとして扱うテンソルの次数</summary>
        private int _target_rank;

        /// <summary>
        /// <see cref="PelsaVan.Numerics.Matrixes.VectorInTensor&lt;T&gt;"/> クラスのインスタンスを初期化します。
        /// </summary>
        /// <param name="tensor">ベクトルを生成するテンソル</param>
        public VectorInTensor( ITensor<T> tensor )
        {
            Checker.ArgumentNotNull( tensor, "tensor" );

            this._tensor = tensor;
            // This position object is shared with subclasses and with the iterator, and each
            // access changes it.
            this._indexes = new IndexesForTensor( this._tensor );
        }

        /// <summary>
        /// ベクトルとして扱うテンソルの次数を取得または設定します。
        /// </summary>
        public int RankOfVector
        {
            get { return this._target_rank; }
            set
            {
                // The new value is checked against the tensor's rank before it is stored. Until it
                // is set, the vector axis is rank 0.
                Checker.ArgumentInnerRange( this._tensor.TensorRank, value, 1 );
                this._target_rank = value;
            }
        }

        /// <summary>
        /// テンソルの各次位置指示を取得します。
        /// </summary>
        public IndexesForTensor Indexes { get { return this._indexes; } }

        /// <summary>
        /// ベクトルの要素数を取得します。
        /// </summary>
        /// <returns>ベクトルの要素数</returns>
        protected sealed override int CountImpl()
        {
            // Count is the tensor's length along the vector axis.
            return this._tensor.TensorDim( RankOfVector );
        }

        /// <summary>
        /// 指定した位置の配列の要素の値を取得します。
        /// </summary>
        /// <param name="index">取得する位置</param>
        /// <returns>値</returns>
        protected sealed override T GetImpl( int index )
        {
            // This overwrites the vector-axis entry of the shared position, so reads change
            // Indexes as a side effect.
            this.Indexes[RankOfVector] = index;
            return this._tensor[this.Indexes];
        }

        /// <summary>
        /// すべてのIndexesを順に更新して使用するようにしたIEnumerable&lt;VectorInTensor&lt;T&gt;&gt;インスタンスです。
        /// </summary>
        /// <returns>すべてのIndexesを順に更新して使用するするIEnumerable&lt;VectorInTensor&lt;T&gt;&gt; </returns>
        public IEnumerable<VectorInTensor<T>> IterateIndexes()
        {
            return IterateIndexesCore();
        }

        private IEnumerable<VectorInTensor<T>> IterateIndexesCore()
        {
            // Starts every position at zero, whatever earlier reads or iterations left in it.
            for ( int i = 0; i < this.Indexes.Dim; i++ )
            {
                this.Indexes[i] = 0;
            }

            // A position with no entries yields nothing.
            if ( 0 < this.Indexes.Dim )
            {
                yield return this;
            }

            int p = 0;

            while ( this.IterateIndexesNext( ref p ) )
            {
                yield return this;
            }
        }

        private bool IterateIndexesNext( ref int i )
        {
            // Works like an odometer over every rank except the vector axis. It increments the
            // lowest such position, and on overflow resets it to zero and carries into the next
            // one. For dimensions 2×3 with RankOfVector 0, the iteration yields (0,0), (0,1) and
            // (0,2), then the carry resets the position and iteration ends.
            for ( int j = 0; j < this.Indexes.Dim; j++ )
            {
                if ( j != RankOfVector )
                {
                    int index = this.Indexes[j] + 1;
                    if ( index < this._tensor.TensorDim( j ) )
                    {
                        this.Indexes[j] = index;
                        return true;
                    }
                    else
                    {
                        this.Indexes[j] = 0;
                    }
                }
            }
            // Every non-vector position has wrapped back to zero, so all combinations have been
            // yielded.
            return false;
        }
    }
}
