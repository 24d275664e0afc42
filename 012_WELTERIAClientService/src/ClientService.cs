/*
 * Runs a background client that signs in to an auth service, keeps a message-hub connection alive,
 * and exposes its status and controls over a local named pipe. Start reads configuration, sets up
 * console and file logging, prunes old log files and launches RunAsync without awaiting it; Stop
 * cancels that task and waits a bounded time for it. RunAsync builds long-lived shared parts
 * (message handlers, a registry-backed key store, the pipe host, extension modules and a network
 * watcher) and then loops, creating a new WelteriaService on each pass. WelteriaServiceProxy gives
 * the pipe and the modules a fixed target while those instances come and go. Stop, suspend and
 * reset reach the loop as cancellations of token sources held in fields.
 */
using WELTERIA.Client;
using WELTERIA.Core;
using WELTERIA.Core.Configuration;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace WELTERIA.ClientService
{
    /// <summary>
    /// Exposes Start and Stop for the host, plus SuspendWelteriaConnection and
    /// ResetWelteriaConnection, which act on whichever WelteriaService the RunAsync loop is
    /// currently running.
    /// </summary>
    class ClientService
    {
        // -----------------------------------------------------------------------------------------
        // Fields.
        //
        private readonly WELTERIA.Core.Log _log = new Core.Log();

        /// <summary>
        /// Created in Start and cancelled once in Stop; cancelling it ends the whole RunAsync loop
        /// rather than a single WelteriaService pass.
        /// </summary>
        private System.Threading.CancellationTokenSource      _serviceRunCancellationSource = null;
        /// <summary>
        /// Replaced on each loop pass and set to null by SuspendWelteriaConnection and the pass's
        /// finally block, so it is null between a suspend and the next pass.
        /// </summary>
        private System.Threading.CancellationTokenSource      _welteriaSuspendCancellationSource = null;
        /// <summary>
        /// Also replaced on each pass; cancelling it either restarts the running WelteriaService or
        /// ends a suspension wait.
        /// </summary>
        private System.Threading.CancellationTokenSource      _welteriaResetCancellationSource   = null;
        /// <summary>
        /// Holds the RunAsync task of the current WelteriaService, so SuspendWelteriaConnection can
        /// wait for that instance to finish.
        /// </summary>
        private System.Threading.Tasks.Task                   _welteriaServiceRunTask            = null;
        /// <summary>
        /// The task returned by RunAsync, awaited only by Stop with a time limit.
        /// </summary>
        private System.Threading.Tasks.Task                   _serviceRunTask               = null;

        // -----------------------------------------------------------------------------------------
        // Constants and constant-replacement.
        //

        private const string DefaultMessageServiceBaseUrl = "https://iamseed.example/welteria";
        /// <summary>
        /// Both base URLs fall back to the same value when the configuration gives no override.
        /// </summary>
        private const string DefaultAuthServiceBaseUrl    = "https://iamseed.example/welteria";

        /// <summary>
        /// Stop waits at most this many seconds for RunAsync and then returns even if the loop is
        /// still running.
        /// </summary>
        private const int ServiceStoppingWaitSeconds = 15;
        /// <summary>
        /// Log files dated strictly before today minus this many days are deleted at startup.
        /// </summary>
        private const int LogFilesKeepDays           = 30;

        // -----------------------------------------------------------------------------------------
        // Public members.
        //
        public void Start(string[] args)
        {
            // Setup logging.
            //
            // We have to read parts of the configuration early to initialize the logging.
            var appConfig = Core.Configuration.AppConfig.CreateBuilder()
                .MergeWith(new Core.Configuration.EnvironmentVariablesConfigReader().Read())
                .MergeWith(new Core.Configuration.NameValueCollectionConfigReader(System.Configuration.ConfigurationManager.AppSettings).Read())
                .MergeWith(new Core.Configuration.ProgramArgumentsConfigReader(args).Read())
                .Build();

            // Include console output, if requested.
            if (appConfig.TryGetValue("WELTERIA.ClientService.RunInConsole", out var runInConsole) && runInConsole.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                // The console logger is added before the file logger, so early messages such as
                // this one go only to the console.
                _log.AddLogger(new Core.Loggers.ConsoleLogger());
                _log.Debug("Console attached.");
            }

            // Set our default base path.
            var defaultBasePath = appConfig.GetDefaultBasePathOrDefault(Environment.CurrentDirectory);
            // Any failure to create or switch to the base path is swallowed, and the process keeps
            // its previous current directory; the path is still used below to root a relative log
            // path.
            try
            {
                System.IO.Directory.CreateDirectory(defaultBasePath);
                System.Environment.CurrentDirectory = defaultBasePath;
            }
            catch { }

            // Setup logging.
            var logFileTypes = appConfig.GetLogFileTypesOrDefault("NFO+WRN+ERR");
            // The file name holds a date format placeholder, so the default name matches the fixed
            // pattern that DeleteLogFileOlderThan prunes.
            var logFilePath  = appConfig.GetLogFilepathOrDefault("WELTERIA.ClientService.Log-{0:yyyyMMdd}.txt");
            if (!System.IO.Path.IsPathRooted(logFilePath))
            {
                // A relative log path is combined with the configured base path, not the process
                // current directory, so the location stays the same even when changing directory
                // failed above.
                logFilePath = System.IO.Path.Combine(defaultBasePath, logFilePath);
            }
            // Pruning happens before the file logger is added, so it only looks at files already
            // in the log folder.
            DeleteLogFileOlderThan(System.IO.Path.GetDirectoryName(logFilePath), ClientService.LogFilesKeepDays);
            // The factory gets a single string made of the path, a '>' and the log type list, for
            // example the default type list "NFO+WRN+ERR".
            _log.AddLogger(new Core.Loggers.FileLogger.Factory().Create(logFilePath + ">" + logFileTypes));

            _log.Info("Service starting...");
            _log.Debug("Default Base Path: " + defaultBasePath);

            // Must be assigned before RunAsync starts, because Stop uses a null value here to mean
            // that nothing is running.
            _serviceRunCancellationSource = new ();
            // Not awaited: Start returns as soon as RunAsync reaches its first await, and later
            // failures are only logged inside RunAsync.
            _serviceRunTask = this.RunAsync(appConfig, defaultBasePath, _serviceRunCancellationSource.Token);
        }

        /// <summary>
        /// Can be called more than once, because the first call swaps the source to null and later
        /// calls skip the cancel and the wait.
        /// </summary>
        public void Stop()
        {
            _log.Info("Service stopping...");
            var runCancellationSource = _serviceRunCancellationSource;
            _serviceRunCancellationSource = null;
            if (runCancellationSource != null)
            {
                runCancellationSource.Cancel();
                // RunAsync catches every exception itself, so this Wait only blocks for up to the
                // stop timeout and does not rethrow.
                _serviceRunTask.Wait(TimeSpan.FromSeconds(ClientService.ServiceStoppingWaitSeconds));
            }
        }

        /// <summary>
        /// Returns after the running WelteriaService ends or after waitTimeout, whichever comes
        /// first; the boolean result of Wait is ignored.
        /// </summary>
        public void SuspendWelteriaConnection(TimeSpan waitTimeout)
        {
            _log.Info("Suspending WELTERIA connection...");
            // Cancelling the suspend source makes RunAsync wait for a reset signal before it
            // starts a new WelteriaService.
            _welteriaSuspendCancellationSource?.Cancel();
            // Clearing the field makes a second suspend before the next pass a no-op.
            _welteriaSuspendCancellationSource = null;
            // Wait for the service to stop.
            _welteriaServiceRunTask?.ContinueWith(_ => { }).Wait(waitTimeout);
        }

        public void ResetWelteriaConnection()
        {
            _log.Info("Resetting WELTERIA connection...");
            // Does nothing when no pass has created a reset source yet; while a service runs it
            // restarts it, and while suspended it ends the suspension.
            _welteriaResetCancellationSource?.Cancel();
        }

        // -----------------------------------------------------------------------------------------
        // Private members.
        //
        private void DeleteLogFileOlderThan(string? folderPath, int numberOfDays)
        {
            // A missing or null folder is skipped silently, for example on first start before
            // anything has been logged.
            if (folderPath != null && System.IO.Directory.Exists(folderPath))
            {
                // Taking .Date gives midnight, so with 30 days a file dated exactly 30 days ago is
                // kept and one dated 31 days ago is deleted.
                var keepBoundaryLogDate = DateTime.Now.Subtract(TimeSpan.FromDays(numberOfDays)).Date;
                // Only files named with the default pattern are considered, even when the
                // configured log path uses another name.
                foreach (var logFilePath in System.IO.Directory.EnumerateFiles(folderPath, "WELTERIA.ClientService.Log-????????.txt"))
                {
                    // Each file is handled on its own, so a name that does not parse as a date, or
                    // a file that cannot be deleted, is skipped without stopping the loop.
                    try
                    {
                        // The name ends in "yyyyMMdd.txt", twelve characters, so ^12..^8 takes the
                        // year, ^8..^6 the month and ^6..^4 the day.
                        var logFileDate = new DateTime(
                            year  : Convert.ToInt32(logFilePath[^12..^8]),
                            month : Convert.ToInt32(logFilePath[^8..^6]),
                            day   : Convert.ToInt32(logFilePath[^6..^4]));
                        if (logFileDate < keepBoundaryLogDate)
                        {
                            File.Delete(logFilePath);
                        }
                    }
                    catch { }
                }
            }
        }

        // Main service run loop.
        private async Task RunAsync(Core.Configuration.AppConfig config, string defaultBasePath, CancellationToken serviceRunCancellationToken)
        {
            try
            {
                // Determine the client ID.
                if (!config.TryGetExpandedValue("WELTERIA.ClientId", out var clientId))
                {
                    // When no WELTERIA.ClientId is configured, the ID is built from the host name and
                    // the current user name.
                    clientId = System.Net.Dns.GetHostName();
                    // The leading dot is added before the length check, so an empty domain gives
                    // "." with length 1 and is not appended.
                    var domainName = "." + System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
                    // The domain suffix is appended only when there is a domain and the host name does not already end with it.
                    if (domainName.Length > 1 && !clientId.EndsWith(domainName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Worked example: host "pc1", domain "lan" and user "svc" give
                        // "pc1.lan-svc"; if the host name is already "pc1.lan" the suffix is not
                        // added a second time.
                        clientId += domainName;
                    }
                    clientId = clientId + "-" + Environment.UserName;
                }
                _log.Info("Client ID: " + clientId);

                var authServiceBaseUrl = config.GetExpandedValueOrDefault("WELTERIA.AuthServiceBaseUrl", ClientService.DefaultAuthServiceBaseUrl);
                _log.Info("Auth Service Base URL: " + authServiceBaseUrl);
                var messageServiceBaseUrl = config.GetExpandedValueOrDefault("WELTERIA.MessageServiceBaseUrl", ClientService.DefaultMessageServiceBaseUrl);
                _log.Info("Message Service Base URL: " + messageServiceBaseUrl);

                _log.Info("Initialise ClientNode...");
                // The handler chain and the key store live for the whole run and are shared by
                // every WelteriaService created in the loop below; both are disposed when RunAsync
                // leaves this scope.
                using var messageHandler          = CreateMessageHandler(_log, config, defaultBasePath);
                using var persistentKeyValueStore = new RegistryPersistentKeyValueStore(_log, Registry.LocalMachine, "SOFTWARE\\Northwind Labs\\WELTERIA.ClientService");

                // Built once from the final client ID and the registry store, and passed to every
                // WelteriaService instance.
                var clientEnvironmentInfoProvider = new ClientEnvironmentInfoProvider(clientId, persistentKeyValueStore);
                // Created before the pipe host and the modules so that they can all be bound to it
                // before any WelteriaService exists.
                var welteriaServiceProxy               = new WelteriaServiceProxy();

                // Local pipe host for the desktop companion.
                var pipeHost = new Client.Win32.IO.Pipes.PipeHost(_log, "WELTERIAServicePipe");
                // A newly connected companion gets the current status at once, and later changes
                // reach it through the broadcast wired on each WelteriaService.
                pipeHost.OnClientConnected += pipeChannel => pipeChannel.SendMessageAsync("ServiceStatus", welteriaServiceProxy.Status);
                // Connecting through the pipe passes an invoker that forwards sign-in URLs to this
                // pipe client, unlike the initial Connect(null) in the loop.
                pipeHost.OnMessage("ConnectWelteria", pipeChannel => welteriaServiceProxy.Connect(new PipeClientUrlLinkInvoker(pipeChannel)));
                // A disconnect request cancels the active connection, and WelteriaService.RunAsync
                // then revokes the stored auth key.
                pipeHost.OnMessage("DisconnectWelteria", pipeChannel => welteriaServiceProxy.Disconnect());

                // Extension modules.
                new Ext.EInvoice.Attache.AttacheEInvoice.ModuleBuilder(_log).BuildModule(welteriaServiceProxy, pipeHost);
                // Every module is given the proxy rather than a WelteriaService, so its hooks keep
                // working across restarts.
                new Ext.TenantConfig.TenantConfigUtil.ModuleBuilder(_log).BuildModule(welteriaServiceProxy, pipeHost);
                new Ext.Workspace.WorkspaceUtil.ModuleBuilder(_log).BuildModule(welteriaServiceProxy, pipeHost);

                // The pipe host has its own token, separate from the stop token, so stopping the
                // service does not close the pipe until the loop below has exited.
                using var pipeHostCancellationSource = new CancellationTokenSource();
                // Disposed when RunAsync leaves this scope, which detaches it from network change
                // notifications.
                using var serviceWatcher             = new ServiceWatcher(_log, welteriaServiceProxy);

                // Started without awaiting; the task is awaited only in the finally block below.
                var pipeChannelTask = pipeHost.RunAsync(pipeHostCancellationSource.Token);
                _log.Info("Service started.");
                try
                {
                    // Left only by the break on service stop or by an exception other than
                    // OperationCanceledException, which goes to the outer catch.
                    while (true)
                    {
                        // Fresh reset and suspend sources are created on each pass, so a Cancel
                        // from ResetWelteriaConnection or SuspendWelteriaConnection affects only the
                        // WelteriaService currently running.
                        using (_welteriaResetCancellationSource = new CancellationTokenSource())
                        using (_welteriaSuspendCancellationSource = new CancellationTokenSource())
                        using (var linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(serviceRunCancellationToken, _welteriaResetCancellationSource.Token, _welteriaSuspendCancellationSource.Token))
                        {
                            // The tokens are copied to locals because the finally block clears the
                            // fields, while the catch still has to test them.
                            var welteriaResetCancellationToken   = _welteriaResetCancellationSource.Token;
                            var welteriaSuspendCancellationToken = _welteriaSuspendCancellationSource.Token;
                            try
                            {
                                // Only the WelteriaService is rebuilt on each pass; the URLs, the
                                // key store, the environment provider and the message handler are
                                // reused.
                                var welteriaService = new WelteriaService(_log, authServiceBaseUrl, messageServiceBaseUrl, persistentKeyValueStore, clientEnvironmentInfoProvider, messageHandler);
                                welteriaService.StatusChanged      += status => pipeHost.BroadcastMessageAsync("ServiceStatus", status);
                                // When the hub reports broken connectivity, the whole WelteriaService
                                // instance is torn down and rebuilt through the reset path.
                                welteriaService.ConnectivityBroken += this.ResetWelteriaConnection;
                                // The proxy is switched before the run starts, so pipe commands
                                // and modules reach the new instance straight away.
                                welteriaServiceProxy.SetActiveInstance(welteriaService);

                                // RunAsync runs synchronously until its first wait and creates a
                                // fresh start signal on the way, so Connect must come after this
                                // call or its signal would be replaced and lost.
                                _welteriaServiceRunTask = welteriaService.RunAsync(linkedCancellationSource.Token);
                                // Requests the first connection with no URL invoker, so a sign-in
                                // started from here cannot open links through the companion.
                                welteriaService.Connect(null);
                                await _welteriaServiceRunTask;
                            }
                            catch (OperationCanceledException ex)
                            {
                                // Stop is checked first, so if stop and reset are both signalled
                                // the loop ends rather than restarting.
                                if (serviceRunCancellationToken.IsCancellationRequested)
                                {
                                    _log.Debug("WELTERIA service ended due to service being stopped.");
                                    break;
                                }
                                // A reset usually comes from ResetWelteriaConnection, including
                                // through the ConnectivityBroken handler wired above.
                                if (welteriaResetCancellationToken.IsCancellationRequested)
                                {
                                    _log.Debug("WELTERIA service restarting due to a reset signal.");
                                    continue;
                                }
                                if (welteriaSuspendCancellationToken.IsCancellationRequested)
                                {
                                    _log.Debug("WELTERIA service suspended. Waiting for reset signal...");
                                    // While suspended, only a reset signal resumes the loop.
                                    // ResetWelteriaConnection cancels the same reset source this wait
                                    // is watching.
                                    await Core.Threading.AsyncExtension.WaitForCancelledSignalAsync(welteriaResetCancellationToken);
                                    _log.Debug("Reset signal received. Restarting WELTERIA service...");
                                    continue;
                                }
                                // Falls through after logging, so the loop starts a new pass with
                                // a new WelteriaService.
                                _log.FullException("WELTERIA service was cancelled unexpectedly", ex);
                                _log.Debug("Restarting WELTERIA service...");
                            }
                            finally
                            {
                                // This runs only after the catch finishes, including any
                                // suspension wait, so a reset issued while suspended still finds
                                // the source it has to cancel.
                                _welteriaSuspendCancellationSource = null;
                                _welteriaResetCancellationSource   = null;
                            }
                        }
                    }
                }
                finally
                {
                    // The pipe host is stopped only after the WELTERIA loop has ended, so the companion
                    // keeps receiving status broadcasts until then.
                    _log.Debug("Cancelling pipe channel host.");
                    // Cancelling and then awaiting the pipe task lets the host finish before the
                    // shared objects declared above are disposed.
                    pipeHostCancellationSource.Cancel();
                    _log.Debug("Waiting for pipe channel host to end...");
                    await pipeChannelTask;
                    _log.Debug("Pipe channel host ended.");
                }
            }
            catch (Exception ex)
            {
                // Any other failure ends the service for good; the loop is not restarted.
                _log.Error(ex.ToString());
            }
            finally
            {
                _log.Debug("Service stopped.");
                // The log is disposed last, so nothing in this class can be logged after RunAsync
                // ends.
                _log.Dispose();
            }
        }

        /// <summary>
        /// Builds the handler chain that answers incoming hub messages, with NullMessageHandler as
        /// the final fallback in both branches.
        /// </summary>
        private static Client.MessageHandlers.MessageHandlerNode CreateMessageHandler(Core.ILog log, Core.Configuration.AppConfig config, string defaultBasePath)
        {
            // The message handlers are loaded once and shared by every WelteriaService restart.
            var messageHandlers = new MessageHandlerLoader(defaultBasePath)
                .LoadHandlers(log, config, Client.Win32.RegistryReader.CurrentUserRegistry)
                .ToList();
            // ToList above enumerates the loader only once, so this count and the dispatcher see
            // the same handlers.
            if (messageHandlers.Count > 0)
            {
                // Messages the loaded handlers pass on reach NullMessageHandler, which answers
                // with an error response.
                return new Client.MessageHandlers.AppDispatcherMessageHandler(messageHandlers)
                {
                    Next = new NullMessageHandler()
                };
            }
            else
            {
                log.Warning("No message handler source loaded.");
                // With nothing loaded, every incoming message is answered with the
                // NullMessageHandler error.
                return new NullMessageHandler();
            }
        }

        // -----------------------------------------------------------------------------------------
        // Helper classes.
        //

        private class RegistryPersistentKeyValueStore : WELTERIA.Client.IPersistentKeyValueStore, IDisposable
        {
            // -------------------------------------------------------------------------------------
            // Constructor and destructor.
            //
            public RegistryPersistentKeyValueStore(WELTERIA.Core.ILog log, RegistryKey registryKey, string registryPath)
            {
                // Opens the key for writing, creating it when it is missing, under the key passed
                // in, which is LocalMachine in RunAsync.
                _log     = log.CreateSubLog<RegistryPersistentKeyValueStore>();
                _registryKey = registryKey.CreateSubKey(registryPath, true);
            }

            /// <summary>
            /// Also called when RunAsync leaves the scope of the store's using declaration; setting
            /// the field to null makes a second Dispose harmless.
            /// </summary>
            public void Dispose()
            {
                _registryKey?.Dispose();
                _registryKey = null;
            }

            // -------------------------------------------------------------------------------------
            // Public members.
            //

            public Task<string?> LoadValueAsync(string key)
            {
                try
                {
                    // Returns the stored value as text, or null when the value does not exist;
                    // read errors are logged and rethrown to the caller.
                    return Task.FromResult<string?>(_registryKey!.GetValue(key)?.ToString());
                }
                catch (Exception ex)
                {
                    _log.Error(ex.ToString());
                    throw;
                }
            }

            /// <summary>
            /// Store errors are only logged, never rethrown, so callers always get a completed
            /// task.
            /// </summary>
            public Task StoreValueAsync(string key, string? value)
            {
                try
                {
                    // A null value removes the entry, which is how the auth key is revoked on a
                    // user disconnect.
                    if (value != null)
                    {
                        _registryKey!.SetValue(key, value);
                    }
                    else
                    {
                        // Passing false means that deleting a value that does not exist does not
                        // throw.
                        _registryKey!.DeleteValue(key, false);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.ToString());
                }
                return Task.CompletedTask;
            }

            // -------------------------------------------------------------------------------------
            // Private members.
            //
            private readonly Core.ILog _log;
            private RegistryKey? _registryKey;
        }

        /// <summary>
        /// Forwards URLs that the sign-in needs opened to the desktop companion connected on the
        /// pipe.
        /// </summary>
        private class PipeClientUrlLinkInvoker : IUrlLinkInvoker
        {
            public PipeClientUrlLinkInvoker(Client.IO.Pipes.IPipeChannel pipeChannel)
            {
                _pipeChannel = pipeChannel;
            }

            public bool InvokeUrl(string url)
            {
                // The send is started but not awaited, and true is returned even if the message
                // never arrives.
                _pipeChannel.SendMessageAsync("StartProcess", url);
                return true;
            }

            private readonly Client.IO.Pipes.IPipeChannel _pipeChannel;
        }

        private class NullUrlLinkInvoker : IUrlLinkInvoker
        {
            /// <summary>
            /// The single shared instance; the constructor is private so no others are made.
            /// </summary>
            public static readonly NullUrlLinkInvoker Instance = new NullUrlLinkInvoker();

            private NullUrlLinkInvoker()
            {
            }

            /// <summary>
            /// Returning false tells the caller that no URL could be opened, which is what sign-in
            /// gets when no pipe client asked for the connection.
            /// </summary>
            public bool InvokeUrl(string url)
            {
                return false;
            }
        }

        /// <summary>
        /// This is a stable facade handed to the pipe and the modules. Its calls go to whichever
        /// WelteriaService was set last, and it reports Disconnected or offline while none is set.
        /// </summary>
        private class WelteriaServiceProxy : Client.IMessageService
        {
            // -------------------------------------------------------------------------------------
            // Fields.
            //
            private WelteriaService? _welteriaService;

            // -------------------------------------------------------------------------------------
            // Properties.
            //
            public ServiceStatus Status => _welteriaService?.Status ?? ServiceStatus.Disconnected;

            // -------------------------------------------------------------------------------------
            // Public members.
            //
            public void SetActiveInstance(WelteriaService welteriaService) => _welteriaService = welteriaService;

            public void Connect(IUrlLinkInvoker? urlLinkInvoker)
            {
                _welteriaService?.Connect(urlLinkInvoker);
            }

            public void Disconnect()
            {
                _welteriaService?.Disconnect();
            }

            /// <summary>
            /// Without an instance this returns a null response, whereas WelteriaService itself
            /// returns an "Offline" failure when it has no hub.
            /// </summary>
            public Task<Core.MessageResponse?> ClientSendMessageAsync(Core.MessageRequest request) => _welteriaService?.ClientSendMessageAsync(request) ?? Task.FromResult((Core.MessageResponse?) null);

            public Task<TimeSpan?> PingAsync() => _welteriaService?.PingAsync() ?? Task.FromResult<TimeSpan?>(null);
        }

        /// <summary>
        /// Runs a single connection lifecycle: it waits for a start signal, signs in, connects to
        /// the message hub, retries on network errors, and returns to waiting after a user
        /// disconnect or after the retry limit.
        /// </summary>
        private class WelteriaService : Client.IMessageService
        {
            // -------------------------------------------------------------------------------------
            // Fields.
            //
            private readonly object                 _stateLock = new ();
            /// <summary>
            /// Status changes from the run loop and from hub callbacks take _stateLock, so they do
            /// not interleave.
            /// </summary>
            private readonly Core.ILog              _log;
            private readonly string                 _baseUrlAuthService;
            private readonly string                 _baseUrlMessageService;
            private readonly Client.IPersistentKeyValueStore _persistentKeyValueStore;
            private readonly Client.IClientEnvironmentInfoProvider _clientEnvironmentInfoProvider;
            private readonly Client.IMessageHandler _messageHandler;

            /// <summary>
            /// Set only after the hub has started and cleared before it is disposed, so sends and
            /// pings only reach a started hub.
            /// </summary>
            private MessageHubConnector?                  _messageHub                    = null;
            /// <summary>
            /// Completed by Connect with an optional URL invoker and replaced each time a waiter
            /// consumes it.
            /// </summary>
            private TaskCompletionSource<IUrlLinkInvoker?> _signalStartConnectionTcs      = new TaskCompletionSource<IUrlLinkInvoker?>();
            /// <summary>
            /// Exists only while a connection attempt is active; Disconnect cancels it.
            /// </summary>
            private CancellationTokenSource?              _connectionCancellationSource  = null;
            private ServiceStatus                         _status                        = ServiceStatus.Disconnected;

            // -------------------------------------------------------------------------------------
            // Events.
            //
            public event Action<ServiceStatus>? StatusChanged;
            /// <summary>
            /// Raised when the hub reports broken connectivity; ClientService uses it to rebuild
            /// the whole instance.
            /// </summary>
            public event Action? ConnectivityBroken;

            // -------------------------------------------------------------------------------------
            // Properties.
            //
            public ServiceStatus Status
            {
                get => _status;
                private set
                {
                    // StatusChanged fires only on a real change, so setting the same status again
                    // sends no broadcast to the pipe.
                    if (_status != value)
                    {
                        _status = value;
                        _log.Debug($"Service status: {_status}");
                        this.StatusChanged?.Invoke(_status);
                    }
                }
            }

            public WelteriaService(Core.ILog log, string baseUrlAuthService, string baseUrlMessageService, Client.IPersistentKeyValueStore persistentKeyValueStore, Client.IClientEnvironmentInfoProvider clientEnvironmentInfoProvider, Client.IMessageHandler messageHandler)
            {
                _log = log.CreateSubLog<WelteriaService>();
                _baseUrlAuthService    = baseUrlAuthService;
                _baseUrlMessageService = baseUrlMessageService;
                _persistentKeyValueStore = persistentKeyValueStore;
                _clientEnvironmentInfoProvider = clientEnvironmentInfoProvider;
                _messageHandler = messageHandler;
            }

            // -------------------------------------------------------------------------------------
            // Public members.
            //
            public void Connect(Client.IUrlLinkInvoker? urlLinkInvoker = null)
            {
                // In any busy state (signing in, connecting, connected or reconnecting) the
                // request is ignored.
                if (this.Status == ServiceStatus.Disconnected || this.Status == ServiceStatus.DisconnectedPendingRetry)
                {
                    // TrySetResult keeps the first invoker if Connect is called again before the
                    // waiter consumes the signal.
                    _signalStartConnectionTcs.TrySetResult(urlLinkInvoker);
                }
            }

            public void Disconnect()
            {
                // A no-op when no connection attempt is active, because the source is null then.
                _connectionCancellationSource?.Cancel();
                _connectionCancellationSource = null;
            }

            public async Task<Core.MessageResponse?> ClientSendMessageAsync(Core.MessageRequest request)
            {
                // The hub is read once, so a concurrent clear cannot make this call use a null
                // reference.
                var sendMessageTask = _messageHub?.ClientSendMessageAsync(request);
                if (sendMessageTask == null)
                {
                    // Callers get a failure response instead of an exception while no hub is
                    // connected.
                    return request.ResponseWithFailure("Offline", "WELTERIA service is not connected.", null);
                }
                return await sendMessageTask;
            }

            public async Task<TimeSpan?> PingAsync()
            {
                // A null result means there is no connected hub to ping.
                var pingTask = _messageHub?.PingAsync();
                if (pingTask != null)
                {
                    return await pingTask;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Ends only by throwing: cancellation of the run token ends the outer loop, and other
            /// exceptions from the connection loop propagate to ClientService.
            /// </summary>
            public async Task RunAsync(CancellationToken runCancellationToken)
            {
                try
                {
                    _log.Debug("WelteriaService running...");
                    // A fresh completion source is created on every run, so a signal left over
                    // from an earlier WelteriaService cannot start this one. Cancelling the run token
                    // also cancels the pending wait through the registration below.
                    _signalStartConnectionTcs = new TaskCompletionSource<IUrlLinkInvoker?>();
                    using (runCancellationToken.Register(() => _signalStartConnectionTcs.TrySetCanceled(runCancellationToken)))
                    {
                        while (true)
                        {
                            runCancellationToken.ThrowIfCancellationRequested();
                            lock (_stateLock)
                            {
                                // Each pass of this loop starts in the Disconnected state, which
                                // is the state in which Connect accepts a start signal.
                                this.Status = ServiceStatus.Disconnected;
                            }

                            // Wait until a connection is requested.
                            var urlLinkInvoker = await WaitForStartConnectionSignalAsync();
                            // Checked again because the run token may have been cancelled while
                            // the signal was being awaited.
                            runCancellationToken.ThrowIfCancellationRequested();

                            // A fresh connection source per attempt lets Disconnect cancel this
                            // attempt without touching the run token.
                            using (_connectionCancellationSource = new CancellationTokenSource())
                            using (var linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource(runCancellationToken, _connectionCancellationSource.Token))
                            {
                                var connectionCancellationToken = _connectionCancellationSource.Token;
                                // Any cancellation, whether a user disconnect or a service stop,
                                // first moves an active connection to Disconnecting.
                                using (linkedCancellationSource.Token.Register(SetDisconnectingStatus))
                                {
                                    try
                                    {
                                        try
                                        {
                                            await ActiveConnectionLoopAsync(urlLinkInvoker, linkedCancellationSource.Token);
                                        }
                                        catch (RequireUserAuthChallengeException ex)
                                        {
                                            // A sign-in that needs user interaction ends the
                                            // attempt quietly, and the loop returns to waiting for
                                            // a new Connect.
                                            _log.Debug(ex.Message);
                                        }
                                        catch (OperationCanceledException)
                                        {
                                            // Only a user disconnect is handled here; a run-token
                                            // cancellation is rethrown so ClientService can tell
                                            // stop, reset and suspend apart.
                                            if (!connectionCancellationToken.IsCancellationRequested)
                                            {
                                                throw;
                                            }
                                            _log.Debug("User issued a disconnection command. Revoking authkey...");
                                            // Storing null deletes the saved auth key, so the next
                                            // sign-in cannot reuse it.
                                            await _persistentKeyValueStore.StoreValueAsync(AccessControl.AuthKeyStorageKey, null);
                                            _log.Debug("Authkey successfully revoked.");
                                        }
                                    }
                                    finally
                                    {
                                        _connectionCancellationSource = null;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on every exit, so observers always end up seeing Disconnected.
                    this.Status = ServiceStatus.Disconnected;
                    _log.Debug("WelteriaService stopped.");
                }
            }

            /// <summary>
            /// Returns normally only after the retry limit; cancellations and exceptions other than
            /// the two network types caught below propagate to RunAsync.
            /// </summary>
            private async Task ActiveConnectionLoopAsync(IUrlLinkInvoker? urlLinkInvoker, CancellationToken cancellationToken)
            {
                var lastConsecutiveFailCount = 0;
                while (true)
                {
                    try
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        lock (_stateLock)
                        {
                            this.Status = ServiceStatus.SigningIn;
                        }
                        _log.Info("Logging into WELTERIA platform...");
                        // A new AccessControl is made for each attempt; without a URL invoker it
                        // gets the null invoker, which refuses every URL.
                        var accessControl = new AccessControl(_log, _baseUrlAuthService, _persistentKeyValueStore, _clientEnvironmentInfoProvider, urlLinkInvoker ?? NullUrlLinkInvoker.Instance);
                        await accessControl.SigninAsync(cancellationToken);
                        _log.Info("Successfully logged into WELTERIA platform.");
                        var accessToken = await accessControl.GetAccessTokenAsync();
                        // Only whether a token exists is logged, never the token itself.
                        _log.Debug("  Access Token: " + (accessToken != null ? "***" : "(none)"));

                        cancellationToken.ThrowIfCancellationRequested();
                        lock (_stateLock)
                        {
                            this.Status = ServiceStatus.Connecting;
                        }
                        _log.Info("Connecting to WELTERIA message hub...");
                        var hub = new MessageHubConnector(_log, _baseUrlMessageService, _messageHandler, accessControl);
                        // These handlers mirror the hub's own reconnect cycle in Status without
                        // leaving this loop.
                        hub.ConnectionReconnecting += exception =>
                        {
                            lock (_stateLock)
                            {
                                this.Status = ServiceStatus.Reconnecting;
                            }
                            return Task.CompletedTask;
                        };
                        hub.ConnectionReconnected += connectionId =>
                        {
                            lock (_stateLock)
                            {
                                this.Status = ServiceStatus.Connected;
                            }
                            return Task.CompletedTask;
                        };
                        // Forwards the hub signal to this instance's event, which ClientService
                        // connects to ResetWelteriaConnection.
                        hub.ConnectivityBroken += () => this.ConnectivityBroken?.Invoke();

                        try
                        {
                            await hub.StartAsync(cancellationToken);
                            _messageHub = hub;
                            cancellationToken.ThrowIfCancellationRequested();
                            lock (_stateLock)
                            {
                                this.Status = ServiceStatus.Connected;
                            }
                            _log.Info("WELTERIA message hub connected.");
                            _log.Info("ClientNode running.");
                            // A successful connection resets the backoff, so a later drop starts
                            // again from a 3-second delay.
                            lastConsecutiveFailCount = 0;
                            // Blocks for as long as the hub stays connected; when the connection
                            // closes the loop continues to the retry delay.
                            await hub.WaitConnectionCloseAsync(cancellationToken);
                        }
                        finally
                        {
                            _messageHub = null;
                            hub.Dispose();
                        }
                    }
                    catch (System.Net.Http.HttpRequestException ex)
                    {
                        // Network errors are logged and retried; any other exception ends the
                        // loop.
                        _log.Exception("Exception occured", ex);
                    }
                    catch (System.Net.WebSockets.WebSocketException ex)
                    {
                        _log.Exception("Exception occured", ex);
                    }
                    finally
                    {
                        lock (_stateLock)
                        {
                            this.Status = ServiceStatus.Disconnected;
                        }
                    }

                    // The count is 0 on the first failure and grows by one per failure, so the
                    // loop stops on the 1441st consecutive failure, after about 84,700 seconds of
                    // delays in total (roughly 23.5 hours).
                    if (lastConsecutiveFailCount >= 1440)
                    {
                        _log.Warning($"Fail to re-establish connection after {lastConsecutiveFailCount} failed attempts. Abort retry loop.");
                        break;
                    }

                    cancellationToken.ThrowIfCancellationRequested();
                    lock (_stateLock)
                    {
                        this.Status = ServiceStatus.DisconnectedPendingRetry;
                    }

                    // The delay grows by one second per failure, capped at 60: count 0 gives 3 s,
                    // count 10 gives 13 s, and count 57 or more gives 60 s.
                    var retryIntervalSeconds = Math.Min(60, 3 + lastConsecutiveFailCount);
                    if (lastConsecutiveFailCount < 9999)
                    {
                        lastConsecutiveFailCount++;
                        _log.Debug($"Retry [{lastConsecutiveFailCount}]: Delay for {retryIntervalSeconds} seconds before next connection attempt.");
                    }
                    else
                    {
                        _log.Debug($"Retry [>{9999}]: Delay for {retryIntervalSeconds} seconds before next connection attempt.");
                    }

                    // Retry after the delay, or earlier when a connection is requested.
                    var retryDelayTask            = Task.Delay(TimeSpan.FromSeconds(retryIntervalSeconds), cancellationToken);
                    // The retry status allows Connect to complete this signal, which skips the
                    // rest of the delay.
                    var startConnectionSignalTask = WaitForStartConnectionSignalAsync();
                    // WhenAny does not throw when the delay is cancelled; the cancellation check
                    // at the top of the loop handles that.
                    await Task.WhenAny(retryDelayTask, startConnectionSignalTask);
                    if (startConnectionSignalTask.Status == TaskStatus.RanToCompletion)
                    {
                        urlLinkInvoker = startConnectionSignalTask.Result;
                    }
                    else
                    {
                        // When the delay ends first, the next attempt runs without a URL invoker,
                        // even if the previous one had one.
                        urlLinkInvoker = null;
                    }
                }
            }

            private async Task<IUrlLinkInvoker?> WaitForStartConnectionSignalAsync()
            {
                var urlLinkInvoker = await _signalStartConnectionTcs.Task;
                // Replacing the completed source means the next wait needs a new Connect call.
                _signalStartConnectionTcs = new();
                return urlLinkInvoker;
            }

            private void SetDisconnectingStatus()
            {
                lock (_stateLock)
                {
                    // The idle states are left as they are, so cancelling while waiting to retry
                    // does not report Disconnecting.
                    if (Status != ServiceStatus.Disconnecting && Status != ServiceStatus.Disconnected && Status != ServiceStatus.DisconnectedPendingRetry)
                    {
                        this.Status = ServiceStatus.Disconnecting;
                    }
                }
            }}

        private class NullMessageHandler : Client.MessageHandlers.MessageHandlerNode
        {
            public override Task ProcessMessageAsync(Client.IMessageContext context)
            {
                // Every message that reaches this handler gets an error response naming it,
                // instead of being left without a response.
                context.Response = context.Request.ResponseWithError("NullMessageHandler");

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Pings the service shortly after a network address change to check that the connection
        /// still works.
        /// </summary>
        private class ServiceWatcher : IDisposable
        {
            // -------------------------------------------------------------------------------------
            // Fields.
            //
            private readonly Core.ILog        _log;
            private IMessageService?          _messageService;
            /// <summary>
            /// Points to the most recent ping's source, so a new network change can cancel a ping
            /// that is still waiting.
            /// </summary>
            private SafeCancellationSource    _pingCancellationSource = new SafeCancellationSource();

            // -------------------------------------------------------------------------------------
            // Constructor and destructor.
            //
            public ServiceWatcher(Core.ILog log, IMessageService? messageService)
            {
                _log = log.CreateSubLog<ServiceWatcher>();
                _messageService = messageService;

                // NetworkChange is a static event, so this subscription lasts until Dispose
                // removes it.
                System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;
            }

            public void Dispose()
            {
                _pingCancellationSource.Cancel();
                // Clearing _messageService after unsubscribing makes a second Dispose skip the
                // unsubscribe.
                if (_messageService != null)
                {
                    System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged -= NetworkChange_NetworkAddressChanged;
                    _messageService = null;
                }
            }

            // -------------------------------------------------------------------------------------
            // Private members.
            //
            private void NetworkChange_NetworkAddressChanged(object? sender, EventArgs e)
            {
                _log.Debug("Detected network changes.");
                // Started without awaiting; the ping method is async void and handles its own
                // exceptions.
                this.ConnectivityPingAsync();
            }

            private async void ConnectivityPingAsync()
            {
                try
                {
                    _log.Debug("Running service connectivity ping...");
                    // Cancelling the earlier ping first means a burst of address changes ends in a
                    // single ping, 5 seconds after the last change.
                    _pingCancellationSource.Cancel();
                    // The field keeps pointing at this source after the using disposes it;
                    // SafeCancellationSource makes a later Cancel on it a no-op instead of an
                    // ObjectDisposedException.
                    using var pingCancellationSource = _pingCancellationSource = new SafeCancellationSource();
                    try
                    {
                        // The 5-second delay lets the network settle, and it is the point at which
                        // a newer change cancels this ping.
                        await Task.Delay(TimeSpan.FromSeconds(5), pingCancellationSource.Token);
                        pingCancellationSource.Token.ThrowIfCancellationRequested();
                        var pingTask = _messageService?.PingAsync();
                        if (pingTask != null)
                        {
                            await pingTask;
                            _log.Debug("Service connectivity ping successful.");
                        }
                        else
                        {
                            _log.Debug("Client offline, skip ping test.");
                        }
                    }
                    catch (Client.MessageHubConnectionBrokenException)
                    {
                        // A broken connection is only logged here; any reset is left to the hub's
                        // own ConnectivityBroken event.
                        _log.Warning("Service connectivity broken.");
                    }
                }
                catch (OperationCanceledException)
                {
                    // Expected when a newer network change or Dispose cancels the wait.
                    _log.Debug("Service connectivity ping cancelled");
                }
                catch (Exception ex)
                {
                    _log.Exception(ex);
                }
            }

            // -------------------------------------------------------------------------------------
            // Helper classes.
            //
            private class SafeCancellationSource : IDisposable
            {
                /// <summary>
                /// Wraps a CancellationTokenSource so that Cancel after Dispose does nothing, and
                /// the token stays readable after disposal.
                /// </summary>
                public SafeCancellationSource()
                {
                    _cts = new CancellationTokenSource();
                    // IsCancellationRequested is set by this registration, so it stays true after
                    // the inner source has been disposed.
                    _cts.Token.Register(() => IsCancellationRequested = true);
                    this.Token = _cts.Token;
                }

                CancellationTokenSource? _cts;

                public bool IsCancellationRequested { get; private set; }
                public CancellationToken Token { get; }

                public void Dispose()
                {
                    // Setting _cts to null is what turns a later Cancel into a no-op.
                    _cts?.Dispose();
                    _cts = null;
                }

                public void Cancel()
                {
                    // Does nothing once the source has been disposed.
                    _cts?.Cancel();
                }
            }
        }
    }
}
