using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
	internal class FormSynchronizer : DialogSynchronizer, IWindowSynchronizer
	{
		private readonly Form _form;

		internal FormSynchronizer(Form form, ADialogSyncCallback callBack, IWin32Window owner, Boolean random, Rectangle? bounds)
			: base(form, () => form.ShowDialogLocated(owner, random, bounds), callBack)
		{
			this._form = form;
			// ShowDialog makes the form visible before its handle, and Invoke throws in between (or
			// runs on the caller's thread, ahead of Load): the caller goes on once the dialog's
			// thread owns the handle, or the dialog has ended. A dialog that is to run on the
			// caller's own thread, through its owner, cannot be waited for.
			var result = this._result;
			if ((owner as Control)?.InvokeRequired != false)
				SpinWait.SpinUntil(() => form.InvokeRequired || result == null || result.IsCompleted);
		}

		public void Invoke(Action invokeMethod)
		{
			// A hidden form is skipped completely, so setters called before the form is shown have
			// no effect.
			if (!this._form.Visible) return;
			// Marshals the call to the form's UI thread and retries up to 16 times, 100 ms apart,
			// which covers about 1.6 s while the handle may not be ready yet. If every attempt
			// fails, the call is dropped without any error.
			for (var i = 0; i < 16; i++)
			{
				try
				{
					this._form.Invoke(invokeMethod);
				}
				catch (Exception)
				{
					Thread.Sleep(100);
					continue;
				}
				break;
			}
		}

		public void Close() => this.Invoke(this._form.Close);

		public void Select() => this.Invoke(this._form.Select);
		
		public IntPtr Handle => this._form.Handle;

		/// <summary>
		/// The base class does not support maximizing. The getter is always false and the setter
		/// ignores the value; subclasses override this.
		/// </summary>
		public virtual Boolean IsMaximized
		{
			get
			{
				return false;
			}
			set
			{
				/*none*/
			}
		}

		public String Title
		{
			get
			{
				return this._form.Text;
			}
			set
			{
				this.Invoke(() => { this._form.Text = value; });
			}
		}

		public Point OnScreenPoint
		{
			get
			{
				return this._form.Location;
			}
			set
			{
				this.Invoke(() => { this._form.Location = value; } );
			}
		}

		public Size OnScreenSize
		{
			get
			{
				// The client area is used, not the outer bounds, so the size excludes the border
				// and title bar.
				return this._form.ClientSize;
			}
			set
			{
				this.Invoke(() => { this._form.ClientSize = value; } );
			}
		}

		public override String ToString() => this.Title;
	}
}
