/*
 * Presents one axis of an assignable tensor as a writable vector, so an integer index reads or
 * writes the tensor element at that position. The other positions come from the shared Indexes
 * object inherited from VectorInTensor. Writes set the index at RankOfVector and then assign
 * through the tensor's own indexer. Synchronization members defer to the collection returned by
 * GetBaseCollection when that is a different object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// テンソルの任意の次数の代入可能なベクトル クラスです。
    /// </summary>
    /// <typeparam name="T">ベクトルの要素の型</typeparam>
    public partial class AssignableVectorInTensor<T> : VectorInTensor<T>, IEditableVector<T>
    {
        /// <summary>
        /// Kept with its assignable type so that writes can use the tensor's setter; the base class
        /// holds the same tensor only as a read-only ITensor.
        /// </summary>
        private readonly IAssignableTensor<T> _tensor;
        private object _sync_root;

        /// <summary>
        /// <see cref="AssignableVectorInTensor&lt;T&gt;"/> クラスのインスタンスを初期化し、
        /// 指定したテンソルから指定した次数のベクトルを生成するように設定します。
        /// </summary>
        /// <param name="tensor">テンソル</param>
        public AssignableVectorInTensor( IAssignableTensor<T> tensor )
            : base( tensor )
        {
            this._tensor = tensor;
        }

        /// <summary>
        /// 指定した位置の配列の要素を取得または設定します。
        /// </summary>
        /// <param name="index">設定する位置</param>
        /// <returns>値</returns>
        public new T this[int index]
        {
            get { return GetValueCore( index ); }
            set { SetImpl( index, value ); }
        }

        // IKeyValueSetter<,>.this[]
        T IKeyValueSetter<int, T>.this[int index] { set { SetImpl( index, value ); } }

        /// <summary>
        /// 指定した位置の配列の要素名に値を設定します。
        /// </summary>
        /// <param name="index">設定する位置</param>
        /// <param name="value">値</param>
        protected void SetImpl( int index, T value )
        {
            // This changes the shared Indexes, so the vector position stays as set for later
            // reads, writes and IterateIndexes steps. It must be set before the assignment below,
            // which addresses the whole position.
            this.Indexes[RankOfVector] = index;
            this._tensor[this.Indexes] = value;
        }

        bool ISyncCollection.IsSynchronized
        {
            get
            {
                // Stays false when this object is its own base collection, or when the base
                // exposes neither interface.
                bool is_synchronized = false;
                var coll = GetBaseCollection();
                if ( !object.ReferenceEquals( this, coll ) )
                {
                    is_synchronized = coll.Cache().TypeSwitch( is_synchronized )
                        .Case<ISyncCollection>( cast => cast.IsSynchronized )
                        .Case<IList>( cast => cast.IsSynchronized )
                        .Result;
                }
                return is_synchronized;
            }
        }

        object ISyncCollection.SyncRoot
        {
            get
            {
                // The lock lets concurrent callers run the lazy initialization once and share one
                // cached root.
                lock ( this )
                {
                    if ( this._sync_root == null )
                    {
                        var coll = GetBaseCollection();
                        if ( !object.ReferenceEquals( this, coll ) )
                        {
                            this._sync_root = coll.Cache().TypeSwitch( this._sync_root )
                                .Case<ISyncCollection>( cast => cast.SyncRoot )
                                .Case<IList>( cast => cast.SyncRoot )
                                .Result;
                        }
                        // When the base gives no root, or is this object, a private object is
                        // created once and reused on every later call.
                        this._sync_root = this._sync_root ?? new object();
                    }
                    return this._sync_root;
                }
            }
        }
    }
}
