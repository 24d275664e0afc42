// 003_BRIRITORLicenseLicenseManagerPAY: the static LicenseService hands its calls to the handlers
// the host registers, and answers "no" when none is registered.
using System;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class LicenseServiceTests
    {
        [Fact]
        public void LicenseFileBytesReachTheLoadHandler()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 1, 2, 3, 250 });
            byte[] loaded = null;
            LicenseService.LoadLicenseEventHandler h = b => loaded = b;
            LicenseService.LoadLicenseEvent += h;
            try
            {
                LicenseService.LoadLicense(file);
            }
            finally
            {
                LicenseService.LoadLicenseEvent -= h;
                File.Delete(file);
            }
            Assert.Equal(new byte[] { 1, 2, 3, 250 }, loaded);
        }

        [Fact]
        public void ReactivationGoesToTheHandlerAndFailsWithoutOne()
        {
            Assert.False(LicenseService.ReactivateLicense("CODE-1"));
            Assert.False(LicenseService.CheckConfirmationCode("HW-1", "CODE-1"));
            LicenseService.ReactivateLicenseEventHandler h = code => code == "CODE-1";
            LicenseService.ReactivateLicenseEvent += h;
            try
            {
                Assert.True(LicenseService.ReactivateLicense("CODE-1"));
                Assert.False(LicenseService.ReactivateLicense("CODE-2"));
            }
            finally
            {
                LicenseService.ReactivateLicenseEvent -= h;
            }
        }
    }
}
