using PelsaVan.Analysis;
using PelsaVan.ComponentModel;
using PelsaVan.Text;
using System.Numerics;

namespace PelsaVan.Data
{
   /// <summary>
   /// データテーブルの列に対するインデックスを表す列を表現します。
   /// </summary>
   public abstract class DataRelationIndexColumnCore : DataColumnCore<int>
   {
      private readonly DataTableCore _related_table;

      /// <summary>
      /// 関連するテーブルの名前の列を、関連のない索引 -1 で作成します。
      /// </summary>
      protected DataRelationIndexColumnCore(DataTableCore relatedTable, DataTableCore table)
         : base(table, relatedTable.Name, -1)
      {
         _related_table = relatedTable;
      }
   
      /// <summary>
      /// 元になっている値を持つテーブルを取得します。
      /// </summary>
      public DataTableCore RelationTable
      {
         get { return _related_table; }
      }
      
      /// <summary>
      /// 次元数の値の取得。次元数はインデックスによって決定される。
      /// </summary>
      public sealed override int Dim
      {
         // The length of this column is the record count of its own table: one related row index per row.
         get { return Table.RecordCount; }
      }
   
      /// <summary>
      /// 列の配列のサイズが固定であるか、もしくは固定できるのかを示します。
      /// </summary>
      public sealed override bool IsSizeFixed
      {
         get { return _related_table.IsSizeFixed; }
         // Setting the size flag here changes the related table's flag, and only when the value
         // differs.
         set
         {
            if (IsSizeFixed != value)
            {
               _related_table.IsSizeFixed = value;
            }
         }
      }
   
      /// <summary>
      /// インデックスをチェックする
      /// </summary>
      public sealed override bool IsValid(int item, int i)
      {
         // Values from -1 up to but not including the related table's record count pass, e.g. -1 to 4
         // for five records.
         var b = -1 <= item && item < _related_table.RecordCount;
         return b;
      }
   }
}
