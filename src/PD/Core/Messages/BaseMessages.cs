namespace PD.Core.Messages
{
    public class BaseMessage
    {
        /// <summary>
        /// Set when the message is replayed by an undo or redo action.
        /// </summary>
        public bool IsUndo { get; set; }
    }

    public class CancelMessage : BaseMessage
    {
        public bool Cancel { get; set; }
    }

    public class FaultableMessage : BaseMessage
    {
        public bool IsFailed { get; set; }
    }
}
