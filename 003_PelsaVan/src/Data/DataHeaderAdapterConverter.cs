/*
 * Header adapter that exposes a column's values passed through a converter. The constructor builds
 * a string converter by combining the given converter with the column's own converter. It also
 * builds a data vector that maps the column's items through the converter. Both are set once and
 * returned by StringConverter and ConvertedValues.
 */
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using System;
using System.Text;

namespace PelsaVan.Data
{
   /// <summary>
   /// 変換器を伴ったヘッダーアダプターの基底クラスを定義します。
   /// </summary>
   /// <typeparam name="TConverted">変換された値の種類。</typeparam>
   /// <typeparam name="T">変換前の値の種類。</typeparam>
   public class DataHeaderAdapterConverter<TConverted, T> : DataHeaderAdapterConverter<TConverted>
   {
      private readonly IValueConverter<TConverted, T> _converter;
      private readonly IValueConverter<TConverted, string> _string_converter;
      private readonly IDataVector<TConverted> _converted_values;

      /// <summary>
      /// 変換器を取得します。
      /// </summary>
      public IValueConverter<TConverted, T> Converter
      {
         get { return _converter; }
      }

      /// <summary>
      /// 変換器を取得します。
      /// </summary>
      public sealed override IValueConverter<TConverted, string> StringConverter
      {
         get { return _string_converter; }
      }

      /// <summary>
      /// DataHeaderAdapterConverter のインスタンスを初期化する。
      /// </summary>
      /// <param name="column">値を割り当てる列情報。</param>
      /// <param name="converter">値の変換器。</param>
      protected DataHeaderAdapterConverter(DataColumnCore<T> column, IValueConverter<TConverted, T> converter)
         :base(column, ""+ converter)
      {
         // A null converter is rejected here.
         Checker.ArgumentNotNull(converter, 1);
         _converter = converter;
         _string_converter = _converter.Combine(column.Converter);
         // The vector is projected from column.Items and given an empty name.
         _converted_values = column.Items.SelectToDataVector("", converter.Convert);
      }

      public sealed override IDataVector<TConverted> ConvertedValues
      {
         get { return _converted_values; }
      }
   }
}
