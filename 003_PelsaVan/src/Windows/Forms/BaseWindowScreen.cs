/*
 * Wraps a Windows Forms Screen as a read-only on-screen area. The title is the device name.
 * Position and size come from the working area, which leaves out taskbars and docked bars. Every
 * setter throws the exception that Checker.NotSupported returns.
 */
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    using System.Drawing;
    using System.Windows.Interop;
    using WF = System.Windows.Forms;

    internal sealed class BaseWindowScreen : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IOnScreen
    {
        private readonly WF::Screen _screen;

        internal BaseWindowScreen(WF::Screen screen)
        {
            _screen = Checker.ShouldNotBeNull(screen, 1, null);
        }

        public string Title
        {
            get { return (_screen).DeviceName; }
            set { throw Checker.NotSupported(1, null); }
        }

        public Point OnScreenPoint
        {
            get { return (_screen).WorkingArea.Location; }
            set { throw Checker.NotSupported(1, null); }
        }

        public Size OnScreenSize
        {
            get { return (_screen).WorkingArea.Size; }
            set { throw Checker.NotSupported(1, null); }
        }

        public override string ToString()
        {
            return _screen.DeviceName;
        }
    }
}
