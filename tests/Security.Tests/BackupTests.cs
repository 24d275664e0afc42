// 023_BRIRITORBackup: ConfigManager.OpenKey/UpdateKey. The XPath and attribute names it looks up are
// hidden (blanked) literals, so every lookup ends in an error message and the file stays as it was.
using System;
using System.IO;
using BRIRITOR.Backup;
using Xunit;

namespace Security.Tests
{
    public class BackupTests : IDisposable
    {
        readonly string file = Path.Combine(Path.GetTempPath(), "backup-" + Guid.NewGuid() + ".xml");

        public void Dispose() { File.Delete(file); }

        [Fact]
        public void LookupsEndAtTheHiddenNames()
        {
            const string xml = "<configuration><appSettings><add key=\"BackupPath\" value=\"/srv/backup\"/></appSettings></configuration>";
            File.WriteAllText(file, xml);
            var m = new ConfigManager();
            m.SetConfigurePath(file);
            Assert.Equal("", m.OpenKey("BackupPath"));
            Assert.NotEmpty(m.GetErrorMessage());
            Assert.Equal(0, m.UpdateKey("BackupPath", "/tmp"));
            Assert.Equal(xml, File.ReadAllText(file));
        }

        [Fact]
        public void EmptyOrMissingPathIsReported()
        {
            var m = new ConfigManager();
            m.SetConfigurePath("");
            Assert.Equal("", m.OpenKey("BackupPath"));
            string empty = m.GetErrorMessage();
            m.SetConfigurePath(file);
            Assert.Equal(0, m.UpdateKey("BackupPath", "/tmp"));
            Assert.NotEmpty(empty);
            Assert.NotEqual(empty, m.GetErrorMessage());
        }
    }
}
