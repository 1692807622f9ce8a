/*
 * Exposes a ConsoleForm as a console window. Reads and stream access go straight to the form,
 * while color and font changes are marshalled through the inherited Invoke onto the dialog's
 * thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
	internal sealed class ConsoleSynchronizer : FormSynchronizer, IConsoleWindow
	{
		private TextWriter _out;
		private TextReader _in;
		private readonly ConsoleForm _form;

		internal ConsoleSynchronizer
		(
			ConsoleForm form,
			ADialogSyncCallback callBack = null,
			IWin32Window owner = null,
			Boolean random = false,
			Rectangle? bounds = null
		) : base(form, callBack, owner, random, bounds)
		{
			this._form = form;
		}

		public String ReadLine(Int32 waitTimeMs) => this._form.ConsoleReadLine(waitTimeMs);
		
		public TextWriter Out
		{
			// A stream set here overrides the form's own stream until it is set back to null or
			// ResetIO is called.
			get { return this._out ?? this._form.Out; }
			set { this._out = value; }
		}

		public TextReader In
		{
			get { return this._in ?? this._form.In; }
			set { this._in = value; }
		}

		/// <summary>
		/// This falls back to the form's own Out and In streams.
		/// </summary>
		public void ResetIO()
		{
			this._out = null;
			this._in = null;
		}
		
		public Color ForegroundColor
		{
			get
			{
				return this._form.ConsoleForeColor;
			}
			set
			{
				// The base Invoke skips the change when the form is not visible, so a color set
				// before the dialog shows or after it closes is lost.
				this.Invoke(() => { this._form.ConsoleForeColor = value; } );
			}
		}

		public Color BackgroundColor
		{
			get
			{
				return this._form.ConsoleBackColor;
			}
			set
			{
				this.Invoke(() => { this._form.ConsoleBackColor = value; } );
			}
		}

		public Font Font
		{
			get
			{
				return this._form.ConsoleFont;
			}
			set
			{
				this.Invoke(() => { this._form.ConsoleFont = value; } );
			}
		}
	}
}
