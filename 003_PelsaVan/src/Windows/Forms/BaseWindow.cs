/*
 * Adapts a WPF Window and the mouse cursor to the library's window and on-screen interfaces.
 * BaseWindowArea forwards focus, close, title, maximize and size to the window, and takes its
 * native handle once at construction. Its on-screen position is the offset of the window's
 * RenderTransform, not Left and Top. BaseCursor maps position to the Windows Forms Cursor, and
 * ignores writes to its title and size.
 */
using System;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    using PelsaVan.Text;
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;
    using Point = System.Drawing.Point;
    using Size = System.Drawing.Size;
    using W = System.Windows;
    using WF = System.Windows.Forms;

    internal class BaseWindowArea : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IWindow, IOnScreen
    {
        private readonly IntPtr _handle;
        private readonly Window _window;
        /// <summary>
        /// Only the position setter uses this transform instance. Reusing it keeps any non-offset
        /// components already stored in it.
        /// </summary>
        private readonly MatrixTransform _matrix = new MatrixTransform();

        public BaseWindowArea(Window window)
        {
            Checker.ArgumentNotNull(window, 1, null);

            _window = window;
            // The handle is read once and never refreshed. If the window had no native window yet
            // at this point, it stays IntPtr.Zero.
            _handle = new WindowInteropHelper(_window).Handle;
        }

        public IntPtr Handle { get { return _handle; } }

        public void Select()
        {
            _window.Focus();
        }

        public void Close()
        {
            _window.Close();
        }

        public bool IsMaximized
        {
            get { return _window.WindowState == WindowState.Maximized; }
            // Clearing the flag restores Normal only from Maximized, so a minimized window stays
            // minimized.
            set
            {
                if (value)
                {
                    _window.WindowState = WindowState.Maximized;
                }
                else if (_window.WindowState == WindowState.Maximized)
                {
                    _window.WindowState = WindowState.Normal;
                }
            }
        }

        public string Title
        {
            get { return _window.Title; }
            set { _window.Title = value; }
        }

        public Point OnScreenPoint
        {
            get
            {
                // Reads the transform currently on the window, which may not be _matrix. The
                // offsets are truncated to int.
                var temp = _window.RenderTransform.Value;
                return new Point((int)temp.OffsetX, (int)_window.RenderTransform.Value.OffsetY);
            }
            set
            {
                // The Matrix is copied, changed and reassigned because it is a struct. Changing
                // the copy alone would not update the transform.
                var matrix = _matrix.Matrix;
                matrix.OffsetX = value.X;
                matrix.OffsetY = value.Y;
                _matrix.Matrix = matrix;
                _window.RenderTransform = _matrix;
            }
        }

        public Size OnScreenSize
        {
            // WPF sizes are device-independent doubles. They are truncated to int here.
            get { return new Size((int)_window.Width, (int)_window.Height); }
            set
            {
                _window.Width = value.Width;
                _window.Height = value.Height;
            }
        }

        public override string ToString()
        {
            return Title.ToCatched("[]");
        }
    }

    internal sealed class BaseCursor : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IOnScreen
    {
        internal BaseCursor() { }

        public string Title
        {
            get { return "Cursor"; }
            set { }
        }
        public Point OnScreenPoint
        {
            // Cursor.Position is in screen coordinates. Setting it moves the pointer.
            get { return Cursor.Position; }
            set { Cursor.Position = value; }
        }
        public Size OnScreenSize
        {
            // Reports the size of the current cursor image. Writes are ignored.
            get { return Cursor.Current.Size; }
            set { }
        }

        public override string ToString()
        {
            return Title.ToCatched("[]");
        }
    }
}
