/*
 * UI tests for the Movin'Gif page. Each test builds the page as Open does and clicks menu items by
 * name. A WinForms timer (WhenShown, Answer) answers the modal dialogs those clicks open, and Pump
 * runs the message loop until the grid reaches the expected state. A dialog answer must be armed
 * before the click, because the click does not return while its modal dialog is open. Input files
 * go into a directory private to the instance, console errors captured in _err are added to
 * failure messages, and Dispose undoes all of this.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PelsaVan.Analysis;
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.MovinGif;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// xUnit creates a new instance for each test and disposes it afterwards, so every test gets
	/// its own directory, form and console redirection.
	/// </summary>
	public class MovinGifTests : IDisposable
	{
		// 4x4, two frames: 20 cs on the global table (red/blue), 50 cs with a local table (green/white).
		const string TwoFrameGif = "47494638396104000400800000ff00000000ff21ff0b4e45545343415045322e30030100000021f90404140000002c000000000400040000020d044330044330044330044330050021f90404320000002c00000000040004008000ff00ffffff020d0cc1100cc1100cc1100cc11005003b";
		// The same in ImageMagick's order: the first frame's control extension before the NETSCAPE one.
		const string ImageMagickGif = "47494638396104000400800000ff00000000ff21f904041400000021ff0b4e45545343415045322e3003010000002c000000000400040000020d044330044330044330044330050021f90404320000002c00000000040004008000ff00ffffff020d0cc1100cc1100cc1100cc11005003b";

		/// <summary>
		/// The "N" format gives 32 hex digits without hyphens, so test instances never share a
		/// directory.
		/// </summary>
		readonly DirectoryInfo _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "movingif-" + Guid.NewGuid().ToString("N")));
		// What the program reports on the console (Checker.Inform) shows in the failure messages.
		readonly StringWriter _err = new StringWriter();
		/// <summary>
		/// Captured at construction, before Open redirects Console.Error, so Dispose can put the
		/// real writer back.
		/// </summary>
		readonly TextWriter _console = Console.Error;
		TabForm _form;
		/// <summary>
		/// Assigned inside the page factory callback, so it stays null until the page is built;
		/// Open waits for that.
		/// </summary>
		MovinGifMenuSet _menu;

		public void Dispose()
		{
			// Progress windows run their dialogs on worker threads, so they are closed there.
			foreach (var f in Application.OpenForms.Cast<Form>().ToArray())
				if (f.InvokeRequired) f.Invoke((Action)f.Close); else f.Dispose();
			// Restores the console even when the test failed, so later tests and the runner write
			// to the real stream again.
			Console.SetError(_console);
			// A file still held open makes the recursive delete throw; the directory is then left
			// behind instead of failing the test.
			try { _dir.Delete(true); } catch (IOException) { }
		}

		// The page as Main builds it: WindowForms.TabPage with the MovinGifMenuSet factory.
		MatrixGridView Open()
		{
			// Redirected before the page is built, so messages written during construction are
			// captured too.
			Console.SetError(_err);
			_form = WindowForms.TabPage(page => _menu = new MovinGifMenuSet(page), "Movin'Gif Creator", false);
			_form.Show();
			// The result is not checked; if the page never appears, First below throws instead.
			Pump(() => _menu != null && _form.Visible);
			return _form.Controls(true).OfType<MatrixGridView>().First();
		}

		/// <summary>
		/// Polls about every 10 ms while pumping messages, for up to ms (30 s by default), and
		/// returns whether done holds at the end. Pump(() =&gt; false, 600) serves as a 600 ms wait
		/// that keeps the UI responsive.
		/// </summary>
		static bool Pump(Func<bool> done, int ms = 30000)
		{
			var sw = Stopwatch.StartNew();
			while (!done() && sw.ElapsedMilliseconds < ms) { Application.DoEvents(); Thread.Sleep(10); }
			// A last pass handles messages queued during the final sleep before done is checked
			// once more.
			Application.DoEvents();
			return done();
		}

		/// <summary>
		/// Searches the form's strip items and then the grid's context menu; the first match wins,
		/// and an unknown name gives null.
		/// </summary>
		ToolStripItem Item(string name) =>
			_form.StripItems(true).Concat(_form.Controls(true).OfType<MatrixGridView>().First().ContextMenuStrip.Items.Cast<ToolStripItem>()).FirstOrDefault(i => i.Name == name);

		// Acts on the next dialog of type T once it shows; handlers show their dialogs modally on
		// this thread, so the timer runs inside the dialog's loop, as a user would.
		static void WhenShown<T>(Func<T, bool> act) where T : class
		{
			// A Forms timer ticks through whichever message loop runs on this thread, which
			// includes a modal dialog's loop.
			var timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += (_, __) =>
			{
				// Cast through object because T may be an interface; the newest visible form of
				// that type is taken.
				var w = Application.OpenForms.OfType<T>().LastOrDefault(f => ((Form)(object)f).Visible);
				// The timer keeps ticking until act returns true, so act can pass over an unwanted
				// dialog by returning false.
				if (w != null && act(w)) timer.Dispose();
			};
			timer.Start();
		}

		// Answers the next selection dialog with the item, as a user pressing OK.
		static void Answer<T>(T item) =>
			WhenShown<ISelectionWindow<T>>(w => { w.Item = item; ((Form)w).DialogResult = DialogResult.OK; return true; });

		FileInfo Write(string name, byte[] data)
		{
			var file = new FileInfo(Path.Combine(_dir.FullName, name));
			File.WriteAllBytes(file.FullName, data);
			return file;
		}

		FileInfo StillPng(string name, Color color)
		{
			using (var bmp = new Bitmap(4, 4))
			using (var ms = new MemoryStream())
			{
				// The Graphics is disposed before saving, so the drawing is finished when the PNG
				// is encoded.
				using (var g = Graphics.FromImage(bmp)) g.Clear(color);
				bmp.Save(ms, ImageFormat.Png);
				return Write(name, ms.ToArray());
			}
		}

		/// <summary>
		/// Every two hex characters become one byte in base 16; a trailing odd character would be
		/// dropped.
		/// </summary>
		FileInfo AnimatedGif(string name, string hex = TwoFrameGif) =>
			Write(name, Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());

		/// <summary>
		/// Arguments are column first, then row. The tests use column 1 for the path, 2 for the
		/// interval in ms, 3 for disposal and 4 for the local-table flag.
		/// </summary>
		static object Cell(MatrixGridView grid, int c, int r) => grid.Items.GetItem(c, r);

		[Fact]
		public void StartShowsTheGridPageWithItsMenusAndTools()
		{
			WindowForms.ShowSplashWindow();
			var grid = Open();
			Assert.True(_form.Visible);
			// A fresh page has its five columns and no rows.
			Assert.Equal(5, grid.Items.ColumnCount);
			Assert.Equal(0, grid.Items.RowCount);
			foreach (var name in new[] { "LoadImageFiles", "SaveGifFile", "SaveImages", "Delete", "Cut", "Copy", "Paste", "SetAllIntervals", "SetAllDisposalMethods", "CreateGifImage", "LoopCount", "CameraTake", "CameraTakeVideo" })
				Assert.NotNull(Item(name));
			Assert.Equal(Keys.Control | Keys.O, ((ToolStripMenuItem)Item("LoadImageFiles")).ShortcutKeys);
		}

		[Fact]
		public void DroppedStillAndAnimatedImagesBecomeRows()
		{
			var grid = Open();
			var files = new[] { StillPng("a.png", Color.Red).FullName, AnimatedGif("b.gif").FullName };
			var target = grid.Controls(true).OfType<DataGridView>().First();
			// FileDrop data carrying full paths, as Explorer supplies it.
			var args = new DragEventArgs(new DataObject(DataFormats.FileDrop, files), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
			// The protected handlers are called by reflection on the inner DataGridView, enter
			// before drop, as a real drag would.
			typeof(Control).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { args });
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { args });

			// The still image gives one row and the two-frame GIF two, so 1 + 2 = 3.
			Assert.True(Pump(() => grid.Items.RowCount == 3), "rows: " + grid.Items.RowCount + _err);
			// The still image defaults to 100 ms; the GIF's 20 cs and 50 cs become 200 and 500 ms.
			Assert.Equal(new object[] { 100, 200, 500 }, Enumerable.Range(0, 3).Select(r => Cell(grid, 2, r)));
			Assert.Equal(new object[] { false, false, true }, Enumerable.Range(0, 3).Select(r => Cell(grid, 4, r)));
			Assert.EndsWith("b.gif", (string)Cell(grid, 1, 2));
		}
		[Fact]
		public void CtrlOLoadsTheChosenFilesInPlaceOfTheRows()
		{
			var grid = Open();
			// A text file named as an image is skipped; ImageMagick's block order still gives frames.
			var files = new[] { AnimatedGif("b.gif"), Write("bad.png", new byte[] { 0x61 }), StillPng("a.png", Color.Blue), AnimatedGif("im.gif", ImageMagickGif) };
			Answer(new KeyValuePair<IFileKind, IEnumerable<FileInfo>>(Files.ImagesIO().Last(), files));
			Item("LoadImageFiles").PerformClick();

			// 2 + 0 + 1 + 2 = 5 rows, since the one-byte bad.png adds nothing.
			Assert.True(Pump(() => grid.Items.RowCount == 5), "rows: " + grid.Items.RowCount + _err);
			Assert.Equal(new object[] { 200, 500, 100, 200, 500 }, Enumerable.Range(0, 5).Select(r => Cell(grid, 2, r)));
			// Only the GIF frame with a table of its own asks for a local colour table.
			Assert.Equal(new object[] { false, true, false, false, true }, Enumerable.Range(0, 5).Select(r => Cell(grid, 4, r)));
		}

		// Frame delays in hundredths of a second, as System.Drawing decodes the file.
		static int[] Delays(FileInfo gif)
		{
			using (var img = Image.FromFile(gif.FullName))
				return Enumerable.Range(0, img.GetFrameCount(FrameDimension.Time))
					.Select(f => { img.SelectActiveFrame(FrameDimension.Time, f); return BitConverter.ToInt32(img.GetPropertyItem(0x5100).Value, 0); }).ToArray();
		}

		[Fact]
		public void CtrlSWritesAGifWithTheRowsFramesAndDelays()
		{
			var grid = Open();
			Answer(new KeyValuePair<IFileKind, IEnumerable<FileInfo>>(Files.ImagesIO().Last(), new[] { StillPng("a.png", Color.Red), AnimatedGif("b.gif") }));
			Item("LoadImageFiles").PerformClick();
			Assert.True(Pump(() => grid.Items.RowCount == 3), "rows: " + grid.Items.RowCount + _err);

			// With its progress window on, a save repeated in a row writes its file each time.
			FileInfo output = null;
			for (var i = 0; i < 3; i++)
			{
				output = new FileInfo(Path.Combine(_dir.FullName, "out" + i + ".gif"));
				Answer(output);
				Item("SaveGifFile").PerformClick();
				// Reading a missing or half-written file throws, which counts here as not ready
				// yet.
				Assert.True(Pump(() => { try { return Delays(output).Length == 3; } catch (Exception) { return false; } }), "no gif " + i + _err);
				// The 100, 200 and 500 ms rows are written as 10, 20 and 50 hundredths.
				Assert.Equal(new[] { 10, 20, 50 }, Delays(output));
			}

			string title = null;
			// Only the preview whose title ends in " byte" is taken; any other ImageViewForm
			// returns false and the timer waits on.
			WhenShown<ImageViewForm>(f => { if (!f.Text.EndsWith(" byte")) return false; title = f.Text; f.Close(); return true; });
			Item("CreateGifImage").PerformClick();
			Assert.True(Pump(() => title != null), "no preview" + _err);
			// FileInfo caches its state, so Refresh is needed to read the length written by the
			// last save.
			output.Refresh();
			// The title is the N0-formatted size, for example 1234 bytes as "1,234 byte" under an
			// en-US culture.
			Assert.Equal(output.Length.ToString("N0") + " byte", title);
		}
		// Ctrl+O with the files chosen in the dialog.
		void Load(MatrixGridView grid, int rows, params FileInfo[] files)
		{
			Answer(new KeyValuePair<IFileKind, IEnumerable<FileInfo>>(Files.ImagesIO().Last(), files));
			Item("LoadImageFiles").PerformClick();
			Assert.True(Pump(() => grid.Items.RowCount == rows), "rows: " + grid.Items.RowCount + _err);
		}

		static void Select(MatrixGridView grid, params int[] rows)
		{
			var view = grid.Controls(true).OfType<DataGridView>().First();
			// Clearing first keeps a selection from an earlier step out of the result.
			view.ClearSelection();
			foreach (var r in rows) view.Rows[r].Cells[1].Selected = true;
		}

		[Fact]
		public void SaveImagesWritesOneNumberedFilePerRow()
		{
			var grid = Open();
			Load(grid, 3, StillPng("a.png", Color.Red), AnimatedGif("b.gif"));
			// The answer is the PNG kind with a base name; the rows are numbered onto that name.
			Answer(new KeyValuePair<IFileKind, FileInfo>(Files.Image(ImageFormat.Png), new FileInfo(Path.Combine(_dir.FullName, "frame.png"))));
			Item("SaveImages").PerformClick();
			// Nothing is pumped, so the files must exist when the click returns. Sorting is needed
			// because GetFiles does not guarantee an order.
			Assert.Equal(new[] { "frame001.png", "frame002.png", "frame003.png" }, _dir.GetFiles("frame*").Select(f => f.Name).OrderBy(n => n));
		}

		[Fact]
		public void RowEditsIntervalsDisposalAndTransparentColour()
		{
			var grid = Open();
			Load(grid, 3, StillPng("a.png", Color.Red), AnimatedGif("b.gif"));

			// The answer is in seconds: 0.25 becomes 250 ms on every row.
			Answer(0.25m);
			Item("SetAllIntervals").PerformClick();
			Assert.All(Enumerable.Range(0, 3), r => Assert.Equal(250, Cell(grid, 2, r)));

			Answer("Fill");
			Item("SetAllDisposalMethods").PerformClick();
			Assert.All(Enumerable.Range(0, 3), r => Assert.Equal(GifData.DisposalMethod.Fill, Cell(grid, 3, r)));

			Select(grid, 0, 1);
			// Deleting rows 0 and 1 leaves the GIF's second frame, whose local-table flag is true.
			Item("Delete").PerformClick();
			Assert.Equal(1, grid.Items.RowCount);
			Assert.Equal(true, Cell(grid, 4, 0));

			// Switched off first, so the last assertion shows that choosing a colour turns it back
			// on.
			_menu.Transparent.Value = false;
			Answer(Color.Lime);
			Item("SetTransparentColor").PerformClick();
			Assert.Equal(Color.Lime.ToArgb(), grid.BackColor.ToArgb());
			Assert.True(_menu.Transparent.Value);
		}

		[Fact]
		public void PasteWithoutSelectionAppendsAfterTheLastRow()
		{
			var grid = Open();
			Load(grid, 3, StillPng("a.png", Color.Red), AnimatedGif("b.gif"));
			Clipboard.SetImage(new Bitmap(4, 4));
			// With nothing selected, the pasted image goes after the last row and gets the
			// still-image default of 100 ms.
			grid.Controls(true).OfType<DataGridView>().First().ClearSelection();
			Item("Paste").PerformClick();
			Assert.True(Pump(() => grid.Items.RowCount == 4), "rows: " + grid.Items.RowCount + _err);
			Assert.Equal(new object[] { 100, 200, 500, 100 }, Enumerable.Range(0, 4).Select(r => Cell(grid, 2, r)));

			// A copied file list pastes its images and skips a file that is no image.
			Clipboard.SetFileDropList(new System.Collections.Specialized.StringCollection { Write("notes.txt", new byte[] { 0x61 }).FullName, StillPng("c.png", Color.Blue).FullName });
			// notes.txt adds nothing and c.png adds one row, so 4 becomes 5.
			Item("Paste").PerformClick();
			Assert.True(Pump(() => grid.Items.RowCount == 5), "rows: " + grid.Items.RowCount + _err);
		}

		[Fact]
		public void IntervalCellKeepsWholeHundredthsFromTenMilliseconds()
		{
			var grid = Open();
			Load(grid, 3, StillPng("a.png", Color.Red), AnimatedGif("b.gif"));
			// 5 is raised to 10, 157 is cut to whole hundredths as 150, and the string "230" is
			// stored as the number 230.
			grid.Items.SetItem(2, 0, 5);
			grid.Items.SetItem(2, 1, 157);
			grid.Items.SetItem(2, 2, "230");
			Assert.Equal(new object[] { 10, 150, 230 }, Enumerable.Range(0, 3).Select(r => Cell(grid, 2, r)));
		}

		[Fact]
		public void VideoCaptureOpensTheFramesOnANewPage()
		{
			Open();
			// The grid count before recording; the captured video must add exactly one page.
			var pages = _form.Controls(true).OfType<MatrixGridView>().Count();
			var recording = Stopwatch.StartNew();
			Item("CameraTakeVideo").PerformClick();
			// Records for about 600 ms between the start click and the stop click.
			Pump(() => false, 600);
			Item("CameraTakeVideo").PerformClick();
			recording.Stop();
			Assert.True(Pump(() => _form.Controls(true).OfType<MatrixGridView>().Count() == pages + 1), _err.ToString());
			var page = _form.Controls(true).OfType<MatrixGridView>().Last();
			Assert.True(page.Items.RowCount >= 2, "frames: " + page.Items.RowCount);
			// Each frame lasts until the next one is taken, the last until the recording stops.
			Assert.InRange(Enumerable.Range(0, page.Items.RowCount).Sum(r => (int)Cell(page, 2, r)), 1, recording.ElapsedMilliseconds);
		}
		[Fact]
		public void LoopPaletteAndTransparencyOptionsShapeTheAnimation()
		{
			var grid = Open();
			Load(grid, 3, StillPng("a.png", Color.Red), AnimatedGif("b.gif"));
			var data = (PelsaVan.Collections.Generic.GridCollection<GifSegment, object>)grid.Items;
			// Only loop count, background colour, transparency and common palette vary; the other
			// Create arguments stay fixed.
			Func<int, Color?, bool, bool, GifData.Animation> create = (loop, back, trans, common) => MovinGifMenuSet.Create(data, loop, back, trans, common, false, null, null);

			Assert.Equal(3, create(3, null, false, false).LoopCount);
			var box = (ToolStripTextBox)Item("LoopCount");
			// A negative count is brought up to 0 in both the setting and the box's text.
			box.Text = "-4";
			Assert.Equal(new object[] { 0, "0" }, new object[] { _menu.LoopCount.Value, box.Text });
			// Without the common palette there is no global table, and every frame carries its
			// own.
			var own = create(0, null, false, false);
			Assert.Null(own.GlobalColorTable);
			Assert.All(own.Frames, f => Assert.NotNull(f.LocalColorTable));
			// With the common palette only the row that asks for its own table (the GIF's second frame) keeps one.
			var common = create(0, null, false, true);
			Assert.NotNull(common.GlobalColorTable);
			Assert.Equal(new[] { false, false, true }, common.Frames.Select(f => f.LocalColorTable != null));
			// A background colour alone leaves no transparent index (-1); with transparency on,
			// the frame gets a real index.
			Assert.Equal(-1, create(0, Color.Red, false, false).Frames[0].TransparentColorIndex);
			Assert.True(create(0, Color.Red, true, false).Frames[0].TransparentColorIndex >= 0);
		}
	}
}
