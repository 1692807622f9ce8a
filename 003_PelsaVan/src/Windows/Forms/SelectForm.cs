/*
 * Adds an OK and Cancel bar to a dialog and lets derived forms supply the item name, the reading
 * of the selection and its check. Enter and Esc reach the buttons through AcceptButton and
 * CancelButton. The title is filled in on load only when none was set.
 */
using System;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Base of the selection dialogs: OK takes the selection through ValidateSelection and closes
	/// with OK; with UseStrictSelection it closes only when ValidSelectedItem is true. Cancel closes
	/// with Cancel.
	/// </summary>
	public abstract class SelectForm: DialogFormCore, ISelectionWindow {
		protected SelectForm() {
			InitializeComponent();
		}

		/// <summary>選択する項目の名前を取得します。タイトルに使われます。</summary>
		protected abstract string ItemName { get; }

		/// <summary>画面の状態から選択した項目を取り込みます。</summary>
		protected abstract void ValidateSelection();

		/// <summary>取り込んだ項目が有効かを取得します。</summary>
		protected abstract bool ValidSelectedItem { get; }

		public bool UseStrictSelection { get; set; } = true;

		System.Windows.Forms.DialogResult ISelectionWindow.DialogResult {
			get {
				return DialogResult;
			}
		}

		protected override void OnLoad(EventArgs e) {
			if(string.IsNullOrEmpty(Text))
				Text = "Select " + ItemName;
			base.OnLoad(e);
		}

		private void _button_ok_Click(object sender, EventArgs e) {
			ValidateSelection();
			// With strict selection an invalid item keeps the dialog open and leaves its
			// DialogResult unchanged.
			if(UseStrictSelection && !ValidSelectedItem)
				return;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		private void _button_cansel_Click(object sender, EventArgs e) {
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}

		private System.Windows.Forms.FlowLayoutPanel _flowLayoutPanel_buttons;
		private System.Windows.Forms.Button _button_ok;
		private System.Windows.Forms.Button _button_cansel;

		/// <summary>
		/// Cancel is added first because the right-to-left flow puts the first control at the right
		/// edge, with OK to its left.
		/// </summary>
		private void InitializeComponent() {
			this._flowLayoutPanel_buttons = new System.Windows.Forms.FlowLayoutPanel();
			this._button_ok = new System.Windows.Forms.Button();
			this._button_cansel = new System.Windows.Forms.Button();
			this._flowLayoutPanel_buttons.SuspendLayout();
			this.SuspendLayout();
			// 
			// _flowLayoutPanel_buttons
			// 
			this._flowLayoutPanel_buttons.Controls.Add(this._button_cansel);
			this._flowLayoutPanel_buttons.Controls.Add(this._button_ok);
			this._flowLayoutPanel_buttons.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._flowLayoutPanel_buttons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this._flowLayoutPanel_buttons.Name = "_flowLayoutPanel_buttons";
			this._flowLayoutPanel_buttons.Size = new System.Drawing.Size(384, 30);
			this._flowLayoutPanel_buttons.TabIndex = 10;
			// 
			// _button_ok
			// 
			this._button_ok.Name = "_button_ok";
			this._button_ok.Size = new System.Drawing.Size(75, 23);
			this._button_ok.TabIndex = 11;
			this._button_ok.Text = "OK";
			this._button_ok.UseVisualStyleBackColor = true;
			this._button_ok.Click += new System.EventHandler(this._button_ok_Click);
			// 
			// _button_cansel
			// 
			this._button_cansel.Name = "_button_cansel";
			this._button_cansel.Size = new System.Drawing.Size(75, 23);
			this._button_cansel.TabIndex = 12;
			this._button_cansel.Text = "Cansel";
			this._button_cansel.UseVisualStyleBackColor = true;
			this._button_cansel.Click += new System.EventHandler(this._button_cansel_Click);
			// 
			// SelectForm
			// 
			this.AcceptButton = this._button_ok;
			this.CancelButton = this._button_cansel;
			this.Controls.Add(this._flowLayoutPanel_buttons);
			this.Name = "SelectForm";
			this.Text = "";
			this._flowLayoutPanel_buttons.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
