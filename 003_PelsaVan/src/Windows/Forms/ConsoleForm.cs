/*
 * Runs a text console inside a form. Writes from any thread build up in one StringBuilder, and a
 * single text box shows that buffer on the UI thread. Out and In expose the form as a TextWriter
 * and a TextReader. A ReadLine call shows a prompt and then polls until the user's typing contains
 * a line break; that typing comes back through the text box's TextChanged handler and the
 * ConsoleText setter. The buffer is committed up to _cache_length, and while a line is being read
 * the prompt and the typed text follow that point. Repaints are throttled, and once the form has
 * closed, writes and reads go to the fallback writer and reader instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// コンソールの実装
	/// </summary>
	internal partial class ConsoleForm : FormCore
	{
		/// <summary>
		/// Default prompt, used when the constructor gets null or an empty string.
		/// </summary>
		internal const string __next_check = "　>";
		/// <summary>
		/// Limit for both the text box MaxLength and the buffer; a write that pushes the buffer
		/// past it clears the buffer and keeps only the new text.
		/// </summary>
		private const int __max_length = 0x0FFFFFFF;

		private ConsoleWriter _writer;
		private ConsoleReader _reader;

		/// <summary>
		/// Whole console text. Up to _cache_length it holds committed output and finished input
		/// lines; while reading, the prompt plus _reading_length typed characters follow.
		/// </summary>
		private readonly StringBuilder _builder = new StringBuilder();
		/// <summary>
		/// Brings the text box up to date with ConsoleText; it must run on the UI thread, which
		/// ConsoleRefresh ensures with Invoke.
		/// </summary>
		private readonly Action _sync;
		/// <summary>
		/// Fallback writer and reader used once the form is closed; they default to
		/// Consoles.Default when none is given.
		/// </summary>
		private readonly TextWriter _swich_writer;
		private readonly TextReader _swich_reader;
		private readonly string _next_check;
		/// <summary>
		/// Prompt followed by one space; this is the form the buffer actually holds and the one the
		/// setter searches for first.
		/// </summary>
		private readonly string _next_waight;
		/// <summary>
		/// Guards _builder, _cache_length and _reading_length between the writer, reader and UI
		/// threads.
		/// </summary>
		private object _lock_key = new object();
		private int _cache_length;
		private int _reading_length;
		/// <summary>
		/// Set while refresh code replaces the text box text, so the TextChanged handler ignores
		/// that change.
		/// </summary>
		private bool _text_changing;
		private bool _closed;
		/// <summary>
		/// True while a ReadLine call waits; only then does the ConsoleText setter accept input.
		/// </summary>
		private bool _reading_line;
		/// <summary>
		/// Completed input line handed from the setter to the waiting ConsoleReadLine.
		/// </summary>
		private string _read_string;

		/// <summary>
		/// 生成
		/// </summary>
		public ConsoleForm(string nextCheck, TextWriter swichWriter, TextReader swichReader)
		{
			InitializeComponent();
			this._textBox_console.MaxLength = __max_length;
			// Two-way binding: the text box shows ConsoleText, and each property change pushes
			// edits back into the setter.
			this._textBox_console.DataBindings.Add("Text", this, "ConsoleText", false, DataSourceUpdateMode.OnPropertyChanged);

			this._next_check = nextCheck ?? __next_check;
			if (this._next_check.Length == 0) this._next_check = __next_check;
			this._next_waight = this._next_check + " ";
			this._swich_writer = swichWriter ?? Consoles.Default.Out;
			this._swich_reader = swichReader ?? Consoles.Default.In;
			this._writer = new ConsoleWriter(this);
			this._reader = new ConsoleReader(this);

			var last_refresh = DateTime.Now;
			var new_text = this.ConsoleText;
			var refresh_need = false;
			// Writes the latest snapshot into the text box, moves the caret to the end and scrolls
			// there; _text_changing keeps the TextChanged handler from feeding this change back.
			var refresh_exe = new Action(() =>
			{
				lock (this._textBox_console)
				{
					this._text_changing = true;
					this._textBox_console.SuspendLayout();
					this._textBox_console.Text = new_text;
					this._textBox_console.SelectionStart = this._textBox_console.TextLength;
					this._textBox_console.ScrollToCaret();
					this._textBox_console.PerformLayout();
					this._text_changing = false;
				}
				last_refresh = DateTime.Now;
			});
			// Delayed refresh: waits 100 ms, then repaints only if a change is still pending;
			// locking refresh_exe keeps two delayed runs from repainting at once.
			var refresh = new Action(() =>
			{
				Thread.Sleep(100);
				lock (refresh_exe)
				{
					if (!refresh_need) return;
					this.Invoke(refresh_exe);
				}
				refresh_need = false;
			});
			// Throttle: if more than 0.3 s have passed since the last repaint, the text box is
			// updated at once; otherwise a delayed refresh is queued on the thread pool, so a
			// burst of writes is folded into later repaints of the newest text.
			this._sync = () =>
			{
				lock (refresh) new_text = this.ConsoleText;
				if (this._textBox_console.Text.Equals(new_text)) return;
				refresh_need = true;
				var interval = DateTime.Now - last_refresh;
				if (interval.TotalSeconds > 0.3) refresh_exe();
				else refresh.BeginInvoke(a => { }, this);
			};
		}

		/// <summary>
		/// 本体の出力ストリーム
		/// </summary>
		public TextWriter Out { get { return this._writer; } }
		/// <summary>
		/// 本体の入力ストリーム
		/// </summary>
		public TextReader In { get { return this._reader; } }

		/// <summary>
		/// コンソールの中身
		/// バインディングで使用されることが想定されている
		/// </summary>
		public string ConsoleText
		{
			get
			{
				lock (this._lock_key)
				{
					try
					{
						var length = this._cache_length;
						// While reading, the returned text spans the prompt and the typed input;
						// the prompt is appended here if a write has just committed the buffer up
						// to its end.
						if (this._reading_line)
						{
							if (this._builder.Length == length) this._builder.Append(this._next_waight);
							length += this._next_waight.Length + this._reading_length;
						}
						var text = this._builder.ToString(0, length);
						return text;
					}
					catch (Exception e) { this.ConsoleError(e); }
					// After an error, ConsoleError has replaced the buffer, so its whole contents
					// are returned.
					return this._builder.ToString();
				}
			}
			set
			{
				// Edits are ignored outside ReadLine, after closing, and when the text is shorter
				// than the committed part, so committed text is never replaced.
				if (!this._reading_line || this._closed || value == null || value.Length < this._cache_length) return;
				lock (this._lock_key)
				try
				{
					var read_index = value.LastIndexOf(this._next_waight);
					// When the full prompt is not found, the search falls through to the prompt
					// without its space.
					if (read_index >= 0) read_index += this._next_waight.Length;
					else
					{
						read_index = value.LastIndexOf(this._next_check);
						if (read_index >= 0) read_index += this._next_check.Length;
						else read_index = value.Length;
					}
					this._reading_length = value.Length - read_index;
					// Rebuilds the uncommitted tail from scratch as prompt plus typed text,
					// discarding whatever followed _cache_length before.
					this._builder.Remove(this._cache_length, this._builder.Length - this._cache_length);
					this._builder.Append(this._next_waight);
					this._builder.Append(value, read_index, this._reading_length);
					var index = -1;
					// Scans only the typed part for the first CR or LF.
					for (int i = this._cache_length + this._next_waight.Length; i < this._builder.Length; i++)
					{
						if (this._builder[i] == '\r' || this._builder[i] == '\n')
						{
							index = i;
							break;
						}
					}
					// A line break finishes the line. Text after it is dropped, the typed text
					// before it becomes _read_string, CRLF is appended and everything is
					// committed. For example, typed "abc\r\n" yields _read_string "abc".
					if (index >= 0)
					{
						this._builder.Remove(index, this._builder.Length - index);
						read_index = this._cache_length + this._next_waight.Length;
						this._read_string = this._builder.ToString(read_index, this._builder.Length - read_index);
						this._builder.Append("\r\n");
						this._cache_length = _builder.Length;
						this._reading_length = 0;
					}
				}
				catch (Exception e) { this.ConsoleError(e); }
			}
		}

		/// <summary>
		/// 前景色
		/// </summary>
		public Color ConsoleForeColor
		{
			get { return this._textBox_console.ForeColor; }
			set { this._textBox_console.ForeColor = value; }
		}
		/// <summary>
		/// 背景色
		/// </summary>
		public Color ConsoleBackColor
		{
			get { return this._textBox_console.BackColor; }
			set { this._textBox_console.BackColor = value; }
		}
		/// <summary>
		/// フォント
		/// </summary>
		public Font ConsoleFont
		{
			get { return this._textBox_console.Font; }
			set { this._textBox_console.Font = value; }
		}

		/// <summary>
		/// Reports the exception and replaces the whole buffer with its stack trace and message,
		/// committing it so the console shows the error.
		/// </summary>
		private void ConsoleError(Exception e)
		{
			Checker.Inform(e);
			this._builder.Clear();
			this._builder.Append(e.StackTrace + "\r\nError : " + e.Message);
			this._cache_length = this._builder.Length;
			this._reading_length = 0;
		}

		private void ConsoleRefresh()
		{
			// Hidden forms skip repainting; Invoke blocks the caller until the UI thread has run
			// _sync.
			if (!this.Visible) return;
			this.Invoke(this._sync);
		}

		internal void ConsoleWrite(string text)
		{
			// After closing, output goes to the fallback writer.
			if (this._closed) this._swich_writer.Write(text);
			else
			{
				if (text != null)
				{
					lock (this._lock_key)
					{
						try
						{
							text = text.Replace('\0', ' ');
							// Drops any prompt and typed text after the committed part, appends
							// the new text and commits the new end; the getter adds the prompt
							// again if a read is still waiting.
							this._builder.Remove(this._cache_length, this._builder.Length - this._cache_length);
							this._builder.Append(text);
							if (this._builder.Length > __max_length)
							{
								this._builder.Clear();
								this._builder.Append(text);
							}
							this._cache_length = this._builder.Length;
						}
						catch (Exception e) { this.ConsoleError(e); }
					}
				}
				// The refresh also runs when text is null.
				this.ConsoleRefresh();
			}
		}

		/// <summary>
		/// Blocks the caller, polling every waitTimeMs (at least 50 ms), until the setter supplies
		/// a line or the form closes. It must run off the UI thread, because the line only arrives
		/// through the text box's TextChanged handler.
		/// </summary>
		internal string ConsoleReadLine(int waitTimeMs = 300)
		{
			if (this._closed) return this._swich_reader.ReadLine();
			if (waitTimeMs < 50) waitTimeMs = 50;
			this._reading_line = true;
			this.ConsoleRefresh();
			try
			{
				for (; ; )
				{
					if (this._reading_line && this._read_string != null)
					{
						lock (this._lock_key)
						{
							return this._read_string;
						}
					}
					// Closing during a wait returns this fixed text instead of user input.
					if (this._closed) return "Console is closed";
					Thread.Sleep(waitTimeMs);
				}
			}
			finally
			{
				// Clears the hand-off state on every exit path, then repaints so the text box
				// shows the state after reading.
				this._read_string = null;
				this._reading_line = false;
				this.ConsoleRefresh();
			}
		}

		private void _textBox_console_TextChanged(object sender, EventArgs e)
		{
			// Programmatic updates are skipped. User edits go through the setter, and the refresh
			// that follows makes the text box match the normalized buffer, undoing edits made
			// before the prompt.
			lock (this._textBox_console) if (this._text_changing) return;
			this.ConsoleText = this._textBox_console.Text;
			this.ConsoleRefresh();
		}

		protected override void OnClosed(EventArgs e)
		{
			// From now on, writes and reads use the fallback streams.
			this._closed = true;
			base.OnClosed(e);
		}

		protected override void Dispose(bool disposing)
		{
			this._writer.Dispose();
			this._reader.Dispose();
			if (disposing && (this.components != null)) this.components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// TextWriter that routes Write(string) and WriteLine() into ConsoleWrite; its base is
		/// built over TextWriters.Null.
		/// </summary>
		private sealed class ConsoleWriter : TextWriterComposite<TextWriter>
		{
			private ConsoleForm _owner;

			public ConsoleWriter(ConsoleForm owner)
				: base(TextWriters.Null)
			{
				this._owner = owner;
			}

			public override void Write(string value)
			{
				this._owner.ConsoleWrite(value);
			}

			public override void WriteLine()
			{
				this.Write(this.NewLine);
			}
		}

		/// <summary>
		/// TextReader whose ReadLine blocks on ConsoleReadLine, polling every 300 ms unless another
		/// interval is given.
		/// </summary>
		private sealed class ConsoleReader : TextReader
		{
			private ConsoleForm _owner;

			public ConsoleReader(ConsoleForm owner)
			{
				this._owner = owner;
			}

			public string ReadLine(int waightTimeMs)
			{
				var text = this._owner.ConsoleReadLine(waightTimeMs);
				return text;
			}

			public override string ReadLine()
			{
				return this._owner.ConsoleReadLine(300);
			}
		}
	}
}
