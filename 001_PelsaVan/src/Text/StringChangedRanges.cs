/*
 * Records a text before and after a series of edits, together with the changed spans. Replace,
 * Correct and Combine each build a new instance instead of changing this one. Combine merges these
 * spans with those of a later step whose original equals this Text, so the merged spans map the
 * first original straight to the final text. Spans come either from replacements whose positions
 * are known, or from a search comparing both texts when only a new text and an end index are
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using Enumerable2 = PelsaVan.Enumerable2;
using ReadOnlyVector_ChangedRange = PelsaVan.Collections.Generic.ReadOnlyVector<
	PelsaVan.Text.StringChangedRanges.ChangedRange>;
using Pair_IndexRange_string = System.Collections.Generic.KeyValuePair<
	PelsaVan.IndexRange, string>;
using ChangedTuple4_IndexRange = PelsaVan.Text.StringChangedRanges.ChangedTuple<
	PelsaVan.IndexRange, PelsaVan.IndexRange,
	PelsaVan.IndexRange, PelsaVan.IndexRange, PelsaVan.IndexRange>;

namespace PelsaVan.Text
{
	/// <summary>
	///		表示由多个字串组成的文本串，以及对应或反映文本串中各个部分的改变的信息。
	/// </summary>
	public sealed partial class StringChangedRanges : StringSource
	{
		private readonly string _changed_text;
		private readonly ReadOnlyVector_ChangedRange _ranges;

		/// <summary>
		///		产生一个新的表示改变区域的实例，该实例会记录原始的文本以及此次应用改变后的文本。
		/// </summary>
		/// <param name="corrector">
		///		一个用于重新产生文本的方法。参数可以传入当前字符串中某一段范围的信息，返回使用其自定义转换后的结果。
		/// </param>
		/// <returns>
		///		应用了指定转换，或者指定的转换然并未产生任何文本上的改变，则返回此实例（恒等性）；否则返回一个描述当前修改区域的新实例。
		/// </returns>
		public StringChangedRanges Correct(Func<ChangedRange, string> corrector)
		{
			Checker.ArgumentNotNull(corrector, "corrector");
			string[] list = (from range in Ranges select corrector(range)).ToArray();
			// If the parameterless Where filter leaves nothing, no replacement is applied and this
			// same instance is returned.
			if(!list.Where().Any())// 没有要应用的转换。
				return this;
			StringChangedRanges result = new StringChangedRanges(this, list);
			return result;
		}

		private StringChangedRanges(StringChangedRanges origin, string[] list)
			: base(origin)
		{
			// Each corrector result is keyed by its range's span in Origin, so all replacements
			// are applied to the original text in one pass rather than to the current Text. A null
			// result falls back to the range's current text, which leaves that range as it was.
			Pair_IndexRange_string[] changed_list =
				origin.Ranges.Zip(list, (range, result) =>
					TypeInference.Cache(result ?? range.TextInResult).WithKey(range.InOrigin)).ToArray();
			this._changed_text = this.Origin.Replace(changed_list);
			this._ranges = RepalceChangedRangesCore(changed_list).ToArray().ToReadOnlyVector();
		}

		/// <summary>
		///		产生一个新的表示改变区域的实例，该实例反映了在此次实例修改的基础上，另一个实例所做出的修改。
		/// </summary>
		/// <param name="nextChanges">
		///		在此实例的修改的基础上所应用的修改。
		///		该修改所作用的结果以及前提必须是当前实例做出修改后的结果。
		/// </param>
		/// <returns>
		///		如果应用了另一个修改的结果文本与文本没有做出改变，则返回空引用；
		///		否则返回表示第一次修改、之后又做出了第二次的修改后产生的修改区域的新实例。
		/// </returns>
		public StringChangedRanges Combine(StringChangedRanges nextChanges)
		{
			if(nextChanges == null ||
				nextChanges.Ranges.Count == 0)// 节省一些需要处理的内存空间。
				return this;
			// The next step must start from exactly this resulting text; otherwise its positions
			// would not line up with these ranges.
			Checker.ArgumentTrue(this.Text == nextChanges.Origin, "nextChanges");
			StringChangedRanges result = new StringChangedRanges(this, nextChanges);
			// A merge that yields no ranges means the edits cancelled out; null is returned here,
			// not this instance.
			if(result.Ranges.Count == 0)
				return null;// 最后文本并未改变。
			return result;
		}

		private StringChangedRanges(StringChangedRanges old, StringChangedRanges @new)
			: base(old)
		{
			this._changed_text = @new._changed_text;
			this._ranges = CombineCore(old.Ranges, @new.Ranges).ToArray().ToReadOnlyVector();
		}

		private IEnumerable<ChangedRange> CombineCore(
			ReadOnlyVector_ChangedRange old, ReadOnlyVector_ChangedRange @new)
		{
			// One group being merged: Old is its span in the first original, OldMid its span in
			// the middle text after the first step, Mid the whole group in the middle text, NewMid
			// the second step's span in the middle text, and New that step's span in the final
			// text.
			ChangedTuple4_IndexRange changed_tuple =
				new ChangedTuple4_IndexRange(
					IndexRange.Invalid, IndexRange.Invalid, IndexRange.Invalid, IndexRange.Invalid, IndexRange.Invalid);
			// 所有计量单位，相对于后一个文本，而非原始文本；否则在创建 ChangedRange 实例时无法计算原始文本中的表达。
			int old_offset = 0, new_offset = 0;
			foreach(var switched in CombineCoreEnum(old, @new))
			{
				ChangedTuple4_IndexRange next_tuple = switched.Key
					? new ChangedTuple4_IndexRange(
						switched.Value.InOrigin,
						switched.Value.InResult,
						switched.Value.InResult,
						IndexRange.Invalid,
						IndexRange.Invalid)
					: new ChangedTuple4_IndexRange(
						IndexRange.Invalid,
						IndexRange.Invalid,
						switched.Value.InOrigin,
						switched.Value.InOrigin,
						switched.Value.InResult);
				#region 检测： 单一的改变是否 与上一组改变连接到了一起。
				// The strict less-than lets a span that starts exactly where the group ends join
				// the group. The first span always goes to the else branch, because the starting
				// tuple's Mid is Invalid.
				if(changed_tuple.Mid.Next < next_tuple.Mid.Start &&
					changed_tuple.Mid.IsValid)
				{
					yield return CombineCore(changed_tuple.Old, changed_tuple.OldMid,
						changed_tuple.NewMid, changed_tuple.New,
						ref old_offset, ref new_offset);
					changed_tuple = next_tuple;
				}
				#endregion
				#region 入口： 产生联合改变并合并重叠区域。
				else
				{
					changed_tuple = // 用于产生多个相交的连续的操作。
						new ChangedTuple4_IndexRange(
							changed_tuple.Old.EntireRange(next_tuple.Old),
							changed_tuple.OldMid.EntireRange(next_tuple.OldMid),
							changed_tuple.Mid.EntireRange(next_tuple.Mid),
							changed_tuple.NewMid.EntireRange(next_tuple.NewMid),
							changed_tuple.New.EntireRange(next_tuple.New));
				}
				#endregion
			}
			#region 出口； 入口和出口分别写在了两个地方，其中发生了一段迭代。
			ChangedRange changed;
			// The last group is emitted only when its old and new texts differ, so a closing edit
			// that restores the original leaves no range.
			if(changed_tuple.Mid.IsValid &&
				(changed = CombineCore(changed_tuple.Old, changed_tuple.OldMid,
					changed_tuple.NewMid, changed_tuple.New,
					ref old_offset, ref new_offset)).TextInOrigin != changed.TextInResult)
			{
				yield return changed;
			}
			#endregion
		}

		private ChangedRange CombineCore(IndexRange old, IndexRange oldmid, IndexRange newmid, IndexRange @new,
			ref int oldoffset, ref int newoffset)
		{
			// 计算：
			IndexRange result, result2;
			// Worked case: the first step changed original [5,8) into middle [5,10), and the
			// second changed middle [3,6) into final [3,4). The result is original [3,8) and final
			// [3,8): the second edit reaches two characters further left, and the first edit's
			// tail [6,10) moves two to the left.
			if(old.IsValid && @new.IsValid)
			{
				// [old[oldmid]old][new[newmid]new]
				// new[newmid][oldmid]
				// 如果新修改放大了旧修改的范围，那么加宽后的新的范围应该反映新修改的范围；
				// 反之保持旧修改的范围不变。对于第二个修改时缩小了第一次修改范围的情况亦然。
				result = IndexRange.FromStartNext(
					old.Start + TypeInference.LimitMax(newmid.Start - oldmid.Start, 0),
					old.Next + TypeInference.LimitMin(newmid.Next - oldmid.Next, 0), true);
				result2 = IndexRange.FromStartNext(
					@new.Start + TypeInference.LimitMax(oldmid.Start - newmid.Start, 0),
					@new.Next + TypeInference.LimitMin(oldmid.Next - newmid.Next, 0), true);
			}
			else if(old.IsValid)// @new.IsValid == false. // 一种改变。
			{
				// Only the first step touched this group. Its original span is used as is, and its
				// middle span is shifted by the length change left by earlier second-step groups.
				result = old;
				result2 = oldmid.Offset(newoffset);
			}
			else// @new.IsValid == true. // 一种改变。
			{
				// Only the second step touched this group. Its middle span is shifted by the
				// length change of earlier first-step groups to place it in the original.
				result = newmid.Offset(oldoffset);
				result2 = @new;
			}
			IndexRange entireRange = oldmid.EntireRange(newmid);
			// The offsets are assigned rather than added, because result and result2 already
			// include every earlier shift. Each offset is this group's end in the original or the
			// final text minus its end in the middle text.
			oldoffset = result.Next - entireRange.Next;
			newoffset = result2.Next - entireRange.Next;
			return new Found(this, result, null, result2, null);
		}

		private static IEnumerable<KeyValuePair<bool, ChangedRange>> CombineCoreEnum(
			ReadOnlyVector_ChangedRange old, ReadOnlyVector_ChangedRange @new)
		{
			using(var old_enumer = old.GetEnumerator())
				using(var new_enumer = @new.GetEnumerator())
				{
					// An empty first list passes the second list's ranges through as they are;
					// Combine has already returned early when the second list is empty.
					if(!old_enumer.MoveNext())
					{
						while(new_enumer.MoveNext())
							yield return TypeInference.KeyValuePair(false, new_enumer.Current);
						yield break;
					}
					if(!new_enumer.MoveNext())
						yield break;

					while(true)
					{
						// Both sequences are ordered by position in the middle text: first-step
						// spans by InResult, second-step spans by InOrigin. On a tie the first
						// step's span is yielded first.
						if(old_enumer.Current.InResult.Start <= new_enumer.Current.InOrigin.Start)
						{
							yield return TypeInference.KeyValuePair(true, old_enumer.Current);
							if(!old_enumer.MoveNext())
							{
								do
									yield return TypeInference.KeyValuePair(false, new_enumer.Current);
								while(new_enumer.MoveNext());
								yield break;
							}
						}
						else
						{
							yield return TypeInference.KeyValuePair(false, new_enumer.Current);
							if(!new_enumer.MoveNext())
							{
								do
									yield return TypeInference.KeyValuePair(true, old_enumer.Current);
								while(old_enumer.MoveNext());
								yield break;
							}
						}
					}
				}
		}

		/// <summary>
		///		产生一个新的表示改变区域的实例，该实例会记录原始的文本以及此次替换后的文本。
		/// </summary>
		/// <param name="range">原始文本中要被替换的字符区间。</param>
		/// <param name="replacement">替换后的文本。</param>
		/// <returns>若应用了指定替换，或者指定替换然并未产生任何文本上的改变，则返回此实例（恒等性）；否则返回一个描述当前修改区域的新实例。</returns>
		public StringChangedRanges Replace(IndexRange range, string replacement)
		{
			// The edit is built over the current Text, so range is in Text positions. The result
			// is whatever Combine returns: this instance when the step has no ranges, and null
			// when the merge leaves none.
			StringChangedRanges result = this.Combine(
				StringSource.FromOrigin(this.Text).ReplaceOrigin(range, replacement));
			return result;
		}

		/// <summary>
		///		产生一个新的表示改变区域的实例，该实例会记录原始的文本以及此次使用替换功能后的文本。
		/// </summary>
		/// <param name="sArgs">指示并存储了标志文本中待替换部分的信息。</param>
		/// <param name="eArgs">指示并存储了替换方式的信息。</param>
		/// <param name="range">指示从文本中哪个字符开始或哪个范围处进行查找。如果不使用该选项，则整个文本串都将被查找。</param>
		/// <returns>如果应用了指定替换的结果文本与文本没有做出改变，则返回此实例（恒等性）；否则返回一个描述当前修改区域的新实例。</returns>
		public StringChangedRanges Replace(StringSearchArgs sArgs, StringEditArgs eArgs, IndexRange range = new IndexRange())
		{
			StringChangedRanges result = this.Combine(
				StringSource.FromOrigin(this.Text).ReplaceOrigin(sArgs, eArgs, range));
			return result;
		}

		/// <summary>
		///		获取应用了所有改变之后的文本。
		/// </summary>
		public sealed override string Text
		{
			get { return this._changed_text; }
		}

		/// <summary>
		///		获取文本中各个改变区域的信息。
		/// </summary>
		public ReadOnlyVector_ChangedRange Ranges
		{
			get { return this._ranges; }
		}

		/// <summary>
		///		返回该实例对象的文本表示形式。
		/// </summary>
		/// <returns>一个在改变后的文本中标出了各个改变区域的字符串。</returns>
		public sealed override string ToString()
		{
			string result = this.Text.Replace(
				Enumerable2.SelectKeys(
					Enumerable2.ZipValue(this.Ranges, (ChangedRange range) => String.Concat(" ", range.ToString(), " ")),
					(ChangedRange range) => range.InResult));
			return result;
		}

		/// <summary>
		///		由指定改变区域的范围与替换文本产生改变后的文本。
		/// </summary>
		internal StringChangedRanges(StringSource origin, IndexRange range, string replacement)
			: base(origin)
		{
			Checker.ArgumentNotNull(replacement, "replacement");
			Checker.ArgumentTrue(range.IsValid, "range");
			Checker.ArgumentInnerRange(origin.Origin.Length, range, "range");

			this._changed_text = this.Origin.Replace(range, replacement);
			// Worked case: Origin "hello world", range (6,5) and replacement "there!" give the
			// result span (6,6). The replacement text is stored, while the original side is cut
			// from Origin on first use.
			this._ranges = TypeInference.Array(new ChangedRange[]
				{
					// 已知文本被改动的范围是双向的，即：都可进行范围搜索。
					new Found(this, range, null, range.ChangeLength(replacement.Length), replacement)
				}).ToReadOnlyVector();
		}

		/// <summary>
		///		使用指字搜索参数和替换参数应用替换功能。
		/// </summary>
		internal StringChangedRanges(StringSource origin,
			StringSearchArgs sArgs, StringEditArgs eArgs, IndexRange range)
			: base(origin)
		{
			// ArgumentNull 仅检测 null 即可，不检测 EmptyString 正是 Replace 系列方法的特色之一。
			Checker.ArgumentNotNull(sArgs, "sArgs");
			Checker.ArgumentNotNull(eArgs, "eArgs");

			try
			{
				// The queue is taken from StaticContainer and cleared before use. It goes back
				// only after the ranges below have been built from it.
				var changed_list = StaticContainer<Queue<KeyValuePair<IndexRange, string>>>.Take();
				{
					changed_list.Clear();
					// Each edit made by the Replace call below reports its span in the original
					// text and its new text, and the pair is queued here.
					eArgs.SetEditedCallback((StringEditSource source, string changed) =>
						{
							changed_list.Enqueue(source.InnerRangeInOrigin.KeyValuePair(changed));
						});
					this._changed_text = this.Origin.Replace(sArgs, eArgs, range);
					// RepalceChangedRangesCore is lazy, so ToArray must read the whole queue
					// before the queue is handed back.
					this._ranges = RepalceChangedRangesCore(changed_list).ToArray().ToReadOnlyVector();
				}
				StaticContainer<Queue<KeyValuePair<IndexRange, string>>>.Return(changed_list);
			}
			finally
			{
				// The callback is removed in finally so that eArgs no longer refers to this queue,
				// even when the replace throws.
				eArgs.SetEditedCallback(null);
			}
		}

		private IEnumerable<ChangedRange> RepalceChangedRangesCore(
			IEnumerable<KeyValuePair<IndexRange, string>> changedList)
		{
			int offset = 0;
			// Keys are spans in the original text. After sorting, each result span starts at its
			// original start plus the length changes of all earlier edits. For example, edits
			// (2,3) to "x" and (10,1) to "abc" yield result spans (2,1) and then (8,3).
			foreach(var range in (from pair in changedList orderby pair.Key.Start select pair))
			{
				var changedInnerRange = new IndexRange(range.Key.Start + offset, range.Value.Length);
				offset += range.Value.Length - range.Key.Length;// 增量或减量。
				yield return new Found(this, range.Key, null, changedInnerRange, range.Value);
			}
		}

		/// <summary>
		///		由指定改变后的文本与改变后字符区域的末尾索引初始化实例。
		/// </summary>
		internal StringChangedRanges(StringSource origin, string newText, int newEndIndex)
			: base(origin)
		{
			this._changed_text = newText;
			// The changed text is assigned first because the Search constructor checks newEndIndex
			// against Text.Length.
			this._ranges = TypeInference.Array(new ChangedRange[]
				{
					new Search(this, newEndIndex)
				}).ToReadOnlyVector();
		}
	}
}
