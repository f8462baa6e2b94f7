using System;
using System.Collections.Generic;

namespace PD.Core.UndoManager
{
    /// <summary>
    /// Two stacks of undo steps. Undo and redo replay a step, and the handlers they run push again:
    /// those pushes are ignored, so a replay never adds an entry. A new push clears the redo stack.
    /// </summary>
    public class DefaultUndoManager : IUndoManager
    {
        private readonly object _sync = new object();
        private readonly Stack<GenericUndoAction> _undo = new Stack<GenericUndoAction>();
        private readonly Stack<GenericUndoAction> _redo = new Stack<GenericUndoAction>();
        private bool _replaying;

        public event EventHandler Changed;

        public bool CanUndo
        {
            get { lock (_sync) return _undo.Count > 0; }
        }

        public bool CanRedo
        {
            get { lock (_sync) return _redo.Count > 0; }
        }

        public void Push(GenericUndoAction action)
        {
            lock (_sync)
            {
                if (_replaying || action == null)
                    return;

                _undo.Push(action);
                _redo.Clear();
            }

            OnChanged();
        }

        public void Undo()
        {
            Replay(_undo, _redo, a => a.Undo());
        }

        public void Redo()
        {
            Replay(_redo, _undo, a => a.Redo());
        }

        public void Reset()
        {
            lock (_sync)
            {
                _undo.Clear();
                _redo.Clear();
            }

            OnChanged();
        }

        private void Replay(Stack<GenericUndoAction> from, Stack<GenericUndoAction> to, Action<GenericUndoAction> run)
        {
            GenericUndoAction action;
            lock (_sync)
            {
                if (_replaying || from.Count == 0)
                    return;

                action = from.Pop();
                _replaying = true;
            }

            // Run outside the lock: the step's handlers may wait on other threads.
            try
            {
                run(action);
            }
            finally
            {
                lock (_sync)
                {
                    _replaying = false;
                    to.Push(action);
                }
            }

            OnChanged();
        }

        private void OnChanged()
        {
            var handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
