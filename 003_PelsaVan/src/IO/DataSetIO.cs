/*
 * Saves a data set as an XML-serialized array of its tables' schemes. Loading rebuilds the tables
 * from such an array into the given instance, or into a new one when null is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.IO
{
	[Serializable]
	class DataSetIO<T> : FileKind, IFileIO<T> where T : Data.DataSet, new()
	{
		DataSetIO( XmlIO<Data.DataTableCore.Scheme[]> schemeIO )
			: base( schemeIO.Name, schemeIO.Extensions )
		{
			_scheme_io = schemeIO;
		}
		/// <summary>
		/// The serializer's known types are the DataTableCore serializing types plus typeList, with
		/// duplicates removed.
		/// </summary>
		internal DataSetIO( string name, IList<string> extensions, Type[] typeList )
			: this( new XmlIO<Data.DataTableCore.Scheme[]>( name, extensions,
								Data.DataTableCore.GetSerializingTypes().Concat( typeList ).Distinct().ToArray() ) )
		{
		}

		readonly XmlIO<Data.DataTableCore.Scheme[]> _scheme_io;

		public bool Write( StreamInfo streamInfo, T data )
		{
			var schemes = data.GetTables().Select( t => t.GetScheme() ).ToArray();

			var result = _scheme_io.Write( streamInfo, schemes );

			return result;
		}
		public T Read( StreamInfo streamInfo, T @default )
		{
			if( @default == null )
			{
				@default = new T();
			}
			var schemes = _scheme_io.Read( streamInfo, null );
			@default.MakeTables( schemes );

			return @default;
		}
	}
}
