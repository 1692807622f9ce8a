/*
 * Holds a sparse grid of objects keyed by record and column index, widening its bounds as cells
 * are written and exposing the result both as text records and as a fixed-shape grid. Every write
 * goes through the Indexes2 indexer, which stores the value and calls Grow to widen the exclusive
 * upper and inclusive lower bounds that RecordCount, ColumnCount and the index ranges derive from.
 * Reading a cell never stored returns null, so gaps inside the bounds show up as empty cells in
 * CoreText, GetRow and GetColumn. The shape-changing IGridCollection members are reported as
 * unavailable and do nothing.
 */
using PelsaVan.Analysis;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using PelsaVan.Numerics.Matrixes;
using PelsaVan.Text;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace PelsaVan.IO
{
  public sealed class TextRecordsBuilderArranged : TextRecordsBuilderCore, IGridCollection<Object>, IGridCollection<IEnumerable<Object>, IEnumerable<Object>>
  {
    public sealed override IEnumerable<string[]> CoreText
    {
      get
      {
        return from r in this.RecordIndexes
               select (from c in ColumnIndexes select OperationInfo.ToStringFormated(this.Element(r, c))).ToArray();
      }
    }

    /// <summary>
    /// Headers are spreadsheet-style column labels, one per column index in range, each typed as
    /// String.
    /// </summary>
    public sealed override IEnumerable<IDataHead> Headers => this.ColumnIndexes.Select(i => DataCollections.ToDataHead(NumberFormatOptions.ToExcelColumnLabel(i), typeof(String)));

    #region インデックスに応じて Object が格納される辞書型
    /// <summary>
    /// Only written cells are stored; Indexes2.I is the record and J the column.
    /// </summary>
    readonly IDictionary<Indexes2, Object> _core = new Dictionary<Indexes2, Object>();
    /// <summary>
    /// The _max1 fields hold one past the highest index seen and the _min fields the lowest; all
    /// start at 0, so record 0 and column 0 always fall inside the range.
    /// </summary>
    private Int32 _max1record;
    private Int32 _min_record;
    private Int32 _max1column;
    private Int32 _min_column;
    #endregion

    public TextRecordsBuilderArranged() : base(ColumnHeaderFormat.None)
    {

    }

    #region プロパティ
    public Object this[Indexes2 index]
    {
      get
      {
        return Element(index);
      }
      set
      {
        #region 横 0 から始まるサイズを Max 系変数に入れる
        // The start cell widens the bounds before the type switch, so even an empty sequence
        // leaves it counted.
        this.Grow(index);
        #endregion

        var my = value;
        // A string is itself an IEnumerable and a sequence of strings is also an
        // IEnumerable<IEnumerable>, so the narrower cases are listed ahead of the broader ones.
        TypeInference.TypeSwitch(TypeInference.Cache<Object>(my)).
          Case<String>(text =>
          {
            this._core[index] = text;
          }).
          Case<IEnumerable<String>>(list =>
          {
            // A flat sequence of strings keeps one string per cell along the starting record.
            foreach (var text in list)
            {
              this._core[index] = text;
              this.Grow(index);
              index = index.Offset(0, 1);
            }
          }).
          Case<IEnumerable<IEnumerable>>(table =>
          {
            // Each inner sequence fills one record rightward from the start column, and the next
            // starts one record lower; writing [[a,b],[c]] at (0,0) fills (0,0), (0,1) and (1,0).
            foreach (var record in table)
            {
              var tail = index;
              foreach (var obj in record)
              {
                this._core[tail] = obj;
                this.Grow(tail);
                tail = tail.Offset(0, 1);
              }
              index = index.Offset(1, 0);
            }
          }).
          Case<IEnumerable>(list =>
          {
            foreach (var obj in list)
            {
              this._core[index] = obj;
              this.Grow(index);
              index = index.Offset(0, 1);
            }
          }).
          Default(() =>
          {
            // Any other value, a single non-sequence object, fills just the start cell.
            this._core[index] = my;
          });
      }
    }
    /// <summary>
    /// Arguments are column first, then row, the reverse of Indexes2 and Element.
    /// </summary>
    public Object this[Int32 columnIndex, Int32 rowIndex]
    {
      get
      {
        return Element(rowIndex, columnIndex);
      }
      set
      {
        this[new Indexes2(rowIndex, columnIndex)] = value;
      }
    }
    public Object Element(Indexes2 index)
    {
      // Missing cells read as null rather than throwing.
      if (!this._core.TryGetValue(index, out var item))
        return null;
      else
        return item;
    }
    public Object Element(Int32 record, Int32 column)
    {
      return Element(new Indexes2(record, column));
    }
    private void Grow(Indexes2 index)
    {
      // Example: writing record 2, column 3 into an empty grid gives _max1record 3 and _max1column
      // 4, so RecordCount is 3 and ColumnCount 4.
      this._max1record = Math.Max(index.I + 1, this._max1record);
      this._min_record = Math.Min(index.I, this._min_record);
      this._max1column = Math.Max(index.J + 1, this._max1column);
      this._min_column = Math.Min(index.J, this._min_column);
    }

    #endregion

    public void AddColumn(IEnumerable<Object> newLine)
    {
      // Appends after the rightmost column: item k of newLine lands in record k, and items that
      // are sequences spread further through the indexer.
      var column = this._max1column;
      foreach (var item in newLine.Indexed())
        this[column, item.Index] = item.Element;
    }
    public void AddRecord(IEnumerable<Object> newLine)
    {
      // Appends below the last record: item k of newLine lands in column k.
      var record = this._max1record;
      foreach (var item in newLine.Indexed())
        this[item.Index, record] = item.Element;
    }
    public void Clear()
    {
      this._core.Clear();
      // Bounds return to 0, the same start as a new grid.
      _max1record = this._min_record = _max1column = this._min_column = 0;
    }
    public IEnumerable<Indexed2<Object>> Indexed()
    {
      // Yields only stored cells, never the gaps between them.
      return from item in _core
             select new Indexed2<object>(item.Key, item.Value);
    }

    #region IGridCollection 実装
    public Int32 RecordCount => this._max1record - this._min_record;
    public Int32 ColumnCount => this._max1column - this._min_column;
    /// <summary>
    /// Ranges run from the lowest to one past the highest index written, so a negative index makes
    /// them start below zero.
    /// </summary>
    public IEnumerable<Int32> RecordIndexes => Enumerable.Range(this._min_record, this.RecordCount);
    public IEnumerable<Int32> ColumnIndexes => Enumerable.Range(this._min_column, this.ColumnCount);

    public sealed override IGridCollection ToGridCollection()
    {
      return this;
    }

    IEnumerable<Object> IGridCollectionRows<IEnumerable<Object>>.GetRow(Int32 rowIndex)
    {
      return from c in this.ColumnIndexes select this[c, rowIndex];
    }
    IEnumerable<Object> IGridCollectionColumns<IEnumerable<Object>>.GetColumn(Int32 columnIndex)
    {
      return from r in this.RecordIndexes select this[columnIndex, r];
    }

    Object IGridCollection.GetItem(int columnIndex, int rowIndex)
    {
      return this[columnIndex, rowIndex];
    }

    void IGridCollection.SetItem(int columnIndex, int rowIndex, Object item)
    {
      this[columnIndex, rowIndex] = item;
    }

    AccessTypes IGridCollection.Access(int columnIndex, int rowIndex)
    {
      // Cells already written report Write, never-written cells ReadOnly.
      return this._core.ContainsKey(new Indexes2(rowIndex, columnIndex)) ? AccessTypes.Write : AccessTypes.ReadOnly;
    }
    string IGridCollection.LabelOfRow(int rowIndex)
    {
      return rowIndex.ToString();
    }
    string IGridCollection.LabelOfColumn(int columnIndex)
    {
      return NumberFormatOptions.ToExcelColumnLabel(columnIndex);
    }
    Int32 IGridCollection.RowCount => this.RecordCount;
    /// <summary>
    /// The grid has a fixed shape; the add, remove and insert members below do nothing.
    /// </summary>
    Boolean IGridCollection.RowAutoExpanding => false;
    Boolean IGridCollection.RowAddable => false;
    Boolean IGridCollection.RowRemovable => false;
    Boolean IGridCollection.RowInsertable => false;
    Boolean IGridCollection.ColumnAutoExpanding => false;
    Boolean IGridCollection.ColumnAddable => false;
    Boolean IGridCollection.ColumnRemovable => false;
    Boolean IGridCollection.ColumnInsertable => false;
    void IGridCollection.AddRow()
    {

    }
    void IGridCollection.AddColumn()
    {

    }
    void IGridCollection.RemoveRow(int rowIndex)
    {

    }
    void IGridCollection.RemoveColumn(int columnIndex)
    {

    }
    void IGridCollectionRows<IEnumerable<Object>>.InsertRow(int rowIndex, IEnumerable<Object> newLine)
    {
    }
    void IGridCollectionColumns<IEnumerable<Object>>.InsertColumn(int columnIndex, IEnumerable<Object> newLine)
    {
    }
    /// <summary>
    /// Every column reports String, matching the headers.
    /// </summary>
    Type IGridCollection.TypeOfColumn(int columnIndex)
    {
      return typeof(String);
    }
    #endregion
  }
}
