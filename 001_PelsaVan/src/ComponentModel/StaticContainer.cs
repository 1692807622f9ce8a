/*
 * Keeps at most one spare collection of type T for each closed generic type, so callers can reuse
 * it instead of allocating. Take hands out the stored instance and empties the slot under a lock,
 * or builds a new one outside the lock. Return puts an instance back, replacing any instance
 * already held, and ignores null. Returned collections keep their contents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
namespace PelsaVan.ComponentModel
{
    public static class StaticContainer<T>
        where T :class, System.Collections.ICollection, new() 
    {
        private static T
            __container = null;

        private static readonly Object 
            lock_key = new Object();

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
        public static T Take()
        {
            lock (lock_key)
            {
                if (__container != null)
                {
                    var tmp = __container;
                    __container = null;
                    return tmp;
                }
            }
            return new T();
        }
        public static void Return(T container)
        {
            if (container != null)
                lock (lock_key)
                {
                    __container = container;
                }
        }
    }
}
