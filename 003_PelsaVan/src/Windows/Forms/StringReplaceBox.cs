/*
 * Runs search and replace over a text editor. SearchArgsBox turns its check boxes into
 * StringSearchOptions, StringEditBox gives the replacement, and each button hands both to a
 * TextMacroRecorder. SetEditor must be called before the buttons do anything, because Search and
 * Replace return early while no recorder is set. The combo box of line tags picks the line
 * function that the edit box's text tag reads from. EditDialog wraps the box in a window that
 * hides instead of closing, both on a user close and on Cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// Search and replace over a text editor: a search box, an edit box and the buttons that
	/// search or replace through the editor's TextMacroRecorder.
	/// </summary>
	public class StringReplaceBox : UserControl
	{
		/// <summary>Edits a search: its pattern and options.</summary>
		public class SearchArgsBox : UserControl
		{
			private readonly TextBox _pattern = new TextBox { Dock = DockStyle.Fill, TabIndex = 0 };
			private readonly FlowLayoutPanel _options = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 26 };
			private readonly CheckBox _regex = new CheckBox { Text = "REGEX", AutoSize = true };
			private readonly CheckBox _case = new CheckBox { Text = "A a", AutoSize = true };
			private readonly CheckBox _multi = new CheckBox { Text = "^ $", AutoSize = true };
			private readonly CheckBox _word = new CheckBox { Text = "WORD TO WORD", AutoSize = true };
			private readonly CheckBox _backward = new CheckBox { Text = "BACKWARD", AutoSize = true };

			public SearchArgsBox()
			{
				Height = 50;
				_options.Controls.AddRange(new Control[] { _regex, _case, _multi, _word, _backward });
				Controls.Add(_pattern);
				Controls.Add(_options);
			}

			/// <summary>Options always added to the search, such as EachLine.</summary>
			public StringSearchOptions FixedOptions { get; set; }

			public void SetPattern(string pattern)
			{
				_pattern.Text = pattern ?? "";
			}

			public void SetArguments(StringSearchArgs args)
			{
				if (args == null) return;
				_pattern.Text = args.Pattern ?? "";
				_regex.Checked = args.Option.UseRegex();
				// The "A a" box means case-sensitive, so it is checked only when IgnoreCase is
				// absent; GetArguments turns it back the other way.
				_case.Checked = (args.Option & StringSearchOptions.IgnoreCase) == 0;
				_multi.Checked = (args.Option & StringSearchOptions.MultiLine) != 0;
				_word.Checked = (args.Option & StringSearchOptions.AsWord) != 0;
				_backward.Checked = (args.Option & StringSearchOptions.Backward) != 0;
			}

			public StringSearchArgs GetArguments()
			{
				// Every search starts from FixedOptions, which is EachLine when the box was made
				// with strict line search, and the boxes add to it.
				var option = FixedOptions;
				// An unchecked REGEX box makes the pattern literal.
				if (!_regex.Checked) option |= StringSearchOptions.Literal;
				if (!_case.Checked) option |= StringSearchOptions.IgnoreCase;
				if (_multi.Checked) option |= StringSearchOptions.MultiLine;
				if (_word.Checked) option |= StringSearchOptions.AsWord;
				if (_backward.Checked) option |= StringSearchOptions.Backward;
				return StringSearchArgs.FromPattern(_pattern.Text, option);
			}
		}

		/// <summary>The window holding a StringReplaceBox; closing it only hides it.</summary>
		public class EditDialog : Form
		{
			private readonly StringReplaceBox _box;

			internal EditDialog(StringReplaceBox box)
			{
				_box = box;
				Text = "Replace";
				ClientSize = new System.Drawing.Size(420, 170);
				FormBorderStyle = FormBorderStyle.SizableToolWindow;
				box.Dock = DockStyle.Fill;
				Controls.Add(box);
				box.Closing += Hide;
			}

			public StringReplaceBox ReplaceBox { get { return _box; } }

			protected override void OnFormClosing(FormClosingEventArgs e)
			{
				// Only a close by the user is cancelled and turned into a hide, so the box and its
				// recorder stay alive to be shown again. Closes for other reasons, such as the
				// application exiting, go through.
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					Hide();
				}
				base.OnFormClosing(e);
			}
		}

		private readonly SearchArgsBox _search = new SearchArgsBox { Dock = DockStyle.Top };
		private readonly StringEditBox _edit = new StringEditBox { Dock = DockStyle.Top };
		private readonly ComboBox _tags = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
		private readonly FlowLayoutPanel _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 30 };
		private TextMacroRecorder _recorder;
		private Action<StringSearchArgs, StringEditArgs> _found;

		/// <summary>Creates the box with the line tags the text tag can read from.</summary>
		public StringReplaceBox(bool strictEachLineSearch, IEnumerable<KeyValuePair<string, Func<int, string>>> lineTags)
		{
			if (strictEachLineSearch) _search.FixedOptions = StringSearchOptions.EachLine;
			var tags = (lineTags ?? Enumerable.Empty<KeyValuePair<string, Func<int, string>>>()).ToArray();
			foreach (var tag in tags) _tags.Items.Add(tag.Key);
			// The handler indexes the captured tags array by SelectedIndex, which works because
			// the combo items were added in the same order. The text tag ignores its first
			// argument and passes the line index to the chosen function.
			_tags.SelectedIndexChanged += (_, __) =>
			{
				var line = tags[_tags.SelectedIndex].Value;
				_edit.TextTag = StringEditArgs.TextTag((index, lineIndex) => line(lineIndex));
			};
			// Setting the index from -1 to 0 fires the handler, so the edit box has a text tag
			// from the start. With no tags, TextTag stays unset.
			if (tags.Length > 0) _tags.SelectedIndex = 0;

			AddButton("SearchNext", () => Search(StringSearchPlaces.AfterSelection | StringSearchPlaces.FirstFound));
			AddButton("ReplaceNext", () => Replace(StringSearchPlaces.AfterSelection | StringSearchPlaces.FirstFound));
			// The next buttons search after the selection with FirstFound, while ReplaceAll passes
			// Origin alone.
			AddButton("ReplaceAll", () => Replace(StringSearchPlaces.Origin));
			AddButton("Cancel", () => { if (Closing != null) Closing(); });

			// Docked controls added last are laid out first on their edge. Adding them in this
			// order puts the search box at the very top, then the edit box, then the tag list,
			// with the buttons at the bottom.
			Controls.Add(_buttons);
			Controls.Add(_tags);
			Controls.Add(_edit);
			Controls.Add(_search);
		}

		/// <summary>Raised by the Cancel button.</summary>
		public event Action Closing;

		public SearchArgsBox SearchBox { get { return _search; } }

		public StringEditBox EditBox { get { return _edit; } }

		/// <summary>
		/// Sets the editor the box works on and returns the recorder that writes its edits as a
		/// macro while record is on. found is called with each search made, and with the
		/// replacement when one is made.
		/// </summary>
		public TextMacroRecorder SetEditor(TextEditor editor, Action<StringSearchArgs, StringEditArgs> found, ValueWatcher<bool> record)
		{
			// Each call builds a new recorder, and the buttons use only the latest one.
			_recorder = new TextMacroRecorder(editor, record);
			_found = found;
			return _recorder;
		}

		/// <summary>Creates a replace window over a new box.</summary>
		public static EditDialog Dialog(bool strictEachLineSearch, IEnumerable<KeyValuePair<string, Func<int, string>>> lineTags)
		{
			return new EditDialog(new StringReplaceBox(strictEachLineSearch, lineTags));
		}

		private void AddButton(string text, Action action)
		{
			var button = new Button { Text = text, AutoSize = true };
			button.Click += (_, __) => action();
			_buttons.Controls.Add(button);
		}

		private void Search(StringSearchPlaces place)
		{
			if (_recorder == null) return;
			var search = _search.GetArguments();
			// found receives each search with a null replacement before the recorder selects.
			if (_found != null) _found(search, null);
			_recorder.Select(place, search);
		}

		private void Replace(StringSearchPlaces place)
		{
			if (_recorder == null) return;
			var search = _search.GetArguments();
			// UseAllTags lets the replacement pattern use every tag kind that the edit box
			// supplies.
			var edit = _edit.GetArguments(StringEditOptions.UseAllTags);
			if (_found != null) _found(search, edit);
			_recorder.InvokeReplace(place, search, edit);
		}
	}
}
