/*
 * Keeps an undo/redo history as a linked list of State snapshots or changes, with a pointer to the
 * current node and an optional check point node. Record asks the subclass for a new State through
 * MakeState, may merge it into the current one, and adds it after the current node. Undo and Redo
 * move the pointer and apply the state found there. A tri-state flag tracks where the check point
 * lies relative to the current node. IgnoreRecording keeps states applied during these steps from
 * being recorded again.
 */
namespace PelsaVan.Windows.Forms
{
    using PelsaVan.ComponentModel;
    using System;
    using System.Collections.Generic;

    public abstract class ApplicationHistory :PelsaVanCore.NonElement
    {
        private readonly LinkedList<State> _core = new LinkedList<State>();

        /// <summary>
        /// Null means the current node is the check point, true means the check point lies behind
        /// it (or is unset), and false means it lies ahead.
        /// </summary>
        private bool? _check_point_is_previous = null;

        /// <summary>
        /// Set only while IgnoreRecording runs its action, so Record calls made meanwhile do
        /// nothing.
        /// </summary>
        private bool _ignore_record;

        private LinkedListNode<State> _current;

        private LinkedListNode<State> _check_point;

        protected ApplicationHistory()
        {
        }

        /// <summary>
        /// Builds the state to store for the current moment; the public Record passes a null
        /// argument.
        /// </summary>
        protected abstract State MakeState(object arg);

        public void SetCheckPoint()
        {
            _check_point = _current;
            // Setting the flag to null makes IsCheckPoint true at once, even when the history is
            // empty.
            _check_point_is_previous = null;
            OnCheckPointChanged();
        }

        public void ResetHistory()
        {
            _check_point = null;
            _check_point_is_previous = true;
            _current = null;
            _core.Clear();
            // Records a baseline state first; CanUndo needs a previous node, so this baseline can
            // never be undone.
            Record();
        }

        public void Record() { Record(null); }

        public bool IgnoreRecording(Action action)
        {
            // Returns false without running the action when it is null or already inside another
            // IgnoreRecording call, so nesting is refused rather than stacked.
            if (action == null || _ignore_record) return false;
            _ignore_record = true;
            try { action(); }
            finally
            {
                _ignore_record = false;
            }
            return true;
        }

        protected void Record(object arg)
        {
            IgnoreRecording(() =>
                {
                    var state = MakeState(arg);
                    // The check point node is never merged into, so the state marked by
                    // SetCheckPoint stays unchanged; a merged state instead replaces the current
                    // node by stepping back and adding the combined state after the previous node.
                    if (_current != null && !Object.ReferenceEquals(_current, _check_point))
                    {
                        var state2 = _current.Value.TryToCombine(state);
                        if (state2 != null)
                        {
                            state = state2;
                            var old = _current;
                            _current = _current.Previous;
                            old.RemoveAfterAll();
                            old.Remove();
                        }
                    }
                    // After a new record the check point, if any, is treated as lying behind the
                    // current node.
                    _check_point_is_previous = true;
                    if (_current != null)
                    {
                        _current.RemoveAfterAll();
                        _current = _current.AddAfter(state);
                    }
                    else _current = _core.AddFirst(state);
                    OnStateChanged();
                });
        }

        public bool CanUndo { get { return _current != null && _current.Previous != null; } }

        public bool CanRedo { get { return _current != null && _current.Next != null; } }

        public bool Undo()
        {
            if (!CanUndo) return false;
            return IgnoreRecording(() =>
                {
                    // A Change reverts itself before the step back, while a Result is restored
                    // only by applying the previous state.
                    var change = _current.Value as State.Change;
                    if (change != null) change.Undo();
                    _current = _current.Previous;
                    _current.Value.Apply();
                    CurrentUpdated(false);
                });
        }

        public bool Redo()
        {
            if (_ignore_record || !CanRedo) return false;
            return IgnoreRecording(() =>
                {
                    _current = _current.Next;
                    _current.Value.Apply();
                    CurrentUpdated(true);
                });
        }

        public bool IsCheckPoint { get { return !_check_point_is_previous.HasValue; } }

        private void CurrentUpdated(bool forward)
        {
            // With the check point at node B and current at B (flag null), Undo moves to A and the
            // flag becomes null ?? false, so CheckPointIsNext is true; a Redo back to B sets it to
            // null again.
            _check_point_is_previous = _check_point == null ?
                _check_point_is_previous :
                !ReferenceEquals(_check_point, _current) ?
                (_check_point_is_previous ?? forward) :
                ((bool?)null);
            OnStateChanged();
        }

        protected virtual void OnStateChanged() { }
        protected virtual void OnCheckPointChanged() { }

        protected bool CheckPointIsNext { get { return _check_point_is_previous.HasValue && !_check_point_is_previous.Value; } }

        protected IEnumerable<State> AllStates() { return _core.ToEnumerable(); }

        /// <summary>
        /// Yields states from the current node toward the check point, including both ends; with no
        /// check point and the flag true it walks back to the first node.
        /// </summary>
        protected IEnumerable<State> CurrentToCheckPoint()
        {
            if (!_check_point_is_previous.HasValue)
            {
                if (_current != null) yield return _current.Value;
            }
            else if (_check_point_is_previous.Value)
            {
                var node = _current;
                while (node != null)
                {
                    yield return node.Value;
                    if (ReferenceEquals(node, _check_point)) break;
                    node = node.Previous;
                }
            }
            else
            {
                var node = _current;
                while (node != null)
                {
                    yield return node.Value;
                    if (ReferenceEquals(node, _check_point)) break;
                    node = node.Next;
                }
            }
        }

        protected State Current { get { return _current == null ? null : _current.Value; } }

        protected State Next { get { return _current == null ? null : _current.Next == null ? null : _current.Next.Value; } }

        protected State Previous { get { return _current == null ? null : _current.Previous == null ? null : _current.Previous.Value; } }

        public override string ToString() { return  _current == null ? ToTypeString() : _current.ToString(); }
        

        protected abstract class State : PelsaVanCore.NonElement
        {
            public abstract void Apply();



            /// <summary>
            /// Only the nested Change and Result classes can call this constructor, so every other
            /// state type must derive from one of them.
            /// </summary>
            private State() { }


            public override string ToString() { return ToTypeString(); }

            /// <summary>
            /// Returning null keeps both states separate; a non-null result replaces the current
            /// node in Record.
            /// </summary>
            public virtual State TryToCombine(State next) { return null; }

            public abstract class Change : State
            {
                public abstract void Undo();
                protected Change() { }
            }

            public abstract class Result : State
            {
                protected Result() { }
            }
        }
    }
}
