using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelsaVan.IO
{
	[Serializable]
	sealed class BinarySerializerIO<T> : FileKind, IFileIO<T>, IDeserializationCallback
	{
		/// <summary>
		/// The formatter is not serialized with this object. OnDeserialization recreates it once
		/// the object itself has been deserialized.
		/// </summary>
		[NonSerialized]
		BinaryFormatter _serializer;

		internal BinarySerializerIO( string name, System.Collections.Generic.IList<string> extensions )
			: base( name, extensions )
		{
			// Calls the deserialization callback so that constructed and deserialized instances
			// get their formatter the same way.
			OnDeserialization( null );
		}

		public void OnDeserialization( object sender )
		{
			_serializer = new BinaryFormatter();
		}

		public bool Write( StreamInfo streamInfo, T data )
		{
			Checker.ArgumentNotNull( streamInfo, 1 );
			Checker.ArgumentTrue( data != null, 1 );

			using( var stream = streamInfo.GetWriter() )
			{
				try
				{
					_serializer.Serialize( stream, data );

					return true;
				}
				catch( SerializationException e )
				{
					Checker.Inform( e );
				}
			}
			return false;
		}
		public T Read( StreamInfo streamInfo, T @default )
		{
			Checker.ArgumentNotNull( streamInfo, 1 );

			using( var stream = streamInfo.GetReader() )
			{
				try
				{
					// Only SerializationException is caught, and it yields @default. Any other
					// exception, such as a failed cast to T, propagates.
					var obj = (T)_serializer.Deserialize( stream );
					return obj;
				}
				catch( SerializationException e )
				{
					Checker.Inform( e );
				}
			}
			return @default;
		}
	}
}
