/*
 * Builds scalar, vector, transposed-vector, square and general matrix objects from a one-shot
 * configuration: element getters and setters, a value-reference type, an assign function and
 * optional backing data. Callers set a getter or setter of any shape (matrix, vector or scalar).
 * The property getters then adapt it to the missing shapes and cache the adapter in the matching
 * field. Each public Create or CreateAssignable overload resolves its two sizes to a shape, calls
 * a virtual Impl method that picks a concrete class, and runs ClearArguments in a finally block.
 * So every call consumes the configuration, whether it returns or throws. The nested
 * OperationInfoMatrix classes register an instance per matrix type through their static
 * constructors.
 */
using System;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Matrixes
{
    public partial class MatrixCreator<T> :
        ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// Handed to every object built; read through the EditCounter property, which supplies a
        /// fallback while this is null.
        /// </summary>
        private EditCounter _edit_counter;
        /// <summary>
        /// Checked with Checker.ArgumentNotNull whenever Type is ValueReferenceType.Cache, where it
        /// is the only source the array-functional classes receive. The functional classes built by
        /// Create also get it, while the CreateAssignable paths pass null.
        /// </summary>
        private Func<IEditableMatrix<T>, Func<int>> _assign_function;
        /// <summary>
        /// The three getters and three setters are alternatives within each family: setting one is
        /// enough, because the property getters adapt it to the other two shapes and store the
        /// adapter back in these fields.
        /// </summary>
        private Func<int, int, T> _getter;
        private Func<int, T> _getter_vector;
        private Func<T> _getter_scalar;
        private Action<int, int, T> _setter;
        private Action<int, T> _setter_vector;
        private Action<T> _setter_scalar;
        /// <summary>
        /// Chooses the path in the Create Impl methods: Cache builds array-functional objects from
        /// AssignFunction, and any other value builds delegate-backed objects that also receive
        /// this value. The CreateAssignable Impl methods never branch on it.
        /// </summary>
        private ValueReferenceType _type;
        /// <summary>
        /// Initial contents for the array-backed objects built by CreateAssignable, used only when
        /// its runtime type fits the shape: exactly T for a scalar, a T[] of matching length for a
        /// vector, or a T[,] matching both sizes. The Create overloads never read it.
        /// </summary>
        private object _data;

        /// <summary>
        /// True only when a matrix getter was set or already derived by reading Getter, so reading
        /// a derived property can turn this flag on.
        /// </summary>
        public bool GetterOfMatrixIsDefined
        {
            get { return _getter != null; }
        }

        public bool GetterOfVectorIsDefined
        {
            get { return _getter_vector != null; }
        }

        public bool GetterOfScalarIsDefined
        {
            get { return _getter_scalar != null; }
        }

        public EditCounter EditCounter
        {
            // With no counter stored, each read calls EditCounter.Create() and does not keep the
            // result, so each object built without a counter set receives the result of its own
            // Create() call.
            get { return _edit_counter ?? EditCounter.Create(); }
            set { _edit_counter = value; }
        }

        public Func<IEditableMatrix<T>, Func<int>> AssignFunction
        {
            get { return _assign_function; }
            set { _assign_function = value; }
        }

        public Func<int, int, T> Getter
        {
            // Derives a matrix getter lazily. A vector getter is read at the larger index, so (3,
            // 0) and (0, 3) both read element 3, which serves column and row vectors alike. A
            // scalar getter ignores both indices, and the vector getter takes priority when both
            // exist. The adapter stays in _getter until replaced or cleared by ClearArguments.
            get
            {
                if (_getter == null)
                {
                    if (_getter_vector != null)
                    {
                        // Copying the field into a local makes the lambda capture the current
                        // delegate, so later assignments to _getter_vector do not change the
                        // adapter.
                        var getter = _getter_vector;
                        _getter = (i, j) => getter(Math.Max(i, j));
                    }
                    else if (_getter_scalar != null)
                    {
                        var getter = _getter_scalar;
                        _getter = (i, j) => getter();
                    }
                }

                return _getter;
            }
            set
            { _getter = value; }
        }
        
        public Func<int, T> GetterOfVector
        {
            // Prefers the matrix getter over the scalar one; a scalar getter gives the same value
            // for every index. Returns null when none of the three getters is set, which the Impl
            // methods check.
            get
            {
                if (_getter_vector == null)
                {
                    if (_getter != null)
                    {
                        var getter = _getter;
                        // A matrix getter serves a vector by reading column 0. Example: element 4
                        // reads getter(4, 0). Transposed vectors read along row 0 instead (see
                        // CreateVecTrsImpl).
                        _getter_vector = i => getter(i, 0);
                    }
                    else if (_getter_scalar != null)
                    {
                        var getter = _getter_scalar;
                        _getter_vector = i => getter();
                    }
                }

                return _getter_vector;
            }
            set
            { _getter_vector = value; }
        }
        
        public Func<T> GetterOfScalar
        {
            // A scalar is read from element (0, 0) of a matrix getter or element 0 of a vector
            // getter, with the matrix getter preferred.
            get
            {
                if (_getter_scalar == null)
                {
                    if (_getter != null)
                    {
                        var getter = _getter;
                        _getter_scalar = () => getter(0, 0);
                    }
                    else if (_getter_vector != null)
                    {
                        var getter = _getter_vector;
                        _getter_scalar = () => getter(0);
                    }
                }

                return _getter_scalar;
            }
            set
            { _getter_scalar = value; }
        }
        
        public Action<int, int, T> Setter
        {
            // Mirrors Getter for writes. A write at (i, j) goes to vector index Math.Max(i, j), so
            // (0, 5, v) sets element 5, and a scalar setter ignores the indices and stores v. Null
            // means no setter of any shape, which leads Create to build a read-only object.
            get
            {
                if (_setter == null)
                {
                    if (_setter_vector != null)
                    {
                        var setter = _setter_vector;
                        _setter = (i, j, v) => setter(Math.Max(i, j), v);
                    }
                    else if (_setter_scalar != null)
                    {
                        var setter = _setter_scalar;
                        _setter = (i, j, v) => setter(v);
                    }
                }

                return _setter;
            }
            set
            { _setter = value; }
        }
        
        public Action<int, T> SetterOfVector
        {
            // A matrix setter is written down column 0, so element 2 becomes setter(2, 0, v). A
            // scalar setter stores v whatever the index.
            get
            {
                if (_setter_vector == null)
                {
                    if (_setter != null)
                    {
                        var setter = _setter;
                        _setter_vector = (i, v) => setter(i, 0, v);
                    }
                    else if (_setter_scalar != null)
                    {
                        var setter = _setter_scalar;
                        _setter_vector = (i, v) => setter(v);
                    }
                }

                return _setter_vector;
            }
            set
            { _setter_vector = value; }
        }
        
        public Action<T> SetterOfScalar
        {
            // A scalar write goes to (0, 0) of a matrix setter or index 0 of a vector setter, with
            // the matrix setter preferred.
            get
            {
                if (_setter_scalar == null)
                {
                    if (_setter != null)
                    {
                        var setter = _setter;
                        _setter_scalar = v => setter(0, 0, v);
                    }
                    else if (_setter_vector != null)
                    {
                        var setter = _setter_vector;
                        _setter_scalar = v => setter(0, v);
                    }
                }

                return _setter_scalar;
            }
            set
            { _setter_scalar = value; }
        }
        
        public ValueReferenceType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public object Data
        {
            get { return _data; }
            set { _data = value; }
        }

        /// <summary>
        /// Resets every field to its constructed state, including cached adapters. The public
        /// creation overloads call it in finally blocks, so a creator has to be reconfigured before
        /// each object it builds.
        /// </summary>
        public void ClearArguments()
        {
            _edit_counter = null;
            _assign_function = null;
            _getter = null;
            _getter_vector = null;
            _getter_scalar = null;
            _setter = null;
            _setter_vector = null;
            _setter_scalar = null;
            _type = ValueReferenceType.Undefined;
            _data = null;
        }
        
        public override string ToString()
        {
            return ToTypeString();
        }

        /// <summary>
        /// Both ints go through the implicit conversion to Dimension; the Dimension overload then
        /// chooses the shape.
        /// </summary>
        public Matrix<T> Create(int i, int j)
        {
            Dimension di = i;
            Dimension dj = j;

            return Create(di, dj);
        }

        /// <summary>
        /// A null size becomes 1. Each side is classed by runtime type: a NotStaticOne selects a
        /// vector or matrix side, and anything else is cast to Dimension.One. A failed cast yields
        /// null, which the shape overload replaces with One1. One on both sides gives a scalar, (n,
        /// One) a vector, (One, n) a transposed vector, and (n, m) a square or general matrix, all
        /// returned as Matrix&lt;T&gt;.
        /// </summary>
        public Matrix<T> Create(Dimension i, Dimension j)
        {
            i = i ?? 1;
            j = j ?? 1;
            
            var ni = i as Dimension.NotStaticOne;
            var nj = j as Dimension.NotStaticOne;

            if (ni != null)
            {
                if (nj != null)
                { return Create(ni, nj); }
                else
                {
                    var oj = j as Dimension.One;
                    
                    return Create(ni, oj);
                }
            }
            else
            {
                var oi = i as Dimension.One;
                
                if (nj != null)
                {
                    return Create(oi, nj);
                }
                else
                {
                    var oj = j as Dimension.One;
                    
                    return Create(oi, oj);
                }
            }
        }

        /// <summary>
        /// Null sizes default to Dimension.One1; ClearArguments runs afterwards even if
        /// CreateScalarImpl throws.
        /// </summary>
        public Matrix<T>.Scalar Create(Dimension.One i, Dimension.One j)
        {
            try
            {
                i = i ?? Dimension.One1;
                j = j ?? Dimension.One1;

                return CreateScalarImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        /// <summary>
        /// A null size is replaced with the object Dimension.GetStaticObject returns for TDI, and a
        /// null column size with One1.
        /// </summary>
        public Matrix<T>.Vector.Dim<TDI> Create<TDI>(TDI i, Dimension.One j) where TDI : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.GetStaticObject<TDI>();
                j = j ?? Dimension.One1;

                return CreateVectorImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        public Matrix<T>.VecTrs.Dim<TDJ> Create<TDJ>(Dimension.One i, TDJ j) where TDJ : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.One1;
                j = j ?? Dimension.GetStaticObject<TDJ>();

                return CreateVecTrsImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        /// <summary>
        /// When the sizes compare equal, a square matrix is tried first with j cast to TDI, then
        /// with i cast to TDJ. The square result is kept only if it is also a Generl.Dim&lt;TDI,
        /// TDJ&gt;. For example, if TDI and TDJ are the same type and the sizes are equal, the
        /// first cast succeeds and that square object is returned.
        /// </summary>
        public Matrix<T>.Generl.Dim<TDI, TDJ> Create<TDI, TDJ>(TDI i, TDJ j)
            where TDI : Dimension.NotStaticOne
            where TDJ : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.GetStaticObject<TDI>();
                j = j ?? Dimension.GetStaticObject<TDJ>();

                if (i.Equals(j))
                {
                    var ji = j as TDI;

                    if (ji != null)
                    {
                        var ret = CreateSquareImpl(i, ji) as Matrix<T>.Generl.Dim<TDI, TDJ>;

                        if (ret != null)
                        { return ret; }
                    }

                    var ii = i as TDJ;

                    if (ii != null)
                    {
                        var ret = CreateSquareImpl(ii, j) as Matrix<T>.Generl.Dim<TDI, TDJ>;

                        if (ret != null)
                        { return ret; }
                    }
                }

                // Reached when the sizes differ, or when neither square attempt produced the
                // requested type.
                return CreateGenerlImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }
        
        /// <summary>
        /// Equality of the two sizes is checked with Checker.ArgumentTrue before null sizes are
        /// replaced; building then goes through CreateSquareImpl.
        /// </summary>
        public Matrix<T>.Generl.Square<TDI> CreateSquare<TDI>(TDI i, TDI j)
            where TDI : Dimension.NotStaticOne
        {
            Checker.ArgumentTrue(i.Equals(j));

            try
            {
                i = i ?? Dimension.GetStaticObject<TDI>();
                j = j ?? Dimension.GetStaticObject<TDI>();

                return CreateSquareImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }
        
        /// <summary>
        /// With Type Cache, AssignFunction is checked and the scalar is array-functional. Otherwise
        /// a scalar getter is required, derived from a matrix or vector getter if needed, and a
        /// resolvable setter selects the assignable class over the read-only one. Unlike the larger
        /// shapes, neither functional scalar class receives AssignFunction.
        /// </summary>
        protected virtual Matrix<T>.Scalar CreateScalarImpl(Dimension.One i, Dimension.One j)
        {
            if (Type == ValueReferenceType.Cache)
            {
                Checker.ArgumentNotNull(AssignFunction);

                return new _ArrayFunctionalScalar<T>(i, j, EditCounter, AssignFunction);
            }
            else
            {
                var getter = GetterOfScalar;
                var setter = SetterOfScalar;

                Checker.ArgumentNotNull(getter);

                if (setter != null)
                {
                    return new _FunctionalAssignableScalar<T>(i, j, EditCounter, getter, setter, this.Type);
                }
                else
                {
                    return new _FunctionalScalar<T>(i, j, EditCounter, getter, this.Type);
                }
            }
        }

        /// <summary>
        /// Same decision as for scalars, using the vector getter and setter. Both functional vector
        /// classes also receive AssignFunction, which may be null outside the Cache path.
        /// </summary>
        protected virtual Matrix<T>.Vector.Dim<TDI> CreateVectorImpl<TDI>(TDI i, Dimension.One j) where TDI : Dimension.NotStaticOne
        {
            if (Type == ValueReferenceType.Cache)
            {
                Checker.ArgumentNotNull(AssignFunction);

                return new _ArrayFunctionalVector<T, TDI>(i, j, EditCounter, AssignFunction);
            }
            else
            {
                var getter = GetterOfVector;
                var setter = SetterOfVector;

                Checker.ArgumentNotNull(getter);

                if (setter != null)
                {
                    return new _FunctionalAssignableVector<T, TDI>(i, j, EditCounter, getter, setter, this.Type, this.AssignFunction);
                }
                else
                {
                    return new _FunctionalVector<T, TDI>(i, j, EditCounter, getter, this.Type, this.AssignFunction);
                }
            }
        }

        protected virtual Matrix<T>.VecTrs.Dim<TDJ> CreateVecTrsImpl<TDJ>(Dimension.One i, TDJ j) where TDJ : Dimension.NotStaticOne
        {
            if (Type == ValueReferenceType.Cache)
            {
                Checker.ArgumentNotNull(AssignFunction);

                return new _ArrayFunctionalVecTrs<T, TDJ>(i, j, EditCounter, AssignFunction);
            }
            else
            {
                // A matrix accessor serves a row vector along row 0, not down column 0.
                if (_getter_vector == null && _getter != null) { var g = _getter; _getter_vector = j2 => g(0, j2); }
                if (_setter_vector == null && _setter != null) { var st = _setter; _setter_vector = (j2, v) => st(0, j2, v); }
                // The two statements above must run before GetterOfVector and SetterOfVector are
                // read. Those properties would otherwise store column-0 adapters in the same
                // fields, and the null checks would then skip. With a matrix getter g, row element
                // 2 is read as g(0, 2).
                var getter = GetterOfVector;
                var setter = SetterOfVector;

                Checker.ArgumentNotNull(getter);

                if (setter != null)
                {
                    return new _FunctionalAssignableVecTrs<T, TDJ>(i, j, EditCounter, getter, setter, this.Type, this.AssignFunction);
                }
                else
                {
                    return new _FunctionalVecTrs<T, TDJ>(i, j, EditCounter, getter, this.Type, this.AssignFunction);
                }
            }
        }

        /// <summary>
        /// Works from the matrix Getter and Setter, so vector accessors are reached through the
        /// Math.Max adapter and scalar accessors ignore the indices.
        /// </summary>
        protected virtual Matrix<T>.Generl.Square<TDI> CreateSquareImpl<TDI>(TDI i, TDI j) where TDI : Dimension.NotStaticOne
        {
            if (Type == ValueReferenceType.Cache)
            {
                Checker.ArgumentNotNull(AssignFunction);

                return new _ArrayFunctionalSquare<T, TDI>(i, j, EditCounter, AssignFunction);
            }
            else
            {
                var getter = Getter;
                var setter = Setter;

                Checker.ArgumentNotNull(getter);

                if (setter != null)
                {
                    return new _FunctionalAssignableSquare<T, TDI>(i, j, EditCounter, getter, setter, this.Type, this.AssignFunction);
                }
                else
                {
                    return new _FunctionalSquare<T, TDI>(i, j, EditCounter, getter, this.Type, this.AssignFunction);
                }
            }
        }

        /// <summary>
        /// Same branching as CreateSquareImpl, producing the general matrix classes for two
        /// distinct dimension types.
        /// </summary>
        protected virtual Matrix<T>.Generl.Dim<TDI, TDJ> CreateGenerlImpl<TDI, TDJ>(TDI i, TDJ j) 
            where TDI : Dimension.NotStaticOne 
            where TDJ : Dimension.NotStaticOne
        {
            if (Type == ValueReferenceType.Cache)
            {
                Checker.ArgumentNotNull(AssignFunction);

                return new _ArrayFunctionalMatrix<T, TDI, TDJ>(i, j, EditCounter, AssignFunction);
            }
            else
            {
                var getter = Getter;
                var setter = Setter;

                Checker.ArgumentNotNull(getter);

                if (setter != null)
                {
                    return new _FunctionalAssignableMatrix<T, TDI, TDJ>(i, j, EditCounter, getter, setter, this.Type, this.AssignFunction);
                }
                else
                {
                    return new _FunctionalMatrix<T, TDI, TDJ>(i, j, EditCounter, getter, this.Type, this.AssignFunction);
                }
            }
        }

        
        /// <summary>
        /// The ints become Dimension values by implicit conversion before dispatch.
        /// </summary>
        public IAssignableMatrix<T> CreateAssignable(int i, int j)
        {
            Dimension di = i;
            Dimension dj = j;

            return CreateAssignable(di, dj);
        }

        /// <summary>
        /// Applies the same null-to-1 rule and runtime-type dispatch as Create(Dimension,
        /// Dimension), but routes to the CreateAssignable overloads and returns the result as
        /// IAssignableMatrix&lt;T&gt;.
        /// </summary>
        public IAssignableMatrix<T> CreateAssignable(Dimension i, Dimension j)
        {
            i = i ?? 1;
            j = j ?? 1;

            var ni = i as Dimension.NotStaticOne;
            var nj = j as Dimension.NotStaticOne;

            if (ni != null)
            {
                if (nj != null)
                { return CreateAssignable(ni, nj); }
                else
                {
                    var oj = j as Dimension.One;

                    return CreateAssignable(ni, oj);
                }
            }
            else
            {
                var oi = i as Dimension.One;

                if (nj != null)
                {
                    return CreateAssignable(oi, nj);
                }
                else
                {
                    var oj = j as Dimension.One;

                    return CreateAssignable(oi, oj);
                }
            }
        }

        /// <summary>
        /// Like every CreateAssignable overload, it replaces null sizes and then clears the
        /// configuration in finally, whatever the Impl method does.
        /// </summary>
        public AssignableScalar<T> CreateAssignable(Dimension.One i, Dimension.One j)
        {
            try
            {
                i = i ?? Dimension.One1;
                j = j ?? Dimension.One1;

                return CreateAssignableScalarImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        public AssignableVector<T, TDI> CreateAssignable<TDI>(TDI i, Dimension.One j) where TDI : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.GetStaticObject<TDI>();
                j = j ?? Dimension.One1;

                return CreateAssignableVectorImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        public AssignableVecTrs<T, TDJ> CreateAssignable<TDJ>(Dimension.One i, TDJ j) where TDJ : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.One1;
                j = j ?? Dimension.GetStaticObject<TDJ>();

                return CreateAssignableVecTrsImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        /// <summary>
        /// Same square-first rule as Create&lt;TDI, TDJ&gt;; a square result is kept only if it is
        /// an AssignableMatrix&lt;T, TDI, TDJ&gt;, otherwise a general one is built.
        /// </summary>
        public AssignableMatrix<T, TDI, TDJ> CreateAssignable<TDI, TDJ>(TDI i, TDJ j) 
            where TDI : Dimension.NotStaticOne
            where TDJ : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.GetStaticObject<TDI>();
                j = j ?? Dimension.GetStaticObject<TDJ>();

                if (i.Equals(j))
                {
                    var ji = j as TDI;

                    if (ji != null)
                    {
                        var ret = CreateAssignableSquareImpl(i, ji) as AssignableMatrix<T, TDI, TDJ>;

                        if (ret != null)
                        { return ret; }
                    }

                    var ii = i as TDJ;

                    if (ii != null)
                    {
                        var ret = CreateAssignableSquareImpl(ii, j) as AssignableMatrix<T, TDI, TDJ>;

                        if (ret != null)
                        { return ret; }
                    }
                }

                return CreateAssignableGenerlImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }

        /// <summary>
        /// Substitutes null sizes through GetStaticObject and builds through
        /// CreateAssignableSquareImpl, clearing arguments afterwards.
        /// </summary>
        public AssignableSquare<T, TDI> CreateAssignableSquare<TDI>(TDI i, TDI j) where TDI : Dimension.NotStaticOne
        {
            try
            {
                i = i ?? Dimension.GetStaticObject<TDI>();
                j = j ?? Dimension.GetStaticObject<TDI>();

                return CreateAssignableSquareImpl(i, j);
            }
            finally
            {
                ClearArguments();
            }
        }
        
        /// <summary>
        /// Uses delegates only when both a getter and a setter resolve. A getter alone is set aside
        /// and an array scalar is built instead. Type plays no part in this choice.
        /// </summary>
        protected virtual AssignableScalar<T> CreateAssignableScalarImpl(Dimension.One i, Dimension.One j)
        {
            var getter = GetterOfScalar;
            var setter = SetterOfScalar;

            if (getter != null && setter != null)
            {
                return new _FunctionalAssignableScalar<T>(i, j, EditCounter, getter, setter, this.Type);
            }
            else
            {
                var ret = new _ArrayScalar<T>(i, j, EditCounter);

                // The runtime type must equal T exactly: with T double, a boxed int 5 or an
                // instance of a subclass of T is skipped, and nothing is written into the new
                // scalar.
                if (_data != null && _data.GetType() == typeof(T))
                {
                    ret[0, 0] = (T)_data;
                }

                return ret;
            }
        }

        /// <summary>
        /// The functional branch passes null where the Create path passes AssignFunction. The array
        /// branch reads _data only when the delegates do not both resolve.
        /// </summary>
        protected virtual AssignableVector<T, TDI> CreateAssignableVectorImpl<TDI>(TDI i, Dimension.One j) where TDI : Dimension.NotStaticOne
        {
            var getter = GetterOfVector;
            var setter = SetterOfVector;

            if (getter != null && setter != null)
            {
                return new _FunctionalAssignableVector<T, TDI>(i, j, EditCounter, getter, setter, this.Type, null);
            }
            else
            {                
                var data = _data as T[];

                // Only an array whose length equals the row count is handed over. For i.Dim of 4,
                // a four-element T[] is used, while a three-element array or any non-array object
                // is dropped and null is passed.
                if (data != null && data.Length == i.Dim)
                {
                    return new _ArrayVector<T, TDI>(i, j, EditCounter, data);
                }
                else
                {
                    return new _ArrayVector<T, TDI>(i, j, EditCounter, null);
                }
            }
        }

        /// <summary>
        /// Resolves its accessors through GetterOfVector and SetterOfVector, then falls back to an
        /// array-backed row vector as the column-vector method does.
        /// </summary>
        protected virtual AssignableVecTrs<T, TDJ> CreateAssignableVecTrsImpl<TDJ>(Dimension.One i, TDJ j) where TDJ : Dimension.NotStaticOne
        {
            var getter = GetterOfVector;
            var setter = SetterOfVector;

            if (getter != null && setter != null)
            {
                return new _FunctionalAssignableVecTrs<T, TDJ>(i, j, EditCounter, getter, setter, this.Type, null);
            }
            else
            {                
                var data = _data as T[];

                // The array length is compared with the column count j.Dim, since this shape has
                // one row.
                if (data != null && data.Length == j.Dim)
                {
                    return new _ArrayVecTrs<T, TDJ>(i, j, EditCounter, data);
                }
                else
                {
                    return new _ArrayVecTrs<T, TDJ>(i, j, EditCounter, null);
                }
            }
        }

        protected virtual AssignableSquare<T, TDI> CreateAssignableSquareImpl<TDI>(TDI i, TDI j) where TDI : Dimension.NotStaticOne
        {
            var getter = Getter;
            var setter = Setter;

            if (getter != null && setter != null)
            {
                return new _FunctionalAssignableSquare<T, TDI>(i, j, EditCounter, getter, setter, this.Type, null);
            }
            else
            {
                var data = _data as T[,];

                // DimI and DimJ of the array must match the two sizes. For size 3, a 3 by 3 array
                // is used, and a 3 by 4 array or a jagged or one-dimensional array is replaced
                // with null.
                if (data != null 
                    && data.DimI() == i.Dim
                    && data.DimJ() == j.Dim
                    )
                {
                    return new _ArraySquare<T, TDI>(i, j, EditCounter, data);
                }
                else
                {
                    return new _ArraySquare<T, TDI>(i, j, EditCounter, null);
                }
            }
        }

        /// <summary>
        /// Same choice as the square case, for distinct row and column dimension types.
        /// </summary>
        protected virtual AssignableMatrix<T, TDI, TDJ> CreateAssignableGenerlImpl<TDI, TDJ>(TDI i, TDJ j)
            where TDI : Dimension.NotStaticOne
            where TDJ : Dimension.NotStaticOne
        {
            var getter = Getter;
            var setter = Setter;

            if (getter != null && setter != null)
            {
                return new _FunctionalAssignableMatrix<T, TDI, TDJ>(i, j, EditCounter, getter, setter, this.Type, null);
            }
            else
            {
                var data = _data as T[,];

                // Both array extents are checked against i.Dim and j.Dim; a mismatch on either
                // leads to null data.
                if (data != null 
                    && data.DimI() == i.Dim
                    && data.DimJ() == j.Dim
                    )
                {
                    return new _ArrayMatrix<T, TDI, TDJ>(i, j, EditCounter, data);
                }
                else
                {
                    return new _ArrayMatrix<T, TDI, TDJ>(i, j, EditCounter, null);
                }
            }
        }

        /// <summary>
        /// Starts with the same Type value that ClearArguments restores.
        /// </summary>
        public MatrixCreator()
        {
            _type = ValueReferenceType.Undefined;
        }
    }

    /// <summary>
    /// Each class in this group registers a new instance of itself in its static constructor as
    /// StaticInstance&lt;OperationInfo&lt;X&gt;&gt;.ItemCore, where X is the matching matrix type.
    /// Its Info property returns OperationInfo&lt;X&gt;.Info cast to the class.
    /// </summary>
    public class OperationInfoMatrix<T> :
        OperationInfoMatrixCore<Matrix<T>, T>
    {
        static OperationInfoMatrix()
        {
            StaticInstance<OperationInfo<Matrix<T>>>.ItemCore = new OperationInfoMatrix<T>();
        }

        /// <summary>
        /// Reading Info runs this class's static constructor first, so the registration precedes
        /// the read. The as-cast yields null if the object found is of another type. The new
        /// modifier hides the inherited static member of the same name.
        /// </summary>
        new public static OperationInfoMatrix<T> Info
        {
            get
            { return OperationInfo<Matrix<T>>.Info as OperationInfoMatrix<T>; }
        }

        public OperationInfoMatrix()
        {
        }

#pragma warning disable 1591
        /// <summary>
        /// Same registration pattern, keyed on Matrix&lt;T&gt;.Scalar.
        /// </summary>
        public class Scalar :
            OperationInfoMatrixCore<Matrix<T>.Scalar, T>
        {
            static Scalar()
            {
                StaticInstance<OperationInfo<Matrix<T>.Scalar>>.ItemCore = new OperationInfoMatrix<T>.Scalar();
            }

            new public static OperationInfoMatrix<T>.Scalar Info
            {
                get
                { return OperationInfo<Matrix<T>.Scalar>.Info as OperationInfoMatrix<T>.Scalar; }
            }

            public Scalar()
            {
            }
        }

        /// <summary>
        /// Same pattern, keyed on Matrix&lt;T&gt;.Vector without a dimension type.
        /// </summary>
        public class Vector :
            OperationInfoMatrixCore<Matrix<T>.Vector, T>
        {
            static Vector()
            {
                StaticInstance<OperationInfo<Matrix<T>.Vector>>.ItemCore = new OperationInfoMatrix<T>.Vector();
            }

            new public static OperationInfoMatrix<T>.Vector Info
            {
                get
                { return OperationInfo<Matrix<T>.Vector>.Info as OperationInfoMatrix<T>.Vector; }
            }

            public Vector()
            {
            }
        }

        /// <summary>
        /// Same pattern, keyed on Matrix&lt;T&gt;.VecTrs.
        /// </summary>
        public class VecTrs :
            OperationInfoMatrixCore<Matrix<T>.VecTrs, T>
        {
            static VecTrs()
            {
                StaticInstance<OperationInfo<Matrix<T>.VecTrs>>.ItemCore = new OperationInfoMatrix<T>.VecTrs();
            }

            new public static OperationInfoMatrix<T>.VecTrs Info
            {
                get
                { return OperationInfo<Matrix<T>.VecTrs>.Info as OperationInfoMatrix<T>.VecTrs; }
            }

            public VecTrs()
            {
            }
        }

        /// <summary>
        /// Same pattern, keyed on Matrix&lt;T&gt;.Generl.
        /// </summary>
        public class Generl :
            OperationInfoMatrixCore<Matrix<T>.Generl, T>
        {
            static Generl()
            {
                StaticInstance<OperationInfo<Matrix<T>.Generl>>.ItemCore = new OperationInfoMatrix<T>.Generl();
            }

            new public static OperationInfoMatrix<T>.Generl Info
            {
                get
                { return OperationInfo<Matrix<T>.Generl>.Info as OperationInfoMatrix<T>.Generl; }
            }

            public Generl()
            {
            }
        }

        /// <summary>
        /// Each closed type Vector&lt;TDI&gt; has its own static constructor, so a separate
        /// instance is registered for every TDI used.
        /// </summary>
        public class Vector<TDI> :
            OperationInfoMatrixCore<Matrix<T>.Vector.Dim<TDI>, T>
            where TDI : Dimension.NotStaticOne
        {
            static Vector()
            {
                StaticInstance<OperationInfo<Matrix<T>.Vector.Dim<TDI>>>.ItemCore = new OperationInfoMatrix<T>.Vector<TDI>();
            }

            new public static OperationInfoMatrix<T>.Vector<TDI> Info
            {
                get
                { return OperationInfo<Matrix<T>.Vector.Dim<TDI>>.Info as OperationInfoMatrix<T>.Vector<TDI>; }
            }

            public Vector()
            {
            }
        }

        /// <summary>
        /// Per-dimension registration for transposed vectors, once for each TDJ.
        /// </summary>
        public class VecTrs<TDJ> :
            OperationInfoMatrixCore<Matrix<T>.VecTrs.Dim<TDJ>, T>
            where TDJ : Dimension.NotStaticOne
        {
            static VecTrs()
            {
                StaticInstance<OperationInfo<Matrix<T>.VecTrs.Dim<TDJ>>>.ItemCore = new OperationInfoMatrix<T>.VecTrs<TDJ>();
            }

            new public static OperationInfoMatrix<T>.VecTrs<TDJ> Info
            {
                get
                { return OperationInfo<Matrix<T>.VecTrs.Dim<TDJ>>.Info as OperationInfoMatrix<T>.VecTrs<TDJ>; }
            }

            public VecTrs()
            {
            }
        }

        /// <summary>
        /// Registers under Matrix&lt;T&gt;.Generl.Square&lt;TDI&gt;, separately from the general
        /// two-dimension entry below.
        /// </summary>
        public class Square<TDI> :
            OperationInfoMatrixCore<Matrix<T>.Generl.Square<TDI>, T>
            where TDI : Dimension.NotStaticOne
        {
            static Square()
            {
                StaticInstance<OperationInfo<Matrix<T>.Generl.Square<TDI>>>.ItemCore = new OperationInfoMatrix<T>.Square<TDI>();
            }

            new public static OperationInfoMatrix<T>.Square<TDI> Info
            {
                get
                { return OperationInfo<Matrix<T>.Generl.Square<TDI>>.Info as OperationInfoMatrix<T>.Square<TDI>; }
            }

            public Square()
            {
            }
        }

        /// <summary>
        /// Registers once for each pair of dimension types, keyed on
        /// Matrix&lt;T&gt;.Generl.Dim&lt;TDI, TDJ&gt;.
        /// </summary>
        public class Generl<TDI, TDJ> :
            OperationInfoMatrixCore<Matrix<T>.Generl.Dim<TDI, TDJ>, T>
            where TDI : Dimension.NotStaticOne
            where TDJ : Dimension.NotStaticOne
        {
            static Generl()
            {
                StaticInstance<OperationInfo<Matrix<T>.Generl.Dim<TDI, TDJ>>>.ItemCore = new OperationInfoMatrix<T>.Generl<TDI, TDJ>();
            }

            new public static OperationInfoMatrix<T>.Generl<TDI, TDJ> Info
            {
                get
                { return OperationInfo<Matrix<T>.Generl.Dim<TDI, TDJ>>.Info as OperationInfoMatrix<T>.Generl<TDI, TDJ>; }
            }

            public Generl()
            {
            }
        }
#pragma warning restore 1591
    }
}
