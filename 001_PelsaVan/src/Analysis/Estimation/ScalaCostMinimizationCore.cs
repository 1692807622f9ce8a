/*
 * Base classes for minimizers that tune a single parameter of a cost function, selected by index.
 * The loop variant runs its work as a lazy iterator of states, and Update enumerates that iterator
 * to the end and returns the last cost it stored. The default loop only sets the parameter to
 * InitialValue and evaluates the cost once.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	[SerializableAttribute]
	public abstract class ScalaCostMinimizationCore<T>: PelsaVan.ComponentModel.PelsaVanCore.NonElement
	{
		private readonly int _index;
		private readonly ICostMinimizingFunction<T> _function;

		public ICostMinimizingFunction<T> Function
		{
			get { return _function; }
		}

		protected ScalaCostMinimizationCore( ICostMinimizingFunction<T> function, int index = 0 )
		{
			@Checker.ArgumentNotNull( function );
			// The index must select one of the function's parameters.
			@Checker.ArgumentInnerRange( function.Parameters.Dim, index );

			_function = function;
			_index = index;
		}

		public T ParameterValue
		{
			// Reads and writes the parameter directly on the function object passed to the
			// constructor, since that object is stored without cloning.
			get { return _function.Parameters[_index].Value; }
			set { _function.Parameters[_index].Value = value; }
		}
		public override string ToString()
		{
			return ToTypeString() + ":" + _function.ToString();
		}

		public abstract T Update();
	}
	[SerializableAttribute]
	public abstract class ScalaCostLoopMinimizationCore<T>: ScalaCostMinimizationCore<T>
	{
		private int _max_count;
		private T _initial_value;
		private T _answer_cost;

		public int MaxCount
		{
			get { return _max_count; }
			set
			{
				@Checker.ArgumentTrue( _max_count >= 0 );
				_max_count = value;
			}
		}
		public T InitialValue
		{
			get { return _initial_value; }
			set { _initial_value = value; }
		}
		public T MinimizeCost
		{
			get { return _answer_cost; }
			protected set { _answer_cost = value; }
		}

		public ScalaCostLoopMinimizationCore( ICostMinimizingFunction<T> function, int index = 0 )
			: base( function, index )
		{
			_max_count = 16;
			_initial_value = OperationInfo.ConstReal<T>(0.0);
			// MinimizeCost holds an invalid value until a loop has computed a cost.
			_answer_cost = OperationInfo.ConstInvalid<T>();
		}

		public virtual IEnumerable<CostLoopMinimizationState> UpdatingLoop()
		{
			// Nothing runs until the sequence is enumerated; subclasses can yield more states
			// between parameter changes and cost updates.
			ParameterValue = InitialValue;
			yield return CostLoopMinimizationState.ParameterChanged;
			_answer_cost = Function.CalculateCost();
			yield return CostLoopMinimizationState.CostUpdated;
			yield return CostLoopMinimizationState.CostMinimized;
		}
		public sealed override T Update()
		{
			UpdatingLoop().Eval();
			return _answer_cost;
		}
	}
}
