/*
 * Serves a named pipe to any number of local clients, each on its own pipe instance, exchanging
 * newline-delimited JSON messages. RunAsync loops: it creates an instance, waits for a client,
 * hands the connected instance to a runner it does not await, and creates the next one. The runner
 * enters the instance into a concurrent table keyed by instance id so BroadcastMessageAsync can
 * reach it, raises OnClientConnected, and reads lines until the client leaves. Each incoming
 * message is routed back through the host, which finds the handler registered for its type and
 * passes it the sending channel so it can reply to that client.
 */
using WELTERIA.Client.IO.Pipes;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using WELTERIA.Core.Threading;

namespace WELTERIA.Client.Win32.IO.Pipes
{
    [SuppressMessage("Usage", "VSTHRD110:Observe result of async calls")]
    public class PipeHost : IMessageServiceActionBuilder
    {
        /// <summary>
        /// No byte order mark is written or expected, so every line on the pipe is plain JSON text.
        /// </summary>
        private static readonly Encoding _utf8EncodingWithoutBOM = new UTF8Encoding(false);

        private readonly ILog _log;
        private readonly string _pipeName;

        /// <summary>
        /// Handlers receive the channel the message came on together with the raw payload;
        /// Dictionary.Add throws ArgumentException when a type is registered twice.
        /// </summary>
        private Dictionary<string, Func<IPipeChannel, IJsonValue, CancellationToken, Task>> _messageHandlerLut =
            new Dictionary<string, Func<IPipeChannel, IJsonValue, CancellationToken, Task>>();

        /// <summary>
        /// Written by each instance's runner as it starts and ends and read by broadcasts on other
        /// threads, hence the concurrent dictionary.
        /// </summary>
        private ConcurrentDictionary<int, IPipeChannel> _runningChannelInstanceLut =
            new ConcurrentDictionary<int, IPipeChannel>();

        /// <summary>
        /// Raised from the instance's runner after it joins the table and before its first read, so
        /// a broadcast made from the handler already includes the new client.
        /// </summary>
        public event Action<IPipeChannel> OnClientConnected;

        public PipeHost(ILog log, string pipeName)
        {
            _log = log.CreateSubLog<PipeHost>();
            _pipeName = pipeName;
        }

        /// <summary>
        /// As on the client, the lighter overloads wrap into the CancellationToken forms, which
        /// discard the payload; the TPayload forms map it with MapTo when the message is
        /// dispatched.
        /// </summary>
        public void OnMessage(string messageType, Func<IPipeChannel, Task> handler) =>
            OnMessage(messageType, (pipeChannel, cancellationToken) => handler(pipeChannel));

        public void OnMessage(string messageType, Func<IPipeChannel, CancellationToken, Task> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (pipeChannel, jsonPayload, cancellationToken) => handler(pipeChannel, cancellationToken));
        }

        public void OnMessage(string messageType, Action<IPipeChannel> handler) =>
            OnMessage(messageType, (pipeChannel, cancellationToken) => handler(pipeChannel));

        public void OnMessage(string messageType, Action<IPipeChannel, CancellationToken> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (pipeChannel, jsonPayload, cancellationToken) =>
                {
                    handler(pipeChannel, cancellationToken);
                    return Task.CompletedTask;
                });
        }

        public void OnMessage<TPayload>(string messageType, Func<IPipeChannel, TPayload, Task> handler) =>
            OnMessage<TPayload>(messageType, (pipeChannel, jsonPayload, cancellationToken) => handler(pipeChannel, jsonPayload));

        public void OnMessage<TPayload>(string messageType, Func<IPipeChannel, TPayload, CancellationToken, Task> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (pipeChannel, jsonPayload, cancellationToken) => handler(pipeChannel, jsonPayload.MapTo<TPayload>(), cancellationToken));
        }

        public void OnMessage<TPayload>(string messageType, Action<IPipeChannel, TPayload> handler) =>
            OnMessage<TPayload>(messageType, (pipeChannel, jsonPayload, cancellationToken) => handler(pipeChannel, jsonPayload));

        public void OnMessage<TPayload>(string messageType, Action<IPipeChannel, TPayload, CancellationToken> handler)
        {
            _messageHandlerLut.Add(
                messageType,
                (pipeChannel, jsonPayload, cancellationToken) =>
                {
                    // A payload that fails to map throws here, inside the dispatch, and is logged
                    // by OnPipeMessageReceivedAsync.
                    handler(pipeChannel, jsonPayload.MapTo<TPayload>(), cancellationToken);
                    return Task.CompletedTask;
                });
        }

        public async Task RunAsync(CancellationToken runCancellationToken)
        {
            // Pre-incremented below, so the first instance gets id 1, the next 2, and so on; ids
            // are not reused while the host runs.
            int instanceIdCounter = default;

            try
            {
                _log.Debug($"Pipe host running...");

                while (true)
                {
                    runCancellationToken.ThrowIfCancellationRequested();

                    var channelInstance = new PipeChannelInstance(_log, _pipeName, ++instanceIdCounter);
                    // Only one instance waits for a connection at a time; the next is created only
                    // after this one has a client.
                    await channelInstance.WaitForConnectionAsync(runCancellationToken);

                    // Not awaited, so the loop goes straight back to listening; the runner catches
                    // its own exceptions.
                    RunChannelInstanceAsync(channelInstance, runCancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the host normally; any other failure while creating or waiting
                // for an instance escapes to the caller.
                _log.Debug($"Pipe operation cancelled.");
            }
        }

        public async Task BroadcastMessageAsync(string messageType, object messagePayload)
        {
            // Counted once for both log lines: 0 gives "0 client", 1 gives "1 client", 2 gives "2
            // clients".
            var clientCountString = $"{_runningChannelInstanceLut.Count} {(_runningChannelInstanceLut.Count > 1 ? "clients" : "client")}";
            _log.Debug($"Broadcasting message to {clientCountString}...");

            // Each send catches and logs its own errors, so one broken client does not fail
            // WhenAll or keep the others from receiving.
            var taskList = _runningChannelInstanceLut.Values
                .Select(pipeChannel => pipeChannel.SendMessageAsync(messageType, messagePayload));

            await Task.WhenAll(taskList);

            _log.Debug($"Message broadcasted to {clientCountString}.");
        }

        /// <summary>
        /// async void because the host loop does not wait for it; every exception is caught here so
        /// none escapes to the caller's context.
        /// </summary>
        private async void RunChannelInstanceAsync(PipeChannelInstance channelInstance, CancellationToken cancellationToken)
        {
            try
            {
                using (channelInstance)
                {
                    try
                    {
                        _runningChannelInstanceLut.TryAdd(channelInstance.InstanceId, channelInstance);
                        OnClientConnected?.Invoke(channelInstance);

                        // Checked after the event so a cancel raised meanwhile skips the run,
                        // while the using still disposes the instance.
                        cancellationToken.ThrowIfCancellationRequested();
                        await channelInstance.RunAsync(this, cancellationToken);
                    }
                    finally
                    {
                        // Removed in finally so broadcasts stop targeting the instance however its
                        // run ends.
                        _runningChannelInstanceLut.TryRemove(channelInstance.InstanceId, out var _);
                    }
                } // using (channelInstance)
            }
            catch (OperationCanceledException)
            {
                _log.Debug($"Pipe operation canceled.");
            }
            catch (Exception ex)
            {
                _log.Error(ex.ToString());
            }
        }

        private async Task OnPipeMessageReceivedAsync(
            IPipeChannel pipeChannel,
            PipeMessage pipeMessage,
            CancellationToken cancellationToken)
        {
            try
            {
                if (_messageHandlerLut.TryGetValue(pipeMessage.Type, out var handler))
                {
                    _log.Debug($"Handling client message...");
                    await handler.Invoke(pipeChannel, pipeMessage.Payload, cancellationToken);
                    _log.Debug($"Completed client message.");
                }
                else
                {
                    _log.Warning($"Unknown message type: {pipeMessage.Type}");
                }
            }
            catch (OperationCanceledException)
            {
                // Unlike the client, cancellation is swallowed here, so message tasks end normally
                // and the instance's WhenAll does not throw for them.
                _log.Debug($"Cancelled handling client message.");
            }
            catch (Exception ex)
            {
                _log.Error(ex.ToString());
            }
        }

        [SuppressMessage("Usage", "VSTHRD110:Observe result of async calls")]
        private class PipeChannelInstance : IPipeChannel, IDisposable
        {
            public int InstanceId { get; }

            private readonly ILog _log;
            private NamedPipeServerStream _pipeServer;
            private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
            private bool _endOfStream;

            public PipeChannelInstance(ILog log, string pipeName, int instanceId)
            {
                _log = log.CreateSubLog($"{nameof(PipeChannelInstance)}[{instanceId}]");

                _log.Debug($"Creating new pipe instance...");
                // MaxAllowedServerInstances lets several instances share the name, so a new one
                // can listen while earlier ones serve clients; Asynchronous lets the connection
                // wait and reads be awaited.
                _pipeServer = new NamedPipeServerStream(
                    pipeName,
                    PipeDirection.InOut,
                    maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous,
                    inBufferSize: 512,
                    outBufferSize: 512,
                    pipeSecurity: ConfigurePipeSecurity(),
                    inheritability: HandleInheritability.None);
                _log.Debug($"Pipe instance created.");

                InstanceId = instanceId;
            }

            public void Dispose()
            {
                _log.Debug($"Disposing pipe instance...");
                _pipeServer?.Dispose();
                _log.Debug($"Pipe instance disposed.");
                _pipeServer = null;
            }

            public async Task WaitForConnectionAsync(CancellationToken cancellationToken)
            {
                try
                {
                    _log.Debug($"Waiting for client connection...");
                    // WaitAsync: Mono's pipe server does not end the wait when the token is cancelled.
                    await _pipeServer.WaitForConnectionAsync(cancellationToken).WaitAsync(cancellationToken);
                    _log.Debug($"Client connected.");
                }
                catch (OperationCanceledException)
                {
                    _log.Debug($"Cancelled waiting client connection.");
                    // Disposed here because a failed instance never reaches the runner whose using
                    // would otherwise release the pipe handle.
                    Dispose();
                    throw;
                }
                catch
                {
                    Dispose();
                    throw;
                }
            }

            public async Task RunAsync(
                PipeHost channelHost,
                CancellationToken cancellationToken)
            {
                // The using captures the stream present on entry and disposes it after the finally
                // below has disconnected it.
                using (_pipeServer)
                {
                    try
                    {
                        _log.Debug($"Pipe instance running...");
                        using (var reader = new StreamReader(
                            _pipeServer,
                            _utf8EncodingWithoutBOM,
                            detectEncodingFromByteOrderMarks: false,
                            bufferSize: 8192,
                            leaveOpen: true))
                        {
                            using (var runningTaskList = new RunningTaskList())
                            {
                                try
                                {
                                    // Each pass reads one line; a malformed line yields null and
                                    // is skipped, so only disconnection, end of stream,
                                    // cancellation or a disposed stream stop the loop.
                                    while (_pipeServer.IsConnected && !_endOfStream)
                                    {
                                        cancellationToken.ThrowIfCancellationRequested();

                                        var pipeMessage = await ReadPipeMessageAsync(reader, cancellationToken);
                                        if (pipeMessage != null)
                                        {
                                            // Not awaited, so reading continues while the message
                                            // is handled; handlers of one client may run
                                            // concurrently.
                                            var t = HandleMessageReceivedAsync(channelHost, pipeMessage, cancellationToken);
                                            runningTaskList.MonitorTaskAsync(t);
                                        }
                                    } // while(_pipeServer.IsConnected)
                                }
                                finally
                                {
                                    _log.Debug($"Waiting all instance tasks run to completion...");
                                    // Awaited before disconnecting so handlers can still reply on
                                    // this channel.
                                    await Task.WhenAll(runningTaskList.GetRunningTasks());
                                    _log.Debug($"All instance tasks ended.");
                                } // finally
                            } // using (runningTaskList)
                        } // using (reader)
                    }
                    catch (OperationCanceledException)
                    {
                        _log.Debug($"Pipe instance operation cancelled.");
                        throw;
                    }
                    finally
                    {
                        _log.Debug($"Pipe instance disconnecting...");
                        // Runs even on cancellation, after the handler tasks have ended, dropping
                        // the client before the stream is disposed.
                        _pipeServer.Disconnect();
                        _log.Debug($"Pipe instance disconnected.");
                    }
                }
            }

            private async Task HandleMessageReceivedAsync(
                PipeHost channelHost,
                PipeMessage pipeMessage,
                CancellationToken cancellationToken)
            {
                try
                {
                    _log.Debug($"Received client message: [{pipeMessage.Type}] {pipeMessage.Payload.SerializeToString()}");
                    // Passes this instance as the channel so the host's handler can reply to this
                    // client alone.
                    await channelHost.OnPipeMessageReceivedAsync(this, pipeMessage, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _log.Error(ex.ToString());
                }
            }

            /// <summary>
            /// Explicit implementation: sending is reached only through IPipeChannel, as handed to
            /// handlers, OnClientConnected and broadcasts. The lock keeps concurrent sends from
            /// interleaving lines.
            /// </summary>
            async Task IPipeChannel.SendMessageAsync(string messageType, object messagePayload)
            {
                await _sendLock.WaitAsync();
                try
                {
                    // After Dispose the field is null and the send is skipped without writing.
                    if (_pipeServer is NamedPipeServerStream pipeServer)
                    {
                        // A fresh writer per message; disposing it at the end of the block flushes
                        // the line while the lock is still held, and leaveOpen keeps the pipe
                        // open.
                        using (var writer = new StreamWriter(
                            pipeServer,
                            _utf8EncodingWithoutBOM,
                            bufferSize: 8192,
                            leaveOpen: true))
                        {
                            await WritePipeMessageAsync(writer, new PipeMessage
                            {
                                Type = messageType,
                                Payload = messagePayload.ToJsonValue()
                            });
                        } // using(writer)
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged, not thrown, so broadcasts and handlers awaiting the
                    // send are unaffected.
                    _log.Error(ex.ToString());
                }
                finally
                {
                    _sendLock.Release();
                }
            }

            private async Task<PipeMessage> ReadPipeMessageAsync(StreamReader reader, CancellationToken cancellationToken)
            {
                try
                {
                    _log.Debug($"Listening for message from client...");
                    var pipeMessageJson = await reader.ReadLineAsync().WaitAsync(cancellationToken);
                    if (pipeMessageJson != null)
                    {
                        _log.Debug($"Client message received: {pipeMessageJson}");

                        // One line holds one whole message, matching the single WriteLineAsync per
                        // message on the other end.
                        return pipeMessageJson.DeserializeTo<PipeMessage>();
                    }
                    else
                    {
                        _log.Debug($"Receiving <null> from client.");
                        // A null line means the client closed its side; the flag ends the read
                        // loop.
                        _endOfStream = true;
                    }
                }
                catch (OperationCanceledException)
                {
                    _log.Debug($"Cancelled listening for client message");
                    throw;
                }
                catch (ObjectDisposedException)
                {
                    // Cancellation and disposal end the read loop; other errors, such as a
                    // malformed line, are logged and return null so reading continues.
                    throw;
                }
                catch (Exception ex)
                {
                    _log.Error(ex.ToString());
                }

                return null;
            }

            private async Task WritePipeMessageAsync(StreamWriter writer, PipeMessage pipeMessage)
            {
                var pipeMessageJson = pipeMessage.JsonSerializeToString();

                _log.Debug($"Sending client message: {pipeMessageJson}");
                await writer.WriteLineAsync(pipeMessageJson);
                _log.Debug($"Client message sent.");
            }

            /// <summary>
            /// Builds the access list each instance is created with on Windows: local users may
            /// read and write, the Network SID is denied, and the process owner gets full control.
            /// FullControl includes CreateNewInstance, which ReadWrite lacks, so the owner can go
            /// on creating instances of the same name while earlier ones exist.
            /// </summary>
            [SuppressMessage("Usage", "VSTHRD003:Avoid awaiting foreign Tasks")]
            private static PipeSecurity ConfigurePipeSecurity()
            {
                // Configure the security attributes; platforms without pipe ACLs (Mono) get none.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return null;
                }
                PipeSecurity pipeSecurity = new PipeSecurity();

                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    identity: "Everyone",
                    PipeAccessRights.ReadWrite,
                    AccessControlType.Allow));

                // The companion runs in the user's session; callers from other machines are refused.
                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    identity: new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
                    PipeAccessRights.FullControl,
                    AccessControlType.Deny));

                pipeSecurity.AddAccessRule(new PipeAccessRule(
                    identity: WindowsIdentity.GetCurrent().Owner,
                    PipeAccessRights.FullControl,
                    AccessControlType.Allow));

                return pipeSecurity;
            }
        }
    }
}
