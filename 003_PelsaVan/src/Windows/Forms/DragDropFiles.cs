/*
 * Lets the user drop files onto a control and its child controls and reports them as FileInfo
 * objects through the DragDroped delegate. DragEnter inspects the dragged data, caches the
 * file-drop payload in _data and picks the drop effect. DragLeave clears that cache, and DragDrop
 * turns the cached paths into files. Handler exceptions are caught and discarded, so a bad payload
 * leaves the drag without effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
    public class DragDropFiles : PelsaVanCore.NonElement
    {
        /// <summary>
        /// Payload cached by DragEnter and read by DragDrop; DragDrop reads this field rather than
        /// its own event data.
        /// </summary>
        private object _data = null;
        /// <summary>
        /// Invoked with the converted files on a successful drop; a null delegate means drops are
        /// ignored.
        /// </summary>
        public Action<FileInfo[]> DragDroped;

        private void OnDragDroped(System.IO.FileInfo[] files)
        {
            if (DragDroped != null) DragDroped(files);
        }

        public void SetDragDrop(Control control)
        {
            Checker.ArgumentNotNull(control);
            // Each control returned by Controls(true) gets AllowDrop and the handlers, so dropping
            // on a child reaches the same logic.
            foreach (Control item in control.Controls(true))
            {
                item.AllowDrop = true;
                item.DragDrop += DragDrop;
                item.DragEnter += DragEnter;
                item.DragOver += DragOver;
                item.DragLeave += DragLeave;
            }
        }

        public void UnsetDragDrop(Control control)
        {
            Checker.ArgumentNotNull(control);
            foreach (Control item in control.Controls(true))
            {
                item.AllowDrop = false;
                item.DragDrop -= DragDrop;
                item.DragEnter -= DragEnter;
            }
        }

        private void DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                var data = _data as IEnumerable<string>;
                if (data != null)
                {
                    // Paths are filtered by Where(), converted with ToFile and copied into an
                    // array before the delegate runs.
                    FileInfo[] files = data.Where().Select(path => path.ToFile()).ToArray();
                    OnDragDroped(files);
                }
            }
            catch (Exception) { }
        }

        private void DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                var formats = e.Data.GetFormats();
                
                if (formats.Contains(DataFormats.FileDrop))
                {
                    _data = e.Data.GetData(DataFormats.FileDrop);
                    var effect = e.AllowedEffect;
                    // Later checks overwrite earlier ones, so Move beats Copy and Copy beats Link;
                    // with Copy|Link allowed the effect becomes Copy. If none of the three is
                    // allowed, AllowedEffect is kept as it is.
                    if ((effect & DragDropEffects.Link) != 0) effect = DragDropEffects.Link;
                    if ((effect & DragDropEffects.Copy) != 0) effect = DragDropEffects.Copy;
                    if ((effect & DragDropEffects.Move) != 0) effect = DragDropEffects.Move;
                    e.Effect = effect;
                }
                else
                {
                    // Data without a file list sets the effect to None, which refuses the drop.
                    e.Effect = DragDropEffects.None; //必須
                }
            }
            catch (Exception) { }
        }

        private void DragOver(object sender, DragEventArgs e)
        {
        }

        private void DragLeave(object sender, EventArgs e)
        {
            _data = null;
        }

        public override string ToString()
        {
            return base.ToTypeString();
        }
    }
}
