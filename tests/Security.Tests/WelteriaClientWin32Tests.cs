using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WELTERIA.Client;
using WELTERIA.Client.IO.Pipes;
using WELTERIA.Client.Win32.IO.Pipes;
using WELTERIA.Core;
using WELTERIA.Core.Logging;
using WELTERIA.Core.Text.Json;
using WELTERIA.Core.Threading;
using WELTERIA.Ext.Workspace;
using Xunit;

namespace Security.Tests
{
    [Collection("WELTERIAServicePipe")] // shares the service pipe name with the 012/013 tests
    public class WelteriaClientWin32Tests
    {
        /// <summary>Keeps every log line written, for the tests to read.</summary>
        internal class ListLogger : ILogger
        {
            public readonly List<string> Lines = new List<string>();
            public void Write(LogLevel level, string line) { lock (Lines) Lines.Add(line); }
            public void Dispose() { }
            public int Count(string text) { lock (Lines) return Lines.Count(l => l.Contains(text)); }
        }

        private class FakeMessageService : IMessageService
        {
            public MessageRequest Received;
            public Task<MessageResponse> ClientSendMessageAsync(MessageRequest request)
            {
                Received = request;
                return Task.FromResult(request.ResponseWith(new[] { "org-1", "org-2" }));
            }
            public Task<TimeSpan?> PingAsync() => Task.FromResult<TimeSpan?>(null);
        }

        [Fact]
        public async Task WorkspaceOrgsRoundTripThroughPipeHostAndClient()
        {
            var log = new Log();
            var service = new FakeMessageService();
            var host = new PipeHost(log, "WELTERIAServicePipe");
            new WorkspaceUtil.ModuleBuilder(log).BuildModule(service, host);
            using (var cts = new CancellationTokenSource())
            {
                var hostTask = host.RunAsync(cts.Token);

                var result = await new WorkspaceUtil(log).GetWorkspaceOrgsAsync().WaitAsync(new CancellationTokenSource(10000).Token);

                Assert.Equal("{\"Status\":\"Ok\",\"Content\":[\"org-1\",\"org-2\"]}", result.SerializeToString());
                Assert.Equal("Workspace", service.Received.Headers.GetAppId());
                Assert.Equal("GetUserOrgList", service.Received.Headers.GetMethodName());
                cts.Cancel();
                Assert.Same(hostTask, await Task.WhenAny(hostTask, Task.Delay(5000)));
            }
        }

        [Fact]
        public async Task PipeHostSendsWholeLinesAtOnceAndEndsChannelWhenClientCloses()
        {
            var lines = new ListLogger();
            var log = new Log();
            log.AddLogger(lines);
            var pipeName = "WelteriaTestPipe-" + Guid.NewGuid().ToString("N");
            var host = new PipeHost(log, pipeName);
            var received = new TaskCompletionSource<string>();
            host.OnMessage<string>("Hello", (IPipeChannel channel, string text) => { received.TrySetResult(text); });
            using (var cts = new CancellationTokenSource())
            {
                var hostTask = host.RunAsync(cts.Token);
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    client.Connect(5000);
                    var bytes = Encoding.UTF8.GetBytes("{\"Type\":\"Hello\",\"Payload\":\"world\"}\n");
                    client.Write(bytes, 0, bytes.Length);
                    client.Flush();
                    Assert.Equal("world", await received.Task.WaitAsync(new CancellationTokenSource(5000).Token));

                    var reader = new StreamReader(client, new UTF8Encoding(false), false, 8192, true);
                    var replies = Task.Run(async () => new[] { await reader.ReadLineAsync(), await reader.ReadLineAsync() });
                    var big = new string('x', 100000);
                    await Task.WhenAll(host.BroadcastMessageAsync("Big", big), host.BroadcastMessageAsync("Small", "a"));
                    var payloads = (await replies.WaitAsync(new CancellationTokenSource(5000).Token)).Select(l => l.DeserializeTo<PipeMessage>().Payload.MapTo<string>());
                    Assert.Equal(new[] { "a", big }, payloads.OrderBy(p => p.Length));
                }

                for (int i = 0; i < 50 && lines.Count("Pipe instance disconnected.") == 0; i++)
                {
                    await Task.Delay(100);
                }
                Assert.Equal(1, lines.Count("Pipe instance disconnected."));
                Assert.Equal(1, lines.Count("Receiving <null> from client."));
                cts.Cancel();
                Assert.Same(hostTask, await Task.WhenAny(hostTask, Task.Delay(5000)));
            }
        }

        [Fact]
        public async Task PipeClientSendsWholeLinesAtOnceAndEndsWhenCancelledWhileTheHostIsSilent()
        {
            var pipeName = "WelteriaTestPipe-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            using (var cts = new CancellationTokenSource())
            {
                var client = new PipeClient(new Log(), pipeName, 5000, cts.Token);
                server.WaitForConnection();
                var channel = await client.GetConnectedHostChannelAsync().WaitAsync(new CancellationTokenSource(5000).Token);
                var reader = new StreamReader(server, new UTF8Encoding(false), false, 8192, true);
                var lines = Task.Run(async () => new[] { await reader.ReadLineAsync(), await reader.ReadLineAsync(), await reader.ReadLineAsync() });
                var big = new string('x', 100000);
                await Task.WhenAll(channel.SendMessageAsync("Big", big), channel.SendMessageAsync("Small", "a"), channel.SendMessageAsync("Small", "b"));
                var payloads = (await lines.WaitAsync(new CancellationTokenSource(5000).Token)).Select(l => l.DeserializeTo<PipeMessage>().Payload.MapTo<string>());
                Assert.Equal(new[] { "a", "b", big }, payloads.OrderBy(p => p.Length).ThenBy(p => p));

                cts.Cancel();
                Assert.Same(client.RunningTask, await Task.WhenAny(client.RunningTask, Task.Delay(5000)));
            }
        }
    }
}
