using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BRIRITOR.Common.RemotingLayer;
using BRIRITOR.Phoenix.Services;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Starts the built 044 server with mono-service on a free port (seeded in the registry), in
    /// its own process: 030's client and server channels share one name.
    /// </summary>
    public class PhoenixServerFixture : IDisposable
    {
        const string CommonKey = @"Software\Sage Software\Common";
        const string ConnectionKey = @"Software\Sage Software\Products\SageBRIRITORPlus\Connection";
        readonly Dictionary<string, object> _saved = new Dictionary<string, object>();
        readonly string _lockDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly string _logFile;
        readonly bool _logExisted;
        readonly Process _server;
        public readonly ILicenseService Service;

        public PhoenixServerFixture()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Seed(CommonKey, "serverhost", "127.0.0.1");
            Seed(CommonKey, "serviceport", port.ToString());
            Seed(CommonKey, "channelport", (port + 1).ToString());
            Seed(ConnectionKey, "server", "dbhost");
            Seed(ConnectionKey, "port", "3306");
            Seed(ConnectionKey, "database", "phoenix");

            // (CodeBase: xunit may run a shadow copy) tests/Security.Tests/bin/<Configuration>/net48 -> 044_BRIRITORPhoenixServer/bin/<Configuration>/net48
            DirectoryInfo testDir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(PhoenixServerFixture).Assembly.CodeBase).LocalPath));
            string exeDir = Path.Combine(testDir.Parent.Parent.Parent.Parent.Parent.FullName, "044_BRIRITORPhoenixServer", "bin", testDir.Parent.Name, "net48");
            _logFile = Path.Combine(exeDir, "PhoenixServer.log");
            _logExisted = File.Exists(_logFile);
            Directory.CreateDirectory(_lockDir);

            ProcessStartInfo start = new ProcessStartInfo("mono-service",
                "--no-daemon -l:" + Path.Combine(_lockDir, "server.lock") + " -d:" + exeDir + " BRIRITOR.Phoenix.Server.exe")
            { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            _server = Process.Start(start);
            _server.OutputDataReceived += (s, e) => { };
            _server.BeginOutputReadLine();

            for (int i = 0; i < 100 && !Listening(port); i++)
                Thread.Sleep(200);
            Service = ChannelFactory.CreateChannel<ILicenseService>("tcp://127.0.0.1:" + port + "/SageBRIRITOR_Server");
        }

        static bool Listening(int port)
        {
            try { using (new TcpClient("127.0.0.1", port)) return true; }
            catch (SocketException) { return false; }
        }

        void Seed(string keyPath, string name, string value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                _saved[keyPath + "|" + name] = key.GetValue(name);
                key.SetValue(name, value);
            }
        }

        /// <summary>Stops the server as its README says (SIGTERM) and reports whether it ended.</summary>
        public bool Stop()
        {
            Process.Start("kill", "-TERM " + _server.Id).WaitForExit();
            return _server.WaitForExit(20000);
        }

        public void Dispose()
        {
            if (!_server.HasExited && !Stop())
                _server.Kill();
            foreach (KeyValuePair<string, object> saved in _saved)
            {
                string[] parts = saved.Key.Split('|');
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(parts[0]))
                {
                    if (saved.Value != null) key.SetValue(parts[1], saved.Value);
                    else key.DeleteValue(parts[1], false);
                }
            }
            Directory.Delete(_lockDir, true);
            if (!_logExisted) File.Delete(_logFile);
        }
    }

    [Collection("SageCommonRegistry")]
    public class PhoenixServerTests : IClassFixture<PhoenixServerFixture>
    {
        readonly ILicenseService _service;

        public PhoenixServerTests(PhoenixServerFixture fixture)
        {
            _service = fixture.Service;
        }

        static void AssertBehindNativeDllCheck(Action call)
        {
            TypeInitializationException e = Assert.Throws<TypeInitializationException>(call);
            Assert.Contains("BRIRITOR.Common.License.LicenseManager", e.Message);
            Assert.IsType<DllNotFoundException>(e.InnerException);
        }

        [Fact]
        public void SeatsEndAtTheDllCheckWhileSessionsAnswer()
        {
            AssertBehindNativeDllCheck(() => _service.GetLicense("SUBS9CABMY", "SN1", "client-1", "user-1"));
            Assert.False(_service.IsAlive("client-1"));
            Assert.False(_service.ReleaseLicense("client-1"));
            Assert.Empty(_service.GetSessionList());
        }

        [Fact]
        public void LicenseStoreEndsAtTheDllCheck()
        {
            AssertBehindNativeDllCheck(() => _service.GetLicenseList());
            AssertBehindNativeDllCheck(() => _service.GetLicenseItem("SUBS9CABMY", "SN1"));
        }

        [Fact]
        public void OnlineCallsEndAtTheDllCheckAndABackgroundUpdateLeavesTheServerUp()
        {
            AssertBehindNativeDllCheck(() => _service.ActivateLicenseOnline("SN1", "ACT", "hw"));
            _service.TriggerOnlineUpdateLicense("SUBS9CABMY", "SN1");
            Thread.Sleep(1000);
            Assert.Equal(7u, _service.VersionNumber);
        }

        [Fact]
        public void MobileCheckoutReportsTheDllCheckInItsMessage()
        {
            MobileLicenseMessage message = _service.CheckoutMobileLicense("SUBS9CABMY", "SN1", 3, "trip");
            Assert.Null(message.MoKey);
            Assert.Contains("BRIRITOR.Common.License.LicenseManager", message.Message);
            Assert.Empty(_service.GetSessionList());
        }

        [Fact]
        public void CustomerLookupEndsAtTheDllCheck()
        {
            AssertBehindNativeDllCheck(() => _service.GetCustomerInfo("someone@example.com"));
        }

        [Fact]
        public void DatabaseSettingsComeFromTheRegistry()
        {
            Assert.Equal("server=dbhost;port=3306;user id=QAA;password=<DB_PASSWORD>;persist security info=True;database=phoenix;charset=utf8;",
                _service.GetDBConnectionString("SUBS9CABMY"));
        }
    }
}
