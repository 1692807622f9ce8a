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
        /// <summary>The tool panel above the page, where its tool strips can be dragged about; read under this name for the same place as ToolTop.</summary>
        MENU_BASE_DRAG = ToolTop,
        Left = ToolLeft,
    }
}
