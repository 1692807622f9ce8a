/*
 * Hosts pages in a tab control and links several such windows into a doubly linked chain, so pages
 * can be split off into a new window, merged back, moved to a neighbour or closed together. Pages
 * come from factory objects: AddNewPageCore wraps a factory in a TabPanel and TabPageMenu, and
 * adds the tab only when the page's MakeMenu runs its callback. A "New" tab, kept last, holds one
 * button row per factory. Windows made by dividing share one factory list and one CommonSettings,
 * whose watchers drive TopMost, opacity and transparency key on every window subscribed to them.
 */
namespace PelsaVan.Windows.Forms
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using PelsaVan.Collections.Generic;

	sealed public class TabForm : FormCore
	{
		/// <summary>
		/// Contract for page makers: UseFile decides whether an OPEN button is built for the
		/// factory, and LastCore holds the last object a page creation produced, reset to null
		/// before each creation.
		/// </summary>
		public interface IContentsFactory
		{
			bool UseFile { get; }
			Control MakeContents(PageInfo page, object arg);
			object LastCore { get; set; }
		}
		/// <summary>
		/// Forwards MakeContents straight to the stored delegate; ToString gives the name shown in
		/// the "NEW name" and "OPEN name" button captions.
		/// </summary>
		internal sealed class ContentsFactory : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IContentsFactory
		{
			private bool _use_file;
			private string _name;
			private Func<PageInfo, object, Control> _contents_maker;
			public ContentsFactory(string name, Func<PageInfo, object, Control> contentsMaker, bool useFile) {
				_use_file = useFile;
				_name = name;
				_contents_maker = contentsMaker;
			}
			public bool UseFile { get { return _use_file; } }
			public object LastCore { get; set; }

			public Control MakeContents(PageInfo page, object arg) {
				var contents = _contents_maker(page, arg);
				return contents;
			}
			sealed public override string ToString() {
				return _name;
			}
		}
		internal sealed class CommonSettings : PelsaVan.ComponentModel.PelsaVanCore.NonElement
		{
			private ValueWatcher<decimal> _transparency = new ValueWatcher<decimal>();
			private ValueWatcher<bool> _trans_white = new ValueWatcher<bool>();
			private ValueWatcher<bool> _trans_black = new ValueWatcher<bool>();
			private ValueWatcher<bool> _top_most = new ValueWatcher<bool>();

			public ValueWatcher<bool> TopMost { get { return _top_most; } }
			public ValueWatcher<bool> BlackTransparent { get { return _trans_black; } }
			public ValueWatcher<bool> WhiteTransparent { get { return _trans_white; } }
			public ValueWatcher<decimal> Transparency { get { return _transparency; } }

			/// <summary>
			/// One update lambda serves all four watchers, so any change re-applies the whole
			/// state. Black transparency wins over white, and opacity is forced to 1 when either is
			/// on. Otherwise the original key is restored and Opacity becomes 1 - Transparency
			/// clamped to [0,1]; for example 0.25 gives 0.75 and 1.5 gives 0, not -0.5. Setting
			/// does not call update itself. The handlers are removed on FormClosed, so a closed
			/// window is no longer touched by settings that other windows still share.
			/// </summary>
			public void Setting(TabForm owner) {
				Action update = () => {
					owner.TopMost = _top_most.Value;
					if (_trans_black.Value == true) {
						owner.Opacity = 1;
						owner.TransparencyKey = Color.Black;
					}
					else if (_trans_white.Value == true) {
						owner.Opacity = 1;
						owner.TransparencyKey = Color.White;
					}
					else {
						owner.TransparencyKey = owner._trans_none;
						owner.Opacity = TypeInference.Limit<double>(
							1 - OperationInfoConverter.ToDouble(_transparency.Value)
							, 0, 1);
					}
				};
				_top_most.ValueChanged += update;
				_trans_black.ValueChanged += update;
				_trans_white.ValueChanged += update;
				_transparency.ValueChanged += update;
				owner.FormClosed += (_, __) => {
					_top_most.ValueChanged -= update;
					_trans_black.ValueChanged -= update;
					_trans_white.ValueChanged -= update;
					_transparency.ValueChanged -= update;
				};
			}

			/// <summary>
			/// Reports only the TopMost flag; the transparency values are not included.
			/// </summary>
			sealed public override string ToString() {
				var dump = _top_most.Value ? "TopMost" : "None";
				return dump;
			}
		}

		/// <summary>
		/// Static, so page numbers increase across every TabForm instance; it is pre-incremented,
		/// so the first page gets 1.
		/// </summary>
		private static int __tab_make_index;

		#region [Variables]

		/// <summary>
		/// The TransparencyKey the form had after InitializeComponent, restored when neither black
		/// nor white transparency is chosen.
		/// </summary>
		private readonly Color _trans_none;

		internal readonly CommonSettings _common_settings;

		/// <summary>
		/// The same vector instance is handed to every window created by dividing, so all windows
		/// in a chain offer the same factories in the same order.
		/// </summary>
		private readonly ReadOnlyVector<IContentsFactory> _contents_factories;

		#region [Menu]

		private readonly ToolStripMenuItem showMenuToolStripMenuItem;
		/// <summary>
		/// The menu control of the selected page whose VisibleChanged this form is subscribed to;
		/// it must be unsubscribed before it is replaced.
		/// </summary>
		private Control _current_menu;

		#endregion
		
		/// <summary>
		/// Neighbours in the window chain; divide splices a new window in after this one, and
		/// OnClosed unlinks a window.
		/// </summary>
		private TabForm _prev;
		private TabForm _next;

		#region [OnScreenAero]

		private readonly OnScreenAero _aero;

		#endregion

		#endregion

		#region [Functions]

		public static IContentsFactory PageFactory(string name, Func<PageInfo, object, Control> contentsMaker, bool useFile) {
			Checker.ArgumentNotNull(name); Checker.ArgumentNotNull(contentsMaker);
			var result_fact = new ContentsFactory(name, contentsMaker, useFile);
			return result_fact;
		}
		/// <summary>
		/// The lambda reads result_fact, which is assigned before MakeContents can ever run it. It
		/// clears LastCore, builds the menu set, then stores menu_set unless LastCore was set
		/// during that call, and hands back only menu_set.Content as the page control.
		/// </summary>
		public static IContentsFactory PageFactory(string name, Func<PageInfo, object, MenuSetCore> contentsMaker, bool useFile) {
			Checker.ArgumentNotNull(name); Checker.ArgumentNotNull(contentsMaker);
			IContentsFactory result_fact = null;
			result_fact = new ContentsFactory(name, (page, arg) => {
				result_fact.LastCore = null;
				var menu_set = contentsMaker(page, arg);
				result_fact.LastCore = result_fact.LastCore == null ? menu_set : result_fact.LastCore;
				return menu_set.Content;
			}, useFile);
			return result_fact;
		}

		#endregion

		#region [Constructors]

		/// <summary>
		/// Null factories are dropped here, and each window built this way gets its own new
		/// CommonSettings.
		/// </summary>
		internal TabForm(IEnumerable<IContentsFactory> contentsFactories) : this(new CommonSettings(), TypeInference.ToReadOnlyVector(contentsFactories.Where((fact) => fact != null).ToArray())) { }

		/// <summary>
		/// Chains to this() first, so the captured TransparencyKey is the designer value. With no
		/// factories the New tab is removed and _factory_tab is nulled, which the rest of the class
		/// checks. Otherwise each factory i gets a 30px row inserted at i, pushing the designer
		/// rows down. With 2 factories the rows become [30, 30, 100%, 30], and CLOSE ALL lands in
		/// row Count+1 = 3.
		/// </summary>
		private TabForm(CommonSettings commonSettings, ReadOnlyVector<IContentsFactory> contentsFactories)
			: this() {
			_trans_none = TransparencyKey;
			_common_settings = commonSettings;
			_common_settings.Setting(this);
			_contents_factories = contentsFactories;
			if (_contents_factories.Count == 0) {
				_tabControl_main.TabPages.Remove(_factory_tab);
				_factory_tab = null;
			}
			else {
				for (var i = 0; i < _contents_factories.Count; i++) {
					var fact = _contents_factories[i];
					_tableLayoutPanel0.RowStyles.Insert(i, new RowStyle(SizeType.Absolute, 30));
					var button0 = new Button();
					button0.Dock = DockStyle.Fill;
					button0.TabIndex = i * 2 + 1;
					button0.Text = "NEW " + fact.ToString();
					// fact is declared inside the loop body, so each button's closure keeps its
					// own factory.
					button0.Click += (_, __) => { AddNewPageCore(fact, "#NEW EMPTY PAGE"); };
					_tableLayoutPanel0.Controls.Add(button0, 0, i);
					if (fact.UseFile) {
						var button1 = new Button();
						button1.Dock = DockStyle.Fill;
						button1.TabIndex = i * 2 + 1;
						button1.Text = "OPEN " + fact.ToString();
						button1.Click += (_, __) => { AddNewPageCore(fact, "#EXPECTS TO OPEN FILE"); };
						_tableLayoutPanel0.Controls.Add(button1, 1, i);
					}
				}
				var button_all_close = new Button();
				button_all_close.Dock = DockStyle.Fill;
				button_all_close.TabIndex = 0;
				button_all_close.Text = "CLOSE ALL";
				button_all_close.Click += _closeAllToolStripMenuItem_Click;
				_tableLayoutPanel0.Controls.Add(button_all_close, 1, _contents_factories.Count + 1);
			}
		}

		/// <summary>
		/// The show-menu item is created before InitializeComponent and appended after the designer
		/// items. The Load handler runs the selection logic once, so the item matches whatever tab
		/// is initially selected.
		/// </summary>
		private TabForm() {
			showMenuToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			InitializeComponent();
			_aero = new OnScreenAero(PanelForm);

			showMenuToolStripMenuItem.Name = "ShowMenuToolStripMenuItem";
			showMenuToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			showMenuToolStripMenuItem.Text = "&Show Menu";
			showMenuToolStripMenuItem.CheckOnClick = true;
			showMenuToolStripMenuItem.CheckedChanged += showMenuToolStripMenuItemCheckedChanged;
			_contextMenuStrip_tab.Items.Add(showMenuToolStripMenuItem);
			_tabControl_main.SelectedIndexChanged += tabControlMainSelectedIndexChanged;
			Load += (_, __) => { tabControlMainSelectedIndexChanged(null, null); };
		}

		/// <summary>
		/// The New tab is not a TabPanel, so the item stays hidden while it is selected. The item
		/// is shown only when the page's Menu strip control exists and holds at least one item.
		/// </summary>
		private void tabControlMainSelectedIndexChanged(Object sender, EventArgs e) {
			if (_current_menu != null) {
				_current_menu.VisibleChanged -= currentMenuVisibleChanged;
				_current_menu = null;
			}
			showMenuToolStripMenuItem.Visible = false;
			TabPanel panel = _tabControl_main.SelectedTab as TabPanel;
			if (panel != null) {
				var panel_menu = panel.TabPageMenu.GetMenuControl(StripPlace.Menu);
				if (panel_menu != null && panel_menu.StripItems(true).Count() > 0) {
					_current_menu = panel_menu;
					_current_menu.VisibleChanged += currentMenuVisibleChanged;
					showMenuToolStripMenuItem.Checked = _current_menu.Visible;
					showMenuToolStripMenuItem.Visible = true;
				}
			}
		}
		/// <summary>
		/// Setting Checked raises CheckedChanged when the value changes, which writes the same
		/// value back to Visible and updates the caption.
		/// </summary>
		private void currentMenuVisibleChanged(Object sender, EventArgs e) {
			if (_current_menu != null) {
				showMenuToolStripMenuItem.Checked = _current_menu.Visible;
			}
		}
		private void showMenuToolStripMenuItemCheckedChanged(Object sender, EventArgs e) {
			if (_current_menu != null) {
				bool newValue = showMenuToolStripMenuItem.Checked;
				_current_menu.Visible = newValue;
				showMenuToolStripMenuItem.Text = newValue ? "&Hide Menu" : "&Show Menu";
			}
		}

		/// <summary>
		/// Returns the TabPageMenu of the selected page, or null when the New tab is selected or
		/// nothing is.
		/// </summary>
		public Control CurrentControl() {
			var tab = _tabControl_main.SelectedTab as TabPanel;
			var contents_with_file = tab == null ? null : tab.TabPageMenu;
			return contents_with_file;
		}
		/// <summary>
		/// These overloads wrap the delegate in a file-less factory named "-", and return this so
		/// calls can be chained.
		/// </summary>
		public TabForm AddPage(Func<PageInfo, Control> contentsMaker)
		{
			Checker.ArgumentNotNull(contentsMaker);
			AddNewPageCore(PageFactory("-", (page, arg) => contentsMaker(page), false), "#EXPECTS TO OPEN LAST FILE");
			return this;
		}
		public TabForm AddPage(Func<PageInfo, MenuSetCore> contentsMaker) {
			Checker.ArgumentNotNull(contentsMaker);
			AddNewPageCore(PageFactory("-", (page, arg) => contentsMaker(page), false), "#EXPECTS TO OPEN LAST FILE");
			return this;
		}
		public TabForm AddPage(IContentsFactory factory) {
			AddNewPageCore(factory, "#EXPECTS TO OPEN LAST FILE");
			return this;
		}
		public TabForm AddNewPage(IContentsFactory factory, object args) {
			AddNewPageCore(factory, args);
			return this;
		}
		/// <summary>
		/// An index outside [0, Count) leaves the factory null, and AddNewPageCore then adds
		/// nothing.
		/// </summary>
		public TabForm AddNewPage(int factoryIndex, object args)
		{
			IContentsFactory factory = null;
			if(0 <= factoryIndex && factoryIndex < _contents_factories.Count){ factory = _contents_factories[factoryIndex] ; }
			AddNewPageCore(factory, args);
			return this;
		}

		/// <summary>
		/// With no factories the window closes once the tab control is empty. With exactly one
		/// factory it closes when at most one tab, such as the New tab, is left. With two or more
		/// factories this method never closes the window.
		/// </summary>
		internal void CloseCheckTabCount() {
			if ((_contents_factories.Count == 0 && _tabControl_main.Controls.Count == 0) ||
				(_contents_factories.Count == 1 && _tabControl_main.Controls.Count <= 1)) {
				Close();
			}
		}

		/// <summary>
		/// Returns null for a null factory. After the TabPanel is built, LastCore becomes the page
		/// control unless creation already set it, as the MenuSetCore overload does. The tab is
		/// added only inside the MakeMenu callback, so result stays null unless MakeMenu runs the
		/// callback before returning. The selected index skips the trailing New tab: pages A and B
		/// plus New give TabCount 3, so index 3-1-1 = 1 selects B.
		/// </summary>
		private IPanel AddNewPageCore(IContentsFactory factory, Object args) {
			if (factory == null) { return null; }
			factory.LastCore = null;
			TabPanel new_tab = new TabPanel(this, _tabControl_main, ((new_tab_core) => new TabPageMenu(
				++__tab_make_index,
				new_tab_core, (info) => {
					if (factory == null) { return null; }
					return factory.MakeContents(info, args);
				})));
			factory.LastCore = factory.LastCore == null ? new_tab.TabPageMenu.Control : factory.LastCore;
			IPanel result = null;
			new_tab.TabPageMenu.PageInfo.MakeMenu(() => {
				result = AddTab(new_tab);
				_tabControl_main.SelectedIndex = _tabControl_main.TabCount - 1 - (_factory_tab == null ? 0 : 1);
			});
			return result;
		}

		/// <summary>
		/// Removing and re-adding the New tab after the new page keeps it the last tab.
		/// </summary>
		private IPanel AddTab(TabPanel newTab) {
			Checker.ArgumentNotNull(newTab);
			_tabControl_main.Controls.Add(newTab);
			if (_factory_tab != null) {
				_tabControl_main.TabPages.Remove(_factory_tab);
				_tabControl_main.Controls.Add(_factory_tab);
			}
			return newTab;
		}
		/// <summary>
		/// Returns null and removes nothing when the selection is the New tab or there is no
		/// selection.
		/// </summary>
		private TabPanel RemoveTab() {
			var selected = GetSelectedTab();
			if (selected == null) { return null; }
			_tabControl_main.Controls.Remove(selected);
			return selected;
		}
		private TabPanel GetSelectedTab() {
			TabPanel selectedTab = GetTab(_tabControl_main.SelectedIndex);
			return selectedTab;
		}
		private TabPanel GetTab(int index) {
			if (0 <= index && index < _tabControl_main.TabPages.Count) {
				return _tabControl_main.TabPages[index] as TabPanel;
			}
			return null;
		}

		/// <summary>
		/// Only TabPanel pages are counted, so the New tab is never asked to close or moved.
		/// </summary>
		private IEnumerable<TabPanel> WindowTabs { get { return _tabControl_main.TabPages.OfType<TabPanel>(); } }
		private IEnumerable<TabPanel> AllTabs {
			get { return AllWindows.SelectMany((w) => w.WindowTabs); }
		}
		/// <summary>
		/// Yields this window, then walks back through _prev, then forward through _next, so a
		/// chain with consistent links gives each window once.
		/// </summary>
		private IEnumerable<TabForm> AllWindows {
			get {
				yield return this;
				for (var prev = _prev; prev != null; prev = prev._prev) { yield return prev; }
				for (var next = _next; next != null; next = next._next) { yield return next; }
			}
		}
		/// <summary>
		/// All stops at the first page that refuses, so later pages are not asked. When every page
		/// closes and this window heads a chain, it takes the next window's place and size, pulls
		/// that window's pages in through combine, which closes it, and cancels its own close.
		/// Exceptions are passed to Checker.Inform.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e) {
			try {
				var all_close = WindowTabs.All((panel) => panel.TabPageMenu.PageInfo.ClosePage());
				if (all_close) {
					base.OnClosing(e);
					if (_prev == null && _next != null) {
						this.Location = _next.Location;
						this.Size = _next.Size;
						_combineFormToolStripMenuItem_Click(null, null);
						e.Cancel = true;
					}
				}
				else { e.Cancel = true; }
			}
			catch (Exception ex) { Checker.Inform(ex); }
		}
		protected override void OnClosed(EventArgs e) {
			if (_next != null) { _next._prev = _prev; }
			if (_prev != null) { _prev._next = _next; }
			base.OnClosed(e);
		}
		#endregion

		/// <summary>
		/// Selecting the New tab with the mouse creates a page from the first factory and selects
		/// it.
		/// </summary>
		private void _tabControl_main_MouseDown(object sender, MouseEventArgs e) {
			if (object.ReferenceEquals(_tabControl_main.SelectedTab, _factory_tab)) {
				if (_contents_factories.Count > 0) {
					AddNewPageCore(_contents_factories[0], null).Select();
				}
			}
		}

		private void _newPageToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_contents_factories.Count > 0) {
				AddNewPageCore(_contents_factories[0], null).Select();
			}
		}

		/// <summary>
		/// The selected page is taken out before the new window exists. The new window shares
		/// settings and factories and is placed over the owner, or offset by 30,30 at the same
		/// size. It is then linked right after this one under the same type lock that combine uses.
		/// </summary>
		private void _divideFormToolStripMenuItem_Click(object sender, EventArgs e) {
			var fact_tab = RemoveTab();
			if (fact_tab == null) {
				MessageBox.Show("No Page Selected.");
				return;
			}

			var new_form = new TabForm(_common_settings, _contents_factories);
			if (this.Owner != null) {
				new_form.StartPosition = FormStartPosition.CenterParent;
				new_form.Show(this.Owner);
			}
			else {
				new_form.StartPosition = FormStartPosition.Manual;
				new_form.Load += (lsender, le) => {
					new_form.Location = this.Location + new Size(30, 30); new_form.Size = this.Size;
				};
				new_form.Show();
			}

			new_form.AddTab(fact_tab);
			lock (typeof(TabForm)) {
				new_form._prev = this;
				new_form._next = this._next;
				if (this._next != null) { this._next._prev = new_form; }
				this._next = new_form;
			}
		}

		/// <summary>
		/// Prefers the next window, then the previous one. ToArray takes a snapshot, because
		/// removing a page from Controls changes the collection being enumerated. The emptied
		/// window is then closed.
		/// </summary>
		private void _combineFormToolStripMenuItem_Click(object sender, EventArgs e) {
			lock (typeof(TabForm)) {
				if (_next != null) {
					foreach (var panel in _next.WindowTabs.ToArray()) {
						_next._tabControl_main.Controls.Remove(panel);
						this.AddTab(panel);
					}
					_next.Close();
				}
				else if (_prev != null) {
					foreach (var panel in _prev.WindowTabs.ToArray()) {
						_prev._tabControl_main.Controls.Remove(panel);
						this.AddTab(panel);
					}
					_prev.Close();
				}
				else {
					MessageBox.Show("Can NOT Find Other Window.");
					return;
				}
			};
		}

		/// <summary>
		/// Whether and how the page goes away is left to ClosePage.
		/// </summary>
		private void _closePageToolStripMenuItem_Click(object sender, EventArgs e) {
			var selected_tab = GetSelectedTab();
			if (selected_tab == null) { return; }

			selected_tab.TabPageMenu.PageInfo.ClosePage();
		}

		private void _closeFormToolStripMenuItem_Click(object sender, EventArgs e) {
			this.Close();
		}

		/// <summary>
		/// Every page in every window is asked first, and nothing closes unless all agree. Each
		/// window's controls are cleared before Close, so OnClosing finds no pages to ask again.
		/// </summary>
		private void _closeAllToolStripMenuItem_Click(object sender, EventArgs e) {
			try {
				var all_close = AllTabs.ToArray().All((panel) => panel.TabPageMenu.PageInfo.ClosePage());
				if (all_close) {
					foreach (var window in AllWindows) {
						window._tabControl_main.Controls.Clear();
						window.Close();
					}
				}
			}
			catch (Exception ex) { Checker.Inform(ex); }
		}

		/// <summary>
		/// Shows a message and does nothing when there is no next window or no page is selected.
		/// </summary>
		private void _moveNextToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_next == null) {
				MessageBox.Show("Next Is NOT Exist.");
				return;
			}

			var fact_tab = RemoveTab();
			if (fact_tab == null) {
				MessageBox.Show("No Page Selected.");
				return;
			}
			_next.AddTab(fact_tab);
		}

		/// <summary>
		/// The mirror of Move Next, aimed at the previous window.
		/// </summary>
		private void _movePrevToolStripMenuItem_Click(object sender, EventArgs e) {
			if (_prev == null) {
				MessageBox.Show("Prev Is NOT Exist.");
				return;
			}

			var fact_tab = RemoveTab();
			if (fact_tab == null) {
				MessageBox.Show("No Page Selected.");
				return;
			}
			_prev.AddTab(fact_tab);
		}

		#region OnScreemAero
		public OnScreenAero PanelAero { get { return _aero; } }

		/// <summary>
		/// Only the left button starts the aero tracking, while every move and release is
		/// forwarded.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) { _aero.OnMouseDown(); }
			base.OnMouseDown(e);
		}
		protected override void OnMouseMove(MouseEventArgs e) {
			_aero.OnMouseMove();
			base.OnMouseMove(e);
		}
		protected override void OnMouseUp(MouseEventArgs e) {
			_aero.OnMouseUp();
			base.OnMouseUp(e);
		}
		#endregion

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) { components.Dispose(); }
			base.Dispose(disposing);
		}

		#region [フォーム デザイナで生成されたコード]

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TabControl _tabControl_main;
		private System.Windows.Forms.TabPage _factory_tab;
		private System.Windows.Forms.ContextMenuStrip _contextMenuStrip_tab;
		private System.Windows.Forms.ToolStripMenuItem _newPageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _divideFormToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _combineFormToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator _toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem _closePageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _closeFormToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _closeAllToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator _toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem _moveNextToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem _movePrevToolStripMenuItem;
		private System.Windows.Forms.TableLayoutPanel _tableLayoutPanel0;

		/// <summary>
		/// At design time the New tab is the only page. Its table has two 50% columns and the rows
		/// [100%, 30px] that the constructor inserts factory rows in front of.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this._tabControl_main = new System.Windows.Forms.TabControl();
			this._contextMenuStrip_tab = new System.Windows.Forms.ContextMenuStrip(this.components);
			this._newPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._divideFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._combineFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this._closePageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._closeFormToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._closeAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this._moveNextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this._movePrevToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();

			this._factory_tab = new System.Windows.Forms.TabPage();
			this._tableLayoutPanel0 = new System.Windows.Forms.TableLayoutPanel();

			this._tabControl_main.SuspendLayout();
			this._contextMenuStrip_tab.SuspendLayout();
			this._factory_tab.SuspendLayout();
			this.SuspendLayout();

			this._tabControl_main.ContextMenuStrip = this._contextMenuStrip_tab;
			this._tabControl_main.Controls.Add(this._factory_tab);
			this._tabControl_main.Cursor = System.Windows.Forms.Cursors.Default;
			this._tabControl_main.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tabControl_main.ItemSize = new System.Drawing.Size(20, 15);
			this._tabControl_main.Location = new System.Drawing.Point(0, 0);
			this._tabControl_main.Name = "_tabControl_main";
			this._tabControl_main.SelectedIndex = 0;
			this._tabControl_main.Size = new System.Drawing.Size(384, 384);
			this._tabControl_main.TabIndex = 0;
			this._tabControl_main.MouseDown += new System.Windows.Forms.MouseEventHandler(this._tabControl_main_MouseDown);
			// 
			// _contextMenuStrip0
			// 
			this._contextMenuStrip_tab.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this._newPageToolStripMenuItem,
				this._divideFormToolStripMenuItem,
				this._combineFormToolStripMenuItem,
				this._toolStripSeparator1,
				this._closePageToolStripMenuItem,
				this._closeFormToolStripMenuItem,
				this._closeAllToolStripMenuItem,
				this._toolStripSeparator2,
				this._moveNextToolStripMenuItem,
				this._movePrevToolStripMenuItem});
			this._contextMenuStrip_tab.Name = "_contextMenuStrip0";
			this._contextMenuStrip_tab.ShowImageMargin = false;
			this._contextMenuStrip_tab.Size = new System.Drawing.Size(138, 214);
			// 
			// _newPageToolStripMenuItem
			// 
			this._newPageToolStripMenuItem.Name = "_newPageToolStripMenuItem";
			this._newPageToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._newPageToolStripMenuItem.Text = "&New Page";
			this._newPageToolStripMenuItem.Click += new System.EventHandler(this._newPageToolStripMenuItem_Click);
			//
			// _divideFormToolStripMenuItem
			// 
			this._divideFormToolStripMenuItem.Name = "_divideFormToolStripMenuItem";
			this._divideFormToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._divideFormToolStripMenuItem.Text = "&Divide Form";
			this._divideFormToolStripMenuItem.Click += new System.EventHandler(this._divideFormToolStripMenuItem_Click);
			// 
			// _combineFormToolStripMenuItem
			// 
			this._combineFormToolStripMenuItem.Name = "_combineFormToolStripMenuItem";
			this._combineFormToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._combineFormToolStripMenuItem.Text = "&Combine Form";
			this._combineFormToolStripMenuItem.Click += new System.EventHandler(this._combineFormToolStripMenuItem_Click);
			// 
			// _toolStripSeparator1
			// 
			this._toolStripSeparator1.Name = "_toolStripSeparator1";
			this._toolStripSeparator1.Size = new System.Drawing.Size(134, 6);
			// 
			// _closePageToolStripMenuItem
			// 
			this._closePageToolStripMenuItem.Name = "_closePageToolStripMenuItem";
			this._closePageToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._closePageToolStripMenuItem.Text = "Close &Page";
			this._closePageToolStripMenuItem.Click += new System.EventHandler(this._closePageToolStripMenuItem_Click);
			// 
			// _closeFormToolStripMenuItem
			// 
			this._closeFormToolStripMenuItem.Name = "_closeFormToolStripMenuItem";
			this._closeFormToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._closeFormToolStripMenuItem.Text = "Close &Form";
			this._closeFormToolStripMenuItem.Click += new System.EventHandler(this._closeFormToolStripMenuItem_Click);
			// 
			// _closeAllToolStripMenuItem
			// 
			this._closeAllToolStripMenuItem.Name = "_closeAllToolStripMenuItem";
			this._closeAllToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._closeAllToolStripMenuItem.Text = "Close &All";
			this._closeAllToolStripMenuItem.Click += new System.EventHandler(this._closeAllToolStripMenuItem_Click);
			// 
			// _toolStripSeparator2
			// 
			this._toolStripSeparator2.Name = "_toolStripSeparator2";
			this._toolStripSeparator2.Size = new System.Drawing.Size(134, 6);
			// 
			// _moveNextToolStripMenuItem
			// 
			this._moveNextToolStripMenuItem.Name = "_moveNextToolStripMenuItem";
			this._moveNextToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._moveNextToolStripMenuItem.Text = "Move &Next";
			this._moveNextToolStripMenuItem.Click += new System.EventHandler(this._moveNextToolStripMenuItem_Click);
			// 
			// _movePrevToolStripMenuItem
			// 
			this._movePrevToolStripMenuItem.Name = "_movePrevToolStripMenuItem";
			this._movePrevToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
			this._movePrevToolStripMenuItem.Text = "Move &Prev";
			this._movePrevToolStripMenuItem.Click += new System.EventHandler(this._movePrevToolStripMenuItem_Click);

			//
			// _factory_tab
			// 
			this._factory_tab.Controls.Add(this._tableLayoutPanel0);
			this._factory_tab.Location = new System.Drawing.Point(4, 19);
			this._factory_tab.Name = "_factory_tab";
			this._factory_tab.Padding = new System.Windows.Forms.Padding(3);
			this._factory_tab.Size = new System.Drawing.Size(376, 361);
			this._factory_tab.TabIndex = 1;
			this._factory_tab.Text = "New";
			this._factory_tab.UseVisualStyleBackColor = true;
			// 
			// _tableLayoutPanel0
			// 
			this._tableLayoutPanel0.ColumnCount = 2;
			this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._tableLayoutPanel0.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this._tableLayoutPanel0.Dock = System.Windows.Forms.DockStyle.Fill;
			this._tableLayoutPanel0.Location = new System.Drawing.Point(3, 3);
			this._tableLayoutPanel0.Name = "_tableLayoutPanel0";
			this._tableLayoutPanel0.RowCount = 2;
			this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this._tableLayoutPanel0.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this._tableLayoutPanel0.Size = new System.Drawing.Size(370, 355);
			this._tableLayoutPanel0.TabIndex = 0;

			//
			// this
			//
			this.ClientSize = new System.Drawing.Size(384, 384);
			this.ControlBox = false;
			this.Controls.Add(this._tabControl_main);
			this.Cursor = System.Windows.Forms.Cursors.NoMove2D;
			this.Name = "TabForm";
			this._tabControl_main.ResumeLayout(false);
			this._contextMenuStrip_tab.ResumeLayout(false);
			this._factory_tab.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
