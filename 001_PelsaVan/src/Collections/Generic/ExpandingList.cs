/*
 * Presents a data source as a list whose indices run past its end. Each index is first looked up
 * in a data part, which the nested subclasses back with nothing, a wrapped IList<T> or a lazily
 * read sequence; an index beyond it falls into an override list that the base class keeps after
 * the data part. Reads and writes past both parts can be filled by an initializer, which stores
 * the generated values so the list grows up to the requested index. Create chooses the subclass
 * from the runtime type of the given items and the edit mode, and fills the header used when a UI
 * is built. ReadTo and ReadCount report what the data part holds, while SetTo and RemoveAtCore
 * return false to pass an index on to the override part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.Reflection;
using PelsaVan.ComponentModel;
using System.Reflection;
using PelsaVan.Analysis;

namespace PelsaVan.Collections.Generic
{
  /// <summary>
  /// インデックスから見て無限に拡張された構造を持ったリストを表します。
  /// </summary>
  /// <typeparam name="T">値の方を指定します。</typeparam>
  public abstract partial class ExpandingList<T> : PelsaVan.ComponentModel.PelsaVanCore.NonElement, IList<T>
  {
    /// <summary>
    /// 読み取り専用の true 、読み取りと上書きの両方が可能な場合は false が返ります。読み取りと上書きの両方が可能であっても上書き自体はオーバーライド先で上書きされます。
    /// </summary>
    private readonly bool _readonly;
    /// <summary>
    /// 自動拡張時、実態がない領域に存在している場合に呼ばれる初期化子。
    /// </summary>
    private readonly Func<int, T> _default;
    /// <summary>
    /// オーバーライド用に設けられている一時置き場を指定します。
    /// </summary>
    private readonly IList<T> _over;
    /// <summary>
    /// ＵＩを切り出す際に使用するヘッダー情報
    /// </summary>
    private IDataHead _data;
    /// <summary>
    /// データ部の指定したインデックスに値を書き込むか挿入します。データ部で処理できた場合は true が返ります。
    /// </summary>
    /// <param name="index">書き込み先のインデックスを指定します。負の値は末尾への追加を表します。</param>
    /// <param name="value">書き込む値を指定します。</param>
    /// <param name="insert">挿入する場合は true 、上書きする場合は false を指定します。</param>
    /// <returns>データ部で処理できた場合は true が返ります。</returns>
    protected abstract bool SetTo( int index, T value, bool insert );
    /// <summary>
    /// データ部の指定したインデックスの要素を取り除きます。データ部で処理できた場合は true が返ります。
    /// </summary>
    /// <param name="index">取り除く要素のインデックスを指定します。</param>
    /// <returns>データ部で処理できた場合は true が返ります。</returns>
    protected abstract bool RemoveAtCore( int index );
    /// <summary>
    /// データ部から値を読み取ります。
    /// </summary>
    /// <param name="index">読み取るインデックスを指定します。</param>
    /// <param name="value">読み取った値が格納されます。</param>
    /// <returns>データ部から読み取れた場合は true が返ります。</returns>
    protected abstract bool ReadTo( int index, out T value );
    /// <summary>
    /// データ部を末尾まで読み込みます。
    /// </summary>
    protected abstract void ReadToEnd();
    /// <summary>
    /// データ部の要素数を取得します。
    /// </summary>
    /// <returns>データ部の要素数が返ります。</returns>
    protected abstract int ReadCount();
    /// <summary>
    /// データ部を破棄します。
    /// </summary>
    protected abstract void Dispose();
    /// <summary>
    /// ＵＩを切り出す際に使用するヘッダー情報を取得します。
    /// </summary>
    public IDataHead Data { get { return _data; } }
    /// <summary>
    /// 自動拡張が有効の場合 true が返ります。既定値は false です。
    /// </summary>
    public bool IsAutoExpanding { get { return _default != null; } }
    /// <summary>
    /// インスタンスを直接操作できず、コレクションで操作を行う必要がある場合 true が返ります。オーバーライドのみで操作ができる場合は false 。既定値は false です。
    /// </summary>
    public bool IsReadOnlyValue { get { return _readonly; } }
    /// <summary>
    /// 現在データ部とオーバーライド部のサイズを足した値を取得します。（＋自動拡張の固定領域）
    /// </summary>
    public int ValidCount { get { return ReadCount() + _over.Count; } }
    /// <summary>
    /// 値の読み取りまたは上書きをします。
    /// </summary>
    /// <param name="index">インデックスを指定します。0 以上の値を指定します。</param>
    /// <returns>取得した値が帰ります。</returns>
    public T this[int index]
    {
      get
      {
        Checker.ArgumentTrue( index >= 0, 1 );
        T value;
        // The data part answers first; only an index it does not hold falls through to the
        // override part.
        if( ReadTo( index, out value ) ) return value;
        // The override part is padded with initializer values up to the index only when it can
        // grow. Example: with 3 data items and 1 override item, reading index 6 adds Default(4)
        // and Default(5), misses, then stores Default(6) below, leaving 4 override items with
        // index 6 at override position 3.
        int overIndex = ExistsAt( index, !_over.IsReadOnly );
        if( overIndex >= 0 )
          value = _over[ overIndex ];
        else
        {
          // A read past the end materializes and stores the value, so later reads return the same
          // instance instead of calling the initializer again. An override part that cannot grow
          // (a read-only list's, or a referred array) only returns the value.
          value = Default( index );
          if( !_over.IsReadOnly ) _over.Add( value );
        }
        return value;
      }
      set
      {
        Checker.StateTrue( !IsReadOnlyValue, 1 );
        Checker.ArgumentTrue( index >= 0, 1 );
        // SetTo returns false for an index the data part does not hold. ExistsAt then pads the
        // override part up to the index through Default, so writing past the end of a list without
        // an initializer fails the check in Default. Example: with 3 data items and no override
        // items, writing index 5 adds Default(3) and Default(4), then appends the value at
        // override position 2.
        if( SetTo( index, value, false ) ) return;
        int overIndex = ExistsAt( index );
        if( overIndex >= 0 )
          _over[ overIndex ] = value;
        else
          _over.Add( value );
      }
    }
    /// <summary>
    /// 初期化子を起動して値を取得します。
    /// </summary>
    /// <param name="index">値を初期化する対象のインデックスを指定します。</param>
    /// <returns>指定した初期化式によって取得された値を取得します。</returns>
    private T Default( int index )
    {
      // Reached only for indices with no stored value; a list built without an initializer, or
      // with one dropped by a fixed-size mode, stops here.
      Checker.StateTrue( _default != null, 2, "This collection does not support auto expanding mode." );
      // An exception from the initializer is passed to Inform and replaced by default(T), so a
      // failing initializer still pads the list with default values.
      try { return _default( index ); }
      catch( Exception ex ) { ex.Inform(); return default( T ); }
    }
    /// <summary>
    /// 自動拡張の初期化子、参照、イテレータの初期化子の優先度等を設定します。
    /// </summary>
    /// <param name="default">初期化子の式を指定します。</param>
    /// <param name="readonly">リードオンリー設定を伝言を込めて指定します。</param>
    /// <param name="items">参照用ＩＥｎｕｍｅｒａｂｌｅを指定します。</param>
    /// <param name="editMode">編集モードを指定する列挙体を指定します。</param>
    /// <returns>参照 API が利用可能な場合、その値を返します。</returns>
    private static IList<T> DefaultSettingRefer( ref Func<int, T> @default, ref bool @readonly, IEnumerable<T> items = null, TensorTypes editMode = TensorTypes.FlexibleList )
    {
      // The items are used as a shared list only when they are an IList<T> and the mode carries
      // the Refered flag.
      IList<T> refer = items as IList<T>;
      if( ( editMode & TensorTypes.Refered ) == 0 )
        refer = null;
      // A read-only mode forces read-only; this step can only raise the flag, never clear one the
      // caller set.
      if( editMode.IsReadOnlyValue() )
        @readonly = true;
      // A writable list does not share a source whose own edit mode is read-only, so Create falls
      // back to another subclass for it.
      if( !@readonly )
        if( refer != null && refer.EditMode().IsReadOnlyValue() )
          refer = null;
      // A fixed-size mode drops the initializer, which makes IsAutoExpanding false.
      if( editMode.IsFixedSize() )
        @default = null;
      return refer;
    }
    /// <summary>
    /// 参照用の API に渡すために使う
    /// </summary>
    private ExpandingList( Func<int, T> @default, IList<T> referBase, bool @readonly )
    {
      this._readonly = @readonly;
      this._default = @default;
      // Only the adjustments to the initializer and read-only flag are kept; the returned list is
      // ignored and referBase itself becomes the override part, so every write and every pad goes
      // into the caller's list.
      DefaultSettingRefer( ref _default, ref this._readonly, referBase, TensorTypes.Refered );
      this._over = referBase;
    }
    /// <summary>
    /// 上書き用の初期化子を流用
    /// </summary>
    private ExpandingList( Func<int, T> @default, bool @readonly )
    {
      this._readonly = @readonly;
      this._default = @default;
      DefaultSettingRefer( ref _default, ref this._readonly, null, TensorTypes.FlexibleList );
      // A read-only list gets an empty array as its override part; an array's IsReadOnly is true
      // through ICollection<T>, so the indexer's getter returns initializer values without storing
      // them.
      if( @readonly )
        this._over = new T[ 0 ];
      else
        this._over = new List<T>();
    }
    /// <summary>
    /// パターンマッチングでインスタンスを作成します。
    /// </summary>
    /// <param name="default">
    /// 初期化子を指定します、null を指定して非自動拡張モードも使用可能です。
    /// </param>
    /// <param name="items">参照元になるＩＥｎｕｍｅｒａｂｌｅを指定します、省略可能です。</param>
    /// <param name="data">ＩＤａｔａを指定できます、省略時は items から推測されます。</param>
    /// <param name="editMode">編集モードを指定するべきです、省略時は操作可能な可変長リストとする指定が使用されます。</param>
    /// <returns>指定した条件に適うリストを返します。</returns>
    public static ExpandingList<T> Create( Func<int, T> @default, IEnumerable<T> items = null, IDataHead data = null, TensorTypes editMode = TensorTypes.FlexibleList )
    {
      bool @readonly = false;
      // The settings are resolved once here, and each subclass receives the adjusted initializer
      // and flag.
      var refer = DefaultSettingRefer( ref @default, ref @readonly, items, editMode );
      // Cases run from the most specific interface down: a list becomes a Wrap, or a Simple over
      // the list itself when sharing is allowed; any other collection or sequence is read lazily
      // by Enumerating; otherwise a Simple with its own override list is built.
      ExpandingList<T> result = TypeInference.TypeSwitch( TypeInference.Cache( items ), ( ExpandingList<T> )null )
        .Case( ( ( IList<T> list ) =>
        {
          if( refer == null )
            return TypeInference.ReturnAs<ExpandingList<T>>( new Wrap( list, @default, @readonly || list.IsReadOnly ) );
          else
            return new Simple( @default, refer, @readonly );
        } ) )
        .Case( ( ( ICollection<T> collec ) =>
        {
          return new Enumerating( collec, @default, @readonly || collec.IsReadOnly );
        } ) )
        .Case( ( ( IEnumerable<T> itemss ) =>
        {
          return new Enumerating( itemss, @default, @readonly );
        } ) )
        .Default( ( () =>
          {
            return new Simple( @default, @readonly );
          } ) );
      // An explicit header wins, then items that are themselves an IDataHead.
      result._data = data ?? items as IDataHead;
      // Otherwise the header comes from reflection: on the public types that the items' type
      // inherits from, a property named Name, Key or Label with a parameterless getter is read
      // from items, and the first value turned into a string becomes the header through ToDataHead
      // with T as the element type.
      if( items != null )
        result._data = result._data ?? ( from type in items.GetType().GetInheritTypes( false ).Where( ( type => type.IsPublicAccessLevel() ) )
                                       from prop in type.GetProperties()
                                       where prop.Name == "Name" || prop.Name == "Key" || prop.Name == "Label"
                                       select prop.GetGetMethod() )
                                       .Where( ( ( MethodInfo getter ) => getter != null && getter.GetParameters().Length == 0 ) )
                                       .Select( ( ( MethodInfo getter ) => getter.Invoke( items, null ) ) )
                                       .Where()
                                       .Select( ( ( object name ) => name.ToString() ) )
                                       .Where()
                                       .Select( ( ( string name ) => DataCollections.ToDataHead( name, typeof( T ) ) ) )
                                       .FirstOrDefault();
      return result;
    }
    /// <summary>
    /// 指定したインデックスに対応するオーバーライド部のインデックスを取得します。
    /// </summary>
    /// <param name="index">リスト全体でのインデックスを指定します。</param>
    /// <param name="addToBefore">オーバーライド部に存在しない場合、手前までを初期化子で埋める場合は true を指定します。</param>
    /// <returns>オーバーライド部に存在する場合はそのインデックス、存在しない場合は -1 が返ります。</returns>
    private int ExistsAt( int index, bool addToBefore = true )
    {
      // Override positions follow the data part, so overIndex is the index minus the data count.
      // An index inside the data part gives a negative value, which callers treat as absent.
      int dataCount = ReadCount();
      int overIndex = index - dataCount;
      if( overIndex < _over.Count )
        return overIndex;
      // Padding stops one short of index, so the caller decides whether the value at index itself
      // is added or inserted.
      if( addToBefore )
        for( int i = dataCount + _over.Count; i < index; i++ )
          _over.Add( Default( i ) );
      return -1;
    }
    /// <summary>
    /// 指定したインデックスが取得、値書き込みの少なくともどちらかで利用可能かを検証します。
    /// </summary>
    /// <param name="index">内容を検証する要素のインデックスを任意で指定します。</param>
    /// <returns>
    /// 指定したインデックスに対する読み書きの可否を返します。
    /// </returns>
    public AccessTypes Access( int index )
    {
      var access = AccessTypes.OutOfRange;
      if( index < 0 ) return access;
      T value;
      if( ReadTo( index, out value ) )
      {
        access |= AccessTypes.CanRead;
        if( !IsReadOnlyValue )
          access |= AccessTypes.CanWrite;
      }
      else
      {
        int overIndex = ExistsAt( index, false );
        if( overIndex >= 0 )
        {
          access |= AccessTypes.CanRead;
          if( !IsReadOnlyValue )
            access |= AccessTypes.CanWrite;
        }
      }
      // Auto-expansion adds CanWrite even for an index past everything held, since the setter
      // fills the gap with initializer values.
      if( IsAutoExpanding )
        access |= AccessTypes.CanWrite;
      return access;
    }
    /// <summary>
    /// リストの末尾にアイテムを追加します。
    /// </summary>
    /// <param name="item">追加する値を指定します。</param>
    public void Add( T item )
    {
      Checker.StateTrue( !IsReadOnlyValue, 1 );
      // A negative index asks the data part to append. In Simple, Wrap and Enumerating, ReadTo
      // fails for negative indices, so SetTo returns false and the item goes to the end of the
      // override part.
      if( SetTo( -1, item, true ) ) return;
      _over.Add( item );
    }
    /// <summary>
    /// 指定したインデックスにアイテムを挿入し、他のアイテムを後方に移動します。
    /// </summary>
    /// <param name="index">挿入先の位置を示す数を指定します。</param>
    /// <param name="item">挿入する値を指定します。</param>
    public void Insert( int index, T item )
    {
      Checker.StateTrue( !IsReadOnlyValue, 1 );
      if( SetTo( index, item, true ) ) return;
      if( index < 0 ) _over.Add( item );
      else
      {
        // An index equal to the total count pads nothing and appends; an index further out pads
        // with initializer values first. Example: with 2 data items and 1 override item, inserting
        // at 3 appends at override position 1.
        int overIndex = ExistsAt( index );
        if( overIndex >= 0 )
          _over.Insert( overIndex, item );
        else
          _over.Add( item );
      }
    }
    /// <summary>
    /// 指定したインデックスにあるアイテムを消去し、後続のアイテムを前方に移動します。
    /// </summary>
    /// <param name="index">指定したアイテムを取り除くインデックスを指定します。</param>
    public void RemoveAt( int index )
    {
      Checker.StateTrue( !IsReadOnlyValue, 1 );
      Checker.ArgumentTrue( index >= 0, 1 );
      // The data part removes what it holds; otherwise the override position is looked up without
      // padding, and an index past everything is ignored.
      if( RemoveAtCore( index ) ) return;
      int overIndex = ExistsAt( index, false );
      if( overIndex >= 0 ) {
        _over.RemoveAt( overIndex );
        // The hook receives the list-wide index, not the override position.
        OverItemRemoved( index );
      }
    }
    /// <summary>
    /// 上書きで拡張されたリストをクリアします。
    /// </summary>
    public void Clear()
    {
      Checker.StateTrue( !IsReadOnlyValue, 1 );
      // Dispose empties the data part: a Wrap clears the wrapped list, and an Enumerating drops
      // its enumerator and cache, so later reads see only what is added afterwards.
      Dispose();
      _over.Clear();
    }
    /// <summary>
    /// RemoveAt が有効だったが、そのインデックスがオーバーライド領域になった際に呼ばれます。
    /// </summary>
    /// <param name="index">新たにオーバーライドになった場合のインデックスを示します。</param>
    protected virtual void OverItemRemoved( int index ) { }
    /// <summary>
    /// 列挙体を返します。
    /// </summary>
    /// <returns>列挙体を返します。</returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }
    /// <summary>
    /// 指定したキーを持つ要素のインデックスを取得します。
    /// 存在しない場合は、要素数が返ります。
    /// </summary>
    /// <param name="item">存在チェックを行う値を指定します。</param>
    /// <returns>存在した場合はそのインデックス、存在しない場合は要素数＋存在しない要素数が返ります。</returns>
    int IList<T>.IndexOf( T item )
    {
      return this.AsEnumerable().IndexOf( item );
    }
    /// <summary>
    /// 要素数を返します。
    /// </summary>
    int ICollection<T>.Count
    {
      // ReadToEnd first makes a lazily read sequence pull all its items, so the count covers the
      // whole source rather than what has been read so far; initializer values count only once
      // stored.
      get { ReadToEnd(); return ValidCount; }
    }
    /// <summary>
    /// このインスタンスのインターフェイスより書き変更が可能か示します。
    /// </summary>
    bool ICollection<T>.IsReadOnly
    {
      get { return IsReadOnlyValue; }
    }
    /// <summary>
    /// 指定したキーを持つ存在確認を行います
    /// </summary>
    /// <param name="item">存在チェックを行う値を指定します。</param>
    /// <returns>存在した場合は true 、存在しない場合は false が返ります。</returns>
    bool ICollection<T>.Contains( T item )
    {
      return this.AsEnumerable().Contains( item );
    }
    /// <summary>
    /// 指定した値と等しい要素を全て削除します。
    /// </summary>
    /// <param name="item">削除する要素の値を示します。</param>
    /// <returns>削除した要素があった場合は true 、なかった場合は false が返ります。</returns>
    bool ICollection<T>.Remove( T item )
    {
      Checker.StateTrue( !IsReadOnlyValue, 1 );
      // The whole source is read first so that the matching indices cover every element, not only
      // the cached ones.
      ReadToEnd();
      //RemoveAt を複数回叩くとインデックスがずれるので予め配列化してから逆順で行います。
      int[] removeIndices = ( from index in this.Indexed()
                              where object.Equals( index.Element, item )
                              select index ).SelectIndex().ToArray();
      if( removeIndices.Length == 0 ) return false;
      foreach( var index in Enumerable.Reverse( removeIndices ) )
        this.RemoveAt( index );
      return true;
    }
    /// <summary>
    /// 配列にコピーします。
    /// </summary>
    /// <param name="array">全ての要素をコピーする配列を渡します。</param>
    /// <param name="arrayIndex">書き込みを開始するインデックスを渡します。</param>
    public void CopyTo( T[] array, int arrayIndex )
    {
      Checker.ArgumentNotNull( array, 1 );
      int arrI = 0;
      // A negative arrayIndex skips source elements instead: with -2, source items from index 2
      // onward are written from array position 0.
      if( arrayIndex < 0 )
      {
        arrI = -arrayIndex;
        arrayIndex = 0;
      }
      // Copies the elements it holds, up to the end of the array.
      ReadToEnd();
      // The copy stops at whichever ends first, the array or the held elements, so no initializer
      // value is generated.
      int count = ValidCount;
      for( int i = 0; i + arrayIndex < array.Length && i + arrI < count; i++ )
        array[ i + arrayIndex ] = this[ i + arrI ];
    }
    /// <summary>
    /// データ部/上書きデータ部の要素数を表します。
    /// </summary>
    /// <returns>データ部/上書きデータ部の要素数を表記したものが返されます。</returns>
    public sealed override string ToString()
    {
      // Example: 3 data items and 2 override items print as the header or type name followed by
      // [3+2]; with no data items it is [+2], and an empty list prints [].
      int dataCount = ReadCount();
      int overCount = _over.Count;
      return ( Data != null ? Data.ToString() : ToTypeString() )
        + "[" + ( dataCount > 0 ? dataCount.ToString() : "" )
        + ( overCount > 0 ? "+" + overCount : "" ) + "]";
    }
    /// <summary>
    /// データ部を持たず、オーバーライド部のみで構成されるリストを表します。
    /// </summary>
    private class Simple : ExpandingList<T>
    {
      internal Simple( Func<int, T> @default, IList<T> refer, bool @readonly )
        : base( @default, refer, @readonly ) { }
      internal Simple( Func<int, T> @default, bool @readonly )
        : base( @default, @readonly ) { }
      /// <summary>
      /// Every data-part member reports an empty data part, so each read, write and removal works
      /// on the override list alone.
      /// </summary>
      protected sealed override bool SetTo( int index, T value, bool insert ) { return false; }
      protected sealed override bool RemoveAtCore( int index ) { return false; }
      protected sealed override bool ReadTo( int index, out T value ) { value = default( T ); return false; }
      protected sealed override void ReadToEnd() { }
      protected sealed override int ReadCount() { return 0; }
      protected sealed override void Dispose() { }
    }
    /// <summary>
    /// ＩＬｉｓｔ<typeparamref name=" T"/> に基づいて ＩＬｉｓｔ<typeparamref name=" T"/> の参照のラップを行います。
    /// </summary>
    private class Wrap : ExpandingList<T>
    {
      /// <summary>
      /// ラップ対象のリスト。
      /// </summary>
      private readonly IList<T> _list;
      /// <summary>
      /// The base constructor gives this list its own override part; the wrapped list serves only
      /// as the data part.
      /// </summary>
      internal Wrap( IList<T> list, Func<int, T> @default, bool @readonly )
        : base( @default, @readonly ) {
        Checker.ArgumentNotNull( list, 1 );
        this._list = list;
      }
      private bool IsOverRange( int index )
      {
        T result;
        return !ReadTo( index, out result );
      }
      /// <summary>
      /// Writes and inserts reach the wrapped list only at an index it already holds; inserting at
      /// its count is out of range here and goes to the override part.
      /// </summary>
      protected sealed override bool SetTo( int index, T value, bool insert )
      {
        if( IsOverRange( index ) )
          return false;
        if( insert ) _list.Insert( index, value );
        else _list[ index ] = value;
        return true;
      }
      protected sealed override bool RemoveAtCore( int index )
      {
        if( IsOverRange( index ) ) return false;
        _list.RemoveAt( index );
        return true;
      }
      protected sealed override bool ReadTo( int index, out T value )
      {
        if( index >= 0 && index < _list.Count )
        {
          value = _list[ index ];
          return true;
        }
        else
        {
          value = default( T );
          return false;
        }
      }
      protected sealed override void ReadToEnd() { }
      protected sealed override int ReadCount() { return _list.Count; }
      /// <summary>
      /// Clear therefore empties the caller's list as well.
      /// </summary>
      protected sealed override void Dispose() { _list.Clear(); }
    }
    /// <summary>
    /// ＩＥｎｕｍｅｒａｂｌｅ<typeparamref name=" T"/> を保持して、コレクションを展開状態で保持します。
    /// </summary>
    private class Enumerating : ExpandingList<T>
    {
      /// <summary>
      /// Kept to restart enumeration after a failure, and released once the sequence is exhausted.
      /// </summary>
      private IEnumerable<T> _items;
      private IEnumerator<T> _emunor;
      /// <summary>
      /// 取得したシーケンスを記録するための場所として使用します。
      /// </summary>
      private readonly List<T> _list = new List<T>();
      internal Enumerating( IEnumerable<T> items, Func<int, T> @default, bool @readonly )
        : base( @default, @readonly )
      {
        Checker.ArgumentNotNull( items, 1 );
        this._items = items;
        this._emunor = items.GetEnumerator();
      }
      private bool IsOverRange( int index )
      {
        T result;
        return !ReadTo( index, out result );
      }
      protected sealed override bool SetTo( int index, T value, bool insert )
      {
        if( IsOverRange( index ) )
          return false;
        if( insert ) _list.Insert( index, value );
        else _list[ index ] = value;
        return true;
      }
      protected sealed override bool RemoveAtCore( int index )
      {
        if( IsOverRange( index ) ) return false;
        _list.RemoveAt( index );
        return true;
      }
      protected sealed override bool ReadTo( int index, out T value )
      {
        if( index < 0 ) { value = default( T ); return false; }
        if( index < _list.Count ) { value = _list[ index ]; return true; }
        // The enumerator is checked again under the lock, since another thread may have exhausted
        // and released it while this one waited.
        if( _emunor != null )
          lock( _list )
          {
            if( _emunor != null )
            {
              // Items are appended to the cache in source order, so cache position equals source
              // position; reading stops as soon as the requested index is cached.
              while( MoveNextCore() )
              {
                _list.Add( _emunor.Current );
                if( index == _list.Count - 1 ) { value = _emunor.Current; return true; }
              }
              // Reaching the end releases the enumerator and the source, so later reads past the
              // cache only consult the cache.
              DisposeCore();
            }
          }
        // Also answers when another thread filled the cache while this call waited.
        if( index < _list.Count ) { value = _list[ index ]; return true; }
        value = default( T ); return false;
      }
      protected sealed override void ReadToEnd()
      {
        if( _emunor != null ) lock( _list )
          {
            if( _emunor != null )
            {
              while( MoveNextCore() )
                _list.Add( _emunor.Current );
              DisposeCore();
            }
          }
      }
      protected sealed override int ReadCount() { return _list.Count; }
      /// <summary>
      /// Cache and enumerator are both dropped, so after Clear this data part holds nothing and
      /// reads nothing more.
      /// </summary>
      protected sealed override void Dispose() { DisposeCore(); _list.Clear(); }
      /// <summary>
      /// ＩＥｎｕｍｅｒａｔｏｒ.MoveNext にコールモードフォールトを追加します。
      /// </summary>
      private bool MoveNextCore()
      {
        // If MoveNext throws, the error goes to Inform and enumeration restarts from _items below.
        try
        {
          return _emunor.MoveNext();
        }
        catch( Exception ex ) { ex.Inform(); }
        try
        {
          _emunor = _items.GetEnumerator();
          // The new enumerator is advanced once per cached item; a source now shorter than the
          // cache, or a second exception, returns false and ends the read.
          for( int i = 0; i < _list.Count; i++ ) { if( !_emunor.MoveNext() ) return false; }
          return true;
        }
        catch( Exception ex ) { ex.Inform(); }
        return false;
      }
      /// <summary>
      /// ＩＥｎｕｍｅｒａｔｏｒ. に対して安全にリソースを廃棄 します。
      /// </summary>
      private void DisposeCore()
      {
        // Setting _items to null as well means the source cannot be enumerated again afterwards.
        if( _emunor != null ) _emunor.Dispose();
        _emunor = null;
        _items = null;
      }
    }
  }
}
