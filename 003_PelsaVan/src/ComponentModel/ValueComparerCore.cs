/*
 * Serializable comparers and equality comparers that get their comparison logic from
 * SerializableFunction wrappers and hand it to their base classes through ComparisonCore.
 * Delegates that cannot be serialized are kept in [NonSerialized] fields and rebuilt after
 * deserialization. The combined comparer rebuilds its delegate in its constructor and again in
 * OnDeserialization. The selector-based comparers instead build theirs on first access to
 * ComparisonCore. The combined comparer orders values by a first selected key and uses a second
 * selected key only to break ties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PelsaVan.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace PelsaVan.ComponentModel
{
	[Serializable]
	sealed class ValueComparerSerializableCombined<T, T1, T2> : ValueComparerCore<T>, IDeserializationCallback
	{
		/// <summary>
		/// Not serialized, so it is null after deserialization until OnDeserialization assigns it
		/// again; ComparisonCore returns this field without checking it.
		/// </summary>
		[NonSerialized]
		System.Comparison<T> _comparison;
		readonly IComparer<T1> _comparer1;
		readonly IComparer<T2> _comparer2;
		readonly SerializableFunction<Func<T, T1>> _selector1;
		readonly SerializableFunction<Func<T, T2>> _selector2;

		public ValueComparerSerializableCombined(
			IComparer<T1> comparer1, IComparer<T2> comparer2,
			SerializableFunction<Func<T, T1>> selector1, SerializableFunction<Func<T, T2>> selector2)
		{
			Checker.ArgumentNotNull(comparer1);
			Checker.ArgumentNotNull(comparer2);
			Checker.ArgumentNotNull(selector1);
			Checker.ArgumentNotNull(selector2);

			this._comparer1 = comparer1;
			this._comparer2 = comparer2;
			this._selector1 = selector1;
			this._selector2 = selector2;
			this._comparison = this.ComaprePair;
		}

		public void OnDeserialization(object sender)
		{
			// Restores the delegate that serialization skipped, pointing at the same ComaprePair
			// logic the constructor set up.
			this._comparison = this.ComaprePair;
		}
		/// <summary>
		/// Lexicographic two-key compare: selector1 is applied to both values first. For example,
		/// if selector1 yields 3 and 3, ret is 0, so the result falls through to comparer2 on the
		/// selector2 values, e.g. 2 against 5 gives a negative result with an ordinary comparer.
		/// </summary>
		int ComaprePair(T a, T b)
		{
			int ret = this._comparer1.Compare(this._selector1.Invoke(a), this._selector1.Invoke(b));
			if (ret != 0)
			{
				return ret;
			}

			ret = this._comparer2.Compare(this._selector2.Invoke(a), this._selector2.Invoke(b));
			return ret;
		}

		protected override Comparison<T> ComparisonCore
		{
			get
			{
				return this._comparison;
			}
		}
	}

	[Serializable]
	sealed class ValueComparerSerializable<T> : ValueComparerCore<T>
	{
		internal readonly SerializableFunction<Comparison<T>> _comparison;

		public ValueComparerSerializable(SerializableFunction<Comparison<T>> comparison)
		{
			Checker.ArgumentNotNull(comparison);

			this._comparison = comparison;
		}

		protected override Comparison<T> ComparisonCore
		{
			get
			{
				// A new delegate bound to the wrapper's Invoke is created on each access; nothing
				// is cached here, so nothing needs rebuilding after deserialization.
				return this._comparison.Invoke;
			}
		}
	}

	[Serializable]
	sealed class ValueEqualityComparerSerializable<T> : ValueEqualityComparerCore<T>
	{
		internal readonly SerializableFunction<EqualityComparison<T>> _comparison;

		public ValueEqualityComparerSerializable(SerializableFunction<EqualityComparison<T>> comparison)
		{
			Checker.ArgumentNotNull(comparison);

			this._comparison = comparison;
		}

		protected override EqualityComparison<T> ComparisonCore
		{
			get
			{
				return this._comparison.Invoke;
			}
		}
	}

	[Serializable]
	sealed class ValueComparerSerializable<T, TSelected> : ValueComparerCore<T>
	{
		/// <summary>
		/// Cache of the composed comparison. It is [NonSerialized], so it starts null after
		/// deserialization and the getter rebuilds it.
		/// </summary>
		[NonSerialized]
		System.Comparison<T> _comparison_selected;
		readonly SerializableFunction<Comparison<TSelected>> _comparison;
		readonly SerializableFunction<Func<T, TSelected>> _selector;

		public ValueComparerSerializable(SerializableFunction<Comparison<TSelected>> comparison, SerializableFunction<Func<T, TSelected>> selector)
		{
			Checker.ArgumentNotNull(comparison);
			Checker.ArgumentNotNull(selector);

			this._comparison = comparison;
			this._selector = selector;
		}

		protected override Comparison<T> ComparisonCore
		{
			get
			{
				if (this._comparison_selected == null)
				{
					// Built lazily, so the same null check covers both a new instance and a
					// deserialized one.
					this._comparison_selected = this._comparison.Invoke.Select(this._selector.Invoke);
				}
				return this._comparison_selected;
			}
		}
	}

	[Serializable]
	sealed class ValueEqualityComparerSerializable<T, TSelected> : ValueEqualityComparerCore<T>
	{
		/// <summary>
		/// Same lazy, non-serialized cache as in the ordering comparer above, here for equality.
		/// </summary>
		[NonSerialized]
		EqualityComparison<T> _comparison_selected;
		readonly SerializableFunction<EqualityComparison<TSelected>> _comparison;
		readonly SerializableFunction<Func<T, TSelected>> _selector;

		public ValueEqualityComparerSerializable(SerializableFunction<EqualityComparison<TSelected>> comparison, SerializableFunction<Func<T, TSelected>> selector)
		{
			Checker.ArgumentNotNull(comparison);
			Checker.ArgumentNotNull(selector);

			this._comparison = comparison;
			this._selector = selector;
		}

		protected override EqualityComparison<T> ComparisonCore
		{
			get
			{
				if (this._comparison_selected == null)
				{
					// Built on first access, including after deserialization, when the field
					// starts null again.
					this._comparison_selected = this._comparison.Invoke.Select(this._selector.Invoke);
				}
				return this._comparison_selected;
			}
		}
	}
}
