/*
 * Window contract joining console text I/O with the window, dialog and screen contracts, adding
 * colors and a font.
 */
using System.Windows.Forms;
using System.Drawing;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    public interface IConsoleWindow : IWindowSynchronizer, IDialogSynchronizer, IWindow, IOnScreen, PelsaVan.IO.IConsole
    {
        Color ForegroundColor { get; set; }
        Color BackgroundColor { get; set; }

        Font Font { get; set; }
    }
}
