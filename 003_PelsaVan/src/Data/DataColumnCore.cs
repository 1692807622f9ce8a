/*
 * Defines the abstract base for a table column. It builds the column's header adapters from header
 * schemes, takes its label from them, registers itself with the owning table and records its
 * position there as IDIndex. Derived columns supply values through GetItemObjectCore, which the
 * IDataSelector members call with either a record's index or a plain row number. Create reads the
 * parse, length, type, exception text and extra entries of an IDataHead and turns them into header
 * schemes and a converter for a new DataColumn<T>. SchemeCore captures a column's header schemes
 * so that MakeColumn can build a column on a table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Reflection;
using PelsaVan;
using PelsaVan.Data;
using PelsaVan.Collections.Generic;
using PelsaVan.Analysis;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Text;
using PelsaVan.Xml;

namespace PelsaVan.Data
{
    /// <summary>
    /// 列のベースを表します。
    /// </summary>
	public abstract partial class DataColumnCore : DataHeadCore, IDataSelectorFrom<int>
    {
        /// <summary>
        /// 一意のある単位を ListCore に渡す際のインデックスを表します。
        /// </summary>
        readonly int _id_index;

        /// <summary>
        /// Owning table, set once in the constructor after a null check and used for registration
        /// and ToString.
        /// </summary>
        readonly DataTableCore _table;
        /// <summary>
        /// 列のキーを取得します。
        /// </summary>
        readonly DataHeaderAdapter<string> _label;
        /// <summary>
        /// Header adapters built once from the distinct schemes given to the constructor;
        /// HeaderValues, GetHeader and the label lookup all search this array.
        /// </summary>
        readonly DataHeaderAdapterCore[] _headers;
        /// <summary>
        /// 値を取得する際の実装を行うメソッドです。
        /// </summary>
        /// <param name="index">ID の番号を取得します。</param>
        /// <returns>null を含む object です。</returns>
        protected abstract object GetItemObjectCore(int index);
        /// <summary>
        /// 列の値を列挙するリストを取得するメソッドを指定します。 
        /// </summary>
        public abstract IItemList GetItems(string name = null);
        public abstract ITextList GetTexts(string name = null);
        /// <summary>
        /// 次元数を取得します。
        /// </summary>
        public abstract int Dim { get; }
        public abstract bool IsSizeFixed { get; set; }
        // テーブルに行が追加されたとき呼び出される
        protected internal virtual void AddValue() { }
        // テーブルに行が削除されたとき呼び出される
        protected internal virtual void RemoveValue(int index) { }

        protected abstract DataValueAdapterCore MakeAdapter(DataRecordCore record);
        /// <summary>
        /// A DataHeaderRecord whose Key matches one of this column's headers gets that existing
        /// header back, so header rows share the column's own adapters. Any other record, or a
        /// header record with no match, gets a new adapter from MakeAdapter. A null record is
        /// rejected before any lookup.
        /// </summary>
        internal DataValueAdapterCore GetOrMakeAdapter(DataRecordCore record)
        {
            Checker.ArgumentNotNull(record, 1);
            var value = (record as DataHeaderRecord).Cache().IfNotNull(cast =>
                HeaderValues.Where(header => header != null && header.Key == cast.Key).FirstOrDefault(),
                default(DataHeaderAdapterCore)) ?? MakeAdapter(record);
            return value;
        }

        public DataColumnCore(DataTableCore table, string label, params DataHeaderAdapterCore.SchemeCore[] otherHeaders) :
            this(otherHeaders, table, label)
        {
        }

        /// <summary>
        /// A label scheme is built from the label and the table's current ColumnCount only when no
        /// given scheme already has the Label key, so an explicit label scheme wins over the label
        /// argument.
        /// </summary>
        protected DataColumnCore(IEnumerable<DataHeaderAdapterCore.SchemeCore> otherHeaders,
            DataTableCore table, string label)
            : this(otherHeaders.Any(header => header.Key == DataHeadKeys.Label) ? otherHeaders : otherHeaders.ConcatItem(DataTableCore.LabelScheme(label, table.ColumnCount)), table) { }

        private DataColumnCore(IEnumerable<DataHeaderAdapterCore.SchemeCore> schemes, DataTableCore table)
        {
            Checker.ArgumentNotNull(table, 1);
            _table = table;
            // Distinct drops repeated schemes before each one becomes a header bound to this
            // column; if no DataHeaderAdapter<string> with the Label key results, _label stays
            // null and Name and ToString throw.
            _headers = (schemes.Where()).Distinct().Select(sr => sr.MakeHeader(this)).ToArray();
            _label = GetLabel();
            _table.AddBeforeSetIndex(this);
            // The column must already be in table.Columns once AddBeforeSetIndex returns,
            // otherwise First throws InvalidOperationException; the match is by reference, so an
            // equal but distinct column is not taken.
            _id_index = _table.Columns.Indexed().Where(index => ReferenceEquals(index.Element, this)).First().Index;
            _table.AddAfterSetIndex(this);
        }
        /// <summary>
        /// Reflection picks the non-public constructor with exactly two parameters, the scheme
        /// sequence and the table, which is the private one above; the three-parameter protected
        /// constructor fails the length test.
        /// </summary>
        public static ConstructorInfo GetCoreConstructor()
        {
            var info = (from ctor in typeof(DataColumnCore).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                        let parameters = ctor.GetParameters().Cache()
                        where parameters.IfNotNull(parameters2 =>
                            (parameters2.Length == 2 && parameters2[0].ParameterType == typeof(IEnumerable<DataHeaderAdapterCore.SchemeCore>)
                            && parameters2[1].ParameterType == typeof(DataTableCore)), false)
                        select ctor).First();
            return info;
        }
        /// <summary>
        /// Example: with Parse set and Length null, name ?? lengthValue is non-null and a string
        /// converter is built; with both null the converter stays null.
        /// </summary>
        public static DataColumnCore Create<T>(IDataHead info, DataTableCore table)
        {
            string
                name = null,
                lengthValue = null,
                valueType = null,
                exceptionText = null;
            T exception = default(T);
            IEnumerable<DataHeaderAdapterCore.SchemeCore> scheme = Enumerable.Empty<DataHeaderAdapterCore.SchemeCore>();
            IValueConverter<string, T> converter = null;

            name = info.GetInformationValue(DataHeadKeys.Parse);
            lengthValue = info.GetInformationValue(DataHeadKeys.Length);
            if ((name ?? lengthValue) != null)
                converter = ValueConverters.StringConverter<T>(null, null, name, null, null, lengthValue, default(T));

            valueType = info.GetInformationValue(DataHeadKeys.Type);
            // A type value yields an exception value and scheme only when OperationInfo<T>.Info
            // exists for T; otherwise exception remains default(T).
            if (valueType != null && OperationInfo<T>.Info != null)
            {
                exception = OperationInfoConverter.To<T>(valueType, exception, null);
                scheme = scheme.ConcatItem(DataTableCore.ExceptionScheme(exception));
            }

            exceptionText = info.GetInformationValue(DataHeadKeys.ExceptionText);
            if (exceptionText != null)
                scheme = scheme.ConcatItem(DataTableCore.ExceptionTextScheme<T>(exceptionText));

            // Materialized so that the key filter below, which reads scheme again for every
            // additional entry, works on a fixed list.
            scheme = scheme.ToArray();

            var info2 = info.GetAdditionalInformation();
            // Each additional entry becomes a string header scheme unless its key already belongs
            // to a scheme above or is Label or Name, which keeps keys from repeating; a null
            // sequence is replaced by an empty one.
            var info3 = (info2 ?? TypeInference.ToEmpty(info2)).Where(pair => !scheme.Select(s => s.Key).ConcatItem(DataHeadKeys.Label, DataHeadKeys.Name).Contains(pair.Key)).Select(pair => DataTableCore.HeaderScheme<string>(pair.Key, pair.InformationValue)).ToArray();

            scheme = scheme.ConcatItem(info3);

            var column = new DataColumn<T>(table, info.Name, exception, converter, scheme.ToArray());
            return column;
        }
        /// <summary>
        /// Dispatches to Create&lt;T&gt; with T taken from info.ValueType; the lambda only names
        /// Create&lt;object&gt;, and the real arguments go in the object array.
        /// </summary>
        public static DataColumnCore Create(IDataHead info, DataTableCore tableBase)
        {
            // 実際の Create<T> に引き渡す
            Expression<Func<DataColumnCore>> method = () => Create<object>(info, null);
            var result = ModuleInfo.InvokeStaticMethod<DataColumnCore>(method, info.ValueType, new object[] { info, tableBase });
            return result;
        }

        /// <summary>
        /// 値を検出して新しい値を取得します。
        /// </summary>
        /// <param name="value">安全に渡されることを前提としています。</param>
        /// <returns>null か空文字列の場合は oldValue を返します。</returns>
        public static string CheckLelngthValue(string value, string oldValue)
        {
            // Example: ("5", "10") gives "5", while ("", "10") and (null, "10") both give "10".
            var xresult = value != null && value.Length > 0 ? value : oldValue;
            return xresult;
        }

        /// <summary>
        /// 一意のある単位を ListCore に渡す際のインデックスを取得します。
        /// </summary>
		public int IDIndex { get { return _id_index; } }

        public DataTableCore Table { get { return _table; } }

        /// <summary>
        /// The name is read from the label header each time, so changing that header's value
        /// changes Name.
        /// </summary>
        public sealed override string Name { get { return _label.Value; } }
        public sealed override IEnumerable<IDataHeaderInformation> GetAdditionalInformation()
        {
            var info = DataHead.AdditionalFilter(HeaderValues);
            return info;
        }

        public virtual bool IsReadOnly { get { return false; } }
        public IItemList Items { get { return GetItems(); } }
        public ITextList Texts { get { return GetTexts(); } }
        /// <summary>
        /// A record is read at its IDIndex and a boxed int is used directly as the index; any other
        /// source, including null, gives null.
        /// </summary>
        object IDataSelector.GetValue(object source)
        {
            var record = source as DataRecordCore;
            if (record != null) return GetItemObjectCore(record.IDIndex);
            else if (source is int) return GetItemObjectCore((int) source);
            else return null;
        }
        object IDataSelectorFrom<int>.GetValue(int source) { return GetItemObjectCore(source); }
        public abstract SchemeCore GetScheme();
        public DataHeaderAdapter<string> Label { get { return _label; } }
        public IEnumerable<DataHeaderAdapterCore> HeaderValues { get { return _headers; } }

        public DataHeaderAdapterCore GetHeader(DataHeadKeys key)
        {
            // Returns the first header with the key, or null when none has it.
            var xheader = HeaderValues.Where(hv => hv.Key == key).FirstOrDefault();
            return xheader;
        }
        public DataHeaderAdapter<T> GetHeader<T>(DataHeadKeys key)
        {
            // Only headers that are DataHeaderAdapter<T> are considered, so a header with the key
            // but another value type gives null.
            var xheader = HeaderValues.OfType<DataHeaderAdapter<T>>().Where(hv => hv.Key == key).FirstOrDefault();
            return xheader;
        }
        internal DataHeaderAdapter<string> GetLabel()
        {
            var result = GetHeader<string>(DataHeadKeys.Label);
            return result;
        }
        public DataHeaderAdapterConverter<T> GetConverter<T>()
        {
            // The result is null when there is no string Converter header or when that header is
            // not a DataHeaderAdapterConverter<T>.
            var result = GetHeader<string>(DataHeadKeys.Converter) as DataHeaderAdapterConverter<T>;
            return result;
        }
        public override string ToString()
        {
            // Example: a table named Orders and a label Id give [Orders/Id].
            return "[" + Table.Name + "/" + Label.Value + "]";
        }
        /// <summary>
        /// 次元を持つことを表します。
        /// </summary>
        public interface IItemList : IDataVector, IKeyCollection<int>{ DataColumnCore Column { get; } }
        /// <summary>
        /// 値をテキストで表します。
        /// </summary>
        public interface ITextList : IItemList, IDataVector<string> { }
        [Serializable]
        public abstract class SchemeCore
        {
            /// <summary>
            /// Each header's scheme, taken from the column when this object is constructed;
            /// DelayedSeriarizing defaults to 0 and derived schemes may override it.
            /// </summary>
            protected readonly DataHeaderAdapterCore.SchemeCore[] Headers;
            protected SchemeCore(DataColumnCore column)
            {
                Headers = column.HeaderValues.Select(hv => hv.GetScheme()).ToArray();
            }
            public abstract DataColumnCore MakeColumn(DataTableCore table);
            public virtual int DelayedSeriarizing { get { return 0; } }
        }
    }
}
