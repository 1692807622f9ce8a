/*
 * Gives an IFileIO<T> a name as a FileKind; extensions, reads and writes all pass straight through
 * to the wrapped instance.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.IO
{
	[Serializable]
	class FileIONamed<T> : FileKind, IFileIO<T>
	{
		readonly IFileIO<T> _io;

		public FileIONamed(IFileIO<T> io, string name) : base(name, io.Extensions) => _io = io;

		public sealed override IEnumerable<string> Extensions => _io.Extensions;

		public bool Write(StreamInfo streamInfo, T data) => _io.Write(streamInfo, data);

		public T Read(StreamInfo streamInfo, T @default) => _io.Read(streamInfo, @default);
	}
}
