/*
 * Adapts a WinForms TextBoxBase to the TextEditor core. Reads come directly from the control, and
 * writes set its text and selection inside InvokeFreezing. A RichTextBox uses "\n" as its newline
 * and other boxes use "\r\n", so incoming text is converted for rich text boxes. With setSync,
 * each TextChanged turns on a 1 ms timer whose tick calls ValuesChanged, so changes made before
 * the tick lead to a single call.
 */
using System;
using System.Windows.Forms;
using PelsaVan.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	public abstract class TextEditorBox : TextEditor.Core
	{
		private readonly TextBoxBase _base;
		private readonly string _new_line;

		protected override void SetValuesImpl(StringChangedRanges changedText, IndexRange selection)
		{
			_base.InvokeFreezing(() =>
			{
				if (changedText != null)
					_base.Text = _new_line == "\n" ? changedText.Text.Replace("\r\n", "\n") : changedText.Text;
				// The selection is applied only when it lies inside the new text. For example,
				// with 5 characters a selection starting at 3 with length 4 would end at 7, so it
				// is skipped.
				if (selection.IsValid)
					if (IndexRange.FromLength((changedText != null ? changedText.Text : _base.Text).Length).Contains(selection))
						_base.Select(selection.Start, selection.Length);
			});
		}

		public TextBoxBase CompositeBase { get { return _base; } }

		protected TextEditorBox(TextBoxBase @base, bool setSync = true)
		{
			Checker.ArgumentNotNull(@base);
			_base = @base;
			_new_line = _base is RichTextBox ? "\n" : "\r\n";
			if (setSync)
			{
				var timer = new Timer { Enabled = false, Interval = 1 };
				// The timer turns itself off first, so each time it is turned on it produces
				// exactly one tick.
				timer.Tick += (_, __) => { timer.Enabled = false; ValuesChanged(); };
				// When Sync is false, text changes do not turn the timer on, and ValuesChanged is
				// not called.
				_base.TextChanged += (_, __) => { if (Sync) timer.Enabled = true; };
			}
		}

		protected sealed override string NewLineImpl() { return _new_line; }
		protected sealed override string GetTextImpl() { return _base.Text; }
		protected sealed override int GetTextLengthImpl() { return _base.TextLength; }
		protected sealed override IndexRange GetSelectionImpl()
		{
			return new IndexRange(_base.SelectionStart, _base.SelectionLength);
		}

		public override string ToString()
		{
			return _base.ToString();
		}
	}
	public class TextEditorBox<TBase> : TextEditorBox, IComposite<TBase> where TBase : TextBoxBase
	{
		public TextEditorBox(TBase @base, bool setSync = true) : base(@base, setSync) { }

		/// <summary>
		/// Hides the base property and returns the control typed as TBase.
		/// </summary>
		public new TBase CompositeBase { get { return base.CompositeBase as TBase; } }
	}
}
