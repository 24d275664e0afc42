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

        /// <summary>One UI thread for all the forms of these tests (Mono's WinForms keeps to one).</summary>
        private static readonly Control Ui = StartUiThread();

        private static Control StartUiThread()
        {
            Control ui = null;
            using (var ready = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    ui = new Control();
                    ui.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
            }
            return ui;
        }

        private void ShowForm() => Ui.Invoke(new Action(() => { _form = new MainForm(); _form.Show(); }));

        private string Text(string control) => (string)_form.Invoke(new Func<string>(() => _form.Controls.Find(control, true)[0].Text));

        private void Click(string control) => _form.Invoke(new Action(() => ((Button)_form.Controls.Find(control, true)[0]).PerformClick()));

        public void Dispose()
        {
            if (_form != null && !_form.IsDisposed) _form.Invoke(new Action(_form.Close));
            _hostCts.Cancel();
        }

        [Fact]
        public async Task StatusMessagesShowInTheLabels()
        {
            StartHost(ServiceStatus.Connected);
            ShowForm();

            await WelteriaClientServiceTests.Until(() => Text("uxStatus") == "Connected", "Connected");
            Assert.Equal("Connected to WELTERIA.", Text("uxDetail"));

            await _companion.SendMessageAsync("ServiceStatus", ServiceStatus.Reconnecting);
            await WelteriaClientServiceTests.Until(() => Text("uxStatus") == "Reconnecting", "Reconnecting");
            Assert.Equal("Connection lost, reconnecting...", Text("uxDetail"));
        }

        [Fact]
        public async Task ServiceOutOfReachIsShownUntilItComes()
        {
            ShowForm();

            await WelteriaClientServiceTests.Until(() => Text("uxStatus") == "Service not available", "the unreachable status");
            Assert.Equal("The WELTERIA service can't be reached.", Text("uxDetail"));

            StartHost(ServiceStatus.Disconnected);
            await WelteriaClientServiceTests.Until(() => Text("uxStatus") == "Disconnected", "Disconnected");
        }

        [Fact]
        public async Task ConnectionButtonAsksToConnectOrDisconnectAsTheStatusAllows()
        {
            StartHost(ServiceStatus.Disconnected);
            ShowForm();
            await WelteriaClientServiceTests.Until(() => Text("uxStatus") == "Disconnected", "Disconnected");

            Click("uxConnection");
            await WelteriaClientServiceTests.Until(() => { lock (_requests) return _requests.Count == 1; }, "the connect request");
            await _companion.SendMessageAsync("ServiceStatus", ServiceStatus.Connected);
            await WelteriaClientServiceTests.Until(() => Text("uxStatus") == "Connected", "Connected");
            Click("uxConnection");
            await WelteriaClientServiceTests.Until(() => { lock (_requests) return _requests.Count == 2; }, "the disconnect request");

            Assert.Equal(new[] { "ConnectWelteria", "DisconnectWelteria" }, _requests);
        }

        [Fact]
        public async Task StartProcessOpensTheLink()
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

                await WelteriaClientServiceTests.Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, "the link to be opened");
                Assert.Equal("http://127.0.0.1:1/signin/abc\n", File.ReadAllText(opened));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public async Task CloseClosesTheForm()
        {
            ShowForm();

            Click("uxClose");

            await WelteriaClientServiceTests.Until(() => _form.IsDisposed, "the form to close");
        }
    }
}
