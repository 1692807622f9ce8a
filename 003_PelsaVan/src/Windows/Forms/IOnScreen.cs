/*
 * Contract for a title plus a settable screen position and size.
 */
using System.Drawing;

namespace PelsaVan.Windows.Forms
{
    public interface IOnScreen
    {
        string Title { get; set; }
        Point OnScreenPoint { get; set; }
        Size OnScreenSize { get; set; }
    }
}
