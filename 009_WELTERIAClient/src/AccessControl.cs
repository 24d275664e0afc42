using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using WELTERIA.Core;
using WELTERIA.Core.Net;
using WELTERIA.Core.Text;
using WELTERIA.Core.Text.Json;

namespace WELTERIA.Client
{
    /// <summary>
    /// Signs this device in to the access service. The access token is kept only in memory, while
    /// the auth key and machine id are written to persistent storage.
    /// </summary>
    public class AccessControl : IAccessControl
    {
        /// <summary>
        /// Limits the whole sign-in, including the time a user spends on the browser challenge. The
        /// same value is used as the hub server timeout.
        /// </summary>
        private const int SigninSessionTimeoutSeconds = 120;
        
        /// <summary>
        /// One client is shared by all instances, so repeated sign-ins reuse the same client
        /// instead of creating a new one each time.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Storage key for the auth key, built from the full type name, e.g.
        /// "WELTERIA.Client.AccessControl.AuthKey".
        /// </summary>
        public static readonly string AuthKeyStorageKey = typeof(AccessControl).FullName + ".AuthKey";

        private readonly ILog _log;
        private readonly string _authServiceBaseUrl;
        private readonly IPersistentKeyValueStore _persistentKeyValueStore;
        private readonly IClientEnvironmentInfoProvider _clientEnvironmentInfoProvider;
        private readonly IUrlLinkInvoker _urlLinkInvoker;
        private string _accessToken;

        public AccessControl(
            ILog log,
            string authServiceBaseUrl,
            IPersistentKeyValueStore persistentKeyValueStore,
            IClientEnvironmentInfoProvider clientEnvironmentInfoProvider,
            IUrlLinkInvoker urlLinkInvoker)
        {
            this._log = log.CreateSubLog<AccessControl>();
            this._authServiceBaseUrl = authServiceBaseUrl;
            this._persistentKeyValueStore = persistentKeyValueStore;
            this._clientEnvironmentInfoProvider = clientEnvironmentInfoProvider;
            this._urlLinkInvoker = urlLinkInvoker;
        }

        /// <summary>
        /// Runs the full sign-in on every call. It ends after 120 seconds or when the caller's
        /// token fires, and throws RequireUserAuthChallengeException when the challenge link cannot
        /// be opened.
        /// </summary>
        public async Task SigninAsync(CancellationToken cancellationToken = default)
        {
            using (var timeoutCancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(SigninSessionTimeoutSeconds)))
            using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellationTokenSource.Token, cancellationToken))
            {
                // We always perform signin process even for previous signin app connect to the service on the same machine.
                // because we need to ensure the device identity always maintained so that the service, (or any passive client application)
                // can always verify the exact device client app is requesting.

                // 1. Load any existing AuthKey
                string authKey = await this._persistentKeyValueStore.LoadValueAsync(AuthKeyStorageKey);

                // 2. Load client infomation
                var clientEnvironmentInfo = await this._clientEnvironmentInfoProvider.GetClientEnvironmentInfoAsync();

                // 3. Open signin process by calling Web API
                var signinResponse = await _httpClient.SendApplicationJsonAsync<SigninResponse>(
                    HttpMethod.Post, 
                    this._authServiceBaseUrl + "/api/Auth/Signin",
                    new SigninRequest { ClientEnvironmentInfo = (JsonObject)clientEnvironmentInfo.ToJsonValue(), AuthKey = authKey },
                    cancellationTokenSource.Token);

                // 4. Invoke url to continue 
                if (signinResponse.SigninLink.HasSomething())
                {
                    // The link is logged as is, while the key and session fields of the result are
                    // masked below.
                    this._log.Debug($"Need signin challenge: {signinResponse.SigninLink}");

                    // A false return means nobody can answer the challenge, so waiting on the hub
                    // would only run into the timeout.
                    if (!this._urlLinkInvoker.InvokeUrl(signinResponse.SigninLink))
                    {
                        throw new RequireUserAuthChallengeException();
                    }
                }
                
                // 5. Vendor (this client app) waits for the callback
                var hubConnection = new HubConnectionBuilder()
                    .AddJsonProtocol(options => options.PayloadSerializerOptions.Converters.Add(new JsonValueConverter()))
                    .WithUrl($"{this._authServiceBaseUrl}/authhub",
                        options => options.AccessTokenProvider = () => 
                            Task.FromResult(signinResponse.AuthenticationId))
                    .Build();
                // Keep-alive is 120 / 8 = 15 seconds (integer division), well inside the server
                // timeout.
                hubConnection.ServerTimeout = TimeSpan.FromSeconds(SigninSessionTimeoutSeconds);
                hubConnection.KeepAliveInterval = TimeSpan.FromSeconds(SigninSessionTimeoutSeconds / 8);
                // Turns the hub callback into something that can be awaited. The TrySet calls let
                // the first of result, close or cancellation win, and later ones are ignored.
                var authenticationResultCompletion = new TaskCompletionSource<AuthenticationResult>();
                hubConnection.On<AuthenticationResult>("NotifyAuthResultAsync", authenticationResult =>
                {
                    this._log.Debug($"Received authentication result:");
                    this._log.Debug($"  {nameof(authenticationResult.MachineId)} = {authenticationResult.MachineId}");
                    this._log.Debug($"  {nameof(authenticationResult.AuthenticationId)} = {authenticationResult.AuthenticationId}");
                    this._log.Debug($"  {nameof(authenticationResult.AuthSessionId)} = ***");
                    this._log.Debug($"  {nameof(authenticationResult.AuthKey)} = ***");
                    
                    authenticationResultCompletion.TrySetResult(authenticationResult);
                    return Task.CompletedTask;
                });
                // If the connection closes before a result arrives, the wait ends as canceled
                // instead of running until the timeout.
                hubConnection.Closed += ex =>
                {
                    this._log.Debug("Connection closed.");

                    // below TrySetCanceled() caller should check the exception to filter
                    // whether the throwing signin failure is due to failed authentication somehow,
                    // or an expception due to failed connection (e.g. timeout) after signin process invoked.
                    authenticationResultCompletion.TrySetCanceled();
                    return Task.CompletedTask;
                };
                // The registration ends the wait on timeout or caller cancellation. Disposing it
                // on exit stops it from firing after sign-in is over.
                using (cancellationTokenSource.Token.Register(() => authenticationResultCompletion.TrySetCanceled(cancellationTokenSource.Token)))
                {
                    try
                    {
                        await hubConnection.StartAsync(cancellationTokenSource.Token);
                        var authenticationResult = await authenticationResultCompletion.Task;

                        // Rejects a result that belongs to a different sign-in than the one just
                        // opened.
                        if (authenticationResult.AuthenticationId != signinResponse.AuthenticationId)
                        {
                            // unexpected auth ID received (shouldn't be here due to we have specified value in AuthenticationId
                            //   parameter of each signin request, but just throw to reject this sign-in result for safety).

                            this._log.Warning($"Authentication ID mismatch:");
                            this._log.Warning($"  Signin = {signinResponse.AuthenticationId}");
                            this._log.Warning($"  Received = {authenticationResult.AuthenticationId}");

                            throw new UnauthorizedAccessException();
                        }

                        // The key is written only when it differs. On a first sign-in with no
                        // stored key, any key received is stored.
                        if (authenticationResult.AuthKey != authKey)
                        {
                            // the auth-key has been refreshed, store for later use.
                            await this._persistentKeyValueStore.StoreValueAsync(AuthKeyStorageKey, authenticationResult.AuthKey);
                            this._log.Debug("AuthKey updated to persistent storage.");
                        }

                        if (authenticationResult.MachineId != clientEnvironmentInfo.MachineId)
                        {
                            // the machine id has been changed, store for later use.
                            await this._clientEnvironmentInfoProvider.SetMachineIdAsync(authenticationResult.MachineId);
                            this._log.Debug("MachineId updated to persistent storage.");
                        }

                        // AuthSessionId becomes the value that GetAccessTokenAsync returns.
                        this._accessToken = authenticationResult.AuthSessionId;
                        this._log.Debug("Successfully obtained message hub access token.");
                    }
                    finally
                    {
                        // This call is not awaited, so sign-in returns or throws without waiting
                        // for the hub to stop.
                        this.DisconnectHubAsync(hubConnection, cancellationTokenSource.Token);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null until a sign-in has succeeded.
        /// </summary>
        public Task<string> GetAccessTokenAsync()
        {
            return Task.FromResult(this._accessToken);
        }

        /// <summary>
        /// Each step catches and logs its own errors, so dispose still runs after a failed stop and
        /// no exception leaves this method.
        /// </summary>
        private async void DisconnectHubAsync(HubConnection hubConnection, CancellationToken cancellationToken)
        {
            // ensure the hub connection brought closed.
            try
            {
                this._log.Debug("Stopping hub connection...");
                await hubConnection.StopAsync(cancellationToken);
                this._log.Debug("Hub connection stopped.");
            }
            catch(Exception ex)
            {
                this._log.Error(ex.ToString());
            }

            try
            {
                this._log.Debug("Disposing hub connection...");
                await hubConnection.DisposeAsync();
                this._log.Debug("Hub connection disposed.");
            }
            catch (Exception ex)
            {
                this._log.Error(ex.ToString());
            }
        }
    }
}
