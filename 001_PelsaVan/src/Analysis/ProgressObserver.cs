/*
 * Tracks the progress of a task as a step and a step length, and nested sub-tasks are chained
 * through InnerProgress. An Inner object reports each of its changes to its outer observer, so the
 * outermost observer sees both its own events and its sub-tasks' events through one Updated hook.
 * Progress is flattened across the chain: CurrentStep and TotalStep scale the outer steps by the
 * running inner task's length. Each mutation recomputes the remaining-time estimate and goes
 * through UpdatedCore, which blocks re-entrant notifications while an update is being handled.
 */
using System;
using System.Collections.Generic;

namespace PelsaVan.Analysis
{
    public abstract partial class ProgressObserver : ComponentModel.PelsaVanCore.NonElement
    {
        /// <summary>
        /// A shared no-op observer for callers that do not want progress reporting.
        /// </summary>
        public static ProgressObserver Null { get { return ImplNull.__null; } }
        sealed class ImplNull : ProgressObserver
        {
            internal static readonly ProgressObserver __null = new ImplNull();
            ImplNull() { }
            public sealed override string TaskName { get { return "Null"; } }
            public sealed override DateTime StartTime { get { return DateTime.Now; } }
            public sealed override TimeSpan EstimetedRemainingPeriod { get { return TimeSpan.Zero; } }
            public sealed override int Step { get { return 0; } set { } }
            public sealed override int StepLength { get { return 1; } set { } }
            public sealed override string DescriptionMain { get { return ""; } set { } }
            public sealed override string DescriptionInner { get { return ""; } }
            public sealed override void Start(string taskName, int stepLength) { }
            public sealed override void Abort() { }
            public sealed override void Complete(string description = null) { }
            /// <summary>
            /// Returns itself, so sub-tasks of a null observer are also no-ops.
            /// </summary>
            public sealed override ProgressObserver InnerProgress(int outerStepCount, string description = null) { return this; }
            public sealed override string ToString() { return "Is Not Observing"; }
        }

        /// <summary>
        /// Apart from InnerEvent and Halted, the values are sequential, so Start is 1 through
        /// DescriptionChanged 6, and the inner variants run from 9 to 14.
        /// </summary>
        [Flags]
        public enum UpdatedState
        {
            Undefined,
            Start, Complete, Abort, StepChanged, StepLengthChanged, DescriptionChanged,
            /// <summary>
            /// InnerEvent is 8, so OR-ing it onto a basic state gives its inner counterpart, for
            /// example StepChanged 4 | 8 = InnerStepChanged 12. An Inner state ORed again stays the
            /// same.
            /// </summary>
            InnerEvent = 1 << 3, InnerStart, InnerComplete, InnerAbort, InnerStepChanged, InnerStepLengthChanged, InnerDescriptionChanged,
            Ready = Start, Completed = Complete, Aborted = Abort,
            Halted = 1 << 4, ExceptionThrown, Cancelled, CancelRequested, CancelPreparating, Paused, Resumed,
            Processing, Initializing, Checking, ReportPreparating, ReportOutputting,
        }

        public abstract string TaskName { get; }
        public abstract DateTime StartTime { get; }
        public abstract TimeSpan EstimetedRemainingPeriod { get; }

        public abstract int Step { get; set; }
        public abstract int StepLength { get; set; }
        public abstract string DescriptionMain { get; set; }
        public abstract string DescriptionInner { get; }

        public abstract ProgressObserver InnerProgress(int outerStepCount, string description = null);
        public abstract void Start(string taskName, int stepLength);
        public abstract void Abort();
        public abstract void Complete(string description = null);

        /// <summary>
        /// Abort sets Step and StepLength to 0, which also makes TaskCompleted true, so any check
        /// must test TaskAborted before TaskCompleted.
        /// </summary>
        protected bool TaskRunning { get { return 0 <= Step && Step < StepLength; } }
        protected bool TaskAborted { get { return StepLength == 0; } }
        protected bool TaskCompleted { get { return Step == StepLength; } }

        /// <summary>
        /// With a private constructor, only the nested ImplNull and UpdatingCore can derive
        /// directly.
        /// </summary>
        private ProgressObserver() { }

        public abstract partial class UpdatingCore : ProgressObserver
        {
            /// <summary>
            /// A null method falls back to the estimator from EstimeteRemainingPeriodWithSteps(3).
            /// </summary>
            protected UpdatingCore(Func<long, long, DateTime, TimeSpan> method = null)
            {
                _estimate_remaining_period = method ?? ProgressObservers.EstimeteRemainingPeriodWithSteps(3);
            }

            /// <summary>
            /// The single notification hook. It is reached only through UpdatedCore, so it is never
            /// re-entered for the same observer.
            /// </summary>
            protected abstract void Updated(UpdatedState state);

            #region field
            Func<long, long, DateTime, TimeSpan> _estimate_remaining_period;
            DateTime _start_time = DateTime.Now;
            TimeSpan _remaining_period = TimeSpan.Zero;
            string _name = "";
            int _step;
            int _step_length;
            string _description_main = "";
            string _description_inner = "";
            /// <summary>
            /// The number of this task's steps that the current inner task spans. It is consumed on
            /// InnerComplete.
            /// </summary>
            int _step_for_inner;
            Inner _inner;
            /// <summary>
            /// False while UpdatedCore is handling a state, so updates made during that handling
            /// produce no further notification on this observer.
            /// </summary>
            bool _update_check = true;
            #endregion
            public sealed override string TaskName { get { return _name; } }
            public sealed override DateTime StartTime { get { return _start_time; } }
            public sealed override TimeSpan EstimetedRemainingPeriod { get { return _remaining_period; } }

            public sealed override int Step
            {
                get { return _step; }
                set
                {
                    // The value goes through Limit with bounds 0 and StepLength - 1. Completion is
                    // therefore reached only through Complete, which sets Step to StepLength.
                    _step = value.Limit(0, StepLength - 1);
                    _remaining_period = _estimate_remaining_period.Invoke(CurrentStep, TotalStep, StartTime);
                    UpdatedCore(UpdatedState.StepChanged);
                }
            }
            public sealed override int StepLength
            {
                get { return _step_length; }
                set
                {
                    // The step is re-bounded after the length changes, so a shorter length cannot
                    // leave the step past its end.
                    _step_length = value.LimitMin(1);
                    _step = _step.Limit(0, _step_length - 1);
                    _remaining_period = _estimate_remaining_period.Invoke(CurrentStep, TotalStep, StartTime);
                    UpdatedCore(UpdatedState.StepLengthChanged);
                }
            }
            public sealed override string DescriptionMain
            {
                get { return _description_main; }
                set
                {
                    // A null value is stored as an empty string.
                    _description_main = value ?? "";
                    UpdatedCore(UpdatedState.DescriptionChanged);
                }
            }
            public sealed override string DescriptionInner { get { return _description_inner; } }

            public void SetRemainingPeriodEstimetingMethod(Func<long, long, DateTime, TimeSpan> method)
            {
                _estimate_remaining_period = method ?? ProgressObservers.EstimeteRemainingPeriodWithSteps(3);
            }

            /// <summary>
            /// For example, with an outer Step of 2 and StepLength of 10, and an inner task of
            /// length 4 at step 1 spanning 2 outer steps, CurrentStep is 4*2 + 1*2 = 10 and
            /// TotalStep is 4*10 = 40, which is 25%.
            /// </summary>
            public long CurrentStep
            {
                get
                {
                    if (InnerTask != null && InnerTask.TaskRunning)
                        return InnerTask.TotalStep * Step + InnerTask.CurrentStep * _step_for_inner;
                    return Step;
                }
            }
            /// <summary>
            /// Scaling by the inner length keeps CurrentStep/TotalStep equal to the outer fraction
            /// plus the inner task's share of its span.
            /// </summary>
            public long TotalStep
            {
                get
                {
                    if (InnerTask != null && InnerTask.TaskRunning)
                        return InnerTask.TotalStep * StepLength;
                    return StepLength;
                }
            }
            protected UpdatingCore InnerTask { get { return _inner; } }
            /// <summary>
            /// Follows the chain to the deepest inner task that is still running.
            /// </summary>
            protected UpdatingCore CurrentTask
            {
                get
                {
                    if (InnerTask != null && InnerTask.TaskRunning)
                        return InnerTask.CurrentTask;
                    return this;
                }
            }
            /// <summary>
            /// Yields this observer and then each nested inner observer, whether or not it is
            /// running.
            /// </summary>
            protected IEnumerable<UpdatingCore> InnerListCore()
            {
                yield return this;
                var prog = InnerTask;
                while (prog != null)
                {
                    yield return prog;
                    prog = prog.InnerTask;
                }
            }
            /// <summary>
            /// Aborted is checked first because an aborted task also satisfies Step == StepLength.
            /// </summary>
            public sealed override string ToString()
            {
                if (TaskAborted)
                    return TaskName + ":" + "TaskAborted";
                if (TaskCompleted)
                    return TaskName + ":" + "TaskCompleted";
                return TaskName + ":" + CurrentStep + "/" + TotalStep;
            }

            /// <summary>
            /// Resets the name, counters, description and start time, but not _step_for_inner. The
            /// Start notification aborts any running inner task.
            /// </summary>
            public sealed override void Start(string taskName, int stepLength)
            {
                _name = taskName ?? "";
                _step = 0;
                _step_length = stepLength.LimitMin(1);
                _description_main = "";
                _start_time = DateTime.Now;
                _remaining_period = TimeSpan.Zero;
                UpdatedCore(UpdatedState.Start);
            }
            /// <summary>
            /// A length of 0 marks the task as aborted and not running.
            /// </summary>
            public sealed override void Abort()
            {
                _step = 0;
                _step_length = 0;
                _description_main = "CANCELLED";
                _remaining_period = TimeSpan.Zero;
                UpdatedCore(UpdatedState.Abort);
            }
            /// <summary>
            /// Setting Step equal to StepLength bypasses the setter's bound, which makes
            /// TaskCompleted true.
            /// </summary>
            public sealed override void Complete(string description = null)
            {
                _step = _step_length;
                _description_main = description ?? "COMPLETE";
                _remaining_period = TimeSpan.Zero;
                UpdatedCore(UpdatedState.Complete);
            }
            private void Standby()
            {
                _step = 0;
                _step_length = 0;
                _description_main = "STANDBY";
                _remaining_period = TimeSpan.Zero;
            }

            /// <summary>
            /// A single Inner instance is created lazily and reused for each sub-task. Each call
            /// replaces its description and the outer span, with negative spans raised to 0.
            /// </summary>
            public sealed override ProgressObserver InnerProgress(int outerStepCount, string description = null)
            {
                if (_inner == null)
                    _inner = new Inner(this);
                _inner._description_inner = description ?? "";
                _step_for_inner = outerStepCount.LimitMin(0);
                return _inner;
            }

            /// <summary>
            /// The flag is restored in finally, so an exception from Updated does not leave
            /// notifications blocked.
            /// </summary>
            private void UpdatedCore(UpdatedState state)
            {
                if (_update_check)
                {
                    try
                    {
                        this._update_check = false;
                        switch (state)
                        {
                            case UpdatedState.StepChanged:
                            case UpdatedState.Start:
                            case UpdatedState.Complete:
                            case UpdatedState.Abort:
                                // Moving the outer task, or restarting, completing or aborting it,
                                // abandons a running sub-task. The InnerAbort this triggers is
                                // swallowed by the guard.
                                if (InnerTask != null && InnerTask.TaskRunning)
                                    InnerTask.Abort();
                                break;
                            // Advances the outer step by the finished sub-task's span. The
                            // StepChanged raised by the setter is suppressed by the guard, so only
                            // InnerComplete is reported.
                            case UpdatedState.InnerComplete:
                                Step += _step_for_inner;
                                _step_for_inner = 0;
                                break;
                        }
                        Updated(state);
                    }
                    finally
                    {
                        this._update_check = true;
                    }
                }
            }

            /// <summary>
            /// A sub-task observer that uses its outer's estimator and forwards every notification
            /// outward.
            /// </summary>
            private sealed class Inner : UpdatingCore
            {
                private readonly UpdatingCore _outer;
                internal Inner(UpdatingCore outer) : base(outer._estimate_remaining_period)
                {
                    Checker.ArgumentNotNull(outer, "outer");
                    _outer = outer;
                }

                protected sealed override void Updated(ProgressObserver.UpdatedState state)
                {
                    // Passes events outward as inner states. Events from deeper levels remain
                    // inner states because the OR leaves them unchanged.
                    _outer.UpdatedCore(state | ProgressObserver.UpdatedState.InnerEvent);
                }
            }
        }
    }
}
