// 036_LicenseManager: the COM Lock (product key challenge) and its installer. Both end at checks
// that stay in force: a key that is not a product key/random number pair is refused, and the
// installer's key material is a hidden literal.
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using BRIRITOR.License.LicenseManager;
using Xunit;

namespace Security.Tests
{
    public class LicenseManagerTests
    {
        [Fact]
        public void LockRefusesAKeyThatIsNotAPair()
        {
            var l = new Lock();
            l.SetKey("some-product-key;some-random-number");
            Assert.Equal("", l.ToString());
            Assert.Equal("", l.GetSyn("ACC", "some-product-key;some-random-number"));
            Assert.False(l.IsSyn("ACC", "some-product-key;some-random-number", "anything"));
        }

        [Fact]
        public void InstallFailsAtTheHiddenKeyAndWritesNothing()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lm-" + Guid.NewGuid())).FullName;
            try
            {
                var installer = new LicenseManagerInstaller();
                installer.Context = new InstallContext(null, new[] { "/assemblypath=" + Path.Combine(dir, "BRIRITOR.dll") });
                Assert.Throws<Exception>(() => installer.Install(new Hashtable()));
                Assert.Empty(Directory.GetFileSystemEntries(dir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
