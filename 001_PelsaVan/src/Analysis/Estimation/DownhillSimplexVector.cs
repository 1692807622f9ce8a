/*
 * Represents one simplex vertex, made of a private clone of the cost function, a parameter vector
 * and the cached cost at that point; the method class moves points between vertices by assigning
 * or swapping them.
 */
using System;

using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	[SerializableAttribute]
	public partial class DownhillSimplexVector<T>: PelsaVan.ComponentModel.PelsaVanCore.NonElement
	{
		private T _cost;
		private ICostMinimizingFunction<T> _function;
		private ParameterVector<T> _parameter;


		internal DownhillSimplexVector( ICostMinimizingFunction<T> function )
		{
			// The clone lets each vertex evaluate its cost without sharing function state with the
			// other vertices.
			_function = function.Clone();
			@Checker.NotNull( _function );
			_parameter = new ParameterVector<T>( _function.Parameters );
			_cost = default( T );
		}
		internal DownhillSimplexVector( DownhillSimplexVector<T> copy )
			: this( copy._function )
		{
			_parameter.SetValues( copy._parameter );
			_cost = copy._cost;
		}

		/// <summary>
		/// Cost is a cached value: writing to Parameters does not refresh it until this method
		/// runs.
		/// </summary>
		public void UadateValue()
		{
			_cost = _function.CalculateCost();
		}
		public void SwapValues( DownhillSimplexVector<T> other )
		{
			// All three references are exchanged together, so each parameter vector stays paired
			// with its own function and no values are copied.
			TypeInference.Swap( ref _cost, ref other._cost );
			TypeInference.Swap( ref _parameter, ref other._parameter );
			TypeInference.Swap( ref _function, ref other._function );
		}
		public void AssignValues( DownhillSimplexVector<T> other, bool calcurate )
		{
			// A null source leaves the parameters unchanged and only resets the cost to the
			// function's zero cost.
			if( other == null )
			{
				_cost = _function.CalculateZeroCost( calcurate );
				return;
			}
			_parameter.SetValues( other._parameter );
			if( calcurate )
			{
				_cost = _function.CalculateCost();
				return;
			}
			// Without recalculation the source's cost is copied, which is correct only because the
			// parameters were copied from the same source.
			_cost = other.Cost;
		}

		public T Cost
		{
			get { return _cost; }
		}
		public IEditableVector<T> Parameters
		{
			get { return _parameter; }
		}
		public ICostMinimizingFunction<T> Function
		{
			get { return _function; }
		}

		public override string ToString()
		{
			var str = _function.Model.Name + "Simplex";
			return str;
		}
	}
}
