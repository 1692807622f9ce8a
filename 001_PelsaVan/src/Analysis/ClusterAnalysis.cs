/*
 * Runs k-means clustering lazily and estimates remaining time. Each k-means iteration becomes a
 * function that builds and caches that iteration's non-empty clusters, and the estimator keeps
 * timestamps in a ring and scales the time since a stored step by the steps left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis
{
	public static partial class ClusterAnalysis
	{
		public static IEnumerable<Func<ReadOnlyVector<Cluster<T, TCenter>>>> CreateKMeansClusteringCore<T, TCenter>(this IEnumerable<T> data, int serial,
			Func<IEnumerable<T>, TCenter> center,
			Func<T, TCenter, double> distance)
		{
			var clusters_1 = new Queue<int>[serial];
			var clusters_2 = new Queue<int>[serial];
			for (var i = 0; i < serial; i++)
			{
				clusters_1[i] = new Queue<int>();
				clusters_2[i] = new Queue<int>();
			}

			ReadOnlyVector<Cluster<T, TCenter>> result = null;
			IEnumerable<Cluster<T, TCenter>> result_core = null;
			// Every returned function shares result and result_core, so one taken earlier yields
			// the latest iteration, and the vector is built once per iteration.
			Func<ReadOnlyVector<Cluster<T, TCenter>>> func = () =>
				result = result ?? TypeInference.ToReadOnlyVector(result_core.Where(c => c.Items.Count > 0).ToArray());

			return Cluster<T, TCenter>.KMeans(data.ToArray(), clusters_1, clusters_2, center, distance)
				.Select(core =>
				{
					result_core = core;
					result = null;
					return func;
				});
		}
	}

	public static partial class ProgressObservers
	{
		public static Func<long, long, DateTime, TimeSpan> CreateRemainingPeriodEstimator(double stepCount)
		{
			var steps = new DateTime[(int)stepCount];
			for (var i = 0; i < steps.Length; i++)
				steps[i] = DateTime.MaxValue;
			var step_index = 0;
			return (currentStep, totalStep, start) =>
			{
				var st = steps[step_index];
				var en = DateTime.Now;
				steps[step_index] = en;
				if (st == DateTime.MaxValue) return TimeSpan.Zero;
				step_index = (step_index + 1) % steps.Length;
				// E.g. stepCount 10, 5 s since the stored time and 100 steps left give 5 / 10 *
				// 100 = 50 s.
				return TimeSpan.FromSeconds((en - st).TotalSeconds / stepCount * (totalStep - currentStep));
			};
		}
	}
}
