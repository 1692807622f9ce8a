/*
 * Single shared writer that sets the console window title to each completed line, so only the
 * latest line stays visible.
 */
using System;
using System.IO;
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
    internal sealed class TextWriterConsoleText : TextWriterLines
    {
        private static TextWriter _item;
        public static TextWriter Item
        {
            get
            {
                // Created on first access and reused afterwards; the private constructor leaves
                // Item as the only way to get an instance.
                if (_item == null)
                    _item = new TextWriterConsoleText();
                return _item;
            }
        }
        private TextWriterConsoleText() { }
        protected override void OutputLine(string main, string sub = null)
        {
            System.Console.Title = main + (sub ?? "");
        }
    }
}
