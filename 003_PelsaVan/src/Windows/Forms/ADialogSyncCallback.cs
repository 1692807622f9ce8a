/*
 * Callbacks taking an async result plus a dialog result, fixed or generic.
 */
using System;

namespace PelsaVan.Windows.Forms
{
    public delegate void ADialogSyncCallback(System.IAsyncResult ar, System.Windows.Forms.DialogResult result);

    public delegate void ADialogSyncCallback<T>(System.IAsyncResult ar, T result);

}
