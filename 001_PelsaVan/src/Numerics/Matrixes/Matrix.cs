/*
 * Provides an abstract two-dimensional matrix whose elements are read through GetItemCore and
 * written, when a derived type opts in through SetItemImplemented, through SetItemImpl. Sub-matrix
 * views are built by ArrangeDimensionArguments, which configures a creator from Info with a getter
 * that remaps indexes onto this matrix, a reverse setter, the assign function and a merged edit
 * counter. Copying between matrices goes through AssignManager, which compares the target's and
 * source's edit counters and runs the stored assign function only when the target needs an update.
 * Edit counters are the shared state: SetItemCore, AssignImpl and ValueEdited mark them edited.
 * Operators and public operations forward to Core methods or to other members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using System.Collections;
namespace PelsaVan.Numerics.Matrixes
{
	public abstract partial class Matrix<T> : OperatorDefinitionNumbers<Matrix<T>, T>, ISyncCollection, IDimension, IEnumerable, ITensor<T>, ITensor
	{
		/// <summary>
		/// Matrix-level operation table; Cache and ArrangeDimensionArguments take their creator
		/// from it.
		/// </summary>
		static protected OperationInfoMatrix<T> Info { get { return OperationInfoMatrix<T>.Info; } }
		static protected OperationInfo<T> BaseInfo { get { return OperationInfo<T>.Info; } }
		#region IMatrix/IEditableMatrix
		#region Constructions
		/// <summary>
		/// Both dimension objects are required. DimI and DimJ read their Dim on every call, so the
		/// reported size follows these objects rather than a value fixed at construction.
		/// </summary>
		protected Matrix(Dimension dimI, Dimension dimJ)
		{
			PelsaVan.Checker.ArgumentNotNull(dimI);
			PelsaVan.Checker.ArgumentNotNull(dimJ);
			_dim_i = dimI;
			_dim_j = dimJ;
		}
		#endregion
		#region Basic Operators
		/// <summary>
		/// Read-only access through GetItemCore; no bounds check is done at this level.
		/// </summary>
		public T this[int i, int j] { get { return GetItemCore(i, j); } }
		/// <summary>オブジェクトの種類</summary>
		public TensorTypes Type
		{
			get
			{
				// The Vector flag is always set, and EditModeReferencing is added when the assign
				// type carries the PipeRefered bit. Matrix is added only for more than one column,
				// e.g. 3x1 gives Vector alone and 3x2 gives Vector|Matrix.
				var ans = (GetAssignTypeImpl() & ValueReferenceType.PipeRefered) != 0
					? TensorTypes.EditModeReferencing | TensorTypes.Vector
					: TensorTypes.Vector;
				if (1 < DimJ) ans |= TensorTypes.Matrix;
				return ans;
			}
		}
		/// <summary>行数</summary>
		public int DimI { get { return _dim_i.Dim; } }
		/// <summary>列数</summary>
		public int DimJ { get { return _dim_j.Dim; } }
		/// <summary>行の制限</summary>
		public Dimension DimObjectI { get { return _dim_i; } }
		/// <summary>列数</summary>
		public Dimension DimObjectJ { get { return _dim_j; } }
		#endregion
		#region Common
		public sealed override int CompareTo(Matrix<T> other)
		{
			// A null other sorts below this matrix. Otherwise elements are compared in row-major
			// order over this matrix's dimensions, and the first nonzero comparison decides.
			if (other == null) return 1;
			var info = OperationInfo.Info<T>();
			for (int i = 0; i < DimI; i++)
			{
				for (int j = 0; j < DimJ; j++)
				{
					var v = info.Compare(this[i, j], other[i, j]);
					if (v != 0) return v;
				}
			}
			return 0;
		}
		public sealed override int GetHashCode()
		{
			// Sums the element hash codes, so the result ignores position: swapping two elements
			// leaves the hash unchanged.
			var ans = Enumerable2.Sum(Collection.Select(v => v.GetHashCode()));
			return ans;
		}
		public override string ToString()
		{
			// A 3-row, 4-column matrix prints as "[3 x 4]".
			return "[" + DimI + " x " + DimJ + "]";
		}
		#endregion
		#region ArrangeSubMatrix
		/// <summary>任意の要素だけを格納した行列を取得する.</summary>
		public Generl.Dim<DistinctIndexesSelector, DistinctIndexesSelector> ArrangeDimensionVariably(DistinctIndexesSelector ii = null, DistinctIndexesSelector jj = null)
		{
			// A null selector defaults to one covering the full row or column count.
			ii = ii ?? new DistinctIndexesSelector(DimI);
			jj = jj ?? new DistinctIndexesSelector(DimJ);
			return ArrangeDimension(ii, jj);
		}
		/// <summary>(m*n)行列を(min(m,n)*min(m,n))行列部分行列に変換する.<para>i,jで値が指定されている場合は,その数で固定する.</para></summary>
		public Generl.Square<DistinctIndexesSelector> ArrangeDimensionToSquareVariably(DistinctIndexesSelector ii = null)
		{
			// The same selector is used for rows and columns. The default covers min(DimI, DimJ),
			// e.g. 3 for a 5x3 matrix.
			ii = ii ?? new DistinctIndexesSelector(Math.Min(DimI, DimJ));
			var creator = ArrangeDimensionArguments(ii, ii);
			return creator.CreateSquare(ii, ii);
		}
		/// <summary>任意の要素だけを格納した行列を取得する.</summary>
		public Generl.Dim<DistinctIndexes, DistinctIndexes> ArrangeDimension(int dimI = int.MaxValue, int dimJ = int.MaxValue)
		{
			// The requested counts go through TypeInference.Limit with bounds 1 and the actual
			// size before each DistinctIndexes(count, total) is built.
			dimI = TypeInference.Limit(dimI, 1, DimI);
			dimJ = TypeInference.Limit(dimJ, 1, DimJ);
			var ii = new DistinctIndexes(dimI, DimI);
			var jj = new DistinctIndexes(dimJ, DimJ);
			return ArrangeDimension(ii, jj);
		}
		/// <summary>(m*n)行列を(min(m,n)*min(m,n))行列部分行列に変換する.<para>i,jで値が指定されている場合,最小値で固定する.</para></summary>
		public Generl.Square<DistinctIndexes> ArrangeDimensionToSquare(DistinctIndexes ii = null, DistinctIndexes jj = null)
		{
			// The square size is the smallest of DimI, DimJ and the Dim of any supplied selector.
			// For example, a 5x4 matrix with ii.Dim 3 gives 3, so a missing jj is built with 3
			// entries.
			var dim = Math.Min(DimI, DimJ);
			if (ii != null) dim = Math.Min(ii.Dim, dim);
			if (jj != null) dim = Math.Min(jj.Dim, dim);
			ii = ii ?? new DistinctIndexes(dim, DimI);
			jj = jj ?? new DistinctIndexes(dim, DimJ);
			// Fails only when both selectors were supplied with different sizes, since a missing
			// one is built to the computed size.
			Checker.ArgumentTrue(ii.Dim == jj.Dim);
			var creator = ArrangeDimensionArguments(ii, jj);
			return creator.CreateSquare(ii, jj);
		}
		/// <summary>任意の要素だけを格納した行列を取得する.</summary>
		public Generl.Dim<TDDI, TDDJ> ArrangeDimension<TDDI, TDDJ>(TDDI ii, TDDJ jj)
			where TDDI : Dimension.NotStaticOne, IIndexes
			where TDDJ : Dimension.NotStaticOne, IIndexes
		{
			// Both selectors must be given here, unlike ArrangeDimensionArguments, which treats a
			// null side as an axis left unmapped.
			Checker.NotNull(ii);
			Checker.NotNull(jj);
			var creator = ArrangeDimensionArguments(ii, jj);
			return creator.Create(ii, jj);
		}
		private MatrixCreator<T> ArrangeDimensionArgumentsI<TDDI>(TDDI ii) where TDDI : Dimension.NotStaticOne, IIndexes
		{
			// default(TDDI) is null for these class-constrained types, so only rows are remapped.
			return ArrangeDimensionArguments(ii, default(TDDI));
		}
		private MatrixCreator<T> ArrangeDimensionArgumentsJ<TDDJ>(TDDJ jj) where TDDJ : Dimension.NotStaticOne, IIndexes
		{
			// Passes null as the row selector, so only columns are remapped.
			return ArrangeDimensionArguments(default(TDDJ), jj);
		}
		private MatrixCreator<T> ArrangeDimensionArguments<TDDI, TDDJ>(TDDI ii, TDDJ jj)
			where TDDI : Dimension.NotStaticOne, IIndexes
			where TDDJ : Dimension.NotStaticOne, IIndexes
		{
			var creator = Matrix<T>.Info.Creator;
			// Adds PipeRefered to this matrix's assign type, marking the result as a view that
			// refers back to this matrix.
			creator.Type = GetAssignTypeImpl() | ValueReferenceType.PipeRefered;
			creator.AssignFunction = AssignFunction;
			var counter = GetEditCounterImpl();
			// A null row selector means view rows pass through unchanged and view column j reads
			// this matrix's column jj[j]. For example, jj = {2,0} makes view (1,0) read (1,2).
			if (ii == null)
			{
				Checker.ArgumentTrue(jj.Rank <= DimJ, 2);
				creator.Getter = (i, j) => GetItemCore(i, ((IKeyValueCollection<int, int>)jj)[j]);
				// The setter is null when this matrix does not implement IMatrixSetter<T>, which
				// leaves the view without reverse writes.
				creator.Setter = CreateReverseSetter((ans) => (i, j, v) => ans[i, ((IKeyValueCollection<int, int>)jj)[j]] = v);
				// Merging counters lets the view register edits both to the selector and to this
				// matrix.
				counter = jj.GetEditCounter().Merge(counter);
			}
			else if (jj == null)
			{
				Checker.ArgumentTrue(ii.Rank <= DimI, 2);
				creator.Getter = (i, j) => GetItemCore(((IKeyValueCollection<int, int>)ii)[i], j);
				creator.Setter = CreateReverseSetter((ans) => (i, j, v) => ans[((IKeyValueCollection<int, int>)ii)[i], j] = v);
				counter = ii.GetEditCounter().Merge(counter);
			}
			else
			{
				// Both axes are remapped, and each selector's Rank must not exceed the matching
				// size of this matrix.
				Checker.ArgumentTrue(ii.Rank <= DimI, 2);
				Checker.ArgumentTrue(jj.Rank <= DimJ, 2);
				creator.Getter = (i, j) => GetItemCore(((IKeyValueCollection<int, int>)ii)[i], ((IKeyValueCollection<int, int>)jj)[j]);
				creator.Setter = CreateReverseSetter((ans) => (i, j, v) => ans[((IKeyValueCollection<int, int>)ii)[i], ((IKeyValueCollection<int, int>)jj)[j]] = v);
				counter = ii.GetEditCounter().Merge(jj.GetEditCounter()).Merge(counter);
			}
			creator.EditCounter = counter;
			return creator;
		}
		#endregion
		#region Assign
		/// <summary> 丸めた値を格納したオブジェクトを取得 </summary>
		public Matrix<T> Cache()
		{
			// A matrix that is already of Cache type is returned as is. Otherwise a Cache-typed
			// matrix is created over the same Dimension objects, reading from this matrix and
			// sharing its edit counter.
			if (GetAssignTypeImpl() == ValueReferenceType.Cache) return this;
			var creator = Matrix<T>.Info.Creator;
			creator.Type = ValueReferenceType.Cache;
			creator.EditCounter = GetEditCounterImpl();
			creator.AssignFunction = AssignFunction;
			creator.Getter = GetItemCore;
			return creator.Create(DimObjectI, DimObjectJ);
		}
		/// <summary>値を送る.</summary>
		public AssignManager<TTarget, Matrix<T>> CopyTo<TTarget>(TTarget target) where TTarget : IAssignableMatrix<T>
		{
			// Only builds the manager; nothing is copied until Assign or AssignedResult is called.
			return AssignCore(target, this);
		}
		protected System.Action<int, T> CreateReverseSetterOfVector(Func<IMatrixSetter<T>, Action<int, T>> create)
		{
			var v = this as IMatrixSetter<T>;
			// Returns null when this matrix does not implement IMatrixSetter<T>, so callers must
			// accept a missing setter.
			return v == null ? null : create(v);
		}
		protected System.Action<int, int, T> CreateReverseSetter(Func<IMatrixSetter<T>, Action<int, int, T>> create)
		{
			// Forwards to the generic overload with TResult fixed to T.
			return CreateReverseSetter<T>(create);
		}
		protected System.Action<int, int, TResult> CreateReverseSetter<TResult>(Func<IMatrixSetter<T>, Action<int, int, TResult>> create)
		{
			var v = this as IMatrixSetter<T>;
			return v == null ? null : create(v);
		}
		protected void SetItemCore(int i, int j, T value)
		{
			// Writing an equal value is skipped entirely, so the edit counter is not bumped and
			// dependents are not marked stale.
			if (OperationInfo<T>.Info.Equals(GetItemCore(i, j), value)) return;
			SetItemImpl(i, j, value);
			GetEditCounterImpl().Edited();
		}
		#region AssignManager
		/// <summary>
		/// Writable derived types override both this and SetItemImpl. AssignImpl, AssignCore and
		/// ToEditableMatrix check this flag before writing.
		/// </summary>
		protected virtual bool SetItemImplemented() { return false; }
		protected virtual void SetItemImpl(int i, int j, T value) { throw Checker.NotSupported(); }
		protected virtual Func<int> AssignFunctionImpl(IEditableMatrix<T> target) { return null; }
		protected Func<int> AssignFunction(IEditableMatrix<T> target)
		{
			// A derived override takes priority. The fallback copies values and returns the larger
			// of the two overlap sizes: for this 3x5 and a 4x2 target, min(3,4)=3 and min(5,2)=2,
			// so it returns 3.
			return AssignFunctionImpl(target) ?? new Func<int>(() =>
			{
				MatrixCalculatorCore.AssignValues<T>(target, this);
				var dim = Math.Max(Math.Min(DimI, target.DimI), Math.Min(DimJ, target.DimJ));
				return dim;
			});
		}
		protected virtual ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.Undefined; }
		protected virtual EditCounter GetEditCounterImpl() { return EditCounter.NullCounter; }
		public void ValueEdited()
		{
			// A null counter from a derived type is replaced by NullCounter, so the call does not
			// fail.
			var counter = this.GetEditCounterImpl() ?? EditCounter.NullCounter;
			counter.Edited();
		}
		#endregion
		protected void AssignImpl(IMatrix<T> source)
		{
			// Throws when this matrix is not writable, even if source is null.
			Checker.StateTrue(SetItemImplemented());
			if (source == null) return;
			var t = this as IAssignableMatrix<T>;
			var s = source as Matrix<T>;
			// When both sides are Matrix<T> and this is assignable, copying goes through
			// AssignManager, so the edit counters decide whether anything is copied.
			if (s != null && t != null)
			{
				AssignCore(t, s).Assign();
				return;
			}
			// Otherwise only the overlapping block is copied, e.g. a 3x3 target from a 2x4 source
			// copies 2x3. SetItemImpl is called directly, bypassing the equality check in
			// SetItemCore, and the counter is bumped once at the end.
			var l = Math.Min(DimI, source.DimI);
			var k = Math.Min(DimJ, source.DimJ);
			for (int i = 0; i < l; i++)
			{
				for (int j = 0; j < k; j++)
				{
					SetItemImpl(i, j, source[i, j]);
				}
			}
			var counter = this.GetEditCounterImpl();
			if (counter != null) counter.Edited();
		}
		protected static AssignManager<TTarget, TSource> AssignCore<TTarget, TSource>(TTarget target, TSource source)
			where TTarget : IAssignableMatrix<T> where TSource : Matrix<T>
		{
			Checker.ArgumentTrue(target != null);
			Checker.ArgumentNotNull(source);
			// The target must be writable, or the manager could not obtain an editable wrapper.
			Checker.StateTrue(target.AsBase.SetItemImplemented());
			var ans = new AssignManager<TTarget, TSource>(target, source);
			return ans;
		}
		internal virtual object __GetData(bool forAssign) { return null; }
		internal Func<int> __AssignFunction()
		{
			var editable = ToEditableMatrix();
			// Returns null for a matrix that is not writable.
			return editable != null ? AssignFunction(editable) : null;
		}
		private IEditableMatrix<T> ToEditableMatrix()
		{
			return SetItemImplemented() ? new EditableMatrix(this) : null;
		}
		#endregion
		#region Inner Types
		#region AssignManager
		public sealed partial class AssignManager<TTarget, TSource> : MatrixAssignManagerCore
			where TTarget : IAssignableMatrix<T> where TSource : Matrix<T>
		{
			/// <summary>
			/// The assign function is fixed here from the source against an editable wrapper of the
			/// target, so later calls to Assign reuse it.
			/// </summary>
			internal AssignManager(TTarget target, TSource source)
			{
				_target = target;
				_source = source;
				var editable = _target.AsBase.ToEditableMatrix();
				Checker.StateTrue(editable != null);
				_assign = _source.AssignFunction(editable);
			}
			public sealed override int Assign()
			{
				var targetCounter = _target.AsBase.GetEditCounterImpl() ?? EditCounter.NullCounter;
				var sourceCounter = _source.GetEditCounterImpl();
				// Copies only when the target's counter reports it is behind the source's.
				// Afterwards the target records the source counter, so a repeated Assign with no
				// intervening edits skips the copy.
				if (targetCounter.NeedUpdate(sourceCounter))
				{
					var ans = _assign();
					targetCounter.Edited(_source.GetEditCounterImpl());
					return ans;
				}
				// On a skipped copy, the return value is the larger target dimension rather than
				// the overlap size.
				return Math.Max(_target.DimI, _target.DimJ);
			}
			public TTarget Target { get { return _target; } }
			public TSource Source { get { return _source; } }
			public TTarget AssignedResult()
			{
				// Runs the assignment, whose copy may be skipped by the counter check, and returns
				// the same target instance.
				Assign();
				return _target;
			}
		}
		#endregion
		#region Element
		partial class EditableMatrix : PelsaVanCore.NonElement, IEditableMatrix<T>, IDimension, IEnumerable, ISyncCollection
		{
			Matrix<T> IComposite<Matrix<T>>.CompositeBase { get { return _owner; } }
			/// <summary>
			/// Wraps the owner behind the editable interfaces. Every setter calls SetItemImpl
			/// directly, so writes through this wrapper skip the equality check and do not bump the
			/// owner's edit counter.
			/// </summary>
			internal EditableMatrix(Matrix<T> owner) { _owner = owner; }
			void IAssignable<IMatrix<T>>.Assign(IMatrix<T> value)
			{
				// Copies values without any edit counter comparison, unlike AssignManager.Assign.
				MatrixCalculatorCore.AssignValues<T>(this, value);
			}
			T IEditableMatrix<T>.this[int i, int j]
			{
				get { return _owner.GetItemCore(i, j); }
				set { _owner.SetItemImpl(i, j, value); }
			}
			T IMatrix<T>.this[int i, int j]
			{
				get { return _owner.GetItemCore(i, j); }
			}
			T IMatrixSetter<T>.this[int i, int j]
			{
				set { _owner.SetItemImpl(i, j, value); }
			}
			T IEditableKeyValueCollection<Indexes2, T>.this[Indexes2 index]
			{
				get { return _owner.GetItemCore(index.I, index.J); }
				set { _owner.SetItemImpl(index.I, index.J, value); }
			}
			T IKeyValueCollection<Indexes2, T>.this[Indexes2 index]
			{
				get { return _owner.GetItemCore(index.I, index.J); }
			}
			T IKeyValueSetter<Indexes2, T>.this[Indexes2 index]
			{
				set { _owner.SetItemImpl(index.I, index.J, value); }
			}
			int IMatrix.DimI { get { return _owner.DimI; } }
			int IMatrix.DimJ { get { return _owner.DimJ; } }
			/// <summary>
			/// Dim is the total element count, e.g. 12 for a 3x4 owner.
			/// </summary>
			int IDimension.Dim { get { return _owner.DimI * _owner.DimJ; } }
			TensorTypes IDimension.Type { get { return _owner.Type; } }
			IEnumerable<Indexes2> IKeyCollection<Indexes2>.Keys { get { return _owner.Collection.Keys; } }
			IDimension<T> IKeyValueCollection<Indexes2, T>.Values { get { return _owner.Collection.Values; } }
			IDictionary<Indexes2, T> IComposite<IDictionary<Indexes2, T>>.CompositeBase { get { return _owner.Collection as IDictionary<Indexes2, T>; } }
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return TypeInference.ReturnAs<IEnumerable>(_owner).GetEnumerator();
			}
			bool ISyncCollection.IsSynchronized { get { return _owner.IsSynchronized; } }
			object ISyncCollection.SyncRoot { get { return _owner.SyncRoot; } }
			public sealed override string ToString() { return _owner.ToString(); }
		}
		#endregion
		#region Column
		sealed partial class ValuesCollection : VeiledKeyValueSizeFixedDictionaryCore<Indexes2, T>
		{
			public Matrix<T> CompositeBase { get { return _owner; } }
			public ValuesCollection(Matrix<T> owner) { _owner = owner; }
			public sealed override bool TryGetValue(Indexes2 key, out T value)
			{
				// An out-of-range key yields default(T) and false instead of throwing.
				if (0 <= key.I && 0 <= key.J && key.I < _owner.DimI && key.J < _owner.DimJ)
				{
					value = _owner.GetItemCore(key.I, key.J);
					return true;
				}
				else
				{
					value = default(T);
					return false;
				}
			}
			protected sealed override IEnumerator<KeyValuePair<Indexes2, T>> GetEnumeratorImpl()
			{
				// Pairs are produced in the row-major order of Indexes, reading each element when
				// the enumeration reaches it.
				var ans = _owner.Indexes.Select(key => TypeInference.KeyValuePair(key, _owner.GetItemCore(key.I, key.J))).GetEnumerator();
				return ans;
			}
			protected sealed override int CountImpl() { return _owner.DimI * _owner.DimJ; }
			protected sealed override IEnumerable GetBaseCollection() { return _owner; }
			protected sealed override T GetValueCore(Indexes2 key) { return base.GetValueCore(key); }
			protected sealed override TensorTypes IndexModeImpl() { return _owner.Type; }
			/// <summary>
			/// The collection is read-only unless the owner itself implements
			/// IKeyValueSetter&lt;Indexes2, T&gt;.
			/// </summary>
			protected sealed override bool IsReadOnlyImpl() { return !(_owner is IKeyValueSetter<Indexes2, T>); }
			/// <summary>
			/// Writes go through SetItemCore, so equal values are skipped and real changes bump the
			/// edit counter.
			/// </summary>
			protected sealed override void SetImplCore(Indexes2 key, T value) { _owner.SetItemCore(key.I, key.J, value); }
			public sealed override string ToString() { return _owner.ToString(); }
		}
		partial class ReadonlyVectorCollection : VectorCollectionCore<T>
		{
			public Matrix<T> CompositeBase { get { return _owner; } }
		}
		#endregion
		#region IIndexesCollection
		public IEnumerable<Indexes2> Indexes
		{
			get
			{
				// Row-major order: a 2x2 matrix yields (0,0), (0,1), (1,0), (1,1). The sequence is
				// deferred, so it uses DimI and DimJ as they are when it is enumerated.
				var ans = Enumerable.Range(0, DimI).SelectMany(i => Enumerable.Range(0, DimJ).Select(j => new Indexes2(i, j)));
				return ans;
			}
		}
		int IDimension.Dim { get { return DimI * DimJ; } }
		T IKeyValueCollection<Indexes2, T>.this[Indexes2 index] { get { return GetItemCore(index.I, index.J); } }
		protected IEditableKeyValueCollection<Indexes2, T> GetEditableKeyValueCollection()
		{
			// Created on first request and reused afterwards.
			if (_pairs == null) _pairs = TypeInference.ToEditableCollection<Indexes2, T>(this, TensorTypes.EditModeFixedSize);
			return _pairs;
		}
		#endregion
		#region GetPairs
		/// <summary>
		/// The ValuesCollection is created once on first use and stored in _values.
		/// </summary>
		protected internal KeyValueCollection<Indexes2, T, KeyValuePair<Indexes2, T>> Collection { get { return _values = _values ?? new ValuesCollection(this); } }
		IDictionary<Indexes2, T> IComposite<IDictionary<Indexes2, T>>.CompositeBase { get { return Collection as IDictionary<Indexes2, T>; } }
		IEnumerable<Indexes2> IKeyCollection<Indexes2>.Keys { get { return Collection.Keys; } }
		IDimension<T> IKeyValueCollection<Indexes2, T>.Values { get { return Collection.Values; } }
		/// <summary>
		/// Non-generic enumeration yields element values only, not index pairs.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() { return Collection.Values.GetEnumerator(); }
		#endregion
		#region Tools
		internal static void GetIndexes(IIndexes indexes, out int i, out int j)
		{
			// Missing coordinates default to 0: a null index gives (0,0), and a one-element index
			// {5} gives (5,0).
			i = j = 0;
			if (indexes == null) return;
			if (0 < indexes.Dim) i = indexes[0];
			if (1 < indexes.Dim) j = indexes[1];
		}
		#endregion
		#region Interface
		#region ITensor<T>
		T ITensor<T>.this[IIndexes indexes]
		{
			get { int i, j; GetIndexes(indexes, out i, out j); return GetItemCore(i, j); }
		}
		int ITensor.TensorRank { get { return 2; } }
		int ITensor.TensorDim(int rank)
		{
			switch (rank)
			{
				case 0: return DimI;
				case 1: return DimJ;
				// Any rank beyond the two matrix axes reports a size of 1.
				default: return 1;
			}
		}
		#endregion
		#region ISyncCollection
		public virtual bool IsSynchronized { get { return false; } }
		/// <summary>
		/// Locking on this instance ensures only one sync object is ever created, even under
		/// concurrent first access.
		/// </summary>
		public object SyncRoot { get { lock (this) { if (_sync_root == null) _sync_root = new object(); } return _sync_root; } }
		#endregion
		#endregion
		#endregion
		#region Operator
		#region ~(scalar)
		public static Matrix<T> operator ~(Matrix<T> value)
		{
			// Transpose is called with its default hermitian = true.
			return value.Transpose();
		}
		#region ^(matrix,power)
		public static Matrix<T> operator ^(Matrix<T> value, int power)
		{
			return value.MatrixPowered(power);
		}
		#endregion
		#endregion
		public static Matrix<T> operator &(Matrix<T> left, Matrix<T> right)
		{
			// The matrix product is cached before it is returned, whereas * calls Multiply.
			return left.MultiplyMatrix(right).Cache();
		}
		#endregion
		#region SubClass
		public SingularValueDecomposed SingularValueDecompose()
		{
			return SingularValueDecomposeCore();
		}
		#endregion
		#region Dimension specifiedOperation

		#region 単項演算
		/// <summary>べき乗(整数のみ)</summary>
		public Generl MatrixPowered(int power) { return MatrixPoweredCore(power); }
		/// <summary>対角行列に変換</summary>
		public Matrix<T> Diagonal() { return DiagonalCore(); }
		/// <summary>転置行列に変換</summary>
		public Matrix<T> Transpose(bool hermitian = true) { return TransposeCore(hermitian); }
		#endregion

		#region 2項演算
		#region [行列積]
		/// <summary>行列積を求める.次元が合わなかった場合は例外を生成する</summary>
		public Matrix<T> MultiplyMatrix(Matrix<T> value)
		{
			return MultiplyMatrixCore(value);
		}
		#endregion
		#endregion
		/// <summary>逆行列を求める.行列の場合,次元が合わなかった場合は例外を生成する</summary>
		public Matrix<T> Inverse(MatrixInverseMethod? method = null, T epshilon = default(T))
		{
			return InverseCore(method, epshilon);
		}

		/// <summary>行列式を求める.</summary>
		public Scalar Determinant()
		{
			return DeterminantCore();
		}
		/// <summary>ベクトルの取得(行列の場合は横ベクトル,横行列の場合は縦ベクトル)</summary>
		public Vector GetVector(int j)
		{
			return GetVectorCore(j);
		}

		Matrix<T> ISquareMatrix<Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, T, Dimension, Dimension>.Determinant()
		{ return DeterminantCore(); }
		Matrix<T> ISquareMatrix<Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, T, Dimension, Dimension>.MatrixPowered(int power)
		{ return MatrixPowered(power); }
		IMatrix<T> MultiplyMatrixCore(IMatrix<T> value)
		{ return MultiplyMatrix(value as Matrix<T>); }
		/// <summary>
		/// The result is converted to TMIK through object, so a result of another type fails at run
		/// time with a cast exception.
		/// </summary>
		TMIK INumericalMatrix<Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, T, Dimension, Dimension, Dimension>.MultiplyMatrix<TMIK, TMKI, TMJK, TMKJ, TMKK, TMK_, TM_K, TDK>(TMJK value) { return (TMIK)(object)MultiplyMatrixCore((IMatrix<T>)value); }
		#endregion
		#region Common operation
		#region Calculate
		/// <summary>行列要素の演算</summary>
		public Matrix<TResult> Calculate<TResult>(Func<T, TResult> calc, Func<TResult, T> reverse = null)
		{ return this.CalculateCore(calc, reverse); }
		/// <summary>行列要素の演算</summary>
		public Matrix<TResult> Calculate<TResult, TB>(Matrix<TB> b, Func<T, TB, TResult> calc, Func<TResult, TB, T> reverse = null)
		{ return this.CalculateCore(b, calc, reverse); }
		/// <summary>行列要素の演算</summary>
		public Matrix<TResult> Calculate<TResult, TB, TC>(Matrix<TB> b, Matrix<TC> c, Func<T, TB, TC, TResult> calc, Func<TResult, TB, TC, T> reverse = null)
		{ return this.CalculateCore(b, c, calc, reverse); }
		/// <summary>行列要素の演算</summary>
		public sealed override Matrix<T> Calculate(Func<T, T> calc, Func<T, T> reverse = null)
		{ return this.CalculateCore(calc, reverse); }
		/// <summary>行列要素の演算</summary>
		public sealed override Matrix<T> Calculate(Matrix<T> b, Func<T, T, T> calc, Func<T, T, T> reverse = null)
		{ return this.CalculateCore(b, calc, reverse); }
		/// <summary>行列要素の演算</summary>
		public sealed override Matrix<T> Calculate(Matrix<T> b, Matrix<T> c, Func<T, T, T, T> calc)
		{ return this.CalculateCore(b, c, calc); }
		#endregion
		#region Operator
		#region +(others)
		public static Matrix<T> operator +(Matrix<T> left, Matrix<T> right)
		{
			return left.Add(right);
		}
		#endregion

		#region -(others)
		public static Matrix<T> operator -(Matrix<T> left, Matrix<T> right)
		{
			// Subtraction is computed as adding the negated right operand.
			return left.Add(right.ToMinus());
		}
		#endregion

		#region *(others)
		public static Matrix<T> operator *(Matrix<T> left, Matrix<T> right)
		{
			return left.Multiply(right);
		}
		#endregion

		#region /(others)
		public static Matrix<T> operator /(Matrix<T> left, Matrix<T> right)
		{
			// Division multiplies by the right operand's ToInverse result.
			return left.Multiply(right.ToInverse());
		}
		#endregion
		#endregion
		#endregion
		#endregion
		/// <summary>
		/// Returns this instance unchanged.
		/// </summary>
		public sealed override Matrix<T> Cast { get { return this; } }
	}

	partial class Matrix<T> : IMatrix<T>, IComposite<IDictionary<Indexes2, T>>, ISquareMatrix<Matrix<T>, Matrix<T>, Matrix<T>, Matrix<T>, T, Dimension, Dimension>
	{
		partial class EditableMatrix : IComposite<Matrix<T>>
		{
		}
	}
}
