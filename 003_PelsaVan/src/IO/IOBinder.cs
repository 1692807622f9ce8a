/*
 * Pairs a file format with a getter and a setter, so data can be loaded from a file straight into
 * its destination and saved from its source. The abstract base takes its name and extensions from
 * Base, the wrapped format. IOBinder<T> wires them to an IFileIO<T>, with optional predicates that
 * can switch loading or saving off.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PelsaVan.IO
{
	public abstract class IOBinder : FileKind
	{
		/// <summary>
		/// Empty values are passed because Name and Extensions are overridden to read from Base.
		/// </summary>
		internal IOBinder()
			: base( "", "" )
		{
		}

		public sealed override string Name
		{
			get { return Base.Name; }
		}
		public sealed override IEnumerable<string> Extensions
		{
			get { return Base.Extensions; }
		}
		public abstract Type DataType
		{
			get;
		}

		public abstract bool SetData( object data );

		public sealed override string ToString()
		{
			var result = Base.ToString() + "Binder";

			return result;
		}

		public abstract bool CanLoad
		{
			get;
		}
		public abstract bool CanSave
		{
			get;
		}
		public abstract bool LoadAndSet( FileInfo file );
		public abstract void SaveData( FileInfo file, FileOpenOptions option = FileOpenOptions.SaveDefault );
		public abstract IFileKind Base
		{
			get;
		}

	}
	class IOBinder<T> : IOBinder
	{
		internal IOBinder( IFileIO<T> io, Predicate<T> loadSetter, Func<T> saveGetter,
			Predicate canLoad, Predicate canSave )
		{
			Checker.ArgumentNotNull( io, 1 );

			_io = io;

			_load_setter = loadSetter;
			_save_getter = saveGetter;
			// A null predicate keeps the field initializer, which always returns true.
			_can_load = canLoad ?? _can_load;
			_can_save = canSave ?? _can_save;
		}
		readonly IFileIO<T> _io;
		readonly Predicate<T> _load_setter;
		readonly Func<T> _save_getter;

		readonly Predicate _can_load = () => true;
		readonly Predicate _can_save = () => true;

		/// <summary>
		/// Returns false for data that is not a T, null included; otherwise it returns the setter's
		/// result.
		/// </summary>
		public sealed override bool SetData( object data )
		{
			if( data is T )
			{
				var result = _load_setter( (T)data );
				return result;
			}
			return false;
		}

		public sealed override Type DataType
		{
			get { return typeof( T ); }
		}
		public sealed override IFileKind Base
		{
			get { return _io; }
		}
		public sealed override bool CanSave
		{
			// Saving needs both a getter and a true predicate, just as CanLoad needs both a setter
			// and a true predicate.
			get { return _save_getter != null && _can_save(); }
		}
		public sealed override bool CanLoad
		{
			get { return _load_setter != null && _can_load(); }
		}
		public sealed override bool LoadAndSet( FileInfo file )
		{
			Checker.ArgumentNotNull( file, 1 );
			Checker.StateTrue( CanLoad, 1 );

			// Loads with default(T) as the fallback and returns whatever the setter reports.
			var result = _load_setter( _io.Load( file, FileOpenOptions.LastAccess, default( T ) ) );

			return result;
		}
		public sealed override void SaveData( FileInfo file, FileOpenOptions option = FileOpenOptions.SaveDefault )
		{
			Checker.ArgumentNotNull( file, 1 );
			Checker.StateTrue( CanSave, 1 );

			_io.Save( _save_getter(), file, option );
		}
	}
}
