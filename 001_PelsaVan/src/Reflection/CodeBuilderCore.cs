/*
 * Base for code writers that emit text to a TextWriter, or to a new StringWriter when none is
 * given. It tracks the indent level, the last character written and how many line breaks were
 * emitted. Subclasses write through WriteText and WriteLine and nest blocks with
 * NextIndentedStatements. They can also pre-set counters that swallow upcoming line breaks or
 * separators.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
using System.IO;
using System.Linq;
using System.Text; //StringBuilder
using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Reflection {
	/// <summary>
	/// Expression かCodeDOM かを選ばず、
	/// かき集めた要素をメソッドにする。
	/// </summary>
	///

	public abstract partial class CodeBuilderCore : NonElement, IComposite<TextWriter>, IDisposable {
		private int _indent_level;
		private char _last_char;
		private int _line_index;
		private int _skip_write_line;
		private int _skip_write_separator;
		private readonly TextWriter _writer;

		public TextWriter CompositeBase{ get {return _writer;} }

		public void SkipLineWriting(int count){
			// Counts add up and may be negative to cancel earlier skips, but the total never goes
			// below zero.
			_skip_write_line = Math.Max(0, _skip_write_line + count);
		}
		public void SkipSeparatorWriting(int count){
			_skip_write_separator = Math.Max(0, _skip_write_separator + count);
		}
		public CodeBuilderCore(TextWriter writer = null) {
			_last_char = ' ';
			_writer = writer ?? new StringWriter();
		}
		public int Indent {
			get { 
				return _indent_level; 
			}
			private set{
				_indent_level = value.LimitMin(0);
			}
		}
		public virtual string IndentText { get { return "    "; } }
		protected virtual void OnWritingNextLine() { }
		protected virtual void OnLastCharChanged() { }
		
		protected void WriteText(string text) {
			// Multi-line text is split on '\n' with '\r' removed, and each break goes through
			// WriteLine so the indent follows it; "a\r\nb" writes a, then an indented new line,
			// then b.
			if(text.Contains('\n')){
				bool first = true;
				foreach (var line in text.Split('\n').Select(line => line.Trim(new char[]{'\r'}) )){
					if (!first) WriteLine();
					WriteText(line);
					first = false;
				}
			}else{
				_writer.Write(text);
				if (text.Length > 0){
					_last_char = text[text.Length - 1];
					OnLastCharChanged();
				}
			}
		}
		protected void WriteLine() {
			// A pending skip swallows the break entirely, including its indent and the line count.
			if (_skip_write_line > 0){
				_skip_write_line -= 1;
				return;
			}
			_writer.WriteLine();
			this._line_index += 1;
			OnWritingNextLine();
			for (int i = 0; i < Indent; i++) {
				_writer.Write(IndentText);
			}
			// LastChar is set to the indent text's last character even at indent 0, so with the
			// default indent a fresh line reads as ending in a space.
			_last_char = IndentText[IndentText.Length-1];
			OnLastCharChanged();
		}
		protected void NextIndentedStatements(Action statements) {
			Checker.ArgumentNotNull(statements);
			Indent += 1;
				statements();
			Indent += -1;
		}
		
		protected virtual string ItemSeparator { get { return " "; } }
		/// <summary>
		/// Returns false and uses up one pending separator skip; otherwise returns true.
		/// </summary>
		protected bool CheckItemSeparation(){
			if (_skip_write_separator > 0){
				_skip_write_separator -= 1;
				return false;
			}
			return true;
		}
		protected char LastChar { get{ return _last_char; } }
		protected int LineIndex { get{ return _line_index; } }
		
		public void ResetLineIndex() { _line_index = 0; }

		/// <summary>
		/// Does nothing; the writer, including a StringWriter created here, is left open.
		/// </summary>
		void IDisposable.Dispose() { }
	}
}
