/*
 * Edits a list of colouring rules: the list box shows the rules, and the controls below edit the
 * selected one in place. Selecting a rule loads its pattern, regex flag, text flag and colour into
 * the controls. Each control change then writes back into that rule and refreshes its line in the
 * list. Item takes the given rules, without nulls, into its own list and gives back an array of
 * the current ones.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Text;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Edits the list of colouring rules of a ColoringTextBox: each rule's pattern, colour and
	/// whether it colours the text or the background; rules can be added and removed.
	/// </summary>
	public sealed class ColoringArgsDialog: SelectForm, ISelectionWindow<IEnumerable<ColoringTextBox.ColoringArgs>> {
		private readonly ListBox _listBox = new ListBox { Dock = DockStyle.Fill, TabIndex = 0 };
		private readonly TextBox _pattern = new TextBox { Dock = DockStyle.Fill, TabIndex = 1 };
		private readonly CheckBox _regex = new CheckBox { Text = "REGEX", AutoSize = true };
		private readonly CheckBox _forText = new CheckBox { Text = "TEXT", AutoSize = true };
		private readonly Button _color = new Button { Text = "COLOR", AutoSize = true };
		private List<ColoringTextBox.ColoringArgs> _items = new List<ColoringTextBox.ColoringArgs>();

		public ColoringArgsDialog() {
			var edit = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 60 };
			var add = new Button { Text = "ADD", AutoSize = true };
			var remove = new Button { Text = "REMOVE", AutoSize = true };
			_pattern.Width = 200;
			edit.Controls.AddRange(new Control[] { _pattern, _regex, _forText, _color, add, remove });
			this.Controls.Add(_listBox);
			this.Controls.Add(edit);
			this.Controls.SetChildIndex(edit, 0);
			// The list box goes to index 0 so it is docked last and fills the space the bottom
			// edit panel leaves.
			this.Controls.SetChildIndex(_listBox, 0);

			_listBox.SelectedIndexChanged += (_, __) => ShowSelected();
			// Both the pattern and the REGEX box rebuild the rule's search arguments from the
			// current text and flags.
			_pattern.TextChanged += (_, __) => EditSelected(arg => arg.Args = StringSearchArgs.FromPattern(_pattern.Text, Option(arg)));
			_regex.CheckedChanged += (_, __) => EditSelected(arg => arg.Args = StringSearchArgs.FromPattern(_pattern.Text, Option(arg)));
			_forText.CheckedChanged += (_, __) => EditSelected(arg => arg.ForText = _forText.Checked);
			// Cancelling the colour dialog gives back the rule's current colour, leaving it
			// unchanged.
			_color.Click += (_, __) => EditSelected(arg => arg.Color = WindowForms.ColorBrowser().ShowDialogSelectOrDefault(arg.Color, arg.Color, this));
			add.Click += (_, __) => {
				_items.Add(new ColoringTextBox.ColoringArgs());
				ShowItems(_items.Count - 1);
			};
			remove.Click += (_, __) => {
				var index = _listBox.SelectedIndex;
				if(index < 0) return;
				_items.RemoveAt(index);
				// Selects the same index, or the new last one: removing index 2 of 3 selects 1,
				// and emptying the list gives -1, no selection.
				ShowItems(Math.Min(index, _items.Count - 1));
			};
		}

		public IEnumerable<ColoringTextBox.ColoringArgs> Item {
			get {
				return _items.ToArray();
			}
			set {
				_items = (value ?? Enumerable.Empty<ColoringTextBox.ColoringArgs>()).Where(arg => arg != null).ToList();
				ShowItems(_items.Count > 0 ? 0 : -1);
			}
		}

		/// <summary>
		/// Shows the dialog with the given rules; the edited rules come back on OK, defaultResultItem
		/// otherwise.
		/// </summary>
		public IEnumerable<ColoringTextBox.ColoringArgs> ShowDialogSelectOrDefault(IEnumerable<ColoringTextBox.ColoringArgs> initialItem,
			IEnumerable<ColoringTextBox.ColoringArgs> defaultResultItem = null, IWin32Window parentWindow = null) {
			return DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(this, initialItem, defaultResultItem, parentWindow);
		}

		private StringSearchOptions Option(ColoringTextBox.ColoringArgs arg) {
			// Keeps the rule's other flags but clears Literal, then sets Literal again unless
			// REGEX is checked, so an unchecked box marks the pattern Literal.
			var option = arg.Args == null ? StringSearchOptions.None : arg.Args.Option & ~StringSearchOptions.Literal;
			return _regex.Checked ? option : option | StringSearchOptions.Literal;
		}

		private void ShowItems(int selected) {
			_listBox.Items.Clear();
			_listBox.Items.AddRange(_items.Cast<object>().ToArray());
			// Setting SelectedIndex raises SelectedIndexChanged, which loads the chosen rule into
			// the controls.
			_listBox.SelectedIndex = selected;
		}

		/// <summary>
		/// True while ShowSelected fills the controls, so their change events do not write those
		/// values back into the rule.
		/// </summary>
		private bool _showing;

		private void ShowSelected() {
			var index = _listBox.SelectedIndex;
			if(index < 0) return;
			var arg = _items[index];
			_showing = true;
			_pattern.Text = arg.Args == null ? "" : arg.Args.Pattern;
			_regex.Checked = arg.Args != null && arg.Args.Option.UseRegex();
			_forText.Checked = arg.ForText;
			_color.BackColor = arg.Color;
			_showing = false;
		}

		private void EditSelected(Action<ColoringTextBox.ColoringArgs> edit) {
			var index = _listBox.SelectedIndex;
			if(_showing || index < 0) return;
			edit(_items[index]);
			_color.BackColor = _items[index].Color;
			// Reassigning the entry makes the list box redraw that rule's text after the edit.
			_listBox.Items[index] = _items[index];
		}

		protected override string ItemName { get { return "Coloring"; } }

		protected override void ValidateSelection() { }

		protected override bool ValidSelectedItem { get { return true; } }
	}
}
