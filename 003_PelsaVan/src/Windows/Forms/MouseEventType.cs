namespace PelsaVan.Windows.Forms
{
    public enum MouseEventType
    {
        /// <summary>
        /// Mouse events the windows report.
        /// </summary>
        LeftDown, RightDown, Drag, Leave,
        // The same events read under other names: a press of the left or right button.
        Left = LeftDown, Right = RightDown, Down = LeftDown
    }
}
