/*
 * Abstract base for a named data vector that also answers data-head equality through
 * DataHead.Equals. Subclasses supply element access and count. Every selector interface forwards
 * its index to GetValueCore.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
    public abstract partial class DataVector<T> : VectorCollectionCore<T>, IDataVector<T>
    {
        private readonly string _name;
        private readonly IEnumerable<IDataHeaderInformation> _other;

        protected DataVector(string name, IEnumerable<IDataHeaderInformation> other)
        {
            Checker.ArgumentNotNull(name, 1);
            Checker.ArgumentTrue(name.Length > 0, 1);
            _name = name;
            _other = DataHead.Distinct(other);
        }
        protected DataVector(IDataHead core)
        {
            _name = core.Name;
            _other = DataHead.Distinct(core.GetAdditionalInformation());
        }

        public string Name { get { return this._name; } }
        public Type ValueType { get { return typeof(T); } }
        public IEnumerable<IDataHeaderInformation> GetAdditionalInformation() { return this._other; }

        bool IEquatable<IDataHead>.Equals(IDataHead other) { return DataHead.Equals(this, other); }
        /// <summary>
        /// The text is the name followed by the current count, so a vector named x with 3 items
        /// gives x[3].
        /// </summary>
        sealed public override string ToString() { return this._name + "[" + this.CountImpl() + "]"; }

        object IDataSelectorFrom<int>.GetValue(int source) { return this.GetValueCore(source); }
        /// <summary>
        /// The object source must be a boxed int, because unboxing any other type throws
        /// InvalidCastException.
        /// </summary>
        object IDataSelector.GetValue(object source) { return this.GetValueCore((int)source); }

        T IDataSelector<int, T>.GetValue(int source) { return this.GetValueCore(source); }
        T IDataSelectorTo<T>.GetValue(object source) { return this.GetValueCore((int)source); }
    }
}
