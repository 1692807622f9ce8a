/*
 * Shows a folder picker made of a folder tree over the given roots and a read-only path box; each
 * change in the tree is copied into _folder, which is the single item the window returns.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// フォルダ選択ウィンドウの実装
	/// </summary>
	internal sealed partial class FolderBrowserForm : SelectForm, ISelectionWindow<System.IO.DirectoryInfo>
	{
		private readonly FolderTreeView _tree_view;
		private System.IO.DirectoryInfo _folder;

		System.IO.DirectoryInfo ISelectionWindow<System.IO.DirectoryInfo>.Item
		{
			get { return this._folder; }
			set
			{
				// Null keeps the previous folder, which is still pushed to the tree.
				this._folder = value ?? this._folder;
				this._tree_view.SelectedFolder = this._folder;
			}
		}

		protected override string ItemName { get { return "Folder"; } }

		internal FolderBrowserForm(IEnumerable<System.IO.DirectoryInfo> roots = null)
		{
			this.InitializeComponent();
			this._tree_view = new FolderTreeView(roots);
			this._tree_view.TabIndex = 1;
			this._tree_view.AfterSelect += this._tree_view_AfterSelect;
			this._tableLayoutPanel1.Controls.Add(this._tree_view, 0, 1);
		}

		protected override void ValidateSelection()
		{
			this._folder = this._tree_view.SelectedFolder;
		}
		protected override bool ValidSelectedItem { get { return this._folder != null; } }

		protected override void OnLoad(EventArgs e)
		{
			// Applies the preset folder and gives the tree focus before the form shows.
			this._tree_view.SelectedFolder = this._folder;
			this._tree_view.Select();
			base.OnLoad(e);
		}

		private void _tree_view_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.ValidateSelection();
			// Shows the full path, or nothing when no folder is selected.
			this._textBox_path.Text = this._folder == null ? "" : this._folder.FullNameValid();
		}
	}
}
