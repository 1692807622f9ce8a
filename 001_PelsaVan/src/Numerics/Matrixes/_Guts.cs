/*
 * Cache-backed versions of the general, square, vector, VecTrs and scalar matrix shapes, whose
 * values are filled by a refill delegate rather than stored directly by callers. Each type keeps
 * an array, or a single value for the scalar. On every read it compares _cache_counter with
 * _source_counter and refills through _assin_self when the source has moved on. Edits are reported
 * against the source counter, and the raw cache array is handed out only for assignment.
 */
using System;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Numerics.Matrixes
{
    internal partial class _ArrayFunctionalMatrix<T, TDI, TDJ> : Matrix<T>.Generl.Dim<TDI, TDJ>
        where TDI : Dimension.NotStaticOne
        where TDJ : Dimension.NotStaticOne
    {
        /// <summary>
        /// When _cache_counter reports that _source_counter has moved on, it first records the
        /// source state in the cache counter, then refills through _assin_self and returns that
        /// value. When nothing changed it returns the larger dimension, for example 5 for a 3-by-5
        /// matrix.
        /// </summary>
        public int AssignSelf()
        {
            if (_cache_counter.NeedUpdate(_source_counter))
            {
                _cache_counter.Edited(_source_counter);
                return _assin_self();
            }
            return Math.Max(DimI, DimJ);
        }

        /// <summary>
        /// Does not copy anything itself; it returns the delegate _assigner builds for the target,
        /// for the caller to run.
        /// </summary>
        protected sealed override Func<int> AssignFunctionImpl(IEditableMatrix<T> target)
        {
            return _assigner(target);
        }
        /// <summary>
        /// Edits are reported against the source's counter, not the cache's.
        /// </summary>
        protected sealed override EditCounter GetEditCounterImpl() { return _source_counter; }
        protected sealed override T GetItemCore(int i, int j)
        {
            // Every read checks the cache first, so the values returned follow the latest source
            // state.
            AssignSelf();
            return _array[i, j];
        }
        protected sealed override void SetItemImpl(int i, int j, T value)
        {
            // Writes go straight into _array without a refresh check.
            _array[i, j] = value;
        }
        protected sealed override bool SetItemImplemented()
        {
            return true;
        }
        internal sealed override object __GetData(bool forAssign)
        {
            // Only assignment gets the raw array. Other callers get null and must read through
            // GetItemCore, which refreshes first.
            if (!forAssign) { return null; }
            return _array;
        }
        /// <summary>
        /// Cache, where the plain array types report OriginalSource.
        /// </summary>
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.Cache; }

        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayFunctionalSquare<T, TDI> : Matrix<T>.Generl.Square<TDI>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>
        /// Same refresh rule as the general matrix: refill when the source has moved on, otherwise
        /// return the larger dimension.
        /// </summary>
        public int AssignSelf()
        {
            if (_cache_counter.NeedUpdate(_source_counter))
            {
                _cache_counter.Edited(_source_counter);
                return _assin_self();
            }
            return Math.Max(DimI, DimJ);
        }

        protected sealed override Func<int> AssignFunctionImpl(IEditableMatrix<T> target)
        {
            return _assigner(target);
        }
        protected sealed override EditCounter GetEditCounterImpl() { return _source_counter; }
        protected sealed override T GetItemCore(int i, int j)
        {
            // The refresh runs before the square's array is read.
            AssignSelf();
            return _array[i, j];
        }
        protected sealed override void SetItemImpl(int i, int j, T value)
        {
            _array[i, j] = value;
        }
        protected sealed override bool SetItemImplemented()
        {
            return true;
        }
        internal sealed override object __GetData(bool forAssign)
        {
            // The raw array is given only for assignment.
            if (!forAssign) { return null; }
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.Cache; }

        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayFunctionalVector<T, TDI> : Matrix<T>.Vector.Dim<TDI>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>
        /// Same refresh rule; for an n-by-1 vector the fallback value is n when n is at least 1.
        /// </summary>
        public int AssignSelf()
        {
            if (_cache_counter.NeedUpdate(_source_counter))
            {
                _cache_counter.Edited(_source_counter);
                return _assin_self();
            }
            return Math.Max(DimI, DimJ);
        }

        protected sealed override Func<int> AssignFunctionImpl(IEditableMatrix<T> target)
        {
            return _assigner(target);
        }
        protected sealed override EditCounter GetEditCounterImpl() { return _source_counter; }
        protected sealed override T GetItemCore(int i)
        {
            // The refresh runs before the row is read; only one index is needed.
            AssignSelf();
            return _array[i];
        }
        protected sealed override void SetItemImpl(int i, T value)
        {
            _array[i] = value;
        }
        protected sealed override bool SetItemImplemented()
        {
            return true;
        }
        internal sealed override object __GetData(bool forAssign)
        {
            // The raw array is given only for assignment.
            if (!forAssign) { return null; }
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.Cache; }
        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayFunctionalVecTrs<T, TDI> : Matrix<T>.VecTrs.Dim<TDI>
        where TDI : Dimension.NotStaticOne
    {
        /// <summary>
        /// Same refresh rule for the VecTrs shape.
        /// </summary>
        public int AssignSelf()
        {
            if (_cache_counter.NeedUpdate(_source_counter))
            {
                _cache_counter.Edited(_source_counter);
                return _assin_self();
            }
            return Math.Max(DimI, DimJ);
        }

        protected sealed override Func<int> AssignFunctionImpl(IEditableMatrix<T> target)
        {
            return _assigner(target);
        }
        protected sealed override EditCounter GetEditCounterImpl() { return _source_counter; }
        protected sealed override T GetItemCore(int j)
        {
            // The refresh runs before the column is read from the single row.
            AssignSelf();
            return _array[j];
        }
        protected sealed override void SetItemImpl(int j, T value)
        {
            _array[j] = value;
        }
        protected sealed override bool SetItemImplemented()
        {
            return true;
        }
        internal sealed override object __GetData(bool forAssign)
        {
            // The raw array is given only for assignment.
            if (!forAssign) { return null; }
            return _array;
        }
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.Cache; }

        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
    internal partial class _ArrayFunctionalScalar<T> : Matrix<T>.Scalar
    {
        /// <summary>
        /// Same refresh rule. With both dimensions at one, the fallback value is 1.
        /// </summary>
        public int AssignSelf()
        {
            if (_cache_counter.NeedUpdate(_source_counter))
            {
                _cache_counter.Edited(_source_counter);
                return _assin_self();
            }
            return Math.Max(DimI, DimJ);
        }

        protected sealed override Func<int> AssignFunctionImpl(IEditableMatrix<T> target)
        {
            return _assigner(target);
        }
        protected sealed override EditCounter GetEditCounterImpl() { return _source_counter; }
        protected sealed override T GetItemCore()
        {
            // The refresh runs before the single value is returned.
            AssignSelf();
            return _array;
        }
        protected sealed override void SetItemImpl(T value)
        {
            _array = value;
        }
        protected sealed override bool SetItemImplemented()
        {
            return true;
        }
        /// <summary>
        /// Cache, like the other functional shapes.
        /// </summary>
        protected sealed override ValueReferenceType GetAssignTypeImpl() { return ValueReferenceType.Cache; }

        public sealed override bool IsSynchronized
        {
            get { return false; }
        }
    }
}
