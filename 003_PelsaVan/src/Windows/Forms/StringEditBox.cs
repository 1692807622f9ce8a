using System;
using System.Windows.Forms;
using PelsaVan.Collections.Generic;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// Edits the replacement of a replace: its pattern, the text tag source and the number the
	/// number tag counts from (the box is the counter itself).
	/// </summary>
	public class StringEditBox : UserControl, IEditableValue<int>
	{
		private readonly TextBox _pattern = new TextBox { Dock = DockStyle.Fill, TabIndex = 0 };
		private readonly NumericUpDown _number = new NumericUpDown { Dock = DockStyle.Right, Width = 70, Minimum = int.MinValue, Maximum = int.MaxValue, TabIndex = 1 };

		public StringEditBox()
		{
			Height = 24;
			Controls.Add(_pattern);
			Controls.Add(_number);
		}

		/// <summary>Gets or sets where the text tag takes its text from.</summary>
		public TagGetter TextTag { get; set; }

		/// <summary>Gets or sets the value the next number tag gives.</summary>
		public int Value
		{
			get { return (int)_number.Value; }
			set { _number.Value = value; }
		}

		public string Pattern
		{
			get { return _pattern.Text; }
			set { _pattern.Text = value ?? ""; }
		}

		/// <summary>The replacement edited in the box, with the given options.</summary>
		public StringEditArgs GetArguments(StringEditOptions option)
		{
			return CreateArguments(Pattern, option, TextTag, null, this);
		}

		/// <summary>
		/// Makes the replacement: the text tag reads from textTag and the number tag counts up from
		/// value; code, when given, is the format of the number, as in "D3".
		/// </summary>
		public static StringEditArgs CreateArguments(string pattern, StringEditOptions option, TagGetter textTag, string code, IEditableValue<int> value)
		{
			TagGetter number = null;
			if (value != null)
			{
				number = code == null
					? StringEditArgs.NumberTagSeries(value)
					: StringEditArgs.NumberTagSeries(value, (v, line, length) => v.ToString(code));
			}
			return StringEditArgs.FromPattern(pattern, option, textTag, number);
		}
	}
}
