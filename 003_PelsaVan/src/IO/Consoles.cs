/*
 * Gathers the static console plumbing: the Null, Original and Default IConsole instances, the
 * error writers, output-mode switching through ChangeOut and SetToConsole, line-reading loops with
 * a small command prompt, and beep music. Default is one shared window console. Its Out and In are
 * overwritten, never the object itself, so references to Default stay valid. __default_table
 * caches a TableWriter for Default.Out, and both the Default setter and SetToConsole clear it.
 * Initialize installs the assertion dialog, enlarges the console and picks an output mode, in that
 * order. The music methods build scales from the sorted Octave table and replay seeded random
 * melodies through Console.Beep.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.IO.Compression;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using PelsaVan;
using PelsaVan.IO;
using PelsaVan.Text;
using PelsaVan.Reflection;
using PelsaVan.Collections.Generic;
using DialogResult = System.Windows.Forms.DialogResult;

namespace PelsaVan.IO
{
	/// <summary>
	/// <see cref="IConsole"/> を既定に設定したり生成する操作を参照します。
	/// </summary>
	public static class Consoles
	{
		/// <summary>
		/// Guards the Error and ErrorInternal setters so that concurrent assignments are
		/// serialized.
		/// </summary>
		internal static readonly object __lock_key = new object();
		private static readonly IConsole __null = new ConsoleReadOnly(TextWriter.Null, TextReader.Null);
		/// <summary>
		/// Writes through TextWriterOriginal.Single and reads from the process's Console.In; the
		/// static constructor makes this writer Console.Out.
		/// </summary>
		private static readonly IConsole __original = new ConsoleReadOnly(TextWriterOriginal.Single, Console.In);
		/// <summary>
		/// Never reassigned. Setting Default copies a value's Out and In into this object instead.
		/// </summary>
		internal static readonly PelsaVan.Windows.Forms.IConsoleWindow __default = new PelsaVan.Windows.Forms.BaseWindowConsole();
		private static TextWriter __internal_error = TextWriter.Null;
		/// <summary>
		/// Cached TableWriter over Default.Out. It is built lazily by ToTableWriter and reset to
		/// null by the Default setter and SetToConsole.
		/// </summary>
		private static TableWriter __default_table = null;
		private static bool __continue = true;
		/// <summary>
		/// Reseeded by BeepMusicFull, so every later seed drawn from it is reproducible from the
		/// printed music number.
		/// </summary>
		private static Random __rand = new Random();
		/// <summary>
		/// Equals 2^(1/12), the frequency ratio of one equal-tempered semitone; Change multiplies
		/// or divides by it once per semitone.
		/// </summary>
		private static readonly double __sharp = Math.Exp(Math.Log(2) / 12);
		/// <summary>
		/// Every Octave member sorted by ascending value, so Silent (0) is at index 0 and higher
		/// indices are higher pitches.
		/// </summary>
		private static readonly ReadOnlyVector<Octave> __octave_list;

		/// <summary>
		/// <paramref name="objA"/> が <paramref name="objB"/> と等しいかどうかを表す値を返します。
		/// 参照を比較対象とする場合は、代わりに <see cref="ReferenceEquals"/> を利用します。
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }
		/// <summary>
		/// 指定したオブジェクト インスタンスが同一のインスタンスであるかどうかを判断します。
		/// <see cref="object.ReferenceEquals"/> と同じです。
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

		#region ctor

		static Consoles()
		{
			// Sorts by the long value rather than declaration order, so index arithmetic in
			// GetScale and BeepMusic follows pitch.
			__octave_list = TypeInference.ToReadOnlyVector(typeof(Octave).GetEnumValues().Cast<Octave>().OrderBy(o => (long)o).ToArray());
			Error = TextWriters.ErrorInformer(TextWriterOptions.CompoundConsoleErrorInformer, new TextWriter[0]);
			// Routes Console.Out through the original writer, so plain Console.Write calls reach
			// the same output as Original.Out.
			Console.SetOut(__original.Out);
		}
		/// <summary>
		/// <see cref="IConsole"/> を規定値として操作します。
		/// アサートや実装されていない処理を行うと、ウィンドウの表示となります。
		/// </summary>
		public static void Initialize()
		{
			// Each call adds another AssertFault handler, so calling Initialize twice makes a
			// failed assertion show two dialogs.
			SetAssertion();
			SetSize();
			// Passing options skips the interactive prompt in ChangeOut. With valueLength 10 and a
			// one-character separator, the buffer width becomes (10 + 1) * 16 = 176.
			ChangeOut(TextWriterOptions.CompoundConsoleExpandMatrix, 10, TextAlignment.RightExpand + 1, " ");
		}
		/// <summary>
		/// コンソールのサイズを最大限まで変更します。
		/// </summary>
		public static void SetSize()
		{
			try
			{
				// The buffer width is set before the window width because a console window may not
				// be wider than its buffer.
				Console.BufferWidth = 200;
				Console.WindowWidth = 200;
				Console.BufferHeight = 1024;
			}
			catch(Exception e_)
			{
				// Any failure, such as having no console or exceeding the largest window size, is
				// only reported, so startup continues with the old size.
				Checker.Inform(e_);
			}
		}
		/// <summary>
		/// アサートを規定値で設定します。
		/// </summary>
		public static void SetAssertion()
		{
			// Maps the dialog choice to a string result: Abort gives "ABORT", Retry gives "RETRY",
			// and Ignore or closing the box gives null.
			Assert.AssertFault += (m, t) =>
			{
				var ret = MessageBox.Show(m, t, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
				switch(ret)
				{
					case DialogResult.Abort: return "ABORT";
					case DialogResult.Retry: return "RETRY";
				}
				return null;
			};
		}
		#endregion

		#region Consoles Static

		/// <summary>
		/// null の IConsole インスタンスを返します。
		/// </summary>
		public static IConsole Null
		{
			get { return __null; }
		}
		/// <summary>
		/// この起動に置ける最初の IConsole インスタンスを返します。
		/// </summary>
		public static IConsole Original
		{
			get { return __original; }
		}
		/// <summary>
		/// 規定となる IConsole インスタンスを取得または設定します。
		/// </summary>
		public static IConsole Default
		{
			get { return __default; }
			// A null value is ignored. Clearing __default_table makes the next ToTableWriter call
			// build a writer over the new Out.
			set { if(value != null) { __default.Out = value.Out; __default.In = value.In; __default_table = null; } }
		}
		/// <summary>
		/// 最初の Out に設定された TextEditor インスタンスを返します。
		/// </summary>
		public static PelsaVan.Windows.Forms.TextEditor OriginalObserver
		{
			get { return TextWriterOriginal.Single.Editor; }
		}
		/// <summary>
		/// 最初の Out に設定された TextEditor インスタンスのイベントを初期化します。
		/// </summary>
		public static void OriginalObserverReset()
		{
			TextWriterOriginal.Single.Editor.ResetEvent();
		}
		/// <summary>
		/// 現在の Error ストリームである TextWriter を取得または設定します。
		/// </summary>
		public static TextWriter Error
		{
			get { return Console.Error; }
			// Null is ignored, so Console.Error always keeps a writer.
			set { if(value != null) lock(__lock_key) Console.SetError(value); }
		}
		/// <summary>
		/// エラー ストリームとして機能する TextWriter を取得または設定します。
		/// </summary>
		public static TextWriter ErrorInternal
		{
			get { return __internal_error; }
			set { if(value != null) lock(__lock_key) __internal_error = value ?? TextWriter.Null; }
		}
		/// <summary>
		/// 戻り値をチェックする処理を行う実装を続けるかどうかを表す値を取得または設定します。
		/// </summary>
		public static bool Continue
		{
			get { return __continue; }
			// Complete can only clear this flag; assigning here is the only way to set it back to
			// true.
			set { __continue = value; }
		}
		/// <summary>
		/// コンソールに完了を報告します。
		/// </summary>
		/// <param name="text">本文を指定します。</param>
		/// <param name="continue">処理を続けるかどうかを指定します。null の場合は変更しません。</param>
		public static void Complete(string text = null, bool? @continue = null, bool stop = false, bool music = true)
		{
			// Keeps the message visible for a while. After the tune plays it waits 3000 ms; with
			// music off it waits 8000 ms instead. With stop set, it waits for an input line rather
			// than sleeping.
			Console.Write("COMPLETE " + (text ?? "") + " ");
			int delay = 3000;
			if(music) BeepMusicFull(-1, 0.3, false);
			else delay = 8000;
			if(stop) Console.ReadLine();
			else System.Threading.Thread.Sleep(delay);
			Console.WriteLine("!\n\n");
			// The flag is ANDed, so passing false clears it permanently and passing true leaves it
			// as it was.
			if(@continue != null) __continue &= @continue.Value;
		}
		#endregion

		#region Static Method

		/// <summary>
		/// <see cref="IEnumerable{String}"/> で返される 1 文字ずつの文字列を、書式付きデータを表す文字列に書き込み、行末に行終端記号を追加します。
		/// </summary>
		public static void WriteLines(this TextWriter writer, IEnumerable<string> lines)
		{
			// A null sequence writes nothing, and neither does an empty one; no blank line is
			// added.
			if(lines == null) return;
			foreach(var item in lines) writer.WriteLine(item);
		}
		/// <summary>
		/// <see cref="IEnumerable{String}"/> で返され、オブジェクトの 1 文字ずつの文字列の表現を、書式付きデータを表す文字列に書き込みます。
		/// </summary>
		public static void WriteValues(this TextWriter writer, IEnumerable<string> values)
		{
			if(values == null) return;
			foreach(var item in values) writer.Write(item);
		}
		/// <summary>
		/// Default の SetToConsole で指定したデフォルトのコンソール出力バッファに対する <see cref="TableWriter"/> インスタンスを返します。
		/// </summary>
		public static TableWriter TableWriter { get { return Default.Out.ToTableWriter(); } }
		/// <summary>
		/// 指定したコンソール出力バッファに対する <see cref="TableWriter"/> インスタンスを返します。
		/// </summary>
		public static TableWriter ToTableWriter(this TextWriter writer, TextWriterOptions? options = null, int valueLength = -1, TextAlignment? alignment = null, string separator = null, NumberFormat intFormat = null, NumberFormat realFormat = null, MatrixFormat matrixFormat = default(MatrixFormat), XsvFormat? xsvFormat = null)
		{
			Checker.ArgumentNotNull(writer);
			// Only the default output with no explicit options uses the cache. Once the cached
			// writer exists, later calls' other arguments are not applied to it.
			if(options == null && object.ReferenceEquals(writer, Default.Out))
				return __default_table ?? (__default_table = TextWriters.TableWriter(TextWriterOptions.JoinedOther, valueLength, alignment, separator, intFormat, realFormat, matrixFormat, xsvFormat, writer));
			// Starts from the given options or CompoundConsoleTable, clears FlushToBuffer and adds
			// JoinedOther. The bitwise AND binds before the OR.
			var implementedConsoleMode = (options ?? TextWriterOptions.CompoundConsoleTable) & ~TextWriterOptions.FlushToBuffer | TextWriterOptions.JoinedOther;
			var ret = TextWriters.TableWriter(implementedConsoleMode, valueLength, alignment, separator, intFormat, realFormat, matrixFormat, xsvFormat, writer);
			return ret;
		}
		/// <summary>
		/// デフォルトのコンソール出力バッファを優先した形で使用する出力パターンを設定します。
		/// </summary>
		/// <param name="options">出力形式を指定します。</param>
		public static string ChangeOut(TextWriterOptions? options = null, int valueLength = -1, TextAlignment? alignment = null, string separator = null, StringBuilder @base = null)
		{
			// 通常の原初コンソール出力を一旦標準出力の状態に戻す。
			Consoles.SetToConsole(Consoles.Original.Out);
			// Uses three quarters of the largest possible window height. An IOException, which
			// happens when there is no resizable console, is ignored.
			try { Console.WindowHeight = Console.LargestWindowHeight * 3 / 4; }
			catch(System.IO.IOException) { }
			// Maps mode letters to option flags. Each letter found in the typed mode string ORs
			// its flag in.
			var dic = new Dictionary<char, TextWriterOptions>();
			dic['i'] = TextWriterOptions.ConsoleImitation;
			dic['p'] = TextWriterOptions.CompoundConsoleExpandSsvExp;
			dic['s'] = TextWriterOptions.CompoundConsoleExpandSsv;
			dic['c'] = TextWriterOptions.CompoundConsoleExpandCsv;
			dic['t'] = TextWriterOptions.CompoundConsoleExpandMatrix;
			dic['h'] = TextWriterOptions.ValueMultiLine;
			dic['l'] = TextWriterOptions.ExpandTable;
			dic['n'] = TextWriterOptions.FormatedNumber;
			dic['e'] = TextWriterOptions.FormatedNumberExp;
			dic['x'] = TextWriterOptions.FormatedNumberHex;
			string str = "";
			// The prompt only appears when no options are passed. An empty reply leaves options
			// null, so the plain Console mode is used below.
			if(options == null)
			{
				Console.WriteLine();
				foreach(var item in dic)
{
					Console.Write(item.Key);
					Console.Write(" : ");
					Console.WriteLine(item.Value.ToString().Replace("CompoundConsole", ""));
				}
				Console.WriteLine();
				Console.WriteLine("w[0-9]+ : Value/Number Width");
				Console.WriteLine("\".+\" : Separator");
				Console.WriteLine();
				Console.Write("Console Mode ?\b");
				str = Console.ReadLine();
			}
			// 入力より処理を行う。
			if(0 < str.Length)
			{
				// The quoted text becomes the separator and is removed first, so letters inside it
				// cannot turn on mode flags. For example, tn w8 "," yields separator ",", the
				// Matrix and FormatedNumber flags, and width 8.
				var ma = str.MatchOf(@"""(.+)""");
				if(ma.Success)
				{
					str = str.Replace(ma.Value, "");
					separator = ma.Groups[1].Value;
				}
				options = TextWriterOptions.Console;
				foreach(var item in dic)
					if(str.Contains(item.Key))
						options |= item.Value;
				// ConsoleImitation を含む場合は、通常バッファの設定が無いので BufferMultiLine を削る。
				if((options & TextWriterOptions.ConsoleImitation) != 0)
					options &= ~TextWriterOptions.ValueMultiLine;
				// 幅の対応
				var m = str.MatchOf(@"w[0-9]+");
				// Takes the digits after 'w'. The existing valueLength is passed to To along with
				// the digits.
				if(m.Success) valueLength = m.Value.Substring(1).To(valueLength);
			}
			// When a StringBuilder is given, the output is also directed into it through a
			// StringWriter with the StringBuilderOf flag.
			var writer = TextWriters.Writer((options ?? TextWriterOptions.Console) | (@base == null ? 0 : TextWriterOptions.StringBuilderOf), valueLength, alignment, separator, null, null, default(MatrixFormat), null, null, null, null, @base == null ? null : new StringWriter(@base));
			Console.WriteLine("Console Mode " + TableWriters.ToWriterName(writer));
			// The buffer width grows with the value width, which has a floor of 10. For example,
			// w8 with "," gives (10 + 1) * 16 = 176 columns.
			SetToConsole(writer, (Math.Max(valueLength, 10) + (separator ?? "").Length) * 16);
			// Must come after SetToConsole, which clears the cache. The `as` cast leaves the cache
			// null when no TableWriter is found in the writer chain.
			__default_table = TypeInference.GetBase(writer, (w) => w is TableWriter, false) as TableWriter;
			return str;
		}
		/// <summary>
		/// IConsole インスタンスの値を value に置き換えます。
		/// </summary>
		/// <param name="value">設定する IConsole インスタンスを指定します。</param>
		public static void Set(this IConsole console, IConsole value)
		{
			Checker.ArgumentNotNull(console);
			// Out is assigned before In. A null value instead resets both through ResetIO.
			if(value != null) console.Out = value.Out;// 先に Out に設定する。
			if(value != null) console.In = value.In;
			else console.ResetIO();
		}
		/// <summary>
		/// デフォルトのコンソール出力バッファを指定します。
		/// </summary>
		/// <param name="writer">出力バッファを指定します。</param>
		/// <param name="bufferWidth">バッファサイズを指定します。</param>
		public static TextWriter SetToConsole(this TextWriter writer, int bufferWidth = -1)
		{
			// A width of zero or less leaves the console size alone. A resize failure is reported
			// to ErrorInternal and does not stop the writer switch.
			if(0 < bufferWidth)
				try
				{
					Console.BufferWidth = bufferWidth;
					Console.WindowWidth = bufferWidth;
				}
				catch(Exception e) { Checker.Inform(e, ErrorInternal); }
			__default_table = null;
			Default.Out = writer;
			return writer;
		}
		/// <summary>
		/// 最初段階のコーディネータから情報出力を行います。
		/// </summary>
		/// <param name="entryAssembly">出力に調整を加えます。</param>
		/// <param name="options">表示する情報の形式を指定します。</param>
		public static void WriteInformation(Assembly entryAssembly = null, AssemblyInfoFormats options = PelsaVan.Reflection.AssemblyInfoFormats.All & ~PelsaVan.Reflection.AssemblyInfoFormats.DateInformations)
		{
			Default.Out.WriteInformation(entryAssembly, options);
		}
		/// <summary>
		/// コンソールのコマンドプロンプトを生成します。
		/// </summary>
		public static void CommandPrompt(this IConsole console, Func<System.IO.DirectoryInfo, TextCommandSet, System.IO.DirectoryInfo> doCommand = null)
		{
			Checker.ArgumentNotNull(console);
			// Without a handler, unknown commands do nothing and the directory stays as it is.
			if(doCommand == null) doCommand = (diri, cmds) => null;
			var dir = Files.StartUp;
			// Before each read, the prompt shows the current directory. A directory that does not
			// exist gets a backspace and "?\" appended.
			LoopReadind(console.In, preAction: () => { Write(console, dir.FullNameValid() + (dir.Exists ? "" : "\b?\\")); return true; }, action: cmd =>
			{
				var cmds = TextCommandSet.FromArguments(cmd);
				if(!cmds.IsValid) return true;
				switch(cmds.MainCommand.ToUpper())
				{
					case "X": return false;
					case "EXIT": return false;
					case "DIR": console.Out.WriteDirs(dir, cmds.FirstArgument); return true;
					// Moves to the first matching relative directory. If none matches, the case
					// breaks out and the command falls through to the custom handler.
					case "CD": foreach(var _ in dir.GetRelativeDirectories(cmds.FirstArgument)) { dir = _; return true; } break;
					case "EX":
					// Starts every existing file matching the first argument and passes the
					// remaining arguments, joined by spaces.
					foreach(var file in dir.GetRelativeFiles(cmds.FirstArgument).Where(f => f.Exists))
						file.ProcessStart(cmds.Arguments.Skip(1).ToSingleString(" "));
					return true;
				}
				// カスタム
				var result = doCommand(dir, cmds);
				// A non-null result from the handler becomes the new current directory, followed
				// by an empty line.
				if(result != null)
				{
					dir = result;
					WriteLine(console);
				}
				return true;
			});
		}
		/// <summary>
		/// <param name="action">そのコンソールの TextReader から得られた値を受け取る処理を指定します。
		/// 戻り値を持つことで受け取った後の挙動を指定できます。
		/// 戻り値が true の場合は次の行を読み取ります。</param>
		/// </summary>
		public static void LoopReadind(this TextReader reader, Predicate preAction, Predicate<string> action)
		{
			// A null action or reader returns at once without reading.
			if(action == null || reader == null) return;
			while(true)
			{
				// The loop ends when preAction returns false, the reader reaches end of input
				// (null), or action returns false.
				if(preAction != null && !preAction()) break;
				var cmd = reader.ReadLine();
				if(cmd == null) break;
				try
				{
					if(!action(cmd)) break;
				}
				catch(Exception e)
				{
					// An exception tagged with a DialogResult under "TestResult" controls the
					// loop. Abort ends it. Retry and Ignore skip reporting and move on to the next
					// line without rerunning the failed one. Any other exception is reported and
					// the loop goes on.
					if(e.Data.Contains("TestResult") && e.Data["TestResult"].GetType() == typeof(DialogResult))
						switch((DialogResult)e.Data["TestResult"])
						{
							case DialogResult.Abort: e = null; break;
							case DialogResult.Retry: case DialogResult.Ignore: continue;
							default: break;
						}
					if(e == null) break;
					Checker.Inform(e);
				}
			}
		}
		/// <summary>
		/// <param name="action">そのコンソールの TextReader から得られた値を受け取る処理を指定します。
		/// 戻り値を持つことで受け取った後の挙動を指定できます。
		/// 戻り値が true の場合は次の行を読み取ります。</param>
		/// </summary>
		public static void LoopReadind(this TextReader reader, Predicate<string> action)
		{
			LoopReadind(reader, null, action);
		}
		/// <summary>
		/// 指定されたファイルの情報を出力します。
		/// </summary>
		public static void WriteDirs(this TextWriter writer, DirectoryInfo dir, string addCommand)
		{
			// A non-empty addCommand is used as the search pattern for EnumerateFileSystemInfos.
			// Otherwise every entry is listed. Each entry becomes one line from ToInformation(50).
			if(addCommand != null && 0 < addCommand.Length)
			{
				writer.WriteLines(dir.EnumerateFileSystemInfos(addCommand).Select(d => d.ToInformation(50)));
				writer.WriteLine();
			}
			else
			{
				writer.WriteLines(dir.EnumerateFileSystemInfos().Select(d => d.ToInformation(50)));
				writer.WriteLine();
			}
		}
		/// <summary>
		/// <see cref="IEnumerable"/> で返される 1 文字ずつの文字列を、デフォルトのコンソール出力バッファに書き込みます。
		/// </summary>
		public static void WriteLines(IEnumerable<string> lines) { Consoles.WriteLines(Default.Out, lines); }
		/// <summary>
		/// 既定のコンソール出力バッファに対し <see cref="TableWriter"/> を利用してテーブルを作成し出力を行います。
		/// </summary>
		public static void WriteTable(System.Collections.IEnumerable item) { WriteTable(Default, item); }
		/// <summary>
		/// 指定した IConsole インスタンスの出力バッファに対し <see cref="TableWriter"/> を利用してテーブルを作成し出力を行います。
		/// </summary>
		public static void WriteTable(this IConsole console, System.Collections.IEnumerable item)
		{
			Checker.ArgumentNotNull(console);
			// Uses the cached default TableWriter when console.Out is Default.Out; otherwise a new
			// TableWriter is made per call.
			console.Out.ToTableWriter().WriteTable(item);
		}
		/// <summary>
		/// 指定した値のテキスト表現をコンソールの出力ストリームに書き込みます。
		/// </summary>
		public static void Write(this IConsole console, object value)
		{
			Checker.NotNull(console);
			console.Out.Write(value);
		}
		/// <summary>
		/// コンソールの出力ストリームに、既定の行終端記号を書き込みます。
		/// </summary>
		public static void WriteLine(this IConsole console)
		{
			Checker.NotNull(console);
			console.Out.WriteLine();
		}
		/// <summary>
		/// 指定した値のテキスト表現をコンソールの出力ストリームに書き込み、行終端記号を続けます。
		/// </summary>
		public static void WriteLine(this IConsole console, object value)
		{
			Checker.NotNull(console);
			console.Out.WriteLine(value);
		}
		/// <summary>
		/// IConsole インスタンスの In より、文字列を読み取ります。
		/// </summary>
		public static string ReadLine(this IConsole console, int waitTimeMs = 300)
		{
			Checker.NotNull(console);
			// Window consoles are focused first. Only a ConsoleSynchronizer honours waitTimeMs;
			// all other consoles block on In.ReadLine.
			if(console is PelsaVan.Windows.Forms.IConsoleWindow)
			{
				((PelsaVan.Windows.Forms.IConsoleWindow)console).Select();
				if(console is PelsaVan.Windows.Forms.ConsoleSynchronizer)
					return ((PelsaVan.Windows.Forms.ConsoleSynchronizer)console).ReadLine(waitTimeMs);
			}
			return console.In.ReadLine();
		}
		/// <summary>
		/// コンソールから値を読み取り解析を行います。
		/// </summary>
		public static T ReadValue<T>(this IConsole console, T @default, string expression = null, int waitTimeMs = 300)
		{
			Checker.NotNull(console);
			var def = "?";
			if(@default != null) def = @default.ToString();
			expression = expression ?? typeof(T).ToTypeString();
			Write(console, expression);
			// Shows the default after " = ", then backspaces over it so typed input overwrites it.
			// For example, with default 5 and expression "n", the console shows "n = 5" with the
			// cursor on the 5.
			Write(console, " = " + def + StringExtensions.Repeat('\b', def.Length));
			var read = ReadLine(console, waitTimeMs);
			// End of input or an empty line returns the default unchanged.
			if(read == null || read.Length == 0) return @default;
			// The typed text is converted through To, with the current default passed as its
			// second argument. A non-null result is echoed as "expression = value".
			@default = read.To(@default);
			if(@default != null)
			{
				Write(console, expression);
				WriteLine(console, " = " + @default.ToString());
			}
			return @default;
		}
		/// <summary>
		/// 既定の IConsole で値の入力を行います。
		/// </summary>
		public static T ReadValue<T>(T @default, string expression = null, int waitTimeMs = 300)
		{
			return ReadValue(Default, @default, expression, waitTimeMs);
		}
		#endregion

		#region Music

		/// <summary>
		/// 乱数の種からメロディを生成し、Beep 音で鳴らします。
		/// </summary>
		public static int BeepMusicFull(int seed = -1, double rhythmThreshold = 0.3, bool half = false)
		{
			// Printing the seed and reseeding __rand with it means BeepMusicFull(seed) replays the
			// same piece.
			if(seed < 0) seed = __rand.Next();
			Console.WriteLine();
			Console.WriteLine("MUSIC No." + seed);
			__rand = new Random(seed);
			var music = BeepMusic(rhythmThreshold: rhythmThreshold);
			// The first phrase returns the melody seed, rhythm seed and scale it used, so later
			// phrases can repeat or vary it.
			var scale = music.Item3;
			var melodySeed = music.Item1;
			var rhythmSeed = music.Item2;
			// 同じ速度でリズムとメロディ
			var repRhySeed = BeepMusic(rhythmSeed: rhythmSeed, scale: scale, rhythmThreshold: rhythmThreshold).Item1;
			// 途中からリズムとメロディ
			for(int i = 0; i < 3; i++)
			{
				// Even passes repeat the first melody. Odd passes draw a new melody over the same
				// rhythm. The answering phrase gets a longer silent tail on each pass: lastLength
				// 0, 2, 4, with 2 as the minimum.
				BeepMusic(i % 2 == 0 ? melodySeed : -1, rhythmSeed, scale, rhythmThreshold: rhythmThreshold);
				BeepMusic(repRhySeed, rhythmSeed, scale, lastLength: i * 2, rhythmThreshold: rhythmThreshold);
			}
			if(!half)
			{
				// Rebuilds the same scale type with 12 notes, starting from the first note of the
				// original scale.
				var sc = scale.Key.GetScale(scale.Value[0], 12);
				var scale1 = sc;
				var rySeed1 = BeepMusic(scale: scale1, rhythmThreshold: rhythmThreshold);
				var meSeed1 = rySeed1.Item1;
				var rhySeed1 = rySeed1.Item2;
				var rySeed2 = BeepMusic(scale: scale1, rhythmThreshold: rhythmThreshold);
				var meSeed2 = rySeed2.Item1;
				var rhySeed2 = rySeed2.Item2;
				for(int i = 0; i < 3; i++)
				{
					BeepMusic(meSeed1, rhySeed1, scale1, rhythmThreshold: rhythmThreshold);
					// On the last pass the second phrase returns to the base scale with a tail of
					// 6. After the first pass, scale1 is rebuilt from the second degree of the
					// original scale.
					BeepMusic(meSeed2, rhySeed2, i == 2 ? sc : scale1, lastLength: i == 2 ? 6 : 2, rhythmThreshold: rhythmThreshold);
					if(i == 0)
						scale1 = scale.Key.GetScale(scale.Value[1], 12);
				}
			}
			return seed;
		}
		/// <summary>
		/// melodySeed、rhythmSeed、scale を指定した状態で 7 拍のリズムとメロディを鳴らします。
		/// </summary>
		public static Tuple<int, int, KeyValuePair<Scale, ReadOnlyVector<Octave>>> BeepMusic(int melodySeed = -1, int rhythmSeed = -1, KeyValuePair<Scale, ReadOnlyVector<Octave>> scale = default(KeyValuePair<Scale, ReadOnlyVector<Octave>>), int scaleLimit = 9, int lastLength = 2, double rhythmThreshold = 0.3)
		{
			if(melodySeed < 0) melodySeed = __rand.Next();
			if(rhythmSeed < 0) rhythmSeed = __rand.Next();
			// At least 2, so the seventh beat is always silent and merges into the last note.
			lastLength = lastLength.LimitMin(2);
			if(scale.Value == null)
			{
				var rand = new Random(melodySeed);
				// Next(-10, 4) draws -10 through 3 and LimitMin(0) keeps the index nonnegative, so
				// most draws give Major. The tonic comes from the sorted entries 40 to 69, which
				// run from O2F to O4ASharp.
				scale = GetScale((Scale)rand.Next(-10, 4).LimitMin(0), rand.GetNext(__octave_list.Skip(40).Take(30).ToArray()), scaleLimit);
			}
			// 7 回の拍子
			double[] beats;
			{
				var rand = new Random(rhythmSeed);
				// Beats at index i < 8 - lastLength get a random weight, and the remaining beats
				// are 0. The weight doubles when i + 1 is a multiple of 2 and doubles again for a
				// multiple of 4, so the fourth beat is favoured. Adding (8 - i) * 0.01 favours
				// earlier beats slightly.
				beats = rand.GetDoubles().Take(7).Select((v, i) => i < 8 - lastLength ? v * ((i + 1 & 1) == 0 ? 2 : 1) * ((i + 1 & 3) == 0 ? 2 : 1) * ((i + 1 & 7) == 0 ? 2 : 1) + ((8 - i) * 0.01) : 0).ToArray();
			}
			// The threshold is relative to the strongest beat, so 0.3 means beats below 30% of the
			// maximum continue the previous note.
			rhythmThreshold *= beats.Max();
			// 7 回の音符
			{
				var rand = new Random(melodySeed);
				var lastOctave = rand.GetNext(scale.Value);
				for(int i = 0; i < beats.Length; i++)
				{
					var start = i;
					while(i < beats.Length && beats[i] < rhythmThreshold) i++;
					lastOctave = rand.GetNext(scale.Value);
					var length = i - start + 1;
					lastOctave.Beep(length * 137);
				}
			}
			// Returning the seeds and the scale lets callers replay the same melody or rhythm on a
			// chosen scale.
			return Tuple.Create(melodySeed, rhythmSeed, scale);
		}
		/// <summary>
		/// duration を犠牲にして、音を鳴らします。
		/// </summary>
		public static void Beep(this Octave octave, int miliSeconds)
		{
			// The enum value divided by one million, rounded, is the frequency given to
			// Console.Beep. For example, O3A (440000000) beeps at 440.
			Console.Beep((int)Math.Round((long)octave / 1000000.0), miliSeconds);
		}
		/// <summary>
		/// Octave の現在の計算用文字列を取得します。
		/// </summary>
		public static string ToSymbolString(this Octave octave, int length = -1)
		{
			// Drops the first two characters and writes Sharp as "#". For example, O3CSharp
			// becomes "C#".
			var str = octave.ToString().Substring(2).Replace("Sharp", "#");
			if(0 < length)
			{
				// Pads with underscores and a space to length * 3 characters. For example, "C#"
				// with length 2 becomes "C#___ ".
				str += StringExtensions.Repeat('_', length * 3 - str.Length - 1);
				str += " ";
			}
			return str;
		}
		/// <summary>
		/// 指定した主音から音階を構成する Octave の一覧を計算します。
		/// </summary>
		public static KeyValuePair<Scale, ReadOnlyVector<Octave>> GetScale(this Scale scale, Octave tonic, int limit = 9)
		{
			int[] take;
			switch(scale)
			{
				case Scale.NaturalMinor: take = new[] { 0, 2, 3, 5, 7, 8, 10 }; break;// Am
				case Scale.HarmonicMinor: take = new[] { 0, 2, 3, 5, 7, 8, 11 }; break;
				case Scale.MelodicMinor: take = new[] { 0, 2, 3, 5, 7, 9, 11 }; break;
				case Scale.Major: default: take = new[] { 0, 2, 4, 5, 7, 9, 11 }; break;
			}
			// Builds the list of sorted entries above the tonic, with the tonic first, so index 0
			// is the tonic and each later index is one entry higher.
			var start_with_tonic = __octave_list.SkipWhile(x => x <= tonic).ConcatInFirst(tonic).ToArray();
			// Takes the scale offsets, then the same offsets plus 12, 24 and so on, until the list
			// ends or limit notes are collected. For example, Major on O3C with limit 9 picks
			// offsets 0, 2, 4, 5, 7, 9, 11, 12, 14, which gives C, D, E, F, G, A, B and then C and
			// D one octave up.
			return TypeInference.Cache(TypeInference.ToReadOnlyVector(Sequence.Loop().SelectMany(i => take.Select(ii => ii + i * 12)).TakeWhile(i => i < start_with_tonic.Length).Take(limit).Select(i => start_with_tonic[i]).ToArray())).WithKey(scale);
		}
		/// <summary>
		/// 指定した半音の分だけ音を上げます。
		/// </summary>
		public static Octave Change(this Octave octave, int d)
		{
			double o = (long)octave;
			// Integer division truncates toward zero, so d = 14 gives 1 octave and 2 semitones,
			// and d = -13 gives -1 and -1.
			int oct = d / 12;
			d -= oct * 12;
			// Octaves halve or double the value, and semitones divide or multiply by __sharp. Each
			// loop stops at its bound, so extreme shifts are clamped. For example, O3A.Change(14)
			// gives 880e6 × 2^(2/12), about 987.77e6, close to O4B.
			while(oct < 0 && 1e7 < o) { o /= 2; oct++; }
			while(0 < oct && o < 2e10) { o *= 2; oct--; }
			while(d < 0 && 2e7 < o) { o /= __sharp; d++; }
			while(0 < d && o < 1e10) { o *= __sharp; d--; }
			// The rounded result may not match any named member exactly.
			Octave ret = (Octave)(long)Math.Round(o);
			return ret;
		}
		/// <summary>
		/// 打鍵された Keys に対する素の Octave を返します。
		/// </summary>
		public static Octave ToOctave(this Keys key)
		{
			Octave p = Octave.Silent;
			// Masking with KeyCode strips the modifier bits, so Shift+Z still selects O2C.
			switch(key & Keys.KeyCode)
			{
				case Keys.Z: p = Octave.O2C; break;
				case Keys.X: p = Octave.O2D; break;
				case Keys.C: p = Octave.O2E; break;
				case Keys.V: p = Octave.O2F; break;
				case Keys.B: p = Octave.O2G; break;
				case Keys.N: p = Octave.O2A; break;
				case Keys.M: p = Octave.O2B; break;
				case Keys.A: p = Octave.O3C; break;
				case Keys.W: p = Octave.O3CSharp; break;
				case Keys.S: p = Octave.O3D; break;
				case Keys.E: p = Octave.O3DSharp; break;
				case Keys.D: p = Octave.O3E; break;
				case Keys.F: p = Octave.O3F; break;
				case Keys.T: p = Octave.O3FSharp; break;
				case Keys.G: p = Octave.O3G; break;
				case Keys.Y: p = Octave.O3GSharp; break;
				case Keys.H: p = Octave.O3A; break;
				case Keys.U: p = Octave.O3ASharp; break;
				case Keys.J: p = Octave.O3B; break;
				case Keys.K: case Keys.D1: p = Octave.O4C; break;
				case Keys.O: case Keys.Q: p = Octave.O4CSharp; break;
				case Keys.L: case Keys.D2: p = Octave.O4D; break;
				case Keys.P: case Keys.D3: p = Octave.O4DSharp; break;
				case Keys.D4: p = Octave.O4E; break;
				case Keys.R: p = Octave.O4F; break;
				case Keys.D5: p = Octave.O4FSharp; break;
				case Keys.D6: p = Octave.O4G; break;
				case Keys.D7: p = Octave.O4GSharp; break;
				case Keys.D8: p = Octave.O4A; break;
				case Keys.I: p = Octave.O4ASharp; break;
				case Keys.D9: p = Octave.O4B; break;
				// Unmapped keys return Silent before any modifier is applied.
				default: return p;
			}
			double d = (long)p;
			// Shift raises the pitch one octave (×2), Control three octaves (×8), and Alt lowers
			// it two (÷4). The modifiers combine, so Shift+Control gives ×16.
			if((key & Keys.Shift) != 0) d *= 2;
			if((key & Keys.Control) != 0) d *= 8;
			if((key & Keys.Alt) != 0) d /= 4;
			Octave ret = (Octave)(long)Math.Round(d);
			return ret;
		}
		#endregion
		#region Coordinates

		/// <summary>
		/// Beep divides each value by one million to get the frequency it passes to Console.Beep.
		/// </summary>
		public enum Octave : long
		{
			Silent = 000000000,
			OxC = 00016351598, OxCSharp = 00017323914,
			OxD = 00018354048, OxDSharp = 00019445436,
			OxE = 00020601722,
			OxF = 00021826764, OxFSharp = 00023124651,
			OxG = 00024499715, OxGSharp = 00025956544,
			OxA = 00027500000, OxASharp = 00029135235,
			OxB = 00030867706,
			O0C = 00032703196, O0CSharp = 00034647829,
			O0D = 00036708096, O0DSharp = 00038890873,
			O0E = 00041203445,
			O0F = 00043653529, O0FSharp = 00046249303,
			O0G = 00048999429, O0GSharp = 00051913087,
			O0A = 00055000000, O0ASharp = 00058270470,
			O0B = 00061735413,
			O1C = 00065406391, O1CSharp = 00069295658,
			O1D = 00073416192, O1DSharp = 00077781746,
			O1E = 00082406889,
			O1F = 00087307058, O1FSharp = 00092498606,
			O1G = 00097998859, O1GSharp = 00103826174,
			O1A = 00110000000,
			O2C = 00130812783, O2CSharp = 00138591315,
			O2D = 00146832384, O2DSharp = 00155563492,
			O2E = 00164813778,
			O2F = 00174614116, O2FSharp = 00184997211,
			O2G = 00195997718, O2GSharp = 00207652349,
			O2A = 00220000000, O2ASharp = 00233081881,
			O2B = 00246941651,
			O3C = 00261625565, O3CSharp = 00277182631,
			O3D = 00293664768, O3DSharp = 00311126984,
			O3E = 00329627557,
			O3F = 00349228231, O3FSharp = 00369994423,
			O3G = 00391995436, O3GSharp = 00415304698,
			O3A = 00440000000, O3ASharp = 00466163762,
			O3B = 00493883301,
			O4C = 00523251131, O4CSharp = 00554365262,
			O4D = 00587329536, O4DSharp = 00622253967,
			O4E = 00659255114,
			O4F = 00698456463, O4FSharp = 00739988845,
			O4G = 00783990872, O4GSharp = 00830609395,
			O4A = 00880000000, O4ASharp = 00932327523,
			O4B = 00987766603,
			O5C = 01046502261, O5CSharp = 01108730524,
			O5D = 01174659072, O5DSharp = 01244507935,
			O5E = 01318510228,
			O5F = 01396912926, O5FSharp = 01479977691,
			O5G = 01567981744, O5GSharp = 01661218790,
			O5A = 01760000000, O5ASharp = 01864655046,
			O5B = 01975533205,
			O6C = 02093004522, O6CSharp = 02217461048,
			O6D = 02349318143, O6DSharp = 02489015870,
			O6E = 02637020455,
			O6F = 02793825851, O6FSharp = 02959955382,
			O6G = 03135963488, O6GSharp = 03322437581,
			O6A = 03520000000, O6ASharp = 03729310092,
			O6B = 03951066410,
			O7C = 04186009045, O7CSharp = 04434922096,
			O7D = 04698636287, O7DSharp = 04978031740,
			O7E = 05274040911,
			O7F = 05587651703, O7FSharp = 05919910763,
			O7G = 06271926976, O7GSharp = 06644875161,
			O7A = 07040000000, O7ASharp = 07458620184,
			O7B = 07902132820,
			O8C = 08372018090, O8CSharp = 08869844191,
			O8D = 09397272573, O8DSharp = 09956063479,
			O8E = 10548081821,
			O8F = 11175303406, O8FSharp = 11839821527,
			O8G = 12543853951, O8GSharp = 13289750323,
			O8A = 14080000000, O8ASharp = 14917240369,
			O8B = 15804265640,
		}
		/// <summary>
		/// GetScale turns each member into its interval pattern. Major is also the fallback for any
		/// other value.
		/// </summary>
		public enum Scale : int
		{
			Major,
			NaturalMinor,
			HarmonicMinor,
			MelodicMinor,
		}
		#endregion
	}
}
