/*
 * Window contracts for picking: a strictness switch, the dialog result, and in the generic form a
 * typed item.
 */
using System;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    public interface ISelectionWindow : IWindow
    {
        Boolean UseStrictSelection { get; set; }
        DialogResult DialogResult { get; }
    }

    public interface ISelectionWindow<T> : ISelectionWindow
    {
        T Item { get; set; }
    }
}
