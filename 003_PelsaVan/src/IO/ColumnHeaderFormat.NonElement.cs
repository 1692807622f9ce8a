/*
 * Describes which of up to sixteen leading rows of a text table carry which header role (label,
 * type, unit and so on) and where the records begin, and turns those rows into column headers. The
 * role of each row is kept in a sixteen-slot key array. Every write to it goes through
 * SetHeaderSwaping, which also updates the stored label index when Label lands in a slot. Roles
 * can come from a row count, from the serialized form, or from SetLineIndexes, which detects them
 * in sample rows. Each detection step claims a row so that later steps skip it. MakeColumnHeaders
 * then transposes the header rows into per-column information and can retype columns by
 * test-parsing the records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using PelsaVan.Analysis;
using PelsaVan.ComponentModel;
using PelsaVan.Data;

namespace PelsaVan.IO {
	[Serializable]
	public class ColumnHeaderFormat
		: PelsaVanCore.NonElement, ISerializable
	{
		/// <summary>
		/// Lets an int stand for a format: the value is the number of header rows before the first
		/// record, so assigning 2 yields two header rows with the label on row 1, and a negative
		/// value yields an empty format.
		/// </summary>
		public static implicit operator ColumnHeaderFormat(int value) {
			return new ColumnHeaderFormat(value);
		}

		/// <summary>No header rows: an empty format (a new one each time, as the format can be changed).</summary>
		public static ColumnHeaderFormat None { get { return new ColumnHeaderFormat(-1); } }
		/// <summary>Records only, from the first line on, with no label or other header rows.</summary>
		public static ColumnHeaderFormat ValueOnly { get { return new ColumnHeaderFormat(0); } }

		/// <summary>
		/// Highest slot index, also used as a bit mask: indexes read through the indexer and values
		/// given to FirstRecordLine wrap into 0..15, so 16 becomes 0 and -1 becomes 15.
		/// </summary>
		const int __header_max = 15;
		const int __header_count = __header_max + 1;
		const string __label_line = "Label";
		const string __first_record = "FirstRecord";
		const string __comparer = "EqualityComparer";
		const string __header_name = "Headers";

		/// <summary>
		/// Role of each header row, by row index; a slot holding the Nothing key has no role. The
		/// private constructor fixes the array at sixteen entries.
		/// </summary>
		readonly DataHeadKeys[] _header_keys;
		int _first_record;
		int _label_line;
		
		#region Serialize

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue(__header_name, _header_keys);
			info.AddValue(__first_record, _first_record);
			info.AddValue(__label_line, _label_line);
		}

		/// <summary>
		/// Base state shared by every constructor: records start at row 0, there is no label row,
		/// and all sixteen slots hold Nothing.
		/// </summary>
		private ColumnHeaderFormat() {
			_first_record = 0;
			_label_line = -1;
			_header_keys =
				TypeInference.Cache(DataHeadKeys.Nothing).Repeat(__header_count).ToArray();
		}

		/// <summary>
		/// Rebuilds a serialized format on top of the empty base state. Keys are applied one at a
		/// time through SetHeaderSwaping, so only the first sixteen stored keys are used. The
		/// stored first-record and label values are then re-applied so the mask and the Label slot
		/// take effect again.
		/// </summary>
		ColumnHeaderFormat(SerializationInfo info, StreamingContext context)
			: this() {
			info.Get(__first_record, out _first_record);
			info.Get(__label_line, out _label_line);
			var keys = info.Get<DataHeadKeys[]>(__header_name);
			if (keys != null)
				for (int n = 0; n < _header_keys.Length && n < keys.Length; n++) {
					SetHeaderSwaping(keys[n], n);
				}
			FirstRecordLine = _first_record;
			LabelLine = _label_line;
		}
		#endregion
		#region Constructor

		/// <summary>선행 헤더 행 개수를 지정하여 생성.
		/// <para>음수이면 빈 형식으로 생성.</para></summary>
		public ColumnHeaderFormat(int firstRecord = 0)
			: this() {
			// A negative count keeps the empty base state.
			if (firstRecord < 0) {
				return;
			}

			// The label sits on the last header row, just above the first record; the decrement
			// also turns firstRecord into the count of rows above the label.
			FirstRecordLine = firstRecord;
			LabelLine = firstRecord -= 1;

			var dh_key = (int)DataHeadKeys.Label;
			// Rows above the label get the keys that follow Label in the enumeration, filled
			// bottom-up: with firstRecord 3, row 1 gets Label+1 and row 0 gets Label+2.
			while (firstRecord > 0) {
				this[firstRecord -= 1] = (DataHeadKeys)(++dh_key);
			}
		}
		#endregion Constructor
		#region Public methods

		public static ColumnHeaderFormat FromSamples(IEnumerable<string[]> tableHeaderCandicates) {
			if (tableHeaderCandicates == null) {
				// Null input gives the zero-row format through the implicit int conversion;
				// otherwise the rows are scanned by SetLineIndexes.
				return 0;
			}

			var ch_format = new ColumnHeaderFormat();
			ch_format.SetLineIndexes(tableHeaderCandicates);
			return ch_format;
		}

		/// <summary>헤더 후보 배열로부터 행 번호를 찾음.</summary>
		public void SetLineIndexes(IEnumerable<string[]> tableHeaderCandicates) {
			Checker.ArgumentNotNull(tableHeaderCandicates, 1);

			// 비워져서는 안됨
			var header_candicate = tableHeaderCandicates.Take(__header_count).ToArray();

			var max_column = header_candicate.Select(line => line.Length).Max();
			// Seeded with -1 so SearchStartLine always has a maximum to skip past, even when no
			// label is found. Each search adds the row it picks, so later searches skip claimed
			// rows. The order of the calls below therefore decides which role wins a contested
			// row, and the second exception search finds the next-best row.
			var exclude_line = new HashSet<int>(new int[] { -1, });
			
			// 라벨의 행은 열이 가장 다양한 행
			int label_line =
				SearchLabelLine(header_candicate, exclude_line);

			// 데이터의 시작 행
			int first_record =
				SearchStartLine(header_candicate, exclude_line);

			// 유형의 행은 형식 이름이 가장 많은 행
			int line_type =
				SearchTypeLine(header_candicate, first_record, exclude_line);
			// 단위의 행은 특정 문자들로 이루어진 행
			int line_unit =
				SearchUnitLine(header_candicate, first_record, exclude_line);
			// 예외 값의 행은 가장 "알 수 없는" 행
			int line_exception =
				SearchExceptionLine(header_candicate, first_record, exclude_line);
			// 기타의 행은 그 다음으로 "알 수 없는" 행
			int line_other =
				SearchExceptionLine(header_candicate, first_record, exclude_line);
			// 변환의 행은 '=>'가 가장 많이 나오는 행
			int line_converter =
				SearchConvertLine(header_candicate, first_record, exclude_line);

			// A search that found nothing returns -1, and assigning a key to index -1 removes that
			// key from every slot instead of setting one.
			FirstRecordLine = first_record;
			LabelLine = label_line;
			this[line_type] = DataHeadKeys.Type;
			this[line_exception] = DataHeadKeys.Exception;
			this[line_other] = DataHeadKeys.Others;
			this[line_unit] = DataHeadKeys.Unit;
			this[line_converter] = DataHeadKeys.Converter;

			// Unclaimed header rows made only of numbers get numbered keys. The first all-hex row
			// gets the key with value 11, the next 12, and so on; decimal rows start at 12. The
			// hex pattern is tested first, so a row that passes it never reaches the decimal test.
			int int_index = 1;
			int base_index = 1;
			for (int i = 0; i < first_record; i++) {
				if (this[i] == 0) {
					if (
						header_candicate[i].Select(item => item.Trim())
						.All(item => item.JustMatchTo(@"(\+|\-|)(0x|)[0-9a-fA-F]+"))
					) {
						this[i] = (DataHeadKeys)(10 + int_index++);
					} else if (
						header_candicate[i].Select(item => item.Trim())
						.All(item => item.JustMatchTo(@"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)"))
					) {
						this[i] = (DataHeadKeys)(11 + base_index++);
					}
				}
			}
		}

		/// <summary>값의 종류가 가장 많고, 그 중 글자 종류가 가장 많은 행을 검색</summary>
		static int SearchLabelLine(
			string[][] headers
		, HashSet<int> checkedLine
		) {
			// For each row, counts its distinct cell values and keeps the unclaimed rows tied for
			// the highest count.
			var line_label =
				headers
				.Select(record => record.AggregateGroup(OperationInfoConverter.NoChange<string>(), () => 0, (int a, string l, string k) => a + 1))
				.Indexed()
				.Where(index => !checkedLine.Contains(index.Index))
				.MaxBy(index => index.Element.Count)
				.SelectIndex();

			// Among those tied rows, keeps the ones with the most distinct letters; the last of
			// them wins, or -1 if none remain.
			int line = line_label
				.MaxBy(index => headers[index].SelectMany(line => line.Where(char.IsLetter)).Distinct().Count())
				.LastOrDefault(-1);

			checkedLine.Add(line);
			return line;
		}

		/// <summary>이미 확인된 행 이후에서, 문자 분포가 다음 행과 비슷하거나 숫자 문자만으로 이루어진 행을 데이터 시작 행으로 선정.</summary>
		static int SearchStartLine(
			string[][] headers
		, HashSet<int> checkedLine
		) {
			var max_column = headers.Select(line => line.Length).Max();
			// Rows up to the highest claimed row (the label row, or -1) are skipped.
			var check_max = checkedLine.Max();

			// For each row, a per-character tally: Count is the number of distinct characters,
			// Keys are the characters, and the summed values give the total length.
			var num_of_keys =
				headers
				.Select(record => record.SelectMany())
				.Select(chars => chars.AggregateGroup(OperationInfoConverter.NoChange<char>(), () => 0, (int a, char l, char k) => a + 1))
				.Indexed()
				.SkipWhile(index => index.Index <= check_max);

			// Each remaining row is paired with the row after it. A row qualifies when it has more
			// than four distinct characters and that number nearly equals the next row's, within a
			// tolerance of 10 divided by the next row's total character count (50 characters give
			// 0.2). A row also qualifies when every character is a hex digit or one of - + . ,.
			// Because the pairs are reversed, the last match is the earliest qualifying row; with
			// none, the last examined row is used.
			var line_first_record =
				num_of_keys
				.ZipOffset(new[] { default(int), 1, }).Reverse()
				.Where(offset =>
					(offset[0].Element.Count > 4
						&&
					 OperationInfoDouble.Info.MayEquals(
						offset[0].Element.Count,
						offset[1].Element.Count,
						10d / offset[1].Element.SelectValue().Sum()
					 ))
					||
					offset[0].Element.Keys.All(
						c =>
							char.IsDigit(c)
							||
							('a' <= c && c <= 'f') || ('A' <= c && c <= 'F')
							||
							c == '-' || c == '+' || c == '.' || c == ','
					)
				)
				.Select(offset => offset[0].Index)
				.LastOrDefault(headers.Length - 1);

			checkedLine.Add(line_first_record);
			return line_first_record;
		}

		/// <summary>형식 이름이 가장 많은 행을 검색.</summary>
		static int SearchTypeLine(
			string[][] headers
		, int startLine
		, HashSet<int> checkedLine
		) {
			// Among unclaimed rows before the first record, keeps those with the most cells naming
			// a special type. It then rescores them by counting nonempty cells that are a special
			// type, or that start with an uppercase letter and resolve to a type. The first row
			// with the best positive score wins, else -1.
			int type_line =
				headers.Take(startLine).Indexed()
				.Where(index => !checkedLine.Contains(index.Index))
				.Select(index => index.ToKeyValue())
				.MaxBy(index =>
					index.Value.Select(item => item.Trim())
						  .Where(item => DataHead.ToSpecialType(item) != null)
						  .Count()
				)
				.SelectValues(record =>
					record.Select(item => item.Trim())
						  .Where(item => item.Length > 0)
						  .Where(item =>
							  DataHead.ToSpecialType(item) != null
							  ||
							  ('A' <= item[0] && item[0] <= 'Z' && DataHead.ToType(item) != null))
						  .Count()
				)
				.Where(index => index.Value > 0)
				.MaxBy(index => index.Value)
				.Select(index => index.Key)
				.FirstOrDefault(-1);

			checkedLine.Add(type_line);
			return type_line;
		}

		/// <summary>단위 확인하여 이미 확인된 것과는 다른행이 검색으로 찾은 길이 만큼 있는 것을 찾음.</summary>
		static int SearchUnitLine(
			string[][] headers
		, int startLine
		, HashSet<int> checkedLine
		) {
			// Runs of these letters and the slash count as unit text.
			var unit_exp = StringExtensions.Regex("[kmsecgKMSECGHz\\/]+", RegexOptions.Compiled);

			// Scoring per cell: an empty cell scores 1, a cell whose first unit run covers all but
			// at most two of its characters scores 2, and anything else scores 0. A row must score
			// more than its cell count: for "kg", "m/s", "", "ID" the score is 2+2+1+0 = 5 > 4, so
			// it qualifies. The highest score wins, first on ties, else -1.
			int unit_line =
				headers.Take(startLine).Indexed()
				.Where(index => !checkedLine.Contains(index.Index))
				.Select(index => index.ToKeyValue())
				.SelectValues(record =>
					record.Select(item =>
					{
						var m = unit_exp.Match(item);
						return TypeInference.Cache(m).WithValue(item);
					})
					.Where(pair => pair.Key.Success || pair.Value.Length == 0)
					.Sum(pair =>
						(pair.Value.Length == 0
							?
						 1
							:
						 pair.Key.Length >= pair.Value.Length - 2
							?
						 2
							:
						 0)
					)
				)
				.Where(index => index.Value > headers[index.Key].Length)
				.MaxBy(index => index.Value)
				.Select(index => index.Key)
				.FirstOrDefault(-1);

			checkedLine.Add(unit_line);
			return unit_line;
		}

		/// <summary>예외 라벨 확인.</summary>
		static int SearchExceptionLine(
			string[][] headers
		, int startLine
		, HashSet<int> checkedLine
		) {
			// Keeps unclaimed rows before the first record in which no trimmed cell is a hex-style
			// or decimal number. It picks the one with the fewest characters in total, first on
			// ties, else -1.
			int exp_line =
				headers.Take(startLine).Indexed()
				.Where(index => !checkedLine.Contains(index.Index))
				.Select(index => index.ToKeyValue())
				.Where(
					record =>
						record.Value.Select(item => item.Trim())
						.All(item =>
							!item.JustMatchTo(@"(\+|\-|)(0x|)[0-9a-fA-F]+")
							&&
							!item.JustMatchTo(@"(\+|\-|)[0-9]+(\.[0-9]*|)([Ee](\-|\+|)[0-9]+|)")
						)
				)
				.SelectValues(record => record.SelectMany().Count())
				.MinBy(index => index.Value)
				.Select(index => index.Key)
				.FirstOrDefault(-1);

			checkedLine.Add(exp_line);
			return exp_line;
		}

		/// <summary>변환 검색.</summary>
		static int SearchConvertLine(
			string[][] headers
		, int startLine
		, HashSet<int> checkedLine
		) {
			// Picks the unclaimed row before the first record with the most cells containing "=>",
			// first on ties, else -1.
			int fmt_line =
				headers.Take(startLine).Indexed()
				.Where(index => !checkedLine.Contains(index.Index))
				.Select(index => index.ToKeyValue())
				.SelectValues(record => record.Count(item => item.Contains("=>")))
				.Where(index => index.Value > 0)
				.MaxBy(index => index.Value)
				.Select(index => index.Key)
				.FirstOrDefault(-1);

			checkedLine.Add(fmt_line);
			return fmt_line;
		}
		#endregion Search methods

		/// <summary>
		/// Sets the key of one slot. An index outside 0..15 with a real key removes that key from
		/// every slot, which is how -1 clears a role. In range, the slot's previous key is first
		/// collapsed onto the lowest slot holding it, then the slot is overwritten. If that lowest
		/// holder was the slot itself, the previous key disappears. Whenever Label ends up in a
		/// slot, the label index follows it.
		/// </summary>
		void SetHeaderSwaping(DataHeadKeys key, int index) {
			var indexes = Enumerable.Range(0, __header_count);
			if (!indexes.Contains(index)) {
				if (key == DataHeadKeys.Nothing) {
					return;
				}
				foreach (var i in indexes) {
					_header_keys[i] = _header_keys[i] == key ? DataHeadKeys.Nothing : _header_keys[i];
				}
			}
			else {
				if (key == DataHeadKeys.Nothing) {
					_header_keys[index] = DataHeadKeys.Nothing;
					return;
				}

				var before = _header_keys[index];
				int change = -1;
				foreach (var i in
					indexes.Where(i => _header_keys[i] == before).Reverse()
				) {
					_header_keys[i] = DataHeadKeys.Nothing;
					change = i;
				}
				if (change >= 0) {
					_header_keys[change] = before;
					if (before == DataHeadKeys.Label) {
						_label_line = change;
					}
				}
				_header_keys[index] = key;
				if (key == DataHeadKeys.Label) {
					_label_line = index;
				}
			}
		}
		
		/// <summary>[Header index].</summary>
		public DataHeadKeys this[int headerIndex] {
			get {
				// Reads wrap with the mask (index 17 reads slot 1); writes are not masked and go
				// through SetHeaderSwaping.
				return _header_keys[headerIndex & __header_max];
			}
			set {
				SetHeaderSwaping(value, headerIndex);
			}
		}
		
		/// <summary>행 레이블 index.</summary>
		public int LabelLine {
			get {
				return _label_line;
			}
			set {
				// An out-of-range value such as -1 removes Label from every slot.
				SetHeaderSwaping(DataHeadKeys.Label, value);
			}
		}

		/// <summary>행 시작 index.</summary>
		public int FirstRecordLine {
			get {
				return _first_record;
			}
			set {
				// Wraps into 0..15 rather than rejecting, so 16 becomes 0.
				_first_record = value & __header_max;
			}
		}

		/// <summary>Header key 값에 해당하는 Index를 반환.</summary>
		public int IndexOf(DataHeadKeys key) {
			// Label is answered from the stored label index; any other key comes from the lowest
			// slot holding it, or -1.
			if (key == DataHeadKeys.Label)
				return LabelLine;
			else
				return
				(from head in _header_keys.Indexed()
				 where head.Element == key
				 select head.Index).FirstOrDefault(-1);
		}
		
		/// <summary>데이타 헤더 열거가능한 객체로 반환.</summary>
		public DataHeadSet MakeColumnHeaders(
			IEnumerable<string[]> columns,
			double checkTypeValidRatio = double.NaN,
			IEnumerable<Type> typeOther = null,
			int enumMax = -1,
			Type enumOwnerType = null
		) {
			// A format with no header rows is re-detected from the input, so columns is enumerated
			// here and again below and must be repeatable.
			if (FirstRecordLine == 0) {
				SetLineIndexes(columns);
			}
			
			// Materialized once, so the per-column information is built a single time and not
			// rebuilt when zipped with the checkers.
			var infos = MakeColumnInfos(columns.Take(FirstRecordLine).ToArray()).ToArray().AsEnumerable();
			// Retyping runs only for a ratio in 0..1; the NaN default skips it.
			if (
				!double.IsNaN(checkTypeValidRatio) && 0 <= checkTypeValidRatio && checkTypeValidRatio <= 1
			) {
				// One checker per column. Each record's cells are fed to the checker of their
				// column, and each checker then decides its column's type using the ratio.
				var checker =
					infos.Select(_ => new ColumnsParsableChecker(typeOther, enumMax)).ToArray();

				foreach (var record in columns.Skip(FirstRecordLine)) {
					checker.ZipKey(record).Eval(pair => pair.Value.Check(pair.Key));
				}

				infos = infos.Zip(
					checker, 
					(info, parser) => parser.ChangeType(info, checkTypeValidRatio, enumOwnerType));
			}
			var header = infos.ToDataHeadSetCore(true);
			return header;
		}

		/// <summary>데이타 헤더 열거가능한 객체로 반환.</summary>
		public DataHeadSet MakeColumnHeaders(string[][] headers) {
			if (FirstRecordLine == 0) {
				SetLineIndexes(headers);
			}
			// All given rows are treated as header rows, each read with the key of its own index.
			var infos = MakeColumnInfos(headers);
			var header = infos.ToDataHeadSetCore(true);
			return header;
		}
		
		/// <summary>
		/// Pads short rows with empty strings to the width of the widest row, transposes rows into
		/// columns and pairs each cell with its row's key; for rows of 3 and 2 cells, the second
		/// gains one empty cell. The result is lazy, so keys are read when it is enumerated.
		/// </summary>
		IEnumerable<IDataHead> MakeColumnInfos(string[][] headers) {
			Checker.ArgumentNotNull(headers, 2);
			Checker.ArgumentTrue(
				headers.All(line => line != null), 2
			);
			var max_column = headers.Max(line => line.Length);
			var columns_set =
				headers
				.Select(line => line.Concat(TypeInference.Cache(string.Empty).Repeat(max_column - line.Length)))
				.Zip()
				.Select(column => column.Indexed().Select(
					head => DataCollections.ToHeaderInformation(this[head.Index], head.Element)));
			var data_head_seq =
				columns_set.Select((column_info, index) => DataHead.FromHeaders(column_info, index));
			
			return data_head_seq;
		}
		
		/// <summary>DataTable => DataHeaderRecord</summary>
		public IEnumerable<DataHeaderRecord> MakeOutputHeaders(DataTable data) {
			Checker.ArgumentNotNull(data, 1);
			// One header record per header row, looked up by that row's key and evaluated lazily.
			return
			from index in
				Enumerable.Range(0, FirstRecordLine)
			select data.Headers.GetHeader(this[index])
			;
		}

		/// <summary>IDataHead => string[]</summary>
		public IEnumerable<string[]> MakeOutputHeaders(IEnumerable<IDataHead> headers) {
			// For each header row, gives each head's value for that row's key, writing null as an
			// empty string.
			var c = FirstRecordLine;
			return
				from row in Enumerable.Range(0, c)
				select headers.Where().Select(
					head => head.GetInformationValue(this[row]) ?? "").ToArray();
		}

		public override string ToString() {
			// Lists each header row's key in quotes and prefixes the label row with @; with no
			// header rows only the count is shown.
			var str = "FirstRecord:" + FirstRecordLine +
				(FirstRecordLine > 0 ?
					" {" + Enumerable.Range(0, FirstRecordLine)
						.Select(index => (index == LabelLine ? "@" : "") + "\"" + this[index] + "\"")
						.ToSingleString(", ") + "}"
					:
					"");
			return str;
		}
	}
}
