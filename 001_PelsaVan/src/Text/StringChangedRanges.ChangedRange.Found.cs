/*
 * Holds a change whose spans in the original and the changed text are known from the start, so
 * InOrigin and InResult just return the stored ranges. Either text may be passed as null. In that
 * case the matching property cuts the text once from the owner's Origin or Text through the base
 * class and keeps it for later reads.
 */
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Text
{
	partial class StringChangedRanges
	{
		/// <summary>
		///		找到真正执行替换的区域后所使用的算法实现类型。
		/// </summary>
		private sealed partial class Found : ChangedRange
		{
			private readonly IndexRange _new_range;
			private string _new_text;
			private readonly IndexRange _old_range;
			private string _old_text;

			/// <summary>
			///		由旧文本、新文本、在所属主体中的范围、所属主体产生实例。
			/// </summary>
			internal Found(StringChangedRanges owner, IndexRange oldRange, string oldText, IndexRange newRange, string newText)
				: base(owner)
			{
				this._old_range = oldRange;
				this._new_range = newRange;
				this._old_text = oldText;
				this._new_text = newText;
			}

			/// <summary>
			///		获取该实例所表示的改变范围内，应用改变之后的字串的内容。
			/// </summary>
			public override string TextInResult
			{
				get
				{
					// A null field means the text has not been computed yet; an empty string is
					// kept and returned as it is.
					if(this._new_text == null)
						this._new_text = base.TextInResult;
					return this._new_text;
				}
			}

			/// <summary>
			///		获取该实例所表示的改变范围内，应用改变之前的字串的内容。
			/// </summary>
			public override string TextInOrigin
			{
				get
				{
					if(this._old_text == null)
						this._old_text = base.TextInOrigin;
					return this._old_text;
				}
			}

			/// <summary>
			///		获取该实例中所表示的、翻译前（修改前）文本串中的索引区域。
			/// </summary>
			public override IndexRange InOrigin
			{
				get { return this._old_range; }
			}

			/// <summary>
			///		获取该实例中所表示的、翻译后（修改后）文本串中的索引区域。
			/// </summary>
			public override IndexRange InResult
			{
				get { return this._new_range; }
			}
		}
	}
}
