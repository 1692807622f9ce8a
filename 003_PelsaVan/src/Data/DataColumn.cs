/*
 * Stores one column's values in an editable list and keeps that list as long as the owning table's
 * record count. The table calls AddValue and RemoveValue as records change, while reads, writes,
 * index lookups and enumeration go through the core overrides, and writes must pass IsValid first.
 * Fixing the size replaces the list with a fixed-size copy and fixes the whole table as well. The
 * nested Scheme captures the column for serialization and rebuilds an equivalent column on a given
 * table.
 */
using PelsaVan.ComponentModel;
using System;
using PelsaVan.Collections.Generic;
using System.Linq.Expressions;
using PelsaVan.Text;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;
using PelsaVan.Numerics;

namespace PelsaVan.Data
{
   /// <summary>
   /// 任意の型を内部で保持する単一の型に限定したデータテーブルの、単体列を表します。
   /// </summary>
   /// <typeparam name="T">列に保存される値の型。</typeparam>
   public class DataColumn<T> : DataColumnCore<T>
   {
      /// <summary>
      /// Backing store; it is replaced by a new list when the size is fixed, so code should not
      /// hold on to it.
      /// </summary>
      private IEditableList<T> _values = Containers.EditableList<T>();


      public DataColumn(DataTableCore table, string label, T initializeValue = default(T), IValueConverter<string, T> converter = null, params DataHeaderAdapterCore.SchemeCore[] otherHeaders)
         :base(table, label, initializeValue, converter, otherHeaders)
      {

      }
      
      /// <summary>
      /// Pads the list with the setter's value until it matches the table, e.g. 3 values and 5
      /// records appends two; it fails the Checker state check once the size is fixed.
      /// </summary>
      protected internal sealed override void AddValue()
      {
         Checker.StateTrue(!_values.Type.IsFixedSize(), 1, "size fixed");
         while(_values.Dim < Table.RecordCount)
            _values.Add(GetSetter().Value);
      }

      protected internal sealed override void RemoveValue(int index)
      {
         Checker.StateTrue(!_values.Type.IsFixedSize(), 1, "size fixed");
         // Removal works on the underlying IList obtained through IComposite.
         _values.ReturnAs<IComposite<IList<T>>>()
            .CompositeBase.RemoveAt(index);
      }

      public sealed override int Dim
      {
         get { return _values.Dim; }
      }

      public sealed override bool IsSizeFixed
      {
         get { return _values.Type.IsFixedSize(); }
         set
         {
            // Only the change from not fixed to fixed takes effect; assigning false, or true
            // again, does nothing.
            if (!IsSizeFixed && value)
            {
               _values = _values.ToArray().ToEditableList(TensorTypes.FixedSize);
               Table.IsSizeFixed = value;
            }
         }
      }

      public sealed override bool IsReadOnly
      {
         get { return _values.Type.IsReadOnlyValue(); }
      }

      protected sealed override T GetItemCore(int i)
      {
         return _values[i];
      }

      protected sealed override void SetItemCore(T item, int i)
      {
         // A value that fails IsValid is dropped without an error.
         if (IsValid(item, i))
            _values[i] = item;
      }
      protected sealed override int IndexOfCore(T item)
      {
         return _values.ReturnAs<IComposite<IList<T>>>().CompositeBase.IndexOf(item);
      }
      
      protected sealed override IEnumerable<T> GetBaseCollection()
      {
         return _values;
      }

      public override SchemeCore GetScheme()
      {
         var sch = new Scheme(this);
         return sch;
      }

      [Serializable]
      [KnownType("GetKnownTypes")]
      public new class Scheme : DataColumnCore.SchemeCore
      {
         private readonly IValueConverter<string, T> Converter;
         private static IEnumerable<Type> GetKnownTypes()
         {
            return ValueConverters.SerializableTypes(new[] { typeof(string), typeof(T) })
               .ConcatItem(typeof(DataRelationColumn<T>.Scheme)).ConcatItem(typeof(DataHeaderAdapter<T>.Scheme));
         }

         public Scheme(DataColumn<T> column)
            :base(column)
         {
            // The converter is kept only when its type is in the known-type list, so the scheme
            // stays serializable; otherwise null is stored.
            if (GetKnownTypes().Contains(column.Converter.GetType()))
               Converter = column.Converter;
            else Converter = null;
         }
         public override DataColumnCore MakeColumn(DataTableCore table)
         {
            // With a converter, the initial value is what it yields for a null string; without
            // one, it is default(T). The label is passed as null and the saved headers are
            // reapplied.
            var initialize_value = Converter == null ? default(T) : Converter.Convert(null);
            var result = new DataColumn<T>(table, null, initialize_value, Converter, Headers);
            return result;
         }
      }

   }
}
