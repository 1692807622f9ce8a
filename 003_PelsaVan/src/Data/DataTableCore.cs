/*
 * Abstract table that owns its columns and a set of header records, registers itself in a data set
 * on construction, and presents its cells as a grid. Derived tables supply column storage, counts
 * and the row and column edit hooks; the hooks default to doing nothing and the capability checks
 * default to false. Grid cell access goes through one reused DataRecord that is repositioned on
 * each call. Static helpers build header schemes, and the nested Scheme records the name and
 * column schemes so a table can be rebuilt column phase by column phase.
 */
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.IO;
using PelsaVan.Reflection;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace PelsaVan.Data
{
   /// <summary>
   /// データテーブルを、列ごとに保存された行の比較に基づく無限のキーと値のペアで表わされたデータセットとして表します。これは抽象クラスです。
   /// </summary>
   public abstract class DataTableCore : DynamicCandicate<DataTableCore>,
      IGridCollection<DataRecord, DataColumnCore>,
      IGridCollection<string>,
      IGridCollection<IEnumerable<string>, IEnumerable<string>>
   {
      /// <summary>
      /// Position of this table in its data set, fixed at construction.
      /// </summary>
      private readonly int _index;
      private readonly string _name;
      private readonly DataSet _data_set;
      private readonly DataHeaderRecords _headers;
      private readonly DataColumnSet _columns_set;
      /// <summary>
      /// Row object shared by the grid members and created on first use.
      /// </summary>
      private DataRecord _record_iterator;
      
      /// <summary>
      /// 直接の継承クラス内でデータ列を追加する実装を行います。
      /// </summary>
      protected abstract void AddColumnCore(DataColumnCore column);

      /// <summary>
      /// データ列の数を取得します。
      /// </summary>
      public abstract int ColumnCount { get; }

      /// <summary>
      /// レコードの数を取得します。
      /// </summary>
      public abstract int RecordCount { get; }

      /// <summary>
      /// 指定された索引にあるデータ列を取得します。
      /// </summary>
      /// <param name="idIndex">データ列の識別用索引。</param>
      public abstract DataColumnCore GetColumn(int idIndex);

      /// <summary>
      /// テーブルのサイズが固定であるかを取得または設定します。
      /// </summary>
      public abstract bool IsSizeFixed { get; set; }

      /// <summary>
      /// __テーブルを転送用に記号化する__
      /// </summary>
      public abstract DataTableCore.Scheme GetScheme();

      /// <summary>
      /// Equality and hashing are sealed so derived tables keep the base behaviour.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)]
      public sealed override bool Equals(object obj)
      {
         return base.Equals(obj);
      }
      [EditorBrowsable(EditorBrowsableState.Never)]
      public sealed override int GetHashCode()
      {
         return base.GetHashCode();
      }

      
      /// <summary>
      /// Collects the types a serializer needs for tables whose columns hold the given value types.
      /// String is always added and duplicates are removed. Each type becomes the matching
      /// DataColumn&lt;&gt;.Scheme, then the relation index column scheme and the table scheme are
      /// appended and non-serializable types are dropped. For example, {int} yields the column
      /// schemes for int and string plus the two fixed schemes.
      /// </summary>
      public static IEnumerable<Type> GetSerializingTypes(params Type[] baseTypes)
      {
         Checker.ArgumentNotNull(baseTypes, 1);
         baseTypes = baseTypes.ConcatItem(typeof(string)).Distinct().ToArray();
         var all_seri = baseTypes.Select(t => typeof(DataColumn<object>.Scheme).ChangeGenerics(t))
            .ConcatItem(typeof(DataRelationIndexColumn.Scheme))
            .ConcatItem(typeof(DataTable.Scheme))
            .Where()
            .Distinct()
            .Where(t => t.IsSerializable);

         return all_seri;
      }

      protected override IEnumerable<KeyValuePair<string, Func<DataTableCore, object>>> GetValueGettersCore()
      {
         // Builds one getter per column, keyed by the column name. Each getter fetches the column
         // by its IDIndex from the table it is given, and the delegate is passed through
         // TypeInference.Cache.
         var all = Columns.Select(col =>
            TypeInference.Cache<Func<DataTableCore, object>>(TypeInference<DataTableCore>.Func(self => self.GetColumn(col.IDIndex))
            ).WithKey(col.Name)
            );
         return all;
      }

      public DataTableCore(string name, DataSet dataSet)
      {
         // A name is required; a null data set is replaced by a fresh DataSet of its own.
         Checker.ArgumentNotNull( name, 1);
         
         _headers = new DataHeaderRecords(this);
         _columns_set = new DataColumnSet(this);
         _data_set = dataSet ?? new DataSet();
         _name = name;
         // Read before AddTable, so the index is the number of tables already present, e.g. 0 for
         // the first.
         _index = _data_set.TableCount;
         _data_set.AddTable(this);
      }

      /// <summary>
      /// Only stores the column; its header values are copied later by AddAfterSetIndex.
      /// </summary>
      internal void AddBeforeSetIndex(DataColumnCore column)
      {
         AddColumnCore(column);
      }

      internal void AddAfterSetIndex(DataColumnCore column)
      {
         // Copies each header value of the column into the header records at the column's IDIndex,
         // so that index must already be set.
         foreach (var header in column.HeaderValues)
         {
            _headers.AddHeaderItem(header, column.IDIndex);
         }
      }
   
      /// <summary>
      /// このテーブルのインデックスを取得します。
      /// </summary>
      public int TableIndex { get { return _index; } }

      /// <summary>
      /// このテーブルの名前を取得します。
      /// </summary>
      public string Name { get { return _name; } }

      /// <summary>
      /// このテーブルを格納しているデータセットを取得します。
      /// </summary>
      public DataSet DataSet { get { return _data_set; } }

      /// <summary>
      /// このテーブルが持つレコードのインデックスの列挙子を取得します。
      /// </summary>
      public IEnumerable<int> RecordIndexes
      {
         // Indexes run from 0 to RecordCount - 1 and are empty when there are no records.
         get { return Enumerable.Range(0, RecordCount); }
      }

      /// <summary>
      /// 指定された識別用インデックスを持つ行を取得します。
      /// </summary>
      /// <param name="idIndex">行の識別用のインデックス。</param>
      /// <returns></returns>
      public virtual DataRecord GetRecord(int idIndex = -1)
      {
         // Each call makes a new DataRecord; the default -1 is what GetRecordIterator starts from
         // before it sets RecordIndex.
         return new DataRecord(this, idIndex);
      }

      /// <summary>
      /// データテーブルに属する列に含まれる補足情報のレコードの集合を表現します。
      /// </summary>
      public DataHeaderRecords Headers { get { return _headers; } }


      /// <summary>
      /// 列数をプロパティに持つ集合であるデータ列のコレクションを表現します
      /// </summary>
      public DataColumnSet Columns { get { return _columns_set; } }
          
      /// <summary>
      /// 指定された型で、指定のキーと新しい値を持つ、要素数が 1 の(列内での)列情報の記述をもつ、編集可能な階層レコード値の記述を返します。
      /// </summary>
      /// <typeparam name="T">列情報値の型。</typeparam>
      /// <param name="key">キーの値となる列情報の値。</param>
      /// <param name="value">設定する列情報値の初期値。</param>
      /// <param name="editable">カラム間の相互の再値計算の有無。</param>
      /// <param name="expression">行内計算式。初期型は式のネストによる式木を指します。</param>
      /// <param name="staticMethod">行内計算を指すデリゲート。</param>
      /// <param name="code">行内計算のコード。</param>
      /// <returns>列情報を表す値の保存に適した DataHeaderAdapterCore の記述。</returns>
      public static DataHeaderAdapterCore.SchemeCore HeaderSchemeWithColumn<T>(DataHeadKeys key, T value, bool editable, System.Linq.Expressions.Expression<Func<T, T, T>> expression = null, Func<T, T, T> staticMethod = null, string code = null)
      {
         // Any of the expression, the delegate or the code text selects a checked adapter whose
         // function is built by SerializableFunction.From; with none of them, a plain
         // column-linked adapter scheme is made.
         if (expression != null || staticMethod != null || code != null)
         {
            var sch = new DataHeaderAdapterChecked<T>.Scheme(key, value, editable, SerializableFunction.From(expression, staticMethod, code));
            return sch;
         }
         else
         {
            var sch = new DataHeaderAdapterWithColumn<T>.Scheme(key, value, editable);
            return sch;
         }

      }

      /// <summary>
      /// 指定された型及びキーと値を指定し、列内の相関関係がない列情報の記述を表す DataHeaderAdapterCore の記述情報を返します。
      /// </summary>
      /// <typeparam name="T">列情報値の型。</typeparam>
      /// <param name="key">キーの値。</param>
      /// <param name="value">記述された補足情報値。</param>
      /// <param name="editable">編集可能であるか否かの値。</param>
      /// <returns>列情報を表す値の保存に適した DataHeaderAdapterCore の記述。</returns>
      public static DataHeaderAdapterCore.SchemeCore HeaderScheme<T>(DataHeadKeys key, T value, bool editable = true)
      {
         var sch = new DataHeaderAdapter<T>.Scheme(key, value, editable);
         return sch;
      }

      /// <summary>
      /// 指定された値で、指定された型内で保存可能な例外を表す値を持つスキーマ情報を作成します。
      /// </summary>
      /// <typeparam name="T">スキーマ化する型。</typeparam>
      /// <param name="exceptionValue">例外を表す値。</param>
      /// <returns>指定された値を例外として保存した列情報。</returns>
      public static DataHeaderAdapterCore.SchemeCore ExceptionScheme<T>(T exceptionValue)
      {
         // The scheme is created editable.
         var sch = new DataHeaderAdapterException<T>.Scheme(exceptionValue, true);
         return sch;
      }

      /// <summary>
      /// 指定された型で、指定された書式名の文章として列情報を保存するためのスキーマを作成します。
      /// </summary>
      /// <typeparam name="T">スキーマ化する型。</typeparam>
      /// <param name="exceptionText">新規に設定する型で表現される書式名。</param>
      /// <returns>指定された書式名を保存した列情報。</returns>
      public static DataHeaderAdapterCore.SchemeCore ExceptionTextScheme<T>(string exceptionText)
      {
         var sch = new DataHeaderAdapterExceptionText<T>.Scheme(exceptionText, true);
         return sch;
      }

      internal static DataHeaderAdapterCore.SchemeCore SetterScheme<T>(T initializeValue)
      {
         // The table setter header holds the column's initial value and uses the column-linked
         // form.
         var header = HeaderSchemeWithColumn<T>(DataHeadKeys.TableSetter, initializeValue, true);
         return header;
      }

      internal static DataHeaderAdapterCore.SchemeCore LabelScheme(string label, int columnCount = 1)
      {
         // CheckLelngthValue receives the label and "Data" plus the column count, e.g. Data3 for
         // 3; the label header is not editable.
         var header = HeaderScheme(DataHeadKeys.Label, DataColumnCore.CheckLelngthValue(label, "Data" + columnCount), false);
         return header;
      }

      private DataRecord GetRecordIterator(int index)
      {
         // The record is created once and afterwards only repositioned, so a record returned here
         // reflects whichever row was requested last.
         _record_iterator = _record_iterator ?? GetRecord();
         _record_iterator.RecordIndex = index;
         return _record_iterator;
      }

      object IGridCollection.GetItem(int columnIndex, int rowIndex)
      {
         var record = GetRecordIterator(rowIndex);
         // Reads the raw value through the cell adapter's grid accessor.
         var result = record[columnIndex].__ValueCore__for__IGridCollection;
         return result;
      }

      void IGridCollection.SetItem(int columnIndex, int rowIndex, object item)
      {
         var record = GetRecordIterator(rowIndex);
         record[columnIndex].__ValueCore__for__IGridCollection = item;
      }

      AccessTypes IGridCollection.Access(int columnIndex, int rowIndex)
      {
         if (rowIndex < 0 || columnIndex < 0)
            return AccessTypes.None;

         AccessTypes result = AccessTypes.None;

         // Read is granted only when both indexes are in range; a cell outside the table has no
         // access.
         if (rowIndex < RecordCount && columnIndex < ColumnCount)
            result |= AccessTypes.Read;
         else
            return result;

         // Write is added only when the cell's adapter reports itself editable.
         var record = GetRecordIterator(rowIndex);
         if (record[columnIndex].IsEditable)
            result |= AccessTypes.Write;
         return result;
      }

      int IGridCollection.RowCount { get { return RecordCount; } }

      bool IGridCollection.RowAutoExpanding { get { return false; } }

      bool IGridCollection.RowAddable
      {
         // Each row and column edit capability needs a table whose size is not fixed, plus a true
         // answer from the matching Impl hook, which is false by default.
         get { return !IsSizeFixed && RecordAddableImpl(); }
      }

      bool IGridCollection.RowRemovable
      {
         get { return !IsSizeFixed && RecordRemovableImpl(); }
      }

      bool IGridCollection.RowInsertable
      {
         get { return !IsSizeFixed && RecordInsertableImpl(); }
      }

      bool IGridCollection.ColumnAutoExpanding { get { return false; } }

      bool IGridCollection.ColumnAddable
      {
         get { return !IsSizeFixed && ColumnAddableImpl(); }
      }

      bool IGridCollection.ColumnRemovable
      {
         get { return !IsSizeFixed && ColumnRemovableImpl(); }
      }
      bool IGridCollection.ColumnInsertable
      {
         // Columns are never insertable through the grid, whatever the hooks return.
         get { return false; }
      }

      string IGridCollection.LabelOfRow(int rowIndex)
      {
         // The row label is the text of the shared record at that row.
         return GetRecordIterator(rowIndex).ToString();
      }
   
      string IGridCollection.LabelOfColumn(int columnIndex)
      {
         var col = GetColumn(columnIndex);
         // A missing column gives a null label; TypeOfColumn falls back to object.
         return col == null ? null : col.Name;
      }
   
      Type IGridCollection.TypeOfColumn(int columnIndex)
      {
         var col = GetColumn(columnIndex);
         return col == null ? typeof(object) : col.ValueType;
      }

      DataRecord IGridCollectionRows<DataRecord>.GetRow(int rowIndex)
      {
        return GetRecord(rowIndex);
      }

      /// <summary>
      /// Capability hooks default to false and edit hooks to doing nothing; a derived table
      /// overrides them in pairs to enable grid editing.
      /// </summary>
      protected virtual bool RecordAddableImpl() { return false; }
      protected virtual bool RecordRemovableImpl() { return false; }
      protected virtual bool RecordInsertableImpl() { return false; }
      protected virtual bool ColumnAddableImpl() { return false; }
      protected virtual bool ColumnRemovableImpl() { return false; }
      protected virtual void RecordRemoveImpl(int index) { }
      protected virtual void RecordInsertImpl(int index, IEnumerable<string> newLine) { }
      protected virtual void ColumnRemoveImpl(int index) { }
      protected virtual void ColumnInsertImpl(int index, IEnumerable<string> newLine) { }

      void IGridCollection.AddRow()
      {
        // Appending is expressed as insertion at -1 with no initial texts.
        RecordInsertImpl(-1, null);
      }

      void IGridCollection.AddColumn()
      {
        ColumnInsertImpl(-1, null);
      }

      void IGridCollection.RemoveRow(int rowIndex)
      {
        RecordRemoveImpl(rowIndex);
      }

      void IGridCollection.RemoveColumn(int columnIndex)
      {
        ColumnRemoveImpl(columnIndex);
      }

      void IGridCollectionRows<IEnumerable<string>>.InsertRow(int rowIndex, IEnumerable<string> newLine)
      {
        RecordInsertImpl(rowIndex, newLine);
      }

      void IGridCollectionRows<DataRecord>.InsertRow(int rowIndex, DataRecord newLine)
      {
        // A record row is inserted as the texts of its cells.
        RecordInsertImpl(rowIndex, newLine.Select(a => a.ValueText));
      }

      void IGridCollectionColumns<IEnumerable<string>>.InsertColumn(int columnIndex, IEnumerable<string> newLine)
      {
        ColumnInsertImpl(columnIndex, newLine);
      }

      void IGridCollectionColumns<DataColumnCore>.InsertColumn(int columnIndex, DataColumnCore newLine)
      {
        ColumnInsertImpl(columnIndex, newLine.Texts);
      }

      string IGridCollection<string>.this[int columnIndex, int rowIndex]
      {
         // Reads and writes go through the cell's ValueText, so converting to and from text is the
         // adapter's job.
         get { return GetRecordIterator(rowIndex)[columnIndex].ValueText; }
         set { GetRecordIterator(rowIndex)[columnIndex].ValueText = value; }
      }

      IEnumerable<string> IGridCollectionRows<IEnumerable<string>>.GetRow(int rowIndex)
      {
         // The texts are projected lazily from the shared record.
         return GetRecordIterator(rowIndex).Select(a => a.ValueText);
      }

      IEnumerable<string> IGridCollectionColumns<IEnumerable<string>>.GetColumn(int columnIndex)
      {
         return GetColumn(columnIndex).Texts;
      }



      /// <summary>
      /// DataTable にのみシリアライズする際の中間生成物の基となる補足情報の列挙子を表現します。
      /// </summary>
      [Serializable]
      public abstract class Scheme
      {
         /// <summary>
         /// These fields are serialized with the scheme, so renaming them changes the stored form.
         /// </summary>
         private readonly string TableName;
         private readonly DataColumnCore.SchemeCore[] TableColumns;
         
         /// <summary>
         /// __テーブルを作る__
         /// </summary>
         public abstract DataTable MakeTable(DataSet dataSet);

         protected string Name { get { return TableName; } }
         protected Scheme(DataTableCore table)
         {
            TableName = table.Name;
            // Each column contributes its own scheme, in column order.
            TableColumns = table.Columns.Select(cl => cl.GetScheme()).ToArray();
         }
         public IEnumerable<DataColumnCore.SchemeCore> ColumnSchemes { get { return TableColumns; } }

         public void MakeTable(DataTableCore table, int phase)
         {
            Checker.ArgumentTrue(table.Name == TableName, 1);
            // Only columns whose DelayedSeriarizing equals the phase are made; ToArray forces the
            // lazy Select so that the columns are actually created.
            TableColumns.Where(cl => cl.DelayedSeriarizing == phase).Select(cl => cl.MakeColumn(table)).ToArray();
         }

      }
   }
}
