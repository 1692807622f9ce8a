namespace PelsaVan.Windows.Forms
{
    public enum MouseEventType
    {
        /// <summary>
        /// Mouse events the windows report.
        /// </summary>
        LeftDown, RightDown, Drag, Leave
    }
}
