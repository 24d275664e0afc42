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
        public async Task PipeHostEndsChannelWhenClientCloses()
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
    }
}
