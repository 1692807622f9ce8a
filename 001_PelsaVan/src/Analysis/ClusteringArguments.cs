/*
 * Holds the pieces of k-means clustering: a cluster snapshot with its center, items and a spread
 * measure, and a settings object that carries the distance and center functions, the clustering
 * mode and an iteration cap. CreateCluster uses the configured aggregator to build a center from
 * the items, then passes that center, the items and the distance function to the Cluster
 * constructor, which computes Size. KMeansClustering builds a fresh expanding list of queues,
 * returns it through its ref parameter, and passes two sets of queues from it to KMeans.
 */
namespace PelsaVan.Analysis
{
    using static PelsaVan.ComponentModel.PelsaVanCore;

    using Collections;
    using Collections.Generic;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    public partial class Cluster<T, TCenter> : NonElement
    {
        private readonly double _size;
        private readonly TCenter _center;
        private readonly ReadOnlyVector<T> _items;


        public double Size
        {
            get { return _size; }
        }
        public TCenter Center
        {
            get { return _center; }
        }
        public ReadOnlyVector<T> Items
        {
            get { return _items; }
        }


        internal Cluster(TCenter center, IEnumerable<T> items, Func<T, TCenter, double> distance)
        {
            _center = center;
            _items = items.ToArrayCast().ToReadOnlyVector();

            // Size is the square root of the sum of squared distances that pass IsNormal, so a
            // distance failing that check adds nothing; with distances 3 and 4 Size is sqrt(9 +
            // 16) = 5, and a null distance function gives 0 without measuring anything.
            _size = distance == null ? 0 : 
                Math.Sqrt(Items.Select(i => distance(i, _center)).Where(d => d.IsNormal()).Select(d => d*d).ConcatItem(0.0).Sum());
        }


        internal static IEnumerable<IEnumerable<Cluster<T, TCenter>>> KMeansClustering(IList<T> data, int kClusterCount, Func<IEnumerable<T>, TCenter> center, Func<T, TCenter, double> distance, ref ExpandingList<Queue<int>> queueList)
        {
            // The list is assigned to queueList before any queue is taken, so the caller gets back
            // the same list that both queue sets below come from.
            var lst = queueList = ExpandingList<Queue<int>>.Create(_ => new Queue<int>(), null, null, TensorTypes.FlexibleList);

            // The first set holds one queue per cluster at indexes 0 to n-1, where n is
            // kClusterCount after Limit(1, data.Count); the second set takes the next n indexes,
            // so with n = 3 they are 0..2 and 3..5.
            var l_0 = Enumerable.Range(0, kClusterCount.Limit(1, data.Count)).Select(i => lst[i]).ToArray();
            var l_1 = Enumerable.Range(l_0.Length, l_0.Length).Select(i => lst[i]).ToArray();

            return KMeans(data, l_0, l_1, center, distance);
        }


        public sealed override string ToString()
        {
            return "Cluster:" + Center + "[" + Items.Count + "]";
        }
    }

    /// <summary>
    /// Settings for k-means; _mode packs three states: -1 means automatic mode, 0 means neither
    /// automatic nor layered, and 2 or more means layered mode with _mode as the layering step.
    /// </summary>
    public class ClusteringKMeansArguments<T, TCenter> : NonElement
    {
        private Func<T, TCenter, double> _distance;
        private Func<IEnumerable<T>, TCenter> _aggregator;

        private ProgressObserver _progress;
        private int _mode;
        private int _iteration;


        public ClusteringKMeansArguments(Func<T, TCenter, double> distance, Func<IEnumerable<T>, TCenter> aggregator)
        {
            _mode = -1;
            _iteration = 100;

            // A null argument falls back to the virtual default; the base defaults return null, so
            // without a subclass override a null argument fails the check below. Overrides run
            // before any derived constructor body, so they cannot rely on fields set there.
            _distance = distance ?? DefaultDistance();
            _aggregator = aggregator ?? DefaultAggregator();

            Checker.ArgumentTrue(_distance != null);
            Checker.ArgumentTrue(_aggregator != null);
        }


        protected virtual Func<T, TCenter, double> DefaultDistance()
        {
            return null;
        }
        protected virtual Func<IEnumerable<T>, TCenter> DefaultAggregator()
        {
            return null;
        }


        public Func<T, TCenter, double> ItemToCenterDistance
        {
            get { return _distance; }
            set { 
                // A null value tries the default and then keeps the current function, so assigning
                // null never clears it.
                _distance = value ?? DefaultDistance() ?? _distance;
                Checker.StateTrue(_distance != null);
            }
        }
        public Func<IEnumerable<T>, TCenter> CenterAggregator
        {
            get { return _aggregator; }
            set { 
                _aggregator = value ?? DefaultAggregator() ?? _aggregator;
                Checker.StateTrue(_aggregator != null);
            }
        }
        public ProgressObserver Progress
        {
            get { return _progress; }
            set { _progress = value; }
        }

        public bool AutoClusteringMode
        {
            get { return _mode == -1; }
            set {
                // Turning automatic mode off sets 0, which also leaves layered mode off.
                if(value) { _mode = -1; }
                else { _mode = 0; }
            }
        }
        public bool LayeredClusteringMode
        {
            get { return _mode >= 2; }
            set {
                // Enabling layered mode keeps an existing step and starts at 2 only when the mode
                // was automatic or off; disabling it sets 0, which also leaves automatic mode off.
                if(value) { if(_mode <= 0) { _mode = 2; } }
                else { _mode = 0; }
            }
        }
        public int LayeringStep
        {
            // Returns the raw mode, so it reads -1 or 0 while layered mode is off; any assignment
            // turns layered mode on through LimitMin(2).
            get { return _mode; }
            set { _mode = value.LimitMin(2); }
        }

        public int MaxIteration
        {
            get { return _iteration; }
            set { _iteration = value.LimitMin(2); }
        }

        public Cluster<T, TCenter> CreateCluster(params T[] items)
        {
            Checker.ArgumentNotNull(items);
            Checker.ArgumentTrue(items.Length > 0);

            // The center is aggregated from these items first, and Size is then measured from that
            // center with the distance function.
            var right = new Cluster<T, TCenter>(CenterAggregator(items), items, ItemToCenterDistance);
            return right;
        }

        public override string ToString()
        {
            return ToTypeString();
        }
    }
}
