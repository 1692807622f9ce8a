/*
 * Text property paired with a parameterless Action event named TextChanged.
 */
using System;

namespace PelsaVan.Windows.Forms
{
    public interface ITextWatcher
    {
        event Action TextChanged;
        string Text { get; set; }
    }
}
