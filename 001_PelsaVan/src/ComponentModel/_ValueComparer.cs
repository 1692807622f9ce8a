/*
 * Two abstract comparer bases each let a derived class supply one delegate and derive the other
 * operations from it. ValueComparerCore<T> takes an ordering and answers Compare directly,
 * equality through CompareEquals and a constant hash. ValueEqualityComparerCore<T> takes an
 * equality test and answers Equals directly, ordering through ValueConvertingExtensions.Compare
 * and hashes from the value itself. ValueComparerComposite<T> adapts any IComparer<T> to the first
 * base, and both bases hide the inherited static Equals and ReferenceEquals and seal instance
 * Equals and GetHashCode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace PelsaVan.ComponentModel
{
    /// <summary> 表示一个值比较器的类。
    /// 该类是一个抽象类，因此它的派生类可以用来表示一些常用的类型的比较器。
    /// </summary> <typeparam name="T"> 要比较的类型。 </typeparam>
    [Serializable]
    public abstract class ValueComparerCore<T> : Comparer<T>,
                                                 IEqualityComparer<T>,
                                                 IEqualityComparer
    {
        /// <summary>
        /// 可重写一个比较委托类型用于派生类使用。
        /// </summary>
        protected abstract Comparison<T> ComparisonCore { get; }
        /// <summary>
        /// EditorBrowsable Never keeps this static overload out of editor completion; it only
        /// forwards to object.Equals.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
        /// <summary>
        /// Sealed so derived comparers cannot change how comparer instances themselves are compared
        /// or hashed.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Exposes the same delegate to code in this assembly.
        /// </summary>
        internal Comparison<T> Comparison { get { return this.ComparisonCore; } }

        public override int Compare(T x, T y)
        {
            return ComparisonCore(x, y);
        }

        /// <summary>
        /// Equality is derived from the ordering through CompareEquals, so overriding
        /// ComparisonCore changes both Compare and Equals.
        /// </summary>
        public virtual bool Equals(T x, T y)
        {
            return ValueConvertingExtensions.CompareEquals(ComparisonCore, x, y);
        }

        /// <summary>
        /// Equality comes from the ordering, which may call values equal that the type's own hash
        /// tells apart, so one shared hash is returned; overrides must keep it consistent with
        /// Equals(T,T).
        /// </summary>
        public virtual int GetHashCode(T obj)
        {
            return 0;
        }

        /// <summary>
        /// Casting object to T means a null argument throws when T is a value type, and a value of
        /// another type throws InvalidCastException.
        /// </summary>
        bool IEqualityComparer.Equals(object x, object y)
        {
            return Equals((T)x, (T)y);
        }

        int IEqualityComparer.GetHashCode(object obj)
        {
            return GetHashCode((T)obj);
        }
    }

    [Serializable]
    internal sealed class ValueComparerComposite<T> : ValueComparerCore<T>,
                                                      IComposite<IComparer<T>>
    {
        private readonly IComparer<T> _comparer;

        /// <summary>
        /// The wrapped comparer is required and fixed for the life of the instance.
        /// </summary>
        public ValueComparerComposite(IComparer<T> comparer)
        {
            Checker.ArgumentNotNull(comparer);

            _comparer = comparer;
        }

        /// <summary>
        /// Returns a delegate bound to the wrapped comparer's Compare, so the inherited Equals also
        /// follows that comparer.
        /// </summary>
        protected sealed override Comparison<T> ComparisonCore
        {
            get { return _comparer.Compare; }
        }

        /// <summary>
        /// Calls the wrapped comparer directly, with the same result as going through
        /// ComparisonCore.
        /// </summary>
        public sealed override int Compare(T x, T y)
        {
            return _comparer.Compare(x, y);
        }

        public IComparer<T> CompositeBase { get { return _comparer; } }
    }

    /// <summary> 表示一个通用比较操作的类。
    /// 该类是一个抽象类，因此它的派生类可以用来表示一些常用的对象比较器。
    /// </summary> <typeparam name="T"> 要进行比较的类型。 </typeparam>
    [Serializable]
    public abstract partial class ValueEqualityComparerCore<T> : EqualityComparer<T>, IComparer<T>, IComparer
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB)
        {
            return object.Equals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB)
        {
            return object.ReferenceEquals(objA, objB);
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected abstract EqualityComparison<T> ComparisonCore { get; }

        internal EqualityComparison<T> Comparison { get { return this.ComparisonCore; } }

        public override bool Equals(T x, T y)
        {
            return ComparisonCore(x, y);
        }

        /// <summary>
        /// Null hashes to 0 and other values use their own GetHashCode, so a ComparisonCore that
        /// calls two values equal must also give them equal hashes for hashed collections to find
        /// them.
        /// </summary>
        public override int GetHashCode(T obj)
        {
            return obj?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Ordering is derived from the equality delegate by ValueConvertingExtensions.Compare.
        /// </summary>
        public virtual int Compare(T x, T y)
        {
            return ValueConvertingExtensions.Compare(ComparisonCore, x, y);
        }

        /// <summary>
        /// The same casting rules as the typed entry points apply: null throws for a value-type T
        /// and a foreign type throws InvalidCastException.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            return Compare((T)x, (T)y);
        }
    }
}
