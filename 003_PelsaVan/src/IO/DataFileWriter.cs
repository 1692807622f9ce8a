/*
 * Collects two tables in memory, a detail table and an abstract table, each written by its own
 * TableWriter into a StringBuilder, and saves each buffer to a file in a chosen directory. A file
 * name is the given name plus a suffix for its table, and the suffix setters keep the two suffixes
 * distinct. Loading reads a saved file back with the format of the matching writer. A save writes
 * only to a file that does not yet exist, and clears the buffer after writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PelsaVan.IO
{
	public class DataFileWriter : ComponentModel.PelsaVanCore.NonElement, IDisposable
	{
		/// <summary>
		/// Capacity is counted in chars, so each builder reserves 134,217,728 chars up front.
		/// </summary>
		readonly StringBuilder _builder_detail = new StringBuilder(128 * 1024 * 1024);
		readonly StringBuilder _builder_abstract = new StringBuilder(128 * 1024 * 1024);
		readonly System.Text.Encoding _encoding_detail = TextEncorders.Default;
		readonly System.Text.Encoding _encoding_abstract = TextEncorders.Default;
		readonly TableWriter _writer_detail;
		readonly TableWriter _writer_abstract;
		string _footer_detail = ".csv";
		string _footer_abstract = ".txt";
		DirectoryInfo _dir;

		public DataFileWriter( TextWriterOptions options = TextWriterOptions.Xsv | TextWriterOptions.FormatedNumber | TextWriterOptions.FormatedNumberExp | TextWriterOptions.ExpandTable,
			TextWriterOptions optionsForAbstract = TextWriterOptions.Console | TextWriterOptions.JoinedOther | TextWriterOptions.XsvSeparatorSpace
				| TextWriterOptions.FormatedNumber | TextWriterOptions.FormatedNumberExp | TextWriterOptions.FormatedNumberMinValueIsNull | TextWriterOptions.ExpandTable
				| TextWriterOptions.ExceptionType | TextWriterOptions.ExceptionMessage | TextWriterOptions.ExceptionStackTrace | TextWriterOptions.ExceptionInner,
			Encoding encoding = null )
		{
			// When none of Xsv, XsvSeparatorSpace or ValueCatcher is set, Xsv is added.
			// TableHeader is added to both writers whatever options are given.
			if( (options & TextWriterOptions.Xsv) == 0 && (options & TextWriterOptions.XsvSeparatorSpace) == 0 && (options & TextWriterOptions.ValueCatcher) == 0 )
			{
				options |= TextWriterOptions.Xsv;
			}
			_writer_detail = TextWriters.TableWriter( options | TextWriterOptions.TableHeader, baseWriter: new StringWriter( _builder_detail ) );
			_writer_abstract = TextWriters.TableWriter( optionsForAbstract | TextWriterOptions.TableHeader, baseWriter: new StringWriter( _builder_abstract ) );
			_dir = Files.DeskTop;
			_encoding_detail = encoding ?? _encoding_detail;
			// The abstract table always takes the detail table's encoding.
			_encoding_abstract = _encoding_detail;

			// An Xsv detail format sets the suffix through the Footer setter. For example, an
			// extension of "txt" gives ".txt", which equals the abstract suffix, so the abstract
			// suffix becomes ".abst.txt".
			if( _writer_detail.GetFormat() is Text.XsvFormat )
			{
				Footer = "." + ((Text.XsvFormat)_writer_detail.GetFormat()).FileExtension;
			}
		}

		public DirectoryInfo Directory
		{
			get { return _dir; }
			// A null value is ignored and the current directory is kept.
			set { _dir = value ?? _dir; }
		}

		public string Footer
		{
			get { return _footer_detail; }
			set
			{
				_footer_detail = value ?? _footer_detail;
				if( _footer_detail == _footer_abstract )
				{
					_footer_abstract = ".abst" + _footer_abstract;
				}
			}
		}
		public string FooterForAbstract
		{
			get { return _footer_abstract; }
			set
			{
				_footer_abstract = value ?? _footer_abstract;

				if( _footer_detail == _footer_abstract )
				{
					_footer_detail = ".detail" + _footer_detail;
				}
			}
		}
		public TableWriter Writer
		{
			get { return _writer_detail; }
		}
		public TableWriter WriterForAbstract
		{
			get { return _writer_abstract; }
		}

		ITextIO GetFileIO( bool detail )
		{
			var encoding = detail ? _encoding_detail : _encoding_abstract;
			var footer = detail ? _footer_detail : _footer_abstract;
			var title = detail ? "detail" : "abstract";
			// The extension given to Files.Text is the text after the suffix's last dot. For
			// example, ".abst.txt" gives "txt".
			var io = Files.ChangeName( Files.Text( encoding, footer.Split('.').LastOrDefault("") ), "file-" + title );

			return io;
		}
		public FileInfo GetDetailFile( string title )
		{
			var io = GetFileIO( true );
			io.ResetLastAccess( FileOpenOptions.Select );

			var result = io.GetFile( FileOpenOptions.LastAccess, Directory, title );

			return result;
		}
		public FileInfo GetAbstractFile( string title )
		{
			var io = GetFileIO( false );
			io.ResetLastAccess( FileOpenOptions.Select );

			var result = io.GetFile( FileOpenOptions.LastAccess, Directory, title );

			return result;
		}

		public IEnumerable<string[]> LoadTextValues( FileInfo file )
		{
			return LoadTextValuesCore( file, _encoding_detail, _writer_detail.GetFormat() );
		}
		public IEnumerable<string[]> LoadTextValuesForAbstract( FileInfo file )
		{
			return LoadTextValuesCore( file, _encoding_abstract, _writer_abstract.GetFormat() );
		}

		/// <summary>
		/// Returns null when format or file is null, when the file is missing, when the format is
		/// neither XsvFormat nor MatrixFormat, or when loading throws, since every exception is
		/// caught.
		/// </summary>
		static IEnumerable<string[]> LoadTextValuesCore( FileInfo file, Encoding encoding, object format )
		{
			try
			{
				if( format == null || file == null || !file.Exists )
				{
					return null;
				}

				ITextValueIO io = null;
				if( format is Text.XsvFormat )
				{
					io = Files.Xsv( (Text.XsvFormat)format, encoding );
				}
				else if( format is Text.MatrixFormat )
				{
					io = Files.Table( (Text.MatrixFormat)format, encoding );
				}
				if( io == null )
				{
					return null;
				}

				var result = io.Load( file, FileOpenOptions.LastAccess );
				return result;
			}
			catch( Exception )
			{
			}
			return null;
		}
		public void ClearData()
		{
			_builder_detail.Clear();
			_builder_abstract.Clear();
		}
		public bool FileExists( string name )
		{
			var detail = GetFileDetail( name );
			var abst = GetFileAbstract( name );
			// True only when both the detail file and the abstract file exist.
			var result = detail != null && abst != null && detail.Exists && abst.Exists;

			return result;
		}
		public FileInfo GetFileDetail( string name )
		{
			var result = GetFile( _dir, name, _footer_detail );
			return result;
		}
		public FileInfo GetFileAbstract( string name )
		{
			var result = GetFile( _dir, name, _footer_abstract );
			return result;
		}
		static FileInfo GetFile( DirectoryInfo dir, string name, string footer )
		{
			Checker.ArgumentNotNull( name, 1 );
			Checker.ArgumentTrue( name.Length > 0, 1 );

			FileInfo result;
			// A name containing "*" is a pattern. The first matching file is returned, or null
			// when the directory is missing or nothing matches.
			if( name.Contains( "*" ) )
			{
				if( !dir.Exists )
				{
					return null;
				}
				result = dir.GetRelativeFiles( name + footer ).FirstOrDefault();
				return result;
			}

			result = dir.GetRelativeFile( name + footer );
			return result;
		}

		public void Save( string name )
		{
			SaveDetail( name );
			SaveAbstract( name );
		}
		public void SaveDetail( string name )
		{
			SaveDetail( GetFileDetail( name ) );
		}
		public void SaveAbstract( string name )
		{
			SaveAbstract( GetFileAbstract( name ) );
		}
		public void SaveDetail( FileInfo file )
		{
			Save( file, _builder_detail, _encoding_detail );
		}
		public void SaveAbstract( FileInfo file )
		{
			Save( file, _builder_abstract, _encoding_abstract );
		}
		static void Save( FileInfo file, StringBuilder builder, Encoding encoding )
		{
			Checker.ArgumentNotNull( file, 2 );

			// An existing file is left untouched and the buffer is not cleared, so its text stays
			// for a later save under another name.
			if( file.Exists )
			{
				return;
			}

			Files.Text( encoding ).CompositeBase.Save( builder.ToString(), file, FileOpenOptions.SaveDefault, true );
			builder.Clear();
		}

		public override string ToString()
		{
			return "data file on " + _dir.Name;
		}

		#region IDisposable メンバ

		/// <summary>
		/// Disposes only the two writers. The buffers keep their text until ClearData or a save.
		/// </summary>
		void IDisposable.Dispose()
		{
			_writer_detail.Dispose();
			_writer_abstract.Dispose();
		}

		#endregion
	}
}
