/*
 * Provides a page that edits an animated GIF as a grid of frame rows (image, file, interval,
 * disposal method, local color table) and wires that grid to the host's menus, toolbar and status
 * bar. Frames enter the shared `_data` record array by drag and drop, file open, paste, or camera
 * capture. `FromGifImage` expands animated GIFs into one row per frame before a callback replaces
 * or extends the records. Saving and preview both go through `Create`, which reads the records
 * plus the toolbar toggles and loop count to build the encoded animation.
 */
using PelsaVan.Analysis;
using PelsaVan.Analysis.Interfaces;
using PelsaVan.Collections.Generic;
using PelsaVan.Drawing;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DotNetDrawing = System.Drawing;
using CaiCollection = PelsaVan.Collections.Generic;

namespace PelsaVan.MovinGif
{
	/// <summary>ローカルメニューの種類に関わらず共用。</summary>
	class MovinGifMenuSet : MenuSetCore<MatrixGridView>
	{
		const int indexEdit = 16;
		const int __i_paste_as = 0x45;
		const int indexCreateTool = 2;
		const int __cell_color = 1;
		/// <summary>
		/// Backing collection for the grid. Every edit path replaces `Records` and then calls
		/// `RefleshAllCell` so the view redraws the new array.
		/// </summary>
		readonly GridCollection<GifSegment, object> _data;

		/// <summary>
		/// Timestamped captures gathered while camera video recording is on. They are drained by
		/// `CameraTakeVideoFinished`, which uses the gaps between timestamps as frame intervals.
		/// </summary>
		readonly Queue<KeyValuePair<DateTime, DotNetDrawing.Bitmap>> _queue = new Queue<KeyValuePair<DateTime, DotNetDrawing.Bitmap>>();

		readonly ValueWatcher<bool> _common = new ValueWatcher<bool>(true);
		readonly ValueWatcher<bool> _optim = new ValueWatcher<bool>(true);
		readonly ValueWatcher<bool> _trans = new ValueWatcher<bool>(true);
		readonly ValueWatcher<bool> _backc = new ValueWatcher<bool>(false);
		/// <summary>
		/// The loop count passes through `TypeInference.LimitMin` with 0 as its lower bound, and
		/// this value is written to the GIF as `LoopCount`.
		/// </summary>
		readonly ValueWatcher<int> _loop = new ValueWatcherFunc<int>(0, i => TypeInference.LimitMin(i, 0));

		/// <summary>
		/// Base directory for the File column. Paths are shown and typed relative to it.
		/// </summary>
		DirectoryInfo _root_dir = Files.DeskTop;

		readonly DragDropFiles _drop_files = new DragDropFiles();

		public MovinGifMenuSet(PageInfo page)
			: base(page)
		{
			Content.ContextMenuStrip = page.GetContextMenu(0);

			// The grid starts with no rows.
			var gss = new GifSegment[0];
			// Column order matters: the code below addresses Interval as column 2 and Optimization
			// as column 3 by index.
			var columnSelectors = new[]
			{
				GridCollection<GifSegment, object>.CreateSelector("Image", gs => gs.Image.GetImage(), (gs, img) => { gs.Image = (ImageData)(img as DotNetDrawing.Image); gs.File = null; return gs; }, typeof(DotNetDrawing.Image)),
				GridCollection<GifSegment, object>.CreateSelector("File", gs => { var file = gs.File; return file == null ? "" : _root_dir.GetRelativePath(file); }, (gs, path) =>
				{
					// A typed path is resolved against `_root_dir`. If the file is missing or
					// fails to load as an image, the segment keeps its previous image and file.
					var file = _root_dir.GetRelativeFile(path.ToString());
					if (file.Exists)
					{
						try
						{
							var img = DotNetDrawing.Image.FromFile(file.FullName);
							gs.Image = (ImageData)img;
							gs.File = file;
						}
						catch (Exception) { }
					}
					return gs;
				}, typeof(string)),
				GridCollection<GifSegment, object>.CreateSelector("Interval", gs => gs.Interval, (gs, itv) =>
				{
					if (itv is int)
					{
						gs.Interval = (int)itv;
					}
					else if (itv != null)
					{
						// Non-int input is parsed as text, falling back to the current interval if
						// parsing fails.
						gs.Interval = itv.ToString().To(gs.Interval);
					}
					// After `LimitMin(10)`, integer division and multiplication by 10 drop the
					// units digit, so 37 becomes 30. The GIF stores centiseconds, so this keeps
					// milliseconds on whole 10 ms steps.
					gs.Interval = gs.Interval.LimitMin(10) / 10 * 10;
					return gs;
				}, typeof(int)),
				GridCollection<GifSegment, object>.CreateSelector("Optimization", gs => gs.DisposalMothod, (gs, value) => {
					if (value != null)
					{
						// The column holds the disposal method even though its header is
						// Optimization. An enum value is taken directly; anything else is parsed
						// by name, defaulting to `None`.
						if (value.GetType() == typeof(GifData.DisposalMethod))
						{
							gs.DisposalMothod = (GifData.DisposalMethod)value;
						}
						else
						{
							gs.DisposalMothod = value.ToString().To(GifData.DisposalMethod.None);
						}
					}
					return gs;
				}, typeof(GifData.DisposalMethod)),
				GridCollection<GifSegment, object>.CreateSelector("LocalColorTable", gs => gs.LocalColorTable, (gs, value) => {
					if (value != null)
					{
						if (value.GetType() == typeof(bool))
						{
							gs.LocalColorTable = (bool)value;
						}
						else
						{
							// Text that does not parse as a bool yields false.
							gs.LocalColorTable = value.ToString().To(false);
						}
					}
					return gs;
				}, typeof(bool))
			};

			_data = new GridCollection<GifSegment, object>(gss, columnSelectors, expandingRow: false, readonlyRows: false, readonlyColumns: false);
			Content.Items = _data;
			Content.RowHeight = 40;
			// Columns 0 and 1 affect each other (setting an image clears the file; setting a file
			// replaces the image), so editing either redraws every cell.
			Content.ItemEdited += (c, r) => { if (c <= 1) Content.RefleshAllCell(); };
			// Turning Optimization on immediately opens the dialog that sets one disposal method
			// on all rows.
			Optimization.ValueChanged += () => { if (Optimization.Value) SetAllDisposalMethods(); };

			_drop_files.SetDragDrop(Content);
			_drop_files.DragDroped = SetFiles;
		}

		void SetFiles(FileInfo[] files)
		{
			var io = Files.Image();
			foreach (var file in files)
			{
				var img = io.Load(file);
				if (img != null)
				{
					// GIF files go through `FromGifImage` so an animation becomes one row per
					// frame. Other images become a single row with a 100 ms interval.
					if (file.Extension.ToLower() == ".gif")
					{
						FromGifImage(file, img, plus => { _data.Records = _data.Records.Concat(plus).ToArray(); Content.RefleshAllCell(); });
					}
					else
					{
						var d = new[] { new GifSegment { Image = img, File = file, Interval = 100, DisposalMothod = GifData.DisposalMethod.RestorePrevious } }.ToArrayCast();
						_data.Records = _data.Records.Concat(d).ToArray();
						Content.RefleshAllCell();
					}
				}
			}
		}

		#region override


		/// <summary>オーバーライド</summary>
		protected sealed override bool CameraTaken(DotNetDrawing.Bitmap bmp)
		{
			// While video recording is on, each frame is queued with its capture time and true is
			// returned. Otherwise false leaves the bitmap to the base class.
			if (CameraTakeVideo.Value)
			{
				_queue.Enqueue(TypeInference.Cache(bmp).WithKey(DateTime.Now));
				return true;
			}
			return false;
		}

		/// <summary>オーバーライド</summary>
		protected sealed override void CameraTakeVideoFinished()
		{
			// The time is taken first so the last frame's duration is measured up to the moment
			// recording stopped.
			var now = DateTime.Now;
			if (_queue.Count > 0)
			{
				var array = _queue.ToArray();
				_queue.Clear();
				// Each capture is paired with the next one, and the difference of their times
				// becomes its interval. For captures at 0, 120 and 250 ms, stopped at 300 ms, the
				// intervals are 120, 130 and 50.
				var gss = array.ZipOffset(0, 1).Select(offset => new GifSegment
				{
					Image = offset[0].Value,
					Interval = (int)(offset[1].Key - offset[0].Key).TotalMilliseconds,
					DisposalMothod = GifData.DisposalMethod.RestorePrevious
				}).ConcatItem(new GifSegment
				{
					Image = array[array.Length - 1].Value,
					Interval = (int)(now - array[array.Length - 1].Key).TotalMilliseconds,
					DisposalMothod = GifData.DisposalMethod.RestorePrevious
				}).ToArray();

				// The recorded frames open in a new page rather than replacing this page's rows.
				PageInfo.Window.AddPage(page => new MovinGifMenuSet(page) { _data = { Records = gss } });
			}
		}

		#endregion override


		#region MenuStrip, ContextMenuStrip, ToolStrip


		/// <summary>File MenuTab</summary>
		[MenuStripItem(2, indexFile, -1, -1, Shortcut = Keys.O | Keys.Control)]
		public void LoadImageFiles()
		{
			var images = Files.ImagesIO();

			var file = images.GetFiles();
			// A null key means the file dialog was cancelled.
			if (file.Key == null) return;
			// A file that loads as no image is skipped, as a dropped one is.
			FromGifImage(file.Value.ZipValue(f => file.Key.Load(f, FileOpenOptions.Nothing)).Where(pair => pair.Value != null), gss => {
				_data.Records = gss;
				Content.RefleshAllCell();
			});
		}

		[MenuStripItem(3, indexFile, -1, -1, Shortcut = Keys.S | Keys.Control)]
		public void SaveGifFile()
		{
			var io = Files.GifData();
			var file = io.GetFile();
			if (file == null) return;

			// The animation is built and saved inside the heavy-computing wrapper so `Create` can
			// report progress through `pc`.
			ProgressControls.BeginHeavyComputing(pc => io.Save(Create(pc), file), null);
		}


		[MenuStripItem(4, indexFile, -1, -1)]
		public void SaveImages()
		{
			var file = Files.ImagesIO().GetFile();
			var io = file.Key;
			var info = file.Value;
			if (io == null) return;
			// Numbering starts at 1 and rows without an image still use up a number. For
			// "shot.png" the outputs are shot001.png, shot002.png and so on.
			var index = 0;
			foreach (var gs in _data.Records)
			{
				index++;
				if (gs.Image != null)
				{
					io.Save(gs.Image, info.ChangeName((name, ext) => name + index.ToString("D3") + ext));
				}
			}
		}

		/// <summary>[Context]EditMenu / MainMenu.Edit</summary>
		[ContextStripItem(4, 0)]
		[MenuStripItem(68, indexEdit, "Edit", -1, -1, Shortcut = Keys.Delete)]
		public void Delete()
		{
			// A negative `Top` means nothing is selected. `Bottom` is exclusive: with `Top` 2 and
			// `Bottom` 4, rows 2 and 3 are removed.
			var selection = Content.SelectionIndexRange;
			if (0 <= selection.Top)
			{
				_data.Records = _data.Records.Where((_, i) => i < selection.Top || selection.Bottom <= i).ToArray();

				Content.RefleshAllCell();
			}
		}

		[ContextStripItem(1, 0)]
		[MenuStripItem(65, indexEdit, -1, -1, Shortcut = Keys.X | Keys.Control)]
		public void Cut()
		{
			// Copy must run before Delete, while the selection still points at the rows being cut.
			Copy();
			Delete();
		}

		[MenuStripItem(66, indexEdit, -1, -1, Shortcut = Keys.C | Keys.Control)]
		[ContextStripItem(2, 0)]
		public void Copy()
		{
			DotNetDrawing.Image image = null;
			var d = Files.HtmlTable();
			var matrix = Content.Items;
			var selection = Content.SelectionIndexRange;
			// The selection range is turned into row and column index sequences. The table text is
			// produced lazily from these when `WriteTable` enumerates it.
			var range_r = Enumerable.Range(selection.Top, selection.Height);
			var range_c = Enumerable.Range(selection.Left, selection.Width);

			var sb = StaticStringBuilder.Take();
			var writer = d.MakeWriter(sb.ToWriter());

			var table = range_r.Select(r =>
			   range_c.Select(c =>
			   {
				   // A negative column index stands for the row header, written as the row number.
				   if (c < 0) return r.ToString();
				   if (c == 0)
				   {
					   // Image cells are written as a placeholder in the text. The first image met
					   // is kept separately so it can also be put on the clipboard.
					   image = image ?? matrix.GetItem(c, r) as DotNetDrawing.Image;
					   return @"<image>";
				   }
				   return matrix.GetItemText(c, r);
			   }));
			writer.WriteTable(table);

			try
			{
				Clipboard.Clear();
				// The text is tagged as CSV only when the table writer lists a csv extension.
				Clipboard.SetText(sb.ToString(), d.Extensions.Contains("csv") ? TextDataFormat.CommaSeparatedValue : TextDataFormat.Text);
				if (image != null) Clipboard.SetImage(image);
			}
			catch (Exception e)
			{
				// Clipboard failures, such as the clipboard being held by another process, are
				// printed to the console instead of propagating.
				System.Console.WriteLine(e.Message);
			}
		}

		[MenuStripItem(67, indexEdit, -1, -1, Shortcut = Keys.V | Keys.Control)]
		[ContextStripItem(3, 0)]
		public void Paste()
		{
			if (Clipboard.ContainsImage())
			{
				// A clipboard image becomes a segment with no file. `FromGifImage` still expands
				// it if it carries animated GIF data.
				FromGifImage(null, (ImageData)Clipboard.GetImage(), PasteAdd);
			}
			else if (Clipboard.ContainsFileDropList())
			{
				// Only existing files that load as images are kept. Nothing is pasted if none
				// remain.
				var files = Clipboard.GetFileDropList()
					.Cast<string>()
					.Select(p => p.ToFile())
					.Where(f => f != null && f.Exists)
					.ZipValue(f => LoadImageOrNull(f))
					.Where(pair => pair.Value != null)
					.ToArray();
				if (files.Length > 0) FromGifImage(files, PasteAdd);
			}
		}

		/// <summary>
		/// Returns null instead of throwing, so the paste pipeline can filter out unreadable files.
		/// </summary>
		static ImageData LoadImageOrNull(FileInfo f)
		{
			try
			{
				return (ImageData)DotNetDrawing.Image.FromFile(f.FullName);
			}
			catch (Exception)
			{
				return null;
			}
		}

		void PasteAdd(GifSegment[] gss)
		{
			// New segments are inserted at the bottom edge of the selection. With no selection the
			// insert point is 65536, so for any list shorter than that they are appended at the
			// end.
			var range = Content.SelectionIndexRange;
			var bottom = range.Bottom;
			if (range.IsEmpty) bottom = 65536;

			var array = _data.Records.ToArrayCast();
			_data.Records = array.Take(bottom).Concat(gss).Concat(array.Skip(bottom));
			Content.RefleshAllCell();
		}

		[MenuStripItem(129, indexEdit, -1, -1)]
		public void SetAllIntervals()
		{
			// The input accepts 0.01 to 60 seconds with two decimal places.
			var cc = WindowForms.ValueInput(new decimal(1, 0, 0, false, 2), new decimal(60), 2);
			// The dialog opens with the first row's interval in seconds. Cancelling returns -1,
			// which fails the check below, so no row changes.
			var bf = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(cc, _data.Records.Select(gs => (decimal)gs.Interval / 1000).FirstOrDefault(), new decimal(-1),
				PageInfo.Window, "Interval Time [seconds]");
			if (bf >= new decimal(1, 0, 0, false, 2))
			{
				for (int i = 0; i < Content.Items.RowCount; i++)
				{
					// The value is written through column 2's setter in milliseconds, so 0.25 s
					// becomes 250 and is rounded to 10 ms steps by that setter.
					Content.Items.SetItem(2, i, OperationInfoConverter.ToInt(bf * 1000));
				}
				Content.RefleshAllCell();
			}
		}


		[MenuStripItem(130, indexEdit, -1, -1)]
		public void SetAllDisposalMethods()
		{
			// The user chooses an enum name. Column 3's setter parses the name back into a
			// disposal method.
			var cc = WindowForms.ValueInput(typeof(GifData.DisposalMethod).GetEnumNames());
			var bf = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(cc, _data.Records.Select(gs => gs.DisposalMothod.ToString()).FirstOrDefault(), null,
				PageInfo.Window);
			if (bf != null)
			{
				for (int i = 0; i < Content.Items.RowCount; i++)
				{
					Content.Items.SetItem(3, i, bf);
				}
				Content.RefleshAllCell();
			}
		}

		[MenuStripItem(131, indexEdit, -1, -1)]
		public void SetTransparentColor()
		{
			// The picked background color only affects the output when `UseBackColor` is on,
			// because `Create` makes it transparent only when a background is supplied.
			Background();
			_trans.Value = true;
		}

		[MenuStripItem(135, indexEdit, -1, -1)]
		[ToolStripItem(7, indexCreateTool, -1, -1)]
		public ValueWatcher<bool> CommonColorPalette { get { return _common; } }


		[ToolStripItem(8, indexCreateTool, -1, -1)]
		public ValueWatcher<bool> Optimization { get { return _optim; } }

		[MenuStripItem(137, indexEdit, -1, -1)]
		[ToolStripItem(9, indexCreateTool, -1, -1)]
		public ValueWatcher<bool> Transparent { get { return _trans; } }

		[MenuStripItem(138, indexEdit, -1, -1)]
		[ToolStripItem(10, indexCreateTool, -1, -1)]
		public ValueWatcher<bool> UseBackColor { get { return _backc; } }


		[ToolStripItem(2, indexCreateTool, -1, -1, Text = "  Loop =")]
		public void Loop()
		{
			// Clicking the label resets the loop count shown in the adjacent box to 0.
			LoopCount.Value = 0;
		}


		[ToolStripItem(3, indexCreateTool, -1, -1, Width = 40)]
		public ValueWatcher<int> LoopCount { get { return _loop; } }


		[MenuStripItem(1, __cell_color, "CellColor", indexVisual, -1)]
		public void Background()
		{
			// Cancelling the color dialog returns the current color, so the setting stays as it
			// was.
			var c = ControlBackColor;
			ControlBackColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), c, c, PageInfo.Window);
		}
		[MenuStripItem(2, __cell_color, indexVisual, -1)]
		public void Text()
		{
			var c = CellForeColor;
			CellForeColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), c, c, PageInfo.Window);
		}
		[MenuStripItem(3, __cell_color, indexVisual, -1)]
		public void Selected()
		{
			var c = CellSelectionBackColor;
			CellSelectionBackColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), c, c, PageInfo.Window);
		}
		[MenuStripItem(4, __cell_color, indexVisual, -1)]
		public void SelectedText()
		{
			var c = CellSelectionForeColor;
			CellSelectionForeColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), c, c, PageInfo.Window);
		}

		/// <summary>[Main] Appearance Menu</summary>
		[MenuStripItem(8, indexVisual, -1, -1)]
		public void BackColor()
		{
			var c = Content.BackColor;
			Content.BackColor = DesktopGraphicUserInterfaces.ShowDialogSelectOrDefault(WindowForms.ColorBrowser(), c, c, PageInfo.Window);
		}

		/// <summary>[Main] Appearance Menu</summary>
		[MenuStripItem(9, indexVisual, -1, -1)]
		public void Font()
		{
			// The chosen font is applied to the form, every child control and every strip item,
			// not only the grid.
			var dialog = new FontDialog();
			var parent = Content.FindForm();
			dialog.Font = Content.Font;
			var result = dialog.ShowDialog(parent);
			if (result == DialogResult.OK)
			{
				parent.Font = dialog.Font;
				foreach (Control item in DesktopGraphicUserInterfaces.Controls(parent, true))
				{
					item.Font = dialog.Font;
				}
				foreach (ToolStripItem item in parent.StripItems(true))
				{
					item.Font = dialog.Font;
				}
			}
		}


		[MenuStripItem(2057, indexVisual, -1, -1, ValueExportable = true)]
		public bool DataIndexBar
		{
			get { return Content.IsIndexControlVisible; }
			set { Content.IsIndexControlVisible = value; }
		}

		/// <summary>
		/// These color properties pass straight through to the grid, so the saved setting is
		/// whatever the grid currently shows.
		/// </summary>
		[ApplicationSetting]
		public DotNetDrawing.Color ControlBackColor
		{
			get { return Content.BackColor; }
			set { Content.BackColor = value; }
		}

		[ApplicationSetting]
		public DotNetDrawing.Color CellBackColor
		{
			get { return Content.CellBackColor; }
			set { Content.CellBackColor = value; }
		}

		[ApplicationSetting]
		public DotNetDrawing.Color CellForeColor
		{
			get { return Content.CellForeColor; }
			set { Content.CellForeColor = value; }
		}

		[ApplicationSetting]
		public DotNetDrawing.Color CellSelectionBackColor
		{
			get { return Content.CellSelectionBackColor; }
			set { Content.CellSelectionBackColor = value; }
		}

		[ApplicationSetting]
		public DotNetDrawing.Color CellSelectionForeColor
		{
			get { return Content.CellSelectionForeColor; }
			set { Content.CellSelectionForeColor = value; }
		}

		/// <summary>[Status]holizontal-left</summary>
		[StatusStripItem(8)]
		public void IndexRangeChanged(ToolStripStatusLabel label)
		{
			// Called once per status label. All of its handlers update that one label.
			if (label == null) return;

			Action<Control> sIn = _ => { label.Text = "-"; };
			this.PageInfo.SettingImporting += sIn;
			this.PageInfo.SettingExporting += sIn;
			this.PageInfo.SettingImported += menu => { label.Text = "Setting Imported"; };
			this.PageInfo.SettingExported += menu => { label.Text = "Setting Exported"; };

			this.Content.IndexRangeChanged += () =>
			{
				var ss = this.Content.IndexRange;
				// Shows the grid's data size as width x height.
				label.Text = "Size: " + ss.Width + " x " + ss.Height;
			};

			this.PageInfo.Loaded += () =>
			{
				label.Text = "DRAG and DROP IMAGES";
			};
		}

		/// <summary>[Status]holizontal-left</summary>
		[StatusStripItem(7)]
		public void SelectionIndexRangeChanged(ToolStripStatusLabel label)
		{
			if (label == null) return;

			Action<Control> sIn = _ => { label.Text = "-"; };
			this.PageInfo.SettingImporting += sIn;
			this.PageInfo.SettingExporting += sIn;
			this.PageInfo.SettingImported += sIn;
			this.PageInfo.SettingExported += sIn;

			this.Content.SelectionIndexRangeChanged += (_, __) =>
			{
				var ss = this.Content.SelectionIndexRange;
				// A single selected cell shows only its position. Larger selections add the size,
				// for example "| 3, 5 (2 x 4) Selected".
				label.Text = "| " + ss.X + ", " + ss.Y + (ss.Width * ss.Height <= 1 ? "" : " (" + ss.Width + " x " + ss.Height + ")") + " Selected";
			};

			this.PageInfo.Loaded += () =>
			{
				label.Text = "!!!";
			};
		}


		#endregion MenuStrip, ContextMenuStrip, ToolStrip

		void FromGifImage(FileInfo file, ImageData image, Action<GifSegment[]> callback)
		{
			// Wraps a single file and image so both entry points share the frame-expansion logic.
			FromGifImage(new[] { TypeInference.KeyValuePair(file, image) }, callback);
		}

		void FromGifImage(IEnumerable<KeyValuePair<FileInfo, ImageData>> data, Action<GifSegment[]> callback)
		{
			// The total frame count across all animated GIFs becomes the progress step count.
			// Still images contribute nothing, so an input with no animations skips the progress
			// window entirely.
			var steps = data.Sum(pair => pair.Value.SourceIsAnimationGif ? (pair.Value.GetGifData() as GifData.Animation).Frames.Count : 0);
			if (steps == 0)
			{
				// Without animations the callback runs at once, with one row per image at 100 ms,
				// `RestorePrevious`, and no local color table.
				callback(data.Select(pair => new GifSegment { Image = pair.Value, File = pair.Key, DisposalMothod = GifData.DisposalMethod.RestorePrevious, Interval = 100, LocalColorTable = false }).ToArray());
				return;
			}

			ProgressControls.BeginHeavyComputing(pc =>
			{
				pc.Start("import frames", steps);
				var gss = data.SelectMany(pair =>
				{
					var file = pair.Key;
					var img = pair.Value;
					var anm = img.SourceIsAnimationGif ? img.GetGifData() as GifData.Animation : null;
					if (anm != null)
					{
						// When a single animation accounts for all steps it reports on the outer
						// progress. Otherwise each animation gets an inner progress sized to its
						// own frame count.
						var anim = anm.ToSource(anm.Frames.Count == steps ? pc : pc.InnerProgress(anm.Frames.Count));
						// Delays are read in centiseconds and multiplied by 10, so 7 centiseconds
						// becomes a 70 ms interval.
						return anim.Select((frame, i) => new GifSegment
						{
							Image = (ImageData)frame.Image,
							File = file,
							DisposalMothod = frame.Optimization,
							Interval = frame.DelayTimeCentSec * 10,
							LocalColorTable = anm.GlobalColorTable != null && anm.Frames[i].LocalColorTable != null
						});
					}
					return new[] { new GifSegment { Image = img, File = file, DisposalMothod = GifData.DisposalMethod.RestorePrevious, Interval = 100, LocalColorTable = false } };
				}).ToArrayCast();
				return gss;
			}, this.PageInfo.Window, callback);
		}

		GifData.Animation Create(ProgressObserver pc = null)
		{
			DotNetDrawing.Color? background = null;
			// The background color is passed on only when `UseBackColor` is on. Otherwise no color
			// is optimized against or made transparent.
			if (UseBackColor.Value) background = Content.BackColor;

			var commonColorTable = CommonColorPalette.Value ? new ColorTableMergeArguments(0x20) : null;

			try
			{
				return Create(_data, LoopCount.Value,
					background, Transparent.Value, CommonColorPalette.Value, Optimization.Value, commonColorTable,
					pc);
			}
			catch (Exception e)
			{
				// The error is shown in the page message and then rethrown, so the heavy-computing
				// caller still sees the failure.
				Message.Text = e.Message;
				throw;
			}
		}

		public static GifData.Animation Create(GridCollection<GifSegment, object> data, int loop, DotNetDrawing.Color? background, bool transparent, bool commonTable, bool optimize, ColorTableMergeArguments commonColorTable, ProgressObserver progress)
		{
			var images = data.Records.Select(item => item.Image);
			// Collects the positions of rows flagged for a local color table. These same indices
			// are passed to frame creation and color-table optimization.
			var colorTables = data.Records.Indexed().Where(i => i.Element.LocalColorTable).SelectIndex().ToArray();
			var animation = GifAnimationSource.Create(images, commonColorTable, progress, colorTables);

			foreach (var index in data.Records.Indexed())
			{
				var gs = index.Element;
				// Frames are matched to records by position, and the millisecond interval is
				// stored as centiseconds, so 250 ms becomes 25.
				var frame = animation[index.Index];
				frame.DelayTimeCentSec = gs.Interval / 10;
				frame.Optimization = gs.DisposalMothod;
			}

			// The color-table pass runs only if optimization, a background color or a shared
			// palette is requested. A shared palette with no merge arguments supplied falls back
			// to 0x20.
			if (optimize || background.HasValue || commonTable)
			{
				animation.ColorTableOptimize(background, optimize, optimize, commonTable ? commonColorTable ?? (ColorTableMergeArguments)0x20 : null, colorTables);
			}

			if (transparent && background.HasValue)
			{
				var bc = background.Value;
				// A background that is already fully transparent is left alone.
				if (bc.A != 0)
				{
					// Masking with 0xffffff keeps the red, green and blue bits and clears alpha,
					// giving the fully transparent version of the background color.
					var b = DotNetDrawing.Color.FromArgb(background.Value.ToArgb() & 0xffffff);
					foreach (var frame in animation)
					{
						BitmapBuilderIndexed.Filtering f = null;
						// The transparent color is added to each frame's table. Every pixel using
						// the opaque background's index is then remapped to it, and frames missing
						// either index are left unchanged.
						int trans = frame.ColorIndexTable.Add(b, true);
						int from = frame.ColorIndexTable.IndexOf(background.Value);
						if (trans >= 0 && from >= 0)
						{
							frame.Image.Filter(f = (x, y, index) => index == from ? trans : index);
						}
					}
				}
			}

			// Disposal optimization comes after the transparency remap, so it works on the final
			// pixel indices.
			if (optimize) animation.DisposalOptimize();

			var gif = animation.ToGifData();
			gif.LoopCount = loop;

			return gif;
		}

		protected override string VersionNameImpl()
		{
			return "PelsaVan.MovinGifCreator\r\nTool for GIF Animation";
		}

		public override string ToString()
		{
			return "MovinGif";
		}

		[ToolStripItem(1, indexCreateTool, -1, -1, BaseText = "Gif Creator", BaseStrip = StripPlace.Left)]
		public void CreateGifImage()
		{
			// Builds the animation in the background and shows it in a preview window titled with
			// the encoded size, for example "12,345 byte".
			ProgressControls.BeginHeavyComputing(pc =>
			{
				var gif = Create(pc);
				var form = WindowForms.ImageView(gif.ToImage());
				form.Text = gif.Data.Count().ToString("N0") + " byte";
				DesktopGraphicUserInterfaces.ShowDialogLocated(form, PageInfo.Window);
			}, null);
		}
	}
}
