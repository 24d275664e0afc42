/*
 * Routes each incoming message to a child handler chosen by the application id in the request
 * headers, and falls back to the next node in the chain when no child matches. The child handlers
 * are keyed once at construction, initialized before this node in Init, and disposed with it.
 */
using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace WELTERIA.Client.MessageHandlers
{
    public class AppDispatcherMessageHandler : MessageHandlerNode
    {
        /// <summary>
        /// Keyed by each handler's id and compared ordinally ignoring case, so an id header of
        /// "abc" finds a handler whose id is "ABC".
        /// </summary>
        private readonly Dictionary<string, IMessageHandler> _messageHandlerLut;

        public AppDispatcherMessageHandler(IEnumerable<IMessageHandler> messageHandlers)
        {
            // ToDictionary throws ArgumentException if two handlers report ids that are equal when
            // case is ignored, so ids must be unique in that sense.
            _messageHandlerLut = messageHandlers.ToDictionary(mh => mh.GetMessageHandlerId(), StringComparer.OrdinalIgnoreCase);
        }

        public override void Init(IMessageHandlerRegistrar registrar)
        {
            foreach (var messageHandler in _messageHandlerLut.Values)
            {
                messageHandler.Init(registrar);
            }

            base.Init(registrar);
        }

        /// <summary>
        /// A blank or unknown app id skips the lookup result and passes the context on. With no
        /// next node, the response becomes an error that names the invocation id.
        /// </summary>
        public override async Task ProcessMessageAsync(IMessageContext context)
        {
            string appId = context.Request.Headers.GetAppId();
            IMessageHandler messageHandler;

            if (!string.IsNullOrWhiteSpace(appId) &&
                _messageHandlerLut.TryGetValue(appId, out messageHandler))
            {
                await messageHandler.ProcessMessageAsync(context);
            }
            else if (Next != null)
            {
                await Next.ProcessMessageAsync(context);
            }
            else
            {
                context.Response = context.Request.ResponseWithError("No handler suitable to handle request: " + context.InvocationId);
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (disposing)
            {
                // Only children that implement IDisposable are disposed, and the table is emptied
                // afterwards.
                foreach (var disposableMessageHandler in _messageHandlerLut.Values.OfType<IDisposable>())
                {
                    disposableMessageHandler.Dispose();
                }

                _messageHandlerLut.Clear();
            }
        }
    }
}
