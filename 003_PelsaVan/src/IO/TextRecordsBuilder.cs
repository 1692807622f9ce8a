/*
 * Turns a sequence of T into text records by pairing each column header with a function that maps
 * one item to that column's string. Every Add overload ends in the header-plus-string-selector
 * Add, so column order is the order of the calls; AddRecord, the label and expression overloads
 * and AddProperties only work out a header and a converter first. Headers, CoreText and
 * ToGridCollection all read that same ordered list, and CoreText builds one string array per item
 * with cells in column order.
 */
using PelsaVan;
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.ComponentModel;
using PelsaVan.Linq;
using PelsaVan.Linq.Expressions;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Reflection;
using PelsaVan.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.IO
{
  public sealed class TextRecordsBuilder<T> : TextRecordsBuilderCore
  {
    private readonly IEnumerable<T> _core;
    /// <summary>
    /// Ordered column list: a pair's position here is its column position in Headers, CoreText and
    /// the grid, and duplicate headers are not rejected.
    /// </summary>
    private readonly List<KeyValuePair<IDataHead, Func<T, string>>> _selectors = new List<KeyValuePair<IDataHead, Func<T, String>>>();
    internal TextRecordsBuilder(ColumnHeaderFormat format, IEnumerable<T> core) : base(format)
    {
      Checker.ArgumentNotNull(core, 2);
      _core = core;
    }
    public sealed override IEnumerable<IDataHead> Headers
    {
      get
      {
        return _selectors.SelectKey<IDataHead, Func<T, string>>();
      }
    }

    /// <summary>
    /// Lazy query: each enumeration walks _core and applies every selector, so with three columns
    /// each item yields a three-element array.
    /// </summary>
    public sealed override IEnumerable<string[]> CoreText => from rec in _core
                                                             select (from selector in _selectors.SelectValue() select selector(rec)).ToArray();
    public IEnumerable<T> CoreData => _core;
    public TextRecordsBuilder<T> AddRecord(RecordSet original, Func<T, RecordSet.Record> selector, Func<ColumnSelector, Boolean> predicate = null)
    {
      Checker.ArgumentNotNull(original, 1);
      Checker.ArgumentNotNull(selector, 1);
      // By default only the source set's first InitialColumnCount columns are copied, leaving out
      // any whose Index is at or beyond it.
      predicate = predicate ?? ((ColumnSelector cs) => cs.Index < original.InitialColumnCount);
      var columns = from column in original.Headers
                    where predicate(column)
                    select column;
      foreach (var column in columns)
        this.Add(column, rec => column.ExtractValuePlus(selector(rec)));
      return this;
    }
    public TextRecordsBuilder<T> Add(IDataHead header, Func<T, string> selector)
    {
      Checker.ArgumentNotNull(header, 1);
      Checker.ArgumentNotNull(selector, 1);
      this._selectors.Add(selector.Cache().WithKey(header));
      return this;
    }
    public TextRecordsBuilder<T> Add<TResult>(Object label, Func<T, TResult> selector, Func<TResult, String> toString = null, params IDataHeaderInformation[] dataHeaderInformation)
    {
      Checker.ArgumentNotNull(label, 1);
      var stlabel = label.ToString();
      // A label whose ToString returns null is rejected here.
      Checker.ArgumentTrue(stlabel != null, 1);
      Checker.ArgumentNotNull(selector, 1);
      // With no converter given, a default ToStringFunc for TResult is used.
      toString = toString ?? ValueConverters.ToStringFunc<TResult>();
      // The header is typed by TResult, not by the string the cell finally holds.
      var header = DataCollections.ToDataHead(stlabel, typeof(TResult), dataHeaderInformation);
      return this.Add(header, @record => toString(selector(@record)));
    }
    public TextRecordsBuilder<T> Add<TResult>(Expression<Func<T, TResult>> ex, Func<TResult, String> toString = null, params IDataHeaderInformation[] dataHeaderInformation)
    {
      Checker.ArgumentNotNull(ex, 1);
      // The label is the body's code text with the lambda parameter removed, so a body rendered as
      // p.Price becomes Price.
      var label = ex.Body.ToProgrammingCodetionText().Replace(ex.Parameters[0].Name + ".", "").Replace(ex.Parameters[0].Name, "");
      var selector = ex.Compile();
      return this.Add(label, selector, toString, dataHeaderInformation);
    }
    public TextRecordsBuilder<T> AddProperties(NumberFormat format = null, Func<IDynamicPropertyClass<T>, Boolean> predicate = null)
    {
      var properties = ModuleInfo.GetDynamicDelegates<T>();
      // The default filter checks the live Headers while the loop below runs, so a property is
      // skipped when an existing or just-added column already has its name.
      predicate = predicate ?? ((prop) => this.Headers.All(head => head.Name != prop.Info.Name));
      var mf = TypeInference<T>.Factory;
      foreach (var property in properties.Where(predicate))
        this.Add(property.Info.Name, ExpressionForDelegates.ToStringDelegate(property, format));
      return this;
    }
    public sealed override IGridCollection ToGridCollection()
    {
      // The grid gets one selector per column, in the same order as _selectors.
      var gridCollection = new GridCollection<T, String>(_core, _selectors.Select(s => GridCollection<T, String>.CreateSelector(s.Value, s.Key)), true, false, false);
      return gridCollection;
    }
  }
}
