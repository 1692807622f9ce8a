/*
 * Window contract that takes WinForms controls through AddControl.
 */
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public interface IPanel : IWindow
    {
        void AddControl(Control control);
    }
}
