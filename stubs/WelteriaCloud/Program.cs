// Stand-in for the WELTERIA cloud that the client service (009/012) signs in to and stays connected
// with, which can't be had: the sign-in call and its auth hub, the message hub with the node calls
// the client makes, and the attachment streaming. State lives in memory; it listens on 127.0.0.1
// only (`dotnet WelteriaCloud.dll [port]`, default 5080).
//   POST /api/Auth/Signin        answers a sign-in link on this stand-in (none for a known auth key)
//   GET  /signin/{id}            opening the link completes the sign-in; the auth hub tells the client
//   /authhub, /messagehub        SignalR hubs; a message the node sends out is echoed back as its response
//   POST /api/Nodes/{clientId}/Messages  sends the posted request to that node, returns the node's response
//   PUT/GET /api/Streaming/{id}  keeps the bytes by id
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;

namespace WelteriaCloud
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.Services.AddSignalR();
            builder.Services.AddSingleton<Cloud>();
            var app = builder.Build();
            var cloud = app.Services.GetRequiredService<Cloud>();

            app.MapPost("/api/Auth/Signin", (SigninRequest request, HttpContext http) =>
            {
                var signin = new Signin
                {
                    AuthenticationId = Guid.NewGuid().ToString("N"),
                    ClientId = request.ClientEnvironmentInfo?.ClientId,
                    MachineId = request.ClientEnvironmentInfo?.MachineId ?? Guid.NewGuid().ToString("N"),
                };
                cloud.Signins[signin.AuthenticationId] = signin;
                string link = null;
                if (request.AuthKey != null && cloud.AuthKeys.ContainsKey(request.AuthKey))
                {
                    signin.Complete(request.AuthKey);
                }
                else
                {
                    link = $"{http.Request.Scheme}://{http.Request.Host}/signin/{signin.AuthenticationId}";
                    Console.WriteLine($"Sign-in link for {signin.ClientId}: {link}");
                }
                return new { SigninLink = link, signin.AuthenticationId };
            });

            app.MapGet("/signin/{id}", async (string id, IHubContext<AuthHub> authHub) =>
            {
                if (!cloud.Signins.TryGetValue(id, out var signin))
                {
                    return Results.NotFound();
                }
                signin.Complete(Guid.NewGuid().ToString("N"));
                cloud.AuthKeys[signin.AuthKey] = signin.MachineId;
                cloud.Sessions[signin.AuthSessionId] = signin.ClientId;
                if (signin.ConnectionId != null)
                {
                    await authHub.Clients.Client(signin.ConnectionId).SendAsync("NotifyAuthResultAsync", signin.Result());
                }
                Console.WriteLine($"Signed in: {signin.ClientId}");
                return Results.Text($"{signin.ClientId} is signed in.\n");
            });

            app.MapPost("/api/Nodes/{clientId}/Messages", async (string clientId, JsonElement request, IHubContext<MessageHub> messageHub) =>
            {
                if (!cloud.Nodes.TryGetValue(clientId, out var connectionId))
                {
                    return Results.NotFound($"{clientId} is not connected.\n");
                }
                var invocationId = Guid.NewGuid().ToString("N");
                var pending = new Pending();
                cloud.Invocations[invocationId] = pending;
                try
                {
                    await messageHub.Clients.Client(connectionId).SendAsync("MessageSendAsync", invocationId, request);
                    using (pending.Timeout.Token.Register(() => pending.Response.TrySetCanceled()))
                    {
                        return Results.Json(await pending.Response.Task);
                    }
                }
                catch (TaskCanceledException)
                {
                    return Results.StatusCode(StatusCodes.Status504GatewayTimeout);
                }
                finally
                {
                    cloud.Invocations.TryRemove(invocationId, out _);
                }
            });

            app.MapPut("/api/Streaming/{id}", async (string id, HttpRequest request) =>
            {
                using (var bytes = new MemoryStream())
                {
                    await request.Body.CopyToAsync(bytes);
                    cloud.Streams[id] = bytes.ToArray();
                }
                return Results.Ok();
            });
            app.MapGet("/api/Streaming/{id}", (string id) =>
                cloud.Streams.TryGetValue(id, out var bytes) ? Results.Bytes(bytes) : Results.NotFound());

            // The message hub takes only the session tokens that sign-ins handed out.
            app.Use(async (http, next) =>
            {
                if (http.Request.Path.StartsWithSegments("/messagehub") && !cloud.Sessions.ContainsKey(Cloud.Token(http) ?? ""))
                {
                    http.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next();
            });
            app.MapHub<AuthHub>("/authhub");
            app.MapHub<MessageHub>("/messagehub");
            app.Run();
        }
    }

    public class ClientEnvironmentInfo
    {
        public string ClientId { get; set; }
        public string MachineId { get; set; }
    }

    public class SigninRequest
    {
        public ClientEnvironmentInfo ClientEnvironmentInfo { get; set; }
        public string AuthKey { get; set; }
    }

    public class Signin
    {
        public string AuthenticationId, ClientId, MachineId, AuthKey, AuthSessionId, ConnectionId;

        public void Complete(string authKey)
        {
            AuthKey = authKey;
            AuthSessionId = Guid.NewGuid().ToString("N");
        }

        public object Result() => new { MachineId, AuthenticationId, AuthSessionId, AuthKey };
    }

    public class Pending
    {
        public readonly TaskCompletionSource<JsonElement> Response = new TaskCompletionSource<JsonElement>();
        public readonly CancellationTokenSource Timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
    }

    public class Cloud
    {
        public readonly ConcurrentDictionary<string, Signin> Signins = new();
        public readonly ConcurrentDictionary<string, string> AuthKeys = new();   // auth key -> machine id
        public readonly ConcurrentDictionary<string, string> Sessions = new();   // session token -> client id
        public readonly ConcurrentDictionary<string, string> Nodes = new();      // client id -> connection id
        public readonly ConcurrentDictionary<string, Pending> Invocations = new();
        public readonly ConcurrentDictionary<string, byte[]> Streams = new();

        public static string Token(HttpContext http)
        {
            string header = http.Request.Headers.Authorization;
            return header?.StartsWith("Bearer ") == true ? header.Substring(7) : (string)http.Request.Query["access_token"];
        }
    }

    /// <summary>Tells the client waiting on a sign-in (its token is the authentication id) the result.</summary>
    public class AuthHub : Hub
    {
        private readonly Cloud _cloud;

        public AuthHub(Cloud cloud) => _cloud = cloud;

        public override async Task OnConnectedAsync()
        {
            if (!_cloud.Signins.TryGetValue(Cloud.Token(Context.GetHttpContext()) ?? "", out var signin))
            {
                Context.Abort();
                return;
            }
            signin.ConnectionId = Context.ConnectionId;
            if (signin.AuthSessionId != null)
            {
                _cloud.AuthKeys[signin.AuthKey] = signin.MachineId;
                _cloud.Sessions[signin.AuthSessionId] = signin.ClientId;
                await Clients.Caller.SendAsync("NotifyAuthResultAsync", signin.Result());
            }
        }
    }

    /// <summary>The node calls of the client (ClientNode*Async) and MessageSendAsync to it.</summary>
    public class MessageHub : Hub
    {
        private readonly Cloud _cloud;

        public MessageHub(Cloud cloud) => _cloud = cloud;

        private string ClientId => _cloud.Sessions[Cloud.Token(Context.GetHttpContext())];

        public override Task OnConnectedAsync()
        {
            _cloud.Nodes[ClientId] = Context.ConnectionId;
            Console.WriteLine($"Node connected: {ClientId}");
            return Task.CompletedTask;
        }

        public override Task OnDisconnectedAsync(Exception exception)
        {
            _cloud.Nodes.TryRemove(new(ClientId, Context.ConnectionId));
            return Task.CompletedTask;
        }

        public void ClientNodeRegisterAsync(JsonElement nodeInfo) => Console.WriteLine($"Node registered: {ClientId} {nodeInfo}");

        public DateTime ClientNodePingAsync(DateTime timestamp) => DateTime.UtcNow;

        public JsonElement ClientNodeSendMessageAsync(JsonElement request) => request;

        public string ClientNodeResponseAsync(string invocationId, JsonElement response)
        {
            return _cloud.Invocations.TryGetValue(invocationId, out var pending) && pending.Response.TrySetResult(response) ? "OK" : "Unknown invocation";
        }

        public string ClientNodeExtendMessageTimeoutAsync(string invocationId)
        {
            if (!_cloud.Invocations.TryGetValue(invocationId, out var pending))
            {
                return "Unknown invocation";
            }
            pending.Timeout.CancelAfter(TimeSpan.FromSeconds(60));
            return "OK";
        }

        public string ClientNodeCreateStreamingSessionAsync(string invocationId)
        {
            var streamingId = Guid.NewGuid().ToString("N");
            _cloud.Streams[streamingId] = new byte[0];
            return streamingId;
        }
    }
}
