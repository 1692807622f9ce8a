/*
 * Runs a dialog-showing function asynchronously through delegate BeginInvoke and lets the caller
 * collect its DialogResult later with CloseWeit. An optional callback is told the answer once the
 * dialog ends.
 */
using System;
using System.Windows.Forms;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Windows.Forms
{
	internal class DialogSynchronizer : NonElement, IDialogSynchronizer
	{
		protected IAsyncResult _result;
		private DialogResult _answer;
		private Func<DialogResult> _func;

		internal DialogSynchronizer(CommonDialog dialog, IWin32Window owner, ADialogSyncCallback callBack)
			: this(dialog, () => dialog.ShowDialog(owner), callBack)
		{
		}

		protected DialogSynchronizer(Object form, Func<DialogResult> func, ADialogSyncCallback callBack)
		{
			Checker.ArgumentNotNull(form);
			this._result = null;
			// The wrapper stores the result in _answer before returning, so the async callback can
			// read it.
			this._func = func == null ? null : new Func<DialogResult>(() => this._answer = func());
			this._answer = default(DialogResult);

			AsyncCallback dialogMethod = null;
			if (callBack == null)
			{
				dialogMethod = a => { };
			}
			else
			{
				dialogMethod = a => callBack.Invoke(a, this._answer);
			}
			try
			{
				// The dialog function runs asynchronously, with the form passed as the async
				// state; the answer field is filled in by the function before the callback
				// reads it.
				this._result = this._func.BeginInvoke(dialogMethod, form);
			}
			catch (Exception)
			{
				// If starting fails, the synchronizer keeps the default answer and CloseWeit
				// returns it at once.
				this._func = null;
				this._result = null;
			}
		}

		/// <summary>
		/// This blocks until the dialog function returns. An exception yields DialogResult.None,
		/// and later calls return the cached answer because _func is cleared.
		/// </summary>
		public DialogResult CloseWeit()
		{
			if (this._func == null) return this._answer;
			try
			{
				this._answer = this._func.EndInvoke(this._result);
			}
			catch (Exception ex)
			{
				Checker.Inform(ex, PelsaVan.IO.Consoles.ErrorInternal);
				this._answer = DialogResult.None;
			}
			finally
			{
				this._func = null;
				this._result = null;
			}
			return this._answer;
		}

		public override String ToString() => this.ToTypeString();
	}
}
