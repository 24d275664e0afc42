/*
 * Registers handlers keyed by message type, each receiving the pipe channel it can send on. The
 * eight overloads cover every combination of synchronous or asynchronous, with or without a
 * cancellation token, and with or without a payload typed as TPayload.
 */
using WELTERIA.Core.Text.Json;
using WELTERIA.Client.IO.Pipes;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public interface IMessageServiceActionBuilder
    {
        void OnMessage(String messageType, Func<IPipeChannel, Task> handler);

        void OnMessage(String messageType, Func<IPipeChannel, CancellationToken, Task> handler);

        void OnMessage(String messageType, Action<IPipeChannel> handler);

        void OnMessage(String messageType, Action<IPipeChannel, CancellationToken> handler);

        void OnMessage<TPayload>(String messageType, Func<IPipeChannel, TPayload, Task> handler);

        void OnMessage<TPayload>(String messageType, Func<IPipeChannel, TPayload, CancellationToken, Task> handler);

        void OnMessage<TPayload>(String messageType, Action<IPipeChannel, TPayload> handler);

        void OnMessage<TPayload>(String messageType, Action<IPipeChannel, TPayload, CancellationToken> handler);
    }
}
