using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// Text box of the text pages: a rich text box that colours what its ColoringArguments find,
	/// and the ranges set by SetManualColoringRange, beside a column of line labels from ListItems.
	/// </summary>
	public class ColoringTextBox : UserControl
	{
		/// <summary>
		/// One colouring rule: what the search finds is coloured, in the text colour when ForText
		/// is true, else in the background. Rules of higher Priority are painted later.
		/// </summary>
		[Serializable]
		public class ColoringArgs
		{
			public ColoringArgs()
				: this(StringSearchArgs.FromPattern(""), Color.Yellow, false, 0)
			{
			}

			public ColoringArgs(StringSearchArgs args, Color color, bool forText, int priority)
			{
				Args = args;
				Color = color;
				ForText = forText;
				Priority = priority;
			}

			public StringSearchArgs Args { get; set; }
			public Color Color { get; set; }
			public bool ForText { get; set; }
			public int Priority { get; set; }
			public string Message { get; set; }

			public ColoringArgs Clone()
			{
				var args = StringSearchArgs.FromPattern("");
				if (Args != null) Args.CopyTo(args);
				return new ColoringArgs(args, Color, ForText, Priority) { Message = Message };
			}

			/// <summary>The ranges of the text that the search finds.</summary>
			public IEnumerable<IndexRange> Find(string text)
			{
				if (Args == null || string.IsNullOrEmpty(Args.Pattern) || text == null) yield break;
				var option = Args.Option;
				var pattern = option.UseRegex() ? Args.Pattern : Regex.Escape(Args.Pattern);
				if ((option & StringSearchOptions.AsWord) != 0) pattern = @"\b" + pattern + @"\b";
				Regex regex;
				try { regex = new Regex(pattern, (RegexOptions)((int)option & 0xFFFF) & ~RegexOptions.RightToLeft); }
				catch (ArgumentException) { yield break; }
				foreach (Match match in regex.Matches(text))
				{
					if (match.Length > 0) yield return new IndexRange(match.Index, match.Length);
				}
			}

			public override string ToString()
			{
				return (Message ?? "") + " [" + (Args == null ? "" : Args.Pattern) + "] " + Color.Name;
			}
		}

		private readonly RichTextBox _text = new RichTextBox { Dock = DockStyle.Fill, WordWrap = false, DetectUrls = false, HideSelection = false, AcceptsTab = true, BorderStyle = BorderStyle.None };
		private readonly ListBox _lines = new ListBox { Dock = DockStyle.Left, Width = 48, IntegralHeight = false, TabStop = false, SelectionMode = SelectionMode.None, BorderStyle = BorderStyle.None };
		private ColoringArgs[] _coloring = new ColoringArgs[0];
		private IndexRange[] _manual = new IndexRange[0];
		private Func<int, string> _list_items = line => (line + 1).ToString();
		private bool _can_coloring = true;
		private bool _manualy_coloring;
		private bool _painting;

		public ColoringTextBox()
		{
			Controls.Add(_text);
			Controls.Add(_lines);
			_text.TextChanged += (_, __) => { ResetLines(); PaintColors(); };
			_text.VScroll += (_, __) => SyncLines();
			_text.KeyDown += (_, e) =>
			{
				// Alt+Up / Alt+Down moves the current line up or down, when LineSwap allows it.
				if (e.Alt && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
				{
					SwapLine(e.KeyCode == Keys.Up ? -1 : 1);
					e.Handled = true;
				}
			};
		}

		/// <summary>Raised before CanColoring or ManualyColoring changes.</summary>
		public event Action ColoringModeChanging;

		/// <summary>Raised after CanColoring or ManualyColoring has changed.</summary>
		public event Action ColoringModeChanged;

		/// <summary>
		/// Asked before two lines (their indexes) are swapped; a false result refuses the swap. Null
		/// allows every swap.
		/// </summary>
		public Func<int, int, bool> LineSwap { get; set; }

		/// <summary>A text editor over the rich text box.</summary>
		public TextEditor GetEditor()
		{
			return new TextEditorBox<RichTextBox>(_text);
		}

		/// <summary>Gets or sets whether a file read into the page leaves the text as it is.</summary>
		public bool SkipTextSet { get; set; }

		public string Rtf
		{
			get { return _text.Rtf; }
		}

		/// <summary>Gets or sets the background of the text area.</summary>
		public Color TextAreaBackColor
		{
			get { return _text.BackColor; }
			set { _text.BackColor = value; }
		}

		/// <summary>Gets or sets the label shown beside each line, from its index.</summary>
		public Func<int, string> ListItems
		{
			get { return _list_items; }
			set { _list_items = value ?? (line => (line + 1).ToString()); ResetLines(); }
		}

		/// <summary>Gets or sets whether the ColoringArguments colour the text.</summary>
		public bool CanColoring
		{
			get { return _can_coloring; }
			set { ColoringModeChanging?.Invoke(); _can_coloring = value; ResetColor(); ColoringModeChanged?.Invoke(); }
		}

		/// <summary>Gets or sets whether the ranges set by SetManualColoringRange are shown.</summary>
		public bool ManualyColoring
		{
			get { return _manualy_coloring; }
			set { ColoringModeChanging?.Invoke(); _manualy_coloring = value; ColoringModeChanged?.Invoke(); }
		}

		public ColoringArgs[] ColoringArguments
		{
			get { return _coloring; }
			set { _coloring = value ?? new ColoringArgs[0]; }
		}

		public void SetManualColoringRange(IEnumerable<IndexRange> ranges)
		{
			_manual = (ranges ?? Enumerable.Empty<IndexRange>()).ToArray();
		}

		public void ResetColor()
		{
			PaintColors();
		}

		public override void ResetText()
		{
			_text.ResetText();
		}

		public void Cut() { _text.Cut(); }
		public void Copy() { _text.Copy(); }
		public void Paste() { _text.Paste(DataFormats.GetFormat(DataFormats.UnicodeText)); }
		public void Paste(string text) { _text.SelectedText = text; }

		/// <summary>Makes the line labels anew from ListItems.</summary>
		public void ResetList()
		{
			_lines.Items.Clear();
			ResetLines();
		}

		private void SwapLine(int step)
		{
			var line = _text.GetLineFromCharIndex(_text.SelectionStart);
			var other = line + step;
			var lines = _text.Lines;
			if (other < 0 || lines.Length <= other) return;
			if (LineSwap != null && !LineSwap(line, other)) return;
			var first = Math.Min(line, other);
			// From the start of the first line to the end of the second, whatever the line break.
			var start = _text.GetFirstCharIndexFromLine(first);
			_text.Select(start, _text.GetFirstCharIndexFromLine(first + 1) + lines[first + 1].Length - start);
			_text.SelectedText = lines[first + 1] + "\n" + lines[first];
			_text.Select(_text.GetFirstCharIndexFromLine(other), 0);
			ResetList();
		}

		private void ResetLines()
		{
			var count = _text.Lines.Length;
			if (_lines.Items.Count == count) return;
			_lines.BeginUpdate();
			_lines.Items.Clear();
			for (var i = 0; i < count; i++) _lines.Items.Add(_list_items(i) ?? "");
			_lines.EndUpdate();
			SyncLines();
		}

		private void SyncLines()
		{
			var first = _text.GetLineFromCharIndex(_text.GetCharIndexFromPosition(new Point(1, 1)));
			if (0 <= first && first < _lines.Items.Count) _lines.TopIndex = first;
		}

		/// <summary>
		/// Paints every colouring anew, keeping the selection; the manual ranges are painted last
		/// in the background.
		/// </summary>
		private void PaintColors()
		{
			if (_painting) return;
			_painting = true;
			var start = _text.SelectionStart;
			var length = _text.SelectionLength;
			try
			{
				var text = _text.Text;
				_text.SelectAll();
				_text.SelectionColor = _text.ForeColor;
				_text.SelectionBackColor = _text.BackColor;
				if (_can_coloring)
				{
					foreach (var args in _coloring.Where(a => a != null).OrderBy(a => a.Priority))
					{
						foreach (var range in args.Find(text))
						{
							_text.Select(range.Start, range.Length);
							if (args.ForText) _text.SelectionColor = args.Color;
							else _text.SelectionBackColor = args.Color;
						}
					}
				}
				if (_manualy_coloring)
				{
					foreach (var range in _manual.Where(r => r.IsValid && r.Start < text.Length))
					{
						_text.Select(range.Start, Math.Max(1, Math.Min(range.Length, text.Length - range.Start)));
						_text.SelectionBackColor = Color.LightGreen;
					}
				}
			}
			finally
			{
				_text.Select(start, length);
				_painting = false;
			}
		}
	}
}
