/*
 * Computes descriptive statistics and tests over numbered data columns of any numeric T, with
 * arithmetic done through an operation set fetched per instance. StatisticalValuesCore derives
 * variance, standard deviation, covariance and the test values from four abstract inputs: total
 * weight, averages, fluctuations (sums of squared deviations) and a correlation matrix.
 * StatisticalValues stores those inputs in arrays and refreshes them through a template Update
 * that zeroes the arrays before a subclass fills them. StatisticalValues2D computes weighted
 * two-column statistics, regression lines and eigenvalues, with frozen and rescaled snapshot
 * variants. StatisticalArrays computes the same stored values directly from double arrays.
 */
using PelsaVan;
using PelsaVan.Collections.Generic;
using PelsaVan.Numerics;
using System;
using System.Diagnostics.Contracts;
using System.Linq;

namespace PelsaVan.Analysis
{
	using System.Collections.Generic;
	using Numerics.Matrixes;

	#region StatisticalValuesBase

	/// <summary>
	/// 統計値を表すインスタンスの基底クラスです。
	/// </summary>
	/// <typeparam name="T">演算可能な単純データ型。</typeparam>
	public abstract partial class StatisticalValuesCore<T> : ReadOnlyPipeList<IDataHead>
	{
		/// <summary>
		/// Arithmetic set for T, used for every computation here and by nested line classes through
		/// their owner; it is assigned before the argument checks in both constructors.
		/// </summary>
		internal readonly OperationInfo<T>.FunctionsSet f;
		/// <summary>
		/// Number of columns; also the list count, since CountImpl returns it.
		/// </summary>
		private readonly int _dim;

		/// <summary>
		/// 全体の重みを返します。
		/// </summary>
		public abstract T TotalWaight { get; }
		/// <summary>
		/// 列の平均値を返します。
		/// </summary>
		public abstract T Average( int index );
		/// <summary>
		/// 列の変動を返します。
		/// </summary>
		public abstract T[] FluctuationArray { get; }
		/// <summary>
		/// 列間の相関係数を返します。
		/// </summary>
		public abstract T[,] StandardFluctuationArray { get; }
		/// <summary>
		/// データ数を返します。
		/// </summary>
		public abstract int DataCount { get; }
		/// <summary>
		/// 統計量を更新します。
		/// </summary>
		public abstract bool Update( EditCounter source = null );
		/// <summary>
		/// 複製を作成します。
		/// </summary>
		public abstract StatisticalValuesCore<T> Clone();

		/// <summary>
		/// 整数をTに変換する操作をします。
		/// </summary>
		/// <param name="i">値</param>
		/// <returns>値を表すインスタンス。</returns>
		protected T tFromInteger( int i )
			=> OperationInfo.ConstInt<T>( i );
		#region Program

		/// <summary>
		/// Collects the difference fluctuation of every unordered column pair with i &lt; j,
		/// dropping values that f.Info.IsValid rejects. For Dim = 3 the possible keys are (0,1),
		/// (0,2) and (1,2); a pair is absent rather than stored as an invalid value.
		/// </summary>
		internal Dictionary<Indexes2, T> DifferenceFluctuationDictionary()
		{
			var ret = new Dictionary<Indexes2, T>();
			for( int i = 0; i < Dim; i++ )
			{
				for( int j = i + 1; j < Dim; j++ )
				{
					T value = DifferenceFluctuation( i, j );
					if( !f.Info.IsValid(value) ) continue;

					var key = new Indexes2( i, j );
					ret[key] = value;
				}
			}
			return ret;
		}
		#endregion
		#region CompatibilityTestValues

		/// <summary>
		/// 母集団の差変動を求めます。
		/// </summary>
		/// <param name="indexI">列1インデックス</param>
		/// <param name="indexJ">列2インデックス</param>
		/// <returns>列1インデックスと列2インデックスの母集団の差変動。</returns>
		public virtual T DifferenceFluctuation( int indexI, int indexJ )
			=> f.sub( f.@add( Fluctuation( indexI ), Fluctuation( indexJ ) ), f.mul( tFromInteger( 2 ), Covariance( indexI, indexJ ) ) );
		#endregion
		#region Basis

		/// <summary>
		/// 開始します。
		/// </summary>
		/// <param name="dim">目標変数の数。</param>
		protected StatisticalValuesCore( int dim )
		{
			// Both constructors fetch the operation set the same way, so a copy never shares f
			// with its source.
			f = OperationInfo.GetFunctions<T>( true, true, false, false );
			// Dim must be positive; zero or negative dim fails here.
			Checker.ArgumentTrue( dim > 0, 1 );
			_dim = dim;
		}

		/// <summary>
		/// 開始します。
		/// </summary>
		/// <param name="copy">元になるインスタンス。</param>
		protected StatisticalValuesCore( StatisticalValuesCore<T> copy )
		{
			f = OperationInfo.GetFunctions<T>( true, true, false, false );
			Checker.ArgumentNotNull( copy, 1 );
			_dim = copy._dim;
		}

		/// <summary>
		/// 統計総量キャッシュを作成します。
		/// </summary>
		/// <param name="removeIndex">除外するデータのインデックス。</param>
		/// <returns>記憶された統計総量。サンプル数が0の場合null。</returns>
		/// <remarks>
		/// removeIndexを0以上を指定すると指定されたインデックスのデータを除外できます。
		/// </remarks>
		public virtual StatisticalValuesCore<T> Cache( int removeIndex = -1 )
			=> ( removeIndex < 0 )
			? ( new StatisticalValuesCoreMemento<T>( this ) )
			: ( new StatisticalValuesCoreMemento<T>( this, removeIndex ) );

		#endregion
		#region Inherites

		/// <summary>
		/// 目標変数の数。
		/// </summary>
		public int Dim => _dim;
		/// <summary>
		/// Makes the read-only list length equal to the number of columns, not to the number of
		/// data rows.
		/// </summary>
		protected sealed override int CountImpl() => _dim;
		#endregion
		/// <summary>
		/// Returns the column header at index through the list's GetValue.
		/// </summary>
		public IDataHead GetDataType( int index )
			=> GetValue( index );
		#region Template

		/// <summary>
		/// Reads straight from FluctuationArray, so the value is whatever the last Update stored;
		/// no recomputation happens here.
		/// </summary>
		public T Fluctuation( int index )
			=> FluctuationArray[index];
		/// <summary>
		/// The matrix entry is a correlation coefficient, with 1 on the diagonal after an update.
		/// </summary>
		public T CorrelationCoefficient( int indexI, int indexJ )
			=> StandardFluctuationArray[indexI, indexJ];

		/// <summary>
		/// 分散を求めます。
		/// </summary>
		/// <param name="index">列のインデックス</param>
		/// <param name="impartial">不偏母集団であるならtrue。</param>
		/// <returns>分散。</returns>
		public T Variance( int index, bool impartial = true )
		{
			// The divisor is W − 1 for the unbiased estimate and W otherwise. With fluctuation 20
			// and W = 5, the unbiased variance is 20/4 = 5 and the population variance is 20/5 =
			// 4.
			var virt = impartial ? f.@add( TotalWaight, tFromInteger( -1 ) ) : TotalWaight;
			T ret = f.div( Fluctuation(index), virt );
			return ret;
		}

		/// <summary>
		/// 標準偏差を求めます。
		/// </summary>
		/// <param name="index">列のインデックス</param>
		/// <param name="impartial">不偏母集団であるならtrue。</param>
		/// <returns>標準偏差。</returns>
		public T StandardDeviation( int index, bool impartial = true )
		{
			// Square root of Variance, so the impartial flag picks the same W − 1 or W divisor.
			T ret = f.sqrt( Variance( index, impartial ) );
			return ret;
		}

		/// <summary>
		/// 共分散を求めます。
		/// </summary>
		/// <param name="indexI">列1のインデックス</param>
		/// <param name="indexJ">列2のインデックス</param>
		/// <returns>共分散。</returns>
		public T Covariance( int indexI, int indexJ )
		{
			// Rebuilds the cross-product sum as r·√(Si·Sj) from the stored correlation. It stays
			// on the same scale as the fluctuations and is not divided by the weight: with Si = 4,
			// Sj = 9 and r = 0.5 it gives 3.
			T ret = f.mul( CorrelationCoefficient( indexI, indexJ ), f.sqrt( f.mul( Fluctuation( indexI ), Fluctuation( indexJ ) ) ) );
			return ret;
		}

		/// <summary>
		/// 平均値の差を計算します。
		/// </summary>
		/// <param name="indexI">列1のインデックス</param>
		/// <param name="indexJ">列2のインデックス</param>
		/// <returns>平均値の差。</returns>
		public T DifferenceAverage( int indexI, int indexJ )
		{
			// Plain difference of the two stored column averages, in index order i minus j.
			T ret = f.sub( Average( indexI ), Average( indexJ ) );
			return ret;
		}

		/// <summary>
		/// 母分散の差を計算します。
		/// </summary>
		/// <returns>母分散の差。</returns>
		public T DifferenceVariance( int indexI, int indexJ )
		{
			// Divides by W − 1, matching the unbiased Variance. For example, a difference
			// fluctuation of 12 with W = 5 gives 3.
			T ret = f.div( DifferenceFluctuation( indexI, indexJ ), f.@add( TotalWaight, tFromInteger( -1 ) ) );
			return ret;
		}
		#endregion
		#region CompatibilityTest

		/// <summary>
		/// 母平均値のz値(t値)を求めます。
		/// </summary>
		/// <param name="index">列のインデックス</param>
		/// <param name="target">比較対象とする水準。</param>
		/// <returns>標準正規分布の累積確率。</returns>
		public T TestDifferenceOfAverageValue( int index, T target )
		{
			// z is |mean − target| divided by the standard error of the mean and is passed to
			// NormSDist.
			T z = f.abs( f.div( f.sub( Average( index ), target ), f.div( StandardDeviation( index, true ), f.sqrt( tFromInteger( DataCount ) ) ) ) );
			// Converts the absolute z value into the standard normal cumulative probability, which
			// is what the method returns.
			T size = Statistics.NormSDist( z );
			return size;
		}

		/// <summary>
		/// 母平均値の差の検定をします。
		/// </summary>
		/// <param name="indexA">比較される列１のインデックス</param>
		/// <param name="indexB">比較される列２のインデックス</param>
		/// <param name="dataB">比較する列２の所属するインスタンス。</param>
		public T TestDifferenceOfAverage( int indexA, int indexB, StatisticalValuesCore<T> dataB = null )
		{
			// Without a second instance the two columns are treated as paired observations of this
			// instance, using the difference average, the difference variance and this DataCount.
			if( dataB == null )
			{
				var re = Statistics.PairedTTest( DifferenceAverage( indexA, indexB ), DifferenceVariance( indexA, indexB ), DataCount );
				return re;
			}
			else
			{
				// With a second instance, an F test of the two variances runs first, and its
				// result picks pooled or separate variances for the t test.
				T size = TestDifferenceOfVariance( indexA, indexB, dataB );
				var funcs = OperationInfo.Info<T>();
				// A variance test result of 0.05 or more takes the variances as equal (pooled t test).
				bool endVariance = funcs.Compare( size, funcs.ConstReal( 0.05 ) ) >= 0;
				// Each side supplies its own average, unbiased variance and DataCount, so the two
				// instances may have different row counts.
				var re = Statistics.TTest( Average( indexA ), dataB.Average( indexB ), Variance( indexA, true ), dataB.Variance( indexB, true ), DataCount, dataB.DataCount, endVariance );
				return re;
			}
		}

		/// <summary>
		/// 母分散の差の検定をします。
		/// </summary>
		/// <param name="indexA">比較される列１のインデックス</param>
		/// <param name="indexB">比較される列２のインデックス</param>
		/// <param name="dataB">比較する列２の所属するインスタンス。</param>
		public T TestDifferenceOfVariance( int indexA, int indexB, StatisticalValuesCore<T> dataB = null )
		{
			// With no second instance, both columns come from this instance and share its
			// DataCount.
			dataB = dataB ?? this;
			var re = Statistics.FTest( Variance( indexA, true ), dataB.Variance( indexB, true ), DataCount, dataB.DataCount );
			return re;
		}

		/// <summary>
		/// 相関係数の生起確立を求めます。
		/// </summary>
		public T TestCorrelation( int indexI, int indexJ )
		{
			// Passes only the correlation and DataCount, not the weight, so weighting does not
			// change the sample size the test uses.
			T t = Statistics.CorrelationTTest( CorrelationCoefficient( indexI, indexJ ), DataCount );
			return t;
		}
		#endregion
		#region Inherites

		/// <summary>
		/// データ列の数の内、有効なデータの数を返します。
		/// </summary>
		/// <remarks>
		/// IDataHead.IsValidがtrueのデータの数を示します。
		/// </remarks>
		public virtual int ValidDataCount => DataCount;
		/// <summary>
		/// Shows the type string followed by the column count in brackets.
		/// </summary>
		public override string ToString()
			=> ToTypeString() + "[" + Dim + "]";
		#endregion
	}
	#endregion
	#region StatisticalValues

	/// <summary>
	/// 演算可能な単純データ型で統計量を求めます。
	/// </summary>
	/// <typeparam name="T">演算可能な単純データ型。</typeparam>
	/// <remarks>
	/// IReadOnlyListを継承しているため、列インデックスでアクセスできます。<para/>
	/// </remarks>
	/// <threadsafety static="false" instance="false"/>
	public abstract partial class StatisticalValues<T> : StatisticalValuesCore<T>
	{
		/// <summary>
		/// Change tracker consulted by Update to decide whether a recomputation is needed.
		/// </summary>
		private readonly EditCounter _counter;
		/// <summary>
		/// Total weight stored only when a subclass Update succeeds; a failed update leaves the
		/// previous value.
		/// </summary>
		private T _total_waight;
		private readonly T[] _average;
		private readonly T[] _fluctuation;
		private readonly T[,] _correlation;

		/// <summary>
		/// 平均、変動、相関と全体の重みを集計します。
		/// </summary>
		protected abstract bool Update( T[] average, T[] fluctuation, T[,] correlation, ref T totalWaight );

		/// <summary>
		/// Returns the stored arrays themselves, so a caller writing into them changes this
		/// instance's statistics until the next Update.
		/// </summary>
		public override sealed T[] FluctuationArray => _fluctuation;
		public override sealed T[,] StandardFluctuationArray => _correlation;
		public T[] AverageArray => _average;

		/// <summary>
		/// Template update. It returns true without touching the arrays when the counter reports no
		/// pending change or when UpdateStart declines. Otherwise it seeds the total weight with
		/// DataCount, zeroes all three arrays and calls the subclass Update, storing the weight
		/// only on success. A false result leaves the arrays zeroed or partly written.
		/// </summary>
		public override sealed bool Update( PelsaVan.Numerics.EditCounter source = null )
		{
			if( !_counter.NeedUpdate( source ) )
				return true;
			if( !UpdateStart( source ) )
				return true;

			// Default weight is the row count. StatisticalArrays divides by this seed, while the
			// two-column path overwrites it with the summed weights.
			var totalWaight = tFromInteger( DataCount );

			// Zeroing here lets subclass Update implementations accumulate with += into the
			// arrays.
			_average.SetValues( TypeInference.Cache( f.x0 ).Repeat( _average.Length ) );
			_fluctuation.SetValues( TypeInference.Cache( f.x0 ).Repeat( _fluctuation.Length ) );
			_correlation.SetValues( TypeInference.Cache( f.x0 ).Repeat( _correlation.Length ) );

			if( Update( _average, _fluctuation, _correlation, ref totalWaight ) )
			{
				_total_waight = totalWaight;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Hook that lets a subclass skip recomputation; by default every needed update proceeds.
		/// </summary>
		protected virtual bool UpdateStart( EditCounter source )
			=> true;

		#region Basis

		/// <summary>
		/// 開始します。
		/// </summary>
		/// <param name="dim">目標変数の数。</param>
		protected StatisticalValues( int dim ) : base( dim )
		{
			// Each instance gets its own counter, so copies track changes independently.
			_counter = EditCounter.Create();

			_total_waight = default(T);

			// Averages and fluctuations hold one slot per column, and the correlation matrix is
			// dim by dim.
			_average = new T[dim];
			_fluctuation = new T[dim];
			_correlation = new T[dim, dim];
		}

		/// <summary>
		/// 元になるインスタンスをのコピーを作成することで開始します。
		/// </summary>
		/// <param name="copy">元になるインスタンス。</param>
		protected StatisticalValues( StatisticalValues<T> copy ) : base( copy )
		{
			// Takes its own counter, then receives the source counter's state at the end, after
			// all fields are filled.
			_counter = EditCounter.Create();

			_total_waight = default(T);

			_total_waight = copy._total_waight;

			// ToArray gives the copy new one-dimensional arrays, so later updates of either
			// instance do not write into the other's averages or fluctuations.
			_average = copy._average.ToArray();
			_fluctuation = copy._fluctuation.ToArray();
			_correlation = copy._correlation.ToArrayCopy();

			_counter.Edited( copy._counter );
		}

		/// <summary>
		/// 指定した列を除いたコピーを作成することで開始します。
		/// </summary>
		/// <param name="copy">元になるインスタンス。</param>
		/// <param name="removeIndex">除外する列のインデックス。</param>
		protected StatisticalValues( StatisticalValues<T> copy, int removeIndex ) : base( copy.Dim - 1 )
		{
			_counter = EditCounter.Create();

			_total_waight = copy._total_waight;

			// Builds the kept column order without removeIndex. For Dim = 3 and removeIndex = 1,
			// keep is {0, 2}, so the new column 1 takes the source column 2, and its correlation
			// [0,1] is the source [0,2].
			var keep = Enumerable.Range( 0, copy.Dim ).Where( i => i != removeIndex ).ToArray();
			_average = keep.Select( i => copy._average[i] ).ToArray();
			_fluctuation = keep.Select( i => copy._fluctuation[i] ).ToArray();
			_correlation = new T[keep.Length, keep.Length];
			// Copies the correlation submatrix for the kept columns, so the pair correlations
			// among the remaining columns are unchanged.
			for( int i = 0; i < keep.Length; i++ )
				for( int j = 0; j < keep.Length; j++ )
					_correlation[i, j] = copy._correlation[keep[i], keep[j]];

			_counter.Edited( copy._counter );
		}

		/// <summary>
		/// 統計総量キャッシュを作成します。
		/// </summary>
		/// <param name="removeIndex">除外するデータのインデックス。</param>
		/// <returns>記憶された統計総量。サンプル数が0の場合null。</returns>
		/// <remarks>
		/// removeIndexを0以上を指定すると指定されたインデックスのデータを除外できます。
		/// </remarks>
		public sealed override StatisticalValuesCore<T> Cache( int removeIndex = -1 )
			=> ( removeIndex < 0 )
			? ( new StatisticalValuesMemento<T>( this ) )
			: ( new StatisticalValuesMemento<T>( this, removeIndex ) );

		#endregion
		#region Inherites

		/// <summary>
		/// 全体の重みを返します。
		/// </summary>
		public override sealed T TotalWaight => _total_waight;

		/// <summary>
		/// 列の平均値を返します。
		/// </summary>
		/// <param name="index">列インデックス。</param>
		/// <returns>平均値。</returns>
		public override sealed T Average( int index ) => _average[index];

		#endregion
	}
	#endregion
	#region StatisticalValues2

	/// <summary>
	/// 演算可能な単純データ型で2つの統計量を求めます。
	/// </summary>
	/// <typeparam name="T">演算可能な単純データ型。</typeparam>
	/// <threadsafety static="false" instance="false"/>
	public abstract partial class StatisticalValues2D<T> : StatisticalValues<T>
	{
		/// <summary>
		/// Header of the first column; IndexOf and GetValue map it to index 0.
		/// </summary>
		private readonly IDataHead _x;
		private readonly IDataHead _y;
		/// <summary>
		/// Set by UpdateImpl to every row it read in the second pass, invalid rows included.
		/// </summary>
		private int _data_count;
		/// <summary>
		/// Number of rows with positive weight; the regression t value and p value use it.
		/// </summary>
		private int _valid_data_count;

		/// <summary>
		/// X、Y と重みを定数倍した統計量を返します。
		/// </summary>
		public abstract StatisticalValues2D<T> Multiply( T mulX, T mulY, T mulWeight );

		#region Core

		/// <summary>
		/// 開始します。
		/// </summary>
		/// <param name="x">X変数の列。</param>
		/// <param name="y">Y変数の列。</param>
		protected StatisticalValues2D( IDataHead x, IDataHead y ) : base( 2 )
		{
			Checker.ArgumentNotNull( x, 1 );
			Checker.ArgumentNotNull( y, 1 );

			_x = x;
			_y = y;
		}

		internal StatisticalValues2D( StatisticalValues2D<T> copy ) : base( copy )
		{
			_x = copy._x;
			_y = copy._y;
			_data_count = copy._data_count;
			_valid_data_count = copy._valid_data_count;
		}
		#endregion
		#region Inherites

		/// <summary>
		/// 共通のデータ数。
		/// </summary>
		public sealed override int DataCount => _data_count;

		/// <summary>
		/// データ列の数の内、有効なデータの数を返します。
		/// </summary>
		/// <remarks>
		/// IDataHead.IsValidがtrueのデータの数を示します。
		/// </remarks>
		public sealed override int ValidDataCount => _valid_data_count;

		/// <summary>
		/// インデックスを返します。
		/// </summary>
		/// <param name="item">オブジェクト型のデータ列。</param>
		/// <returns>インデックス。</returns>
		public sealed override int IndexOf( IDataHead item )
		{
			// Matching goes through DataHead.Equals against the stored X then Y headers, and any
			// other header gives -1.
			if( DataHead.Equals( item, _x ) )
				return 0;
			if( DataHead.Equals( item, _y ) )
				return 1;
			return -1;
		}

		/// <summary>
		/// 目標変数の名前と型を返します。
		/// </summary>
		/// <param name="index">目標変数のインデックス。</param>
		/// <returns>目標変数の名前と型。</returns>
		protected sealed override IDataHead GetValue( int index )
		{
			// Index 0 returns X; any other index must be 1 or the argument check fails.
			if( index == 0 )
				return _x;
			Checker.ArgumentTrue( index == 1 );
			return _y;
		}
		#endregion
		#region Program

		/// <summary>
		/// Weighted two-pass computation over (x, y, weight) rows. The first pass sums w·x, w·y and
		/// w to get the total weight and the weighted means. The second pass sums w·dx², w·dy² and
		/// w·dx·dy around those means. Because the row sequence is lazy, the source is enumerated
		/// twice and must yield the same rows both times.
		/// </summary>
		protected bool UpdateImpl( T[] average, T[] fluctuation, T[,] correlation, ref T totalWaight, IEnumerable<System.Tuple<T, T, T>> xyWeightPairs )
		{
			_data_count = _valid_data_count = 0;

			var data = xyWeightPairs
							.Where()
							.Select( ( pair ) =>
							{
								// A weight of zero or less marks a row as invalid. Its weight
								// and values become zero, so it adds nothing to the sums, and it is
								// not counted in ValidDataCount.
								bool isValid = f.Compare( pair.Item3, f.x0 ) > 0;
								return new
								{
									x = ( isValid ) ? pair.Item1 : f.x0,
									y = ( isValid ) ? pair.Item2 : f.x0,
									xy = ( isValid ) ? pair.Item3 : f.x0,
									_count = ( isValid ) ? 1 : 0
								};
							} );
			var exec = data
			.Aggregate( new { x = f.x0, y = f.x0, xy = f.x0, _count = 0 }, ( seed, source ) =>
			{
				return new
				{
					x = f.@add( seed.x, f.mul( source.xy, source.x ) ),
					y = f.@add( seed.y, f.mul( source.xy, source.y ) ),
					xy = f.@add( seed.xy, source.xy ),
					_count = seed._count + source._count
				};
			} );
			// With no valid row the method returns false before writing any array, so the base
			// Update keeps the zeroed arrays and the old total weight.
			_valid_data_count = exec._count;
			if( _valid_data_count == 0 )
				return false;

			totalWaight = exec.xy;

			// Weighted means. For rows (1,2) and (3,6) with weight 1, W = 2 and the means are (2,
			// 4).
			average[0] = f.div( exec.x, totalWaight );
			average[1] = f.div( exec.y, totalWaight );

			var execF = data
			.Select( ( source ) =>
			{
				return new
				{
					x = f.sub( average[0], source.x ),
					y = f.sub( average[1], source.y ),
					source.xy,
				};
			} )
			.Aggregate( new { x = f.x0, y = f.x0, xy = f.x0, _count = 0 },
			( seed, source ) =>
			{
				return new
				{
					x = f.@add( seed.x, f.mul( source.xy, f.mul( source.x, source.x ) ) ),
					y = f.@add( seed.y, f.mul( source.xy, f.mul( source.y, source.y ) ) ),
					xy = f.@add( seed.xy, f.mul( source.xy, f.mul( source.x, source.y ) ) ),
					_count = seed._count + 1
				};
			} );
			// Counts every row of the second pass, so DataCount can exceed ValidDataCount when
			// some rows have non-positive weight.
			_data_count = execF._count;
			fluctuation[0] = execF.x;
			fluctuation[1] = execF.y;
			correlation[0, 0] = correlation[1, 1] = tFromInteger( 1 );
			// Off-diagonal r = Sxy/√(Sxx·Syy). For the rows (1,2) and (3,6), Sxx = 2, Syy = 8 and
			// Sxy = 4, so r = 4/√16 = 1.
			correlation[1, 0] = correlation[0, 1] = f.div( execF.xy, f.sqrt( f.mul( execF.x, execF.y ) ) );

			return true;
		}

		/// <summary>
		/// 係数を乗算したものを返します。
		/// </summary>
		/// <param name="mulX">互換変数側の乗算Xの値。</param>
		/// <param name="mulY">互換変数側の乗算Yの値。</param>
		/// <param name="mulWeight">重み配列の値に対する乗算。</param>
		/// <returns>編集された値。</returns>
		/// <remarks>
		/// 平均値Xは(X(i)*mulX)の様に、分散や共分散は(W(i)*mulX*mulX)としてWでパックされます。
		/// </remarks>
		public StatisticalValues2D<T> MultiplyImpl( T mulX, T mulY, T mulWeight, IEnumerable<System.Tuple<T, T, T>> xyWeightPairs )
			=> new Selected<System.Tuple<T, T, T>>( xyWeightPairs, ( t ) => f.mul( t.Item1, mulX ), ( t ) => f.mul( t.Item2, mulY ), ( t => f.mul( t.Item3, mulWeight ) ), _x, _y );
		#endregion
		#region Inherites

		/// <summary>
		/// 寄与率を返します。
		/// </summary>
		public T RSquare => f.mul( CorrelationCoefficient, CorrelationCoefficient );

		/// <summary>
		/// 相関係数を返します。
		/// </summary>
		public T CorrelationCoefficient => CorrelationCoefficient( 0, 1 );

		/// <summary>
		/// 共分散を返します。
		/// </summary>
		public T Covariance => Covariance( 0, 1 );

		/// <summary>
		/// r·√(W·(n−2)/n)/√(1−r²), with n = ValidDataCount. For r = 0.6 and W = n = 10 this is
		/// 0.6·√8/0.8 ≈ 2.12.
		/// </summary>
		public T RegressionTValue
			=> f.mul( CorrelationCoefficient,
				f.div( f.sqrt( f.mul( TotalWaight, f.cast( ( ValidDataCount - 2d ) / ValidDataCount ) ) ),
					f.sqrt( f.sub( f.p1, RSquare ) ) ) );
		/// <summary>
		/// Uses n − 2 degrees of freedom from the positive-weight row count.
		/// </summary>
		public T RegressionPValue
			=> Statistics.TDist( ValidDataCount - 2, RegressionTValue );
		#endregion
		#region Program

		/// <summary>
		/// Mean of the two fluctuations, (Sxx + Syy)/2.
		/// </summary>
		private T SxxSyy2()
			=> f.div( f.@add( Fluctuation( 0 ), Fluctuation( 1 ) ), f.p2 );
		/// <summary>
		/// Eigenvalues of the matrix [[Sxx, Sxy], [Sxy, Syy]], computed as m ± √(m² + Sxy² −
		/// Sxx·Syy) with m = (Sxx + Syy)/2. For Sxx = 4, Syy = 2 and Sxy = 1, m = 3 and the root is
		/// √2, giving about 4.41 and 1.59.
		/// </summary>
		public void GetEigenvalues( out T grate, out T less )
		{
			var SxxSyy2 = this.SxxSyy2();
			var root = f.sqrt( f.sub( f.@add( f.mul2( SxxSyy2 ), f.mul2( Covariance ) ),
				f.mul( Fluctuation( 0 ), Fluctuation( 1 ) ) ) );
			grate = f.@add( SxxSyy2, root );
			less = f.sub( SxxSyy2, root );
		}
		/// <summary>
		/// Regression of Y on X is the default fitting type.
		/// </summary>
		public ApproximatedLine GetApproximatedLine( LinerApproximation type = LinerApproximation.MinimizingYError )
			=> ApproximatedLine.GetApproximatedLine( this, type );
		public abstract partial class ApproximatedLine
			: PelsaVan.ComponentModel.PelsaVanCore.NonElement
		{
			/// <summary>
			/// Statistics the line reads on every access; no slope or intercept is cached.
			/// </summary>
			private readonly StatisticalValues2D<T> _owner;

			/// <summary>
			/// 傾き。
			/// </summary>
			public abstract T CoefficientParameter { get; }

			/// <summary>
			/// Private constructor, so only the nested line kinds below can be created, through
			/// GetApproximatedLine.
			/// </summary>
			ApproximatedLine( StatisticalValues2D<T> owner )
				=> _owner = owner;
			public T InterceptParameter
			{
				get {
					var f = _owner.f;
					// Intercept = meanY − slope·meanX, so every line kind passes through the point
					// of means.
					T size = f.sub( _owner.Average( 1 ), f.mul( CoefficientParameter, _owner.Average( 0 ) ) );
					return size;
				}
			}
			public StatisticalValues2D<T> StatisticalValues => _owner;
			public sealed override string ToString() => "Y = " + CoefficientParameter + " X + " + InterceptParameter;
			internal static ApproximatedLine GetApproximatedLine( StatisticalValues2D<T> owner, LinerApproximation type )
			{
				switch( type )
				{
				case LinerApproximation.MinimizingDistance: return new Eigenvector( owner );
				case LinerApproximation.MinimizingXError: return new SingleRegressionX( owner );
				// Any unlisted fitting type also falls back to the Y-on-X regression.
				case LinerApproximation.MinimizingYError: default: return new SingleRegressionY( owner );
				}
			}

			sealed class SingleRegressionX : ApproximatedLine
			{
				public SingleRegressionX( StatisticalValues2D<T> owner ) : base( owner ) { }
				/// <summary>
				/// Regression of X on Y expressed as a slope of Y against X: Syy/Sxy.
				/// </summary>
				public sealed override T CoefficientParameter
					=> _owner.f.div( _owner.Fluctuation( 1 ), _owner.Covariance );
			}
			sealed class SingleRegressionY : ApproximatedLine
			{
				public SingleRegressionY( StatisticalValues2D<T> owner ) : base( owner ) { }
				/// <summary>
				/// Ordinary least-squares slope Sxy/Sxx. For Sxx = 2 and Sxy = 4 it gives 2.
				/// </summary>
				public sealed override T CoefficientParameter
					=> _owner.f.div( _owner.Covariance, _owner.Fluctuation( 0 ) );
			}
			sealed class Eigenvector : ApproximatedLine
			{
				public Eigenvector( StatisticalValues2D<T> owner ) : base( owner ) { }
				public sealed override T CoefficientParameter
				{
					get {
						var f = _owner.f;
						// q = (Syy − Sxx)/(2·Sxy). The slope is q ± √(q² + 1), taking the sign of
						// r. For Sxx = 4, Syy = 2 and Sxy = 1, q = −1 and the slope is −1 + √2 ≈
						// 0.414, the direction of the larger eigenvalue.
						T squared = f.div( _owner.f.div( f.sub( _owner.Fluctuation( 1 ), _owner.Fluctuation( 0 ) ), _owner.Covariance ), f.p2 );
						T grate = f.@add(
							f.mul( ( f.Compare( _owner.CorrelationCoefficient, f.x0 ) >= 0 ) ? f.p1: f.n1, f.sqrt( f.@add( f.mul2( squared ), f.p1 ) ) ),
							squared );
						return grate;
					}
				}
			}
		}
		#endregion
		#region threadsafety

		/// <summary>
		/// Frozen snapshot. UpdateStart returns false, so Update never recomputes it and it keeps
		/// the values copied at construction.
		/// </summary>
		internal sealed class Memento : StatisticalValues2D<T>
		{
			private Memento( StatisticalValues2D<T> copy )
				: base( copy )
			{ }
			protected sealed override bool UpdateStart( EditCounter source ) => false;
			protected sealed override bool Update( T[] average, T[] fluctuation, T[,] correlation, ref T totalWaight )
				=> false;
			public sealed override StatisticalValues2D<T> Multiply( T mulX, T mulY, T mulWeight )
			{
				// Scaling a snapshot yields a MementoSelected that applies the factors to this
				// frozen instance.
				var ret = new MementoSelected( this, mulX, mulY, mulWeight );
				return ret;
			}
			public sealed override StatisticalValuesCore<T> Clone()
			{
				var ret = new Memento( this );
				return ret;
			}
		}

		/// <summary>
		/// 決められた乗算処理をスロー無しで行うコア部分。
		/// </summary>
		internal sealed partial class MementoSelected : StatisticalValues2D<T>
		{
			/// <summary>
			/// Source statistics the scaled values are derived from; chained Multiply calls keep
			/// this same source.
			/// </summary>
			private readonly StatisticalValues2D<T> _base;
			private readonly T _mul_x;
			private readonly T _mul_y;
			private readonly T _mul_w;

			#region Administrator

			public MementoSelected( StatisticalValues2D<T> @base, T mulX, T mulY, T mulWeight )
				: base( @base )
			{
				_base = @base;
				_mul_x = mulX;
				_mul_y = mulY;
				_mul_w = mulWeight;

				// Fills the arrays at construction so the scaled values are available at once.
				Update( null );
			}
			#endregion
			#region Developing

			/// <summary>
			/// Refreshes the source first. If the source reports false, the template Update returns
			/// true without rescaling.
			/// </summary>
			protected sealed override bool UpdateStart( EditCounter source ) => _base.Update( source );

			/// <summary>
			/// Scaling X by a and Y by b, with weight factor w, gives these results. Averages
			/// become a·mean. Fluctuations become w·a²·S, for example a=2, w=3, S=5 gives 60. The
			/// correlation keeps its magnitude, because the scale factors cancel in Sxy/√(Sxx·Syy),
			/// and changes sign when a·b is negative.
			/// </summary>
			protected sealed override bool Update( T[] average, T[] fluctuation, T[,] correlation, ref T totalWaight )
			{
				// Reads the source's stored arrays directly, so it reflects the source's state as
				// of its last update.
				var ave = _base.AverageArray;
				var fol = _base.FluctuationArray;
				var cor = _base.StandardFluctuationArray;
				average[0] = f.mul( _mul_x, ave[0] );
				average[1] = f.mul( _mul_y, ave[1] );
				fluctuation[0] = f.mul( _mul_w, f.mul( f.mul2( _mul_x ), fol[0] ) );
				fluctuation[1] = f.mul( _mul_w, f.mul( f.mul2( _mul_y ), fol[1] ) );
				T sign = ( f.Compare( f.mul( _mul_x, _mul_y ), f.x0 ) < 0 ) ? f.n1 : f.p1;
				correlation[0,0] = cor[0,0];
				correlation[0,1] = f.mul( sign, cor[0,1] );
				correlation[1,0] = f.mul( sign, cor[1,0] );
				correlation[1,1] = cor[1,1];
				// Total weight scales by the weight factor alone.
				totalWaight = f.mul( _mul_w, _base.TotalWaight );
				return true;
			}
			public sealed override StatisticalValues2D<T> Multiply( T mulX, T mulY, T mulWeight )
			{
				// Composes factors instead of nesting wrappers: Multiply(2,1,1) followed by
				// Multiply(3,1,1) gives one wrapper with an X factor of 6 over the same source.
				mulX = f.mul( mulX, _mul_x );
				mulY = f.mul( mulY, _mul_y );
				mulWeight = f.mul( mulWeight, _mul_w );
				var ret = new MementoSelected( _base, mulX, mulY, mulWeight );
				return ret;
			}
			public sealed override StatisticalValuesCore<T> Clone()
			{
				// A clone shares the source and the factors and recomputes on construction.
				var ret = new MementoSelected( _base, _mul_x, _mul_y, _mul_w );
				return ret;
			}
			#endregion
		}

		/// <summary>
		/// 2変数の統計量。
		/// </summary>
		/// <typeparam name="TSource">元になるデータ</typeparam>
		/// <threadsafety static="true" instance="false"/>
		internal sealed partial class Selected<TSource> : StatisticalValues2D<T>
		{
			/// <summary>
			/// Row source; it is enumerated again on every Update, so later changes in it are
			/// picked up.
			/// </summary>
			private readonly IEnumerable<TSource> _data;
			private readonly Func<TSource, T> _x_selector;
			private readonly Func<TSource, T> _y_selector;
			private readonly Func<TSource, T> _w_selector;

			private Selected( Selected<TSource> copy )
				: base( copy )
			{
				_data = copy._data;
				_x_selector = copy._x_selector;
				_y_selector = copy._y_selector;
				_w_selector = copy._w_selector;
			}
			internal Selected( IEnumerable<TSource> data, Func<TSource, T> x, Func<TSource, T> y, Func<TSource, T> w, IDataHead xHead, IDataHead yHead )
				: base( xHead, yHead )
			{
				// A missing weight selector gives every row weight 1, so the two-column statistics
				// become unweighted.
				if( w == null ) w = _ => f.p1;
				_data = data;
				_x_selector = x;
				_y_selector = y;
				_w_selector = w;
			}

			/// <summary>
			/// Never skips, so any update the counter requests reprojects all rows.
			/// </summary>
			protected sealed override bool UpdateStart( EditCounter source )
				=> true;
			/// <summary>
			/// 値を更新します。
			/// </summary>
			/// <returns>更新に成功したかどうか。</returns>
			protected sealed override bool Update( T[] average, T[] fluctuation, T[,] correlation, ref T totalWaight )
			{
				// Projects each row lazily into (x, y, weight). UpdateImpl walks it twice, calling
				// the selectors twice per row.
				var xyAugments = _data.Select( v => System.Tuple.Create( _x_selector( v ), _y_selector( v ), _w_selector( v ) ) );
				return base.UpdateImpl( average, fluctuation, correlation, ref totalWaight, xyAugments );
			}
			public sealed override StatisticalValues2D<T> Multiply( T mulX, T mulY, T mulWeight )
			{
				// Uses the same projection as Update, then wraps it with scaled selectors in a new
				// Selected.
				var xyWeightPairs = _data.Select( ( v ) => System.Tuple.Create( _x_selector( v ), _y_selector( v ), _w_selector( v ) ) );
				return MultiplyImpl( mulX, mulY, mulWeight, xyWeightPairs );
			}
			public sealed override StatisticalValuesCore<T> Clone()
			{
				// The clone shares the row source and the selectors.
				var re = new Selected<TSource>( this );
				return re;
			}
		}
		#endregion
	}
	#endregion
	#region StatisticalArrays

	/// <summary>
	/// データから制度の高い統計量を求めます。
	/// </summary>
	public partial class StatisticalArrays : StatisticalValues<double>
	{
		/// <summary>
		/// One double array per column, read by Update. Each array's length is at most the common
		/// row limit.
		/// </summary>
		protected readonly double[][] _arrays;
		/// <summary>
		/// Column views built over the arrays, returned by GetColumn and used as list items.
		/// </summary>
		private readonly DataVector<double>[] _columns;
		private int _data_count;
		/// <summary>
		/// The shortest column length, which is the upper bound for SetDataCount.
		/// </summary>
		private readonly int _data_count_max;

		private StatisticalArrays( IDataVector<double>[] columns ) : base( columns.Length )
		{
			// Each column is converted to a double array first, and each data vector is then built
			// over the array at the same index.
			_arrays = columns.Select( p => p.ToArrayCast<double>() ).ToArray();
			_columns = columns.Select( ( col, i ) => DataCollections.ToDataVector( (IDataHead)col, _arrays[i] ) ).ToArray();

			// Both the current and the maximum row count start at the shortest column length.
			_data_count = _data_count_max = _columns.Min( c => c.Dim );
			Checker.ArgumentTrue( _columns.All( p => p.Dim <= _data_count_max ) );
			Checker.ArgumentTrue( _arrays.All( p => p != null && !( p.Length > _data_count_max ) ) );
		}

		/// <summary>
		/// カラムを指定して開始します。
		/// </summary>
		/// <param name="columns">データ列。</param>
		public StatisticalArrays( IEnumerable<IDataVector<double>> columns )
			: this( columns.Where().ToArray() ) { }

		/// <summary>
		/// Rebuilds the column vectors through ToDataVector and then derives the arrays from them.
		/// The row window is kept.
		/// </summary>
		protected StatisticalArrays( StatisticalArrays copy ) : base( copy )
		{
			_columns = copy._columns.Select( col => col.ToDataVector() ).ToArray();
			_arrays = _columns.Select( col => col.ToArrayCast<double>() ).ToArray();
			_data_count = copy._data_count;
			_data_count_max = copy._data_count_max;

		}

		public override StatisticalValuesCore<double> Clone()
		{
			return new StatisticalArrays( this );
		}

		/// <summary>
		/// Returns the internal array, so writes through it change the data the next Update reads.
		/// </summary>
		public double[] GetColumnArray( int i ) { return _arrays[i]; }

		public IDataVector<double> GetColumn( int i ) { return _columns[i]; }

		protected sealed override IDataHead GetValue( int index )
			=> _columns[index];
		public sealed override int DataCount => _data_count;

		/// <summary>
		/// A negative count restores the full length. Other values are passed through Limit with
		/// bounds 0 and the maximum; for a maximum of 10, -1 gives 10 and 4 gives 4.
		/// </summary>
		public void SetDataCount( int dataCount )
		{
			if( dataCount < 0 )
				dataCount = _data_count_max;
			_data_count = dataCount.Limit( 0, _data_count_max );
		}

		/// <summary>
		/// Uses only the first _data_count rows. totalWaight arrives as DataCount from the
		/// template, so averages are plain means, and the arrays start at zero, which makes the +=
		/// accumulation correct.
		/// </summary>
		protected override bool Update( double[] average, double[] fluctuation, double[,] correlation, ref double totalWaight )
		{
			for( int i = 0; i < _arrays.Length; ++i )
			{
				for( int j = 0; j < _data_count; ++j )
					average[i] += _arrays[i][j];
				average[i] /= totalWaight;
			}
			// Second pass. For each row it adds the squared deviation to the fluctuation and adds
			// cross products only to the upper triangle k > i; the lower triangle is filled
			// afterwards.
			for( int i = 0; i < _arrays.Length; ++i )
			{
				for( int j = 0; j < _data_count; ++j )
				{
					double bi = _arrays[i][j] - average[i];
					fluctuation[i] += bi * bi;
					for( int k = i + 1; k < _arrays.Length; ++k )
					{
						correlation[i, k] += bi * ( _arrays[k][j] - average[k] );
					}
				}
			}
			// Converts the raw cross-product sums into correlation coefficients in place.
			UpdateCovarianceToCorrelation( fluctuation, correlation );
			return true;
		}
		/// <summary>
		/// First stores √S on the diagonal, then divides each upper-triangle cross sum by the
		/// product of two diagonals and mirrors it below. Row i's diagonal is set to 1 only after
		/// all j &gt; i use it. For S = 4 and 9 with a cross sum of 3, the diagonals become 2 and 3
		/// and r = 3/6 = 0.5.
		/// </summary>
		protected static void UpdateCovarianceToCorrelation( double[] fluctuation, double[,] correlation )
		{
			for( int i = 0; i < fluctuation.Length; ++i )
			{
				correlation[i, i] = Math.Sqrt( fluctuation[i] );
			}
			for( int i = 0; i < fluctuation.Length; ++i )
			{
				for( int j = i + 1; j < fluctuation.Length; ++j )
				{
					correlation[i, j] /= correlation[j, j] * correlation[i, i];
					correlation[j, i] = correlation[i, j];
				}
				correlation[i, i] = 1;
			}
		}
	}
	#endregion
}
