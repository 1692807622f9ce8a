/*
 * Holds shared sets of line-break, whitespace, quote and file-path characters. It also adds a
 * string extension that strips disallowed characters from a path. The extension first marks every
 * disallowed character as '?' in a pooled StringBuilder, then replaces all '?' with the
 * replacement in one pass, so a '?' already in the input is replaced too.
 */
using System;
using System.ComponentModel;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Text
{
	public static partial class Chars
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals (Object objA, Object objB)
		{
			return Object.Equals (objA, objB);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool ReferenceEquals (Object objA, Object objB)
		{
			return Object.ReferenceEquals (objA, objB);
		}

		public const string NewLine = "\r\n";
		public static readonly ReadOnlyVector<string> LineSeparators = new ReadOnlyVector<string> (TypeInference.Array (NewLine, "\r", "\n"));
		public static readonly ReadOnlyVector<string> Spaces = new ReadOnlyVector<string> (TypeInference.Array (" ", "\t", NewLine, "\r", "\n"));
		public static readonly ReadOnlyVector<string> ValueCatchers = new ReadOnlyVector<string> (TypeInference.Array ("\"", "'"));

		// path
		public static readonly ReadOnlyVector<string> FilePathDirectorySeparators = TypeInference.Array ("\\", "/").ToReadOnlyVector ();
		public static readonly ReadOnlyVector<char> FilePathDirectorySeparatorChars = FilePathDirectorySeparators.ToSingleString ().ToCharArray ().ToReadOnlyVector ();

		public static readonly ReadOnlyVector<char> FilePathInvalidChars = TypeInference.Array ('?', '"', '<', '>', '|', '\t').ToReadOnlyVector ();
		public static readonly ReadOnlyVector<char> FileKindInvalidChars = "|;".ToCharArray ().ToReadOnlyVector ();

		/// <summary>
		/// The flags choose what survives: any keeps '*', drive keeps ':', and dir keeps the
		/// separators. With the defaults, "C:\a*b?" becomes "C\ab".
		/// </summary>
		public static string ToFileSystemValidChars (this string fileSystemPath, bool any = false, bool drive = false, bool dir = true, string replacement = "")
		{
			var builder = StaticStringBuilder.Take ().Append (fileSystemPath);

			for (int i = 0; i < fileSystemPath.Length; ++i)
			{
				if (char.IsControl (fileSystemPath[i]))
				{
					builder = builder.Replace (fileSystemPath[i], '?');
				}
			}

			foreach (var c in FilePathInvalidChars)
			{
				builder = builder.Replace (c, '?');
			}
			if (!any)
			{
				builder = builder.Replace ('*', '?');
			}
			if (!drive)
			{
				builder = builder.Replace (':', '?');
			}
			if (!dir)
			{
				foreach (var s in FilePathDirectorySeparators)
				{
					// Each separator string holds exactly one character, so s[0] is that
					// character.
					builder = builder.Replace (s[0], '?');
				}
			}

			// A null replacement acts as empty. ReturnString hands the builder back to the shared
			// pool after reading the result.
			return builder.Replace ("?", replacement ?? "").ReturnString ();
		}
	}
}
