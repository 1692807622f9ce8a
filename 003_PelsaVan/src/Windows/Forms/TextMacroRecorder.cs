/*
 * Wraps a TextEditor and, while Record is true, writes each text change into a second editor,
 * MacroEditor, as C# statements that apply the change again to the variable named by
 * ValiableOfText. Replaces run through InvokeReplace are recorded as a single Replace call built
 * from the search and edit arguments instead of raw ranges, and recording is off while the replace
 * itself runs. InvokeMacro wraps the macro editor's text in a lambda between the marker comments,
 * compiles it, runs it on the current text and sets the result. Compile or run errors are appended
 * to the macro editor as comment lines.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	public class TextMacroRecorder : TextEditor.Composite
	{
		public TextMacroRecorder(TextEditor editor, ValueWatcher<bool> rec = null, ClrCodeLiteralizer literalizer = null) : base(editor)
		{
			_literalizer = literalizer ?? new ClrCodeLiteralizer();
			_rec = rec;
			// Without a watcher passed in, the recorder creates its own, with recording on from
			// the start.
			if (_rec == null)
			{
				_rec = new ValueWatcher<bool>();
				_rec.Value = true;
			}
		}

		private readonly ClrCodeLiteralizer _literalizer;
		/// <summary>
		/// The setter turns null into a new in-memory cache, so MacroEditor is never null.
		/// </summary>
		private TextEditor _editor = new TextEditorCache();

		public TextEditor MacroEditor
		{
			get { return _editor; }
			set { _editor = value ?? new TextEditorCache(); }
		}

		private readonly ValueWatcher<bool> _rec;

		public ValueWatcher<bool> Record { get { return _rec; } }

		protected sealed override void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection)
		{
			// The recorder only observes the change here and does not alter the text or the
			// selection passed by reference.
			WriteChangedMacro(changedText);
		}

		private void WriteChangedMacro(StringChangedRanges changedText)
		{
			if (!Record.Value || changedText == null) return;
			var formatter = MacroEditor;
			if (formatter == null) return;
			var str = formatter.Text.ToBuilder();
			// Each changed range becomes one statement of the form "text = text.Replace(new
			// IndexRange(start, length), newText);", where the start and length are taken from the
			// range in the original text.
			foreach (var old in changedText.Ranges)
				str.Append(ValiableOfText).Append(" = ").Append(ValiableOfText)
					.Append(".Replace(new IndexRange(")
					.Append(_literalizer.Literalize(old.InOrigin.Start))
					.Append(", ")
					.Append(_literalizer.Literalize(old.InOrigin.Length)).Append("), ")
					.Append(_literalizer.Literalize(old.TextInResult)).Append(");").Append(formatter.NewLine);
			{
				var code = str.ReturnString();
				// An empty selection at the end of the code puts the caret after the appended
				// statements.
				var selection = IndexRange.FromStartEmpty(code.Length);
				formatter.SetTextAndSelection(code, selection);
			}
		}

		public void Select(StringSearchPlaces place, StringSearchArgs search = null)
		{
			var range = DesktopGraphicUserInterfaces.Place(this, place, search);
			if (range.IsValid) Selection = range;
		}

		public string GetText(StringSearchPlaces place, StringSearchArgs search, StringEditArgs edit, string code = null)
		{
			var range = DesktopGraphicUserInterfaces.Place(this, place, search);
			if (!range.IsValid) return null;
			var old = Text;
			var newText = edit == null ? old : old.Replace(search, edit, range);
			// The range grows or shrinks by the change in text length, so it covers the edited
			// text. For example, a 5-character range whose replacement adds 3 characters becomes 8
			// long.
			range = range.AddLength(newText.Length - old.Length);
			if (!range.IsValid) return null;
			var selected = newText.Substring(range);
			return selected;
		}

		public void InvokeReplace(StringSearchPlaces place, StringSearchArgs search = null, StringEditArgs edit = null, string code = null)
		{
			// Both arguments default to null but must be supplied; the defaults exist only so that
			// code can be optional.
			Checker.ArgumentNotNull(search);
			Checker.ArgumentNotNull(edit);
			var range = DesktopGraphicUserInterfaces.Place(this, place, search);
			if (range.IsValid) InvokeReplace(search, edit, code, range);
		}

		public void InvokeReplace(StringSearchArgs search, StringEditArgs edit, string code = null, IndexRange range = default(IndexRange))
		{
			Checker.ArgumentNotNull(search);
			Checker.ArgumentNotNull(edit);
			var oldRecord = Record.Value;
			try
			{
				// Recording is turned off during the replace so that CheckValuesImpl does not also
				// record the change as raw ranges; the finally block restores the previous state.
				Record.Value = false;
				var old = Text;
				// A range that covers the whole text is treated as no range, so the recorded macro
				// leaves out the IndexRange argument.
				if (range == IndexRange.FromLength(old.Length)) range = default(IndexRange);
				if (oldRecord) RecordReplaceMacro(search, edit, code, range);
				Replace(search, edit, range);
			}
			finally
			{
				Record.Value = oldRecord;
			}
		}

		public void RecordReplaceMacro(StringSearchArgs search, StringEditArgs edit, string code, IndexRange range = default(IndexRange))
		{
			Checker.ArgumentNotNull(search);
			Checker.ArgumentNotNull(edit);
			var formatter = MacroEditor;
			var str = formatter.Text.ToBuilder();
			WriteReplaceMacro(str, search, edit, code, range);
			var code2 = str.ReturnString();
			var selection = IndexRange.FromStartEmpty(code2.Length);
			formatter.SetTextAndSelection(code2, selection);
		}

		public void WriteReplaceMacro(StringBuilder builder, StringSearchArgs search, StringEditArgs edit, string code, IndexRange range = default(IndexRange))
		{
			Checker.ArgumentNotNull(builder);
			Checker.ArgumentNotNull(search);
			Checker.ArgumentNotNull(edit);
			builder.Append(ValiableOfText).Append(" = ").Append(ValiableOfText).Append(".Replace(");
			WriteReplaceMacroArgs(builder, search);
			builder.Append(",");
			WriteReplaceMacroArgs(builder, edit, code);
			// The range is written as a third argument only when it is not the default.
			if (range != default(IndexRange)) builder.Append(",").AppendLine()
					.Append(Indent)
					.Append("new IndexRange(")
					.Append(_literalizer.Literalize(range.Start))
					.Append(", ")
					.Append(_literalizer.Literalize(range.Length)).Append(")");
			else builder.AppendLine();
			builder.Append(");").AppendLine();
		}
		private void WriteReplaceMacroArgs(StringBuilder builder, StringSearchArgs search)
		{
			builder.AppendLine()
				.Append(Indent)
				.Append(FunctionOfSearchArgs)
				.Append("(")
				.Append(_literalizer.Literalize(search.Pattern))
				.Append(", ")
				.Append(_literalizer.Literalize(search.Option, t => t.ToTypeString()))
				.Append(")");
		}
		private void WriteReplaceMacroArgs(StringBuilder builder, StringEditArgs edit, string code)
		{
			builder.AppendLine()
				.Append(Indent)
				.Append(FunctionOfEditArgs)
				.Append("(")
				.Append(_literalizer.Literalize(edit.Pattern))
				.Append(", ")
				.Append(_literalizer.Literalize(edit.Option, t => t.ToTypeString()))
				.Append(", ")
				.Append(_literalizer.Literalize(code))
				.Append(")");
		}

		public const string CodeBlockBegin = "//-#BEGINING-OF-EDITED-CODE";
		public const string CodeBlockEnd = "//#-ENDING-OF-EDITED-CODE";

		/// <summary>
		/// One shared compiler for functions that take the text, a search-argument factory and an
		/// edit-argument factory, and return the new text.
		/// </summary>
		private static readonly CSharpFunctionCompiler<Func<string, Func<string, StringSearchOptions, StringSearchArgs>,
			Func<string, StringEditOptions, string, StringEditArgs>, string>> __compiler =
			new CSharpFunctionCompiler<Func<string, Func<string, StringSearchOptions, StringSearchArgs>,
				Func<string, StringEditOptions, string, StringEditArgs>, string>>();

		public string CreateCode(string innerCode)
		{
			var code = __compiler.CreateCode(CreateInnerCode(MacroEditor, innerCode), true);
			return code;
		}
		public string GetInnerCode(string code)
		{
			Checker.ArgumentNotNull(code);
			var lines = code.SplitToLines();
			var begin = lines.Indexed().Where(line => line.Element.Contains(CodeBlockBegin)).Select(line => line.Index + 1).FirstOrDefault();
			var end = lines.Indexed().Where(line => line.Element.Contains(CodeBlockEnd)).Select(line => line.Index - 1).LastOrDefault(lines.Length - 1);
			 code = lines.Where((_, i) => begin <= i && i <= end).ToSingleStringLines();
			return code;
		}

		private string CreateInnerCode(TextEditor macroEditor, string innerCode)
		{
			Checker.ArgumentNotNull(macroEditor);
			innerCode = innerCode ?? macroEditor.Text;
			// The result has the shape "return((text,CreateSearchArgs,CreateEditArgs)=>{ ...
			// ;return text;});". The ";" after the end marker closes a last statement that has
			// none.
			var code = "return((" + ValiableOfText + "," + FunctionOfSearchArgs + "," + FunctionOfEditArgs + ")=>{" + macroEditor.NewLine + CodeBlockBegin + macroEditor.NewLine
				+ innerCode + macroEditor.NewLine + CodeBlockEnd + macroEditor.NewLine + ";return text;});";
			return code;
		}
		public bool InvokeMacro(TagGetter textTag, IEditableValue<int> value)
		{
			// Recording is turned off so that the result set below is not recorded; this method
			// does not turn it back on.
			Record.Value = false;
			var edit = MacroEditor;
			var debug = new StringWriter();
			var method = __compiler.CompileFunction(CreateInnerCode(edit, null), true, debug);
			if (method != null)
			{
				try
				{
					var func = method();
					// Search arguments in the macro come from StringSearchArgs.FromPattern, and
					// edit arguments come from StringEditBox.CreateArguments using textTag and
					// value.
					var newText = func(this.Text, StringSearchArgs.FromPattern, (pattern, option, code) => StringEditBox.CreateArguments(pattern, option, textTag, code, value));
					// The current selection is passed back with the new text.
					SetTextAndSelection(newText, Selection);
					return true;
				}
				catch (Exception ex) { ex.Inform(debug); }
			}
			// On failure the macro text is kept, followed by a blank line and then each compiler
			// or runtime message as a "//" comment line, with the caret placed at the end.
			var error = edit.Text + edit.NewLine + edit.NewLine + debug.GetStringBuilder().ToString().SplitToLines().Select(line => "//" + line).ToSingleStringLines() + edit.NewLine;
			var selection = IndexRange.FromStartEmpty(error.Length);
			edit.SetTextAndSelection(error, selection);
			return false;
		}

		public virtual string Indent { get { return "    "; } }

		public virtual string FunctionOfSearchArgs { get { return "CreateSearchArgs"; } }

		public virtual string FunctionOfEditArgs { get { return "CreateEditArgs"; } }

		/// <summary>
		/// The name is used both in the recorded statements and as the lambda parameter in
		/// CreateInnerCode, so the two must stay the same.
		/// </summary>
		public virtual string ValiableOfText { get { return "text"; } }
	}
}
