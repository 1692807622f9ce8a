using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Analysis;
using PelsaVan.Analysis.Estimation;
using PelsaVan.Analysis.Graphs;
using PelsaVan.Analysis.Interfaces;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.Numerics;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	// Reference values come from scipy.stats / numpy (R gives the same); the library returns
	// upper-tail probabilities, as Excel's CHIDIST, FDIST and one-tailed TDIST do.
	public class AnalysisDataTests
	{
		static readonly double[] A = { 2, 4, 4, 4, 5, 5, 7, 9 };
		static readonly double[] B = { 1, 3, 2, 5, 4, 6, 8, 9 };

		// distributions

		[Fact]
		public void DistributionsGiveTheUpperTailProbabilities()
		{
			Assert.Equal(0.0249979, Statistics.NormSDist(1.96), 6);
			Assert.Equal(0.9750021, Statistics.NormSDist<double>(-1.96), 6);
			Assert.Equal(1.96, Statistics.NormSInv(0.025), 2);
			Assert.Equal(0.0500435, Statistics.ChiDist(1, 3.84), 6);
			Assert.Equal(0.0500096, Statistics.ChiDist(5, 11.07), 6);
			Assert.Equal(11.0705, Statistics.ChiInv(5, 0.05), 4);
			Assert.Equal(0.0366940, Statistics.TDist(10, 2.0), 6);
			Assert.Equal(0.0366940, Statistics.TDist<double>(10, 2.0), 6);
			Assert.Equal(0.0655576, Statistics.FDist(5, 10, 3.0), 6);
			Assert.Equal(3.32583, Statistics.FInv(5, 10, 0.05), 4);
		}

		[Fact]
		public void TestsOfMeansAndVariancesUseNMinusOneDegreesOfFreedom()
		{
			// F test of variances 4 and 1 from 11 samples each: F(10, 10) = 4.
			Assert.Equal(0.0195814, Statistics.FTest<double>(4.0, 1.0, 11, 11), 6);
			// Paired differences 1..5: mean 3, variance 2.5, t = 4.243 on 4 degrees of freedom.
			Assert.Equal(0.0066178, Statistics.PairedTTest<double>(3.0, 2.5, 5), 6);
			// Student (pooled) and Welch t tests of means 5 and 3, variances 4 and 9, n 10 and 12.
			Assert.Equal(0.0436564, Statistics.TTest<double>(5.0, 3.0, 4.0, 9.0, 10, 12, true), 6);
			Assert.Equal(0.0388507, Statistics.TTest<double>(5.0, 3.0, 4.0, 9.0, 10, 12, false), 6);
			Assert.Equal(0.0195814, Statistics.CorrelationTTest<double>(0.6, 12), 6);
		}

		// descriptive statistics, weights, aggregation, percentiles, histograms

		[Fact]
		public void StatisticalArraysGiveMeansVariancesAndCorrelation()
		{
			var values = new StatisticalArrays(new IDataVector<double>[] { A.ToDataVector("A"), B.ToDataVector("B") });
			values.Update();
			Assert.Equal(5, values.Average(0), 9);
			Assert.Equal(32.0 / 7, values.Variance(0), 9);
			Assert.Equal(2, values.StandardDeviation(0, false), 9);
			Assert.Equal(0.9254290, values.CorrelationCoefficient(0, 1), 6);
			// One-sample z test of the mean 5 against 4: z = 1/(s/√n) = 1.3229.
			Assert.Equal(0.0929382, values.TestDifferenceOfAverageValue(0, 4.0), 6);
			// A snapshot without series 0 numbers B and C as 0 and 1.
			var C = new double[] { 3, 1, 4, 1, 5, 9, 2, 6 };
			var three = new StatisticalArrays(new IDataVector<double>[] { A.ToDataVector("A"), B.ToDataVector("B"), C.ToDataVector("C") });
			three.Update();
			Assert.Equal(three.DifferenceFluctuation(1, 2), three.Cache(0).DifferenceFluctuation(0, 1), 9);
			var rows = A.Select((a, i) => new[] { a, B[i], C[i] }).ToArray();
			var core = rows.CalculateStatisticalValues((r, name, i) => r[i], 3);
			Assert.Equal(core.DifferenceFluctuation(1, 2), core.Cache(0).DifferenceFluctuation(0, 1), 9);
		}

		[Fact]
		public void WeightedStatisticsWeighEveryValue()
		{
			var weighted = new StatisticalWaightedArrays(new IDataVector<double>[] { A.ToDataVector("A") }, new double[] { 1, 1, 1, 1, 1, 1, 1, 3 }.ToDataVector("W"));
			weighted.Update();
			Assert.Equal(5.8, weighted.Average(0), 9);

			var points = new[] { Tuple.Create(1.0, 2.0, 1.0), Tuple.Create(2.0, 4.1, 1.0), Tuple.Create(3.0, 5.9, 2.0), Tuple.Create(4.0, 8.2, 1.0) };
			var xy = points.CalculateStatisticalValues(t => t.Item1, t => t.Item2, t => t.Item3);
			Assert.Equal(2.6, xy.Average(0), 9);
			Assert.Equal(5.22, xy.Average(1), 9);
			Assert.Equal(0.9985001, xy.CorrelationCoefficient, 6);
			Assert.Equal(2.0269231, xy.GetApproximatedLine().CoefficientParameter, 6);
			Assert.Equal(-0.05, xy.GetApproximatedLine().InterceptParameter, 6);
		}

		[Fact]
		public void AggregatorsSummariseEverySelectorInOnePass()
		{
			var aggregators = A.AggregateValues(new[]
			{
				new KeyValuePair<string, Func<double, double>>("v", x => x),
				new KeyValuePair<string, Func<double, double>>("sq", x => x * x),
			}, x => x == 7 ? 0 : 1);
			var v = aggregators[0];
			Assert.Equal(33.0 / 7, v.Average, 9);
			Assert.Equal(33, v.Sum, 9);
			Assert.Equal(9, v.Max);
			Assert.Equal(2, v.Min);
			Assert.Equal(7, v.ValidDataCount);
			Assert.Equal(8, v.DataCount);
			Assert.Equal(183, aggregators[1].Sum, 9);
			// The per-item updater on a fresh aggregator counts each item once in the sum and the data count.
			var fresh = new StatisticalAggregator("u");
			var updator = typeof(StatisticalAggregator.Organizer).GetMethod("UpdatorCore", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).MakeGenericMethod(typeof(double));
			((IEnumerable<KeyValuePair<double, double>>)updator.Invoke(fresh.Core, new object[] { fresh, new[] { 1.0, 2, 3 }.Select(x => new KeyValuePair<double, double>(1, x)), (Func<double, double>)(x => x) })).ToArray();
			Assert.Equal(6, fresh.Sum, 9);
			Assert.Equal(3, fresh.ValidDataCount);
			Assert.Equal(3, fresh.DataCount);
			// An organizer that buffers the values counts each item once too, and its Min is the smallest value.
			var dist = new StatisticalAggregatorForDistribution("d");
			((IEnumerable<KeyValuePair<double, double>>)updator.Invoke(dist.Core, new object[] { dist, new[] { 1.0, 2, 3 }.Select(x => new KeyValuePair<double, double>(1, x)), (Func<double, double>)(x => x) })).ToArray();
			Assert.Equal(3, dist.ValidDataCount);
			Assert.Equal(6, dist.Sum, 9);
			Assert.Equal(1, dist.Core.Min);
		}

		[Fact]
		public void AggregatorIsRestoredFromItsLabels()
		{
			var aggregator = A.AggregateValues(new[] { new KeyValuePair<string, Func<double, double>>("v", x => x) }, x => 2,
				(name, i) => new StatisticalAggregator(name, AggregationMethods.Average | AggregationMethods.TotalWaight))[0];
			var labels = aggregator.Core.Labels.Zip(aggregator.Values, (label, value) => new KeyValuePair<string, double>(label, value)).ToArray();
			Assert.Equal(new[] { "v-Average", "v-TotalWaight" }, labels.Select(l => l.Key).ToArray());
			var restored = aggregator.Core.CreateAggregator(labels);
			Assert.Equal(5, restored.Average, 9);
			Assert.Equal(80, restored.Sum, 9);
		}

		[Fact]
		public void DistributionAggregatorGivesPercentilesAndClasses()
		{
			var data = Enumerable.Range(1, 100).Select(i => (double)i).ToArray();
			var result = data.AggregateValues(new[] { new KeyValuePair<string, Func<double, double>>("d", x => x) }, null,
				(name, i) => new StatisticalAggregatorForDistribution(name, AggregationMethods.All, 10, 5, 20, 0.25, 0.5, 0.75));
			var d = (StatisticalAggregatorForDistribution)result[0];
			Assert.Equal(50.5, d.Average, 9);
			Assert.Equal(833.25, d.Variance, 9);
			// Linear interpolation of the empirical distribution (R quantile type 4).
			Assert.Equal(25, d.ParcentileValue(0.25), 9);
			Assert.Equal(50, d.ParcentileValue(0.5), 9);
			Assert.Equal(Enumerable.Range(0, 11).Select(i => i * 10.0), d.Core.ClassKeys);
		}

		// clustering

		[Fact]
		public void KMeansSplitsSeparatedGroups()
		{
			var args = new double[0].CreateKMeansClusteringArguments<double, double>(items => items.DefaultIfEmpty(double.NaN).Average(), (x, c) => Math.Abs(x - c));
			var clusters = new double[] { 1.0, 1.2, 0.8, 10.0, 10.5, 9.5, 20, 21, 19 }.KMeansClustering(3, args);
			Assert.Equal(new double[] { 1, 10, 20 }, clusters.Select(c => c.Center).OrderBy(c => c).ToArray());
			// More clusters asked for than there are groups: every starting cluster has items, and
			// the emptied one is dropped.
			var four = new double[] { 1, 2, 3, 10, 11, 12, 20, 21, 22 }.KMeansClustering(4, args);
			Assert.Equal(new[] { "1,2,3", "10,11,12", "20,21,22" }, four.Select(c => string.Join(",", c.Items)).OrderBy(s => s).ToArray());
		}

		[Fact]
		public void HierarchicalClusteringMergesClosestFirst()
		{
			var points = new[] { new double[] { 0, 0 }, new double[] { 0, 1 }, new double[] { 5, 5 }, new double[] { 5, 6 }, new double[] { 20, 20 } };
			var ward = points.HierachicalClustering(ClusterAnalysis.AggregationMethods.Ward);
			var root = ward.Peek();
			Assert.Equal(5, root.BaseElements.Count());
			// Ward: the cost is the growth of the within-cluster sum of squares (total 527.2).
			Assert.Equal(476.2, root.CombiningCost, 9);
			Assert.Equal(527.2, root.Size, 9);
			Assert.Equal(new[] { 1, 4 }, root.SubClusters.Select(c => c.BaseElements.Count()).OrderBy(n => n).ToArray());
			var single = points.HierachicalClustering(ClusterAnalysis.AggregationMethods.CostOfNearestNeighbor);
			Assert.Equal(new double[] { 421, 41, 1, 1 }, single.Take(4).Select(c => c.CombiningCost).ToArray());
			// Every pair is a candidate, not only neighbours in input order.
			var corners = new[] { new double[] { 0, 0 }, new double[] { 0, 100 }, new double[] { 1, 0 }, new double[] { 1, 100 } };
			var top = corners.HierachicalClustering(ClusterAnalysis.AggregationMethods.CostOfNearestNeighbor).Peek();
			Assert.Equal(10000, top.CombiningCost);
			Assert.Equal(new[] { "0,0;1,0", "0,100;1,100" }, top.SubClusters.Select(c => string.Join(";", c.BaseElements.Select(v => string.Join(",", v)))).OrderBy(t => t).ToArray());
		}

		// Fourier transform

		[Fact]
		public void FourierTransformMatchesTheDft()
		{
			Assert.Equal(new double[] { 10, -2, -2, -2 }, new double[] { 1, 2, 3, 4 }.FourierTransform().Select(v => Math.Round(v, 9)).ToArray());
			var values = new[] { 1.0, 2, 3, 4, 5 }.Select(v => new Complex<double>(v, 0)).ToArray();
			var spectrum = values.FourierTransform();
			Assert.Equal(8, spectrum.Dim);
			Assert.Equal(-5.4142136, spectrum[1].Real, 6);
			Assert.Equal(-7.2426407, spectrum[1].Imaginary, 6);
			var back = spectrum.FourierTransform(true);
			Assert.Equal(new double[] { 1, 2, 3, 4, 5, 0, 0, 0 }, back.Select(c => Math.Round(c.Real, 9)).ToArray());
			// A 2 by 3 tensor is padded with zeros to 2 by 4 and transformed along both axes.
			var tensor = PelsaVan.Numerics.Matrixes.AssignableTensor<Complex<double>>.CreateArray(2, 3);
			var k = 0;
			foreach (var index in PelsaVan.Numerics.Matrixes.IndexesForTensor.IterateIndexes(tensor)) tensor[index] = new Complex<double>(++k, 0);
			var transformed = tensor.FourierTransform();
			var cells = PelsaVan.Numerics.Matrixes.IndexesForTensor.IterateIndexes(transformed).Select(index => transformed[index]).ToArray();
			Assert.Equal(new double[] { 21, -3, -8, 0, 7, -1, -8, 0 }, cells.Select(c => Math.Round(c.Real, 9)).ToArray());
			Assert.Equal(new double[] { 0, 0, -7, 1, 0, 0, 7, -1 }, cells.Select(c => Math.Round(c.Imaginary, 9)).ToArray());
		}

		// interpolated line

		[Fact]
		public void InterpolatedLineInterpolatesIntegratesAndListsItsPoints()
		{
			var line = new Interpolating2DLine<double>();
			line[0] = 0;
			line[2] = 4;
			line[4] = new LinePointValue<double>(4, 0);
			Assert.Equal(2, line[1.0].Next, 9);
			Assert.Equal(-2, line[-1.0].Next, 9);
			Assert.Equal(0, line[5.0].Next, 9);
			Assert.Equal(12, line.DefiniteIntegral(0, 4), 9);
			Assert.Equal(32.0 / 3, line.SquareDefiniteIntegral(0, 2), 9);
			Assert.Equal(1, line.IntegralInverse(0, 1), 9);
			Assert.Equal(4, line.Points.Count());
			// The jump at 4 gives two points with the same X; a sorted set keeps both.
			Assert.Equal(4, new SortedSet<Point<double>>(line.Points).Count);
		}

		[Fact]
		public void InterpolatedLineKeepsItsPointsWhenShiftedByZero()
		{
			var line = new Interpolating2DLine<double>();
			line[0] = 1;
			line[2] = 3;
			line.AddX(0);
			Assert.Equal(2, line.Points.Count());
			Assert.Equal(2, line[1.0].Next, 9);
		}

		// random numbers

		[Fact]
		public void GeneratorsReproduceTheReferenceSequences()
		{
			// The C++ standard fixes the 10000th output of mt19937 and mt19937_64 for seed 5489.
			var mt = new RandomMersenneTwister19937(5489);
			var n = 0;
			for (var i = 0; i < 10000; i++) n = mt.Next();
			// Next() keeps the low 31 bits of the output word, so it is never negative.
			Assert.Equal(4123659995u & 0x7FFFFFFFu, (uint)n);
			var mt64 = new RandomMersenneTwister19937For64Bit(5489L);
			var l = 0L;
			for (var i = 0; i < 10000; i++) l = mt64.NextInt64();
			Assert.Equal(9981545732273789042ul, (ulong)l);
			// init_by_array reference outputs (mt19937ar.out, mt19937-64.out).
			Assert.Equal(1067595299u, (uint)new RandomMersenneTwister19937(0x123, 0x234, 0x345, 0x456).Next());
			Assert.Equal(7266447313870364031ul, (ulong)new RandomMersenneTwister19937For64Bit(new long[] { 0x12345, 0x23456, 0x34567, 0x45678 }).NextInt64());

			var xor = new RandomXOr128();
			var doubles = Enumerable.Range(0, 20000).Select(_ => xor.NextDouble()).ToArray();
			Assert.All(doubles, d => Assert.InRange(d, 0, 1 - 1e-17));
			Assert.InRange(doubles.Average(), 0.49, 0.51);
			Assert.All(Enumerable.Range(0, 1000).Select(_ => xor.Next(3, 7)), i => Assert.InRange(i, 3, 6));
		}

		// cost minimisation

		[Fact]
		public void DownhillSimplexFindsTheMinimum()
		{
			var function = new ExpressionFunction<double>((x, y) => (x - 1) * (x - 1) + (y - 2) * (y - 2) + 3);
			var simplex = new DownhillSimplexMethod<double>(function, true);
			for (var i = 0; i < 5; i++) simplex.UpdateResult();
			Assert.Equal(3, simplex.SimplexDim);
			Assert.Equal(3, simplex.Result.CostMin, 9);
			Assert.Equal(1, simplex[0][0], 5);
			Assert.Equal(2, simplex[0][1], 5);
			// A clone keeps the settings.
			simplex.ParameterLambda1 = 0.3;
			simplex.ParameterLambda2 = 3;
			simplex.CalculationCount = 7;
			var clone = (DownhillSimplexMethod<double>)simplex.Clone();
			Assert.Equal(0.3, clone.ParameterLambda1);
			Assert.Equal(3, clone.ParameterLambda2);
			Assert.Equal(7, clone.CalculationCount);
			// One parameter: a simplex of two points.
			var single = new DownhillSimplexMethod<double>(new ExpressionFunction<double>(x => (x - 3) * (x - 3) + 1), true);
			single.UpdateResult();
			Assert.Equal(3, single[0][0], 5);
		}

		[Fact]
		public void ZeroCostRestoresTheParameterValues()
		{
			var function = new ExpressionFunction<double>((x, y) => (x - 1) * (x - 1) + (y - 2) * (y - 2) + 3);
			function.Parameters[0].Value = 5;
			function.Parameters[1].Value = 7;
			Assert.Equal(8, function.CalculateZeroCost(true), 9);
			Assert.Equal(new double[] { 5, 7 }, function.Parameters.Select(p => p.Value).ToArray());
		}

		[Fact]
		public void GoldenSectionFindsTheMinimum()
		{
			var golden = new GoldenSectionMethod<double>(new ExpressionFunction<double>(x => (x - 3) * (x - 3) + 1)) { InitialValue = 0, Interval = 10, MaxCount = 60 };
			Assert.Equal(1, golden.Update(), 9);
			Assert.Equal(3, golden.ParameterValue, 5);
			// Several valleys: the screening keeps the deepest one (sin x + x/10 on 0..20).
			var multi = new GoldenSectionMethod<double>.MultiSection(new ExpressionFunction<double>(x => Math.Sin(x) + 0.1 * x), 10) { InitialValue = 0, Interval = 20, MaxCount = 60 };
			Assert.Equal(-0.5337653, multi.Update(), 6);
			Assert.Equal(4.6122, multi.ParameterValue, 3);
			var single = new GoldenSectionMethod<double>.MultiSection(new ExpressionFunction<double>(x => (x - 7.3) * (x - 7.3)), 8) { InitialValue = 0, Interval = 16, MaxCount = 60 };
			single.Update();
			Assert.Equal(7.3, single.ParameterValue, 5);
		}

		[Fact]
		public void SimulatedAnnealingSavesItsResultsByCost()
		{
			var directory = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pelsavan-sa-" + Guid.NewGuid().ToString("N")));
			directory.Create();
			try
			{
				var function = new ExpressionFunction<double>((x, y) => (x - 1) * (x - 1) + (y - 2) * (y - 2) + 3);
				// Every parameter of every vertex is moved at each start, so the simplex spans the plane:
				// with the default of one parameter on average, it can start flat and stay at cost 8.
				// A cost limit of 0 takes a new start only where it costs less: with the default 0.5 a
				// start may cost up to 1.5 times as much, and both saved results can lie above 8.
				var annealing = new SimulatedAnnealingFileMagager("quad") { SALoopCount = 3, EstimatorLoopCount = 40, UpdateParametersCount = 3, TempretureCostLimit = 0 };
				annealing.IO.Directory = directory;
				function.SimplexSimulatedAnnealing(annealing);
				Assert.Contains(directory.GetFiles(), f => f.Name.StartsWith("_initial-cost-8"));
				// The search is random: whatever it reached, the best file is the lowest cost saved,
				// and that is below the starting cost 8.
				var costs = directory.GetFiles("c*").Select(f => double.Parse(System.Text.RegularExpressions.Regex.Match(f.Name, @"^c([0-9.]+?)-").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				var best = annealing.GetBastResult();
				Assert.StartsWith("c" + costs.Min().ToString(System.Globalization.CultureInfo.InvariantCulture) + "-", best.Name);
				Assert.True(costs.Min() < 8);
			}
			finally
			{
				directory.Delete(true);
			}
		}

		// regression and logit estimation

		[Fact]
		public void MultipleRegressionMatchesLeastSquares()
		{
			var x1 = new double[] { 1, 2, 3, 4, 5, 6, 7, 8 };
			var x2 = new double[] { 2, 1, 4, 3, 6, 5, 8, 9 };
			var y = x1.Zip(x2, (p, q) => 1 + 2 * p + 3 * q).Select((v, i) => v + (i % 2 == 0 ? 0.5 : -0.5)).ToArray();
			var regression = new StatisticalArrays(new IDataVector<double>[] { x1.ToDataVector("x1"), x2.ToDataVector("x2"), y.ToDataVector("y") }).MultipleRegression();
			Assert.True(regression.UpdateResult());
			var result = regression.Result;
			Assert.Equal(1.4901961, result.ParameterValue(0), 6);
			Assert.Equal(3.43137255, result.ParameterValue(1), 6);
			Assert.Equal(1.2450980, result.ParameterValue(2), 6);
			Assert.Equal(0.1411220, result.StandardError(0), 6);
			Assert.Equal(0.2583478, result.StandardError(2), 6);
			Assert.Equal(0.9995453, result.RSquare, 6);
			Assert.Equal(0.99936346, result.RSquareAdjusted, 6);
			Assert.Equal(5495.94, result.ModelFValue(), 2);
			Assert.Equal(6.579307e-5, result.PValue(0), 9);
		}

		[Fact]
		public void LogitModelIsEstimatedByMaximumLikelihood()
		{
			var choice = "ABABBAAB".Select(c => c.ToString()).ToArray();
			var candidates = new IDataVector[]
			{
				new double[] { 1, 1, 2, 2, 3, 3, 1, 3 }.ToDataVector("costA"),
				Enumerable.Repeat(2.0, 8).ToArray().ToDataVector("costB"),
				Enumerable.Repeat(1.0, 8).ToArray().ToDataVector("ascA"),
				Enumerable.Repeat(true, 8).ToArray().ToDataVector("okA"),
				Enumerable.Repeat(true, 8).ToArray().ToDataVector("okB"),
				choice.ToDataVector("result"),
			};
			var logit = new LogitModel(candidates);
			Assert.Equal(new[] { "cost", "asc" }, logit.Parameters.Select(p => p.Name).ToArray());
			Assert.Equal(8 * Math.Log(2), logit.CalculateCost(), 9);
			var simplex = new DownhillSimplexMethod<double>(logit, true);
			for (var i = 0; i < 20; i++) simplex.UpdateResult();
			Assert.Equal(5.2053794, simplex.Result.CostMin, 6);
			Assert.Equal(-Math.Log(2), simplex[0][0], 4);
			Assert.Equal(0, simplex[0][1], 4);
		}

		// graphs

		[Fact]
		public void ShortestPathsFollowTheCheapestEdges()
		{
			var edges = new[]
			{
				Tuple.Create("A", "B", 4.0), Tuple.Create("A", "C", 1.0), Tuple.Create("C", "B", 2.0), Tuple.Create("B", "D", 1.0),
				Tuple.Create("C", "D", 5.0), Tuple.Create("D", "E", 3.0), Tuple.Create("E", "A", 1.0),
			};
			var graph = Graph.FromRecords(new[] { "A", "B", "C", "D", "E" }, edges, e => e.Item1, e => e.Item2, n => n);
			Assert.Equal(5, graph.CountNode);
			Assert.Equal(7, graph.CountEdge);
			Func<string, string, Graph<string, Tuple<string, string, double>>.OriginAndDestination> od =
				(o, d) => new Graph<string, Tuple<string, string, double>>.OriginAndDestination(graph.GetNode(o), graph.GetNode(d));
			// Type 0 settles all pairs (Warshall-Floyd with Dijkstra order), type 1 searches lazily.
			foreach (var type in new[] { 0, 1 })
			{
				var paths = graph.ShortestPaths(e => e.Item3, type);
				Assert.Equal(3, paths.TryGetShortestPath(od("A", "B")).Cost);
				Assert.Equal(7, paths.TryGetShortestPath(od("A", "E")).Cost);
				Assert.Equal(7, paths.TryGetShortestPath(od("C", "A")).Cost);
				Assert.Equal(4, paths.TryGetShortestPath(od("E", "B")).Cost);
				Assert.Equal(new[] { "A-C", "C-B", "B-D", "D-E" }, paths.GetPathEdges(od("A", "E")).Select(e => e.Name).ToArray());
				// Isolated nodes stay in the whole graph, and a graph with no edges gives no paths.
				var lone = Graph.FromRecords(new[] { "X", "Y" }, edges.Take(0), e => e.Item1, e => e.Item2, n => n);
				Assert.Equal(2, lone.ShortestPaths(e => e.Item3, type).WholeGraph.CountNode);
				Assert.Empty(lone.ShortestPaths(e => e.Item3, type).AllShortestPaths());
				Assert.Equal(2, lone.DivideToNonconnectedSubGraphs().Length);
			}
			// A matrix whose diagonal cells are all zero still links row 0 to another node.
			var fromMatrix = Graph.FromMatrix(3, new OneEdgeFill());
			Assert.Equal(3, fromMatrix.CountNode);
			Assert.NotSame(fromMatrix.Edges.Single().HeadNode, fromMatrix.Edges.Single().TailNode);
		}

		class OneEdgeFill : PelsaVan.ComponentModel.IOPInfoProvider<double>
		{
			public double zero { get { return 0; } }
			public bool MayEquals(double one, double other) { return one == other; }
			public void Random(double[,] matrix, double rate) { matrix[0, 1] = 2; }
		}

		// data tables

		[Fact]
		public void DataTableAddsColumnsAndRecordsFromTheSetterRow()
		{
			var set = new DataSet();
			var table = new DataTable("people", set);
			table.AddColumn<string>("name", "?");
			var age = table.AddColumn<int>("age", 20);
			Assert.Same(table, set.GetTable("people"));
			Assert.Equal(new[] { "name", "age" }, Enumerable.Range(0, table.ColumnCount).Select(i => table.GetColumn(i).Name).ToArray());
			table.Setter[1].ValueText = "33";
			table.Setter.AddToTable();
			table.Setter.AddToTable();
			table.EnumerateRecord().First()[0].ValueText = "Ann";
			((DataValueAdapterCore<int>)table.EnumerateRecord().Last()[1]).Value = 41;
			Assert.Equal(new[] { "Ann|33", "?|41" }, table.EnumerateRecord().Select(r => string.Join("|", r.Select(cell => cell.ValueText))).ToArray());
			Assert.Equal(new[] { 33, 41 }, age.Items.ToArray());
			// A cell outside the table has no access; a cell inside can be read and written.
			var grid = (IGridCollection)table;
			Assert.Equal(AccessTypes.Editable, grid.Access(1, 1));
			Assert.Equal(AccessTypes.OutOfRange, grid.Access(0, 2));
			Assert.Equal(AccessTypes.OutOfRange, grid.Access(2, 0));
			// a record appended with its own line takes that line
			((IGridCollectionRows<IEnumerable<string>>)table).InsertRow(-1, new[] { "Bob", "50" });
			Assert.Equal("Bob|50", string.Join("|", table.EnumerateRecord().Last().Select(cell => cell.ValueText)));
			// a relation index column holds one related row index (-1: none) per row of its own table
			var towns = new DataTable("towns", set);
			towns.Setter.AddToTable();
			var town = (DataRelationIndexColumnCore)Activator.CreateInstance(typeof(DataRelationIndexColumn), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new object[] { towns, table }, null);
			table.Setter.AddToTable();
			Assert.Equal(new[] { -1, -1, -1, -1 }, town.Items.ToArray());
		}

		[Fact]
		public void DataSetTakesTablesAgainOnceItsSizeIsFreed()
		{
			var set = new DataSet();
			new DataTable("a", set);
			set.IsSizeFixed = true;
			Assert.True(set.IsSizeFixed);
			set.IsSizeFixed = false;
			new DataTable("b", set);
			Assert.False(set.IsSizeFixed);
			Assert.Equal(new[] { "a", "b" }, set.GetTables().Select(t => t.Name).ToArray());
		}

		[Fact]
		public void DifferenceOfAveragesIsPairedWithinATableAndWelchForUnequalVariances()
		{
			var paired = new StatisticalArrays(new IDataVector<double>[] { A.ToDataVector("A"), B.ToDataVector("B") });
			paired.Update();
			// Differences A − B: mean 0.25, variance 1.0714 on n − 1 = 7 (scipy ttest_rel, one tail).
			Assert.Equal(0.2815139, paired.TestDifferenceOfAverage(0, 1), 6);
			// The variances differ (F test 3.2e-6), so Welch's test is used, not the pooled one (0.1529953).
			var wide = new StatisticalArrays(new IDataVector<double>[] { new double[] { -20, 0, 20, 35, -10, 5, 15, 40, 30, 25, -5, 10 }.ToDataVector("W") });
			wide.Update();
			var narrow = new StatisticalArrays(new IDataVector<double>[] { A.ToDataVector("A") });
			narrow.Update();
			Assert.Equal(0.1108969, wide.TestDifferenceOfAverage(0, 0, narrow), 6);
		}

		[Fact]
		public void HierarchicalClusteringDividesEachVariableByItsSpread()
		{
			// y spreads ten times as far as x: unscaled, the pairs close in x merge first; divided by
			// each variable's SD over all points, the pairs close in y do (Ward cost 1.442895, scipy).
			var points = new[] { new double[] { 0, 0 }, new double[] { 0.1, 50 }, new double[] { 5, 10 }, new double[] { 5.2, 60 } };
			var first = points.HierachicalClustering(ClusterAnalysis.AggregationMethods.Ward, divideByStd: true).Reverse().First(c => c.BaseElements.Count() > 1);
			Assert.Equal(new[] { points[0], points[1] }, first.BaseElements.ToArray());
			Assert.Equal(1.442895, first.CombiningCost, 6);
		}

		[Fact]
		public void FourierTransformOfRealDataPadsWithZeros()
		{
			var spectrum = new[] { 2, -1, 0.5, 4, 3, -2.5 }.FourierTransform();
			Assert.Equal(new[] { 6, -2.767767, 4.5, 0.767767, 5, 0.767767, 4.5, -2.767767 }, spectrum.Select(v => Math.Round(v, 6)).ToArray());
		}

		[Fact]
		public void SimulatedAnnealingBestResultReadsEveryDigitOfTheCost()
		{
			var annealing = new SimulatedAnnealingFileMagager("best");
			annealing.IO.Directory = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pelsavan-best-" + Guid.NewGuid().ToString("N")));
			annealing.IO.Directory.Create();
			try
			{
				foreach (var cost in new[] { "10", "3.5", "12.25", "7" })
					System.IO.File.WriteAllText(System.IO.Path.Combine(annealing.IO.Directory.FullName, "c" + cost + "-fast" + annealing.IO.FooterForAbstract), "");
				Assert.Equal("c3.5-fast" + annealing.IO.FooterForAbstract, annealing.GetBastResult().Name);
			}
			finally
			{
				annealing.IO.Directory.Delete(true);
			}
		}
	}
}
