/*
 * Gives the square, vector, VecTrs and scalar matrix shapes a writable form, and adds internal
 * array-backed versions of them and of the general matrix. Each abstract Assignable* class keeps
 * one EditCounter, either the one passed in or a newly created one. Every indexer it exposes,
 * whether it takes IIndexes, an (i, j) pair, Indexes2 or a single int for vectors, goes through
 * GetItemCore and SetItemCore, so concrete storage only has to supply the core accessors. The
 * _Array* classes hold a T[,], a T[] or a single T field, check a supplied array against the
 * dimensions, hand that array out as composite base and raw data, and report OriginalSource as
 * their assign type. The partial declarations at the end attach the IAssignable* interfaces, whose
 * As* members return the object itself.
 */
using System.Collections;
using System.Collections.Generic;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class AssignableSquare<T, TDI> : Matrix<T>.Generl.Square<TDI>, IDimension, IEnumerable, ISyncCollection, ITensor<T>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>
        /// Edit counter for this square. EditCounter and GetEditCounterImpl both return this same
        /// object, so edits seen through either path are tracked in one place.
        /// </summary>
        private readonly EditCounter _counter;
        /// <summary>
        /// A null counter makes the square create its own. Passing an existing counter to several
        /// matrices gives each of them that one object back.
        /// </summary>
        public AssignableSquare(TDI dimI, TDI dimJ, EditCounter counter)
            : base(dimI, dimJ)
        {
            _counter = counter ?? EditCounter.Create();
        }
        /// <summary>
        /// Tensor-style access: GetIndexes unpacks the IIndexes into i and j, and the read or write
        /// then goes through the same core accessors as this[i, j].
        /// </summary>
        T IAssignableTensor<T>.this[IIndexes indexes]
        {
            get
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                return GetItemCore(i, j);
            }
            set
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                SetItemCore(i, j, value);
            }
        }
        public EditCounter EditCounter { get { return _counter; } }


        /// <summary>
        /// Sealed to true, so every derived assignable square counts as writable and derived
        /// storage cannot switch writing off.
        /// </summary>
        protected sealed override bool SetItemImplemented() { return true; }
        protected sealed override EditCounter GetEditCounterImpl() { return _counter; }
        /// <summary>
        /// Derived types may override Assign; the copy itself is done by AssignImpl in the base.
        /// </summary>
        public virtual void Assign(IMatrix<T> value)
        {
            AssignImpl(value);
        }
        /// <summary>
        /// インデクサです
        /// </summary>
        public T this[int i, int j]
        {
            get { return GetItemCore(i, j); }
            set { SetItemCore(i, j, value); }
        }
        /// <summary>
        /// The setter-only and Indexes2 views below all route to SetItemCore and GetItemCore. A
        /// write through any of these interfaces therefore behaves like a write through this[i, j].
        /// </summary>
        T IMatrixSetter<T>.this[int i, int j] { set { SetItemCore(i, j, value); } }
        T IKeyValueSetter<Indexes2, T>.this[Indexes2 index] { set { SetItemCore(index.I, index.J, value); } }
        T IEditableKeyValueCollection<Indexes2, T>.this[Indexes2 index]
        {
            get { return GetItemCore(index.I, index.J); }
            set { SetItemCore(index.I, index.J, value); }
        }
        /// <summary>
        /// Both views return this object, not a copy.
        /// </summary>
        Matrix<T>.Generl IAssignableGenerl<T>.AsMatrix { get { return this; } }
        Matrix<T> IAssignableMatrix<T>.AsBase { get { return this; } }
    }
    public abstract partial class AssignableVector<T, TDI> : Matrix<T>.Vector.Dim<TDI>,
        IEditableKeyValueCollection<int, T>,
        IComposite<IDictionary<int, T>>,
        IVectorSetter<T>, IKeyValueSetter<int, T>,
        IKeyCollection<int>, IDimension, IEnumerable, ISyncCollection, ITensor<T>

        where TDI : Dimension.NotStaticOne
    {
        /// <summary>
        /// Same counter rule as the square: it is either supplied or created in the constructor.
        /// </summary>
        private readonly EditCounter _counter;
        /// <summary>
        /// The column dimension is fixed to Dimension.One; only the row dimension varies.
        /// </summary>
        public AssignableVector(TDI dimI, Dimension.One dimJ, EditCounter counter)
            : base(dimI, dimJ)
        {
            _counter = counter ?? EditCounter.Create();
        }
        /// <summary>
        /// Unpacks IIndexes into (i, j) like the square does.
        /// </summary>
        T IAssignableTensor<T>.this[IIndexes indexes]
        {
            get
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                return GetItemCore(i, j);
            }
            set
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                SetItemCore(i, j, value);
            }
        }
        /// <summary>
        /// Null when the base collection is not an IEditableVector&lt;T&gt;, because of the
        /// as-cast.
        /// </summary>
        public IEditableVector<T> AsVectorCollection { get { return base.AsVectorCollection as IEditableVector<T>; } }
        public EditCounter EditCounter { get { return _counter; } }


        /// <summary>
        /// Writable for every derived vector, as with the square.
        /// </summary>
        protected sealed override bool SetItemImplemented() { return true; }
        protected sealed override EditCounter GetEditCounterImpl() { return _counter; }
        public virtual void Assign(IMatrix<T> value)
        {
            AssignImpl(value);
        }
        /// <summary>
        /// インデクサです
        /// </summary>
        public T this[int i, int j]
        {
            get { return GetItemCore(i, j); }
            set { SetItemCore(i, j, value); }
        }
        T IMatrixSetter<T>.this[int i, int j] { set { SetItemCore(i, j, value); } }
        T IKeyValueSetter<Indexes2, T>.this[Indexes2 index] { set { SetItemCore(index.I, index.J, value); } }
        T IEditableKeyValueCollection<Indexes2, T>.this[Indexes2 index]
        {
            get { return GetItemCore(index.I, index.J); }
            set { SetItemCore(index.I, index.J, value); }
        }
        /// <summary>
        /// Single-index access treats the vector as one column: index k maps to row k, column 0, so
        /// v[2] reads the same element as this[2, 0].
        /// </summary>
        T IKeyValueSetter<int, T>.this[int index] { set { SetItemCore(index, 0, value); } }
        T IEditableKeyValueCollection<int, T>.this[int index]
        {
            get { return GetItemCore(index, 0); }
            set { SetItemCore(index, 0, value); }
        }
        IDictionary<int, T> IComposite<IDictionary<int, T>>.CompositeBase
        {
            get
            {
                // Reaches the dictionary through the base vector collection, which must be a
                // VectorAssignableCollectionCore<T> for a value to come back.
                var composite = base.AsVectorCollection as VectorAssignableCollectionCore<T>;
                return composite.CompositeBase;
            }
        }

        /// <summary>
        /// Both views return this object itself.
        /// </summary>
        Matrix<T>.Vector IAssignableVector<T>.AsVector { get { return this; } }
        Matrix<T> IAssignableMatrix<T>.AsBase { get { return this; } }
    }
    public abstract partial class AssignableVecTrs<T, TDJ> : Matrix<T>.VecTrs.Dim<TDJ>, IDimension, IEnumerable, ISyncCollection, ITensor<T>
        where TDJ : Dimension.NotStaticOne
    {
        private readonly EditCounter _counter;
        /// <summary>
        /// Mirror of AssignableVector: the row dimension is Dimension.One and only the column
        /// dimension varies.
        /// </summary>
        public AssignableVecTrs(Dimension.One dimI, TDJ dimJ, EditCounter counter)
            : base(dimI, dimJ)
        {
            _counter = counter ?? EditCounter.Create();
        }
        /// <summary>
        /// Same IIndexes unpacking as the other shapes.
        /// </summary>
        T IAssignableTensor<T>.this[IIndexes indexes]
        {
            get
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                return GetItemCore(i, j);
            }
            set
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                SetItemCore(i, j, value);
            }
        }
        public EditCounter EditCounter { get { return _counter; } }


        /// <summary>
        /// Writable for every derived VecTrs.
        /// </summary>
        protected sealed override bool SetItemImplemented() { return true; }
        protected sealed override EditCounter GetEditCounterImpl() { return _counter; }
        public virtual void Assign(IMatrix<T> value)
        {
            AssignImpl(value);
        }
        /// <summary>
        /// インデクサです
        /// </summary>
        public T this[int i, int j]
        {
            get { return GetItemCore(i, j); }
            set { SetItemCore(i, j, value); }
        }
        /// <summary>
        /// VecTrs has no single-int indexer, so element access needs both indices or an Indexes2.
        /// </summary>
        T IMatrixSetter<T>.this[int i, int j] { set { SetItemCore(i, j, value); } }
        T IKeyValueSetter<Indexes2, T>.this[Indexes2 index] { set { SetItemCore(index.I, index.J, value); } }
        T IEditableKeyValueCollection<Indexes2, T>.this[Indexes2 index]
        {
            get { return GetItemCore(index.I, index.J); }
            set { SetItemCore(index.I, index.J, value); }
        }

        Matrix<T>.VecTrs IAssignableVecTrs<T>.AsVecTrs { get { return this; } }
        Matrix<T> IAssignableMatrix<T>.AsBase { get { return this; } }
    }
    public abstract partial class AssignableScalar<T> : Matrix<T>.Scalar, IDimension, IEnumerable, ISyncCollection, ITensor<T>
    {
        private readonly EditCounter _counter;
        /// <summary>
        /// Both dimensions are Dimension.One. A null counter is replaced by a new one, as in the
        /// other shapes.
        /// </summary>
        public AssignableScalar(Dimension.One dimI, Dimension.One dimJ, EditCounter counter)
            : base(dimI, dimJ)
        {
            _counter = counter ?? EditCounter.Create();
        }
        /// <summary>
        /// Even the single element is reached through (i, j) after unpacking.
        /// </summary>
        T IAssignableTensor<T>.this[IIndexes indexes]
        {
            get
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                return GetItemCore(i, j);
            }
            set
            {
                int i, j;
                GetIndexes(indexes, out i, out j);
                SetItemCore(i, j, value);
            }
        }
        public EditCounter EditCounter { get { return _counter; } }


        /// <summary>
        /// Writable for every derived scalar.
        /// </summary>
        protected sealed override bool SetItemImplemented() { return true; }
        protected sealed override EditCounter GetEditCounterImpl() { return _counter; }
        public virtual void Assign(IMatrix<T> value)
        {
            AssignImpl(value);
        }
        /// <summary>
        /// インデクサです
        /// </summary>
        public T this[int i, int j]
        {
            get { return GetItemCore(i, j); }
            set { SetItemCore(i, j, value); }
        }
        T IMatrixSetter<T>.this[int i, int j] { set { SetItemCore(i, j, value); } }
        T IKeyValueSetter<Indexes2, T>.this[Indexes2 index] { set { SetItemCore(index.I, index.J, value); } }
        T IEditableKeyValueCollection<Indexes2, T>.this[Indexes2 index]
        {
            get { return GetItemCore(index.I, index.J); }
            set { SetItemCore(index.I, index.J, value); }
        }
        Matrix<T> IAssignableMatrix<T>.AsBase { get { return this; } }
    }

    internal partial class _ArrayMatrix<T, TDI, TDJ> : AssignableMatrix<T, TDI, TDJ>, IComposite<T[,]>
        where TDI : Dimension.NotStaticOne
        where TDJ : Dimension.NotStaticOne
    {
        /// <summary>
        /// Backing storage. A supplied array is stored by reference, so writes through the matrix
        /// show up in that array and the other way round.
        /// </summary>
        private readonly T[,] _array;
        T[,] IComposite<T[,]>.CompositeBase { get { return _array; } }
        public _ArrayMatrix(TDI dimI, TDJ dimJ, EditCounter counter, T[,] array = null)
            : base(Dimension.ToConstant(dimI), Dimension.ToConstant(dimJ), counter)
        {
            // A supplied array must match the dimensions. For a 2-by-3 matrix a T[2,3] passes,
            // while a T[3,2] fails the DimI check.
            if (array != null)
            {
                _array = array;
                Checker.ArgumentTrue(MatrixCreator.DimI(_array) == DimI, 1);
                Checker.ArgumentTrue(MatrixCreator.DimJ(_array) == DimJ, 1);
            }
            else
            {
                // Without an array, a fresh DimI-by-DimJ array of default(T) values is made.
                _array = new T[DimI, DimJ];
            }
        }
        protected sealed override T GetItemCore(int i, int j)
        {
            return _array[i, j];
        }
        protected sealed override void SetItemImpl(int i, int j, T value)
        {
            _array[i, j] = value;
        }
        /// <summary>
        /// Returns the live array whether or not forAssign is set; this goes with the
        /// OriginalSource assign type below.
        /// </summary>
        internal sealed override object __GetData(bool forAssign)
        {
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }

        /// <summary>
        /// False: there is no locking around _array.
        /// </summary>
        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArraySquare<T, TDI> : AssignableSquare<T, TDI>, IComposite<T[,]>
        where TDI : Dimension.NotStaticOne
    {
        private readonly T[,] _array;
        T[,] IComposite<T[,]>.CompositeBase { get { return _array; } }
        public _ArraySquare(TDI dimI, TDI dimJ, EditCounter counter, T[,] array = null)
            : base(Dimension.ToConstant(dimI), Dimension.ToConstant(dimJ), counter)
        {
            // Both sides are checked separately against DimI and DimJ, just as in _ArrayMatrix.
            if (array != null)
            {
                _array = array;
                Checker.ArgumentTrue(MatrixCreator.DimI(_array) == DimI, 1);
                Checker.ArgumentTrue(MatrixCreator.DimJ(_array) == DimJ, 1);
            }
            else
            {
                // New square storage filled with default(T).
                _array = new T[DimI, DimJ];
            }
        }
        protected sealed override T GetItemCore(int i, int j)
        {
            return _array[i, j];
        }
        protected sealed override void SetItemImpl(int i, int j, T value)
        {
            _array[i, j] = value;
        }
        /// <summary>
        /// Returns the live array for any caller.
        /// </summary>
        internal sealed override object __GetData(bool forAssign)
        {
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }

        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayVector<T, TDI> : AssignableVector<T, TDI>, IComposite<T[]>
        where TDI : Dimension.NotStaticOne
    {
        private readonly T[] _array;
        T[] IComposite<T[]>.CompositeBase { get { return _array; } }
        public _ArrayVector(TDI dimI, Dimension.One dimJ, EditCounter counter, T[] array = null)
            : base(Dimension.ToConstant(dimI), Dimension.ToConstant(dimJ), counter)
        {
            // Only the length is checked, against DimI, so a T[4] fits a 4-row vector.
            if (array != null)
            {
                _array = array;
                Checker.ArgumentTrue(_array.Length == DimI, 1);
            }
            else
            {
                _array = new T[DimI];
            }
        }
        /// <summary>
        /// Index i addresses the row; there is only one column.
        /// </summary>
        protected sealed override T GetItemCore(int i)
        {
            return _array[i];
        }
        protected sealed override void SetItemImpl(int i, T value)
        {
            _array[i] = value;
        }
        /// <summary>
        /// Returns the live one-dimensional array.
        /// </summary>
        internal sealed override object __GetData(bool forAssign)
        {
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }
        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayVecTrs<T, TDJ> : AssignableVecTrs<T, TDJ>, IComposite<T[]>
        where TDJ : Dimension.NotStaticOne
    {
        private readonly T[] _array;
        T[] IComposite<T[]>.CompositeBase { get { return _array; } }
        public _ArrayVecTrs(Dimension.One dimI, TDJ dimJ, EditCounter counter, T[] array = null)
            : base(Dimension.ToConstant(dimI), Dimension.ToConstant(dimJ), counter)
        {
            if (array != null)
            {
                _array = array;
                // Checked against DimJ, because a VecTrs varies along its columns.
                Checker.ArgumentTrue(_array.Length == DimJ, 1);
            }
            else
            {
                _array = new T[DimJ];
            }
        }
        /// <summary>
        /// Index j addresses the column of the single row.
        /// </summary>
        protected sealed override T GetItemCore(int j)
        {
            return _array[j];
        }
        protected sealed override void SetItemImpl(int j, T value)
        {
            _array[j] = value;
        }
        internal sealed override object __GetData(bool forAssign)
        {
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }
        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayScalar<T> : AssignableScalar<T>
    {
        /// <summary>
        /// Holds the one element, which is default(T) until it is set.
        /// </summary>
        private T _array;

        /// <summary>
        /// There is no array to check, so the dimensions are passed through unchanged, without
        /// ToConstant.
        /// </summary>
        public _ArrayScalar(Dimension.One dimI, Dimension.One dimJ, EditCounter counter)
            : base(dimI, dimJ, counter)
        {
        }

        protected sealed override T GetItemCore()
        {
            return _array;
        }
        protected sealed override void SetItemImpl(T value)
        {
            _array = value;
        }
        /// <summary>
        /// OriginalSource, like the array-backed shapes.
        /// </summary>
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.OriginalSource; }
        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }

    partial class AssignableSquare<T, TDI> : IAssignableGenerl<T>
    {
    }
    partial class AssignableVector<T, TDI> : IAssignableVector<T>
    {
    }
    partial class AssignableVecTrs<T, TDJ> : IAssignableVecTrs<T>
    {
    }
    partial class AssignableScalar<T> : IAssignableMatrix<T>
    {
    }
}
