/*
 * Adapts plain comparison delegates to the ValueComparerCore and ValueEqualityComparerCore bases:
 * each class rejects a null delegate in its constructor, stores it and hands it back through
 * ComparisonCore.
 */
using System;

namespace PelsaVan.ComponentModel
{
	class ValueComparerDelegate<T> : ValueComparerCore<T>
	{
		private readonly Comparison<T> _comparison;

		public ValueComparerDelegate(Comparison<T> comparison)
		{
			Checker.ArgumentNotNull(comparison);
			_comparison = comparison;
		}

		protected override Comparison<T> ComparisonCore => _comparison;
	}

	class ValueEqualityComparerDelegate<T> : ValueEqualityComparerCore<T>
	{
		private readonly EqualityComparison<T> _comparison;

		public ValueEqualityComparerDelegate(EqualityComparison<T> comparison)
		{
			Checker.ArgumentNotNull(comparison);
			_comparison = comparison;
		}

		protected override EqualityComparison<T> ComparisonCore => _comparison;
	}
}
