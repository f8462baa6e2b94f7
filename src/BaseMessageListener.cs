using PD.Core.Messaging;

namespace ProcessDocumentor.Metro
{
    /// <summary>
    /// A listener subscribes its handlers to the messenger when started.
    /// </summary>
    public abstract class BaseMessageListener : IMessageListener
    {
        protected IMessenger _messenger;

        protected BaseMessageListener(IMessenger messenger)
        {
            _messenger = messenger;
        }

        public void Start()
        {
            Subscribe();
        }

        protected abstract void Subscribe();
    }
}
