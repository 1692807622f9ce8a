/*
 * Defines the column-vector branch of the generic matrix hierarchy. It covers element-wise
 * arithmetic and math functions, transpose, diagonal expansion, outer product with a row vector
 * and scalar scaling. Calls on the untyped Vector go through abstract *Core2 hooks, which the
 * dimension-typed Dim<TDI> subclass implements with its *Impl methods. Each Impl sets up
 * Info.Creator with a type flag, an edit counter merged from every operand, an assign function and
 * a getter that computes each element from the operands on demand. Where an inverse formula exists
 * it also adds a setter that maps written values back to the source, and then calls Create.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Numerics.Matrixes
{
    public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, IEnumerable, ITensor<T>, ITensor
    {
        public abstract partial class Vector : Matrix<T>, ISameVector<Vector>, IKeyValueCollection<int, T>
        {
            /// <summary>
            /// Delegates to the MultiplyMatrixCore2 hook for a row-vector argument and returns the
            /// general matrix type.
            /// </summary>
            public Generl MultiplyMatrix(Matrix<T>.VecTrs value)
            {
                return MultiplyMatrixCore2(value);
            }
            /// <summary>
            /// Forwards to InverseCore2, which Dim&lt;TDI&gt; implements as InverseImpl; method and
            /// epshilon are passed along, but InverseImpl does not read them.
            /// </summary>
            public VecTrs Inverse(MatrixInverseMethod? method = null, T epshilon = default(T))
            {
                return InverseCore2(method, epshilon);
            }
            /// <summary>
            /// Always throws the exception built by Checker.NotSupported; no determinant is
            /// computed for a vector.
            /// </summary>
            public void Determinant()
            {
                throw Checker.NotSupported();
            }
            #region Override

            /// <summary>
            /// Casts the argument to IMatrix&lt;T&gt;, multiplies through MultiplyMatrixCore, and
            /// casts the result to TMIK by way of object, so a result whose runtime type is not
            /// TMIK raises InvalidCastException.
            /// </summary>
            TMIK INumericalMatrix<Vector, VecTrs, Generl, Scalar, Vector, Scalar, VecTrs, Scalar, Scalar, T,
                Dimension.NotStaticOne, Dimension.One, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ,
                TMKK, TMK_, TM_K, TDK>(TMJK value)
            {
                return (TMIK)(object)MultiplyMatrixCore((IMatrix<T>)value);
            }
            /// <summary>
            /// The unary element-wise map forwards to the CalculateCore2 hook, so the
            /// dimension-typed subclass builds the result.
            /// </summary>
            protected sealed override Matrix<TResult> CalculateCore<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = default(Func<TResult, T>))
            {
                return CalculateCore2(calc, reverse);
            }
            protected sealed override Matrix<TResult> CalculateCore<TResult, TB>(Matrix<TB> b, Func<T, TB, TResult> calc,
                Func<TResult, TB, T> reverse = default(Func<TResult, TB, T>))
            {
                // Binary element-wise operations are defined only between two vectors: any other
                // matrix shape makes the as-cast yield null and ends in the NotSupported throw.
                Matrix<TB>.Vector bb = b as Matrix<TB>.Vector;
                if (bb != null) return CalculateCore2(bb, calc, reverse);
                throw Checker.NotSupported();
            }
            protected sealed override Matrix<TResult> CalculateCore<TResult, TB, TC>(Matrix<TB> b, Matrix<TC> c,
                Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = default(Func<TResult, TB, TC, T>))
            {
                // Both extra operands must be vectors; if either cast gives null, the call throws
                // NotSupported instead of computing.
                Matrix<TB>.Vector bb = b as Matrix<TB>.Vector;
                Matrix<TC>.Vector cc = c as Matrix<TC>.Vector;
                if (bb != null && cc != null) return CalculateCore2(bb, cc, calc, reverse);
                throw Checker.NotSupported();
            }
            /// <summary>
            /// These public overloads return Matrix&lt;TResult&gt;.Vector rather than the base
            /// Matrix&lt;TResult&gt;, and they reach the same CalculateCore2 hooks as the protected
            /// overrides above.
            /// </summary>
            public Matrix<TResult>.Vector Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = default(Func<TResult, T>))
            {
                return CalculateCore2<TResult>(calc, reverse);
            }
            public Matrix<TResult>.Vector Calculate<TResult, TB>(Matrix<TB>.Vector b, Func<T, TB, TResult> calc,
                Func<TResult, TB, T> reverse = default(Func<TResult, TB, T>))
            {
                return CalculateCore2(b, calc, reverse);
            }
            public Matrix<TResult>.Vector Calculate<TResult, TB, TC>(Matrix<TB>.Vector b, Matrix<TC>.Vector c, Func<T, TB, TC, TResult> calc,
                Func<TResult, TB, TC, T> reverse = default(Func<TResult, TB, TC, T>))
            {
                return CalculateCore2(b, c, calc, reverse);
            }
            /// <summary>
            /// Same-type overloads used by the math helpers below; the reverse function maps a
            /// value written to the result back to the source element.
            /// </summary>
            public Vector Calculate(Func<T, T> calc, Func<T, T> reverse = default(Func<T, T>))
            {
                return CalculateCore2(calc, reverse);
            }
            public Vector Calculate(Vector b, Func<T, T, T> calc, Func<T, T, T> reverse = default(Func<T, T, T>))
            {
                return CalculateCore2(b, calc, reverse);
            }
            /// <summary>
            /// The three-operand same-type form takes no reverse function, so none is passed to
            /// CalculateCore2.
            /// </summary>
            public Vector Calculate(Vector b, Vector c, Func<T, T, T, T> calc)
            {
                return CalculateCore2(b, c, calc);
            }
            #endregion
            #region IOperator
            #region Operator
            /// <summary>
            /// Element-wise sum via Add. With Dim&lt;TDI&gt; operands the length is the shorter of
            /// the two, because CalculateImpl takes the Min of the dimensions; lengths 4 and 3 give
            /// 3 elements.
            /// </summary>
            public static Vector operator +(Vector left, Vector right)
            {
                return left.Add(right);
            }
            /// <summary>
            /// Subtraction is built as left plus the negated right, so it goes through two maps,
            /// ToMinus and then Add.
            /// </summary>
            public static Vector operator -(Vector left, Vector right)
            {
                return left.Add(right.ToMinus());
            }
            /// <summary>
            /// * is the element-wise product, not matrix multiplication: [1,2]*[3,4] gives [3,8].
            /// The matrix product is MultiplyMatrix.
            /// </summary>
            public static Vector operator *(Vector left, Vector right)
            {
                return left.Multiply(right);
            }
            /// <summary>
            /// Division multiplies by the element-wise reciprocal: [6,8]/[2,4] becomes [6*0.5,
            /// 8*0.25] = [3,2].
            /// </summary>
            public static Vector operator /(Vector left, Vector right)
            {
                return left.Multiply(right.ToInverse());
            }
            #endregion
            /// <summary>
            /// Returns this same instance typed as Vector.
            /// </summary>
            public Vector Cast { get { return this; } }
            /// <summary>
            /// IComparable&lt;Vector&gt; and IEquatable&lt;Vector&gt; both cast up and defer to the
            /// Matrix&lt;T&gt; overloads, so vectors compare and equate by the base matrix rules.
            /// </summary>
            int IComparable<Vector>.CompareTo(Vector other)
            {
                return CompareTo((Matrix<T>)other);
            }
            bool IEquatable<Vector>.Equals(Vector other)
            {
                return Equals((Matrix<T>)other);
            }
            /// <summary>
            /// The reverse of addition is subtraction: writing 10 to a result element where b holds
            /// 3 maps back to 7.
            /// </summary>
            public Vector Add(Vector value)
            {
                return Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
            }
            /// <summary>
            /// The reverse of multiplication is division: writing 12 to a result element where b
            /// holds 4 maps back to 3.
            /// </summary>
            public Vector Multiply(Vector value)
            {
                return Calculate(value, BaseInfo.Multiply, BaseInfo.Divide);
            }
            /// <summary>
            /// Negation and reciprocal are their own inverses, so one function serves as both
            /// forward and reverse.
            /// </summary>
            public Vector ToMinus()
            {
                return Calculate(BaseInfo.Negate, BaseInfo.Negate);
            }
            public Vector ToInverse()
            {
                return Calculate(BaseInfo.Reciprocal, BaseInfo.Reciprocal);
            }
            public Vector Ln()
            {
                // Ln and Exp are paired as mutual reverses, so a value y written to the Ln result
                // maps back to exp(y).
                var ans = Calculate(BaseInfo.Ln, BaseInfo.Exp);
                return ans;
            }
            public Vector Log(Vector newBase)
            {
                // The reverse of the logarithm with base b raises b to the written value: with
                // base 2, writing 3 maps back to 8.
                var ans = Calculate(newBase, BaseInfo.Log, (v, b) => BaseInfo.Power(b, v));
                return ans;
            }
            /// <summary>
            /// With power 2, writing 9 to a result element maps back to 9^(1/2) = 3.
            /// </summary>
            public Vector Power(Vector power)
            {
                // The root is the reverse of Power.
                var ans = Calculate(power, BaseInfo.Power, (v, p) => BaseInfo.Power(v, BaseInfo.Reciprocal(p)));
                return ans;
            }
            public Vector Exp()
            {
                var ans = Calculate(BaseInfo.Exp, BaseInfo.Ln);
                return ans;
            }
            public Vector Sqrt()
            {
                // The reverse of the square root is squaring: writing 5 maps back to 25.
                var ans = Calculate(BaseInfo.Sqrt, OperationInfo.Func<T>.Square);
                return ans;
            }
            public Vector Sin()
            {
                // Sin, Cos and Tan take their arc functions as reverses and vice versa; a value
                // mapped back through an arc function lands in that function's principal range,
                // e.g. Asin gives results between -π/2 and π/2.
                var ans = Calculate(BaseInfo.Sin, BaseInfo.Asin);
                return ans;
            }
            public Vector Cos()
            {
                var ans = Calculate(BaseInfo.Cos, BaseInfo.Acos);
                return ans;
            }
            public Vector Tan()
            {
                var ans = Calculate(BaseInfo.Tan, BaseInfo.Atan);
                return ans;
            }
            public Vector Acos()
            {
                var ans = Calculate(BaseInfo.Acos, BaseInfo.Cos);
                return ans;
            }
            public Vector Asin()
            {
                var ans = Calculate(BaseInfo.Asin, BaseInfo.Sin);
                return ans;
            }
            public Vector Atan()
            {
                var ans = Calculate(BaseInfo.Atan, BaseInfo.Tan);
                return ans;
            }
            public Vector Sinh()
            {
                // The hyperbolic maps pass a null reverse cast to Func<T,T>, which selects the
                // same-type Calculate overload; with a null reverse, CalculateImpl does not build
                // a write-back setter.
                var ans = Calculate(BaseInfo.Sinh, (Func<T, T>)null);
                return ans;
            }
            public Vector Cosh()
            {
                var ans = Calculate(BaseInfo.Cosh, (Func<T, T>)null);
                return ans;
            }
            public Vector Tanh()
            {
                var ans = Calculate(BaseInfo.Tanh, (Func<T, T>)null);
                return ans;
            }
            #endregion
            public new abstract partial class Dim<TDI> : Vector
                where TDI:Dimension.NotStaticOne
            {
                /// <summary>
                /// Per-element-type, per-dimension operation info; its Creator builds result
                /// objects and its Calculator supplies the assign functions.
                /// </summary>
                protected static OperationInfoMatrix<T>.Vector<TDI> Info { get { return OperationInfoMatrix<T>.Vector<TDI>.Info; } }
                /// <summary>
                /// Hides the base DimObjectI with the typed TDI; the as-cast yields null if the
                /// stored object is not a TDI.
                /// </summary>
                public new TDI DimObjectI { get { return base.DimObjectI as TDI; } }
                /// <summary>
                /// A column vector: TDI rows by exactly one column.
                /// </summary>
                public Dim(TDI dimI, Dimension.One dimJ) : base(dimI, dimJ) { }

                /// <summary>
                /// Returns this vector if it is already cache-typed. Otherwise it builds a new
                /// vector flagged Cache that reads elements through GetItemCore and carries this
                /// vector's edit counter and assign function.
                /// </summary>
                public Dim<TDI> Cache()
                {
                    if (GetAssignTypeImpl() == ValueReferenceType.Cache) return this;
                    var creater = Info.Creator;
                    creater.Type = ValueReferenceType.Cache;
                    creater.EditCounter = GetEditCounterImpl();
                    creater.AssignFunction = AssignFunction;
                    creater.Getter = GetItemCore;
                    return creater.Create(DimObjectI, DimObjectJ);
                }
                public Matrix<T>.AssignManager<TTarget, Dim<TDI>> CopyTo<TTarget>(TTarget target)
                    where TTarget : AssignableVector<T, TDI>
                {
                    // Pairs target and this vector in an AssignManager through AssignCore; the
                    // target must be an assignable vector over the same TDI.
                    return Matrix<T>.AssignCore(target, this);
                }
                #region Transpose
                internal void SetTransCache(VecTrs.Dim<TDI> cache)
                {
                    // Keeps the first cache stored: once it is set, later calls leave it
                    // unchanged.
                    _transpose_cache = _transpose_cache ?? cache;
                }
                protected VecTrs.Dim<TDI> TransposeImpl(bool hermitian)
                {
                    // A stored hermitian transpose is returned directly. On the first call the new
                    // result is stored here and given this vector through its SetTransCache, so
                    // the link is recorded on both sides.
                    if (hermitian && _transpose_cache != null) return _transpose_cache;
                    var creater = Info.Creator;
                    // The transpose is a reference view (PipeRefered) that inherits this vector's
                    // type flags and edit counter.
                    creater.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
                    creater.EditCounter = GetEditCounterImpl();
                    creater.AssignFunction = ans => Info.Calculator.TransposeFunction(ans, this);
                    Func<T, T> op = OperationInfo.Func<T>.NullOrConjugate;
                    // When op is null, a hermitian request falls back to the plain index swap in
                    // the else branch.
                    if (hermitian && op != null)
                    {
                        // Element (i,j) of the row vector reads source element (j,i) through op;
                        // the setter also applies op to a written value before storing it at the
                        // swapped index.
                        creater.Getter = (i, j) => op(GetItemCore(j, i));
                        creater.Setter = CreateReverseSetter(ans=>(i,j,v)=>ans[j,i] = op(v));
                    }
                    else
                    {
                        creater.Getter = (i, j) => GetItemCore(j, i);
                        creater.Setter = CreateReverseSetter(ans => (i, j, v) => ans[j, i] = v);
                    }
                    // Only hermitian transposes are cached; with hermitian false, each call builds
                    // a fresh view.
                    if (hermitian)
                    {
                        _transpose_cache = creater.Create(DimObjectJ, DimObjectI);
                        _transpose_cache.SetTransCache(this);
                        return _transpose_cache;
                    }
                    return creater.Create(DimObjectJ, DimObjectI);
                }
                protected VecTrs.Dim<TDI> InverseImpl(MatrixInverseMethod? method, T epshilon)
                {
                    // Builds a row vector flagged PipeCalculated. Row 0 reads the source element
                    // at swapped indices, passed through op when op exists, and any other row
                    // index returns zero; no setter is supplied.
                    var creater = Info.Creator;
                    creater.Type = GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    creater.EditCounter = GetEditCounterImpl();
                    creater.AssignFunction = ans => Info.Calculator.TransposeFunction(ans, this);
                    var zero = OperationInfo.Zero<T>();
                    Func<T, T> op = OperationInfo.Func<T>.NullOrConjugate;
                    creater.Getter = op != null ? (Func<int, int, T>)((i, j) => (i == 0) ? op(GetItemCore(j, i)) : zero) :
                                                 (i, j) => (i == 0) ? GetItemCore(j, i) : zero;
                    return creater.Create(DimObjectJ, DimObjectI);
                }
                protected Generl.Square<TDI> DiagonalImpl()
                {
                    // Expands an n-element vector into an n×n square matrix with the elements on
                    // the diagonal: [2,5] becomes [[2,0],[0,5]].
                    T zero = OperationInfo.Zero<T>();
                    var creater = Info.Creator;
                    creater.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
                    creater.EditCounter = GetEditCounterImpl();
                    creater.AssignFunction = ans => Info.Calculator.DiagonalFunction(ans, this);
                    creater.Getter = (i, j) => (i == j) ? GetItemCore(i) : zero;
                    // A write on the diagonal goes back to source element i; off-diagonal writes
                    // are dropped, since those cells are always zero.
                    creater.Setter = CreateReverseSetter(ans => (i, j, v) => { if (i == j) SetItemCore(i, 0, v); });
                    return creater.CreateSquare(DimObjectI, DimObjectI);
                }
                /// <summary>
                /// Outer product: this n×1 column times a 1×k row gives an n×k matrix whose element
                /// (i,j) is this[i]·value[j]. For [2,3] and [4,5], element (1,1) is 3·5 = 15.
                /// </summary>
                protected Generl.Dim<TDI, TDK> MultiplyMatrixImpl<TDK>(Matrix<T>.VecTrs.Dim<TDK> value)
                    where TDK : Dimension.NotStaticOne
                {
                    Func<T, T, T> mul = BaseInfo.Multiply;
                    Func<T, T, T> div = BaseInfo.Divide;
                    var creater = Info.Creator;
                    // The result's type flags are the union of both operands' flags, and its edit
                    // counter merges both operands' counters.
                    creater.Type = GetAssignTypeImpl() | value.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    creater.EditCounter = GetEditCounterImpl().Merge(value.GetEditCounterImpl());
                    creater.AssignFunction = ans => Info.Calculator.MultiplyFunction(ans, this, value);
                    // A reverse setter is attached only when BaseInfo.Divide exists. Writing v at
                    // (i,j) stores v / value[0,j] into row i, so writing 20 at (1,1) with value[1]
                    // = 5 stores 4.
                    creater.Getter = (i, j) => mul(GetItemCore(i, 0), value.GetItemCore(0, j));
                    if (div != null)//逆計算接続
                        creater.Setter = CreateReverseSetter(ans => (i, j, v) => ans[i, 0] = div(v, value.GetItemCore(0, j)));
                    return creater.Create(DimObjectI, value.DimObjectJ);
                }
                #region Calcurator

                protected Matrix<TResult>.Vector.Dim<TDI> CalculateImpl<TResult>(Func<T, TResult> calc,
                    Func<TResult, T> reverse = default(Func<TResult, T>))
                {
                    // Rejects a null calc. The result is built by the TResult element type's
                    // creator with this vector's dimensions, and its getter applies calc to each
                    // element as it is read.
                    Checker.ArgumentNotNull(calc, 1);
                    var creater = OperationInfoMatrix<TResult>.Info.Creator;
                    creater.Type = GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    creater.EditCounter = GetEditCounterImpl();
                    creater.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, calc);
                    creater.Getter = (i, j) => calc(GetItemCore(i, j));
                    // ReSharper disable once HeuristicUnreachableCode
                    if (reverse != null)
                        creater.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v));
                    var result = creater.Create(DimObjectI, DimObjectJ);
                    return result;
                }

                protected Matrix<TResult>.Vector.Dim<TDI> CalculateImpl<TResult, TB>(Matrix<TB>.Vector.Dim<TDI> b, Func<T, TB, TResult> calc,
                    Func<TResult, TB, T> reverse = default(Func<TResult, TB, T>))
                {
                    // Both b and calc must be non-null. The result size is the element-wise Min of
                    // the two operands' dimensions, so lengths 5 and 3 give a 3-element vector.
                    Checker.ArgumentNotNull(b, 1);
                    Checker.ArgumentNotNull(calc, 1);
                    var creater = OperationInfoMatrix<TResult>.Info.Creator;
                    creater.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    creater.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl());
                    creater.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, b, calc);
                    // The reverse function receives the written value and b's element at the same
                    // position; this is how Add and Log recover the source value.
                    creater.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j));
                    if (reverse != null)
                        creater.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v,b.GetItemCore(i,j)));
                    var result = creater.Create(DimObjectI.Min(b.DimObjectI), DimObjectJ.Min(b.DimObjectJ));
                    return result;
                }
                protected Matrix<TResult>.Vector.Dim<TDI> CalculateImpl<TResult, TB, TC>(Matrix<TB>.Vector.Dim<TDI> b, Matrix<TC>.Vector.Dim<TDI> c, Func<T, TB, TC, TResult> calc,
                    Func<TResult, TB, TC, T> reverse = default(Func<TResult, TB, TC, T>))
                {
                    // Same pattern with three operands: every argument must be non-null, and the
                    // result size is the Min over all three dimensions.
                    Checker.ArgumentNotNull(b, 1);
                    Checker.ArgumentNotNull(c, 1);
                    Checker.ArgumentNotNull(calc, 1);
                    var creater = OperationInfoMatrix<TResult>.Info.Creator;
                    creater.Type = GetAssignTypeImpl() | b.GetAssignTypeImpl() | c.GetAssignTypeImpl() | ValueReferenceType.PipeCalculated;
                    creater.EditCounter = GetEditCounterImpl().Merge(b.GetEditCounterImpl()).Merge(c.GetEditCounterImpl());
                    creater.AssignFunction = ans => Info.Calculator.CalculateFunction(ans, this, b, c, calc);
                    creater.Getter = (i, j) => calc(GetItemCore(i, j), b.GetItemCore(i, j), c.GetItemCore(i, j));
                    if (reverse != null)
                        creater.Setter = CreateReverseSetter<TResult>(ans => (i, j, v) => ans[i, j] = reverse(v, b.GetItemCore(i, j), c.GetItemCore(i, j)));
                    var result = creater.Create(DimObjectI.Min(b.DimObjectI).Min(c.DimObjectI), DimObjectJ.Min(b.DimObjectJ).Min(c.DimObjectJ));
                    return result;
                }

                #endregion
                #endregion
                #region Core
                /// <summary>
                /// These sealed overrides route the base class hooks to the typed Impl methods
                /// above.
                /// </summary>
                protected sealed override Generl DiagonalCore2()
                {
                    return DiagonalImpl();
                }
                protected sealed override VecTrs TransposeCore2(bool hermitian)
                {
                    return TransposeImpl(hermitian);
                }
                protected sealed override VecTrs InverseCore2(MatrixInverseMethod? method, T epshilon)
                {
                    return InverseImpl(method, epshilon);
                }
                /// <summary>
                /// Scalar multiplication is delegated to the scalar's Multiply, typed as this
                /// Dim&lt;TDI&gt;.
                /// </summary>
                protected sealed override Vector MultiplyMatrixCore2(Scalar value)
                {
                    return value.Multiply<Dim<TDI>>(this);
                }
                /// <summary>
                /// GetVector accepts only column 0.
                /// </summary>
                protected sealed override Vector GetVectorCore(int j)
                {
                    return GetVector(j);
                }
                #endregion
                #region IOperator<>
                #region Operator
                /// <summary>
                /// ~ is the hermitian transpose, so it uses the cached path in TransposeImpl.
                /// </summary>
                public static VecTrs.Dim<TDI> operator ~(Dim<TDI> value)
                {
                    return value.TransposeImpl(true);
                }
                /// <summary>
                /// Scales by a scalar and returns the scalar's Multiply result directly.
                /// </summary>
                public static Dim<TDI> operator &(Dim<TDI> left, Scalar right)
                {
                    return right.Multiply<Dim<TDI>>(left);
                }
                /// <summary>
                /// The scalar-on-the-left form passes the product through Cache, which returns it
                /// unchanged if it is already cache-typed.
                /// </summary>
                public static Dim<TDI> operator &(Scalar left, Dim<TDI> right)
                {
                    return left.Multiply<Dim<TDI>>(right).Cache();
                }
                #endregion
                #region IInfomable
                public Generl.Square<TDI> Diagonal()
                {
                    return DiagonalImpl();
                }
                public VecTrs.Dim<TDI> Transpose(bool hermitian = true)
                {
                    return TransposeImpl(hermitian);
                }
                public VecTrs.Dim<TDI> Inverse(MatrixInverseMethod? method = null, T epshilon = default(T))
                {
                    return InverseImpl(method, epshilon);
                }
                /// <summary>
                /// Same scaling as the &amp; operators, returned without Cache.
                /// </summary>
                public Vector.Dim<TDI> MultiplyMatrix(Scalar value)
                {
                    return value.Multiply<Vector.Dim<TDI>>(this);
                }
                public Matrix<T>.Generl.Dim<TDI, TDK> MultiplyMatrix<TDK>(VecTrs.Dim<TDK> value)
                    where TDK : Dimension.NotStaticOne
                {
                    return MultiplyMatrixImpl(value);
                }
                public new Vector.Dim<TDI> GetVector(int j)
                {
                    // A column vector has only column 0; any other j fails Checker.ArgumentTrue.
                    Checker.ArgumentTrue(j == 0, 1);
                    return this;
                }
                /// <summary>
                /// Works like the Vector-level explicit member: the result is cast to TMIK through
                /// object and raises InvalidCastException if its runtime type does not match.
                /// </summary>
                TMIK INumericalMatrix<Vector.Dim<TDI>, VecTrs.Dim<TDI>, Generl.Square<TDI>, Scalar, Vector.Dim<TDI>, Scalar, VecTrs.Dim<TDI>, Scalar, 
                    Scalar, T, TDI, Dimension.One, Dimension.One>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value)
                {
                    return (TMIK)(object)MultiplyMatrixCore((IMatrix<T>)value);
                }
                protected sealed override Matrix<TResult>.Vector CalculateCore2<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = default(Func<TResult, T>))
                {
                    return CalculateImpl(calc, reverse);
                }
                protected sealed override Matrix<TResult>.Vector CalculateCore2<TResult, TB>(Matrix<TB>.Vector b, Func<T, TB, TResult> calc,
                    Func<TResult, TB, T> reverse = default(Func<TResult, TB, T>))
                {
                    // Binary operations require an operand with the same TDI; a vector over
                    // another dimension type gives null here and ends in NotSupported.
                    Matrix<TB>.Vector.Dim<TDI> bb = b as Matrix<TB>.Vector.Dim<TDI>;
                    if (bb != null) return CalculateImpl(bb, calc, reverse);
                    throw Checker.NotSupported();
                }
                protected sealed override Matrix<TResult>.Vector CalculateCore2<TResult, TB, TC>(Matrix<TB>.Vector b, Matrix<TC>.Vector c,
                    Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = default(Func<TResult, TB, TC, T>))
                {
                    // Both operands must be vectors over the same TDI; otherwise the call throws
                    // NotSupported.
                    Matrix<TB>.Vector.Dim<TDI> bb = b as Matrix<TB>.Vector.Dim<TDI>;
                    Matrix<TC>.Vector.Dim<TDI> cc = c as Matrix<TC>.Vector.Dim<TDI>;
                    if (bb != null && cc != null) return CalculateImpl(bb, cc, calc, reverse);
                    throw Checker.NotSupported();
                }
                /// <summary>
                /// These public overloads keep the Dim&lt;TDI&gt; result type and call
                /// CalculateImpl directly instead of going through the Core2 hooks.
                /// </summary>
                public Matrix<TResult>.Vector.Dim<TDI> Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = default(Func<TResult, T>))
                {
                    return CalculateImpl(calc, reverse);
                }
                public Matrix<TResult>.Vector.Dim<TDI> Calculate<TResult, TB>(Matrix<TB>.Vector.Dim<TDI> b, Func<T, TB, TResult> calc,
                    Func<TResult, TB, T> reverse = default(Func<TResult, TB, T>))
                {
                    return CalculateImpl(b, calc, reverse);
                }
                public Matrix<TResult>.Vector.Dim<TDI> Calculate<TResult, TB, TC>(Matrix<TB>.Vector.Dim<TDI> b, Matrix<TC>.Vector.Dim<TDI> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = default(Func<TResult, TB, TC, T>))
                {
                    return CalculateImpl(b, c, calc, reverse);
                }
                public Vector.Dim<TDI> Calculate(Func<T, T> calc, Func<T, T> reverse = default(Func<T, T>))
                {
                    return CalculateImpl(calc, reverse);
                }
                public Vector.Dim<TDI> Calculate(Dim<TDI> b, Func<T, T, T> calc, Func<T, T, T> reverse = default(Func<T, T, T>))
                {
                    return CalculateImpl(b, calc, reverse);
                }
                /// <summary>
                /// The three-operand same-type form passes no reverse function, so the result gets
                /// no write-back setter.
                /// </summary>
                public Vector.Dim<TDI> Calculate(Dim<TDI> b, Dim<TDI> c, Func<T, T, T, T> calc)
                {
                    return CalculateImpl(b, c, calc);
                }
                #endregion
                #region IOperationble
                #region Operator
                /// <summary>
                /// These operators mirror Vector's operators but take and return Dim&lt;TDI&gt;, so
                /// chained expressions keep the typed dimension.
                /// </summary>
                public static Vector.Dim<TDI> operator +(Dim<TDI> left, Dim<TDI> right)
                {
                    return left.Add(right);
                }
                public static Vector.Dim<TDI> operator -(Dim<TDI> left, Dim<TDI> right)
                {
                    return left.Add(right.ToMinus());
                }
                public static Vector.Dim<TDI> operator *(Dim<TDI> left, Dim<TDI> right)
                {
                    return left.Multiply(right);
                }
                public static Vector.Dim<TDI> operator /(Dim<TDI> left, Dim<TDI> right)
                {
                    return left.Multiply(right.ToInverse());
                }
                #endregion
                /// <summary>
                /// Returns this same instance typed as Dim&lt;TDI&gt;.
                /// </summary>
                public Dim<TDI> Cast { get { return this; } }
                #region Calculate
                public Dim<TDI> Add(Dim<TDI> value)
                {
                    // As in Vector.Add, subtraction is the reverse: writing v maps back to v minus
                    // value's element at that position.
                    return Calculate(value, BaseInfo.Add, BaseInfo.Subtract);
                }
                #endregion
                #endregion
                #endregion
            }
        }
    }
}
