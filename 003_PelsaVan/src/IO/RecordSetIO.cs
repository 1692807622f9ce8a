/*
 * Turns text tables, given as sequences of string arrays, into records that can be read by column
 * with a type, and writes record tables back out as text. A RecordSet builds its header selectors
 * once from the first table through a ColumnHeaderFormat. It then wraps each data row of every
 * table in a Record that reads typed values through selectors cached on the owning set. The same
 * headers drive export to a DataTable and to instances of a class compiled at run time.
 * TextRecordsBuilderCore goes the other way: it pairs output header lines with row text and saves
 * them through a text IO or a TableWriter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Data;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.IO
{
	public partial class RecordSet : PelsaVanCore.NonElement, IEnumerable<RecordSet.Record>
	{
		private readonly IEnumerable<Record>  _records;
		private readonly RecordSelector       _headers;
		private readonly ColumnHeaderFormat   _format;
		/// <summary>
		/// Header count at construction, kept apart from Headers.Count, which may differ later.
		/// InitialHeaders and the label check in GetCore use this value.
		/// </summary>
		private readonly int                  _initial_column_count;

		IEnumerator<Record> IEnumerable<Record>.  GetEnumerator() => _records.GetEnumerator();
		    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _records.GetEnumerator();

		#region Properties
		public System.IO.FileInfo MainFile {get; set;}

		public RecordSelector Headers => _headers;

		public IEnumerable<ColumnSelector> InitialHeaders => _headers.Take(InitialColumnCount);

		public ColumnHeaderFormat Format => _format;

		public int InitialColumnCount => _initial_column_count;
		#endregion

		/// <summary>
		/// Selectors keyed by label, default value and value type. A key may map to null, which
		/// marks a label that resolves past the initial columns.
		/// </summary>
		private readonly IDictionary<SelectorKey, ColumnSelector> _selector_cache = new Dictionary<SelectorKey, ColumnSelector>();

		#region Constructors

		public RecordSet(RecordSelector headers, ColumnHeaderFormat format, IEnumerable<string[]> records)
		{
			Checker.ArgumentNotNull(headers, 1);
			Checker.ArgumentNotNull(format,  1);
			Checker.ArgumentNotNull(records, 1);
			_headers =  headers;
			_format  =  format;
			// The query is deferred, so each enumeration of the set reads the source rows again
			// and wraps them in new Record objects.
			_records =  from array in records.Where() select new Record(array, this);
			_initial_column_count = _headers.Count;
		}

		public RecordSet(IEnumerable<IEnumerable<string[]>> tables,
			ColumnHeaderFormat format = null, double checkTypeValidRatio = double.NaN,
			IEnumerable<Type> typeOther = null)
			:
			this(format ?? ColumnHeaderFormat.FromSamples(tables.FirstOrDefault()), tables,  checkTypeValidRatio,  typeOther)
		{}

		/// <summary>
		/// The table is read more than once further on (format samples, header making, record
		/// rows), so it is passed through Cache before it goes to the multi-table constructor.
		/// </summary>
		public RecordSet(IEnumerable<string[]> table,
			ColumnHeaderFormat format = null, double checkTypeValidRatio = double.NaN,
			IEnumerable<Type> typeOther = null)
			:
			this(table.Cache().Repeat(1), format, checkTypeValidRatio, typeOther)
		{}

		/// <summary>
		/// The headers are made from the first table by the format (type checks included); the
		/// records are the rows of every table after its header lines.
		/// </summary>
		private RecordSet(ColumnHeaderFormat format, IEnumerable<IEnumerable<string[]>> tables,
			double checkTypeValidRatio, IEnumerable<Type> typeOther)
			:
			this(new RecordSelector(format.MakeColumnHeaders(tables.FirstOrDefault() ?? Enumerable.Empty<string[]>(), checkTypeValidRatio, typeOther)),
				format, tables.SelectMany(table => table.Skip(format.FirstRecordLine)))
		{}
		#endregion

		/// <summary>
		/// Pascal-cases the name, writes class source from the headers, compiles it, and maps each
		/// record onto the first compiled type. When outputCode is given, the source is first saved
		/// as a .cs file next to it and compiled from that file. The result is a deferred
		/// projection; it is empty when no selector can be made for the type.
		/// </summary>
		public IEnumerable<object> ToObjects(string name = "MyRecordClass", CompilerOptions compilerOptions = CompilerOptions.Basic, System.IO.FileInfo outputCode = null)
		{
			Checker.ArgumentNotNull(name, 1);
			name = name.ToPascalPhrase(StringCompareOptions.Poerty);
			var type = ModuleInfo.DefineType("PelsaVan", name, typeof(DynamicCandicate<DataTableCore>).GetGenericTypeDefinition());
			var writer = StaticStringBuilder.ToWriter(StaticStringBuilder.Take());
			this.Headers.WriteClassCode(writer, type, true);
			var classCode = StaticStringBuilder.ReturnString(writer);
			var assembly = new CSharpDLLCompiler(type.Name + "Lib", compilerOptions);
			Assembly value;
			if(outputCode != null)
			{
				var p = outputCode.ChangeName((n, ext) => n + ".cs", FileExtensionOptions.Single);
				Files.Text(System.Text.Encoding.UTF8, null).CompositeBase.Save(classCode, p, FileOpenOptions.SaveDefault, true);
				value = assembly.Compile(Consoles.Error, p);
			}
			else
				value = assembly.Compile(Consoles.Error, classCode);
			var selector = new RecordSelector(this.Headers).MakeSelector(value.GetTypes().First());
			if(selector == null)
				return Enumerable.Empty<object>();
			return this.Select(selector.ToValueBase);
		}

		/// <summary>
		/// Builds the per-column setter once, then for each record fills the table's setter and
		/// commits it as a row with AddToTable.
		/// </summary>
		public DataTable ToDataTable(DataTable table = null)
		{
			table = table ?? new DataTable("DataTable", null);
			var action = ToDataTableSetter(table);
			foreach(var record in this)
			{
				action(record);
				table.Setter.AddToTable();
			}
			return table;
		}

		private Action<Record> ToDataTableSetter(DataTable table)
		{
			// Each header is paired with a table column of the same name, matched with a null type
			// for string headers, or with a newly created column. A pair is kept only if the
			// column can be cast to DataColumnCore of the header's value type.
			var core = this.Headers.ZipValue(head => table.Columns.GetColumn(head.Name, head.ValueType == typeof(string) ? null : head.ValueType, StringComparer.CurrentCulture) ?? DataColumnCore.Create(head, table)).Where(pair => pair.Value.GetType().IsDownCastableTo(typeof(DataColumnCore<string>).ChangeGenerics(pair.Key.ValueType))).ToArray();
			// Columns that no header covers still get a value when their label resolves to an
			// initial column. GetCore is called generically with the column's value type, and
			// pairs whose selector is null or whose column type does not match are dropped.
			var other = table.Columns.Where(col => !this.Headers.Contains<IDataHead>(col)).Select(col => TypeInference.Cache(ModuleInfo.InvokeInstanceMethod<ColumnSelector>(() => GetCore<string>((DataColumnCore<string>)null), col.ValueType, col)).WithValue(col)).Where(pair => pair.Key != null).Where(pair =>    pair.Value.GetType().IsDownCastableTo(typeof(DataColumnCore<string>).ChangeGenerics(pair.Key.ValueType))).ToArray();
			// SetColumnAction is invoked with T set to each selector's value type, so every pair
			// gets a typed setter without boxing conversions by hand.
			var actions = core.Concat(other)
				.Select(pair =>
					ModuleInfo.InvokeStaticMethod<Action<Record>>(() => SetColumnAction<string>(null, null), pair.Key.ValueType, pair.Key, pair.Value)).
				ToArray();
			return @record =>
			{
				foreach(var action in actions)
					action(@record);
			};
		}

		/// <summary>
		/// The column's setter is fetched once, so each record only does one selector read and one
		/// assignment.
		/// </summary>
		private static Action<Record> SetColumnAction<T>(ColumnSelector<T> selector, DataColumnCore<T> column)
		{
			var adapter = column.GetSetter();
			return @record => adapter.Value = selector.ToValue(@record);
		}

		public override string ToString() => base.ToTypeString();

		private ColumnSelector GetCore<T>(DataColumnCore<T> col)
		{
			var info = OperationInfo<T>.Info;
			// Types that have OperationInfo use its invalid constant as the fallback; other types
			// fall back to default(T).
			var @default = info != null ? info.ConstInvalid() : default(T);
			return GetCore<T>(col.Label.Value, @default);
		}

		private ColumnSelector<T> GetCore<T>(object label, T @default)
		{
			var key = new SelectorKey(label, @default, typeof(T));
			ColumnSelector selector;
			// A hit counts only when the cached selector is of type ColumnSelector<T>. A cached
			// null fails the cast and is worked out again.
			if (_selector_cache.TryGetValue(key, out selector))
			{
				var cached = selector as ColumnSelector<T>;
				if (cached != null)
					return cached;
			}
			// Example: with 5 initial columns, a label that DataCollections.SpecialMatchIndex maps
			// to 5 or above gets no selector, and callers fall back to their default.
			if (InitialColumnCount <= DataCollections.SpecialMatchIndex(label))
			{
				_selector_cache[key] = null;
				return null;
			}
			var core = Headers.GetSelector<T>(label, @default, true);
			_selector_cache[key] = core;
			return core;
		}

		#region Class
		private struct SelectorKey
		{
			private readonly object _main_key;
			private readonly object _sub_key;
			private readonly Type   _type;

			public SelectorKey(object main, object sub, Type type)
			{
				_main_key = main;
				_sub_key  = sub;
				_type     = type;
			}

			public override bool Equals(object obj)
			{
				if(obj == null || obj.GetType() != typeof(SelectorKey))
					return false;
				var other = (SelectorKey) obj;
				return _type.Equals(other._type) && (_main_key == null ? other._main_key == null : _main_key.Equals(other._main_key)) &&
						(_sub_key  == null ? other._sub_key  == null : _sub_key .Equals(other._sub_key));
			}

			public override int GetHashCode()
			{
				// Hashes are OR-combined, so keys that compare equal through Equals always get
				// equal hashes.
				return _type.GetHashCode() | (_main_key == null ? 0 : _main_key.GetHashCode()) |
					(_sub_key  == null ? 0 : _sub_key .GetHashCode());
			}

			/// <summary>
			/// The type is left out of the text, so keys that differ only by type print the same.
			/// </summary>
			public override string ToString() => (_main_key ?? "null") + ":" + (_sub_key ?? "null");
		}

		public sealed class Record : VectorCollectionCore<string>, IComposite<string[]>
		{
			private readonly string[] _array;
			private readonly RecordSet _owner;
			internal Record(string[] array, RecordSet owner)
			{
				_array = array;
				_owner = owner;
			}

			public RecordSet RecordSet => _owner;
			public string[]  Array     => _array;
			string[] IComposite<string[]>.CompositeBase => _array;

			protected sealed override bool IsReadOnlyImpl() => true;
			protected sealed override System.Collections.IEnumerable GetBaseCollection() => _array;
			protected sealed override int CountImpl() => _array.Length;
			/// <summary>
			/// An out-of-range index gives null rather than throwing. Example: for a 3-item array,
			/// indexes 3 and -1 both return null.
			/// </summary>
			protected sealed override string GetImpl(int i) => i < 0 || _array.Length <= i ? null : _array[i];

			public T Get<T>(object label, T @default)
			{
				var core = _owner.GetCore(label, @default);
				if (core == null)
					return @default;
				return core.ToValue(_array);
			}

			public TimeSpan GetSeconds(object label)
			{
				// NaN is the default passed in, so a NaN result means the column gave no number
				// and the text is read as a date-time instead.
				var seconds = Get(label, double.NaN);
				if (!double.IsNaN(seconds))
					return TimeSpan.FromSeconds(seconds);
				var time = Get(label, DateTime.MinValue);
				// TimeSpan.MinValue is returned when neither reading gives a value. Otherwise only
				// the time of day is kept, and the date part is dropped.
				if (time == DateTime.MinValue)
					return TimeSpan.MinValue;
				return time.TimeOfDay;
			}
		}
		#endregion
	}
}
namespace PelsaVan.IO
{
	using PelsaVan.Reflection;
	using Analysis;
	using Text;

	/// <summary>
	/// Abstract base that yields output rows as string arrays; subclasses supply the header
	/// descriptions, the body text and a grid view.
	/// </summary>
	public abstract class TextRecordsBuilderCore : PelsaVanCore.NonElement, IEnumerable<string[]>
	{
		public abstract IEnumerable<IDataHead> Headers  {get;}

		public abstract IEnumerable<string[]> CoreText  {get;}

		public abstract IGridCollection ToGridCollection();

		private ColumnHeaderFormat _format;
		public ColumnHeaderFormat Format
		{
			get { return _format; }
			set { _format = value; }
		}

		internal TextRecordsBuilderCore(ColumnHeaderFormat format)
		{
			Checker.ArgumentNotNull(format, 2);
			_format = format;
		}

		/// <summary>
		/// The default IO is CSV. When checkOutput is positive, the first checkOutput rows are
		/// shown and the user is asked to confirm. Typing any text before ENTER returns the file
		/// argument unchanged without saving. A null file is resolved through io.GetFile, and if
		/// that also gives null, nothing is saved.
		/// </summary>
		public System.IO.FileInfo Save(ITextValueIO io = null, System.IO.FileInfo file = null, int checkOutput = 0)
		{
			io = io ?? Files.Csv(null, XsvOptions.Catcher);
			if(checkOutput > 0)
			{
				Console.WriteLine("Output Table " + (file?.Name ?? ""));
				Consoles.WriteTable(this.Take(checkOutput));
				Console.Write("Push ENTER only to continue >");
				if(Console.ReadLine().Length > 0)
					return file;
			}
			const FileOpenOptions open_options = FileOpenOptions.SaveDefault;
			file = file ?? io.GetFile(open_options);
			if(file == null)
				return null;

			io.Save(this, file, open_options);
			return file;
		}

		/// <summary>
		/// Returns the writer so calls can be chained.
		/// </summary>
		public TableWriter Save(TableWriter writer)
		{
			Checker.ArgumentNotNull(writer, 1);
			writer.WriteTable(this);
			return writer;
		}

		/// <summary>
		/// Header lines made by Format.MakeOutputHeaders from Headers are combined with CoreText
		/// through Enumerable2.ConcatInFirst. Saving, previewing and TableWriter all go through
		/// this enumeration.
		/// </summary>
		public IEnumerator<string[]> GetEnumerator()
			=> Enumerable2.ConcatInFirst(CoreText, TypeInference.ToArrayCast<string[]>(Format.MakeOutputHeaders(Headers))).GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

		public sealed override string ToString() => base.ToTypeString();
	}
}
