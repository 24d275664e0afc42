// 019_BRIRITORNetwork: ConfigurateManager reads and updates appSettings keys of a .config file.
using System;
using System.IO;
using BRIRITOR.Network;
using Xunit;

namespace Security.Tests
{
    public class ConfigurateManagerTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cfgmgr-" + Guid.NewGuid())).FullName;

        public void Dispose() { Directory.Delete(dir, true); }

        string Config(string xml)
        {
            string path = Path.Combine(dir, "BRIRITOR.Network.SocketServer.dll.config");
            File.WriteAllText(path, xml);
            return path;
        }

        [Fact]
        public void KeyIsReadAndUpdatedInTheFile()
        {
            var m = new ConfigurateManager();
            m.SetConfigurePath(Config("<configuration><appSettings><add key=\"ip\" value=\"10.0.0.1\"/><add key=\"portno\" value=\"3737\"/></appSettings></configuration>"));
            Assert.Equal("3737", m.OpenKey("portno"));
            Assert.Equal(1, m.UpdateKey("portno", "4040"));
            Assert.Contains("value=\"4040\"", File.ReadAllText(Path.Combine(dir, "BRIRITOR.Network.SocketServer.dll.config")));
            Assert.Equal("10.0.0.1", m.OpenKey("ip"));
            Assert.Null(m.GetErrorMessage());
        }

        [Fact]
        public void KeysAreFoundPastACommentInAppSettings()
        {
            var m = new ConfigurateManager();
            m.SetConfigurePath(Config("<configuration><appSettings><!-- server --><add key=\"portno\" value=\"3737\"/></appSettings></configuration>"));
            Assert.Equal("3737", m.OpenKey("portno"));
            Assert.Equal(1, m.UpdateKey("portno", "4040"));
        }

        [Fact]
        public void MissingKeyOrFileIsReportedAndUnreadableFileThrows()
        {
            var m = new ConfigurateManager();
            m.SetConfigurePath(Config("<configuration><appSettings><add key=\"portno\" value=\"3737\"/></appSettings></configuration>"));
            Assert.Equal(0, m.UpdateKey("nokey", "1"));
            Assert.Equal("key nokey does not exist in the configuration file", m.GetErrorMessage());
            m.SetConfigurePath(Path.Combine(dir, "absent.config"));
            Assert.Equal("", m.OpenKey("portno"));
            Assert.Equal("Configuration file is not found", m.GetErrorMessage());
            m.SetConfigurePath(Config("<configuration>"));
            Assert.Throws<NetworkSettingException>(() => m.OpenKey("portno"));
        }
    }
}
