/*
 * Writer that shows each completed line in a Windows Forms message box, using the string passed to
 * WriteLine(string) as the caption. Item returns one shared instance for a null owner and a new
 * instance for each non-null owner.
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
    [Serializable]
    internal sealed class TextWriterMessageBox : TextWriterLines
    {
        private readonly IWin32Window _owner;
        public static TextWriter Item(IWin32Window owner)
        {
            if (owner == null)
            {
                if (_item == null)
                    _item = new TextWriterMessageBox(null);
                return _item;
            }
            else return new TextWriterMessageBox(owner);
        }
        private static TextWriter _item;
        private TextWriterMessageBox(IWin32Window owner)
        {
            _owner = owner;
        }
        protected override void OutputLine(string main, string sub = null)
        {
            // MessageBox.Show is modal and blocks until the user closes the box, so each WriteLine
            // waits for the user.
            if (sub != null)
                System.Windows.Forms.MessageBox.Show(_owner, main, sub);
            else System.Windows.Forms.MessageBox.Show(_owner, main);
        }
    }
}
