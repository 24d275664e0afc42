using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using WELTERIA.ClientService;
using WELTERIA.Client.IO.Pipes;
using WELTERIA.Client.Win32.IO.Pipes;
using WELTERIA.Core;
using WELTERIA.Core.Text.Json;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The tests on the fixed pipe name WELTERIAServicePipe; they run alone, after the others, as
    /// Mono's WinForms can't pump the tray's form beside other threads' forms.
    /// </summary>
    [CollectionDefinition("WELTERIAServicePipe", DisableParallelization = true)]
    public class WelteriaServicePipeCollection
    {
    }

    /// <summary>The client service (012) as mono-service runs it, against the WELTERIA cloud stand-in.</summary>
    [Collection("WELTERIAServicePipe")]
    public class WelteriaClientServiceTests : IDisposable
    {
        internal const string RegistryPath = "SOFTWARE\\Northwind Labs\\WELTERIA.ClientService";
        private const string ClientId = "test-node";
        private static readonly HttpClient Http = new HttpClient();

        internal static string Root
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "Security.sln"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return dir;
            }
        }

        internal static string Configuration => Path.GetFileName(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')));

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static async Task Until(Func<bool> condition, string what)
        {
            for (int i = 0; i < 300 && !condition(); i++) await Task.Delay(100);
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        private static Process Start(string file, string args, string dir)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true, RedirectStandardInput = true });
        }

        /// <summary>The stand-in (stubs/WelteriaCloud) on a free 127.0.0.1 port.</summary>
        internal sealed class Cloud : IDisposable
        {
            public readonly int Port = FreePort();
            public readonly Process Process;
            public string Url => "http://127.0.0.1:" + Port;

            public Cloud()
            {
                var dll = Path.Combine(Root, "stubs", "WelteriaCloud", "bin", Configuration, "net10.0", "WelteriaCloud.dll");
                Process = Start("dotnet", "\"" + dll + "\" " + Port, Path.GetDirectoryName(dll));
                Process.OutputDataReceived += (s, e) => { };
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
                Until(() => { try { using (new TcpClient("127.0.0.1", Port)) return true; } catch (SocketException) { return false; } }, "the stand-in").Wait();
            }

            public async Task<string> SendToNodeAsync(string clientId, string requestJson)
            {
                var response = await Http.PostAsync(Url + "/api/Nodes/" + clientId + "/Messages", new StringContent(requestJson, Encoding.UTF8, "application/json"));
                return await response.Content.ReadAsStringAsync();
            }

            public void Dispose()
            {
                Process.Kill();
                Process.WaitForExit();
            }
        }

        /// <summary>The desktop companion's side of the pipe: records the service's messages.</summary>
        internal sealed class Companion : IDisposable
        {
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();
            public readonly List<ServiceStatus> Statuses = new List<ServiceStatus>();
            public readonly List<string> Links = new List<string>();
            public readonly Dictionary<string, IJsonValue> Messages = new Dictionary<string, IJsonValue>();
            public IPipeChannel Channel;

            public static async Task<Companion> ConnectAsync(params string[] messageTypes)
            {
                for (int i = 0; ; i++)
                {
                    var companion = new Companion();
                    var client = new PipeClient(new Log(), "WELTERIAServicePipe", 1000, companion._cts.Token);
                    client.OnMessage<ServiceStatus>("ServiceStatus", status => { lock (companion.Statuses) companion.Statuses.Add(status); });
                    client.OnMessage<string>("StartProcess", link => { lock (companion.Links) companion.Links.Add(link); });
                    foreach (var type in messageTypes)
                    {
                        client.OnMessage<IJsonValue>(type, payload => { lock (companion.Messages) companion.Messages[type] = payload; });
                    }
                    try
                    {
                        companion.Channel = await client.GetConnectedHostChannelAsync();
                        return companion;
                    }
                    catch (Exception) when (i < 30)
                    {
                        companion.Dispose();
                        await Task.Delay(500);
                    }
                }
            }

            public ServiceStatus Last { get { lock (Statuses) return Statuses.LastOrDefault(); } }

            public bool Saw(ServiceStatus status) { lock (Statuses) return Statuses.Contains(status); }

            public void Dispose() => _cts.Cancel();
        }

        /// <summary>The built program under mono-service, its settings given as arguments.</summary>
        internal sealed class Service : IDisposable
        {
            public readonly string Dir = Path.Combine(Path.GetTempPath(), "welteria-svc-" + Guid.NewGuid().ToString("N"));
            public readonly Process Process;

            public Service(string authUrl, string messageUrl)
            {
                Directory.CreateDirectory(Dir);
                var exe = Path.Combine(Root, "012_WELTERIAClientService", "bin", Configuration, "net48", "WELTERIA.ClientService.exe");
                Process = Start("mono-service", "--no-daemon -d:" + Dir + " -l:" + Dir + "/svc.lock \"" + exe + "\" WELTERIA.AuthServiceBaseUrl=" + authUrl +
                    " WELTERIA.MessageServiceBaseUrl=" + messageUrl + " WELTERIA.ClientId=" + ClientId + " WELTERIA.DefaultBasePath=" + Dir, Dir);
            }

            public string LogText => string.Join("", Directory.GetFiles(Dir, "WELTERIA.ClientService.Log-*.txt").Select(File.ReadAllText));

            /// <summary>SIGTERM, as the README stops it; true when the process ended.</summary>
            public bool Stop()
            {
                if (!Process.HasExited) System.Diagnostics.Process.Start("kill", "-TERM " + Process.Id).WaitForExit();
                return Process.WaitForExit(20000);
            }

            public void Dispose()
            {
                if (!Stop()) Process.Kill();
                Directory.Delete(Dir, true);
            }
        }

        /// <summary>Starts a Connect from the companion and opens the sign-in link it is sent.</summary>
        internal static async Task SignInAsync(Companion companion)
        {
            // A Connect is dropped while the service's own first attempt is still signing in.
            for (int i = 0; i < 30 && companion.Links.Count == 0; i++)
            {
                await companion.Channel.SendMessageAsync("ConnectWelteria", null);
                await Task.Delay(1000);
            }
            await Until(() => companion.Links.Count > 0, "the sign-in link");
            Assert.Contains("signed in", await Http.GetStringAsync(companion.Links[0]));
            await Until(() => companion.Last == ServiceStatus.Connected, "Connected");
        }

        // The service's key (and its vendor key, which only 012 uses).
        private static void DeleteRegistryKey() => Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\Northwind Labs", false);

        public WelteriaClientServiceTests() => DeleteRegistryKey();

        public void Dispose() => DeleteRegistryKey();

        [Fact]
        public async Task SignInThroughTheCompanionKeepsTheKeyAndStopEndsTheService()
        {
            using (var cloud = new Cloud())
            using (var service = new Service(cloud.Url, cloud.Url))
            using (var companion = await Companion.ConnectAsync())
            {
                await SignInAsync(companion);

                Assert.StartsWith(cloud.Url + "/signin/", companion.Links.Single());
                Assert.True(service.Stop());
                Assert.Contains("[NFO] Service stopping...", service.LogText);
                // Mono writes its registry out when the process ends.
                using (var key = Registry.LocalMachine.OpenSubKey(RegistryPath))
                {
                    Assert.Matches("^[0-9a-f]{32}$", (string)key.GetValue("WELTERIA.Client.AccessControl.AuthKey"));
                }
            }
        }

        [Fact]
        public async Task MessageToTheNodeIsAnsweredByTheNullMessageHandler()
        {
            using (var cloud = new Cloud())
            using (var service = new Service(cloud.Url, cloud.Url))
            using (var companion = await Companion.ConnectAsync())
            {
                await SignInAsync(companion);

                var response = await cloud.SendToNodeAsync(ClientId, "{\"headers\":{\"AppId\":\"Demo\",\"MethodName\":\"Hello\"},\"content\":{\"text\":\"hi\"}}");

                Assert.Equal("{\"headers\":{\"FailReason\":\"Error\",\"FailMessage\":\"NullMessageHandler\"},\"content\":null}", response);
            }
        }

        [Fact]
        public async Task TenantConfigRequestOverThePipeReachesTheHubAndComesBack()
        {
            using (var cloud = new Cloud())
            using (var service = new Service(cloud.Url, cloud.Url))
            using (var companion = await Companion.ConnectAsync("GetTenantConfigResponse"))
            {
                await SignInAsync(companion);

                await companion.Channel.SendMessageAsync("GetTenantConfigRequest", new { TenantId = "t-1" });
                await Until(() => { lock (companion.Messages) return companion.Messages.ContainsKey("GetTenantConfigResponse"); }, "the response");

                // The stand-in echoes the request the service sent to the hub.
                Assert.Equal("{\"Status\":\"Ok\",\"Content\":{\"TenantId\":\"t-1\"}}", companion.Messages["GetTenantConfigResponse"].SerializeToString());
            }
        }

        [Fact]
        public async Task LostHubConnectionIsRetried()
        {
            using (var cloud = new Cloud())
            using (var proxy = new Proxy(cloud.Port))
            using (var service = new Service(cloud.Url, "http://127.0.0.1:" + proxy.Port))
            using (var companion = await Companion.ConnectAsync())
            {
                await SignInAsync(companion);

                proxy.DropConnections();

                await Until(() => companion.Saw(ServiceStatus.Reconnecting), "Reconnecting");
                await Until(() => companion.Last == ServiceStatus.Connected, "Connected again");
                Assert.Contains("NullMessageHandler", await cloud.SendToNodeAsync(ClientId, "{\"content\":1}"));
            }
        }

        /// <summary>A TCP relay to the stand-in whose open connections can be cut.</summary>
        private sealed class Proxy : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly List<TcpClient> _open = new List<TcpClient>();
            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public Proxy(int targetPort)
            {
                _listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        var inbound = await _listener.AcceptTcpClientAsync();
                        var outbound = new TcpClient("127.0.0.1", targetPort);
                        lock (_open) _open.AddRange(new[] { inbound, outbound });
                        Pump(inbound, outbound);
                        Pump(outbound, inbound);
                    }
                });
            }

            private static async void Pump(TcpClient from, TcpClient to)
            {
                try { await from.GetStream().CopyToAsync(to.GetStream()); } catch (Exception) { }
                to.Close();
            }

            public void DropConnections()
            {
                lock (_open) { _open.ForEach(c => c.Close()); _open.Clear(); }
            }

            public void Dispose()
            {
                _listener.Stop();
                DropConnections();
            }
        }
    }
}
