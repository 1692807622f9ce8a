
/*
 * Collects written text in a StringBuilder behind the TextEditor.Core interface: each applied
 * change appends its text to the buffer, reads return the buffer, the selection is always Invalid,
 * and the newline comes from the owning TextWriter.
 */
using System;
using System.IO;
using System.Text;

using PelsaVan.Text;
using PelsaVan.Windows.Forms;

using Array = System.Array;

namespace PelsaVan.IO
{
    public class TextAppendingBuilder : TextEditor.Core
    {
        /// <summary>
        /// Makes the protected base reset public; it drops every TextChanged handler.
        /// </summary>
        public void ResetEvent()
        {
            base.ResetEvent();
        }

        /// <summary>
        /// The change is computed against the buffer's current contents, so the buffer is cleared
        /// only after SetTextAndSelection has run.
        /// </summary>
        public void ResetText()
        {
            SetTextAndSelection("", IndexRange.Invalid);
            _builder.Clear();
        }

        private TextWriter _owner;
        private StringBuilder _builder = new StringBuilder();
        
        internal TextAppendingBuilder(TextWriter owner)
        {
            _owner = owner;
        }
        
        /// <summary>
        /// Only the text carried by the change is used; the selection is ignored, and a null change
        /// (selection only) leaves the buffer as it is.
        /// </summary>
        protected sealed override void SetValuesImpl(StringChangedRanges changedText, IndexRange selection)
        {
            if(changedText != null)
            {
                _builder.Append(((StringSource)changedText).Text);
            }
        }
        protected sealed override string GetTextImpl()
        {
            return _builder.ToString();
        }
        protected sealed override IndexRange GetSelectionImpl()
        {
            return IndexRange.Invalid;
        }
        
        protected override string NewLineImpl()
        {
            return _owner.NewLine;
        }
    }
}
