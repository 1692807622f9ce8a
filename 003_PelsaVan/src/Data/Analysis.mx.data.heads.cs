/*
 * Header adapters hold one value per column under a DataHeadKeys key, and each is bound to the
 * table's header record for that key. Every adapter can produce a serializable Scheme through
 * GetScheme, and Scheme.MakeHeader rebuilds an equivalent adapter for a given column, so headers
 * round-trip through their schemes. DataHeaderAdapter<T> stores the value and filters every write
 * through CheckValidItem before it raises ValueChanged. The subclasses change that filtering or
 * the text form: one uses the column's converter and IsValid, one uses a serializable check
 * function, one mirrors the value into the column's number format, and one is the string header
 * stored under the Converter key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Data;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Runtime.Serialization;
using PelsaVan.Text;

namespace PelsaVan.Data
{
  using SchemeCore = DataHeaderAdapterCore.SchemeCore;

  /// <summary>
  /// Binds a key and a column to the header record that the table keeps for that key.
  /// </summary>
  public abstract class DataHeaderAdapterCore
    : DataValueAdapterCore
      , IDataHeaderInformation
  {
    #region Nested
    
    /// <summary>
    /// A serializable description of a header. MakeHeader turns it back into an adapter for a given
    /// column.
    /// </summary>
    [Serializable]
    public abstract class SchemeCore : ComponentModel.PelsaVanCore.NonElement
    {
      protected readonly bool HeaderEditable;
      readonly DataHeadKeys HeaderKey;
      public DataHeadKeys Key { get { return HeaderKey; } }

      protected SchemeCore(DataHeadKeys key, bool editable)
      {
        this.HeaderKey = key;
        this.HeaderEditable = editable;
      }

      public abstract DataHeaderAdapterCore MakeHeader(DataColumnCore column);
    }

    #endregion
    
    readonly DataHeadKeys _key;

    readonly DataColumnCore _column;

    readonly DataHeaderRecord _record;

    protected DataHeaderAdapterCore(DataHeadKeys key, DataColumnCore column)
    {
      Checker.ArgumentNotNull(column);
      // NotKey is rejected, and the table must already hold a header record for the key, which the
      // constructor checks after the lookup.
      Checker.ArgumentTrue(key != DataHeadKeys.NotKey);
      _key = key;
      _column = column;
      _record = column.Table.Headers.GetHeader(key);
      Checker.ArgumentTrue(_record != null);
    }

    public abstract SchemeCore GetScheme();
    
    public DataHeadKeys Key
    {
      get { return _key; }
    }

    public sealed override string Name
    {
      get { return Key.ToString(); }
    }

    public sealed override DataColumnCore ColumnCore
    {
      get { return _column; }
    }

    public sealed override DataRecordCore Record
    {
      get { return _record; }
    }

    /// <summary>
    /// Header information is exposed through ValueText, so each subclass's text form is used.
    /// </summary>
    string IDataHeaderInformation.InformationValue { get { return ValueText; } }

    bool IEquatable<IDataHeaderInformation>.Equals(IDataHeaderInformation other)
    {
      return Analysis.DataHeaderInformation.Equals(this, other);
    }

    public sealed override string ToString()
    {
      return Key.ToString();
    }
  }

  public class DataHeaderAdapter<T>
    : DataHeaderAdapterCore
      , IDataValue<T>
      , IEditableValue<T>
  {
    T _value;

    readonly bool _editable;

    Action<T> valueChanged;

    internal sealed override object __ValueCore__for__IGridCollection
    {
      get { return Value; }
      // A value that is not a T, including null, is ignored rather than rejected with an error.
      set { if (value is T) Value = (T)value; }
    }

    protected DataHeaderAdapter(DataHeadKeys key, DataColumnCore column, T value, bool editable)
      : base(key, column)
    {
      _value = value;
      _editable = editable;
    }

    public sealed override Type ValueType
    {
      get { return typeof(T); }
    }

    public T Value
    {
      get { return _value; }
      set
      {
        // The public setter requires the header to be editable. Derived classes can still write
        // through the protected SetItemCore.
        Checker.StateTrue(IsEditable);
        SetItemCore(value);
      }
    }

    /// <summary>
    /// CheckValidItem decides what is stored, and ValueChanged fires with that stored value even
    /// when the new value was rejected and the old one kept.
    /// </summary>
    protected void SetItemCore(T value)
    {
      _value = CheckValidItem(value, _value);
      if (valueChanged != null) valueChanged(_value);
    }

    protected virtual T CheckValidItem(T value, T oldValue)
    {
      // A null write keeps the old value. For example, on a string header holding "a", setting
      // null leaves "a".
      return value != null ? value : oldValue;
    }

    /// <summary>
    /// Copies only from an adapter of the same T, through the Value setter so that editability
    /// applies. Any other type returns false.
    /// </summary>
    internal sealed override bool SetItemCore(DataValueAdapterCore value)
    {
      var valueCore = value as DataValueAdapterCore<T>;
      if (valueCore != null)
      {
        Value = valueCore.Value;
        return true;
      }
      return false;
    }

    public event Action<T> ValueChanged
    {
      add { valueChanged += value; }
      remove { valueChanged -= value;}
    }

    public sealed override bool IsEditable
    {
      get { return _editable; }
    }

    public override string ValueText
    {
      get { return OperationInfoConverter.ToStringOrNull(Value) ?? Value.ToString(); }
      set
      {
        T parsed;
        // Text that fails to parse leaves the value unchanged.
        if (OperationInfoConverter.TryParse(value, out parsed)) Value = parsed;
      }
    }
    
    public override DataHeaderAdapterCore.SchemeCore GetScheme()
    {
      // The scheme captures the current value and editability, so MakeHeader recreates the header
      // in its present state.
      var dmy = new Scheme(Key, Value, IsEditable);
      return dmy;
    }

    #region Nested
    
    [Serializable]
    [KnownType("GetKnownTypes")]
    public class Scheme : DataHeaderAdapterCore.SchemeCore
    {
      protected readonly T HeaderValue;

      /// <summary>
      /// Known types for data-contract serialization, so that schemes of these subclasses and the
      /// function wrapper can appear in a serialized graph.
      /// </summary>
      static IEnumerable<Type> GetKnownTypes()
      {
        yield return typeof(T);
        yield return typeof(DataHeaderAdapterCore.SchemeCore);
        yield return typeof(DataHeaderAdapter<T>.Scheme);
        yield return typeof(DataHeaderAdapterWithColumn<T>.Scheme);
        yield return typeof(DataHeaderAdapterChecked<T>.Scheme);
        yield return typeof(DataHeaderAdapterException<T>.Scheme);
        yield return typeof(DataHeaderAdapterExceptionText<T>.Scheme);
        yield return typeof(SerializableFunction<Func<T, T, T>>);
      }

      internal Scheme(DataHeadKeys key, T value, bool editable)
        : base(key, editable)
      {
        HeaderValue = value;
      }

      public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
      {
        var dmy = new DataHeaderAdapter<T>(this.Key, column, HeaderValue, HeaderEditable);
        return dmy;
      }

      public override string ToString()
      {
        // Gives the declaring adapter type's name followed by "Scheme".
        var dmy = TypeInference.Cache(GetType().DeclaringType)
          .IfNotNull(dec => dec.ToTypeString(), "") + "Scheme";
        return dmy;
      }
    }

    #endregion
  }

  /// <summary>
  /// The string header stored under the Converter key, created non-editable. Subclasses supply the
  /// converted values and the string converter, and DataColumnCore&lt;T&gt;.GetConverter casts to
  /// this type.
  /// </summary>
  public abstract class DataHeaderAdapterConverter<TConverted>
    : DataHeaderAdapter<string>
  {
    public abstract IDataVector<TConverted> ConvertedValues { get; }

    public abstract IValueConverter<TConverted, string> StringConverter { get; }

    #region Constructors

    protected DataHeaderAdapterConverter(DataColumnCore column, string value)
      : base(DataHeadKeys.Converter, column, value, false)
    {
    }

    #endregion

  }

  public abstract class DataHeaderAdapterFormat<T, TValue> : DataHeaderAdapter<TValue>
  {
    /// <summary>
    /// Only when the column uses a StringConverter&lt;T&gt; is the header value applied to that
    /// converter's number format, first at construction and then on every change. Otherwise the
    /// header is unlinked.
    /// </summary>
    protected DataHeaderAdapterFormat(DataHeadKeys key, DataColumnCore<T> column, TValue value, bool editable)
      : base(key, column, value, editable)
    {
      var converter = column.Converter as StringConverter<T>;
      if (converter != null)
      {
        var format = converter.Format;
        SetValueFormat(format, value);
        ValueChanged += new_value => SetValueFormat(format, new_value);
      }
    }

    protected abstract void SetValueFormat(NumberFormatEditable format, TValue value);
  }


  public class DataHeaderAdapterWithColumn<T>
    : DataHeaderAdapter<T>
  {
    /// <summary>
    /// The typed column is kept so its converter and IsValid can be used.
    /// </summary>
    readonly DataColumnCore<T> _column_t;

    protected DataHeaderAdapterWithColumn(DataHeadKeys key, DataColumnCore<T> column, T value, bool editable)
      : base(key, column, value, editable)
    {
      this._column_t = column;
    }

    public DataColumnCore<T> Column
    {
      get { return _column_t; }
    }

    #region Value

    public sealed override string ValueText
    {
      // Text goes through the column's converter, so a header reads and parses like the column's
      // cells.
      get { return _column_t.Converter.Convert(Value); }
      set { Value = _column_t.Converter.Convert(value); }
    }

    protected override T CheckValidItem(T value, T oldValue)
    {
      var dmy = _column_t.IsValid(value, -1) ? value : oldValue;
      return dmy;
    }

    #endregion

    public override DataHeaderAdapterCore.SchemeCore GetScheme()
    {
      var dmy = new Scheme(this.Key, this.Value, this.IsEditable);
      return dmy;
    }

    #region Nested

    [Serializable]
    public new class Scheme : DataHeaderAdapter<T>.Scheme
    {
      internal Scheme(DataHeadKeys key, T value, bool editable)
        : base (key, value, editable)
      {
      }

      public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
      {
        // The column is cast to DataColumnCore<T>, so a column of another value type throws
        // InvalidCastException.
        var dmy = new DataHeaderAdapterWithColumn<T>(this.Key, (DataColumnCore<T>)column, this.HeaderValue, this.HeaderEditable);
        return dmy;
      }
    }

    #endregion
  }

  /// <summary>
  /// Validation is delegated to a serializable function that takes the new and the old value and
  /// returns the value to store.
  /// </summary>
  public class DataHeaderAdapterChecked<T>
    : DataHeaderAdapter<T>
  {
    readonly SerializableFunction<Func<T, T, T>> _check_valid;

    protected DataHeaderAdapterChecked(
      DataHeadKeys key, DataColumnCore column, T value, bool editable,
      SerializableFunction<Func<T, T, T>> checkValid)
      : base(key, column, value, editable)
    {
      Checker.ArgumentNotNull(checkValid);
      this._check_valid = checkValid;
    }

    protected sealed override T CheckValidItem(T value, T oldValue)
    {
      var dmy = _check_valid.Invoke(value, oldValue);
      return dmy;
    }

    public override DataHeaderAdapterCore.SchemeCore GetScheme()
    {
      // The scheme carries the check function, so a recreated header validates in the same way.
      var dmy = new Scheme(this.Key, this.Value, this.IsEditable, this._check_valid);
      return dmy;
    }

    #region Nested

    [Serializable]
    public new class Scheme : DataHeaderAdapter<T>.Scheme
    {
      readonly SerializableFunction<Func<T, T, T>> HeaderCheckValid;
      internal Scheme(DataHeadKeys key, T value, bool editable, SerializableFunction<Func<T, T, T>> checkValid)
        : base(key, value, editable)
      {
        HeaderCheckValid = checkValid;
      }

      public override DataHeaderAdapterCore MakeHeader(DataColumnCore column)
      {
        var dmy = new DataHeaderAdapterChecked<T>(Key, column, HeaderValue, HeaderEditable, HeaderCheckValid);
        return dmy;
      }
    }

    #endregion
  }
}
