/*
 * Exposes the process console as a console window. Streams, colours, title, position and size
 * forward to System.Console, and colours are converted between Color and ConsoleColor by extension
 * methods. Stream replacement is serialised by one static lock, and a null stream is ignored.
 * Font, maximize and focus have no console equivalent, so they are no-ops or fixed values. Close
 * ends the calling thread's message loop.
 */
namespace PelsaVan.Windows.Forms
{
    using PelsaVan.Text;
    using System;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;
    using WF = System.Windows.Forms;

    internal sealed class BaseWindowConsole : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IConsoleWindow
    {
        /// <summary>
        /// A single lock shared by all instances and by both stream setters, so In and Out are
        /// never swapped concurrently.
        /// </summary>
        private static readonly object __lock_key = new object();
        public TextWriter Out
        {
            get { return Console.Out; }
            set
            {
                if (value != null) lock (__lock_key)
                    {
                        Console.SetOut(value);
                    }
            }
        }

        public TextReader In
        {
            get { return Console.In; }
            set
            {
                if (value != null) lock (__lock_key)
                    {
                        Console.SetIn(value);
                    }
            }
        }

        public void ResetIO()
        {

        }

        public Color ForegroundColor
        {
            get { return Console.ForegroundColor.ToColor(); }
            set { Console.ForegroundColor = value.ToByteColor(); }
        }

        public Color BackgroundColor
        {
            get { return Console.BackgroundColor.ToColor(); }
            set { Console.BackgroundColor = value.ToByteColor(); }
        }

        public Font Font
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Always reports DialogResult.None after closing.
        /// </summary>
        public WF::DialogResult CloseWeit()
        {
            Close();
            return WF::DialogResult.None;
        }

        public void Select()
        {
        }

        public void Close()
        {
            // Application.ExitThread stops the message loop of the calling thread only, not the
            // whole process.
            Application.ExitThread();
        }

        public IntPtr Handle
        {
            // MainWindowHandle is IntPtr.Zero when the process has no main window.
            get { return System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle; }
        }

        public bool IsMaximized
        {
            get { return false; }
            set { }
        }

        public string Title
        {
            get { return Console.Title; }
            set { Console.Title = value; }
        }

        /// <summary>
        /// Console.WindowLeft and WindowTop are the console view's position inside the screen
        /// buffer, in character cells. They are not screen pixels.
        /// </summary>
        public Point OnScreenPoint
        {
            get { return new Point(Console.WindowLeft, Console.WindowTop); }
            set
            {
                Console.WindowLeft = value.X;
                Console.WindowTop = value.Y;
            }
        }

        /// <summary>
        /// The width and height are in character columns and rows. Setting them may throw if they
        /// exceed the buffer or the largest allowed window.
        /// </summary>
        public Size OnScreenSize
        {
            get { return new Size(Console.WindowWidth, Console.WindowHeight); }
            set
            {
                Console.WindowWidth = value.Width;
                Console.WindowHeight = value.Height;
            }
        }

        public override string ToString()
        {
            return Title.ToCatched("[]");
        }
    }
}
