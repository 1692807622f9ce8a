/*
 * Turns records grouped by runs of equal values in an id vector into one aggregated cost. At
 * construction the id vector is run-length counted into IDCounts. LoopCalculate then walks the
 * groups in order, points the data set at each record through SetIndex and folds the subclass's
 * per-record step over them. The fold starts from InitializeCalculation and ends with
 * FinalizeCalculation. CalculateCost runs this pass once, while WriteInformation runs it with
 * reporting hooks and can add a second pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;
using IdVectors = System.Collections.Generic.IEnumerable<PelsaVan.Analysis.IDataVector>;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// Unconditioned Model data compute aggregation cost function.
	/// </summary>
	/// <typeparam name="T">An cost-value-type.</typeparam>
	public abstract partial class ModelDataGroupedRecords<T> : ModelDataSet<T>
	{
		private readonly IDataVector _id;
		private readonly ReadOnlyVector<int> _id_counts;

		/// <summary>
		/// <see cref="ModelDataGroupedRecords{T}"/>クラスの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="candicates">データの候補にしたい値ベクトルのコレクション。</param>
		/// <param name="scheme">モデルの定義。</param>
		/// <param name="id">レコードのグループを表す値ベクトル。同じ値のレコードが続けて並んでいること。</param>
		/// <param name="additionalData">モデルの定義には含めないが、データセットには含めるデータ。</param>
		/// <param name="refferedParameters">パラメータの値の共有。</param>
		/// <param name="dataCount">取得するデータの最大値。</param>
		protected ModelDataGroupedRecords(IEnumerable<IDataVector> candicates, ModelScheme scheme, IDataVector id, IEnumerable<IDataHead> additionalData = null,
			IEnumerable<IModelParameterValue<T>> refferedParameters = null, int dataCount = int.MaxValue)
			: base(candicates, scheme, additionalData, refferedParameters, dataCount)
		{
			Checker.ArgumentNotNull(id, 1);
			this._id = id;
			// Records must already be ordered so that equal ids sit next to each other. The counts
			// cover at most DataCount records.
			this._id_counts = CountIDs(id, this.DataCount);
		}

		/// <summary>
		/// 複製を初期化します。
		/// </summary>
		protected ModelDataGroupedRecords(ModelDataGroupedRecords<T> copy)
			: base(copy)
		{
			this._id = copy._id;
			// The copy shares the id vector but recounts its groups against its own DataCount.
			this._id_counts = CountIDs(this._id, this.DataCount);
		}

		public IDataVector IDVector { get { return this._id; } }
		public ReadOnlyVector<int> IDCounts { get { return this._id_counts; } }

		#region For IDCounts

		/// <summary>
		/// Finds the IDataVector&lt;&gt; interface that the id vector implements and invokes
		/// IDCountsCore with its element type, so ids of any element type are compared with the
		/// library's equality. First throws if no such interface is found.
		/// </summary>
		private static ReadOnlyVector<int> CountIDs(IDataVector id, int length)
		{
			// IDCountsCore を値ベクトルの要素の型で呼ぶ。
			var vector_type = id.GetType().GetInterfaces().First(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDataVector<>));
			var core = typeof(ModelDataGroupedRecords<T>).GetMethod(nameof(IDCountsCore), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
				.MakeGenericMethod(vector_type.GetGenericArguments());
			return (ReadOnlyVector<int>)core.Invoke(null, new object[] { id, length });
		}

		/// <summary>
		/// Run-length counts of adjacent equal ids. For ids 5,5,7,7,7,9 with length 6, the changes
		/// at i=2 and i=5 enqueue 2 and 3, and the final enqueue adds 6-5=1, giving 2,3,1. A repeat
		/// that is not adjacent starts a new group, and a length of zero still yields one count of
		/// 0.
		/// </summary>
		private static ReadOnlyVector<int> IDCountsCore<TID>(IDataVector<TID> id, int length)
		{
			Checker.ArgumentNotNull(id, 1);
			length = Math.Min(length, id.Dim);
			var eq = OperationInfo.Func<TID>.Equal;
			var queue = new Queue<int>();
			var prenum = 0;
			for (int i = 1; i < length; ++i) {
				if (!eq(id[i], id[prenum])) {
					queue.Enqueue(i - prenum);
					prenum = i;
				}
			}
			queue.Enqueue(length - prenum);
			return queue.ToArray().ToReadOnlyVector();
		}

		#endregion

		#region Candicates

		protected override IdVectors Candicates()
		{
			// Appends the id vector to the base candidates, so it is part of the candidate data
			// handed on from here.
			var cands = base.Candicates().ConcatItem(this._id);
			return cands;
		}

		#endregion

		#region Calcuration

		/// <summary>
		/// Calculate cost by using <see cref="LoopCalculateAggregation"/> function to the initial value.
		/// </summary>
		/// <returns>A cost.</returns>
		public sealed override T CalculateCost()
		{
			var answer = this.InitializeCalculation();
			answer = this.LoopCalculate(answer,
				(ans, id, innerIndex, totalIndex) => this.LoopCalculateAggregation(ans, id, innerIndex, totalIndex));
			var finalized = this.FinalizeCalculation(answer);
			return finalized;
		}

		protected TResult LoopCalculate<TResult>(TResult seed, Func<TResult, int, int, int, TResult> aggregation)
		{
			var answer = seed;
			var index_start = 0;
			// Group start offsets accumulate from the counts. With counts 2,3,1, group 2 starts at
			// record 5 and holds only that record.
			for (int id = 0; id < this._id_counts.Count; ++id) {
				var indexto = this._id_counts[id];
				for (int innerIndex = 0; innerIndex < indexto; ++innerIndex) {
					var totalIndex = index_start + innerIndex;
					// SetIndex has to run before the aggregation, so that the current record's
					// values are in place when it reads them.
					this.SetIndex(totalIndex, index_start, indexto);
					answer = aggregation(answer, id, innerIndex, totalIndex);
				}
				index_start += indexto;
			}
			return answer;
		}

		/// <summary>
		/// Finalize calculation. Should overrided if read-only properties will be used after calcuration.
		/// </summary>
		/// <param name="answer">The cost.</param>
		/// <returns>The finalized cost.</returns>
		protected virtual T FinalizeCalculation(T answer)
		{
			return answer;
		}

		/// <summary>
		/// 集計の初期値。
		/// </summary>
		protected abstract T InitializeCalculation();

		/// <summary>
		/// 指定したグループ内のレコードの値を集計に加える。
		/// </summary>
		protected abstract T LoopCalculateAggregation(T answer, int id, int innerIndex, int totalIndex);

		#endregion

		#region Additional Information

		/// <summary>
		/// Write information for analyser
		/// </summary>
		/// <param name="tableWriter">Writer.</param>
		/// <param name="contents">Specified information.</param>
		public sealed override void WriteInformation(TableWriter tableWriter, Estimation.CostMinimizationResults contents)
		{
			this.WriteAdditionalInformationInitialize();
			var answer = this.InitializeCalculation();
			// In the first pass the hook sees the running value both before and after each record.
			answer = this.LoopCalculate(answer,
				(ans, id, innerIndex, totalIndex) =>
				{
					var aggregated = this.LoopCalculateAggregation(ans, id, innerIndex, totalIndex);
					this.WriteAdditionalInformationCalcurator(ans, aggregated, id, innerIndex, totalIndex);
					return aggregated;
				});
			var finalized = this.FinalizeCalculation(answer);
			this.WriteAdditionalInformation(answer, finalized, tableWriter, contents);
			// When estimated data is requested, the whole aggregation runs again from a fresh
			// initial value and writes one row per record. Its finalized result is discarded.
			if ((contents & Estimation.CostMinimizationResults.EstimatedData) != 0) {
				tableWriter.WriteSeparator(this.Model.Name, "ESTIMATED-DATA");
				this.WriteEstimatedDataLabels(tableWriter);
				answer = this.InitializeCalculation();
				answer = this.LoopCalculate(answer,
					(ans, id, innerIndex, totalIndex) =>
					{
						var aggregated = this.LoopCalculateAggregation(ans, id, innerIndex, totalIndex);
						this.WriteEstimatedDataRecord(ans, aggregated, id, innerIndex, totalIndex, tableWriter);
						return aggregated;
					});
				this.FinalizeCalculation(answer);
			}
		}

		protected virtual void WriteAdditionalInformationInitialize()
		{ }

		protected virtual void WriteAdditionalInformationCalcurator(T answer, T updatedAnswer, int id, int innerIndex, int totalIndex)
		{ }

		protected virtual void WriteAdditionalInformation(T answer, T finalizedAnswer, TableWriter tableWriter, Estimation.CostMinimizationResults contents)
		{ }

		protected virtual void WriteEstimatedDataLabels(TableWriter tableWriter)
		{ }

		protected virtual void WriteEstimatedDataRecord(T answer, T updatedAnswer, int id, int innerIndex, int totalIndex, TableWriter tableWriter)
		{ }

		#endregion
	}
}
