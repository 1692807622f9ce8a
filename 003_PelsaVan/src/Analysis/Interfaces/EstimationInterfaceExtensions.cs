/*
 * Runs a downhill-simplex estimation with annealing-style random moves, and also draws cluster
 * dendrograms and force-directed graph layouts. SimplexSimulatedAnnealing hooks closures into the
 * file manager `sa`. They share the estimator, the lowest cost seen and the last loaded file, and
 * they lower the temperatures, reload saved simplexes and restart vertices. ValueMakerMultiply and
 * ValueMakerAdd build the random perturbations. WriteSimplexList writes a "#"-prefixed table,
 * which ReadSimplexList, ReadBestSimplex and GetValues parse back. DrawMethod pulls one layout at
 * a time from LocateNodes and LocateNodesCore and renders it with Draw. LocateNodesCore uses
 * PointSizing to fit each layout into bounds and CrossCheck to undo edge crossings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using PelsaVan;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Analysis.Graphs;
using PelsaVan.Analysis.Interfaces;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.Numerics;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Text;

namespace PelsaVan.Analysis.Interfaces
{
	public static class EstimationInterfaceExtensions
	{
		/// <summary>
		/// First-cell prefix of every simplex row, followed by the vertex index ("#0", "#1", ...).
		/// The readers keep only rows whose first cell starts with it, and the header row passes
		/// that filter too.
		/// </summary>
		const string __lines_header = "#";
		/// <summary>
		/// First cell of the header row; the other cells are parameter names. Both the header and
		/// each value row hold their marker in cell 0, so a name's position in the header is also
		/// its column in every value row.
		/// </summary>
		const string __params_header = "#Parameters";
		/// <summary>
		/// Cell written before each vertex's cost at the end of a row; the readers locate columns
		/// by name, so this cell and the cost are not read back.
		/// </summary>
		const string __assign = "=>";

		/// <summary>
		/// compare are the objects equal
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }

		/// <summary>
		/// compare are the objects same referenced
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		/// <summary>
		/// Running estimation
		/// </summary>
		/// <param name="function">target function</param>
		public static void SimplexSimulatedAnnealing<T>(this ICostMinimizingFunction<T> function, SimulatedAnnealingFileMagager sa = null, Func<ICostMinimizingFunction<T>, string> addName = null)
		{
			Checker.ArgumentNotNull(function, 1);

			// Without a manager, one is built from the model name and its method parameters are
			// read first, because every setting used below comes from it.
			if (sa is null) {
				sa = new SimulatedAnnealingFileMagager(function.Model.Name);
				sa.ReadMethodParameters();
			}

			// The loop count starts from the manager's EstimatorLoopCount and is raised later by
			// `inform`.
			var estimator = new DownhillSimplexMethod<T>(function, false) { CalculationCount = sa.EstimatorLoopCount };
			// Starts at positive infinity, so the first comparison in `inform` finds a lower
			// finite cost and records it.
			var min_cost = OperationInfo.ConstReal<T>(double.PositiveInfinity);

			// Tracks the lowest cost. A strictly lower cost is stored; an equal one changes
			// nothing. Any other comparison result cools both temperatures by TempretureUpdate and
			// adds 5 to the loop count, e.g. update 0.9, change 1.0 and 100 loops become 0.9 and
			// 105. The console title then shows limit x change x loops (best cost).
			Action inform = () => {
				var cost = estimator.Result.CostMin;
				var comp = OperationInfo<T>.Info.Compare(cost, min_cost);
				if (comp < 0)
					min_cost = cost;
				else {
					if (comp != 0) {
						sa.TempretureParameterChange *= sa.TempretureUpdate;
						sa.TempretureCostLimit *= sa.TempretureUpdate;
						sa.EstimatorLoopCount += 5;
						estimator.CalculationCount = sa.EstimatorLoopCount;
					}
				}
				Console.Title = "SA " + sa.TempretureCostLimit.ToString(NumberFormats.DefaultFloat) + "x" + sa.TempretureParameterChange.ToString(NumberFormats.DefaultFloat) + "x" + sa.EstimatorLoopCount + " (" + min_cost.ToString(NumberFormats.DefaultFloat) + ")";
			};

			// Gradient-epsilon scheduling is registered only with more than one result loop and
			// the EpsilonForResult flag set. The two handlers share the captured `epsilon_grad`:
			// each update multiplies it, e.g. 1e-3 with update 0.5 gives 5e-4 and then 2.5e-4, and
			// a reset restores the configured start value.
			if (sa.ResultLoopCount > 1 && 0 != (sa.ResultContents & CostMinimizationResults.EpsilonForResult)) {
				double epsilon_grad = sa.EpsilonForResult;
				sa.UpdateResultParameter += (a) => {
					epsilon_grad *= sa.EpsilonForResultUpdate;
					estimator.EpsilonForGradientMul = OperationInfo.ConstReal<T>(epsilon_grad);

					return true;
				};
				sa.ResetResultParameter += (a) => {
					epsilon_grad = sa.EpsilonForResult;
					estimator.EpsilonForGradientMul = OperationInfo.ConstReal<T>(sa.EpsilonForResult);
				};
			}

			//read estimated solution
			FileInfo last_file = null;
			// Calls `inform` on every skip, then loads only once the countdown reaches zero or in
			// ResultUpdateMode. A file is read when nothing was loaded yet, or when it is an
			// existing, writable file on a different path from the last one. The handler returns
			// true only after a read. Empty data, an unchanged file and a caught exception all
			// give false; exceptions are reported through Inform.
			sa.SkipUpdate += () => {
				inform();
				if (sa.LoadCountDown() <= 0 || sa.ResultUpdateMode) {
					try {
						var file_in = sa.GetBastResult();
						if (last_file is null || (!(file_in is null) && file_in.Exists && !file_in.IsReadOnly && !file_in.PathEquals(last_file))) {
							var list_in = sa.IO.LoadTextValuesForAbstract(file_in);
							if (list_in is null)
								return false;
							Console.WriteLine("From " + file_in.ToInformation());

							// ResultUpdateMode replaces only vertex 0 from row "#0"; otherwise
							// every "#s" row present is loaded into its vertex.
							if (sa.ResultUpdateMode) {
								Console.WriteLine("Read Best Parameter Values");
								estimator.ReadBestSimplex(list_in);
							}
							else {
								Console.WriteLine("Read Parameter Values List(Best)");
								estimator.ReadSimplexList(list_in);
							}
							// Remembering the path stops the same best-result file from being
							// reloaded on later skips.
							last_file = file_in;
							return true;
						}
					}
					catch (Exception ex) {
						ex.Inform();
					}
				}
				return false;
			};

			// One generator is shared by the value maker and the update predicates below.
			var rand = new Random();
			Func<int, int, T> value_maker = null;
			Predicate<int, int> either_update = null;
			if (sa.AdditionalUpdate) {
				// Additive moves: even vertex indexes are varied. The source vertex is (i + random
				// 0..s) & 3, so it falls in 0..3; for example s = 2, i = 5 and a draw of 1 give 6
				// & 3 = 2.
				value_maker = estimator.ValueMakerAdd(sa, rand, (s, i) => (s & 1) == 0, (s, i) => (i + rand.Next(0, s + 1)) & 3);
			}
			else {
				// Multiplicative moves use the default source index s % (SimplexDim / 2).
				value_maker = estimator.ValueMakerMultiply(sa, rand);
			}
			// Parameters used as CooperativeInteraction are handled separately. With
			// UpdateDelayEvery they are always updated and the others are updated half of the
			// time. Without it they are never updated and every other parameter always is.
			if (sa.UpdateDelaySpecial) {
				var time_param_indexes = function.Parameters.Indexed().Where(pp => pp.Element.Usage == ParameterUsage.CooperativeInteraction).SelectIndex().ToArray();

				if (sa.UpdateDelayEvery) {
					either_update = (s, i) => time_param_indexes.Contains(i) || rand.NextDouble() <= 0.5;
				}
				else {
					either_update = (s, i) => !time_param_indexes.Contains(i);
				}
			}
			else {
				// Each parameter is updated when SimplexDim·U ≤ UpdateParametersCount, with
				// probability about count/SimplexDim; for example 5 of 20 gives 25 %.
				either_update = (s, i) => (estimator.SimplexDim * rand.NextDouble()) <= sa.UpdateParametersCount;
			}

			Console.WriteLine();
			// The allower reads TempretureCostLimit through a lambda on each use, so the cooling
			// done in `inform` reaches later acceptance checks.
			var initializer = estimator.Initializer(value_maker, either_update, sa.CheckHessian);
			var assignAllower = estimator.AssignAllower(() => sa.TempretureCostLimit);
			//initial solution
			if (sa.InitilalFile != null) {
				var list = sa.IO.LoadTextValuesForAbstract(sa.InitilalFile);
				if (sa.ResultUpdateMode) {
					Console.WriteLine("Read Initial Parameter Values");
					estimator.ReadBestSimplex(list);
					Console.WriteLine("Read Initial Parameter Values End");
				}
				else {
					Console.WriteLine("Read Initial Parameter Values List");
					estimator.ReadSimplexList(list);
					Console.WriteLine("Read Initial Parameter Values List End");
				}
			}
			else {
				// Without an initial file, the zeroed result is written to both writers and saved
				// under a name holding its cost. Every vertex is then set to the function's
				// current parameter values and perturbed through the initializer.
				Console.WriteLine("Output Initial Result");
				estimator.UpdateResultToZero();
				PelsaVan.Analysis.Estimation.EstimationExtensions.WriteResult(estimator.Result, sa.IO.Writer, sa.FormatReal, sa.FormatExp, sa.ResultContents);
				PelsaVan.Analysis.Estimation.EstimationExtensions.WriteResult(estimator.Result, sa.IO.WriterForAbstract, sa.FormatReal, sa.FormatExp, sa.ResultContentsForAbstract);
				sa.IO.Save("./_initial-cost-" + estimator.Result.CostMin.ToString());

				Console.WriteLine("Update Initial Parameters Values");
				estimator.UpdateAllValues(i => function.Parameters[i].Value);
				estimator.UpdateInitialValues(initializer, assignAllower, 16);
				Console.WriteLine("Update Initial Parameters Values End");
			}
			// Records the starting cost and sets the title before the loop begins.
			inform();

			// Saved info uses the table format that ReadSimplexList and ReadBestSimplex parse.
			sa.WriteInfo += (writer) => estimator.WriteSimplexList(writer);
			if (!(addName is null))
				sa.AdditionalName += () => addName(estimator.Result.Function);
			// The restart action given to Invoke re-perturbs the simplex with the same initializer
			// and allower.
			sa.Invoke(estimator, () => estimator.UpdateInitialValues(initializer, assignAllower, 16));
		}

		/// <summary>
		/// Each delta is zero with probability 1 − ChangingProbability; otherwise it is NormSInv of
		/// a uniform draw (a standard normal value) times TempretureParameterChange. With
		/// probability 0.3 and change 0.5, seven draws in ten are 0 and the rest have spread 0.5.
		/// The manager's fields are read on every call, so cooling applies at once. The default
		/// source index for SimplexDim 10 and s = 7 is 7 % 5 = 2.
		/// </summary>
		public static Func<int, int, T> ValueMakerMultiply<T>(this DownhillSimplexMethod<T> self, SimulatedAnnealingFileMagager sa, Random rand = null, Func<int, int, int> originalSimplexIndex = null)
		{
			rand = rand ?? new Random();
			originalSimplexIndex = originalSimplexIndex ?? ((s, i) => s % (self.SimplexDim / 2));
			return self.ValueMakerMultiply((s, i) => (rand.NextDouble() < sa.ChangingProbability ? 1.0 : 0.0) * sa.TempretureParameterChange * Statistics.NormSInv(rand.NextDouble()), originalSimplexIndex);
		}

		/// <summary>
		/// Unlike ValueMakerMultiply, every delta is a scaled normal draw with no
		/// ChangingProbability gate; `varianced` is passed on as given, including null.
		/// </summary>
		public static Func<int, int, T> ValueMakerAdd<T>(this DownhillSimplexMethod<T> self, SimulatedAnnealingFileMagager sa, Random rand = null, Predicate<int, int> varianced = null, Func<int, int, int> originalSimplexIndex = null)
		{
			rand = rand ?? new Random();
			originalSimplexIndex = originalSimplexIndex ?? ((s, i) => s % (self.SimplexDim / 2));
			return self.ValueMakerAdd((s, i) => sa.TempretureParameterChange * Statistics.NormSInv(rand.NextDouble()), varianced, originalSimplexIndex);
		}


		/// <summary>
		/// output parameter labels and values for estimation
		/// </summary>
		public static void WriteSimplexList<T>(this DownhillSimplexMethod<T> self, TableWriter writer)
		{
			// Writes a "#Parameters" row of names, then one row per vertex from the highest index
			// down to 0: "#i", the serialized values, "=>", cost. Vertex 0 is therefore the last
			// row.
			var parameters = self.Cache.Function.GetAllParameters();
			writer.WriteNextLine().WriteNextTableItems(__params_header).WriteNextTableItems(parameters.Select(param => param.Name)).WriteNextLine();
			var selector = ValueConverters.ValueSerializer<T>();
			for (int i = self.SimplexDim - 1; 0 <= i; i--)
				writer.WriteNextTableItems($"{__lines_header}{i}").WriteNextTableItems(self.Simplex(i).Function.GetAllParameters().Select(p => selector(p.Value))).WriteNextTableItems(__assign, self.Simplex(i).Cost.ToString()).WriteNextLine();
		}

		/// <summary>
		/// input parameter labels and values for estimation
		/// </summary>
		public static void ReadSimplexList<T>(this DownhillSimplexMethod<T> self, IEnumerable<string[]> data)
		{
			Checker.ArgumentNotNull(data, 1);
			// Keeps only non-empty rows whose first cell starts with "#"; that covers both the
			// header and the vertex rows.
			var lines = data.Where().Where(line => line.Length > 0 && line[0].StartsWith(__lines_header)).ToArray();

			// Without a header the simplex is left unchanged.
			string[] labels = lines.FirstOrDefault(line => line[0] == __params_header);
			if (labels is null) {
				Console.WriteLine("data dose not contain parameter name labels");
				return;
			}
			// Column of each parameter in the header row; a name that is not found gives an index
			// outside the row, which GetValues turns into "".
			int[] indexes = self.Cache.Function.Parameters.Select(param => labels.IndexOf(param.Name)).ToArray();

			var info = OperationInfo.Info<T>();
			var selector = ValueConverters.ValueDeserializer<T>();
			// For each vertex s, row "#s" supplies the values. When the row is missing the vertex
			// keeps its values, and the callback still returns true.
			self.UpdateInitialValues((parameters, s) => {
				T[] vs_l = GetValues(lines, indexes, s, selector, info);
				if (vs_l is null)
					return true;
				parameters.SetValues(vs_l);
				return true;
			});
		}
		/// <summary>
		/// input parameter labels and values for estimation
		/// </summary>
		public static DownhillSimplexResult<T> ReadBestSimplex<T>(this DownhillSimplexMethod<T> self, IEnumerable<string[]> data)
		{
			Checker.ArgumentNotNull(data, 1);
			var lines = data.Where().Where(line => line.Length > 0 && line[0].StartsWith(__lines_header)).ToArray();

			string[] labels = lines.FirstOrDefault(line => line[0] == __params_header);
			// Only row "#0" is used, and it is written into vertex 0.
			string[] values = lines.FirstOrDefault(line => line[0] == __lines_header + "0");
			if (labels is null || values is null) {
				Console.WriteLine("data dose not contain parameter name labels or values line");
				return null;
			}
			int[] indexes = self.Cache.Function.Parameters.Select(param => labels.IndexOf(param.Name)).ToArray();

			var selector = ValueConverters.ValueDeserializer<T>();
			// Parameters whose column is missing or beyond the row keep their current value.
			// Unlike GetValues, invalid parsed values are not replaced with 0.
			for (int i = 0; i < indexes.Length; i++)
				if (0 <= indexes[i] && indexes[i] < values.Length)
					self.Simplex(0).Parameters[i] = selector(values[indexes[i]]);
			// Vertex 0 is refreshed after its parameters change, then the result is updated from
			// it; null is returned only when the header or row "#0" is absent.
			self.Simplex(0).UadateValue();
			self.Result.Update(self.Simplex(0));
			return self.Result;
		}

		/// <summary>
		/// parameterize lined-in object or drawing value getter
		/// </summary>
		static T[] GetValues<T>(string[][] lines, int[] indexes, int s, Func<string, T> selector, OperationInfo<T> info)
		{
			// Returns null when row "#s" is absent, so the caller leaves vertex s untouched.
			string[] s_line = lines.FirstOrDefault(line => line[0] == (__lines_header + s));
			if (s_line is null)
				return null;
			// Out-of-range columns give "", and any value failing IsValid becomes integer 0. For
			// indexes [3, −1] on a 3-cell row, both entries are deserialized from "" and become 0
			// if invalid.
			var vs_s = indexes.Select(index => (0 <= index && index < s_line.Length) ? s_line[index] : "").Select(selector).Select(v => info.IsValid(v) ? v : info.ConstInt(0)).ToArray();
			// The array is empty only when there are no parameters; null then also leaves the
			// vertex unchanged.
			if (vs_s.Length == 0)
				return null;
			return vs_s;
		}

		/// <summary>
		/// Draw dendrogram.
		/// </summary>
		public static MetaImageBuilder DrawDendrogram<T>(this Cluster<T> self, ChartFormat format = null,
			Action<MetaImageBuilder, Cluster<T>, RectangleF> drawItem = null, Action<MetaImageBuilder, Cluster<T>, PointF> drawCluster = null,
			bool verticalIntegration = false,
			Func<Cluster<T>, float> itemSize = null, Func<Cluster<T>, double> levelMethod = null,
			Predicate<Cluster<T>> dividable = null, int divide = 10000)
		{
			Checker.NotNull(self, 1);
			format = format ?? (ChartFormat)ChartType.Plot;
			// By default the level is CombiningCost and a leaf's width is its number of base
			// clusters.
			levelMethod = levelMethod ?? ((cls) => cls.CombiningCost);
			itemSize = itemSize ?? ((cls) => cls.BaseClusters.Count());
			// "integr" is the merge-level axis and "enumer" is the axis the leaves are spread
			// along; verticalIntegration swaps which of width and height each one takes.
			float offset_integr = verticalIntegration ? format.AreaMargin.Height : format.AreaMargin.Width;
			float offset_enumer = verticalIntegration ? format.AreaMargin.Width : format.AreaMargin.Height;
			float size_integr = verticalIntegration ? format.Area.Height : format.Area.Width;
			float size_enum = verticalIntegration ? format.Area.Width : format.Area.Height;

			var allQue = new Queue<Cluster<T>>();
			// `allQue` is passed to DivideTo, and the leaves are appended after whatever it holds,
			// so the drawing loop visits those clusters first and the leaves last. No leaves means
			// no image.
			Cluster<T>[] edge_clusters = self.DivideTo(divide, dividable, allQue);
			if (edge_clusters.Length == 0)
				return null;
			foreach (var ie in edge_clusters)
				allQue.Enqueue(ie);
			var edge_clusters_set = edge_clusters.ToHashSet();

			// A NaN, infinite or sub-1 width becomes 1, so every leaf takes at least one unit.
			var edge_cluster_size_list = edge_clusters.ZipValue(cls => {
				var sz = itemSize(cls);
				if (float.IsNaN(sz) || float.IsInfinity(sz) || sz < 1f)
					sz = 1f;
				return sz;
			});
			var edge_cluster_size = edge_cluster_size_list.ToDictionary();
			// Running sums from offset_enumer give each leaf's far edge, and subtracting half its
			// width gives its centre. With margin 10 and widths 4, 2, 6, the edges are 14, 16, 22
			// and the centres 12, 15, 19.
			var edge_cluster_offsets = edge_cluster_size_list.SelectValuesWithPrevious((Func<float, float>)null, (seed, value, i) => seed + value, offset_enumer).SelectValues((cls, span, a) => span - edge_cluster_size[cls] / 2f).ToDictionary();

			// Scale is the total leaf extent over the enumer size, e.g. (22 − 10)/100 = 0.12. Both
			// area sides and all text heights are multiplied by it, so the layout keeps its aspect
			// ratio.
			var scale = edge_cluster_offsets.Select(pair => pair.Value + edge_cluster_size[pair.Key] / 2f - offset_enumer).Max() / size_enum;
			size_integr *= scale;
			size_enum *= scale;

			format.AreaSize = DrawingMaterials.Size(size_enum, size_integr, verticalIntegration);
			var label = format.ValueLabel;
			// Vertical integration puts labels middle-left and unrotated; otherwise they are
			// bottom-centred and turned 270°.
			if (verticalIntegration) {
				label.Area.Alignment = TextAlignment.MiddleLeft;
				label.Area.Rotation = RotateFlipType.RotateNoneFlipNone;
			}
			else {
				label.Area.Alignment = TextAlignment.BottomCenter;
				label.Area.Rotation = RotateFlipType.Rotate270FlipNone;
			}
			format.LegendLabel.ResizedTextHeight *= scale;
			format.AxisLabel.ResizedTextHeight *= scale;
			format.ValueLabel.ResizedTextHeight *= scale;
			format.Title.ResizedTextHeight *= scale;

			var enumer_location_dict = new Dictionary<Cluster<T>, float>();
			Func<Cluster<T>, float> enumer_location_selector = null;
			// Memoized and recursive: a leaf uses its centre, and an inner cluster takes the mean
			// of its subclusters' positions weighted by base-cluster count. Subs at 12 (3 bases)
			// and 19 (1 base) give (36 + 19)/4 = 13.75.
			enumer_location_selector = (cls) => {
				if (!enumer_location_dict.ContainsKey(cls)) {
					if (edge_cluster_offsets.ContainsKey(cls))
						enumer_location_dict[cls] = edge_cluster_offsets[cls];
					else
						enumer_location_dict[cls] = cls.SubClusters.Sum(sub => enumer_location_selector(sub) * sub.BaseClusters.Count()) / cls.BaseClusters.Count();
				}
				return enumer_location_dict[cls];
			};

			var max_level = self.SubAllClusters.Max(cls => levelMethod(cls));
			// log10(v + 1) maps level 0 to the far edge (offset + size) and max_level to
			// offset_integr. With max 999, level 9 sits a third of the way.
			Func<double, double> revalue = v => Math.Log10(v + 1);
			Func<double, float> integr_location_selector_from_level = (level) => offset_integr + size_integr - (float)(size_integr * revalue(level) / revalue(max_level));
			Func<Cluster<T>, float> integr_location_selector = cls => integr_location_selector_from_level(levelMethod(cls));
			// Line width is 0.5 + 40·ln(1 + share of leaves under the sub), capped at 8; a share
			// of 0.1 gives about 4.31.
			Func<Cluster<T>, float> clusterSize_ = cls => Math.Min(8f, (float)(0.5 + 40 * Math.Log(1 + cls.SubAllClusters.Count(edge_clusters_set.Contains) * 1.0 / edge_clusters_set.Count)));
			// The axis-line colour is used, or black when it has none.
			var edge_pen = new Pen(format.AxesLine.Brush.Color ?? Color.Black);

			var ret = new MetaImageBuilder();
			// A leaf gets a drawItem rectangle one unit deep at its level. An inner cluster gets
			// an elbow per subcluster: up from the sub's level to its own level, then across to
			// its own position. drawCluster runs for every cluster.
			foreach (var cls in allQue) {
				if (edge_clusters_set.Contains(cls)) {
					//terminal
					if (!(drawItem is null)) {
						var enumer = enumer_location_selector(cls);
						var _size = edge_cluster_size[cls];
						RectangleF rect = DrawingMaterials.Rectangle((enumer) - _size / 2, integr_location_selector(cls), _size, 1f, verticalIntegration);
						drawItem(ret, cls, rect);
					}
				}
				else {
					//connection
					foreach (var sub in cls.SubClusters) {
						var xs = new float[] { enumer_location_selector(cls), enumer_location_selector(sub) };
						var ys = new float[] { integr_location_selector(cls), integr_location_selector(sub) };
						edge_pen.Width = clusterSize_(sub);

						PointF[] points = {
							DrawingMaterials.Point(enumer_location_selector(sub), integr_location_selector(sub), verticalIntegration),
							DrawingMaterials.Point(enumer_location_selector(sub), integr_location_selector(cls), verticalIntegration),
							DrawingMaterials.Point(enumer_location_selector(cls), integr_location_selector(cls), verticalIntegration),
						};
						ret.Graphics.DrawLines(edge_pen, points);
					}
				}
				if (!(drawCluster is null))
					drawCluster(ret, cls, DrawingMaterials.Point(enumer_location_selector(cls), integr_location_selector(cls), verticalIntegration));
			}

			// Scale labels are placed at 1, 2 and 5 times 10^p, from 0.1 up to max_level. With max
			// 30 they are 0.1, 0.2, 0.5, 1, 2, 5, 10 and 20.
			int p1 = -1;
			while (true) {
				var base_ = Math.Pow(10, p1);
				if (base_ > max_level)
					break;
				foreach (int q in (new[] { 1, 2, 5 })) {
					int p2 = q;
					var level = base_ * p2;
					if (level > max_level)
						break;
					var location = DrawingMaterials.Point(offset_enumer, integr_location_selector_from_level(level), verticalIntegration);
					ret.Graphics.ToGraphics2D().DrawString(level.ToString(), location.X, location.Y, format.DrawingValueLabel());
				}
				p1++;
			}
			return ret;
		}


		/// <summary>
		/// Get a method for drawing graph structures.
		/// </summary>
		/// <param name="edgeLength">evaluate the length of each edges.</param>
		/// <param name="nodeRepulsion">evaluate the nature of each nodes.</param>
		/// <param name="bounds">the bounds on the display space of the all graph-elements</param>
		/// <returns>This is a method which update a frame graphics and return the scale for the original displaying. It returns NaN when no more frame is available.</returns>
		public static Func<Graphics2D, float> DrawMethod<TNodeData, TEdgeData>(
			this Graph<TNodeData, TEdgeData> self,
			string baseNode1 = null, string baseNode2 = null,
			Func<Graph<TNodeData, TEdgeData>.Edge, float> edgeLength = null, Func<Graph<TNodeData, TEdgeData>.Node, float> nodeRepulsion = null,
			Action<FigureStyle, Graph<TNodeData, TEdgeData>.Node> nodeStyleUpdate = null, Action<FigureStyle, Graph<TNodeData, TEdgeData>.Edge> edgeStyleUpdate = null,
			FigureStyle defaultEdgeStyle = null, FigureStyle defaultNodeStyle = null,
			Func<Graph<TNodeData, TEdgeData>.Node, string> nodeText = null, Func<Graph<TNodeData, TEdgeData>.Edge, string> edgeText = null,
			RectangleF bounds = default, Random randam = null)
		{
			// The enumerator is created once and captured, so each call of the returned function
			// advances the layout one step, draws it and returns its scale. It returns NaN only
			// when the enumerator yields no more.
			var enumor = LocateNodes(self, baseNode1, baseNode2, edgeLength, nodeRepulsion, bounds, randam).GetEnumerator();
			{
				return (g) => {
					float size;
					Dictionary<string, PointF> location;
					if (!enumor.MoveNext())
						return float.NaN;
					location = enumor.Current.Value;
					size = enumor.Current.Key;
					Draw(self, g, node => location[node.Name], nodeStyleUpdate, edgeStyleUpdate, defaultEdgeStyle, defaultNodeStyle, nodeText, edgeText);
					return size;
				};
			}
		}

		/// <summary>
		/// Draw the graph elements at the given node locations.
		/// </summary>
		/// <param name="getNodeLocation">the location of each nodes on the drawing</param>
		public static void Draw<TNodeData, TEdgeData>(
			this Graph<TNodeData, TEdgeData> self, Graphics2D g,
			Func<Graph<TNodeData, TEdgeData>.Node, PointF> getNodeLocation,
			Action<FigureStyle, Graph<TNodeData, TEdgeData>.Node> nodeStyleUpdate = null, Action<FigureStyle, Graph<TNodeData, TEdgeData>.Edge> edgeStyleUpdate = null,
			FigureStyle defaultEdgeStyle = null, FigureStyle defaultNodeStyle = null,
			Func<Graph<TNodeData, TEdgeData>.Node, string> nodeText = null, Func<Graph<TNodeData, TEdgeData>.Edge, string> edgeText = null)
		{
			Checker.ArgumentNotNull(g, 1);
			Checker.ArgumentNotNull(getNodeLocation, 1);
			defaultEdgeStyle = defaultEdgeStyle ?? DrawingMaterials.DefaultStyle;
			defaultNodeStyle = defaultNodeStyle ?? DrawingMaterials.DefaultStyle;

			// Each node and edge gets its own clone of the default style, so an update callback
			// cannot change the shared default. Each pair holds the style as Key and the element
			// as Value.
			var node_styles = self.Nodes.ZipKey(node => {
				var style = defaultNodeStyle.Clone(null);
				if (!(nodeStyleUpdate is null))
					nodeStyleUpdate(style, node);
				return style;
			}).ToArray();
			var edge_styles = self.Edges.ZipKey(edge => {
				var style = defaultEdgeStyle.Clone(null);
				if (!(edgeStyleUpdate is null))
					edgeStyleUpdate(style, edge);
				return style;
			}).ToArray();

			// Edges are drawn first and nodes over them; edge texts at midpoints and then node
			// texts come last, so text stays on top.
			foreach (var pair in edge_styles) {
				var head = getNodeLocation(pair.Value.HeadNode);
				var tail = getNodeLocation(pair.Value.TailNode);
				g.DrawLine(head.X, head.Y, tail.X, tail.Y, pair.Key.Pen);
			}
			foreach (var pair in node_styles) {
				var location = getNodeLocation(pair.Value);
				g.DrawPlot(location.X, location.Y, pair.Key);
			}
			if (!(edgeText is null)) {
				foreach (var pair in edge_styles) {
					var head = getNodeLocation(pair.Value.HeadNode);
					var tail = getNodeLocation(pair.Value.TailNode);
					g.DrawString(edgeText(pair.Value), (head.X + tail.X) / 2f, (head.Y + tail.Y) / 2f, pair.Key.Text);
				}
			}
			if (!(nodeText is null)) {
				foreach (var pair in node_styles) {
					var location = getNodeLocation(pair.Value);
					g.DrawString(nodeText(pair.Value), location.X, location.Y, pair.Key.Text);
				}
			}
		}


		/// <summary>
		/// Get the locations of all of the graph elements.
		/// </summary>
		/// <param name="edgeLength">evaluate the length of each edges.</param>
		/// <param name="nodeRepulsion">evaluate the nature of each nodes.</param>
		/// <param name="bounds">the bounds on the display space of the all graph-elements</param>
		public static IEnumerable<KeyValuePair<float, Dictionary<string, PointF>>> LocateNodes<TNodeData, TEdgeData>(
			this Graph<TNodeData, TEdgeData> self,
			string baseNode1 = null, string baseNode2 = null,
			Func<Graph<TNodeData, TEdgeData>.Edge, float> edgeLength = null, Func<Graph<TNodeData, TEdgeData>.Node, float> nodeRepulsion = null,
			RectangleF bounds = default, Random randam = null)
		{
			Checker.ArgumentNotNull(self, 1);
			var graphNodes = self.Nodes.ToArray();
			var graphEdges = self.Edges.ToArray();

			//default methods
			edgeLength = edgeLength ?? ((_) => 1);
			nodeRepulsion = nodeRepulsion ?? ((_) => 1);

			// Invalid or empty bounds get a size of 500×500 and keep their position.
			if (!bounds.IsValid() || bounds.Size.IsEmpty)
				bounds.Size = new SizeF(500, 500);

			// Repulsion is keyed by node name, and absolute values are taken so a sign can never
			// turn repulsion into attraction.
			var node_repulsion = graphNodes.Select(node => TypeInference.Cache(Math.Abs(nodeRepulsion(node))).WithKey(node.Name)).ToDictionary();

			// Edges are collected from both directions of every node whose neighbour has a
			// repulsion entry, deduplicated by name and keyed by name with an absolute length.
			// Edges sharing a name therefore share one length.
			var edgeLength_ = graphNodes.SelectMany(node => node.OutgoingEdges.ZipValue(edge => edge.TailNode).Concat(node.IncomingEdges.ZipValue(edge => edge.HeadNode)).Where(pair => node_repulsion.ContainsKey(pair.Value.Name)).SelectKey()).Distinct(edge => edge.Name).Select(edge => TypeInference.Cache(Math.Abs(edgeLength(edge))).WithKey(edge.Name)).ToDictionary();

			return LocateNodesCore(randam ?? new Random(), graphEdges, graphNodes, node_repulsion, edgeLength_, bounds);
		}


		static IEnumerable<KeyValuePair<float, Dictionary<string, PointF>>> LocateNodesCore<TNodeData, TEdgeData>(Random rand, Graph<TNodeData, TEdgeData>.Edge[] graphEdges, Graph<TNodeData, TEdgeData>.Node[] graphNodes, IDictionary<string, float> nodeRepulsion, IDictionary<string, float> edgeLength, RectangleF bounds)
		{
			// Nodes start at random points in the unit square.
			var result = graphNodes.Select(node => node.Name).ZipValue((a, i) => DrawingMaterials.Point((float)rand.NextDouble(), (float)rand.NextDouble())).ToDictionary();
			//varying level
			float spring_level = 4f;
			// The jitter amplitude decays once per node, not once per step. With 10 nodes, one
			// step multiplies it by 0.99^10 ≈ 0.904.
			float spring_level_update = 0.99f;
			float tensile_force_level = 0.0001f;
			float repulsion_level = 1000;

			// Caps a node's move per step; for 500×500 bounds this is 250 display units.
			float bound_radius = (bounds.Size.Width + bounds.Size.Height) / 4;

			// Double buffer: new positions go into old_result and the buffers are swapped, so
			// every force in a step reads the same previous positions.
			var old_result = result.ToDictionary();
			// Ratio from layout units to display units, accumulated from PointSizing; forces are
			// multiplied by it so they act at display scale.
			float current_size = 1;
			for (int t = 1; ; t++) {
				// Every 1024 steps the jitter is reset to 8 and the move cap doubles to half of
				// width + height; the cap stays at that value afterwards.
				if (t % 1024 == 0) {
					spring_level = 8;
					bound_radius = (bounds.Size.Width + bounds.Size.Height) / 2;
				}

				// Two random edges are checked. If they cross, one endpoint of each, picked by the
				// low bits of t, trades places. Crossings are counted against the edges from
				// Skipping(1, 1) before and after, and the trade is undone unless the count
				// strictly falls.
				var li = graphEdges.Length > 0 ? graphEdges[rand.Next(0, graphEdges.Length)] : default;
				var lj = graphEdges.Length > 0 ? graphEdges[rand.Next(0, graphEdges.Length)] : default;
				if (graphEdges.Length > 0 && result.CrossCheck(li, lj)) {
					//varying head
					var keyi = (t & 1) == 0 ? li.HeadNode.Name : li.TailNode.Name;
					var keyj = (t & 2) == 0 ? lj.HeadNode.Name : lj.TailNode.Name;
					int value0 = graphEdges.Skipping(1, 1).Sum(edge => (result.CrossCheck(li, edge) ? 1 : 0) + (result.CrossCheck(edge, lj) ? 1 : 0));
					var swap = result[keyi];
					result[keyi] = result[keyj];
					result[keyj] = swap;
					int value1 = graphEdges.Skipping(1, 1).Sum(edge => (result.CrossCheck(li, edge) ? 1 : 0) + (result.CrossCheck(edge, lj) ? 1 : 0));
					if (value0 <= value1) {
						swap = result[keyi];
						result[keyi] = result[keyj];
						result[keyj] = swap;
					}
				}


				foreach (var node in graphNodes) {
					var pi = result[node.Name];
					var force =
						//force for spring
						node.OutgoingEdges.ZipValue(edge => edge.TailNode).Concat(node.IncomingEdges.ZipValue(edge => edge.HeadNode)).Where(pair => nodeRepulsion.ContainsKey(pair.Value.Name)).Select(pair => {
							// The spring pulls toward the neighbour with the offset scaled by
							// tensile·|d|·size/(1 + L²), so the pull grows with the square of
							// distance and a preferred length of 1 halves it.
							var dl = result[pair.Value.Name].Minus(result[node.Name]);

							var sep = tensile_force_level * (dl.Length() * current_size / (1 + edgeLength[pair.Key.Name] * edgeLength[pair.Key.Name]));
							dl = dl.Mul(sep);
							return dl;
						})
						//force for repulsion
						.Concat(graphNodes.Where(nd => nd.Name != node.Name).Select(nd => {
							// Repulsion pushes away along the offset, scaled by
							// level·r_i·r_j/(|d|·size)², so it falls off quickly with distance.
							var dl = result[node.Name].Minus(result[nd.Name]);
							var dlv = dl.Length() * current_size;
							var rep = repulsion_level * nodeRepulsion[node.Name] * nodeRepulsion[nd.Name] / dlv / dlv;
							return dl.Mul(rep);
						})).ConcatInFirst(new[] { DrawingMaterials.Size((float)rand.NextDouble() - 0.5f, (float)rand.NextDouble() - 0.5f).Mul(spring_level * current_size) }).Aggregate((a, b) => a.Add(b));
					spring_level *= spring_level_update;
					// Longer forces are cut to bound_radius·size while keeping their direction.
					if (force.Length() > bound_radius * current_size) {
						force = force.Mul(bound_radius / force.Length());
					}
					old_result[node.Name] = result[node.Name] + force;
				}
				TypeInference.Swap(ref result, ref old_result);
				// PointSizing refits the new layout into bounds in place, and the returned factor
				// is folded into current_size.
				current_size *= PointSizing(result, bounds);

				yield return TypeInference.Cache(result).WithKey(current_size);
			}
		}

		static float PointSizing<T>(IDictionary<T, PointF> points, RectangleF bounds)
		{
			// Empty point sets or invalid or empty bounds leave the points unchanged and return 1.
			if (points.Count == 0 || !(bounds.IsValid()) || bounds.Size.IsEmpty)
				return 1;
			float lx = points.Values.Min(p => p.X); float ly = points.Values.Min(p => p.Y); float rx = points.Values.Max(p => p.X); float ry = points.Values.Max(p => p.Y);
			// The smaller axis factor is used for both axes, so the layout fits inside bounds,
			// keeps its aspect and is anchored at the top-left corner. A span of 2×1 in 500×500
			// bounds gives mul 250 and returns 0.004.
			float mulX = bounds.Width / (rx - lx); float mulY = bounds.Height / (ry - ly); float mul = Math.Min(mulX, mulY);
			foreach (var pair in points.ToArray()) {
				var atx = (pair.Value.X - lx) * mul + bounds.X;
				var aty = (pair.Value.Y - ly) * mul + bounds.Y;
				points[pair.Key] = new PointF(atx, aty);
			}
			return 1/mul;
		}

		//this cross-check method includes edges which collinear and pertain to same graph positions
		static bool CrossCheck<TNodeData, TEdgeData>(this IDictionary<string, PointF> points, Graph<TNodeData, TEdgeData>.Edge edgeA, Graph<TNodeData, TEdgeData>.Edge edgeB)
		{
			// Endpoints are looked up by node name, so every node of both edges must be in
			// `points`; a negative result from CrossCheckLimitedAll counts as a crossing.
			var pA1 = points[edgeA.HeadNode.Name];
			var pA2 = points[edgeA.TailNode.Name];
			var pB1 = points[edgeB.HeadNode.Name];
			var pB2 = points[edgeB.TailNode.Name];
			return SpatialVector.CrossCheckLimitedAll(pA1.X, pA1.Y, pA2.X, pA2.Y, pB1.X, pB1.Y, pB2.X, pB2.Y) < 0;
		}
	}
}
