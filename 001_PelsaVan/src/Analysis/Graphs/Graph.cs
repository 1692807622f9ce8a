/*
 * Builds graph schemes from four kinds of input: separate node and edge records, edge records
 * alone, node records that list their neighbours, or a square value matrix. It also keeps running
 * weighted statistics for StatisticalAggregator through its nested Organizer. Every graph builder
 * ends in the general ToGraphScheme, which pairs each record with a name and, for edges, with head
 * and tail node names. An aggregator only holds the current sum, extremes, total weight and
 * counts, while its Organizer holds the settings and creates aggregators. UpdatorCore is a lazy
 * iterator that writes each enabled statistic into an aggregator through SetValueCore as the
 * source is read. CreateAggregator replays saved label/value pairs through that same SetValueCore.
 */
using System.Linq;

namespace PelsaVan.Analysis.Graphs
{

	using ComponentModel = System.ComponentModel;
	using Globalization = System.Globalization;

	/// <summary>
	///  グラフに関する汎用操作を提供します。
	/// </summary>
	public static partial class Graph
	{
		/// <summary>
		///  同一のオブジェクト同士を比較します。
		/// </summary>
		[ComponentModel.EditorBrowsable(ComponentModel.EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }

		/// <summary>
		///  同一のインスタンスであるかを判定する。
		/// </summary>
		/// <param name="objA">第一オペランド。</param>
		/// <param name="objB">第ニオペランド。</param>
		/// <returns>同一のインスタンスである場合は true 。</returns>
		[ComponentModel.EditorBrowsable(ComponentModel.EditorBrowsableState.Never)]
		public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		#region 一般

		/// <summary>
		/// Node and edge sequences are wrapped in lazy Select projections and handed to
		/// GraphScheme, so the selectors run per record only when those sequences are enumerated.
		/// </summary>
		public static Graph<TNodeData, TEdgeData>.GraphScheme ToGraphScheme<TNodeData, TEdgeData>(
			System.Collections.Generic.IEnumerable<TNodeData> nodeRecords,
			System.Collections.Generic.IEnumerable<TEdgeData> edgeRecords,
			System.Func<TNodeData, string> nodeNameSelector,
			System.Func<TEdgeData, string> headNodeNameSelector,
			System.Func<TEdgeData, string> tailNodeNameSelector,
			System.Func<TEdgeData, string> edgeNameSelector = null)
		{
			// edgeNameSelector is not checked because it is optional and gets a default below.
			Checker.ArgumentNotNull(nodeRecords);
			Checker.ArgumentNotNull(nodeNameSelector);
			Checker.ArgumentNotNull(edgeRecords);
			Checker.ArgumentNotNull(headNodeNameSelector);
			Checker.ArgumentNotNull(tailNodeNameSelector);

			// The default edge name joins the head and tail names, so an edge from "A" to "B" is
			// named "A-B".
			edgeNameSelector =
				(edgeNameSelector ??
				 ((TEdgeData record) => MakeEdgeName(headNodeNameSelector(record), tailNodeNameSelector(record))));

			var nodes = nodeRecords.Select((TNodeData record) => new Graph<TNodeData, TEdgeData>.Node.Scheme(nodeNameSelector(record), record));
			var edges = edgeRecords.Select((TEdgeData record) => new Graph<TNodeData, TEdgeData>.Edge.Scheme(edgeNameSelector(record), record, headNodeNameSelector(record), tailNodeNameSelector(record)));
			var graph = new Graph<TNodeData, TEdgeData>.GraphScheme(nodes, edges);

			return graph;
		}

		/// <summary>
		/// Names containing "-" can give equal results for different pairs: ("A-B", "C") and ("A",
		/// "B-C") both become "A-B-C".
		/// </summary>
		private static string MakeEdgeName(string from, string to)
		{
			return from + "-" + to;
		}

		#endregion

		#region エッジ

		public static Graph<string, TEdgeData>.GraphScheme ToGraphSchemeFromEdges<TEdgeData>(
			this System.Collections.Generic.IEnumerable<TEdgeData> edgeRecords,
			System.Func<TEdgeData, string> headNodeNameSelector,
			System.Func<TEdgeData, string> tailNodeNameSelector,
			System.Func<TEdgeData, string> edgeNameSelector = null)
		{
			// The records are read twice below, once for head names and once for tail names, so
			// they are taken into an array first.
			var edgeRecordArray = edgeRecords.ToArrayCast();
			// Node names are all head names followed by all tail names, with duplicates removed in
			// first-seen order; edges A→B and B→C give nodes A, B, C, and each node's data is its
			// name string.
			var nodeNameArray = edgeRecordArray
				.Select(headNodeNameSelector)
				.Concat(edgeRecordArray.Select(tailNodeNameSelector))
				.Distinct()
				.ToArray();

			var graph = Graph.ToGraphScheme(
				nodeNameArray,
				edgeRecordArray,
				OperationInfoConverter.NoChange<string>(),
				headNodeNameSelector,
				tailNodeNameSelector,
				edgeNameSelector);

			return graph;
		}

		#endregion

		#region ノード

		public static Graph<TNodeData, System.Collections.Generic.KeyValuePair<string, string>>.GraphScheme ToGraphSchemeFromNodes<TNodeData>(
			this System.Collections.Generic.IEnumerable<TNodeData> nodeRecords,
			System.Func<TNodeData, string> nodeNameSelector,
			System.Func<TNodeData, System.Collections.Generic.IEnumerable<string>> nextNodeSelector,
			System.Func<TNodeData, System.Collections.Generic.IEnumerable<string>> prevNodeSelector = null,
			System.Func<string, string, string> edgeNameSelector = null)
		{
			// The same edge name function later removes duplicate pairs and names the edges, so a
			// custom one decides both which pairs count as equal and what the edges are called.
			edgeNameSelector = edgeNameSelector ?? MakeEdgeName;
			// Each node gives a pair (itself, next) for every next name and (prev, itself) for
			// every prev name. If A lists B as next and B lists A as prev, both pairs are named
			// "A-B" and only one survives the Distinct.
			var edges = nodeRecords
				.ZipKey(nodeNameSelector)
				.SelectMany(
					node =>
						nextNodeSelector(node.Value)
							.Select(next => TypeInference.KeyValuePair(node.Key, next))
							.Concat(
								(prevNodeSelector == null ? Enumerable.Empty<string>() : prevNodeSelector(node.Value))
									.Select(prev => TypeInference.KeyValuePair(prev, node.Key))))
				.Distinct(
					pair => edgeNameSelector(pair.Key, pair.Value))
				.ToArray();

			// The pair's Key getter is passed as the head selector and its Value getter as the
			// tail selector, matching the (from, to) order the pairs were built in.
			var graph = Graph.ToGraphScheme(
				nodeRecords,
				edges,
				nodeNameSelector,
				OperationInfoConverter.KeyGetter<string, string>(),
				OperationInfoConverter.ValueGetter<string, string>(),
				pair => edgeNameSelector(pair.Key, pair.Value));

			return graph;
		}

		#endregion

		#region マトリックス

		public static Graph<T, T>.GraphScheme ToGraphScheme<T>(
			this T[,] matrix,
			System.Collections.Generic.IEnumerable<string> nodeNames,
			System.Predicate<T> validValue)
		{
			Checker.ArgumentNotNull(matrix);

			// Only the square top-left part of the matrix is used. Nodes and edges are further
			// limited to as many rows and columns as there are names, so a 3x4 matrix with two
			// names uses only cells [0..1, 0..1].
			var dimension = System.Math.Min(matrix.GetLength(0), matrix.GetLength(1));
			var node_names = nodeNames.Take(dimension).ToArray();

			dimension = TypeInference.LimitMax(dimension, node_names.Length);
			// With an empty matrix or no names, no scheme is built and the default value is
			// returned.
			if (dimension <= 0) { return default(Graph<T, T>.GraphScheme); }

			// The diagonal cell matrix[i, i] becomes the data of node i.
			var nodes = node_names
				.Select((node_name, index) => new Graph<T, T>.Node.Scheme(node_name, matrix[index, index]));
			// Every cell whose value passes validValue becomes an edge from the row's name to the
			// column's name, diagonal cells included, so a valid matrix[i, i] also yields a
			// self-edge.
			var edges = node_names
				.SelectMany(
					(from, fromIndex) => node_names
						.Select(
							(to, toIndex) =>
							new
							{
								value = matrix[fromIndex, toIndex],
								from = from,
								to = to
							})
						.Where(data => validValue(data.value))
						.Select(data => new Graph<T, T>.Edge.Scheme(MakeEdgeName(data.from, data.to), data.value, data.from, data.to))
				);
			var graph = new Graph<T, T>.GraphScheme(nodes, edges);

			return graph;

		}

		#endregion

	}

}

namespace PelsaVan
{

	namespace Analysis
	{

		using PelsaVan.ComponentModel;

		/// <summary>
		///  平均値を導出します。
		/// </summary>
		public partial class StatisticalAggregator : PelsaVanCore.NonElement
		{

			/// <summary>
			///  この集計機の設定。
			/// </summary>
			private readonly Organizer _organizer;
			/// <summary>
			/// The double fields start as NaN, meaning "not yet known"; SetValueCore relies on this
			/// to decide which value to derive from an average.
			/// </summary>
			private double _sum;
			private double _max;
			private double _min;
			private double _total_waight;
			/// <summary>
			/// Counts start at 0. Average stays NaN until both sum and total weight are set,
			/// because NaN / NaN is NaN.
			/// </summary>
			private int _data_count_valid, _data_count;

			/// <summary>
			///  この集計機に関する定義。
			/// </summary>
			public Organizer Core { get { return this._organizer; } }
			/// <summary>
			///  現在の平均値。
			/// </summary>
			public double Average { get { return this._sum / this._total_waight; } }
			/// <summary>
			///  現在の総和。
			/// </summary>
			public double Sum { get { return this._sum; } }
			/// <summary>
			///  現在の最大値。
			/// </summary>
			public double Max { get { return this._max; } }
			/// <summary>
			///  現在の最小値。
			/// </summary>
			public double Min { get { return this._min; } }
			/// <summary>
			///  重量の総和。
			/// </summary>
			public double TotalWaight { get { return this._total_waight; } }
			/// <summary>
			///  有効なデータの数。
			/// </summary>
			public int ValidDataCount { get { return this._data_count_valid; } }
			/// <summary>
			///  データの数。
			/// </summary>
			public int DataCount { get { return this._data_count; } }
			/// <summary>
			///  平均値以外の情報も含めて、それぞれの値を取得します。
			/// </summary>
			public System.Collections.Generic.IEnumerable<double> Values { get { return this.Core.LabelAndValues(this).SelectValue(); } }



			/// <summary>
			///  <see cref="StatisticalAggregator"/> を初期化します。
			/// </summary>
			protected StatisticalAggregator(Organizer organizer)
			{
				// These NaN markers are set before the organizer is stored, so every new
				// aggregator starts with no known statistics.
				this._sum = double.NaN;
				this._max = double.NaN;
				this._min = double.NaN;
				this._total_waight = double.NaN;

				Checker.ArgumentNotNull(organizer);

				this._organizer = organizer;
			}

			/// <summary>
			///  <see cref="StatisticalAggregator"/> を作成します。
			/// </summary>
			public StatisticalAggregator(string name, AggregationMethods methods = AggregationMethods.All) : this(new Organizer(name)) { this.Core.AggregationMethods = methods; }

			/// <summary>
			///  値を更新して、新たに集計機を作成します。
			/// </summary>
			public StatisticalAggregator Update<T>(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, T>> sourceWithWeight, System.Func<T, double> selector)
			{
				// Builds a fresh aggregator from the organizer and feeds the whole source into it.
				// Eval forces the lazy Aggregate sequence; without it nothing would be
				// aggregated.
				Checker.ArgumentNotNull(selector);

				// The new aggregator is created with no saved values, so it starts from NaN and
				// zero counts and does not carry over this instance's totals; this instance is
				// left unchanged.
				var new_aggregator = this.Core.CreateAggregator();
				new_aggregator.Core.Aggregate(sourceWithWeight, selector, new_aggregator).Eval();

				return new_aggregator;
			}

			/// <summary>
			/// Feeds one source into several aggregators in a single pass. Each Aggregate wraps
			/// the sequence yielded by the previous one, so forcing only the last chain enumerates
			/// the source once and updates every aggregator in order.
			/// </summary>
			public static void Update<T>(
				System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, T>> sourceWithWeight,
				System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<StatisticalAggregator, System.Func<T, double>>> aggregatorWithSelector)
			{
				// Null aggregators or selectors inside the pairs are not rejected; the Where below
				// just drops those pairs.
				Checker.ArgumentNotNull(sourceWithWeight);
				Checker.ArgumentNotNull(aggregatorWithSelector);

				aggregatorWithSelector
					.Where(pair => pair.Key != null && pair.Value != null)
					.SelectWithPrevious(
						null,
						(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, T>> source, System.Collections.Generic.KeyValuePair<StatisticalAggregator, System.Func<T, double>> pair) => pair.Key.Core.Aggregate(source, pair.Value, pair.Key),
						sourceWithWeight)
					.Last()
					.Eval();
			}

			/// <summary>
			///  文字列として表現します。
			/// </summary>
			public override string ToString() { return this.Core.Name; }
		}

	}
}
namespace PelsaVan
{

	namespace Analysis
	{

		using PelsaVan.ComponentModel;

		public partial class StatisticalAggregator
		{

			/// <summary>
			///  集計機の設定や生成を行います。
			/// </summary>
			public partial class Organizer : PelsaVanCore.NonElement, IDataHead, System.IEquatable<IDataHead>
			{
				/// <summary>
				///  明示された名称。
				/// </summary>
				private readonly string _name;
				/// <summary>
				/// These extremes belong to the organizer and track the largest and smallest values
				/// reported to any aggregator it updates.
				/// </summary>
				private double _max;
				private double _min;



				/// <summary>
				///  <see cref="Organizer"/> を初期化します。
				/// </summary>
				protected internal Organizer(string name)
				{
					// Seeding with the opposite limits makes the first Math.Max or Math.Min call
					// take the reported value.
					this._max = double.MinValue;
					this._min = double.MaxValue;
					Checker.ArgumentNotNull(name);
					// Blank names are rejected because every statistic label is built as Name plus
					// a suffix such as "-Sum".
					Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(name));

					this._name = name;
					this.AggregationMethods = Analysis.AggregationMethods.All;
				}

				/// <summary>
				///  明示された名称。
				/// </summary>
				public string Name { get { return this._name; } }


				/// <summary>
				/// As a data head, the organizer describes double values with no extra header
				/// information, and its equality is decided by DataHead.Equals.
				/// </summary>
				System.Type IDataHead.ValueType { get { return typeof(double); } }
				System.Collections.Generic.IEnumerable<IDataHeaderInformation> IDataHead.GetAdditionalInformation() { return Enumerable.Empty<IDataHeaderInformation>(); }
				bool System.IEquatable<IDataHead>.Equals(IDataHead other) { return DataHead.Equals(this, other); }

				/// <summary>
				///  インスタンスの情報を文字列化して出力します。
				/// </summary>
				public override string ToString() { return this.Name; }
				/// <summary>
				///  最大値。
				/// </summary>
				public double Max { get { return this._max; } }
				/// <summary>
				///  最小値。
				/// </summary>
				public double Min { get { return this._min; } }
				/// <summary>
				///  既定の集計方法。
				/// </summary>
				public AggregationMethods AggregationMethods { get; set; }

				/// <summary>
				///  新しい集計機を用意します。
				/// </summary>
				protected virtual StatisticalAggregator CreateAggregatorCore() { return new StatisticalAggregator(this); }

				/// <summary>
				/// When true, values are buffered without weight during enumeration and the final
				/// statistics are recomputed once, after CalcurateWithCache, at the end.
				/// </summary>
				protected virtual bool UseCache { get { return false; } }


				/// <summary>
				/// Hook for derived organizers that receives the full buffer of (weight, value)
				/// pairs after the source ends; it runs only when UseCache is true and something
				/// was buffered.
				/// </summary>
				protected virtual void CalcurateWithCache(StatisticalAggregator sender, System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<double, double>> weightedCache) { }
				/// <summary>
				/// Nothing is computed until the result is enumerated. Each item is read, buffered,
				/// turned into statistics for the sender, and then yielded. The lambdas below
				/// rescan the whole buffer on every call, so the work per item grows with the
				/// number of items seen.
				/// </summary>
				internal System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, T>> UpdatorCore<T>(
					StatisticalAggregator sender,
					System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, T>> sourceWithWeight,
					System.Func<T, double> valueSelector)
				{
					System.Collections.Generic.IEnumerable<double>
						valueSrc_cache = null;
					System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, double>>
						calc_cache = null;
					// The first argument is the fallback for the unweighted buffer and the second
					// for the weighted one. A weighted entry counts as weight times value, so the
					// buffer {(2, 3), (1, 5)} gives Sum 6 + 5 = 11 and Max 6.
					System.Func<double, double, double>
						Max = (a, b) => System.Math.Max(valueSrc_cache == null ? a : valueSrc_cache.Max(), calc_cache == null ? b : calc_cache.Max(pair => pair.Key * pair.Value)),
						Min = (a, b) => System.Math.Min(valueSrc_cache == null ? a : valueSrc_cache.Min(), calc_cache == null ? b : calc_cache.Min(pair => pair.Key * pair.Value)),
						Sum = (a, b) => (valueSrc_cache == null ? a : valueSrc_cache.Sum()) + (calc_cache == null ? b : calc_cache.Sum(pair => pair.Key * pair.Value));
					// Both use 1 plus the summed weights plus the unweighted count as the
					// denominator. For {(2, 3), (1, 5)} that is 1 + 3 = 4, so TWei(1) is 4 and
					// Ave(v) is v / 4.
					System.Func<double, double>
						Ave = v => v / (1 + (calc_cache == null ? 0 : calc_cache.Sum(p => p.Key)) + (valueSrc_cache == null ? 0 : valueSrc_cache.Count())),
						TWei = v => System.Math.Max(v, 1 + (calc_cache == null ? 0 : calc_cache.Sum(p => p.Key)) + (valueSrc_cache == null ? 0 : valueSrc_cache.Count()));

					foreach (var item in sourceWithWeight)
					{
						// The valid count before this item, taken from the sender's current state.
						var previous_valid_data_count =
							sender._data_count_valid + ((!this.UseCache || calc_cache == null) ? 0 : calc_cache.Count());
						var previous_data_count = sender._data_count;
						var updated = false;
						// An item is buffered only when Average, Sum or TotalWaight is enabled and
						// its weight is not NaN. Other items are still yielded and still raise
						// DataCount.
						if ((this.AggregationMethods & (AggregationMethods.Average | AggregationMethods.Sum | AggregationMethods.TotalWaight)) != 0 && double.IsNaN(item.Key) == false)
						{
							if (this.UseCache)
							{
								(valueSrc_cache = valueSrc_cache ?? (System.Collections.Generic.IEnumerable<double>)TypeInference.EmptyArray<double>())
									.AddValues(valueSelector(item.Value));
							}
							else
							{
								(calc_cache = calc_cache ?? (System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, double>>)TypeInference.EmptyArray<System.Collections.Generic.KeyValuePair<double, double>>())
								.AddValues(TypeInference.KeyValuePair(item.Key, valueSelector(item.Value)));
							}
							updated = true;
						}
						if ((this.AggregationMethods & AggregationMethods.Average) != 0)
						{
							// On the first item the sender's sum and total weight are both NaN, so
							// this Average call changes nothing; the Sum and TotalWaight calls
							// below set them directly.
							this.SetValueCore(sender, this.Name + "-Average", Ave(previous_valid_data_count + 1));
						}
						if ((this.AggregationMethods & AggregationMethods.Sum) != 0)
						{
							this.SetValueCore(sender, this.Name + "-Sum", Sum(0, 0));
						}
						// Max and Min move only for buffered items. If neither Average, Sum nor
						// TotalWaight is enabled, nothing is buffered and they are never set
						// inside the loop.
						if ((this.AggregationMethods & AggregationMethods.Max) != 0 && updated)
						{
							this.SetValueCore(sender, this.Name + "-Max", Max(double.MinValue, double.MinValue));
						}
						if ((this.AggregationMethods & AggregationMethods.Min) != 0 && updated)
						{
							this.SetValueCore(sender, this.Name + "-Min", Min(double.MaxValue, double.MaxValue));
						}
						if ((this.AggregationMethods & AggregationMethods.TotalWaight) != 0)
						{
							this.SetValueCore(sender, this.Name + "-TotalWaight", TWei(1));
						}
						if ((this.AggregationMethods & AggregationMethods.ValidDataCount) != 0)
						{
							// ValidDataCount is written before DataCount because SetValueCore
							// copies it into a zero data count, which the DataCount call then
							// overwrites.
							this.SetValueCore(sender, this.Name + "-ValidDataCount", updated ? previous_valid_data_count + 1 : previous_valid_data_count);
						}
						if ((this.AggregationMethods & AggregationMethods.DataCount) != 0)
						{
							this.SetValueCore(sender, this.Name + "-DataCount", previous_data_count + 1);
						}

						// The item is yielded after the sender is updated, so a consumer already
						// sees statistics that include it.
						yield return item;
					}
					// Values buffered without weight are moved into the weighted list with weight
					// 1. The final statistics are then recomputed once over the whole buffer.
					if (this.UseCache && (calc_cache != null || valueSrc_cache != null))
					{
						(calc_cache = calc_cache ?? (System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<double, double>>)TypeInference.EmptyArray<System.Collections.Generic.KeyValuePair<double, double>>())
							.AddValues(valueSrc_cache.Select(v => new System.Collections.Generic.KeyValuePair<double, double>(1, v)));
						// Clearing the unweighted buffer keeps the lambdas from counting the
						// values just moved into calc_cache a second time.
						valueSrc_cache = null;

						// Copied to a list so the override works on one fixed snapshot.
						var calc_cache_List = calc_cache.ToList();

						this.CalcurateWithCache(sender, calc_cache_List);

						if ((this.AggregationMethods & (AggregationMethods.Average | AggregationMethods.Sum | AggregationMethods.TotalWaight)) != 0)
						{
							// The weighted sum is divided by 1 plus the summed weights; the buffer
							// {(1, 4), (1, 6)} gives 10 / 3.
							var value = calc_cache.Sum(p => p.Key * p.Value);
							if ((this.AggregationMethods & AggregationMethods.Average) != 0)
							{
								this.SetValueCore(sender, this.Name + "-Average", Ave(value));
							}
							if ((this.AggregationMethods & AggregationMethods.Sum) != 0)
							{
								this.SetValueCore(sender, this.Name + "-Sum", Sum(0, 0));
							}
						}
						if ((this.AggregationMethods & AggregationMethods.Max) != 0)
						{
							this.SetValueCore(sender, this.Name + "-Max", Max(double.MinValue, double.MinValue));
						}
						if ((this.AggregationMethods & AggregationMethods.Min) != 0)
						{
							this.SetValueCore(sender, this.Name + "-Min", Min(double.MaxValue, double.MaxValue));
						}
						if ((this.AggregationMethods & AggregationMethods.TotalWaight) != 0)
						{
							// TWei(0) returns the denominator itself, which is always at least 1.
							this.SetValueCore(sender, this.Name + "-TotalWaight", TWei(0));
						}
						if ((this.AggregationMethods & AggregationMethods.ValidDataCount) != 0)
						{
							// The valid count is written back from the sender's own field, which
							// also fills DataCount if it is still zero.
							this.SetValueCore(sender, this.Name + "-ValidDataCount", sender._data_count_valid);
						}
					}
				}

				/// <summary>
				///  現在の有効な集計情報を出力します。
				/// </summary>
				protected internal virtual System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, double>> LabelAndValues(StatisticalAggregator sender)
				{
					// The order of labels matters: CreateAggregator replays them in this order, so
					// Average comes before the Sum and TotalWaight it depends on. Counts are
					// returned as doubles.
					if ((this.AggregationMethods & AggregationMethods.Average) != 0)
						yield return TypeInference.Cache(this.Name + "-Average").WithValue(sender.Average);
					if ((this.AggregationMethods & AggregationMethods.Sum) != 0)
						yield return TypeInference.Cache(this.Name + "-Sum").WithValue(sender.Sum);
					if ((this.AggregationMethods & AggregationMethods.Max) != 0)
						yield return TypeInference.Cache(this.Name + "-Max").WithValue(sender.Max);
					if ((this.AggregationMethods & AggregationMethods.Min) != 0)
						yield return TypeInference.Cache(this.Name + "-Min").WithValue(sender.Min);
					if ((this.AggregationMethods & AggregationMethods.TotalWaight) != 0)
						yield return TypeInference.Cache(this.Name + "-TotalWaight").WithValue(sender.TotalWaight);
					if ((this.AggregationMethods & AggregationMethods.ValidDataCount) != 0)
						yield return TypeInference.Cache(this.Name + "-ValidDataCount").WithValue<double>(sender.ValidDataCount);
					if ((this.AggregationMethods & AggregationMethods.DataCount) != 0)
						yield return TypeInference.Cache(this.Name + "-DataCount").WithValue<double>(sender.DataCount);
				}
				/// <summary>
				/// Labels are matched against Name plus a suffix, and any other label is ignored.
				/// For Average, whichever of sum or total weight is missing is derived from the
				/// other: sum 10 with average 2.5 gives total weight 4. If both or neither are
				/// known, the average is dropped.
				/// </summary>
				protected virtual void SetValueCore(StatisticalAggregator sender, string label, double value)
				{
					if (label == this.Name + "-Average")
					{
						if (double.IsNaN(sender._total_waight) && !double.IsNaN(sender._sum))
						{
							sender._total_waight = sender._sum / value;
						}
						else if (double.IsNaN(sender._sum) && !double.IsNaN(sender._total_waight))
						{
							sender._sum = value * sender._total_waight;
						}
					}
					else if (label == this.Name + "-Sum")
					{
						sender._sum = value;
					}
					else if (label == this.Name + "-Max")
					{
						// The organizer keeps its all-time extreme, while the sender just takes
						// the latest value computed from its buffer.
						this._max = System.Math.Max(this._max, value);
						sender._max = value;
					}
					else if (label == this.Name + "-Min")
					{
						this._min = System.Math.Min(this._min, value);
						sender._min = value;
					}
					else if (label == this.Name + "-TotalWaight")
					{
						sender._total_waight = value;
					}
					else if (label == this.Name + "-ValidDataCount")
					{
						sender._data_count_valid = (int)value;
						// A valid count also fills a still-zero data count, so restored data never
						// shows fewer items in total than valid ones.
						if (sender._data_count == 0) sender._data_count = sender._data_count_valid;
					}
					else if (label == this.Name + "-DataCount")
					{
						sender._data_count = (int)value;
					}
				}
				/// <summary>
				///  値を指定して新しい集計機を作成します。
				/// </summary>
				/// <param name="labelAndValues">現在の集計中の値でなければなりません。</param>
				public StatisticalAggregator CreateAggregator(System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, double>> labelAndValues = null)
				{
					var aggregator = this.CreateAggregatorCore();
					// A derived CreateAggregatorCore may return null, which is reported as a state
					// error here.
					Checker.StateTrue(aggregator != null);

					// Two passes let Average be resolved once Sum or TotalWaight is known. Given
					// only Average and Sum, the first pass sets the sum and the second derives the
					// total weight from the average.
					for (int i = 0; i < 2; ++i)
					{
						foreach (var item in labelAndValues ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, double>>())
						{
							// Null labels and NaN values are skipped, so missing entries keep the
							// aggregator's NaN markers instead of overwriting them.
							if (item.Key != null && double.IsNaN(item.Value) == false)
							{
								this.SetValueCore(aggregator, item.Key, item.Value);
							}
						}
					}

					return aggregator;
				}
				/// <summary>
				/// Builds a throwaway empty aggregator only to list the labels that the current
				/// AggregationMethods flags enable.
				/// </summary>
				public System.Collections.Generic.IEnumerable<string> Labels { get { return this.LabelAndValues(this.CreateAggregator()).SelectKey(); } }
			}
		}
	}
}
