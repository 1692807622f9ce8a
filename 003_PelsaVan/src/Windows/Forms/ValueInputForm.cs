using System;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Asks for a number between min and max with the given decimal places. A sync value follows
	/// the number while it is edited.
	/// </summary>
	public sealed class ValueInputForm: SelectForm, ISelectionWindow<decimal> {
		private readonly NumericUpDown _numericUpDown;
		private readonly ValueWatcher<decimal> _sync;
		private decimal _value;

		public ValueInputForm(decimal min, decimal max, int decimalPlace, ValueWatcher<decimal> sync) {
			_sync = sync;
			_numericUpDown = new NumericUpDown {
				Dock = DockStyle.Top,
				DecimalPlaces = decimalPlace,
				Minimum = min,
				Maximum = max,
				// One step is one unit of the last decimal place.
				Increment = (decimal)Math.Pow(10, -decimalPlace),
				TabIndex = 0,
			};
			_numericUpDown.ValueChanged += (_, __) => {
				if(_sync != null)
					_sync.Value = _numericUpDown.Value;
			};
			this.Controls.Add(_numericUpDown);
			this.Controls.SetChildIndex(_numericUpDown, 0);
			this.ClientSize = new System.Drawing.Size(250, 60);
			_value = _numericUpDown.Value;
		}

		/// <summary>入力した値を取得または設定します。範囲外の値は範囲に収めます。</summary>
		public decimal Item {
			get {
				return _value;
			}
			set {
				_value = Math.Max(_numericUpDown.Minimum, Math.Min(_numericUpDown.Maximum, value));
				_numericUpDown.Value = _value;
			}
		}

		protected override string ItemName { get { return "Value"; } }

		protected override void ValidateSelection() {
			_value = _numericUpDown.Value;
		}

		protected override bool ValidSelectedItem { get { return true; } }
	}
}
