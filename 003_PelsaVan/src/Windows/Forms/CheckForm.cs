/*
 * Shows read-only scrolling text and reports through Item whether it was accepted.
 * ValidateSelection sets the value true, and OnFormClosed clears it unless DialogResult is OK, so
 * true survives only an OK close.
 */
using System;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Shows a text and asks for OK: Item is true only when the dialog closed with OK.
	/// </summary>
	public sealed class CheckForm: SelectForm, ISelectionWindow<bool> {
		private readonly TextBox _textBox;
		private bool _value;

		public CheckForm(string checkString) {
			_textBox = new TextBox {
				Dock = DockStyle.Fill,
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Vertical,
				Text = checkString ?? "",
				TabStop = false,
			};
			this.Controls.Add(_textBox);
			// Index 0 docks the filling text box last, so it takes only the space the form's other
			// docked controls leave.
			this.Controls.SetChildIndex(_textBox, 0);
			this.ClientSize = new System.Drawing.Size(300, 120);
		}

		public bool Item {
			get {
				return _value;
			}
			set {
				_value = value;
			}
		}

		protected override string ItemName { get { return "OK ?"; } }

		protected override void ValidateSelection() {
			_value = true;
		}

		protected override bool ValidSelectedItem { get { return _value; } }

		protected override void OnFormClosed(FormClosedEventArgs e) {
			if(this.DialogResult != System.Windows.Forms.DialogResult.OK)
				_value = false;
			base.OnFormClosed(e);
		}
	}
}
