/*
 * Creates progress controls and starts heavy work off the calling thread, with progress reported
 * through a ProgressObserver. Both BeginHeavyComputing overloads take the observer from
 * ProgressObservers.CreateDefault when it is non-null, otherwise a new ProgressControl for the
 * owner. They then wrap the work in an action that hands exceptions to Checker.Inform and calls
 * Complete on that observer. The action is queued with the delegate's BeginInvoke. The generic
 * overload also disables the owner form first, and uses Control.Invoke to move the result callback
 * and the re-enabling onto the form's thread. Equals and ReferenceEquals only forward to object's
 * and are hidden from the editor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelsaVan.Analysis.Interfaces
{
    /// <summary>
    /// 進捗状況を表示できるコントロールのインスタンス生成を行う機能を提供します。
    /// </summary>
    public static class ProgressControls
    {
        /// <summary>
        /// 特定のオブジェクトのインスタンスが同じインスタンスかどうかを判断します。
        /// </summary>
        /// <param name="objA">比較の対象となる最初の Object。</param>
        /// <param name="objB">比較の対象となる 2 番目の Object。</param>
        /// <returns>指定した Object インスタンスが等しい場合は true。それ以外の場合は false。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool Equals(object objA, object objB) { return object.Equals(objA, objB); }

        /// <summary>
        /// 特定のオブジェクトのインスタンスが同じインスタンスかどうかを判断します。
        /// </summary>
        /// <param name="objA">比較の対象となる最初の Object。</param>
        /// <param name="objB">比較の対象となる 2 番目の Object。</param>
        /// <returns>指定した Object インスタンスが等しい場合は true。それ以外の場合は false。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new static bool ReferenceEquals(object objA, object objB) { return object.ReferenceEquals(objA, objB); }

        /// <summary>
        /// 結果を表示するコントロールを生成します。
        /// </summary>
        /// <param name="random">
        /// 初期値が特定の割合ではなく自動。
        /// </param>
        /// <param name="owner">オーナーフォーム。</param>
        /// <param name="bounds">初期表示位置。</param>
        /// <returns>結果を表示するコントロール。</returns>
        public static ProgressControl Create(IWin32Window owner = null, bool random = false, Rectangle? bounds = null)
        {
            // Each call returns a new instance, and the arguments pass straight through in the
            // same order.
            return new ProgressControl(owner, random, bounds);
        }

        /// <summary>
        /// 非同期で重い処理を始めます。
        /// </summary>
        /// <param name="heavyWork">重い処理。</param>
        /// <param name="owner">オーナーフォーム。</param>
        /// <returns>重い処理の非同期操作の状態。</returns>
        public static IAsyncResult BeginHeavyComputing(Action<ProgressObserver> heavyWork, IWin32Window owner = null)
        {
            //（DefaultProgressObserverがnon-Nullの場合でも）ブロックしない保証がないのでProgressControl.Createを用いる

            ProgressObserver pc = ProgressObservers.CreateDefault() ?? ProgressControls.Create(owner);
            // The lambda captures pc, so the background thread reports into the same observer
            // chosen above.
            Action action = () =>
            {
                // Catching the exception stops a failing job from skipping the Complete call
                // below.
                try
                {
                    heavyWork(pc);
                }
                catch (Exception e)
                {
                    Checker.Inform(e);
                }
                pc.Complete();
            };
            // No callback or state is passed, so the returned IAsyncResult is the caller's only
            // handle for waiting on the work; this method returns at once.
            return action.BeginInvoke(null, null);
        }

        /// <summary>
        /// 非同期で重い処理を始めます。
        /// </summary>
        /// <typeparam name="T">重い処理の結果の型。</typeparam>
        /// <param name="heavyWork">重い処理。</param>
        /// <param name="owner">オーナーフォーム。</param>
        /// <param name="callback">結果を受け取る処理。</param>
        /// <returns>重い処理の非同期操作の状態。</returns>
        public static IAsyncResult BeginHeavyComputing<T>(Func<ProgressObserver, T> heavyWork, Form owner, Action<T> callback)
        {
            // A null owner is rejected because the form is disabled, invoked on and re-enabled
            // below.
            Checker.ArgumentNotNull(owner, 1);

            //（DefaultProgressObserverがnon-Nullの場合でも）ブロックしない保証がないのでProgressControl.Createを用いる

            ProgressObserver pc = ProgressObservers.CreateDefault() ?? ProgressControls.Create(owner);
            Action action = () =>
            {
                try
                {
                    T result = heavyWork(pc);
                    // Control.Invoke runs the callback on the form's thread and blocks the worker
                    // until it returns. An exception thrown by the callback comes back here and
                    // reaches the same catch.
                    owner.Invoke((Action) (() => callback(result)));
                }
                catch (Exception e)
                {
                    Checker.Inform(e);
                }
                finally
                {
                    // The form is re-enabled on its own thread whether the work or the callback
                    // succeeded or threw.
                    owner?.Invoke((Action) (() => owner.Enabled = true));
                }
                // Complete runs only after the form has been re-enabled.
                pc.Complete();
            };
            // The form is disabled on the calling thread before the work is queued, so the
            // re-enable in the finally block cannot run ahead of it.
            owner.Enabled = false;
            return action.BeginInvoke(null, null);
        }
    }
}
