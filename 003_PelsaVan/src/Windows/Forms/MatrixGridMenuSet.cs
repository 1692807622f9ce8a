/*
 * Provides the menu, context menu and status bar behaviour for a MatrixGridView page. Whole-grid
 * import and export go through text rows via the binders. Cut, Copy and Paste move a rectangular
 * selection through the clipboard as CSV or plain text, depending on the default text format. The
 * color commands open a color browser seeded with the current color, and the ApplicationSetting
 * properties forward to the view so its colors can be saved and restored. The status items
 * subscribe labels to grid events and show the size and the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Collections.Generic;
using PelsaVan.Data;
using PelsaVan.IO;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    public class MatrixGridMenuSet : MenuSetWithData<MatrixGridView>
    {
        /// <summary>
        /// Menu group shared by the Edit commands below.
        /// </summary>
        const int indexEdit = 16;
        const int __i_paste_as = 0x40 + 5;
        /// <summary>
        /// Sub-menu group that holds the four cell color commands.
        /// </summary>
        const int __cell_color = 1;

        /// <summary>
        /// Passed to ToGridTextCollection on import, so imported data produces an expanding or
        /// fixed-size grid to match the page.
        /// </summary>
        readonly bool _expanding;
        protected override IEnumerable<IOBinder> CreateBinders()
        {
            // Each text IO format is bound to the same import and export delegates.
            return Files.TextValueIO().Select(io => io.Bind(ImportData, ExportData));
        }
        private IEnumerable<string[]> ExportData()
        {
            var grid1 = Content.Items as IGridCollectionRows<IEnumerable<string>>;
            if (grid1 != null)
            {
                // Grids that can hand out whole rows of text are exported directly; other grids
                // are read cell by cell.
                return grid1.Rows().SelectToTextArray();
            }
            else
            {
                var grid = Content.Items;
                var cols = Enumerable.Range(0, grid.ColumnCount);
                // Cells are addressed column first, as GetItemText(c, r), producing one string
                // array per row.
                return Enumerable.Range(0, grid.RowCount)
                    .Select(r => cols.Select(c => grid.GetItemText(c, r)))
                    .SelectToTextArray();
            }
        }
        private bool ImportData(IEnumerable<string[]> data)
        {
            Content.Items = data.ToGridTextCollection(_expanding);
            return true;
        }
        public static TabForm.IContentsFactory PageFactory(bool expand)
        {
            return TabForm.PageFactory(expand ? "Expanding Grid" : "Size Fixed Grid", (pageInfo, arg) =>
            {
                MatrixGridMenuSet set = new MatrixGridMenuSet(pageInfo, expand);
                // When arg cannot be opened as a file, a non-null arg is taken as the grid data
                // itself.
                if (!set.Open(arg))
                {
                    if (arg != null) set.Content.Items = arg.ToGridTextCollection(expand);
                }
                return set;
            }, true);
        }
        protected MatrixGridMenuSet(PageInfo page, bool expand) : base(page) { _expanding = expand; }

        [MenuStripItem(0x40 + 1, indexEdit, "Edit", Shortcut = Keys.Control | Keys.X)]
        [ContextStripItem(1)]
        public virtual void Cut()
        {
            // Selection bounds are half-open: a range with Left 1 and Right 3 clears columns 1 and
            // 2.
            Copy();
            var matrix = Content.Items;
            var range = Content.SelectionIndexRange;
            for (int c = range.Left; c < range.Right; c++)
            {
                for (int r = range.Top; r < range.Bottom; r++)
                {
                    matrix.SetItem(c, r, null);
                    Content.RefleshCell(c, r);
                }
            }
        }
        [MenuStripItem(0x40 + 2, indexEdit, Shortcut = Keys.Control | Keys.C)]
        [ContextStripItem(2)]
        public virtual void Copy()
        {
            // The default text format decides both the writer and the clipboard format: formats
            // whose extensions contain csv use CommaSeparatedValue, others plain Text.
            var io = GetDefaultFileType<ITextValueIO>();
            var matrix = Content.Items;
            var range = Content.SelectionIndexRange;
            var rowsEnum = Enumerable.Range(range.Top, range.Height);
            var rangeCols = Enumerable.Range(range.Left, range.Width);
            var sb = StaticStringBuilder.Take();
            var tw = io.MakeWriter(sb.ToWriter());
            //やり取りする値は行数を含んだ状態
            tw.WriteTable(rowsEnum.Select(r => rangeCols.Select(
                c => c < 0 ? r.ToString() : matrix.GetItemText(c, r))));
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(sb.ToString(), io.Extensions.Contains("csv") ? 
                    TextDataFormat.CommaSeparatedValue : TextDataFormat.Text);
            }
            catch (Exception ex) { Console.WriteLine(ex.Message); }
        }
        [MenuStripItem(0x40 + 3, indexEdit, Shortcut = Keys.Control | Keys.V)]
        [ContextStripItem(3)]
        public virtual void Paste()
        {
            if (Clipboard.ContainsText())
            {
                var io = GetDefaultFileType<ITextValueIO>();
                string text = null;
                try
                {
                    text = Clipboard.GetText(io.Extensions.Contains("csv") ?
                        TextDataFormat.CommaSeparatedValue : TextDataFormat.Text);
                }
                catch (Exception ex) { Console.WriteLine(ex.Message); }
                if (text == null) return;
                // Lines are split into cells by the same default format that Copy writes with.
                var rows = io.Sprit(text.SplitToLines());

                var selections = Content.SelectionIndexRange;
                var matrix = Content.Items;
                // Pasting starts at the selection's top-left cell. A single-cell selection takes
                // the whole clipboard block: at (2,3), a 2x2 block fills (2,3), (3,3), (2,4) and
                // (3,4).
                int r = selections.Top;
                foreach (var cols in rows)
                {
                    int c = selections.Left;
                    foreach (var col in cols)
                    {
                        // Negative columns belong to the row header; their values are skipped
                        // while c still advances.
                        if (0 <= c)
                        {
                            matrix.SetItem(c, r, col);
                            Content.RefleshCell(c, r);
                            c++;
                            // A selection wider than one column clips each row at its right edge;
                            // with Left 0 and width 2, a three-column row fills only columns 0 and
                            // 1.
                            if (1 < selections.Width && selections.Right <= c) break;
                        }
                        else c++;
                    }
                    r++;
                    // Rows are clipped at the bottom edge in the same way, but only when more than
                    // one row is selected.
                    if (1 < selections.Height && selections.Bottom <= r) break;
                }
            }
        }

        [MenuStripItem(1, __cell_color, "CellColor", indexVisual, -1)]
        public void Background()
        {
            // ControlBackColor forwards to Content.BackColor, so this command and BackColor edit
            // the same color.
            var now = this.ControlBackColor;
            // The current color is passed as both the initial and the default value, so it is kept
            // if the dialog returns nothing.
            this.ControlBackColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), now, now, PageInfo.Window);
        }

        [MenuStripItem(2, __cell_color, indexVisual, -1)]
        public void Text()
        {
            var now = this.CellForeColor;
            this.CellForeColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), now, now, PageInfo.Window);
        }

        [MenuStripItem(3, __cell_color, indexVisual, -1)]
        public void Selected()
        {
            var now = this.CellSelectionBackColor;
            this.CellSelectionBackColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), now, now, PageInfo.Window);
        }

        [MenuStripItem(4, __cell_color, indexVisual, -1)]
        public void SelectedText()
        {
            var now = this.CellSelectionForeColor;
            this.CellSelectionForeColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), now, now, PageInfo.Window);
        }

        [MenuStripItem(8, indexVisual)]
        public void BackColor()
        {
            var now = Content.BackColor;
            Content.BackColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), now, now, PageInfo.Window);
        }
        [MenuStripItem(2057, indexVisual, ValueExportable = true)]
        public bool DataIndexBar
        {
            get { return Content.IsIndexControlVisible; }
            set { Content.IsIndexControlVisible = value; }
        }

        /// <summary>
        /// Pass-through settings: each reads and writes the matching MatrixGridView property, with
        /// no state held here.
        /// </summary>
        [ApplicationSetting]
        public Color ControlBackColor
        {
            get { return Content.BackColor; }
            set { Content.BackColor = value; }
        }
        [ApplicationSetting]
        public Color CellBackColor
        {
            get { return Content.CellBackColor; }
            set { Content.CellBackColor = value; }
        }
        [ApplicationSetting]
        public Color CellForeColor
        {
            get { return Content.CellForeColor; }
            set { Content.CellForeColor = value; }
        }
        [ApplicationSetting]
        public Color CellSelectionBackColor
        {
            get { return Content.CellSelectionBackColor; }
            set { Content.CellSelectionBackColor = value; }
        }
        [ApplicationSetting]
        public Color CellSelectionForeColor
        {
            get { return Content.CellSelectionForeColor; }
            set { Content.CellSelectionForeColor = value; }
        }
        [StatusStripItem(0x08)]
        public void IndexRangeChanged(ToolStripStatusLabel label)
        {
            if (label == null) return;
            // The label shows "-" while settings are imported or exported. Each call adds new
            // handlers, so calling it twice updates the label twice per event.
            Action<Control> doring = _ => label.Text = "-";
            PageInfo.SettingImporting += doring;
            PageInfo.SettingExporting += doring;
            PageInfo.SettingImported += menu => label.Text = "Setting Imported";
            PageInfo.SettingExported += menu => label.Text = "Setting Exported";
            Content.IndexRangeChanged += () =>
            {
                var size = Content.IndexRange;
                // A 10 by 4 grid shows "Size: 10 x 4".
                label.Text = "Size: " + size.Width + " x " + size.Height;
            };
        }
        [StatusStripItem(0x07)]
        public void SelectionIndexRangeChanged(ToolStripStatusLabel label)
        {
            if (label == null) return;
            Action<Control> doring = _ => label.Text = "-";
            PageInfo.SettingImporting += doring;
            PageInfo.SettingExporting += doring;
            PageInfo.SettingImported += doring;
            PageInfo.SettingExported += doring;
            EventHandler action = (_, __) =>
            {
                var range = Content.SelectionIndexRange;
                // Range 3x2 at (1,4) gives "| 1, 4 (3 x 2) Selected"; the size part is left out
                // when the area is at most one cell.
                label.Text = "| " + range.X + ", " + range.Y +
                    ((range.Width * range.Height) <= 1 ? "" :
                    " (" + range.Width + " x " + range.Height + ")") + " Selected";
            };
            Content.SelectionIndexRangeChanged += action;
        }
        public override string ToString()
        {
            return "Matrix";
        }
    }
}
