/*
 * Models editable text with a selection. Public members forward to internal CoreImpl methods,
 * implemented by two nested kinds: Core, which stores the text through overridable hooks and turns
 * each edit into a StringChangedRanges record, and Composite, which wraps other editors and
 * translates text and indices between its newline convention and theirs. An edit passes through
 * the CheckValuesCore handlers, which may rewrite the change and selection by ref, is then applied
 * by SetValuesImpl, and is finally reported through TextChanged and TextChangedCore. A Composite
 * subscribes to its base's two core events so that edits on the base run through its own checks
 * and notifications. While Sync is false, set only inside Direct, checks and notifications are
 * skipped.
 */
using static Several.EveryMethod;
using System;
using static System.Math;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Int32 = System.Int32;
using String = System.String;

using PelsaVan;
using PelsaVan.Text;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;

namespace PelsaVan.Windows.Forms
{
    public abstract partial class TextEditor : PelsaVan.ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// The private constructor means only types nested in TextEditor can derive from it.
        /// </summary>
        private TextEditor()
        {
        }
        /// <summary>
        /// Owns the actual text; subclasses supply storage through GetTextImpl, GetSelectionImpl
        /// and SetValuesImpl.
        /// </summary>
        public abstract class Core : TextEditor
        {
            protected Core()
            {
            }

            /// <summary>
            /// The text as read after the last applied change; ValuesChanged diffs against it.
            /// </summary>
            private string _old_text = "";

            /// <summary>
            /// Used when the storage has changed without passing through SetValuesCore: the
            /// difference between the last snapshot and the current text becomes the change.
            /// </summary>
            public void ValuesChanged()
            {
                var original             = _old_text;
                var text      = CoreImplGetText() ?? "";
                var selection = CoreImplGetSelection();
                ValuesChangedCore(original,text,selection);
            }

            private void ValuesChangedCore(string original, string text, IndexRange selection)
            {
                // When text is null, ranges stays null and only the selection is applied.
                StringChangedRanges ranges = null;
                if(text != null)
                {
                    // The change is built by comparing the original with the new text, and
                    // selection.Start is passed along to ChangeOrigin.
                    ranges = StringSource.FromOrigin(original).ChangeOrigin(text, selection.Start);
                }
                SetValuesCore(ranges, selection);
            }
            private void SetValuesCore(StringChangedRanges changedText, IndexRange selection)
            {
                // A call with neither a text change nor a valid selection does nothing and raises
                // no event.
                if(changedText == null && !selection.IsValid)
                {
                    return;
                }

                if(Sync && CheckValuesCore != null)
                {
                    // Handlers, including those of a wrapping Composite, may replace the change or
                    // selection before it is applied.
                    CheckValuesCore.Invoke(ref changedText, ref selection);
                }
                SetValuesImpl(changedText, selection);
                // The snapshot is taken after the change is stored, so the next ValuesChanged
                // diffs only later edits.
                _old_text = CoreImplGetText();
                if(Sync)
                {
                    // TextChanged can receive a null change here when only the selection moved.
                    if(TextChanged != null) { TextChanged.Invoke(changedText, selection); }
                    if(TextChangedCore != null) { TextChangedCore.Invoke(ref changedText, ref selection); }
                }
            }

            internal sealed override void CoreImplSetTextAndSelection(string text, IndexRange selection)
            {
                if(text != null)
                {
                    var original = CoreImplGetText() ?? "";
                    ValuesChangedCore(original, text, selection);
                }
                else
                {
                    // A null text makes this a selection-only update.
                    ValuesChangedCore(null, null, selection);
                }
            }
            internal sealed override void CoreImplReplace(StringSearchArgs search, StringEditArgs edit, IndexRange range = default(IndexRange))
            {
                Checker.ArgumentNotNull(search, 1, null);
                Checker.ArgumentNotNull(edit  , 1, null);
                
                string original = CoreImplGetText() ?? "";
                StringChangedRanges changedRange = StringSource.FromOrigin(original).ReplaceOrigin(search, edit, range);
                // Nothing matched: no change is applied and no event fires.
                if(changedRange == null || changedRange.Ranges.Count == 0)
                {
                    return;
                }
                IndexRange selection = IndexRange.Invalid;
                // The selection is moved to the changed text only when exactly one range changed;
                // with several, it stays Invalid and only the text is applied.
                if(changedRange.Ranges.Count == 1)
                {
                    selection = changedRange.Ranges[0].InResult;
                }
                SetValuesCore(changedRange, selection);
            }
            internal sealed override void CoreImplReplace(IndexRange range, string replacement)
            {
                Checker.ArgumentTrue(range.IsValid, 1, null);
                Checker.ArgumentNotNull(replacement, 1, null);
                
                string original = CoreImplGetText() ?? "";
                StringChangedRanges changedRange = StringSource.FromOrigin(original).ReplaceOrigin(range, replacement);
                if(changedRange == null || changedRange.Ranges.Count == 0)
                {
                    return;
                }
                IndexRange selection = IndexRange.Invalid;
                // Inserting at a caret (Length 0) leaves the selection Invalid; a replaced span
                // yields a selection at the range with its length changed to replacement.Length.
                if(range.Length > 0)
                {
                    selection = range.ChangeLength(replacement.Length);
                }
                SetValuesCore(changedRange, selection);
            }
            
            protected virtual string NewLineImpl()
            {
                return "\r\n";
            }

            /// <summary>
            /// The default reads the whole text; overrides can supply the length more cheaply.
            /// </summary>
            protected virtual int GetTextLengthImpl()
            {
                return (CoreImplGetText() ?? "").Length;
            }

            protected abstract IndexRange GetSelectionImpl();
            protected abstract string     GetTextImpl();
            protected abstract void       SetValuesImpl(StringChangedRanges changedText, IndexRange selection);

            /// <summary>
            /// Sealed so that subclasses can change behaviour only through the protected Impl
            /// hooks.
            /// </summary>
            internal sealed override string     CoreImplNewLine     () { return NewLineImpl      (); }
            internal sealed override string     CoreImplGetText     () { return GetTextImpl      (); }
            internal sealed override int        CoreImplGetTextLength() { return GetTextLengthImpl(); }
            internal sealed override IndexRange CoreImplGetSelection() { return GetSelectionImpl (); }
        }
        /// <summary>
        /// Wraps a base editor and hooks its CheckValuesCore and TextChangedCore, so edits made on
        /// the base pass through this editor's checks and events. Reads from the base are
        /// translated outward, and writes inward, by the newline correction modes.
        /// </summary>
        public abstract class Composite : TextEditor, IComposite<TextEditor>
        {
            public TextEditor CompositeBase
            {
                get { return _base; }
            }
            /// <summary>
            /// The index is reduced modulo the list count; with three bases, 4 selects index 1.
            /// Hooks are moved from the old base to the new one under a lock, and the corrections
            /// are recomputed because the new base may use another newline.
            /// </summary>
            [SuppressMessage("ReSharper", "ConvertToAutoProperty")]
            protected int BaseIndex
            {
                get { return _index; }
                set
                {
                    var index = value % _base_list.Count;
                    if(_index == index) return;
                    lock(_base_list)
                    {
                        _base.CheckValuesCore -= CheckValuesMethod;
                        _base.TextChangedCore -= TextChangedMethod;
                        _index = index;
                        _base = _base_list[index];
                        _base.CheckValuesCore += CheckValuesMethod;
                        _base.TextChangedCore += TextChangedMethod;
                    }
                    SetCorrectIndex();
                }
            }

            /// <summary>
            /// When null, this editor adopts the base's newline and no translation happens.
            /// </summary>
            private readonly string _new_line;
            private          TextEditor   _base;
            private readonly ReadOnlyVector<TextEditor> _base_list;
            private          int          _index;
            /// <summary>
            /// True while a search replace runs on the base, so that CheckValuesMethod translates
            /// the change it receives.
            /// </summary>
            private          bool         _replacing;
            /// <summary>
            /// Mode for text going into the base, chosen by the base's newline.
            /// </summary>
            private          NewLineCorrectIndex _correct_index_in;
            /// <summary>
            /// Mode for text read out of the base, chosen by this editor's newline.
            /// </summary>
            private          NewLineCorrectIndex _correct_index_out;

            /// <summary>
            /// Wraps a single base and passes no newline of its own.
            /// </summary>
            protected Composite(TextEditor @base) : this(null, @base.Cache().Repeat(1))
            {
            }
            private Composite(string newLine, IEnumerable<TextEditor> baseList)
            {
                // The first editor becomes the active base at index 0 and is hooked at once; the
                // rest are only stored for BaseIndex.
                Checker.ArgumentNotNull(baseList.First(), 1, null);

                _new_line    = newLine;
                _base        = baseList.First();
                _base.CheckValuesCore += CheckValuesMethod;
                _base.TextChangedCore += TextChangedMethod;
                _base_list   = baseList.Where().ToArray().ToReadOnlyVector();
                SetCorrectIndex();
            }

            /// <summary>
            /// Runs when the base is about to apply a change. During a search replace the change is
            /// built in the base's terms, so it is translated here first; then, while this editor
            /// is in sync, its own subscribers and CheckValuesImpl may rewrite it.
            /// </summary>
            private void CheckValuesMethod(ref StringChangedRanges changedText, ref IndexRange selection)
            {
                if(_replacing)
                {
                    Correct(false, ref changedText, ref selection);
                }
                if(Sync)
                {
                    if(this.CheckValuesCore != null) { CheckValuesCore.Invoke(ref changedText, ref selection); }
                    this.CheckValuesImpl(ref changedText, ref selection);
                }
            }
            private void TextChangedMethod(ref StringChangedRanges changedText, ref IndexRange selection)
            {
                if(Sync)
                {
                    // Selection-only changes (null) are not forwarded, but OnTextChangedInvoked
                    // still runs.
                    if(TextChanged != null && changedText != null) { TextChanged.Invoke(changedText, selection); }
                    if(TextChangedCore != null && changedText != null) { TextChangedCore.Invoke(ref changedText, ref selection); }
                    this.OnTextChangedInvoked();
                }
            }

            protected virtual void OnTextChangedInvoked()
            {
            }
            protected abstract void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection);

            /// <summary>
            /// Text and selection are translated into the base's convention, then set through the
            /// base's public method so that its checks run.
            /// </summary>
            internal sealed override void CoreImplSetTextAndSelection(string text, IndexRange selection)
            {
                Correct(false, ref text, ref selection);
                CompositeBase.SetTextAndSelection(text, selection);
            }
            internal sealed override void CoreImplReplace(StringSearchArgs search, StringEditArgs edit, IndexRange range = default(IndexRange))
            {
                // The search and edit arguments cannot be translated up front, so the flag lets
                // CheckValuesMethod translate the change while the base builds it; finally clears
                // the flag even when Replace throws.
                try
                {
                    this._replacing = true;
                    CompositeBase.Replace(search, edit, range);
                }
                finally
                {
                    this._replacing = false;
                }
            }
            internal sealed override void CoreImplReplace(IndexRange range, string replacement)
            {
                // Range and replacement are translated separately; for CRLF the replacement is
                // rebuilt only if it holds a CR or LF outside a CRLF pair.
                CorrectSelection(false, null, ref range);
                CorrectText(_correct_index_in, ref replacement, false);
                CompositeBase.Replace(range, replacement);
            }

            /// <summary>
            /// A newline of this editor's own takes precedence over the base's.
            /// </summary>
            internal sealed override string CoreImplNewLine  () { var text = _new_line ?? CompositeBase.CoreImplNewLine (); return text; }
            internal sealed override string CoreImplGetText  () { var text = CompositeBase.CoreImplGetText  (); CorrectText  (_correct_index_out, ref text, false); return text; }
            internal sealed override int CoreImplGetTextLength() { var text = CompositeBase.CoreImplGetTextLength(); CorrectLengthOut(ref text);            return text; }
            internal sealed override IndexRange CoreImplGetSelection() { var index = CompositeBase.CoreImplGetSelection(); CorrectSelection(true, null, ref index); return index; }

            public override string ToString()
            {
                return CompositeBase.ToString();
            }

            /// <summary>
            /// With no newline of its own, or the same one as the base, no translation happens.
            /// Otherwise outward text loses CRs when this editor uses "\n", gains CRs when it uses
            /// "\r\n" over a "\n" base, and is left as is (Undefined) in every other case. Inward
            /// text matches the base: all CRs stripped for a "\n" base, normalized to CRLF for a
            /// "\r\n" base. For own "\r\n" over a "\n" base: outward AddCR, inward LF.
            /// </summary>
            public void SetCorrectIndex()
            {
                var baseNewLine = CompositeBase.CoreImplNewLine();
                if(_new_line == null || _new_line == baseNewLine)
                {
                    _correct_index_in  = NewLineCorrectIndex.None;
                    _correct_index_out = NewLineCorrectIndex.None;
                    return;
                }

                if(_new_line == "\n")
                {
                    _correct_index_out = NewLineCorrectIndex.DeleteCR;
                }
                else if(_new_line == "\r\n" && baseNewLine == "\n")
                {
                    _correct_index_out = NewLineCorrectIndex.AddCR;
                }
                else
                {
                    _correct_index_out = NewLineCorrectIndex.Undefined;
                }

                if(baseNewLine == "\n")
                {
                    _correct_index_in = NewLineCorrectIndex.LF;
                }
                else if(baseNewLine == "\r\n")
                {
                    _correct_index_in = NewLineCorrectIndex.CRLF;
                }
                else
                {
                    _correct_index_in = NewLineCorrectIndex.Undefined;
                }
            }

            /// <summary>
            /// These three apply the same conversions as CorrectText, but to the result text of
            /// each changed range.
            /// </summary>
            private static string CorrectDeleteCR(StringChangedRanges.ChangedRange range)
            {
                var text = range.TextInResult.Replace("\r", "");
                return text;
            }
            private static string CorrectAddCR(StringChangedRanges.ChangedRange range)
            {
                var text = range.TextInResult.Replace("\n", "\r\n");
                return text;
            }
            private static string CorrectCRLF(StringChangedRanges.ChangedRange range)
            {
                // All CRs are removed, then every LF becomes CRLF: "a\rb\r\nc\n" becomes
                // "ab\r\nc\r\n", so a lone CR disappears rather than becoming a break.
                var text = StaticStringBuilder.ReturnString(StaticStringBuilder.ToBuilder(range.TextInResult).Replace("\r", "").Replace("\n", "\r\n"));
                return text;
            }

            /// <summary>
            /// An Invalid selection is replaced by the whole text's range only to decide whether
            /// the text needs converting; it is written back only when the caller's selection was
            /// valid, so Invalid stays Invalid.
            /// </summary>
            private void Correct(bool forOut, ref StringChangedRanges text, ref IndexRange selection)
            {
                var range = selection.IsValid ? selection : IndexRange.FromLength(text.Text.Length);
                if(CorrectSelection(forOut, text == null ? null : text.Text, ref range) && text != null)
                {
                    switch(forOut ? _correct_index_out : _correct_index_in)
                    {
                        case NewLineCorrectIndex.DeleteCR:
                        case NewLineCorrectIndex.LF:
                            text = text.Correct(CorrectDeleteCR);
                            break;
                        case NewLineCorrectIndex.AddCR:
                            text = text.Correct(CorrectAddCR);
                            break;
                        case NewLineCorrectIndex.CRLF:
                            text = text.Correct(CorrectCRLF);
                            break;
                    }
                }
                if(selection.IsValid)
                {
                    selection = range;
                }
            }
            /// <summary>
            /// The string form of the same step; CorrectSelection has already found that conversion
            /// is needed, so CorrectText skips its own check.
            /// </summary>
            private void Correct(bool forOut, ref string text, ref IndexRange selection)
            {
                var range = selection.IsValid ? selection : IndexRange.FromLength(text.Length);
                if(CorrectSelection(forOut, text, ref range) && text != null)
                {
                    CorrectText(forOut ? _correct_index_out : _correct_index_in, ref text, true);
                }
                if(selection.IsValid)
                {
                    selection = range;
                }
            }

            /// <summary>
            /// With nonCheck false, CRLF text is rebuilt only when ContainNCRLF finds a lone CR or
            /// LF, so text that is already normalized is returned unchanged. None and Undefined
            /// never alter the text.
            /// </summary>
            private static void CorrectText(NewLineCorrectIndex index, ref string text, bool nonCheck = false)
            {
                switch(index)
                {
                    case NewLineCorrectIndex.DeleteCR:
                    case NewLineCorrectIndex.LF:
                        text = text.Replace("\r", "");
                        break;
                    case NewLineCorrectIndex.AddCR:
                        text = text.Replace("\n", "\r\n");
                        break;
                    case NewLineCorrectIndex.CRLF:
                        if(nonCheck || ContainNCRLF(text))
                        {
                            text = StaticStringBuilder.ReturnString(StaticStringBuilder.ToBuilder(text).Replace("\r", "").Replace("\n", "\r\n"));
                        }
                        break;
                }
            }

            /// <summary>
            /// Shifts selection indices from one newline convention to the other by counting
            /// characters in text, which falls back to the base's text when reading out and to this
            /// editor's text when writing in. The return value tells the caller whether the text
            /// itself needs converting; None and Undefined always give false.
            /// </summary>
            private bool CorrectSelection(bool forOut, string text, ref IndexRange selection)
            {
                switch(forOut ? _correct_index_out : _correct_index_in)
                {
                    case NewLineCorrectIndex.DeleteCR:
                    case NewLineCorrectIndex.LF:
                    {
                        text = text ?? (forOut ? CompositeBase.CoreImplGetText() : this.Text);
                        // Each CR before Start moves the start left one place, and each CR inside
                        // the selection shortens it. In "a\r\nb", selecting "b" (Start 3, Length
                        // 1) becomes Start 2, Length 1 in "a\nb".
                        var startShift  = -Count('\r', text, IndexRange.FromLength(selection.Start));
                        var lengthShift = -Count('\r', text, selection);
                        if(startShift == 0 && lengthShift == 0)
                        {
                            // With no shift, the result is true only if Count finds a CR in the
                            // range selection.After returns.
                            return Count('\r', text, selection.After(IndexRange.FromLength(selection.Next))) != 0;
                        }
                        selection = new IndexRange(selection.Start + startShift, selection.Length + lengthShift);
                        return true;
                    }
                    case NewLineCorrectIndex.AddCR:
                    {
                        text = text ?? (forOut ? CompositeBase.CoreImplGetText() : this.Text);
                        // Each LF before Start adds one, since it becomes CRLF: Start 2 in "a\nb"
                        // becomes 3 in "a\r\nb".
                        var startShift  = Count('\n', text, IndexRange.FromLength(selection.Start));
                        var lengthShift = Count('\n', text, selection);
                        if(startShift == 0 && lengthShift == 0)
                        {
                            return Count('\r', text, selection.After(IndexRange.FromLength(selection.Next))) != 0;
                        }
                        selection = new IndexRange(selection.Start + startShift, selection.Length + lengthShift);
                        return true;
                    }
                    case NewLineCorrectIndex.CRLF:
                    {
                        text = text ?? (forOut ? CompositeBase.CoreImplGetText() : this.Text);
                        // Indices change only when the text holds a lone CR or LF. The shift is
                        // LFs minus CRs: Start 2 in "a\nb" becomes 3, while in "a\r\nb" the two
                        // counts cancel.
                        if(ContainNCRLF(text))
                        {
                            var startShift  = -Count('\r', text, IndexRange.FromLength(selection.Start)) + Count('\n', text, IndexRange.FromLength(selection.Start));
                            var lengthShift = -Count('\r', text, selection) + Count('\n', text, selection);
                            selection = new IndexRange(selection.Start + startShift, selection.Length + lengthShift);
                            return true;
                        }
                        return false;
                    }
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Converts the base's length by counting over the base's whole text, with the same
            /// rules as CorrectSelection; for CRLF, "a\r\nb\n" (5) has 1 CR and 2 LFs, so it
            /// becomes 6, the length of "a\r\nb\r\n".
            /// </summary>
            private void CorrectLengthOut(ref int length)
            {
                switch(_correct_index_out)
                {
                    case NewLineCorrectIndex.DeleteCR:
                    case NewLineCorrectIndex.LF:
                    {
                        var text = CompositeBase.CoreImplGetText();
                        length += -Count('\r', text, IndexRange.FromLength(text.Length));
                        break;
                    }
                    case NewLineCorrectIndex.AddCR:
                    {
                        var text = CompositeBase.CoreImplGetText();
                        length += Count('\n', text, IndexRange.FromLength(text.Length));
                        break;
                    }
                    case NewLineCorrectIndex.CRLF:
                    {
                        var text = CompositeBase.CoreImplGetText();
                        length += -Count('\r', text, IndexRange.FromLength(text.Length)) + Count('\n', text, IndexRange.FromLength(text.Length));
                        break;
                    }
                }
            }

            /// <summary>
            /// Counts from Start up to, but not including, Next.
            /// </summary>
            private static int Count(char c, string text, IndexRange range)
            {
                var count = 0;
                for(var i = range.Start; i < range.Next; i++)
                {
                    if(text[i] == c)
                    {
                        count++;
                    }
                }
                return count;
            }

            /// <summary>
            /// True when a CR is not followed by LF, a CR ends the text, or an LF has no CR before
            /// it; each CRLF pair is skipped whole by advancing i. "a\r\nb" gives false; "a\rb" and
            /// "a\n" give true.
            /// </summary>
            private static bool ContainNCRLF(string text)
            {
                for(var i = 0; i < text.Length; i++)
                {
                    if(text[i] == '\r')
                    {
                        i++;
                        if(i >= text.Length || text[i] != '\n')
                        {
                            return true;
                        }
                    }
                    else if(text[i] == '\n')
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// DeleteCR and LF both strip CRs; AddCR turns LF into CRLF; CRLF normalizes all
            /// breaks; None and Undefined leave text as is.
            /// </summary>
            private enum NewLineCorrectIndex
            {
                None,
                Undefined,
                DeleteCR,
                AddCR,
                CRLF,
                LF,
            }
        }
    }
    partial class TextEditor
    {
        /// <summary>
        /// Private, so only nested types such as Composite can subscribe; the handlers take ref
        /// parameters so they can rewrite the change and selection.
        /// </summary>
        private event TextEditHandler CheckValuesCore;
        private event TextEditHandler TextChangedCore;
        private delegate void TextEditHandler(ref StringChangedRanges changedText, ref IndexRange selection);

        internal abstract void       CoreImplSetTextAndSelection(string text, IndexRange selection);
        internal abstract void       CoreImplReplace(StringSearchArgs search, StringEditArgs edit, IndexRange range);
        internal abstract void       CoreImplReplace(IndexRange range, string replacement);
        internal abstract string     CoreImplNewLine();
        internal abstract string     CoreImplGetText();
        internal abstract int        CoreImplGetTextLength();
        internal abstract IndexRange CoreImplGetSelection();

        private bool _sync = true;

        public bool Sync { get { return _sync; } }

        /// <summary>
        /// Runs action with Sync off, so changes it makes skip checks and notifications. A nested
        /// call made while already off just runs its action, so that it does not switch sync back
        /// on early; finally restores Sync even if action throws.
        /// </summary>
        public void Direct(Action action)
        {
            Checker.ArgumentNotNull(action, 1, null);
            if(!_sync)
            {
                action.Invoke();
            }
            else
            {
                try
                {
                    _sync = false;
                    action.Invoke();
                }
                finally
                {
                    _sync = true;
                }
            }
        }

        ///<summary>改行は"\r\n"が標準</summary>
        public string NewLine         { get { return CoreImplNewLine  (); } }
        
        public string Text            { get { return CoreImplGetText  (); } }

        public int TextLength { get { return CoreImplGetTextLength(); } }
        public IndexRange Selection
        {
            get
            {
                return CoreImplGetSelection();
            }
            set
            {
                // The new selection is passed through In against the range of the full text
                // length, then applied as a selection-only change with null text.
                CoreImplSetTextAndSelection(null, value.In(IndexRange.FromLength(CoreImplGetTextLength()), true));
            }
        }

        public event Action<StringChangedRanges, IndexRange> TextChanged;

        /// <summary>
        /// Only the public event is cleared; the core events, which wrapping composites use, stay
        /// attached.
        /// </summary>
        protected void ResetEvent()
        {
            this.TextChanged = null;
        }

        public void SetTextAndSelection(string text, IndexRange selection)
        {
            CoreImplSetTextAndSelection(text, selection);
        }

        public void Replace(StringSearchArgs search, StringEditArgs edit, IndexRange range = default(IndexRange))
        {
            this.CoreImplReplace(search, edit, range);
        }
        public void Replace(IndexRange range, string replacement)
        {
            CoreImplReplace(range, replacement);
        }

        public string SelectedText { get { return Text.Substring(Selection); } }

        public override string ToString()
        {
            return Text;
        }
    }
}
