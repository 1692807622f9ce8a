/*
 * Fixed-length record that holds one kind of header value across the columns of a table. It is as
 * wide as the table's column count and takes its identifier from the number of header records
 * present when it is built. It is filled column by column through AddHeaderItem, and reading a
 * column returns that column's adapter or the null fallback.
 */
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVan.Data
{
   /// <summary>
   /// DataHeaderAdapterCore 型の要素が列内での１つの列を形成する固定長のレコードを表します。
   /// </summary>
   public class DataHeaderRecord : DataRecordCore
   {
      private readonly int _index;
      private readonly DataHeadKeys _key;
      private readonly DataTableCore _table;
      /// <summary>
      /// Keyed by column index; a column without a header has no entry.
      /// </summary>
      private readonly IDictionary<int, DataHeaderAdapterCore> _header_items = Containers.Dictionary<int, DataHeaderAdapterCore>();

      internal DataHeaderRecord(DataHeadKeys key, DataTableCore table)
      {
         Checker.ArgumentTrue(key != DataHeadKeys.None, 1);
         Checker.ArgumentNotNull(table, 1);
         // Equals the header record count at construction, e.g. 0 for the first record of a table.
         _index = table.Headers.Dim;
         _key = key;
         _table = table;
      }

      internal void AddHeaderItem(DataHeaderAdapterCore header, int i)
      {
         Checker.ArgumentNotNull(header, 1);
         // The position must lie within the record's column range and the header's key must match
         // the record's; a repeated position replaces the earlier header.
         Checker.ArgumentInnerRange(Count, i, 1);
         Checker.ArgumentTrue(header.Key == Key, 1);
         _header_items[i] = header;
      }

      /// <summary>
      /// このレコードに与えられたキーを取得します。
      /// </summary>
      public DataHeadKeys Key { get { return _key; } }
   
   
      /// <summary>
      /// 継承クラスで、ヘッダー値を持つデータテーブルを取得します。
      /// </summary>
      public sealed override DataTableCore Table { get { return _table; } }
   
      /// <summary>
      /// 継承クラスで、インデックスで指定されたヘッダー値を取得します。
      /// </summary>
      protected sealed override DataValueAdapterCore GetValue(int index)
      {
         var result = _header_items.ElementAtOrDefault(index, null);
         return result;
      }
      protected sealed override int CountImpl()
      {
         return _table.ColumnCount;
      }
   
      public sealed override int IDIndex
      {
         get { return _index; }
      }

      public sealed override bool IsValid
      {
         get { return true; }
      }

      public override string ToString()
      {
         return "Record:" + Key;
      }
   }
}
