/*
 * Wraps one file together with an editable text that names it. DirectoryLevel decides how many
 * directory names the text carries, and WithExtension decides whether it ends in the extension.
 * Changing either setting rewrites the current text from the old setting to the new one through
 * EditDirectories and EditExtension, so the name the user typed is kept. Target turns the text
 * back into a level -1 path with extension, and FileRename or FileCopy act on that path, then
 * point the object at the new file and rebuild the text from Original. Size, dates and Shell
 * detail columns are read from the same file for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelsaVan;
using PelsaVan.Text;
using static PelsaVan.ComponentModel.PelsaVanCore;
using Shell32;
using PelsaVan.Windows.Forms;
using System.Windows.Forms;
using PelsaVan.IO;
using System.IO;

namespace PelsaVan.Orca
{
	class FileInfoText : NonElement
	{
		private FileInfo _info;

		private string _text;

		public string Text
		{
			get
			{
				return _text;
			}
			set
			{
				// A null value keeps the current text but still passes it through the character
				// filter, whose flags depend on whether the current directory level is negative or
				// nonzero.
				_text = (value ?? _text).ToFileSystemValidChars(false, _dir_level<0, _dir_level!=0);
			}
		}

		private bool _ext = true;

		public FileInfoText(FileInfo info)
		{
			Checker.ArgumentNotNull(info, 1);

			_info = info;
			// The level starts at 0 and the extension setting at true, which matches a text that
			// is just the file name.
			_text = _info.Name;
		}

		public string Original
		{
			get
			{
				// Separators are first made "/" to get the level -1 form, the full path from the
				// root, which is then cut to the current level and extension setting.
				string path = _info.FullName.ReplaceByRegexWithoutTags(@"[\\/]+", "/");
				path = EditDirectories(_info, path, -1, _dir_level);
				path = EditExtension(_info, path, true, _ext);

				return path;
			}
		}

		public FileInfo File
		{
			get
			{
				return _info;
			}
		}

		private int _dir_level;

		/// <summary>
		/// ディレクトリ レベルが上がると、親ディレクトリを入らない事を表している。
		/// </summary>
		/// <example>
		/// Level -2:	parent-directory-name/directory-name/file-name.ext
		/// Level -1:	directory-name/file-name.ext
		/// Level  1:	directory-name/file-name.ext
		/// Level  2:	file-name.ext
		/// </example>
		public int DirectoryLevel
		{
			get
			{
				return _dir_level;
			}
			set
			{
				// The text is converted before the field changes because EditDirectories needs
				// both the old and the new level; assigning the same level leaves the text as it
				// is.
				_text = EditDirectories(_info, _text, _dir_level, value);
				_dir_level = value;
			}
		}

		/// <summary>
		/// 拡張子名を考慮して編集しているとき、拡張子名を含めるかどうかを取得／設定します。
		/// </summary>
		public bool WithExtension
		{
			get
			{
				return _ext;
			}
			set
			{
				// The old flag is the source setting: switching to false strips the extension only
				// if the text still ends with it, and switching to true appends it.
				_text = EditExtension(_info, _text, _ext, value);
				_ext = value;
			}
		}

		/// <summary>
		/// 現在の設定のファイルのパスを求めます。
		/// </summary>
		/// <returns>このテキストとディレクトリ レベルから求めたファイルのパス</returns>
		/// <example>
		/// テキスト	fav
		/// ファイル	./chrome/icons/default/wic8.ico
		/// レベル	-1
		/// 拡張名含む	true
		/// 
		/// 戻り値		./chrome/icons/default/fav.ico
		/// </example>
		public FileInfo Target()
		{
			string text = _text;
			// The text is brought to level -1, where EditDirectories prefixes the root when the
			// text has no ':', and the extension is appended when the setting is off, giving a
			// full path for ToFile.
			text = EditDirectories(_info, text, _dir_level, -1, _dir_level);
			text = EditExtension(_info, text, _ext, true);

			FileInfo ret = text.ToFile();

			return ret;
		}

		#region for editing text

		private static string EditExtension(FileInfo info, string path, bool argWithExt, bool resultWithExt)
		{
			if(argWithExt && !resultWithExt)
			{
				if(path.EndsWith(info.Extension))
				{
					path = path.Substring(0, path.Length - info.Extension.Length);
				}
			} else if(!argWithExt)
			{
				if(resultWithExt)
				{
					path += info.Extension;
				}
			}

			return path;
		}

		/// <summary>
		/// Negative levels count from the root side, with -1 meaning the full path, and a
		/// non-negative level n keeps n directory names before the file name. Leading segments are
		/// dropped by EditDirDeleteSub, and names from the file's real parent directories are
		/// prepended by EditDirAddParent. Example: "C:/a/b/f.ext" going from -1 to -2 drops one
		/// leading segment and gives "a/b/f.ext".
		/// </summary>
		private static string EditDirectories(FileInfo info, string path, int argLevel, int resultLevel, int pathLevel = 0)
		{
			if(argLevel==resultLevel)
			{
				return path;
			}

			// Colons split too, so a drive such as "C:" becomes the plain segment "C".
			string[] divided = path.SplitByRegex(@"[\\/:]+").ToArray();

			if(argLevel<0)
			{
				if(resultLevel<argLevel)
					path = EditDirDeleteSub(divided, argLevel - resultLevel);
				else if(resultLevel<0)
				{
					DirectoryInfo[] dirs = info.Directory.GetParentDirectories().ToArray();
					path = EditDirAddParent(divided, argLevel, dirs, resultLevel - argLevel, -resultLevel - 1);
				}
				else
				{
					DirectoryInfo[] upDirs = info.Directory.GetParentDirectories().ToArray();
					// upDirs.Length + argLevel + 1 is the non-negative level equal to the current
					// negative one. A smaller target drops leading segments but keeps resultLevel
					// directory names, and a larger one prepends more parents.
					if(resultLevel<upDirs.Length + argLevel + 1)
						path = EditDirDeleteSub(divided, upDirs.Length + argLevel + 1 - resultLevel, resultLevel);
					else
						path = EditDirAddParent(divided, argLevel, upDirs, resultLevel - (upDirs.Length + argLevel + 1));
				}
			} else if(argLevel<=resultLevel)
			{
				DirectoryInfo[] dirs = info.Directory.GetParentDirectories().ToArray();
				path = EditDirAddParent(divided, argLevel, dirs, resultLevel - argLevel);
			} else
			{
				if(0<=resultLevel)
					path = EditDirDeleteSub(divided, argLevel - resultLevel, resultLevel);
				else
				{
					DirectoryInfo[] upDirs = info.Directory.GetParentDirectories().ToArray();
					// This is the same mapping in reverse: the negative target is turned into its
					// non-negative equal and compared with argLevel to choose between prepending
					// parents and dropping segments.
					if(argLevel<=upDirs.Length + resultLevel + 1)
						path = EditDirAddParent(divided, argLevel, upDirs, upDirs.Length + resultLevel + 1 - argLevel, -resultLevel - 1);
					else
						path = EditDirDeleteSub(divided, argLevel - (upDirs.Length + resultLevel + 1));
				}
			}

			// Level 0 text is only the name, so it is filtered with every flag off. At level -1
			// the root is put back because splitting removed the colon; for example, root "C:\"
			// becomes the prefix "C:/".
			if(resultLevel==0)
			{
				path = path.ToFileSystemValidChars(false, false, false);
			} else if(resultLevel==-1 && !path.Contains(":"))
			{
				path = info.Directory.Root.Name.Replace("\\", "/") + path;
			}
			return path;
		}

		private static string EditDirDeleteSub(string[] divided, int level, int remain=0)
		{
			// Skips up to level leading segments but always keeps the last remain + 1. For
			// example, [C, a, b, f.ext] with level 1 gives "a/b/f.ext", and with level 9 and
			// remain 1 it gives "b/f.ext".
			string s = divided.SkipWhile(
				(_, i) => i<level && i<divided.Length - 1 - remain
			).ToSingleString("/");
			return s;
		}
		private static string EditDirAddParent(string[] divided, int argLevel, DirectoryInfo[] dirs, int level, int cutMust = 1)
		{
			// The segments are reversed, a slice of dirs is appended, and the whole is reversed
			// back, so those names are prepended. The slice skips argLevel entries, or the current
			// directory count when argLevel is negative. It then drops cutMust entries from its
			// end and keeps at most level names, with backslashes removed.
			string s = divided.AsEnumerable().Reverse().Concat(
				from _i in dirs.Skip(argLevel >= 0 ? argLevel : (divided.Length - 1)).Reverse().Skip(cutMust).Reverse().Take(level)
				select _i.Name.Replace("\\", "")
			).Reverse().ToSingleString("/");
			return s;
		}

		#endregion

		#region for file operation

		public bool? FileRename(bool deleteEmptyDirectorie = false)
		{
			if(!_info.Exists) return null;

			// ファイルパスを求める。
			FileInfo moveTarget = Target();

			// 求められなかったらキャンセル。
			if(null==moveTarget) return null;

			// ファイルパスが変わらなかったら成功。
			if(_info.PathEquals(moveTarget)) return true;

			bool ret = true;

			try
			{
				FileInfo moveTo = moveTarget;
				// While the target exists, a counter starting at 2 is inserted through ChangeName
				// until a free path is found. Any numbered result makes the method return false
				// even though the move succeeds, and reaching the file's own path returns false
				// without moving.
				for(var i=2;moveTo.Exists;i++)
				{
					moveTo = moveTarget.ChangeName((name, ext) => name + i + ext);
					ret = false;
					if(_info.PathEquals(moveTo)) return ret;
				}

				DirectoryInfo preDir = _info.Directory;

				// The destination folder is created first because MoveTo fails when it is missing.
				moveTo.Directory.CreateDirectory();

				_info.MoveTo(moveTo.FullName);

				// Replaced so later edits start from the new location, and the text then names the
				// file where it now is.
				_info = new FileInfo(moveTo.FullName);
				_text = Original;

				// The old folder is removed only when the flag is set and it holds no files and no
				// subfolders; Delete(false) does not recurse.
				if( deleteEmptyDirectorie &&
					preDir.GetFiles().Length + preDir.GetDirectories().Length == 0
				)
				{
					preDir.Delete(false);
				}
			} catch(Exception e)
			{
				// Errors are written out, and false tells the caller the rename failed.
				Console.WriteLine(e.Message);
				ret = false;
			}

			return ret;
		}

		public bool? FileCopy()
		{
			if(!_info.Exists) return null;

			// ファイルパスを求める。
			FileInfo copyTarget = Target();

			// 求められなかったらキャンセル。
			if(null==copyTarget) return null;

			// ファイルパスが変わらなかったら成功。
			if(_info.PathEquals(copyTarget)) return true;

			// コピー先が存在していたら失敗。
			if(copyTarget.Exists) return false;

			try
			{
				copyTarget.Directory.CreateDirectory();

				_info.CopyTo(copyTarget.FullName);

				// After copying, this object refers to the copy, not the source, and its text is
				// rebuilt for the copy.
				_info = new FileInfo(copyTarget.FullName);
				_text = Original;
			} catch(Exception e)
			{
				Console.WriteLine(e.Message);
				return false;
			}

			return true;
		}

		#endregion


		/// <summary>
		/// A single Shell automation object is shared by all instances for reading detail columns.
		/// </summary>
		private static readonly Shell32.Shell __shell = new Shell32.Shell();

		public string GetUpdateDate()
		{
			string ret = _info.LastWriteTime.ToShortDateString();

			return ret;
		}
		public string GetUpdateTime()
		{
			string ret = _info.LastWriteTime.ToShortTimeString();

			return ret;
		}
		public string GetSize()
		{
			// Example: 1536 bytes is not under 512 but is under 524288, so 1536 / 1024 = 1.5
			// prints as "1.5KB".
			long byteLength = _info.Length;

			// Sizes under 512 bytes print as a plain count; each unit above starts at 0.5 of
			// itself (512 of the unit below), so no size prints as 0.0.
			if(byteLength<512)
				return byteLength.ToString() + "byte";
			else if(byteLength<512 * 1024)
				return (byteLength / 1024f)
					.ToString("F1") + "KB";
			else if(byteLength<512 * 1024 * 1024)
				return (byteLength / (1024f * 1024))
					.ToString("F1") + "MB";
			else if(byteLength<512L * 1024 * 1024 * 1024)
				return (byteLength / (1024f * 1024 * 1024))
					.ToString("F1") + "GB";
			else if(byteLength<512L * 1024 * 1024 * 1024 * 1024)
				return (byteLength / (1024f * 1024 * 1024 * 1024))
					.ToString("F1") + "TB";
			else
				return (byteLength / (1024f * 1024 * 1024 * 1024 * 1024))
					.ToString("F1") + "PB";
		}
		#region Mp3
		/// <summary>
		/// Column numbers passed straight to the Shell's GetDetailsOf; the sequence has gaps.
		/// </summary>
		public enum FileTagIndex
		{
			LineName	= 0,
			FileSize	= 1,
			FileKind	= 2,
			Update		= 3,
			Create		= 4,
			Access		= 5,
			Attribute	= 6,
			FileType	= 9,
			Owner		= 10,
			FileType2	= 11,
			AlbumArtist	= 13,
			Album		= 14,
			Year		= 15,
			Genre		= 16,
			Commander	= 17,
			Evaluation	= 19,
			Artist		= 20,
			Title		= 21,
			Comment		= 24,
			No			= 26,
			TuneLength	= 27,
			TuneWidth	= 28,
			Protect		= 29,
		}
		public string GetMP3Tag(FileTagIndex index)
		{
			// Only GetDetailsOf sits inside the try, and a null value or a thrown error both give
			// an empty string.
			Folder folder = __shell.NameSpace(_info.Directory.FullName);
			FolderItem item = folder.ParseName(_info.Name);
			try
			{
				string ret = folder.GetDetailsOf(item, (int)index);

				return ret ?? "";
			} catch(Exception)
			{
			}
			return "";
		}
		#endregion

		/// <summary>
		/// The object shows its current text wherever it is turned into a string.
		/// </summary>
		public override string ToString()
		{
			return Text;
		}
	}
}
