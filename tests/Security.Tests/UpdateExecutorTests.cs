// 022_UpdateExecutor: UpdatePackageMgr unzips an update package flat into a folder and runs its
// entry program, whose name is a hidden literal that does not decode.
using System;
using System.IO;
using System.Text;
using BRIRITOR.AutoUpdateClient.UpdateExecutor;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Security.Tests
{
    public class UpdateExecutorTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid())).FullName;

        public void Dispose() { Directory.Delete(dir, true); }

        string Package()
        {
            string zip = Path.Combine(dir, "AutoUpdate_V1.1.0.0_V1.1.0.1.zip");
            using (var z = new ZipOutputStream(File.Create(zip)))
            {
                foreach (var name in new[] { "bin/app.dll", "doc/readme.txt" })
                {
                    z.PutNextEntry(new ZipEntry(name));
                    byte[] b = Encoding.ASCII.GetBytes("content of " + name);
                    z.Write(b, 0, b.Length);
                }
            }
            return zip;
        }

        [Fact]
        public void PackageIsUnzippedFlat()
        {
            string target = Path.Combine(dir, "tmpUpdateFiles") + Path.DirectorySeparatorChar;
            Assert.True(new UpdatePackageMgr().UnzipPackage(Package(), target, ""));
            Assert.Equal("content of bin/app.dll", File.ReadAllText(target + "app.dll"));
            Assert.Equal("content of doc/readme.txt", File.ReadAllText(target + "readme.txt"));
            Assert.Equal(2, Directory.GetFileSystemEntries(target).Length);
        }

        [Fact]
        public void ExecutingStopsAtTheHiddenEntryName()
        {
            Assert.Throws<FormatException>(() => new UpdatePackageMgr().ExecutePakage(Package()));
        }
    }
}
