/*
 * Gives file-backed and plain-stream-backed data one interface for opening readers and writers,
 * either as raw streams or as text. FromStream and FromFile pick one of the two nested subclasses,
 * which are the only possible ones because the constructor is private. Each subclass supplies
 * GetReaderImpl and GetWriterImpl. The public Get methods check that the returned stream can read
 * or write, then either throw or, in the OrNull and OrDefault forms, report the error and return
 * null or the given default.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.IO
{
	public abstract class StreamInfo : ElementValue<StreamInfo>
	{
		/// <summary>
		/// A FileStream itself is not kept; only its Name is used to build a file-based instance
		/// with default options. A null stream becomes Stream.Null.
		/// </summary>
		public static StreamInfo FromStream(Stream stream)
		{
			var fs = stream as FileStream;
			if (fs != null)
				return FromFile( FileSystemExtensions.ToFile(fs.Name), FileOpenOptions.SaveDefault );
			
			var si = new BaseStreamInfo(stream ?? Stream.Null);
			return si;
		}
		public static StreamInfo FromFile(FileInfo file, FileOpenOptions fileWriteOption = FileOpenOptions.SaveDefault)
		{
			Checker.ArgumentNotNull( file, 1 );
			
			var si = new FileStreamInfo(file, fileWriteOption);
			return si;
		}
		
		protected abstract Stream GetWriterImpl();
		protected abstract Stream GetReaderImpl();
		
		protected virtual Stream BaseStream{ get { return null; } }
		
		public virtual FileInfo File{ get { return null; } }
		public virtual FileOpenOptions FileWriteOption { get { return FileOpenOptions.SaveDefault; } }
		
		/// <summary>
		/// Throws when the subclass returns null or a stream that cannot write, for example when
		/// the base stream is read-only.
		/// </summary>
		public Stream GetWriter()
		{
			var s = GetWriterImpl();
			if (s == null || !s.CanWrite)
				throw Checker.NotSupported(1, "the stream is invalid");
			return s;
		}
		public Stream GetReader()
		{
			var s = GetReaderImpl();
			if (s == null || !s.CanRead)
				throw Checker.NotSupported(1, "the stream is invalid");
			return s;
		}
		public Stream GetWriterOrNull()
		{
			try
			{
				var s = GetWriterImpl();
				if (s == null || !s.CanWrite)
					return null;
				return s;
			}
			catch(Exception e){ Checker.Inform(e);	}
			return null;
		}
		public Stream GetReaderOrNull()
		{
			try
			{
				var s = GetReaderImpl();
				if (s == null || !s.CanRead)
					return null;
				return s;
			}
			catch(Exception e){	Checker.Inform(e);	}
			return null;
		}
		/// <summary>
		/// The reader opens on the first enumeration and is disposed when enumeration ends. A
		/// source that cannot be opened yields nothing, and an IOException mid-read is reported to
		/// Console.Error and ends the sequence.
		/// </summary>
		public IEnumerable<string> ReadLines(Encoding encoding = null)
		{
			using (var r = GetTextReaderOrDefault(encoding))
			{
				if (r == null) yield break;
				
				while (true)
				{
					string line;
					try
					{
						line = r.ReadLine();
					}
					catch(IOException e)
					{
						Checker.Inform(e, Console.Error);
						yield break;
					}
					if (line == null) yield break;
					yield return line;
				}
			}
		}
		
		public StreamWriter GetTextWriter(Encoding encoding = null)
		{
			var s = new StreamWriter( GetWriter(), encoding ?? TextEncorders.Default );
			
			return s;
		}
		public StreamReader GetTextReader(Encoding encoding = null)
		{
			var s = new StreamReader( GetReader(), encoding ?? TextEncorders.Default );
			
			return s;
		}
		
		public StreamWriter GetTextWriterOrDefault(Encoding encoding = null, StreamWriter @default = null)
		{
			var s = GetWriterOrNull();
			if (s == null) return @default;
			try
			{
				var writer = new StreamWriter( s, encoding ?? TextEncorders.Default );
				return writer;
			}
			catch(Exception e){ Checker.Inform(e); }
			return @default;
		}
		public StreamReader GetTextReaderOrDefault(Encoding encoding = null, StreamReader @default = null)
		{
			var s = GetReaderOrNull();
			if (s == null) return @default;
			try
			{
				var reader = new StreamReader( s, encoding ?? TextEncorders.Default );
				return reader;
			}
			catch(Exception e){ Checker.Inform(e); }
			return @default;
		}
		
		/// <summary>
		/// Reads in 1024-byte chunks bounded by stream.Length, so the stream must report its
		/// length; a 2500-byte stream is read as 1024, 1024 and 452 bytes.
		/// </summary>
		public IEnumerable<byte> ReadBytes()
		{
			using (var stream = GetReader())
			{
				var buffer = new byte[ 1024 ];
				for (var i = 0; i < stream.Length; i += buffer.Length)
				{
					var read_length = (int)Math.Min( buffer.Length, stream.Length - i );
					stream.Read( buffer, 0, read_length );
					for (int j = 0; j < read_length; j++) yield return buffer[j];
				}
			}
		}
		
		private StreamInfo(){}
		
		sealed class FileStreamInfo : StreamInfo
		{
			readonly FileInfo _file;
			readonly FileOpenOptions _option;
			
			public FileStreamInfo(FileInfo file, FileOpenOptions option)
			{
				_file = file;
				// The Save flag is always added here and stripped again in GetWriterImpl, so
				// FileWriteOption reports it while mode selection ignores it.
				_option = option | FileOpenOptions.Save;
			}
			public sealed override FileInfo File { get{ return _file; } }
			public sealed override FileOpenOptions FileWriteOption { get{ return _option; } }
			
			protected sealed override Stream GetWriterImpl()
			{
				var file = File;
				var option = FileWriteOption & ~FileOpenOptions.Save;
				// The default Create makes or truncates the file. Add switches to Append, and New
				// switches to CreateNew only when Add is absent.
				var mode = FileMode.Create;
				
				if ((option & FileOpenOptions.Add) != 0) mode = FileMode.Append;
				else if ((option & FileOpenOptions.New) != 0) mode = FileMode.CreateNew;
				
				// If backing up the existing file fails, the error propagates unless ChangeName or
				// Override is set; Override also forces Create, so the file is overwritten.
				if ((option & FileOpenOptions.Backup) != 0)
				{
					try
					{
						file.RemoveFileByBackup();
					}
					catch(Exception e)
					{
						if ((option & FileOpenOptions.ChangeName) == 0 &&
								(option & FileOpenOptions.Override) == 0)
							throw;
						if ((option & FileOpenOptions.Override) != 0)
							mode = FileMode.Create;
						Checker.Inform(e, Consoles.ErrorInternal);
					}
				}
				// Each candidate is built from the original file, with suffixes from 0 upward
				// until no file exists; name a with extension .txt tries a-0.txt, then a-1.txt,
				// and so on.
				if ((option & FileOpenOptions.ChangeName) != 0)
				{
					var src_file = file;
					int i = 0;
					while (file.Exists)
					{
						file = src_file.ChangeName( (name, ext)=>name+"-"+i+ext );
						i++;
					}
				}
				
				// Creates the target directory first so that opening the FileStream does not fail
				// on a missing folder.
				file.Directory.CreateDirectory();
				
				var stream = new FileStream( file.FullName, mode, FileAccess.Write );
				
				return stream;
			}
			protected sealed override Stream GetReaderImpl()
			{
				// A missing file gives null, which GetReader turns into an exception and
				// GetReaderOrNull returns as null.
				if (!File.Exists)
					return null;
				
				var stream = File.OpenRead();
				
				return stream;
			}
			public sealed override bool Equals(StreamInfo other)
			{
				// Equal only to another file-based instance with the same path.
				return
						other == null || other.GetType() != typeof( FileStreamInfo ) ? false :
						_file.PathEquals( other.File );
			}
			public sealed override int GetHashCode(){ return _file.GetHashCode(); }
			public sealed override string ToString(){ return _file.FullName; }
		}
		sealed class BaseStreamInfo : StreamInfo
		{
			readonly Stream _base;
			
			public BaseStreamInfo(Stream @base)
			{
				_base = @base;
			}
			
			protected sealed override Stream BaseStream { get { return _base; } }
			
			protected sealed override Stream GetWriterImpl()
			{
				if (!_base.CanWrite)
					return null;
				return new UncloseStream(_base);
			}
			protected sealed override Stream GetReaderImpl()
			{
				if (!_base.CanRead)
					return null;
				// Each reader starts from position 0 so repeated reads see the whole stream, which
				// requires a seekable base.
				_base.Position = 0;
				return new UncloseStream(_base);
			}
			
			public sealed override bool Equals(StreamInfo other)
			{
				// Equal only to another stream-based instance whose base stream is equal.
				return
						other == null || other.GetType() != typeof( BaseStreamInfo ) ? false :
						_base.Equals( other.BaseStream );
			}
			public sealed override int GetHashCode(){ return _base.GetHashCode(); }
			public sealed override string ToString(){ return _base.ToString(); }
		}
	}
}
