/*
 * Renders progress notifications as text on a TextWriter. Step-type changes rewrite one console
 * line in place, while start, complete and abort events are written as full lines. Each line shows
 * the deepest running task's ToString.
 */
using System;
using System.IO;

namespace PelsaVan.Analysis
{
    /// <summary>
    /// 進捗を表示するストリームです。コンソールが推奨されます。textBox等の使用が推奨できません。
    /// </summary>
    class ProgressObserverStream : ProgressObserver.UpdatingCore
    {
        private readonly TextWriter _writer;
        private readonly int _text_length;

        public ProgressObserverStream(TextWriter writer, int textLength = 80) : base(null)
        {
            // A null writer falls back to TableWriters.OriginalConsole.
            _writer = writer ?? TableWriters.OriginalConsole;
            _text_length = textLength.LimitMin(1);
        }

        protected sealed override void Updated(UpdatedState state)
        {
            bool is_nonLine;
            string text = UpdatedText(state, out is_nonLine);
            if (text == null)
                return;
            // The leading carriage return overwrites the current line, so line breaks are stripped
            // and the text is cut to _text_length.
            if (is_nonLine)
            {
                text = text.Replace("\r", "").Replace("\n", "");
                if (text.Length > _text_length)
                    text = text.Substring(0, _text_length);
                // Padding clears leftovers from a longer previous line. For example, "Job:3/10"
                // with a length of 80 gets 72 trailing spaces.
                text = text + new string(' ', _text_length - text.Length);
                _writer.Write("\r" + text);
            }
            else
                _writer.WriteLine(text);
        }

        /// <param name="nonLine">改行を防ぎたい場合はTrue</param>
        private string UpdatedText(UpdatedState state, out bool nonLine)
        {
            // States not listed, such as description changes and inner completions of a deeper
            // level, return null and print nothing.
            nonLine = true;
            switch (state)
            {
                case UpdatedState.StepChanged:
                case UpdatedState.StepLengthChanged:
                case UpdatedState.InnerComplete:
                case UpdatedState.InnerStepChanged:
                case UpdatedState.InnerStepLengthChanged:
                    { return CurrentTask.ToString(); }
                case UpdatedState.Start:
                case UpdatedState.Complete:
                case UpdatedState.Abort:
                case UpdatedState.InnerStart:
                case UpdatedState.InnerAbort:
                    nonLine = false;
                    return CurrentTask.ToString();
            }
            return null;
        }
    }
}
