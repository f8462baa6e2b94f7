using System;

namespace PD.Core.UndoManager
{
    public interface IUndoManager
    {
        event EventHandler Changed;

        bool CanUndo { get; }
        bool CanRedo { get; }

        void Push(GenericUndoAction action);
        void Undo();
        void Redo();
        void Reset();
    }

    /// <summary>
    /// An undo step made of two delegates: one reverts the change, the other applies it again.
    /// </summary>
    public class GenericUndoAction
    {
        private readonly Action _undo;
        private readonly Action _redo;

        public GenericUndoAction(Action undo, Action redo)
        {
            _undo = undo;
            _redo = redo;
        }

        public string Name { get; set; }

        public void Undo()
        {
            if (_undo != null)
                _undo();
        }

        public void Redo()
        {
            if (_redo != null)
                _redo();
        }
    }
}
