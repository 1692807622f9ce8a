/*
 * Keeps text and selection in memory, with no control behind them. Text starts empty and the
 * selection starts invalid; a null change or an invalid selection leaves the stored value as it
 * is.
 */
using PelsaVan.Text;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms
{
	public class TextEditorCache : TextEditor.Core
	{
		private string _text = "";
		private IndexRange _selection = IndexRange.Invalid;

		public TextEditorCache() { }

		protected override void SetValuesImpl(StringChangedRanges changedText, IndexRange selection)
		{
			if (changedText != null) _text = changedText.Text;
			if (selection.IsValid) _selection = selection;
		}
		protected override string GetTextImpl()
		{
			return _text;
		}
		protected override IndexRange GetSelectionImpl()
		{
			return _selection;
		}
	}
}
