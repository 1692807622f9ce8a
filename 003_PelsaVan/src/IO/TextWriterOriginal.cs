/*
 * A single shared writer that sends output to TableWriters.OriginalConsole and mirrors it into an
 * appending editor. Each Write(string) is appended to Editor after the base write, and WriteLine
 * empties Editor, so Editor holds what was written through Write(string) since the last WriteLine.
 */
using System;
using System.IO;

namespace PelsaVan.IO
{
    sealed class TextWriterOriginal : TextWriter<TextWriter>
    {
        private TextWriterOriginal()
        {
            // Passing this writer makes the editor use this writer's NewLine as its newline.
            _editor = new TextAppendingBuilder(this);
        }

        public static TextWriterOriginal Single { get { return __single; } }

        readonly TextAppendingBuilder _editor;
        public  TextAppendingBuilder  Editor
        {
            get { return _editor; }
        }

        protected sealed override TextWriter Core
        {
            get { return TableWriters.OriginalConsole; }
        }

        public sealed override void Write(string value)
        {
            base.Write(value);
            _editor.SetTextAndSelection(value, IndexRange.Invalid);
        }
        public sealed override void WriteLine()
        {
            base.WriteLine();
            _editor.ResetText();
        }
        private static readonly TextWriterOriginal __single = new TextWriterOriginal();
    }
}
