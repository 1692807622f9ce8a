/*
 * Lets the user pick a colour on four 0 to 255 spinners for alpha, red, green and blue, or by a
 * known colour name that fills the spinners. Each spinner change repaints an opaque sample. The
 * spinners' colour is copied into Item only when ValidateSelection runs, while setting Item sets
 * both the value and the spinners.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Picks a colour by its alpha, red, green and blue values, or from the named colours; a
	/// sample shows the colour being made.
	/// </summary>
	public sealed class ColorBrowserForm: SelectForm, ISelectionWindow<Color> {
		private readonly NumericUpDown[] _argb;
		private readonly ComboBox _comboBox_named;
		private readonly Panel _panel_sample;
		private Color _value;

		public ColorBrowserForm() {
			var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 6 };
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60));
			table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
			// Each letter of "ARGB" becomes one row, so the spinners sit in rows and tab stops 0
			// to 3 in that order, each starting at 255.
			_argb = "ARGB".Select((name, i) => {
				var number = new NumericUpDown { Minimum = 0, Maximum = 255, Value = 255, Dock = DockStyle.Fill, TabIndex = i };
				number.ValueChanged += (_, __) => ShowSample();
				table.Controls.Add(new Label { Text = name.ToString(), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight }, 0, i);
				table.Controls.Add(number, 1, i);
				return number;
			}).ToArray();
			_comboBox_named = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, TabIndex = 4 };
			_comboBox_named.Items.AddRange(Enum.GetNames(typeof(KnownColor)).Cast<object>().ToArray());
			_comboBox_named.SelectedIndexChanged += (_, __) => {
				// Picking "Red" loads alpha 255, red 255, green 0 and blue 0 into the spinners
				// through SetColor.
				if(_comboBox_named.SelectedItem != null)
					SetColor(Color.FromName((string)_comboBox_named.SelectedItem));
			};
			table.Controls.Add(new Label { Text = "Name", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleRight }, 0, 4);
			table.Controls.Add(_comboBox_named, 1, 4);
			_panel_sample = new Panel { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
			table.SetColumnSpan(_panel_sample, 2);
			table.Controls.Add(_panel_sample, 0, 5);
			this.Controls.Add(table);
			this.Controls.SetChildIndex(table, 0);
			this.ClientSize = new Size(250, 220);
			SetColor(Color.Black);
			_value = Color.Black;
		}

		public Color Item {
			get {
				return _value;
			}
			set {
				_value = value;
				SetColor(value);
			}
		}

		private Color Current {
			get {
				return Color.FromArgb((int)_argb[0].Value, (int)_argb[1].Value, (int)_argb[2].Value, (int)_argb[3].Value);
			}
		}

		private void SetColor(Color color) {
			_argb[0].Value = color.A;
			_argb[1].Value = color.R;
			_argb[2].Value = color.G;
			_argb[3].Value = color.B;
			ShowSample();
		}

		private void ShowSample() {
			// Alpha is forced to 255 so the sample shows the colour opaque; spinner values of 128,
			// 0, 0, 255 paint solid blue.
			if(_panel_sample != null)
				_panel_sample.BackColor = Color.FromArgb(255, Current);
		}

		protected override string ItemName { get { return "Color"; } }

		protected override void ValidateSelection() {
			_value = Current;
		}

		/// <summary>
		/// Each spinner holds 0 to 255, so any combination makes a valid colour.
		/// </summary>
		protected override bool ValidSelectedItem { get { return true; } }
	}
}
