/*
 * Adapts the framework's read-only list wrappers to the library's IVector contract, so they can be
 * used wherever a one-dimensional vector is expected. ReadOnlyVector wraps any IList, and
 * ReadOnlyObservableVector wraps an ObservableCollection and keeps its change notifications. Both
 * expose positions 0 to Count-1 as keys and report themselves as read-only. Both also answer
 * Values with the same instance, so reads through any of the interfaces reach the one wrapped
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PelsaVan.Collections.Generic
{
    #region Arrays

    [Serializable]
    public sealed class ReadOnlyVector<T>
        :ReadOnlyCollection<T>
        , IVector<T>
    {
        /// <summary>
        /// Hides the inherited static Object.Equals from editor completion while keeping its
        /// behaviour; ReferenceEquals below and the copies in the other types follow the same
        /// pattern.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }
        public ReadOnlyVector(System.Collections.Generic.IList<T> list)
            :base(list)
        {
            
        }

        public override String ToString()
        {
            // Shows only the kind and the current element count, so three items give
            // "ReadOnly[3]".
            return "ReadOnly" + "[" + this.Count + "]";
        }
        Int32 IDimension.Dim
        {
            get { return this.Count; }
        }
        TensorTypes IDimension.Type
        {
            get { return TensorTypes.EditModeReadOnly; }
        }
        IEnumerable<Int32> IKeyCollection<Int32>.Keys
        {
           // Keys are built on each call from the current Count, so a list of 4 yields 0, 1, 2, 3,
           // and later edits to the wrapped list are reflected.
           get { return Enumerable.Range(0, this.Count) ; }
        }
        IDimension<T> IKeyValueCollection<Int32,T>.Values
        {
            get { return this; }
        }
        T IKeyValueCollection<Int32, T>.this[Int32 a]
        {
            get { return this[a]; }
        }
    }
    [Serializable]
    public sealed class ReadOnlyObservableVector<T>
        :ReadOnlyObservableCollection<T>
        , IVector<T>
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean Equals(Object objA, Object objB)
        {
            return Object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static Boolean ReferenceEquals(Object objA, Object objB)
        {
            return Object.ReferenceEquals(objA, objB);
        }
        /// <summary>
        /// The given collection stays the source, so edits made through it are seen through this
        /// wrapper.
        /// </summary>
        public ReadOnlyObservableVector(ObservableCollection<T> list)
            :base(list)
        {

        }
        public override String ToString()
        {
            return "ReadOnlyObservable" + "[" + this.Count + "]";
        }
        Int32 IDimension.Dim
        {
            get { return this.Count; }
        }
        TensorTypes IDimension.Type
        {
            get { return TensorTypes.EditModeReadOnly; }
        }
        IEnumerable<Int32> IKeyCollection<Int32>.Keys
        {
            get
            {
                return Enumerable.Range(0, this.Count);
            }
        }
        IDimension<T> IKeyValueCollection<Int32, T>.Values
        {
            get { return this; }
        }
        T IKeyValueCollection<Int32, T>.this[Int32 a]
        {
            get { return this[a]; }
        }
    }
    #endregion
}
