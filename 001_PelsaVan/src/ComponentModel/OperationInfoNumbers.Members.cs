using System;
using System.Collections.Generic;
using PelsaVan.Numerics;

namespace PelsaVan.ComponentModel
{
    public abstract partial class OperationInfoNumbers<TItems, T>
    {
        /// <summary>
        /// The value made of the single item <paramref name="value"/>.
        /// </summary>
        public abstract TItems Const(T value);

        /// <summary>
        /// Orders two values by their dimensions alone.
        /// </summary>
        protected abstract int ComapreDimension(TItems a, TItems b);

        /// <summary>
        /// The hash code of the dimensions of the value.
        /// </summary>
        protected abstract int GetHashCodeOfDimension(TItems obj);

        /// <summary>
        /// The items of the value, in order.
        /// </summary>
        protected abstract IEnumerable<T> GetValues(TItems value);
    }
}
