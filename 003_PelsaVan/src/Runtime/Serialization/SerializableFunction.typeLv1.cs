/*
 * Ties the untyped data slot of SerializableFunction<TFunc> to a concrete type TData. GetDataType
 * reports TData to the deserializer, and GetFunction casts the stored object back to TData before
 * passing it to the typed overload.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// ISerializable 物件。
    /// </summary>
    [Serializable]
    internal abstract class SerializableFunction<TFunc, TData>
        : SerializableFunction<TFunc>
        where TFunc : class
    {
        protected abstract TFunc GetFunction(TData data);

        #region Constructor

        protected SerializableFunction(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
        protected SerializableFunction(TData data)
            : base(data) { }

        #endregion

        protected sealed override Type GetDataType()
        {
            return typeof(TData);
        }
        protected sealed override TFunc GetFunction(object data)
        {
            // The cast throws InvalidCastException if the stored data is not a TData.
            return GetFunction((TData)data);
        }
    }
}
