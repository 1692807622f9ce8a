/*
 * Wraps one TabPageMenu in a TabPage and exposes it as a window. Closing goes through
 * PageInfo.ClosePage, selecting syncs the owning TabControl's selected index, and on-screen
 * position and size are set relative to the owning form's PanelForm. The tab text is the page
 * title plus "*" while PageInfo.CheckClose is true, and it is refreshed whenever that value
 * changes. The form and TabControl come from the constructor or, when null, from the parent chain
 * once the page is parented.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PelsaVan.Text;

namespace PelsaVan.Windows.Forms
{
    // TabForm(Controls,TabPageMenu,TabPanel)
    internal class TabPanel : TabPage, IPanel, IWindow, IOnScreen
    {
        readonly TabPageMenu _menu;

        //強参照なので、画面側はきちんとクリアしておこう
        TabControl _control;

        TabForm _form;
        public TabForm TabForm { get { return this._form; } }
        public TabPageMenu TabPageMenu { get { return this._menu; } }

        internal TabPanel(
            TabForm form,
            TabControl tabControl,
            Func<TabPanel, TabPageMenu> menuFact)
        {
            this._form = form;
            this._control = tabControl;
            // The menu factory receives this panel, so TabPageMenu.TitleUpDate can call back into
            // it.
            this._menu = menuFact(this);
            this.Name = "_";
            this.AddControlCore(this._menu);

            // Keeps the "*" marker in the tab text in step with CheckClose.
            this._menu.PageInfo.CheckClose.ValueChanged += this.TitleUpDate;
        }

        void IWindow.Close()
        { this._menu.PageInfo.ClosePage(); }

        void IPanel.AddControl(Control control)
        { this.AddControlCore(control); }

        private void AddControlCore(Control control)
        {
            control.Dock = DockStyle.Fill;
            this.Controls.Add(control);
        }

        protected override void Select(bool directed, bool forward)
        {
            base.Select(directed, forward);
            if (this._control != null)
                this._control.SelectedIndex = this._control.TabPages.IndexOf(this);
        }

        protected override void OnParentChanged(EventArgs e)
        {
            // The ?? keeps a reference given to the constructor and only looks up the parents when
            // none was given.
            this._form = this._form ?? DesktopGraphicUserInterfaces.ParentControl<TabForm>(this);
            this._control = this._control ?? DesktopGraphicUserInterfaces.ParentControl<TabControl>(this);

            base.OnParentChanged(e);
        }

        /// <summary>
        /// A tab page cannot be maximised: the getter always returns false and the setter does
        /// nothing.
        /// </summary>
        public bool IsMaximized
        {
            get { return false; }
            set { }
        }
        #region タイトル= [*] + ...
        internal void TitleUpDate()
        {
            if (this._menu == null) return;
            // With the title "Notes" and CheckClose true, the tab reads "Notes*".
            this.Text = this._menu.PageInfo.Title + (this._menu.PageInfo.CheckClose.Value ? "*" : "");
        }
        public string Title
        {
            get { return this._menu.PageInfo.Title; }
            set { this._menu.PageInfo.Title = value; }
        }
        #endregion
        public Point OnScreenPoint
        {
            // formを親とする
            get { return ScreenLocater.OnScreenPoint(this); }
            set
            {
                // Without a known form there is nothing to place the page against, so the value is
                // ignored.
                var form = this._form;
                if (form != null)
                    ScreenLocater.OnScreenPoint(this, form.PanelForm, value);
            }
        }

        public Size OnScreenSize
        {
            get { return this.Size; }
            set
            {
                var form = this._form;
                if (form != null)
                    ScreenLocater.OnScreenSizeFilled(this, form.PanelForm, value);
            }
        }

        public override string ToString()
        {
            string at
              = NumberFormatOptions.ToCatched(
                  this.Title + "/" + this._form.Text, "[]");
            return at;
        }
        /// <summary>
        /// Control.Select() goes through Select(false, true), so this also reaches the override
        /// that updates the TabControl's selected index.
        /// </summary>
        void IWindow.Select() { base.Select(); }
    }
}
