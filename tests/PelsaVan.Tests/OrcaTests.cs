/*
 * Tests drive the File Renamer page through the same WindowForms.TabPage call its Main uses, and
 * check the editor lines, the tool strips and the files left on disk. OpenPage keeps the form in
 * _form so that Dispose can close it, and it returns the menu set captured by the page callback.
 * Make, Read and Drop work inside a per-test temp folder that Dispose deletes after the form is
 * gone. Lines and EditLine read and replace editor text line by line, and Controls and Items walk
 * the control and tool strip trees.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelsaVan.Orca;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>File Renamer Orca: each page is built the way its Main builds it.</summary>
	public class OrcaTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own folder, named with
		/// a dash-free GUID.
		/// </summary>
		readonly string _root = Path.Combine(Path.GetTempPath(), "orca-" + Guid.NewGuid().ToString("N"));
		TabForm _form;

		FileRenamerMenuSet OpenPage()
		{
			FileRenamerMenuSet menu = null;
			// The menu set is assigned inside the callback, so OpenPage returns whatever the
			// callback set by the time TabPage returns.
			_form = WindowForms.TabPage(pageInfo => menu = new FileRenamerMenuSet(pageInfo), "File Renamer Orca", false);
			return menu;
		}

		public void Dispose()
		{
			// The page's text box hands on each change by a 1 ms timer: let it fire before the box goes.
			for (var i = 0; i < 10; i++) { System.Threading.Thread.Sleep(10); Application.DoEvents(); }
			// The form is disposed before its files are deleted.
			if (_form != null) _form.Dispose();
			if (Directory.Exists(_root)) Directory.Delete(_root, true);
		}

		FileInfo Make(string path, string text = null)
		{
			var file = new FileInfo(Path.Combine(_root, path));
			file.Directory.Create();
			// When no text is given, the file name becomes the content, so Read can later tell
			// which original file ended up at a path.
			File.WriteAllText(file.FullName, text ?? file.Name);
			return file;
		}

		string Read(string path)
		{
			var full = Path.Combine(_root, path);
			// Returns null for a missing file, so tests can assert that a path was vacated.
			return File.Exists(full) ? File.ReadAllText(full) : null;
		}

		static string[] Lines(FileRenamerMenuSet menu)
		{
			// Trimming '\r' makes LF and CRLF text compare the same.
			return menu.Editor.Text.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();
		}

		/// <summary>Replaces one line, as typing over it does.</summary>
		static void EditLine(FileRenamerMenuSet menu, int line, string text)
		{
			var lines = menu.Editor.Text.Split('\n');
			var start = lines.Take(line).Sum(l => l.Length + 1);
			// The range leaves out a trailing '\r', so a CRLF line keeps its break.
			menu.Editor.Replace(new IndexRange(start, lines[line].TrimEnd('\r').Length), text);
		}

		IEnumerable<Control> Controls(Control control)
		{
			// Pre-order: each control comes before its children.
			return new[] { control }.Concat(control.Controls.Cast<Control>().SelectMany(Controls));
		}

		IEnumerable<ToolStripItem> Items(IEnumerable<ToolStripItem> items)
		{
			// Drop-down sub-items follow their parent item, so menu entries are found by name as
			// well.
			return items.SelectMany(item => new[] { item }.Concat(
				item is ToolStripDropDownItem ? Items(((ToolStripDropDownItem)item).DropDownItems.Cast<ToolStripItem>()) : new ToolStripItem[0]));
		}

		/// <summary>Drops the files on the page's text box through its drag events.</summary>
		void Drop(params FileInfo[] files)
		{
			// This is the first RichTextBox in tree order, which is the page's text box.
			var box = Controls(_form).OfType<RichTextBox>().First();
			var data = new DataObject(DataFormats.FileDrop, files.Select(f => f.FullName).ToArray());
			var args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
			// Both handlers get the same args object, so an effect set in OnDragEnter is still
			// there for OnDragDrop.
			foreach (var name in new[] { "OnDragEnter", "OnDragDrop" })
				typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { args });
		}

		// start

		[Fact]
		public void StartShowsTheRenamerPageWithTheMenusAndToolButtonsOfItsAttributes()
		{
			// The splash hooks message boxes onto assertion faults: later tests must not meet them.
			var fault = typeof(PelsaVan.Assert).GetField("AssertFault", BindingFlags.NonPublic | BindingFlags.Static);
			// The static handler value is saved before the splash exists, so it can be put back
			// afterwards.
			var handlers = fault.GetValue(null);
			WindowForms.ShowSplashWindow();
			FileRenamerMenuSet menu;
			// The finally block removes the splash and restores the handlers even if building the
			// page throws.
			try { menu = OpenPage(); }
			finally { WindowForms.DeleteSplashWindow(); fault.SetValue(null, handlers); }

			// Visible is true only when every parent is shown, so the form must be shown before
			// the RENAME strip check.
			_form.Show();
			var tabs = Controls(_form).OfType<TabControl>().First();
			// The settings keep the values the page starts with, so nothing is marked changed.
			Assert.Matches(@"^Orca\d+$", tabs.TabPages[0].Text);
			Assert.Equal(new[] { "Drag & drop files to here", "for file renaming mode." }, Lines(menu));

			var items = Items(Controls(_form).OfType<ToolStrip>().SelectMany(strip => strip.Items.Cast<ToolStripItem>())).ToArray();
			// MenuStrip and ToolStripDropDown both derive from ToolStrip, so both are excluded to
			// keep only tool buttons.
			var tools = items.Where(item => item.Owner is ToolStrip && !(item.Owner is ToolStripDropDown) && !(item.Owner is MenuStrip))
				.Select(item => item.Text).ToArray();
			foreach (var tool in new[] { "ADD", "RENAME", "CLEAR", "EXT", "DIR" })
				Assert.Contains(tool, tools);
			Assert.True(items.First(item => item.Text == "RENAME").Owner.Visible);
			// OwnerItem names the top menu each entry hangs under: Save under File, FileTags under
			// Edit.
			Assert.Equal(new[] { "File", "Edit" }, new[] { "Save", "FileTags" }.Select(name => items.First(item => item.Name == name).OwnerItem.Name));
			var names = items.Select(item => item.Name).ToArray();
			foreach (var name in new[] { "AddFilesForRename", "Rename", "ClearFilesForRename", "KeepLine", "ShowExtension",
				"DirectoryLevel", "DirectoryLevelBox", "DeleteEmptyDirectory", "FileTags", "InsertFileDate", "InsertFileSize", "Renamer" })
				Assert.Contains(name, names);
		}

		// adding files

		[Fact]
		public void DroppedFilesAppearOneNamePerLineAndLaterDropsAppendUntilCleared()
		{
			var menu = OpenPage();
			// With extensions shown, each line is the full file name.
			menu.ShowExtension.Value = true;

			Drop(Make("a.txt"), Make("b.txt"));
			Assert.Equal(new[] { "a.txt", "b.txt" }, Lines(menu));

			Drop(Make("c.txt"));
			Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Lines(menu));

			menu.ClearFilesForRename();
			Drop(Make("d.txt"));
			Assert.Equal(new[] { "d.txt" }, Lines(menu));
		}

		// renaming

		[Fact]
		public void SaveRenamesOnDiskCreatingFoldersNumberingClashesAndDeletingEmptiedFolders()
		{
			var menu = OpenPage();
			menu.ShowExtension.Value = true;
			menu.DeleteEmptyDirectory = true;
			menu.DirectoryLevelBox.Value = 1;
			// d.txt is on disk but not in the list, so renaming b to src/d.txt clashes and b
			// becomes src/d2.txt.
			Make(@"src/d.txt", "old d");
			// At directory level 1, each line shows one parent folder.
			menu.SetFiles(new[] { Make("src/a.txt"), Make("src/b.txt"), Make("src/sub/c.txt") });
			Assert.Equal(new[] { "src/a.txt", "src/b.txt", "sub/c.txt" }, Lines(menu));

			EditLine(menu, 0, "new/a.txt");
			EditLine(menu, 1, "src/d.txt");
			// The folder part replaces the one shown level (sub) under src, so c lands in
			// src/moved.
			EditLine(menu, 2, "moved/c.txt");
			menu.Save();

			Assert.Equal("a.txt", Read("new/a.txt"));
			Assert.Null(Read("src/a.txt"));
			Assert.Equal("b.txt", Read("src/d2.txt"));
			Assert.Equal("old d", Read("src/d.txt"));
			Assert.Equal("c.txt", Read("src/moved/c.txt"));
			// DeleteEmptyDirectory removes src/sub once c has left it.
			Assert.False(Directory.Exists(Path.Combine(_root, "src/sub")));
			// The lines, like the list beside them, name each file where it is now, so a second
			// Save with nothing edited moves nothing.
			var list = Controls(_form).OfType<ListBox>().First().Items.Cast<object>().Select(o => o.ToString());
			Assert.Equal(new[] { "new/a.txt", "src/d2.txt", "moved/c.txt" }, list);
			Assert.Equal(list, Lines(menu));
			// A second Save with no edits must leave each file where the first Save put it.
			menu.Save();
			Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, new[] { "new/a.txt", "src/d2.txt", "src/moved/c.txt" }.Select(Read));
		}

		[Fact]
		public void AfterATailCommandASecondRenameMovesNothing()
		{
			var menu = OpenPage();
			menu.ShowExtension.Value = true;
			Drop(Make("a.txt"), Make("b.txt"));
			Clipboard.SetText("X\nY");
			// Each clipboard line is appended to the matching editor line: X to a.txt, Y to b.txt.
			menu.PasteTail();
			menu.Rename();
			Func<string[]> names = () => Directory.GetFiles(_root).Select(Path.GetFileName).OrderBy(n => n).ToArray();
			var renamed = names();
			Assert.Equal(new[] { "a.txtX", "b.txtY" }, renamed);
			// Both sides are sorted, since only the set of names is compared.
			Assert.Equal(renamed, Lines(menu).OrderBy(n => n));
			menu.Rename();
			Assert.Equal(renamed, names());
		}

		[Fact]
		public void AFileOnTwoLinesIsCopiedToBothNamesAndStaysInPlace()
		{
			var menu = OpenPage();
			menu.ShowExtension.Value = true;
			var file = Make("a.txt", "data");
			Drop(file);
			// Dropping the same file twice gives it two lines.
			Drop(file);

			EditLine(menu, 0, "x.txt");
			EditLine(menu, 1, "y.txt");
			menu.Rename();

			Assert.Equal("data", Read("a.txt"));
			Assert.Equal("data", Read("x.txt"));
			Assert.Equal("data", Read("y.txt"));

			// a failed copy or move (here a file q stands where their folder goes) is tried again
			// after q has moved away
			menu.ClearFilesForRename();
			// Level 1 shows the s folder on each line, so edits can name s/q.
			menu.DirectoryLevelBox.Value = 1;
			var c = Make("s/c.txt", "c");
			Drop(c);
			Drop(c);
			Drop(Make("s/b.txt", "b"), Make("s/q", "q"));
			EditLine(menu, 0, "s/q/x.txt");
			EditLine(menu, 2, "s/q/b.txt");
			EditLine(menu, 3, "s/r");
			menu.Rename();
			// Each result holds its source's text, so these reads show the folder move finished
			// after q left.
			Assert.Equal(new[] { "c", "b", "q" }, new[] { "s/q/x.txt", "s/q/b.txt", "s/r" }.Select(Read));
		}

		// editing rules

		[Fact]
		public void TypedNamesAreCorrectedAndKeepTheirLine()
		{
			var menu = OpenPage();
			menu.ShowExtension.Value = true;
			Drop(Make("src/a.txt"), Make("src/b.txt"));

			// Characters not allowed in a file name, here ? and <, become underscores.
			EditLine(menu, 0, "x?y<z.txt");
			// At level 0, an edit holding a line break and a folder leaves the line as b.txt.
			EditLine(menu, 1, "sub/p\nq.txt");
			Assert.Equal(new[] { "x_y_z.txt", "b.txt" }, Lines(menu));
			// Backspace at the start of line 2 is refused as a typed line break is, each time.
			var box = Controls(_form).OfType<RichTextBox>().First();
			for (var press = 0; press < 2; press++)
			{
				box.Select(box.Text.IndexOf("b.txt"), 0);
				typeof(TextBoxBase).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(box, new object[] { Message.Create(box.Handle, 0x102 /* WM_CHAR */, (IntPtr)'\b', IntPtr.Zero) });
				// Pumping messages lets the page's timer-driven handling run before the next
				// press.
				for (var i = 0; i < 10; i++) { System.Threading.Thread.Sleep(10); Application.DoEvents(); }
			}
			Assert.Equal(new[] { "x_y_z.txt", "b.txt" }, Lines(menu));

			menu.DirectoryLevelBox.Value = 1;
			// With a folder level shown, a folder part in a typed name is kept.
			EditLine(menu, 1, "dir/p.txt");
			Assert.Equal("dir/p.txt", Lines(menu)[1]);
		}

		[Fact]
		public void ExtAndDirectoryLevelChangeHowMuchOfEachPathIsShown()
		{
			var menu = OpenPage();
			menu.ShowExtension.Value = true;
			Drop(Make("src/a.txt"), Make("src/sub/b.txt"));

			menu.ShowExtension.Value = false;
			Assert.Equal(new[] { "a", "b" }, Lines(menu));
			menu.ShowExtension.Value = true;
			// Level 2 shows two folders, so a.txt, which sits one level under the temp root, shows
			// the root's name.
			menu.DirectoryLevelBox.Value = 2;
			var name = Path.GetFileName(_root);
			Assert.Equal(new[] { name + "/src/a.txt", "src/sub/b.txt" }, Lines(menu));
			menu.DirectoryLevelBox.Value = 0;
			Assert.Equal(new[] { "a.txt", "b.txt" }, Lines(menu));
		}

		// file tags

		[Fact]
		public void FileTagsInsertTheDateAndSizeOfTheFileOnTheCaretLine()
		{
			var menu = OpenPage();
			menu.ShowExtension.Value = true;
			var file = Make("a.txt", new string('x', 2048));
			Drop(Make("b.txt"), file);

			// The caret goes to the end of the text, which is on the line of a.txt, dropped
			// second.
			menu.Editor.Selection = new IndexRange(menu.Editor.Text.Length, 0);
			menu.InsertFileSize();
			// 2048 bytes is 2048/1024 = 2.0, shown as 2.0KB at the end of the caret line.
			Assert.Equal("a.txt2.0KB", Lines(menu)[1]);
			menu.InsertFileDate();
			// The date comes from the file's last write time in the current culture's short
			// format.
			Assert.Equal("a.txt2.0KB" + file.LastWriteTime.ToShortDateString(), Lines(menu)[1]);
		}

		[Fact]
		public void SizesAreShownInTheUnitOfTheirRange()
		{
			Func<long, string> size = length =>
			{
				var file = Make(length + ".bin", "");
				// The file is written empty and then grown to the wanted length.
				using (var stream = file.OpenWrite()) stream.SetLength(length);
				// A new FileInfo reads the length fresh after SetLength.
				return new FileInfoText(new FileInfo(file.FullName)).GetSize();
			};
			Assert.Equal("100byte", size(100));
			Assert.Equal("2.0KB", size(2048));
			// 40000/1024 = 39.0625, shown to one decimal as 39.1KB.
			Assert.Equal("39.1KB", size(40000));
			Assert.Equal("1.0MB", size(1L << 20));
			Assert.Equal("40.0MB", size(40L << 20));
			Assert.Equal("1.0GB", size(1L << 30));
			// 3<<39 is 1.5 × 2^40 bytes, so 1.5TB.
			Assert.Equal("1.5TB", size(3L << 39));
		}

		// text editor mode

		[Fact]
		public void WithNoFilesThePageOpensEditsUndoesAndSavesText()
		{
			var menu = OpenPage();
			var file = Make("notes.txt", "one\r\ntwo");
			// With no files loaded, the page opens a text file for plain editing.
			Assert.True(menu.OpenFile(file));
			Assert.Equal(new[] { "one", "two" }, Lines(menu));

			// In this mode a typed line break splits the line instead of being refused.
			EditLine(menu, 1, "three\nfour");
			Assert.Equal(new[] { "one", "three", "four" }, Lines(menu));
			menu.Editor.Replace(Text.StringSearchArgs.FromPattern("o"), Text.StringEditArgs.FromPattern("0"));
			Assert.Equal(new[] { "0ne", "three", "f0ur" }, Lines(menu));
			// One undo reverts every replacement made by the single Replace call.
			menu.Undo.PerformClick();
			Assert.Equal(new[] { "one", "three", "four" }, Lines(menu));

			var saved = Make("saved.txt", "");
			Assert.True(menu.Save(saved));
			Assert.Equal(new[] { "one", "three", "four" }, File.ReadAllText(saved.FullName).Split('\n').Select(l => l.TrimEnd('\r')));
		}

		[Fact]
		public void LineCommandsCutPasteAndNumberEachLine()
		{
			var menu = OpenPage();
			menu.Editor.SetTextAndSelection("abc\ndef\nghi", IndexRange.Invalid);
			// Clearing the clipboard makes sure only CutHead's text is in it.
			Clipboard.Clear();

			// The first character of each line is cut, and the cut characters go to the clipboard
			// one per line.
			menu.CutHead();
			Assert.Equal(new[] { "bc", "ef", "hi" }, Lines(menu));
			Assert.Equal(new[] { "a", "d", "g" }, Clipboard.GetText().Split('\n').Select(l => l.TrimEnd('\r')));
			menu.PasteTail();
			Assert.Equal(new[] { "bca", "efd", "hig" }, Lines(menu));
			// Numbering starts at the Integer value, 1, and appears as 001, 002, 003.
			menu.Integer.Value = 1;
			menu.InsertNumberToTail();
			Assert.Equal(new[] { "bca001", "efd002", "hig003" }, Lines(menu));
		}
	}
}
