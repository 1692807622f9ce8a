using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PelsaVan.IO
{
	[Serializable]
	sealed class CurrentFileInfo : StaticSerializableResource<CurrentFileInfo>
	{
		/// <summary>
		/// Maps a kind's name, or the name plus a numeric index for extra files, to a path stored
		/// relative to the executable's directory, with separate maps for loading and saving.
		/// </summary>
		readonly Dictionary<string, string> LoadFilePath = new Dictionary<string, string>();
		readonly Dictionary<string, string> SaveFilePath = new Dictionary<string, string>();

		/// <summary>
		/// Any option with the Save bit reads and writes the save map, and every other option uses
		/// the load map; setting a null file leaves the map unchanged, yet Export still runs.
		/// </summary>
		public FileInfo this[IFileKind kind, FileOpenOptions option]
		{
			get
			{
				if ((option & FileOpenOptions.Save) != 0)
				{
					return Get(SaveFilePath, kind, ToSavingFile);
				}
				else
				{
					return Get(LoadFilePath, kind, ToLoadingFile);
				}
			}
			set
			{
				if ((option & FileOpenOptions.Save) != 0)
				{
					Set(SaveFilePath, kind, value);
				}
				else
				{
					Set(LoadFilePath, kind, value);
				}

				Export();
			}
		}

		public IEnumerable<FileInfo> this[IFileKind kind]
		{
			get
			{
				return LoadingFiles(kind);
			}
			set
			{
				Set(LoadFilePath, kind, value);

				Export();
			}
		}

		public void Reset(IFileKind kind, FileOpenOptions option)
		{
			var dict = (option & FileOpenOptions.Save) != 0 ? SaveFilePath : LoadFilePath;

			// Collects the keys Name, Name1, Name2 and so on up to the first one missing, so with
			// Img, Img1 and Img3 stored, only Img and Img1 are removed.
			var keys = TypeInference.Cache<int>(0).Repeat(-1)
				.Select((a, i) => i == 0 ? kind.Name : kind.Name + i)
				.TakeWhile(key => dict.ContainsKey(key)).ToArray();

			foreach (var key in keys)
			{
				dict.Remove(key);
			}
		}

		IEnumerable<FileInfo> LoadingFiles(IFileKind kind)
		{
			if (kind == null || kind.Name == null)
			{
				return Enumerable.Empty<FileInfo>();
			}
			// Keeps keys made of the name plus only digits, where an empty suffix counts, whose
			// files still exist; ordering by length first puts Img2 before Img10.
			return LoadFilePath
				.Where(pair => pair.Value != null && pair.Key != null && pair.Key.StartsWith(kind.Name))
				.Where(pair => pair.Key.Substring(kind.Name.Length).All(char.IsDigit))
				.SelectValues(ToLoadingFile)
				.Where(pair => pair.Value != null)
				.OrderBy(pair => pair.Key.Length).ThenBy(pair => pair.Key)
				.SelectValue();
		}

		static FileInfo Get(Dictionary<string, string> path, IFileKind kind, Func<string, FileInfo> selector)
		{
			if (kind != null && path.ContainsKey(kind.Name) && path[kind.Name] != null)
			{
				var file = selector(path[kind.Name]);
				if (file != null)
				{
					return file;
				}
			}
			return null;
		}

		static FileInfo ToLoadingFile(string path)
		{
			if (path == null)
			{
				return null;
			}
			var file = BaseDirectory.GetRelativeFile(path);
			// A load lookup yields null for a file that is not on disk, whereas ToSavingFile
			// returns the file whether or not it exists.
			if (file != null && file.Exists)
			{
				return file;
			}
			return null;
		}

		static FileInfo ToSavingFile(string path)
		{
			if (path == null)
			{
				return null;
			}
			return BaseDirectory.GetRelativeFile(path);
		}

		static DirectoryInfo BaseDirectory
		{
			get
			{
				return Files.ExeFile.Directory;
			}
		}

		static void Set(Dictionary<string, string> path, IFileKind kind, FileInfo file)
		{
			if (kind != null && file != null)
			{
				path[kind.Name] = BaseDirectory.GetRelativePath(file);
			}
		}

		static void Set(Dictionary<string, string> path, IFileKind kind, IEnumerable<FileInfo> files)
		{

			if (path == null || kind == null || kind.Name == null || files == null)
			{
				return;
			}

			// Missing files are dropped before numbering, so the stored keys stay consecutive as
			// Name, Name1, Name2, which is the run that Reset walks.
			foreach (var pair in files
				.Where(file => file != null && file.Exists)
				.ZipKey((a, i) => i == 0 ? kind.Name : kind.Name + i))
			{
				path[pair.Key] = BaseDirectory.GetRelativePath(pair.Value);
			}
		}
	}
}
