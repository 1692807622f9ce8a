namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// A window shown asynchronously: it can be handled as a window while it is shown, and
    /// CloseWeit waits for the result it closes with.
    /// </summary>
    public interface IWindowSynchronizer : IWindow, IDialogSynchronizer
    {
    }

    /// <summary>
    /// A selection window shown asynchronously; Item gives the selection it closes with.
    /// </summary>
    public interface IWindowSynchronizer<T> : IWindowSynchronizer, ISelectionWindow<T>
    {
    }
}
