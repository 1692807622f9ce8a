/*
 * An abstract base for matrices whose elements can be written as well as read. All its indexers,
 * including the explicit interface ones, resolve a row and column and pass them to GetItemCore or
 * SetItemCore. The edit counter, passed in or created in the constructor, is held in one field and
 * handed to the base class through GetEditCounterImpl. Assign only forwards the source matrix to
 * AssignImpl.
 */
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract class AssignableMatrix<T, TDI, TDJ>
        : Matrix<T>.Generl.Dim<TDI, TDJ>, ISyncCollection, ITensor<T>,
          IAssignableGenerl<T>, IAssignableMatrix<T>, IAssignableTensor<T>,
          IMatrixSetter<T>, IKeyValueSetter<Indexes2, T>, IEditableKeyValueCollection<Indexes2, T>
        where TDI : Dimension.NotStaticOne
        where TDJ : Dimension.NotStaticOne
    {
        #region IEditable

        public EditCounter EditCounter { get { return _counter; } }
        EditCounter _counter;
        #endregion

        #region Basic Matrix property

        public AssignableMatrix(TDI dimI, TDJ dimJ, EditCounter counter = null)
            : base(dimI, dimJ)
        {
            // A null argument falls back to EditCounter.Create(), so callers may leave the counter
            // out.
            _counter = counter ?? EditCounter.Create();
        }
        #endregion
        #region op implementation

        /// <summary>
        /// GetIndexes first turns the general index set into row i and column j.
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
        /// Sealed, so derived classes cannot change this answer.
        /// </summary>
        protected sealed override bool SetItemImplemented()
        {
            return true;
        }

        protected sealed override EditCounter GetEditCounterImpl()
        {
            return _counter;
        }

        #endregion

        public virtual void Assign(IMatrix<T> value)
        {
            AssignImpl(value);
        }

        public T this[int i, int j]
        {
            get { return GetItemCore(i, j); }
            set { SetItemCore(i, j, value); }
        }
        /// <summary>
        /// These explicit setters take the same SetItemCore path as the public indexer, so writes
        /// through any interface behave alike.
        /// </summary>
        T IMatrixSetter<T>.this[int i, int j] { set { SetItemCore(i, j, value); } }
        T IKeyValueSetter<Indexes2, T>.this[Indexes2 index] { set { SetItemCore(index.I, index.J, value); } }
        T IEditableKeyValueCollection<Indexes2, T>.this[Indexes2 index] { get { return GetItemCore(index.I, index.J); } set { SetItemCore(index.I, index.J, value); } }

        /// <summary>
        /// Both views return this same instance.
        /// </summary>
        Matrix<T>.Generl IAssignableGenerl<T>.AsMatrix { get { return this; } }
        Matrix<T> IAssignableMatrix<T>.AsBase { get { return this; } }
    }
}
