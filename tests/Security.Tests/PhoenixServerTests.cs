using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    [Collection("SageCommonRegistry")]
    public class PhoenixServerTests
    {
        const string CommonKey = @"Software\Sage Software\Common";

        /// <summary>
        /// Starts the built 044 server with mono-service on a free port (seeded in the registry), as
        /// the README does: its licence store's native check (024 VerifyDlls) stays in force, so the
        /// start logs that failure and the process ends without listening.
        /// </summary>
        [Fact]
        public void StartEndsAtTheLicenceStoresNativeCheckWithoutListening()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // (CodeBase: xunit may run a shadow copy) tests/Security.Tests/bin/<Configuration>/net48 -> 044_BRIRITORPhoenixServer/bin/<Configuration>/net48
            DirectoryInfo testDir = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(PhoenixServerTests).Assembly.CodeBase).LocalPath));
            string exeDir = Path.Combine(testDir.Parent.Parent.Parent.Parent.Parent.FullName, "044_BRIRITORPhoenixServer", "bin", testDir.Parent.Name, "net48");
            string logFile = Path.Combine(exeDir, "PhoenixServer.log");
            bool logExisted = File.Exists(logFile);
            long logStart = logExisted ? new FileInfo(logFile).Length : 0;
            string lockFile = Path.GetTempFileName();
            File.Delete(lockFile);

            // The server writes the defaults of missing settings back: all three are put back after.
            string[] names = { "serverhost", "serviceport", "channelport" };
            object[] saved = new object[names.Length];
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CommonKey))
            {
                for (int i = 0; i < names.Length; i++) saved[i] = key.GetValue(names[i]);
                key.SetValue("serviceport", port.ToString());
            }
            try
            {
                ProcessStartInfo start = new ProcessStartInfo("mono-service",
                    "--no-daemon -l:" + lockFile + " -d:" + exeDir + " BRIRITOR.Phoenix.Server.exe")
                { UseShellExecute = false, RedirectStandardError = true };
                start.EnvironmentVariables["MONO_IOMAP"] = "all";
                using (Process server = Process.Start(start))
                {
                    server.ErrorDataReceived += (s, e) => { };
                    server.BeginErrorReadLine();
                    bool ended = server.WaitForExit(30000);
                    if (!ended) server.Kill();
                    Assert.True(ended);
                }

                string log;
                using (FileStream f = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(f))
                {
                    f.Seek(logStart, SeekOrigin.Begin);
                    log = reader.ReadToEnd();
                }
                Assert.Contains("EnableTcpChannel(" + port + ")", log);
                Assert.Contains("[ERROR][LicenseService] The type initializer for 'BRIRITOR.Common.License.LicenseManager' threw an exception.", log);
                Assert.DoesNotContain("Service started", log);
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CommonKey))
                {
                    for (int i = 0; i < names.Length; i++)
                        if (saved[i] != null) key.SetValue(names[i], saved[i]);
                        else key.DeleteValue(names[i], false);
                }
                File.Delete(lockFile);
                if (!logExisted) File.Delete(logFile);
            }
        }
    }
}
