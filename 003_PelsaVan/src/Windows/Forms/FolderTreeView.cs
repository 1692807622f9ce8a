/*
 * Builds a folder tree whose nodes carry their DirectoryInfo in Tag and hold one placeholder child
 * until they are first read. Fill swaps that placeholder for the sorted subfolders. It runs both
 * before a node expands and while SelectedFolder walks down to a path, so setting a folder reads
 * and expands only the nodes on its way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace PelsaVan.Windows.Forms {
	/// <summary>
	/// Tree of folders under the given roots (the drives when none are given). Sub folders are
	/// read when a node is first expanded.
	/// </summary>
	public class FolderTreeView: TreeView {
		/// <summary>
		/// Added with text only, so its Tag is null; Fill treats a lone child with a null Tag as a
		/// node not yet read.
		/// </summary>
		private const string __dummy = "...";

		public FolderTreeView(IEnumerable<DirectoryInfo> roots) {
			this.Dock = DockStyle.Fill;
			this.HideSelection = false;
			roots = roots ?? DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive => drive.RootDirectory);
			foreach(var root in roots.Where(dir => dir != null))
				this.Nodes.Add(MakeNode(root, root.FullName));
		}

		/// <summary>選択しているフォルダを取得または設定します。見つからないフォルダを設定すると選択が外れます。</summary>
		public DirectoryInfo SelectedFolder {
			get {
				return this.SelectedNode == null ? null : this.SelectedNode.Tag as DirectoryInfo;
			}
			set {
				this.SelectedNode = value == null ? null : FindNode(this.Nodes, value.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
			}
		}

		private TreeNode FindNode(TreeNodeCollection nodes, string path) {
			foreach(TreeNode node in nodes) {
				var dir = ((DirectoryInfo)node.Tag).FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
				if(string.Equals(dir, path, StringComparison.OrdinalIgnoreCase))
					return node;
				// A root such as "/" trims to an empty name and holds every path.
				if(dir.Length == 0 || path.StartsWith(dir + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) {
					Fill(node);
					var found = FindNode(node.Nodes, path);
					if(found != null) {
						node.Expand();
						return found;
					}
				}
			}
			return null;
		}

		private static TreeNode MakeNode(DirectoryInfo dir, string text) {
			var node = new TreeNode(text) { Tag = dir };
			node.Nodes.Add(__dummy);
			return node;
		}

		private static void Fill(TreeNode node) {
			// Only the lone placeholder starts a read; a filled node with one subfolder has a Tag,
			// so it is not read again.
			if(node.Nodes.Count != 1 || node.Nodes[0].Tag != null)
				return;
			node.Nodes.Clear();
			try {
				// A folder that cannot be read keeps whatever was added before the failure and,
				// with the placeholder gone, is not tried again.
				foreach(var dir in ((DirectoryInfo)node.Tag).GetDirectories().OrderBy(dir => dir.Name))
					node.Nodes.Add(MakeNode(dir, dir.Name));
			} catch(Exception) { }
		}

		protected override void OnBeforeExpand(TreeViewCancelEventArgs e) {
			Fill(e.Node);
			base.OnBeforeExpand(e);
		}
	}
}
