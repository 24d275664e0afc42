/*
 * Keeps a SignalR connection to a message service and lets a tree of message handlers answer
 * requests that arrive over it. The constructor builds the connection with automatic reconnect and
 * subscribes to incoming MessageSendAsync calls and to lifecycle events. It also initializes the
 * handler tree on a thread-pool task to collect the application list. StartAsync connects and then
 * registers that list with the hub in the background, and the list is registered again after each
 * reconnect. Each incoming request becomes a MessageTask, tracked by invocation id while it runs.
 * The task acts as the handlers' context, offers attachment and streaming transfers over HTTP, and
 * sends the response back through the hub.
 */
using WELTERIA.Client.MessageHandlers;
using WELTERIA.Core;
using WELTERIA.Core.Net;
using WELTERIA.Core.Text;
using WELTERIA.Core.Text.Json;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace WELTERIA.Client
{
    public class MessageHubConnector : IDisposable
    {
        /// <summary>
        /// Shared by every connector instance for the uploads and downloads of the nested streaming
        /// classes.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        private readonly ILog _log;
        private readonly string _messageServiceBaseUrl;
        private readonly IMessageHandler _rootMessageHandler;
        private readonly IAccessControl _accessControl;

        /// <summary>
        /// Holds the running MessageTasks keyed by invocation id. An entry is added when processing
        /// starts and removed once sending the response has finished or failed.
        /// </summary>
        private readonly ConcurrentDictionary<string, MessageTask> _activeTaskLut = new ConcurrentDictionary<string, MessageTask>();

        private readonly HubConnection _connection;

        /// <summary>
        /// Completed by the Closed handler, with a result on a clean close or an exception
        /// otherwise, or canceled by Dispose or a caller's token. The shown code never replaces it,
        /// so once it has finished, later waits finish at once with the same outcome.
        /// </summary>
        private TaskCompletionSource<bool> _connectionClosedTcs = new TaskCompletionSource<bool>();
        /// <summary>
        /// Started in the constructor so handler initialization overlaps connecting. Each
        /// registration awaits it, so an exception from Init resurfaces and is logged on every
        /// registration attempt.
        /// </summary>
        private Task<MessageHandlerInfoCollector> _taskToGetMessageHandlerInfoCollector;

        public string ConnectionId => _connection.ConnectionId;

        /// <summary>
        /// These events are raised from the connection's lifecycle callbacks, and the tasks
        /// returned by subscribers are not awaited.
        /// </summary>
        public event Func<Exception, Task> ConnectionReconnecting;
        public event Func<string, Task> ConnectionReconnected;
        public event Func<Exception, Task> ConnectionClosed;
        /// <summary>
        /// Raised just before MessageHubConnectionBrokenException is thrown. Dispose clears its
        /// subscribers.
        /// </summary>
        public event Action ConnectivityBroken;

        public MessageHubConnector(ILog log, string messageServiceBaseUrl, IMessageHandler messageHandler, IAccessControl accessControl)
        {
            _log = log.CreateSubLog<MessageHubConnector>();
            _messageServiceBaseUrl = messageServiceBaseUrl;
            _rootMessageHandler = messageHandler;
            _accessControl = accessControl;

            _connection = CreateConnectionInstance();

            // The hub calls MessageSendAsync with an invocation id and a request. The callback
            // returns at once and processing continues in the background.
            _connection.On<string, MessageRequest>("MessageSendAsync", HandleMessageSend);
            _connection.Reconnecting += async (ex) => { await HandleHubConnectionReconnectingAsync(ex); };
            _connection.Reconnected += async (connectionId) => { await HandleHubConnectionReconnectedAsync(connectionId); };
            _connection.Closed += async (ex) => { await HandleHubConnectionClosedAsync(ex); };

            _taskToGetMessageHandlerInfoCollector = Task.Run(() =>
            {
                MessageHandlerInfoCollector messageHandlerInfoCollector = new MessageHandlerInfoCollector();
                _rootMessageHandler.Init(messageHandlerInfoCollector);
                return messageHandlerInfoCollector;
            });
        }

        /// <summary>
        /// Cancels pending WaitConnectionCloseAsync calls before stopping, so the Closed callback
        /// triggered by the stop can no longer complete them with a result. The stop is waited for
        /// up to 15 seconds, and any exception is logged as a warning instead of thrown.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _log.Debug("Disposing hub connection...");

                _connectionClosedTcs.TrySetCanceled();

                _connection.StopAsync().Wait(TimeSpan.FromSeconds(15));

                ConnectivityBroken = null;

                _log.Debug("Hub connection disposed.");
            }
            catch (Exception ex)
            {
                _log.Warning(ex.ToString());
            }
        }

        /// <summary>
        /// Cancellation is rethrown without logging, and other connect failures are logged and
        /// rethrown; in both cases registration is not started. On success, registration starts but
        /// is not awaited, so the returned task can complete before the hub has the application
        /// list.
        /// </summary>
        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                _log.Debug("Starting hub connection...");
                await _connection.StartAsync(cancellationToken);
                _log.Debug("Hub connection established. (Connection Id: " + ConnectionId + ")");
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _log.Exception(ex);
                throw;
            }

            RegisterToHubAsync(cancellationToken);
        }

        /// <summary>
        /// The token's callback cancels the shared completion source itself, so cancelling one
        /// waiter's token also cancels every other caller waiting on it.
        /// </summary>
        public async Task WaitConnectionCloseAsync(CancellationToken cancellationToken)
        {
            using (cancellationToken.Register(() => _connectionClosedTcs.TrySetCanceled(cancellationToken)))
            {
                await _connectionClosedTcs.Task;
            }
        }

        public async Task<MessageResponse> ClientSendMessageAsync(MessageRequest request)
        {
            return await EnsureConnectivityAlive().InvokeAsync<MessageResponse>("ClientNodeSendMessageAsync", request);
        }

        /// <summary>
        /// The round trip uses only the local clock, while the two one-way figures compare against
        /// the hub's timestamp and hold only as far as the clocks agree. For example, sending at
        /// 10.000 s, a hub stamp of 10.030 s and a return at 10.050 s log 30 ms out, 20 ms back and
        /// a 50 ms round trip.
        /// </summary>
        public async Task<TimeSpan> PingAsync()
        {
            DateTime timestampBeg = DateTime.UtcNow;

            DateTime timestampHub = await EnsureConnectivityAlive().InvokeAsync<DateTime>("ClientNodePingAsync", timestampBeg);

            DateTime timestampEnd = DateTime.UtcNow;

            TimeSpan roundtrip = timestampEnd - timestampBeg;

            _log.Debug($"Ping to hub: {timestampHub - timestampBeg}");
            _log.Debug($"Ping from hub: {timestampEnd - timestampHub}");
            _log.Debug($"Ping roundtrip: {roundtrip}");

            return roundtrip;
        }

        /// <summary>
        /// Every outbound call goes through here. A connection that reports Connected yet has no
        /// connection id is treated as broken: ConnectivityBroken subscribers are notified and
        /// MessageHubConnectionBrokenException is thrown. In any other state the connection is
        /// returned as is.
        /// </summary>
        private HubConnection EnsureConnectivityAlive()
        {
            if (_connection.State == HubConnectionState.Connected && _connection.ConnectionId == null)
            {
                this.ConnectivityBroken?.Invoke();
                throw new MessageHubConnectionBrokenException();
            }

            return _connection;
        }

        private Task HandleHubConnectionReconnectedAsync(string connectionId)
        {
            _log.Debug("Hub connection re-established. (Connection Id: " + connectionId + ")");

            // The application list is sent again over the new connection, without waiting for the
            // result.
            RegisterToHubAsync();

            this.ConnectionReconnected?.Invoke(connectionId);

            return Task.CompletedTask;
        }

        private Task HandleHubConnectionReconnectingAsync(Exception ex)
        {
            if (ex != null)
            {
                _log.Exception("Hub is reconnecting due to", ex);
            }
            else
            {
                _log.Debug("Hub is reconnecting due to: Unknown reason");
            }

            // Subscribers receive the exception as given, which may be null.
            this.ConnectionReconnecting?.Invoke(ex);

            return Task.CompletedTask;
        }

        /// <summary>
        /// A null exception means a clean close and completes waiters with true; otherwise waiters
        /// fault with that exception. A source already canceled by Dispose or a token stays
        /// canceled, because the TrySet calls do nothing on a finished source.
        /// </summary>
        private Task HandleHubConnectionClosedAsync(Exception ex)
        {
            if (ex != null)
            {
                _log.Exception("Hub connection closed due to", ex);
                _connectionClosedTcs.TrySetException(ex);
            }
            else
            {
                _log.Debug("Hub connection successfully closed.");
                _connectionClosedTcs.TrySetResult(true);
            }

            this.ConnectionClosed?.Invoke(ex);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns a completed task without waiting for processing, so the hub callback ends before
        /// the response is sent. This catch sees failures from logging and from constructing the
        /// task; the async void processing method handles its own errors.
        /// </summary>
        private Task HandleMessageSend(string invocationId, MessageRequest request)
        {
            try
            {
                _log.Debug($"{nameof(HandleMessageSend)}({nameof(invocationId)}={invocationId}, {nameof(MessageRequest.Content)}={request.Content})");

                var messageTask = new MessageTask(this, invocationId, request);
                messageTask.ProcessMessageAsync(); // Note: Explicitly running async task
            }
            catch (Exception ex)
            {
                _log.FullException($"Unhandled exception in {nameof(HandleMessageSend)}(invocationId={invocationId})", ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds JsonValueConverter to the payload serializer options. The hub endpoint is the base
        /// URL with "/messagehub" appended exactly as written, and reconnect delays come from
        /// RetryConnectionPolicy.
        /// </summary>
        private HubConnection CreateConnectionInstance()
        {
            return new HubConnectionBuilder()
                    .AddJsonProtocol(options =>
                    {
                        options.PayloadSerializerOptions.Converters.Add(new JsonValueConverter());
                    })
                    .WithUrl(_messageServiceBaseUrl + "/messagehub", ConfigureHttpConnection)
                    .WithAutomaticReconnect(new RetryConnectionPolicy(_log))
                    .Build();
        }

        private void ConfigureHttpConnection(HttpConnectionOptions options)
        {
            // Given as a method reference, so the connection asks access control for a token
            // whenever it needs one, including on reconnect, rather than using a token fixed when
            // the connection was built.
            options.AccessTokenProvider = _accessControl.GetAccessTokenAsync;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Every failure here, including a faulted
        /// handler initialization or a canceled token, is caught and logged.
        /// </summary>
        private async void RegisterToHubAsync(CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                _log.Info("Register node info to hub...");
                var messageHandlerInfoCollector = await _taskToGetMessageHandlerInfoCollector;

                ClientNodeInfo registerInfo = new ClientNodeInfo()
                {
                    ApplicationList = messageHandlerInfoCollector.GetApplicationList(),
                };

                await _connection.InvokeAsync("ClientNodeRegisterAsync", registerInfo, cancellationToken);
                _log.Info("Node info registered: " + registerInfo.JsonSerializeToString());
            }
            catch (Exception ex)
            {
                _log.Exception(ex);
            }
        }

        /// <summary>
        /// Per-request context handed to the root handler. Response, Attachment and StreamIO are
        /// created lazily on first use. A handler that never sets Response therefore still sends an
        /// empty MessageResponse, and attachment headers are filled only when Attachment was
        /// accessed.
        /// </summary>
        private class MessageTask : IMessageContext
        {
            private readonly MessageHubConnector _hub;
            private readonly ILog _log;

            public MessageTask(MessageHubConnector hub, string invocationId, MessageRequest request)
            {
                _hub = hub;
                _log = hub._log.CreateSubLog(invocationId);

                InvocationId = invocationId;
                Request = request;
            }

            public string InvocationId { get; }
            public MessageRequest Request { get; }

            public MessageResponse Response
            {
                get => _response ??= new MessageResponse();
                set => _response = value;
            }

            public IMessageAttachment Attachment => _attachment ??= new MessageAttachment(this);

            public IStreamIO StreamIO => _streamOperation ??= new StreamOperation(_log, _hub, InvocationId);

            private MessageResponse _response = null;
            private MessageAttachment _attachment = null;
            private StreamOperation _streamOperation = null;

            /// <summary>
            /// A duplicate invocation id already in the table is logged and gets no response.
            /// Otherwise a handler exception is sent as an error response built from the exception
            /// instead of the normal response. Failures while sending either response are logged,
            /// and the finally block removes the table entry for this invocation id.
            /// </summary>
            public async void ProcessMessageAsync()
            {
                try
                {
                    if (!_hub._activeTaskLut.TryAdd(InvocationId, this))
                    {
                        _log.Error("Messsage (" + InvocationId + ") failed to add to task queue.");
                        return;
                    }

                    try
                    {
                        _log.Debug("Processing message...");

                        await _hub._rootMessageHandler.ProcessMessageAsync(this);

                        // Outgoing attachment ids reach the response headers only here, after the
                        // handler finishes, because SendAttachmentAsync just records them.
                        _attachment?.FillResponseAttachmentInfo(this.Response);
                    }
                    catch (Exception ex)
                    {
                        _log.FullException($"Response exception to hub", ex);
                        var ackContent = await _hub.EnsureConnectivityAlive().InvokeAsync<string>("ClientNodeResponseAsync", InvocationId, Request.ResponseWith(ex));

                        _log.Debug("Hub acknowdedgement: " + ackContent);
                        return;
                    }

                    _log.Debug($"Response to hub: {Response.Content}");
                    var ackResponse = await _hub.EnsureConnectivityAlive().InvokeAsync<string>("ClientNodeResponseAsync", InvocationId, this.Response);
                    _log.Debug("Hub acknowdedgement: " + ackResponse);
                }
                catch (Exception ex)
                {
                    _log.Exception($"Error sending response", ex);
                }
                finally
                {
                    MessageTask removedTask;
                    _hub._activeTaskLut.TryRemove(InvocationId, out removedTask);
                }
            }

            /// <summary>
            /// Asks the hub to extend the timeout for this invocation without the caller waiting.
            /// Errors are logged and never thrown to the caller.
            /// </summary>
            public async void RequestTimeoutExtensionAsync()
            {
                try
                {
                    _log.Debug("Request hub timeout extension...");
                    string ackContent = await _hub.EnsureConnectivityAlive().InvokeAsync<string>("ClientNodeExtendMessageTimeoutAsync", InvocationId);
                    _log.Debug("Hub acknowdedgement: " + ackContent);
                }
                catch (Exception ex)
                {
                    _log.Error(ex.ToString());
                }
            }

            /// <summary>
            /// Each transfer needs a streaming id from the hub. The Init methods request a new id
            /// for this invocation, while the Bind methods use an existing one. Both build the URL
            /// as the base URL plus "/api/Streaming/" plus the id, and the returned object starts
            /// its transfer inside its constructor.
            /// </summary>
            private class StreamOperation : IStreamIO
            {
                private readonly ILog _log;
                private readonly string _invocationId;
                private readonly MessageHubConnector _hub;

                public StreamOperation(ILog log, MessageHubConnector hub, string invocationId)
                {
                    _log = log.CreateSubLog<StreamOperation>();
                    _invocationId = invocationId;
                    _hub = hub;
                }

                public async Task<IStreamUpload> InitUploadAsync(Stream uploadStream, bool autoCloseStream, CancellationToken cancellationToken = default(CancellationToken))
                {
                    var streamingId = await CreateStreamingSessionAsync();
                    return BindUploadStream(streamingId, uploadStream, autoCloseStream, cancellationToken);
                }

                public IStreamUpload BindUploadStream(string streamingId, Stream uploadStream, bool autoCloseStream, CancellationToken cancellationToken = default(CancellationToken))
                {
                    var uploadUri = _hub._messageServiceBaseUrl + "/api/Streaming/" + streamingId;
                    return new StreamUploadTask(streamingId, uploadUri, uploadStream, autoCloseStream, cancellationToken);
                }

                public async Task<IStreamDownload> InitDownloadAsync(CancellationToken cancellationToken = default(CancellationToken))
                {
                    var streamingId = await CreateStreamingSessionAsync();
                    return BindDownloadStream(streamingId, cancellationToken);
                }

                public IStreamDownload BindDownloadStream(string streamingId, CancellationToken cancellationToken = default(CancellationToken))
                {
                    var downloadUri = _hub._messageServiceBaseUrl + "/api/Streaming/" + streamingId;
                    return new StreamDownloadTask(streamingId, downloadUri, cancellationToken);
                }

                /// <summary>
                /// Failures are logged and rethrown, so the Init methods fail without starting a
                /// transfer.
                /// </summary>
                private async Task<string> CreateStreamingSessionAsync()
                {
                    try
                    {
                        _log.Debug("Request hub create streaming session...");
                        string streamingId = await _hub.EnsureConnectivityAlive().InvokeAsync<string>("ClientNodeCreateStreamingSessionAsync", _invocationId);
                        _log.Debug("StreamingId: " + streamingId);
                        return streamingId;
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex.ToString());
                        throw;
                    }
                }

                /// <summary>
                /// The constructor starts UploadTask, so the PUT is already under way when the
                /// object is returned. Callers see completion or failure through UploadTask.
                /// </summary>
                private class StreamUploadTask : IStreamUpload
                {
                    public string StreamingId { get; }

                    public Task UploadTask { get; }

                    public StreamUploadTask(string streamingId, string uploadUri, Stream uploadStream, bool autoCloseStream, CancellationToken cancellationToken)
                    {
                        this.StreamingId = streamingId;
                        this.UploadTask = UploadAsync(uploadUri, uploadStream, autoCloseStream, cancellationToken);
                    }

                    private async Task UploadAsync(string uploadUri, Stream uploadStream, bool autoCloseStream, CancellationToken cancellationToken)
                    {
                        try
                        {
                            StreamContent requestContent = new StreamContent(uploadStream);
                            // A using on null is allowed and does nothing, so the request content
                            // is disposed only when the stream is to be closed. Otherwise the
                            // caller's stream stays open.
                            using (autoCloseStream ? requestContent : null)
                            {
                                using (var response = await _httpClient.SendAsync(HttpMethod.Put, uploadUri, requestContent, cancellationToken))
                                {
                                    response.EnsureSuccessResponse();
                                }
                            }
                        }
                        finally
                        {
                            // Closes the source stream even when the request or the response check
                            // throws.
                            if (autoCloseStream)
                            {
                                uploadStream.Close();
                            }
                        }
                    }
                }

                private class StreamDownloadTask : IStreamDownload
                {
                    public string StreamingId { get; }

                    public Task<Stream> DownloadTask { get; }

                    public StreamDownloadTask(string streamingId, string downloadUri, CancellationToken cancellationToken)
                    {
                        this.StreamingId = streamingId;
                        this.DownloadTask = DownloadAsync(downloadUri, cancellationToken);
                    }

                    private async Task<Stream> DownloadAsync(string downloadUri, CancellationToken cancellationToken)
                    {
                        var response = await _httpClient.SendAsync(HttpMethod.Get, downloadUri, cancellationToken);
                        return await response.EnsureSuccessResponse().CreateFromResponseAsync();
                    }
                }
            }

            /// <summary>
            /// Incoming attachment descriptions are read from the request headers once, when
            /// Attachment is first accessed. Outgoing ones accumulate until
            /// FillResponseAttachmentInfo copies them into the response.
            /// </summary>
            private class MessageAttachment : IMessageAttachment
            {
                private readonly IMessageContext _context;
                private readonly List<AttachmentInfo> _incomingAttachments;
                private readonly List<AttachmentInfo> _outgoingAttachments = new List<AttachmentInfo>();

                public MessageAttachment(IMessageContext context)
                {
                    _context = context;
                    _incomingAttachments = _context.Request.Headers.GetAttachments();
                }

                public int IncomingAttachmentCount => _incomingAttachments.Count;

                public AttachmentInfo GetIncomingAttachmentInfo(int index)
                {
                    // An index outside 0 to IncomingAttachmentCount minus 1 throws
                    // ArgumentOutOfRangeException from the list indexer.
                    return _incomingAttachments[index];
                }

                /// <summary>
                /// Not async, because C# does not allow out parameters on async methods, so the
                /// download task is returned directly. The attachment's stored streaming id is
                /// reused, so no new session is requested.
                /// </summary>
                public Task<Stream> ReadAttachmentAsync(int index, out AttachmentInfo attachmentInfo, CancellationToken cancellationToken)
                {
                    attachmentInfo = GetIncomingAttachmentInfo(index);
                    IStreamDownload download = _context.StreamIO.BindDownloadStream(attachmentInfo.StreamingId);
                    return download.DownloadTask;
                }

                /// <summary>
                /// Waits for the session and the start of the upload but not for UploadTask, so the
                /// transfer may still be running when the attachment is recorded and the response
                /// is sent. The upload closes the stream when it ends.
                /// </summary>
                public async Task SendAttachmentAsync(Stream uploadStream, AttachmentInfo attachmentInfo, CancellationToken cancellationToken)
                {
                    var streaming = await _context.StreamIO.InitUploadAsync(uploadStream, autoCloseStream: true, cancellationToken);
                    attachmentInfo.StreamingId = streaming.StreamingId;
                    _outgoingAttachments.Add(attachmentInfo);
                }

                public void FillResponseAttachmentInfo(MessageResponse response)
                {
                    // With no outgoing attachments, the response headers are left untouched.
                    if (_outgoingAttachments.Count > 0)
                    {
                        response.Headers.SetAttachments(_outgoingAttachments);
                    }
                }
            }
        }

        /// <summary>
        /// Receives RegisterApplication calls during the handler tree's Init. Dictionary.Add throws
        /// ArgumentException when a second application uses an AppId already registered (compared
        /// case-sensitively), which faults the initialization task.
        /// </summary>
        private class MessageHandlerInfoCollector : IMessageHandlerRegistrar
        {
            private Dictionary<string, ClientAppInfo> _appInfoLut = new Dictionary<string, ClientAppInfo>();

            public List<ClientAppInfo> GetApplicationList()
            {
                return _appInfoLut.Values.ToList();
            }

            public void RegisterApplication(ClientAppInfo appInfo)
            {
                _appInfoLut.Add(appInfo.AppId, appInfo);
            }
        }

        /// <summary>
        /// Decides the wait before each automatic reconnect attempt. Returning null ends the
        /// reconnect loop, after which the client raises Closed.
        /// </summary>
        private class RetryConnectionPolicy : IRetryPolicy
        {
            private const int MaxRetries = 100;

            private readonly ILog _log;

            public RetryConnectionPolicy(ILog log)
            {
                _log = log;
            }

            public TimeSpan? NextRetryDelay(RetryContext retryContext)
            {
                if (retryContext.RetryReason != null)
                {
                    _log.Exception($"Hub connection dropped", retryContext.RetryReason);

                    if (retryContext.RetryReason is System.Net.Http.HttpRequestException httpEx)
                    {
                        // When the exception message contains "401", retrying stops at once
                        // whatever the retry count, and the connection closes.
                        if (httpEx.Message.Contains("401"))
                        {
                            _log.Debug("Abort connection retry loop to perform re-authentication flow.");
                            return null;
                        }
                    }
                }
                else
                {
                    _log.Debug($"Hub connection dropped without reason.");
                }

                if (retryContext.PreviousRetryCount < MaxRetries)
                {
                    // The delay starts at 3 s and grows by 2 s per previous attempt, capped at 15
                    // s: counts 0, 1 and 2 give 3, 5 and 7 s, and 6 or more give 15 s. After 100
                    // attempts (counts 0 to 99), null ends retrying.
                    TimeSpan nextRetryTimeSpan = TimeSpan.FromSeconds(3 + Math.Min(retryContext.PreviousRetryCount, 6) * 2);
                    _log.Debug($"Attempt ({retryContext.PreviousRetryCount + 1} of {MaxRetries}) to reconnect in {nextRetryTimeSpan}");
                    return nextRetryTimeSpan;
                }
                else
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Thrown by EnsureConnectivityAlive. It derives from InvalidOperationException, so catches of
    /// that type also catch it.
    /// </summary>
    public class MessageHubConnectionBrokenException : InvalidOperationException
    {
        public MessageHubConnectionBrokenException()
            : base("Message hub connection is broken.")
        {
        }
    }
}
