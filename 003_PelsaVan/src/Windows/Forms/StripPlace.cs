using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public enum StripPlace
    {
        /// <summary>
        /// Where a strip is placed on the window.
        /// </summary>
        Menu,
        Status,
        ToolTop,
        ToolBottom,
        ToolLeft,
        ToolRight,
        Context,
    }
}
