/*
 * Wraps a selection window that must also be a Form, since the base constructor casts it. It reads
 * Item, DialogResult and UseStrictSelection directly and marshals writes through Invoke.
 */
using System;
using System.Windows.Forms;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Windows.Forms
{
	internal class FormSynchronizer<T> : FormSynchronizer, IWindowSynchronizer<T>
	{
		private readonly ISelectionWindow<T> _window;

		internal FormSynchronizer(ISelectionWindow<T> window, ADialogSyncCallback callBack, IWin32Window owner, Boolean random, System.Drawing.Rectangle? bounds)
			: base((Form)window, callBack, owner, random, bounds)
		{
			this._window = window;
		}

		public T Item
		{
			get
			{
				return this._window.Item;
			}
			set
			{
				// The write is dropped if the form is not visible, because the base Invoke returns
				// early.
				this.Invoke(() => { this._window.Item = value; } );
			}
		}

		public DialogResult DialogResult
		{
			get
			{
				return this._window.DialogResult;
			}
		}

		public Boolean UseStrictSelection
		{
			get
			{
				return this._window.UseStrictSelection;
			}
			set
			{
				this.Invoke(() => { this._window.UseStrictSelection = value; } );
			}
		}
	}
}
