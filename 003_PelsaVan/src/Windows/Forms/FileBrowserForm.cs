/*
 * Shows a file picker with three parts: a folder tree, a list of the selected folder's files
 * filtered by the file kind chosen in the combo box, and a text box holding the file name.
 * Selecting in the tree or changing the kind refills the list, and clicking a list entry copies
 * its name into the text box. ValidateSelection turns the chosen folder and name into _file; in
 * multi-select mode it also turns the selected list entries into _files. The four ISelectionWindow
 * views read and write those two fields, and the keyed views pair them with the selected file
 * kind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.IO;
using FileInfo = System.IO.FileInfo;

namespace PelsaVan.Windows.Forms
{
	/// <summary>
	/// ファイル選択ウィンドウの実装
	/// </summary>
	internal partial class FileBrowserForm : SelectForm,
		ISelectionWindow<FileInfo>,
		ISelectionWindow<IEnumerable<FileInfo>>,
		ISelectionWindow<KeyValuePair<IFileKind, FileInfo>>,
		ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>>//もう最悪...
	{
		private readonly FolderTreeView _tree_view;
		private IEnumerable<FileInfo> _files = Enumerable.Empty<FileInfo>();
		private FileInfo _file;

		FileInfo ISelectionWindow<FileInfo>.Item
		{
			get
			{
				// In multi-select mode the single-file view reads and writes the first of _files;
				// otherwise it uses _file.
				return this._listView_file.MultiSelect ? this._files.FirstOrDefault() : this._file;
			}
			set
			{
				if (this._listView_file.MultiSelect) this._files = value == null ? Enumerable.Empty<FileInfo>() : value.Repeat(1);
				else this._file = value;
			}
		}
		IEnumerable<FileInfo> ISelectionWindow<IEnumerable<FileInfo>>.Item
		{
			get { return this._listView_file.MultiSelect ? this._files : this._file.Repeat(1); }
			set
			{
				// In multi-select mode null keeps the previous files; in single-select mode null
				// is ignored and otherwise the first file is taken, or null for an empty sequence.
				if (this._listView_file.MultiSelect) this._files = value ?? this._files;
				else if (value != null) this._file = value.FirstOrDefault();
			}
		}
		KeyValuePair<IFileKind, FileInfo> ISelectionWindow<KeyValuePair<IFileKind, FileInfo>>.Item
		{
			// The keyed views pair the plain selection with the combo box's current kind; the
			// setters choose the kind first, then the files.
			get { return this.ReturnAs<ISelectionWindow<FileInfo>>().Item.WithKey(this.SelectedFileKind); }
			set
			{
				this.SelectedFileKind = value.Key;
				this.ReturnAs<ISelectionWindow<FileInfo>>().Item = value.Value;
			}
		}
		KeyValuePair<IFileKind, IEnumerable<FileInfo>> ISelectionWindow<KeyValuePair<IFileKind, IEnumerable<FileInfo>>>.Item
		{
			get { return this.ReturnAs<ISelectionWindow<IEnumerable<FileInfo>>>().Item.WithKey(this.SelectedFileKind); }
			set
			{
				this.SelectedFileKind = value.Key;
				this.ReturnAs<ISelectionWindow<IEnumerable<FileInfo>>>().Item = value.Value;
			}
		}

		protected override string ItemName { get { return "File"; } }

		internal FileBrowserForm(IFileKind defalutFilter, IEnumerable<IFileKind> filters, bool multiSelectable)
		{
			Checker.ArgumentNotNull(defalutFilter, 1);
			// The default filter is merged in and duplicates are removed, so it appears once among
			// the combo box items.
			filters = (filters ?? filters.ToEmpty()).ConcatInFirst(defalutFilter).Distinct();
			this.InitializeComponent();
			this._listView_file.MultiSelect = multiSelectable;
			this._tree_view = new FolderTreeView(null);
			this._tree_view.TabIndex = 1;
			this._tree_view.AfterSelect += this._tree_view_AfterSelect;
			this._tableLayoutPanel1.Controls.Add(this._tree_view, 0, 1);
			this._comboBox_file_kind.Items.AddRange(filters.ToArray());
			// Selecting the default fires SelectedChanged, which fills the list for the tree's
			// current folder.
			this._comboBox_file_kind.SelectedItem = defalutFilter;
		}

		protected override void ValidateSelection()
		{
			var dir = this._tree_view.SelectedFolder;
			// The name in the text box is resolved relative to the tree's folder; with no folder
			// selected, nothing is chosen.
			this._file = dir == null ? null : dir.GetRelativeFile(this._textBox_file.Text);
			if (this._listView_file.MultiSelect) this._files = dir == null ? Enumerable.Empty<FileInfo>() : this._listView_file.SelectedItems.Cast<ListViewItem>().Select(lvi => dir.GetRelativeFile(lvi.Text)).Where().ToArray();
		}
		/// <summary>
		/// Judged by _file alone, in multi-select mode too.
		/// </summary>
		protected override bool ValidSelectedItem { get { return this._file != null; } }

		private IFileKind SelectedFileKind
		{
			get { return (IFileKind)this._comboBox_file_kind.SelectedItem; }
			set { this._comboBox_file_kind.SelectedItem = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			// A preset file opens the tree at its folder.
			if (this._file != null) this._tree_view.SelectedFolder = this._file.Directory;
			base.OnLoad(e);
		}

		private void _tree_view_AfterSelect(object sender, TreeViewEventArgs e)
		{
			this.SelectedChanged(sender, e);
		}
		private void SelectedChanged(object sender, EventArgs e)
		{
			// The list is cleared before ValidateSelection, so in multi-select mode _files is
			// rebuilt from an empty selection.
			this._listView_file.Items.Clear();
			this.ValidateSelection();
			var kind = this.SelectedFileKind;
			var dir = this._tree_view.SelectedFolder;
			if (dir != null)
			{
				this._textBox_path.Text = dir.FullNameValid();
				// With no kind selected, every file of the folder is listed.
				var files = kind == null ? dir.GetFiles() : dir.GetFiles(kind);
				// Text holds the bare name that ValidateSelection resolves against the folder;
				// Name holds the full path.
				this._listView_file.Items.AddRange(files.Select(file => new ListViewItem { Name = file.FullName, Text = file.Name }).ToArray());
			}
			else this._textBox_path.Text = "";
		}

		private void _listView1_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the first selected entry is copied into the name box.
			if (this._listView_file.SelectedItems.Count > 0) this._textBox_file.Text = this._listView_file.SelectedItems[0].Text;
		}
	}
}
