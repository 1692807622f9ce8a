/*
 * Window contract: a Win32 handle owner that can maximize, select and close.
 */
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public interface IWindow : IWin32Window, IOnScreen
    {
        bool IsMaximized { get; set; }

        void Select();
        void Close();
    }
}
