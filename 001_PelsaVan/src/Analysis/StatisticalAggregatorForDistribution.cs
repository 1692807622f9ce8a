/*
 * Computes weighted distribution statistics: the sum of weighted squared deviations, variance,
 * standard deviation, percentile values and histogram class weights. The organizer receives a
 * cache of (weight, value) pairs, sorts it by value and turns each weight into a cumulative weight
 * fraction. It then interpolates the percentiles on that curve and spreads the weight into
 * classes. The class layout is computed on the first call and kept on the organizer, so every
 * aggregator created from it shares the same bins. SetValueCore rebuilds these values from labels
 * such as "Name-50%ile" or "Name-Fluctuation".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Checking = PelsaVan.Checker;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Analysis {
	public partial class StatisticalAggregatorForDistribution : StatisticalAggregator {
		/// <summary>
		/// Weighted sum of squared deviations from Average. It stays NaN until it is calculated or
		/// restored, and Variance and StandardDeviation inherit that NaN.
		/// </summary>
		double _fluctuation = double.NaN;
		ReadOnlyVector<double> _parcentile_values;
		ReadOnlyVector<double> _class_weight_values;
		/// <summary>
		/// Used by CreateAggregatorCore so that new aggregators share the existing organizer and
		/// its class layout.
		/// </summary>
		protected StatisticalAggregatorForDistribution(OrganizerForDistribution organizer)
			: base(organizer) {
		}
		public StatisticalAggregatorForDistribution(string name, AggregationMethods methods = AggregationMethods.All
				, int classItemCountAverage = 50, int classMin = 7, int classMax = 25, params double[] parcentile)
			: this(new OrganizerForDistribution(name, classItemCountAverage, classMin, classMax, parcentile)) {
			Core.AggregationMethods = methods;
		}
		public double Fluctuation { get { return _fluctuation; } }
		/// <summary>
		/// Divides by the total weight, not by weight minus one. Example: values 1 and 3 with
		/// weight 1 each have average 2, fluctuation 2, variance 1 and standard deviation 1.
		/// </summary>
		public double Variance { get { return _fluctuation / TotalWaight; } }
		public double StandardDeviation { get { return Math.Sqrt(Variance); } }
		public double ParcentileValue(double key) {
			// Returns NaN unless a stored value exists for every key. A partial restore through
			// SetValueCore fills the missing slots with NaN instead.
			if(_parcentile_values==null || _parcentile_values.Count != Core.ParcentileKeys.Count) {
				return double.NaN;
			}
			// Keys may be given in any order, so they are paired and sorted before interpolating.
			// Example: key 0.5 lying halfway between 0.45 and 0.55 gives the midpoint of their two
			// values.
			return Core.ParcentileKeys.Zip(_parcentile_values, TypeInference.KeyValuePair)
				.OrderBy(pair => pair.Key).ToArray()
				.KeyLinerCompletion(key);
		}
		public new OrganizerForDistribution Core { get { return base.Core as OrganizerForDistribution; } }
		public new partial class OrganizerForDistribution : StatisticalAggregator.Organizer {
			readonly int _class_min;
			readonly int _class_max;
			readonly int _class_item_average;
			double _class_value_span = 1;
			double _class_value_min;
			readonly ReadOnlyVector<double> _parcentile_keys;
			ReadOnlyVector<double> _class_keys;
			protected internal OrganizerForDistribution(string name, int classItemCountAverage, int classMin, int classMax, params double[] parcentile)
				: base(name) {
				// With no keys given, it uses 0.05, 0.10, and so on up to 0.95, which is 19 keys.
				if(parcentile == null || parcentile.Length == 0) {
					parcentile = Enumerable.Range(1, 19).Select(i => i * 0.05).ToArray();
				}

				// The bounds pass through LimitMin so that classMax is never below classMin.
				this._class_min = classMin.LimitMin(1);
				this._class_max = classMax.LimitMin(_class_min);
				this._class_item_average = classItemCountAverage.LimitMin(2);
				// ToArray copies the params array, so later changes to the caller's array do not
				// reach the keys.
				this._parcentile_keys = parcentile.ToArray().ToReadOnlyVector();
			}
			public ReadOnlyVector<double> ParcentileKeys { get { return _parcentile_keys; } }
			/// <summary>
			/// Empty until MakeClasses has run once.
			/// </summary>
			public ReadOnlyVector<double> ClassKeys { get { return _class_keys ?? new double[0].ToReadOnlyVector(); } }

			protected override bool UseCache { get { return true; } }
			protected override void CalcurateWithCache(StatisticalAggregator sender, List<KeyValuePair<double, double>> weightedCache) {
				// An empty cache leaves every result untouched, so the fluctuation stays NaN.
				if(weightedCache == null || weightedCache.Count == 0) { return; }
				var s = sender as StatisticalAggregatorForDistribution; Checker.ArgumentTrue(s != null);
				// Sorts ascending by value. The cumulative fractions and all interpolation below
				// rely on this order.
				weightedCache.Sort((a, b) => a.Value==b.Value? 0 : a.Value < b.Value ? -1 : 1);
				double total = 0;
				s._fluctuation = 0;
				for(var i = 0; i < weightedCache.Count; i++) {
					var diff = weightedCache[i].Value - s.Average;
					s._fluctuation += weightedCache[i].Key * diff * diff;
					total += weightedCache[i].Key;
					// Key becomes the cumulative weight fraction up to this entry. Example:
					// weights 1 and 3 give keys 0.25 and 1.0.
					weightedCache[i] = TypeInference.Cache(weightedCache[i].Value).WithKey(total / s.TotalWaight);
				}

				s._parcentile_values = _parcentile_keys
					.Select(p => weightedCache.KeyLinerCompletion(p)).ToArray()
					.ToReadOnlyVector();
				s._class_weight_values = MakeClasses(weightedCache, s.TotalWaight);
			}
			ReadOnlyVector<double> MakeClasses(List<KeyValuePair<double, double>> sortWeightedCache, double totalWeight) {
				if(_class_keys == null) {
					// The span of the central 90%, times the target items per class, divided by
					// the item count in that band, gives the width. Example: span 90, target 50
					// and 1000 items give 90·50/900 = 5, before Floor125.
					var span95 = sortWeightedCache.KeyLinerCompletion(0.95) - sortWeightedCache.KeyLinerCompletion(0.05);
					var total95 = sortWeightedCache.Count * (0.95 - 0.05);
					var max99 = sortWeightedCache.KeyLinerCompletion(0.99);
					var min01 = sortWeightedCache.KeyLinerCompletion(0.01);
					this._class_value_span = (span95 * _class_item_average / total95).Floor125();
					// Counts the span-aligned cells covering the 1%–99% range. Example: min01 3,
					// max99 47 and width 5 give ceil(9.4) − floor(0.6) + 1 = 11.
					int class_count = (int)(Math.Ceiling(max99 / _class_value_span) - Math.Floor(min01 / _class_value_span) + 1);
					// Too few classes makes the width shrink to fit classMin. Too many makes it
					// widen, rounded up, to fit classMax.
					if (class_count < _class_min) {
						this._class_value_span = ((max99 - min01) / _class_min).Floor125();
						class_count = (int)(Math.Ceiling(max99 / _class_value_span) - Math.Floor(min01 / _class_value_span) + 1);
					}
					if (class_count > _class_max) {
						this._class_value_span = ((max99 - min01) / _class_max).Ceiling125();
						class_count = (int)(Math.Ceiling(max99 / _class_value_span) - Math.Floor(min01 / _class_value_span) + 1);
					}
					// Aligns the first class to a multiple of the width at or below min01.
					// Example: 3 with width 5 gives 0.
					this._class_value_min = Math.Floor(min01 / _class_value_span) * _class_value_span;
					// Keys are class lower bounds, for example 0, 5, 10 and so on.
					this._class_keys = Sequence.For(_class_value_min, _=>true, a => a + _class_value_span)
							.Take(class_count).ToArray().ToReadOnlyVector();

				}
				var class_values = _class_keys.Select(_ => 0d).ToArray();
				// Each class receives the step in cumulative fraction from the previous entry (from
				// 0 for the first entry), so the classes add up to the total weight.
				for(int i = 0; i < sortWeightedCache.Count; i++) {
					var cache = sortWeightedCache[i];
					var class_index = Math.Floor((cache.Value - _class_value_min) / _class_value_span);
					// The clamp puts values below the first class, or beyond the last, into the
					// end classes.
					class_values[((int)class_index).Limit(0, class_values.Length - 1)]
						+= (sortWeightedCache[i].Key - (i == 0 ? 0 : sortWeightedCache[i - 1].Key)) * totalWeight;
				}
				return class_values.ToReadOnlyVector();
			}
			protected override StatisticalAggregator CreateAggregatorCore() {
				return new StatisticalAggregatorForDistribution(this);
			}
			protected internal override IEnumerable<KeyValuePair<string, double>> LabelAndValues(StatisticalAggregator sender) {
				// Drops any label ending in "Min" or "Max" from the base output.
				return base.LabelAndValues(sender).Where(pair => !pair.Key.EndsWith("Min") && !pair.Key.EndsWith("Max"));
			}
			protected override void SetValueCore(StatisticalAggregator sender, string label, double value) {
				var s = sender as StatisticalAggregatorForDistribution;
				if(label.StartsWith(Name + "-")) {
					var key = label.Substring(Name.Length + 1, label.Length - (Name.Length + 1));
					if(key.EndsWith("%ile")) {
						// "Name-25%ile" gives 0.25.
						var parcent = key.Substring(0, key.Length - 4).To(-100d) / 100;
						// Near-zero and near-one percentiles are renamed to the Min and Max labels
						// and handled by the base.
						if(parcent <= 0.00001) {
							label = Name + "-Min";
						} else if(parcent >= 0.99999) {
							label = Name + "-Max";
						} else if(s != null) {
							// Finds the key approximately equal to the parsed fraction. The stored
							// vector is padded with NaN to the key count, and only that slot is
							// replaced.
							var index = ParcentileKeys.Indexed().Where(i => OperationInfoDouble.Info.MayEquals(i.Element, parcent)).SelectIndex().FirstOrDefault(-1);
							if(0<=index && index < ParcentileKeys.Count) {
								s._parcentile_values = (s._parcentile_values ?? TypeInference.ToEmpty(s._parcentile_values))
									.Concat(Sequence.Loop(double.NaN)).Select((a, i) =>  i == index? value : a).Take(ParcentileKeys.Count).ToArray().ToReadOnlyVector();
							}
							// Other percentile labels end here and never reach the base.
							return;
						}
					}
					if(s != null) {
						if(key == "Fluctuation") {
							s._fluctuation = value;
						} else if(key == "Variance" && double.IsNaN(s._fluctuation) && !double.IsNaN(s.TotalWaight)) {
							s._fluctuation = value * s.TotalWaight;
						} else if(key == "StandardDeviation" && double.IsNaN(s._fluctuation) && !double.IsNaN(s.TotalWaight)) {
							var v = value * value;
							s._fluctuation = v * s.TotalWaight;
						}
					}
				}
				// Min, Max and all unhandled labels go to the base organizer.
				base.SetValueCore(sender, label, value);
			}
			public new StatisticalAggregatorForDistribution CreateAggregator(IEnumerable<KeyValuePair<string, double>> labelAndValues = null) {
				return base.CreateAggregator(labelAndValues) as StatisticalAggregatorForDistribution;
			}
		}
	}
}
