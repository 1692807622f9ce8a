/*
 * Header adapter that stores a value marking an exceptional entry in a column. When the column's
 * converter is a StringConverter<T>, the value is written to its InvalidValue, and a ValueChanged
 * handler keeps the two in step after edits. The Scheme keeps the value and the editable flag and
 * recreates the adapter on a column when deserialized.
 */
using PelsaVan.Analysis;
using System;
using PelsaVan.ComponentModel;

namespace PelsaVan.Data
{
   /// <summary>
   /// 例外を表す値を表現するデータ補足情報を獲得するアダプタを表現します。
   /// </summary>
   /// <typeparam name="T">例外を表す値の型。</typeparam>
   public class DataHeaderAdapterException<T> : DataHeaderAdapter<T>
   {
      protected DataHeaderAdapterException(DataColumnCore<T> column, T value, bool editable)
         : base(DataHeadKeys.Exception, column, value, editable)
      {
         var sc = column.Converter as StringConverter<T>;
         if (sc != null)
         {
            sc.InvalidValue = value;
            ValueChanged += (new_value) =>
               {
                  sc.InvalidValue = new_value;
               };
         }
      }

      public override DataHeaderAdapterCore.SchemeCore GetScheme()
      {
         var sch = new Scheme(Value, IsEditable);
         return sch;
      }
      [Serializable]
      public new class Scheme : DataHeaderAdapter<T>.Scheme
      {
         internal Scheme(T value, bool editable)
            : base(DataHeadKeys.Exception, value, editable)
         {

         }
         public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
         {
            // The column must be a DataColumnCore<T>; any other column type makes this cast throw
            // InvalidCastException.
            var header = new DataHeaderAdapterException<T>((DataColumnCore<T>)column, HeaderValue, HeaderEditable);
            return header;
         }
      }
   }
}
