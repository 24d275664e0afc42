using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using WELTERIA.ClientService;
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
        /// <summary>
        /// Shows the form in a process of its own (Mono's WinForms doesn't serve a form well on a
        /// thread of a process whose other threads had forms before) and answers "text control"
        /// with the control's text, "click control" by clicking it.
        /// </summary>
        private const string Driver = @"
using System;
using System.Threading;
using System.Windows.Forms;

static class Driver
{
    [STAThread]
    static void Main()
    {
        var form = new WELTERIA.ClientTray.MainForm();
        new Thread(() => Answer(form)) { IsBackground = true }.Start();
        Application.Run(form);
    }

    static void Answer(Form form)
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var words = line.Split(' ');
            try
            {
                var control = form.Controls.Find(words[1], true)[0];
                if (words[0] == ""click"") form.BeginInvoke(new Action(((Button)control).PerformClick));
                else Console.WriteLine((string)form.Invoke(new Func<string>(() => control.Text)));
            }
            catch (Exception) { Console.WriteLine(); }
        }
    }
}
";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "welteria-tray-" + Guid.NewGuid().ToString("N"));
        private readonly CancellationTokenSource _hostCts = new CancellationTokenSource();
        private readonly List<string> _requests = new List<string>();
        private IPipeChannel _companion;
        private Process _tray;

        public WelteriaClientTrayTests()
        {
            Directory.CreateDirectory(_dir);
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
        private void StartHost(params object[] onConnect)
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
        }

        private void ShowForm(string pathPrefix = "")
        {
            var bin = Path.Combine(WelteriaClientServiceTests.Root, "013_WELTERIAClientTray", "bin", WelteriaClientServiceTests.Configuration, "net48");
            File.WriteAllText(Path.Combine(_dir, "driver.cs"), Driver);
            Process.Start(new ProcessStartInfo("mcs", "-r:System.Windows.Forms \"-r:" + bin + "/WELTERIA.ClientTray.exe\" driver.cs") { UseShellExecute = false, WorkingDirectory = _dir }).WaitForExit();
            var info = new ProcessStartInfo("mono", "driver.exe") { UseShellExecute = false, WorkingDirectory = _dir, RedirectStandardInput = true, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_PATH"] = bin;
            info.EnvironmentVariables["PATH"] = pathPrefix + Environment.GetEnvironmentVariable("PATH");
            _tray = Process.Start(info);
        }

        private string Text(string control)
        {
            _tray.StandardInput.WriteLine("text " + control);
            return _tray.StandardOutput.ReadLine();
        }

        private void Click(string control) => _tray.StandardInput.WriteLine("click " + control);

        private int Requests { get { lock (_requests) return _requests.Count; } }

        private static void Until(Func<bool> done, string what) => WelteriaClientServiceTests.Until(done, what).Wait();

        public void Dispose()
        {
            if (_tray != null && !_tray.HasExited) _tray.Kill();
            _hostCts.Cancel();
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void StatusMessagesShowInTheLabels()
        {
            StartHost(ServiceStatus.Connected);
            ShowForm();

            Until(() => Text("uxStatus") == "Connected", "Connected");
            Assert.Equal("Connected to WELTERIA.", Text("uxDetail"));

            _companion.SendMessageAsync("ServiceStatus", ServiceStatus.Reconnecting);
            Until(() => Text("uxStatus") == "Reconnecting", "Reconnecting");
            Assert.Equal("Connection lost, reconnecting...", Text("uxDetail"));
        }

        [Fact]
        public void ServiceOutOfReachIsShownUntilItComes()
        {
            ShowForm();

            Until(() => Text("uxStatus") == "Service not available", "the unreachable status");
            Assert.Equal("The WELTERIA service can't be reached.", Text("uxDetail"));

            StartHost(ServiceStatus.Disconnected);
            Until(() => Text("uxStatus") == "Disconnected", "Disconnected");
        }

        [Fact]
        public void ConnectionButtonAsksToConnectOrDisconnectAsTheStatusAllows()
        {
            StartHost(ServiceStatus.Disconnected);
            ShowForm();
            Until(() => Text("uxStatus") == "Disconnected", "Disconnected");

            Click("uxConnection");
            Until(() => Requests == 1, "the connect request");
            _companion.SendMessageAsync("ServiceStatus", ServiceStatus.Connected);
            Until(() => Text("uxStatus") == "Connected", "Connected");
            Click("uxConnection");
            Until(() => Requests == 2, "the disconnect request");

            Assert.Equal(new[] { "ConnectWelteria", "DisconnectWelteria" }, _requests);
        }

        [Fact]
        public void StartProcessOpensTheLink()
        {
            // Under Mono the form opens links with xdg-open: a stand-in one on PATH writes the link down.
            var opened = Path.Combine(_dir, "opened");
            File.WriteAllText(Path.Combine(_dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\n");
            Process.Start("chmod", "+x " + _dir + "/xdg-open").WaitForExit();
            StartHost(ServiceStatus.SigningIn, "http://127.0.0.1:1/signin/abc");
            ShowForm(_dir + ":");

            Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, "the link to be opened");
            Assert.Equal("http://127.0.0.1:1/signin/abc\n", File.ReadAllText(opened));
        }

        [Fact]
        public void CloseClosesTheForm()
        {
            ShowForm();
            Until(() => Text("uxStatus") != "", "the form");

            Click("uxClose");

            Until(() => _tray.HasExited, "the form to close");
        }
    }
}
