/*
 * Hands values from a producer thread to a consumer that enumerates this object, one item at a
 * time, using two AutoResetEvents as a handshake. The producer writes the shared current value and
 * calls BeginNextItem to release the consumer's MoveNext. It then calls EndNextItem to wait until
 * the consumer asks for the next item. The consumer's loop ends once the source-loop flag is true.
 * ThreadComplete and CompleteEnumeration put in a fresh pair of events and release the side still
 * waiting on the old pair.
 */
using static PelsaVan.ComponentModel.PelsaVanCore;
using PelsaVan.Collections.Generic;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
namespace PelsaVan
{
    /// <summary>
    /// 定義などの処理が不要の <see cref="System.Collections.IEnumerable"/>を定義するためのクラス。
    /// </summary>
    public static partial class Enumerable2
    {
        /// <summary>
        /// 並列処理から受け取った値を列挙するクラス。
        /// </summary>
        /// <typeparam name="T">使用中の要素の型を指定します。</typeparam>
        private partial class AggregateAsParallelCore<T> : NonElement, IEnumerable<T>
        {
            /// <summary>
            /// The producer sets this to let the iterator yield or re-check the flag. A reset
            /// replaces it rather than resetting it, so a running iterator keeps the instance it
            /// captured.
            /// </summary>
            private AutoResetEvent _begin;
            private readonly IEditableValue<T> _current;
            /// <summary>
            /// Set by the iterator after each consumed item and when it finishes, and by
            /// GetEnumeratorCore on entry; the producer waits on it.
            /// </summary>
            private AutoResetEvent _end;
            /// <summary>
            /// Null while no enumeration is running; NextEnumeration and the guards in
            /// BeginNextItem and EndNextItem read it.
            /// </summary>
            private IEnumerator<T> _enumor;
            private readonly IEditableValue<bool> _source_loop_complete;
            /// <summary>
            /// Created here, and also used as the lock object shared by ThreadComplete and
            /// CompleteEnumeration.
            /// </summary>
            private readonly IEditableValue<bool> _thread_complete;

            /// <summary>
            /// 初期化メソッド。
            /// </summary>
            /// <param name="current">現在位置の値を指しているプロパティを指定します。</param>
            /// <param name="sourceLoopComplete">ループが条件を満たした際に制御を戻すプロパティを指定します。</param>
            public AggregateAsParallelCore(IEditableValue<T> current, IEditableValue<bool> sourceLoopComplete)
            {
                _begin = new AutoResetEvent(false);
                _end = new AutoResetEvent(false);
                _thread_complete = TypeInference.EditableValue(false);
                _current = current;
                _source_loop_complete = sourceLoopComplete;
            }
            /// <summary>
            /// 現在位置の要素を列挙するメソッド。
            /// </summary>
            /// <param name="current">現在位置の値を指しているプロパティを指定します。</param>
            /// <param name="sourceLoopComplete">ループが条件を満たした際に制御を戻すプロパティを指定します。</param>
            /// <param name="begin">列挙を開始する待ち合わせオブジェクトを指定します。</param>
            /// <param name="end">主スレッドに制御を戻す待ち合わせオブジェクトを指定します。</param>
            private static IEnumerable<T> CoreMethod(IEditableValue<T> current,
                IEditableValue<bool> sourceLoopComplete,
                AutoResetEvent begin,
                AutoResetEvent end)
            {
                // The first MoveNext blocks here until the producer's first BeginNextItem, so no
                // value is read before one has been written.
                begin.WaitOne();
                while (!sourceLoopComplete.Value)
                {
                    yield return current.Value;
                    // Runs on the MoveNext that follows a yield, once the consumer is done with
                    // the item. It releases a producer waiting in EndNextItem, then waits for the
                    // next BeginNextItem.
                    end.Set();
                    begin.WaitOne();
                }
                // A last signal so that a producer waiting in EndNextItem is released when the
                // flag ends the loop.
                end.Set();
            }
            /// <summary>
            /// 列挙が初めて実行されたのかを判定する鍵。
            /// </summary>
            public bool NextEnumeration
            {
                get
                {
                    return _enumor == null;
                }
            }
            /// <summary>
            /// 並列処理の実行が終了しているのかを判定する鍵。
            /// </summary>
            public bool Complete
            {
                get
                {
                    return _thread_complete.Value;
                }
            }
            /// <summary>
            /// 複数の全列挙済みを実行した合図を与えるメソッド。
            /// </summary>
            public void ThreadComplete()
            {
                // Set before the lock, so BeginNextItem, EndNextItem and StartEnumeration stop
                // signalling or waiting at once.
                _thread_complete.Value = true;
                lock (_thread_complete)
                {
                    var end = _end;
                    _begin = new AutoResetEvent(false);
                    _end = new AutoResetEvent(false);
                    _enumor = null;
                    // Sets the replaced end event, which releases a thread already blocked on it;
                    // new waiters use the fresh pair.
                    end.Set();
                }
            }
            /// <summary>
            /// 先行評価している列挙を <see cref="EndNextItem"/> を待たずに新しい値を列挙させます。
            /// </summary>
            public void BeginNextItem()
            {
                if (!_thread_complete.Value && _enumor != null)
                {
                    _begin.Set();
                }
            }
            /// <summary>
            /// 先行評価している列挙が値を列挙するまで待機させます。
            /// </summary>
            public void EndNextItem()
            {
                if (!_thread_complete.Value && _enumor != null)
                {
                    _end.WaitOne();
                }
            }
            /// <summary>
            /// 先行評価している列挙が初期化のための準備をするまで待機させます。
            /// </summary>
            public void StartEnumeration()
            {
                if (!_thread_complete.Value)
                {
                    _end.WaitOne();
                }
            }
            /// <summary>
            /// 列挙側の待機を解除し、列挙の状態を初期化します。
            /// </summary>
            public void CompleteEnumeration()
            {
                lock (_thread_complete)
                {
                    var begin = _begin;
                    _begin = new AutoResetEvent(false);
                    _end = new AutoResetEvent(false);
                    _enumor = null;
                    // Sets the old begin event, so an iterator blocked in begin.WaitOne wakes and
                    // re-checks the source-loop flag.
                    begin.Set();
                }
            }
            /// <summary>
            /// <see cref="IEnumerable{T}.GetEnumerator"/>メソッドの実装。
            /// </summary>
            private IEnumerator<T> GetEnumeratorCore()
            {
                // Set first so a producer in StartEnumeration learns that an enumeration was
                // requested. An AutoResetEvent stays signaled until a wait takes it, so the order
                // of the two threads does not matter here.
                _end.Set();
                // If an earlier enumerator is still live, this call takes the producer's next
                // begin signal itself, then sets end again before starting the new iterator.
                if (!_thread_complete.Value && _enumor != null)
                {
                    _enumor = null;
                    _begin.WaitOne();
                    _end.Set();
                }
                // The events are passed as arguments, so the iterator keeps the instances current
                // at this moment even after a reset replaces the fields.
                _enumor = CoreMethod(_current, _source_loop_complete, _begin, _end).GetEnumerator();
                return _enumor;
            }
            /// <summary>
            /// 指定した<see cref="IEnumerable{T}"/>の列挙実装を上書きする。
            /// </summary>
            IEnumerator<T> IEnumerable<T>.GetEnumerator()
            {
                return GetEnumeratorCore();
            }
            /// <summary>
            /// 指定した<see cref="IEnumerable"/>の列挙実装を上書きする。
            /// </summary>
            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumeratorCore();
            }
            /// <summary>
            /// 型を示す文字列を取得します。
            /// </summary>
            public override string ToString()
            {
                return ToTypeString();
            }
        }
    }
}
