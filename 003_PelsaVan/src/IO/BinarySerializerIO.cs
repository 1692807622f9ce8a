/*
 * Saves and loads a T through BinaryFormatter, letting a read bind only types reachable from T.
 * The formatter is not serialized, so both the constructor and the deserialization callback build
 * it. Write and Read report a SerializationException through Checker.Inform, then return false or
 * the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace PelsaVan.IO
{
	[Serializable]
	sealed class BinarySerializerIO<T> : FileKind, IFileIO<T>, IDeserializationCallback
	{
		[NonSerialized]
		BinaryFormatter _serializer;

		internal BinarySerializerIO( string name, System.Collections.Generic.IList<string> extensions )
			: base( name, extensions )
		{
			// Reuses the callback so the constructor and deserialization set up the formatter the
			// same way.
			OnDeserialization( null );
		}

		public void OnDeserialization( object sender )
		{
			// Reading binds only the types a file of T can hold (see ExpectedTypesBinder).
			_serializer = new BinaryFormatter { Binder = new ExpectedTypesBinder() };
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
					// Only SerializationException is caught; stream errors still propagate.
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
					// A root object that is not a T throws InvalidCastException, which is not
					// caught.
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

		/// <summary>
		/// Binds only T and the types reachable from it: element types, generic arguments with their
		/// default comparers and key-value pairs (as the generic collections store them), and the
		/// types of serialized fields. Any other type in the file stops the read.
		/// </summary>
		sealed class ExpectedTypesBinder : SerializationBinder
		{
			readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

			internal ExpectedTypesBinder()
			{
				Add( typeof( T ) );
			}
			void Add( Type type )
			{
				// The ContainsKey check stops the recursion on self-referencing field types, such
				// as a node holding a field of its own type.
				if( type == null || type.FullName == null || _types.ContainsKey( type.FullName ) )
					return;
				_types.Add( type.FullName, type );
				Add( type.GetElementType() );
				var args = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
				foreach( var arg in args )
				{
					Add( arg );
					// For a Dictionary<string,int> this adds the runtime type of
					// EqualityComparer<string>.Default, because the dictionary serializes its
					// comparer.
					Add( typeof( EqualityComparer<> ).MakeGenericType( arg ).GetProperty( "Default" ).GetValue( null ).GetType() );
					Add( typeof( Comparer<> ).MakeGenericType( arg ).GetProperty( "Default" ).GetValue( null ).GetType() );
				}
				if( args.Length == 2 )
					Add( typeof( KeyValuePair<,> ).MakeGenericType( args ) );
				// Climbs the base chain while each level is serializable, since every level
				// declares its own fields.
				for( var t = type; t != null && t.IsSerializable; t = t.BaseType )
					foreach( var field in t.GetFields( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly ) )
						if( !field.IsNotSerialized )
							Add( field.FieldType );
			}
			public override Type BindToType( string assemblyName, string typeName )
			{
				Type type;
				// The lookup uses the full type name only and ignores assemblyName.
				if( _types.TryGetValue( typeName, out type ) )
					return type;
				throw new SerializationException( "Not a type expected in the file: " + typeName );
			}
		}
	}
}
