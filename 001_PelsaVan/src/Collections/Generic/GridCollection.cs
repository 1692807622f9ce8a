/*
 * Presents a list of records as a grid whose columns are selector objects. Each selector reads a
 * cell of type T from a record and may write one back by producing an updated record. Rows are
 * kept in one ExpandingList of records and columns in another of selectors, both built in the
 * constructor with edit modes taken from its flags. The overridden Impl hooks of the base class
 * answer counts, access, labels and types from those two lists. Cell writes go through the
 * two-index indexer, which asks the column's Update for a new record and stores it at the row.
 * Columns are added only as selectors through InsertColumn or AddColumn; the base-class column
 * insert and add hooks do nothing here.
 */
namespace PelsaVan.Collections.Generic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PelsaVan.Analysis;
    using PelsaVan.ComponentModel;
    using PelsaVan.Reflection;
    using PelsaVan.Text;

    /// <summary>
    /// 表格集合，視整個集合為一個 Grid 的集合在進行操作。
    /// 這個版本可以自訂整個 Grid 的需要。
    /// </summary>
    /// <typeparam name="TRecord">
    /// 單一列的型別。
    /// </typeparam>
    /// <typeparam name="T">
    /// 單一元素的型別。
    /// </typeparam>
    public partial class GridCollection<TRecord, T> : GridCollectionCore<TRecord, IEnumerable<T>>
    {
        /// <summary>
        /// Not readonly because the Records setter replaces the whole list; queries already
        /// returned by GetColumnImpl stay bound to the list they captured.
        /// </summary>
        private ExpandingList<TRecord> _items;
        /// <summary>
        /// 儲存每行的定義。
        /// </summary>
        private readonly ExpandingList<IColumnSelector<TRecord, T>> _selectors;
        /// <summary>
        /// The mode the record list is made with.
        /// </summary>
        private readonly TensorTypes _mode_row;

        /// <summary>
        /// 初始化。
        /// </summary>
        /// <param name="items"> 每個列的原始資料集合。 </param>
        /// <param name="selectors"> 代表行的實作集合。 </param>
        /// <param name="expandingRow"> 可否延展列數。 </param>
        /// <param name="readonlyRows"> 不可自動調整集合。 </param>
        /// <param name="readonlyColumns"> 不可自動調整定義集合。 </param>
        public GridCollection(IEnumerable<TRecord> items, IEnumerable<IColumnSelector<TRecord, T>> selectors,
            bool expandingRow = true,
            bool readonlyRows = false,
            bool readonlyColumns = false)
        {
            Checker.ArgumentNotNull(items);
            // Mode of switchs.
            var __mode_column = TensorTypes.EditModeFixedSize;
            _mode_row = TensorTypes.Refered;

            // Rows start in the Refered mode and columns start fixed-size. expandingRow false adds
            // FixedSize to the row mode, while readonlyRows and readonlyColumns replace the whole
            // mode with ReadOnly, so readonlyRows also drops Refered and FixedSize.
            if (!expandingRow) { _mode_row |= TensorTypes.EditModeFixedSize; }
            if (readonlyRows) { _mode_row = TensorTypes.EditModeReadOnly; }
            if (readonlyColumns) { __mode_column = TensorTypes.EditModeReadOnly; }

            // Init collection.
            _selectors = selectors.ToExpandingList(null, __mode_column);
            // The factory goes through the virtual MakeValue, so a subclass override decides which
            // record the list creates for an index it must fill; the base returns
            // default(TRecord).
            _items = items.ToExpandingList(i => MakeValue(i), _mode_row);
        }

        public IGridCollection<TRecord, IEnumerable<T>> AsGrid
        {
            get { return this; }
        }

        public T this[int columnIndex, int rowIndex]
        {
            get
            {
                var __definition = _selectors[columnIndex];
                // A column with no selector yields default(T) rather than failing.
                if (__definition == null) { return default(T); }
                var __return = __definition.ToValue(_items[rowIndex]);
                return __return;
            }
            set
            {
                var __definition = _selectors[columnIndex];
                // Writes are dropped without notice when the column has no selector or the row's
                // access lacks the Editable flag.
                if (__definition == null) { return; }
                if ((_items.Access(rowIndex) & AccessTypes.Editable) == 0) { return; }
                // Update returns the record to keep, and that record is stored back at the row, so
                // immutable or value-type records can be replaced; a selector without an update
                // function stores the same record again.
                _items[rowIndex] = __definition.Update(_items[rowIndex], value);
            }
        }

        public IEnumerable<TRecord> Records
        {
            get
            {
                return _items;
            }
            set
            {
                // Null is ignored and the current rows are kept. An ExpandingList is adopted as
                // is, with its own mode; any other sequence is wrapped with the row mode chosen in
                // the constructor.
                if (value == null) { return; }
                _items = (value as ExpandingList<TRecord>)
                    ?? value.ToExpandingList(i => MakeValue(i), _mode_row);
            }
        }

        #region protected override methods

        protected sealed override AccessTypes AccessImpl(int columnIndex, int rowIndex)
        {
            // 行列可以有效的吃判斷提供者去匹配索引。
            var __local_row = _items.Access(rowIndex);
            // CanWrite is always set on the column side, so whether CanWrite survives the AND
            // depends only on the row's access, while every other flag needs both row and column.
            var __local_column = _selectors.Access(columnIndex) | AccessTypes.CanWrite;
            var __return = __local_row & __local_column;
            return __return;
        }

        protected sealed override int ValidColumnCountImpl()
        {
            return _selectors.ValidCount;
        }

        protected sealed override int ValidRowCountImpl()
        {
            return _items.ValidCount;
        }

        /// <summary>
        /// 若子類別支援在列集合索引超出規範範圍時幫助自動建立欲索引位置上的物件，
        /// 則您應該實作這個方法以傳遞新物件。
        /// </summary>
        /// <param name="index"> 超過範圍的索引將已 -1 代表這是自動添加。 </param>
        protected virtual TRecord MakeValue(int index)
        {
            // With this default, rows appended by AddRow or created by the list when it fills an
            // index are default(TRecord), which is null for reference types.
            return default(TRecord);
        }

        protected sealed override TRecord AddDefaultRow
        {
            get
            {
                return MakeValue(-1);
            }
        }
        #endregion protected override methods

        #region Column

        /// <summary>
        /// The header's interfaces are tested in order and each match overwrites update, so the
        /// last applicable one wins: IDynamicProperty over IValueConverter over IColumnSelector.
        /// With none of them, update stays null and the column cannot write.
        /// </summary>
        public static IColumnSelector<TRecord, T> CreateSelector(Func<TRecord, T> selector, IDataHead header)
        {
            Checker.ArgumentNotNull(selector);
            Checker.ArgumentNotNull(header);
            Func<TRecord, T, TRecord> update = null;
            var __simple = header as IColumnSelector<TRecord, T>;
            if (__simple != null)
            {
                update = __simple.Update;
            }
            var __convertable = header as IValueConverter<TRecord, T>;
            if (__convertable != null)
            {
                // This update ignores the current record and returns the converter's result, built
                // from the item alone, as the new record.
                update = (rec, item) => __convertable.Convert(item);
            }
            var __mapping = header as IDynamicProperty<TRecord, T>;
            if (__mapping != null)
            {
                update = (rec, item) =>
                {
                    // Set writes into rec, and the same instance is returned so the indexer stores
                    // it back.
                    __mapping.Set(rec, item);
                    return rec;
                };
            }

            var __return = CreateSelector(header.Name, selector,update, header.ValueType);
            return __return;
        }

        public static IColumnSelector<TRecord, T> CreateSelector(string label, Func<TRecord, T> selector,
            Func<TRecord, T, TRecord> update = null, Type type = null)
        {
            Checker.ArgumentNotNull(label);
            Checker.ArgumentNotNull(selector);
            // A requested type is kept only when T is object or the type inherits T; otherwise the
            // column reports typeof(T). For example, with T = string and type = typeof(int), the
            // type is dropped and ValueType is string.
            if (type != null && typeof(T) != typeof(object) && type.Inherits(typeof(T)) == false)
            {
                type = null;
            }
            var __return = new ColumnSelector(selector, update, label, type ?? typeof(T));
            return __return;
        }

        public void InsertColumn(int index, IColumnSelector<TRecord, T> selector)
        {
            _selectors.Insert(index, selector);
        }

        public void InsertColumn(int index, Func<TRecord, T> selector,
            Func<TRecord, T, TRecord> update = null, string label = null, Type type = null)
        {
            Checker.ArgumentNotNull(selector); Checker.ArgumentNotNull(update);
            // Without a label, one is made from the current valid column count, which is the
            // position after the last column, even when index points elsewhere.
            label = label ?? NumberFormatOptions.ToExcelColumnLabel(_selectors.ValidCount);
            var __definition = CreateSelector(label, selector, update, type);
            _selectors.Insert(index, __definition);
        }

        public void AddColumn(IColumnSelector<TRecord, T> selector)
        {
            // Index -1 is the add case; the base class also passes -1 when it appends rows and
            // columns.
            InsertColumn(-1, selector);
        }

        public void AddColumn(Func<TRecord, T> selector,
             Func<TRecord, T, TRecord> update, string label = null, Type type = null)
        {
            InsertColumn(-1, selector, update, label, type);
        }

        protected sealed override bool ColumnAutoExpandingImpl()
        {
            return _selectors.IsAutoExpanding;
        }

        protected sealed override bool ColumnAddableImpl()
        {
            return !_selectors.IsReadOnlyValue;
        }

        protected sealed override bool ColumnInsertableImpl()
        {
            return !_selectors.IsReadOnlyValue;
        }

        protected sealed override bool ColumnRemovableImpl()
        {
            return !_selectors.IsReadOnlyValue;
        }

        /// <summary>
        /// Left empty because columns here are selectors, not sequences of values, so
        /// IGridCollectionColumns.InsertColumn has no effect and new columns must come through
        /// InsertColumn or AddColumn.
        /// </summary>
        protected sealed override void ColumnInsertImpl(int index, IEnumerable<T> newLine)
        {
            // 不適用。
        }

        protected sealed override void ColumnRemoveImpl(int index)
        {
            _selectors.RemoveAt(index);
        }

        /// <summary>
        /// Also empty, so IGridCollection.AddColumn does nothing for this grid.
        /// </summary>
        protected sealed override void AddColumnImpl()
        {
            // 不適用。
        }

        protected sealed override IEnumerable<T> AddDefaultColumn
        {
            get
            {
                // 不適用。
                return Enumerable.Empty<T>();
            }
        }

        protected sealed override Type ColumnTypeImpl(int columnIndex)
        {
            var __definition = _selectors[columnIndex];
            // Falls back to T when the column has no selector.
            if (__definition != null) { return __definition.ValueType; }
            return typeof(T);
        }

        #endregion Column

        #region Row

        protected sealed override bool RowAutoExpandingImpl()
        {
            return _items.IsAutoExpanding;
        }

        protected sealed override bool RowAddableImpl()
        {
            return !_items.IsReadOnlyValue;
        }

        protected sealed override bool RowInsertableImpl()
        {
            return !_items.IsReadOnlyValue;
        }

        protected sealed override bool RowRemovableImpl()
        {
            return !_items.IsReadOnlyValue;
        }

        protected sealed override void RowInsertImpl(int index, TRecord newLine)
        {
            _items.Insert(index, newLine);
        }

        protected sealed override void RowRemoveImpl(int index)
        {
            _items.RemoveAt(index);
        }

        protected sealed override void AddRowImpl()
        {
            // AddDefaultRow calls MakeValue(-1), so an override of MakeValue supplies the appended
            // record.
            _items.Add(AddDefaultRow);
        }

        #endregion Row

        protected sealed override string ColumnLabelImpl(int columnIndex)
        {
            var __definition = _selectors[columnIndex];
            if (__definition != null)
            { return __definition.Name; }
            else
            { return base.ColumnLabelImpl(columnIndex); }
        }

        protected sealed override string RowLabelImpl(int rowIndex)
        {
            return rowIndex.ToString();
        }

        protected sealed override TRecord GetRowImpl(int rowIndex)
        {
            return _items[rowIndex];
        }

        protected sealed override IEnumerable<T> GetColumnImpl(int columnIndex)
        {
            var __definition = _selectors[columnIndex];
            if (__definition == null)
            { return Enumerable.Empty<T>(); }
            // Select is lazy: the selector runs against each row only when the result is
            // enumerated, and it sees the list held at this call.
            var __return = _items.Select(__definition.ToValue);
            return __return;
        }

        protected sealed override object GetItemImpl(int columnIndex, int rowIndex)
        {
            return this[columnIndex, rowIndex];
        }

        protected sealed override void SetItemImpl(int columnIndex, int rowIndex, object item)
        {
            // Values that are not T are ignored, and so is null, since null is T is false for
            // every T.
            if (item is T) { this[columnIndex, rowIndex] = (T)item; }
        }

        /// <summary>
        /// 行定義。
        /// </summary>
        private sealed class ColumnSelector : DataHeadCore, IColumnSelector<TRecord, T>
        {
            private readonly Type _type;
            private readonly string _label;
            /// <summary>
            /// _from_1 reads the cell; _from_2 builds the updated record and may be null.
            /// </summary>
            private readonly Func<TRecord, T> _from_1;
            private readonly Func<TRecord, T, TRecord> _from_2;

            internal ColumnSelector(Func<TRecord, T> from1, Func<TRecord, T, TRecord> from2,
                string label, Type type)
            {
                _from_1 = from1;
                _from_2 = from2;
                _label = label;
                _type = type;
            }

            public override sealed string Name { get { return _label; } }

            public override sealed Type ValueType { get { return _type; } }

            public T ToValue(TRecord row)
            {
                return _from_1(row);
            }

            public TRecord Update(TRecord row, T item)
            {
                // Without an update function this returns the row unchanged, so the indexer stores
                // the same record back. CanUpdate reports whether an update function exists.
                if (_from_2 == null) { return row; }
                return _from_2(row, item);
            }

            public bool CanUpdate
            {
                get { return _from_2 != null; }
            }
        }
    }
}
