using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.Linq.Expressions;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.IO
{
	/// <summary>Stores multiple selectors as columns with a record.
	/// </summary>
	public class RecordSelector
		: DataHeadSetCore<ColumnSelector>
	{
		private readonly IList<ColumnSelector> _selectors
			= new List<ColumnSelector>();

		#region Implement Abstract Members
		/// <inheritdoc />
		protected sealed override ColumnSelector GetValue ( Int32 index )
		{
			return _selectors[index].ShouldNotBeNull ( 1 );
		}

		/// <inheritdoc />
		protected sealed override Int32 CountImpl ()
		{
			return _selectors.Count;
		} 
		#endregion

		/// <summary>Check whether the index is in the collection or not.
		/// </summary>
		/// <param name="columnIndex">The index of the column to be checked.</param>
		/// <returns>If there is a column of the index, then true. Or false.</returns>
		public Boolean ContainsKey ( Int32 columnIndex )
		{
			if ( columnIndex < 0 || _selectors.Count <= columnIndex )
				return false;

			return _selectors[columnIndex] != null;
		}

		#region Constructors
		/// <summary>Construct the selector with no initial selectors.
		/// </summary>
		/// <seealso cref="RecordSelector"/>.
		public RecordSelector ()
			: base ()
		{
		}

		/// <summary>Construct with headers.
		/// </summary>
		/// <param name="headers">Headers of the columns which will be available to chage.</param>
		/// <exception cref="ArgumentNullException"><paramref name="headers"/> is null.</exception>
		public RecordSelector ( IVector<IDataHead> headers )
		{
			Checker.ArgumentNotNull ( headers, 1 );

			headers.Eval ( head => Add ( head ) );
		} 
		#endregion

		/// <summary>Make the selector from the data type with inspection.
		/// </summary>
		/// <param name="name">The name of the data.</param>
		/// <param name="dataType">The type of the destination.</param>
		/// <param name="labelComparer">The comparer to search columns by the label. If null, then match label by the StringLookup.</param>
		/// <param name="maxNest">The dipth of finding.</param>
		/// <returns></returns>
		public ColumnSelector MakeSelector (Type dataType, String name = null, IEqualityComparer<String> labelComparer = null, Int32 maxNest = 1)
		{
			return MakeSelectorCore ( name, labelComparer, maxNest, dataType );
		}

		/// <summary>Make the selector from the data type with inspection.
		/// </summary>
		/// <typeparam name="T">The type of the destination.</typeparam>
		/// <param name="name">The name of the data.</param>
		/// <param name="default"></param>
		/// <param name="labelComparer">The comparer to search columns by the label. If null, then match label by the StringLookup.</param>
		/// <param name="maxNest">The dipth of finding.</param>
		/// <returns></returns>
		public ColumnSelector<T> MakeSelector<T> ( String name = null, T @default = default ( T ), IEqualityComparer<String> labelComparer = null, Int32 maxNest = 1 )
		{
			return MakeSelectorCore ( name, labelComparer, maxNest, typeof ( T ) ) as ColumnSelector<T>;
		}

		/// <summary>Make the lambda expression to create the data type from the members given as parameters.
		/// </summary>
		/// <param name="dataType">The type of the destination.</param>
		/// <param name="maxNest">The depth of finding.</param>
		/// <param name="parameters">The expressions of the members used as the parameters.</param>
		/// <returns>The lambda expression which takes the used parameters.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="parameters"/> is null.</exception>
		public static LambdaExpression MakeLambdaExpression ( Type dataType, Int32 maxNest, params Expression<Func<Object>>[] parameters )
		{
			Checker.ArgumentNotNull ( parameters, 1 );

			var ex_parameters = parameters.Where ()
				.Select ( param => TypeInference.TypeSwitch ( ExpressionForDelegates.GetMember ( param.Body ).Cache (), (ParameterExpression) null )
					.Case ( ( ConstructorInfo ctor ) => Expression.Parameter ( ctor.DeclaringType, ctor.DeclaringType.ToTypeString () ) )
					.Case ( ( MethodInfo method ) => Expression.Parameter ( method.ReturnType, method.Name ) )
					.Case ( ( PropertyInfo prop ) => Expression.Parameter ( prop.PropertyType, prop.Name ) )
					.Case ( ( FieldInfo field ) => Expression.Parameter ( field.FieldType, field.Name ) )
					.Result )
				.Where ()
				.ToArray ();

			var body = MakeExpression ( dataType, ex_parameters, maxNest );

			return Expression.Lambda ( body, dataType.ToTypeString (),
				ex_parameters.Where ( param => body.Contains ( param ) ) );
		}

		/// <summary>Make the expression to create the data type from the parameters.
		/// </summary>
		/// <param name="dataType">The type of the destination.</param>
		/// <param name="parameters">The candidates of the parameters.</param>
		/// <param name="maxNest">The depth of finding.</param>
		/// <returns>The expression to create the data type.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="dataType"/> or <paramref name="parameters"/> is null.</exception>
		public static Expression MakeExpression ( Type dataType, IEnumerable<ParameterExpression> parameters, Int32 maxNest = 1 )
		{
			Checker.ArgumentNotNull ( dataType, 1 );
			Checker.ArgumentNotNull ( parameters, 1 );

			var cands = parameters.Where ().ToArray ();
			Int32 argCount;

			var expression = MakeFactoryCore<Expression> ( dataType, "", maxNest,
				( name, type ) => TypeInference.ReturnAs<Expression> ( cands
					.Where ( param => param.Type.IsDownCastableTo ( type, true ) )
					.BestMatch ( name, param => param.Name )
					.Value ),
				MakeExpressionCore, out argCount );

			return expression;
		}

		#region MakeSelectorCore
		private ColumnSelector MakeSelectorCore ( String name, IEqualityComparer<String> labelComparer, Int32 maxNest, Type dataType )
		{
			Checker.ArgumentNotNull ( dataType, 2 );
			Int32 argCount;

			Func<String, Type, ColumnSelector> searchSelector;

			if ( labelComparer != null )
				searchSelector = ( label, type ) => GetColumn ( label, type, labelComparer );
			else
				searchSelector = ( label, type ) => MatchOf ( label, type );

			var selector = MakeFactoryCore ( dataType, name ?? "", maxNest, searchSelector, MakeSelectorCore, out argCount );
			return selector;
		}

		/// <summary>
		/// Recursive search for a factory of the type: every public static method returning the
		/// type itself and every public constructor is a candidate. A candidate is usable only if
		/// every parameter resolves, either from a column found by searchSelector or by nesting
		/// into the parameter's type. Among usable candidates the one whose arguments resolve the
		/// most columns wins.
		/// </summary>
		private static TFactory MakeFactoryCore<TFactory> ( Type type, String propertyName, Int32 maxNest,
			Func<String, Type, TFactory> searchSelector, Func<TFactory[], MethodBase, IDictionary<PropertyInfo, TFactory>, Type, String, TFactory> makeFactoryCore, out Int32 argCount )
			where TFactory : class
		{
			// argCount is zeroed first so every early return reports that no column was used.
			argCount = 0;

			// Each nested level lowers maxNest by one, so with maxNest 1 a parameter may be built
			// from its own parameters once more, and the level that reaches -1 resolves nothing.
			if ( maxNest < 0 )
				return default ( TFactory );

			var info2 = type.GetMethods ()
				.Where ( m => m.ReturnType == type && m.IsStatic )
				.Select ( a => a as MethodBase )
				.ConcatItem ( type.GetConstructors () as MethodBase[] )
				.Select ( c => new { Method = c, Arguments = c.GetParameters ().Select ( arg =>
					{
						// Nested arguments are looked up by dotted path, for example "Owner.Name"
						// for parameter "Name" inside argument "Owner"; at the top level the plain
						// parameter name is used.
						var argname = ( propertyName.Length == 0 ? "" : propertyName + "." ) + arg.Name;
						// A column found directly counts as one used column; a nested factory
						// replaces this with the count of columns it used.
						var id = 1;
						TFactory col = default ( TFactory );
						col = searchSelector ( argname, arg.ParameterType ); // From title, asap.

						if ( col == null )
						{
							// Prevent the class from its member being the same type.
							if ( propertyName.Length != 0
								 && propertyName.Split ( '.' ).Contains ( arg.Name ) )
								col = null;
							else
								col = MakeFactoryCore ( arg.ParameterType, argname, maxNest - 1, searchSelector, makeFactoryCore, out id );
						}

						return new { ArgumentCount = id, Selector = col };
					} )
					.ToArray () } )
				.Where ( c => c.Arguments.All ( arg => arg.Selector != null ) )
				.MaxBy ( c => c.Arguments.Sum ( arg => arg.ArgumentCount ) )
				.FirstOrDefault ();

			if ( info2 == null || info2.Arguments == null )
				return default ( TFactory );

			// argCount is the total number of columns that feed the chosen factory, including
			// those found through nested factories.
			argCount = info2.Arguments.Sum ( arg => arg.ArgumentCount );

			// A factory fed by no column at all, such as a parameterless constructor, is rejected,
			// so a type is never built purely from defaults.
			if ( info2.Method == null || argCount == 0 )
				return default ( TFactory );

			var args = info2.Arguments.Select ( arg => arg.Selector ).ToArray ();

			// Settable properties whose names match a column are passed along as well, so they can
			// be assigned after construction.
			var ctor = makeFactoryCore ( args, info2.Method
				, GetInitializingProperties ( type, searchSelector )
				, type, propertyName );

			return ctor;
		}

		/// <summary>
		/// Collects each public property with a public setter that searchSelector resolves, keyed
		/// by the property; properties with no match are left out.
		/// </summary>
		private static IDictionary<PropertyInfo, TFactory> GetInitializingProperties<TFactory> ( Type type, Func<String, Type, TFactory> searchSelector )
			where TFactory : class
		{
			return type.GetProperties ()
				.Where ( prop => prop.GetSetMethod () != null )
				.ZipValue ( prop => searchSelector ( prop.Name, prop.PropertyType ) )
				.Where ( pair => pair.Value != null )
				.ToDictionary ();
		}

		private ColumnSelector MakeSelectorCore ( ColumnSelector[] args, MethodBase selectMethod, IDictionary<PropertyInfo, ColumnSelector> initializing, Type type, String name )
		{
			// Moves the runtime type into the generic parameter T so the built selector is typed
			// as ColumnSelector<type>.
			return ModuleInfo.InvokeInstanceMethod<ColumnSelector> (
				() => MakeSelectorCore<Object> ( args, selectMethod, initializing, name )
				, type, args, selectMethod, initializing, name.Length == 0 ? null : name );
		}

		private ColumnSelector<T> MakeSelectorCore<T> ( ColumnSelector[] args, MethodBase selectMethod, IDictionary<PropertyInfo, ColumnSelector> initializing, String name )
		{
			Checker.ArgumentNotNull ( selectMethod, 1 );
			Checker.ArgumentTrue ( !selectMethod.IsGenericMethod, 1 );
			Checker.ArgumentTrue ( !selectMethod.DeclaringType.IsGenericType, 1 );

			var originals = selectMethod.GetParameters ();
			// Arguments past the method's parameters are allowed, but any parameters not covered
			// by arguments must have default values.
			Checker.ArgumentTrue ( originals.Length <= args.Length, 1 );
			Checker.ArgumentTrue ( originals.Skip ( args.Length ).All ( param => param.HasDefault () ), 1 );
			// Each argument's value type must inherit the matching parameter type, so the compiled
			// call needs no conversion.
			Checker.ArgumentTrue ( originals.Select ( ( param, i ) => args[i].ValueType.Inherits ( param.ParameterType ) ).All (), 1 );

			var selector = MakeSelectFunc<T> ( args, selectMethod, initializing, ref name );

			var setter = MakeSetterFunc<T> ( args );

			var col = AddSelector (
				name.ToDataHead ( typeof ( T ) ),
				selector, OperationInfo.ConstInvalid<T>(), setter );

			return col;
		}

		/// <summary>
		/// Builds the record-to-value delegate from either a static factory method or a
		/// constructor; when name is null, it becomes the method name or the type name.
		/// </summary>
		private static Func<IEnumerable<String>, T> MakeSelectFunc<T> ( ColumnSelector[] args, MethodBase selectMethod,
			IDictionary<PropertyInfo, ColumnSelector> initializing, ref String name )
		{
			Func<IEnumerable<String>, T> Selector;

			if ( selectMethod is MethodInfo )
			{
				var method = selectMethod as MethodInfo;

				Checker.ArgumentTrue ( selectMethod.IsStatic, 1 );
				Checker.ArgumentTrue ( method.ReturnType.Inherits ( typeof ( T ) ), 1 );
				name = name ?? selectMethod.Name;

				Selector = MakeSelectFunc<T> ( args, ex_args => Expression.Call ( method, ex_args ) );
			}
			else
			{
				var ctor = selectMethod as ConstructorInfo;

				Checker.ArgumentTrue ( ctor.DeclaringType.Inherits ( typeof ( T ) ), 1 );
				name = name ?? ctor.DeclaringType.ToTypeString ();

				Selector = MakeSelectFunc<T> ( args, ex_args => Expression.New ( ctor, ex_args ) );
			}


			// Matched properties are set through their setters after the object is built, each
			// read from its own column of the same record.
			if ( initializing.Count > 0 )
			{
				var original_selector = Selector;

				var inis = initializing.SelectKeys ( prop => prop.GetSetMethod () ).ToArray ();

				Selector = record =>
				{
					var result = original_selector ( record );
					foreach ( var pair in inis )
						pair.Key.Invoke ( result, new Object[] { pair.Value.ToValueBase ( record ) } );

					return result;
				};
			}

			return Selector;
		}

		private static Func<IEnumerable<String>, T> MakeSelectFunc<T> ( ColumnSelector[] args, Func<Expression[], Expression> bodyMaker )
		{
			// Finds the ToValue method once on a closed generic type, and csr rebinds it to each
			// argument's value type so the compiled expression calls the typed ToValue directly.
			var to_value = ModuleInfo.GetMethod ( () => ( args[0] as ColumnSelector<Object> ).ToValue ( null ) );

			var parameter = Expression.Parameter ( typeof ( IEnumerable<String> ), "rec" );

			Expression csr ( ColumnSelector other )
			{
				var cnstExpr = Expression.Constant ( other );
				var memberInfo = to_value.ChangeDeclaringGenerics ( other.ValueType );

				return TypeInference.ReturnAs<Expression> ( Expression.Call ( cnstExpr, memberInfo, parameter ) );
			}

			var arg_expressions = args.Select ( csr ).ToArray ();

			var Selector = Expression.Lambda<Func<IEnumerable<String>, T>> (
				bodyMaker ( arg_expressions ), parameter )
				.Compile ();

			return Selector;
		}

		/// <summary>
		/// Makes a write-back delegate: for each argument column, the instance getter or
		/// parameterless method whose name best matches the column label supplies the value to
		/// write into the record. Columns with no getter of a compatible return type are skipped.
		/// </summary>
		private static Func<T, IList<String>, String> MakeSetterFunc<T> ( ColumnSelector[] args )
		{
			if ( args.Length == 0 )
				return null;

			var pairs = args.ZipKey ( col =>
				typeof ( T ).GetProperties ().Select ( prop => prop.GetGetMethod () ).Where ()
				.Concat ( typeof ( T ).GetMethods () )
				.Where ( method => !method.IsStatic
					&& method.GetParameters ().Length == 0
					&& method.ReturnType.IsDownCastableTo ( col.ValueType, true ) )
				.BestMatch ( col.Name, method => method.Name ) )
				.Where ( pair => !pair.Key.Key.IsAbsolutelyDifferent && pair.Key.Value != null )
				.SelectKeys ( pair => pair.Value.ToDynamicDelegate<Func<T, Object>> () )
				.ToArray ();

			return ( value, record ) =>
			{
				foreach ( var pair in pairs )
					pair.Value.FromValueBase ( pair.Key ( value ), record );

				// Returning null makes ColumnSelectorFunc fall back to the base write-back as
				// well.
				return null;
			};
		}

		/// <summary>
		/// Expression form of a factory call for MakeExpression. A constructor with matched
		/// properties becomes a member-init expression.
		/// </summary>
		private static Expression MakeExpressionCore ( Expression[] args, MethodBase selectMethod,
			IDictionary<PropertyInfo, Expression> initializing, Type type, String name )
		{
			if ( selectMethod is MethodInfo )
			{
				Expression ex = Expression.Call ( selectMethod as MethodInfo, args );
				var instance = Expression.Variable ( ex.Type );

				var statements = initializing
					.SelectKeys ( prop => prop.GetSetMethod () )
					.Where ( ini => ini.Key != null && ini.Key.GetParameters ().Length == 1 )
					.Select ( ini => Expression.Call ( instance, ini.Key, ini.Value ) )
					.ConcatInFirst<Expression> ( Expression.Assign ( instance, ex ) )
					.ToArray ();

				// With a static factory method, the setter calls are put in a block with the
				// factory call; a single call is returned unchanged.
				if ( statements.Length > 1 )
					ex = Expression.Block ( new[] { instance }, statements.Concat ( new Expression[] { instance } ) );

				return ex;
			}
			else
			{
				var ctor = Expression.New ( selectMethod as ConstructorInfo, args );

				var member_inits = initializing
					.SelectKeys ( prop => prop.GetSetMethod () )
					.Where ( ini => ini.Key != null && ini.Key.GetParameters ().Length == 1 )
					.Select ( ini => Expression.Bind ( ini.Key, ini.Value ) )
					.ToArray ();

				if ( member_inits.Length > 0 )
					return Expression.MemberInit ( ctor, member_inits );

				return ctor;
			}
		}
		#endregion

		#region Selector Maker

		#region AddSelector
		/// <summary>Creates the selector for the next column index and adds it.
		/// </summary>
		private TSelector Add<TSelector> ( Func<Int32, TSelector> creator )
			where TSelector : ColumnSelector
		{
			var selector = creator ( _selectors.Count );
			_selectors.Add ( selector );

			return selector;
		}

		/// <summary>Adds the selector to treat the next column as a string.
		/// </summary>
		/// <returns>The selector for the column.</returns>
		public ColumnSelector<String> Add ()
		{
			// The label comes from the spreadsheet-style column letter of the new index, and an
			// empty string is the default.
			return Add ( index => new ColumnSelector<String> ( index, NumberFormatOptions.ToExcelColumnLabel ( index ).ToDataHead ( typeof ( String ) ), this, "" ) );
		}

		/// <summary>Adds the selector to value as just a constant.
		/// </summary>
		/// <typeparam name="T">The type of the constant.</typeparam>
		/// <param name="value">The constant value.</param>
		/// <returns>The constant selector.</returns>
		public ColumnSelector<T> AddConstant<T> ( T value )
		{
			var label = "const " + value.ToString ();

			return Add ( index => new ColumnSelectorConst<T> ( index, label.ToDataHead ( typeof ( T ) ), this, value ) );
		}

		/// <summary>Adds the selector to treat the column as the type and the head.
		/// </summary>
		/// <typeparam name="T">The type of the result selector.</typeparam>
		/// <param name="head">The header for the column.</param>
		/// <param name="default">The selected result used when the record is missing or the columne is short, or the cell is invalid.</param>
		/// <returns>The selector for the speciffied column.</returns>
		public ColumnSelector<T> Add<T> ( IDataHead head, T @default )
		{
			return Add ( index => new ColumnSelector<T> ( index, head, this, @default ) );
		}

		/// <summary>Adds the selector to treat the column as the type of the head.
		/// </summary>
		/// <param name="head">The header for the column.</param>
		/// <param name="default">The selected result used when the record is missing or the columne is short, or the cell is invalid.</param>
		/// <returns>The selector for the speciffied column.</returns>
		public ColumnSelector Add ( IDataHead head, Object @default = null )
		{
			Checker.ArgumentNotNull ( head, 1 );
			// A given default must fit the column's value type; a null default is replaced by the
			// invalid marker for that type.
			Checker.ArgumentTrue ( @default == null || @default.GetType ().Inherits ( head.ValueType ), 1 );

			@default = @default ?? OperationInfo.InvalidObject ( head.ValueType );

			return ModuleInfo.InvokeInstanceMethod<ColumnSelector> (
				() => Add<Object> ( head, @default ), head.ValueType, head, @default );
		}
		#endregion

		#region GetSelector
		/// <summary>Gets the selector to treat the column of the label as the type.
		/// </summary>
		/// <typeparam name="T">The type of the result.</typeparam>
		/// <param name="label">The label of the target column.</param>
		/// <param name="default">If there is no selector or type inference to the result value, this value will be used.</param>
		/// <param name="allowNullSelector">If true, then null is returned when there is no selector for the label.</param>
		/// <returns>A column selector for the speciffied type.</returns>
		public ColumnSelector<T> GetSelector<T> ( Object label, T @default, Boolean allowNullSelector = false )
		{
			var result = GetSelectorCore<T> ( label, @default );

			Checker.ArgumentTrue ( allowNullSelector || result != null, 1, "There is no label of '" + label.ToString () + "'." );

			if ( result == null )
				return null;

			return result.ChangeDefault ( @default );
		}

		private ColumnSelector<T> GetSelectorCore<T> ( Object label, T @default )
		{
			Checker.ArgumentNotNull ( label, 2 );

			// Tries the matching column in order: the same value type is used as is, a string
			// column is parsed into T, and any other column is turned into a string or downcast to
			// T. When none of these apply, the result is null.
			var result = TypeInference.TypeSwitch ( DataCollections.MatchOf<ColumnSelector> ( this, label, typeof ( T ), (TypeMatchingOptions) 26 ).Cache (), (ColumnSelector<T>) null )
				.Case ( OperationInfoConverter.NoChange<ColumnSelector<T>> () ) // Same data type
				.Case ( ( ColumnSelector<String> col ) =>
					col.Select ( text => OperationInfoConverter.To<T> ( text ?? "", @default, null ), default ( IDataHead ), @default ) ) // Converted value type
				.Case ( ( ColumnSelector col ) =>
				{
					// last, try to convert with changing the method
					if ( typeof ( T ) == typeof ( String ) )
						return (ColumnSelector<T>) (Object) col.Select ( text => text.ToString (), default ( IDataHead ), (String) ( (Object) @default ) );
					else if ( col.ValueType.IsDownCastableTo ( typeof ( T ), true ) )
						return col.Select ( item => (T) item, default ( IDataHead ), @default );

					return null;
				} )
				.Result;

			return result;
		}

		/// <summary>Creates a new selector to add and return as a result.
		/// </summary>
		/// <typeparam name="T">The result type.</typeparam>
		/// <param name="name">The name of the selector.</param>
		/// <param name="output">The default value of the selector and the type of the result.</param>
		/// <param name="maxNest">The depth of nesting.</param>
		/// <returns>The selector added to.</returns>
		public ColumnSelector<T> AddSelector<T> ( String name, T output, Int32 maxNest = 2 )
		{
			return AddSelector ( ( name ?? "" ).ToDataHead ( typeof ( T ) ), output, maxNest );
		}

		/// <summary>Creates a new selector to add and return as a result.
		/// </summary>
		/// <typeparam name="T">The result type.</typeparam>
		/// <param name="head">The header of the selector.</param>
		/// <param name="output">The default value of the selector and the type of the result.</param>
		/// <param name="maxNest">The depth of nesting.</param>
		/// <returns>The selector added to.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="head"/> is null.</exception>
		public ColumnSelector<T> AddSelector<T> ( IDataHead head, T output, Int32 maxNest = 2 )
		{
			Checker.ArgumentNotNull ( head, 1 );

			// _base is null until it is filled after the selector is added, and the setter closure
			// reads the variable only when a value is written back. By then it holds the nested
			// property selectors.
			var _base = AddSelectorCore ( -1 );

			var selector = AddSelectorCore<T> ( head, ( v, record ) =>
			{
				foreach ( var pair in _base )
					pair.Value.FromValueBase ( pair.Key ( v ), record );
			} );

			// Adds one child column per property of T, up to maxNest - 1 levels, so writing a T
			// back also writes each property's value.
			_base = AddSelectorCore ( selector, maxNest - 1, Enumerable.Empty<PropertyInfo>() );

			return selector;
		}

		private static KeyValuePair<Func<Object, Object>, ColumnSelector>[] AddSelectorCore ( Int32 length )
		{
			if ( length < 0 )
				return null;

			return new KeyValuePair<Func<Object, Object>, ColumnSelector>[length];
		}

		/// <summary>
		/// For each property of the constructed type, adds a column labelled "parent.Property" and
		/// recurses into the property's type until maxNest falls below zero.
		/// </summary>
		private KeyValuePair<Func<Object, Object>, ColumnSelector>[] AddSelectorCore ( ColumnSelector ctor, Int32 maxNest, IEnumerable<PropertyInfo> upperProperties )
		{
			if ( maxNest < 0 )
				return AddSelectorCore ( 0 );

			var props = ctor.ValueType.GetProperties ()
				.Select ( prop => prop.ToDynamicDelegate () )
				.Where ( prop => !prop.Info.Equals ( upperProperties ) )
				.ToArray ();

			var children = AddSelectorCore ( props.Length );

			// Each loop pass needs its own _base, because each child's setter must see its own
			// nested list.
			for ( int i = 0; i < children.Length; i++ )
			{
				var _base = AddSelectorCore ( -1 );

				var body = props[i];

				var selctor = AddSelectorCore ( ( ctor.Name + "." + body.Info.Name ).ToDataHead ( body.Info.PropertyType ), ( v, record ) =>
				{
					foreach ( var pair in _base )
						pair.Value.FromValueBase ( pair.Key ( v ), record );
				} );

				// Pairs the property getter with the child column so the parent's write-back can
				// pass the property value on.
				children[i] = body.Get.Cache ().WithValue ( selctor );

				_base = AddSelectorCore ( selctor, maxNest - 1, upperProperties.ConcatItem ( body.Info ) );
			}

			return children;
		}

		private ColumnSelector AddSelectorCore ( IDataHead head, Action<Object, IList<String>> setter )
		{
			return ModuleInfo.InvokeInstanceMethod<ColumnSelector> (
				() => AddSelectorCore<Object> ( head, setter )
				, head.ValueType, head, setter );
		}

		/// <summary>
		/// These columns read no record and always yield the invalid constant. Writing runs the
		/// nested setter first, then stores the formatted value at this column's index in the
		/// record.
		/// </summary>
		private ColumnSelector<T> AddSelectorCore<T> ( IDataHead head, Action<Object, IList<String>> setter )
		{
			var format = OperationInfo.OutputFormat ( typeof ( T ) );
			var def = OperationInfo.ConstInvalid<T> ();

			return Add ( index => new ColumnSelectorFunc<T> ( index, head, this,
				def, _ => def, ( v, list ) =>
				{
					setter ( v, list );
					return list[index] = OperationInfoConverter.ToString ( v, format );
				} )
			);
		}

		/// <summary>Creates a new selector to add and return as a result.
		/// </summary>
		/// <typeparam name="T">The result type.</typeparam>
		/// <param name="head">The header of the selector.</param>
		/// <param name="selector">The selector.</param>
		/// <param name="default">The default value of the selector and the type of the result.</param>
		/// <param name="setter">The method to set the value back to the inputted string collection. If null, then return null</param>
		/// <returns>The selector added to.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="head"/> or <paramref name="selector"/> is null.</exception>
		public ColumnSelector<T> AddSelector<T> ( IDataHead head, Func<IEnumerable<String>, T> selector, T @default = default ( T ), Func<T, IList<String>, String> setter = null )
		{
			Checker.ArgumentNotNull ( head, 1 );
			Checker.ArgumentNotNull ( selector, 1 );

			return Add ( index => new ColumnSelectorFunc<T> ( index, head, this, @default, selector, setter ) );
		}
		#endregion

		#region MakeSelector
		/// <summary>Make a selector to create <see cref="TimeSpan"/>
		/// </summary>
		/// <param name="day"></param>
		/// <param name="hour"></param>
		/// <param name="minute"></param>
		/// <param name="second"></param>
		/// <param name="miliSecond"></param>
		/// <returns></returns>
		public ColumnSelector<TimeSpan> MakeSelectorTimeSpan ( String day = null, String hour = null, String minute = null, String second = null, String miliSecond = null )
		{
			// The order must match the TimeSpan constructor: days, hours, minutes, seconds,
			// milliseconds.
			var v = new[] { day, hour, minute, second, miliSecond };

			var selectors = v.Select ( label =>
			{
				if ( label != null )
				{
					// A label that is a number literal becomes that constant instead of a column
					// lookup, for example "30" gives the constant 30. A null or unmatched label
					// gives the constant 0.
					if ( label.JustMatchTo ( @"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)", RegexOptions.None ) )
						return AddConstant ( OperationInfoConverter.To<Int32> ( label, 0 ) );

					var v1 = DataCollections.MatchOf<ColumnSelector<Int32>> ( this, label, typeof ( Int32 ) );
					if ( v1 != null )
						return v1;
				}

				return AddConstant ( 0 );

			} ).ToArray ();

			// The default is TimeSpan.MinValue. A selector that resolves to 0 is still a valid
			// zero part.
			var sel = AddSelector (
				"time".ToDataHead ( typeof ( TimeSpan ) ),
				rec => new TimeSpan ( selectors[0].ToValue ( rec ), selectors[1].ToValue ( rec ), selectors[2].ToValue ( rec ), selectors[3].ToValue ( rec ), selectors[4].ToValue ( rec ) ), TimeSpan.MinValue );

			return sel;
		}

		/// <summary>Make a selector to create <see cref="DateTime"/>
		/// </summary>
		/// <param name="year"></param>
		/// <param name="month"></param>
		/// <param name="day"></param>
		/// <param name="hour"></param>
		/// <param name="minute"></param>
		/// <param name="second"></param>
		/// <param name="miliSecond"></param>
		/// <returns></returns>
		public ColumnSelector<DateTime> MakeSelectorDateTime ( String year, String month, String day, String hour = null, String minute = null, String second = null, String miliSecond = null )
		{
			// Year, month and day use the same rule as MakeSelectorTimeSpan: a number literal is a
			// constant, and a label is a matching Int32 column. Left at 0, year, month or day make
			// the DateTime constructor throw.
			var v = new[] { year, month, day };

			var selectors = v.Select ( label =>
			{
				if ( label != null )
				{
					if ( label.JustMatchTo ( @"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)", RegexOptions.None ) )
						return AddConstant ( OperationInfoConverter.To<Int32> ( label, 0 ) );

					var v1 = DataCollections.MatchOf<ColumnSelector<Int32>> ( this, label, typeof ( Int32 ) );
					if ( v1 != null )
						return v1;
				}

				return AddConstant ( 0 );

			} ).ToArray ();

			// The time of day comes from a separate TimeSpan selector with no day part, and it is
			// added to the date.
			var time_selector = MakeSelectorTimeSpan ( null, hour, minute, second, miliSecond );

			var sel = AddSelector (
				"date".ToDataHead ( typeof ( DateTime ) ),
				rec => new DateTime ( selectors[0].ToValue ( rec ), selectors[1].ToValue ( rec ), selectors[2].ToValue ( rec ) ).Add ( time_selector.ToValue ( rec ) ), DateTime.MinValue );

			return sel;
		}
		#endregion

		#endregion

		#region Inner Class
		/// <summary>
		/// Selector that ignores the record and always yields the value given at construction.
		/// </summary>
		private class ColumnSelectorConst<T> : ColumnSelector<T>
		{
			internal ColumnSelectorConst ( Int32 index, IDataHead head, RecordSelector owner, T def )
				: base ( index, head, owner, def )
			{
			}

			/// <summary>Select value from a record of strings directly.
			/// </summary>
			/// <param name="def">The default value.</param>
			/// <returns>The selected value.</returns>
			protected override sealed T ToValueCore ( IEnumerable<String> record, T def )
			{
				return def;
			}
		}

		private class ColumnSelectorFunc<T> : ColumnSelector<T>
		{
			private readonly Func<IEnumerable<String>, T> _selector;
			private readonly Func<T, IList<String>, String> _setter;

			internal ColumnSelectorFunc ( Int32 index, IDataHead head, RecordSelector owner, T def, Func<IEnumerable<String>, T> selector, Func<T, IList<String>, String> setter )
				: base ( index, head, owner, def )
			{
				Checker.ArgumentNotNull ( selector, 1 );
				_selector = selector;
				_setter = setter;
			}

			/// <summary>Select value from a record of strings directly.
			/// </summary>
			/// <param name="def">The default value.</param>
			/// <returns>The selected value.</returns>
			protected override sealed T ToValueCore ( IEnumerable<String> record, T def )
			{
				return _selector ( record );
			}

			/// <summary>
			/// The custom setter result is returned when it is not null; otherwise, and when there
			/// is no setter, the base write-back runs.
			/// </summary>
			protected override sealed String FromValueCore ( T value, IList<String> record )
			{
				var result = _setter != null ? _setter ( value, record ) : null;

				if ( result == null )
					result = base.FromValueCore ( value, record );

				return result;
			}
		}
		#endregion
	}
}
