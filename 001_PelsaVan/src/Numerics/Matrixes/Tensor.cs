/*
 * Defines the tensor hierarchy. Tensor holds the abstract rank, per-rank length and element read,
 * and AssignableTensor adds element writes. Both public indexers check the position before they
 * call the abstract GetValueImpl or SetValueImpl. CreateArray chooses storage by the number of
 * dimensions: one dimension gets a T[], two get a T[,], and any other count gets a System.Array of
 * that rank. InnerVector returns a vector view over one axis, and for assignable tensors that view
 * is writable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Numerics.Matrixes
{
    /// <summary>
    /// テンソル クラスの基本クラスです。
    /// </summary>
    /// <typeparam name="T">テンソルの要素の型</typeparam>
    public abstract partial class Tensor<T> : PelsaVan.ComponentModel.PelsaVanCore.NonElement, ITensor<T>
    {
        /// <summary>
        /// テンソルの要素を取得します。
        /// </summary>
        /// <param name="indexes">テンソルの要素の位置指示</param>
        /// <returns>テンソルの要素</returns>
        public T this[IIndexes indexes]
        {
            get
            {
                Checker.ArgumentNotNull(indexes, "indexes");
                // The position may have more entries than the tensor has ranks. The array
                // implementations read only the first TensorRank entries. For example, a rank-2
                // tensor accepts an index set with Dim 3 and ignores the third entry.
                Checker.ArgumentTrue(TensorRank <= indexes.Dim, "indexes");
                return this.GetValueImpl(indexes);
            }
        }

        /// <summary>
        /// VectorInTensor クラスのインスタンスを作成して返します。
        /// </summary>
        /// <returns>VectorInTensor クラスの新しいインスタンス。</returns>
        protected virtual VectorInTensor<T> InnerVectorCore()
        {
            // Virtual so that AssignableTensor can return a writable view. InnerVector calls
            // through this, so code that holds an assignable tensor as Tensor still gets an
            // AssignableVectorInTensor.
            return new VectorInTensor<T>( this );
        }

        /// <summary>
        /// VectorInTensor クラスのインスタンスを作成して返します。
        /// </summary>
        /// <returns>VectorInTensor クラスの新しいインスタンス。</returns>
        public VectorInTensor<T> InnerVector()
        {
            return InnerVectorCore();
        }

        /// <summary>
        /// テンソルの各位置の次数の値を取得します。
        /// </summary>
        /// <returns>テンソルの各位置の次数の値</returns>
        protected IEnumerable<int> TensorDimensions()
        {
            return IndexesForTensor.GetTensorDimensions( this );
        }

        /// <summary>
        /// テンソル クラスのインスタンスを表現する文字列を返します。
        /// </summary>
        /// <returns>テンソル クラスのインスタンスを表す文字列</returns>
        public override string ToString()
        {
            // The text is the type string followed by the per-rank lengths, joined with commas
            // inside square brackets.
            return ToTypeString() + "[" + TensorDimensions().ToStrings().ToSingleString( "," ) + "]";
        }
    }

    /// <summary>
    /// 代入可能テンソルの基本クラスです。
    /// </summary>
    /// <typeparam name="T">テンソルの要素の型</typeparam>
    public abstract partial class AssignableTensor<T> : Tensor<T>, IAssignableTensor<T>
    {
        /// <summary>
        /// 指定された次数の配列のテンソルを作成します。
        /// </summary>
        /// <param name="dimensions">配列のテンソルの次数</param>
        /// <returns>配列のテンソルのインターフェイス</returns>
        public static AssignableTensor<T> CreateArray( params long[] dimensions )
        {
            Checker.ArgumentNotNull( dimensions, "dimensions" );

            // A count other than one or two, including zero, goes to the general Array-backed
            // class.
            switch ( dimensions.Length )
            {
                case 1:
                    // Each length is passed as a long, and array creation rejects negative
                    // lengths.
                    return new AssignableTensorArray1( dimensions[0] );

                case 2:
                    return new AssignableTensorArray2( dimensions[0], dimensions[1] );

                default:
                    return new AssignableTensorArray( dimensions );
            }
        }

        /// <summary>
        /// テンソルの要素を取得します。
        /// </summary>
        /// <param name="indexes">テンソルの要素の位置指示</param>
        /// <returns>テンソルの要素</returns>
        public new T this[IIndexes indexes]
        {
            get
            {
                Checker.ArgumentNotNull( indexes, "indexes" );
                Checker.ArgumentTrue( TensorRank <= indexes.Dim, "indexes" );
                return this.GetValueImpl( indexes );
            }

            // The setter uses the same null and rank checks as the getter before it delegates to
            // the storage class.
            set
            {
                Checker.ArgumentNotNull( indexes, "indexes" );
                Checker.ArgumentTrue( TensorRank <= indexes.Dim, "indexes" );
                this.SetValueImpl( indexes, value );
            }
        }

        /// <summary>
        /// AssignableVectorInTensor クラスのインスタンスを作成して返します。
        /// </summary>
        /// <returns>AssignableVectorInTensor クラスの新しいインスタンス。</returns>
        protected sealed override VectorInTensor<T> InnerVectorCore()
        {
            // Sealed, so every assignable tensor creates writable vector views, including through
            // the base-typed InnerVector.
            return new AssignableVectorInTensor<T>( this );
        }

        /// <summary>
        /// <see cref="T:PelsaVan.Numerics.Matrixes.AssignableVectorInTensor`1"/> クラスのインスタンスを作成して返します。
        /// </summary>
        /// <returns><see cref="T:PelsaVan.Numerics.Matrixes.AssignableVectorInTensor`1"/> クラスの新しいインスタンス。</returns>
        public new AssignableVectorInTensor<T> InnerVector()
        {
            // Hides the base method so that the return type is the writable vector. It builds the
            // same kind of view as InnerVectorCore.
            return new AssignableVectorInTensor<T>( this );
        }

        // 一次元配列の代入可能テンソル クラスです。
        private sealed class AssignableTensorArray1 : AssignableTensor<T>, PelsaVan.ComponentModel.IComposite<T[]>
        {
            // 配列
            private readonly T[] _array;

            // IComposite<>
            T[] PelsaVan.ComponentModel.IComposite<T[]>.CompositeBase { get { return this._array; } }

            // 初期化する。
            internal AssignableTensorArray1( long dimensions )
            {
                this._array = new T[dimensions];
            }

            // テンソルに値を代入する。
            protected sealed override void SetValueImpl( IIndexes indexes, T value )
            {
                // With no position, the write is dropped silently rather than throwing. Only the
                // first index is used; the array throws if that index is out of bounds.
                if ( indexes == null || 0 >= indexes.Dim )
                {
                    return;
                }
                else
                {
                    this._array[indexes[0]] = value;
                }
            }

            // テンソルから値を読み取る。
            protected sealed override T GetValueImpl( IIndexes indexes )
            {
                // With no position, a read returns default(T), matching the silent no-op on
                // writes.
                if ( indexes == null || 0 >= indexes.Dim )
                {
                    return default( T );
                }
                else
                {
                    return this._array[indexes[0]];
                }
            }

            // テンソルの次数
            public sealed override int TensorRank { get { return this._array.Rank; } }

            // テンソルの各次数の位置数
            public sealed override int TensorDim( int rank )
            {
                // The backing array has rank 1, so only rank 0 is valid here; any other rank makes
                // GetLength throw.
                return this._array.GetLength( rank );
            }
        }

        // 二次元配列の代入可能テンソル クラスです。
        private sealed class AssignableTensorArray2 : AssignableTensor<T>, PelsaVan.ComponentModel.IComposite<T[,]>
        {
            // 配列
            private readonly T[,] _array;

            // IComposite<>
            T[,] PelsaVan.ComponentModel.IComposite<T[,]>.CompositeBase { get { return this._array; } }

            // 初期化する。
            internal AssignableTensorArray2( long dimension0, long dimension1 )
            {
                this._array = new T[dimension0, dimension1];
            }

            // テンソルに値を代入する。
            protected sealed override void SetValueImpl( IIndexes indexes, T value )
            {
                // Two positions are needed. With fewer, the write is ignored, and the read below
                // returns default(T).
                if ( indexes == null || 1 >= indexes.Dim )
                {
                    return;
                }
                else
                {
                    // Entries 0 and 1 address the row and column of the backing array. Any further
                    // entries are ignored.
                    this._array[indexes[0], indexes[1]] = value;
                }
            }

            // テンソルから値を読み取る。
            protected sealed override T GetValueImpl( IIndexes indexes )
            {
                if ( indexes == null || 1 >= indexes.Dim )
                {
                    return default( T );
                }
                else
                {
                    return this._array[indexes[0], indexes[1]];
                }
            }

            // テンソルの次数
            public sealed override int TensorRank { get { return this._array.Rank; } }

            // テンソルの各次数の位置数
            public sealed override int TensorDim( int rank )
            {
                return this._array.GetLength( rank );
            }
        }

        // 三次元以上の配列の代入可能テンソル クラスです。
        [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "CreateArrayで作るので使われてない警告を回避する。" )]
        private sealed class AssignableTensorArray : AssignableTensor<T>, PelsaVan.ComponentModel.IComposite<Array>
        {
            // 配列
            private readonly Array _array;

            // IComposite<>
            Array PelsaVan.ComponentModel.IComposite<Array>.CompositeBase { get { return this._array; } }

            // 初期化する。
            internal AssignableTensorArray( long[] dimensions )
            {
                // Creates an array whose rank equals the number of lengths given and whose
                // elements start at default(T).
                this._array = Array.CreateInstance( typeof( T ), dimensions );
            }

            // テンソルに値を代入する。
            protected override void SetValueImpl( IIndexes indexes, T value )
            {
                if ( indexes == null )
                {
                    return;
                }
                else
                {
                    // Takes the first TensorRank positions and widens them to long for
                    // Array.SetValue. For example, a rank-3 array with positions (1,2,0,5) writes
                    // at {1,2,0}.
                    var gi = indexes.Take( TensorRank ).Select( i => (long)i ).ToArray();
                    // A shorter position sequence would not address one element, so the write is
                    // skipped.
                    if ( gi.Length < TensorRank )
                    {
                        return;
                    }
                    this._array.SetValue( value, gi );
                }
            }

            // テンソルから値を読み取る。
            protected override T GetValueImpl( IIndexes indexes )
            {
                if ( indexes == null )
                {
                    return default( T );
                }
                else
                {
                    var gi = indexes.Take( TensorRank ).Select( i => (long)i ).ToArray();
                    if ( gi.Length < TensorRank )
                    {
                        return default( T );
                    }
                    // GetValue returns the element as an object, and it is cast back to T.
                    return (T)this._array.GetValue( gi );
                }
            }

            // テンソルの次数
            public sealed override int TensorRank { get { return this._array.Rank; } }

            // テンソルの各次数の位置数
            public sealed override int TensorDim( int rank )
            {
                // Rank is zero-based here. A value at or above TensorRank makes GetLength throw.
                return this._array.GetLength( rank );
            }
        }
    }

    partial class Tensor<T>
    {
        /// <summary>
        /// テンソルの階数を取得します。
        /// </summary>
        public abstract int TensorRank { get; }

        /// <summary>
        /// 指定した階での次元を取得します。
        /// </summary>
        public abstract int TensorDim( int rank );

        /// <summary>
        /// テンソルから値を読み取ります。
        /// </summary>
        protected abstract T GetValueImpl( IIndexes indexes );
    }

    partial class AssignableTensor<T>
    {
        /// <summary>
        /// テンソルに値を代入します。
        /// </summary>
        protected abstract void SetValueImpl( IIndexes indexes, T value );
    }
}
