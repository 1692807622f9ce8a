/*
 * Finds the changed span by comparing the owner's Origin and Text: the common prefix and the
 * common suffix are stripped, and what lies between them in each string is the change. The
 * constructor only stores a closure. The first read of InOrigin or InResult runs it once and drops
 * it, so the owner's texts must be final by then. When prefix and suffix overlap, the resulting
 * ranges are reversed, and an end index in the new text is used to rebuild ranges that do not
 * overlap.
 */
using System;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Text
{
	partial class StringChangedRanges
	{
		/// <summary>
		///		简单地搜索改变匹配处，而不是实际改变后的将要进行修改操作的范围时所使用的算法实现类型。
		/// </summary>
		private sealed partial class Search : ChangedRange
		{
			private IndexRange _new_range;
			private IndexRange _old_range;
			private Action _set;

			/// <summary>
			///		从改变后的字符串中搜索实际修改的区域。
			/// </summary>
			/// <param name="owner">它所属的整个改变信息子集。</param>
			/// <param name="newEndIndex">
			///		新字符串的匹配字串范围的末尾。
			///		如果不大于零，则不使用该值推算改变的范围。
			/// </param>
			internal Search(StringChangedRanges owner, int newEndIndex)
				: base(owner)
			{
				this._old_range = IndexRange.Invalid;
				this._new_range = IndexRange.Invalid;

				// This reads owner.Text at construction time, so the owner must already hold its
				// changed text.
				Checker.ArgumentTrue(newEndIndex <= owner.Text.Length, "newEndIndex");
				this._set = this.Set(newEndIndex);
			}

			/// <summary>
			///		必要时进行判断。
			/// </summary>
			private void Set()
			{
				// The field is cleared before the call, so the search runs at most once and both
				// getters afterwards return the stored ranges.
				Action set = this._set;
				this._set = null;
				if(set != null)
					set();
			}

			private Action Set(int newEndIndex)
			{
				return () =>
					{
						// 确定那个短，哪个长。
						if(this.AllChanges.Origin.Length < this.AllChanges.Text.Length)
							Set(this.AllChanges.Origin, this.AllChanges.Text,
								out this._old_range, out this._new_range);
						else
							Set(this.AllChanges.Text, this.AllChanges.Origin,
								out this._new_range, out this._old_range);

						#region 检测： 搜索范围是否是单向的。
						if(this._new_range.IsForward == false ||
							this._old_range.IsForward == false)
						{
							// 当前此类型的实例只将文本单向搜索得到改变范围，
							// 会出现两种问题：
							// 1、没有匹配的部分；
							// 2、彼此发生重叠的部分；
							// 范围属于其中之一时，会得到反向的范围。
							// 因此利用新文本改变范围的末尾，推算出一个谁都不会覆盖谁的范围。
							if(newEndIndex > 0)
							{
								// Worked case: Origin "aa", Text "aaa" and newEndIndex 3 give
								// numincre 1, numdecre 0 and startIndex 2, so the new range
								// becomes (2,1) and the old one (2,0). If the bounds check fails,
								// the reversed ranges are kept.
								int numincre = Math.Max(0, AllChanges.Text.Length - AllChanges.Origin.Length);// 增量。
								int numdecre = Math.Max(0, AllChanges.Origin.Length - AllChanges.Text.Length);// 减量。
								int startIndex = newEndIndex - numincre;
								// newEndIndex 已经被确保大于零
								if(0 <= startIndex && startIndex + numdecre <= AllChanges.Origin.Length)
								{
									_new_range = new IndexRange(startIndex, numincre);
									_old_range = new IndexRange(startIndex, numdecre);
									return;
								}
							}
							else
							{
								// 一个为反向，一个为正向。
								// 再判断： 是否紧接着。
								if(this._new_range.IsForward &&
									this._old_range.Next == this._new_range.Start)
								{
									// 只记录一个改变就行了。
									// old 和 new 反了一下。
									this._new_range = this._new_range.AddLength(this._old_range.Length);
									this._old_range = this._new_range.ChangeLength(0);
								}
								else if(this._old_range.IsForward &&
									this._new_range.Next == this._old_range.Start)
								{
									this._old_range = this._old_range.AddLength(this._new_range.Length);
									this._new_range = this._old_range.ChangeLength(0);
								}
							}
						}
						#endregion

						return;
					};
			}

			/// <summary>
			///		进行搜索，搜到结果存储在两个 out 参数中。
			///		此时，相等均认为没有搜索到结果。
			/// </summary>
			/// <param name="shorter">短的字符串。</param>
			/// <param name="longer">长的字符串。</param>
			/// <param name="rangeS">短的字符串中产生的范围。</param>
			/// <param name="rangeL">长的字符串中产生的范围。</param>
			private static void Set(string shorter, string longer,
				out IndexRange rangeS, out IndexRange rangeL)
			{
				// Worked case: shorter "abc" and longer "abXc" give prefix s = 2, and the suffix
				// walk stops at sEnd 1 and lEnd 2. The shorter range then runs from start 2 to end
				// 1 and holds no characters, while the longer one covers only "X".
				int s = 0;
				// 找前面的。
				for(; s < shorter.Length; ++s)
				{
					if(shorter[s] != longer[s])
						break;
				}

				int sEnd = shorter.Length - 1, lEnd = longer.Length - 1;// 长度减一才是最后一个字符的索引。
				// 找后面的。
				while(0 <= sEnd)
				{
					if(shorter[sEnd] != longer[lEnd])
						break;
					--sEnd;
					--lEnd;
				}

				rangeS = IndexRange.FromStartEnd(s, sEnd, s <= sEnd + 1);
				rangeL = IndexRange.FromStartEnd(s, lEnd, s <= lEnd + 1);
			}

			/// <summary>
			///		获取该实例中所表示的、翻译前（修改前）文本串中的索引区域。
			/// </summary>
			public override IndexRange InOrigin
			{
				get
				{
					this.Set();
					return this._old_range;
				}
			}

			/// <summary>
			///		获取该实例中所表示的、翻译后（修改后）文本串中的索引区域。
			/// </summary>
			public override IndexRange InResult
			{
				get
				{
					this.Set();
					return this._new_range;
				}
			}
		}
	}
}
