/*
 * Supplies Windows Forms helper extensions: color conversions between ConsoleColor and RGB,
 * bit-field accessors for ScreenEdgeKinds values, repaint suppression around an action, text
 * search that turns files into TextEditor instances, recursive walks over controls and tool-strip
 * items, two-way bindings between watchers and controls, and dialog display helpers. Most members
 * are stateless; the one shared state is the static _invoking flag, which lets nested
 * InvokeFreezing calls run without touching the redraw state. The ScreenEdgeKinds getters and
 * setters read and write one bit layout, so a value written by a setter is read back by the
 * matching getter. ShowDialogSelect and ShowTrueOrFalseDialog go through
 * ShowDialogSelectOrDefault, which places the window with ShowDialogLocated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    /// <summary>デスクトップアプリケーションのグラフィクス操作に関する関数を定義します。</summary>
    public static class DesktopGraphicUserInterfaces
    {
        /// <summary>Win32 API の WM_SETREDRAW に指定する再描画フラグ指定値。Falseの時を指定します。</summary>
        private const int WM_SETREDRAW = 0x000B, Win32False = 0, Win32True = 1;

        /// <summary>Win32 API の SendMessage を実行します。</summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private extern static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        #region ToColor / ToByteColor

        /// <summary>System.ConsoleColor 型の色を System.Drawing.Color 型に相当する色に変換します。</summary>
        public static System.Drawing.Color ToColor(this ConsoleColor color)
        {
            // DarkGray has only the intensity bit set, so the bit decoding below would turn it
            // into black; it is mapped to the named gray instead.
            switch (color)
            {
                case ConsoleColor.DarkGray: return System.Drawing.Color.DarkGray;
                default: break;
            }

            // ConsoleColor packs intensity (8), red (4), green (2) and blue (1) into its value;
            // the intensity bit picks full 0xff channels, otherwise half-bright 0x7f. Example: Red
            // (12 = 8|4) gives (255, 0, 0), DarkCyan (3 = 2|1) gives (0, 127, 127), Gray (7) gives
            // (127, 127, 127).
            int limit = (color & ConsoleColor.DarkGray) == ConsoleColor.DarkGray ? 0xff : 0x7f;
            var R = (color & DesktopGraphicUserInterfaces.BitColorBaseR) == DesktopGraphicUserInterfaces.BitColorBaseR ? limit : 0x00;
            var G = (color & DesktopGraphicUserInterfaces.BitColorBaseG) == DesktopGraphicUserInterfaces.BitColorBaseG ? limit : 0x00;
            var B = (color & DesktopGraphicUserInterfaces.BitColorBaseB) == DesktopGraphicUserInterfaces.BitColorBaseB ? limit : 0x00;

            System.Drawing.Color result = System.Drawing.Color.FromArgb(R, G, B);
            return result;
        }

        /// <summary>System.Drawing.Color に相当する System.ConsoleColor 型の色に変換します。</summary>
        public static ConsoleColor ToByteColor(this System.Drawing.Color color)
        {
            // The bright checks run first and in R, G, B order, so a color with several channels
            // above 176 is classified by the first one; the other two channels, tested against
            // 128, choose between the base color, a two-channel mix or White. Example: (200, 150,
            // 50) takes the red branch with G > 128 and B ≤ 128, so it returns Yellow.
            if (color.R > 176)
                return ToByteLignt(ConsoleColor.Red, color.G, color.B, ConsoleColor.Yellow, ConsoleColor.Magenta);
            if (color.G > 176)
                return ToByteLignt(ConsoleColor.Green, color.B, color.R, ConsoleColor.Cyan, ConsoleColor.Yellow);
            if (color.B > 176)
                return ToByteLignt(ConsoleColor.Blue, color.R, color.G, ConsoleColor.Magenta, ConsoleColor.Cyan);
            
            // Reached only when no channel exceeds 176; the first channel below 80 picks the dark
            // branch and the other two, tested against 128, pick the result. Example: (60, 150,
            // 150) gives DarkCyan, (60, 150, 90) gives DarkGreen, (60, 100, 100) gives Black.
            if (color.R < 80)
                return ToByteDark(ConsoleColor.DarkCyan, color.G, color.B, ConsoleColor.DarkGreen, ConsoleColor.DarkBlue);
            if (color.G < 80)
                return ToByteDark(ConsoleColor.DarkMagenta, color.B, color.R, ConsoleColor.DarkBlue, ConsoleColor.DarkRed);
            if (color.B < 80)
                return ToByteDark(ConsoleColor.DarkYellow, color.R, color.G, ConsoleColor.DarkRed, ConsoleColor.DarkGreen);

            // Colors whose channels all lie between 80 and 176 inclusive, such as (128, 128, 128),
            // land here.
            return ConsoleColor.Gray;
        }
        /// <summary>
        /// Second and third channels both above 128 give White, only the second gives _2, only the
        /// third gives _3, neither gives the base color _1.
        /// </summary>
        private static ConsoleColor ToByteLignt(this ConsoleColor _1, byte rgb2, byte rgb3, ConsoleColor _2, ConsoleColor _3)
        {
            if (rgb2 > 128)
            {
                if (rgb3 > 128) return ConsoleColor.White;
                else return _2;
            }
            if (rgb3 > 128) return _3;
            else return _1;
        }
        /// <summary>
        /// Same decision table as ToByteLignt for the dark range: both partner channels high give
        /// the mixed _23, one high gives _2 or _3, neither gives Black.
        /// </summary>
        private static ConsoleColor ToByteDark(this ConsoleColor _23, byte rgb2, byte rgb3, ConsoleColor _2, ConsoleColor _3)
        {
            if (rgb2 > 128)
            {
                if (rgb3 > 128) return _23;
                else return _2;
            }
            if (rgb3 > 128) return _3;
            else return ConsoleColor.Black;
        }
        /// <summary>
        /// The channel masks are the single-bit dark colors: DarkRed is 4, DarkGreen 2, DarkBlue 1,
        /// and DarkGray is the intensity bit 8.
        /// </summary>
        private const ConsoleColor BitColorBaseR = ConsoleColor.DarkRed, BitColorBaseG = ConsoleColor.DarkGreen, BitColorBaseB = ConsoleColor.DarkBlue, BitColorBaseL = ConsoleColor.DarkGray;
        #endregion

        #region ScreenEdgeKind Members

        /// <summary>指定するスクリーン境界線部のレベルレベルを返します。</summary>
        public static int HorizonalLv(this ScreenEdgeKinds edge) { int value = ((int)edge & 0xFF00) >> 8; return HorizonalPlus(edge) ? value : -value; }
        /// <summary>指定するスクリーン境界線部のレベルレベルを返します。</summary>
        public static int VerticalLv(this ScreenEdgeKinds edge) { int value = ((int)edge & 0xFF0000) >> 16; return VerticalPlus(edge) ? value : -value; }

        /// <summary>指定するスクリーン境界線部を変更した値を返します。</summary>
        public static ScreenEdgeKinds HorizonalLv(this ScreenEdgeKinds edge, int changeValue)
        {
            // A negative level clears the plus flag and stores the magnitude; zero or positive
            // sets it, so the getter reads the sign back from that flag. Only the low 8 bits of
            // the magnitude survive in bits 8–15: -3 reads back as -3, while 300 is stored as 44.
            if (changeValue < 0) { edge = HorizonalPlus(edge, false); changeValue = -changeValue; }
            else { edge = HorizonalPlus(edge, true); }
            // Clearing bits 8–15 before OR-ing keeps the edge flags and the vertical level
            // untouched.
            var result = (ScreenEdgeKinds)(((int)edge & ~0xFF00) | ((changeValue << 8) & 0xff00));
            return result;
        }

        /// <summary>指定するスクリーン境界線部を変更した値を返します。</summary>
        public static ScreenEdgeKinds VerticalLv(this ScreenEdgeKinds edge, int changeValue)
        {
            // Vertical counterpart using bits 16–23 and the VerticalPlus flag; for example 5 sets
            // the flag and stores 5, which reads back as +5.
            if (changeValue < 0) { edge = VerticalPlus(edge, false); changeValue = -changeValue; }
            else { edge = VerticalPlus(edge, true); }
            var result = (ScreenEdgeKinds)(((int)edge & ~0xFF0000) | ((changeValue << 16) & 0xff0000));
            return result;
        }

        /// <summary>指定するスクリーン境界線部が境界線かどうかを返します。</summary>
        public static bool IsEdge(this ScreenEdgeKinds edge)
        {
            // True when either edge flag is set, whatever the level bytes hold.
            bool result = edge.HorizonalEdge() || edge.VerticalEdge();
            return result;
        }

        /// <summary>横軸状態ビットと縦軸状態ビットを返します。</summary>
        public static ScreenEdgeKinds Edge(this ScreenEdgeKinds edge)
        {
            // Masks away the level bytes, keeping only the flag bits covered by BottomRight.
            var result = edge & ScreenEdgeKinds.BottomRight;
            return result;
        }

        /// <summary>スクリーンレベル第一位情報を返します。</summary>
        public static bool HorizonalLv1(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.HorizonalLv1) != 0;
            return result;
        }

        /// <summary>左側かどうかを返します。</summary>
        public static bool Left(this ScreenEdgeKinds edge)
        {
            // Under the Right mask the setters write 1 for left and 3 for right, so left matches
            // the edge flag alone and right needs the full mask.
            bool result = (edge & ScreenEdgeKinds.Right) == ScreenEdgeKinds.HorizonalEdge;
            return result;
        }

        /// <summary>右側かどうかを返します。</summary>
        public static bool Right(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.Right) == ScreenEdgeKinds.Right;
            return result;
        }

        /// <summary>上側かどうかを返します。</summary>
        public static bool Top(this ScreenEdgeKinds edge)
        {
            // Same scheme vertically: Top(true) writes 4 and Bottom(true) writes 12 under the
            // Bottom mask, so top is the edge flag alone and bottom is edge plus direction.
            bool result = (edge & ScreenEdgeKinds.Bottom) == ScreenEdgeKinds.VerticalEdge;
            return result;
        }

        /// <summary>下側かどうかを返します。</summary>
        public static bool Bottom(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.Bottom) == ScreenEdgeKinds.Bottom;
            return result;
        }

        /// <summary>横軸状態ビットを返します。</summary>
        public static bool HorizonalEdge(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.HorizonalEdge) != 0;
            return result;
        }

        /// <summary>横軸方向に増加するかどうかを返します。</summary>
        public static bool HorizonalPlus(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.HorizonalPlus) != 0;
            return result;
        }

        /// <summary>縦軸状態ビットを返します。</summary>
        public static bool VerticalEdge(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.VerticalEdge) != 0;
            return result;
        }

        /// <summary>縦軸方向に増加するかどうかを返します。</summary>
        public static bool VerticalPlus(this ScreenEdgeKinds edge)
        {
            bool result = (edge & ScreenEdgeKinds.VerticalPlus) != 0;
            return result;
        }

        /// <summary>横軸状態ビットと縦軸状態ビットを変更した値を返します。</summary>
        public static ScreenEdgeKinds Edge(this ScreenEdgeKinds edge, ScreenEdgeKinds changeValue)
        {
            // Replaces the flag bits covered by BottomRight with those from changeValue, while the
            // level bytes of edge are kept.
            var result = edge & ~ScreenEdgeKinds.BottomRight | (changeValue & ScreenEdgeKinds.BottomRight);
            return result;
        }

        /// <summary>左側の境界線かどうかを変更した値を返します。</summary>
        public static ScreenEdgeKinds Left(this ScreenEdgeKinds edge, bool changeValue)
        {
            // Left(false) and Right(false) both clear the whole horizontal mask, so clearing one
            // side also clears the other.
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.Right | (changeValue ? 1 : 0));
            return result;
        }

        /// <summary>右側の境界線かどうかを変更した値を返します。</summary>
        public static ScreenEdgeKinds Right(this ScreenEdgeKinds edge, bool changeValue)
        {
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.Right | (changeValue ? 3 : 0));
            return result;
        }

        /// <summary>上側の境界線かどうかを変更した値を返します。</summary>
        public static ScreenEdgeKinds Top(this ScreenEdgeKinds edge, bool changeValue)
        {
            // Top(false) and Bottom(false) likewise both clear the whole vertical mask.
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.Bottom | (changeValue ? 4 : 0));
            return result;
        }

        /// <summary>下側の境界線かどうかを変更した値を返します。</summary>
        public static ScreenEdgeKinds Bottom(this ScreenEdgeKinds edge, bool changeValue)
        {
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.Bottom | (changeValue ? 12 : 0));
            return result;
        }

        /// <summary>横軸状態ビットを変更した値を返します。</summary>
        public static ScreenEdgeKinds HorizonalEdge(this ScreenEdgeKinds edge, bool changeValue)
        {
            // These single-flag setters touch one bit each: 1 horizontal edge, 2 horizontal plus,
            // 4 vertical edge, 8 vertical plus.
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.HorizonalEdge | (changeValue ? 1 : 0));
            return result;
        }

        /// <summary>横軸方向に増加するかどうかを変更した値を返します。</summary>
        public static ScreenEdgeKinds HorizonalPlus(this ScreenEdgeKinds edge, bool changeValue)
        {
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.HorizonalPlus | (changeValue ? 2 : 0));
            return result;
        }

        /// <summary>縦軸状態ビットを変更した値を返します。</summary>
        public static ScreenEdgeKinds VerticalEdge(this ScreenEdgeKinds edge, bool changeValue)
        {
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.VerticalEdge | (changeValue ? 4 : 0));
            return result;
        }

        /// <summary>縦軸方向に増加するかどうかを変更した値を返します。</summary>
        public static ScreenEdgeKinds VerticalPlus(this ScreenEdgeKinds edge, bool changeValue)
        {
            var result = (ScreenEdgeKinds)((int)edge & ~(int)ScreenEdgeKinds.VerticalPlus | (changeValue ? 8 : 0));
            return result;
        }
        /// <summary>
        /// Hides object.Equals and object.ReferenceEquals on this static class from editor
        /// completion while forwarding to them unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public static new bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }
        #endregion

        /// <summary>action を実行し結果が戻るまで control の再描画を止めます。
        /// 呼び出し描画イベントによる再帰呼び出し処理を回避するするフラグ制御を行います。</summary>
        public static void InvokeFreezing(this System.Windows.Forms.Control control, System.Action action)
        {
            // A null control or action makes the call a no-op.
            if (control == null || action == null) return;
            // A nested call from inside an outer action runs directly and leaves redraw control to
            // the outermost call; because the flag is static and not tied to one control, a nested
            // call on a different control does not freeze that control either.
            if (_invoking) { action(); return; }
            else _invoking = true;
            try
            {
                // WM_SETREDRAW with wParam 0 stops the window repainting while the action changes
                // it; reading Handle creates the window handle if it doesn't exist yet.
                SendMessage(control.Handle, WM_SETREDRAW, Win32False, 0);
                action();
            }
            finally
            {
                // Runs even when the action throws, so repainting is re-enabled, the control and
                // its children are invalidated to show the accumulated changes, and the flag is
                // cleared for the next outermost call.
                SendMessage(control.Handle, WM_SETREDRAW, Win32True, 0);
                control.Invalidate(true);
                _invoking = false;
            }
        }

        /// <summary>
        /// One flag shared by every control and thread in the process.
        /// </summary>
        private static bool _invoking;

        #region searcher
        /// <summary>TextEditorの指定する箇所を検索したIndexRange列挙型を返します。</summary>
        public static IndexRange Place(this TextEditor editor, Text.StringSearchPlaces place, Text.StringSearchArgs search = null)
        {
            Checker.NotNull(editor);
            var text = editor.Text;
            // The search covers the editor's whole text and its current selection, as the place
            // argument selects.
            var result = StringExtensions.Range(place, editor.Text, editor.Selection, search);
            return result;
        }

        /// <summary>TextEditor要素列を検索して，元要素とIndexRange要素で構成するKeyValuePair要素を返します。</summary>
        public static IEnumerable<KeyValuePair<TextEditor, IndexRange>> Places(
            this IEnumerable<TextEditor> editors, Text.StringSearchPlaces place,
            Text.StringSearchArgs search = null,
            IEnumerable<IO.IFileIO<string>> fileIOs = null, bool cache = true, IEnumerable<System.IO.FileInfo> exceptList = null,
            System.IO.DirectoryInfo dir = null,
            params KeyValuePair<IO.IFileIO<string>, System.IO.FileInfo>[] files)
        {
            Checker.NotNull(editors);
            IEnumerable<IGrouping<string, KeyValuePair<IO.IFileIO<string>, System.IO.FileInfo>>> fileGroups;
            TextEditor[] appendedEditors;
            IEnumerable<KeyValuePair<TextEditor, IndexRange>> results;

            // File discovery happens only when there is at least one file IO and the place
            // includes files or a folder; otherwise the given editors are searched as they are.
            if (fileIOs != null && fileIOs.Where().Count() > 0 && (place.Files() || place.Folder()))
            {
                // Materialized once because it is enumerated several times below.
                fileIOs = fileIOs.Where().ToArray();
                if (place.Files())
                {
                    // Files passed by the caller take precedence; only when none are given is each
                    // IO's last-access state reset and its selected files collected, each paired
                    // with the IO that returned it.
                    if (files == null || files.Length == 0)
                    {
                        fileIOs.Eval(io => io.ResetLastAccess(IO.FileOpenOptions.Select));
                        var addFiles = fileIOs.GetFiles(null, null, IO.FileOpenOptions.Select);
                        files = addFiles.Value.ZipKey(_ => addFiles.Key).ToArray();
                    }
                }
                else files = null;
                // Files are dropped when the place excludes Files, and the array starts empty so
                // the folder step can append to it.
                files = files ?? new KeyValuePair<IO.IFileIO<string>, System.IO.FileInfo>[0];
                if (place.Folder())
                {
                    // The folder defaults to IO.Files.GetFolder(); when that yields null the
                    // folder step adds nothing.
                    dir = dir ?? IO.Files.GetFolder();
                    if (dir != null)
                        files = files.Concat(dir.GetFiles(fileIOs)).ToArray();
                }

                // Pairs lacking an IO or a file are dropped, and grouping by FullNameID gathers
                // entries that refer to the same file.
                fileGroups = files.Where(file => file.Key != null && file.Value != null).
                    GroupBy(file => file.Value.FullNameID());

                // Whole groups whose ID matches an excluded file are removed, so exclusion works
                // by file identity, not by object reference.
                if (exceptList != null)
                {
                    var exceptID = exceptList.Select(file => file.FullNameID()).ToArray();
                    fileGroups = fileGroups.Where(g => !exceptID.Contains(g.Key));
                }
                // Flattens the remaining groups back into IO–file pairs.
                files = fileGroups.SelectMany().ToArray();
                var fileArray = files;
                appendedEditors = fileArray.Select(file => file.Key.ToTextEditor(file.Value, cache)).ToArray();
                // With MultiText the file editors are searched after the caller's editors; without
                // it only the file editors are searched.
                if (place.MultiText()) editors = editors.Concat(appendedEditors);
                else editors = appendedEditors;
            }
            else if (!place.MultiText())
                editors = editors.FirstOrDefault().Cache().Repeat(1).Where();

            // Each editor is paired with its own Place result; when no files were added and
            // MultiText is off, the branch above has narrowed the list to the first editor.
            results = editors.ZipValue(e => e.Place(place, search));

            return results;
        }

        /// <summary>IO.IFileIOから TextEditor を生成します。</summary>
        public static TextEditor ToTextEditor(this IO.IFileIO<string> io, System.IO.FileInfo file = null, bool cache = true, string newLine = "\r\n")
        {
            Checker.ArgumentNotNull(io);
            // Without an explicit file, the IO's last-accessed file is opened.
            file = file ?? io.GetFile(IO.FileOpenOptions.LastAccess);
            // cache picks FileStreamEditorCached over FileStreamEditor; both receive the same IO,
            // file and line separator, CRLF by default.
            if (cache) return new FileStreamEditorCached(io, file, newLine);
            else return new FileStreamEditor(io, file, newLine);
        }
        #endregion

        #region Controls, ToolStripItem
        /// <summary>
        /// Control collections are non-generic, so Cast gives a typed sequence that LINQ and the
        /// walkers below can use.
        /// </summary>
        public static IEnumerable<System.Windows.Forms.Control> AsEnumerable(this System.Windows.Forms.Control.ControlCollection collection)
        {
            Checker.NotNull(collection);
            var results = collection.Cast<System.Windows.Forms.Control>().AsEnumerable();
            return results;
        }
        public static IEnumerable<System.Windows.Forms.ToolStripItem> AsEnumerable(this System.Windows.Forms.ToolStripItemCollection collection)
        {
            Checker.NotNull(collection);
            var results = collection.Cast<System.Windows.Forms.ToolStripItem>().AsEnumerable();
            return results;
        }

        public static IEnumerable<System.Windows.Forms.Control> Controls(this System.Windows.Forms.Control control, bool deep = true)
        {
            Checker.NotNull(control);
            // The deep walk starts from a one-element sequence holding the control and expands it
            // through ControlsCore with SelectAll; the shallow form returns only direct children
            // and menus.
            if (deep) return control.Cache().Repeat(1).SelectAll(ControlsCore);
            else return ControlsCore(control);
        }

        public static IEnumerable<System.Windows.Forms.ToolStripItem> StripItems(this System.Windows.Forms.Control control, bool deep = true)
        {
            Checker.NotNull(control);
            // Walks all controls deeply first, takes the items of every ToolStrip found, then
            // expands drop-down items recursively, so nested menu items are reached.
            if (deep) return control.Cache().Repeat(1).SelectAll(ControlsCore).SelectMany(StripItemsCore).SelectAll(StripItemsCore);
            else return StripItemsCore(control);
        }

        public static IEnumerable<System.Windows.Forms.ToolStripItem> StripItems(this System.Windows.Forms.ToolStripItem strip, bool deep = true)
        {
            Checker.NotNull(strip);
            // Expands the item's drop-down children recursively.
            if (deep) return strip.Cache().Repeat(1).SelectAll(StripItemsCore);
            else return StripItemsCore(strip);
        }

        private static IEnumerable<System.Windows.Forms.Control> ControlsCore(this System.Windows.Forms.Control control)
        {
            System.Collections.Generic.IEnumerable<System.Windows.Forms.Control> result;
            // Child controls plus the context menu strip and, for a Form, its main menu strip,
            // neither of which is in the Controls collection; either may be unset.
            result = control.Controls.AsEnumerable().ConcatItem
                (
                    control.ContextMenuStrip,
                    control.Cache<System.Windows.Forms.Form>().IfNotNull(form => form.MainMenuStrip)
                ).Where();
            return result;
        }

        private static IEnumerable<System.Windows.Forms.ToolStripItem> StripItemsCore(this System.Windows.Forms.Control control)
        {
            IEnumerable<System.Windows.Forms.ToolStripItem> result;
            // Only a ToolStrip has items; for any other control IfNotNull gives null, which is
            // replaced through ToEmpty.
            result = control.Cache<System.Windows.Forms.ToolStrip>().IfNotNull(strip => strip.Items.AsEnumerable());
            return result = result ?? result.ToEmpty();
        }

        private static IEnumerable<System.Windows.Forms.ToolStripItem> StripItemsCore(this System.Windows.Forms.ToolStripItem strip)
        {
            IEnumerable<System.Windows.Forms.ToolStripItem> result;
            // Only drop-down items have children; other items fall back through ToEmpty.
            result = strip.Cache<System.Windows.Forms.ToolStripDropDownItem>().IfNotNull(drop => drop.DropDownItems.AsEnumerable());
            return result = result ?? result.ToEmpty();
        }
        #endregion

        #region binding
        /// <summary>
        /// The watcher's text is copied first, then each side updates the other when its text
        /// changes.
        /// </summary>
        public static void Bind(this ITextWatcher watcher, System.Windows.Forms.ToolStripItem strip)
        {
            Checker.ArgumentNotNull(strip);
            strip.Text = watcher.Text;
            strip.TextChanged += (_, __) => watcher.Text = strip.Text;
            watcher.TextChanged += () => strip.Text = watcher.Text;
        }

        public static void Bind(this ITextWatcher watcher, System.Windows.Forms.Control control, bool strict = false)
        {
            Checker.ArgumentNotNull(control);
            control.Text = watcher.Text;
            // strict copies to the watcher on every text change; otherwise only after the control
            // is validated, typically when focus leaves it.
            if (strict) control.TextChanged += (_, __) => watcher.Text = control.Text;
            else control.Validated += (_, __) => watcher.Text = control.Text;
            watcher.TextChanged += () => control.Text = watcher.Text;
        }
        
        /// <summary>
        /// No converter is passed, so the control property must already be of type T or the
        /// converter check fails.
        /// </summary>
        public static void Bind<T>(this ValueWatcher<T> watcher, System.Windows.Forms.Control control, string propertyName = "Value")
        {
            Bind<T, T>(watcher, control, null, propertyName);
        }

        public static void Bind<T1, T2>(this ValueWatcher<T1> watcher, System.Windows.Forms.Control control, IValueConverter<T1, T2> converter, string propertyName = "Value")
        {
            Checker.ArgumentNotNull(control);
            Checker.ArgumentNotNull(propertyName);
            // Reflection finds the property named propertyName and an event named propertyName +
            // "Changed"; with the default these are Value and ValueChanged, and both must exist.
            var propertyInfo = control.GetType().GetProperty(propertyName);
            var eventInfo = control.GetType().GetEvent(propertyName + "Changed");
            Checker.ArgumentTrue(propertyInfo != null);
            Checker.ArgumentTrue(eventInfo != null);
            Func<T1> getter = null;
            Action<T1> setter = null;
            // An exact type match binds the accessors directly; any other property type requires
            // the converter, used in both directions.
            if (propertyInfo.PropertyType == typeof(T1))
            {
                getter = propertyInfo.GetGetMethod().ToDelegate<Func<T1>>(control);
                setter = propertyInfo.GetSetMethod().ToDelegate<Action<T1>>(control);
            }
            else
            {
                Checker.ArgumentNotNull(converter);
                var s_getter = propertyInfo.GetGetMethod().ToDelegate<Func<T2>>(control);
                var s_setter = propertyInfo.GetSetMethod().ToDelegate<Action<T2>>(control);
                getter = () => converter.Convert(s_getter());
                setter = ss => s_setter(converter.Convert(ss));
            }
            Checker.ArgumentTrue(getter != null);
            Checker.ArgumentTrue(setter != null);
            // The watcher's current value is pushed to the control before either handler is
            // attached.
            setter(watcher.Value);
            // The handler is an EventHandler, so AddEventHandler needs the control's event to
            // accept that delegate type.
            EventHandler handler = (_, __) => watcher.Value = getter();
            eventInfo.AddEventHandler(control, handler);
            watcher.ValueChanged += () => setter(watcher.Value);
        }
        #endregion

        /// <summary>
        /// On focus all text is selected; Enter copies the text to the watcher, if any, and
        /// reselects a single-line box so the next entry replaces it.
        /// </summary>
        public static void SetupInputBox(this System.Windows.Forms.ToolStripTextBox textbox, ITextWatcher watcher = null)
        {
            Checker.NotNull(textbox);
            textbox.GotFocus += (_, __) => textbox.SelectAll();
            textbox.KeyDown += (_, e) =>
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Return)
                {
                    if (watcher != null) watcher.Text = textbox.Text;
                    if (!textbox.Multiline) textbox.SelectAll();
                }
            };
        }

        /// <summary>
        /// Same focus and Enter handling as the ToolStripTextBox overload, for a plain TextBox.
        /// </summary>
        public static void SetupInputBox(this System.Windows.Forms.TextBox textbox, ITextWatcher watcher = null)
        {
            Checker.NotNull(textbox);
            textbox.GotFocus += (_, __) => textbox.SelectAll();
            textbox.KeyDown += (_, e) =>
            {
                if (e.KeyCode == System.Windows.Forms.Keys.Return)
                {
                    if (watcher != null) watcher.Text = textbox.Text;
                    if (!textbox.Multiline) textbox.SelectAll();
                }
            };
        }

        public static PelsaVan.Collections.Generic.IGridCollection ShowOnDialog(this System.Collections.IEnumerable items, System.Windows.Forms.IWin32Window owner = null, bool expand = true)
        {
            // Builds a dialog holding a MatrixGridView over items, shows it modally, and returns
            // the grid's item collection after it closes.
            var tab = WindowForms.MatrixGridView(items, expand);
            var control = tab.CurrentControl() as MatrixGridView;
            tab.ShowDialog(owner);
            return control.Items;
        }

        public static ColoringTextBox.ColoringArgs ColoringArgs(this Text.StringSearchArgs args, System.Drawing.Color color, bool forText = true)
        {
            Checker.ArgumentNotNull(args);
            // The last constructor argument is fixed at 0.
            var result = new ColoringTextBox.ColoringArgs(args, color, forText, 0);
            return result;
        }

        public static System.Windows.Forms.DialogResult ShowDialogLocated(this System.Windows.Forms.Form form, System.Windows.Forms.IWin32Window owner = null,
            bool random = false, System.Drawing.Rectangle? bounds = null)
        {
            // Precedence: explicit bounds, then a random position, then the start-position and
            // owner rules below; the bounds path shows the form without an owner.
            if (bounds != null)
            {
                form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                form.Size = bounds.Value.Size;
                form.Location = bounds.Value.Location;
                return form.ShowDialog();
            }
            else if (random)
            {
                var rnd = new Random();
                // Each screen is weighted by its free area, the working area minus the form size;
                // a random draw below the total picks the screen whose running sum reaches it.
                // Example: free areas 100 and 300 give a total of 400; draws 0 through 100 pick
                // the first screen, higher draws the second.
                var sum = System.Windows.Forms.Screen.AllScreens.Select(scr =>
                {
                    var area = scr.WorkingArea.Size - form.Size;
                    return area.Width * area.Height;
                }).Sum();
                int ranked = rnd.Next(sum);
                foreach (var scr in System.Windows.Forms.Screen.AllScreens)
                {
                    var size = scr.WorkingArea.Size - form.Size;
                    ranked -= size.Width * size.Height;
                    if (ranked <= 0)
                    {
                        form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                        // The form is offset randomly within the free area so it stays inside the
                        // working area.
                        size = new System.Drawing.Size(rnd.Next(size.Width), rnd.Next(size.Height));
                        form.Location = scr.WorkingArea.Location + size;
                        return form.ShowDialog();
                    }
                }
            }
            // When no screen was picked, control continues here; CenterParent has no parent to
            // center on without an owner, so it becomes CenterScreen.
            if (form.StartPosition == System.Windows.Forms.FormStartPosition.CenterParent && owner == null)
            {
                form.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                return form.ShowDialog();
            }
            else if (owner is System.Windows.Forms.Form owner_form && owner_form.Visible)
            {
                var result = System.Windows.Forms.DialogResult.None;
                // Invoke runs ShowDialog on the owner's UI thread with the owner as parent; the
                // closure captures the result.
                owner_form.Invoke((Action)(() => result = form.ShowDialog(owner_form)));
                return result;
            }
            return form.ShowDialog();
        }

        public static IDialogSynchronizer ShowSync(this System.Windows.Forms.CommonDialog form,
            ADialogSyncCallback callBack = null,
            System.Windows.Forms.IWin32Window owner = null)
        {
            return new DialogSynchronizer(form, owner, callBack);
        }

        public static IWindowSynchronizer ShowSync(this System.Windows.Forms.Form form,
            ADialogSyncCallback callBack = null,
            System.Windows.Forms.IWin32Window owner = null,
            bool random = false, System.Drawing.Rectangle? bounds = null)
        {
            // A top-most owner would cover the new form, so the form is made top-most too before
            // its synchronizer is created.
            if (owner is System.Windows.Forms.Form ownerForm && ownerForm.TopMost) form.TopMost = true;
            return new FormSynchronizer(form, callBack, owner, random, bounds);
        }

        public static IWindow ParentWindow(this System.Windows.Forms.Control control)
        {
            // Starts from Parent, so the control itself is never returned.
            return control.Parent.ParentControl<IWindow>();
        }

        public static T ParentControl<T>(this System.Windows.Forms.Control control) where T : class
        {
            // The control is returned if it is already a T; otherwise the search moves to its
            // parent, and reaching null at the top of the chain yields null.
            var result = control.Cache()
                                .TypeSwitch()
                                .Case<T, T>(cast => cast)
                                .Default(() =>
                                    {
                                        if (control == null) return null;
                                        return control.Parent.ParentControl<T>();
                                    });
            return result;
        }
        #region select
        public static T ShowDialogSelect<T>(this ISelectionWindow<T> windowForm, T defaultItem = default(T), System.Windows.Forms.IWin32Window owner = null,
            string title = null, bool random = false, System.Drawing.Rectangle? bounds = null)
        {
            // defaultItem serves as both the initial item and the fallback: the window's Item is
            // returned after OK, and defaultItem otherwise.
            return ShowDialogSelectOrDefault(windowForm, defaultItem, defaultItem, owner, title, random, bounds);
        }

        public static T ShowDialogSelectOrDefault<T>(this ISelectionWindow<T> windowForm, T initialItem = default(T), T defaultResultItem = default(T),
            System.Windows.Forms.IWin32Window owner = null, string title = null, bool random = false, System.Drawing.Rectangle? bounds = null)
        {
            Checker.ArgumentNotNull(windowForm);
            // The window must be a Form because it is shown through ShowDialogLocated.
            Checker.ArgumentTrue(windowForm is System.Windows.Forms.Form);
            // The initial item is set before showing; the title is replaced only when one is
            // given.
            windowForm.Item = initialItem;
            if (title != null) windowForm.Title = title;
            var result = (windowForm as System.Windows.Forms.Form).ShowDialogLocated(owner, random, bounds);
            // Any result other than OK, such as Cancel or closing the window, returns
            // defaultResultItem instead of the window's Item.
            switch (result)
            {
                case System.Windows.Forms.DialogResult.OK: break;
                default: return defaultResultItem;
            }
            return windowForm.Item;
        }
        public static bool ShowTrueOrFalseDialog(this string checkString, System.Windows.Forms.IWin32Window owner = null)
        {
            // No default is given, so a cancelled dialog returns false.
            var result = WindowForms.Check(checkString).ShowDialogSelect(owner: owner);
            return result;
        }
        #endregion
    }
}
