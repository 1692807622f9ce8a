using PelsaVan.Analysis;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PelsaVan.Drawing
{
    /// <summary>
    /// Class iteration arguments to merge colors.
    /// </summary>
    public sealed class ColorTableMergeArguments : ClusteringKMeansArguments<KeyValuePair<double, Color>, Color>
    {
        int _index_margin = 1;
        /// <summary>
        /// Implicit convert to an instance. 
        /// </summary>
        /// <param name="iteration">Max iteration</param>
        /// <returns>To an instance</returns>
        public static implicit operator ColorTableMergeArguments(int iteration) { return new ColorTableMergeArguments(iteration); }

        /// <summary>
        /// Initialize the instance.
        /// </summary>
        /// <param name="iteration">Max iteration</param>
        public ColorTableMergeArguments(int iteration = 32)
            : base(null, null)
        {
            base.ItemToCenterDistance = DefaultDistance();
            MaxIteration = iteration;
        }

        /// <summary>
        /// Default arguments (32 iterations, index margin 1).
        /// </summary>
        public static ColorTableMergeArguments Default { get { return new ColorTableMergeArguments(); } }

        /// <summary>
        /// Arguments that keep no index margin out of the merged colors.
        /// </summary>
        public static ColorTableMergeArguments IndexOut { get { return new ColorTableMergeArguments() { IndexMargin = 0 }; } }

        /// <summary>
        /// Combines two arguments: the larger iteration, the smaller index margin and the distance of the left.
        /// </summary>
        public static ColorTableMergeArguments operator |(ColorTableMergeArguments a, ColorTableMergeArguments b)
        {
            return new ColorTableMergeArguments(Math.Max(a.MaxIteration, b.MaxIteration))
            {
                IndexMargin = Math.Min(a.IndexMargin, b.IndexMargin),
                ItemToCenterDistance = a.ItemToCenterDistance,
            };
        }

        Func<Color, Color, double> _distance2 = Colors.DistancePolerYuv;
        /// <summary>
        /// Distance function of two colors.
        /// </summary>
        public Func<Color, Color, double> ItemToCenterDistance
        {
            get { return _distance2; }
            set
            {
                _distance2 = value ?? Colors.DistancePolerYuv;
                // The base distance is re-set so the weighted wrapper keeps using the current
                // function; null falls back to the polar YUV distance.
                base.ItemToCenterDistance = DefaultDistance();
            }
        }

        public int IndexMargin
        {
            get { return _index_margin; }
            set
            {
                // Negative margins are raised to 0.
                _index_margin = value.LimitMin(0);
            }
        }

        /// <summary>
        /// Default distance. [using ItemToCenterDistance]
        /// </summary>
        /// <returns>[using ItemToCenterDistance]</returns>
        protected sealed override Func<KeyValuePair<double, Color>, Color, double> DefaultDistance()
        {
            // Distance is scaled by the item's weight (Key), so frequent colours pull clustering
            // harder; a weight of 0 makes the item distance 0 to every center.
            return (a, b) => _distance2(a.Value, b) * a.Key;
        }

        /// <summary>
        /// Default aggregator.
        /// </summary>
        /// <returns>Aggregator</returns>
        protected sealed override Func<IEnumerable<KeyValuePair<double, Color>>, Color> DefaultAggregator()
        {
            return DefaultColorAggregator;
        }

        /// <summary>
        /// Default color aggregator.
        /// </summary>
        /// <param name="colors">Colors.</param>
        /// <returns>Color</returns>
        private Color DefaultColorAggregator(IEnumerable<KeyValuePair<double, Color>> colors)
        {
            var result = new Color();
            // An empty or null group yields default Color (all zero, not a named colour).
            if (colors == null || !colors.Any())
            {
                return result;
            }
            double weight = 0, alp = 0, yp = 0, up = 0, vp = 0;
            foreach (var info in colors)
            {
                weight += info.Key;
                alp += info.Key * info.Value.A;
                int y, u, v; Colors.RgbtoYuv(info.Value.R, info.Value.G, info.Value.B, out y, out u, out v);
                yp += info.Key * y;
                up += info.Key * u;
                vp += info.Key * v;
            }
            // Alpha is clamped to 0..255; weighted YUV means are truncated toward zero. A total
            // weight of zero gives NaN means.
            var r = Colors.FromYuv(((int)(alp / weight)).Limit(0, 255), (int)(yp / weight), (int)(up / weight), (int)(vp / weight));
            var dis = Double.MaxValue;
            int loop = 0;
            foreach (var item in colors)
            {
                // A channel counts as primary-like when it is 0 or its low seven bits are all set
                // (127 or 255). Once such a colour is seen, the best match so far is discarded and
                // later non-primary colours are skipped, so a primary-like colour always wins over
                // any closer ordinary colour.
                if (((item.Value.R & 127) == 127 || item.Value.R == 0)
                    && ((item.Value.G & 127) == 127 || item.Value.G == 0)
                    && ((item.Value.B & 127) == 127 || item.Value.B == 0))
                {
                    if (loop < 2)
                    {
                        dis = Double.MaxValue;
                        loop = 2;
                    }
                }
                else
                {
                    // loop only marks whether a primary-like colour has been seen; values 0 and 2
                    // are the only ones used.
                    if (loop >= 2) { continue; }
                }
                var d = this._distance2(r, item.Value);
                if (d < dis)
                {
                    dis = d;
                    result = item.Value;
                }
            }
            return result;
        }
    }
}
