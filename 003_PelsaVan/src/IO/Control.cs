/*
 * Two line writers that show each completed line in a Windows Forms target: one sets a Control's
 * Text, the other a ToolStripItem's Text. The TextWriterLines base buffers characters and calls
 * OutputLine on WriteLine. Each sink joins the line with the optional suffix, and each new line
 * replaces the previous text.
 */
using System;
using PelsaVan;
using PelsaVan.IO;
using PelsaVan.Collections.Generic;
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Text;
using System.Security.Permissions;
using PelsaVan.Collections;
using System.Security.AccessControl;
using PelsaVan.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace PelsaVan.IO
{
    internal sealed class TextWriterControl : TextWriterLines
    {
        private readonly System.Windows.Forms.Control _control;
        public TextWriterControl(System.Windows.Forms.Control control)
        {
            Checker.ArgumentNotNull(control, 1);
            _control = control;
        }
        protected override void OutputLine(string main, string sub = null)
        {
            // Invoke runs the assignment on the control's UI thread and waits for it, so writes
            // from worker threads still update the control.
            _control.Invoke((Action)(() => _control.Text = main + (sub ?? "")));
        }
    }
    internal sealed class TextWriterStripItem : TextWriterLines
    {
        private readonly ToolStripItem _strip_item;
        public TextWriterStripItem(ToolStripItem stripItem)
        {
            Checker.ArgumentNotNull(stripItem, 1);
            _strip_item = stripItem;
        }
        protected override void OutputLine(string main, string sub = null)
        {
            _strip_item.Text = main + (sub ?? "");
        }
    }
}
