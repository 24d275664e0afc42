using System;
using System.IO;
using BRIRITOR.Common.License;
using BRIRITOR.Phoenix.License;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests
{
    /// <summary>Tests that use HKLM\Software\Sage Software\Common run one class at a time.</summary>
    [CollectionDefinition("SageCommonRegistry")]
    public class SageCommonRegistryCollection { }

    [Collection("SageCommonRegistry")]
    public class CommonLicenseTests : IDisposable
    {
        const string CommonKey = @"Software\Sage Software\Common";
        readonly string _dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly object _savedPath;

        public CommonLicenseTests()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CommonKey))
            {
                _savedPath = key.GetValue("LicenseContainerPath");
                key.SetValue("LicenseContainerPath", _dir + Path.DirectorySeparatorChar);
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(CommonKey))
            {
                if (_savedPath != null) key.SetValue("LicenseContainerPath", _savedPath);
                else key.DeleteValue("LicenseContainerPath", false);
            }
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        static PhoenixLicenseItem Item(string sno, string productCode, string activationCode)
        {
            return new PhoenixLicenseItem
            {
                SNO = sno, ProductCode = productCode, ActivationCode = activationCode, NumberOfUser = 2, Remark = "", LicenseCode = "C",
                SageCoverEndDate = new DateTime(2030, 1, 31), ExtraProperties = "", GeneralProperties = "",
            };
        }

        [Fact]
        public void LicenseStoreKeepsLicensesInItsFileForTheSameHardware()
        {
            LicenseContainer store = new LicenseContainer("sii", "hw", "hwB", "lhw");
            Assert.True(store.CreateContainer());
            Assert.Equal(Path.Combine(_dir, "NEST.phx"), LicenseContainer.GetContainerFilePath());
            Assert.True(store.AddLicense(Item("SN1", "SUBS9CABMY", "ACT")));

            LicenseContainer reopened = new LicenseContainer("sii", "hw", "hwB", "lhw");
            Assert.Equal("SUBS9CABMY", ((PhoenixLicenseItem)reopened.GetLicenseItem("SN1")).ProductCode);
            Assert.Contains("SNO=\"SN1\"", reopened.GetXML().InnerXml);

            Assert.True(reopened.RemoveLicense("SN1"));
            Assert.Null(new LicenseContainer("sii", "hw", "hwB", "lhw").GetLicenseItem("SN1"));
        }

        [Fact]
        public void LicenseStoreRefusesADemoUnderAFullLicenseAndOtherHardware()
        {
            LicenseContainer store = new LicenseContainer("sii", "hw", "hwB", "lhw");
            store.CreateContainer();
            Assert.True(store.AddLicense(Item("SN1", "SUBS9CABMY", "ACT")));
            Assert.False(store.AddLicense(Item("SN2", "SUBS9CBILMY", "aaa")));

            Assert.Throws<FailToOpenContainerException>(() => new LicenseContainer("sii", "other", "otherB", "lhw").GetLicenseItems());
        }
    }
}
