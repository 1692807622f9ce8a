/*
 * Builds the menus, toolbar items, file binders and undo history for a syntax-coloring text editor
 * page. Edits go through a macro recorder that wraps the core editor, so each text change reaches
 * a nested history class; that class feeds back into the undo/redo menu items, the page's
 * unsaved-changes flag and optional highlighting of the ranges changed since the last save. A
 * search/replace dialog shares its search arguments with one tagged coloring rule, so the current
 * search pattern is also highlighted. A nested subclass opens a second page for editing the
 * recorded macro as text or C# code and plays it back on the owning page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// Menu set over a ColoringTextBox; attribute-marked members become menu, context-menu or
    /// toolbar commands, and the constructor wires the history, replace dialog and macro recorder
    /// together.
    /// </summary>
    public class ColoringTextMenuSet : MenuSetWithData<ColoringTextBox>
    {
        /// <summary>
        /// Group index passed to every Edit-menu attribute here; protected so the nested macro page
        /// can add its own command to the same group.
        /// </summary>
        protected const int indexEdit = 16;
        /// <summary>
        /// Group index for the three macro toolbar buttons.
        /// </summary>
        private const int indexMacro = 123;

        #region SerializationBase
        /// <summary>
        /// Each encoding in TextEncorders.Universal plus the default gets a "Text (name)" binder; a
        /// ".txt" binder for the default encoding and a UTF-8 ".rtf" binder are combined with them.
        /// The RTF binder's import callback returns false for any data, and its last condition
        /// reads Content.CanColoring.
        /// </summary>
        protected override IEnumerable<IOBinder> CreateBinders()
        {
            return
                TextEncorders.Universal.ConcatInFirst(TextEncorders.Default).Select
                (
                    encode => Files.Text(encode).CompositeBase.ChangeName("Text (" + TextEncorders.Name(encode) + ")")
                        .Bind(ImportText, () => ExportText())
                )
                .ConcatInFirst
                (
                    Files.Text(TextEncorders.Default, "txt").CompositeBase.ChangeName("Text (" + TextEncorders.Name(TextEncorders.Default) + ")")
                        .Bind(ImportText, () => ExportText()),
                    Files.Text(Encoding.UTF8, "rtf").CompositeBase.ChangeName("Rich Text")
                        .Bind(_ => false, () => ExportRtf(), () => false, () => Content.CanColoring)
                );
        }
        /// <summary>
        /// Reads the text before marking the checkpoint, so the history treats the exported text as
        /// the saved state and clears the page's close warning.
        /// </summary>
        private string ExportText()
        {
            var text = Editor.Text;
            _history.SetCheckPoint();
            return text;
        }
        private string ExportRtf()
        {
            var data = Content.Rtf;
            _history.SetCheckPoint();
            return data;
        }
        /// <summary>
        /// A freshly loaded document starts with an empty history whose checkpoint is the loaded
        /// text, so nothing can be undone past the load and the page reads as unmodified.
        /// </summary>
        protected bool ImportText(string data)
        {
            // IndexRange.Invalid is passed as the selection to set along with the loaded text.
            Editor.SetTextAndSelection(data, IndexRange.Invalid);
            _history.ResetHistory();
            _history.SetCheckPoint();
            return true;
        }
        #endregion

        #region HISTORY
        /// <summary>
        /// Undo and redo items are created here and enabled or disabled by HistoryStateUpdate as
        /// the history changes.
        /// </summary>
        private readonly ToolStripMenuItem _undo = new ToolStripMenuItem();
        private readonly ToolStripMenuItem _redo = new ToolStripMenuItem();
        /// <summary>
        /// Created first in the constructor, because the undo/redo handlers and the recorder's
        /// TextChanged handler all use it.
        /// </summary>
        readonly ColoringTextHistory _history;
        /// <summary>
        /// Called by the history on every state change and by IndicateHistory. It refreshes the
        /// manual highlight ranges only when IndicateHistory is on, and sets CheckClose whenever
        /// the current state is not the checkpoint, meaning there are unsaved edits.
        /// </summary>
        private void HistoryStateUpdate()
        {
            if (IndicateHistory)
            {
                Content.SetManualColoringRange(_history.ChangedRanges());
            }
            _undo.Enabled = _history.CanUndo;
            _redo.Enabled = _history.CanRedo;
            PageInfo.CheckClose.Value = !_history.IsCheckPoint;
        }
        #endregion

        #region COLORING TEXT
        /// <summary>
        /// Message that marks the one coloring rule shared with the search box.
        /// </summary>
        const string __found_message = "SEARCH PATTERN";
        /// <summary>
        /// Returns the coloring rule tagged with the search marker. If none is tagged and the list
        /// is empty, a yellow rule for the multi-line pattern \w+ is created first. Then the last
        /// rule in the list is claimed by setting its Message, so reading this property can change
        /// an existing rule's label.
        /// </summary>
        public ColoringTextBox.ColoringArgs Found
        {
            get
            {
                var found =
                    Content.ColoringArguments.Where(arg => arg.Message == __found_message)
                        .FirstOrDefault();
                if (found == null)
                {
                    if (Content.ColoringArguments.Length == 0)
                    {
                        Content.ColoringArguments = new []
                        {
                            StringSearchArgs.FromPattern(@"\w+", StringSearchOptions.MultiLine).ColoringArgs(Color.Yellow, false)
                        };
                    }
                    found = Content.ColoringArguments.LastOrDefault();
                    found.Message = __found_message;
                }
                return found;
            }
        }
        /// <summary>
        /// Every edit made through Editor passes through the macro recorder, which raises
        /// TextChanged for the history and records steps while recording is on.
        /// </summary>
        public TextMacroRecorder Editor
        {
            get { return _macro_recorder; }
        }
        #endregion

        #region EDIT
        readonly TextMacroRecorder _macro_recorder;
        readonly StringReplaceBox.EditDialog _replace_dialog;
        /// <summary>
        /// Toggled by the Record toolbar/menu item; SettingMacroEditor reacts to its changes and it
        /// is also handed to the recorder.
        /// </summary>
        readonly ValueWatcher<bool> _macro_record = new ValueWatcher<bool>();
        /// <summary>
        /// Shows or hides the separate macro editor page; see SettingMacroEditor.
        /// </summary>
        readonly ValueWatcher<bool> _macro_recorder_visible = new ValueWatcher<bool>();
        /// <summary>
        /// Page holding the macro text while it is visible; null when that page is closed.
        /// </summary>
        private MacroTextMenuSet _macro_menu;
        /// <summary>
        /// Order matters: the history must exist before the recorder's TextChanged handler is
        /// attached, and the replace dialog must exist before its box can supply the editor
        /// wrapper. With reset true, an empty document is opened once the page has loaded.
        /// </summary>
        protected ColoringTextMenuSet(PageInfo page, bool reset = false)
            : base(page)
        {
            _history = new ColoringTextHistory(this);
            _undo.Click += (__, _) => _history.Undo();
            _redo.Click += (__, _) => _history.Redo();

            _replace_dialog = StringReplaceBox.Dialog(StrictEachLineSearch, MakeLineTags());
            var box = _replace_dialog.ReplaceBox;
            // The callback runs when the search box's arguments change: identical pattern and
            // option are ignored, otherwise they are copied into the Found rule so the highlight
            // follows the search. The colors are reset only when the second argument is null.
            _macro_recorder = box.SetEditor(MakeCoreEditor(), (s, r) =>
                                  {
                                      if (Found.Args.Pattern == s.Pattern && Found.Args.Option == s.Option) return;
                                      s.CopyTo(Found.Args);
                                      if (r == null)
                                      {
                                          Content.ResetColor();
                                      }
                                  }, _macro_record);
            // Feeds every change range from the recorder into the history, where consecutive
            // typing or deleting may merge into one undo step.
            _macro_recorder.TextChanged += (info, _) => _history.RecordChanged(info);
            SettingMacroEditor();

            // Starts the search box on the shared Found rule so its pattern and the highlighted
            // pattern agree from the start.
            _replace_dialog.ReplaceBox.SearchBox.SetArguments(Found.Args);
            if (reset)
            {
                PageInfo.Loaded += () =>
                                   {
                                       Open("");
                                       Content.ResetColor();
                                   };
            }
        }

        /// <summary>
        /// Besides the base settings, overwrites an XML initializer file named after the
        /// ColoringArgs type with the current coloring rules, then exports the ReplaceInterface
        /// resource.
        /// </summary>
        protected override void SettingExporting()
        {
            base.SettingExporting();

            Files.SerialXml<ColoringTextBox.ColoringArgs[]>().Save
                (
                    Content.ColoringArguments,
                    Files.InitializerFile(typeof(ColoringTextBox.ColoringArgs).Name), FileOpenOptions.Override
                );
            StaticSerializableResource<ReplaceInterface>.Export();
        }

        protected override void SettingImported()
        {
            // Loads the rules from that same file; the current rules are passed in as the value to
            // use under InitialLoadDefault.
            Content.ColoringArguments = Files.SerialXml<ColoringTextBox.ColoringArgs[]>().Load
                (
                    Files.InitializerFile(typeof(ColoringTextBox.ColoringArgs).Name), FileOpenOptions.InitialLoadDefault,
                    Content.ColoringArguments);
            // Reading Found here also makes sure a rule carries the search marker after the rules
            // are replaced.
            Console.WriteLine(Found.Color);
            base.SettingImported();
        }
        #endregion

        #region EDIT_MENU
        /// <summary>
        /// Ctrl+Z; the item's Enabled state mirrors _history.CanUndo.
        /// </summary>
        [MenuStripItem(1, indexEdit, "Edit", -1, -1, Shortcut = Keys.Z | Keys.Control)]
        public ToolStripMenuItem Undo
        {
            get { return _undo; }
        }
        [MenuStripItem(2, indexEdit, -1, -1, Shortcut = Keys.Y | Keys.Control)]
        public ToolStripMenuItem Redo
        {
            get { return _redo; }
        }

        [ContextStripItem(1, 0)]
        [MenuStripItem(65, indexEdit, "Edit", -1, -1, Shortcut = Keys.X | Keys.Control)]
        public void Cut()
        {
            Content.Cut();
        }
        [ContextStripItem(2, 0)]
        [MenuStripItem(66, indexEdit, -1, -1, Shortcut = Keys.C | Keys.Control)]
        public void Copy()
        {
            Content.Copy();
        }
        [ContextStripItem(3, 0)]
        [MenuStripItem(67, indexEdit, -1, -1, Shortcut = Keys.V | Keys.Control)]
        public void Paste()
        {
            Content.Paste();
        }
        #endregion

        #region REPLACE
        /// <summary>
        /// Ctrl+F reopens the dialog on the shared Found rule; Ctrl+H (Replace) seeds the pattern
        /// with the selected text instead, because the flag is passed the opposite way.
        /// </summary>
        [MenuStripItem(129, indexEdit, -1, -1, Shortcut = Keys.F | Keys.Control)]
        public void Search()
        {
            ShowReplaceDialog(false);
        }
        [MenuStripItem(130, indexEdit, -1, -1, Shortcut = Keys.H | Keys.Control)]
        public void Replace()
        {
            ShowReplaceDialog(true);
        }
        [MenuStripItem(131, indexEdit, -1, -1, Shortcut = Keys.H | Keys.Control | Keys.Shift)]
        public Form ReplaceDialog
        {
            get { return _replace_dialog; }
        }
        /// <summary>
        /// A true flag puts the current selection into the search box as its pattern; a false flag
        /// restores the Found rule's arguments. Show followed by Focus brings the dialog forward
        /// even when it is already open.
        /// </summary>
        void ShowReplaceDialog(bool search)
        {
            var selection = Editor.SelectedText;
            if (search)
            {
                _replace_dialog.ReplaceBox.SearchBox.SetPattern(selection);
            }
            else
            {
                _replace_dialog.ReplaceBox.SearchBox.SetArguments(Found.Args);
            }
            _replace_dialog.Show();
            _replace_dialog.Focus();
        }

        /// <summary>
        /// Cuts the first character of each line. For "abc" the pattern matches group 2 "a" and
        /// group 3 "bc", so the line becomes "bc" and "a" is copied; a one-character line "x" falls
        /// to group 4, becoming empty and copying "x"; an empty line matches the empty alternative
        /// and stays empty.
        /// </summary>
        [MenuStripItem(193, indexEdit, -1, -1, Shortcut = Keys.X | Keys.Control | Keys.Shift)]
        public void CutHead()
        {
            var search = StringSearchArgs.FromPattern(@"^((.)(.+?)|(.)|)$", StringSearchOptions.None | StringSearchOptions.MultiLine);
            var replace = StringEditArgs.FromPattern(@"\3", StringEditOptions.None);
            var copy = StringEditArgs.FromPattern(@"\2\4", StringEditOptions.None);
            CutWith(_macro_recorder, search, replace, copy, true);
        }
        /// <summary>
        /// Mirror of CutHead: for "abc" the lazy group 2 takes "ab" and group 3 takes "c", so the
        /// line becomes "ab" and "c" goes to the clipboard.
        /// </summary>
        [MenuStripItem(194, indexEdit, -1, -1, Shortcut = Keys.X | Keys.Control | Keys.Alt)]
        public void CutTail()
        {
            var search = StringSearchArgs.FromPattern(@"^((.+?)(.)|(.)|)$", StringSearchOptions.None | StringSearchOptions.MultiLine);
            var replace = StringEditArgs.FromPattern(@"\2", StringEditOptions.None);
            var copy = StringEditArgs.FromPattern(@"\3\4", StringEditOptions.None);
            CutWith(_macro_recorder, search, replace, copy, false);
        }
        /// <summary>
        /// Builds the copied text first and gives up when the recorder returns null. When the
        /// clipboard has as many lines as the copy, the two are joined line by line: with zipTail
        /// the cut text goes after the clipboard line, so clipboard "p\nq" plus cut heads "a\nb"
        /// gives "pa\nqb"; without it the cut text goes first, giving "ap\nbq". Repeated cuts
        /// therefore build up columns. The replace runs last, after the clipboard has been set.
        /// </summary>
        static void CutWith(TextMacroRecorder recorder, StringSearchArgs s, StringEditArgs r, StringEditArgs rcopy, bool zipTail)
        {
            // Same source flags for reading the copy and for the replace, so both work on the same
            // matched region.
            const StringSearchPlaces copySource = StringSearchPlaces.Origin | StringSearchPlaces.ReplaceTargeted;
            var copy = recorder.GetText(copySource, s, rcopy);
            if (copy == null) return;
            var clip = Clipboard.GetText();
            if (clip != null)
            {
                var copyLines = copy.SplitToLines();
                var clipLines = clip.SplitToLines();
                if (copyLines.Length == clipLines.Length)
                {
                    copy =
                        copyLines.Zip(clipLines,
                                      (copyl, clipl) => zipTail ? clipl + copyl : copyl + clipl).ToSingleStringLines();
                }
            }
            else
            {
                // Converts the recorder's line separator to CR LF before the copy is put on the
                // clipboard.
                copy = copy.Replace(recorder.NewLine, "\r\n");
            }
            Clipboard.SetText(copy);
            recorder.InvokeReplace(copySource, s, r);
        }

        [MenuStripItem(195, indexEdit, -1, -1, Shortcut = Keys.V | Keys.Control | Keys.Shift)]
        public void PasteHead()
        {
            PasteLines(_macro_recorder, @"\#0\1");
        }
        [MenuStripItem(196, indexEdit, -1, -1, Shortcut = Keys.V | Keys.Control | Keys.Alt)]
        public void PasteTail()
        {
            PasteLines(_macro_recorder, @"\1\#0");
        }

        /// <summary>
        /// Inserts clipboard lines cyclically: the target line number modulo the clipboard line
        /// count picks the line. With clipboard "A\nB" and five target lines, the inserted lines
        /// are A, B, A, B, A. The pattern decides whether the tag goes before (\#0\1) or after
        /// (\1\#0) the matched line.
        /// </summary>
        static void PasteLines(TextMacroRecorder recorder, string editPattern)
        {
            var clip = Clipboard.GetText();
            if (clip == null) return;
            var lines = clip.SplitToLines();
            const StringSearchPlaces copySource = StringSearchPlaces.Origin | StringSearchPlaces.ReplaceTargeted;
            var search = StringSearchArgs.FromPattern(@"^((.+?)|)$", StringSearchOptions.None | StringSearchOptions.MultiLine);
            var replace = StringEditArgs.FromPattern(editPattern, StringEditOptions.None | StringEditOptions.TextTag);
            // The line index comes from the start of the match within the limited range, so
            // numbering restarts at the range being replaced.
            replace.TextTagFunction = (source, _, __) => lines[source.LineInLimitedRange(source.InnerRangeInLimited.Start) % lines.Length];

            recorder.InvokeReplace(copySource, search, replace);
        }

        /// <summary>
        /// Counter for the numbering commands; it keeps its value between calls and is shown as the
        /// Integer menu item so the next number can be edited.
        /// </summary>
        private readonly ValueTextBinderInt _integer = new ValueTextBinderInt();
        [MenuStripItem(197, indexEdit, -1, -1, Shortcut = Keys.Oemplus | Keys.Alt)]
        public virtual void InsertDate()
        {
            Content.Paste(DateTime.Now.ToLongDateString());
        }

        [MenuStripItem(198, indexEdit, -1, -1, Shortcut = Keys.OemSemicolon | Keys.Alt)]
        public virtual void InsertTime()
        {
            Content.Paste(DateTime.Now.ToLongTimeString());
        }

        [MenuStripItem(199, indexEdit, -1, -1, Shortcut = Keys.V | Keys.Control | Keys.Shift | Keys.Alt)]
        public void InsertNumberToHead()
        {
            InsertNumberCore(@"\@@@\1");
        }
        [MenuStripItem(200, indexEdit, -1, -1)]
        public void InsertNumberToTail()
        {
            InsertNumberCore(@"\1\@@@");
        }

        /// <summary>
        /// Numbers each matched line with the counter, formatted "D3" (zero-padded to three
        /// digits): starting at 7, three lines get 007, 008, 009, and the counter is left at 10.
        /// The pattern places the number before or after the line.
        /// </summary>
        private void InsertNumberCore(string repalcement)
        {
            const StringSearchPlaces copySource = StringSearchPlaces.Origin | StringSearchPlaces.ReplaceTargeted;
            var search = StringSearchArgs.FromPattern(@"^((.+?)|)$", StringSearchOptions.None | StringSearchOptions.MultiLine);
            var replace = StringEditArgs.FromPattern(repalcement, StringEditOptions.None | StringEditOptions.NumberTag);
            replace.NumberTagFunction = (_, __, ___) => (_integer.Value++).ToString("D3");

            Editor.InvokeReplace(copySource, search, replace);
        }

        [MenuStripItem(201, indexEdit, -1, -1)]
        public ValueTextBinderInt Integer
        {
            get { return _integer; }
        }

        [ToolStripItem(1, "●", indexMacro, "Macro", BaseStrip = StripPlace.ToolBottom)]
        [MenuStripItem(513, indexEdit, -1, -1)]
        public ValueWatcher<bool> RecordMacro
        {
            get { return _macro_record; }
        }
        [ToolStripItem(3, " >", indexMacro, null, BaseStrip = StripPlace.ToolBottom)]
        [MenuStripItem(515, indexEdit, -1, -1)]
        public void PlayMacro()
        {
            // Replays the recorded macro, passing the replace dialog's edit box and its text tag.
            _macro_recorder.InvokeMacro(_replace_dialog.ReplaceBox.EditBox.TextTag,_replace_dialog.ReplaceBox.EditBox);
        }

        [ToolStripItem(2, "[ ]", indexMacro, null, BaseStrip = StripPlace.ToolBottom)]
        [MenuStripItem(514, indexEdit, -1, -1)]
        public ValueWatcher<bool> MacroEditor
        {
            get { return _macro_recorder_visible; }
        }
        /// <summary>
        /// Hooks both macro watchers. Turning recording on re-applies the current text and
        /// selection through the recorder. Showing the macro editor creates its page once, swaps
        /// the recorder's macro editor for that page's editor and loads the previous macro text
        /// into it; hiding it closes the page and moves the text and selection back. If the page
        /// refuses to close, the flag is set back to true so it still matches the open page.
        /// </summary>
        void SettingMacroEditor()
        {
            _macro_record.ValueChanged +=
                () =>
                {
                    if (_macro_record.Value)
                    {
                        _macro_recorder.SetTextAndSelection(Editor.Text, Editor.Selection);
                    }
                };
            _macro_recorder_visible.ValueChanged
                += () =>
                       {
                           if (_macro_recorder_visible.Value)
                           {
                               if (_macro_menu == null)
                               {
                                   _macro_menu =
                                       PageInfo.AddPage(MacroEditorFactory(), null) as MacroTextMenuSet;
                               }
                               _macro_menu.PageInfo.Title = PageInfo.Title + " -M";
                               // Closing the page directly also clears the visibility flag.
                               _macro_menu.PageInfo.Closed += () => _macro_recorder_visible.Value = false;
                               var rejected = _macro_recorder.MacroEditor;
                               _macro_recorder.MacroEditor = _macro_menu.Editor;
                               _macro_menu.Open(rejected.Text);
                           }
                           else
                           {
                               if (_macro_menu.PageInfo.ClosePage())
                               {
                                   var rejected = _macro_recorder.MacroEditor;
                                   _macro_recorder.MacroEditor = null;
                                   _macro_menu = null;
                                   _macro_recorder.MacroEditor.SetTextAndSelection(rejected.Text,
                                                                                   rejected.Selection);
                               }
                               else
                               {
                                   _macro_recorder_visible.Value = true;
                               }
                           }
                       };
        }

        /// <summary>
        /// The captured owner lets the new macro page reach this page's recorder; SkipTextSet is
        /// turned on for that page's content.
        /// </summary>
        public TabForm.IContentsFactory MacroEditorFactory()
        {
            var owner = this;
            return TabForm.PageFactory
                (
                    "MacroEditor", (pageInfo, arg) => new MacroTextMenuSet(pageInfo, owner) { Content = { SkipTextSet = true } },
                    true
                );
        }
        #endregion

        #region COLORING TEXT MENU
        /// <summary>
        /// Virtual so derived pages can supply another core editor; the recorder wraps whatever
        /// this returns.
        /// </summary>
        protected virtual TextEditor MakeCoreEditor()
        {
            return Content.GetEditor();
        }

        /// <summary>
        /// Passed to the replace dialog when it is created; false here, derived pages may override.
        /// </summary>
        protected virtual bool StrictEachLineSearch
        {
            get { return false; }
        }

        /// <summary>
        /// Supplies one line tag keyed "LineNumber", built from Content.ListItems and wrapped in a
        /// cache.
        /// </summary>
        protected virtual KeyValuePair<string, Func<int,string>>[] MakeLineTags()
        {
            var factory = TypeInference<int>.Factory;
            return TypeInference.Array
                (
                    TypeInference.Cache(factory.Func<string>(Content.ListItems)).WithKey("LineNumber")
                );
        }
        #endregion

        #region PAGE
        /// <summary>
        /// Registers the "Text" page kind; the page's SkipTextSet is set to the result of opening
        /// the argument.
        /// </summary>
        public static TabForm.IContentsFactory PageFactory()
        {
            return TabForm.PageFactory
                (
                    "Text", (pageInfo, arg) =>
                            {
                                var menu = new ColoringTextMenuSet(pageInfo);
                                menu.Content.SkipTextSet = menu.Open(arg);
                                return menu;
                            }
                ,
                    true
                );
        }
        #endregion

        #region MENU
        /// <summary>
        /// Apply updates the font and color live; OK sets them again. Cancel after Apply keeps the
        /// applied values. Any exception from building or showing the dialog goes to Checker.Inform
        /// instead of propagating.
        /// </summary>
        [MenuStripItem(0, indexVisual, -1, -1)]
        public void Font()
        {
            try
            {
                var dialog =
                    new FontDialog
                        {
                            FontMustExist = true,
                            AllowVectorFonts = true,
                            AllowVerticalFonts = true,
                            AllowSimulations = true,
                            ShowColor = true,
                            ShowEffects = true,
                            FixedPitchOnly = true,
                            Font = ControlFont,
                            Color = ControlTextColor,
                            ShowApply = true
                        };
                dialog.Apply += (_, __) =>
                                {
                                    ControlTextColor = dialog.Color;
                                    ControlFont = dialog.Font;
                                };
                if (dialog.ShowDialog(PageInfo.Window) == DialogResult.OK)
                {
                    ControlTextColor = dialog.Color;
                    ControlFont = dialog.Font;
                }
            }
            catch (Exception ex)
            {
                Checker.Inform(ex);
            }
        }

        [MenuStripItem(1, indexVisual, -1, -1)]
        public void DefaultBackgroundColor()
        {
            // The current color is passed as both the start and the fallback value, so cancelling
            // leaves it unchanged and the setter returns early.
            var original = ControlBackgroundColor;
            ControlBackgroundColor =
                WindowForms.ColorBrowser().ShowDialogSelectOrDefault(original, original, PageInfo.Window);
        }

        [MenuStripItem(2, indexVisual, -1, -1)]
        public void DefaultTextColor()
        {
            var original = ControlTextColor;
            ControlTextColor =
                WindowForms.ColorBrowser().ShowDialogSelectOrDefault(original, original, PageInfo.Window);
        }

        [MenuStripItem(3, indexVisual, -1, -1)]
        public void ColoringDialog()
        {
            // The dialog gets clones, so edits to the rules take effect only when it returns a
            // non-null result.
            var result =
                new ColoringArgsDialog().ShowDialogSelectOrDefault(Content.ColoringArguments.Select(arg => arg.Clone()),
                                                                   parentWindow: PageInfo.Window);
            if (result != null)
            {
                Content.ColoringArguments = result.ToArray();
                // Reading Found marks the search rule again in the new list.
                Console.WriteLine(Found.Color);
                Content.ResetColor();
            }
        }

        [MenuStripItem(65, indexVisual, -1, -1, Shortcut = Keys.F3 | Keys.Alt)]
        public bool Coloring
        {
            get { return Content.CanColoring; }
            set
            {
                if (Content.CanColoring ^ value)
                {
                    _history.IgnoreRecording(() => Content.CanColoring = value);
                    _history.RecordColoring();
                }
            }
        }

        [MenuStripItem(66, indexVisual, -1, -1, Shortcut = Keys.F5 | Keys.Alt)]
        public bool IndicateHistory
        {
            get { return Content.ManualyColoring; }
            set
            {
                if (Content.ManualyColoring ^ value)
                {
                    Content.ManualyColoring = value;
                    HistoryStateUpdate();
                    Content.ResetColor();
                }
            }
        }

        [ApplicationSetting]
        public Font ControlFont
        {
            get { return Content.Font; }
            // After a font change the text is cleared and set again with the same selection, so
            // the editor lays it out anew with the new font.
            set
            {
                Content.Font = value;
                var text = Editor.Text;
                var selection = Editor.Selection;
                Content.ResetText();
                Editor.SetTextAndSelection(text, selection);
            }
        }
        [ApplicationSetting]
        public Color ControlBackgroundColor
        {
            get { return Content.TextAreaBackColor; }
            set
            {
                // ToArgb compares the color value only; Color's == also compares names, so
                // Color.Red and Color.FromArgb(255, 0, 0) would count as different without it.
                if (Content.TextAreaBackColor.ToArgb() == value.ToArgb()) return;
                Content.TextAreaBackColor = value;
                Content.ResetColor();
            }
        }
        [ApplicationSetting]
        public Color ControlTextColor
        {
            get { return Content.ForeColor; }
            set
            {
                if (Content.ForeColor.ToArgb() == value.ToArgb()) return;
                Content.ForeColor = value;
                Content.ResetColor();
            }
        }

        #endregion

        public override string ToString()
        {
            return "Text";
        }

        #region HISTORY
        /// <summary>
        /// Turns recorded objects into undoable states and keeps, on each text state, a cached
        /// union of the ranges changed between it and the checkpoint.
        /// </summary>
        private sealed class ColoringTextHistory:ApplicationHistory
        {
            private const string __coloring = "COLORING";
            private readonly ColoringTextMenuSet _owner;

            /// <summary>
            /// Cached unions are measured from the checkpoint, so all of them become stale when the
            /// checkpoint moves and are cleared before the owner refreshes.
            /// </summary>
            protected override void OnCheckPointChanged()
            {
                foreach (var state in AllStates().OfType<TextChanged>())
                {
                    state.CombinedFromCheckPoint = null;
                }
                OnStateChanged();
            }

            protected override void OnStateChanged()
            {
                _owner.HistoryStateUpdate();
            }

            /// <summary>
            /// Returns the ranges to highlight. When the checkpoint is ahead (the saved state has
            /// been undone), it uses the next state and origin positions; otherwise it uses the
            /// current state and result positions. Consecutive text states are pushed from nearest
            /// to farthest, stopping at one whose union is cached, then popped so each nearer
            /// state's union builds on the farther one's. For current C, then B, then A with A
            /// cached, B gets A's union combined with B's ranges, and C gets B's union combined
            /// with C's. A popped state without a cached union adds none of its own ranges.
            /// </summary>
            public IEnumerable<IndexRange> ChangedRanges()
            {
                if (CheckPointIsNext)
                {
                    var state = Next as TextChanged;
                    if (state == null)
                    {
                        return Enumerable.Empty<IndexRange>();
                    }
                    if (state.CombinedFromCheckPoint == null)
                    {
                        // The stack is pooled and cleared before use, then returned.
                        var stack = StaticContainer<Stack<TextChanged>>.Take();
                        stack.Clear();
                        // Skip(1) leaves out the first state of the walk, since in this branch the
                        // state used for the result is Next.
                        foreach (var s in CurrentToCheckPoint().Skip(1).Select(state1 => state1 as TextChanged).TakeWhile(state1 => state1 != null))
                        {
                            stack.Push(s);
                            if (s.CombinedFromCheckPoint != null) break;
                        }
                        if (stack.Count == 1)
                        {
                            var s = stack.Peek();
                            s.CombinedFromCheckPoint = s.Ranges;
                        }
                        else while (stack.Count >= 2)
                        {
                            var f = stack.Pop();
                            var s = stack.Peek();
                            if (f.CombinedFromCheckPoint != null)
                            {
                                // In this branch a state's own ranges are combined first and the
                                // farther union second; the other branch uses the reverse order.
                                s.CombinedFromCheckPoint = s.Ranges.Combine(f.CombinedFromCheckPoint);
                            }
                            else
                            {
                                s.CombinedFromCheckPoint = s.Ranges;
                            }
                        }
                        StaticContainer<Stack<TextChanged>>.Return(stack);
                    }
                    if (state.CombinedFromCheckPoint == null)
                    {
                        return Enumerable.Empty<IndexRange>();
                    }
                    return state.CombinedFromCheckPoint.Ranges.Select(range => range.InOrigin);
                }
                else
                {
                    var state = Current as TextChanged;
                    if (state == null)
                    {
                        return Enumerable.Empty<IndexRange>();
                    }
                    if (state.CombinedFromCheckPoint == null)
                    {
                        var stack = StaticContainer<Stack<TextChanged>>.Take();
                        stack.Clear();
                        foreach (var s in CurrentToCheckPoint().Select(state1 => state1 as TextChanged).TakeWhile(state1 => state1 != null))
                        {
                            stack.Push(s);
                            if (s.CombinedFromCheckPoint != null) break;
                        }
                        if (stack.Count == 1)
                        {
                            var s = stack.Peek();
                            s.CombinedFromCheckPoint = s.Ranges;
                        }
                        else while (stack.Count >= 2)
                        {
                            var f = stack.Pop();
                            var s = stack.Peek();
                            if (f.CombinedFromCheckPoint != null)
                            {
                                s.CombinedFromCheckPoint = f.CombinedFromCheckPoint.Combine(s.Ranges);
                            }
                            else
                            {
                                s.CombinedFromCheckPoint = s.Ranges;
                            }
                        }
                        StaticContainer<Stack<TextChanged>>.Return(stack);
                    }
                    if (state.CombinedFromCheckPoint == null)
                    {
                        return Enumerable.Empty<IndexRange>();
                    }
                    return state.CombinedFromCheckPoint.Ranges.Select(range => range.InResult);
                }
            }

            public ColoringTextHistory(ColoringTextMenuSet owner)
            {
                _owner = owner;
            }
            public void RecordColoring()
            {
                Record(__coloring);
            }
            public void RecordChanged(StringChangedRanges args)
            {
                Record(args);
            }
            /// <summary>
            /// The marker string yields a coloring toggle, change ranges yield a text change, and
            /// any other argument yields a snapshot of the full text and selection. Because both
            /// operands are strings, == compares their contents.
            /// </summary>
            protected sealed override State MakeState(object arg)
            {
                if (__coloring == arg as string)
                {
                    return new ColoringState(_owner);
                }
                if (arg is StringChangedRanges)
                {
                    return new TextChanged(_owner, (StringChangedRanges)arg);
                }
                return new TextState(_owner);
            }
            /// <summary>
            /// Whole-document snapshot: text and selection are captured when the state is made, and
            /// Apply restores them.
            /// </summary>
            sealed class TextState : State.Result
            {
                readonly ColoringTextMenuSet _owner;
                readonly string _text;
                readonly IndexRange _selection;
                public TextState(ColoringTextMenuSet owner)
                {
                    _owner = owner;
                    _text = owner.Editor.Text;
                    _selection = owner.Editor.Selection;
                }
                public sealed override void Apply()
                {
                    _owner.Editor.SetTextAndSelection(_text, _selection);
                }
            }
            /// <summary>
            /// One edit, with its change ranges and the selection captured when the state was made.
            /// CombinedFromCheckPoint caches the union used by ChangedRanges.
            /// </summary>
            class TextChanged : State.Result
            {
                readonly ColoringTextMenuSet _owner;
                readonly StringChangedRanges _ranges;
                readonly IndexRange _selection;
                public StringChangedRanges CombinedFromCheckPoint { get; set; }
                public StringChangedRanges Ranges
                {
                    get { return _ranges; }
                }
                public TextChanged(ColoringTextMenuSet owner, StringChangedRanges ranges)
                    : this(owner, ranges, owner.Editor.Selection)
                {
                }
                private TextChanged(ColoringTextMenuSet owner, StringChangedRanges ranges, IndexRange selection)
                {
                    _owner = owner;
                    _ranges = ranges;
                    _selection = selection;
                    CombinedFromCheckPoint = null;
                }
                /// <summary>
                /// Merges runs of typing and deleting into one undo step. An empty change yields
                /// the next state, and an empty next is absorbed. Two single-range changes merge
                /// when the second starts from this one's text and either both are insertions with
                /// the second (at most two characters) starting where the first ended, or both are
                /// deletions next to each other. Typing "a" at 5 (result 5..6) then "b" at 6
                /// merges; backspacing at 10 (result starts at 9) then deleting 8..9 (ends at 9)
                /// merges. Null means no merge. The merged state keeps the first selection.
                /// </summary>
                public sealed override State TryToCombine(State next)
                {
                    if (_ranges.Ranges.Count == 0) return next;
                    var next0 = next as TextChanged;
                    if (next0 != null)
                    {
                        if (next0._ranges.Ranges.Count == 0)
                        {
                            return this;
                        }
                        if (_ranges.Text == next0._ranges.Origin
                            && _ranges.Ranges.Count == 1 && next0._ranges.Ranges.Count == 1)
                        {
                            var current = _ranges.Ranges[0];
                            var target = next0._ranges.Ranges[0];
                            if (current.InOrigin.Length == 0 && current.InResult.Next == target.InOrigin.Start
                                && target.InOrigin.Length == 0 && (target.InResult.Length <= 2))
                            {
                                return new TextChanged(_owner, _ranges.Combine(next0._ranges), _selection);
                            }
                            if ((current.InResult.Length == 0) && (target.InResult.Length == 0)
                                && (current.InResult.Next == target.InOrigin.Start
                                    || current.InResult.Start == target.InOrigin.Next))
                            {
                                return new TextChanged(_owner, _ranges.Combine(next0._ranges), _selection);
                            }
                        }
                    }
                    return null;
                }
                public sealed override void Apply()
                {
                    // Restores the text after the change together with the selection captured when
                    // the state was made.
                    _owner.Editor.SetTextAndSelection(_ranges.Text, _selection);
                }
            }

            /// <summary>
            /// Undo sets the opposite of the captured coloring flag and Apply sets the captured
            /// value.
            /// </summary>
            sealed class ColoringState : State.Change
            {
                readonly ColoringTextMenuSet _owner;
                readonly bool _can_coloring;
                public ColoringState(ColoringTextMenuSet owner)
                {
                    _owner = owner;
                    _can_coloring = owner.Coloring;
                }
                public sealed override void Undo()
                {
                    _owner.Coloring = !_can_coloring;
                }
                public sealed override void Apply()
                {
                    _owner.Coloring = _can_coloring;
                }
            }
        }

        #endregion

        /// <summary>
        /// Macro editor page: its text is the owner's recorded macro, it can be saved and loaded as
        /// C# code, and F5 plays the macro on the owning page.
        /// </summary>
        class MacroTextMenuSet : ColoringTextMenuSet
        {
            const int indexMacro2 = 1234;

            private readonly ColoringTextMenuSet _owner;
            public MacroTextMenuSet(PageInfo page, ColoringTextMenuSet owner)
                : base(page)
            {
                owner.ArgumentNotNull(1);
                _owner = owner;
            }

            /// <summary>
            /// The page's text is exported through ExportText, which also sets this page's
            /// checkpoint, and is wrapped into code by the owner's recorder.
            /// </summary>
            private string ExportCode()
            {
                var code = _owner._macro_recorder.CreateCode(ExportText());
                return code;
            }
            /// <summary>
            /// Extracts the inner code through the owner's recorder and loads it as plain text,
            /// which also resets this page's history.
            /// </summary>
            private bool ImportCode(string data)
            {
                ImportText(_owner._macro_recorder.GetInnerCode(data));
                return true;
            }
            /// <summary>
            /// Adds a UTF-8 ".cs" binder to the inherited text and RTF binders.
            /// </summary>
            protected override IEnumerable<IOBinder> CreateBinders()
            {
                return
                   base.CreateBinders()
                        .ConcatInFirst(
                        Files.Text(Encoding.UTF8, "cs").CompositeBase.ChangeName("C# code")
                        .Bind(ImportCode, () => ExportCode()));
            }

            [ToolStripItem(1, ">", indexMacro2, "MacroPlayer", BaseStrip = StripPlace.ToolTop)]
            [MenuStripItem(257, indexEdit, -1, -1, Shortcut = Keys.F5)]
            public void InvokeMacro()
            {
                _owner.PlayMacro();
            }
        }
    }
}
