/*
 * Dialog that shows one button per non-blank string in a grid and hands back the clicked string
 * through Item. The constructor needs at least two such strings, sizes the grid from BitLogic.Sqrt
 * of the count and puts the cancel button in the last cell. Each button sets the value and closes
 * with OK. UseStrictSelection hides cancel, and callers read DialogResult: None after showing, OK
 * on a pick, Cancel on cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
namespace PelsaVan.Windows.Forms {
	public sealed class SelectValueForm: DialogFormCore, ISelectionWindow<string> {
		private readonly Button[] _buttons;
		public string Item {
			get {
				return _value;
			}
			// Highlights every button whose text equals the new value and resets all others; the
			// first button starts selected.
			set {
				_value = value;
				foreach(var item in _buttons) {
					if(item.Text == value)
						item.BackColor = Color.LightSkyBlue;
					else
						item.BackColor = SystemColors.Control;
				}
			}
		}
		string _value;

		public SelectValueForm(IEnumerable<string> values) {
			Checker.ArgumentNotNull(values);
			// Null, empty and whitespace-only strings get no button, and duplicate strings each
			// get their own.
			_buttons = values.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v =>
				new Button {
					Dock = DockStyle.Fill,
					Text = v,
				}).ToArray();
			// Counted after blanks are dropped, so at least two usable values are needed.
			Checker.ArgumentTrue(_buttons.Length >= 2);
			Item = _buttons[0].Text;

			// Columns are at least 2. Rows are the count divided by the columns plus one when the
			// grid would be full, which leaves a cell after the last value button; e.g. 3 values
			// in 2 columns give 3/2 = 1 row, 1*2 <= 3 adds a second, and the 2x2 grid holds three
			// buttons and cancel.
			var max = (int)Math.Max(2, BitLogic.Sqrt(_buttons.Length + 1));
			_row_count = Math.Max(1, _buttons.Length / max);
			if(_row_count * max <= _buttons.Length)
				_row_count++;
			InitializeComponent();

			_tableLayoutPanel0.ColumnCount = max;
			_tableLayoutPanel0.RowCount = _row_count;
			for(int i = 0; i < max; i++)
				_tableLayoutPanel0.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			for(int i = 0; i < _row_count; i++)
				_tableLayoutPanel0.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			_tableLayoutPanel0.Controls.Add(_button_cansel, max - 1, _row_count - 1);
			int row = 0, cln = 0;
			foreach(var button in _buttons) {
				_tableLayoutPanel0.Controls.Add(button, cln, row);
				if(++cln >= max) {
					cln = 0;
					row++;
				}
				// The handler captures tmp to read the clicked button's own text, and sets _value
				// directly rather than through Item.
				var tmp = button;
				tmp.BackColor = SystemColors.Control;
				tmp.Click += (_, __) => {
					this._value = tmp.Text;
					this.DialogResult = System.Windows.Forms.DialogResult.OK;
					this.Close();
				};
			}

			// Replaced by None in OnShown, so Retry is only seen before the dialog appears.
			this.DialogResult = System.Windows.Forms.DialogResult.Retry;
			// Width grows with the row count and height with the column count, 120 and 45 pixels
			// each; e.g. 2 rows and 2 columns give 240x90.
			this.ClientSize = new Size(_row_count * 120, max * 45);
			_panel_move = new OnScreenAero(this.PanelForm);
			_panel_move.SetEvent(this._tableLayoutPanel0);
		}

		public bool UseStrictSelection {
			get {
				return !this._button_cansel.Visible;
			}
			set {
				this._button_cansel.Visible = !value;
				// When the value buttons exactly fill every row but the last, that row held only
				// cancel and is dropped while cancel is hidden; e.g. 4 buttons in 2 columns use 3
				// rows, 2*(3-1) = 4, so strict selection leaves 2 rows.
				if(this._tableLayoutPanel0.ColumnCount * (this._row_count - 1) == this._buttons.Length)
					this._tableLayoutPanel0.RowCount = this._row_count - (value ? 1 : 0);
			}
		}

		protected override void OnShown(EventArgs e) {
			// Clears the construction-time Retry, so the result reflects only what happens while
			// the dialog is open.
			this.DialogResult = System.Windows.Forms.DialogResult.None;
			this.Focus();
			base.OnShown(e);
		}

		private void _button_cansel_Click(object sender, EventArgs e) {
			this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Close();
		}
		int _row_count;
		OnScreenMove _panel_move;
		System.Windows.Forms.DialogResult ISelectionWindow.DialogResult {
			get {
				return DialogResult;
			}
		}

		private System.ComponentModel.IContainer components = null;
		internal System.Windows.Forms.TableLayoutPanel _tableLayoutPanel0;
		private System.Windows.Forms.Button _button_cansel;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this._tableLayoutPanel0 = new System.Windows.Forms.TableLayoutPanel();
			this._button_cansel = new System.Windows.Forms.Button();
			this._tableLayoutPanel0.SuspendLayout();
			this.SuspendLayout();
			// 
			// _tableLayoutPanel0
			// 
			this._tableLayoutPanel0.ColumnCount = 1;
			this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel0.Controls.Add(this._button_cansel, 0, 0);
			this._tableLayoutPanel0.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel0.Location = new System.Drawing.Point(0, 0);
			this._tableLayoutPanel0.Name = "_tableLayoutPanel0";
			this._tableLayoutPanel0.RowCount = 1;
			this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel0.Size = new System.Drawing.Size(384, 406);
			this._tableLayoutPanel0.TabIndex = 0;
			// 
			// _button_cansel
			// 
			this._button_cansel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._button_cansel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._button_cansel.Location = new System.Drawing.Point(3, 3);
			this._button_cansel.Name = "_button_cansel";
			this._button_cansel.Size = new System.Drawing.Size(378, 400);
			this._button_cansel.TabIndex = 1;
			this._button_cansel.Text = "Cansel";
			this._button_cansel.UseVisualStyleBackColor = true;
			this._button_cansel.Click += new System.EventHandler(this._button_cansel_Click);
			// 
			// SelectValueForm
			// 
			this.CancelButton = this._button_cansel;
			this.ClientSize = new System.Drawing.Size(384, 406);
			this.Controls.Add(this._tableLayoutPanel0);
			this.Name = "SelectValueForm";
			this._tableLayoutPanel0.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion
	}
}
