/*
 * Holds a command line as a list of non-empty tokens, where the first is the main command and the
 * rest are arguments. Tokens come from given text or the process command line, split into lines
 * and then into separated values. They can be expanded from an .inf file and are followed by
 * tokens from an initializer file. Lookup helpers scan the arguments for a switch and the values
 * around it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using PelsaVan.Text;

namespace PelsaVan.IO
{
	[Serializable]
	public struct TextCommandSet : IEnumerable<string>
	{
		readonly IList<string> _commands;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new static bool Equals(object objA, object objB) => Object.Equals(objA, objB);

		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals(object objA, object objB) => Object.ReferenceEquals(objA, objB);
		
		/// <summary>
		/// Null and empty tokens are dropped; if none remain the list stays null, which makes
		/// IsValid false and every index return an empty string.
		/// </summary>
		internal TextCommandSet(IEnumerable<string> commands)
		{
			if (commands == null)
			{
				_commands = null;
				return;
			}
			_commands = commands.Where(item => item != null && item.Length > 0).ToArray();
			if (_commands.Count == 0)
				_commands = null;
		}

		public string this[int index]
			=> _commands == null || _commands.Count <= index || index < 0 ?
				"" : _commands[index];

		public string MainCommand
			=> this[0];

		public string FirstArgument
			=> this[1];

		public bool IsValid
			=> _commands != null;

		/// <summary>
		/// Counts every stored token, the main command included.
		/// </summary>
		public int ArgumentsCount
			=> _commands != null ? _commands.Count : 0;

		public IEnumerable<string> Arguments
			=> this.Skip(1);
		
		public IEnumerator<string> GetEnumerator() => (_commands ?? _commands.ToEmpty()).GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		public override string ToString() => NumberFormatOptions.ToStringValid(IsValid, _commands);

		/// <summary>
		/// 起動時の実行引数と初期設定ファイルを使用して、実行命令を構成します。
		/// </summary>
		/// <param name="commandsText">対象とする文字列です。既定値は起動時の実行引数です。</param>
		/// <param name="format">書式です。既定値は<see cref="XsvFormat.SsvMultiLine"/>です。</param>
		/// <param name="subName">初期設定ファイルの特定に用いる補助名です。</param>
		/// <param name="encoding">ファイルの読み込みに使用するエンコードです。既定値はnullで、自動判定の場合です。</param>
		/// <returns>起動命令。無効な場合はサイズ0のシーケンスのラップです。</returns>
		public static TextCommandSet FromArguments(string commandsText = null, XsvFormat? format = null, string subName = null, Encoding encoding = null)
		{
			var validFormat = format ?? XsvFormat.SsvMultiLine;
			var linesCommands =
				Enumerable2.SelectMany<string>(
					(commandsText ?? Environment.CommandLine)
						.SplitToLines()
						.ToSeparatedValues(validFormat))
					.Where(arg => arg != null && arg.Length > 0);
			// With two or more tokens, the second is tried as a path relative to the executable's
			// directory. An existing file whose extension equals ".inf" (an ordinal,
			// case-sensitive comparison) supplies its tokens in place of the first two, followed
			// by the remaining ones and combined with its full name.
			if (linesCommands.Count() >= 2)
			{
				var fileCursol = Files.ExeFile.Directory.GetRelativeFile(linesCommands.Skip(1).First());
				if (fileCursol.Exists && fileCursol.Extension == ".inf")//infファイルを通常引数として扱うファイル
					linesCommands = FromFile(fileCursol, validFormat, encoding)
										.Concat(linesCommands.Skip(2))
										.ConcatInFirst(new[] {fileCursol.FullName});
			}
			// Initializer-file tokens are appended at the end in both branches; a missing file
			// adds nothing.
			linesCommands = linesCommands.Concat(FromFile(Files.InitializerFile(subName), validFormat, encoding));
			return new TextCommandSet(linesCommands);
		}

		public static TextCommandSet FromFile(FileInfo file, XsvFormat? format = null, string subName = null, Encoding encoding = null)
		{
			var commandFile = file ?? Files.InitializerFile(subName);
			TextCommandSet set;
			return set = new TextCommandSet(FromFile(commandFile, format ?? XsvFormat.SsvMultiLine, encoding));
		}

		/// <summary>
		/// When a line contains //, only the part before it is split into tokens.
		/// </summary>
		static IEnumerable<string> FromFile(FileInfo file, XsvFormat validFormat, Encoding encoding)
			=> file.Exists ?
				Enumerable2.SelectMany<string>(
					Files.Text(encoding: encoding).Load(file)
						.Select(line => line.IfExists("//", r => line.Substring(0, r.Start)))
							.ToSeparatedValues(validFormat)) :
				Enumerable.Empty<string>();

		/// <summary>起動命令を基に、<paramref name="argumentText"/>に続く最初の引数を返します。</summary>
		/// <param name="argumentText">検索対象の引数です。</param>
		/// <param name="argumentHeadder">取得を打ち切る引数の開始文字列です。<paramref name="argumentHeadder"/>がnullの場合は打ち切りません。</param>
		/// <returns>該当する引数。無い場合はnullです。</returns>
		public string ArgumentModification(string argumentText, string argumentHeadder = null)
			=> ArgumentModifications(argumentText, argumentHeadder).FirstOrDefault();

		/// <summary>
		/// Skips arguments up to one equal to argumentText, drops that match, then yields until an
		/// argument starts with argumentHeadder. For arguments -o a b -v with -o and -, it yields a
		/// and b; an absent switch yields nothing.
		/// </summary>
		public IEnumerable<string> ArgumentModifications(string argumentText, string argumentHeadder = null)
		{
			Checker.ArgumentNotNull(argumentText);
			bool first = true;
			foreach (var item in this.Arguments.SkipWhile(s => s != argumentText))
			{
				if (first)
					first = false;
				else if (argumentHeadder != null && item.StartsWith(argumentHeadder))
					break;
				else
					yield return item;
			}
		}

		/// <summary>
		/// Yields arguments that neither start with argumentHeadder nor directly follow one that
		/// does. For -a x y -b z with -, only y is yielded.
		/// </summary>
		public IEnumerable<string> SimpleModifications(string argumentHeadder)
		{
			Checker.ArgumentNotNull(argumentHeadder);
			bool first = false;
			foreach (var item in this.Arguments)
			{
				if (item.StartsWith(argumentHeadder))
					first = true;
				else if (first)
					first = false;
				else
					yield return item;
			}
		}
	}
}
