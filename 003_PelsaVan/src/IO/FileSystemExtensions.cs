using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelsaVan.Windows.Forms;

namespace PelsaVan.IO
{
	/// <summary>
	/// File and folder helpers: paths relative to a folder, the file dialogs of the file kinds, and
	/// loading and saving through an <see cref="IFileIO{T}"/>.
	/// </summary>
	public static class FileSystemExtensions
	{
		/// <summary>
		/// Characters that part an extension from the name; they are trimmed from the front of an
		/// extension.
		/// </summary>
		internal static readonly char[] __ext_separator_chars_array = { '.' };

		static readonly char[] __separators = { '\\', '/' };
		static readonly char[] __wildcards = { '*', '?' };
		static bool IgnoreCase { get { return Path.DirectorySeparatorChar == '\\'; } }

		#region string

		/// <summary>
		/// Windows paths use '\' while other systems use '/', so the separators are turned into
		/// this system's one.
		/// </summary>
		static string ToSystemPath(string path)
		{
			return Path.DirectorySeparatorChar == '\\' ? path : path.Replace('\\', Path.DirectorySeparatorChar);
		}

		/// <summary>The file at the path, or null when the path is empty or not valid.</summary>
		public static FileInfo ToFile(this string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return null;
			try
			{
				return new FileInfo(ToSystemPath(path));
			}
			catch (Exception) { return null; }
		}

		/// <summary>The folder at the path, or null when the path is empty or not valid.</summary>
		public static DirectoryInfo ToDirectory(this string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return null;
			try
			{
				return new DirectoryInfo(ToSystemPath(path));
			}
			catch (Exception) { return null; }
		}

		#endregion
		#region FileSystemInfo

		/// <summary>The full path with its case and separators unified, to tell whether two paths name one file.</summary>
		public static string FullNameID(this FileSystemInfo info)
		{
			if (info == null)
				return null;
			var path = Path.GetFullPath(info.FullName).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			if (path.Length > Path.GetPathRoot(path).Length)
				path = path.TrimEnd(Path.DirectorySeparatorChar);
			return IgnoreCase ? path.ToUpperInvariant() : path;
		}

		public static bool PathEquals(this FileSystemInfo info, FileSystemInfo other)
		{
			if (info == null || other == null)
				return info == null && other == null;
			return info.FullNameID() == other.FullNameID();
		}

		/// <summary>The full path of the folder, always ending with a separator.</summary>
		public static string FullNameValid(this DirectoryInfo dir)
		{
			var name = dir.FullName;
			if (name.Length == 0 || name[name.Length - 1] != Path.DirectorySeparatorChar)
				name += Path.DirectorySeparatorChar;
			return name;
		}

		/// <summary>
		/// One line telling the last write time, the size (or &lt;DIR&gt;) and the name. With a width
		/// the bare name is padded to it, else the full path is written.
		/// </summary>
		public static string ToInformation(this FileSystemInfo info, int width = 0)
		{
			var file = info as FileInfo;
			var size = info.Exists ? (file == null ? "<DIR>" : file.Length.ToString("N0")) : "-";
			var time = info.Exists ? info.LastWriteTime.ToString("yyyy/MM/dd HH:mm:ss") : "                   ";
			var name = width > 0 ? info.Name.PadRight(width) : info.FullName;
			return time + " " + size.PadLeft(16) + " " + name;
		}

		/// <summary>Creates the folder and its parents when missing.</summary>
		public static DirectoryInfo CreateDirectory(this DirectoryInfo dir)
		{
			dir.Refresh();
			if (!dir.Exists)
			{
				dir.Create();
				dir.Refresh();
			}
			return dir;
		}

		/// <summary>The folder itself first, then each parent up to the root.</summary>
		public static IEnumerable<DirectoryInfo> GetParentDirectories(this DirectoryInfo dir)
		{
			for (var d = dir; d != null; d = d.Parent)
				yield return d;
		}

		/// <summary>
		/// The name is parted into the name and its extension (with the dot, of as many parts as
		/// the options count), and the file gets the name that the change returns.
		/// </summary>
		public static FileInfo ChangeName(this FileInfo file, Func<string, string, string> change, FileExtensionOptions options = FileExtensionOptions.Single)
		{
			Checker.ArgumentNotNull(file);
			Checker.ArgumentNotNull(change);
			var name = file.Name;
			var ext = "";
			var count = (int)(options & FileExtensionOptions.CheckCount);
			for (int i = 0; i < count; i++)
			{
				var dot = name.LastIndexOf('.');
				// A leading dot (".profile") is part of the name, not an extension.
				if (dot <= 0)
					break;
				ext = name.Substring(dot) + ext;
				name = name.Substring(0, dot);
			}
			return file.Directory.GetRelativeFile(change(name, ext));
		}

		/// <summary>
		/// Moves the file away to "name.bak", replacing an older backup, so that a new one can be
		/// written in its place. Nothing happens when the file does not exist.
		/// </summary>
		public static FileInfo RemoveFileByBackup(this FileInfo file)
		{
			file.Refresh();
			if (!file.Exists)
				return null;
			var backup = new FileInfo(file.FullName + ".bak");
			if (backup.Exists)
				backup.Delete();
			// File.Move leaves the FileInfo on the old path, where the new file is written.
			File.Move(file.FullName, backup.FullName);
			file.Refresh();
			backup.Refresh();
			return backup;
		}

		/// <summary>Runs the file (a program, or a document with the program it opens with) with the arguments.</summary>
		public static System.Diagnostics.Process ProcessStart(this FileInfo file, string arguments = null)
		{
			Checker.ArgumentNotNull(file);
			return System.Diagnostics.Process.Start(file.FullName, arguments ?? "");
		}

		public static StreamInfo ToStream(this FileInfo file, FileOpenOptions option = FileOpenOptions.SaveDefault)
		{
			return StreamInfo.FromFile(file, option);
		}

		/// <summary>The stream as a <see cref="StreamInfo"/>: reads start from its beginning and it is left open.</summary>
		public static StreamInfo ToStreamInfo(this Stream stream)
		{
			return StreamInfo.FromStream(stream);
		}

		#endregion
		#region relative path

		static string Combine(DirectoryInfo dir, string path)
		{
			return Path.GetFullPath(Path.Combine(dir.FullName, ToSystemPath(path)));
		}

		/// <summary>The file at the path taken from the folder (an absolute path is kept), or null when the path is empty or not valid.</summary>
		public static FileInfo GetRelativeFile(this DirectoryInfo dir, string path)
		{
			if (dir == null || string.IsNullOrWhiteSpace(path))
				return null;
			try
			{
				return new FileInfo(Combine(dir, path));
			}
			catch (Exception) { return null; }
		}

		/// <summary>The folder at the path taken from the folder, or null when the path is empty or not valid.</summary>
		public static DirectoryInfo GetRelativeDirectory(this DirectoryInfo dir, string path)
		{
			if (dir == null || string.IsNullOrWhiteSpace(path))
				return null;
			try
			{
				return new DirectoryInfo(Combine(dir, path));
			}
			catch (Exception) { return null; }
		}

		/// <summary>
		/// The files at the path taken from the folder. Wildcards in the last part of the path give
		/// every existing match; without them the one file is given, existing or not.
		/// </summary>
		public static IEnumerable<FileInfo> GetRelativeFiles(this DirectoryInfo dir, string path)
		{
			if (dir == null || string.IsNullOrWhiteSpace(path))
				return Enumerable.Empty<FileInfo>();
			if (path.IndexOfAny(__wildcards) < 0)
				return new[] { dir.GetRelativeFile(path) }.Where(file => file != null);
			var parent = GetWildcardParent(dir, path);
			if (parent == null || !parent.Exists)
				return Enumerable.Empty<FileInfo>();
			return parent.EnumerateFiles(LastPart(path));
		}

		/// <summary>The folders at the path taken from the folder, as <see cref="GetRelativeFiles"/> does for files.</summary>
		public static IEnumerable<DirectoryInfo> GetRelativeDirectories(this DirectoryInfo dir, string path)
		{
			if (dir == null || string.IsNullOrWhiteSpace(path))
				return Enumerable.Empty<DirectoryInfo>();
			if (path.IndexOfAny(__wildcards) < 0)
				return new[] { dir.GetRelativeDirectory(path) }.Where(d => d != null);
			var parent = GetWildcardParent(dir, path);
			if (parent == null || !parent.Exists)
				return Enumerable.Empty<DirectoryInfo>();
			return parent.EnumerateDirectories(LastPart(path));
		}

		static string LastPart(string path)
		{
			var trimmed = path.TrimEnd(__separators);
			return trimmed.Substring(trimmed.LastIndexOfAny(__separators) + 1);
		}

		static DirectoryInfo GetWildcardParent(DirectoryInfo dir, string path)
		{
			var trimmed = path.TrimEnd(__separators);
			var index = trimmed.LastIndexOfAny(__separators);
			if (index < 0)
				return dir;
			return dir.GetRelativeDirectory(trimmed.Substring(0, index + 1));
		}

		/// <summary>
		/// The path of the file or folder seen from this folder, with ".." for each folder up, such
		/// that <see cref="GetRelativeFile"/> gives it back. A path on another root stays absolute.
		/// </summary>
		public static string GetRelativePath(this DirectoryInfo dir, FileSystemInfo info)
		{
			Checker.ArgumentNotNull(dir);
			Checker.ArgumentNotNull(info);
			var comparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			var from = Path.GetFullPath(dir.FullName).Split(__separators, StringSplitOptions.RemoveEmptyEntries);
			var full = Path.GetFullPath(info.FullName);
			var to = full.Split(__separators, StringSplitOptions.RemoveEmptyEntries);
			var common = 0;
			while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], comparison))
				common++;
			// No common root: the path cannot be told from this folder.
			if (common == 0 || Path.GetPathRoot(full).Length == 0)
				return full;
			var parts = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common)).ToArray();
			return parts.Length == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), parts);
		}

		#endregion
		#region IFileKind

		/// <summary>The kind's name followed by its extensions as file patterns, as in "Text File (*.txt;*.log)".</summary>
		public static string FileKindString(this IFileKind kind)
		{
			var patterns = (kind.Extensions ?? Enumerable.Empty<string>())
				.Select(ext => ext == "*" || ext.Length == 0 ? "*.*" : "*." + ext);
			return kind.Name + " (" + string.Join(";", patterns) + ")";
		}

		/// <summary>Whether the file's name ends with one of the kind's extensions ("*" and "", a kind given none, take any file).</summary>
		static bool IsKindOf(this IFileKind kind, FileInfo file)
		{
			var comparison = IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			return (kind.Extensions ?? Enumerable.Empty<string>()).Any(ext =>
				ext == "*" || ext.Length == 0 || file.Name.EndsWith("." + ext, comparison));
		}

		/// <summary>The files of the folder that are of the kind.</summary>
		public static IEnumerable<FileInfo> GetFiles(this DirectoryInfo dir, IFileKind kind)
		{
			Checker.ArgumentNotNull(kind);
			if (dir == null || !dir.Exists)
				return Enumerable.Empty<FileInfo>();
			return dir.EnumerateFiles().Where(file => kind.IsKindOf(file));
		}

		/// <summary>The files of the folder with the kind that each is of; a file of several kinds comes once for each.</summary>
		public static IEnumerable<KeyValuePair<T, FileInfo>> GetFiles<T>(this DirectoryInfo dir, IEnumerable<T> kinds) where T : IFileKind
		{
			return (kinds ?? Enumerable.Empty<T>()).Where(kind => kind != null)
				.SelectMany(kind => dir.GetFiles(kind).Select(file => new KeyValuePair<T, FileInfo>(kind, file)));
		}

		/// <summary>Forgets the file last used with the kind, for loading or (with the Save bit) saving.</summary>
		public static void ResetLastAccess(this IFileKind kind, FileOpenOptions option)
		{
			CurrentFileInfo.Data.Reset(kind, option);
			CurrentFileInfo.Export();
		}

		#endregion
		#region dialogs

		/// <summary>
		/// A file the dialog opens in: the given file, or one in the given folder.
		/// </summary>
		static FileInfo InitialFile(IFileKind kind, FileSystemInfo initial)
		{
			var file = initial as FileInfo;
			if (file != null)
				return file;
			var dir = initial as DirectoryInfo;
			if (dir == null)
				return null;
			var ext = kind.DefaultExtension();
			return dir.GetRelativeFile(ext.Length == 0 ? "file" : "file." + ext);
		}

		/// <summary>
		/// Asks for a file of the kind. With LastAccess the file last used with the kind is given
		/// at once when there is one; with Unselectable no dialog is shown and the given (or last)
		/// file is the answer. The Save bit asks for a file to write. The file chosen is kept as
		/// the last one used.
		/// </summary>
		/// <returns>The file, or null when none is chosen.</returns>
		public static FileInfo GetFile(this IFileKind kind, FileOpenOptions options = FileOpenOptions.SaveDefault, FileSystemInfo initial = null, string title = null)
		{
			Checker.ArgumentNotNull(kind);
			var found = FindWithoutDialog(kind, options, initial);
			if (found != null || (options & FileOpenOptions.Unselectable) != 0)
				return found;
			var file = WindowForms.FileBrowser(kind).ShowDialogSelectOrDefault(
				LastOrInitial(kind, options, initial), null, title: title ?? DialogTitle(kind, options));
			if (file != null)
				CurrentFileInfo.Data[kind, options] = file;
			return file;
		}

		/// <summary>
		/// Asks for a file of one of the kinds, as <see cref="GetFile(IFileKind, FileOpenOptions, FileSystemInfo, string)"/>
		/// does, and gives it with the kind chosen; both are null when none is chosen.
		/// </summary>
		public static KeyValuePair<T, FileInfo> GetFile<T>(this IEnumerable<T> kinds, FileOpenOptions options = FileOpenOptions.SaveDefault, FileSystemInfo initial = null, string title = null, T defaultKind = default(T)) where T : IFileKind
		{
			var list = (kinds ?? Enumerable.Empty<T>()).Where(kind => kind != null).ToArray();
			var first = defaultKind != null ? defaultKind : list.FirstOrDefault();
			if (first == null)
				return default(KeyValuePair<T, FileInfo>);
			var found = FindWithoutDialog(first, options, initial);
			if (found != null || (options & FileOpenOptions.Unselectable) != 0)
				return new KeyValuePair<T, FileInfo>(found == null ? default(T) : first, found);
			var selected = WindowForms.FileBrowser(first, list.Cast<IFileKind>()).ShowDialogSelectOrDefault(
				new KeyValuePair<IFileKind, FileInfo>(first, LastOrInitial(first, options, initial)), default(KeyValuePair<IFileKind, FileInfo>),
				title: title ?? DialogTitle(first, options));
			if (selected.Value == null || !(selected.Key is T))
				return default(KeyValuePair<T, FileInfo>);
			CurrentFileInfo.Data[selected.Key, options] = selected.Value;
			return new KeyValuePair<T, FileInfo>((T)selected.Key, selected.Value);
		}

		/// <summary>Asks for several files of the kind; the array is empty when none is chosen.</summary>
		public static FileInfo[] GetFiles(this IFileKind kind, FileSystemInfo initial = null, string title = null, FileOpenOptions option = FileOpenOptions.Select)
		{
			Checker.ArgumentNotNull(kind);
			var files = WindowForms.FilesBrowser(kind).ShowDialogSelectOrDefault(
				new[] { InitialFile(kind, initial ?? CurrentFileInfo.Data[kind].FirstOrDefault()) }.Where(file => file != null), null,
				title: title ?? DialogTitle(kind, option));
			var result = (files ?? Enumerable.Empty<FileInfo>()).Where(file => file != null).ToArray();
			if (result.Length > 0)
				CurrentFileInfo.Data[kind] = result;
			return result;
		}

		/// <summary>Asks for several files of one of the kinds; both are null when none is chosen.</summary>
		public static KeyValuePair<T, FileInfo[]> GetFiles<T>(this IEnumerable<T> kinds, FileSystemInfo initial = null, string title = null, FileOpenOptions option = FileOpenOptions.Select, T defaultKind = default(T)) where T : IFileKind
		{
			var list = (kinds ?? Enumerable.Empty<T>()).Where(kind => kind != null).ToArray();
			var first = defaultKind != null ? defaultKind : list.FirstOrDefault();
			if (first == null)
				return default(KeyValuePair<T, FileInfo[]>);
			var initialFile = InitialFile(first, initial ?? CurrentFileInfo.Data[first].FirstOrDefault());
			var selected = WindowForms.FilesBrowser(first, list.Cast<IFileKind>()).ShowDialogSelectOrDefault(
				new KeyValuePair<IFileKind, IEnumerable<FileInfo>>(first, new[] { initialFile }.Where(file => file != null)),
				default(KeyValuePair<IFileKind, IEnumerable<FileInfo>>),
				title: title ?? DialogTitle(first, option));
			var files = (selected.Value ?? Enumerable.Empty<FileInfo>()).Where(file => file != null).ToArray();
			if (files.Length == 0 || !(selected.Key is T))
				return default(KeyValuePair<T, FileInfo[]>);
			CurrentFileInfo.Data[selected.Key] = files;
			return new KeyValuePair<T, FileInfo[]>((T)selected.Key, files);
		}

		/// <summary>Asks for a folder, under the special folders given as roots (all drives when none).</summary>
		public static DirectoryInfo GetFolder(DirectoryInfo initialDir = null, string title = null, params Environment.SpecialFolder[] roots)
		{
			var dirs = (roots ?? new Environment.SpecialFolder[0]).Select(root => Files.GetFolder(root)).Where(dir => dir != null).ToArray();
			return WindowForms.FolderBrowser(dirs.Length == 0 ? null : dirs)
				.ShowDialogSelectOrDefault(initialDir, null, title: title ?? "Select Folder");
		}

		static string DialogTitle(IFileKind kind, FileOpenOptions options)
		{
			return ((options & FileOpenOptions.Save) != 0 ? "Save " : "Open ") + kind.Name;
		}

		/// <summary>The file given, or with LastAccess or Unselectable the last one used, when a dialog is not needed.</summary>
		static FileInfo FindWithoutDialog(IFileKind kind, FileOpenOptions options, FileSystemInfo initial)
		{
			if ((options & FileOpenOptions.Unselectable) != 0 && initial is FileInfo)
				return (FileInfo)initial;
			if ((options & (FileOpenOptions.LastAccess | FileOpenOptions.Unselectable)) != 0 && initial == null)
				return CurrentFileInfo.Data[kind, options];
			return null;
		}

		static FileInfo LastOrInitial(IFileKind kind, FileOpenOptions options, FileSystemInfo initial)
		{
			return InitialFile(kind, initial ?? CurrentFileInfo.Data[kind, options]);
		}

		#endregion
		#region Load, Save

		/// <summary>
		/// Reads the data from the file given, or, when a folder or nothing is given, from the file
		/// <see cref="GetFile(IFileKind, FileOpenOptions, FileSystemInfo, string)"/> asks for.
		/// </summary>
		/// <returns>The data read, or the default when no file is had or it can't be read.</returns>
		public static T Load<T>(this IFileIO<T> io, FileSystemInfo selectedInfo = null, FileOpenOptions option = FileOpenOptions.SelectDefault, T @default = default(T))
		{
			Checker.ArgumentNotNull(io);
			option &= ~FileOpenOptions.Save;
			var file = selectedInfo as FileInfo ?? io.GetFile(option, selectedInfo);
			if (file == null)
				return @default;
			file.Refresh();
			if (!file.Exists)
				return @default;
			return io.Read(StreamInfo.FromFile(file, option), @default);
		}

		/// <summary>
		/// Writes the data to the file given (when saveToInitialInfo), or else to the file
		/// <see cref="GetFile(IFileKind, FileOpenOptions, FileSystemInfo, string)"/> asks for from there.
		/// The options say how the file is written (see <see cref="StreamInfo"/>). With async the
		/// writing goes on in the background after the file is returned.
		/// </summary>
		/// <returns>The file written, or null when none is had or the writing fails.</returns>
		public static FileInfo Save<T>(this IFileIO<T> io, T data, FileSystemInfo initialInfo = null, FileOpenOptions option = FileOpenOptions.SaveDefault, bool saveToInitialInfo = true, bool async = false)
		{
			Checker.ArgumentNotNull(io);
			option |= FileOpenOptions.Save;
			var file = saveToInitialInfo && initialInfo is FileInfo ? (FileInfo)initialInfo : io.GetFile(option, initialInfo);
			if (file == null)
				return null;
			var stream = StreamInfo.FromFile(file, option);
			if (async)
			{
				Task.Run(() => { try { io.Write(stream, data); } catch (Exception e) { Checker.Inform(e); } });
				return file;
			}
			return io.Write(stream, data) ? file : null;
		}

		#endregion
		#region IOBinder

		/// <summary>
		/// Binds the IO to the code that takes the data read and gives the data to write, so the
		/// page can be opened and saved through it.
		/// </summary>
		public static IOBinder Bind<T>(this IFileIO<T> io, Predicate<T> loadSetter, Func<T> saveGetter, Predicate canLoad = null, Predicate canSave = null)
		{
			return new IOBinder<T>(io, loadSetter, saveGetter, canLoad, canSave);
		}

		/// <summary>Asks for a file of one of the binders that can load, and loads it through that binder.</summary>
		/// <returns>The binder and file loaded; both are null when nothing is loaded.</returns>
		public static KeyValuePair<IOBinder, FileInfo> Load(this IEnumerable<IOBinder> binders, FileSystemInfo initial = null, FileOpenOptions option = FileOpenOptions.Select)
		{
			var pair = (binders ?? Enumerable.Empty<IOBinder>()).Where(binder => binder != null && binder.CanLoad).GetFile(option & ~FileOpenOptions.Save, initial);
			if (pair.Key == null || pair.Value == null || !pair.Key.LoadAndSet(pair.Value))
				return default(KeyValuePair<IOBinder, FileInfo>);
			return pair;
		}

		/// <summary>Asks for a file of one of the binders that can save, and saves to it through that binder.</summary>
		/// <returns>The binder and file saved; both are null when nothing is saved.</returns>
		public static KeyValuePair<IOBinder, FileInfo> Save(this IEnumerable<IOBinder> binders, FileOpenOptions option = FileOpenOptions.SaveDefault, FileSystemInfo initial = null)
		{
			var pair = (binders ?? Enumerable.Empty<IOBinder>()).Where(binder => binder != null && binder.CanSave).GetFile(option | FileOpenOptions.Save, initial);
			if (pair.Key == null || pair.Value == null)
				return default(KeyValuePair<IOBinder, FileInfo>);
			pair.Key.SaveData(pair.Value, option | FileOpenOptions.Save);
			return pair;
		}

		#endregion
	}
}
