/*
 * Header record under the TableSetter key that keeps the concrete DataTable, so AddToTable can
 * call its AddRecordData.
 */
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;

namespace PelsaVan.Data
{
   /// <summary>
   /// データテーブルの作成時に与えられた初期化に関わる初期情報を保存するレコードを表現します。
   /// </summary>
   public sealed class DataSetterRecord : DataHeaderRecord
   {
      private readonly DataTable _table;
      internal DataSetterRecord(DataTable table)
         :base(DataHeadKeys.TableSetter, table)
      {
         _table = table;
      }
      /// <summary>
      /// 設定値からデータテーブルに行情報を与えます。
      /// </summary>
      public void AddToTable()
      {
         _table.AddRecordData();
      }
   }
}
