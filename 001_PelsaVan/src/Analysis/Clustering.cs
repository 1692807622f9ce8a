/*
 * Groups items into clusters by flat K-means, layered K-means or agglomerative hierarchical
 * clustering. Flat K-means runs an iteration sequence up to a maximum count and builds only the
 * last state's clusters. Layered K-means splits the largest clusters in passes with falling size
 * thresholds. Hierarchical clustering folds zero-distance items together, then repeatedly merges
 * the cheapest pair from a sorted candidate set, pushing each created cluster onto a stack.
 * EuclideanDistanceMaker builds the distance and size delegates, and ProgressObservers supplies a
 * non-null progress observer and a remaining-time estimator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;


namespace PelsaVan.Analysis
{
	/// <summary>
	/// クラスタリング分析の機能を提供します。
	/// </summary>
	public static partial class ClusterAnalysis
	{
		/// <summary>
		/// Bits 1, 2 and 4 select the distance rule in EuclideanDistanceMaker; for example
		/// CostOfNearestNeighbor|ValueDivideByStd = 4101, masked by 7, gives 5 and picks the
		/// nearest-neighbour case.
		/// </summary>
		private const AggregationMethods CompareMask = AggregationMethods.CostOfSizeIncreation | AggregationMethods.CostOfFirst | AggregationMethods.CostOfFurthestNeighbor;
		/// <summary>
		/// Only bit 16 survives, so the size switch sees either 0 (CostOfSize) or 16
		/// (SizeGroupAverate).
		/// </summary>
		private const AggregationMethods SizeMask = AggregationMethods.SizeGroupAverate ;

		/// <summary>
		/// Hidden from the editor and forwards to object.Equals, the same as the ReferenceEquals
		/// forwarder below.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		#region 代理
		/// <summary>
		/// 与えられたクラスターにおける、 K-Means クラスタリング法のためのパラメーターを構築します。
		/// </summary>
		/// <param name="items"></param>
		/// <param name="center"></param>
		/// <param name="distance"></param>
		/// <returns></returns>
		public static ClusteringKMeansArguments<T, TCenter> CreateKMeansClusteringArguments<T, TCenter>(this IEnumerable<T> items, Func<IEnumerable<T>, TCenter> center, Func<T, TCenter, double> distance)
		{
			// The arguments are built from the center and distance delegates alone, with distance
			// passed first.
			var args = new ClusteringKMeansArguments<T, TCenter>( distance, center );
			return args;
		}
		#endregion

		#region K-Means クラスタリング法
		/// <summary>
		/// 指定したアイテム群の K-Means クラスタリング手法を実行して、 kClusterCount 個のクラスターを作らせます。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TCenter"></typeparam>
		/// <param name="items"></param>
		/// <param name="kClusterCount"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public static ReadOnlyVector<Cluster<T, TCenter>> KMeansClustering<T, TCenter>(this IEnumerable<T> items, int kClusterCount, ClusteringKMeansArguments<T, TCenter> args)
		{
			// Requires non-null items and args and at least one cluster.
			Checker.NotNull(items);
			Checker.NotNull(args);
			Checker.ArgumentTrue(kClusterCount >= 1);

			// クラスターの数が 1 の場合は、特別に対処する。
			// この場合、資源はすでに 1 つのクラスターにのみ所属しているから。
			if (kClusterCount == 1)
			{
				// With one cluster every item belongs to it, so no iteration runs and no progress
				// is reported.
				var cluster = args.CreateCluster(items.ToArrayCast());
				return new[] { cluster }.ToReadOnlyVector();
			}
			
			// 自動クラスタリング時に特別な処理を行います。
			if (args.AutoClusteringMode && kClusterCount > 16)
			{
				// Materialised once so Length can be read and the caller's sequence is not
				// enumerated again.
				var array = items.ToArrayCast();
				items = array;
				// Writes into the caller's args object. Example: 100,000 items and k = 64 give
				// 6,400,000, above 4096*1024 = 4,194,304, so the step is derived from k; otherwise
				// it is 0.
				args.LayeringStep = (array.Length * kClusterCount) > (4096 * 1024) ? BitLogic.Sqrt(BitLogic.Sqrt(kClusterCount)) : 0;
			}

			// 階層構造的にクラスタリングする場合の対応
			if (args.LayeredClusteringMode)
			{
				// The layered path does its own progress reporting and returns directly.
				var result_core = items.KMeansClusteringHierachical(kClusterCount, args.LayeringStep, args);
				return result_core;
			}

			// プロセスがちゃんとあるかどうか確認
			var prog = ProgressObservers.ToValid(args.Progress);

			// ここから K-means クラスタリング法
			prog.Start("KMeansClustering", args.MaxIteration);

			// Holds only the newest snapshot delegate, and the cluster array is built just once,
			// by the call at the end. At least one iteration must be yielded for it to be set.
			Func<ReadOnlyVector<Cluster<T, TCenter>>> result = null;

			// Take caps the run at MaxIteration steps, and each yielded step advances progress by
			// one.
			foreach (var res in items.KMeansClusteringProcessing(kClusterCount, args).Take(args.MaxIteration))
			{
				result = res;
				prog.Step++;
			}

			prog.Complete();
			return result();
		}

		/// <summary>
		/// Starts from one cluster holding all items. In passes with thresholds of 8, 4, 2 and 1
		/// times the target size, it splits every cluster at or above the threshold into up to
		/// layer_step sub-clusters, until kClusterCount clusters exist.
		/// </summary>
		private static ReadOnlyVector<Cluster<T, TCenter>> KMeansClusteringHierachical<T, TCenter>(this IEnumerable<T> items, int kClusterCount, int kClusterStepCount, ClusteringKMeansArguments<T, TCenter> args)
		{
			var prog = args.Progress;
			prog = ProgressObservers.ToValid(prog);

			prog.Start("KMeansClustering", kClusterCount);

			var cluster = new List<Cluster<T, TCenter>>();
			var cluster_next = new List<Cluster<T, TCenter>>();
			var items_array = items.ToArrayCast();

			cluster.Add(args.CreateCluster(items_array));

			// Passed by ref to every sub-clustering call, so whatever that routine stores in it
			// carries across calls.
			ExpandingList<Queue<int>> queue = null;

			// Ratio of item count to the first cluster's Size, plus 1, used at the third cap on
			// layer_step to turn a cluster's Size into item units.
			var size = (double)items_array.Length / cluster[0].Size + 1;

			// Target items per final cluster; for example 1000 items and k = 10 give 101.
			var layer_size = items_array.Length / kClusterCount + 1;

			var center = args.CenterAggregator;
			var distance = args.ItemToCenterDistance;

			// k runs 8, 4, 2, 1, so with layer_size 101 the thresholds are 808, 404, 202 and 101,
			// and big clusters are split first.
			for (int k = (1 << 3); k > 0; k >>= 1)
			{
				prog.Step = cluster.Count;

				var current_layer_size = layer_size * k;
				// Index 0 is the largest cluster because of the sort at the end of each round, so
				// this single check covers the whole list.
				while (cluster.Count < kClusterCount && cluster[0].Items.Count >= current_layer_size)
				{
					cluster_next.Clear();

					for (int i = 0; i < cluster.Count; i++)
					{
						var outer = cluster[i];
						// Once one cluster is below the threshold all later ones are too, by the
						// descending order. Splitting also stops when keeping the rest unchanged
						// would already reach kClusterCount; either way the rest are copied as
						// they are.
						if (outer.Items.Count < current_layer_size || kClusterCount <= cluster.Count - i + cluster_next.Count)
						{
							cluster_next.AddRange(cluster.Skip(i));
							break;
						}
						else
						{
							// The budget counts each unprocessed cluster as one. Example: k = 10,
							// 3 clusters already produced, 4 current clusters and i = 1 give 10 -
							// 3 - 2 = 5 at most.
							var layer_step = Math.Min(kClusterStepCount, kClusterCount - cluster_next.Count - (cluster.Count - i - 1));
							layer_step = Math.Min(layer_step, outer.Items.Count / current_layer_size + 1);
							layer_step = Math.Min(layer_step, (int)(size * outer.Size / current_layer_size) + 1);

							// Runs the core K-means on this cluster's items only, with the same
							// center and distance delegates.
							var current = Cluster<T, TCenter>.KMeansClustering(outer.Items, layer_step, center, distance, ref queue);

							// 最大反復回数までの最後の結果から、空でないクラスターを取り出す。
							var clusters = (from c in current.Take(args.MaxIteration).Last()
									 where c.Items.Count > 0
									 select c);

							cluster_next.AddRange(clusters);
						}
					}
					// Descending item count, which the threshold checks above depend on.
					cluster_next.Sort((a, b) => -a.Items.Count.CompareTo(b.Items.Count));

					// The new list becomes current and the old one becomes the scratch buffer
					// cleared next round.
					TypeInference.Swap(ref cluster, ref cluster_next);
					// If a round produced no extra non-empty clusters, the pass ends instead of
					// repeating the same split.
					if (cluster.Count <= cluster_next.Count)
						break;
				}
			}

			prog.Complete();
			// Returned largest cluster first.
			return cluster.ToReadOnlyVector();
		}
		#endregion

		#region 特異的な K-means クラスタリング法の影響力のある関数群
		/// <summary>
		/// K-Means クラスタリング法の処理過程を順に返します。
		/// 返される IEnumerable が動くたびにクラスタリング法は連続して、引数の回数分実行されます。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="items"></param>
		/// <param name="kClusterCount"></param>
		/// <param name="args"></param>
		/// <returns></returns>
		public static IEnumerable<Func<ReadOnlyVector<Cluster<T, TCenter>>>> KMeansClusteringProcessing<T, TCenter>(this IEnumerable<T> items, int kClusterCount, ClusteringKMeansArguments<T, TCenter> args)
		{
			// result_core is the newest iteration state; result caches its non-empty clusters
			// until the next step clears it.
			IEnumerable<Cluster<T, TCenter>> result_core = null;
			ReadOnlyVector<Cluster<T, TCenter>> result = null;

			// クラスター情報の最終結果を取得するためのデリゲート
			Func<ReadOnlyVector<Cluster<T, TCenter>>> func = () => { return result ?? (result = (from c in result_core where c.Items.Count > 0 select c).ToArray().ToReadOnlyVector()); };

			// Starts null and is passed by ref to the core routine.
			ExpandingList<Queue<int>> queue = null;

			// 中心値を計算するためのデリゲート
			var center = args.CenterAggregator;

			// 距離を計算するデリゲート
			var distance = args.ItemToCenterDistance;

			// K-means クラスタリング法を呼び出し、その処理過程は連続して返されます。
			var result_processing = Cluster<T, TCenter>.KMeansClustering(items.ToArrayCast(), kClusterCount, center, distance, ref queue).
				Select(core => { result_core = core; result = null; return func; });

			// Lazy: nothing runs until enumerated. Every element is the same func, which reflects
			// the latest step enumerated, not the step it was yielded at.
			return result_processing;
		}
		#endregion
		#region 階層的クラスタリング
		#region HierachicalClustering
		/// <summary>
		/// items で与えられた資源を、階層的クラスタリング手法を用いて、分割します。
		/// </summary>
		/// <param name="items"></param>
		/// <param name="type"></param>
		/// <param name="weight"></param>
		/// <param name="divideByStd"></param>
		/// <param name="makeElement"></param>
		/// <returns></returns>
		public static Stack<Cluster<T>> HierachicalClustering<T>(this IEnumerable<T> items, AggregationMethods type = AggregationMethods.CostOfSizeIncreation, IEnumerable<double> weight = null, bool divideByStd = false, Func<Cluster<T>[], T> makeElement = null)
			where T : class, IEnumerable<double>
		{
			// The items serve as their own vectors. Item1 is the distance delegate and Item2 the
			// size delegate.
			var func = EuclideanDistanceMaker<T>(items, item => item, divideByStd ? type | AggregationMethods.ValueDivideByStd : type, weight);

			var result = HierachicalClustering(items, func.Item1, func.Item2, makeElement);
			return result;
		}

		/// <summary>
		/// items で与えられた資源を階層的クラスタリング手法を用いて、分割します。
		/// </summary>
		/// <param name="items"></param>
		/// <param name="euclideanDistance"></param>
		/// <param name="clusterSize"></param>
		/// <param name="makeElement"></param>
		/// <returns></returns>
		public static Stack<Cluster<T>> HierachicalClustering<T>(this IEnumerable<T> items, Func<Cluster<T>, Cluster<T>, double, double> euclideanDistance, Func<Cluster<T>, Cluster<T>, double> clusterSize = null, Func<Cluster<T>[], T> makeElement = null)
		{
			// ここでクラスター化の計算を行う
			// クラスター化と言うのは、「元の資源」と「クラスター化された資源」の関係性を視認しやすくするために作った、
			// 新たな資源の作成を指しているから

			var factory = TypeInference<Cluster<T>>.Factory;
			var datafactory = TypeInference<T>.Factory;

			// 木構造の出力先
			var result = factory.Stack();

			// 元の資源を、クラスター情報として登録する
			var item_list = items.ZipValue((_, i) => i).ToDictionary();
			// Each item's first-seen index orders elements in the observer.
			var core = new Cluster<T>.Observer(datafactory.Comparison((x, y) => item_list[x].CompareTo(item_list[y])).ToComparer());

			// 二つのクラスターを結合したクラスターを作る
			var combine = factory.Func<Cluster<T>>((c1, c2) =>
			{
				// The size (NaN without clusterSize) is passed to the distance delegate as its
				// third argument.
				var size = clusterSize != null ? clusterSize(c1, c2) : double.NaN;
				var combined_distance = euclideanDistance(c1, c2, size);
				var combined_elem = makeElement != null ? makeElement(new[] { c1, c2 }) : default(T);
				return c1.Combine(c2, combined_elem, combined_distance, size);
			});

			// One leaf per item, pushed first, so the leaves lie at the bottom of the stack.
			var cluster_candidate = item_list.SelectKey().Select(item => core.CreateElement(item)).ToArray();
			foreach (var c in cluster_candidate)
				result.Push(c);

			var disabled = factory.Queue();

			// もしクラスターの SIZE が 0 で、類似したクラスターを統合する（くっつける）
			for (int i = 0; i < cluster_candidate.Length; i++)
			{
				// A null slot marks a candidate already absorbed into an earlier one.
				if (cluster_candidate[i] == null)
					continue;

				for (int j = i + 1; j < cluster_candidate.Length; j++)
				{
					if (cluster_candidate[j] == null)
						continue;

					var clu = double.NaN;

					if (clusterSize != null)
						clu = clusterSize(cluster_candidate[i], cluster_candidate[j]);

					var distance = euclideanDistance(cluster_candidate[i], cluster_candidate[j], clu);

					// 1) 差が極めて少ない場合（同じと区別できないレベルまで lower）と
					// 2) SIZE = 0 の場合
					//    もし SIZE = 0 の cluster（つまり、 items のあるベクトルに限りなく似ている、クラスターは、
					//    disabled に登録して、元の Cluster[].push を行わない。
					if (double.IsNaN(distance) || distance <= 0)
					{
						disabled.Enqueue(cluster_candidate[j]);
						cluster_candidate[j] = null;
					}
				}

				// もし disabled に候補があるなら、
				if (disabled.Count >= 1)
				{
					// disabled を含めたクラスターを作る、有効な元あったクラスター（disabled を含めない）は使わない
					// つまり、 C = MERGE([ disabled ])
					var children = disabled.ConcatInFirst(new Cluster<T>[] { cluster_candidate[i] }).ToArray();
					var elem = default(T);
					if (makeElement != null)
						elem = makeElement(children);
					
					// Slot i is replaced by a zero-distance merge of itself and the absorbed
					// leaves, and that merge is pushed; the absorbed leaves stay on the stack as
					// leaves.
					cluster_candidate[i] = Cluster<T>.CombineZero(elem, children);
					disabled.Clear();
					result.Push(cluster_candidate[i]);
				}
			}

			// 処理をするだけで、空でないものが、クラスター候補
			var groups = factory.HashSet(null, cluster_candidate.Where());

			// クラスター同士の距離を測るための、クラスター候補の距離計算準備
			var combine_cand = TypeInference.CreateSet(factory.OperationInfo().AsComparer(), groups.SelectMany((g, i) => groups.Skip(i + 1).Select(h => combine(g, h))));

			// 処理用配列
			var list = factory.List();

			// Each round merges one pair, so groups shrinks by one until a single group remains
			// and no pair candidates are left.
			while (combine_cand.Count > 0)
			{
				#region Variables
				// クラスターの数を求める
				var count_candidate = groups.Count;

				// 最も距離の小さい結合候補を選ぶ
				Cluster<T> minsized = combine_cand.Min;

				// 結合されるクラスター
				Cluster<T> removing_cluster_1 = minsized[0];
				// A combined cluster's indices 0 and 1 are the two clusters it joined.
				Cluster<T> removing_cluster_2 = minsized[1];
				#endregion

				// クラスター同士の結合結果を登録
				result.Push(minsized);

				// クラスター情報が、違いすぎて、クラスター統合 step が下位になってもクラスターを共有するから、
				// もし同じクラスターが対象になったら、それを消す。
				combine_cand.Remove(minsized);

				// Matches are collected first and removed afterwards, so the set is not changed
				// while it is being enumerated.
				list.Clear();
				list.AddRange(from comb in combine_cand
							  where comb.Contains(removing_cluster_1) || comb.Contains(removing_cluster_2)
							  select comb);
				list.Eval(cand => combine_cand.Remove(cand));

				// クラスタリングの対象から代表値を除く
				groups.Remove(removing_cluster_1);
				groups.Remove(removing_cluster_2);

				// クラスタリング対象の情報を計算し直す
				list.Clear();
				// Pairs are built before the merged cluster joins groups at the end of the round,
				// so it is never paired with itself.
				list.AddRange(from comb in groups
							  select combine(comb, minsized));
				list.Eval(cand => combine_cand.Add(cand));

				// 処理済みに登録
				groups.Add(minsized);
			}


			// The top is the last merge; popping yields merges newest first, then the leaves.
			return result;
		}
		#endregion

		#region EuclideanDistanceMaker
		/// <summary>
		/// 階層的クラスタリング状況が可視化されるようなユークリッド距離を計算するためのデリゲートを、
		/// 与えられた配列をベクトルに見立て、そのベクトルの型と、ユークリッド距離を求めるための配置比を設定することで、作成します。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="vectorSelector"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		private static Tuple<Func<Cluster<T>, Cluster<T>, double, double>, Func<Cluster<T>, Cluster<T>, double>> EuclideanDistanceMaker<T>(IEnumerable<T> source, Func<T, IEnumerable<double>> vectorSelector, AggregationMethods type, IEnumerable<double> weight = null)
		{
			Checker.ArgumentNotNull(vectorSelector);

			weight = (weight ?? new[] { 1.0 }).Cache().Repeat(-1).SelectMany();
			var sub = OperationInfo.Func<double>.Subtract;
			var square = OperationInfo.Func<double>.Square;
			var mul = OperationInfo.Func<double>.Multiply;

			// 二つのベクトルの差の二乗和を求める
			var aggregate = TypeInference<IEnumerable<double>>.Func<double>((x, y) => x.Zip(y, sub).Sum(square));

			var factory = TypeInference<Cluster<T>>.Factory;
			// Rebuilt on each call: every base element of a cluster becomes a vector scaled
			// dimension by dimension by the weights.
			var vectors = factory.Func<IEnumerable<IEnumerable<double>>>(cluster => cluster.BaseElements
															.Select(item => vectorSelector(item).Zip(weight, mul).ToArray()));

			// 各次元の標準偏差で正規化する
			if ((type & AggregationMethods.ValueDivideByStd) != 0)
			{
				var original_vectors = vectors;

				// 各次元の補正値（標準偏差の逆数）を求める
				var std_maker = OperationInfoConverter.CacheFirst<IEnumerable<T>, double[]>(TypeInference<IEnumerable<T>>.Func<double[]>(all =>
					{
						// Statistics are taken over all source items, not over the cluster being
						// measured; average holds one mean per dimension.
						var clu = all.Select(item => vectorSelector(item).Zip(weight, mul).ToArray()).ToArray();

						// 平均
						var average = clu.Zip(items => items.Average()).ToArray();

						// 偏差の二乗和
						var varr = clu
							.Select(item => item.Zip(average, sub).Select(square))
							.Zip(items => items.Sum())
							.ToArray();

						// The count uses n - 1 for the sample variance, with a floor of 1, so a
						// single item does not divide by zero.
						var count = Math.Max(clu.Length - 1, 1);

						// 分散の平方根の逆数を補正値とする
						return varr.Select(v => v == 0 ? 0.0 : 1.0 / Math.Sqrt(v / count)).ToArray();
					}), null);

				// Example: the values 2, 4 and 6 in one dimension have mean 4, squared deviations
				// 4 + 0 + 4 = 8, divisor 2, variance 4 and std 2, so the factor is 0.5. A
				// dimension with zero variance gets factor 0 and drops out of distances.
				vectors = factory.Func<IEnumerable<IEnumerable<double>>>(cluster =>
					 original_vectors(cluster)
						.Select(item => item.Zip(std_maker(source), mul)));
			}

			// 各ベクトルからその平均を引いたもの同士で比較する
			if ((type & AggregationMethods.CostBasedCorreration) != 0)
			{
				// Each vector is centred on its own mean before comparison. For x = (1, 3) and y =
				// (2, 4) both centre to (-1, 1), so the distance is 0, and the hierarchical pass
				// folds such pairs together.
				var base_aggregation = TypeInference<IEnumerable<double>>.Func<double>(items => items.Average());
				aggregate = TypeInference<IEnumerable<double>>.Func<double>((x, y) =>
				{
					var x_mean = base_aggregation(x);
					var y_mean = base_aggregation(y);
					return x.Select(v => sub(v, x_mean)).Zip(y.Select(v => sub(v, y_mean)), sub).Sum(square);
				});
			}

			// ↓ここから距離を決定する方法
			// 距離を計算する系数
			Func<Cluster<T>, Cluster<T>, double> func_euclidean_distance_candidate = null;
			Func<Cluster<T>, Cluster<T>, double, double> func_euclidean_distance = null;
			// A combination such as 1|2 = 3 matches no case and falls to default, which returns
			// the size.
			switch (type & CompareMask)
			{
				case AggregationMethods.CostOfFirst:
					// Uses the given size when it is not NaN; otherwise it compares only the first
					// vector of each cluster.
					func_euclidean_distance = (a, b, ud) =>
					{
						if (!double.IsNaN(ud))
							return ud;

						foreach (var row_a in vectors(a))
							foreach (var row_b in vectors(b))
								return aggregate(row_a, row_b);
						// Reached when either cluster has no base elements; the NaN then counts as
						// a zero-distance pair in the hierarchical pass.
						return double.NaN;
					};
					break;
				// vector はどちらも同じ長さとする
				case AggregationMethods.CostOfNearestNeighbor:
					func_euclidean_distance = (a, b, ud) =>
					{
						var min_val = vectors(a).SelectMany(x => vectors(b).Select(y => aggregate(x, y))).Min();
						return min_val;
					};
					break;
				// vector はどちらも同じ長さとする
				case AggregationMethods.CostOfFurthestNeighbor:
					func_euclidean_distance = (a, b, ud) =>
					{
						var max_val = vectors(a).SelectMany(x => vectors(b).Select(y => aggregate(x, y))).Max();
						return max_val;
					};
					break;
				case AggregationMethods.CostOfSizeIncreation:
					// Growth of size caused by the merge; for example 10 - 4 - 3 = 3.
					func_euclidean_distance = (a, b, self) => self - a.Size - b.Size;
					break;
				case AggregationMethods.CostOfSize:
				default:
					func_euclidean_distance = (_, __, self) => self;
					break;
			}

			switch (type & SizeMask)
			{
				// Within-group sum of squares of the pooled vectors around their mean; 1-d values
				// 0 and 2 have mean 1 and cost 1 + 1 = 2.
				case AggregationMethods.CostOfSize:
					var vector_factory = TypeInference<IEnumerable<IEnumerable<double>>>.Factory;
					var average = vector_factory.Func<double[]>(vecs => vecs.
						Zip(items => items.Average()).
						ToArray());
					var dist = vector_factory.Func<double>(vecs =>
					{
						var center = average(vecs);
						return vecs.Sum(vec => aggregate(vec, center));
					});

					func_euclidean_distance_candidate = (a, b) => dist(vectors(a).Concat(vectors(b)).ToArray());
					break;
				case AggregationMethods.SizeGroupAverate:
				default:
					// Mean squared distance over all cross pairs of the two clusters.
					func_euclidean_distance_candidate = (a, b) => vectors(a).SelectMany(x => vectors(b).Select(y => aggregate(x, y))).Average();
					break;
			}

			var result = Tuple.Create(func_euclidean_distance, func_euclidean_distance_candidate);
			return result;
		}
		#endregion

		#region AggregationMethods
		/// <summary>
		/// 階層的クラスタリング状況が可視化されるような値
		/// </summary>
		[FlagsAttribute]
		public enum AggregationMethods
		{
			/// <summary>
			/// Values are OR-ed: bits 1, 2 and 4 choose the distance rule, bit 16 the size rule,
			/// and 4096 and 8192 add preprocessing.
			/// </summary>
			CostOfSize = 0,
			CostOfSizeIncreation = 1,
			CostOfFirst = 2,
			CostOfFurthestNeighbor = 4,
			/// <summary>
			/// 5 equals CostOfSizeIncreation|CostOfFurthestNeighbor, so a test on bit 4 alone also
			/// matches it.
			/// </summary>
			CostOfNearestNeighbor = 5,

			/// <summary>
			/// Equals CostOfSize, so the size switch treats them alike.
			/// </summary>
			SizeCenterOfGravity = 0,
			SizeGroupAverate = 16,

			ValueDivideByStd = 4096,
			CostBasedCorreration = 8192,

			/// <summary>
			/// Equals CostOfSizeIncreation, so it selects the size-growth distance.
			/// </summary>
			Ward = 1,
		}
		#endregion
		#endregion

		#region 汎用
		/// <summary>
		/// The element identifier string itself is used as the element.
		/// </summary>
		public static IEnumerable<Func<Cluster<string>>> LoadClusteringTable<T>(this IEnumerable<T> data, Func<T, string> clusterNameSelector, Func<T, IEnumerable<string>> subclusterNameSelector, Func<T, double> costSelector = null, Func<T, double> sizeSelector = null)
		{
			var observer = new Cluster<string>.Observer();
			var result = observer.Load<T>(data, (_, id) => id, clusterNameSelector, subclusterNameSelector, costSelector, sizeSelector);
			return result;
		}

		/// <summary>
		/// elementSelector turns each row and its identifier into the stored element.
		/// </summary>
		public static IEnumerable<Func<Cluster<TElement>>> LoadClusteringTable<T, TElement>(this IEnumerable<T> data, Func<T, string, TElement> elementSelector, Func<T, string> clusterNameSelector, Func<T, IEnumerable<string>> subclusterNameSelector, Func<T, double> costSelector = null, Func<T, double> sizeSelector = null)
		{
			var observer = new Cluster<TElement>.Observer();
			var result = observer.Load<T>(data, elementSelector, clusterNameSelector, subclusterNameSelector, costSelector, sizeSelector);
			return result;
		}
		#endregion
	}
}

namespace PelsaVan.Analysis
{
	/// <summary>
	/// 処理状態の監視を提供します。
	/// </summary>
	public static partial class ProgressObservers
	{
		/// <summary>
		/// Hidden from the editor and forwards to object.Equals, the same as the ReferenceEquals
		/// forwarder below.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB)
		{
			return object.Equals(objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB)
		{
			return object.ReferenceEquals(objA, objB);
		}

		public static ProgressObserver Null
		{
			get { return ProgressObserver.Null; }
		}

		// ProgressObserver は null になり得る、その場合置き換える。
		public static ProgressObserver ToValid(this ProgressObserver prog)
		{
			// Fallback order: the given observer, then the result of ValidObserverCreator, then
			// Null.
			return prog ?? (CreateDefault() ?? Null);
		}
		public static ProgressObserver CreateDefault()
		{
			var creator = ValidObserverCreator;
			return creator != null ? creator() : null;
		}

		/// <summary>
		/// Static and process-wide; when unset, CreateDefault returns null.
		/// </summary>
		public static Func<ProgressObserver> ValidObserverCreator
		{
			get;
			set;
		}

		#region ProgressObserverAction
		/// <summary>
		/// 指定したストリームに処理状況を出力するアクションを作成します。
		/// </summary>
		/// <param name="writer"></param>
		/// <returns></returns>
		public static ProgressObserver Stream(TextWriter writer = null)
		{
			return new ProgressObserverStream(writer, 80);
		}

		// ProgressObserver 用
		public static Func<long, long, DateTime, TimeSpan> EstimeteRemainingPeriodWithSteps(int stepCount = 3)
		{
			// step 回のベースと現在の時刻を記録する
			stepCount = stepCount.LimitMin(2);
			// A ring of timestamps, each starting at DateTime.MaxValue as an "unset" marker.
			var steps = DateTime.MaxValue.Cache().Repeat(stepCount - 1).
				ToArray();

			// ベースの時刻と、現在 with step にかかる時間を求めさせる
			int step_index = 0;
			return (currentStep, totalStep, start) =>
			{
				// Reads the slot's previous time, then stores now in it; a slot visited for the
				// first time yields zero.
				var prev = steps[step_index];
				var now = steps[step_index] = DateTime.Now;

				if (prev == DateTime.MaxValue)
					return TimeSpan.Zero;

				// The index moves only when the slot already held a time, so an unset slot is
				// filled first and read on the next call.
				step_index = (step_index + 1) % steps.Length;

				// Example: 6 s between readings, stepCount 3 and 10 steps left give 6 / 3 * 10 =
				// 20 s.
				var elapsed = TimeSpan.FromSeconds((now - prev).TotalSeconds / stepCount * (totalStep - currentStep));
				return elapsed;
			};
		}
		#endregion
	}
}
