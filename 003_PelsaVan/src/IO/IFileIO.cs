/*
 * File format contracts: a kind has a name and extensions, and IFileIO reads and writes one value
 * through a StreamInfo. Read also takes a value of the same type. Text and table variants build on
 * lines and rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PelsaVan.ComponentModel;

namespace PelsaVan.IO
{
    public interface IFileIO<T> : IFileKind
    {
        Boolean Write(StreamInfo streamInfo, T data);
        T Read(StreamInfo streamInfo, T @default);
    }

    public interface ITextIO : IFileIO<IEnumerable<String>>, IComposite<IFileIO<String>>
    {
        Encoding Encoding { get; set; }
    }

    public interface IFileKind : IEquatable<IFileKind>
    {
        String Name { get; }
        IEnumerable<String> Extensions { get; }
    }
    
    public interface ITextValueIO : IFileIO<IEnumerable<String[]>>, IComposite<ITextIO>
    {
        TableWriter MakeWriter(TextWriter baseWriter);
        /// <summary>
        /// Sprit turns text lines into rows of string fields.
        /// </summary>
        IEnumerable<String[]> Sprit(IEnumerable<String> lines);
    }
}
