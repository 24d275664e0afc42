/*
 * Base for a chain of message handlers, each holding an optional Next handler. Init is forwarded
 * down the chain. Disposing a node disposes Next if it is IDisposable and then clears the
 * reference.
 */
using System;
using System.Threading.Tasks;

namespace WELTERIA.Client.MessageHandlers
{
    public abstract class MessageHandlerNode : IMessageHandler, IDisposable
    {
        public abstract Task ProcessMessageAsync(IMessageContext context);

        public IMessageHandler Next { get; set; }

        public MessageHandlerNode() { }

        public MessageHandlerNode(IMessageHandler next)
        {
            Next = next;
        }

        /// <summary>
        /// The finalizer passes false, so it never touches Next; exceptions from OnDispose are
        /// swallowed here and in Dispose.
        /// </summary>
        ~MessageHandlerNode()
        {
            try
            {
                OnDispose(false);
            }
            catch { }
        }

        public void Dispose()
        {
            try
            {
                OnDispose(true);
            }
            catch { }
        }

        public virtual void Init(IMessageHandlerRegistrar registrar)
        {
            Next?.Init(registrar);
        }

        protected virtual void OnDispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    (Next as IDisposable)?.Dispose();
                }
                catch { }
                Next = null;
            }
        }
    }
}
