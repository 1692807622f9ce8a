/*
 * Writes tables as an HTML page: the header opens html, head, body and table, and the footer
 * closes them. Each Write call emits one cell, and each WriteLine ends a row. Cells of the first
 * row of a table become th, and all later cells td. Two flags track whether a row is open and
 * whether the current row is the first.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;

using PelsaVan;
using PelsaVan.ComponentModel;
using Array = System.Array;

namespace PelsaVan.Net
{
    [Serializable]
    sealed class TableWriterHtml : TableWriter
    {
        public TableWriterHtml(TextWriter baseWriter) : base(baseWriter)
        {
            // The wrapped writer may not itself be a TableWriter.
            Checker.ArgumentTrue(!(baseWriter is TableWriter),  1, null);
        }

        public sealed override object GetFormat()
        {
            return null;
        }

        protected sealed override void WriteTableHeaderImpl()
        {
            Core.Write("<html>"); Core.WriteLine();
            // Encoding here is this writer's own Encoding property, so the charset follows the
            // writer's encoding.
            Core.Write("<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset="+ Encoding.WebName+"\"></head>" ); Core.WriteLine();
            Core.Write("<body>"); Core.WriteLine();
            Core.Write(      "<table>" ); Core.WriteLine();
        }
        protected sealed override void WriteTableFooterImpl()
        {
            WriteLine(); // closes the last row, which the rows written between line breaks leave open
            Core.Write(      "</table>" ); Core.WriteLine();
            Core.Write("</body>"); Core.WriteLine();
            Core.Write("</html>"); Core.WriteLine();
        }
        protected internal sealed override void WriteTableCoreImpl(IEnumerable items)
        {
            // Each table starts again with a header row of th cells.
            _first_row = true;
            base.WriteTableCoreImpl(items);
        }

        /// <summary>
        /// The first value of a row opens it with &lt;tr&gt;. Write("a"), Write("b"), WriteLine(),
        /// Write("1") gives "&lt;tr&gt;&lt;th&gt;a&lt;/th&gt;&lt;th&gt;b&lt;/th&gt;&lt;/tr&gt;", a
        /// newline, then "&lt;tr&gt;&lt;td&gt;1&lt;/td&gt;".
        /// </summary>
        public sealed override void Write(string text)
        {
            if(_first_value)
            {
                _first_value = false;
                Core.Write("<tr>");
            }
            text = text.RepalceToHtml();
            if(_first_row)
            {
                text = "<th>"+text+"</th>";
            }
            else
            {
                text = "<td>"+text+"</td>";
            }
            Core.Write(text);
        }
        /// <summary>
        /// &lt;/tr&gt; is written only when the row holds a value. Any WriteLine, even one on an
        /// empty row, ends the header row, so later cells become td.
        /// </summary>
        public sealed override void WriteLine()
        {
            if(!_first_value)
            {
                _first_value = true;
                Core.Write("</tr>");
            }
            _first_row = false;
            Core.WriteLine();
        }

        private bool _first_row = true;
        private bool _first_value = true;
    }
}
