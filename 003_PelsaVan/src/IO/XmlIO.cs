/*
 * Reads and writes XML files. XmlIO saves and loads an XmlChain document, and XmlIO<T> stores any
 * T with DataContractSerializer. The serializer is not kept when the object is serialized; it is
 * rebuilt in OnDeserialization, which the constructor also calls, so an instance made either way
 * has one.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace PelsaVan.IO
{
	[Serializable]
	sealed class XmlIO : FileKind, IFileIO<Xml.XmlChain>
	{
		internal XmlIO( System.Collections.Generic.IList<string> extensions )
			: base( "Xml File", extensions )
		{
		}

		public bool Write( StreamInfo streamInfo, Xml.XmlChain data )
		{
			Checker.ArgumentNotNull( streamInfo, 1 );
			Checker.ArgumentNotNull( data, 1 );

			// Saves the chain's whole owner document.
			using( var stream = streamInfo.GetWriter() )
				data.GetOwnerDocument().Save( stream );

			return true;
		}
		public Xml.XmlChain Read( StreamInfo streamInfo, Xml.XmlChain @default )
		{
			// @default is not used.
			var result = Xml.XmlChain.LoadDocument( streamInfo );

			return result;
		}
	}

	[Serializable]
	sealed class XmlIO<T> : FileKind, IFileIO<T>, IDeserializationCallback
	{
		Type[] _types;

		[NonSerialized]
		DataContractSerializer _serializer;

		internal XmlIO( string name, System.Collections.Generic.IList<string> extensions, Type[] types )
			: base( name, extensions )
		{
			_types = types;

			OnDeserialization( null );
		}

		public void OnDeserialization( object sender )
		{
			// Without a type list, the known types are a one-element sequence built from
			// TypeInference.Cache for T.
			_serializer = new DataContractSerializer( typeof( T ), _types ?? TypeInference.Cache<Type>( typeof( T ) ).Repeat( 1 ) );
		}

		public bool Write( StreamInfo streamInfo, T data )
		{
			Checker.ArgumentNotNull( streamInfo, 1 );
			Checker.ArgumentTrue( data != null, 1 );

			// Serialization and XML errors are reported through Checker.Inform and give false; any
			// other exception propagates.
			using( var stream = streamInfo.GetWriter() )
			{
				try
				{
					_serializer.WriteObject( stream, data );

					return true;
				}
				catch( SerializationException e )
				{
					Checker.Inform( e, Consoles.ErrorInternal );
				}
				catch( XmlException e )
				{
					Checker.Inform( e, Consoles.ErrorInternal );
				}
			}
			return false;
		}
		public T Read( StreamInfo streamInfo, T @default )
		{
			Checker.ArgumentNotNull( streamInfo, 1 );

			// On a serialization or XML error the read returns @default instead.
			using( var stream = streamInfo.GetReader() )
			{
				try
				{
					var obj = _serializer.ReadObject( stream );
					return (T)obj;
				}
				catch( SerializationException e )
				{
					Checker.Inform( e, Consoles.ErrorInternal );
				}
				catch( XmlException e )
				{
					Checker.Inform( e, Consoles.ErrorInternal );
				}
			}
			return @default;
		}
	}
}
