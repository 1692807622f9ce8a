/*
 * Keeps a permutation of the integers 0 to Rank - 1 in two arrays that are inverse to each other,
 * and treats the first Dim positions as the selected values. Select, Unselect, SetValue, Swap and
 * both Assign methods all go through SwapIndexValue. That method trades the positions of two
 * values and bumps the edit counter, so the arrays stay inverse after every call. Positions from
 * Dim upward hold the unselected values, which lets IndexOf answer membership with one array read.
 * The selection can be read as a vector of length Dim or as a Dim by Rank boolean matrix.
 */
namespace PelsaVan.Numerics.Matrixes
{
  using PelsaVan.Collections.Generic;
  using PelsaVan.Collections;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Linq.Expressions;
  using System.Runtime.CompilerServices;
  using System.Collections;
  using System.Diagnostics;

  /// <summary>
  /// シフト演算結果を取得する機構を提供します。
  /// </summary>
  public partial class DistinctIndexesSelector
    : Dimension.NotStaticOne.Variable
    , IIndexes
  {
    /// <summary>
    /// 編集カウンタを取得します。
    /// </summary>
    sealed protected internal override EditCounter GetEditCounter()
    {
      // Returns the counter that SwapIndexValue bumps after each swap that changes the arrays;
      // swapping a value with itself does not bump it.
      return _counter;
    }

    public override string ToString() { return "indexes[" + this.Dim + "]"; }

    /// <summary>
    /// 選択されている数を取得します。
    /// </summary>
    public sealed override int Dim { get { return _selected_length; } }

    /// <summary>
    /// インスタンスを初期化します。
    /// </summary>
    public DistinctIndexesSelector(int rank)
    {
      _counter = EditCounter.Create();
      // A rank below 1 is raised to 1. Both maps start as the identity, and _selected_length keeps
      // its default of 0, so nothing is selected until Select is called.
      rank = rank.LimitMin(1);

      _indexes = Enumerable.Range(0, rank).ToArray();
      _indexes_point = _indexes.ToArray();
    }

    /// <summary>
    /// 内部処理が正常動作しているかどうか判定します。
    /// </summary>
    [Conditional("DEBUG")]
    void AssertCheck()
    {
      for (int i = 0; i < Rank; i++)
      {
      }
    }

    /// <summary>
    /// 指定した位置のオブジェクト同士を交換します。
    /// </summary>
    public bool Swap(int i, int j)
    {
      // Positions are checked against Dim, so only selected positions can be swapped; the values
      // found there are then traded through SwapIndexValue.
      Checker.ArgumentInnerRange(this.Dim, i);
      Checker.ArgumentInnerRange(this.Dim, j);

      return SwapIndexValue(this.GetValue(i), this.GetValue(j));
    }

    /// <summary>
    /// 選択済の添え字を交換します。
    /// </summary>
    public bool SwapIndexValue(int valueI, int valueJ)
    {
      Checker.ArgumentInnerRange(Rank, valueI);
      Checker.ArgumentInnerRange(Rank, valueJ);

      // Swapping a value with itself changes nothing, returns false and leaves the edit counter
      // alone.
      if (valueI == valueJ)
        return false;

      // Trades the positions of the two values, then writes each value into the position map at
      // its new position, which keeps _indexes and _indexes_point inverse. Example: from the
      // identity of rank 4, swapping values 0 and 2 gives _indexes_point [2,1,0,3] and _indexes
      // [2,1,0,3].
      TypeInference.Swap(ref _indexes_point[valueI], ref _indexes_point[valueJ]);

      var kI = _indexes_point[valueI];
      _indexes[kI] = valueI;

      var kJ = _indexes_point[valueJ];
      _indexes[kJ] = valueJ;

      _counter.Edited();

      return true;
    }

    /// <summary>
    /// インデクサの符号を求めます。
    /// </summary>
    public int Sign { get { return Indexes.CalSign(this.ToArray()); } }

    /// <summary>
    /// 選択条件にあっている数を取得します。
    /// </summary>
    public int Rank { get { return _indexes.Length; } }

    /// <summary>
    /// 値 value のインデックスを取得します。
    /// </summary>
    public int IndexOf(int value)
    {
      // Values outside 0 to Rank - 1 give -1. Every other value has a position, selected or not,
      // so callers compare the result with Dim.
      if (value < 0 || this.Rank <= value)
        return -1;

      var k = _indexes_point[value];

      return k;
    }

    public bool IsSelected(int value)
    {
      int index = this.IndexOf(value);

      // A value is selected when its position lies below Dim; the -1 that IndexOf returns fails
      // the first test.
      var bl = 0 <= index && index < this.Dim;
      return bl;
    }

    /// <summary>
    /// 指定した位置に選択条件にあっている数を選択し直します。
    /// </summary>
    public bool SetValue(int i, int value)
    {
      // An out-of-range value is rejected with false. Otherwise value trades places with the value
      // now at position i: value lands at i and the old occupant moves to value's former position.
      // Here i is bounded only by the array length.
      if (value < 0 || this.Rank <= value)
        return false;

      return this.SwapIndexValue(GetValue(i), value);
    }

    /// <summary>
    /// 添え字 i に対応している選択条件にあっている値を取得します。
    /// </summary>
    public int GetValue(int i) { return _indexes[i]; }

    /// <summary>
    /// 選択条件にあっている数を追加します。
    /// </summary>
    public int Select(int value)
    {
      // A value that is already selected returns its current position unchanged, and an
      // out-of-range value returns -1.
      int i = this.IndexOf(value);
      if (i < 0)
        return i;

      // An unselected value moves to position Dim, the first unselected slot, and Dim grows by
      // one. Example: at rank 4 with nothing selected, Select(2) swaps values 0 and 2, giving
      // _indexes [2,1,0,3], Dim 1 and a result of 0.
      if (Dim <= i)
      {
        this.SetValue(i = Dim, value);
        _selected_length++;
      }

      return i;
    }

    /// <summary>
    /// 選択条件にあっている数を取り消します。
    /// </summary>
    public void Unselect(int value)
    {
      int i = this.IndexOf(value);
      // 範囲外
      if (i < 0 || Dim <= i)
        return;

      // Moves the value to the last selected position, then shrinks Dim so that the value falls
      // outside it. The former last value fills the gap, so selection order is not kept. Example:
      // _indexes [2,0,1,3] with Dim 2 and Unselect(2) gives [0,2,1,3] and Dim 1.
      this.SetValue(Dim - 1, value);
      _selected_length--;
    }

    /// <summary>
    /// 選択状態管理を行列に変換します。
    /// </summary>
    public Matrix<bool> CreateTransformMatrix()
    {
      var co = OperationInfoMatrix<bool>.Info.Creator;

      // Entry (i, j) is true when position i holds value j, so each row has exactly one true. The
      // getter reads Dim and the positions when it is called, while the matrix size is fixed here
      // at Dim by Rank.
      co.Getter = (i, j) => 0 <= i && i < Dim && this[i] == j;
      var mat = co.Create(Dim, Rank);

      return mat;
    }

    public void Assign(IVector<Int32> a)
    {
      if (null == a)
        return;

      // Only the first min(a.Dim, Dim) positions are written. With distinct values, every written
      // position ends up as given, and out-of-range values are skipped. A repeated value ends at
      // its lowest position and displaces the earlier copy: [1,1] writes 1 at 0 and leaves 0 at 1.
      var dci = Math.Min(a.Dim, Dim);
      for (var i = dci - 1; 0 <= i; i--)
      {
        this.SetValue(i, a[i]);
      }
    }

    public void AssignValues(Func<Int32, Int32> values)
    {
      // Works like Assign, but covers every selected position and asks values for each position
      // from the highest down.
      for (var i = Dim - 1; 0 <= i; i--)
      {
        this.SetValue(i, values(i));
      }
    }

    public Int32 this[Int32 index]
    {
      get
      {
        return GetValue(index);
      }
      set
      {
        // The bool from SetValue is dropped, so an out-of-range value is ignored without notice.
        SetValue(index, value);
      }
    }
    Int32 IKeyValueCollection<Int32, Int32>.this[Int32 index] { get { return GetValue(index); } }
    Int32 IKeyValueSetter<Int32, Int32>.this[Int32 index] { set { SetValue(index, value); } }
    

    IDimension<Int32> IKeyValueCollection<Int32, Int32>.Values { get { return this; } }
    /// <summary>
    /// Keys cover only the selected positions 0 to Dim - 1, while the enumerators below walk all
    /// Rank entries.
    /// </summary>
    IEnumerable<Int32> IKeyCollection<Int32>.Keys { get { return Enumerable.Range(0, Dim); } }
    TensorTypes IDimension.Type { get { return TensorTypes.EditModeFixedSize; } }

    System.Collections.IEnumerator IEnumerable.GetEnumerator() { return _indexes.GetEnumerator(); }
    IEnumerator<Int32> IEnumerable<Int32>.GetEnumerator() { return _indexes.AsEnumerable().GetEnumerator(); }

    bool ISyncCollection.IsSynchronized { get { return false; } }
    object ISyncCollection.SyncRoot { get { return null; } }

    IDictionary<Int32, Int32> ComponentModel.IComposite<IDictionary<Int32, Int32>>.CompositeBase { get { return null; } }
  }

  partial class DistinctIndexesSelector : IEditableVector<Int32>
  {
    private readonly EditCounter _counter;
    // position -> value
    private readonly int[] _indexes;
    // value -> position
    private readonly int[] _indexes_point;
    // the count of selected values; they sit at positions 0 to _selected_length - 1
    private int _selected_length;
  }
}
