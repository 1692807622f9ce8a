/*
 * A typed column of a data table, where T is the type of each cell: derived classes store the
 * cells and read or write them by row index through GetItemCore and SetItemCore. The column keeps
 * a string converter, built from the initial value when none is given, and sees that a Setter
 * header scheme is always passed to the base class. Cells are exposed two ways: as an ItemList of
 * T values, and as a TextList that converts each value to and from text with the column's
 * converter. Both lists have a fixed size equal to the column's Dim. IndexOfCore returns -2 when a
 * column has no lookup of its own, and both lists then fall back to a linear search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Reflection;
using PelsaVan.Text;

namespace PelsaVan.Data
{
  public abstract class DataColumnCore<T> : DataColumnCore, IDataSelector<int, T>, IDataSelectorTo<T>
  {
    readonly IValueConverter<string, T> _converter;

    /// <summary>
    /// With no converter, a string converter is built with initializeValue as its default. If
    /// otherHeaders holds no Setter scheme, one carrying initializeValue is appended, so the Setter
    /// header is among those given to the base.
    /// </summary>
    protected DataColumnCore(
      DataTableCore table,
      string label,
      T initializeValue,
      IValueConverter<string, T> converter = null,
      params DataHeaderAdapterCore.SchemeCore[] otherHeaders)
      : this(
      converter
      ?? ValueConverters.StringConverter<T>(defaultValue: initializeValue),
      otherHeaders.Any(header => header.Key == DataHeadKeys.Setter)
      ? otherHeaders
      : otherHeaders.ConcatItem(DataTableCore.SetterScheme(initializeValue)),
      table, label)
    {
    }
    /// <summary>
    /// _setter is looked up only after the base constructor has run with the header schemes, and
    /// both the converter and the setter are then required to be non-null.
    /// </summary>
    DataColumnCore(IValueConverter<string, T> converter, IEnumerable<DataHeaderAdapterCore.SchemeCore> otherHeaders, DataTableCore table, string label)
      : base(otherHeaders, table, label)
    {
      _converter = converter;
      _setter = GetSetter();

      Checker.NotNull(_converter);
      Checker.NotNull(_setter);
    }

    public IValueConverter<string, T> Converter
    {
      get { return _converter; }
    }

    public sealed override Type ValueType
    {
      get { return typeof(T); }
    }

    /// <summary>
    /// By default a value is valid when it is not null. DataHeaderAdapterWithColumn calls this with
    /// index -1 because a header value belongs to no row.
    /// </summary>
    public virtual bool IsValid(T item, int i)
    {
      return item != null;
    }

    public override string ToString()
    {
      // Gives the table name, the value type and the label, in the form [table/type:label].
      var dmy = "[" + Table.Name + "/" + typeof(T).ToTypeString() + ":" + Label.Value + "]";
      return dmy;
    }

    protected sealed override DataValueAdapterCore MakeAdapter(DataRecordCore record)
    {
      return new DataValueAdapter<T>(this, record);
    }

    protected abstract T GetItemCore(int i);

    protected abstract void SetItemCore(T item, int i);

    protected sealed override object GetItemObjectCore(int index)
    {
      return GetItemCore(index);
    }

    /// <summary>
    /// -2 means "no lookup here". The lists treat any result below -1 as a request to search with
    /// base.IndexOf, while an override may return -1 to mean "not found" with no fallback.
    /// </summary>
    protected virtual int IndexOfCore(T item)
    {
      return -2;
    }

    protected virtual IEnumerable<T> GetBaseCollection()
    {
      return null;
    }

    #region ItemsProperties


    public ItemList Items { get { return GetItemsCore(null); } }

    public sealed override IItemList GetItems(string name = null)
    {
      return GetItemsCore(name);
    }

    /// <summary>
    /// With a null name, one shared list is created lazily and reused. A named list is created anew
    /// on every call and is never cached.
    /// </summary>
    ItemList GetItemsCore(string name)
    {
      if (name == null)
      {
        _items = _items ?? new ItemList(this);
        return _items;
      }
      else
      {
        ItemList dmy = new ItemList(this, name);
        return dmy;
      }
    }

    ItemList _items;

    #endregion

    #region TextsProperties

    public TextList Texts { get { return GetTextsCore(null); } }

    public sealed override ITextList GetTexts(string name = null)
    {
      return GetTextsCore(name);
    }

    /// <summary>
    /// Works like GetItemsCore: a null name returns the cached list, and any other name builds a
    /// fresh TextList.
    /// </summary>
    TextList GetTextsCore(string name)
    {
      if (name == null)
      {
        _texts = _texts ?? new TextList(this, null);
        return _texts;
      }
      else
      {
        TextList dmy = new TextList(this, name);
        return dmy;
      }
    }

    TextList _texts;

    #endregion

    #region Setter

    /// <summary>
    /// The Setter header adapter, resolved once in the constructor.
    /// </summary>
    DataHeaderAdapter<T> _setter;

    #endregion

    public DataHeaderAdapter<T> GetException()
    {
      var dmy = GetHeader<T>(DataHeadKeys.Exception);
      return dmy;
    }

    public DataHeaderAdapterConverter<T> GetConverter()
    {
      // The converter header is fetched as a string header. The 'as' cast yields null when that
      // header is not a DataHeaderAdapterConverter<T>.
      var dmy = GetHeader<string>(DataHeadKeys.Converter) as DataHeaderAdapterConverter<T>;
      return dmy;
    }

    public DataHeaderAdapterConverter<TResult, T> GetConverterTo<TResult>()
    {
      var dmy = GetConverter() as DataHeaderAdapterConverter<TResult, T>;
      return dmy;
    }

    internal DataHeaderAdapter<T> GetSetter()
    {
      var dmy = GetHeader<T>(DataHeadKeys.Setter);
      return dmy;
    }

    T IDataSelector<int, T>.GetValue(int source)
    {
      return GetItemCore(source);
    }

    /// <summary>
    /// A record is read at its IDIndex and a boxed int is used as the row index. Any other source
    /// gives default(T).
    /// </summary>
    T IDataSelectorTo<T>.GetValue(object source)
    {
      if (source is DataRecordCore)
        return GetItemCore(((DataRecordCore)source).IDIndex);
      if (source is int)
        return GetItemCore((int)source);
      return default(T);
    }

    #region Nested

    /// <summary>
    /// A fixed-size view over the owning column. Its count follows the column's Dim, it is
    /// read-only whenever the column is, and Clear is not supported.
    /// </summary>
    public abstract class ItemListCore<TResult>
      : EditableList<TResult>, IDataVector<TResult>, IDataSelector<int, TResult>, IDataSelectorTo<TResult>,
        IDataSelectorFrom<int>, IDataSelector, DataColumnCore.IItemList
    {
      readonly string _name;

      internal readonly DataColumnCore<T> _owner;

      internal ItemListCore(DataColumnCore<T> owner, string name = null)
      {
        _owner = owner;
        // With no name given, the list takes the column's Name.
        _name = name ?? owner.Name;
      }

      protected sealed override bool IsSizeFixedImpl()
      {
        return true;
      }

      protected sealed override bool IsReadOnlyImpl()
      {
        return _owner.IsReadOnly;
      }

      protected sealed override void ClearImpl()
      {
        throw Checker.NotSupported();
      }

      protected sealed override System.Collections.IEnumerable GetBaseCollection()
      {
        return _owner.GetBaseCollection();
      }

      public sealed override string ToString()
      {
        string dmy = Name + ":" + this.ValueType.ToTypeString() + "[" + Count + "]";
        return dmy;
      }

      protected sealed override int CountImpl()
      {
        return _owner.Dim;
      }

      public string Name { get { return _name; } }

      public Type ValueType { get { return _owner.ValueType; } }

      public IEnumerable<IDataHeaderInformation> GetAdditionalInformation()
      {
        return _owner.GetAdditionalInformation();
      }

      public bool Equals(IDataHead other)
      {
        return _owner.Equals(other);
      }

      public DataColumnCore<T> Column { get { return _owner; } }

      DataColumnCore IItemList.Column { get { return _owner; } }

      object IDataSelectorFrom<int>.GetValue(int source)
      {
        return GetValueCore(source);
      }

      /// <summary>
      /// The object source is unboxed to int, so a non-int source throws InvalidCastException.
      /// </summary>
      object IDataSelector.GetValue(object source)
      {
        return GetValueCore((int)source);
      }

      TResult IDataSelector<int, TResult>.GetValue(int source)
      {
        return GetValueCore(source);
      }

      TResult IDataSelectorTo<TResult>.GetValue(object source)
      {
        return GetValueCore((int)source);
      }
    }

    /// <summary>
    /// データ クラスのアイテム コレクションです。
    /// </summary>
    public sealed class ItemList : ItemListCore<T>
    {
      internal ItemList(DataColumnCore<T> owner, string name = null)
        : base(owner, name)
      {
      }

      public sealed override int IndexOf(T item)
      {
        // With the default IndexOfCore, -2 comes back, which is below -1, so the base class scans
        // the list. A column that returns -1 or a real index skips the scan.
        var dmy = _owner.IndexOfCore(item);
        if (dmy < -1)
          dmy = base.IndexOf(item);
        return dmy;
      }

      protected sealed override T GetValue(int index)
      {
        return _owner.GetItemCore(index);
      }

      /// <summary>
      /// The key is checked against Count before the value is written to the column.
      /// </summary>
      protected sealed override void SetImpl(int key, T value)
      {
        Checker.ArgumentInnerRange(this.Count, key, 1);
        _owner.SetItemCore(value, key);
      }
    }

    /// <summary>
    /// データ クラスのテキスト コレクションです。
    /// </summary>
    public sealed class TextList : ItemListCore<string>, ITextList
    {
      internal TextList(DataColumnCore<T> owner, string name)
        : base(owner, name)
      {
      }

      public sealed override int IndexOf(string item)
      {
        // The text is first converted to T so the column can search by value. The fallback scan
        // compares the converted texts.
        var dmy = _owner.IndexOfCore(_owner.Converter.Convert(item));
        if (dmy < -1)
          dmy = base.IndexOf(item);
        return dmy;
      }

      protected sealed override string GetValue(int index)
      {
        // Text is produced from the stored value on every read, so this list always reflects the
        // column's current contents.
        return _owner.Converter.Convert(_owner.GetItemCore(index));
      }

      protected sealed override void SetImpl(int key, string value)
      {
        Checker.ArgumentInnerRange(this.Count, key, 1);
        // The string is parsed to T through the column's converter before it is stored.
        _owner.SetItemCore(_owner.Converter.Convert(value), key);
      }
    }

    #endregion
  }
}
