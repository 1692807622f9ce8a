/*
 * Tests for the library's Windows Forms windows and its drawing code. The areas covered are
 * tab-page windows built from attributed menu sets, closing pages spread over divided windows, GIF
 * encoding, interlacing and animation, colour conversions and colour tables, gradient brushes,
 * charts drawn to bitmaps and metafiles, progress and console windows, selection dialogs, the
 * splash window, the grid view and angle text. Shared helpers flatten tool strip items and nested
 * controls, build striped bitmaps, count drawn pixels and poll a condition while pumping messages.
 * Tests that open windows call Application.DoEvents so pending window messages run before they
 * inspect the result.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Drawing;
using PelsaVan.Windows.Forms;
using Xunit;

namespace PelsaVan.Tests
{
	using Assert = Xunit.Assert;

	/// <summary>
	/// A menu set over a TextBox page, used by the tab-page test. The test finds the strip items
	/// made from its attributed members by the names Run and Flag and by the status text Busy. Runs
	/// counts calls of Run, so the test can see that clicking the item reached the member.
	/// </summary>
	public class SampleMenuSet : MenuSetCore<TextBox>
	{
		public SampleMenuSet(PageInfo page) : base(page) { }
		public int Runs;
		[MenuStripItem(0, 1, "Job")] public void Run() { Runs++; }
		/// <summary>
		/// ValueExportable lets this property's value go through the ExportSetting and
		/// ImportSetting items; the test toggles it between those clicks to see the exported value
		/// come back.
		/// </summary>
		[MenuStripItem(1, 1, "Job", ValueExportable = true)] public bool Flag { get; set; }
		[StatusStripItem(1, "Busy")] public bool State { get; set; }
	}

	public class FormsDrawingTests
	{
		/// <summary>
		/// Gathers every ToolStripItem below a control. If the control is itself a ToolStrip, its
		/// items come first, flattened with their drop-downs, and then the items of each child
		/// control are gathered recursively. A form holding a menu strip and a status strip
		/// therefore yields the menu items with their sub-items, then the status items.
		/// </summary>
		static IEnumerable<ToolStripItem> Items(Control control)
		{
			var strip = control as ToolStrip;
			return (strip == null ? Enumerable.Empty<ToolStripItem>() : Flat(strip.Items.Cast<ToolStripItem>()))
				.Concat(control.Controls.Cast<Control>().SelectMany(Items));
		}

		/// <summary>
		/// Each item is followed by all of its drop-down items, recursively, so an item nested
		/// under a "Job" drop-down is still found by name.
		/// </summary>
		static IEnumerable<ToolStripItem> Flat(IEnumerable<ToolStripItem> items)
		{
			return items.SelectMany(i => new[] { i }.Concat(i is ToolStripDropDownItem d ? Flat(d.DropDownItems.Cast<ToolStripItem>()) : Enumerable.Empty<ToolStripItem>()));
		}

		[Fact]
		public void TabPageItemsRunTheirMembersAndKeepSettings()
		{
			// the window and its pages read their settings at load and write them on export and on close: none are left from a run before
			var settings = new[] { "TabForm.Style", "TextBox.Style", "SampleMenuSet.Setting", "TabPageMenu.SampleMenuSet.Setting", "MatrixGridView.Style", "MatrixGridMenuSet.Setting", "TabPageMenu.MatrixGridMenuSet.Setting" }
				.Select(name => PelsaVan.IO.Files.InitializerFile(name)).ToArray();
			// The delete happens before the window is made, so Flag starts out false rather than
			// holding a value imported from an earlier run.
			foreach (var file in settings) file.Delete();
			SampleMenuSet set = null;
			// The page factory stores the set it creates, so the test can read Runs and Flag on
			// the very object the menu items act on.
			var form = WindowForms.TabPage(info => set = new SampleMenuSet(info), "Sample");
			form.Show();
			Application.DoEvents();
			var items = Items(form).ToArray();
			items.First(i => i.Name == "Run").PerformClick();
			Assert.Equal(1, set.Runs);
			Assert.Contains(items, i => i.Owner is StatusStrip && i.Text == "Busy");

			var flag = items.First(i => i.Name == "Flag");
			// The first click turns Flag from its default false to true. The next steps export
			// true, flip Flag to false and import again, so the final true can only have come from
			// the exported setting.
			flag.PerformClick();
			Assert.True(set.Flag);
			items.First(i => i.Name == "ExportSetting").PerformClick();
			flag.PerformClick();
			Assert.False(set.Flag);
			items.First(i => i.Name == "ImportSetting").PerformClick();
			Assert.True(set.Flag);

			var tabs = form.Controls.OfType<TabControl>().Single();
			var count = tabs.TabCount;
			// The last tab is taken as the start page. The first control on it holds the buttons
			// whose text begins with "NEW ".
			var start = tabs.TabPages.Cast<TabPage>().Last();
			foreach (var button in start.Controls[0].Controls.OfType<Button>().Where(b => b.Text.StartsWith("NEW ")).ToArray())
			{
				// The start page is reselected before each click, since the tab selected after the
				// previous click is not known. The assertion below expects exactly four pages to
				// have been added.
				tabs.SelectedTab = start;
				button.PerformClick();
			}
			Assert.Equal(count + 4, tabs.TabCount);
			form.Close();
			// The settings are deleted again, because closing the window writes them and later
			// runs should not see them.
			foreach (var file in settings) file.Delete();
		}

		[Fact]
		public void CloseAllAsksThePagesOfEveryWindow()
		{
			var closed = new List<int>();
			var made = 0;
			// Each page gets an index in the order it is made (0, 1, 2) and records that index
			// when its Closed event fires.
			System.Func<PageInfo, Control> maker = info => { var index = made++; info.Closed += () => closed.Add(index); return new TextBox(); };
			var form = WindowForms.TabPage(maker).AddPage(maker).AddPage(maker);
			form.Show();
			Application.DoEvents();
			var tabs = form.Controls.OfType<TabControl>().Single();
			System.Func<string, ToolStripItem> menu = name => tabs.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Name == name);
			// the last page goes to a new window, twice: three windows with one page each
			for (var i = 0; i < 2; i++)
			{
				// Dividing acts on the selected tab, so the last one is selected each round. The
				// first window's tab count goes 3, then 2, then 1.
				tabs.SelectedIndex = tabs.TabCount - 1;
				menu("_divideFormToolStripMenuItem").PerformClick();
				Application.DoEvents();
			}
			// Close-all is clicked in the first window only, yet the pages moved to the two new
			// windows must close too. The indexes are sorted because the test fixes no order of
			// closing.
			menu("_closeAllToolStripMenuItem").PerformClick();
			Application.DoEvents();
			Assert.Equal(new[] { 0, 1, 2 }, closed.OrderBy(i => i).ToArray());
			foreach (var name in new[] { "TabForm.Style", "TextBox.Style" }) PelsaVan.IO.Files.InitializerFile(name).Delete();
		}

		/// <summary>
		/// Builds an ARGB bitmap in which row y takes the colour rows[y % rows.Length]. For
		/// example, four rows with the colours red and white give red, white, red, white.
		/// </summary>
		static BitmapBuilder32bpp Stripes(int width, int height, params Color[] rows)
		{
			var bmp = BitmapBuilder.CreateArgb(width, height);
			for (var y = 0; y < height; y++)
				for (var x = 0; x < width; x++)
					bmp[x, y] = rows[y % rows.Length];
			return bmp;
		}

		[Fact]
		public void GifEncodeAndDecodeRoundTrip()
		{
			// black is also the padding of the GIF colour table
			var rows = new[] { Color.Black, Color.Lime, Color.Blue, Color.Yellow };
			// 256, 16 and 2 colours give 8, 4 and 1 bpp; a width of 3 leaves padding in packed rows
			foreach (var colors in new[] { 256, 16, 2 })
			{
				// Take(colors) keeps all four colours for 256 and 16 colours. For 2 colours it
				// keeps only black and lime, which then alternate by row.
				var image = Stripes(3, 4, rows.Take(colors).ToArray());
				// the last two pixels differ, so the compressed stream ends on a new pair
				image[2, 3] = rows[0];
				// The striped image is reduced to the given number of colours with IndexOut and
				// encoded. The first six bytes must be the GIF89a signature.
				var bytes = GifData.FromIndexed(image.ToIndexed(colors, ColorTableMergeArguments.IndexOut)).Data.ToArray();
				Assert.Equal("GIF89a", new string(bytes.Take(6).Select(b => (char)b).ToArray()));
				// The bytes are decoded twice, once by the library's decoder and once by
				// System.Drawing. Every pixel from both must equal the source image.
				var back = GifData.FromByteStream(bytes).ToIndexedImage();
				using (var other = new Bitmap(new System.IO.MemoryStream(bytes)))
					for (var y = 0; y < 4; y++)
						for (var x = 0; x < 3; x++)
						{
							Assert.Equal(image[x, y].ToArgb(), back[x, y].ToArgb());
							Assert.Equal(image[x, y].ToArgb(), other.GetPixel(x, y).ToArgb());
						}
			}
			// a colour table passed in is the one written
			var indexed = Stripes(3, 4, rows).ToIndexed();
			var table = new GifData.ColorTable(7, false);
			// Entry i gets red value i, so the colour decoded at a pixel shows which index was
			// written. An index of 1 at (1, 1), for example, must come back as (1, 0, 0).
			for (var i = 0; i < table.Count; i++) table[i] = Color.FromArgb(i, 0, 0);
			Assert.Equal(Color.FromArgb(indexed.GetPixelIndex(1, 1), 0, 0).ToArgb(), GifData.FromIndexed(indexed, table).ToIndexedImage()[1, 1].ToArgb());
		}

		[Fact]
		public void InterlacedGifRowsComeBackInImageOrder()
		{
			// rows stored in the interlaced order 0, 2, 1, 3; the interlace flag then says so
			var rows = new[] { Color.Red, Color.Lime, Color.Blue, Color.Yellow };
			// The image rows are red, blue, lime and yellow: the wanted order stored as if it were
			// interlaced.
			var bytes = GifData.FromIndexed(Stripes(3, 4, rows[0], rows[2], rows[1], rows[3]).ToIndexed()).Data.ToArray();
			// The graphic control extension starts with 0x21 0xF9 and is 8 bytes long in all
			// (introducer, label, block size, four data bytes, terminator), so 8 bytes on lies the
			// image descriptor, which starts with 0x2C.
			var descriptor = Enumerable.Range(0, bytes.Length - 1).First(i => bytes[i] == 0x21 && bytes[i + 1] == 0xF9) + 8;
			Assert.Equal(0x2C, bytes[descriptor]);
			// Byte 9 of the image descriptor is its packed field, after the 0x2C separator and the
			// left, top, width and height words. Bit 0x40 of that field is the interlace flag.
			bytes[descriptor + 9] |= 0x40;
			var back = GifData.FromByteStream(bytes).ToIndexedImage();
			// With 4 rows, interlacing stores rows 0, 2, 1, 3. De-interlacing the stored red,
			// blue, lime, yellow therefore gives red, lime, blue, yellow in image order.
			Assert.Equal(rows.Select(c => c.ToArgb()), Enumerable.Range(0, 4).Select(y => back[0, y].ToArgb()));
		}

		[Fact]
		public void AnimationSourceRoundTrip()
		{
			// Three 4x4 frames, each alternating its own colour with white from row to row.
			var frames = new[] { Color.Red, Color.Blue, Color.Lime }.Select(c => (BitmapBuilder)Stripes(4, 4, c, Color.White)).ToArray();
			var source = GifAnimationSource.Create(frames);
			var bytes = source.ToGifData(false).Data.ToArray();
			// Several frames decode as a GifData.Animation, which the cast requires.
			var anm = (GifData.Animation)GifData.FromByteStream(bytes);
			Assert.Equal(3, anm.Frames.Count);
			var back = anm.ToSource();
			Assert.Equal(Color.Blue.ToArgb(), back[1].Image[0, 0].ToArgb());
			Assert.Equal(Color.White.ToArgb(), back[2].Image[0, 1].ToArgb());
			// without the second control extension the blue image follows the red one directly and is no frame
			var gce = Enumerable.Range(0, bytes.Length - 8).Where(i => bytes[i] == 0x21 && bytes[i + 1] == 0xF9 && bytes[i + 8] == 0x2C).ElementAt(1);
			var cut = (GifData.Animation)GifData.FromByteStream(bytes.Take(gce).Concat(bytes.Skip(gce + 8)).ToArray());
			Assert.Equal(Color.Lime.ToArgb(), cut.ToSource()[1].Image[0, 0].ToArgb());
		}
		[Fact]
		public void CommonTableIsTheSharedOneWhenFrameZeroKeepsItsOwn()
		{
			var frames = new[] { Color.Red, Color.Blue, Color.Lime }.Select(c => (BitmapBuilder)Stripes(4, 4, c, Color.White)).ToArray();
			// The assertions below expect frame 0 to keep a table of its own, while frames 1 and 2
			// share a single table that is also the animation's global table.
			var source = GifAnimationSource.Create(frames, new ColorTableMergeArguments(), null, 0);
			Assert.NotSame(source[0].ColorIndexTable, source[1].ColorIndexTable);
			Assert.Same(source[1].Image.ColorIndexTable, source[2].Image.ColorIndexTable);
			Assert.Same(source[1].Image.ColorIndexTable, source.GlobalColorTable);
		}
		[Fact]
		public void ColorConversions()
		{
			// h is given a value because ToHsv takes it by ref.
			int h = 0, sat, val;
			Color.Red.ToHsv(ref h, out sat, out val);
			var back = Colors.FromHsv(h, sat, val);
			// The way back to RGB may round, so red is accepted within 2 levels on each channel.
			Assert.True(back.R >= 253 && back.G <= 2 && back.B <= 2, back.ToString());
			// 256 / 3 is 85 in integer division; the shifted colour is expected to be a strong
			// green.
			var shifted = Color.Red.AddHsv(256 / 3);
			Assert.True(shifted.G > 200 && shifted.R < 60 && shifted.B < 60, shifted.ToString());
			// The Lab value of white has its L* in X, which should be close to 100.
			var white = Color.White.SRgbToCieXyz50().CieXyz50ToLabs();
			Assert.InRange(white.X, 99.5, 100.5);
			// L* 50 lies at sRGB 119, not at the RGB middle 127
			var grey = Color.Black.Toward(Color.White, 0.5f, ColorBlendMode.Lab);
			Assert.InRange(grey.G, 117, 121);
			// The Lab midpoint of black and white stays neutral, with R equal to B.
			Assert.Equal(grey.R, grey.B);
			// Half of 255 is 127.5; the RGB blend is expected to give 127.
			Assert.Equal(127, Color.Black.Toward(Color.White, 0.5f, ColorBlendMode.Rgb).G);
		}

		// The operation info of colors tells them apart by their RGB bits.
		[Fact]
		public void ColorOperationInfoKeepsTheRgbBits()
		{
			var info = OperationInfo<Color>.Info;
			Assert.False(info.Equals(Color.Red, Color.Blue));
			// The colour built from an int must give back the same ARGB, alpha byte included.
			Assert.Equal(unchecked((int)0xff123456), info.ConstInt(unchecked((int)0xff123456)).ToArgb());
		}

		[Fact]
		public void ColorIndexTableMergesSamplesIntoItsSize()
		{
			// A 2-entry table filled from samples that are listed twice: two near-black and two
			// near-white colours. They must merge into one dark entry and one light entry.
			var table = new ColorIndexTable(2);
			var samples = new[] { Color.Black, Color.FromArgb(10, 10, 10), Color.White, Color.FromArgb(245, 245, 245) };
			var args = ColorTableMergeArguments.Default | ColorTableMergeArguments.IndexOut;
			var toIndex = table.SetFromSampleToIndex(samples.Concat(samples), args);
			Assert.Equal(2, table.Count);
			Assert.Equal(toIndex(Color.Black), toIndex(Color.FromArgb(10, 10, 10)));
			Assert.NotEqual(toIndex(Color.Black), toIndex(Color.White));
			// The entry that white maps to must stay light, not be averaged toward the dark
			// colours.
			Assert.True(table[toIndex(Color.White)].R > 200);
		}
		[Fact]
		public void PathGradientGivesEveryColourStopAPlace()
		{
			var style = new BrushStyle { Type = BrushStyleType.PathGradient, Colors = new[] { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Black } };
			// a closed triangle: the stops at 3/4 and at the end lie on its last side
			var triangle = new[] { new PointF(0, 0), new PointF(10, 0), new PointF(5, 8), new PointF(0, 0) };
			// For a PathGradient style, a real outline yields a PathGradientBrush.
			using (var brush = (System.Drawing.Drawing2D.PathGradientBrush)style.CreateBrush(triangle))
			{
				// No surround colour is fully transparent, so each of the five stops was given a
				// point on the outline.
				Assert.DoesNotContain(brush.SurroundColors, c => c.A == 0);
				Assert.Equal(Color.Black.ToArgb(), brush.SurroundColors.Last().ToArgb());
			}
			// an outline of no length has no gradient: the first colour fills it
			using (var brush = style.CreateBrush(new[] { new PointF(3, 3), new PointF(3, 3) }))
				Assert.Equal(Color.Red.ToArgb(), ((SolidBrush)brush).Color.ToArgb());
		}
		/// <summary>
		/// Counts the pixels whose colour differs from the top-left pixel, which is taken as the
		/// background. A count above 100 shows that something was drawn.
		/// </summary>
		static int Inked(BitmapBuilder bmp)
		{
			var first = bmp[0, 0].ToArgb();
			return Enumerable.Range(0, bmp.Size.Width).SelectMany(x => Enumerable.Range(0, bmp.Size.Height).Select(y => bmp[x, y].ToArgb())).Count(c => c != first);
		}

		// libgdiplus cannot draw the metafile that rotated text goes through, so the axes here keep
		// their text unrotated (ManualAlignment, no angle).
		static T Unrotated<T>(T chart) where T : ChartCreator.ImageCreator
		{
			foreach (var axis in new[] { chart.Axes.X(), chart.Axes.Y() })
			{
				axis.Format.Options |= ChartAxialFormatOptions.ManualAlignment;
				axis.Format.Scale.Text.Area.RotationAngle = 0;
			}
			return chart;
		}

		// the cell of the density bitmap that a scaled point falls in
		class Cells : ChartCreatorPlot { public Point Of(float x, float y) => ToBitMapPoint(new PointF(x, y)); }

		[Fact]
		public void ChartsDrawToABitmapAndAMetafile()
		{
			// the corners of the area are cells of the 400x300 density bitmap, row 0 at the top
			Assert.Equal(new Point(0, 299), new Cells().Of(0, 0));
			Assert.Equal(new Point(399, 0), new Cells().Of(1, 1));
			// The points are (i, i²) for i from 0 to 19, so y runs from 0 to 361.
			var points = Enumerable.Range(0, 20).Select(i => new PointF(i, i * i)).ToArray();
			var plot = Unrotated(points.ChartPlot(p => p.X, p => p.Y));
			var bmp = plot.CreateBitmapImage();
			Assert.True(bmp.Size.Width > 50 && bmp.Size.Height > 50, bmp.Size.ToString());
			Assert.True(Inked(bmp) > 100);
			// libgdiplus records no EMF bytes; the metafile is still open to drawing and the chart lays out on it as on the bitmap.
			// Disposed here: left to the finalizer, its Graphics may be deleted after its Metafile and crash libgdiplus.
			using (var meta = plot.CreateMetaImage())
			{
				Assert.True(meta.IsEditable);
				// Draw returns the drawn size as a SizeF; truncated, it must equal the bitmap's
				// size.
				Assert.Equal(bmp.Size, Size.Truncate(plot.Draw(meta.Graphics)));
			}
			// The reported image width may exceed the bitmap width by 1, allowing for rounding.
			Assert.InRange(((ImageData)plot).GetImageSize().Width, bmp.Size.Width, bmp.Size.Width + 1);
		}

		[Fact]
		public void FilledAnd3DChartsDraw()
		{
			// each bar stands on 0 in the middle of its label's slot
			var filled = Unrotated(new[] { "a", "b", "a", "c" }.ChartFilled(t => t));
			var bars = filled.CreateBitmapImage();
			foreach (var slot in filled.Format.DivideArea(3, true))
				Assert.NotEqual(bars[0, 0].ToArgb(), bars[(int)(slot.X + slot.Width / 2), (int)slot.Bottom - 4].ToArgb());
			var points = Enumerable.Range(0, 20).Select(i => new PointF(i, i * i)).ToArray();
			ImageData g3 = points.Chart3DPlot(p => p.X, p => p.Y, p => p.X + p.Y).Create3DVisualizer();
			Assert.True(g3.GetImageSize().Width > 50);
			Assert.True(Inked(g3.GetBitmap32bpp()) > 100);
		}
		static IEnumerable<Control> Descendants(Control control)
		{
			// Depth-first list of all nested controls, with each parent ahead of its own children.
			return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
		}

		static bool Eventually(System.Func<bool> condition)
		{
			// Polls up to 50 times, pumping messages and sleeping 100 ms between tries (about 5 s
			// in all). The last call of the condition decides the result.
			for (var i = 0; i < 50 && !condition(); i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(100);
			}
			return condition();
		}

		[Fact]
		public void ProgressShowsAFormAndTheConsoleWindowShowsWhatIsWritten()
		{
			var progress = PelsaVan.Analysis.Interfaces.ProgressControls.Create();
			// With a close interval of 0 the form is expected to disappear soon after Complete.
			// Setting Step to the total of 3 first marks the job as done.
			progress.CompleteCloseInterval = 0;
			progress.Start("job", 3);
			// The window types are found by their type name only.
			Assert.True(Eventually(() => Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "ProgressForm")));
			progress.Step = 3;
			progress.Complete();
			Assert.True(Eventually(() => !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "ProgressForm")));

			var console = WindowForms.ConsoleImitation();
			System.Func<Form> form = () => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "ConsoleForm");
			Assert.True(Eventually(() => form() != null && form().IsHandleCreated));
			console.Out.WriteLine("hello");
			Assert.True(Eventually(() => Descendants(form()).OfType<TextBoxBase>().Any(box => box.Text.Contains("hello"))));
			// the console runs its own UI thread: it is closed before the next window is made
			form().Invoke(new System.Action(form().Close));
			Assert.True(Eventually(() => form() == null));
		}
		[Fact]
		public void TheConsoleWindowReadsALineTypedBeforeAnyOutput()
		{
			var console = WindowForms.ConsoleImitation();
			System.Func<Form> form = () => Application.OpenForms.Cast<Form>().LastOrDefault(f => f.GetType().Name == "ConsoleForm");
			Assert.True(Eventually(() => form() != null && form().IsHandleCreated));
			string line = null;
			// ReadLine blocks, so it runs on a background thread while this thread keeps pumping
			// messages. IsBackground keeps a never-answered read from holding the process open.
			new System.Threading.Thread(() => line = console.In.ReadLine()) { IsBackground = true }.Start();
			// nothing was written, so the prompt stands at the very start of the box
			System.Func<TextBoxBase> box = () => Descendants(form()).OfType<TextBoxBase>().Single();
			// The prompt is an ideographic space followed by "> ".
			Assert.True(Eventually(() => box().Text == "\u3000> "));
			// Typing is imitated by setting the box text to the prompt followed by the line and a
			// CRLF, from the form's own thread.
			form().Invoke(new System.Action(() => box().Text = "\u3000> abc\r\n"));
			Assert.True(Eventually(() => line != null));
			Assert.Equal("abc", line);
			form().Invoke(new System.Action(form().Close));
			Assert.True(Eventually(() => form() == null));
		}
		// Shows the dialog modally and presses its OK (or Cansel) button once it is up.
		static T Pick<T>(ISelectionWindow<T> window, T initial, string button = "OK", System.Action<Form> user = null, bool select = false)
		{
			var form = (Form)window;
			// Once the dialog is shown, BeginInvoke queues the work inside its modal loop. The
			// optional user action runs first, then the button with the given text is clicked.
			form.Shown += (_, __) => form.BeginInvoke(new System.Action(() =>
			{
				user?.Invoke(form);
				Descendants(form).OfType<Button>().First(b => b.Text == button).PerformClick();
			}));
			// If no button ends the dialog within 3 s, the timer sets DialogResult to Abort so the
			// modal call returns instead of hanging the test. The timer is disposed in the finally
			// block.
			var guard = new Timer { Interval = 3000 };
			guard.Tick += (_, __) => { guard.Stop(); form.DialogResult = DialogResult.Abort; };
			guard.Start();
			// select picks ShowDialogSelect. Otherwise ShowDialogSelectOrDefault is called with
			// default(T) as the fallback, which is null for a string or a reference type.
			try { return select ? window.ShowDialogSelect(initial) : window.ShowDialogSelectOrDefault(initial, default(T)); }
			finally { guard.Dispose(); }
		}

		[Fact]
		public void DialogsGiveBackTheirItem()
		{
			Assert.Equal("abc", Pick(WindowForms.TextInput(), "abc"));
			// Pressing "Cansel" gives back the default, null, rather than the initial text.
			Assert.Null(Pick(WindowForms.TextInput(), "abc", "Cansel"));
			Assert.Equal(5m, Pick(WindowForms.ValueInput(0m, 10m), 5m));
			// In this value input the button with the text "c" is pressed, and it gives back that
			// item.
			Assert.Equal("c", Pick(WindowForms.ValueInput("a", "b", "c"), "a", "c"));
			Assert.Equal(Color.Red.ToArgb(), Pick(WindowForms.ColorBrowser(), Color.Red).ToArgb());
			Assert.True(Pick(WindowForms.Check("sure?"), true));

			// A uniquely named folder under the temp path, removed with its contents at the end of
			// the test.
			var dir = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dialogs-" + System.Guid.NewGuid().ToString("N")));
			var file = new System.IO.FileInfo(System.IO.Path.Combine(dir.FullName, "a.txt"));
			System.IO.File.WriteAllText(file.FullName, "a");
			// The user step selects a.txt in the dialog's list before OK is pressed, and the
			// chosen file's full path must come back.
			Assert.Equal(file.FullName, Pick(WindowForms.FileBrowser(new PelsaVan.IO.FileKind("Text", "txt")), file, user: f => Descendants(f).OfType<ListView>().Single().Items.Cast<ListViewItem>().Single(i => i.Text == "a.txt").Selected = true).FullName);
			// Trailing slashes are trimmed so that folder paths compare equal with or without one.
			Assert.Equal(dir.FullName.TrimEnd('/'), Pick(WindowForms.FolderBrowser(), dir).FullName.TrimEnd('/'));
			// another folder chosen and then cancelled gives back the default
			Assert.Equal(dir.FullName.TrimEnd('/'), Pick(WindowForms.FolderBrowser(), dir, "Cansel", f => { var tree = Descendants(f).OfType<TreeView>().Single(); tree.SelectedNode = tree.Nodes[0]; }, true).FullName.TrimEnd('/'));
			dir.Delete(true);
		}

		[Fact]
		public void ImageViewAndSplashWindows()
		{
			var view = Stripes(8, 8, Color.Red).ImageView("text", "title");
			view.Show();
			Application.DoEvents();
			Assert.Equal("title", view.Text);
			view.Close();

			// the splash also hooks assertion failures to a message box: that hook is put back after
			var hook = typeof(PelsaVan.Assert).GetField("AssertFault", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			var before = hook.GetValue(null);
			try
			{
				WindowForms.ShowSplashWindow();
				// A visible form without a border is taken to be the splash window.
				Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Visible && f.FormBorderStyle == FormBorderStyle.None);
				WindowForms.DeleteSplashWindow();
				Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Visible && f.FormBorderStyle == FormBorderStyle.None);
			}
			finally { hook.SetValue(null, before); }
		}
		[Fact]
		public void GridRowSelectionSpansTheDataColumns()
		{
			// 40 rows and 3 columns of "x" are filled in, more rows than the 400x300 form is
			// expected to show.
			var items = new PelsaVan.Collections.Generic.GridCollection<string>(true);
			for (var r = 0; r < 40; r++)
				for (var c = 0; c < 3; c++)
					items[c, r] = "x";
			var grid = new MatrixGridView { Items = items, Dock = DockStyle.Fill };
			var form = new Form { ClientSize = new Size(400, 300) };
			form.Controls.Add(grid);
			form.Show();
			Application.DoEvents();
			var view = Descendants(grid).OfType<DataGridView>().Single();
			Assert.True(view.RowCount >= 2, view.RowCount.ToString());
			Assert.Equal(3, grid.IndexRange.Width);
			view.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			view.ClearSelection();
			view.Rows[1].Selected = true;
			// Selecting view row 1 whole must report the data range starting at column 0, row 1, 3
			// columns wide and 1 row high.
			Assert.Equal(new Rectangle(0, 1, 3, 1), grid.SelectionIndexRange);
			// a click on the view scrolled by 5 rows reports the data row
			var clicked = new List<int>();
			grid.CellClicked += (c, r) => clicked.Add(r);
			grid.IndexOffset = 5;
			// OnCellClick is protected, so it is called by reflection. With IndexOffset 5, a click
			// on view row 2 must report data row 7 (2 + 5).
			typeof(DataGridView).GetMethod("OnCellClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(view, new object[] { new DataGridViewCellEventArgs(1, 2) });
			Assert.Equal(new[] { 7 }, clicked);
			// a whole column selected on the scrolled view spans all the data rows
			view.SelectionMode = DataGridViewSelectionMode.FullColumnSelect;
			view.ClearSelection();
			view.Columns[1].Selected = true;
			// With IndexOffset still at 5, the selected column must span all 40 data rows, not
			// only those in view.
			Assert.Equal(new Rectangle(0, 0, 1, 40), grid.SelectionIndexRange);
			form.Close();
		}
		[Fact]
		public void AngleShortFormDropsTrailingZeroUnits()
		{
			// 12.5 degrees is 12 degrees and 30 minutes; the zero seconds are left out. For 10
			// degrees the zero minutes are dropped as well.
			Assert.Equal("12˙30'", new AngleDegree(12.5).ToString());
			Assert.Equal("10˙", new AngleDegree(10).ToString());
		}
	}
}
