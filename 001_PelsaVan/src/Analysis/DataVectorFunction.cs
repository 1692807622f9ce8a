/*
 * A data vector with no stored values. Each count query calls the dimension delegate and each
 * element read calls the getter with the index, so results follow whatever state those delegates
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
    sealed partial class DataVectorFunction<T> : DataVector<T>
    {
        private readonly string _name;
        private readonly Func<int> _dim;
        private readonly Func<int, T> _getter;

        internal DataVectorFunction(string name, Func<int> dim, Func<int, T> getter, IEnumerable<IDataHeaderInformation> other = null) : base(name, other)
        {
            this._name = name;
            this._dim = dim;
            this._getter = getter;
        }

        protected sealed override T GetImpl(int index) { return this._getter(index); }
        protected sealed override int CountImpl() { return this._dim(); }
    }
}
