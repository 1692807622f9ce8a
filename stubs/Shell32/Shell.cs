// Stand-in for the Windows Shell COM library (Shell32, "Microsoft Shell Controls And Automation").
// There is no COM here: Shell, Folder and FolderItem carry only the members that
// 002_PelsaVanOrca/src/FileInfoText.cs calls, and the details are read from the real file system.
using System;
using System.IO;

namespace Shell32
{
	/// <summary>The shell application object: opens a folder by its path.</summary>
	public class Shell
	{
		/// <summary>The folder at the path, or null when it does not exist.</summary>
		public Folder NameSpace(object vDir)
		{
			var path = vDir as string;
			return path != null && Directory.Exists(path) ? new Folder(new DirectoryInfo(path)) : null;
		}
	}

	/// <summary>A folder of the file system.</summary>
	public class Folder
	{
		readonly DirectoryInfo _directory;

		internal Folder(DirectoryInfo directory)
		{
			_directory = directory;
		}

		/// <summary>The item of that name in this folder, or null when there is none.</summary>
		public FolderItem ParseName(string bName)
		{
			var path = Path.Combine(_directory.FullName, bName);
			if (File.Exists(path))
				return new FolderItem(new FileInfo(path));
			if (Directory.Exists(path))
				return new FolderItem(new DirectoryInfo(path));
			return null;
		}

		/// <summary>
		/// The detail column of an item, as the shell's folder view numbers them: 0 name, 1 size,
		/// 2 type, 3 modified, 4 created, 5 accessed, 6 attributes. The file system gives nothing
		/// for the other columns (media tags, owner ...), so they are "".
		/// </summary>
		public string GetDetailsOf(object vItem, int iColumn)
		{
			var item = vItem as FolderItem;
			if (item == null)
				return "";
			var info = item.Info;
			var file = info as FileInfo;
			switch (iColumn)
			{
				case 0:
					return info.Name;
				case 1:
					return file != null ? FormatSize(file.Length) : "";
				case 2:
					return file == null ? "File folder"
						: file.Extension.Length > 1 ? file.Extension.Substring(1).ToUpperInvariant() + " File" : "File";
				case 3:
					return info.LastWriteTime.ToString("g");
				case 4:
					return info.CreationTime.ToString("g");
				case 5:
					return info.LastAccessTime.ToString("g");
				case 6:
					return FormatAttributes(info.Attributes);
				default:
					return "";
			}
		}

		static string FormatSize(long length)
		{
			return length < 1024 ? length + " bytes" : Math.Ceiling(length / 1024.0).ToString("N0") + " KB";
		}

		static string FormatAttributes(FileAttributes attributes)
		{
			var ret = "";
			if ((attributes & FileAttributes.ReadOnly) != 0) ret += "R";
			if ((attributes & FileAttributes.Hidden) != 0) ret += "H";
			if ((attributes & FileAttributes.System) != 0) ret += "S";
			if ((attributes & FileAttributes.Archive) != 0) ret += "A";
			return ret;
		}
	}

	/// <summary>A file or folder inside a Folder.</summary>
	public class FolderItem
	{
		internal FolderItem(FileSystemInfo info)
		{
			Info = info;
		}

		internal FileSystemInfo Info { get; }
	}
}
