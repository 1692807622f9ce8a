/*
 * Turns a coloring text editor into a file renamer, where each dropped or selected file becomes
 * one editable line and saving renames the files to the edited lines. SetFiles adds files to
 * _file_list, and UpdateFileState copies the edited lines back into the entries, applies the
 * extension and directory-level settings, and reimports the text. While files are loaded, the
 * nested FileTextCorrector keeps the line count fixed and passes each changed range through
 * Correct so that names stay valid for the file system. Rename groups the entries by normalized
 * path, copies duplicates, renames the rest and retries failures from a queue. With no files, Open
 * and Save fall back to plain text-editor behaviour.
 */
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PelsaVan.Orca
{

	internal class FileRenamerMenuSet : ColoringTextMenuSet
	{
		/// <summary>
		/// Toolbar group index passed to every ToolStripItem attribute in this class.
		/// </summary>
		private const int indexOrca = 203;
		private readonly ToolStripMenuItem _keep_line_strip_item = new ToolStripMenuItem();
		/// <summary>
		/// True while no files are loaded; SetLinerEdit ties it to the keep-line menu item.
		/// </summary>
		private readonly ValueWatcher<bool> _text_mode = new ValueWatcher<bool>();
		private readonly DragDropFiles _drop_files = new DragDropFiles();
		private readonly ValueWatcher<bool> _ext_mode = new ValueWatcher<bool>();
		/// <summary>
		/// Bounded to -16..15 in SetLinerEdit, and its value selects the flags that Correct passes
		/// to the conversion.
		/// </summary>
		private readonly ValueTextBinderInt _dir_level = new ValueTextBinderInt();

		private readonly FileTextCorrector _line_keeper;

		public FileRenamerMenuSet(PageInfo page) : base(page, false)
		{
			DeleteEmptyDirectory = true;
			_line_keeper = Editor.CompositeBase as FileTextCorrector;

			SetLinerEdit();

			// Holds the line-keeping state across the two events, so keeping is switched off only
			// while the coloring mode changes and is then restored to its earlier value.
			var keep = false;
			Content.ColoringModeChanging += () =>
			{
				keep = _line_keeper.KeepLine;
				_line_keeper.KeepLine = false;
			};
			Content.ColoringModeChanged += () =>
			{
				_line_keeper.KeepLine = keep;
			};

			_drop_files.SetDragDrop(Content);
			_drop_files.DragDroped = SetFiles;

			// Placeholder text, imported again on Loaded if the editor is still empty.
			var initial_text = "Drag & drop files to here\nfor file renaming mode.";
			ImportText(initial_text);

			page.Loaded += () =>
			{
				page.Window.Icon = MYResourceOrca.Icon;

				if (Editor.TextLength == 0)
				{
					ImportText(initial_text);
				}
			};
		}

		protected override Image VersionImageImpl()
		{
			return MYResourceOrca.Image;
		}

		protected override string VersionNameImpl()
		{
			return "ファイルリネーマオルカ\r\n × テキストエディタ";
		}

		private FileInfoText[] _file_list;

		protected override KeyValuePair<string, Func<int, string>>[] MakeLineTags()
		{
			var F = TypeInference<int>.Factory;
			var new_tag = base.MakeLineTags().ConcatItem(
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetUpdateDate()).Cache().WithKey("UpdateDate"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetUpdateTime()).Cache().WithKey("UpdateTime"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetSize()).Cache().WithKey("Size"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Title)).Cache().WithKey("Title"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Album)).Cache().WithKey("Album"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Artist)).Cache().WithKey("Artist"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Genre)).Cache().WithKey("Genre"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.No)).Cache().WithKey("Number"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Commander)).Cache().WithKey("Commander"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Comment)).Cache().WithKey("Comment"),
				F.Func((int i) => _file_list == null ? "" : _file_list[i % _file_list.Length].GetMP3Tag(FileInfoText.FileTagIndex.Evaluation)).Cache().WithKey("Evaluation")
			);
			return new_tag.ToArray();
		}

		private void SetLinerEdit()
		{
			// Follows the menu item's check state: text mode enables the item and turns keeping
			// off, and file mode disables the item and forces keeping on.
			var keep_line = new ValueWatcher<bool>();
			keep_line.SetSyncChecked(_keep_line_strip_item);

			keep_line.ValueChanged += () => _line_keeper.KeepLine = keep_line.Value;

			_text_mode.ValueChanged += () =>
			{
				if (_text_mode.Value)
				{
					_keep_line_strip_item.Enabled = true;
					keep_line.Value = false;
				}
				else
				{
					_keep_line_strip_item.Enabled = false;
					keep_line.Value = true;
				}
			};

			// Starts in text mode with line keeping off.
			keep_line.Value = false;
			_line_keeper.KeepLine = false;
			_text_mode.Value = true;

			_dir_level.MaxValue = 15;
			_dir_level.MinValue = -16;
			_dir_level.Value = 0;
			// A change to the extension or directory setting reapplies it to the entries; while no
			// files are loaded, UpdateFileState returns at once.
			_dir_level.ValueChanged += UpdateFileState;

			_ext_mode.ValueChanged += UpdateFileState;
			_ext_mode.Value = true;

			// With files loaded, swapping two lines also swaps their entries so that lines and
			// files stay paired, and the swap is refused if either index is past the list; in text
			// mode every swap is allowed.
			Content.LineSwap = (i, j) =>
			{
				if (_file_list != null)
				{
					if (_file_list.Length <= i || _file_list.Length <= j) return false;
					_file_list.Swap(i, j);
				}
				return true;
			};
		}

		/// <summary>
		/// Returns null when the conversion leaves the range's text as it was, otherwise the
		/// converted text with "_" as the replacement string.
		/// </summary>
		private string Correct(StringChangedRanges.ChangedRange range)
		{
			var corrected = range.TextInResult.ToFileSystemValidChars
			(
				false,
				_dir_level.Value == -1,
				_dir_level.Value != 0,
				"_"
			);
			if (range.TextInResult == corrected) return null;
			return corrected;
		}


		public void SetFiles(FileInfo[] files)
		{
			// Read only when files were already loaded, so the edits already made survive the new
			// files being appended.
			string[] current_lines = null;

			if (files == null || files.Length == 0)
			{
				_file_list = null;
				Content.ListItems = i => (i + 1).ToString();

				Console.WriteLine("It is Text Editor Mode");
			}
			else
			{
				_line_keeper.KeepLine = false;

				if (_file_list != null)
				{
					current_lines = Editor.Text.SplitToLines();
				}

				var new_files = files
					.Where()
					.Select(info => new FileInfoText(info));

				// Appends to the existing list, or starts from an empty one on the first call.
				_file_list = (_file_list ?? _file_list.ToEmpty()).Concat(new_files).ToArray();
				Content.ListItems = i => _file_list[i % _file_list.Length].Original;

				Console.WriteLine("It is File Renamer Mode");
			}

			UpdateFileState(current_lines);

			// The mode flags are set from whether a list now exists, after the text has been
			// rebuilt.
			_text_mode.Value = _file_list == null;
			_line_keeper.KeepLine = _file_list != null;

			Content.ResetList();
		}

		private void UpdateFileState()
		{
			UpdateFileState(Editor.Text.SplitToLines());
		}
		/// <summary>
		/// Pairs lines with entries in order and stores each line as the entry's text, then applies
		/// the settings and rebuilds the editor text from the entries; with null lines, the
		/// entries' own text is used.
		/// </summary>
		private void UpdateFileState(string[] currentLines)
		{
			if (_file_list == null) return;

			if (currentLines != null)
			{
				foreach (var pair in currentLines.ZipKey(_file_list))
				{
					// ファイル名などに変換する前の、直前に編集した文字列を代入
					pair.Key.Text = pair.Value;
				}
			}
			foreach (var file in _file_list)
			{
				file.WithExtension = _ext_mode.Value;
				file.DirectoryLevel = _dir_level.Value;
			}

			ImportText(_file_list.Select(file => file.Text).ToSingleStringLines());

			Content.ResetList();
		}

		public override void Open()
		{
			if (_file_list == null)
			{
				base.Open();
				return;
			}

			AddFilesForRename();
		}

		public override void Save()
		{
			if (_file_list == null)
			{
				base.Save();
				return;
			}

			Rename();
		}

		const string AddLabel = "ADD";
		const string RenameLabel = "RENAME";

		[MenuStripItem(65, indexFile, -1)]
		[ToolStripItem(1, AddLabel, indexOrca,
			"Renamer", BaseStrip = StripPlace.MENU_BASE_DRAG)]
		public void AddFilesForRename()
		{
			var files = Files.Any().GetFiles(title: "SELECT FILES FOR REMAMING.",
				option: FileOpenOptions.MultiSelect);

			if (files != null && files.Length > 0)
			{
				SetFiles(files);
			}
		}


		[MenuStripItem(66, indexFile, -1)]
		[ToolStripItem(2, RenameLabel, indexOrca)]
		public void Rename()
		{
			// Without files, the version display is shown instead.
			if (_file_list == null)
			{
				this.Version();
				return;
			}

			// Pushes the latest edits into the entries before any file is touched.
			UpdateFileState();


			// Groups by full path with runs of slashes and backslashes turned into "/", so
			// "C:\a\\b" and "C:/a/b" fall in one group; each group's first entry gets key 0 and
			// the others -1.
			var group_as_copy = _file_list.GroupBy(file => file.File.FullName.ReplaceByRegexWithoutTags(@"[\\/]+", "/", RegexOptions.None))
				.SelectMany(group => group.Skip(1)
					.ZipKey(_ => -1)
					.ConcatItem(group.First().Cache().WithKey(0))
				).ToQueue();

			// コピーが1以上のグループを取り出して、
			// かつそのグループ内のファイルは先頭以外、ファイルをコピーする必要がある
			var force_copy = group_as_copy.Where(c => c.Key < 0).ToQueue();
			var copied_sources = force_copy.Select(c => c.Value.File).ToArray();
			group_as_copy = group_as_copy.Where(c => c.Key >= 0).ToQueue();

			// A failed copy is requeued with the remaining count as its key and is dropped only if
			// it fails again at that same count: A fails with B and C behind it and is requeued
			// with key 2; after B and C succeed, A fails at count 0, is requeued with key 0, and
			// one more failure at count 0 drops it. A null result is not retried.
			while (force_copy.Count > 0)
			{
				var cand = force_copy.Dequeue();
				var result = cand.Value.FileCopy();

				if (result != null && !result.Value && cand.Key != force_copy.Count)
				{
					force_copy.Enqueue(cand.Value.Cache().WithKey(force_copy.Count));
				}
			}

			while (group_as_copy.Count > 0)
			{
				var cand = group_as_copy.Dequeue();

				// The first entry of a group that had duplicates is copied rather than renamed,
				// because its path is in copied_sources.
				var result = copied_sources.Any(source => source.PathEquals(cand.Value.File)) ?
					cand.Value.FileCopy() :
					cand.Value.FileRename(DeleteEmptyDirectory);

				if (result != null && !result.Value && cand.Key != group_as_copy.Count)
				{
					group_as_copy.Enqueue(cand.Value.Cache().WithKey(group_as_copy.Count));
				}
			}

			Content.ResetList();

			// The entries now name their files where they are, so the lines are made from them
			// rather than read back.
			UpdateFileState(null);
		}

		const string Clear = "CLEAR";
		[ToolStripItem(3, Clear, indexOrca)]
		[MenuStripItem(67, indexFile, -1)]
		public void ClearFilesForRename()
		{
			SetFiles(null);
		}

		const string Ext = "EXT";
		[MenuStripItem(260, indexEdit, -1)]
		public ToolStripItem KeepLine
		{
			get
			{
				return _keep_line_strip_item;
			}
		}

		[ToolStripItem(5, Ext, indexOrca)]
		[MenuStripItem(261, indexEdit, -1)]
		public ValueWatcher<bool> ShowExtension
		{
			get
			{
				return _ext_mode;
			}
		}

		[MenuStripItem(262, indexEdit, -1)]
		[ToolStripItem(6, "DIR", indexOrca)]
		public void DirectoryLevel()
		{
			// Asks for a value within the current bounds, with the current value as the default.
			_dir_level.Value = WindowForms.ValueInput(
				_dir_level.MinValue, _dir_level.MaxValue
				).ShowDialogSelectOrDefault(
				_dir_level.Value, _dir_level.Value, PageInfo.Window,
				"DirectoryLevel").ToInt();
		}

		[ToolStripItem(7, indexOrca)]
		[MenuStripItem(263, indexEdit, -1)]
		public ValueTextBinderInt DirectoryLevelBox
		{
			get { return _dir_level; }
		}

		[MenuStripItem(264, indexEdit, -1)]
		public bool DeleteEmptyDirectory { get; set; }


		[MenuStripItem(1, 207, "FileTags", indexEdit)]
		public void InsertFileDate()
		{
			InsertFileCore(f => f.GetUpdateDate());
		}
		[MenuStripItem(2, 207, indexEdit)]
		public void InsertFileTime()
		{
			InsertFileCore(f => f.GetUpdateTime());
		}
		[MenuStripItem(3, 207, indexEdit)]
		public void InsertFileSize()
		{
			InsertFileCore(f => f.GetSize());
		}
		[MenuStripItem(4, 207, indexEdit)]
		public void InsertMP3Title()
		{
			InsertFileCore(f => f.GetMP3Tag(FileInfoText.FileTagIndex.Title));
		}
		/// <summary>
		/// Pastes the tag of the file that matches the caret's line, taken modulo the file count,
		/// or a placeholder when no files are loaded.
		/// </summary>
		private void InsertFileCore(Func<FileInfoText, string> toTag)
		{
			Content.Paste(_file_list == null ? " - no file exists - " :
				toTag(_file_list[Editor.Text.LineIndex(Editor.Selection.Start) % _file_list.Length])
			);
		}


		public override string ToString()
		{
			return "Orca";
		}

		protected override bool StrictEachLineSearch { get { return true; } }

		/// <summary>
		/// Sealed so that the core editor is always a FileTextCorrector, which the constructor's
		/// cast depends on.
		/// </summary>
		protected sealed override TextEditor MakeCoreEditor()
		{
			return new FileTextCorrector(this, base.MakeCoreEditor());
		}

		class FileTextCorrector : TextLineKeeper
		{
			private readonly FileRenamerMenuSet _owner;

			public FileTextCorrector(FileRenamerMenuSet owner, TextEditor @base)
				: base(@base)
			{
				_owner = owner;
			}

			/// <summary>
			/// Acts only while KeepLine is on and runs the base line keeping first; if Correct
			/// hands back the same object, nothing changed, and otherwise the selection is moved to
			/// fit the corrected text.
			/// </summary>
			protected override void CheckValuesImpl(ref StringChangedRanges changedText, ref IndexRange selection)
			{
				if (changedText == null) return;
				if (!KeepLine) return;

				base.CheckValuesImpl(ref changedText, ref selection);

				var correct = changedText.Correct(_owner.Correct);
				if (ReferenceEquals(correct, changedText)) return;

				CorrectSelection(correct, ref selection);

				changedText = correct;
			}
		}
	}
}
