using System;
using System.IO;
using System.Linq;
using System.Threading;
using AlvoLin;
using BRIRITOR.Network.LicenseConnector;
using Xunit;

namespace Security.Tests
{
    public class AppStatisticsTests
    {
        private static bool WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(100);
            return done();
        }

        private static string[] StoreFiles(string folder)
        {
            return Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
        }

        private static void RecordAndFlushThroughStatsCollector()
        {
            using (var server = new ConnectorServer.ConnectorServer(ConnectorDomain.Port))
            {
                string appId = ConnectorDomain.Args[0];
                StatsCollector.Init(appId, "1.0", "TST", "SN0001");
                StatsCollector.RecordStatsScreenOpen("s1", "scrMain");
                StatsCollector.RecordStatsScreenClose("s1");
                StatsCollector.RecordStatsMenuItemClicked("mnuFile");
                StatsCollector.FlushStatsToServer();
                WaitFor(() => server.Received.Count > 0);
                StatsCollector.UnInit();
                string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sage", "ClassicProducts", appId + "StatsStore");
                string[] left = StoreFiles(store);
                Directory.Delete(store, true);
                try { Directory.Delete(Path.GetDirectoryName(store)); Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(store))); } catch (IOException) { }
                var post = server.Received.Single();
                ConnectorDomain.Result(post["result"], post["path"], post["app_id"], post["submission_id"], post["entry_list"], left);
            }
        }

        [Fact]
        public void StatsCollectorPostsTheRecordedStatsAndClearsItsStore()
        {
            object[] result = ConnectorDomain.Run(RecordAndFlushThroughStatsCollector, "StatsTest" + Guid.NewGuid().ToString("N"));

            Assert.Equal("1", result[0]);
            Assert.Equal("/licenseapi/product_statistic_submit.php", result[1]);
            Assert.StartsWith("StatsTest", (string)result[2]);
            Assert.Matches(@"^\d{12}-[0-9a-f-]{36}$", (string)result[3]);
            var entries = Newtonsoft.Json.Linq.JArray.Parse((string)result[4]);
            Assert.Equal(new[] { "2:scrMain:1", "2:scrMain:0", "3::-1" }, entries.Select(e => e["action_id"] + ":" + e["screen_id"] + ":" + e["start_stop"]).ToArray());
            Assert.Equal(entries[0]["session_id"], entries[1]["session_id"]);
            Assert.Empty((string[])result[5]);
        }

        /// <summary>
        /// Records one entry and flushes it while the stand-in is down (args[0] "down") or answers an
        /// error (no serial number); then, for "down", starts the stand-in and waits for the retry.
        /// </summary>
        private static void FlushWithFailedPost()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            bool down = ConnectorDomain.Args[0] == "down";
            var server = down ? null : new ConnectorServer.ConnectorServer(ConnectorDomain.Port);
            try
            {
                using (var manager = new AppStatisticManager(folder) { ApplicationId = "TestApp", ProductVersion = "1.0", ProductCode = "TST", Sno = down ? "SN0001" : null })
                {
                    manager.RecordAction(3, null, "mnuFile", null, "");
                    manager.ForceSubmit();
                    manager.WaitWriteComplete(10000);
                    if (!down) WaitFor(() => server.Received.Count > 0);
                    Thread.Sleep(1000);
                    string[] kept = StoreFiles(folder);
                    string[] answers = new string[0];
                    if (down)
                    {
                        server = new ConnectorServer.ConnectorServer(ConnectorDomain.Port);
                        WaitFor(() => server.Received.Count > 0 && StoreFiles(folder).Length == 0);
                    }
                    ConnectorDomain.Result(kept, server.Received.Select(p => p["result"]).ToArray(), StoreFiles(folder));
                }
            }
            finally
            {
                if (server != null) server.Dispose();
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BatchIsKeptWhenThePostFailsAndSentWhenTheServerIsBack()
        {
            object[] result = ConnectorDomain.Run(FlushWithFailedPost, "down");

            Assert.Matches(@"^\d{12}-[0-9a-f-]{36}\.pending$", Assert.Single((string[])result[0]));
            Assert.Equal(new[] { "1" }, (string[])result[1]);
            Assert.Empty((string[])result[2]);
        }

        [Fact]
        public void BatchIsKeptForRetryWhenTheServerAnswersAnError()
        {
            object[] result = ConnectorDomain.Run(FlushWithFailedPost, "error");

            Assert.EndsWith(".pending", Assert.Single((string[])result[0]));
            Assert.Equal("-1", ((string[])result[1])[0]);
        }
    }
}
