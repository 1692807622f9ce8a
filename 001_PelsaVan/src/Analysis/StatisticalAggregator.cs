/*
 * Streams weighted records through an Organizer, filtering out invalid ones while accumulating
 * sum, min, max, total weight and counts into the sender StatisticalAggregator. Aggregate is an
 * iterator, so the reset and the accumulation happen only while its result is enumerated.
 * DescribeResult then reports the statistics selected by the AggregationMethods bit flags as named
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Numerics;

namespace PelsaVan.Analysis
{
	public partial class StatisticalAggregator : PelsaVanCore.NonElement
	{
		public partial class Organizer : PelsaVanCore.NonElement, IDataHead, System.IEquatable<IDataHead>
		{
			public IEnumerable<KeyValuePair<double, T>> Aggregate<T>(IEnumerable<KeyValuePair<double, T>> sourceWithWeight, Func<T, double> valueSelector, StatisticalAggregator sender)
			{
				// Each cached entry pairs the record's weight (key) with its selected value.
				var weightedCache = UseCache ? new List<KeyValuePair<double, double>>() : null;

				// These resets run at the first MoveNext, not when Aggregate is called.
				sender._sum = 0;
				sender._max = double.MinValue;
				sender._min = double.MaxValue;
				sender._total_waight = 0;
				sender._data_count_valid = 0;
				sender._data_count = 0;

				foreach (var member in sourceWithWeight)
				{
					// DataCount includes every record, even ones skipped below.
					sender._data_count++;

					if (double.IsNaN(member.Key)) continue;
					// NaN needs its own check because NaN <= 0 is false; zero and negative weights
					// are skipped too.
					if (member.Key <= 0) continue;

					var value = valueSelector(member.Value);

					if (double.IsNaN(value)) continue;

					// The organizer's own _max and _min are not reset here, so they persist across
					// calls.
					this._max = Math.Max(this._max, value);
					this._min = Math.Min(this._min, value);

					sender._sum += member.Key * value;
					sender._max = Math.Max(sender._max, value);
					sender._min = Math.Min(sender._min, value);
					sender._total_waight += member.Key;
					sender._data_count_valid++;

					if (weightedCache != null) weightedCache.Add(value.Cache().WithKey(member.Key));

					// Only records that passed every check are yielded.
					yield return member;
				}

				// Runs only once enumeration reaches the end; stopping early skips the cache
				// calculation.
				if (weightedCache != null) CalcurateWithCache(sender, weightedCache);
			}

			public IEnumerable<KeyValuePair<string, double>> DescribeResult(StatisticalAggregator sender)
			{
				// Each set flag adds one pair, e.g. Average | Max yields "Name-Average" and
				// "Name-Max".
				if ((AggregationMethods & AggregationMethods.Average) != 0) yield return (Name + "-Average").Cache().WithValue(sender.Average);
				if ((AggregationMethods & AggregationMethods.Sum) != 0) yield return (Name + "-Sum").Cache().WithValue(sender.Sum);
				if ((AggregationMethods & AggregationMethods.Max) != 0) yield return (Name + "-Max").Cache().WithValue(sender.Max);
				if ((AggregationMethods & AggregationMethods.Min) != 0) yield return (Name + "-Min").Cache().WithValue(sender.Min);
				if ((AggregationMethods & AggregationMethods.TotalWaight) != 0) yield return (Name + "-TotalWaight").Cache().WithValue(sender.TotalWaight);
				if ((AggregationMethods & AggregationMethods.ValidDataCount) != 0) yield return (Name + "-ValidDataCount").Cache().WithValue<double>(sender.ValidDataCount);
				if ((AggregationMethods & AggregationMethods.DataCount) != 0) yield return (Name + "-DataCount").Cache().WithValue<double>(sender.DataCount);
			}
		}
	}

	public partial class StatisticalAggregatorForDistribution : StatisticalAggregator
	{
		public partial class OrganizerForDistribution : StatisticalAggregator.Organizer
		{
		}
	}

	/// <summary>
	/// Bit flags combined with |; All sets all seven bits.
	/// </summary>
	public enum AggregationMethods
	{
		Average = 0b000001,
		Sum = 0b000010,
		Max = 0b000100,
		Min = 0b001000,
		TotalWaight = 0b010000,
		ValidDataCount = 0b100000,
		DataCount = 0b1000000,
		All = 0b1111111
	}
}
