/*
 * Shows a progress window that follows a progress observer's state changes. Updated is the single
 * entry point: Ready creates and shows a ProgressForm or restarts the existing one, and the
 * finishing states stop it. Stopping also schedules the form to close after CompleteCloseInterval
 * milliseconds. The form reference and the close interval are guarded by the _sync lock, so Start
 * and Stop never run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using PelsaVan.Collections.Generic;
using PelsaVan.IO;
using PelsaVan.Windows.Forms;
using IOPath = System.IO.Path;

namespace PelsaVan.Analysis.Interfaces
{
    public sealed class ProgressControl : ProgressObserver.UpdatingCore
    {
        /// <summary>
        /// The window currently tied to this observer, or null when none is shown; StopCore sets it
        /// back to null once a timed close is scheduled, so the next Ready builds a new form.
        /// </summary>
        private ProgressForm _form;
        /// <summary>
        /// Owner, random-placement flag and bounds are captured once here and reused for every form
        /// that StartCore shows.
        /// </summary>
        private readonly IWin32Window _form_owner;
        private readonly bool _form_random;
        private readonly Rectangle? _form_bounds;
        internal readonly object _sync = new object();
        private int _display_interval = 500;
        /// <summary>
        /// Milliseconds before a finished form closes itself; a negative value skips the timed
        /// close and keeps the form for reuse by the next Ready.
        /// </summary>
        private int _complete_close_interval = 5000;

        public ProgressControl(IWin32Window owner, bool random, Rectangle? bounds) : base(null)
        {
            _form_owner = owner;
            _form_random = random;
            _form_bounds = bounds;
        }
        public int DisplayInterval
        {
            get { return _display_interval; }
            set { _display_interval = value; }
        }
        public int CompleteCloseInterval
        {
            get { return _complete_close_interval; }
            set
            {
                // Locked so StopCore reads a consistent value while deciding whether to schedule
                // the close.
                lock (_sync) _complete_close_interval = value;
            }
        }
        public IEnumerable<ProgressObserver.UpdatingCore> InnerList { get { return this.InnerListCore(); } }

        protected sealed override void Updated(ProgressObserver.UpdatedState state)
        {
            switch (state)
            {
                case ProgressObserver.UpdatedState.Ready:
                    StartCore();
                    break;
                case ProgressObserver.UpdatedState.Completed:
                case ProgressObserver.UpdatedState.Halted:
                case ProgressObserver.UpdatedState.Aborted:
                    StopCore();
                    break;
                case ProgressObserver.UpdatedState.ExceptionThrown:
                case ProgressObserver.UpdatedState.Cancelled:
                case ProgressObserver.UpdatedState.CancelRequested:
                case ProgressObserver.UpdatedState.CancelPreparating:
                case ProgressObserver.UpdatedState.Paused:
                case ProgressObserver.UpdatedState.Resumed:
                    // Interrupting states while no form exists are turned into an
                    // OperationCanceledException, whose message is the task name and main
                    // description joined by a colon.
                    if (_form == null) throw new OperationCanceledException(this.TaskName + ":" + this.DescriptionMain);
                    break;
                case ProgressObserver.UpdatedState.Processing:
                case ProgressObserver.UpdatedState.Initializing:
                case ProgressObserver.UpdatedState.Checking:
                case ProgressObserver.UpdatedState.ReportPreparating:
                case ProgressObserver.UpdatedState.ReportOutputting:
                    break;
            }
        }
        private void StopCore()
        {
            lock (_sync)
            {
                if (_form != null)
                {
                    _form.Stop();
                    // With a negative interval the form is only stopped and stays referenced, so a
                    // later StartCore calls Start on it instead of creating another window.
                    if (0 <= _complete_close_interval)
                    {
                        _form.TimerClose(_complete_close_interval);
                        _form = null;
                    }
                }
            }
        }
        private void StartCore()
        {
            lock (_sync)
            {
                if (_form == null)
                {
                    var form1 = new ProgressForm(this);
                    _form = form1;
                    // The form is stored in _form before ShowSync runs, so the lock-holding
                    // StartCore already sees it as present.
                    _form.ShowSync(null, _form_owner, _form_random, _form_bounds);
                }
                else
                {
                    _form.Start();
                }
            }
        }
    }
}
