using System;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// Text box that mirrors a ValueTextBinder: typed text goes into the binder and the binder's
    /// normalized text is shown back.
    /// </summary>
    public class ToolStripValueTextBox<T> : ToolStripTextBox
    {
        private readonly ValueTextBinder<T> _value;
        private bool _showing;

        public ToolStripValueTextBox(ValueTextBinder<T> valueText)
        {
            Checker.ArgumentNotNull(valueText);

            _value = valueText;
            // Keeps the box in step when the value is changed from elsewhere, not only by typing.
            // Mono raises TextChanged once more before the new text is in the box: that stale text
            // must not go back into the binder.
            _value.ValueChanged += () => { _showing = true; Text = _value.Text; _showing = false; };
        }

        public ValueTextBinder<T> Value
        {
            get { return _value; }
        }

        public event Action CallValidate;

        /// <summary>
        /// Call once the control is shown, so the box starts with the binder's current text.
        /// </summary>
        public void OnLoad()
        {
            Text = _value.Text;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Return)
            {
                if (CallValidate != null) CallValidate();
            }
            base.OnKeyUp(e);
        }
        
        /// <summary>
        /// Writing Text here raises this handler again; the second pass sees the already normalized
        /// text and settles.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            // An empty box is left alone so the user can clear it before typing a new value.
            if (Text.Length != 0 && !_showing)
            {
                _value.Text = Text;
                // Shows the binder's form of the value, so input it rejects or reformats is
                // replaced at once.
                Text = _value.Text;
                // Keeps the caret at the end after the text is rewritten.
                SelectionStart = Text.Length;
            }
            base.OnTextChanged(e);
        }
    }
}
