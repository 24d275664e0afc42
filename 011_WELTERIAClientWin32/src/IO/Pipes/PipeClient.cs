/*
 * Connects to a named pipe on the local machine and exchanges newline-delimited JSON messages with
 * the process serving it. The constructor starts the connection and read loop at once and exposes
 * it as RunningTask. Once connected, a sender is handed out through GetConnectedHostChannelAsync
 * for outgoing messages. Each incoming line becomes a PipeMessage, is looked up by its Type in the
 * table filled by the OnMessage overloads, and is run as its own task. On shutdown the loop waits
 * for those tasks before the sender and pipe are disposed.
 */
using WELTERIA.Client.IO.Pipes;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using WELTERIA.Core.Threading;

namespace WELTERIA.Client.Win32.IO.Pipes
{
    [SuppressMessage("Usage", "VSTHRD110:Observe result of async calls")]
    public class PipeClient
    {
        /// <summary>
        /// Passing false means no byte order mark is written, and the reader below is told not to
        /// look for one, so both ends see only the JSON text.
        /// </summary>
        private static readonly Encoding _utf8EncodingWithoutBOM = new UTF8Encoding(false);

        private readonly ILog _log;

        /// <summary>
        /// Maps a message type to a handler that takes the raw JSON payload; every OnMessage
        /// overload ends up in this shape. Dictionary.Add throws ArgumentException if the same type
        /// is registered twice.
        /// </summary>
        private Dictionary<string, Func<IJsonValue, CancellationToken, Task>> _messageHandlerLut =
            new Dictionary<string, Func<IJsonValue, CancellationToken, Task>>();

        /// <summary>
        /// Receives the sender once connected, or cancellation or an error if the run fails first;
        /// because only TrySet calls are used, the first outcome sticks and later failures do not
        /// change what awaiters already got.
        /// </summary>
        private readonly TaskCompletionSource<IPipeChannel> _connectedHostChannelTcs =
            new TaskCompletionSource<IPipeChannel>();

        /// <summary>
        /// Set when ReadLineAsync returns null, meaning the other end closed its side; this ends
        /// the read loop.
        /// </summary>
        private bool _endOfStream;

        public Task RunningTask { get; }

        public Task<IPipeChannel> GetConnectedHostChannelAsync() => _connectedHostChannelTcs.Task;

        public PipeClient(
            ILog log,
            string pipeName,
            int connectionTimeoutMilliseconds,
            CancellationToken runCancellationToken)
        {
            _log = log.CreateSubLog($"PipeClient({pipeName})");

            // The run starts here rather than through a separate call, so the connection attempt
            // is already under way when the constructor returns, and RunningTask reports its
            // outcome, including rethrown cancellation and errors.
            RunningTask = RunAsync(
                pipeName,
                connectionTimeoutMilliseconds,
                runCancellationToken);
        }

        /// <summary>
        /// Parameterless handlers are wrapped to ignore the token and land in the CancellationToken
        /// overload, which in turn ignores the JSON payload.
        /// </summary>
        public void OnMessage(string messageType, Func<Task> handler) => 
            OnMessage(messageType, (cancellationToken) => handler());

        public void OnMessage(string messageType, Func<CancellationToken, Task> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (jsonPayload, cancellationToken) => handler(cancellationToken));
        }

        public void OnMessage(string messageType, Action handler) =>
            OnMessage(messageType, (cancellationToken) => handler());

        public void OnMessage(string messageType, Action<CancellationToken> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (jsonPayload, cancellationToken) =>
                {
                    // Synchronous handlers run inline on the dispatching task; returning a
                    // completed task lets them share the Task-returning table entry.
                    handler(cancellationToken);
                    return Task.CompletedTask;
                });
        }

        /// <summary>
        /// The lambda's first parameter is already the mapped TPayload here, because it binds to
        /// the Func&lt;TPayload, CancellationToken, Task&gt; overload below.
        /// </summary>
        public void OnMessage<TPayload>(string messageType, Func<TPayload, Task> handler) =>
            OnMessage<TPayload>(messageType, (jsonPayload, cancellationToken) => handler(jsonPayload));

        public void OnMessage<TPayload>(string messageType, Func<TPayload, CancellationToken, Task> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (jsonPayload, cancellationToken) => handler(jsonPayload.MapTo<TPayload>(), cancellationToken));
        }

        public void OnMessage<TPayload>(string messageType, Action<TPayload> handler) =>
            OnMessage<TPayload>(messageType, (jsonPayload, cancellationToken) => handler(jsonPayload));

        public void OnMessage<TPayload>(string messageType, Action<TPayload, CancellationToken> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (jsonPayload, cancellationToken) =>
                {
                    handler(jsonPayload.MapTo<TPayload>(), cancellationToken);
                    return Task.CompletedTask;
                });
        }

        private async Task RunAsync(
            string pipeName,
            int connectionTimeoutMilliseconds,
            CancellationToken runCancellationToken)
        {
            try
            {
                // "." names the local machine; the Asynchronous option lets the connect and the
                // reads be awaited without blocking a thread.
                using (var pipeClient = new NamedPipeClientStream(
                    serverName: ".",
                    pipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous))
                {
                    try
                    {
                        _log.Debug($"Connecting to {pipeName}...");
                        // Throws TimeoutException when no server instance accepts within the given
                        // milliseconds; the general catch below then faults both the channel task
                        // and RunningTask.
                        await pipeClient.ConnectAsync(connectionTimeoutMilliseconds, runCancellationToken);
                        _log.Debug($"Connected to {pipeName}.");

                        _log.Debug("Pipe channel client running...");
                        // leaveOpen keeps the pipe alive when the reader is disposed; the pipe
                        // itself is closed only by the outer using.
                        using (var reader = new StreamReader(
                            pipeClient,
                            _utf8EncodingWithoutBOM,
                            detectEncodingFromByteOrderMarks: false,
                            bufferSize: 8192,
                            leaveOpen: true))
                        {
                            using (var messageSender = new PipeMessageSender(_log, pipeClient))
                            {
                                // Callers awaiting GetConnectedHostChannelAsync resume from here
                                // and can send while the loop below reads.
                                _connectedHostChannelTcs.TrySetResult(messageSender);
                                
                                using (var runningTaskList = new RunningTaskList())
                                {
                                    try
                                    {
                                        // Each pass reads one line. A malformed line yields null
                                        // and is skipped, so only disconnection, end of stream,
                                        // cancellation or a disposed stream stop the loop.
                                        while (pipeClient.IsConnected && !_endOfStream)
                                        {
                                            runCancellationToken.ThrowIfCancellationRequested();

                                            var pipeMessage = await ReadPipeMessageAsync(reader, runCancellationToken);
                                            if (pipeMessage != null)
                                            {
                                                // Not awaited, so a slow handler does not hold up
                                                // reading the next message; handlers may therefore
                                                // run concurrently and finish out of order.
                                                var t = HandleMessageReceivedAsync(pipeMessage, runCancellationToken);
                                                runningTaskList.MonitorTaskAsync(t);
                                            }
                                        } // while(pipeClient.IsConnected)
                                    }
                                    finally
                                    {
                                        // Awaiting here, before the usings unwind, keeps the
                                        // sender and pipe open until every dispatched handler has
                                        // finished, so handlers can still reply.
                                        await Task.WhenAll(runningTaskList.GetRunningTasks());
                                    }
                                } // using (runningTaskList)
                            } // using (messageSender)
                        } // using (reader)
                    }
                    catch (OperationCanceledException ex)
                    {
                        _log.Debug($"Operation cancelled.");
                        // Has no effect if the channel was already delivered; awaiters only see
                        // cancellation when it happens before connecting.
                        _connectedHostChannelTcs.TrySetCanceled(ex.CancellationToken);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex.ToString());
                        _connectedHostChannelTcs.TrySetException(ex);
                        throw;
                    }
                    finally
                    {
                        _log.Debug("Terminating...");
                    }
                }
            }
            finally
            {
                _log.Debug("Terminated.");
            }
        }

        private async Task<PipeMessage> ReadPipeMessageAsync(StreamReader reader, CancellationToken cancellationToken)
        {
            try
            {
                _log.Debug($"Listening for message from host...");
                // WaitAsync lets the token end the await even while ReadLineAsync is still blocked
                // on the pipe.
                var pipeMessageJson = await reader.ReadLineAsync().WaitAsync(cancellationToken);
                if (pipeMessageJson != null)
                {
                    _log.Debug($"Host message received: {pipeMessageJson}");
                    // One line holds one whole message, matching the single WriteLineAsync per
                    // message on the sending side.
                    return pipeMessageJson.DeserializeTo<PipeMessage>();
                }
                else
                {
                    _log.Debug($"Receiving null message from host.");
                    _endOfStream = true;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation and disposal propagate so the read loop stops; any other error,
                // such as a malformed line, is logged and turned into a null result so the loop
                // moves on to the next line.
                throw;
            }
            catch (ObjectDisposedException)
            {
                throw;
            }
            catch(Exception ex)
            {
                _log.Error(ex.ToString());
            }

            return null;
        }

        private async Task HandleMessageReceivedAsync(PipeMessage pipeMessage, CancellationToken cancellationToken)
        {
            try
            {
                // Unregistered types are logged as warnings and dropped without any reply.
                if (_messageHandlerLut.TryGetValue(pipeMessage.Type, out var handler))
                {
                    _log.Debug($"Processing host message...");
                    await handler.Invoke(pipeMessage.Payload, cancellationToken);
                    _log.Debug($"host message processed.");
                }
                else
                {
                    _log.Warning($"Unknown message type: {pipeMessage.Type}");
                }
            }
            catch (OperationCanceledException)
            {
                // Only cancellation escapes; handler errors are logged, so one failing message
                // does not fault the tasks awaited in RunAsync's finally.
                throw;
            }
            catch(Exception ex)
            {
                _log.Error(ex.ToString());
            }
        }

        /// <summary>
        /// The outgoing half of the channel, writing to the same stream the read loop uses; it does
        /// not own or close that stream.
        /// </summary>
        private class PipeMessageSender : IPipeChannel, IDisposable
        {
            private NamedPipeClientStream _pipeClient;
            private readonly ILog _log;
            /// <summary>
            /// Allows one send at a time so concurrent senders cannot interleave their lines on the
            /// pipe.
            /// </summary>
            private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

            public PipeMessageSender(ILog log, NamedPipeClientStream pipeClient)
            {
                _log = log;
                _pipeClient = pipeClient;
            }

            public void Dispose()
            {
                // Clears the reference instead of disposing the stream; later sends find no stream
                // and return without writing.
                _pipeClient = null;
            }

            public async Task SendMessageAsync(string messageType, object messagePayload)
            {
                await _sendLock.WaitAsync();
                try
                {
                    if (_pipeClient is NamedPipeClientStream pipeClient)
                    {
                        // A fresh writer per message with leaveOpen; disposing it at the end of
                        // the block flushes the line to the pipe while the lock is still held.
                        using (var writer = new StreamWriter(
                            pipeClient,
                            _utf8EncodingWithoutBOM,
                            bufferSize: 8192,
                            leaveOpen: true))
                        {
                            await WritePipeMessageAsync(writer, new PipeMessage
                            {
                                Type = messageType,
                                Payload = messagePayload.ToJsonValue()
                            });
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Send failures are logged, not thrown, so the returned task completes
                    // normally even if nothing was written.
                    _log.Error(ex.ToString());
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            private async Task WritePipeMessageAsync(StreamWriter writer, PipeMessage pipeMessage)
            {
                var pipeMessageJson = pipeMessage.JsonSerializeToString();

                _log.Debug($"Sending message to host: {pipeMessageJson}");
                await writer.WriteLineAsync(pipeMessageJson);
                _log.Debug($"Message sent.");
            }
        }
    }
}
