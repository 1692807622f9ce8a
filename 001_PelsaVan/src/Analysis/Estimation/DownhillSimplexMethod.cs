/*
 * Minimizes a cost function over its parameter vector with the downhill simplex (Nelder–Mead)
 * method, keeping n + 1 candidate points for n parameters. Each vertex owns a
 * DownhillSimplexVector with a cloned function, and the vertices are sorted by cost through this
 * class's own IComparer. Two scratch vertices are shared by all steps: _new holds candidates and
 * initializer attempts, and _mirror holds the centroid and then the reflected point. The simplex
 * must be filled by UpdateInitialValues or UpdateAllValues before UpdateResult runs its
 * reflection, expansion, contraction and shrink loop. Each update then publishes the lowest-cost
 * vertex found at the last sort to the result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Analysis.Estimation
{
	[SerializableAttribute]
	public partial class DownhillSimplexMethod<T> : NonElement, ICostMinimizationMethod<T>, ICloneable<ICostMinimizationMethod<T>>, IComparer<DownhillSimplexVector<T>>
	{
		/// <summary>
		/// The parameter count n converted to T, used to turn the sum of the n best vertices into
		/// their centroid.
		/// </summary>
		internal readonly T _x_n = default(T);
		/// <summary>
		/// Taken once in the constructor, before the working parameters are set to zero.
		/// </summary>
		internal readonly T _cost_zero;
		private readonly DownhillSimplexResult<T> _result;
		/// <summary>
		/// Contraction factor; must stay in (0, 1), and _lambda_1_sub is always kept equal
		/// to 1 - _lambda_1 so the blend weights sum to 1.
		/// </summary>
		private T _lambda_1 = OperationInfo.ConstReal<T>( 0.4 );
		/// <summary>
		/// Expansion factor, accepted only above 1; _lambda_2_sub is kept at 1 - _lambda_2, so the
		/// default 2.0 gives -1.
		/// </summary>
		private T _lambda_2 = OperationInfo.ConstReal<T>( 2.0 );
		private T _lambda_1_sub = OperationInfo.ConstReal<T>( 0.6 );
		private T _lambda_2_sub = OperationInfo.ConstReal<T>( -1.0 );
		private T _epsilon_mul = OperationInfo.ConstReal<T>( 0.001 );
		/// <summary>
		/// Number of reflection iterations one UpdateResult call runs.
		/// </summary>
		private int _calculation_count = 100;

		public T ParameterLambda1
		{
			get { return _lambda_1; }
			// Values outside (0, 1) are ignored, so both contraction weights stay unchanged.
			set
			{
				if( _f.Compare( _f.x0, value ) < 0 &&
					_f.Compare( value, _f.p1 ) < 0 )
				{
					_lambda_1 = value;
					_lambda_1_sub = _f.sub( _f.p1, _lambda_1 );
				}
			}
		}
		public T ParameterLambda2
		{
			get { return _lambda_2; }
			// A value of 3, for example, sets the sub weight to -2, so an expansion becomes
			// 3·reflected − 2·worst.
			set
			{
				if( _f.Compare( _f.p1, value ) < 0 )
				{
					_lambda_2 = value;
					_lambda_2_sub = _f.sub( _f.p1, _lambda_2 );
				}
			}
		}

		public T EpsilonForGradientMul
		{
			get { return _epsilon_mul; }
			// The value is accepted only when it is below 1 and differs from the current one, so
			// the result is notified only on a real change.
			set
			{
				if( _f.Compare( value, _f.p1 ) < 0 &&
					_f.Compare( _epsilon_mul, value ) != 0 )
				{
					_epsilon_mul = value;
					_result.EpsilonForGradientUpdated();
				}
			}
		}
		public int CalculationCount
		{
			get { return _calculation_count; }
			set { _calculation_count = value.LimitMin( 1 ); }
		}

		private readonly DownhillSimplexVector<T> _new;
		private readonly DownhillSimplexVector<T> _mirror;
		/// <summary>
		/// Holds n + 1 vertices; after each Sort(this), index 0 has the lowest cost and the last
		/// index the highest.
		/// </summary>
		private readonly DownhillSimplexVector<T>[] _simplex_list;
		private readonly OperationInfo<T>.FunctionsSet _f;

		public DownhillSimplexVector<T> Cache
		{
			get { return _new; }
		}
		public DownhillSimplexVector<T> Simplex( int index )
		{
			return _simplex_list[index];
		}
		public int SimplexDim
		{
			get { return _simplex_list.Length; }
		}
		public DownhillSimplexResult<T> Result
		{
			get { return _result; }
		}
		ICostMinimizationResult<T> ICostMinimizationMethod<T>.Result
		{
			get { return _result; }
		}

		
		public Func<int, int, T> ValueMakerMultiply
			( Func<int, int, double> mulValue, Func<int, int, int> originalSimplexIndex = null )
		{			
			// By default the source vertex is s itself. Math.Abs applied after % wraps indices:
			// with 3 vertices, 4 gives 1 and -1 gives 1.
			originalSimplexIndex = originalSimplexIndex ?? ( ( s, i ) => s );
			return ( int s, int i ) =>
			{
				var mul = _f.cast( mulValue( s, i ) );
				var orgv = this[Math.Abs( originalSimplexIndex( s, i ) % SimplexDim )][i];
				var value = _f.mul( orgv, mul );
				return value;
			};
		}
		public Func<int, int, T> ValueMakerAdd
			( Func<int, int, double> addValue, Predicate<int, int> varianced = null, Func<int, int, int> originalSimplexIndex = null )
		{
			originalSimplexIndex = originalSimplexIndex ?? ( ( s, i ) => s );
			varianced = varianced ?? ( ( s, i ) => false );
			return ( int s, int i ) =>
			{
				var orgv = this[Math.Abs( originalSimplexIndex( s, i ) % SimplexDim )][i];
				var add = _f.cast( addValue( s, i ) );
				// The offset is scaled by the spread only when the spread is nonzero and below
				// orgv²; for example, orgv 3, sd 0.5 and add 2 give 3 + 1 = 4.
				if( varianced( s, i ) )
				{
					var sd = EstimatedStandardDivision( i );
					if( !OperationInfo.IsSameValue<T>( sd, 0 ) && _f.Compare( sd, _f.mul( orgv, orgv ) ) < 0 )
					{
						add = _f.mul( add, sd );
					}
				}
				var value = _f.add( orgv, add );
				return value;
			};
		}
		public Predicate<IEditableVector<T>, int> Initializer( Func<int, int, T> valueMaker, Predicate<int, int> where = null, bool checkHessian = false )
		{
			@Checker.ArgumentNotNull( valueMaker );

			// where(i, 0) decides both whether vertex i is touched at all and whether coordinate 0
			// is written; returning false leaves the vertex unchanged.
			return ( IEditableVector<T> vec, int i ) =>
			{
				if( where == null || where( i, 0 ) )
				{
					for( int j = 0; j < vec.Dim; j++ )
					{
						if( where == null || where( i, j ) )
						{
							vec[j] = valueMaker( i, j );
						}
					}
					return true;
				}
				return false;
			};
		}
		public Predicate<T, T> AssignAllower( Func<double> limit )
		{
			// With limit 0.1 and an old cost of 10, an updated cost is accepted only if it is
			// below 1.1 × 10 = 11.
			return ( T old, T updated ) =>
				_f.Compare( updated, _f.mul( _f.cast( 1 + Math.Abs( limit() ) ), old )) < 0;
		}

		public ICostMinimizationMethod<T> Clone()
		{
			return new DownhillSimplexMethod<T>( this );
		}
		private DownhillSimplexMethod( DownhillSimplexMethod<T> copy )
		{
			_f = OperationInfo.GetFunctions<T>( true, true );
			
			@Checker.ArgumentNotNull( copy );

			_x_n = copy._x_n;
			_cost_zero = copy._cost_zero;
			_lambda_1 = copy._lambda_1;
			_lambda_2 = copy._lambda_2;
			_lambda_1_sub = copy._lambda_1_sub;
			_lambda_2_sub = copy._lambda_2_sub;
			_epsilon_mul = copy._epsilon_mul;
			_calculation_count = copy._calculation_count;
			_new = new DownhillSimplexVector<T>( copy._new );
			_mirror = new DownhillSimplexVector<T>( copy._mirror );
			// Each vertex is rebuilt through the vector copy constructor, which clones its
			// function, so the clone iterates independently.
			_simplex_list = copy._simplex_list.Select( smp => new DownhillSimplexVector<T>( smp ) ).ToArray();
			_result = new DownhillSimplexResult<T>( this, copy._result );
		}
		public DownhillSimplexMethod( ICostMinimizingFunction<T> function, bool initialize = false )
		{
			_f = OperationInfo.GetFunctions<T>( true, true );
				
			@Checker.ArgumentNotNull( function );
			@Checker.ArgumentTrue( function.Parameters.Dim > 0 );

			_x_n = OperationInfo.ConstInt<T>( function.Parameters.Dim );
			_new = new DownhillSimplexVector<T>( function );
			_cost_zero = _new.Function.CalculateZeroCost();
			{ _new.Function.Assign( _f.x0.Cache().Repeat( function.Parameters.Dim ) ); }
			_new.UadateValue();
			_mirror = new DownhillSimplexVector<T>( _new );
			// All n + 1 vertices start at the same zero point, so the simplex has no volume until
			// initial values are set.
			_simplex_list = Enumerable.Range( 0, function.Parameters.Dim + 1 ).Select( _ => new DownhillSimplexVector<T>( _new ) ).ToArray();
			_result = new DownhillSimplexResult<T>( this, function );
			if( initialize )
			{
				// The default initializer sets coordinate i of vertex i to 1 and leaves the last
				// vertex at zero; for n = 2 this gives (1,0), (0,1) and (0,0).
				this.UpdateInitialValues( null );
			}
		}

		int IComparer<DownhillSimplexVector<T>>.Compare( DownhillSimplexVector<T> x, DownhillSimplexVector<T> y )
		{
			// Sorts in ascending cost order, which every Sort(this) in this class relies on.
			return _f.Compare( x.Cost, y.Cost );
		}


		public IEditableVector<T> this [int index]
		{
			get { return _simplex_list[index].Parameters; }
		}
		public T Cost( int index )
		{
			return _simplex_list[index].Cost;
		}
		public T EstimatedStandardDivision( int index )
		{
			// Measures how widely coordinate index is spread across all vertices.
			var sd = _f.sqrt( _simplex_list.Select( s => s.Parameters[index] ).Variance() );
			return sd;
		}
		public bool UpdateInitialValues( Predicate<IEditableVector<T>, int> initializer, Predicate<T, T> assignAllower = null, int assignTryCount = 1 )
		{
			initializer = initializer ?? (( vec, i ) =>
			{
				if( 0 <= i && i < vec.Dim )
				{
					vec[i] = _f.p1;
					return true;
				}
				return false;
			} );

			var s = false;
			assignTryCount = assignTryCount.LimitMin( 1 );
			for( var i = 0; i < _simplex_list.Length; i++ )
			{
				for( var j = 0; j < assignTryCount; j++ )
				{
					// Each attempt restarts from the vertex's current values, so rejected attempts
					// do not build on each other.
					_new.AssignValues( _simplex_list[i], false );
					if( initializer( _new.Parameters, i ) )
					{
						_new.UadateValue();
						// A rejected attempt keeps the old vertex; the method returns true if at
						// least one vertex was replaced.
						if( assignAllower == null || assignAllower( _simplex_list[i].Cost, _new.Cost ) )
						{
							_simplex_list[i].AssignValues( _new, false );
							s = true;
							break;
						}
					}
				}
			}
			// Sorting before publishing makes the result receive the lowest-cost vertex.
			_simplex_list.Sort( this );
			_result.Update( _simplex_list[0] );
			return s;
		}
		public void UpdateInitialValues()
		{
			// Recomputes every cached cost, for example after the function itself has changed, and
			// then re-sorts.
			for( var i = 0; i < _simplex_list.Length; i++ )
			{
				_simplex_list[i].UadateValue();
			}
			_simplex_list.Sort( this );
			_result.Update( _simplex_list[0] );
		}
		public void UpdateResultToZero()
		{
			_result.UpdateToZero();
		}
		public void UpdateAllValues( Func<int, T> valuesMaker )
		{
			@Checker.ArgumentNotNull( valuesMaker );
			for( var i = 0; i < _new.Parameters.Dim; i++ )
			{
				_new.Parameters[i] = valuesMaker( i );
			}
			_new.UadateValue();
			// Collapses the simplex to a single point: every vertex gets the same parameters and
			// cost, so no sort is needed.
			for( var i = 0; i < _simplex_list.Length; i++ )
			{
				_simplex_list[i].AssignValues( _new, false );
			}
			_result.Update( _simplex_list[0] );
		}

		public bool UpdateResult()
		{
			// l is the index of the worst vertex; it is at least 1 because Dim > 0, so l - 1 below
			// is valid.
			var l = _simplex_list.Length - 1;
			for( var j = 0; j < _calculation_count; j++ )
			{
				_simplex_list.Sort( this );
				
				for( var i = 0; i < _new.Parameters.Dim; i++ )
				{
					// The centroid of every vertex but the worst is accumulated in _mirror.
					_mirror.Parameters[i] = _f.x0;
				}
				for( var i = 0; i < l; i++ )
				{
					for( var p = 0; p < _new.Parameters.Dim; p++ )
					{
						_mirror.Parameters[p] = _f.add( _mirror.Parameters[p], _simplex_list[i].Parameters[p] );
					}
				}
				for( var i = 0; i < _new.Parameters.Dim; i++ )
				{
					// Reflection: 2 × (sum / n) - worst, i.e. the worst vertex mirrored through
					// the mean of the other n vertices.
					_mirror.Parameters[i] = _f.sub( _f.mul( _f.div( _mirror.Parameters[i], _x_n ), _f.p2 ), _simplex_list[l].Parameters[i] );
				}
				_mirror.UadateValue();
				// When the reflection is no better than the worst vertex, the code contracts: new
				// = λ1·reflected + (1−λ1)·worst, which with the defaults is 0.4·reflected +
				// 0.6·worst, a point between the two.
				if( _f.Compare( _mirror.Cost, _simplex_list[l].Cost ) >= 0 )
				{
					for( var i = 0; i < _new.Parameters.Dim; i++ )
					{
						_new.Parameters[i] = _f.add( _f.mul( _lambda_1, _mirror.Parameters[i] ), _f.mul( _lambda_1_sub, _simplex_list[l].Parameters[i] ) );
					}
					_new.UadateValue();
				}
				else
				{
					// Expansion step: new = λ2·reflected + (1−λ2)·worst, which with the defaults
					// is 2·reflected − worst.
					for( var i = 0; i < _new.Parameters.Dim; i++ )
					{
						_new.Parameters[i] = _f.add( _f.mul( _lambda_2, _mirror.Parameters[i] ), _f.mul( _lambda_2_sub, _simplex_list[l].Parameters[i] ) );
					}
					_new.UadateValue();
					// With λ2 = 2 the threshold is (best + worst) / 2; for best 1 and worst 9 it
					// is 5. A reflected cost of 4 keeps the expanded point unless that point's
					// cost exceeds 9; otherwise the reflected point is swapped into _new.
					if( _f.Compare( _mirror.Cost, _f.div( _f.sub( _simplex_list[0].Cost, _f.mul( _lambda_2_sub, _simplex_list[l].Cost ) ), _lambda_2 ) ) >= 0 ||
						_f.Compare( _new.Cost, _simplex_list[l].Cost ) > 0 )
					{
						_new.SwapValues( _mirror );
					}
				}
				// When the candidate is no better than the second-worst vertex, it is discarded
				// and every other vertex moves halfway toward the best vertex.
				if( _f.Compare( _new.Cost, _simplex_list[l - 1].Cost ) >= 0 )
				{
					for( var i = 1; i < _simplex_list.Length; i++ )
					{
						for( var p = 0; p < _new.Parameters.Dim; p++ )
						{
							_simplex_list[i].Parameters[p] = _f.div( _f.add( _simplex_list[i].Parameters[p], _simplex_list[0].Parameters[p] ), _f.p2);
						}
						_simplex_list[i].UadateValue();
					}
				}
				else
				{
					// A swap replaces copying: the worst slot receives the candidate's objects,
					// and the old worst vertex becomes the new scratch.
					_new.SwapValues( _simplex_list[l] );
				}
			}
			_result.Update( _simplex_list[0] );
			return false;
		}
		public override string ToString()
		{
			var str = ToTypeString() + " " + _simplex_list[0].Function.Model.Name;
			return str;
		}
	}
}
