/*
 * Holds the per-tab state behind a TabForm page and builds that page's menus from its registered
 * content objects. Callers queue content objects and menu-path labels, then MakeMenu reflects over
 * StripItemAttribute on each object's public methods and properties and places items into the menu
 * strip, tool strips, tool strip panels or context menus. After the menus are built, it imports
 * style settings, runs the loading callback and raises Loaded. ClosePage removes the tab, after a
 * confirmation when CheckClose is set, exports settings, raises Closed and marks the page closed
 * through a sentinel title.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
	public class PageInfo : ComponentModel.PelsaVanCore.NonElement, IOnScreen
	{
		/// <summary>
		/// Width of an index band: a separator is inserted when an item's place index lies more
		/// than this many past the current band start.
		/// </summary>
		public const int MenuSeparatorIndexInterval = 64;

		/// <summary>
		/// Sentinel title that ClosePage compares against to detect a page that is already closed.
		/// </summary>
		private const string __title_closed = "#CLOSED";

		private readonly TabPageMenu _menu;
		/// <summary>
		/// Context menus keyed by index, created on first request by GetContextMenu and reused
		/// afterwards.
		/// </summary>
		private readonly IDictionary<int, ContextMenuStrip> _contexts = new Dictionary<int, ContextMenuStrip>();
		/// <summary>
		/// When true, ClosePage asks for confirmation before removing the tab.
		/// </summary>
		private readonly ValueWatcher<bool> _check_close = new ValueWatcher<bool>(false);
		private string _title = "New";
		/// <summary>
		/// Pending contents: strings are menu-path labels and other objects are scanned for strip
		/// attributes. MakeMenu sets this to null, after which SetToolStripVisualizersLabels and
		/// AddMenu do nothing.
		/// </summary>
		private object[] _contents = new object[0];

		internal PageInfo(TabPageMenu page)
		{
			this._menu = page;
		}

		public TabForm Window
		{
			get { return this._menu.TabPanel.TabForm; }
		}

		/// <summary>
		/// Any exception, including one from a handler, is swallowed, so a failure silently skips
		/// the remaining steps.
		/// </summary>
		public void ImportSetting()
		{
			try
			{
				if (this.SettingImporting != null)
				{
					this.SettingImporting(this._menu);
				}

				ApplicationStyleOptions.Import(this._menu.Control, DesktopGraphicUserInterfaces.StripItems(this._menu, true));

				if (this.SettingImported != null)
				{
					this.SettingImported(this._menu);
				}
			}
			catch (Exception)
			{ }
		}

		public void ExportSetting()
		{
			try
			{
				if (this.SettingExporting != null)
				{
					this.SettingExporting(this._menu);
				}

				ApplicationStyleOptions.Export(this._menu.Control, DesktopGraphicUserInterfaces.StripItems(this._menu, true));

				if (this.SettingExported != null)
				{
					this.SettingExported(this._menu);
				}
			}
			catch (Exception)
			{ }
		}

		public event Action<Control> SettingImporting;

		public event Action<Control> SettingImported;

		public event Action<Control> SettingExporting;

		public event Action<Control> SettingExported;

		public event Action Closed;

		public event Action Loaded;

		public ValueWatcher<bool> WindowTopMost
		{
			get { return this._menu.TabPanel.TabForm._common_settings.TopMost; }
		}

		public ValueWatcher<bool> WindowBlackTransparent
		{
			get { return this._menu.TabPanel.TabForm._common_settings.BlackTransparent; }
		}

		public ValueWatcher<bool> WindowWhiteTransparent
		{
			get { return this._menu.TabPanel.TabForm._common_settings.WhiteTransparent; }
		}

		public ValueWatcher<decimal> WindowTransparency
		{
			get { return this._menu.TabPanel.TabForm._common_settings.Transparency; }
		}

		public ValueWatcher<bool> CheckClose
		{
			get { return this._check_close; }
		}

		/// <summary>
		/// セッションの情報が含まれたタブページを閉じます。
		/// </summary>
		/// <returns>
		/// 成功したら true 。
		/// </returns>
		public bool ClosePage()
		{
			// An already closed page returns true without prompting again or raising Closed a
			// second time.
			if (this._title == PageInfo.__title_closed)
			{
				return true;
			}

			try
			{
				// The dialog is shown only when CheckClose is true, and declining it leaves the
				// tab in place and returns false.
				if (this._check_close.Value == false ||
					DesktopGraphicUserInterfaces.ShowTrueOrFalseDialog(this._menu.TabPanel.Title + "\r\nClose O.K. ?", this._menu.TabPanel.TabForm) == true)
				{
					this._menu.TabPanel.Parent.Controls.Remove(this._menu.TabPanel);
				}
				else
				{
					return false;
				}

				// If any of these steps throws, the error goes to Checker.Inform and true is still
				// returned, but the title is not set to the closed sentinel.
				this._menu.TabPanel.TabForm.CloseCheckTabCount();
				this.ExportSetting();

				if (this.Closed != null)
				{
					this.Closed();
				}

				this._title = PageInfo.__title_closed;
				return true;
			}
			catch (Exception ex)
			{
				Checker.Inform(ex);
			}

			return true;
		}

		/// <summary>
		/// new セッション画面を次のタブへ追加します。
		/// </summary>
		public object AddPage(TabForm.IContentsFactory factory, object arg)
		{
			PelsaVan.Checker.ArgumentNotNull(factory);
			PelsaVan.Checker.StateTrue(this._menu.TabPanel != null);
			PelsaVan.Checker.StateTrue(this._menu.TabPanel.TabForm != null);
			this._menu.TabPanel.TabForm.AddNewPage(factory, arg);
			// Returns the content most recently produced by the factory during AddNewPage.
			return factory.LastCore;
		}

		public string Title
		{
			get { return this._title; }
			set
			{
				// Blank or whitespace-only titles are ignored, keeping the previous title and
				// skipping the refresh.
				if (string.IsNullOrWhiteSpace(value) == false)
				{
					this._title = value;
					this._menu.TitleUpDate();
				}
			}
		}

		public int Index
		{
			get { return this._menu.TabIndex; }
		}

		public Point OnScreenPoint
		{
			get
			{
				return this._menu.TabPanel.OnScreenPoint;
			}
			set
			{
				this._menu.TabPanel.OnScreenPoint = value;
			}
		}

		public Size OnScreenSize
		{
			get
			{
				return this._menu.TabPanel.OnScreenSize;
			}
			set
			{
				this._menu.TabPanel.OnScreenSize = value;
			}
		}

		public Control GetMenuControl(StripPlace place)
		{
			return this._menu.GetMenuControl(place);
		}

		/// <summary>
		/// The name applies only when the menu is created, either the given one or the column label
		/// of the index. A later call with another name does not rename the menu.
		/// </summary>
		public ContextMenuStrip GetContextMenu(int index, string name = null)
		{
			ContextMenuStrip menu;

			if (this._contexts.TryGetValue(index, out menu) == false)
			{
				this._contexts[index] = menu = new ContextMenuStrip();
				menu.Name = name ?? Text.NumberFormatOptions.ToExcelColumnLabel(index);
			}

			return menu;
		}

		public void SetToolStripVisualizersLabels(params string[] labels)
		{
			if (this._contents == null || labels == null)
			{
				return;
			}

			// Replaces every label queued so far with the new ones, keeping non-string contents in
			// their order.
			this._contents = this._contents.Where(l => l is string == false).Concat(labels).ToArray();
		}

		public void AddMenu(object content)
		{
			if (this._contents == null || content == null)
			{
				return;
			}

			this._contents = this._contents.ConcatItem(content).ToArray();
		}

		/// <summary>
		/// Non-string contents are built first, then the label-path menu. Settings are imported
		/// only after all items exist, so stored values can reach them before Loading runs and
		/// Loaded fires.
		/// </summary>
		internal void MakeMenu(Action Loading)
		{
			if (this._contents == null)
			{
				return;
			}

			foreach (var each in this._contents.Where(l => l is string == false).Where())
			{
				this.SetMenu(each);
			}
			this.SetMenu(this._contents.OfType<string>().Where(l => string.IsNullOrWhiteSpace(l) == false));
			this._contents = null;

			this.ImportSetting();

			Loading();

			this._menu.TitleUpDate();

			if (this.Loaded != null)
			{
				this.Loaded();
			}
		}

		/// <summary>
		/// Finds or creates one nested menu item per label under the main MenuStrip, so labels
		/// "View", "Bars" yield View &gt; Bars. It then adds a visibility item for each tool strip
		/// at the deepest level. The "&amp;" prefix makes the first letter an access key.
		/// </summary>
		private void SetMenu(IEnumerable<string> toolMenu)
		{
			if (toolMenu == null || toolMenu.Any() == false)
			{
				return;
			}

			var tool_strips = (this._menu.GetMenuControl(StripPlace.Menu) as MenuStrip).Items;

			foreach (var eachStripItems in toolMenu.Where())
			{
				ToolStripDropDownItem tool;

				tool = null;
				if (tool_strips.ContainsKey(eachStripItems))
				{
					tool = tool_strips[eachStripItems] as ToolStripDropDownItem;
				}
				if (tool == null)
				{
					tool_strips.Add(tool = new ToolStripMenuItem { Name = eachStripItems, Text = "&" + eachStripItems });
				}

				tool_strips = tool.DropDownItems;
			}

			foreach (var tool in this.ToolStripVisualizers())
			{
				tool_strips.Add(tool);
			}
		}

		/// <summary>
		/// Covers each ToolStrip in the four tool areas except the status strip. Each gets a menu
		/// item bound by reflection to its Visible property. Renaming a strip to "_" excludes it on
		/// later calls, and bottom-area items start unchecked.
		/// </summary>
		private IEnumerable<ToolStripItem> ToolStripVisualizers()
		{
			var value_info = typeof(ToolStrip).GetProperty("Visible");

			return TypeInference.Array(
				StripPlace.ToolBottom,
				StripPlace.ToolTop,
				StripPlace.ToolLeft,
				StripPlace.ToolRight
			).ZipValue(place => this._menu.GetMenuControl(place))
								.SelectMany(pair => pair.Value.Controls
														.AsEnumerable()
														.OfType<ToolStrip>()
														.Where(tool => tool != this._menu.GetMenuControl(StripPlace.Status) && tool.Name != "_")
														.Select(tool =>
														{
															var visualizer = new MenuStripItemAttribute(0);
															visualizer.Text = tool.Name;
															visualizer.ValueExportable = true;

															var menu = visualizer.MakeItem(tool, value_info) as ToolStripMenuItem;
															if (pair.Key == StripPlace.ToolBottom)
															{
																menu.Checked = false;
															}

															tool.Name = "_";
															return menu;
														})).Where();
		}

		/// <summary>
		/// Pairs every StripItemAttribute on the object's public methods and properties with its
		/// member and groups them by BaseStripForCheck. A ToolStrip target is filled from path
		/// level 0. A ToolStripPanel gets a named ToolStrip inside it, and Context gets a context
		/// menu, both filled from level 1.
		/// </summary>
		private void SetMenu(object contains)
		{
			var type = contains.GetType();

			var strip_items = type.GetMethods()
									.Select(method => (MemberInfo)method)
									.ConcatItem(type.GetProperties())
									.SelectMany(member => member.GetCustomAttributes(true)
																.OfType<StripItemAttribute>()
																.ZipKey(_ => member)
								).ToArray();

			foreach (var each in strip_items.GroupBy(pair => pair.Value.BaseStripForCheck))
			{
				// The lowest-placed entry's BaseStrip picks the target control for the whole
				// group.
				var each_tools = each.OrderBy(pair => pair.Value.Place.Index).ToArray();
				var base_tool = this._menu.GetMenuControl(each_tools[0].Value.BaseStrip);
				var tool_each = base_tool.Cache();

				// ToolStrip のメニューを作る。
				var tool_collection = tool_each.IfIs((ToolStrip strip) => strip.Items);

				// ToolStrip を含む ToolStripPanel のメニューを作る。
				var tool_panel = tool_each.IfIs((ToolStripPanel panel) => panel.Controls);

				if (tool_collection != null)
				{
					SetMenu(tool_collection, itemIndex: 0, items: each_tools, contains: contains);
				}
				else if (tool_panel != null)
				{
					SetMenuLoop(each_tools, (each_tool, index) =>
					{
						ToolStrip tool = null;

						if (tool_panel.ContainsKey(index.Name))
						{
							tool = tool_panel[index.Name] as ToolStrip;
						}
						if (tool == null)
						{
							// Without a name, the strip is named from the base place plus the
							// column label of the index.
							tool = new ToolStrip { Name = index.Name ?? each_tool.First().Value.BaseStrip + "-" + Text.NumberFormatOptions.ToExcelColumnLabel(index.Index) };
						}
						if (tool_panel.Contains(tool) == false)
						{
							tool_panel.Add(tool);
						}

						SetMenu(tool.Items, itemIndex: 1, items: each_tool, contains: contains);
					});
				}
				else if (each_tools[0].Value.BaseStrip == StripPlace.Context)
				{
					SetMenuLoop(each_tools, (each_items, index) =>
					{
						this.GetContextMenu(index.Index, index.Name);
						SetMenu(this._contexts[index.Index].Items, itemIndex: 1, items: each_items, contains: contains);
					});
				}
			}
		}

		/// <summary>
		/// Only entries with at least one place item take part. The first of their level-0 place
		/// items with the greatest NameLength supplies the strip or menu name and index for the
		/// whole group.
		/// </summary>
		private static void SetMenuLoop(IEnumerable<KeyValuePair<MemberInfo, StripItemAttribute>> eachStripItems, Action<IEnumerable<KeyValuePair<MemberInfo, StripItemAttribute>>, StripIndex> eachToolAndIndex)
		{
			var each_all = eachStripItems.Where(pair => pair.Value.PlaceItems.Count >= 1);
			var p = each_all.Select(pair => pair.Value.PlaceItems[0]).MaxBy(key => key.NameLength).First();

			eachToolAndIndex(each_all, p);
		}

		/// <summary>
		/// Groups entries by their place item at this level, drops negative indexes and handles
		/// groups in ascending index order. Entries whose path ends here become items, and deeper
		/// entries recurse into a submenu with the next level.
		/// </summary>
		private static void SetMenu(ToolStripItemCollection collection, int itemIndex, IEnumerable<KeyValuePair<MemberInfo, StripItemAttribute>> items, object contains)
		{
			int each_max;

			each_max = -1;

			foreach (var each_index in items.Where(pair => pair.Value.PlaceItems.Count >= itemIndex + 1)
											.GroupBy(pair => pair.Value.PlaceItems[itemIndex])
											.Where(group => group.Key.Index >= 0)
											.OrderBy(group => group.Key.Index))
			{
				var each_base = each_index.OrderByDescending(entry => entry.Value.PlaceItems[itemIndex].NameLength);
				var place_index = each_base.First().Value.PlaceItems[itemIndex];

				// Example with interval 64: the first index 150 adds no separator and raises the
				// band start 0→64→128. Index 170 stays below 128+64, so no separator. Index 200
				// exceeds 192, so a separator is added and the start goes to 192.
				if (each_max < 0 || each_max + PageInfo.MenuSeparatorIndexInterval < place_index.Index)
				{
					if (each_max < 0)
					{
						each_max = 0;
					}
					else
					{
						collection.Add(new ToolStripSeparator());
					}
					while (each_max + PageInfo.MenuSeparatorIndexInterval < place_index.Index)
					{
						each_max += PageInfo.MenuSeparatorIndexInterval;
					}
				}

				ToolStripItem item;

				item = null;
				// An existing item with the same name is passed to MakeItem. Each non-null result
				// is added and becomes the parent for deeper entries.
				if (collection.ContainsKey(place_index.Name))
				{
					item = collection[place_index.Name];
				}

				foreach (var p in each_base.Where(entry => entry.Value.PlaceItems.Count == itemIndex + 1))
				{
					var result = p.Value.MakeItem(contains, p.Key, item);
					if (result != null)
					{
						collection.Add(result);
						item = result;
					}
				}

				var items_inner = each_base.Where(entry => entry.Value.PlaceItems.Count > itemIndex + 1);
				var strip_inner = item as ToolStripDropDownItem;

				if (items_inner.Any())
				{
					// With no drop-down item to hold deeper entries, a new one named from the
					// place index is added first.
					if (strip_inner == null)
					{
						strip_inner = new ToolStripMenuItem();
						SetMenu(strip_inner, place_index);
						collection.Add(strip_inner);
					}
					SetMenu(strip_inner.DropDownItems, itemIndex + 1, items_inner, contains);
				}
			}
		}

		private static void SetMenu(ToolStripDropDownItem strip, StripIndex index)
		{
			string name;

			// Name defaults to "No-Name", and the text drops leading underscores and then spaces,
			// so "__ Edit" shows "Edit".
			name = index.Name ?? "No-Name";
			strip.Name = name;
			strip.Text = name.TrimStart('_').TrimStart();
		}

		public override string ToString()
		{
			return this._menu.Name + " " + this.Title;
		}
	}
}
