/*
 * A data vector that reads through to another IVector, taking elements by index and the count from
 * its Dim. It exposes that vector as CompositeBase and as the base collection.
 */
using System.Collections;
using System.Collections.Generic;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis
{
    sealed partial class DataVectorRefered<T> : DataVector<T>, IComposite<IVector<T>>
    {
        private readonly string _name;
        private readonly IVector<T> _vector;

        #region Composite

        public IVector<T> CompositeBase { get { return this._vector; } }
        #endregion

        /// <summary>
        /// The vector reference is kept rather than copied, so changes in the wrapped vector appear
        /// here.
        /// </summary>
        internal DataVectorRefered(string name, IVector<T> data, IEnumerable<IDataHeaderInformation> other) : base(name, other)
        {
            this._name = name;
            this._vector = data;
        }

        protected sealed override T GetImpl(int index) { return this._vector[index]; }
        protected sealed override int CountImpl() { return this._vector.Dim; }

        protected sealed override IEnumerable GetBaseCollection() { return this._vector; }
    }
}
