/*
 * Adds file open and save to a menu set, sending each file through one of the IOBinder types that
 * the subclass supplies. Open and save both build a binder/file pair, either from a file dialog
 * through GetFile or by matching the file's extension in MakeFilePair. The pair's binder then
 * loads or saves the file. On success the pair becomes the current file, the page title takes the
 * file name, and the page's close check is cleared. The last accessed file is stored as a setting,
 * as a path relative to the executable's directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.IO;

namespace PelsaVan.Windows.Forms
{
	public abstract class MenuSetWithData<TControl> : MenuSetCore<TControl> where TControl : Control, new()
	{
		private readonly ReadOnlyVector<IOBinder> _file_types;

		protected abstract IEnumerable<IOBinder> CreateBinders();

		protected ReadOnlyVector<IOBinder> FileTypes { get { return _file_types; } }

		public TKind GetDefaultFileType<TKind>() where TKind : class, IFileKind
		{
			// The current type is appended after the list, and the first binder whose Base is a
			// TKind wins, so a listed binder takes precedence over the current one.
			var first = _file_types.ConcatItem(CurrentFileType).Where(binder => binder != null).Select(kind => kind.Base as TKind).Where(kind => kind != null).FirstOrDefault();
			return first;
		}

		private KeyValuePair<IOBinder, FileInfo> _current = default(KeyValuePair<IOBinder, FileInfo>);

		public IOBinder CurrentFileType { get { return _current.Key; } }

		/// <summary>
		/// Returns null whenever no type is current, even if the pair holds a file.
		/// </summary>
		public FileInfo CurrentFile { get { return CurrentFileType == null ? null : _current.Value; } }

		[ApplicationSetting]
		public string LastAccessFileName
		{
			// Falls back to the stored last access file when nothing has been opened in this
			// session.
			get { var path = CurrentFile ?? _last_access_file; return path == null ? null : Files.ExeFile.Directory.GetRelativePath(path); }
			set { if (value == null) return; _last_access_file = Files.ExeFile.Directory.GetRelativeFile(value); }
		}
		private FileInfo _last_access_file;

		public FileInfo LastAccessFile { get { var file = _current.Value ?? _last_access_file; return file; } }

		protected MenuSetWithData(PageInfo page) : base(page)
		{
			// CreateBinders runs from this base constructor, before the derived constructor body,
			// so it must not depend on fields the subclass sets there.
			var binders = CreateBinders();
			Checker.ArgumentNotNull(binders);
			_file_types = binders.Where().ToArrayCast<IOBinder>().ToReadOnlyVector();
		}

		public bool Open(object arg)
		{
			// The argument is tried first as a path, then as a FileInfo, and after that against
			// the sentinel strings.
			if (OpenFile(arg as string, true) || OpenFile(arg as FileInfo, true)) return true;
			if (arg is string && arg.ToString() == ExpectNewPage) return true;
			if (arg is string && arg.ToString() == ExpectFileOpen) return OpenCore();
			if (arg is string && arg.ToString() == ExpectLastFileOpen && LastAccessFile != null) return OpenFile(LastAccessFile, true);
			// Any other non-null argument goes to the first binder whose SetData accepts it; the
			// method still returns false in that case.
			if (arg != null) foreach (var type in FileTypes) if (type.SetData(arg)) break;
			return false;
		}

		public bool OpenFile(string filePath, bool checkType = false)
		{
			if (filePath == null) return false;
			if (!File.Exists(filePath)) return false;
			var result = OpenFile(filePath.ToFile(), checkType);
			return result;
		}

		public bool OpenFile(FileInfo file, bool checkType = false)
		{
			var pair = MakeFilePair(file, checkType);
			var result = OpenCore(pair);
			return result;
		}

		private bool OpenCore()
		{
			var pair = FileTypes.GetFile(FileOpenOptions.Select, CurrentFile, @"Select Open File " + ToString(), CurrentFileType);
			var result = OpenCore(pair);
			return result;
		}
		private bool OpenCore(KeyValuePair<IOBinder, FileInfo> pair)
		{
			// A default pair, which is what MakeFilePair and a cancelled dialog give, fails here
			// without calling any binder.
			if (pair.Key == null || pair.Value == null) return false;
			try
			{
				var result = pair.Key.LoadAndSet(pair.Value);
				if (!result) return false;
				// The current pair changes only after a successful load, so a failed open keeps
				// the previous file.
				_current = pair;
				PageInfo.Title = pair.Value.Name;
				PageInfo.CheckClose.Value = false;
				return true;
			}
			catch (Exception ex) { ex.Inform(); }
			// An exception is reported through Inform and ends up as false, the same result as a
			// failed load.
			return false;
		}

		private KeyValuePair<IOBinder, FileInfo> MakeFilePair(FileInfo file, bool checkType)
		{
			if (file == null || !file.Exists) return default(KeyValuePair<IOBinder, FileInfo>);
			var type = CurrentFileType;
			// When checkType is set or no type is current, the current type is searched first,
			// then the other binders, for one that lists the file's extension. If none matches,
			// the current type is used, or else the first binder. Example: the current type lists
			// ".txt" and the file is "a.csv"; a binder that lists ".csv" is chosen.
			if (checkType || type == null) type = FileTypes.ConcatInFirst(type).Where().Where(type2 => type2.Base.Extensions.Contains(file.Extension)).FirstOrDefault(type ?? FileTypes.FirstOrDefault());
			if (type == null) return default(KeyValuePair<IOBinder, FileInfo>);
			var pair = file.Cache().WithKey(type);
			return pair;
		}

		protected virtual FileOpenOptions SaveOption { get { return FileOpenOptions.SaveDefault; } }

		public bool Save(FileInfo file, bool checkType = false)
		{
			var pair = MakeFilePair(file, checkType);
			var result = SaveCore(pair);
			return result;
		}
		private bool SaveCore(KeyValuePair<IOBinder, FileInfo> pair)
		{
			if (pair.Key == null || pair.Value == null) return false;
			try
			{
				pair.Key.SaveData(pair.Value, SaveOption);
				_current = pair;
				PageInfo.Title = pair.Value.Name;
				PageInfo.CheckClose.Value = false;
				return true;
			}
			catch (Exception ex) { ex.Inform(); }
			return false;
		}

		[MenuStripItem(2, indexFile, Shortcut = Keys.O | Keys.Control)]
		public virtual void Open()
		{
			OpenCore();
		}

		[MenuStripItem(3, indexFile, Shortcut = Keys.S | Keys.Control)]
		public virtual void Save()
		{
			// If there is no current pair, or the save fails or throws, the user is asked for a
			// file through SaveAs.
			if (SaveCore(_current)) return;
			SaveAs();
		}

		[MenuStripItem(4, indexFile)]
		public virtual void SaveAs()
		{
			// The Save flag is combined with SaveOption, so subclass save options also apply to
			// the dialog.
			var pair = FileTypes.GetFile(FileOpenOptions.Save | SaveOption, CurrentFile, @"Select Save File " + ToString(), CurrentFileType);
			SaveCore(pair);
		}
	}
}
