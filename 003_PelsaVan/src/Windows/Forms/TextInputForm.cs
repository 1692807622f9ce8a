/*
 * Collects a string for SelectForm through a TextBox. In multi-line mode the box fills the form
 * and accepts Enter; otherwise it is one line docked at the top. Setting Item fills the box, and
 * ValidateSelection copies the box text back into _value, which ValidSelectedItem accepts once it
 * is non-null.
 */
using System;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Asks for a text, on one line or on several.
	/// </summary>
	public sealed class TextInputForm: SelectForm, ISelectionWindow<string> {
		private readonly TextBox _textBox;
		private string _value;

		public TextInputForm(bool multiLine) {
			_textBox = new TextBox {
				Dock = multiLine ? DockStyle.Fill : DockStyle.Top,
				Multiline = multiLine,
				AcceptsReturn = multiLine,
				ScrollBars = multiLine ? ScrollBars.Both : ScrollBars.None,
				WordWrap = false,
				TabIndex = 0,
			};
			this.Controls.Add(_textBox);
			this.Controls.SetChildIndex(_textBox, 0);
			this.ClientSize = multiLine ? new System.Drawing.Size(384, 240) : new System.Drawing.Size(300, 60);
		}

		public string Item {
			get {
				return _value;
			}
			set {
				_value = value;
				// A null Item shows an empty box but keeps _value null until ValidateSelection
				// reads the text.
				_textBox.Text = value ?? "";
			}
		}

		protected override string ItemName { get { return "Text"; } }

		protected override void ValidateSelection() {
			_value = _textBox.Text;
		}

		protected override bool ValidSelectedItem { get { return _value != null; } }
	}
}
