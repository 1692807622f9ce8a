/*
 * Wraps a value of type T for ISerializable serialization. Derived classes write the value in
 * SetData and rebuild it from SerializationInfo in GetData. The _item field itself is never
 * written as a field.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;

namespace PelsaVan.Runtime.Serialization
{
    /// <summary>
    /// ISerializable 物件。
    /// </summary>
    [Serializable]
    [KnownType("GetKnownTypes")]
    public abstract class Serializable<T> : PelsaVanCore.NonElement, ISerializable
    {
        /// <summary>
        /// Named by the KnownType attribute for data-contract serialization. When T is generic with
        /// exactly three type arguments, the key-value collection wrapper closed over those
        /// arguments is added as well.
        /// </summary>
        private static IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(SerializableType);
            yield return typeof(SerializableMethodInfo);
            yield return typeof(SerializableEditArgs);
            yield return typeof(SerializableSearchArgs);
            yield return typeof(SerializableNumberFormat);
            var t = typeof(T);
            if (t.IsGenericType && t.IsGenericType)
            {
                var gp = t.GetGenericArguments();
                if (gp.Length == 3)
                    yield return typeof(SerializableKeyValueCollection<Object, Object, Object>).ChangeGenerics(gp);
            }
        }
        [NonSerialized]
        private readonly T _item;

        public T Item { get { return _item; } }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            SetData(info, context);
        }

        protected abstract T GetData(SerializationInfo info, StreamingContext context);
        protected abstract void SetData(SerializationInfo info, StreamingContext context);

        #region Constructor

        /// <summary>
        /// GetData runs from the base constructor, before any derived constructor body, so it must
        /// work only from info and context.
        /// </summary>
        protected Serializable(SerializationInfo info, StreamingContext context)
        {
            _item = this.GetData(info, context);
        }
        protected Serializable(T item)
        {
            _item = item;
        }

        #endregion

        public override String ToString()
        {
            return "[" + _item.ToString() + "]";
        }
    }
}
