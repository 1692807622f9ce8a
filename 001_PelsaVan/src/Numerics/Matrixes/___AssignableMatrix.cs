/*
 * Wraps caller-supplied delegates as writable matrix views in five shapes: general, square, column
 * vector, row vector (VecTrs) and scalar. Reads go through GetItemCore to the getter delegate, and
 * writes go through SetItemImpl to the setter delegate. The wrapper stores no elements, so every
 * access reflects whatever state the delegates close over. Dimensions and the edit counter are
 * handed to the base constructor unchanged. Each class reports assign-type flags that are masked
 * once at construction, and on request it builds an assign function for a target matrix, either
 * from the optional assigner or, for the scalar, from its own getter.
 */
using System;

namespace PelsaVan.Numerics.Matrixes
{
	internal partial class _FunctionalAssignableMatrix<T, TDI, TDJ> : AssignableMatrix<T, TDI, TDJ>
		where TDI : Dimension.NotStaticOne
		where TDJ : Dimension.NotStaticOne
	{
		/// <summary>
		/// Getter for element (i, j); it is called on every read, so values are never cached here.
		/// </summary>
		private readonly Func<int, int, T> _items;
		/// <summary>
		/// Setter for element (i, j); it receives every write routed through SetItemImpl.
		/// </summary>
		private readonly Action<int, int, T> _items_setter;
		/// <summary>
		/// Optional factory: given a target matrix, it returns a function that performs the
		/// assignment and yields an int. It stays null when the constructor argument is omitted.
		/// </summary>
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		/// <summary>
		/// Computed once in the constructor and returned unchanged by GetAssignTypeImpl.
		/// </summary>
		private readonly ValueReferenceType _type;
		public _FunctionalAssignableMatrix(
			TDI dimI, TDJ dimJ,
			EditCounter counter,
			Func<int, int, T> items, Action<int, int, T> itemsSetter,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ, counter)
		{
			// Both delegates are required. The assigner is not checked because null is its allowed
			// default, and counter goes straight to the base constructor without a check here.
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(itemsSetter, 1);
			this._items = items;
			this._items_setter = itemsSetter;
			this._assigner = assigner;
			// Because & binds tighter than |, this is (type & MacroValid) | PipeRefered. Only the
			// caller's MacroValid bits survive, and PipeRefered is always added, so a type with no
			// MacroValid bits ends up as PipeRefered alone.
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		/// <summary>
		/// The assigner defaults to null; without one this returns null, and the base
		/// AssignFunction falls back to an element-by-element copy.
		/// </summary>
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			return this._assigner?.Invoke(target);
		}
		#endregion

		#region not-override
		protected sealed override T GetItemCore(int i, int j)
		{
			// i and j reach the delegate exactly as the base class passes them; no range check
			// happens in this class.
			return this._items(i, j);
		}
		protected sealed override void SetItemImpl(int i, int j, T value)
		{
			this._items_setter(i, j, value);
		}
		/// <summary>
		/// Reports false because the delegates are invoked without any locking in this class.
		/// </summary>
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalAssignableSquare<T, TDI> : AssignableSquare<T, TDI>
		where TDI : Dimension.NotStaticOne
	{
		private readonly Func<int, int, T> _items;
		private readonly Action<int, int, T> _items_setter;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		private readonly ValueReferenceType _type;
		/// <summary>
		/// dimI and dimJ share the type TDI, and both go unchanged to the base constructor.
		/// </summary>
		public _FunctionalAssignableSquare(
			TDI dimI, TDI dimJ,
			EditCounter counter,
			Func<int, int, T> items, Action<int, int, T> itemsSetter,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ, counter)
		{
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(itemsSetter, 1);
			this._items = items;
			this._items_setter = itemsSetter;
			this._assigner = assigner;
			// Same masking as the general wrapper: (type & MacroValid) | PipeRefered.
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		/// <summary>
		/// The assigner runs at this call with target, and the function it returns runs later when
		/// the assignment is carried out.
		/// </summary>
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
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
			this._items_setter(i, j, value);
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalAssignableVector<T, TDI> : AssignableVector<T, TDI>
		where TDI : Dimension.NotStaticOne
	{
		/// <summary>
		/// Getter indexed by row only; the column dimension is fixed by Dimension.One in the
		/// constructor.
		/// </summary>
		private readonly Func<int, T> _items;
		private readonly Action<int, T> _items_setter;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		private readonly ValueReferenceType _type;
		public _FunctionalAssignableVector(
			TDI dimI, Dimension.One dimJ,
			EditCounter counter,
			Func<int, T> items, Action<int, T> itemsSetter,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ, counter)
		{
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(itemsSetter, 1);
			this._items = items;
			this._items_setter = itemsSetter;
			this._assigner = assigner;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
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
			// The single index is the row, because this shape has exactly one column.
			return this._items(i);
		}
		protected sealed override void SetItemImpl(int i, T value)
		{
			this._items_setter(i, value);
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalAssignableVecTrs<T, TDJ> : AssignableVecTrs<T, TDJ>
		where TDJ : Dimension.NotStaticOne
	{
		/// <summary>
		/// Row-vector counterpart of the vector wrapper: dimI is Dimension.One, so the single index
		/// is the column j.
		/// </summary>
		private readonly Func<int, T> _items;
		private readonly Action<int, T> _items_setter;
		private readonly Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> _assigner;
		private readonly ValueReferenceType _type;
		public _FunctionalAssignableVecTrs(
			Dimension.One dimI, TDJ dimJ,
			EditCounter counter,
			Func<int, T> items, Action<int, T> itemsSetter,
			ValueReferenceType type,
			Func<PelsaVan.Collections.Generic.IEditableMatrix<T>, Func<int>> assigner = null)
			: base(dimI, dimJ, counter)
		{
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(itemsSetter, 1);
			this._items = items;
			this._items_setter = itemsSetter;
			this._assigner = assigner;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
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
			// j is passed to the delegate as given; there is no row index to supply.
			return this._items(j);
		}
		protected sealed override void SetItemImpl(int j, T value)
		{
			this._items_setter(j, value);
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}

	internal partial class _FunctionalAssignableScalar<T> : AssignableScalar<T>
	{
		/// <summary>
		/// There is no assigner field, because a scalar builds its assign function from this
		/// getter.
		/// </summary>
		private readonly Func<T> _items;
		private readonly Action<T> _items_setter;
		private readonly ValueReferenceType _type;
		public _FunctionalAssignableScalar(
			Dimension.One dimI, Dimension.One dimJ,
			EditCounter counter,
			Func<T> items, Action<T> itemsSetter,
			ValueReferenceType type)
			: base(dimI, dimJ, counter)
		{
			// Unlike the other shapes, the constructor has no assigner parameter at all.
			Checker.ArgumentNotNull(items, 1);
			Checker.ArgumentNotNull(itemsSetter, 1);
			this._items = items;
			this._items_setter = itemsSetter;
			this._type = type & ValueReferenceType.MacroValid | ValueReferenceType.PipeRefered;
		}
		#region override
		protected sealed override ValueReferenceType GetAssignTypeImpl()
		{
			return this._type;
		}
		protected sealed override Func<int> AssignFunctionImpl(PelsaVan.Collections.Generic.IEditableMatrix<T> target)
		{
			// The returned closure reads the getter only when it is invoked, not when it is built,
			// so it copies the value current at assignment time into target[0, 0] and returns 1.
			// The setter delegate plays no part.
			var cast = target;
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
			// Writes to the single element go straight to the setter delegate with no index.
			this._items_setter(value);
		}
		public sealed override bool IsSynchronized
		{
			get { return false; }
		}
		#endregion
	}
}
