using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using WELTERIA.ClientService;
using WELTERIA.ClientTray;
using WELTERIA.Client.IO.Pipes;
using WELTERIA.Client.Win32.IO.Pipes;
using WELTERIA.Core;
using Xunit;

namespace Security.Tests
{
    /// <summary>The tray's MainForm (013) against a real pipe host standing where the service's is.</summary>
    [Collection("WELTERIAServicePipe")]
    public class WelteriaClientTrayTests : IDisposable
    {
        private readonly CancellationTokenSource _hostCts = new CancellationTokenSource();
        private readonly List<string> _requests = new List<string>();
        private MainForm _form;
        private IPipeChannel _companion;

        public WelteriaClientTrayTests()
        {
            // Mono's pipe server leaves its pending accept listening after an earlier host in this
            // process was cancelled, and would take the form's connection: take those up first.
            for (int i = 0; i < 5; i++)
            {
                using (var stale = new System.IO.Pipes.NamedPipeClientStream(".", "WELTERIAServicePipe"))
                {
                    try { stale.Connect(300); } catch (Exception) { break; }
                }
            }
        }

        /// <summary>The service's side: statuses to send on connect, requests it receives.</summary>
        private PipeHost StartHost(params object[] onConnect)
        {
            var host = new PipeHost(new Log(), "WELTERIAServicePipe");
            host.OnClientConnected += channel =>
            {
                _companion = channel;
                foreach (var message in onConnect) channel.SendMessageAsync(message is string ? "StartProcess" : "ServiceStatus", message);
            };
            host.OnMessage("ConnectWelteria", channel => { lock (_requests) _requests.Add("ConnectWelteria"); });
            host.OnMessage("DisconnectWelteria", channel => { lock (_requests) _requests.Add("DisconnectWelteria"); });
            host.RunAsync(_hostCts.Token);
            return host;
        }

        /// <summary>The form lives on the test's thread, pumped by Pump.</summary>
        private void ShowForm()
        {
            _form = new MainForm();
            _form.Show();
        }

        private static void Pump(Func<bool> done, string what)
        {
            var end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(done(), "Timed out waiting for " + what);
        }

        private string Text(string control) => _form.Controls.Find(control, true)[0].Text;

        private void Click(string control) => ((Button)_form.Controls.Find(control, true)[0]).PerformClick();

        private int Requests { get { lock (_requests) return _requests.Count; } }

        public void Dispose()
        {
            if (_form != null && !_form.IsDisposed) _form.Close();
            _hostCts.Cancel();
        }

        [Fact]
        public void StatusMessagesShowInTheLabels()
        {
            StartHost(ServiceStatus.Connected);
            ShowForm();

            Pump(() => Text("uxStatus") == "Connected", "Connected");
            Assert.Equal("Connected to WELTERIA.", Text("uxDetail"));

            _companion.SendMessageAsync("ServiceStatus", ServiceStatus.Reconnecting);
            Pump(() => Text("uxStatus") == "Reconnecting", "Reconnecting");
            Assert.Equal("Connection lost, reconnecting...", Text("uxDetail"));
        }

        [Fact]
        public void ServiceOutOfReachIsShownUntilItComes()
        {
            ShowForm();

            Pump(() => Text("uxStatus") == "Service not available", "the unreachable status");
            Assert.Equal("The WELTERIA service can't be reached.", Text("uxDetail"));

            StartHost(ServiceStatus.Disconnected);
            Pump(() => Text("uxStatus") == "Disconnected", "Disconnected");
        }

        [Fact]
        public void ConnectionButtonAsksToConnectOrDisconnectAsTheStatusAllows()
        {
            StartHost(ServiceStatus.Disconnected);
            ShowForm();
            Pump(() => Text("uxStatus") == "Disconnected", "Disconnected");

            Click("uxConnection");
            Pump(() => Requests == 1, "the connect request");
            _companion.SendMessageAsync("ServiceStatus", ServiceStatus.Connected);
            Pump(() => Text("uxStatus") == "Connected", "Connected");
            Click("uxConnection");
            Pump(() => Requests == 2, "the disconnect request");

            Assert.Equal(new[] { "ConnectWelteria", "DisconnectWelteria" }, _requests);
        }

        [Fact]
        public void StartProcessOpensTheLink()
        {
            // Under Mono the form opens links with xdg-open: a stand-in one on PATH writes the link down.
            var dir = Path.Combine(Path.GetTempPath(), "welteria-tray-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var opened = Path.Combine(dir, "opened");
            File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            System.Diagnostics.Process.Start("chmod", "+x " + dir + "/xdg-open").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try
            {
                StartHost(ServiceStatus.SigningIn, "http://127.0.0.1:1/signin/abc");
                ShowForm();

                Pump(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, "the link to be opened");
                Assert.Equal("http://127.0.0.1:1/signin/abc\n", File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            ShowForm();

            Click("uxClose");

            Pump(() => _form.IsDisposed, "the form to close");
        }
    }
}
