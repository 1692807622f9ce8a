/*
 * Pairs an element with a two-part matrix index and lets the pair convert to and from key-value
 * pairs, tuples and bare elements. A bare element gets index (-1,-1), and IsValid defers to the
 * index. Equality compares the index with == and the element with Object.Equals. The hash uses
 * only the index, so equal values always share a hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using PelsaVan.Numerics.Matrixes;
namespace PelsaVan.Collections.Generic
{
    /// <summary>
    /// 多重索引类型
    /// </summary>
    [Serializable]
    public struct Indexed2<T>
    {
        private readonly Indexes2 _index_inc;
        private readonly T _element;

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
        #region Properties
        public Indexes2 Index
        {
            get { return this._index_inc; }
        }

        public T Element
        {
            get { return this._element; }
        }
        #endregion
        #region Constructor
        public Indexed2(Indexes2 index, T element)
        {
            this._index_inc = index;
            this._element = element;
        }
        public Indexed2(Int32 i, Int32 j, T element)
        {
            // Chains to the Indexes2 constructor by assigning to this, which a struct allows.
            this = new Indexed2<T>(new Indexes2(i, j), element);
        }
        #endregion

        public Boolean IsValid { get { return this.Index.IsValid; } }



        public KeyValuePair<Indexes2, T> ToKeyValue()
            {
                return TypeInference.KeyValuePair(this.Index, this.Element);
            }

        public static implicit operator Indexed2<T>(T element)
        {
            // No position is given, so both parts of the index are set to -1.
            return new Indexed2<T>(new Indexes2(-1,-1), element);
        }
        public static implicit operator Indexed2<T>(KeyValuePair<Indexes2, T> pair)
        {
            return new Indexed2<T>(pair.Key, pair.Value);
        }
        public static implicit operator Indexed2<T>(Tuple<Indexes2, T> pair)
        {
            return new Indexed2<T>(pair.Item1, pair.Item2);
        }

        public static explicit operator KeyValuePair<Indexes2, T>(Indexed2<T> value)
        {
            return value.ToKeyValue();
        }

        public static bool operator ==(Indexed2<T> left, Indexed2<T> right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Indexed2<T> left, Indexed2<T> right)
        {
            return !left.Equals(right);
        }

        public Boolean Equals(Indexed2<T> other)
        {
            return this.Index == other.Index && Object.Equals(this.Element, other.Element);
        }

        public override Boolean Equals(Object other)
        {
            // The exact type check means a boxed value of another instantiation, such as
            // Indexed2<Object> against Indexed2<String>, never compares equal.
            if (other == null || other.GetType() != typeof(Indexed2<T>))
            {
                return false;
            }
            return this.Equals((Indexed2<T>)other);
        }
        
        public override Int32 GetHashCode()
        {
            // Only the index is hashed, so the element may be null. Two values with the same index
            // but different elements share a hash yet stay unequal.
            return this.Index.GetHashCode();
        }

        public override string ToString()
        {
            // Formats as index, colon, element, and writes "null" when the element is null.
            var r = this.Index.ToString() + ":" + (this.Element == null ? "null":this.Element.ToString());
            return r;
        }
    }
}
