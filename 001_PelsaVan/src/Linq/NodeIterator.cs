/*
 * An abstract cursor over a sequence that keeps an index alongside the current element. Derived
 * classes only supply how to step to a given index, how to rewind to one, and how to make copies.
 * Copies made with StartsAtCurrent move independently, so a search can explore a branch and
 * discard it without moving the original. After a failed step or rewind, the index becomes
 * int.MaxValue and the element its default, which marks the iterator as past the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PelsaVan.ComponentModel;
using PelsaVan.Text;

namespace PelsaVan.Linq {
  /// <summary>
  /// 要素のリストの位置を解析する、列挙子のインターフェースを提供します。このクラスは抽象クラスです。
  /// </summary>
  /// <typeparam name="T">列挙する型です。</typeparam>
  public abstract partial class NodeIterator<T> : PelsaVanCore.NonElement, IEnumerator<T> {
    private T _current;
    /// <summary>
    /// Fixed at construction; Reset and CopyReseted both return to this position.
    /// </summary>
    private int _start_index;
    private int _index;

    /// <summary>指定した位置から始まる新しいインスタンスを作成します。</summary>
    protected abstract NodeIterator<T> StartsAtCurrentCore(int currentIndex);
    /// <summary>指定した開始位置に戻した新しいインスタンスを作成します。</summary>
    protected abstract NodeIterator<T> CopyResetedCore(int startIndex);
    /// <summary>指定した位置の要素に進みます。</summary>
    protected abstract bool MoveNextCore(int nextIndex, ref T current);
    /// <summary>指定した開始位置に戻ります。</summary>
    protected abstract bool ResetCore(int startIndex, ref T current);

    /// <summary>
    /// すべての派生クラスで共通して使用される<see cref="NodeIterator&lt;T&gt;"/>クラスの新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="start">開始位置です。</param>
    /// <param name="current">現在の値です。</param>
    protected NodeIterator(int start, T current) {
      _current = default(T);

      _start_index = start;
      _index = start;

      _current = current;
    }

    /// <summary>
    /// <see cref="NodeIterator&lt;T&gt;"/>の現在のインスタンスによって使用されているすべてのアンマネージ リソースを解放します。
    /// </summary>
    public virtual void Dispose() {
    }

    /// <summary>
    /// <see cref="NodeIterator&lt;T&gt;"/>の現在のインスタンスの現在の位置を取得します。
    /// </summary>
    public int Index {
      get { return _index; }
    }

    /// <summary>
    /// 現在の位置にある要素を取得します。
    /// </summary>
    public T Current {
      get { return _current; }
    }

    object IEnumerator.Current {
      get { return this.Current; }
    }

    /// <summary>
    /// <see cref="NodeIterator&lt;T&gt;"/>の現在のインスタンスが指し示す後にあるすべての要素を列挙します。
    /// </summary>
    /// <returns><see cref="NodeIterator&lt;T&gt;"/>の現在のインスタンスが指し示す後にあるすべての要素。</returns>
    public IEnumerable<T> AfterAllItems() {
      // Walks a copy, so this iterator stays where it is, and the current element itself is not
      // included.
      var copy = StartsAtCurrent();

      while (copy.MoveNext()) {
        yield return copy.Current;
      }
    }
    /// <summary>
    /// 現在のインスタンスの現在の位置から新しくインスタンスを生成して返却します。
    /// </summary>
    /// <returns>現在の位置から新しくインスタンスを生成したコピー。</returns>
    public NodeIterator<T> StartsAtCurrent() {
      return StartsAtCurrentCore(this.Index);
    }
    /// <summary>
    /// 指定されたインスタンスが内部で指定した大きさから新しくインスタンスを生成して返却します。
    /// </summary>
    /// <returns>指定されたインスタンスが内部で指定した大きさから新しくインスタンスを生成したコピー。</returns>
    public NodeIterator<T> CopyReseted() {
      return CopyResetedCore(_start_index);
    }

    /// <summary>
    /// <see cref="NodeIterator&lt;T&gt;"/>の次の要素に進みます。
    /// </summary>
    /// <returns>次の要素の位置を正常に進めた場合は true。コレクションの末尾を通過した場合は false。</returns>
    public bool MoveNext() {
      // The bound check stops index + 1 from overflowing. It also stops an exhausted iterator,
      // whose index is int.MaxValue, from moving again.
      if (_index < int.MaxValue && MoveNextCore(_index + 1, ref _current)) {
        _index++;

        return true;
      }

      _current = default(T);
      _index = int.MaxValue;

      return false;
    }
    /// <summary>
    /// <see cref="NodeIterator&lt;T&gt;"/>を初期位置に戻します。
    /// </summary>
    /// <returns>初期化出来た場合は true。</returns>
    public bool Reset() {
      // On success the start index is restored. On failure the iterator is marked exhausted, as
      // after a failed MoveNext.
      if (ResetCore(_start_index, ref _current)) {
        _index = _start_index;

        return true;
      }

      _current = default(T);
      _index = int.MaxValue;

      return false;
    }

    void IEnumerator.Reset() {
      this.Reset();
    }

    /// <summary>
    /// 現在のインスタンスの数値を文字列値にして返却します。
    /// </summary>
    /// <returns>現在のインスタンスの数値を表わす文字列。</returns>
    public override string ToString() {
      // Formats the index and the current element, and passes whether the index is not before the
      // start.
      return NumberFormatOptions.ToStringValid(this._index >= this._start_index, new[] { (object)this._index, this._current }, ":", "[]");
    }
  }
}
