/*
 * Layers the grid interfaces over protected hooks so that a concrete grid overrides only what it
 * supports. The non-generic base implements every IGridCollection member explicitly and forwards
 * each to an Impl method. Those methods default to false, to doing nothing, to the index as a row
 * label, to ToExcelColumnLabel for column labels, and to object as the column type. The
 * two-parameter layer adds typed row and column access and routes AddRow and AddColumn to an
 * insert at index -1 with a default row or column. GridCollectionCore<T> derives rows and columns
 * from an abstract cell indexer. GridCollectionConverted shows another grid of TCore as a grid of
 * T by converting each cell in both directions.
 */
namespace PelsaVan.Collections.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PelsaVan.ComponentModel;
    using static PelsaVan.ComponentModel.PelsaVanCore;

    /// <summary>
    /// 表格集合在方法中與索引無關的底層抽象類型，
    /// 此方法是防止在 C# 中再實做 IDynamicGrid 時必需一直檢查空值的問題。
    /// </summary>
    [Serializable]
    public abstract class GridCollectionCore : NonElement, IGridCollection
    {
        /// <summary>
        /// 寫入實作的資料列數。
        /// -1 : 無限制列數 <br />
        /// 不可以為小於 -1 的值。
        /// </summary>
        /// <returns></returns>
        protected abstract int ValidRowCountImpl();

        /// <summary>
        /// 取得資料行索引
        /// </summary>
        /// <param name="columnIndex"> 行索引。</param>
        protected abstract object GetItemImpl(int columnIndex, int rowIndex);

        /// <summary>
        /// 設定資料行索引。
        /// </summary>
        protected abstract void SetItemImpl(int columnIndex, int rowIndex, object item);

        /// <summary>
        /// 寫入實作的行數。
        /// </summary>
        protected abstract int ValidColumnCountImpl();

        /// <summary>
        /// Returns the access flags for one cell; the interface Access forwards here unchanged.
        /// </summary>
        protected abstract AccessTypes AccessImpl(int columnIndex, int rowIndex);

        /// <summary>
        /// Each capability hook below defaults to false, so a subclass reports its grid as
        /// expanding, addable, removable or insertable only by overriding the matching hook.
        /// </summary>
        protected virtual bool RowAutoExpandingImpl()
        {
            return false;
        }

        protected virtual bool RowAddableImpl()
        {
            return false;
        }

        protected virtual bool RowRemovableImpl()
        {
            return false;
        }

        protected virtual bool RowInsertableImpl()
        {
            return false;
        }

        protected virtual bool ColumnAutoExpandingImpl()
        {
            return false;
        }

        protected virtual bool ColumnAddableImpl()
        {
            return false;
        }

        protected virtual bool ColumnRemovableImpl()
        {
            return false;
        }

        protected virtual bool ColumnInsertableImpl()
        {
            return false;
        }

        /// <summary>
        /// Rows are labelled by their number and columns through ToExcelColumnLabel of their index,
        /// unless a subclass overrides these hooks.
        /// </summary>
        protected virtual string RowLabelImpl(int rowIndex)
        {
            return rowIndex.ToString();
        }

        protected virtual string ColumnLabelImpl(int columnIndex)
        {
            return Text.NumberFormatOptions.ToExcelColumnLabel(columnIndex);
        }

        protected virtual Type ColumnTypeImpl(int columnIndex)
        {
            return typeof(object);
        }

        #region abstract method call

        /// <summary>
        /// Structural hooks default to doing nothing, so a call such as RemoveRow on a grid without
        /// overrides completes silently.
        /// </summary>
        protected virtual void RowRemoveImpl(int index)
        {
        }

        protected virtual void ColumnRemoveImpl(int index)
        {
        }

        protected virtual void AddRowImpl()
        {

        }

        protected virtual void AddColumnImpl()
        {

        }

        #endregion abstract method call

        #region IDynamicGrid 成員

        /// <summary>
        /// These members are explicit, so they are reachable only through an IGridCollection
        /// reference; subclasses reach them through the interface, as GridCollectionCore&lt;T&gt;
        /// does with ReturnAs.
        /// </summary>
        void IGridCollection.AddRow()
        {
            AddRowImpl();
        }

        void IGridCollection.AddColumn()
        {
            AddColumnImpl();
        }

        void IGridCollection.RemoveRow(int rowIndex)
        {
            RowRemoveImpl(rowIndex);
        }

        void IGridCollection.RemoveColumn(int columnIndex)
        {
            ColumnRemoveImpl(columnIndex);
        }

        object IGridCollection.GetItem(int columnIndex, int rowIndex)
        {
            return GetItemImpl(columnIndex, rowIndex);
        }

        void IGridCollection.SetItem(int columnIndex, int rowIndex, object item)
        {
            SetItemImpl(columnIndex, rowIndex, item);
        }

        /// <summary>
        /// The count is passed through as the hook reports it, so a -1 from ValidRowCountImpl
        /// reaches callers unchanged.
        /// </summary>
        int IGridCollection.RowCount
        {
            get
            {
                return ValidRowCountImpl();
            }
        }

        int IGridCollection.ColumnCount
        {
            get
            {
                return ValidColumnCountImpl();
            }
        }

        AccessTypes IGridCollection.Access(int columnIndex, int rowIndex)
        {
            return AccessImpl(columnIndex, rowIndex);
        }

        bool IGridCollection.RowAutoExpanding
        {
            get { return RowAutoExpandingImpl(); }
        }

        bool IGridCollection.RowAddable
        {
            get { return RowAddableImpl(); }
        }

        bool IGridCollection.RowRemovable
        {
            get { return RowRemovableImpl(); }
        }

        bool IGridCollection.RowInsertable
        {
            get { return RowInsertableImpl(); }
        }

        bool IGridCollection.ColumnAutoExpanding
        {
            get { return ColumnAutoExpandingImpl(); }
        }

        bool IGridCollection.ColumnAddable
        {
            get { return ColumnAddableImpl(); }
        }

        bool IGridCollection.ColumnRemovable
        {
            get { return ColumnRemovableImpl(); }
        }

        bool IGridCollection.ColumnInsertable
        {
            get { return ColumnInsertableImpl(); }
        }

        string IGridCollection.LabelOfRow(int rowIndex)
        {
            return RowLabelImpl(rowIndex);
        }

        string IGridCollection.LabelOfColumn(int columnIndex)
        {
            return ColumnLabelImpl(columnIndex);
        }

        Type IGridCollection.TypeOfColumn(int columnIndex)
        {
            return ColumnTypeImpl(columnIndex);
        }


        #endregion IDynamicGrid 成員

        #region object members

        public override string ToString()
        {
            // Gives the type string instead of any grid content.
            return ToTypeString();
        }

        #endregion object members
    }

    /// <summary>
    /// 表格集合在方法中與索引無關的底層抽象類型，
    /// 此方法是防止在 C# 中再實做 IDynamicGrid 時必需一直檢查空值的問題。
    /// </summary>
    /// <typeparam name="TRow"> 單列的集合型別。 </typeparam>
    /// <typeparam name="TColumn"> 單行的集合型別。 </typeparam>
    [Serializable]
    public abstract class GridCollectionCore<TRow, TColumn> : GridCollectionCore, IGridCollection<TRow, TColumn>
    {
        /// <summary>
        /// The typed insert hooks default to no-ops, so the add path below is also silent unless a
        /// subclass overrides them.
        /// </summary>
        protected virtual void RowInsertImpl(int index, TRow newLine)
        {
        }

        protected virtual void ColumnInsertImpl(int index, TColumn newLine)
        {
        }

        protected override void AddRowImpl()
        {
            // Adding is an insert at index -1 with AddDefaultRow; for reference-type rows with no
            // override, that inserts null.
            RowInsertImpl(-1, AddDefaultRow);
        }

        protected override void AddColumnImpl()
        {
            ColumnInsertImpl(-1, AddDefaultColumn);
        }

        protected abstract TRow GetRowImpl(int rowIndex);

        protected abstract TColumn GetColumnImpl(int columnIndex);

        /// <summary>
        /// Defaults are default(TRow) and default(TColumn); subclasses override these to supply
        /// real content for AddRow and AddColumn.
        /// </summary>
        protected virtual TRow AddDefaultRow
        {
            get
            {
                return default(TRow);
            }
        }

        protected virtual TColumn AddDefaultColumn
        {
            get
            {
                return default(TColumn);
            }
        }

        #region IDynamicGrid<TRow,TColumn> members

        /// <summary>
        /// The typed members are explicit as well and forward to the abstract getters and the
        /// insert hooks.
        /// </summary>
        TRow IGridCollectionRows<TRow>.GetRow(int rowIndex)
        {
            return GetRowImpl(rowIndex);
        }

        void IGridCollectionRows<TRow>.InsertRow(int rowIndex, TRow newLine)
        {
            RowInsertImpl(rowIndex, newLine);
        }

        TColumn IGridCollectionColumns<TColumn>.GetColumn(int columnIndex)
        {
            return GetColumnImpl(columnIndex);
        }

        void IGridCollectionColumns<TColumn>.InsertColumn(int columnIndex, TColumn newLine)
        {
            ColumnInsertImpl(columnIndex, newLine);
        }

        #endregion IDynamicGrid<TRow,TColumn> members
    }

    /// <summary>
    /// 表格集合在方法中與索引無關的底層抽象類型，
    /// 此方法是防止在 C# 中再實做 IDynamicGrid 時必需一直檢查空值的問題。
    /// </summary>
    /// <typeparam name="T">
    /// 每個元素的型別。
    /// </typeparam>
    [Serializable]
    public abstract partial class GridCollectionCore<T> : GridCollectionCore<IEnumerable<T>, IEnumerable<T>>, IGridCollection<T>
    {
        /// <summary>
        /// 實作的行型別。
        /// </summary>
        protected sealed override Type ColumnTypeImpl(int columnIndex)
        {
            // Every column has the element type T.
            return typeof(T);
        }

        protected sealed override object GetItemImpl(int columnIndex, int rowIndex)
        {
            // The cell is boxed through the indexer; SetItemImpl below ignores values that are not
            // T, null included.
            return this[columnIndex, rowIndex];
        }

        protected sealed override void SetItemImpl(int columnIndex, int rowIndex, object item)
        {
            if (item is T)
            {
                this[columnIndex, rowIndex] = (T)item;
            }
        }

        protected sealed override IEnumerable<T> GetColumnImpl(int columnIndex)
        {
            // Built lazily from the RowCount at this call, read through the interface because
            // RowCount is explicit, and each element calls the indexer when it is enumerated.
            // Enumerable.Range needs a non-negative count, so the -1 row count allowed by
            // ValidRowCountImpl cannot pass here.
            return System.Linq.Enumerable.Range(0, this.ReturnAs<IGridCollection>().RowCount)
                .Select(r => this[columnIndex, r]);
        }

        protected sealed override IEnumerable<T> GetRowImpl(int rowIndex)
        {
            // The same projection for one row, over ColumnCount.
            return System.Linq.Enumerable.Range(0, this.ReturnAs<IGridCollection>().ColumnCount)
                .Select(c => this[c, rowIndex]);
        }

        /// <summary>
        /// 以指定的行與列名稱來讀取或寫入索引值。
        /// </summary>
        /// <param name="columnIndex"> 行數。 </param>
        /// <param name="rowIndex"> 列數。 </param>
        public abstract T this[int columnIndex, int rowIndex]
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds no cells itself: every read, write, count, capability and label comes from the wrapped
    /// grid at call time.
    /// </summary>
    [Serializable]
    internal sealed class GridCollectionConverted<T, TCore> : GridCollectionCore<T>
    {
        private readonly IValueConverter<T, TCore> _converter;
        private readonly IGridCollection<TCore> _core;

        internal GridCollectionConverted(IGridCollection<TCore> core, IValueConverter<T, TCore> converter)
        {
            Checker.ArgumentNotNull(core, 2);
            Checker.ArgumentNotNull(converter, 2);
            _core = core;
            _converter = converter;
        }

        #region IDynamicGrid members

        protected sealed override bool ColumnAutoExpandingImpl()
        {
            return _core.ColumnAutoExpanding;
        }

        protected sealed override bool ColumnAddableImpl()
        {
            return _core.ColumnAddable;
        }

        protected sealed override bool ColumnInsertableImpl()
        {
            return _core.ColumnInsertable;
        }

        protected sealed override bool ColumnRemovableImpl()
        {
            return _core.ColumnRemovable;
        }

        protected sealed override bool RowAutoExpandingImpl()
        {
            return _core.RowAutoExpanding;
        }

        protected sealed override bool RowAddableImpl()
        {
            return _core.RowAddable;
        }

        protected sealed override bool RowInsertableImpl()
        {
            return _core.RowInsertable;
        }

        protected sealed override bool RowRemovableImpl()
        {
            return _core.RowRemovable;
        }

        protected sealed override int ValidColumnCountImpl()
        {
            return _core.ColumnCount;
        }

        protected sealed override int ValidRowCountImpl()
        {
            return _core.RowCount;
        }

        public sealed override T this[int columnIndex, int rowIndex]
        {
            get
            {
                // Reads the core cell and turns it into T with one Convert overload; the setter
                // turns the value back into TCore with the other overload before writing it.
                return _converter.Convert(_core[columnIndex, rowIndex]);
            }
            set
            {
                _core[columnIndex, rowIndex] = _converter.Convert(value);
            }
        }

        protected sealed override AccessTypes AccessImpl(int columnIndex, int rowIndex)
        {
            return _core.Access(columnIndex, rowIndex);
        }

        protected override void ColumnInsertImpl(int index, IEnumerable<T> newLine)
        {
            // The core is reached through its typed column interface. The conversion is a lazy
            // Select, so values are converted only when the core enumerates them, and a null line
            // passes through as null.
            _core.ReturnAs<IGridCollectionColumns<IEnumerable<TCore>>>()
                .InsertColumn(index, newLine == null ? null : newLine.Select<T, TCore>(_converter.Convert));
        }

        protected override void ColumnRemoveImpl(int index)
        {
            _core.RemoveColumn(index);
        }

        /// <summary>
        /// The inherited AddRowImpl also lands here, with index -1 and the default null line, which
        /// reaches the core's InsertRow as null.
        /// </summary>
        protected override void RowInsertImpl(int index, IEnumerable<T> newLine)
        {
            _core.ReturnAs<IGridCollectionRows<IEnumerable<TCore>>>()
                .InsertRow(index, newLine == null ? null : newLine.Select<T, TCore>(_converter.Convert));
        }

        protected override void RowRemoveImpl(int index)
        {
            _core.RemoveRow(index);
        }

        #endregion IDynamicGrid members

        protected sealed override string ColumnLabelImpl(int columnIndex)
        {
            return _core.LabelOfColumn(columnIndex);
        }

        protected sealed override string RowLabelImpl(int rowIndex)
        {
            return _core.LabelOfRow(rowIndex);
        }

        #region object members

        public sealed override string ToString()
        {
            // Returns the wrapped grid's text, so the wrapper prints exactly as the grid it wraps.
            return _core.ToString();
        }

        #endregion object members
    }
}
