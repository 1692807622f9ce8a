/*
 * Named wrappers for text readers and writers: line-level I/O forwards to the wrapped ITextIO,
 * while the value variant also forwards row splitting, table writing and string[] row I/O to its
 * ITextValueIO.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
	[Serializable]
	class TextIONamed : FileIONamed<IEnumerable<string>>, ITextIO, IFileIO<string>
	{
		readonly ITextIO _io;

		internal TextIONamed(ITextIO io, string name) : base(io, name) => _io = io;
		
		public Encoding Encoding { get => _io.Encoding; set => _io.Encoding = value; }

		/// <summary>
		/// Returns this wrapper rather than the wrapped one, so whole-string reads and writes still
		/// go through the explicit members below to the wrapped CompositeBase.
		/// </summary>
		public IFileIO<string> CompositeBase => this;

		bool IFileIO<string>.Write(StreamInfo streamInfo, string data) => _io.CompositeBase.Write(streamInfo, data);

		string IFileIO<string>.Read(StreamInfo streamInfo, string @default) => _io.CompositeBase.Read(streamInfo, @default);
	}
	[Serializable]
	class TextValueIONamed : TextIONamed, ITextValueIO, IComposite<ITextIO>
	{
		readonly ITextValueIO _io;

		/// <summary>
		/// The base is built on io.CompositeBase, so line-based members use that object while
		/// row-based members use io itself.
		/// </summary>
		internal TextValueIONamed(ITextValueIO io, string name) : base(io.CompositeBase, name) => _io = io;

		public TableWriter MakeWriter(TextWriter baseWriter) => _io.MakeWriter(baseWriter);

		public IEnumerable<string[]> Sprit(IEnumerable<string> lines) => _io.Sprit(lines);

		bool IFileIO<IEnumerable<string[]>>.Write(StreamInfo streamInfo, IEnumerable<string[]> data)
			=> ((IFileIO<IEnumerable<string[]>>)_io).Write(streamInfo, data);
		IEnumerable<string[]> IFileIO<IEnumerable<string[]>>.Read(StreamInfo streamInfo, IEnumerable<string[]> @default)
			=> ((IFileIO<IEnumerable<string[]>>)_io).Read(streamInfo, @default);

		ITextIO IComposite<ITextIO>.CompositeBase => this;
	}
}
