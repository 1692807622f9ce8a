/*
 * Tracks edits as counts so that derived calculations can tell whether a source has changed. A
 * plain counter goes up by one per edit, or jumps up to a source's count. Merge combines counters
 * into Merged pairs whose count is the sum of their parts, and the shared Null instance stands for
 * "no counter". A counter that is behind a source reports NeedUpdate, and calling Edited with that
 * source raises it to match.
 */
using PelsaVan.Collections.Generic;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Numerics
{
	/// <summary>
	/// 値の編集による参照カウンタ。
	/// 数値計算で合成計算を含む時に、ベースの編集を知るために使用。
	/// </summary>
	abstract public class EditCounter : NonElement
	{
		/// <summary>
		/// 指定が無い場合、指定したインスタンスに編集事実が伝播しているかどうかの確認を行う。
		/// </summary>
		abstract public bool NeedUpdate(EditCounter source = null);

		/// <summary>
		/// ヌルカウンター。
		/// </summary>
		static public EditCounter NullCounter { get { return Null.Instance; } }

		#region EditCounter

		/// <summary>
		/// 新規に対象を生成する時は、このメソッドから行う。
		/// </summary>
		static public EditCounter Create()
		{
			return new Counter();
		}

		/// <summary>
		/// 外部編集の記録。
		/// </summary>
		public void Edited(EditCounter source = null)
		{
			// Passing NullCounter as the source counts as passing no source. Both take the simple
			// path, where the counter's own count goes up by one instead of catching up.
			if (source != null && (!ReferenceEquals(source, Null.Instance)))
				EditedWithOther(source, 0);
			else
				EditedSimple();
		}

		/// <summary>
		/// 異なるカウンタを合成する。
		/// </summary>
		public EditCounter Merge(EditCounter other)
		{
			//合成に意味がない場合
			if (other == null || ReferenceEquals(other, Null.Instance))
				return this;
			// Merging Null with anything yields the other counter. Otherwise an existing counter
			// returned by IndependentMerge is reused, and only a null result from it builds a new
			// Merged pair.
			if (ReferenceEquals(this, Null.Instance))
				return other;

			//実体レベルでの合成
			return IndependentMerge(other)
				?? new Merged(this, other);
		}

		/// <summary>
		/// Private constructor, so only the nested Null, Counter and Merged classes can derive.
		/// </summary>
		private EditCounter() { }

		#endregion

		#region EditCounter.methods
		/// <summary>
		/// 外部からの編集への応答。
		/// </summary>
		/// <param name="source">元となった編集対象</param>
		/// <param name="other">element単位の合成により付加された他のカウント数</param>
		abstract internal void EditedWithOther(EditCounter source, ulong other);

		/// <summary>
		/// 単純な外部編集への応答。
		/// </summary>
		abstract internal void EditedSimple();

		/// <summary>
		/// 指定のカウンタを内部から持っているかの確認
		/// </summary>
		abstract internal bool Contains(EditCounter other);

		/// <summary>
		/// 同一対象への要素レベルの合成
		/// </summary>
		abstract internal EditCounter IndependentMerge(EditCounter other);

		/// <summary>
		/// カウント数
		/// </summary>
		abstract internal ulong EditCount { get; }
		#endregion

		#region EditCounter.Null

		sealed class Null : EditCounter
		{
			private Null() { }
			static internal readonly Null Instance = new Null();

			public sealed override bool NeedUpdate(EditCounter source = null) { return false; }
			/// <summary>
			/// Because Null reports the maximum count, a Counter asked NeedUpdate against
			/// NullCounter returns true.
			/// </summary>
			internal sealed override ulong EditCount { get { return ulong.MaxValue; } }
			//external
			internal sealed override void EditedWithOther(EditCounter source, ulong other) { }
			internal sealed override void EditedSimple() { }
			//internal
			internal sealed override bool Contains(EditCounter other) { return ReferenceEquals(this, other); }
			internal sealed override EditCounter IndependentMerge(EditCounter other) { return ReferenceEquals(this, other) ? this : null; }

			public sealed override string ToString() { return "NULL"; }
		}
		#endregion
		#region EditCounter.Counter

		/// <summary>
		/// Leaf counter that starts at 1. EditedSimple adds one. EditedWithOther raises the count
		/// to source.EditCount - other only when count + other is below the source; for example,
		/// count 3, other 0 and source 5 gives 5.
		/// </summary>
		sealed class Counter : EditCounter
		{
			/// <summary>
			/// Without a source it always asks for an update; with one, only when its own count is
			/// behind the source's.
			/// </summary>
			public sealed override bool NeedUpdate(EditCounter source = null) { return (source == null || EditCount < source.EditCount); }
			internal sealed override ulong EditCount { get { return _count; } }

			//external
			internal sealed override void EditedWithOther(EditCounter source, ulong other)
			{ if (_count + other < source.EditCount) _count = source.EditCount - other; }
			internal sealed override void EditedSimple() { _count++; }
			//internal
			internal sealed override bool Contains(EditCounter other) { return ReferenceEquals(this, other); }
			internal sealed override EditCounter IndependentMerge(EditCounter other) { return ReferenceEquals(this, other) ? this : null; }

			public sealed override string ToString() { return "Edit" + EditCount; }

			ulong _count = 1;
		}
		#endregion
		#region EditCounter.Merged

		/// <summary>
		/// Pair of counters whose EditCount is the sum of both. It never reports NeedUpdate,
		/// ignores EditedSimple, and changes only through EditedWithOther on its parts.
		/// </summary>
		private sealed class Merged : EditCounter
		{
			public Merged(EditCounter a, EditCounter b) { _a = a; _b = b; }
			public sealed override bool NeedUpdate(EditCounter source = null) { return false; }
			internal sealed override ulong EditCount { get { return _a.EditCount + _b.EditCount; } }

			//external
			internal sealed override void EditedWithOther(EditCounter source, ulong other)
			{
				//I'm newery, or I contain the source,

				if (source.EditCount <= EditCount && Contains(source))
					return;
				// Splits the source count across the parts. With _a at 2, _b at 3 and a source of
				// 8, _a rises to 8-3=5; then _b is checked against 8-5=3 and stays at 3, so the
				// sum reaches 8. _b sees _a's raised count, so the order of these two calls
				// matters.
				_a.EditedWithOther(source, _b.EditCount + other);
				_b.EditedWithOther(source, _a.EditCount + other);
			}
			internal sealed override void EditedSimple() { ; }
			//internal
			internal sealed override bool Contains(EditCounter other)
			{
				// Matches only this node and nested Merged nodes; leaf counters held in _a or _b
				// are not compared.
				if (ReferenceEquals(this, other))
					return true;
				if (_a is Merged && ((Merged)_a).Contains(other))
					return true;
				if (_b is Merged && ((Merged)_b).Contains(other))
					return true;
				return false;
			}
			internal sealed override EditCounter IndependentMerge(EditCounter other)
			{
				var o = other as Merged;
				if (o != null)
					return IndependentMergeM(o);
				return (Contains(other) ? this : null);
			}
			private EditCounter IndependentMergeM(Merged other)
			{
				if (ReferenceEquals(this, other)) return this;

				var me = this;
				var they = other;
				// When this pair has the larger count, Swap exchanges the two, so me is the
				// smaller-count side.
				if (me.EditCount > they.EditCount)
					TypeInference.Swap(ref me, ref they);

				if (they.Contains(me))
					return they;

				//saw the other part of Merged
				var newA = they._a.IndependentMerge(me);
				// If me folds into they._a, that result is then folded into they._b. A null at
				// either step means the histories differ, and Merge then builds a new pair.
				if (newA != null)
				{
					var newB = they._b.IndependentMerge(newA);
					if (newB != null)
						return newB;
				}

				//different edits
				return null;
			}
			public sealed override string ToString()
			{
				// Leaves print their counts and nested pairs recurse, e.g. "[2+3]" or "[[1+2]+3]".
				var a = !(_a is Merged) ? _a.EditCount + "" : _a.ToString();
				var b = !(_b is Merged) ? _b.EditCount + "" : _b.ToString();
				return "[" + a + "+" + b + "]";
			}

			readonly EditCounter _a;
			readonly EditCounter _b;
		}
		#endregion
	}
}
