/*
 * Base for one changed span inside a StringChangedRanges owner. Subclasses supply the span in the
 * original text and in the changed text, and this class derives from the owner's Origin and Text
 * the text of each side, its line count and a display string. Equality and hashing use the
 * original-side span and the owning instance, not the texts.
 */
using System;
using PelsaVan.ComponentModel;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Text
{
	public sealed partial class StringChangedRanges
	{
		/// <summary>
		///		表示一部分字串的某一个范围进行修改后的信息。
		/// </summary>
		/// <remarks>
		///		该类型只能由 <see cref="StringChangedRanges"/> 类型以内嵌类型的形式创建实例。
		/// </remarks>
		public abstract partial class ChangedRange : ElementValue<ChangedRange>
		{
			private int _new_range_lines;
			private readonly StringChangedRanges _owner;

			/// <summary>
			///		初始化子类型的实例。
			/// </summary>
			internal ChangedRange(StringChangedRanges owner)
			{
				// -1 marks the result-side line count as not yet computed; LinesInResult fills it
				// on first read.
				this._new_range_lines = -1;

				Checker.ArgumentNotNull(owner, "owner");
				this._owner = owner;
			}

			/// <summary>
			///		获取它所属的至少包含该实例表示的字符串改变范围的信息在内的实例对象。
			/// </summary>
			public StringChangedRanges AllChanges
			{
				get { return this._owner; }
			}

			/// <summary>
			///		获取该实例所表示的改变范围内，应用改变之前的字串的内容。
			/// </summary>
			public virtual string TextInOrigin
			{
				get { return this._owner.Origin.Substring(this.InOrigin); }
			}

			/// <summary>
			///		获取该实例所表示的改变范围内，应用改变之后的字串的内容。
			/// </summary>
			public virtual string TextInResult
			{
				get { return this._owner.Text.Substring(this.InResult); }
			}

			/// <summary>
			///		获取该实例所表示的改变范围内，应用改变之前的字串的所占区域横跨的行数。
			/// </summary>
			public int LinesInOrigin
			{
				get
				{
					// The count is the line number of the span's end position minus that of its
					// start, plus one, so a span inside a single line gives 1. Unlike
					// LinesInResult, it is recomputed on every read.
					int result = _owner.LineInOrigin(this.InOrigin.Next) - _owner.LineInOrigin(this.InOrigin.Start) + 1;
					return result;
				}
			}

			/// <summary>
			///		获取该实例所表示的改变范围内，应用改变之后的字串的所占区域横跨的行数。
			/// </summary>
			public int LinesInResult
			{
				get
				{
					if(this._new_range_lines < 0)
						this._new_range_lines = this.InResult.CountLine(this._owner.Text);
					return this._new_range_lines;
				}
			}

			/// <summary>
			///		获取该实例中所表示的、翻译前（修改前）文本串中的索引区域。
			/// </summary>
			public abstract IndexRange InOrigin { get; }

			/// <summary>
			///		获取该实例中所表示的、翻译后（修改后）文本串中的索引区域。
			/// </summary>
			public abstract IndexRange InResult { get; }

			/// <summary>
			///		判断值类型是否相等。
			/// </summary>
			/// <param name="other">另一个对象。</param>
			/// <returns>如果相等，则返回 true，否则返回 false。</returns>
			public sealed override bool Equals(ChangedRange other)
			{
				if(other == null)
					return false;
				if(ReferenceEquals(this, other))
					return true;

				bool result = this.InOrigin == other.InOrigin &&
					this.InOrigin == other.InOrigin &&
					this.AllChanges == other.AllChanges;
				return result;
			}

			/// <summary>
			///		返回该类型实例的哈希代码。
			/// </summary>
			public sealed override int GetHashCode()
			{
				int result = this.InOrigin.GetHashCode() ^
					this.InOrigin.GetHashCode() ^
					this.AllChanges.GetHashCode();
				return result;
			}

			/// <summary>
			///		返回该实例对象的文本表示形式。
			/// </summary>
			/// <returns>一个表示该实例对象表示的范围、以及其原字符串及修改后字符串的文本表达形式的字符串。</returns>
			public sealed override string ToString()
			{
				// Carriage returns and line feeds are escaped so that each change prints on one
				// line as [old] > [new].
				string result = String.Concat("[",
					this.TextInOrigin.Replace("\r", "\\r").Replace("\n", "\\n"),
					"] > [",
					this.TextInResult.Replace("\r", "\\r").Replace("\n", "\\n"),
					"]");
				return result;
			}
		}
	}
}
