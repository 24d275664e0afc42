using System;
using System.IO;
using System.Text;
using BRIRITOR.Common.LicenseUtils;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    public class CommonLicenseUtilsTests
    {
        [Fact]
        public void LoggerWritesEnabledLevelsToItsFile()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "test.log");
            try
            {
                Logger logger = Logger.CreateLogger(Logger.LogType.Info | Logger.LogType.Error, path, 100000, Encoding.UTF8);
                logger.Info("TAG", "started");
                logger.Warning("not written");
                logger.Error("failed");
                WaitForText(path, "failed");
                logger.Dispose();

                string[] lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Matches(@"^\[\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\]\[INFO\]\[TAG\] started$", lines[0]);
                Assert.EndsWith("[ERROR] failed", lines[1]);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path), true);
            }
        }

        [Fact]
        public void LoggerKeepsOnlyWholeLinesOfTheNewerHalfPastItsLimit()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".log");
            try
            {
                Logger logger = Logger.CreateLogger(Logger.LogType.Info, path, 200, Encoding.UTF8);
                for (int i = 0; i < 10; i++)
                    logger.Info("line " + i);
                WaitForText(path, "line 9");
                logger.Dispose();

                string text = File.ReadAllText(path);
                Assert.True(text.Length <= 200);
                Assert.StartsWith("[", text);
                Assert.EndsWith("line 9" + Environment.NewLine, text);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // The log thread writes in the background; Dispose drops text it has not yet taken.
        static void WaitForText(string path, string text)
        {
            for (int i = 0; i < 100; i++)
            {
                try { if (File.ReadAllText(path).Contains(text)) return; } catch (IOException) { }
                System.Threading.Thread.Sleep(50);
            }
        }

        [Fact]
        public void RegistryUtilWritesTheDefaultBackAndReadsWhatIsSet()
        {
            const string keyPath = @"Software\Sage Software\Products\SageBRIRITORPlus";
            object saved;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
            {
                saved = key.GetValue("PatchesPath");
                key.DeleteValue("PatchesPath", false);
            }
            try
            {
                Assert.Equal("", RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS.PATCHES_PATH));
                using (RegistryKey read = Registry.LocalMachine.OpenSubKey(keyPath))
                    Assert.Equal("", read.GetValue("PatchesPath"));

                RegistryUtil.SetParameterValue(RegistryUtil.PARAMETER_SUBS.PATCHES_PATH, "/srv/patches");
                Assert.Equal("/srv/patches", RegistryUtil.GetParameterValue(RegistryUtil.PARAMETER_SUBS.PATCHES_PATH));
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    if (saved != null) key.SetValue("PatchesPath", saved);
                    else key.DeleteValue("PatchesPath", false);
                }
            }
        }

        [Fact]
        public void PropertySetReadsJsonByPathAndWritesItBack()
        {
            PropertySetV1 ps = new PropertySetV1("{\"sno\":\"S1\",\"items\":[\"a\",{\"name\":\"b\"}],\"count\":3}");

            Assert.Equal("S1", ps["sno"]);
            Assert.Equal("b", ps["items[1]/name"]);
            Assert.Equal("3", ps["count"]);
            Assert.Equal("a", ps.GetSubSet("items")[0]);

            ps.AddValue("mobile_key", "K");
            ps.Remove("items[0]");
            Assert.Equal("{\"sno\":\"S1\",\"items\":[{\"name\":\"b\"}],\"count\":\"3\",\"mobile_key\":\"K\"}", ps.ExportJsonString());
            Assert.Throws<InvalidOperationException>(() => ps.PushValue("x"));
        }
    }
}
