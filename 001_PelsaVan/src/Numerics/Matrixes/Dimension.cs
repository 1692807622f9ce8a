/*
 * Models the size of one matrix dimension as an object. An int converts implicitly: 1 gives the
 * shared One object, 2 to 15 give shared per-size objects, and any other value gives a new
 * DynamicConst. Constant kinds compare by kind, or by kind and size. Variable kinds compare by
 * reference and can change size, either through a delegate read on each access or through a
 * settable value. Shared objects are stored once per kind by static constructors and fetched
 * through GetStaticObject. Convert, ToConstant and Min move between kinds through ConvertCore.
 */
using System;
using System.Linq;
using System.Text;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class Dimension : PelsaVanCore.ElementValue<Dimension>, IDimension
    {
        static Dimension()
        {
        }

        /// <summary>
        /// Walks up the base types until one is visible outside the assembly. Dimension itself is
        /// public, so the loop ends there at the latest.
        /// </summary>
        internal Type GetPublicType()
        {
            Type type = this.GetType();
            while (!type.IsVisible)
                type = type.BaseType;
            return type;
        }

        /// <summary>
        /// Sizes of 0 or below fall through to DynamicConst, whose constructor clamps them, so
        /// (Dimension)(-4) has Dim 0.
        /// </summary>
        public static implicit operator Dimension(int dim)
        {
            if (dim == 1)
                return Dimension.GetStaticObject<_Dimensions._1>();
            return (NotStaticOne)dim;
        }
        private Dimension() { }
        public override string ToString() { return this.Dim.ToString(); }

        #region IDimension

        TensorTypes IDimension.Type { get { return TensorTypes.FlexibleList; } }
        #endregion

        /// <summary>
        /// The result does not depend on this. Null gives null, and a dim already of kind T is
        /// returned as is. Any other dim is converted by T's shared object.
        /// </summary>
        public T Convert<T>(Dimension dim) where T : Dimension
        {
            if (dim == null)
                return null;
            if (dim is T)
                return (T)dim;
            T result = Dimension.GetStaticObject<T>();
            return result.ConvertCore(dim) as T;
        }
        /// <summary>
        /// A constant dim is returned unchanged. Only when T is Dimension itself is a variable
        /// rebuilt from its current size through the int conversion: an EditableValue holding 7
        /// becomes the shared size-7 object, and null becomes One. Other kinds give null.
        /// </summary>
        public static T ToConstant<T>(T dim) where T : Dimension
        {
            if (dim != null && dim.IsConstant) return dim;
            if (typeof(T) == typeof(Dimension))
            {
                if (dim != null)
                    return ((Dimension)dim.Dim) as T;
                else
                    return ((Dimension)1) as T;
            }
            return null;
        }
        public static One One1 { get { return Dimension.GetStaticObject<Dimension.One>(); } }

        sealed class StaticObject<T> : StaticInstance<T> where T : Dimension
        {
            /// <summary>
            /// Only the first stored value is kept, so a later call cannot replace a shared object.
            /// </summary>
            public static void Set(T initialValue) { if (StaticInstance<T>.ItemCoreIsNull) StaticInstance<T>.ItemCore = initialValue; }
            public static T Dim { get { return StaticInstance<T>.ItemCore; } }
        }
        public static T GetStaticObject<T>() where T : Dimension
        {
            // The shared objects are stored by the static constructors of the dimension kinds
            // (One, StaticOverOne<T>); they are run here so the lookup finds the stored object.
            for (var type = typeof(T); type != typeof(Dimension); type = type.BaseType)
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            return StaticObject<T>.Dim;
        }

        /// <summary>
        /// When both are constant, the smaller Dim wins and ties go to this; sizes 3 and 5 return
        /// this converted to T. Otherwise, only when T is Dimension, a Function variable is built
        /// that recomputes the minimum of both current sizes on every read. Other kinds give null.
        /// </summary>
        public T Min<T>(T other) where T : Dimension
        {
            if (other == null)
                return this.Convert<T>(this);
            if (this.IsConstant && other.IsConstant)
                return this.Dim <= other.Dim ? this.Convert<T>(this) : other;
            if (typeof(T) == typeof(Dimension))
            {
                Func<int> dim = () => Math.Min(this.Dim, other.Dim);
                var result = NotStaticOne.Variable.FromFunction(dim);
                return this.Convert<T>(result);
            }
            return null;
        }

        public abstract class One : Dimension
        {
            static One() { StaticObject<One>.Set(new _Dimensions._1()); }
            internal One() { }

            public sealed override int Dim { get { return 1; } }
            public sealed override bool IsConstant { get { return true; } }

            /// <summary>
            /// The size of dim is ignored: any dimension converted to One becomes the shared One,
            /// which matches Equals and the type-based hash below.
            /// </summary>
            internal sealed override Dimension ConvertCore(Dimension dim) { return Dimension.GetStaticObject<One>(); }
            public sealed override bool Equals(Dimension other) { return other is One; }
            public sealed override int GetHashCode() { return typeof(One).GetHashCode(); }
        }

        public abstract partial class NotStaticOne : Dimension
        {
            public static implicit operator NotStaticOne(int dim)
            {
                switch (dim)
                {
                    case 2:
                        return Dimension.GetStaticObject<_Dimensions._2>();
                    case 3:
                        return Dimension.GetStaticObject<_Dimensions._3>();
                    case 4:
                        return Dimension.GetStaticObject<_Dimensions._4>();
                    case 5:
                        return Dimension.GetStaticObject<_Dimensions._5>();
                    case 6:
                        return Dimension.GetStaticObject<_Dimensions._6>();
                    case 7:
                        return Dimension.GetStaticObject<_Dimensions._7>();
                    case 8:
                        return Dimension.GetStaticObject<_Dimensions._8>();
                    case 9:
                        return Dimension.GetStaticObject<_Dimensions._9>();
                    case 10:
                        return Dimension.GetStaticObject<_Dimensions.A10>();
                    case 11:
                        return Dimension.GetStaticObject<_Dimensions.B11>();
                    case 12:
                        return Dimension.GetStaticObject<_Dimensions.C12>();
                    case 13:
                        return Dimension.GetStaticObject<_Dimensions.D13>();
                    case 14:
                        return Dimension.GetStaticObject<_Dimensions.E14>();
                    case 15:
                        return Dimension.GetStaticObject<_Dimensions.F15>();
                    // Values below 2 or above 15 give a fresh DynamicConst each time. This
                    // includes 1 when this conversion is called directly. Such objects still
                    // compare equal when their sizes match.
                    default:
                        return new DynamicConst(dim);
                }
            }
            private NotStaticOne() { }

            /// <summary>
            /// The counter that tells when this dimension has changed.
            /// </summary>
            protected internal abstract EditCounter GetEditCounter();

            public abstract partial class Constant : NotStaticOne
            {
                private Constant() { }
                public sealed override bool IsConstant { get { return true; } }

                public abstract partial class StaticOverOne<T> : Constant where T : StaticOverOne<T>, new()
                {
                    protected StaticOverOne() { }
                    /// <summary>
                    /// The size of dim is ignored: the result is always the shared T, whose size
                    /// comes from T's name.
                    /// </summary>
                    internal sealed override Dimension ConvertCore(Dimension dim) { return Dimension.GetStaticObject<T>() as Dimension; }

                    public sealed override int Dim { get { return __dim; } }
                    static StaticOverOne()
                    {
                        // Reads the first run of digits in T's name, or -1 when there is none. The
                        // next line raises anything below 2 to 2, so a name without digits gives
                        // size 2.
                        __dim = typeof(T).Name.AllMatchOf(@"[0-9]+").Select(m => m.Value.To<int>(null)).FirstOrDefault(-1);
                        __dim = Math.Max(2, __dim);
                        StaticObject<T>.Set(new T());
                    }

                    protected internal sealed override EditCounter GetEditCounter() { return EditCounter.NullCounter; }
                    /// <summary>
                    /// All objects of kind T are equal and hash by type, since the kind fixes their
                    /// size.
                    /// </summary>
                    public sealed override bool Equals(Dimension other) { return other is T; }
                    public sealed override int GetHashCode() { return typeof(T).GetHashCode(); }
                }
                public abstract partial class Dynamic<T> : Constant where T: Dynamic<T>
                {
                    /// <summary>
                    /// Negative sizes clamp to 0, and the default size is 3.
                    /// </summary>
                    protected Dynamic(int dim = 3) { this._dim = Math.Max(0, dim); }
                    internal sealed override Dimension ConvertCore(Dimension dim)
                    {
                        // A dimension of another kind is copied at its current size through
                        // FromInt, so later changes to a variable source are not followed.
                        if (dim == null || dim is T) return dim;
                        return this.FromInt(dim.Dim) as Dimension;
                    }

                    public sealed override int Dim { get { return _dim; } }

                    /// <summary>
                    /// Equal only to the same kind with the same size. The hash mixes type and size
                    /// to match.
                    /// </summary>
                    public sealed override bool Equals(Dimension other) { return other is T && other.Dim == this.Dim; }
                    public sealed override int GetHashCode() { return typeof(T).GetHashCode() ^ this.Dim.GetHashCode(); }
                }
            }

            public abstract partial class Variable : NotStaticOne
            {
                internal Variable() { this._index = _indexing++; }

                public sealed override bool IsConstant { get { return false; } }

                /// <summary>
                /// A variable is equal only to itself. Its hash comes from the per-instance index,
                /// so changing its size never changes equality or hash.
                /// </summary>
                public sealed override bool Equals(Dimension other) { return object.ReferenceEquals(this, other); }
                public sealed override int GetHashCode() { return this._index.GetHashCode(); }

                internal sealed override Dimension ConvertCore(Dimension dim)
                {
                    // Null and variables pass through unchanged. A constant becomes a new
                    // EditableValue holding its current size, so size 4 gives an editable 4.
                    if (dim == null || dim is Variable) return dim;
                    return new EditableValue(dim.Dim);
                }

                sealed partial class Function : Variable
                {
                    public Function(Func<int> dim)
                    {
                        Checker.ArgumentNotNull(dim, 1);
                        this._dim_func = dim;
                    }

                    /// <summary>
                    /// The delegate runs on every read, and negative results are clamped, so -2
                    /// reads as 0.
                    /// </summary>
                    public sealed override int Dim { get { return Math.Max(0, this._dim_func()); } }

                    protected internal sealed override EditCounter GetEditCounter() { return EditCounter.NullCounter; }
                }
                public static Variable FromFunction(Func<int> dim) { return new Function(dim); }
                public static EditableValue FromValue(int dim) { return new EditableValue(dim); }
                public sealed partial class EditableValue : Variable, IEditableValue<int>
                {
                    public EditableValue() : this(2) { }
                    /// <summary>
                    /// Sizes below 0 clamp to 0, both here and in the Value setter, so setting
                    /// Value to -5 stores 0.
                    /// </summary>
                    public EditableValue(int dim) { this._dim = Math.Max(0, dim); }

                    public int Value { get { return _dim; } set { this._dim = Math.Max(0, value); } }
                    public sealed override int Dim { get { return _dim; } }
                    protected internal sealed override EditCounter GetEditCounter() { return EditCounter.NullCounter; }
                }
            }
        }

        /// <summary>
        /// The concrete Dynamic kind, used for sizes outside the shared range. FromInt lets
        /// ConvertCore build new instances of it.
        /// </summary>
        public sealed class DynamicConst : NotStaticOne.Constant.Dynamic<DynamicConst>
        {
            public DynamicConst(int dim) : base(dim) { }
            protected internal sealed override EditCounter GetEditCounter() { return EditCounter.NullCounter; }
            protected sealed override DynamicConst FromInt(int dim) { return new DynamicConst(dim); }
        }
    }

    partial class Dimension
    {
        /// <summary>
        /// The size of this dimension.
        /// </summary>
        public abstract int Dim { get; }

        /// <summary>
        /// True when the size never changes.
        /// </summary>
        public abstract bool IsConstant { get; }

        /// <summary>
        /// Converts another dimension to this dimension's kind.
        /// </summary>
        internal abstract Dimension ConvertCore(Dimension dim);

        partial class NotStaticOne
        {
            partial class Constant
            {
                partial class StaticOverOne<T>
                {
                    /// <summary>
                    /// The field is static in a generic class, so each StaticOverOne kind keeps its
                    /// own size.
                    /// </summary>
                    private static readonly int __dim;
                }

                partial class Dynamic<T>
                {
                    private readonly int _dim;

                    /// <summary>
                    /// A dimension of this kind with the given size.
                    /// </summary>
                    protected abstract T FromInt(int dim);
                }
            }

            partial class Variable
            {
                /// <summary>
                /// One counter serves all variables and is advanced by each Variable constructor to
                /// give every instance its index.
                /// </summary>
                private static int _indexing;
                private readonly int _index;

                partial class Function
                {
                    private readonly Func<int> _dim_func;
                }

                partial class EditableValue
                {
                    private int _dim;
                }
            }
        }
    }
}
