/*
 * Stores a two-dimensional grid as an ExpandingList of ExpandingList lines, where the rows flag
 * chooses whether each outer line is a row or a column, and the indexer swaps its two indices to
 * match. Operations on the outer dimension add, insert or remove whole lines, while operations on
 * the inner dimension walk every line and change one position in each. Missing and null values
 * come from MakeValue and new lines from MakeList, both of which subclasses can override. Counts,
 * access checks and labels are answered by the underlying lists and their header data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;
using PelsaVan.Analysis;

namespace PelsaVan.Collections.Generic
{
  /// <summary>
  /// 列数・行数を一つの型で統一してコレクションで扱うためのクラスです。
  /// </summary>
  /// <typeparam name="T">管理する値の型を指定します。</typeparam>
  public class GridCollection<T> : GridCollectionCore<T>
  {
    /// <summary>
    /// 行・列が構造の根本で格納されているか否か。
    /// </summary>
    private readonly bool _rows;
    /// <summary>
    /// コレクション
    /// </summary>
    private readonly ExpandingList<ExpandingList<T>> _grid;
    /// <summary>
    /// コレクションを生成します。
    /// </summary>
    /// <param name="grid">初期化しているシーケンス列を渡せます。</param>
    /// <param name="rows">
    /// 縦列・行列のどちらが常備されるかを指定します。
    /// このフラグは、ＷＰＦやフォームの構成に対して ＴｒｕｅのＲｏｗ重視とＦａｌｓｅのＣｏｌｕｍｎ重視の指定があります。
    /// </param>
    /// <param name="expand">
    /// 要素の自動拡張を有効にするかどうかを指定します。
    /// ユーザー定義型を除き、XAML等から表示するコレクションにはたいていの場合、
    /// 実態化された型しか使いません、この要求を満たしていないと、
    /// あらぬ箇所で未定義の要素が表示されるので、false を指定するべきです。
    /// </param>
    public GridCollection( IEnumerable<IEnumerable<T>> grid, bool rows, bool expand )
    {
      Checker.ArgumentNotNull( grid, 1 );
      this._rows = rows;
      // Without expand the fixed-size flag is added; in ExpandingList's settings a fixed-size mode
      // drops the initializer, so the outer list does not create lines past the given ones.
      var mode = TensorTypes.Refered;
      if( !expand ) mode |= TensorTypes.EditModeFixedSize;
      // Each source line becomes an ExpandingList through MakeList, and the outer initializer
      // builds an empty line for an index past them.
      this._grid = grid
        .Select( ( seq => MakeList( seq.IsNull() ? 0 : 1, seq ) ) )
        .ToExpandingList<ExpandingList<T>>( i => MakeList( i ), mode );
    }
    #region construct
    /// <summary>
    /// 空のコレクションを初期化します。
    /// </summary>
    /// <param name="rows">
    /// 縦列・行列のどちらが常備されるかを指定します。
    /// このフラグは、ＷＰＦやフォームの構成に対して ＴｒｕｅのＲｏｗ重視とＦａｌｓｅのＣｏｌｕｍｎ重視の指定があります。
    /// </param>
    public GridCollection( bool rows = true ) : this( Enumerable.Empty<IEnumerable<T>>(), rows, true ) { }
    #endregion
    #region property
    /// <summary>
    /// このコレクションが実装している列・行のインデクサ、
    /// 行数・列数を取得するＡＰＩを表すインスタンスを取得します。
    /// </summary>
    public IGridCollection<T> AsGrid
    {
      get { return this; }
    }
    /// <summary>
    /// 指定した列・行の値を取得または設定します。値が null の場合は MakeValue で作成された値に置き換えられます。
    /// </summary>
    /// <param name="columnIndex">列のインデックスを指定します。</param>
    /// <param name="rowIndex">行のインデックスを指定します。</param>
    /// <returns>指定した位置の値を返します。</returns>
    public sealed override T this[ int columnIndex, int rowIndex ]
    {
      get
      {
        // With rows the outer index is the row, otherwise the column. Reading past the held lines
        // or items may create and store them through the initializers.
        T value = this._rows ? this._grid[ rowIndex ][ columnIndex ] : this._grid[ columnIndex ][ rowIndex ];
        // For a value type T this check never matches, so MakeValue only replaces null references.
        if( value == null )
          value = MakeValue( this._rows ? columnIndex : rowIndex );
        return value;
      }
      set
      {
        // MakeValue gets the position inside the line, the same inner index used for storage.
        if( value == null )
          value = MakeValue( this._rows ? columnIndex : rowIndex );
        if( this._rows )
          this._grid[ rowIndex ][ columnIndex ] = value;
        else
          this._grid[ columnIndex ][ rowIndex ] = value;
      }
    }
    #endregion
    #region protected override
    /// <summary>
    /// 指定した列・行に対する読み書きの可否を取得します。
    /// </summary>
    /// <param name="columnIndex">列のインデックスを指定します。</param>
    /// <param name="rowIndex">行のインデックスを指定します。</param>
    /// <returns>読み書きの可否を返します。</returns>
    protected sealed override AccessTypes AccessImpl( int columnIndex, int rowIndex )
    {
      int outer = this._rows ? rowIndex : columnIndex;
      int inner = this._rows ? columnIndex : rowIndex;
      var access = this._grid.Access( outer );
      // A zero outer result is normalised to OutOfRange; otherwise the line's own access is
      // intersected, so a cell allows only what both its line and its item allow.
      if( access == 0 )
        return AccessTypes.OutOfRange;
      // The line is read through the outer indexer, which may create and store it when the outer
      // list auto-expands.
      return access & this._grid[ outer ].Access( inner );
    }
    protected sealed override int ValidColumnCountImpl()
    {
      return ValidCount( true );
    }
    protected sealed override int ValidRowCountImpl()
    {
      return ValidCount( false );
    }
    /// <summary>
    /// 列数または行数の有効な数を取得します。
    /// </summary>
    /// <param name="ofColumn">列数を取得する場合は true 、行数を取得する場合は false を指定します。</param>
    /// <returns>有効な数を返します。</returns>
    private int ValidCount( bool ofColumn )
    {
      int count = 0;
      // True when the requested count is the inner dimension, such as columns when lines are rows.
      // That count is the shortest held line, so lines of 3, 5 and 4 items give 3; the check above
      // Min avoids its exception on an empty sequence. The outer dimension is simply the number of
      // lines.
      if( !( this._rows ^ ofColumn ) )
      {
        // Take bounds the enumeration, since enumerating the outer list never ends by itself.
        // Count() reads a line given as a lazy sequence to its end; ValidCount holds only what was read.
        if( _grid.Count() > 0 )
          count = _grid.Take( _grid.ValidCount ).Select( line => line.Count() ).Min();
      }
      else
        count = _grid.Count();
      return count;
    }
    /// <summary>
    /// データストアに値がない場合に呼ばれる、要素の初期値の作成メソッド。
    /// </summary>
    /// <param name="index">行または列の中での要素のインデックスが渡ります。</param>
    /// <returns>要素の初期値を返します。</returns>
    protected virtual T MakeValue( int index )
    {
      // default(T) is null for reference types, so without an override the indexer's replacement
      // still yields null.
      return default(T);
    }
    /// <summary>
    /// 列を作成するための初期化子。
    /// </summary>
    /// <param name="lineIndex">初期化中も管理されているインデックスが渡ります。</param>
    /// <param name="items">列の初期要素を渡せます。</param>
    /// <returns>コレクションを返します、要素数は 0 からの開始スタートです。</returns>
    protected virtual ExpandingList<T> MakeList( int lineIndex, IEnumerable<T> items = null )
    {
      // lineIndex is not used here; each line auto-expands through MakeValue, and Create decides
      // whether items are wrapped or read lazily.
      return ExpandingList<T>.Create( i => MakeValue( i ), items );
    }
    #endregion private core
    #region protected override
    protected override bool ColumnAddableImpl()
    {
      return true;
    }
    protected override bool ColumnInsertableImpl()
    {
      return true;
    }
    protected override bool ColumnRemovableImpl()
    {
      return true;
    }
    protected override void ColumnInsertImpl( int index, IEnumerable<T> newLine )
    {
      InsertImpl( index, newLine, true );
    }
    protected override void ColumnRemoveImpl( int index )
    {
      RemoveImpl( index,true);
    }
    protected override bool RowAddableImpl()
    {
      return true;
    }
    protected override bool RowInsertableImpl()
    {
      return true;
    }
    protected override bool RowRemovableImpl()
    {
      return true;
    }
    protected override void RowInsertImpl( int index, IEnumerable<T> newLine )
    {
      InsertImpl(index,newLine,false);
    }
    protected override void RowRemoveImpl( int index )
    {
      RemoveImpl( index, false );
    }
    private void InsertImpl( int index, IEnumerable<T> newLine, bool onColumn )
    {
      if( index < 0 )
      {
        Checker.StateTrue( onColumn ? ColumnAddableImpl() : RowAddableImpl(), 2 );
        // Inner dimension: one item is appended to each held line, pairing newLine items with
        // lines, and without newLine MakeValue is called with each line's position. Otherwise a
        // new line built by MakeList, with the current line count as its index, is appended.
        if( !( this._rows ^ onColumn ) )
        {
          foreach( var pair in _grid.ZipKey( newLine ?? Enumerable.Range( 0, _grid.ValidCount ).Select( MakeValue ) ) )
            pair.Value.Add( pair.Key );
          return;
        }
        else
          this._grid.Add( MakeList( _grid.ValidCount, newLine ) );
      }
      else
      {
        Checker.StateTrue( onColumn ? this.ColumnInsertableImpl() : this.RowInsertableImpl(), 2 );
        // Insertion follows the same split: each line gets its item at index, or a whole line is
        // inserted at index.
        if( !( this._rows ^ onColumn ) )
        {
          foreach( var pair in _grid.ZipKey( newLine ?? Enumerable.Range( 0, _grid.ValidCount ).Select( MakeValue ) ) )
            pair.Value.Insert( index, pair.Key );
        }
        else
          this._grid.Insert( index, MakeList( index, newLine ) );
      }
    }
    private void RemoveImpl( int index, bool onColumn )
    {
      Checker.StateTrue( onColumn ? ColumnRemovableImpl() : RowRemovableImpl(), 2 );
      // Inner removal takes position index out of every line; outer removal drops that line.
      if ( !( this._rows ^ onColumn ) )
      {
        foreach( var each in this._grid )
          each.RemoveAt( index );
      }
      else
        this._grid.RemoveAt( index );
    }
    #endregion
    #region protected virtual api
    /// <summary>
    /// 列（または行）に名前をつけます。
    /// </summary>
    /// <param name="columnIndex">列のインデックスを指定します。</param>
    /// <returns>ユーザーが定義したもしくは基部クラスが記録したラベルを返します。</returns>
    protected sealed override string ColumnLabelImpl( int columnIndex )
    {
      // A line header's Name takes priority over the base class label.
      var header = Header( columnIndex, true );
      return header != null ? header.Name : base.ColumnLabelImpl( columnIndex );
    }
    /// <summary>
    /// 列（または行）に名前をつけます。
    /// </summary>
    /// <param name="rowIndex">行のインデックスを指定します。</param>
    /// <returns>ユーザーが定義したもしくは基部クラスが記録したラベルを返します。</returns>
    protected sealed override string RowLabelImpl( int rowIndex )
    {
      var header = Header( rowIndex, false );
      return header != null ? header.Name : base.RowLabelImpl( rowIndex );
    }
    #endregion
    /// <summary>
    /// UI に対して送るヘッダー名のあるデータを取得します。
    /// </summary>
    /// <param name="index">列または行のインデックスを指定します。</param>
    /// <param name="ofColumn">列のヘッダーを取得する場合は true 、行のヘッダーを取得する場合は false を指定します。</param>
    /// <returns>ヘッダー情報を返します。見つからない場合は null が返ります。</returns>
    public IDataHead Header( int index, bool ofColumn )
    {
      // For the inner dimension the header is taken from the held lines' Data, first one kept, so
      // index is not used; for the outer dimension it is the indexed line's own Data.
      if( !( this._rows ^ ofColumn ) )
        return ( from row in _grid.Take( _grid.ValidCount ) select row.Data ).Where().FirstOrDefault();
      else
        return _grid[ index ].Data;
    }
  }
}
