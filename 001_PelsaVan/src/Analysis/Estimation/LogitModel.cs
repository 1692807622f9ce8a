using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Analysis.Estimation
{
	/// <summary>
	/// MultinomialLogit Model.
	/// </summary>
	public partial class LogitModel : LogitModelCore<double>
	{
		private readonly Dictionary<string, double> _utilities;
		private readonly string[] _keys;

		/// <summary>
		/// Initializes a new instance of the LogitModel class
		/// </summary>
		/// <param name="candicates">Data of candicates.</param>
		/// <param name="resultLabel">The label of selection.</param>
		/// <param name="name">The name of this instance. If null, automatically set.</param>
		public LogitModel(IEnumerable<IDataVector> candicates, string resultLabel = null, string name = null)
			: this(candicates, new SelectionModel<double>(candicates.AsEnumerable<IDataHead>().ToDataHeadSet(), resultLabel, name))
		{ }

		/// <summary>
		/// Initializes a new instance of the LogitModel class
		/// </summary>
		/// <param name="candicates">Data of candicates.</param>
		/// <param name="scheme">A logit model.</param>
		public LogitModel(IEnumerable<IDataVector> candicates, SelectionModel<double> scheme)
			: base(candicates, scheme)
		{
			this._utilities = new Dictionary<string, double>();
			// One key per alternative, in first-seen order, without duplicates.
			this._keys = scheme.Parameters.Select(tuple => tuple.Item1).Distinct().ToArray();
		}

		#region Calcuration

		protected override double InitializeCalculation()
		{
			return 0.0;
		}

		protected override double LoopCalculateAggregation(double answer, int index)
		{
			// Utilities are rebuilt for each record, so alternatives that are not selectable leave
			// no entry from an earlier record.
			this._utilities.Clear();
			var max = double.NaN;
			// Utility is the sum of parameter times data value, over selectable alternatives only.
			// The largest utility is kept for a stable softmax.
			foreach (var key in this._keys.Where(key => this.Selectable[key].Value)) {
				this._utilities[key] = 0.0;
				foreach (var pair in this.ParametersFor[key]) {
					this._utilities[key] += pair.Parameter.Value * pair.DataValue.Value;
				}
				if (double.IsNaN(max) || max < this._utilities[key]) {
					max = this._utilities[key];
				}
			}
			// A record with no selectable alternative, or whose chosen alternative is not
			// selectable, adds an infinite cost.
			if (double.IsNaN(max) || !this._utilities.ContainsKey(this.Result.Value)) {
				return double.PositiveInfinity; // to be cost
			}
			// The log-probability of the chosen alternative is u_c - max - log(sum exp(u - max)).
			// Subtracting max keeps Exp from overflowing. For example, with utilities 1 and 3 and
			// choice 1: 1 - 3 - log(e^-2 + 1) ≈ -2.127.
			var ans = this._utilities[this.Result.Value] - max - Math.Log(Enumerable2.Sum(this._utilities.Values.Select(u => Math.Exp(u - max))));
			// The cost accumulates the negative log-likelihood, so adding more records can only
			// raise it.
			return answer - ans;
		}

		#endregion

		#region Cloneable

		/// <summary>
		/// Clone an instance of this class.
		/// </summary>
		/// <returns>A CostMinimizingFunction.</returns>
		public override ICostMinimizingFunction<double> Clone()
		{
			// The clone is rebuilt from the same candidates and scheme, so it shares the parameter
			// objects and the data.
			var cloned = new LogitModel(this.Candicates(), this.Model as SelectionModel<double>);
			return cloned;
		}

		#endregion
	}
}
