/*
 * Runs k-means over item indexes, yielding a snapshot of the clusters after the first split and
 * after each pass that changes membership. clusters_1 holds the current membership and clusters_2
 * is scratch space for the next assignment; the caller supplies both, one queue per cluster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections;
using PelsaVan.Collections.Generic;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Analysis
{
	public partial class Cluster<T, TCenter> : NonElement
	{
		internal static IEnumerable<IEnumerable<Cluster<T, TCenter>>> KMeans(
			IList<T> data,
			Queue<int>[] clusters_1,
			Queue<int>[] clusters_2,
			Func<IEnumerable<T>, TCenter> center,
			Func<T, TCenter, double> distance)
		{
			// The items are dealt in order into groups of even size, e.g. 10 items in 3 clusters
			// give groups of 4, 3, 3, so no cluster starts empty while there are enough items.
			for (var i = 0; i < data.Count; i++)
				clusters_1[i * clusters_1.Length / data.Count].Enqueue(i);
			var centers = clusters_1.Select(indexes => center(indexes.Select(i => data[i]))).ToArray();

			Func<IEnumerable<Cluster<T, TCenter>>> act = () => clusters_1.Zip(centers, (indexes, c) => new Cluster<T, TCenter>(c, indexes.Select(i => data[i]).ToArray(), distance)).ToArray();
			yield return act();

			while (true)
			{
				for (var i = 0; i < data.Count; i++)
				{
					var index_1 = -1;
					var min = double.PositiveInfinity;
					for (var j = 0; j < centers.Length; j++)
					{
						var d = distance(data[i], centers[j]);
						// Strict comparison sends ties to the lowest-numbered center.
						if (d < min)
						{
							min = d;
							index_1 = j;
						}
					}
					clusters_2[index_1].Enqueue(i);
				}

				var judge = true;
				for (var i = 0; i < clusters_1.Length; i++)
				{
					// Items are enqueued in ascending index order, so the same membership gives
					// identical sequences.
					var same = clusters_1[i].Count == clusters_2[i].Count &&
						clusters_1[i].Zip(clusters_2[i], (aa, bb) => aa == bb).All();
					judge &= same;
					if (!same)
					{
						centers[i] = center(clusters_2[i].Select(_ => data[_]));
						// After the swap clusters_1 holds the new membership, and the old queue is
						// cleared below for reuse.
						TypeInference.Swap(ref clusters_1[i], ref clusters_2[i]);
					}
					clusters_2[i].Clear();
				}
				// When no cluster changed, enumeration ends without repeating the last snapshot.
				if (judge) yield break;
				yield return act();
			}
		}
	}
}
