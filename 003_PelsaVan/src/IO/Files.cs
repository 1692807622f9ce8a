/*
 * Builds file-kind descriptors and reader/writer objects for text, delimited values, tables,
 * images, XML, binary data and DataSets, and finds common folders and files. The ChangeName
 * overloads route to the most specific one. The IFileKind version uses reflection to find an
 * IFileIO<T> interface. The generic version tries ITextIO and then ITextValueIO. Each version ends
 * by wrapping the object in a named wrapper whose label comes from ChangeNameCore. The folder
 * members build their paths from Environment and Application. GetDropFiles blocks on a modal
 * window until files are dropped on it or it is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using PelsaVan.Data;
using PelsaVan.Drawing;
using PelsaVan.Reflection;
using PelsaVan.Text;
using PelsaVan.Windows.Forms;
using PelsaVan.Xml;

namespace PelsaVan.IO
{
	public static class Files
	{
		#region GetFileKindTypes

		public static IEnumerable<Type> GetFileKindTypes(params Type[] usingTypes)
		{
			yield return typeof(FileKind);
			yield return typeof(TextIONamed);
			yield return typeof(TextValueIONamed);

			// ファイル読み書きに使用する自明の内蔵クラス群
			yield return typeof(ImageIO);
			yield return typeof(TextIO);
			yield return typeof(TableIO);
			yield return typeof(XsvIO);
			yield return typeof(XmlIO);
			yield return typeof(ByteDataIO);

			// Dateset関係
			yield return typeof(DataSetIO<DataSet>);

			// For each entry in usingTypes, three more types are produced: ChangeGenerics is
			// applied with that type to each generic definition that was written closed over
			// string.
			foreach(var usingType in usingTypes ?? usingTypes.ToEmpty())
			{
				yield return typeof(FileIONamed<string>).ChangeGenerics(usingType);
				yield return typeof(BinarySerializerIO<string>).ChangeGenerics(usingType);
				yield return typeof(XmlIO<string>).ChangeGenerics(usingType);
			}
		}

		#endregion
		#region Ch1New

		public static IFileKind Any()
		{
			// The single "*" extension is what DefaultExtension turns into an empty string.
			return new FileKind("Any Kinds Of File", "*");
		}
		public static IFileKind Kind(string name, params string[] extensions)
		{
			Checker.ArgumentNotNull(name);
			// A null extensions array is replaced by an empty array, so FileKind is never given
			// null from here.
			if (extensions == null)
				return Kind(name, new string[0]);
			return new FileKind(name, extensions);
		}

		#endregion

		public static string DefaultExtension( this IFileKind kind )
		{
			if (kind.Extensions == null)
				return "";
			// The first extension is the default. A "*" wildcard or a missing entry gives "", so
			// Any() has no default extension.
			var q = kind.Extensions.FirstOrDefault();
			if (q == null || q == "*")
				return "";
			return q;
		}

		#region ChangeName

		public static IFileKind ChangeName( this IFileKind kind, object name )
		{
			Checker.ArgumentNotNull(kind);

			// Finds the first generic interface that shares IFileIO<>'s definition and takes its
			// type argument. For an object implementing IFileIO<XmlChain>, q is typeof(XmlChain).
			// For a plain kind, q is null.
			var q = kind.GetType().GetInterfaces()
				.Where(i => i.IsGenericType)
				.Where(i => i.GetGenericTypeDefinition() == typeof(IFileIO<string>).GetGenericTypeDefinition())
				.Select(i => i.GetGenericArguments().First())
				.FirstOrDefault();

			if (q != null)
			{
				// The expression is never run here. It names the IFileIO<T> overload of ChangeName
				// and is handed to ModuleInfo.InvokeStaticMethod together with q and the original
				// arguments.
				Expression<Func<IFileKind>> lam = () => ChangeName((IFileIO<string>)null, (object)null) as IFileKind;
				var t = ModuleInfo.InvokeStaticMethod<IFileKind>(lam, q, new object[] { kind, name });
				return t;
			}

			// Kinds that are not readers or writers are rebuilt as a FileKind with the new name
			// and the same extensions.
			var namestr = kind.ChangeNameCore(name);
			return new FileKind(namestr, kind.Extensions);
		}
		public static IFileIO<T> ChangeName<T>( this IFileIO<T> io, object name )
		{
			// The text overloads are tried first so the wrapper keeps the richer text interface.
			// If the result of the as-cast does not implement IFileIO<T>, it becomes null and the
			// generic FileIONamed wrapper is used instead.
			if (io is ITextIO)
			{
				var cn = ChangeName((ITextIO)io, name) as IFileIO<T>;
				if (cn != null)
					return cn;
			}
			if (io is ITextValueIO)
			{
				var cn = ChangeName((ITextValueIO)io, name) as IFileIO<T>;
				if (cn != null)
					return cn;
			}
			string namestr = io.ChangeNameCore(name);
			var r = new FileIONamed<T>(io, namestr);
			return r;
		}
		public static ITextIO ChangeName( this ITextIO io, object name )
		{
			// ITextValueIO is checked before falling back, so a value reader stays a
			// TextValueIONamed rather than a TextIONamed.
			if (io is ITextValueIO)
			{
				var cn = ChangeName((ITextValueIO)io, name) as ITextIO;
				if (cn != null)
					return cn;
			}
			string namestr = io.ChangeNameCore(name);
			var r = new TextIONamed(io, namestr);
			return r;
		}
		public static ITextValueIO ChangeName( this ITextValueIO io, object name )
		{
			string namestr = io.ChangeNameCore(name);
			var r = new TextValueIONamed(io, namestr);
			return r;
		}

		private static string ChangeNameCore( this IFileKind kind, object name )
		{
			Checker.ArgumentNotNull(kind);
			Checker.ArgumentNotNull(name);
			string namestr = name.ToString();
			Checker.ArgumentTrue(!string.IsNullOrWhiteSpace(namestr));
			// String names are used as given. Any other object is shown in parentheses after the
			// existing name: a kind named "Csv" renamed with 3 becomes "Csv (3)". A name whose
			// text is blank or whitespace fails the ArgumentTrue check.
			if (name.GetType() != typeof(string))
				namestr = kind.Name.Trim() + " (" + namestr.Trim() + ")";
			return namestr;
		}

		#endregion
		#region Text, TextValue

		public static ITextIO Text( Encoding encoding = null, string extension = null )
		{
			// Null arguments become TextEncorders.Default and an empty extension.
			encoding = encoding ?? TextEncorders.Default;
			var r = new TextIO(encoding, extension ?? "");
			return r;
		}
		public static ITextValueIO Csv( Encoding encoding = null, XsvOptions option = XsvOptions.Catcher )
		{
			var f = XsvFormat.Csv;
			// Catcher is tested after MultiLine, so when both flags are set it wins. The default
			// option therefore gives CsvExtended.
			if ((option & XsvOptions.MultiLine) != 0)
				f = XsvFormat.CsvMultiLine;
			if ((option & XsvOptions.Catcher) != 0)
				f = XsvFormat.CsvExtended;
			var r = Xsv(f, encoding);
			return r;
		}
		public static ITextValueIO Ssv( Encoding encoding = null, XsvOptions option = XsvOptions.Catcher )
		{
			var f = XsvFormat.Ssv;
			// ExtensionIsTxt switches to the txt-extension family. Within either family, MultiLine
			// and Catcher follow the same precedence as in Csv.
			if ((option & XsvOptions.ExtensionIsTxt) != 0)
			{
				f = XsvFormat.SsvText;
				if ((option & XsvOptions.MultiLine) != 0)
					f = XsvFormat.SsvTextMultiLine;
				if ((option & XsvOptions.Catcher) != 0)
					f = XsvFormat.SsvTextExtended;
			}
			else
			{
				if ((option & XsvOptions.MultiLine) != 0)
					f = XsvFormat.SsvMultiLine;
				if ((option & XsvOptions.Catcher) != 0)
					f = XsvFormat.SsvExtended;
			}
			var r = Xsv(f, encoding);
			return r;
		}
		public static ITextValueIO Tsv( Encoding encoding = null, XsvOptions option = XsvOptions.Catcher )
		{
			// Only ExtensionIsTxt changes the format here; MultiLine and Catcher have no effect on
			// tab-separated output.
			var f = XsvFormat.Tsv;
			if ((option & XsvOptions.ExtensionIsTxt) != 0)
				f = XsvFormat.TsvText;
			var r = Xsv(f, encoding);
			return r;
		}
		public static ITextValueIO Xsv( XsvFormat format, Encoding encoding = null )
		{
			var r = new XsvIO(format, encoding ?? TextEncorders.Default);
			return r;
		}
		public static ITextValueIO Table( MatrixFormat format, Encoding encoding = null, string extension = "" )
		{
			var r = new TableIO(format, encoding ?? TextEncorders.Default, extension);
			return r;
		}
		public static ITextValueIO HtmlTable( Encoding encoding = null )
		{
			var r = new HtmlTableIO(encoding ?? TextEncorders.Default);
			return r;
		}
		public static ITextValueIO[] TextValueIO( Encoding encoding = null )
		{
			// Seven readers in a fixed order, all sharing one encoding: three CSV variants, one
			// TSV, two SSV and a table with a MatrixFormat built from 12.
			return new ITextValueIO[]
				{
					Csv(encoding, XsvOptions.Catcher),
					Csv(encoding, XsvOptions.MultiLine),
					Csv(encoding, XsvOptions.Simple),
					Tsv(encoding, XsvOptions.Catcher),
					Ssv(encoding, XsvOptions.Catcher),
					Ssv(encoding, XsvOptions.Simple),
					Table(new MatrixFormat(12), encoding)
				};
		}

		#endregion
		#region DataSet

		public static IFileIO<T> DataSetScheme<T>( IFileKind defaultKind, params Type[] types ) where T : DataSet, new()
		{
			Checker.ArgumentNotNull(defaultKind);
			// The name and extensions come from defaultKind; the types are passed on to DataSetIO
			// unchanged.
			var io = new DataSetIO<T>(defaultKind.Name, defaultKind.Extensions.ToArray(), types);
			return io;
		}

		#endregion
		#region ImageIO

		public static ImageIO[] ImagesIO( ImageFormat defaultForamt = null, bool canWrite = false, ImageData adjustToData = null, bool any = true )
		{
			var ieans = ImageIO.ImageIOList(defaultForamt, adjustToData).AsEnumerable();
			// When canWrite is true the list keeps only readers that can write.
			if (canWrite)
				ieans = ieans.Where(io => io.CanWrite);
			// The format-independent reader, the same one Image() returns with no format, is added
			// last, after any canWrite filtering.
			if (any)
				ieans = ieans.ConcatItem(ImageIO.GetImageIO(null));
			return ieans.ToArrayCast<ImageIO>();
		}
		public static ImageIO Image( ImageFormat format = null )
		{
			return ImageIO.GetImageIO(format);
		}
		public static ImageIO<MetaImageBuilder> MetaImage()
		{
			// The as-cast yields null if the reader registered for EMF is not an
			// ImageIO<MetaImageBuilder>; GifData behaves the same way for GIF.
			return ImageIO.GetImageIO(ImageFormat.Emf) as ImageIO<MetaImageBuilder>;
		}
		public static ImageIO<GifData> GifData()
		{
			return ImageIO.GetImageIO(ImageFormat.Gif) as ImageIO<GifData>;
		}

		#endregion
		#region Xml, Binary, Native

		public static IFileIO<T> SerialXml<T>( Type[] types = null, params string[] extensions )
		{
			// An empty or null extension list falls back to "xml". The recursive call passes one
			// extension, so it returns on its second pass. Binary and Xml use the same pattern
			// with "dat" and "xml".
			if (extensions == null || extensions.Length == 0)
				return SerialXml<T>(types, "xml");
			return new XmlIO<T>("Serialized Object Xml File (" + typeof(T).ToTypeString() + ")", extensions, types);
		}
		public static IFileIO<byte[]> Binary( params string[] extensions )
		{
			if (extensions == null || extensions.Length == 0)
				return Binary("dat");
			return new ByteDataIO("Binary File", extensions);
		}
		public static IFileIO<XmlChain> Xml( params string[] extensions )
		{
			if (extensions == null || extensions.Length == 0)
				return Xml("xml");
			return new XmlIO(extensions);
		}

		#endregion

		/// <summary>
		/// These hide object's static Equals and ReferenceEquals from editor completion on this
		/// class while forwarding to the same behaviour.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool Equals( object objA, object objB )
		{
			return object.Equals(objA, objB);
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		public static new bool ReferenceEquals( object objA, object objB )
		{
			return object.ReferenceEquals(objA, objB);
		}

		#region なんか便利なファイル操作関数

		/// <summary>
		/// Drives are checked lazily as the sequence is enumerated. A drive is yielded only if
		/// creating, refreshing and listing its directories all complete without an exception; any
		/// drive that throws during these steps is skipped.
		/// </summary>
		public static IEnumerable<DirectoryInfo> Drives
		{
			get
			{
				string[] st = Directory.GetLogicalDrives();
				foreach (var s in st)
				{
					DirectoryInfo dv = null;
					try
					{
						dv = new DirectoryInfo(s);
						dv.Refresh();
						dv.EnumerateDirectories();
					}
					catch (Exception) { continue; }
					if (dv != null)
						yield return dv;
				}
			}
		}

		public static FileInfo ProgramFile( string inProgramDirPath )
		{
			// Program Files is searched before Program Files (x86), and the first matching file
			// wins. Null is returned when neither folder holds the relative path.
			var dvs = new[]{
				Environment.SpecialFolder.ProgramFiles,
				Environment.SpecialFolder.ProgramFilesX86
			}
				.Select(( spf ) => Environment.GetFolderPath(spf).ToDirectory())
				.Where(dir => dir != null)
				.SelectMany(dir => dir.GetRelativeFiles(inProgramDirPath));
			var flr = dvs.FirstOrDefault();
			return flr;
		}

		public static FileInfo InitializerFile( string subName = null )
		{
			// With ProductName "App" and subName "log", the file is App.log.inf in the Initializer
			// folder. A null or empty subName gives App.inf.
			if (subName == null || subName.Length == 0)
				return Initializer.GetRelativeFile(Application.ProductName + ".inf");
			return Initializer.GetRelativeFile(Application.ProductName + "." + subName + ".inf");
		}
		public static FileInfo UsingTextFile( string name = null )
		{
			name = name ?? Application.ProductName;
			// A name without a dot gets ".txt", so "notes" becomes notes.txt, while "a.b" is kept
			// as it is. The file is looked up in UsingData.
			if (!name.Contains("."))
				name += ".txt";
			var fle = UsingData.GetRelativeFile(name);
			return fle;
		}
		public static FileInfo ExeFile
		{
			get
			{
				return Application.ExecutablePath.ToFile();
			}
		}
		/// <summary>通常に見るフォルダを返します。</summary>
		public static DirectoryInfo GetFolder( Environment.SpecialFolder folder )
		{
			var nm = Environment.GetFolderPath(folder);
			// An empty path means the special folder is unavailable, and null is returned. If
			// ToDirectory returns null, UsingData is used instead.
			if (nm.Length == 0)
				return null;
			var direc = nm.ToDirectory() ?? UsingData;
			return direc;
		}
		public static DirectoryInfo DeskTop
		{
			get
			{
				var v = GetFolder(Environment.SpecialFolder.Desktop);
				return v;
			}
		}
		public static DirectoryInfo Documents
		{
			get
			{
				var v = GetFolder(Environment.SpecialFolder.Personal);
				return v;
			}
		}
		public static DirectoryInfo Pictures
		{
			get
			{
				var v = GetFolder(Environment.SpecialFolder.MyPictures);
				return v;
			}
		}
		public static DirectoryInfo StartUp
		{
			get
			{
				return Application.StartupPath.ToDirectory();
			}
		}
		/// <summary>プログラムと同フォルダにある「Initializer」を返します。</summary>
		public static DirectoryInfo Initializer
		{
			get
			{
				var v = (Application.StartupPath + "\\Initializer").ToDirectory();
				return v;
			}
		}
		public static DirectoryInfo ApplicationData
		{
			get
			{
				return Application.UserAppDataPath.ToDirectory();
			}
		}
		public static DirectoryInfo ApplicationDataLocal
		{
			get
			{
				return Application.LocalUserAppDataPath.ToDirectory();
			}
		}
		public static DirectoryInfo ApplicationDataCommon
		{
			get
			{
				return Application.CommonAppDataPath.ToDirectory();
			}
		}
		/// <summary>デスクトップ直下にプログラム毎のデータフォルダのパスを返します。振るべきデータは<c>&lt;ApplicationData&gt;\\Data</c>にいれることを推奨します。</summary>
		public static DirectoryInfo UsingData
		{
			get
			{
				// Desktop is preferred, then Documents, then the roaming application data path.
				// For a product named App the folder is <desktop>\AppDATA.
				string appd = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				if (appd.Length == 0)
					appd = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
				if (appd.Length == 0)
					appd = Application.UserAppDataPath;
				var direc = (appd + "\\" + Application.ProductName + "DATA").ToDirectory();
				return direc;
			}
		}
		/// <summary>フォルダ選択ダイアログを返します。</summary>
		public static DirectoryInfo GetFolder( DirectoryInfo initialDir = null, string title = null, params Environment.SpecialFolder[] roots )
		{
			return FileSystemExtensions.GetFolder(initialDir, title, roots);
		}

		public static FileInfo[] GetDropFiles( string message = "Drop Files", string title = "Drop Files" )
		{
			// Null texts become empty strings so they can be assigned to the form and label.
			message = message ?? "";
			title = title ?? "";
			var form = new DialogFormCore
			{
				Text = title,
				TopMost = true,
				Width = 200,
				Height = 100,
				ControlBox = true,
			};
			var lbl = new Label
			{
				Text = message,
				AutoSize = false,
				TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
				Dock = DockStyle.Fill,
			};
			form.Controls.Add(lbl);
			// This stays null when the window is closed without a drop.
			FileInfo[] result = null;
			var dd = new DragDropFiles();
			dd.SetDragDrop(lbl);
			// Storing the files and closing the form ends ShowDialog, which then returns what was
			// dropped.
			dd.DragDroped += ( files ) =>
			{
				result = files;
				form.Close();
			};
			form.Load += ( _, __ ) =>
			{
				// On load, the window is placed a quarter of the way across and down the primary
				// screen's working area.
				form.Left = Screen.PrimaryScreen.WorkingArea.Width / 4;
				form.Top = Screen.PrimaryScreen.WorkingArea.Height / 4;
			};
			form.ShowDialog();
			return result;
		}

		#endregion
	}
}
