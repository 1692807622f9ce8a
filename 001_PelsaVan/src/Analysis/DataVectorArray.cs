/*
 * A data vector backed by a plain array. Elements, count and the base collection are all read
 * straight from the stored array, which CompositeBase also exposes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis
{
    [Serializable]
    sealed partial class DataVectorArray<T> : DataVector<T>, IComposite<T[]>
    {
        private readonly T[] _data;

        #region Composite

        public T[] CompositeBase { get { return this._data; } }
        #endregion

        /// <summary>
        /// Only the caller's array reference is stored, so later writes to that array show through
        /// this vector.
        /// </summary>
        internal DataVectorArray(string name, T[] values, IEnumerable<IDataHeaderInformation> other) : base(name, other) { this._data = values; }
        internal DataVectorArray(IDataVector<T> core) : base(core) { this._data = core.ToArrayCast<T>(); }

        protected sealed override T GetImpl(int index) { return this._data[index]; }
        protected sealed override int CountImpl() { return this._data.Length; }

        protected sealed override IEnumerable GetBaseCollection() { return this._data; }
    }
}
