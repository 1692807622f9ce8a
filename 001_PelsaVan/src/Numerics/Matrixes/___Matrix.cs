/*
 * Wraps a getter delegate as read-only matrix views in the same five shapes: general, square,
 * column vector, row vector and scalar. Unlike the assignable wrappers, these take no setter:
 * SetItemImplemented reports false and SetItemImpl hands writes to the base class. Each class
 * keeps the edit counter itself, checks it for null and returns it through GetEditCounterImpl,
 * while the base constructor receives only the dimensions. Assign type and assign function follow
 * the assignable pattern: flags masked at construction, plus an optional assigner or, for the
 * scalar, a copy of the getter's current value.
 */
using System;

namespace PelsaVan.Numerics.Matrixes
{
	#region general, square, vector, trsvector

	internal partial class _FunctionalMatrix<T, TDI, TDJ> : Matrix<T>.Generl.Dim<TDI, TDJ>
		where TDI : Dimension.NotStaticOne
		where TDJ : Dimension.NotStaticOne
	{
		/// <summary>
		/// Getter for element (i, j); it is invoked on each read, and results are not cached.
		/// </summary>
		private readonly Func<int, int, T> _items;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		/// <summary>
		/// Held here rather than passed to the base constructor, and returned as-is by
		/// GetEditCounterImpl.
		/// </summary>
		private readonly EditCounter _counter;
		private readonly ValueReferenceType _type;
		public _FunctionalMatrix(
			TDI dimI, TDJ dimJ,
			EditCounter counter,
			Func<int, int, T> items,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ)
		{
			// counter is required because GetEditCounterImpl returns it directly. assigner, by
			// contrast, may be null.
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(counter, 1);
			this._items = items;
			this._assigner = assigner;
			this._counter = counter;
			// By operator precedence this is (type & MacroValid) | PipeRefered: caller bits
			// outside MacroValid are dropped and PipeRefered is always set.
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override EditCounter GetEditCounterImpl()
		{
			return this._counter;
		}
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			// The assigner is optional in the constructor; without one this returns null, and the
			// base AssignFunction falls back to an element-by-element copy.
			return this._assigner?.Invoke(target);
		}
		#endregion

		#region not-override
		protected sealed override T GetItemCore(int i, int j)
		{
			return this._items(i, j);
		}
		/// <summary>
		/// There is no setter delegate, so the write is left to the base implementation instead of
		/// reaching the getter's source.
		/// </summary>
		protected sealed override void SetItemImpl(int i, int j, T value)
		{
			base.SetItemImpl(i, j, value);
		}
		/// <summary>
		/// Returns false, matching SetItemImpl above, which adds no write path of its own.
		/// </summary>
		protected sealed override bool SetItemImplemented()
		{
			return false;
		}
		public sealed override bool IsSynchronized
		{
			// false, because no locking surrounds the getter in this class.
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalSquare<T, TDI> : Matrix<T>.Generl.Square<TDI>
		where TDI : Dimension.NotStaticOne
	{
		private readonly Func<int, int, T> _items;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		private readonly EditCounter _counter;
		private readonly ValueReferenceType _type;
		/// <summary>
		/// One dimension type TDI serves both rows and columns.
		/// </summary>
		public _FunctionalSquare(
			TDI dimI, TDI dimJ,
			EditCounter counter,
			Func<int, int, T> items,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ)
		{
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(counter, 1);
			this._items = items;
			this._assigner = assigner;
			this._counter = counter;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override EditCounter GetEditCounterImpl()
		{
			return this._counter;
		}
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			// Invokes the assigner now with target; the function it returns, or null, is what
			// later performs the assignment.
			return this._assigner?.Invoke(target);
		}
		#endregion

		#region not-override
		protected sealed override T GetItemCore(int i, int j)
		{
			return this._items(i, j);
		}
		protected sealed override void SetItemImpl(int i, int j, T value)
		{
			// Same as the general read-only wrapper: writes fall through to the base class.
			base.SetItemImpl(i, j, value);
		}
		protected sealed override bool SetItemImplemented()
		{
			return false;
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalVector<T, TDI> : Matrix<T>.Vector.Dim<TDI>
		where TDI : Dimension.NotStaticOne
	{
		/// <summary>
		/// Row-indexed getter; the column dimension is the fixed Dimension.One.
		/// </summary>
		private readonly Func<int, T> _items;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		private readonly EditCounter _counter;
		private readonly ValueReferenceType _type;
		public _FunctionalVector(
			TDI dimI, Dimension.One dimJ,
			EditCounter counter,
			Func<int, T> items,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ)
		{
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(counter, 1);
			this._items = items;
			this._assigner = assigner;
			this._counter = counter;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override EditCounter GetEditCounterImpl()
		{
			return this._counter;
		}
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			return this._assigner?.Invoke(target);
		}
		#endregion

		#region not-override
		protected sealed override T GetItemCore(int i)
		{
			return this._items(i);
		}
		protected sealed override void SetItemImpl(int i, T value)
		{
			// With no setter, the write goes to the base implementation, and SetItemImplemented
			// below reports false.
			base.SetItemImpl(i, value);
		}
		protected sealed override bool SetItemImplemented()
		{
			return false;
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalVecTrs<T, TDJ> : Matrix<T>.VecTrs.Dim<TDJ>
		where TDJ : Dimension.NotStaticOne
	{
		/// <summary>
		/// Column-indexed getter for the one-row shape, since dimI is Dimension.One.
		/// </summary>
		private readonly Func<int, T> _items;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		private readonly EditCounter _counter;
		private readonly ValueReferenceType _type;
		public _FunctionalVecTrs(
			Dimension.One dimI, TDJ dimJ,
			EditCounter counter,
			Func<int, T> items,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ)
		{
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(counter, 1);
			this._items = items;
			this._assigner = assigner;
			this._counter = counter;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override EditCounter GetEditCounterImpl()
		{
			return this._counter;
		}
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			return this._assigner?.Invoke(target);
		}
		#endregion

		#region not-override
		protected sealed override T GetItemCore(int j)
		{
			return this._items(j);
		}
		protected sealed override void SetItemImpl(int j, T value)
		{
			// The index j is forwarded unchanged to the base write path.
			base.SetItemImpl(j, value);
		}
		protected sealed override bool SetItemImplemented()
		{
			return false;
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalScalar<T> : Matrix<T>.Scalar
	{
		/// <summary>
		/// The scalar takes no assigner; its assign function is built from this getter.
		/// </summary>
		private readonly Func<T> _items;
		private readonly EditCounter _counter;
		private readonly ValueReferenceType _type;
		public _FunctionalScalar(
			Dimension.One dimI, Dimension.One dimJ,
			EditCounter counter,
			Func<T> items,
			ValueReferenceType type)
			: base(dimI, dimJ)
		{
			Checker.ArgumentNotNull(items, 1);
			// As in the other read-only shapes, the counter must be non-null because it is
			// returned directly.
			Checker.ArgumentNotNull(counter, 1);
			this._items = items;
			this._counter = counter;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override EditCounter GetEditCounterImpl()
		{
			return this._counter;
		}
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			var cast = target;
			// The closure evaluates the getter each time it is invoked, so it writes the value
			// current at assignment time into target[0, 0]. The 1 it returns is fixed.
			return () => { cast[0, 0] = this._items(); return 1; };
		}
		#endregion

		#region not-override
		protected sealed override T GetItemCore()
		{
			return this._items();
		}
		protected sealed override void SetItemImpl(T value)
		{
			// Writes to the single element are left to the base class, and SetItemImplemented
			// below reports false.
			base.SetItemImpl(value);
		}
		protected sealed override bool SetItemImplemented()
		{
			return false;
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	#endregion
}
