/*
 * Backs a text editor with a file: each text change is saved to the file through the IFileIO, and
 * reads return the cached text when a subclass provides one, or else load the file again.
 * Selection and text length are held in memory, and the length is refreshed on every save or read.
 * The cached subclass loads the file once at construction and then serves that string, so later
 * reads do not touch the file.
 */
using System.IO;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
	internal class FileStreamEditor : TextEditor.Core
	{
		private readonly IFileIO<string> _file_io;
		private readonly FileInfo _file;
		private readonly string _new_line;

		internal FileStreamEditor(IFileIO<string> fileIO, FileInfo file, string newLine = "\r\n")
		{
			Checker.ArgumentNotNull(fileIO);
			Checker.ArgumentNotNull(file);
			Checker.ArgumentNotNull(newLine);
			_file_io = fileIO; _file = file; _new_line = newLine;
		}

		public sealed override string ToString()
		{
			return _file.ToInformation();
		}

		/// <summary>
		/// Only SetValuesImpl and GetTextImpl update this, so GetTextLengthImpl returns 0 until the
		/// text has been read or set once.
		/// </summary>
		private int _text_length;

		private IndexRange _selection = IndexRange.Invalid;

		/// <summary>
		/// The base version stores nothing and returns null, so GetTextImpl loads the file on every
		/// read.
		/// </summary>
		protected virtual string CachedText { get { return null; } set { } }

		protected sealed override string NewLineImpl() { return _new_line; }

		protected sealed override void SetValuesImpl(StringChangedRanges changedText, IndexRange selection)
		{
			// An invalid selection keeps the previous one rather than clearing it.
			if (selection.IsValid) _selection = selection;
			if (changedText == null) return;
			var text = changedText.Text;
			CachedText = text;
			_text_length = text.Length;
			_file_io.Save(text, _file, FileOpenOptions.Override, true);
		}
		protected sealed override string GetTextImpl()
		{
			var text = CachedText ?? _file_io.Load(_file, FileOpenOptions.LastAccess, "");
			_text_length = text.Length;
			return text;
		}
		protected sealed override int GetTextLengthImpl()
		{
			return _text_length;
		}
		protected sealed override IndexRange GetSelectionImpl()
		{
			return _selection;
		}
	}
	internal sealed partial class FileStreamEditorCached : FileStreamEditor
	{
		internal FileStreamEditorCached(IFileIO<string> fileIO, FileInfo file, string newLine) : this(fileIO, file, newLine, fileIO.Load(file, FileOpenOptions.LastAccess, ""))
		{
		}

		private FileStreamEditorCached(IFileIO<string> fileIO, FileInfo file, string newLine, string text) : base(fileIO, file, newLine)
		{
			_text = text;
		}

		private string _text;

		/// <summary>
		/// Assigning null keeps the current text, so the cache never becomes null after
		/// construction.
		/// </summary>
		protected sealed override string CachedText { get { return _text; } set { _text = value ?? _text; } }
	}
}
