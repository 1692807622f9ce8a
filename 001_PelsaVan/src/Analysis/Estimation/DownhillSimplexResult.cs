/*
 * Reports the results of a downhill simplex run: the cost of the held simplex, the owner's zero
 * cost, and standard errors and Hessian entries computed from the function. HessianUpdate builds
 * the Hessian lazily. A flag marks it stale whenever Update, UpdateToZero or
 * EpsilonForGradientUpdated changes what it depends on. A call with quick set to true never builds
 * the Hessian. Such a call gets an invalid or zero value until a non-quick call has built it.
 */
using System;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Runtime;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Analysis.Estimation
{
    public partial class DownhillSimplexResult<T> 
        : CostMinimizationResultCore<T>
    {
        private readonly DownhillSimplexMethod<T> _owner;
        private readonly DownhillSimplexVector<T> _simplex;
        private readonly IAssignableGenerl<T> _hessian;
        private readonly Matrix<T>.Generl _std_inv;
        private bool _std_updated;

        /// <summary>
        /// The inverse is built on the Hessian matrix, so it follows each update of the Hessian.
        /// </summary>
        private DownhillSimplexResult(DownhillSimplexMethod<T> owner, DownhillSimplexVector<T> simplex)
            : base(simplex.Function)
        {
            _owner = owner;
            _simplex = simplex;
            _hessian = simplex.Function.NewMatrix();
            _std_inv = _hessian.AsMatrix.Inverse();
        }

        internal DownhillSimplexResult(DownhillSimplexMethod<T> owner, ICostMinimizingFunction<T> function)
            : this(owner, new DownhillSimplexVector<T>(function))
        {
            // Only the function-based constructor calls UadateValue on its new simplex; the copy
            // constructor keeps the simplex as built from the copied one.
            _simplex.UadateValue();
        }

        internal DownhillSimplexResult(DownhillSimplexMethod<T> owner, DownhillSimplexResult<T> copy)
            :this(owner, new DownhillSimplexVector<T>(copy._simplex))
        {
        }

        public ICostMinimizingFunction<T> Function
        {
            get { return _simplex.Function; }
        }

        public sealed override T CostMin
        {
            get { return _simplex.Cost; }
        }

        public sealed override T CostZero
        {
            get { return _owner._cost_zero; }
        }
        
        public void UpdateToZero()
        {
            _simplex.AssignValues(null, false);
            // Both UpdateToZero and Update move the simplex, so the Hessian must be rebuilt before
            // it is read again; clearing the flag forces that on the next non-quick read.
            _std_updated = false;
        }

        public void Update(DownhillSimplexVector<T> bestSimplex)
        {
            Checker.ArgumentNotNull(bestSimplex, 1);
            _simplex.AssignValues(bestSimplex, true);
            _std_updated = false;
        }

        internal void EpsilonForGradientUpdated()
        {
            _std_updated = false;
        }
        
        public sealed override T StandardError(int i, bool quick = false)
        {
            var info = OperationInfo<T>.Info;
            // The invalid constant is returned when no numeric info exists for T, or when quick is
            // true and the Hessian is stale.
            if (info == null || !HessianUpdate(quick))
                return OperationInfo.ConstInvalid<T>();
            var diag = _std_inv[i, i];
            // The result keeps the sign of the diagonal entry: 4 gives 2, and -9 gives -3, so no
            // square root of a negative number is taken.
            if (info.Compare(diag, info.ConstInt(0)) >= 0)
            {
                return info.Sqrt(diag);
            }
            else
            {
                return info.Negate(info.Sqrt(info.Negate(diag)));
            }
        }

        [EstimationResult(Index = 50, ExpOutput = true)]
        public T HessianDiagonalValue(int index, bool quick = true)
        {
            // quick defaults to true here, so calling with only an index returns zero until a
            // non-quick call has built the Hessian.
            if (!HessianUpdate(quick))
                return OperationInfo.ConstInt<T>(0);
            return ((IEditableMatrix<T>)_hessian)[index,index];
        }

        /// <summary>
        /// Returns true when the Hessian is current. A stale Hessian with quick set gives false and
        /// nothing is computed. Otherwise the Hessian is rebuilt using the owner's
        /// EpsilonForGradientMul and marked current.
        /// </summary>
        private bool HessianUpdate(bool quick)
        {
            if (!_std_updated)
            {
                if (quick)
                    return false;
                _simplex.Function.MakeHessianMatrix((IMatrixSetter<T>)_hessian, _owner.EpsilonForGradientMul);
                _std_updated = true;
            }
            return _std_updated;
        }

        [EstimationResult(Index = 48, ExpOutput = true)]
        public T HessianValue(int i, int j, bool quick)
        {
            if (!HessianUpdate(quick))
                return OperationInfo.ConstInt<T>(0);
            return ((IEditableMatrix<T>)_hessian)[i, j];
        }

        [EstimationResult(Index = 64)]
        public T EpsilonForGradientMul
        {
            get { return _owner.EpsilonForGradientMul; }
        }

        public sealed override ICostMinimizingFunction<T> Clone()
        {
            // The clone shares the owner but gets a new simplex built from this result's simplex.
            var result = new DownhillSimplexResult<T>(_owner, this);
            return result;
        }

        public override string ToString()
        {
            return _owner + "Result";
        }
        
    }
}
