/*
 * Header adapter holding the text that stands for an exceptional value in a column of T. As a
 * format adapter, it applies that text as the NaN symbol of the column's editable number format.
 * Its Scheme stores the string value and the editable flag so the adapter can be rebuilt.
 */
using PelsaVan.Analysis;
using System;
using PelsaVan.Text;

namespace PelsaVan.Data
{
   /// <summary>
   /// 例外を表現するテキストを表現するデータ補足情報を獲得するアダプタを表現します。
   /// </summary>
   /// <typeparam name="T">例外の書式名に対するデコードの対象となる値の型。</typeparam>
   public class DataHeaderAdapterExceptionText<T> : DataHeaderAdapterFormat<T, string>
   {
      protected DataHeaderAdapterExceptionText(DataColumnCore<T> column, string value, bool editable)
         :base(DataHeadKeys.ExceptionText, column, value, editable)
      {
      }
      protected override void SetValueFormat(NumberFormatEditable format, string value)
      {
         format.EditableFormat.NaNSymbol = value;
      }

      public override DataHeaderAdapterCore.SchemeCore GetScheme()
      {
         var sch = new Scheme(Value, IsEditable);
         return sch;
      }
      /// <summary>
      /// Derives from the string adapter's scheme because the stored value is text, not T.
      /// </summary>
      [Serializable]
      public new class Scheme : DataHeaderAdapter<string>.Scheme
      {
         internal Scheme(string value, bool editable)
            : base(DataHeadKeys.ExceptionText, value, editable)
         {

         }
         public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
         {
            var result = new DataHeaderAdapterExceptionText<T>((DataColumnCore<T>)column, HeaderValue, HeaderEditable);
            return result;
         }
      }
   }
}
