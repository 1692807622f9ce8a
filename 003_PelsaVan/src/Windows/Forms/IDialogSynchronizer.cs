/*
 * Contract whose single method, CloseWeit, returns a DialogResult.
 */
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public interface IDialogSynchronizer
    {
        DialogResult CloseWeit();
    }
}
