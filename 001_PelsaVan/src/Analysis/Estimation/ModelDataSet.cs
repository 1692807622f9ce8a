/*
 * Holds the data a model is fitted on and the cost to be minimized over it: cached data values for
 * every coefficient target and data head the scheme's models use, extra columns, and the parameter
 * values. Every constructor feeds the private one that takes a value maker. That constructor
 * builds the cached values, takes the smallest data count, and splits the parameters into dummy
 * values and parameter/data pairs. SetIndex moves all cached values to one record, and the cost is
 * read after that. Partial narrows the parameters but delegates cost to its owner, LinerFunction
 * sums constants and products, and ModelDataRecords aggregates record by record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;

namespace PelsaVan.Analysis.Estimation
{
	using IData = IDataVector;

	/// <summary>
	/// モデルの構築に使用するデータの集合です。1つのデータセットは1つのコストの値を持ちます。
	/// </summary>
	public abstract partial class ModelDataSet<T> : ModelParameterValueSetArray<T>, ICostMinimizingFunction<T>
	{
		/// <summary>
		/// Arithmetic for T: the starting value x0, add and mul. It is internal so the static
		/// CalculateFunctionCurrent can read it from any ModelDataSet it is given.
		/// </summary>
		internal readonly OperationInfo<T>.FunctionsSet f;
		private readonly ModelScheme _scheme;
		/// <summary>
		/// The smallest of the requested count and every cached value's DataCount, so that records
		/// 0 to DataCount-1 exist in all of them.
		/// </summary>
		private readonly int _data_count;
		private readonly DataHeadSet<IDataVector> _additional;
		/// <summary>
		/// The distinct cached values; SetIndex moves each of them, and pairs and typed views are
		/// looked up in this set.
		/// </summary>
		private readonly DataHeadSet<ModelValueCached> _cached_values;
		private readonly DataHeadSet<IDataValue<T>> _calc_cached_values;
		private readonly DataHeadSet<IDataValue<T>> _additional_values;
		private readonly ReadOnlyVector<IModelParameterValue<T>> _param_dummys;
		private readonly ReadOnlyVector<ModelParameterValueDataPair<T>> _param_pairs;
		private readonly ReadOnlyVector<ModelParameterValueDataPair<T, T>> _param_calc_pairs;

		/// <summary> モデルを返します。</summary>
		public ModelScheme Model { get { return _scheme; } }

		/// <summary>一度だけ計算されるべき値を格納しているベクトルを返す。通常は行列に内積を取ったものが直接使われる。</summary>
		public IVector<IDataHead> CachedValues { get { return _cached_values; } }

		/// <summary>回帰計算するベクトル以外に入れておくベクトルたち</summary>
		public DataHeadSet<IDataVector> AdditionalColumns { get { return _additional; } }

		/// <summary>、回帰計算要素の型である<see cref="T"/>型で取得できる<see cref="IDataValue{T}"/>キャスト済みのAdditionalColumns。</summary>
		public DataHeadSet<IDataValue<T>> CalculationTypeAdditionalValues { get { return _additional_values; } }

		/// <summary>、回帰計算要素の型である<see cref="T"/>型で取得できる<see cref="IDataValue{T}"/>キャスト済みのコンポーネント。</summary>
		public DataHeadSet<IDataValue<T>> CalculationTypeCachedValues { get { return _calc_cached_values;  } }

		/// <summary>、定数型パラメーター。</summary>
		public ReadOnlyVector<IModelParameterValue<T>> DummyParameters { get { return _param_dummys;  } }

		/// <summary>、非定数型パラメータ全てとして回帰計算で扱われるべきデータの組。</summary>
		public ReadOnlyVector<ModelParameterValueDataPair<T>> ParameterPairs { get { return _param_pairs;  } }
		
		/// <summary>、非定数型パラメータ全てとして回帰計算で扱われるべきデータの組。</summary>
		public ReadOnlyVector<ModelParameterValueDataPair<T, T>> ParameterCalculationTypePairs { get { return _param_calc_pairs; } }

		/// <summary>
		/// The copy is rebuilt from the vectors behind the source's pairs and cached values, with
		/// the same model and additional columns and no referred parameters.
		/// </summary>
		protected ModelDataSet(ModelDataSet<T> copy)
			: this(copy.Candicates().ToDataHeadSet(), copy.Model, copy.AdditionalColumns) { }

		/// <summary>
		/// <see cref="ModelDataSet{T}"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="candicates">データの候補にしたい値ベクトルのコレクション。</param>
		/// <param name="scheme">モデルの定義。</param>
		/// <param name="additionalData">モデルの定義には含めないが、データセットには含めるデータ。</param>
		/// <param name="refferedParameters">パラメータの値の共有。</param>
		/// <param name="dataCount">取得するデータの最大値。</param>
		/// <exception cref="ArgumentNullException"><paramref name="candicates"/>または <paramref name="scheme"/> が、nullです。</exception>
		protected ModelDataSet(IEnumerable<IData> candicates, ModelScheme scheme, IEnumerable<IDataHead> additionalData = null,
			IEnumerable<IModelParameterValue<T>> refferedParameters = null, int dataCount = int.MaxValue)
			: this(dataCount, candicates.Concat((additionalData ?? additionalData.ToEmpty()).OfType<IData>()).ToDataHeadSet(),
				scheme, additionalData, refferedParameters) { }

		/// <summary>
		/// <see cref="ModelDataSet{T}"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="topLevel">モデルの定義に使用するもう一つのデータセット、ここにあるデータが足りない場合は新しく作る。</param>
		/// <param name="scheme">モデルの定義。</param>
		/// <param name="refferedParameters">パラメータの値の共有。</param>
		protected ModelDataSet(ModelDataSet<T> topLevel, ModelScheme scheme, IEnumerable<IModelParameterValue<T>> refferedParameters = null)
			: this(topLevel, scheme.Parameters.ToArrayCast<ModelParameter>(), scheme, refferedParameters) { }

		/// <summary>
		/// The values are made from the candidate vectors, with every parameter of the scheme given a new value.
		/// </summary>
		private ModelDataSet(int dataCount, DataHeadSet<IData> candicates, ModelScheme scheme, IEnumerable<IDataHead> additionalData,
			IEnumerable<IModelParameterValue<T>> refferedParameters)
			: this((head, usage, self) => ModelValueCached.MakeDataValue(head, candicates, self.Parameters, usage), scheme,
				dataCount, (additionalData ?? additionalData.ToEmpty()).OfType<IData>(), scheme.AllParameters(), refferedParameters) { }

		/// <summary>
		/// The values already cached by the top level are shared; a value it lacks is made from its candidate vectors.
		/// </summary>
		private ModelDataSet(ModelDataSet<T> topLevel, IEnumerable<IModelParameter> newArrayParameters, ModelScheme scheme,
			IEnumerable<IModelParameterValue<T>> refferedParameters)
			: this((head, usage, self) => ModelValueCached.Matching(topLevel._cached_values, head, usage)
					?? ModelValueCached.MakeDataValue(head, topLevel.Candicates().ToDataHeadSet(), self.Parameters, usage), scheme,
				topLevel.DataCount, topLevel.AdditionalColumns, newArrayParameters, refferedParameters) { }

		/// <param name="scheme">モデルの定義。</param>
		/// <param name="dataCount">望むデータの最大値。</param>
		/// <param name="additionalData">モデルの定義に含まれないが、このデータセットには含まれるデータ。</param>
		/// <param name="refferedParameters">パラメーターの値の共有。</param>
		private ModelDataSet(Func<IDataHead, ParameterUsage, ModelDataSet<T>, ModelValueCached> valueMaker, ModelScheme scheme,
			int dataCount, IEnumerable<IData> additionalData, IEnumerable<IModelParameter> newArrayParameters, IEnumerable<IModelParameterValue<T>> refferedParameters)
			: base(newArrayParameters,refferedParameters)
		{
			// 算術処理を取得。
			f = OperationInfo.GetFunctions<T>(true, false, false, false);

			// スキーム
			_scheme = scheme;

			// キャッシュからこれまで計算された事実のある独立変数組を探し、
			// データ数を削る設定でデータが歯抜けにならず、かつ Wx で参照されるデータ数を取得。
			DataHeadSet<ModelValueCached> using_cache = ModelValueCached.Distinct(_scheme.AllModels().SelectMany(model =>
				model.Parameters.SelectMany(param => param.CoefficientTargets.Select(head => valueMaker(head, param.Usage, this)))
				.Concat(model.UsingDataHeads.Select(head => valueMaker(head, ParameterUsage.None, this)))));
			// Worked example: cached counts 120 and 100 with dataCount int.MaxValue give 100,
			// while dataCount 50 gives 50. Because dataCount is always appended, Min has at least
			// one item even when there are no cached values.
			_data_count = using_cache.Select(cached => cached.DataCount).ConcatItem(dataCount).Min();

			// そこから独自の値列を作る。
			IEnumerable<IDataVector> l0 = (additionalData ?? additionalData.ToEmpty()).Where();
			// Columns shorter than the data count are dropped. With a count of 100, a column of
			// Dim 80 is left out, so indexing up to record 99 never runs past its end.
			_additional = l0.Where(head => head.Dim >= _data_count).ToDataHeadSet();
			// キャッシュ値。
			_cached_values = ModelValueCached.Distinct(using_cache.Concat(_additional.Select(head => valueMaker(head, ParameterUsage.None, this))));
			
			// 区分けして列挙できるようにやっておく。
			_param_dummys = Parameters.Where(param => param.Usage == ParameterUsage.Dummy).ToArray().ToReadOnlyVector();
			// Coefficient parameters are the ones whose usage reports IsCoefficient; all other
			// parameters, dummies included, get no pair.
			IEnumerable<IModelParameterValue<T>> l1 = Parameters.Where(param => param.Usage.IsCoefficient());

			// Each coefficient parameter is looked up in the scheme's parameters by Equals, and
			// First throws if none matches. Every one of its coefficient targets is then matched
			// to a cached value with the parameter's usage, and each match becomes one pair, so a
			// parameter with two matched targets yields two pairs.
			_param_pairs = l1.SelectMany(param =>
				_scheme.AllParameters().Where(pp => pp.Equals(param)).First().CoefficientTargets.Select(target => ModelValueCached.Matching(_cached_values, target, param.Usage))
				.Where().Select(cached => ModelParameterValueDataPair<T>.FromData(cached, param))).ToArray().ToReadOnlyVector();

			IEnumerable<IModelParameterValue<T>> l2 = Parameters.Where(param => param.Usage.IsCoefficient()).Skip(4);
			var l3 = l2.SelectMany(param =>
				_scheme.AllParameters().Where(pp => pp.Equals(param)).First().CoefficientTargets.Select(target => ModelValueCached.Matching(_cached_values, target, param.Usage))).ToArray();

			// Keeps only pairs that are also ModelParameterValueDataPair<T, T>; any other pair is
			// left out here and therefore out of CalculateFunctionCurrent's sum.
			_param_calc_pairs = _param_pairs.OfType<ModelParameterValueDataPair<T, T>>().ToArray().ToReadOnlyVector();

			// キャッシュ値とそれ以外の値。
			var l4 = _calc_cached_values = using_cache.AsEnumerable<IDataHead>().Concat(_scheme.AllUsingDataHeads()).Where(value => value.ValueType == typeof(T))
				.Select(value => ModelValueCached.Matching(_cached_values, value) as IDataValue<T>).ToDataHeadSet();
			// Only additional columns whose ValueType is T are kept, each replaced by its matching
			// cached value; the as cast yields null for a match that is not an IDataValue<T>.
			var l5 = _additional_values = _additional.Where(value => value.ValueType == typeof(T)).
				Select(value => ModelValueCached.Matching(_cached_values, value) as IDataValue<T>).ToDataHeadSet();
		}

		/// <summary>
		/// Used by the copy constructor and by the constructor that shares a top level's cache, to
		/// make values the top level lacks.
		/// </summary>
		protected virtual IEnumerable<IDataVector> Candicates()
		{
			// The cast requires every pair's DataValue to be a ModelValueCached, otherwise
			// enumerating throws InvalidCastException.
			return ParameterPairs.Select(param => (ModelValueCached)param.DataValue).Concat(_cached_values).Select(value => value.DataVector());
		}

		public int DataCount { get { return _data_count; } }
		/// <summary>数学的な条件式の数を表す。</summary>
		public virtual int ConditionDim { get { return 0; } }

		/// <summary>
		/// Least squares unless a subclass overrides it.
		/// </summary>
		public virtual CostMinimizationType ModelType { get { return CostMinimizationType.LeastSquares; } }

		/// <summary>
		/// No subordinate results unless a subclass supplies them.
		/// </summary>
		public virtual IEnumerable<ICostMinimizationResult<T>> SubordinateResults { get { return Enumerable.Empty<ICostMinimizationResult<T>>(); } }
		public virtual IEnumerable<IModelParameterValue<T>> GetAllParameters()
		{
			return Parameters;
		}

		/// <summary>
		/// 指定された条件の <see cref="IModelParameterValue{T}"/> のみにアクセスできる
		/// 演算結果を返します。
		/// </summary>
		/// <param name="filter">計算に使われる <see cref="IModelParameterValue{T}"/> を決める判定式。</param>
		/// <returns>指定のパラメータのみを見る <see cref="ModelDataSet{T}"/> 。</returns>
		/// <exception cref="ArgumentNullException"><paramref name="filter"/> が、null です。</exception>
		protected Partial FilterParameters(Func<IModelParameterValue<T>, bool> filter)
		{
			// A null filter is rejected before anything is built.
			Checker.ArgumentNotNull(filter);

			if (this is Partial) return (this as Partial).FilterParameters(filter);

			// Otherwise a new Partial wraps this set, which becomes its owner and supplies the
			// cached values it reuses.
			return new Partial(this, filter);
		}

		public virtual void WriteInformation(TableWriter tableWriter, CostMinimizationResults contents)
		{
		}

		public abstract ICostMinimizingFunction<T> Clone();

		public abstract T CalculateCost();

		/// <summary>
		/// Moves every cached value to record index, passing groupStart and groupCount through
		/// unchanged. It must run before values are read for a record, as both loops in
		/// ModelDataRecords do.
		/// </summary>
		public void SetIndex(int index, int groupStart = 0, int groupCount = int.MaxValue)
		{
			foreach (ModelValueCached cached in _cached_values)
			{
				cached.SetIndex(index, groupStart, groupCount);
			}
		}

		public override string ToString()
		{
			return Model.Name + "Impl";
		}

		public sealed partial class Partial : ModelDataSet<T>, ICostMinimizingFunctionWithInnerEstimator<T>
		{
			/// <summary>
			/// The full set that cost, information and candidates are delegated to.
			/// </summary>
			private readonly ModelDataSet<T> _owner;

			/// <summary>
			/// 親のコストを最小化する問題を解くクラスを取り出す。
			/// </summary>
			public ModelDataSet<T> FullParameterSet {get {return _owner;}}

			/// <summary>
			/// Only the owner's parameters accepted by contains become this set's parameters, and
			/// the top-level constructor reuses the owner's cached values where they match. The
			/// referred parameters are a one-element array whose element is null.
			/// </summary>
			internal Partial(ModelDataSet<T> topLevel, Func<IModelParameterValue<T>, bool> contains)
				: base(topLevel, topLevel.Parameters.Where(contains).ToArray(), topLevel.Model, new IModelParameterValue<T>[1])
			{
				_owner = topLevel;
			}

			public sealed override ICostMinimizingFunction<T> Clone()
			{
				// Clones the owner first, then filters the clone again, keeping the parameters
				// equal to one of this Partial's.
				ICostMinimizingFunction<T> clone = _owner.Clone();
				ModelDataSet<T> set = clone as ModelDataSet<T>;
				// If the owner's clone is not a ModelDataSet, no filter can be applied and the
				// unfiltered clone is returned.
				Partial partial = set != null ? set.FilterParameters(p => Parameters.Any(pp => pp.Equals(p))) : null;
				return partial ?? clone;
			}

			public sealed override IEnumerable<ICostMinimizationResult<T>> SubordinateResults { get { return _owner.SubordinateResults; } }

			public sealed override IEnumerable<IModelParameterValue<T>> GetAllParameters()
			{
				return _owner.GetAllParameters();
			}

			/// <summary>
			/// The cost is the owner's own, so parameters outside the filter still enter it with
			/// their current values.
			/// </summary>
			public sealed override T CalculateCost()
			{
				return _owner.CalculateCost();
			}

			public sealed override void WriteInformation(TableWriter tableWriter, CostMinimizationResults contents)
			{
				_owner.WriteInformation(tableWriter, contents);
			}

			public sealed override int ConditionDim
			{
				get { return _owner.ConditionDim; }
			}

			public sealed override CostMinimizationType ModelType { get { return _owner.ModelType; } }

			public sealed override string ToString()
			{
				return _owner.ToString() + "Partial";
			}

			protected sealed override IEnumerable<IDataVector> Candicates()
			{
				return _owner.Candicates();
			}

			/// <summary>
			/// Uses the owner's zero cost when it has an inner estimator; otherwise it falls back
			/// to the owner's ordinary cost.
			/// </summary>
			T ICostMinimizingFunctionWithInnerEstimator<T>.CalculateZeroCost()
			{
				ICostMinimizingFunctionWithInnerEstimator<T> owner = _owner as ICostMinimizingFunctionWithInnerEstimator<T>;

				return owner != null ? owner.CalculateZeroCost() : _owner.CalculateCost();
			}
		}

		/// <summary>
		/// A cost that is a linear sum: every dummy value plus, for each typed pair, data value
		/// times parameter value.
		/// </summary>
		public sealed class LinerFunction : ModelDataSet<T>
		{
			/// <summary>
			/// Used only by Clone, through the base copy constructor.
			/// </summary>
			private LinerFunction(LinerFunction copy)
				: base(copy)
			{

			}

			public LinerFunction(IEnumerable<IData> candicates, ModelScheme scheme, IEnumerable<IDataHead> nonScheme = null,
				IEnumerable<IModelParameterValue<T>> refferedParameters = null, int dataCount = int.MaxValue)
				: base(candicates, scheme, nonScheme, refferedParameters, dataCount) { }

			public LinerFunction(ModelDataSet<T> topLevel, ModelScheme scheme, IEnumerable<IModelParameterValue<T>> refferedParameters = null)
				: base(topLevel, scheme, refferedParameters) { }

			public sealed override ICostMinimizingFunction<T> Clone()
			{
				return new LinerFunction(this);
			}

			public sealed override T CalculateCost()
			{
				// The cost is the function's value at the current record and parameter values.
				return CalculateFunctionCurrent(this);
			}

			/// <summary>、現在の状態でこの関数を計算します。各 <see cref="IModelParameterValue{T}.Value"/> の値を使います。</summary>
			/// <returns>計算された値。</returns>
			public static T CalculateFunctionCurrent(ModelDataSet<T> model)
			{
				// Worked example: one dummy of 2 and one pair with data 3 and parameter 4 give x0
				// + 2 + 3*4, that is x0 + 14. Only typed pairs enter, so pairs dropped at
				// construction add nothing.
				T answer = model.f.x0;

				foreach (IModelParameterValue<T> param in model.DummyParameters)
				{
					answer = model.f.add(answer, param.Value);
				}

				foreach (ModelParameterValueDataPair<T, T> param in model.ParameterCalculationTypePairs)
				{
					answer = model.f.add(answer, model.f.mul(param.DataValue.Value, param.Parameter.Value));
				}

				return answer;
			}

			public sealed override string ToString()
			{
				return Model.Name + "Partial";
			}
		}
		
	}

	public abstract partial class ModelDataRecords<T> : ModelDataSet<T>
	{
		/// <summary>
		/// A cost built by aggregating over records 0 to DataCount-1 with the steps below.
		/// </summary>
		protected ModelDataRecords(IEnumerable<IDataVector> candicates, ModelScheme scheme, IEnumerable<IDataHead> additionalData = null)
			: base(candicates, scheme, additionalData) { }

		/// <summary>
		/// Initialize, then for each record set the index and fold it in, then finalize. With
		/// DataCount 3 the indices are 0, 1 and 2; with DataCount 0 the result is
		/// FinalizeCalculation(InitializeCalculation()).
		/// </summary>
		public sealed override T CalculateCost()
		{
			T answer = InitializeCalculation();

			for (int i = 0; i < DataCount; i++)
			{
				SetIndex(i,0,int.MaxValue);
				answer = LoopCalculateAggregation(answer, i);
			}

			var answer_out = FinalizeCalculation(answer);

			return answer_out;
		}

		protected virtual T FinalizeCalculation(T answer)
		{
			return answer;
		}

		/// <summary>
		/// 集計の初期値。
		/// </summary>
		protected abstract T InitializeCalculation();

		/// <summary>
		/// 指定したレコードの値を集計に加える。
		/// </summary>
		protected abstract T LoopCalculateAggregation(T answer, int index);

		/// <summary>
		/// Repeats CalculateCost's loop so the writer sees the same steps. Nothing is written
		/// unless WriteInitialInformation returns true, which it does not by default.
		/// </summary>
		public sealed override void WriteInformation(TableWriter tableWriter, CostMinimizationResults contents)
		{
			if (WriteInitialInformation(tableWriter))
			{
				T answer = InitializeCalculation();

				for (int index = 0; index < DataCount; index++)
				{
					SetIndex(index, 0, int.MaxValue);
					// Keeps the value from before this record so the writer gets both the before
					// and after values.
					T answer_temp = answer;
					answer = LoopCalculateAggregation(answer, index);
					WriteAfterAggregation(answer_temp, answer, index, tableWriter);
				}

				answer = FinalizeCalculation(answer);
				WriteFinalInformation(answer, tableWriter);
			}
		}

		protected virtual bool WriteInitialInformation(TableWriter tableWriter)
		{
			return false;
		}

		/// <summary>
		/// Throws by default, so a subclass whose WriteInitialInformation returns true must
		/// override this as well.
		/// </summary>
		protected virtual void WriteAfterAggregation(T answer, T updatedAnswer, int index, TableWriter tableWriter)
		{
			throw Checker.NotSupported();
		}

		protected virtual void WriteFinalInformation(T answer, TableWriter tableWriter)
		{
		}
	}
}
