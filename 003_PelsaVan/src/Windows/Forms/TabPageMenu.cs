/*
 * Hosts one tab page's content control inside a tool-strip container, with a menu strip above it
 * and a status strip in the bottom tool panel. The constructor creates the page's PageInfo from
 * itself and hands it to a factory that builds the content. Other code reaches the menu strip, the
 * status strip and the four tool panels through GetMenuControl. Each time the page becomes
 * visible, top-level menus with no items are hidden, and the menu strip is hidden too when none
 * remain.
 */
using System;
using System.Windows.Forms;

namespace PelsaVan.Windows.Forms
{
    internal sealed class TabPageMenu : UserControl
    {
        readonly PageInfo _page_info;
        public PageInfo PageInfo { get { return this._page_info; } }

        readonly TabPanel _panel;
        public TabPanel TabPanel { get { return this._panel; } }

        readonly Control _control;
        public Control Control { get { return this._control; } }

        private System.ComponentModel.IContainer components;
        private ToolStripContainer _toolStripContainer0;
        private StatusStrip _statusStrip0;
        private MenuStrip _menuStrip0;

        public TabPageMenu(int index, TabPanel panel, Func<PageInfo, Control> factory)
        {
            this.InitializeComponent();

            this.TabIndex = index;

            this._panel = panel;
            // PageInfo is built before the factory runs because the factory receives it. _panel is
            // set first, so it is already in place by then.
            this._page_info = new PageInfo(this);
            this._control = factory(this._page_info);

            // A factory may return null, which leaves the content panel empty; ToString then
            // returns "null".
            if (this._control != null)
            {
                this._control.Dock = DockStyle.Fill;
                this._control.Name = "_";
                this._toolStripContainer0.ContentPanel.Controls.Add(this._control);
            }

            // 発見性は下がるかも知れない

            this.Name = "_";
            this._menuStrip0.Name = "_";
            this._statusStrip0.Name = "_";
            this._toolStripContainer0.Name = "_";
        }

        internal void TitleUpDate()
        { this._panel.TitleUpDate(); }

        /// <summary>
        /// Returns null for any StripPlace not listed.
        /// </summary>
        public Control GetMenuControl(StripPlace place)
        {
            switch (place)
            {
                case StripPlace.Menu: return this._menuStrip0;
                case StripPlace.Status: return this._statusStrip0;
                case StripPlace.ToolTop: return this._toolStripContainer0.TopToolStripPanel;
                case StripPlace.ToolLeft: return this._toolStripContainer0.LeftToolStripPanel;
                case StripPlace.ToolRight: return this._toolStripContainer0.RightToolStripPanel;
                case StripPlace.ToolBottom: return this._toolStripContainer0.BottomToolStripPanel;
            }
            return null;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            if (this.Visible)
            {
                bool v = false;
                // Only ToolStripMenuItem entries count here. Other item types keep their
                // visibility and cannot keep the strip shown.
                foreach (var t in this._menuStrip0.Items)
                {
                    ToolStripMenuItem ti = t as ToolStripMenuItem;
                    if (ti != null)
                    {
                        ti.Visible = ti.DropDownItems.Count > 0;
                        v |= ti.Visible;
                    }
                }

                // An empty menu strip would otherwise take up a blank row above the content.
                this._menuStrip0.Visible = v;
            }
            base.OnVisibleChanged(e);
        }
        public override string ToString()
        {
            if (this.Control == null)
                return "null";
            return this.Control.ToString();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._toolStripContainer0 = new ToolStripContainer();
            this._statusStrip0 = new StatusStrip();
            this._menuStrip0 = new MenuStrip();
            this._toolStripContainer0.BottomToolStripPanel.SuspendLayout();
            this._toolStripContainer0.SuspendLayout();
            this.SuspendLayout();
            // _toolStripContainer0
            this._toolStripContainer0.BottomToolStripPanel.Controls.Add(this._statusStrip0);
            this._toolStripContainer0.ContentPanel.Size = new System.Drawing.Size(250, 129);
            this._toolStripContainer0.Dock = DockStyle.Fill;
            this._toolStripContainer0.Location = new System.Drawing.Point(0, 24);
            this._toolStripContainer0.Name = "_toolStripContainer0";
            this._toolStripContainer0.Size = new System.Drawing.Size(250, 176);
            this._toolStripContainer0.TabIndex = 1;
            this._toolStripContainer0.Text = "toolStripContainer0";
            // _statusStrip0
            this._statusStrip0.Dock = DockStyle.None;
            this._statusStrip0.Location = new System.Drawing.Point(0, 0);
            this._statusStrip0.Name = "_statusStrip0";
            this._statusStrip0.RightToLeft = RightToLeft.Yes;
            this._statusStrip0.Size = new System.Drawing.Size(250, 22);
            this._statusStrip0.TabIndex = 0;
            // _menuStrip0
            this._menuStrip0.Location = new System.Drawing.Point(0, 0);
            this._menuStrip0.Name = "_menuStrip0";
            this._menuStrip0.Size = new System.Drawing.Size(250, 24);
            this._menuStrip0.TabIndex = 0;
            this._menuStrip0.Text = "menuStrip1";
            // TabPageMenu
            this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this._toolStripContainer0);
            this.Controls.Add(this._menuStrip0);
            this.Name = "TabPageMenu";
            this.Size = new System.Drawing.Size(250, 200);
            this._toolStripContainer0.BottomToolStripPanel.ResumeLayout(false);
            this._toolStripContainer0.BottomToolStripPanel.PerformLayout();
            this._toolStripContainer0.ResumeLayout(false);
            this._toolStripContainer0.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
