using System;
using System.Linq;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// An editor over another that, while KeepLine is on, keeps the number of lines: a changed
	/// range that adds or removes line breaks is put back to its original text.
	/// </summary>
	public class TextLineKeeper : TextEditor.Composite
	{
		public TextLineKeeper(TextEditor @base)
			: base(@base)
		{
		}

		/// <summary>行数を保つかを取得または設定します。</summary>
		public bool KeepLine { get; set; }

		protected override void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection)
		{
			if (changedText == null || !KeepLine) return;

			var correct = changedText.Correct(range => LineBreaks(range.TextInOrigin) == LineBreaks(range.TextInResult) ? null : range.TextInOrigin);
			// A change with a range put back, or with a range holding a line break or its "\r", is
			// handed on as one range per line (each line of the origin replaced by its new text), so a
			// check after this one never sees a line break in a range; a typed or deleted line break
			// put back then leaves no range at all, the empty change the history expects.
			if (!ReferenceEquals(correct, changedText) || correct.Ranges.Any(range => LineBreaks(range.TextInResult) > 0 || range.TextInResult.Contains('\r')))
			{
				var lines = correct.Text.Split('\n');
				var edit = StringEditArgs.FromPattern(@"\#0", StringEditOptions.TextTag | StringEditOptions.NoSearchTag);
				edit.TextTagFunction = StringEditArgs.TextTag((_, line) => lines[line].TrimEnd('\r'));
				correct = new StringChangedRanges(StringSource.FromOrigin(changedText.Origin),
					StringSearchArgs.FromPattern(@"^[^\r\n]*", StringSearchOptions.UseRegex | StringSearchOptions.MultiLine), edit, default(IndexRange));
			}
			if (ReferenceEquals(correct, changedText)) return;

			CorrectSelection(correct, ref selection);
			changedText = correct;
		}

		/// <summary>選択範囲を修正後の文字列の中に収めます。</summary>
		protected void CorrectSelection(StringChangedRanges changedText, ref IndexRange selection)
		{
			if (changedText == null || !selection.IsValid) return;
			var length = changedText.Text.Length;
			var start = Math.Min(selection.Start, length);
			selection = new IndexRange(start, Math.Min(selection.Length, length - start));
		}

		private static int LineBreaks(string text)
		{
			return text == null ? 0 : text.Count(c => c == '\n');
		}
	}
}
