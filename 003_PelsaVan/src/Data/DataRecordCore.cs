/*
 * Base for table rows. A row without a table counts as invalid and has no cells, and cell adapters
 * are obtained from the table's columns.
 */
namespace PelsaVan.Data
{
   /// <summary>
   /// 継承可能なデータテーブルの行を表します。
   /// </summary>
   public abstract class DataRecordCore : Collections.Generic.ReadOnlyPipeList<DataValueAdapterCore>
   {
      /// <summary>
      /// このレコードを構成しているデータ列を格納するデータテーブルを取得します。
      /// </summary>
      public abstract DataTableCore Table { get; }

      /// <summary>
      /// 正しいレコードであるかの値を取得します。
      /// </summary>
      public virtual bool IsValid { get { return Table != null; } }

      /// <summary>
      /// -1 means the row has no identifying index.
      /// </summary>
      public virtual int IDIndex { get { return -1; } }
      protected override int CountImpl()
      {
         return Table == null ? 0 : Table.ColumnCount;
      }

      protected DataValueAdapterCore GetOrMakeAdapter(int i)
      {

         // An out-of-range index or a missing table gives null rather than throwing.
         var column = Table == null || i < 0 || Table.ColumnCount <= i ? null : Table.GetColumn(i);

         var result = column == null ? null : column.GetOrMakeAdapter(this);
         return result;
      }

   }
}
